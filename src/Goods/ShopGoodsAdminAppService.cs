/*
 * Handles admin-side writes for shop goods: creating a goods item with its categories, tags, SKUs
 * and info record, adjusting SKU stock, and switching the recommend flag. Each method runs in a
 * unit of work and returns a GoodsCreateUpdateResponseDto. Creation builds the goods entity first,
 * and every later record is keyed by its Id. Validation failures return the response as first
 * constructed. Exceptions are caught and logged and are not rethrown. In the create and stock
 * methods the current unit of work is also rolled back, so the caller sees only an unset response.
 */
using AutoMapper;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Uow;
using QuaviNia.XTime.Common.Enum;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.Goods.Admin.Dto;
using QuaviNia.XTime.Shop.Goods.Manager;
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using QuaviNia.XTime.Shop.Supplier;
using QuaviNia.XTime.Site;
using QuaviNia.XTime.Site.Common.Admin.Dtos;
using QuaviNia.XTime.Site.Enum;

namespace QuaviNia.XTime.Shop.Goods
{
    public partial class ShopGoodsAdminAppService : ApplicationService, IShopGoodsAdminAppService
    {
        /// <summary>
        /// 创建商品事务核心方法
        /// </summary>
        /// <param name="input">创建商品请求dto对象</param>
        /// <returns>创建商品响应dto对象</returns>
        [UnitOfWork]
        public async Task<GoodsCreateUpdateResponseDto> CreateGoodsAsync(GoodsCreateRequestDto input)
        {
            // Result is set to true only at the end of the try block, so every early return and
            // every caught exception hands the caller this freshly constructed instance.
            GoodsCreateUpdateResponseDto response = new GoodsCreateUpdateResponseDto();
            try
            {
                // The supplier must exist before anything is written; its Id is later copied into
                // every SKU info DTO as SupplierId.
                var supplier = await _supplierRepository.FindAsync(x => x.Id == input.GoodsBasicInfo.SupplierId).ConfigureAwait(false);
                if (supplier is null)
                {
                    return response;
                }
                // When an LMItemId is supplied and any stored goods already carries it, creation
                // stops, so one external item id maps to at most one goods record; an empty
                // LMItemId skips this check.
                if (!input.GoodsBasicInfo.LMItemId.IsNullOrEmpty())
                {
                    Goods lmShopGoods = (await _goodsRepository.GetQueryableAsync().ConfigureAwait(false)).FirstOrDefault(x => x.LMItemId == input.GoodsBasicInfo.LMItemId);
                    if (lmShopGoods is not null)
                    {
                        return response;
                    }
                }
               
                // Thumbnails are stored on the goods as one comma-joined string, e.g.
                // ["a.jpg","b.jpg"] becomes "a.jpg,b.jpg"; the single-SKU branch below reads
                // Thumbs[0], so that branch needs at least one thumbnail or the index exception
                // lands in the catch block.
                string thumbs = input.GoodsBasicInfo.Thumbs.JoinAsString(",");


                // The equity card queryable is shared by the goods-level and SKU-level lookups;
                // each Any and FirstOrDefault on a filtered query below runs its own query.
                var equityCards = await _equityCardsRepository.GetQueryableAsync().ConfigureAwait(false);
                // Goods-level equity card prices get the ICO of the stored card with the same Id;
                // entries with no matching card keep the ICO they arrived with, and the enriched
                // list is later serialized into the goods and the default SKU.
                if (input.GoodsBasicInfo.EquityCardPrice != null && input.GoodsBasicInfo.EquityCardPrice.Any())
                {
                    var equityCardIds = input.GoodsBasicInfo.EquityCardPrice.Select(x => x.Id);
                    var equityCardList = equityCards.Where(x => equityCardIds.Contains(x.Id));
                    if (equityCardList.Any())
                    {
                        foreach (var item in input.GoodsBasicInfo.EquityCardPrice)
                        {
                            var equityCard = equityCardList.FirstOrDefault(x => x.Id == item.Id);
                            if (equityCard is not null)
                            {
                                item.ICO = equityCard.ICO;
                            }
                        }
                    }
                }
                // The same ICO copy is applied to every SKU that has a non-empty EquityCardPrice
                // list; a null GoodsSkus is treated as empty, so nothing happens here.
                var skuEquityCardList = (input.GoodsSkus ?? new List<GoodsSkuCreateUpdateDto>()).Where(x => x.EquityCardPrice is not null && x.EquityCardPrice.Any());
                if (skuEquityCardList.Any())
                {
                    foreach (var skuItem in skuEquityCardList)
                    {
                        var equityCardIds = skuItem.EquityCardPrice?.Select(x => x.Id);
                        var equityCardList = equityCards.Where(x => equityCardIds.Contains(x.Id));
                        if (equityCardList.Any())
                        {
                            foreach (var item in skuItem.EquityCardPrice)
                            {
                                var equityCard = equityCardList.FirstOrDefault(x => x.Id == item.Id);
                                if (equityCard is not null)
                                {
                                    item.ICO = equityCard.ICO;
                                }
                            }
                        }
                    }
                }


                #region 商品
                // Goods whose sale opens at a set time are forced into the 仓库中 status whatever
                // status was requested; that status reaches the goods and, through
                // shopGoods.Status, every SKU created below.
                if (input.GoodsBasicInfo.OpeningTimeType == GoodsOpeningTimeType.指定时间开售)
                {
                    input.GoodsBasicInfo.Status = GoodsStatus.仓库中;
                }
                // The manager builds the goods entity from a new Guid and the request values, with
                // literal values for the rest of the arguments; a null OpeningTime becomes
                // DateTime.Now, and a null EquityCardPrice is stored as "" instead of JSON.
                var shopGoods = await _goodsManager.CreateAsync(
                    input.ChannelCode,
                    input.SiteCode,
                    GuidGenerator.Create(),
                    input.GoodsBasicInfo.Name,
                    input.GoodsBasicInfo.Synopsis,
                    input.GoodsBasicInfo.ShareSynopsis,
                    string.Empty,
                    input.GoodsBasicInfo.Type,
                    thumbs,
                    input.GoodsBasicInfo.VideoUrl,
                    input.GoodsBasicInfo.Price,
                    input.GoodsBasicInfo.MarketPrice,
                    input.GoodsBasicInfo.CostPrice,
                    input.GoodsBasicInfo.Stock,
                    5,
                    input.StockAndPurchaseLimits.ReduceStockType,
                    0,
                    0,
                    0,
                    input.StockAndPurchaseLimits.MinBuy,
                    0,
                    0,
                    0,
                    0,
                    0,
                    0,
                    0,
                    input.DistributionConfig.IsDistribution,
                    false,
                    0,
                    false,
                    string.Empty,
                    string.Empty,
                    input.GoodsBasicInfo.IsAllowExchangeGoods,
                    input.GoodsBasicInfo.IsAllowReturn,
                    input.GoodsBasicInfo.IsAutoRefund,
                    DateTime.MaxValue,
                    Guid.Empty,
                    0,
                    input.GoodsBasicInfo.Status,
                    input.GoodsBasicInfo.OpeningTimeType,
                    input.GoodsBasicInfo.OpeningTime ?? DateTime.Now,
                    input.GoodsBasicInfo.IsGift,
                    input.GoodsBasicInfo.PurchaseButton,
                    input.GoodsBasicInfo.IsRecommend,
                    input.GoodsBasicInfo.EquityCardPrice != null ? JsonConvert.SerializeObject(input.GoodsBasicInfo.EquityCardPrice) : "",
                    input.GoodsBasicInfo.SupplierId,
                    input.GoodsBasicInfo.ItemId,
                    input.GoodsBasicInfo.LMItemId).ConfigureAwait(false);

                // Categories, tags, SKUs and the info record all reference shopGoods.Id; they
                // share this unit of work, so the rollback in the catch block also undoes this
                // insert if a later step throws.
                await _goodsRepository.InsertAsync(shopGoods).ConfigureAwait(false);

                // One category link is built per entry in CategoryIds, each carrying the goods'
                // channel and site values.
                var goodsCategoryList = await _goodsCategoriesManager.CreateManyAsync(
                    shopGoods.Id,
                    shopGoods.ChannelId,
                    shopGoods.ChannelCode,
                    input.GoodsBasicInfo.CategoryIds,
                    shopGoods.SiteId,
                    shopGoods.SiteCode).ConfigureAwait(false);

                await _goodsCategoriesRepository.InsertManyAsync(goodsCategoryList).ConfigureAwait(false);
                #endregion

                #region 商品标签
                // Tag names are resolved to goods-type tags; when none resolve, no tag links are
                // written.
                var tags = await SelectTagListAsync(input.GoodsBasicInfo.TagNames, TagType.商品标签).ConfigureAwait(false);
                if (tags.Any())
                {
                    // The tags manager takes (Id, Name) pairs, so each resolved tag is reduced to
                    // those two values.
                    var tagList = new List<(Guid Id, string Name)>();

                    foreach (var item in tags)
                    {
                        tagList.Add((item.Id, item.Name));
                    }

                    var goodsTagList = await _goodsTagsManager.CreateManyAsync(shopGoods.Id, tagList).ConfigureAwait(false);

                    await _goodsTagsRepository.InsertManyAsync(goodsTagList).ConfigureAwait(false);
                }
                #endregion

                // Collects one info DTO per created SKU; this list is returned as SkuInfoDtos, in
                // input order for the multi-SKU branch.
                List<GoodsSkuInfoDto> goodsSkuInfoDtoList = new List<GoodsSkuInfoDto>();
                #region 商品规格
                // A null or empty GoodsSkus takes the else branch and gets one default SKU, so
                // every created goods ends up with at least one SKU.
                if (input.GoodsSkus?.Count > 0)
                {
                    var goodSkus = new List<GoodsSKU>();

                    foreach (var x in input.GoodsSkus)
                    {
                        // Each SKU's original price is set to its sale price, its minimum purchase
                        // comes from the goods-level limits, its status is the goods status, and a
                        // missing delivery template becomes Guid.Empty.
                        var goodSku = await _goodsSkuManager.CreateAsync(
                            GuidGenerator.Create(),
                            shopGoods.Id,
                            x.Title,
                            x.Name,
                            x.BarCode,
                            x.Specifications,
                            x.Price,
                            x.MarketPrice,
                            x.CostPrice,
                            x.Price,//商品sku原价字段，根据规格售价做原价处理
                            x.Stock,
                            3,
                            0,
                            0,
                            0,
                            input.StockAndPurchaseLimits.MinBuy,//商品Sku起卖数处理
                            0,
                            0,
                            0,
                            x.Thumb,
                            x.Images,
                            input.GoodsBasicInfo.Type,
                            0,
                            0,
                            0,
                            0,
                            0,
                            0,
                            0,
                            false,
                            false,
                            0,
                            0,
                            false,
                            input.StockAndPurchaseLimits.ReduceStockType,
                            input.DeliveryConfigs.DeliveryTemplateId ?? Guid.Empty,
                            string.Empty,
                            string.Empty,
                            Guid.Empty,
                            shopGoods.ChannelId,
                            shopGoods.ChannelCode,
                            shopGoods.SiteId,
                            shopGoods.SiteCode,
                            x.Sort,
                            shopGoods.Status,
                            x.IsDefaults,
                            x.EquityCardPrice == null ? "" : JsonConvert.SerializeObject(x.EquityCardPrice),
                            x.LMSkuId).ConfigureAwait(false);

                        goodSkus.Add(goodSku);

                        // The DTO mixes goods values with values read back from the created SKU;
                        // the SKU Id is already known from GuidGenerator even though the SKU is
                        // not yet inserted.
                        var goodsSkuInfoDto = new GoodsSkuInfoDto
                        {
                            GoodsId = shopGoods.Id,
                            GoodsName = shopGoods.Name,
                            GoodsCode = shopGoods.Code,
                            MinBuy = shopGoods.MinBuy,
                            Type = shopGoods.Type,
                            IsGift = shopGoods.IsGift,
                            SupplierId = supplier.Id,
                            ReduceStockType = shopGoods.ReduceStockType,
                            SkuId = goodSku.Id,
                            SkuCode = goodSku.Code,
                            SkuName = goodSku.Name,
                            SkuThumb = goodSku.Thumb,
                            SkuCostPrice = goodSku.CostPrice,
                            SkuPrice = goodSku.Price,
                            SkuStock = goodSku.Stock,
                            SkuMarketPrice = goodSku.MarketPrice,
                            Specifications = goodSku.Specifications,
                            Title = goodSku.Title,
                            LMSkuId = goodSku.LMSkuId
                        };
                        goodsSkuInfoDtoList.Add(goodsSkuInfoDto);
                    }

                    // All SKUs are inserted in one batch after the loop, so an exception while
                    // building any SKU leaves none of them inserted.
                    await _goodsSkuRepository.InsertManyAsync(goodSkus).ConfigureAwait(false);
                }
                else
                {
                    // The default SKU takes the goods name as its title, fixed name and
                    // specification strings, the goods prices and stock, and the first thumbnail
                    // as both thumb and images; sort is 0, it is marked default, and its LMSkuId
                    // is 0.
                    var goodSku = await _goodsSkuManager.CreateAsync(
                            GuidGenerator.Create(),
                            shopGoods.Id,
                            input.GoodsBasicInfo.Name,
                            "规格",
                            string.Empty,
                            "属性",
                            shopGoods.Price,
                            shopGoods.MarketPrice,
                            shopGoods.CostPrice,
                            shopGoods.Price,
                            input.GoodsBasicInfo.Stock,
                            3,
                            0,
                            0,
                            0,
                            input.StockAndPurchaseLimits.MinBuy,//商品Sku起卖数处理
                            0,
                            0,
                            0,
                            input.GoodsBasicInfo.Thumbs[0],
                            input.GoodsBasicInfo.Thumbs[0],
                            input.GoodsBasicInfo.Type,
                            0,
                            0,
                            0,
                            0,
                            0,
                            0,
                            0,
                            false,
                            false,
                            0,
                            0,
                            false,
                            input.StockAndPurchaseLimits.ReduceStockType,
                            input.DeliveryConfigs.DeliveryTemplateId ?? Guid.Empty,
                            string.Empty,
                            string.Empty,
                            Guid.Empty,
                            shopGoods.ChannelId,
                            shopGoods.ChannelCode,
                            shopGoods.SiteId,
                            shopGoods.SiteCode,
                            0,
                            shopGoods.Status,
                            true,
                            input.GoodsBasicInfo.EquityCardPrice != null ? JsonConvert.SerializeObject(input.GoodsBasicInfo.EquityCardPrice) : "",
                            0L).ConfigureAwait(false);
                    await _goodsSkuRepository.InsertAsync(goodSku).ConfigureAwait(false);

                    var goodsSkuInfoDto = new GoodsSkuInfoDto
                    {
                        GoodsId = shopGoods.Id,
                        GoodsName = shopGoods.Name,
                        GoodsCode = shopGoods.Code,
                        MinBuy = shopGoods.MinBuy,
                        Type = shopGoods.Type,
                        IsGift = shopGoods.IsGift,
                        SupplierId = supplier.Id,
                        ReduceStockType = shopGoods.ReduceStockType,
                        SkuId = goodSku.Id,
                        SkuCode = goodSku.Code,
                        SkuName = goodSku.Name,
                        SkuThumb = goodSku.Thumb,
                        SkuCostPrice = goodSku.CostPrice,
                        SkuPrice = goodSku.Price,
                        SkuStock = goodSku.Stock,
                        SkuMarketPrice = goodSku.MarketPrice,
                        Specifications = goodSku.Specifications,
                        Title = goodSku.Title,
                        LMSkuId = goodSku.LMSkuId
                    };
                    goodsSkuInfoDtoList.Add(goodsSkuInfoDto);
                }
                #endregion

                #region 站点&商品&信息
                // Percentages are kept only when distribution is on and the value is positive;
                // e.g. IsDistribution true with PercentLv1 10 and PercentLv2 -5 gives 10 and 0,
                // while IsDistribution false gives 0 and 0 whatever was sent.
                DistributionConfigDto distribution = new DistributionConfigDto
                {
                    IsDistribution = input.DistributionConfig.IsDistribution,
                    PercentLv1 = input.DistributionConfig.IsDistribution ? input.DistributionConfig.PercentLv1 > 0 ? input.DistributionConfig.PercentLv1 : 0 : 0,
                    PercentLv2 = input.DistributionConfig.IsDistribution ? input.DistributionConfig.PercentLv2 > 0 ? input.DistributionConfig.PercentLv2 : 0 : 0
                };

                // Delivery, purchase limits, gifts and distribution are bundled into one config
                // object and stored as a single JSON string on the goods info record, next to the
                // introduction text.
                GoodsInfoConfigDto goodsInfoConfig = new GoodsInfoConfigDto
                {
                    Delivery = input.DeliveryConfigs,
                    LimitsPurchases = input.StockAndPurchaseLimits.LimitPurchase,
                    Gifts = input.Gifts,
                    Distribution = distribution,
                };

                string goodsInfoConfigJsonStr = JsonHelper.SerializeObject(goodsInfoConfig);

                var goodsInfo = await _goodsInfoManager.CreateAsync(
                    shopGoods.SiteId,
                    shopGoods.SiteCode,
                    shopGoods.Id,
                    input.GoodsInfoIntroduce,
                    goodsInfoConfigJsonStr).ConfigureAwait(false);

                await _goodsInfoRepository.InsertAsync(goodsInfo).ConfigureAwait(false);
                #endregion
                // Reached only after every insert above has been issued without throwing.
                response = new GoodsCreateUpdateResponseDto
                {
                    Result = true,
                    GoodsId = shopGoods.Id,
                    SkuInfoDtos = goodsSkuInfoDtoList,
                };

            }
            catch (Exception e)
            {
                // The exception is logged and swallowed; when a unit of work is active it is
                // rolled back, and the method then returns the unset response.
                _logger.LogError(e, $"添加商品异常！");
                if (CurrentUnitOfWork != null)
                {
                    await CurrentUnitOfWork.RollbackAsync().ConfigureAwait(false);
                }
            }

            return response;
        }

