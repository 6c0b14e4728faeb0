/*
 * Builds goods details for a list of SKU IDs by joining each SKU to its parent goods record,
 * keeping only goods in Normal status, and returning the results in the order the IDs were
 * requested. Each result gets copied goods and SKU fields, equity card prices filled in from
 * equity card records, the goods config, and one marketing activity taken from
 * GetMarketingInfoListBySKUAsync. The current user's order rows supply a bought count for
 * limited-time activities. Any exception is logged and rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Volo.Abp.Application.Services;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Shop.Goods.Public;
using QuaviNia.XTime.Shop.Goods.Public.Dto;

using QuaviNia.XTime.Shop.Marketing.Dto.Public;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Shop.Enum;
using Microsoft.Extensions.Logging;

namespace QuaviNia.XTime.Shop.Goods
{
    public partial class ShopGoodsPublicAppService : ApplicationService, IShopGoodsPublicAppService
    {

        /// <summary>
        /// SKU获取商品信息接口
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<ShopGoodsBySKUResponseDto> ShopGoodsBySKUAsync(ShopGoodsBySKURequestDto input)
        {
            var res = new ShopGoodsBySKUResponseDto();
            try
            {
                var resData = new ShopGoodsBySKUResponseDto();
                // An empty ID list returns a response whose SKUGoods is never set; a null SkuIds
                // throws here and is logged and rethrown by the catch.
                if (input.SkuIds.Count == 0) { return res; }
                var marketingInfo = await GetMarketingInfoListBySKUAsync(input);

                // These order rows are only used below to compute BuyCount. Rows whose OrderStatus
                // casts to 1 are excluded.
                var orderGoods = await _orderGoodsRepository.GetListAsync(x => input.SkuIds.Contains(x.SKUId) && x.UserId == CurrentUser.Id && (int)x.OrderStatus != 1);
                var skuQueryable = await _goodsSkuRepository.GetQueryableAsync();
                var shopGoodsQueryable = await _goodsRepository.GetQueryableAsync();
                // The join and the filter stay as queries until ToList below, so the database is
                // hit once for all SKUs.
                var skuGoodsEfa = skuQueryable.Join(shopGoodsQueryable, shopGoodsSKU => shopGoodsSKU.GoodsId, shopGoods => shopGoods.Id, (shopGoodsSKU, shopGoods) => new { ShopGoods = shopGoods, ShopGoodsSKU = shopGoodsSKU });
                // Duplicates are removed only for the query; the loop below walks input.SkuIds, so
                // a repeated ID yields a repeated entry.
                var skus = input.SkuIds.Distinct().ToList(); // 优化：使用IN操作，避免循环查询
                var shopGoodsSKUQueryable = skuGoodsEfa.Where(x => skus.Contains(x.ShopGoodsSKU.Id) && x.ShopGoods.Status == ShopGoodsStatus.Normal);
                var skuGoodsList = shopGoodsSKUQueryable.ToList(); // 一次性查询所有数据
                // When no SKU matches, SKUGoods is left unassigned rather than set to an empty
                // list.
                if (skuGoodsList.Count > 0)
                {
                    var arrSKUGoods = new List<SKUGoods>();
                    foreach (var item in input.SkuIds)
                    {
                        // IDs with no match (unknown SKU or goods not Normal) are skipped
                        // silently.
                        var shopGoodsSKU = skuGoodsList.Where(x => x.ShopGoodsSKU.Id == item).FirstOrDefault();
                        if (shopGoodsSKU != null)
                        {
                            var skuInfo = new SKUGoods
                            {
                                SKUId = shopGoodsSKU.ShopGoodsSKU.Id
                            }; skuInfo.GoodsInfo = new Public.Dto.GoodsInfo();
                            JsonHelper.CopyProperties(shopGoodsSKU.ShopGoods, skuInfo.GoodsInfo);
                            // Thumb is stored as comma-separated text, e.g. "a.jpg,b.jpg" becomes
                            // ["a.jpg", "b.jpg"].
                            skuInfo.GoodsInfo.Thumb = shopGoodsSKU.ShopGoods.Thumb.Split(",").ToList();
                            if (!string.IsNullOrEmpty(shopGoodsSKU.ShopGoods.EquityCardPrice))
                            {
                                // The stored value is a JSON array of prices; each entry is
                                // enriched with one equity card query per card, and entries
                                // without a matching card keep their deserialized values.
                                var equityCardPrice = JsonConvert.DeserializeObject<List<EquityCardPriceDto>>(shopGoodsSKU.ShopGoods.EquityCardPrice);
                                if (equityCardPrice.Count > 0)
                                {
                                    foreach (var equityCard in equityCardPrice)
                                    {
                                        var eqData = await _equityCardsRepository.GetListAsync(x => x.Id == equityCard.Id);
                                        var eqInfo = eqData.FirstOrDefault();
                                        if (eqInfo != null)
                                        {
                                            equityCard.Name = eqInfo.Name;
                                            equityCard.Synopsis = eqInfo.Synopsis;
                                            equityCard.ActivationPrice = eqInfo.Price;
                                        }
                                    }
                                    // Assigned only when the array has at least one entry.
                                    skuInfo.GoodsInfo.EquityCardPrice = equityCardPrice;
                                }
                            }
                            // Only the first goods info row for the goods is used, and Config is
                            // parsed only when that row exists and its Config is non-empty.
                            var goodsInfo = await _goodsInfoRepository.GetListAsync(x => x.GoodsId == shopGoodsSKU.ShopGoods.Id);
                            var goodsInfoData = goodsInfo.FirstOrDefault();
                            if (!string.IsNullOrEmpty(goodsInfoData?.Config))
                                skuInfo.GoodsInfo.Config = JsonConvert.DeserializeObject<GoodsInfoConfigDto>(goodsInfoData.Config);

                            skuInfo.GoodsSKUInfo = new GoodsSKUInfo();
                            JsonHelper.CopyProperties(shopGoodsSKU.ShopGoodsSKU, skuInfo.GoodsSKUInfo);
                            // Same enrichment as the goods-level prices, but from the SKU's own
                            // JSON and stored on GoodsSKUInfo.
                            if (!string.IsNullOrEmpty(shopGoodsSKU.ShopGoodsSKU.EquityCardPrice))
                            {
                                var equityCardPrice = JsonConvert.DeserializeObject<List<EquityCardPriceDto>>(shopGoodsSKU.ShopGoodsSKU.EquityCardPrice);
                                if (equityCardPrice.Count > 0)
                                {
                                    foreach (var equityCard in equityCardPrice)
                                    {
                                        var eqData = await _equityCardsRepository.GetListAsync(x => x.Id == equityCard.Id);
                                        var eqInfo = eqData.FirstOrDefault();
                                        if (eqInfo != null)
                                        {
                                            equityCard.Name = eqInfo.Name;
                                            equityCard.Synopsis = eqInfo.Synopsis;
                                            equityCard.ActivationPrice = eqInfo.Price;
                                        }
                                    }
                                    skuInfo.GoodsSKUInfo.EquityCardPrice = equityCardPrice;
                                }
                            }

                            if (marketingInfo != null && marketingInfo.Count > 0)
                            {
                                // A Newstore activity takes priority: the first one is attached to
                                // every SKU, whether or not its GoodsList holds that SKU, and
                                // BuyCount is not computed.
                                var newstore = marketingInfo.Where(x => x.GoodsJoinType == ShopMarketingGoodsJoinType.Newstore).ToList();
                                if (newstore.Count > 0)
                                {
                                    skuInfo.MarketingInfo = newstore[0];
                                }
                                else
                                {
                                    // Without a Newstore activity, the first activity in list
                                    // order whose GoodsList contains this SKU is chosen, and the
                                    // break stops at it.
                                    foreach (var info in marketingInfo)
                                    {
                                        if (info.GoodsList != null && info.GoodsList.Count > 0)
                                        {
                                            var goodsData = info.GoodsList.Where(x => x.SkuId == shopGoodsSKU.ShopGoodsSKU.Id).FirstOrDefault();
                                            if (goodsData != null)
                                            {
                                                if (info.Type == ShopMarketingType.LimitedTimePurchase || info.Type == ShopMarketingType.LimitSecondKill)
                                                {
                                                    // Sums Count over the user's order rows for this
                                                    // SKU, e.g. rows with counts 2 and 3 give BuyCount
                                                    // 5; other activity types leave BuyCount at its
                                                    // default.
                                                    skuInfo.BuyCount = orderGoods.Where(x => x.SKUId == shopGoodsSKU.ShopGoodsSKU.Id).Sum(x => x.Count);
                                                }
                                                skuInfo.MarketingInfo = info;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            arrSKUGoods.Add(skuInfo);
                        }
                    }
                    resData.SKUGoods = arrSKUGoods;
                }
                // Reached only on success, so the returned object is either the empty response
                // from the early exit or this filled one.
                res = resData;
            }
            catch (Exception ex)
            {
                // The full exception text, stack included, goes into the message; throw then
                // rethrows with the original stack intact.
                _logger.LogError("SKU获取商品信息异常：" + ex.ToString());
                throw;
            }
            return res;
        }
    }
}
