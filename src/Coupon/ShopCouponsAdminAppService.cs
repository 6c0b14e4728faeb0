/*
 * Runs admin operations on shop coupons: paged listing, create, update, delete, single fetch and
 * status change, each in a unit of work and behind an authorized caller. Coupon entities are built
 * or changed through CouponsManager and then saved through the coupons repository. Coupons limited
 * to chosen goods get CouponsGoods link rows, built by joining goods to their SKUs and filtering
 * by the requested SKU ids. Received counts come from the user-coupon repository and feed both the
 * list view and the release-count check on update. Update and delete remove a coupon's existing
 * link rows, and update then rebuilds them from the request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Uow;
using QuaviNia.XTime.Shop.Application;
using QuaviNia.XTime.Shop.Coupon.Dto;
using QuaviNia.XTime.Shop.Coupon.Dto.Admin;
using QuaviNia.XTime.Shop.Coupon.Manager;
using QuaviNia.XTime.Shop.Exceptions;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.User;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using QuaviNia.XTime.Site.Site;
using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.Coupon
{
  /// <summary>
  /// Every method shares the dependencies passed to the primary constructor; the class holds no
  /// other state.
  /// </summary>
  [Authorize]
  public class ShopCouponsAdminAppService(ISitesRepository sitesRepository,
    CouponsManager couponsManager,
    ICouponsRepository couponsRepository,
    CouponsGoodsManager couponsGoodsManager,
    ICouponsGoodsRepository couponsGoodsRepository,
    IGoodsSkuRepository goodsSkuRepository,
    IGoodsRepository goodsRepository,
    IUserCouponsRepository userCouponsRepository,
    ILogger<ShopCouponsAdminAppService> logger)
    : ApplicationService, IShopCouponsAdminAppService
  {
    /// <summary>
    /// Returns one page of a site's coupons, newest first, with the total match count and, for each
    /// coupon on the page, how many user-coupon rows reference it.
    /// </summary>
    [UnitOfWork]
    public async Task<PagedResultDto<GetShopCouponsPageResponseDto>> GetShopCouponsPageAsync(GetShopCouponsPageRequestDto input)
    {
      PagedResultDto<GetShopCouponsPageResponseDto> result = new PagedResultDto<GetShopCouponsPageResponseDto>();
      
      // An unknown site code throws. The coupon query below is limited to this site.
      var site = await sitesRepository.FindAsync(x => x.Code == input.SiteCode);
      if (site == null)
      {
        throw new DataNotExistsErrorException("site");
      }
      
      // Turns the request's page size and skip count into the DTO that PageBy expects.
      PagedAndSortedResultRequestDto pagedAndSortedResultRequestDto = new PagedAndSortedResultRequestDto
      {
        MaxResultCount = input.PageSize,
        SkipCount = input.GetSkipCount()
      };

      // The keyword and coupon type filters apply only when supplied; a null or empty keyword
      // leaves names unfiltered.
      var query = (await couponsRepository.GetQueryableAsync())
        .Where(x => x.SiteCode == site.Code)
        .WhereIf(!string.IsNullOrEmpty(input.Keyword), x => x.Name.Contains(input.Keyword))
        .WhereIf(input.CouponsType.HasValue, x => x.CouponsType == input.CouponsType);

      // Counted on the filtered query before paging, so TotalCount reflects all matches rather
      // than the size of one page.
      var coupons = query.Count();

      // ToList materializes the page before mapping, so ObjectMapper runs in memory on that page's
      // entities only.
      var shopCouponsDtos = query.OrderByDescending(x => x.CreationTime).PageBy(pagedAndSortedResultRequestDto)
        .ToList().Select(ObjectMapper.Map<Coupons, GetShopCouponsPageResponseDto>).ToList();

      if (shopCouponsDtos.Count > 0)
      {
        // 优惠券ID列表
        List<Guid> couponIds = shopCouponsDtos.Select(x => x.Id).ToList();
        // 是否领取数量
        List<UserCoupons> userCoupons = await userCouponsRepository.GetListAsync(c => couponIds.Contains(c.CouponsId), default);
        // A single query loads the user coupons for the whole page, and each DTO then counts its
        // own rows; three rows for a coupon give ReceivedCount 3. With no rows, ReceivedCount
        // keeps whatever the mapper set.
        shopCouponsDtos.ForEach(x =>
        {
          var userCoupon = userCoupons.Where(c => c.CouponsId == x.Id).ToList();
          if (userCoupon.Count>0)
          {
            x.ReceivedCount = userCoupon.Count;
          }
        });
      }

      result.Items = shopCouponsDtos;
      result.TotalCount = coupons;
      return result;
    }

    /// <summary>
    /// Creates a coupon and, unless it applies to all goods, one CouponsGoods row per matched
    /// requested SKU; Result reports the non-empty id check on the inserted coupon.
    /// </summary>
    [UnitOfWork]
    public async Task<CreateShopCouponsResponseDto> CreateShopCouponsAsync(CreateShopCouponsRequestDto input)
    {
      // 如果指定某一类商品，关联商品SKU ID必传（奇怪的设计）
      if (input.ShopGoodsCouponsType != ShopGoodsCouponsType.AllGoods &&
          (input.ShopGoodsSkuId == null || input.ShopGoodsSkuId.Count == 0))
      {
        throw new ParameterValueErrorException(nameof(input.ShopGoodsCouponsType));
      }

      CreateShopCouponsResponseDto result = new CreateShopCouponsResponseDto();

      // ReceiveLimit is stored as a JSON string, or as an empty string when absent. ReleaseCount
      // fills two consecutive argument positions; update passes the computed remaining count in
      // the second one.
      Coupons shopCoupons =
        await couponsManager.CreateAsync(input.SiteCode,
          input.Name,
          input.Synopsis,
          input.CouponsType,
          input.CouponsParam,
          input.CouponsCondition,
          input.ReleaseStartTime,
          input.ReleaseEndTime,
          input.ValidityType,
          input.ValidityCount,
          input.ValidityTime,
          input.ShopGoodsCouponsType,
          input.ReleaseCount,
          input.ReleaseCount,
          input.ReceiveLimit != null ? JsonConvert.SerializeObject(input.ReceiveLimit) : string.Empty,
          input.CouponsImage,
          input.Status).ConfigureAwait(false);
      var _shopCoupons = await couponsRepository.InsertAsync(shopCoupons).ConfigureAwait(false);

      // 创建优惠券如果绑定商品则批量创建优惠券商品表
      if (_shopCoupons?.Id != Guid.Empty && input.ShopGoodsCouponsType != ShopGoodsCouponsType.AllGoods)
      {
        // 查询创建优惠券绑定的商品
        IQueryable<Goods.Goods> goods = await goodsRepository.GetQueryableAsync().ConfigureAwait(false);
        IQueryable<GoodsSKU> goodsSkus = await goodsSkuRepository.GetQueryableAsync().ConfigureAwait(false);

        // The inner join pairs each SKU with its goods. Requested SKU ids with no matching SKU and
        // goods produce no row, and repeated ids in the request add no extra rows because the
        // filter is a Contains check.
        var goodsInfo = goods.Join(
            goodsSkus,
            goods => goods.Id,
            goodsSku => goodsSku.GoodsId,
            (goods, goodsSku) => new { Goods = goods, GoodSku = goodsSku })
          .Where(x => input.ShopGoodsSkuId.Contains(x.GoodSku.Id)).ToList();

        // 创建优惠券商品
        if (goodsInfo.Count > 0)
        {
          List<CouponsGoods> couponsGoodses = new List<CouponsGoods>();
          foreach (var item in goodsInfo)
          {
            var couponsGoods =
              await couponsGoodsManager.CreateAsync(input.SiteCode,
                _shopCoupons.Id,
                item.Goods.Id,
                item.Goods.Name,
                item.GoodSku.Id,
                item.GoodSku.Name).ConfigureAwait(false);
            couponsGoodses.Add(couponsGoods);
          }
          // The links are inserted in one batch once all are built. When no SKU matched, nothing
          // is inserted and the coupon itself remains.
          await couponsGoodsRepository.InsertManyAsync(couponsGoodses).ConfigureAwait(false);
        }
      }

      result.Result = _shopCoupons?.Id != Guid.Empty;
      return result;
    }

    /// <summary>
    /// Updates a coupon's fields, recalculates its remaining count from the coupons already
    /// received, and replaces its goods links.
    /// </summary>
    [UnitOfWork]
    public async Task UpdateShopCouponsAsync(Guid id, UpdateShopCouponsRequestDto input)
    {
      Coupons? shopCoupons = (await couponsRepository.GetListAsync(x => x.Id == id)).FirstOrDefault();
      if (shopCoupons == null)
      {
        throw new DataNotExistsErrorException(nameof(shopCoupons));
      }

      if (input.ShopGoodsCouponsType != ShopGoodsCouponsType.AllGoods &&
          (input.ShopGoodsSkuId == null || input.ShopGoodsSkuId.Count == 0))
      {
        throw new DataNotExistsErrorException(nameof(input.ShopGoodsCouponsType));
      }

      // 调整发行数量，需要考虑已经领取的数量
      var userCoupons = await  userCouponsRepository.GetListAsync(c => c.CouponsId == shopCoupons.Id, default); 
      int releaseCount;
      // Here "received" means the user-coupon rows for this coupon. Example with RemainderCount 40
      // and 10 received: ReleaseCount 45 throws, 50 keeps the remainder at 40, and 80 sets it to
      // 70.
      if(input.ReleaseCount < shopCoupons.RemainderCount + userCoupons.Count)
      {
        throw new ParameterValueErrorException(nameof(input.ReleaseCount));
      }
      else if(input.ReleaseCount == shopCoupons.RemainderCount + userCoupons.Count)
      {
        releaseCount = shopCoupons.RemainderCount;
      }
      else
      {
        releaseCount = input.ReleaseCount - userCoupons.Count; 
      } 

      // The new total and the computed remaining count go in the two positions where create passes
      // ReleaseCount twice.
      await couponsManager.UpdateAsync(shopCoupons,
        input.Name,
        input.Synopsis,
        input.CouponsType,
        input.CouponsParam,
        input.CouponsCondition,
        input.ReleaseStartTime,
        input.ReleaseEndTime,
        input.ValidityType,
        input.ValidityCount,
        input.ValidityTime,
        input.ShopGoodsCouponsType,
        input.ReleaseCount,
        releaseCount,
        input.ReceiveLimit != null ? JsonConvert.SerializeObject(input.ReceiveLimit) : string.Empty,
        input.CouponsImage,
        input.Status).ConfigureAwait(false);

      // The manager only changes the tracked entity; this call saves it.
      await couponsRepository.UpdateAsync(shopCoupons).ConfigureAwait(false);

      // 情况一，原设置指定部分商品，现修改为全部商品，要删除原关联的优惠券商品表中数据
      // 情况二，原设置全部商品，现修改为指定部分商品，要新建关联的优惠券商品表中数据
      var couponsGoods = await couponsGoodsRepository.GetListAsync(x => x.CouponsId == shopCoupons.Id);
      // Existing links are removed first whatever the new type is. The block below therefore
      // starts from none, and an AllGoods coupon ends with none.
      if (couponsGoods.Count > 0)
        await couponsGoodsRepository.DeleteManyAsync(couponsGoods);

      // The links are rebuilt with the same join and filter as in create, but with the stored site
      // code instead of one from the request.
      if (input.ShopGoodsCouponsType != ShopGoodsCouponsType.AllGoods)
      {
        // 查询创建优惠券绑定的商品
        IQueryable<Goods.Goods> goods = await goodsRepository.GetQueryableAsync().ConfigureAwait(false);
        IQueryable<GoodsSKU> goodsSkus = await goodsSkuRepository.GetQueryableAsync().ConfigureAwait(false);

        var goodsInfo = goods.Join(
            goodsSkus,
            goods => goods.Id,
            goodsSku => goodsSku.GoodsId,
            (goods, goodsSku) => new { Goods = goods, GoodSku = goodsSku })
          .Where(x => input.ShopGoodsSkuId.Contains(x.GoodSku.Id)).ToList();

        // 创建优惠券商品
        if (goodsInfo.Count > 0)
        {
          List<CouponsGoods> couponsGoodses = new List<CouponsGoods>();
          foreach (var item in goodsInfo)
          {
            var _couponsGoodses =
              await couponsGoodsManager.CreateAsync(shopCoupons.SiteCode,
                shopCoupons.Id,
                item.Goods.Id,
                item.Goods.Name,
                item.GoodSku.Id,
                item.GoodSku.Name).ConfigureAwait(false);
            couponsGoodses.Add(_couponsGoodses);
          }

          await couponsGoodsRepository.InsertManyAsync(couponsGoodses).ConfigureAwait(false);
        }
      }
    }

    /// <summary>
    /// Deletes the coupon and then its goods links in the same unit of work; user-coupon rows are
    /// not touched here.
    /// </summary>
    [UnitOfWork]
    public async Task DeleteShopCouponsAsync(Guid id)
    {
      Coupons? shopCoupons = (await couponsRepository.GetListAsync(x => x.Id == id).ConfigureAwait(false)).FirstOrDefault();
      if (shopCoupons == null)
      {
        throw new DataNotExistsErrorException(nameof(shopCoupons));
      }

      await couponsRepository.DeleteAsync(shopCoupons).ConfigureAwait(false);

      // 删除优惠券商品表数据
      var shopCouponsGoods =
        await couponsGoodsRepository.GetListAsync(x => x.CouponsId == shopCoupons.Id).ConfigureAwait(false);
      if (shopCouponsGoods.Count > 0) await couponsGoodsRepository.DeleteManyAsync(shopCouponsGoods).ConfigureAwait(false);
    }

    /// <summary>
    /// Maps the coupon and, when it targets specific goods, attaches goods and SKU details for its
    /// linked SKUs.
    /// </summary>
    [UnitOfWork]
    public async Task<GetShopCouponsResponseDto> GetShopCouponsAsync(Guid id)
    {
      Coupons? shopCoupons = (await couponsRepository.GetListAsync(x => x.Id == id).ConfigureAwait(false))
        .FirstOrDefault();
      if (shopCoupons == null)
      {
        throw new DataNotExistsErrorException(nameof(shopCoupons));
      }

      GetShopCouponsResponseDto shopCouponsDto = ObjectMapper.Map<Coupons, GetShopCouponsResponseDto>(shopCoupons);
      if (shopCoupons.ShopGoodsCouponsType != ShopGoodsCouponsType.AllGoods)
      {
        // 查询优惠券对应商品数据ID
        List<CouponsGoods> couponsGoodses =
          await couponsGoodsRepository.GetListAsync(x => x.CouponsId == shopCoupons.Id).ConfigureAwait(false);
        if (couponsGoodses.Count > 0)
        {
          // Distinct keeps the id list short when several link rows share a SKU; the join below is
          // filtered by this list.
          var shopGoodsSkuIds = couponsGoodses.Select(x => x.SkuId).Distinct().ToList();

          IQueryable<Goods.Goods> goods = await goodsRepository.GetQueryableAsync().ConfigureAwait(false);
          IQueryable<GoodsSKU> goodsSkus = await goodsSkuRepository.GetQueryableAsync().ConfigureAwait(false);

          var goodsInfo = goods.Join(
              goodsSkus,
              goods => goods.Id,
              goodsSku => goodsSku.GoodsId,
              (goods, goodsSku) => new { Goods = goods, GoodSku = goodsSku })
            .Where(x => shopGoodsSkuIds.Contains(x.GoodSku.Id)).ToList();

          if (goodsInfo.Count > 0)
          {
            List<ShopGood> shopGoods = new List<ShopGood>();
            foreach (var item in goodsInfo)
            {
              shopGoods.Add(new ShopGood()
              {
                GoodsName = item.Goods.Name,
                SkuId = item.GoodSku.Id,
                Images = item.GoodSku.Images,
                Price = item.GoodSku.Price,
                Specifications = item.GoodSku.Specifications,
                Stock = item.GoodSku.Stock
              });
            }
            // Set only when some linked SKU still joins to a goods record; otherwise ShopGoodsInfo
            // stays as mapped.
            shopCouponsDto.ShopGoodsInfo = shopGoods;
          }
        }
      }

      return shopCouponsDto;
    }

    /// <summary>
    /// Changes only the status, through the manager, and then saves the entity; a missing id throws
    /// before anything changes.
    /// </summary>
    [UnitOfWork]
    public async Task UpdateShopCouponsStatusAsync(Guid id, UpdateShopCouponsStatusRequestDto input)
    {
      Coupons? shopCoupons = (await couponsRepository.GetListAsync(x => x.Id == id).ConfigureAwait(false))
        .FirstOrDefault();
      if (shopCoupons == null)
      {
        throw new DataNotExistsErrorException(nameof(shopCoupons));
      }

      await couponsManager.UpdateStatus(shopCoupons, input.Status).ConfigureAwait(false);

      await couponsRepository.UpdateAsync(shopCoupons).ConfigureAwait(false);
    }
  }
}