        /// <summary>
        /// 调整商品规格库存
        /// </summary>
        /// <param name="id">商品Id</param>
        /// <param name="input">调整商品规格库存请求入参</param>
        /// <returns>空响应对象</returns>
        [UnitOfWork]
        public async Task<GoodsCreateUpdateResponseDto> StockAdjustmentAsync(Guid id, GoodsStockAdjustmentRequestDto input)
        {
            // No path in this method assigns Result or any other field, so callers always get the
            // response as constructed here.
            GoodsCreateUpdateResponseDto response = new GoodsCreateUpdateResponseDto();

            try
            {

                // An input Type that is not a defined GoodsStockAdjustmentType member returns
                // before any SKU is read or changed.
                if (!System.Enum.IsDefined(typeof(GoodsStockAdjustmentType), input.Type))
                {
                    return response;
                }

                // A missing goods returns before any SKU stock is touched.
                var goods = await _goodsRepository.FindAsync(x => x.Id == id).ConfigureAwait(false);

                if (goods is null)
                {
                    return response;
                }

                List<GoodsSKU> goodsSkus = new List<GoodsSKU>();

                #region 对每一个规格进行库存调整操作
                foreach (var x in input.SkuStockAdjustments)
                {
                    // Each SKU's stock is changed by AdjustmentCount, whose sign and range are
                    // handled by the manager. An exception on any SKU stops the loop, is logged,
                    // and the unit of work is rolled back.
                    var goodsSku = await _goodsSkuManager.UpdateStockAsync(x.SkuId, x.AdjustmentCount).ConfigureAwait(false);

                    _logger.LogInformation($"-----Admin：StockAdjustmentAsync，商品规格库存调整，SkuId：{x.SkuId}，AdjustmentCount：{x.AdjustmentCount}！");

                    goodsSkus.Add(goodsSku);
                }
                #endregion

                // All adjusted SKUs are saved in one call, and only after every per-SKU adjustment
                // returned without throwing.
                await _goodsSkuRepository.UpdateManyAsync(goodsSkus).ConfigureAwait(false);

            }
            catch (Exception e)
            {
                // As in creation, the exception is logged and swallowed; when a unit of work is
                // active it is rolled back.
                _logger.LogError(e, $"商品规格库存调整异常！");
                if (CurrentUnitOfWork != null)
                {
                    await CurrentUnitOfWork.RollbackAsync().ConfigureAwait(false);
                }
            }

            return response;
        }

