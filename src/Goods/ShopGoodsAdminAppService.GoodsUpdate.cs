/*
 * Updates an existing product in one call. It first checks that the product, its detail record and
 * the requested supplier exist, and that no running marketing activity covers the product. It then
 * rewrites the product fields, category links, tags and variants, and the serialized config on the
 * detail record. Equity card entries in the request get their ICO copied from the stored cards
 * before they are serialized into the product and its variants. The response carries Result true,
 * the product id and one summary per created or updated variant; an early check that fails returns
 * Result false before anything is written.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Goods.Admin.Dto;
using QuaviNia.XTime.Site.Enum;

namespace QuaviNia.XTime.Shop.Goods
{
    /// <summary>
    /// 商品后台相关服务接口
    /// </summary>
    public partial class ShopGoodsAdminAppService : ApplicationService, IShopGoodsAdminAppService
    {
        /// <summary>
        /// id picks the product to edit. GoodsBasicInfo, GoodsSkus, StockAndPurchaseLimits,
        /// DistributionConfig and DeliveryConfigs on input are dereferenced without null checks, so
        /// a null one throws, and the catch turns that into Result false.
        /// </summary>
        public async Task<GoodsCreateUpdateResponseDto> UpdateGoodsAsync(Guid id, GoodsUpdateRequestDto input)
        {
            // Result keeps its default until the final assignments run, so every return before
            // them reports failure.
            var result = new GoodsCreateUpdateResponseDto();
            // Every failure is logged and swallowed, so the caller only sees Result false. Writes
            // made before the failure are rolled back.
            try
            {
                //获取商品对象
                var goods = await _goodsRepository.FindAsync(x => x.Id == id, true);
                if (goods == null)
                    return result;
                var goodsInfo = await _goodsInfoRepository.FindAsync(x => x.GoodsId == id, true);
                if (goodsInfo == null)
                    return result;
                // The supplier is looked up by the requested SupplierId, not the stored one, so
                // naming an unknown supplier refuses the edit; supplier.Id is also copied into
                // every variant summary.
                var supplier = await _supplierRepository.FindAsync(x => x.Id == input.GoodsBasicInfo.SupplierId);
                if (supplier == null)
                    return result;

                var marketingList = await _marketingRepository.GetQueryableAsync();

                // Activity-goods rows are left-joined to their activities. A row matches when its
                // activity has GoodsJoinType 1 (whatever product the row names) or the row names
                // this product, and the activity has Status 1 and the current local time lies
                // between StartTime and EndTime inclusive.
                var marketingGoods = (await _marketingActivityGoodsRepository.GetQueryableAsync())
                    .GroupJoin(marketingList,
                        marketingGoods => marketingGoods.MarketingId,
                        marketing => marketing.Id,
                        (marketingGoods, m) => new { marketingGoods, m }
                    )
                    .SelectMany(h => h.m.DefaultIfEmpty(), (h, mm) => new { Marketing = mm, MarketingGoods = h.marketingGoods })
                    .Where(x => ((int)x.Marketing.GoodsJoinType == 1 || x.MarketingGoods.GoodsId == id) && (int)x.Marketing.Status == 1 && DateTime.Now >= x.Marketing.StartTime && DateTime.Now <= x.Marketing.EndTime)
                    .ToList();

                // One match is enough to refuse the whole edit while that activity is running.
                if (marketingGoods.Any())
                    return result;

                // equityCards stays a query, so each Where, Any and FirstOrDefault below runs
                // against the store on its own.
                var equityCards = await _equityCardsRepository.GetQueryableAsync();
                //商品权益卡处理
                if (input.GoodsBasicInfo.EquityCardPrice != null && input.GoodsBasicInfo.EquityCardPrice.Any())
                {
                    var equityCardIds = input.GoodsBasicInfo.EquityCardPrice.Select(x => x.Id);
                    // Only request entries whose Id matches a stored card are touched; unmatched
                    // entries keep whatever ICO the client sent.
                    var ec = equityCards.Where(x => equityCardIds.Contains(x.Id));
                    if (ec.Any())
                    {
                        foreach (var item in input.GoodsBasicInfo.EquityCardPrice)
                        {
                            var equityCard = ec.FirstOrDefault(x => x.Id == item.Id);
                            if (equityCard != null)
                            {
                                // The stored ICO replaces the client's value, and that is what
                                // ends up in the JSON handed to the product update.
                                item.ICO = equityCard.ICO;
                            }
                        }
                    }
                }
                //规格价格处理
                var skus = input.GoodsSkus.Where(x => x.EquityCardPrice != null && x.EquityCardPrice.Any());
                if (skus.Any())
                {
                    // Each variant's card list is resolved the same way, feeding the JSON saved
                    // with created and updated variants.
                    foreach (var sku in skus)
                    {
                        var skuEquityCardIds = sku.EquityCardPrice?.Select(x => x.Id);
                        var ec = equityCards.Where(x => skuEquityCardIds.Contains(x.Id));
                        if (ec.Any())
                        {
                            foreach (var item in sku.EquityCardPrice)
                            {
                                var equityCard = ec.FirstOrDefault(x => x.Id == item.Id);
                                if (equityCard != null)
                                {
                                    item.ICO = equityCard.ICO;
                                }
                            }
                        }
                    }
                }
                //规格计算
                var createSkus = input.GoodsSkus.Where(x => x.SkuId == null || x.SkuId == Guid.Empty).ToList();
                // A null or Guid.Empty SkuId means a new variant. Example: rows with SkuId null,
                // Guid.Empty and X give two creates and one update of X.
                var updateSkus = input.GoodsSkus.Where(x => x.SkuId != null && x.SkuId != Guid.Empty).ToList();
                // Stored variants are loaded once; an update whose SkuId is not among them is
                // skipped without error or summary.
                var goodsSkus = await _goodsSkuRepository.GetListAsync(x => x.GoodsId == id);
                // When LMItemId is set, variants may only be updated. Any new variant or any
                // delete request refuses the whole edit; a missing DeleteSkuId deletes nothing.
                if (!string.IsNullOrEmpty(goods.LMItemId) && (createSkus.Any() || !input.DeleteSkuId.IsNullOrEmpty()))
                    return result;
                // Appointment opening forces status ToBeOnline, whatever Status the client sent.
                if (input.GoodsBasicInfo.OpeningTimeType == GoodsOpeningTimeType.AppointmentTimeOpening)
                    input.GoodsBasicInfo.Status = GoodsStatus.ToBeOnline;
                // Thumbs are joined with commas, not serialized as JSON: ["a.jpg","b.jpg"] becomes
                // "a.jpg,b.jpg".
                string json = input.GoodsBasicInfo.Thumbs.JoinAsString(",");
                // Many positional arguments are fixed constants passed as they stand. A null
                // OpeningTime falls back to the current local time, and a null product card list
                // is saved as an empty string.
                await _goodsManager.UpdateAsync(goods, input.GoodsBasicInfo.Name, input.GoodsBasicInfo.Synopsis, input.GoodsBasicInfo.ShareSynopsis, string.Empty, input.GoodsBasicInfo.Type, json, input.GoodsBasicInfo.VideoUrl, input.GoodsBasicInfo.Price, input.GoodsBasicInfo.MarketPrice, input.GoodsBasicInfo.CostPrice, 5, input.StockAndPurchaseLimits.ReduceStockType, 0, 0, 0, input.StockAndPurchaseLimits.MinBuy, 0, 0, 0, 0, 0, 0, 0, input.DistributionConfig.IsDistribution, false, 0, false, string.Empty,string.Empty, input.GoodsBasicInfo.IsAllowExchangeGoods, input.GoodsBasicInfo.IsAllowReturn, input.GoodsBasicInfo.IsAutoRefund, DateTime.MaxValue, Guid.Empty, 0, input.GoodsBasicInfo.Status, input.GoodsBasicInfo.OpeningTimeType, input.GoodsBasicInfo.OpeningTime == null ? DateTime.Now : (DateTime)input.GoodsBasicInfo.OpeningTime,input.GoodsBasicInfo.IsGift, input.GoodsBasicInfo.PurchaseButton, input.GoodsBasicInfo.IsRecommend, input.GoodsBasicInfo.EquityCardPrice != null ? JsonConvert.SerializeObject(input.GoodsBasicInfo.EquityCardPrice) : "", input.GoodsBasicInfo.SupplierId);
                await _goodsRepository.UpdateAsync(goods);
                // Both lists receive the same stored category ids: one feeds the delete filter,
                // the other strips already-linked ids from the request.
                var goodsCategories = await _goodsCategoriesRepository.GetListAsync(x => x.GoodsId == id);
                List<Guid> deleteCategoriesIdList = new List<Guid>();
                List<Guid> oldCategoriesIdList = new List<Guid>();

                goodsCategories.ForEach(x => { deleteCategoriesIdList.Add(x.CategoryId); oldCategoriesIdList.Add(x.CategoryId); });
                // With no stored links there is nothing to delete.
                if (!deleteCategoriesIdList.IsNullOrEmpty())
                {
                    // Existing category links the client dropped are deleted. The ones the client kept
                    // stay, and are taken out of the request so they are not inserted again.
                    await _goodsCategoriesRepository.DeleteAsync(x => x.GoodsId == id && deleteCategoriesIdList.Contains(x.CategoryId) && !input.GoodsBasicInfo.CategoryIds.Contains(x.CategoryId));
                }

                // List.Remove drops only the first match, so a request listing B twice keeps one
                // B, which is then inserted next to the stored B.
                oldCategoriesIdList.ForEach(x =>
                {
                    // Example: stored {A,B} and requested {B,C}. A is deleted, B stays and only C
                    // is inserted, so the product ends up with B and C. This works on the request
                    // list itself, so the request is changed in place.
                    input.GoodsBasicInfo.CategoryIds.Remove(x);
                });
                // Only the ids left after stripping are created, carrying the product's channel
                // and site.
                if (!input.GoodsBasicInfo.CategoryIds.IsNullOrEmpty())
                {
                    var newCaterIds = await _goodsCategoriesManager.CreateManyAsync(goods.Id, goods.ChannelId, goods.ChannelCode, input.GoodsBasicInfo.CategoryIds, goods.SiteId, goods.SiteCode);
                    await _goodsCategoriesRepository.InsertManyAsync(newCaterIds);
                }

                // Tags are replaced outright: every existing link is deleted before links are
                // rebuilt from the requested names.
                await _goodsTagsRepository.DeleteAsync(x => x.GoodsId == id);
                var TagIdList = await SelectTagListAsync(input.GoodsBasicInfo.TagNames, TagType.Product);
                // With no tags found for the names, the product is left with no tag links.
                if (TagIdList.Any())
                {
                    List<(Guid, string)> tagNames = new List<(Guid id, string name)>();
                    foreach (var item in TagIdList)
                    {
                        tagNames.Add((item.Id, item.Name));
                    }
                    var createGoodTagss = await _goodsTagsManager.CreateManyAsync(id, tagNames);
                    await _goodsTagsRepository.InsertManyAsync(createGoodTagss);
                }
                // Summaries collect one entry per created or updated variant, in that order, and
                // become the response's SkuInfoDtos.
                List<GoodsSkuInfoDto> skuInfoDtos = new List<GoodsSkuInfoDto>();
                List<GoodsSKU> createNewSkus = new List<GoodsSKU>();

                if (createSkus.Any())
                {
                    foreach (var item in createSkus)
                    {
                        // Each new variant gets a fresh id from GuidGenerator. item.Price is
                        // passed twice, MinBuy comes from the product-level limits, and a missing
                        // delivery template becomes Guid.Empty. Channel, site and status come from
                        // the product.
                        var newSku = await _goodsSkuManager.CreateAsync(GuidGenerator.Create(), goods.Id, item.Title, item.Name, item.BarCode, item.Specifications, item.Price, item.MarketPrice, item.CostPrice, item.Price, item.Stock, 3, 0, 0, 0, input.StockAndPurchaseLimits.MinBuy, 0, 0, 0, item.Thumb, item.Images, input.GoodsBasicInfo.Type, 0, 0, 0, 0, 0, 0, 0, false, false, decimal.Zero, 0, false, input.DeliveryConfigs.DeliveryTemplateId == null ? Guid.Empty : input.DeliveryConfigs.DeliveryTemplateId.Value,string.Empty, string.Empty, Guid.Empty, goods.ChannelId, goods.ChannelCode, goods.SiteId, goods.SiteCode, item.Sort, goods.Status, item.IsDefaults, item.EquityCardPrice == null ? "" : JsonConvert.SerializeObject(item.EquityCardPrice), item.LMSkuId);

                        createNewSkus.Add(newSku);
                        // Product fields are read after the product update, so the summary shows
                        // the new name, type and limits.
                        var goodsSkuInfoDto = new GoodsSkuInfoDto()
                        {
                            GoodsId = goods.Id,
                            GoodsName = goods.Name,
                            GoodsCode = goods.Code,
                            MinBuy = goods.MinBuy,
                            Type = goods.Type,
                            IsGift = goods.IsGift,
                            SupplierId = supplier.Id,
                            ReduceStockType = goods.ReduceStockType,
                            SkuId = newSku.Id,
                            SkuCode = newSku.Code,
                            SkuName = newSku.Name,
                            SkuThumb = newSku.Thumb,
                            SkuCostPrice = newSku.CostPrice,
                            SkuPrice = newSku.Price,
                            SkuStock = newSku.Stock,
                            SkuMarketPrice = newSku.MarketPrice,
                            Specifications = newSku.Specifications,
                            Title = newSku.Title,
                            LMSkuId = newSku.LMSkuId
                        };
                        skuInfoDtos.Add(goodsSkuInfoDto);
                    }
                }
                // Called even when no variant is new, in which case the list is empty.
                await _goodsSkuRepository.InsertManyAsync(createNewSkus);

                List<GoodsSKU> updateReNewSkus = new List<GoodsSKU>();
                if (updateSkus.Any())
                {
                    foreach (var item in updateSkus)
                    {
                        // Matching uses only this product's stored variants, so an id from another
                        // product finds nothing.
                        var oldSku = goodsSkus.Find(x => x.Id == item.SkuId);
                        if (oldSku != null)
                        {
                            // Takes the same values as creation, but no channel, site or LMSkuId
                            // is passed, so the summary reads LMSkuId from the stored variant.
                            await _goodsSkuManager.UpdateAsync(oldSku, item.Title, item.Name, item.BarCode, item.Specifications, item.Price, item.MarketPrice, item.CostPrice, item.Price, item.Stock, 3, 0, 0, 0, input.StockAndPurchaseLimits.MinBuy, 0, 0, 0, item.Thumb, item.Images, input.GoodsBasicInfo.Type, 0, 0, 0, 0, 0, 0, 0, false, false, decimal.Zero, 0, false, input.DeliveryConfigs.DeliveryTemplateId == null ? Guid.Empty : input.DeliveryConfigs.DeliveryTemplateId.Value,string.Empty, string.Empty, Guid.Empty, item.Sort, goods.Status, item.IsDefaults, item.EquityCardPrice == null ? "" : JsonConvert.SerializeObject(item.EquityCardPrice));

                            updateReNewSkus.Add(oldSku);
                            var goodsSkuInfoDto = new GoodsSkuInfoDto()
                            {
                                GoodsId = goods.Id,
                                GoodsName = goods.Name,
                                GoodsCode = goods.Code,
                                MinBuy = goods.MinBuy,
                                Type = goods.Type,
                                IsGift = goods.IsGift,
                                SupplierId = supplier.Id,
                                ReduceStockType = goods.ReduceStockType,
                                SkuId = oldSku.Id,
                                SkuCode = oldSku.Code,
                                SkuName = oldSku.Name,
                                SkuThumb = oldSku.Thumb,
                                SkuCostPrice = oldSku.CostPrice,
                                SkuPrice = oldSku.Price,
                                SkuStock = oldSku.Stock,
                                SkuMarketPrice = oldSku.MarketPrice,
                                Specifications = oldSku.Specifications,
                                Title = oldSku.Title,
                                LMSkuId = oldSku.LMSkuId
                            };
                            skuInfoDtos.Add(goodsSkuInfoDto);
                        }
                    }
                }
                // All changed variants are written in one call after the loop.
                await _goodsSkuRepository.UpdateManyAsync(updateReNewSkus);
                if (!input.DeleteSkuId.IsNullOrEmpty())
                {
                    // The GoodsId filter limits deletion to this product's variants; ids of other
                    // products in DeleteSkuId are ignored.
                    await _goodsSkuRepository.DeleteAsync(x => x.GoodsId == id && input.DeleteSkuId.Contains(x.Id));
                }

                // A percentage is kept only when distribution is on and the value is positive.
                // Example: IsDistribution true with PercentLv1 -5 and PercentLv2 10 gives 0 and
                // 10; IsDistribution false gives 0 and 0.
                DistributionConfigDto distributionConfigDto = new DistributionConfigDto()
                {
                    IsDistribution = input.DistributionConfig.IsDistribution,
                    PercentLv1 = input.DistributionConfig.IsDistribution ? (input.DistributionConfig.PercentLv1 > 0 ? input.DistributionConfig.PercentLv1 : 0) : 0,
                    PercentLv2 = input.DistributionConfig.IsDistribution ? (input.DistributionConfig.PercentLv2 > 0 ? input.DistributionConfig.PercentLv2 : 0) : 0,
                };
                // Delivery, purchase limits, gifts and distribution settings are bundled into one
                // config object for the detail record.
                var goodsInfoConfig = new GoodsInfoConfigDto()
                {
                    Delivery = input.DeliveryConfigs,
                    LimitsPurchases = input.StockAndPurchaseLimits.LimitPurchase,
                    Gifts = input.Gifts,
                    Distribution = distributionConfigDto
                };
                // Despite its name, deductionRate holds the whole config serialized as JSON.
                var deductionRate = JsonHelper.SerializeObject(goodsInfoConfig);
                // Content and config are both set on the tracked detail entity before the single
                // repository update below writes them.
                await _goodsInfoManager.UpdateContentAsync(goodsInfo, input.GoodsInfoIntroduce);
                await _goodsInfoManager.UpdateConfigAsync(goodsInfo, deductionRate);
                await _goodsInfoRepository.UpdateAsync(goodsInfo);
                // These fields are set only after every write has completed.
                result.Result = true;
                result.GoodsId = goods.Id;
                result.SkuInfoDtos = skuInfoDtos;
            }
            catch (Exception ex)
            {
                // The exception is logged, and the request ends with Result false.
                _logger.LogError(ex, "更新商品异常！");
                // Without an active unit of work nothing is rolled back.
                if (CurrentUnitOfWork != null)
                {
                    await CurrentUnitOfWork.RollbackAsync().ConfigureAwait(false);
                }
            }
            // Success and caught failures both return here; the early returns above hand back the
            // same default, failed result.
            return result;
        }
    }
}
