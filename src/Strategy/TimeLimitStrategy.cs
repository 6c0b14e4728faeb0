/*
 * Reprices the goods lines of one time-limited marketing activity, turning entries of a
 * ShopOrderGoodsMarketingDto's OldShopOrderGoodsMarketing list into new lines appended to its
 * NewShopOrderGoodsDto list. The rule comes from the DTO's JSON Config. Without a purchase limit,
 * each line is repriced by discount or special price. With one, the order-goods repository
 * supplies how many units of the SKU the current user already bought under this activity, and only
 * units still within the limit get the activity price. The returned string is "ok" when processing
 * finishes, and empty when the config is null, an over-limit line is refused, or an exception is
 * thrown.
 */
using System.Linq;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Shop.Shop;
using QuaviNia.XTime.Shop.Shop.Dto.ShopMarketing;
using QuaviNia.XTime.Shop.Shop.Dto.ShopOrder;
using TimeLimitShopOrderGoodsMarketingDto = System.Collections.Generic.List<QuaviNia.XTime.Shop.Shop.Dto.ShopMarketing.OldShopOrderGoodsMarketing>;
using Volo.Abp.Users;
using QuaviNia.XTime.Helper;

namespace QuaviNia.XTime.Shop.Strategy
{
    /// <summary>
    /// 限时(最低购)
    /// </summary>
    public class TimeLimitStrategy :AbstractShopMarketingStrategy
    {
        /// <summary>
        /// Supplies the user id that filters earlier purchases in the limited-purchase branch.
        /// </summary>
        private readonly ICurrentUser _currentUser;
        /// <summary>
        /// Queried once per old goods line to total the units this user already bought under the
        /// activity.
        /// </summary>
        private readonly IOrderGoodsRepository _orderGoodsRepository;
        public TimeLimitStrategy(ICurrentUser currentUser, IOrderGoodsRepository orderGoodsRepository)
        {
            _currentUser = currentUser;
            _orderGoodsRepository=orderGoodsRepository; 
        }

