/*
 * Serves goods data to the app side and adjusts SKU stock. GetAppGoodsFunctionAsync builds a
 * detail DTO across all tenants from several sources: the goods row, its tag names and categories,
 * its SKUs in Sort order, and the JSON config of its info row. GetAppGoodsIntroduceFunctionAsync
 * reads only the info row's content. StockAdjustmentAsync has the SKU manager apply each
 * adjustment, then saves the changed SKUs in one batch. Every method runs in a unit of work and is
 * kept out of the remote API.
 */
using Volo.Abp;
using Volo.Abp.Application.Services;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.Goods.Manager;
using Volo.Abp.Data;
using Volo.Abp.Domain.Repositories;
using Microsoft.Extensions.Logging;
using QuaviNia.XTime.Shop.Shop;
using QuaviNia.XTime.Shop.Shop.Dto;
using System;
using Microsoft.AspNetCore.Authorization;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;
using System.Collections.Generic;
using StackExchange.Redis;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Site.Site;

namespace QuaviNia.XTime.Shop.Goods;

/// <summary>
/// Every call needs an authenticated user, because the class-level attribute covers all three
/// methods.
/// </summary>
[Authorize]
public class ShopGoodsAppService : ApplicationService, IShopGoodsAppService
{
    private readonly IChannelsRepository _channelRepository;
    private readonly ISitesRepository _sitesRepository;
    private readonly IGoodsRepository _goodsRepository;
    private readonly IGoodsCategoriesRepository _goodsCategoriesRepository;
    private readonly ICategoriesRepository _categoryRepository;
    private readonly IGoodsSkuRepository _goodsSkuRepository;
    private readonly IGoodsInfoRepository _goodsInfoRepository;
    private readonly IGoodsTagsRepository _goodsTagsRepository;
    private readonly GoodsManager _goodsManager;
    private readonly GoodsSKUManager _goodsSkuManager;
    private readonly GoodsCategoriesManager _goodsCategoriesManager;
    private readonly GoodsInfoManager _goodsInfoManager;
    private readonly GoodsTagsManager _goodsTagsManager;
    private readonly IDataFilter _dataFilter;
    private readonly ILogger<ShopGoodsAppService> _logger;

    public ShopGoodsAppService(IChannelsRepository channelRepository,
        ISitesRepository sitesRepository,
        IGoodsRepository goodsRepository,
        IGoodsCategoriesRepository goodsCategoriesRepository,
        ICategoriesRepository categoryRepository,
        IGoodsSkuRepository goodsSkuRepository,
        IGoodsInfoRepository goodsInfoRepository,
        IGoodsTagsRepository goodsTagsRepository,
        GoodsManager goodsManager,
        GoodsSKUManager goodsSkuManager,
        GoodsCategoriesManager goodsCategoriesManager,
        GoodsInfoManager goodsInfoManager,
        GoodsTagsManager goodsTagsManager,
        IDataFilter dataFilter,
        ILogger<ShopGoodsAppService> logger)
    {
        _channelRepository = channelRepository;
        _sitesRepository = sitesRepository;
        _goodsRepository = goodsRepository;
        _goodsCategoriesRepository = goodsCategoriesRepository;
        _categoryRepository = categoryRepository;
        _goodsSkuRepository = goodsSkuRepository;
        _goodsInfoRepository = goodsInfoRepository;
        _goodsTagsRepository = goodsTagsRepository;
        _goodsManager = goodsManager;
        _goodsSkuManager = goodsSkuManager;
        _goodsCategoriesManager = goodsCategoriesManager;
        _goodsInfoManager = goodsInfoManager;
        _goodsTagsManager = goodsTagsManager;
        _dataFilter = dataFilter;
        _logger = logger;
    }

