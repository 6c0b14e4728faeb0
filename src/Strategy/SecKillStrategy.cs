/*
 * Prices goods under a time-limited special price. Without a purchase limit, every unit gets
 * MarketingPrice. With a limit, the current user's earlier orders for the same promotion and SKU
 * count against LimitCount; units within the remaining allowance get MarketingPrice, and the rest
 * are either sold at the normal price or make the call fail, depending on ExceedBuyType. Each
 * priced portion is appended to the input's NewShopOrderGoodsDto list. The method returns "ok" on
 * success and an empty string when the config is null, stock is short, the limit is refused, or an
 * exception is thrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Shop.Shop.Dto.ShopMarketing;
using QuaviNia.XTime.Shop.Shop.Dto.ShopOrder;
using QuaviNia.XTime.Shop.Shop.Strategy;
using Volo.Abp.Users; 

namespace QuaviNia.XTime.Shop.Strategy
{
    /// <summary>
    /// Takes the current user and the order goods repository through its constructor to count how
    /// many units the user has already bought.
    /// </summary>
    public class SecKillStrategy : AbstractShopMarketingStrategy
    {
        private readonly ICurrentUser _currentUser;
        private readonly IOrderGoodsRepository _orderGoodsRepository;
        
        public SecKillStrategy(ICurrentUser currentUser, IOrderGoodsRepository orderGoodsRepository) {
            _currentUser = currentUser;
            _orderGoodsRepository = orderGoodsRepository;
        }
        
        /// <summary>
        /// Lines are handled in order and appended as they go, so a failure on a later line returns
        /// an empty string while the lines for earlier ones are already in NewShopOrderGoodsDto.
        /// </summary>
        public override async Task<string> DoMarketingSubPrice(ShopOrderGoodsMarketingDto shopOrderGoodsMarketingInfo)
        {
            string result = String.Empty;
            try
            {
                var config = JsonHelper
                    .Deserialize<ShopMarketingTimeLimitConfigDto>(shopOrderGoodsMarketingInfo.Config);
                if (config != null)
                {
                    // With IsPurChase off, no per-user limit applies.
                    if (!config.IsPurChase)
                    {
                        foreach (var OrderGoods in shopOrderGoodsMarketingInfo.OldShopOrderGoodsMarketing)
                        {
                            // A line asking for more than the promotion's MarketingStock fails the
                            // whole call.
                            if (OrderGoods.SkuCount > OrderGoods.MarketingStock)
                            {
                                return result;
                            }
                            decimal newActualPrice = decimal.Multiply(OrderGoods.MarketingPrice, OrderGoods.SkuCount);
                            NewShopOrderGoodsDto NewShopOrderGoods = new NewShopOrderGoodsDto();
                            JsonHelper.CopyProperties(OrderGoods, NewShopOrderGoods);
                            NewShopOrderGoods.ActualPrice = newActualPrice;
                            // The saving is the line's incoming ActualPrice minus the promotional
                            // total; for example, ActualPrice 100 for 2 units at MarketingPrice 35
                            // gives 70 and a SecKillAmount of 30.
                            NewShopOrderGoods.SecKillAmount = OrderGoods.ActualPrice - newActualPrice;
                            // An OrderExpire of 0 keeps the close time copied from the order line,
                            // and any other value replaces it.
                            NewShopOrderGoods.CloseTimeMinutes =
                                config.OrderExpire == 0 ? NewShopOrderGoods.CloseTimeMinutes : config.OrderExpire;
                            NewShopOrderGoods.MarketingId = shopOrderGoodsMarketingInfo.Id;
                            NewShopOrderGoods.MarketingType = shopOrderGoodsMarketingInfo.Type;
                            shopOrderGoodsMarketingInfo.NewShopOrderGoodsDto.Add(NewShopOrderGoods);
                        }
                    }
                    else
                    {
                        foreach (var OrderGoods in shopOrderGoodsMarketingInfo.OldShopOrderGoodsMarketing)
                        {
                            if ((decimal)OrderGoods.SkuCount > OrderGoods.MarketingStock)
                            {
                                return result;
                            }

                            // Before history is checked, the line splits into units within
                            // LimitCount and units beyond it; LimitCount 3 with SkuCount 5 gives 3
                            // and 2.
                            int noExceedCount =
                                OrderGoods.SkuCount >= config.LimitCount ? config.LimitCount : OrderGoods.SkuCount;
                            int exceedCount = OrderGoods.SkuCount > config.LimitCount
                                ? OrderGoods.SkuCount - config.LimitCount
                                : 0;
                            // Sums the units this user already holds for this promotion and SKU
                            // across every order status except 待支付, with one query per order line
                            // inside the loop.
                            var hasBuyCount = (await _orderGoodsRepository.GetQueryableAsync()).Where(x =>
                                x.MarketingId == shopOrderGoodsMarketingInfo.Id &&
                                x.SKUId == OrderGoods.SkuId &&
                                x.UserId == _currentUser.Id &&
                                x.OrderStatus != OrderStatus.待支付)
                                .Sum(x => x.Count);
                            if (hasBuyCount > 0)
                            {
                                // Once the allowance is used up, every unit in this order is over
                                // the limit.
                                if (hasBuyCount >= config.LimitCount)
                                {
                                    noExceedCount = 0;
                                    exceedCount = OrderGoods.SkuCount;
                                }
                                else
                                {
                                    // The remaining allowance replaces LimitCount in the split;
                                    // with LimitCount 3, 1 already bought and SkuCount 4, the
                                    // allowance is 2, so 2 units are within and 2 beyond.
                                    int surPlusLimitCount = config.LimitCount - hasBuyCount;
                                    noExceedCount = OrderGoods.SkuCount >= surPlusLimitCount
                                        ? surPlusLimitCount
                                        : OrderGoods.SkuCount;
                                    exceedCount = OrderGoods.SkuCount > surPlusLimitCount
                                        ? OrderGoods.SkuCount - surPlusLimitCount
                                        : 0;
                                }
                            }

                            // ExceedBuyType values other than the two handled cases add no line
                            // for this order goods, and the loop moves on.
                            switch (config.ExceedBuyType)
                            {
                                case TimeLimitExceedBuyType.允许超限购买:
                                    // Units within the limit become one line at MarketingPrice,
                                    // tagged with this promotion's Id and type.
                                    if (noExceedCount > 0)
                                    {
                                        decimal newActualPrice = decimal.Multiply(OrderGoods.MarketingPrice, noExceedCount);
                                        NewShopOrderGoodsDto NewShopOrderGoods = new NewShopOrderGoodsDto();
                                        JsonHelper.CopyProperties(OrderGoods, NewShopOrderGoods);
                                        NewShopOrderGoods.ActualPrice = newActualPrice;
                                        NewShopOrderGoods.SkuCount = noExceedCount;
                                        if (!OrderGoods.EquityCard.IsNullOrEmpty())
                                        {
                                            // The saving is measured against what the buyer would
                                            // otherwise pay, the equity card price if there is one
                                            // and the regular price if not, times the unit count.
                                            NewShopOrderGoods.SecKillAmount =
                                                OrderGoods.EquityCardPrice * noExceedCount - newActualPrice;
                                        }
                                        else
                                        {
                                            NewShopOrderGoods.SecKillAmount = OrderGoods.Price * noExceedCount -
                                                                              newActualPrice;
                                        }

                                        NewShopOrderGoods.CloseTimeMinutes =
                                            config.OrderExpire == 0
                                                ? NewShopOrderGoods.CloseTimeMinutes
                                                : config.OrderExpire;
                                        NewShopOrderGoods.MarketingId = shopOrderGoodsMarketingInfo.Id;
                                        NewShopOrderGoods.MarketingType = shopOrderGoodsMarketingInfo.Type;
                                        shopOrderGoodsMarketingInfo.NewShopOrderGoodsDto.Add(NewShopOrderGoods);
                                    }

                                    // Units over the limit become a separate line at the normal
                                    // price, and this code sets no MarketingId, MarketingType or
                                    // SecKillAmount on it.
                                    if (exceedCount > 0)
                                    {
                                        NewShopOrderGoodsDto NewShopOrderGoods = new NewShopOrderGoodsDto();
                                        JsonHelper.CopyProperties(OrderGoods, NewShopOrderGoods);
                                        NewShopOrderGoods.SkuCount = exceedCount;
                                        NewShopOrderGoods.CloseTimeMinutes =
                                            config.OrderExpire == 0
                                                ? NewShopOrderGoods.CloseTimeMinutes
                                                : config.OrderExpire;
                                        decimal newActualPrice = OrderGoods.Price * exceedCount;
                                        if (!OrderGoods.EquityCard.IsNullOrEmpty())
                                        {
                                            newActualPrice =
                                                decimal.Multiply(OrderGoods.EquityCardPrice, exceedCount);
                                        }

                                        NewShopOrderGoods.ActualPrice = newActualPrice;
                                        shopOrderGoodsMarketingInfo.NewShopOrderGoodsDto.Add(NewShopOrderGoods);
                                    }

                                    break;
                                case TimeLimitExceedBuyType.禁止超限购买:
                                    // Any unit over the limit rejects the whole call instead of
                                    // splitting the line.
                                    if (exceedCount != 0)
                                    {
                                        return result;
                                    }
                                    else
                                    {
                                        // Pricing and tagging are the same as for the within-limit
                                        // line of the other mode.
                                        decimal newActualPrice = decimal.Multiply(OrderGoods.MarketingPrice, noExceedCount);
                                        NewShopOrderGoodsDto NewShopOrderGoods = new NewShopOrderGoodsDto();
                                        JsonHelper.CopyProperties(OrderGoods, NewShopOrderGoods);
                                        NewShopOrderGoods.ActualPrice = newActualPrice;
                                        NewShopOrderGoods.SkuCount = noExceedCount;

                                        if (!OrderGoods.EquityCard.IsNullOrEmpty())
                                        {
                                            NewShopOrderGoods.SecKillAmount =
                                                OrderGoods.EquityCardPrice * noExceedCount - newActualPrice;
                                        }
                                        else
                                        {
                                            NewShopOrderGoods.SecKillAmount = OrderGoods.Price * noExceedCount - newActualPrice;
                                        }

                                        NewShopOrderGoods.CloseTimeMinutes =
                                            config.OrderExpire == 0
                                                ? NewShopOrderGoods.CloseTimeMinutes
                                                : config.OrderExpire;
                                        NewShopOrderGoods.MarketingId = shopOrderGoodsMarketingInfo.Id;
                                        NewShopOrderGoods.MarketingType = shopOrderGoodsMarketingInfo.Type;
                                        shopOrderGoodsMarketingInfo.NewShopOrderGoodsDto.Add(NewShopOrderGoods);
                                    }

                                    break;
                            }
                        }
                    }
                }
                else
                {
                    return result;
                }

                // Reached only when every line passed its checks.
                result = "ok";
            }
            catch (Exception e)
            {
            }

            return result;
        }
    }
}