        /// <summary>
        /// 商品是否推荐
        /// </summary>
        /// <param name="id">商品Id</param>
        /// <param name="input">商品是否推荐请求入参</param>
        /// <returns>商品是否推荐响应对象</returns>
        [UnitOfWork]
        public async Task<GoodsCreateUpdateResponseDto> UpdateIsRecommendGoodsAsync(Guid id, GoodsIsRecommendRequestDto input)
        {
            // Result is never assigned here either, so success and failure return the same shape.
            GoodsCreateUpdateResponseDto response = new GoodsCreateUpdateResponseDto();

            try
            {
                var goods = await _goodsRepository.FindAsync(x => x.Id == id).ConfigureAwait(false);
                // A missing goods returns without calling the manager.
                if (goods is null)
                {
                    return response;
                }

                // The manager receives the tracked entity and the requested flag, and UpdateAsync
                // then saves that same entity.
                await _goodsManager.UpdateIsRecommendAsync(goods, input.IsRecommend).ConfigureAwait(false);

                await _goodsRepository.UpdateAsync(goods).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // This catch only logs; unlike the other two methods it does not call
                // RollbackAsync, so the exception is swallowed and the method returns the unset
                // response.
                _logger.LogError(e, $"更新是否推荐商品异常！");

            }

            return response;
        }
    }
}
