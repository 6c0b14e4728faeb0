/*
 * Manages the current user's saved SKUs. Saving and checking both resolve the SKU first. They then
 * require its goods to exist with Status 1, and match the record by user, SKU and goods. Saving
 * replaces any such record with a fresh copy of goods and SKU fields. The page method lists the
 * user's records for a site and channel, newest first. Deletion accepts only an id owned by the
 * user. Every method catches exceptions, logs them and returns its default response, so a failure
 * and "not found" look the same.
 */
using System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using QuaviNia.XTime.Shop.Shop;
using QuaviNia.XTime.Shop.Shop.Dto.ShopGoodsCollect;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using QuaviNia.XTime.Shop.Goods;
using System.Linq;
using System.Threading.Tasks;
using QuaviNia.XTime.Shop.Goods.Manager;
using Volo.Abp.Uow;
using QuaviNia.XTime.Site.Site;

namespace QuaviNia.XTime.Shop.Goods;

/// <summary>
/// All methods require an authenticated caller, and each filters or writes by CurrentUser.Id.
/// </summary>
[Authorize]
public class ShopGoodsCollectAppService : ApplicationService, IShopGoodsCollectAppService
{
    private readonly IGoodsCollectRepository _goodsCollectRepository;
    private readonly ILogger<ShopGoodsCollectAppService> _logger;
    private readonly IGoodsRepository _goodsRepository;
    private readonly IGoodsSkuRepository _goodsSkuRepository;
    private readonly GoodsCollectManager _goodsCollectManager;
    private readonly ISitesRepository _sitesRepository;
    private readonly IChannelsRepository _channelRepository;

    public ShopGoodsCollectAppService(IGoodsCollectRepository goodsCollectRepository,
        ILogger<ShopGoodsCollectAppService> logger,
        IGoodsRepository goodsRepository,
        IGoodsSkuRepository goodsSkuRepository,
        GoodsCollectManager goodsCollectManager,
        ISitesRepository sitesRepository,
        IChannelsRepository channelRepository)
    {
        _goodsCollectRepository = goodsCollectRepository;
        _logger = logger;
        _goodsRepository = goodsRepository;
        _goodsSkuRepository = goodsSkuRepository;
        _goodsCollectManager = goodsCollectManager;
        _sitesRepository = sitesRepository;
        _channelRepository = channelRepository;
    }

    [UnitOfWork]
    [RemoteService(isEnabled: false)]
    public async Task<ShopGoodsCollectResponseDto> ShopGoodsCollectAsync(Guid SkuId)
    {
        // Stays the default DTO, with Result unset, when the SKU is missing, its goods lacks
        // Status 1, or anything throws.
        ShopGoodsCollectResponseDto response =
            new ShopGoodsCollectResponseDto();
        try
        {
            GoodsSKU shopGoodsSku =
                await _goodsSkuRepository.FindAsync(x => x.Id == SkuId, true).ConfigureAwait(false);
            if (shopGoodsSku == null)
            {
                return response;
            }

            // The goods must exist with Status 1, so a SKU whose goods has any other status cannot
            // be saved.
            Goods shopGoods = await _goodsRepository.FindAsync(x => x.Id == shopGoodsSku.GoodsId && x.Status == 1, true)
                .ConfigureAwait(false);
            if (shopGoods == null)
            {
                return response;
            }

            // Saving is not a toggle: an existing record for this user, SKU and goods is deleted
            // and a new one inserted, so repeating the call refreshes the stored fields. Only the
            // first match is removed.
            GoodsCollect shopGoodsCollect = (await _goodsCollectRepository.GetQueryableAsync().ConfigureAwait(false))
                .FirstOrDefault(x =>
                    x.UserId == CurrentUser.Id && x.SkuId == shopGoodsSku.Id && x.GoodsId == shopGoods.Id);
            if (shopGoodsCollect != null)
            {
                await _goodsCollectRepository.DeleteAsync(shopGoodsCollect).ConfigureAwait(false);
            }

            // The record copies site and channel codes, the goods id, code and name, and the SKU's
            // id, code, name, price, thumb, title and specifications as they are now.
            // CurrentUser.Id.Value throws when there is no user id, which the catch turns into the
            // default response.
            GoodsCollect newShopGoodsCollect = await _goodsCollectManager.CreateAsync(
                    shopGoods.SiteCode,
                    shopGoods.ChannelCode,
                    CurrentUser.Id.Value,
                    shopGoods.Id,
                    shopGoods.Code,
                    shopGoods.Name,
                    shopGoodsSku.Id,
                    shopGoodsSku.Code,
                    shopGoodsSku.Name,
                    shopGoodsSku.Price,
                    shopGoodsSku.Thumb,
                    shopGoodsSku.Title,
                    shopGoodsSku.Specifications
                )
                .ConfigureAwait(false);

            await _goodsCollectRepository.InsertAsync(newShopGoodsCollect).ConfigureAwait(false);
            // Result is set to true only after the insert call has returned.
            response = new ShopGoodsCollectResponseDto
            {
                Result = true
            };
        }
        catch (Exception e)
        {
            _logger.LogError(e, "商品收藏异常！");
        }

        return response;
    }

