/*
 * Prices goods under a bundle promotion in which every group of FullMuch units sells for a fixed
 * TotalPrice. DoMarketingSubPrice reads the promotion config from JSON and expands each order line
 * into single units. It sorts the units cheapest first and fills consecutive groups from the
 * cheapest end, sharing TotalPrice within each group in proportion to each unit's price. Units
 * left after the last full group keep their own price, and when not even one group fits, the
 * original lines are copied unchanged. Results are appended to the input's NewShopOrderGoodsDto
 * list, and the method returns "ok" on success or an empty string when the config is null or any
 * exception is thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Shop.Dto.ShopMarketing;
using QuaviNia.XTime.Shop.Shop.Dto.ShopOrder;
using QuaviNia.XTime.Shop.Shop.Strategy;

namespace QuaviNia.XTime.Shop.Strategy
{
    /// <summary>
    /// Bundle-price strategy with no fields of its own, so all working data lives in locals of
    /// DoMarketingSubPrice.
    /// </summary>
    public class PackagePriceStrategy : AbstractShopMarketingStrategy
    {
        /// <summary>
        /// Works by adding lines to the input's NewShopOrderGoodsDto list rather than returning
        /// them, and returns "ok" only when the whole pass finishes.
        /// </summary>
        public override async Task<string> DoMarketingSubPrice(ShopOrderGoodsMarketingDto shopOrderGoodsMarketingInfo)
        {
            // Stays empty unless the try block runs to its end, so both the null-config branch and
            // the swallowing catch report failure through it.
            string result = string.Empty;
            try
            {
                // FullMuch is used as the group size and TotalPrice as the price of one full
                // group.
                ShopMarketingPackagePriceConfigDto? config = JsonHelper
                    .Deserialize<ShopMarketingPackagePriceConfigDto>(shopOrderGoodsMarketingInfo.Config);
                if (config != null)
                {
                    // Holds one entry per physical unit, so a line with SkuCount 3 yields three
                    // entries with SkuCount 1, which lets units of one SKU fall into different
                    // groups.
                    List<OldShopOrderGoodsMarketing> ShopOrderGoodsList = new();
                    foreach (var OrderGoods in shopOrderGoodsMarketingInfo.OldShopOrderGoodsMarketing)
                    {
                        for (int i = 0; i < OrderGoods.SkuCount; i++)
                        {
                            OldShopOrderGoodsMarketing ShopOrderGoods = new OldShopOrderGoodsMarketing();
                            JsonHelper.CopyProperties(OrderGoods, ShopOrderGoods);
                            ShopOrderGoods.SkuCount = 1;
                            // ActualPrice starts at the list price, while NewPrice, the price each
                            // unit is ranked and weighted by, is the equity card price when the
                            // line carries an equity card and the regular price otherwise.
                            ShopOrderGoods.ActualPrice = OrderGoods.Price;
                            if (!ShopOrderGoods.EquityCard.IsNullOrEmpty())
                            {
                                ShopOrderGoods.NewPrice = ShopOrderGoods.EquityCardPrice;
                            }
                            else
                            {
                                ShopOrderGoods.NewPrice = ShopOrderGoods.Price;
                            }
                            ShopOrderGoodsList.Add(ShopOrderGoods);
                        }
                    }
                    if (ShopOrderGoodsList.Count > 0)
                    {
                        // Ascending order makes the cheapest units form the groups and the dearest
                        // ones the leftovers; with FullMuch 3 and prices 50, 10, 30, 20 the sorted
                        // list is 10, 20, 30, 50, giving one group 10, 20, 30 and leaving 50 at
                        // full price.
                        ShopOrderGoodsList = ShopOrderGoodsList.OrderBy(x => x.NewPrice).ToList();
                        int sameMarketingSkuCount = ShopOrderGoodsList.Count;
                        // Integer division gives the number of full groups, and the remainder
                        // units are handled after the group loop; a FullMuch of 0 throws here and
                        // the catch turns that into an empty result.
                        int count = sameMarketingSkuCount / config.FullMuch;
                        if (count > 0)
                        {
                            List<NewShopOrderGoodsDto> NewShopOrderGoodsList = new();
                            for (int i = 0; i < count; i++)
                            {
                                // Stays within bounds because count * FullMuch never exceeds the
                                // list size.
                                var ShopOrderGoodsListSplits = ShopOrderGoodsList.GetRange(i * config.FullMuch,config.FullMuch);
                                if (ShopOrderGoodsListSplits.Count > 0)
                                {
                                    // Running total of the rounded shares already given to this
                                    // group, so the last unit can absorb the rounding difference.
                                    decimal totalMoney = 0;
                                    for (int j = 0; j < ShopOrderGoodsListSplits.Count; j++)
                                    {      
                                        // Every unit but the last gets a proportional share, and
                                        // the last gets what remains, so each group adds up
                                        // exactly to TotalPrice.
                                        if (j < ShopOrderGoodsListSplits.Count - 1)
                                        {
                                            // The share is NewPrice divided by the group's
                                            // NewPrice sum, times TotalPrice, rounded to 2 places
                                            // with midpoints going to even; with TotalPrice 45 and
                                            // group 10, 20, 30 (sum 60) the first two units get
                                            // 7.50 and 15.00.
                                            decimal Money = Math.Round(ShopOrderGoodsListSplits[j].NewPrice /
                                                                       ShopOrderGoodsListSplits
                                                                           .Sum(x => x.NewPrice) *
                                                                       config.TotalPrice, 2);
                                            totalMoney += Money;
                                            // Units of the same SKU under this promotion merge
                                            // into one output line that accumulates count,
                                            // allocated price and discount.
                                            var NewShopOrderGoodsInfo = NewShopOrderGoodsList.Where(x =>
                                                x.SkuId == ShopOrderGoodsListSplits[j].SkuId &&
                                                x.MarketingId == shopOrderGoodsMarketingInfo.Id).FirstOrDefault();
                                            if (NewShopOrderGoodsInfo != null)
                                            {
                                                NewShopOrderGoodsInfo.SkuCount += 1;
                                                NewShopOrderGoodsInfo.ActualPrice += Money;
                                                if (!ShopOrderGoodsListSplits[j].EquityCard.IsNullOrEmpty())
                                                {
                                                    // The discount is the unit's own price (equity card
                                                    // or regular) minus its allocated share, and it goes
                                                    // negative when the share exceeds that price.
                                                    NewShopOrderGoodsInfo.PackageDiscountAmount +=
                                                        (ShopOrderGoodsListSplits[j].EquityCardPrice - Money);
                                                }
                                                else
                                                {
                                                    NewShopOrderGoodsInfo.PackageDiscountAmount +=
                                                        (ShopOrderGoodsListSplits[j].Price - Money);
                                                }
                                            }
                                            else
                                            {
                                                // The first unit of a SKU starts a new line copied
                                                // from the unit, tagged with this promotion's Id so
                                                // later units of that SKU merge into it.
                                                NewShopOrderGoodsDto NewShopOrderGoods = new NewShopOrderGoodsDto();
                                                JsonHelper.CopyProperties(ShopOrderGoodsListSplits[j], NewShopOrderGoods);
                                                NewShopOrderGoods.ActualPrice = Money;
                                                NewShopOrderGoods.SkuCount = 1;
                                                if (!ShopOrderGoodsListSplits[j].EquityCard.IsNullOrEmpty())
                                                {
                                                    NewShopOrderGoods.PackageDiscountAmount =
                                                        ShopOrderGoodsListSplits[j].EquityCardPrice - Money;
                                                }
                                                else
                                                {
                                                    // Price here was copied from the unit, so this
                                                    // matches the regular-price branch used when
                                                    // merging.
                                                    NewShopOrderGoods.PackageDiscountAmount = NewShopOrderGoods.Price - Money;
                                                }

                                                NewShopOrderGoods.MarketingId = shopOrderGoodsMarketingInfo.Id;
                                                NewShopOrderGoodsList.Add(NewShopOrderGoods);
                                            }
                                        }
                                        else
                                        {
                                            // The last unit takes the rest of the group price: in
                                            // the example 45 - (7.50 + 15.00) = 22.50 for the unit
                                            // priced 30, giving discounts of 2.50, 5.00 and 7.50.
                                            decimal Money = Math.Round(config.TotalPrice - totalMoney, 2);
                                            var NewShopOrderGoodsInfo = NewShopOrderGoodsList.Where(x =>
                                                x.SkuId == ShopOrderGoodsListSplits[j].SkuId &&
                                                x.MarketingId == shopOrderGoodsMarketingInfo.Id).FirstOrDefault();
                                            // Merging and discount rules are the same as for the
                                            // other units of the group; only the amount differs.
                                            if (NewShopOrderGoodsInfo != null)
                                            {
                                                NewShopOrderGoodsInfo.SkuCount += 1;
                                                NewShopOrderGoodsInfo.ActualPrice += Money;
                                                if (!ShopOrderGoodsListSplits[j].EquityCard.IsNullOrEmpty())
                                                {
                                                    NewShopOrderGoodsInfo.PackageDiscountAmount +=
                                                        (ShopOrderGoodsListSplits[j].EquityCardPrice - Money);
                                                }
                                                else
                                                {
                                                    NewShopOrderGoodsInfo.PackageDiscountAmount +=
                                                        (ShopOrderGoodsListSplits[j].Price - Money);
                                                }
                                            }
                                            else
                                            {
                                                NewShopOrderGoodsDto NewShopOrderGoods = new NewShopOrderGoodsDto();
                                                JsonHelper.CopyProperties(ShopOrderGoodsListSplits[j], NewShopOrderGoods);
                                                NewShopOrderGoods.ActualPrice = Money;
                                                NewShopOrderGoods.SkuCount = 1;
                                                if (!ShopOrderGoodsListSplits[j].EquityCard.IsNullOrEmpty())
                                                {
                                                    NewShopOrderGoods.PackageDiscountAmount =
                                                        ShopOrderGoodsListSplits[j].EquityCardPrice - Money;
                                                }
                                                else
                                                {
                                                    NewShopOrderGoods.PackageDiscountAmount = NewShopOrderGoods.Price - Money;
                                                }

                                                NewShopOrderGoods.MarketingId = shopOrderGoodsMarketingInfo.Id;
                                                NewShopOrderGoodsList.Add(NewShopOrderGoods);
                                            }
                                        }
                                    }
                                }
                            }

                            // Units up to this index were used by full groups, and any unit past
                            // it is a leftover.
                            int repeatCount = count * config.FullMuch;
                            if (sameMarketingSkuCount - repeatCount > 0)
                            {
                                var ShopOrderGoodsListSplits =
                                    ShopOrderGoodsList.GetRange(repeatCount, sameMarketingSkuCount - repeatCount);
                                if (ShopOrderGoodsListSplits.Count > 0)
                                {
                                    foreach (var ShopOrderGoodsListSplit in ShopOrderGoodsListSplits)
                                    {
                                        // Leftovers merge only with lines whose MarketingId is
                                        // Guid.Empty, which keeps them apart from the bundled
                                        // lines that carry this promotion's Id.
                                        var NewShopOrderGoodsInfo = NewShopOrderGoodsList.Where(x =>
                                            x.SkuId == ShopOrderGoodsListSplit.SkuId &&
                                            x.MarketingId == Guid.Empty).FirstOrDefault();
                                        if (NewShopOrderGoodsInfo != null)
                                        {
                                            decimal newActualPrice = ShopOrderGoodsListSplit.Price;
                                            if (!ShopOrderGoodsListSplit.EquityCard.IsNullOrEmpty())
                                            {
                                                newActualPrice = ShopOrderGoodsListSplit.EquityCardPrice;
                                            }

                                            NewShopOrderGoodsInfo.SkuCount += 1;
                                            NewShopOrderGoodsInfo.ActualPrice += newActualPrice;
                                        }
                                        else
                                        {
                                            // This branch sets neither MarketingId nor
                                            // PackageDiscountAmount, and the unit is charged its
                                            // equity card or regular price.
                                            NewShopOrderGoodsDto NewShopOrderGoods = new NewShopOrderGoodsDto();
                                            JsonHelper.CopyProperties(ShopOrderGoodsListSplit, NewShopOrderGoods);
                                            NewShopOrderGoods.SkuCount = 1;
                                            decimal newActualPrice = ShopOrderGoodsListSplit.Price;
                                            if (!ShopOrderGoodsListSplit.EquityCard.IsNullOrEmpty())
                                            {
                                                newActualPrice = ShopOrderGoodsListSplit.EquityCardPrice;
                                            }

                                            NewShopOrderGoods.ActualPrice = newActualPrice;
                                            NewShopOrderGoodsList.Add(NewShopOrderGoods);
                                        }
                                    }
                                }
                            }

                            // Output is appended only after all groups and leftovers are computed,
                            // so an exception in the loops above adds nothing to the input.
                            shopOrderGoodsMarketingInfo.NewShopOrderGoodsDto.AddRange(NewShopOrderGoodsList);
                        }
                        else
                        {
                            // With fewer units than one group the promotion does not apply, and
                            // each original line is copied with no price change.
                            foreach (var OrderGoods in shopOrderGoodsMarketingInfo.OldShopOrderGoodsMarketing)
                            {
                                NewShopOrderGoodsDto NewShopOrderGoods = new NewShopOrderGoodsDto();
                                JsonHelper.CopyProperties(OrderGoods, NewShopOrderGoods);
                                shopOrderGoodsMarketingInfo.NewShopOrderGoodsDto.Add(NewShopOrderGoods);
                            }
                        }
                    }
                }
                else
                {
                    // A null config reports failure without touching the output list.
                    return result;
                }

                result = "ok";
            }
            catch (Exception e)
            {
            }

            return result;
        }
    }
}
