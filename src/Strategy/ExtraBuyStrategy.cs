/*
 * Applies a tiered add-on purchase offer to an order. It first copies every existing order line
 * into the output list. It then finds the highest spend tier that the order total reaches and
 * checks each requested add-on SKU against that tier's configured goods, stock and per-user
 * purchase limit. Accepted add-ons are appended at the tier price, together with the saving each
 * one gives. The method returns "ok" on success, and an empty string when a check fails or an
 * exception is thrown.
 */
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.Marketing;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Shop.Shop.Dto.ShopMarketing;
using QuaviNia.XTime.Shop.Shop.Dto.ShopOrder;
using Volo.Abp.Users;

namespace QuaviNia.XTime.Shop.Strategy;

public class ExtraBuyStrategy : AbstractShopMarketingStrategy
{
    /// <summary>
    /// Lookup of the goods configured for each marketing activity and tier, read by marketing id
    /// and DiscountLevel.
    /// </summary>
    private readonly IMarketingActivityGoodsRepository _marketingGoodsRepository;
    /// <summary>
    /// Supplies the user id that scopes the past-purchase count for the limit check.
    /// </summary>
    private readonly ICurrentUser _currentUser;
    /// <summary>
    /// Order lines that have already been placed, summed to enforce the tier's LimitCount.
    /// </summary>
    private readonly IOrderGoodsRepository _orderGoodsRepository;
    private readonly IGoodsRepository _goodsRepository;
    private readonly IGoodsSkuRepository _goodsSkuRepository;

    public ExtraBuyStrategy(IMarketingActivityGoodsRepository marketingGoodsRepository, ICurrentUser currentUser,
        IOrderGoodsRepository orderGoodsRepository, IGoodsRepository goodsRepository,
        IGoodsSkuRepository goodsSkuRepository)
    {
        _marketingGoodsRepository = marketingGoodsRepository;
        _currentUser = currentUser;
        _orderGoodsRepository = orderGoodsRepository;
        _goodsRepository = goodsRepository;
        _goodsSkuRepository = goodsSkuRepository;
    }