    /// <summary>
    /// 用户商品收藏列表
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [UnitOfWork]
    [RemoteService(isEnabled: false)]
    public async Task<PagedResultDto<ShopGoodsCollectPageResponseDto>> ShopGoodsCollectPageAsync(
        ShopGoodsCollectPageRequestDto input)
    {
        PagedResultDto<ShopGoodsCollectPageResponseDto> response =
            new PagedResultDto<ShopGoodsCollectPageResponseDto>();
        try
        {
            // An unknown site code or channel code ends the call with an empty page result.
            Sites site = await _sitesRepository.FindAsync(x => x.Code == input.SiteCode, true).ConfigureAwait(false);
            if (site == null)
            {
                return response;
            }

            Channels channel =
                await _channelRepository.FindAsync(x => x.Code == input.ChannelCode, true).ConfigureAwait(false);
            if (channel == null)
            {
                return response;
            }
            
            // PageSize becomes the page length and GetSkipCount supplies the offset used by
            // PageBy.
            var requestDto = new PagedAndSortedResultRequestDto
            {
                MaxResultCount = input.PageSize,
                SkipCount = input.GetSkipCount(),
            };

            var query = await _goodsCollectRepository.GetQueryableAsync().ConfigureAwait(false);
            // Only this user's records in the given site and channel are counted and listed.
            query = query.Where(x => x.ChannelCode == input.ChannelCode && x.SiteCode == input.SiteCode && x.UserId == CurrentUser.Id);

            // The total is counted before paging, so TotalCount reflects all matches while Items
            // holds one page.
            var count = query.Count();

            // Newest records come first by CreateTime. Paging runs in the query, and mapping to
            // DTOs happens in memory after ToList.
            var list = query.OrderByDescending(x => x.CreateTime)
                .PageBy(requestDto)
                .ToList().Select(x =>
                {
                    var mp = ObjectMapper.Map<GoodsCollect, ShopGoodsCollectPageResponseDto>(x);
                    return mp;
                }).ToList();

            response = new PagedResultDto<ShopGoodsCollectPageResponseDto>
            {
                Items = list,
                TotalCount = count
            };
        }
        catch (Exception e)
        {
            _logger.LogError(e, "商品收藏列表异常！");
        }

        return response;
    }

    /// <summary>
    /// 删除用户收藏的商品
    /// </summary>
    /// <param name="id"></param>
    [UnitOfWork]
    [RemoteService(isEnabled: false)]
    public async Task<DeleteShopGoodsCollectResponseDto> DeleteShopGoodsCollectAsync(Guid id)
    {
        DeleteShopGoodsCollectResponseDto response =
            new DeleteShopGoodsCollectResponseDto();
        try
        {
            // Matching on both id and CurrentUser.Id means another user's record is treated as not
            // found and left in place, with Result at its default.
            GoodsCollect shopGoodsCollect = await _goodsCollectRepository.FindAsync(x => x.Id == id && x.UserId == CurrentUser.Id, true).ConfigureAwait(false);
            if (shopGoodsCollect == null)
            {
                return response;
            }

            await _goodsCollectRepository.DeleteAsync(shopGoodsCollect).ConfigureAwait(false);
            // Result becomes true only after the delete call returns.
            response = new DeleteShopGoodsCollectResponseDto
            {
                Result = true
            };
        }
        catch (Exception e)
        {
            _logger.LogError(e, "删除收藏商品异常！");
        }

        return response;
    }

    /// <summary>
    /// 判断商品是否被收藏
    /// </summary>
    /// <param name="SkuId"></param>
    [UnitOfWork]
    [RemoteService(isEnabled: false)]
    public async Task<CheckShopGoodsCollectResponseDto> CheckShopGoodsCollectAsync(Guid SkuId)
    {
        // A missing SKU, goods without Status 1 and an error all return this default DTO, which
        // looks the same as an uncollected SKU whose Id stays unset.
        CheckShopGoodsCollectResponseDto response =
            new CheckShopGoodsCollectResponseDto();
        try
        {
            GoodsSKU shopGoodsSku =
                await _goodsSkuRepository.FindAsync(x => x.Id == SkuId, true).ConfigureAwait(false);
            if (shopGoodsSku == null)
            {
                return response;
            }

            Goods shopGoods = await _goodsRepository.FindAsync(x => x.Id == shopGoodsSku.GoodsId && x.Status == 1, true)
                .ConfigureAwait(false);
            if (shopGoods == null)
            {
                return response;
            }

            CheckShopGoodsCollectResponseDto result = new CheckShopGoodsCollectResponseDto
            {
            };
            // The lookup uses the same user, SKU and goods match as saving, and the record's Id is
            // reported only when one is found.
            GoodsCollect shopGoodsCollect = (await _goodsCollectRepository.GetQueryableAsync().ConfigureAwait(false))
                .FirstOrDefault(x =>
                    x.UserId == CurrentUser.Id && x.SkuId == shopGoodsSku.Id && x.GoodsId == shopGoods.Id);
            if (shopGoodsCollect != null)
            {
                result.Id = shopGoodsCollect.Id;
            }

            response = result;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "判断商品是否被收藏异常！");
        }

        return response;
    }
}