        /// <summary>
        /// 将某个营销的商品金额和订单商品改为新生成的营销规则
        /// </summary>
        /// <param name="shopOrderGoodsMarketingInfo"></param>
        /// <returns></returns>
        public override async Task<string> DoMarketingSubPrice(ShopOrderGoodsMarketingDto shopOrderGoodsMarketingInfo)
        {
            // Stays empty on every early return and when an exception is caught; only reaching the
            // end of the try block turns it into "ok".
            string result = string.Empty;
            try
            {
            // A null config sends control to the final else, which returns the empty string
            // without adding anything to NewShopOrderGoodsDto.
            var config = JsonHelper.Deserialize<ShopMarketingTimeLimitConfigDto>(shopOrderGoodsMarketingInfo.Config);
            if (config != null)
            {
                // Without a purchase limit, each old line maps to exactly one new line that keeps
                // its SkuCount and starts from its ActualPrice, not from the unit Price.
                if (!config.IsPurChase)
                {
                    foreach (var OrderGoods in shopOrderGoodsMarketingInfo.OldShopOrderGoodsMarketing)
                    {
                        var NewShopOrderGoods = new NewShopOrderGoodsDto();
                        JsonHelper.CopyProperties(OrderGoods, NewShopOrderGoods);
                        NewShopOrderGoods.MarketingId = shopOrderGoodsMarketingInfo.Id;
                        // With no MarketingDiscountType, or a type not handled below, the line
                        // keeps its ActualPrice and TimeLimitAmount is left unassigned.
                        var newActualPrice = OrderGoods.ActualPrice;
                        if (OrderGoods.MarketingDiscountType != null)
                        {
                            switch (OrderGoods.MarketingDiscountType)
                            {
                                case ShopMarketingDiscountType.Discount:
 
                                    // MarketingDiscount is read in tenths: a discount of 8 on an
                                    // ActualPrice of 100 gives 100 * 0.8 = 80, so TimeLimitAmount
                                    // is 20.
                                    newActualPrice = OrderGoods.ActualPrice * Convert.ToDecimal((float)OrderGoods.MarketingDiscount / 10);
                                    NewShopOrderGoods.TimeLimitAmount =OrderGoods.ActualPrice- newActualPrice;
                                    break;
                                case ShopMarketingDiscountType.SpecialPrice:
                                   
                                    // A special price is per unit, so the line total is
                                    // MarketingPrice times SkuCount; for example, 3 units at 15
                                    // against an ActualPrice of 60 give 45 and a TimeLimitAmount
                                    // of 15.
                                    newActualPrice = Decimal.Multiply(OrderGoods.MarketingPrice, OrderGoods.SkuCount);
                                    NewShopOrderGoods.TimeLimitAmount = OrderGoods.ActualPrice - newActualPrice;
                                    break;
                            }
                        }

                        NewShopOrderGoods.ActualPrice = newActualPrice;
                        shopOrderGoodsMarketingInfo.NewShopOrderGoodsDto.Add(NewShopOrderGoods);
                    }
                }
                else
                {
                    #region 
                    foreach (var OrderGoods in shopOrderGoodsMarketingInfo.OldShopOrderGoodsMarketing)
                    {
                       
                        // The default split assumes no earlier purchases: with LimitCount 5 and
                        // SkuCount 7 it gives 5 units within the limit and 2 over it; with
                        // SkuCount 3 it gives 3 and 0.
                        var noExceedCount = OrderGoods.SkuCount >= config.LimitCount ? config.LimitCount : OrderGoods.SkuCount;
                        var exceedCount = OrderGoods.SkuCount > config.LimitCount ? OrderGoods.SkuCount - config.LimitCount : 0;
                        // Sums Count over the user's earlier order lines for this activity and SKU
                        // whose status is anything but UnPaid, so unpaid orders do not use up the
                        // limit; the query runs once per goods line.
                        var hasBuyCount =(await _orderGoodsRepository.GetQueryableAsync()).Where(x => x.MarketingId == shopOrderGoodsMarketingInfo.Id && x.SKUId == OrderGoods.SkuId && x.UserId == _currentUser.Id && x.OrderStatus != ShopOrderStatus.UnPaid).Sum(x => x.Count);//用户购买次数
                        if (hasBuyCount>0)
                        {
                            // Once the user has reached the limit, every unit in this line counts
                            // as over the limit.
                            if (hasBuyCount >= config.LimitCount)
                            {
                                noExceedCount = 0;
                                exceedCount = OrderGoods.SkuCount;
                            }
                            else
                            {
                                // Recomputes the split against the quota left: LimitCount 5,
                                // already bought 3 and SkuCount 4 leave 2 remaining, so 2 units
                                // fall within the limit and 2 go over it.
                                var surPlusLimitCount =config.LimitCount-hasBuyCount;
                                noExceedCount = OrderGoods.SkuCount >=surPlusLimitCount  ? surPlusLimitCount : OrderGoods.SkuCount;
                                exceedCount = OrderGoods.SkuCount >surPlusLimitCount ?OrderGoods.SkuCount - surPlusLimitCount : 0;
                            }
                        }
                        // AllActivePrice splits the line into an activity-priced part and a
                        // regular-priced part; ExceedActivePrice accepts the line only if nothing
                        // exceeds the limit. Any other ExceedBuyType adds no line for this goods
                        // and processing continues.
                        switch (config.ExceedBuyType)
                        {
                            //1.没有超过部分
                            case TimeLimitExceedBuyType.AllActivePrice:
                                //没有超过限购数量的商品
                                if (noExceedCount > 0)
                                {
                                    var NewShopOrderGoods = new NewShopOrderGoodsDto();
                                    JsonHelper.CopyProperties(OrderGoods, NewShopOrderGoods);
                                    NewShopOrderGoods.MarketingId = shopOrderGoodsMarketingInfo.Id;
                                    NewShopOrderGoods.SkuCount = noExceedCount;
                                    // Unlike the unlimited branch, the price here is rebuilt from
                                    // the unit Price times the units within the limit rather than
                                    // taken from ActualPrice.
                                    var newActualPrice = OrderGoods.Price * noExceedCount;
                                    if (OrderGoods.MarketingDiscountType!=null)
                                    {
                                        switch (OrderGoods.MarketingDiscountType)
                                        {
                                            case ShopMarketingDiscountType.Discount:
                                                // When an equity card is present, the discount
                                                // applies to EquityCardPrice instead of Price, and
                                                // TimeLimitAmount is measured from the equity card
                                                // total.
                                                if (!string.IsNullOrEmpty(OrderGoods.EquityCard))
                                                {
                                                    newActualPrice = OrderGoods.EquityCardPrice * noExceedCount * Convert.ToDecimal((float)OrderGoods.MarketingDiscount / 10);
                                                    NewShopOrderGoods.TimeLimitAmount = OrderGoods.EquityCardPrice * noExceedCount -newActualPrice ;
                                                }
                                                else
                                                {
                                                    // For example, Price 50 for 2 units with discount 9
                                                    // gives 100 * 0.9 = 90 and a TimeLimitAmount of 10.
                                                    newActualPrice *= Convert.ToDecimal((float)OrderGoods.MarketingDiscount / 10);
                                                    NewShopOrderGoods.TimeLimitAmount = OrderGoods.Price * noExceedCount - newActualPrice;
                                                }
                                                break;
                                            case ShopMarketingDiscountType.SpecialPrice:

                                                // The charged amount for a special price ignores the
                                                // equity card; the card only changes the baseline
                                                // from which the TimeLimitAmount saving is measured.
                                                newActualPrice = Decimal.Multiply(OrderGoods.MarketingPrice, noExceedCount);

                                                if (!string.IsNullOrEmpty(OrderGoods.EquityCard))
                                                {
                                                    NewShopOrderGoods.TimeLimitAmount = OrderGoods.EquityCardPrice * noExceedCount - newActualPrice;
                                                }
                                                else
                                                {
                                                    NewShopOrderGoods.TimeLimitAmount = OrderGoods.Price * noExceedCount - newActualPrice;
                                                }
                                                break;
                                        }
                                    }

                                    NewShopOrderGoods.ActualPrice = newActualPrice;
                                    shopOrderGoodsMarketingInfo.NewShopOrderGoodsDto.Add(NewShopOrderGoods);
                                }

                                //超过限购数量的商品
                                if (exceedCount > 0)
                                {
                                    // The over-limit units become their own line, with no
                                    // MarketingId or TimeLimitAmount assigned here, charged at the
                                    // regular unit price or at EquityCardPrice when an equity card
                                    // is present.
                                    var NewShopOrderGoods = new NewShopOrderGoodsDto();
                                    JsonHelper.CopyProperties(OrderGoods, NewShopOrderGoods);
                                    NewShopOrderGoods.SkuCount = exceedCount;
                                    var newActualPrice = OrderGoods.Price * exceedCount;
                                    if (!string.IsNullOrEmpty(OrderGoods.EquityCard))
                                    {
                                        newActualPrice = Decimal.Multiply(OrderGoods.EquityCardPrice, exceedCount);
                                    }
                                    NewShopOrderGoods.ActualPrice = newActualPrice;
                                    shopOrderGoodsMarketingInfo.NewShopOrderGoodsDto.Add(NewShopOrderGoods);
                                }
                                break;
                            // In this mode any unit over the limit rejects the whole call instead
                            // of splitting the line.
                            case TimeLimitExceedBuyType.ExceedActivePrice:
                                //没有超过限购数量的商品
                                if (exceedCount == 0)
                                {
                                    var NewShopOrderGoods = new NewShopOrderGoodsDto();
                                    JsonHelper.CopyProperties(OrderGoods, NewShopOrderGoods);
                                    NewShopOrderGoods.MarketingId = shopOrderGoodsMarketingInfo.Id;
                                    NewShopOrderGoods.SkuCount = noExceedCount;
                                    var newActualPrice = OrderGoods.Price * noExceedCount;
                                    if (OrderGoods.MarketingDiscountType != null)
                                    {
                                        switch (OrderGoods.MarketingDiscountType)
                                        {
                                            case ShopMarketingDiscountType.Discount:
                                                if (!string.IsNullOrEmpty(OrderGoods.EquityCard))
                                                {
                                                    newActualPrice = OrderGoods.EquityCardPrice * noExceedCount * Convert.ToDecimal((float)OrderGoods.MarketingDiscount / 10);
                                                    NewShopOrderGoods.TimeLimitAmount = OrderGoods.EquityCardPrice * noExceedCount - newActualPrice;
                                                }
                                                else
                                                {
                                                    newActualPrice *= Convert.ToDecimal((float)OrderGoods.MarketingDiscount / 10);
                                                    NewShopOrderGoods.TimeLimitAmount = OrderGoods.Price * noExceedCount - newActualPrice;
                                                }
                                                break;
                                            case ShopMarketingDiscountType.SpecialPrice:

                                                newActualPrice = Decimal.Multiply(OrderGoods.MarketingPrice, noExceedCount);
                                                 
                                                if (!string.IsNullOrEmpty(OrderGoods.EquityCard))
                                                {
                                                    NewShopOrderGoods.TimeLimitAmount = OrderGoods.EquityCardPrice * noExceedCount - newActualPrice;
                                                }
                                                else
                                                {
                                                    NewShopOrderGoods.TimeLimitAmount = OrderGoods.Price * noExceedCount - newActualPrice;
                                                }
                                                break;
                                        }
                                    }

                                    NewShopOrderGoods.ActualPrice = newActualPrice;
                                    shopOrderGoodsMarketingInfo.NewShopOrderGoodsDto.Add(NewShopOrderGoods);
                                }
                                else
                                {
                                    // Returning here ends the method with the empty string and
                                    // skips the remaining goods lines, while lines already
                                    // appended to NewShopOrderGoodsDto stay in the list.
                                    return result;
                                }
                                break;
                        }
                    }
                    #endregion
                }
            }
            else
            {
                // Null config: the empty string is returned and no lines are added.
                return result;
            }
            // Reached only after every goods line has been processed without an early return.
            result="ok";
            }
            catch (Exception)
            {
                 
            }

            // Any exception from deserialization, the repository query or the price arithmetic is
            // swallowed by the catch above, so callers see the same empty string as on the other
            // failure paths.
            return result;

        }
    }
}