    /// <summary>
    /// Missing goods and any exception both yield a new, empty GoodsDetailDto, so callers cannot
    /// tell them apart by the result; errors are only logged.
    /// </summary>
    [UnitOfWork]
    [RemoteService(isEnabled: false)]
    public async Task<GoodsDetailDto> GetAppGoodsFunctionAsync(Guid goodsId)
    {
        var response = new GoodsDetailDto();
        try
        {
            // Turning off the tenant filter lets every lookup below see rows of all tenants until
            // the using block ends, so the id alone selects the goods.
            using (_dataFilter.Disable<IMultiTenant>())
            {
                Goods shopGoods = await _goodsRepository.FindAsync(x => x.Id == goodsId, true)
                    .ConfigureAwait(false);
                if (shopGoods == null)
                {
                    return response;
                }
                GoodsDetailDto goodsDetailDto = new GoodsDetailDto();
                GoodsBasicDetailInfoDto goodsBasicDetailInfoDto = new GoodsBasicDetailInfoDto();
                // Matching properties of the entity are copied onto the basic-info DTO first, and
                // the list-shaped fields are then filled by hand.
                JsonHelper.CopyProperties(shopGoods, goodsBasicDetailInfoDto);
                // The comma-separated Thumb string becomes the image list, e.g. "a.jpg,b.jpg"
                // gives two entries, while an empty string gives one empty entry.
                goodsBasicDetailInfoDto.Thumbs = shopGoods.Thumb.Split(",").ToList(); //多个图片切割
                List<string> tagNames = (await _goodsTagsRepository.GetQueryableAsync().ConfigureAwait(false))
                    .Where(x => x.GoodsId == goodsId).Select(x => x.TagName).ToList();
                goodsBasicDetailInfoDto.TagNames = tagNames;
                // Categories are found in two steps: the link table gives this goods' category
                // ids, then the category table gives the rows, mapped to DTOs. No links means an
                // empty list.
                var goodsCategoriesIdList = (await _goodsCategoriesRepository.GetQueryableAsync().ConfigureAwait(false))
                    .Where(x => x.GoodsId == goodsId).Select(x => x.CategoryId).ToList();
                List<Categories> categoryList = await _categoryRepository
                    .GetListAsync(x => goodsCategoriesIdList.Contains(x.Id))
                    .ConfigureAwait(false);
                List<CategoryDto> categoryListDto = ObjectMapper.Map<List<Categories>, List<CategoryDto>>(categoryList);

                goodsBasicDetailInfoDto.CategoryIds = categoryListDto;
                goodsDetailDto.GoodsBasicInfo = goodsBasicDetailInfoDto;
                // SKUs are projected inside the query and returned in ascending Sort order, with
                // the SKU's Id exposed as SkuId.
                List<GoodsSKUUpdateDto> goodsSkus = (await _goodsSkuRepository.GetQueryableAsync().ConfigureAwait(false))
                    .Where(x => x.GoodsId == goodsId).OrderBy(x => x.Sort).Select(x => new GoodsSKUUpdateDto
                    {
                        SkuId = x.Id,
                        Name = x.Name,
                        Specifications = x.Specifications,
                        Code = x.Code,
                        BarCode = x.BarCode,
                        Price = x.Price,
                        CostPrice = x.CostPrice,
                        MarketPrice = x.MarketPrice,
                        Images = x.Images,
                        Stock = x.Stock,
                        Sort = x.Sort
                    }).ToList();
                goodsDetailDto.GoodsSkus = goodsSkus;
                // Only the first info row's Config is used; with no info row it is null and the
                // block below is skipped.
                var goodsInfoConfig = (await _goodsInfoRepository.GetQueryableAsync().ConfigureAwait(false))
                    .Where(x => x.GoodsId == goodsId).Select(x => x.Config).ToList().FirstOrDefault();
                // Without a config, StockAndPurchaseLimits, DeliveryConfigs and Gifts stay at
                // their DTO defaults, even the goods' own ReduceStockType and MinBuy, which are
                // only set here.
                if (goodsInfoConfig != null)
                {
                    // Config holds JSON. The purchase limit, delivery settings and gifts come from
                    // it, while stock reduction type and minimum purchase come from the goods row.
                    GoodsInfoConfigDto goodsInfoConfigDto = JsonHelper.Deserialize<GoodsInfoConfigDto>(goodsInfoConfig);
                    StockAndPurchaseLimitsDto stockAndPurchaseLimitsDto = new StockAndPurchaseLimitsDto
                    {
                        ReduceStockType = shopGoods.ReduceStockType,
                        MinBuy = shopGoods.MinBuy,
                        LimitPurchase = goodsInfoConfigDto.LimitsPurchases,
                    };
                    goodsDetailDto.StockAndPurchaseLimits = stockAndPurchaseLimitsDto;
                    goodsDetailDto.DeliveryConfigs = goodsInfoConfigDto.Delivery;
                    goodsDetailDto.Gifts = goodsInfoConfigDto.Gifts;
                }

                response = goodsDetailDto;
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "获取商品信息异常！");
        }

        return response;
    }

    [UnitOfWork]
    [RemoteService(isEnabled: false)]
    public async Task<string> GetAppGoodsIntroduceFunctionAsync(Guid goodsId)
    {
        string response = string.Empty;
        // With the tenant filter off, the info row is found by goods id across all tenants.
        using (_dataFilter.Disable<IMultiTenant>())
        {
            string goodsIntroduce = (await _goodsInfoRepository.GetQueryableAsync().ConfigureAwait(false))
                .Where(x => x.GoodsId == goodsId).Select(x => x.Content).ToList().FirstOrDefault();
            // There is no catch here, so repository errors reach the caller. When no info row
            // exists, FirstOrDefault gives null, which replaces the initial empty string, so the
            // result is null rather than empty.
            response = goodsIntroduce;
        }

        return response;
    }

    /// <summary>
    /// 商品库存调整
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [UnitOfWork]
    [RemoteService(isEnabled: false)]
    public async Task StockAdjustmentAsync(GoodsStockAdjustmentRequestDto input)
    {
        List<GoodsSKU> goodsSkus = new List<GoodsSKU>();
        foreach (var x in input.SkuStockAdjustments)
        {
            // Each adjustment is applied by the SKU manager, which returns the SKU carrying its
            // new stock; the log records the remaining stock per SKU.
            GoodsSKU goodsSKU = await _goodsSkuManager.UpdateStockAsync(x.SkuId, x.AdjustmentCount)
                .ConfigureAwait(false);
            _logger.LogInformation($"-----App：StockAdjustmentAsync，商品规格库存调整，SkuId：{x.SkuId}，AdjustmentCount：{x.AdjustmentCount}，剩余库存：{goodsSKU.Stock}！");
            goodsSkus.Add(goodsSKU);
        }

        // The changed SKUs are saved in one batch only after every adjustment has gone through. If
        // a manager call throws, the loop stops and this call is not reached. An empty adjustment
        // list makes this a batch of zero.
        await _goodsSkuRepository.UpdateManyAsync(goodsSkus).ConfigureAwait(false);
    }
}