    /// <summary>
    /// 满减加价购
    /// </summary>
    /// <param name="shopOrderGoodsMarketingInfo"></param>
    /// <returns></returns>
    public override async Task<string> DoMarketingSubPrice(ShopOrderGoodsMarketingDto shopOrderGoodsMarketingInfo)
    {
        // Stays empty on every early return and in the catch block; only the full path sets it to
        // "ok".
        string Result = string.Empty;
        try
        {
            // The copied lines stay in NewShopOrderGoodsDto even when a later check returns an
            // empty string.
            foreach (var OrderGoods in shopOrderGoodsMarketingInfo.OldShopOrderGoodsMarketing)
            {
                var NewShopOrderGoods = new NewShopOrderGoodsDto();
                JsonHelper.CopyProperties(OrderGoods, NewShopOrderGoods);
                shopOrderGoodsMarketingInfo.NewShopOrderGoodsDto.Add(NewShopOrderGoods);
            }

            // With no add-on SKUs requested, the method skips straight to "ok" with only the
            // copied lines.
            if (shopOrderGoodsMarketingInfo.ExtraBuyGoodSku.Count > 0)
            {
                var configList = JsonHelper.Deserialize<List<ShopMarketingDiscountConfigDto>>(shopOrderGoodsMarketingInfo.Config);
                if (configList != null)
                {
                    var totalMoney = shopOrderGoodsMarketingInfo.OldShopOrderGoodsMarketing.Sum(x => x.ActualPrice);
                    // Picks the highest threshold the total reaches: with tiers of 100 and 200 and
                    // a total of 150, the 100 tier is chosen. A total below every threshold gives
                    // null, which returns an empty string.
                    var satisfyConfig = configList.Where(x => totalMoney >= x.ReachedDiscountOrderAmount)
                        .OrderByDescending(x => x.ReachedDiscountOrderAmount).FirstOrDefault();
                    if (satisfyConfig != null)
                    {
                        var limitGoodSku = await _marketingGoodsRepository.GetListAsync(x =>
                            x.MarketingId == shopOrderGoodsMarketingInfo.Id &&
                            x.DiscountLevel == satisfyConfig.DiscountLevel);
                        // If the tier has no configured goods, nothing is added, yet the method
                        // still returns "ok".
                        if (limitGoodSku.Count > 0)
                        {
                            // Every requested add-on must be configured for this tier and must not
                            // exceed its Stock. A single miss rejects the whole request.
                            foreach (var ExtraBuyGoodSku in shopOrderGoodsMarketingInfo.ExtraBuyGoodSku)
                            {
                                var ConfigGood = limitGoodSku.Where(x => x.SkuId == ExtraBuyGoodSku.SkuId)
                                    .FirstOrDefault();
                                if (ConfigGood == null)
                                {
                                    return Result;
                                }

                                if (ExtraBuyGoodSku.SkuCount > ConfigGood.Stock)
                                {
                                    return Result;
                                }
                            }

                            var ExtraBuyGoodSkuIds = shopOrderGoodsMarketingInfo.ExtraBuyGoodSku.Select(x => x.SkuId)
                                .ToList();
                            // Because every requested SKU passed the loop above, this list holds
                            // each requested SKU's tier entry.
                            var limitGoods = limitGoodSku.Where(g => ExtraBuyGoodSkuIds.Contains(g.SkuId)).ToList();
                            if (limitGoods.Count > 0)
                            {
                                //加价购限制商品数
                                var limitGoodSkuIds = limitGoodSku.Select(x => x.SkuId).ToList();
                                //已购买数
                                var hasBuyCount = (await _orderGoodsRepository.GetQueryableAsync()).Where(x =>
                                        x.MarketingId == shopOrderGoodsMarketingInfo.Id &&
                                        x.UserId == _currentUser.Id && limitGoodSkuIds.Contains(x.SKUId) &&
                                        x.OrderStatus != OrderStatus.新建订单)
                                    .Sum(x => x.Count);
                                //配置内的商品
                                var limitContainSkuIds = limitGoods.Select(x => x.SkuId).ToList();
                                // Requested add-on lines whose SKU is configured for the tier;
                                // their counts are added to past purchases.
                                var limitContainGoodsSkuList = shopOrderGoodsMarketingInfo.ExtraBuyGoodSku.Where(x =>
                                    limitContainSkuIds.Contains(x.SkuId)).ToList();
                                // For example, with 2 already bought, 2 now requested and a
                                // LimitCount of 3, the sum of 4 exceeds the limit and the request
                                // is rejected. Orders with status 新建订单 are excluded from the past
                                // count.
                                if ((hasBuyCount + limitContainGoodsSkuList.Sum(x => x.SkuCount)) > satisfyConfig.LimitCount)
                                {
                                    return Result;
                                }
                                // SKU and goods records supply the supplier, the listed price and
                                // the goods id for each new order line.
                                var skuList = (await _goodsSkuRepository.GetListAsync(x =>
                                    limitContainSkuIds.Contains(x.Id))).ToList();
                                if (skuList.Count == 0)
                                {
                                    return Result;
                                }

                                var goodIds = skuList.Select(x => x.GoodsId).ToList();
                                var goodList = (await _goodsRepository.GetListAsync(x => goodIds.Contains(x.Id)))
                                    .ToList();
                                if (goodList.Count == 0)
                                {
                                    return Result;
                                }

                                foreach (var limitContainGoodsSku in limitContainGoodsSkuList)
                                {
                                    // If any SKU or goods record is not found, the method returns
                                    // early. Lines already appended in earlier iterations stay in
                                    // the list.
                                    var sku = skuList.Where(x => x.Id == limitContainGoodsSku.SkuId).FirstOrDefault();
                                    if (sku == null)
                                    {
                                        return Result;
                                    }

                                    var good = goodList.Where(x => x.Id == sku.GoodsId).FirstOrDefault();
                                    if (good == null)
                                    {
                                        return Result;
                                    }

                                    // The tier entry supplies PresentPrice, the per-unit add-on
                                    // price charged for this SKU.
                                    var ReachStanderGoods = limitGoods.Where(x => x.SkuId == limitContainGoodsSku.SkuId)
                                        .FirstOrDefault();
                                    // ActualPrice is the count times PresentPrice; for example, 2
                                    // units at 10 give 20. Price keeps the SKU's listed price.
                                    var newShopOrderGoodsDto = new NewShopOrderGoodsDto()
                                    {
                                        GoodsId = good.Id,
                                        SupplierId = good.SupplierId,
                                        SkuId = sku.Id,
                                        Price = sku.Price,
                                        ActualPrice = limitContainGoodsSku.SkuCount * ReachStanderGoods.PresentPrice,
                                        SkuCount = limitContainGoodsSku.SkuCount,
                                        MarketingId = shopOrderGoodsMarketingInfo.Id,
                                        MarketingType = shopOrderGoodsMarketingInfo.Type,
                                        OrderGoodsType = OrderGoodsType.加价购商品
                                    };
                                    // ExtraBuyAmount is the saving against the requested line's
                                    // own price. An equity card price takes precedence when
                                    // present; for example, at 30 per unit with 2 units and a
                                    // PresentPrice of 10, the saving is 60 - 20 = 40.
                                    if (limitContainGoodsSku.EquityCardPrice != null)
                                    {
                                        newShopOrderGoodsDto.ExtraBuyAmount =
                                            limitContainGoodsSku.EquityCardPrice.Price * limitContainGoodsSku.SkuCount -
                                            limitContainGoodsSku.SkuCount * ReachStanderGoods.PresentPrice;
                                    }
                                    else
                                    {
                                        newShopOrderGoodsDto.ExtraBuyAmount =
                                            limitContainGoodsSku.Price * limitContainGoodsSku.SkuCount -
                                            limitContainGoodsSku.SkuCount * ReachStanderGoods.PresentPrice;
                                    }

                                    // Each add-on is appended after the copied original lines.
                                    shopOrderGoodsMarketingInfo.NewShopOrderGoodsDto.Add(newShopOrderGoodsDto);
                                }
                            }
                        }
                    }
                    else
                    {
                        return Result;
                    }
                }
                else
                {
                    return Result;
                }
            }

            // Reached when there are no add-ons, when the tier has no configured goods, or when
            // all add-ons were appended.
            Result = "ok";
        }
        catch (Exception)
        {
        }

        // Any exception is swallowed, so callers see only the empty string and must treat it as a
        // failure.
        return Result;
    }
}
