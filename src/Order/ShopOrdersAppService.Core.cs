/*
 * Creates orders for the signed-in buyer. A shop order flows from the cart through goods checks,
 * promotion pricing and purchase limits, address and coupon checks, and stock taking. It then
 * writes one total order, one order per supplier with its goods and address, the coupon marked
 * used, and the promotion and group-buy rows. The managers only set fields in memory, so each
 * change is persisted by the matching repository call right after it. The points-mall path only
 * looks up an existing total order, and the pay helper turns an order number and amount into a
 * gateway request.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using QuaviNia.BaoFu.Payment.Dtos;
using QuaviNia.XTime.Caching.Extension;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Shop.Coupon;
using QuaviNia.XTime.Shop.Distribution;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Exceptions;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.LinkedMall;
using QuaviNia.XTime.Shop.LinkedMall.Manager;
using QuaviNia.XTime.Shop.Marketing;
using QuaviNia.XTime.Shop.Marketing.Manager;
using QuaviNia.XTime.Shop.Order.Manager;
using QuaviNia.XTime.Shop.Service;
using QuaviNia.XTime.Shop.Service.Manager;
using QuaviNia.XTime.Shop.Shop;
using QuaviNia.XTime.Shop.Shop.Dto;
using QuaviNia.XTime.Shop.Shop.Dto.ShopMarketing;
using QuaviNia.XTime.Shop.Shop.Dto.ShopOrder;
using QuaviNia.XTime.Shop.Shop.Strategy;
using QuaviNia.XTime.Shop.Strategy;
using QuaviNia.XTime.Shop.User;
using QuaviNia.XTime.Shop.User.Manager;
using QuaviNia.XTime.Site.Application;
using QuaviNia.XTime.Site.Site;
using QuaviNia.XTime.Site.User;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.Data;
using Volo.Abp.MultiTenancy;
using Volo.Abp.SettingManagement;
using Volo.Abp.Users;

namespace QuaviNia.XTime.Shop.Order
{
    /// <summary>
    /// The buyer's orders. This piece holds what the service works with, resolved when first used, and the order
    /// creation the other pieces call: a shop order from the cart, a points-mall order, the BaoFu pay request of
    /// the older pay entry, promotion pricing and purchase limits.
    /// </summary>
    [Authorize]
    public partial class ShopOrdersAppService : ApplicationService, IShopOrdersAppService
    {
        /// <summary>How long an order stays payable when no promotion of it says otherwise.</summary>
        private const int DefaultCloseTimeMinutes = 30;

        /// <summary>
        /// Each dependency is a property resolved through LazyServiceProvider, which creates a
        /// service on first use and reuses it afterwards, so a request only builds the services its
        /// path touches.
        /// </summary>
        private ILogger<ShopOrdersAppService> _logger => LazyServiceProvider.LazyGetRequiredService<ILogger<ShopOrdersAppService>>();
        private ITotalOrdersRepository _totalOrdersRepository => LazyServiceProvider.LazyGetRequiredService<ITotalOrdersRepository>();
        private IOrdersRepository _ordersRepository => LazyServiceProvider.LazyGetRequiredService<IOrdersRepository>();
        private IOrderGoodsRepository _orderGoodsRepository => LazyServiceProvider.LazyGetRequiredService<IOrderGoodsRepository>();
        private IOrderAddressesRepository _orderAddressesRepository => LazyServiceProvider.LazyGetRequiredService<IOrderAddressesRepository>();
        private IOrderLogisticsRepository _orderLogisticsRepository => LazyServiceProvider.LazyGetRequiredService<IOrderLogisticsRepository>();
        private IOrderGoodsReviewsRepository _orderGoodsReviewsRepository => LazyServiceProvider.LazyGetRequiredService<IOrderGoodsReviewsRepository>();
        private IOrderGrouponRepository _orderGrouponRepository => LazyServiceProvider.LazyGetRequiredService<IOrderGrouponRepository>();
        private IOrderPaymentsRepository _orderPaymentsRepository => LazyServiceProvider.LazyGetRequiredService<IOrderPaymentsRepository>();
        private IAfterSalesOrdersRepository _afterSalesOrdersRepository => LazyServiceProvider.LazyGetRequiredService<IAfterSalesOrdersRepository>();
        private ITotalOrderInvoicesRepository _totalOrderInvoicesRepository => LazyServiceProvider.LazyGetRequiredService<ITotalOrderInvoicesRepository>();
        private IOrderUserPayBehaviorRecordRepository _behaviorRecordRepository => LazyServiceProvider.LazyGetRequiredService<IOrderUserPayBehaviorRecordRepository>();
        private IUserCouponsRepository _userCouponsRepository => LazyServiceProvider.LazyGetRequiredService<IUserCouponsRepository>();
        private ICouponsGoodsRepository _couponsGoodsRepository => LazyServiceProvider.LazyGetRequiredService<ICouponsGoodsRepository>();
        private IUserAddressesRepository _userAddressesRepository => LazyServiceProvider.LazyGetRequiredService<IUserAddressesRepository>();
        private IMarketingRepository _marketingRepository => LazyServiceProvider.LazyGetRequiredService<IMarketingRepository>();
        private IMarketingActivityGoodsRepository _marketingGoodsRepository => LazyServiceProvider.LazyGetRequiredService<IMarketingActivityGoodsRepository>();
        private IMarketingGroupBuyRepository _marketingGroupBuyRepository => LazyServiceProvider.LazyGetRequiredService<IMarketingGroupBuyRepository>();
        private IMarketingGroupBuyOrderRepository _marketingGroupBuyOrderRepository => LazyServiceProvider.LazyGetRequiredService<IMarketingGroupBuyOrderRepository>();
        private IMarketingActivityOrdersRepository _marketingActivityOrdersRepository => LazyServiceProvider.LazyGetRequiredService<IMarketingActivityOrdersRepository>();
        private IEquityCardRecordsRepository _equityCardRecordsRepository => LazyServiceProvider.LazyGetRequiredService<IEquityCardRecordsRepository>();
        private IGoodsRepository _goodsRepository => LazyServiceProvider.LazyGetRequiredService<IGoodsRepository>();
        private IGoodsSkuRepository _goodsSkuRepository => LazyServiceProvider.LazyGetRequiredService<IGoodsSkuRepository>();
        private IGoodsInfoRepository _goodsInfoRepository => LazyServiceProvider.LazyGetRequiredService<IGoodsInfoRepository>();
        private IProbabilityGameRecordsRepository _probabilityGameRecordsRepository => LazyServiceProvider.LazyGetRequiredService<IProbabilityGameRecordsRepository>();
        private IPointsMallActivityOrderRepository _pointsMallActivityOrderRepository => LazyServiceProvider.LazyGetRequiredService<IPointsMallActivityOrderRepository>();
        private IPointsMallActivityGoodsRepository _pointsMallActivityGoodsRepository => LazyServiceProvider.LazyGetRequiredService<IPointsMallActivityGoodsRepository>();
        private ILinkedMallProcureGoodsRepository _linkedMallProcureGoodsRepository => LazyServiceProvider.LazyGetRequiredService<ILinkedMallProcureGoodsRepository>();
        private ILinkedMallDistributionOrdersRepository _linkedMallDistributionOrdersRepository => LazyServiceProvider.LazyGetRequiredService<ILinkedMallDistributionOrdersRepository>();
        private IGroupSolitaireRepository _groupSolitaireRepository => LazyServiceProvider.LazyGetRequiredService<IGroupSolitaireRepository>();
        private IGroupSolitaireOrderRepository _groupSolitaireOrderRepository => LazyServiceProvider.LazyGetRequiredService<IGroupSolitaireOrderRepository>();
        private IMysteryCodesRepository _mysteryCodesRepository => LazyServiceProvider.LazyGetRequiredService<IMysteryCodesRepository>();
        private IUserRelationshipsRepository _userRelationshipsRepository => LazyServiceProvider.LazyGetRequiredService<IUserRelationshipsRepository>();
        private IUsersRepository _usersRepository => LazyServiceProvider.LazyGetRequiredService<IUsersRepository>();
        private IUserLoginProvidersRepository _userLoginsProviderKeysRepository => LazyServiceProvider.LazyGetRequiredService<IUserLoginProvidersRepository>();
        private ISitesRepository _sitesRepository => LazyServiceProvider.LazyGetRequiredService<ISitesRepository>();
        private IChannelsRepository _channelRepository => LazyServiceProvider.LazyGetRequiredService<IChannelsRepository>();
        private IApplicationClientsRepository _applicationClientsRepository => LazyServiceProvider.LazyGetRequiredService<IApplicationClientsRepository>();
        private TotalOrderManager _totalOrderManager => LazyServiceProvider.LazyGetRequiredService<TotalOrderManager>();
        private OrderAddressManager _orderAddressManager => LazyServiceProvider.LazyGetRequiredService<OrderAddressManager>();
        private OrderPaymentManager _orderPaymentManager => LazyServiceProvider.LazyGetRequiredService<OrderPaymentManager>();
        private OrderUserPayBehaviorRecordManager _behaviorRecordManager => LazyServiceProvider.LazyGetRequiredService<OrderUserPayBehaviorRecordManager>();
        private UserCouponsManager _userCouponsManager => LazyServiceProvider.LazyGetRequiredService<UserCouponsManager>();
        private MarketingActivityGoodsManager _marketingGoodsManager => LazyServiceProvider.LazyGetRequiredService<MarketingActivityGoodsManager>();
        private MarketingGroupBuyManager _marketingGroupBuyManager => LazyServiceProvider.LazyGetRequiredService<MarketingGroupBuyManager>();
        private MarketingGroupBuyOrderManager _marketingGroupBuyOrderManager => LazyServiceProvider.LazyGetRequiredService<MarketingGroupBuyOrderManager>();
        private MarketingActivityOrdersManager _marketingActivityOrdersManager => LazyServiceProvider.LazyGetRequiredService<MarketingActivityOrdersManager>();
        private PointsMallActivityGoodsManager _pointsMallActivityGoodsManager => LazyServiceProvider.LazyGetRequiredService<PointsMallActivityGoodsManager>();
        private LinkedMallDistributionOrdersManager _linkedMallDistributionOrdersManager => LazyServiceProvider.LazyGetRequiredService<LinkedMallDistributionOrdersManager>();
        private GroupSolitaireOrderManager _groupSolitaireOrderManager => LazyServiceProvider.LazyGetRequiredService<GroupSolitaireOrderManager>();
        private IShopLinkedMallAppService _shopLinkedMallAppService => LazyServiceProvider.LazyGetRequiredService<IShopLinkedMallAppService>();
        private IPingTuanActivityAppService _pingTuanActivityAppService => LazyServiceProvider.LazyGetRequiredService<IPingTuanActivityAppService>();
        private IExtensionIntegralDetailsService _extensionIntegralDetailsService => LazyServiceProvider.LazyGetRequiredService<IExtensionIntegralDetailsService>();
        private IShopMarketingService _shopMarketingService => LazyServiceProvider.LazyGetRequiredService<IShopMarketingService>();
        private IRedisDistributedExtension _distributedCacheExtension => LazyServiceProvider.LazyGetRequiredService<IRedisDistributedExtension>();
        private IDataFilter _dataFilter => LazyServiceProvider.LazyGetRequiredService<IDataFilter>();
        private ICurrentTenant _currentTenant => LazyServiceProvider.LazyGetRequiredService<ICurrentTenant>();
        private ICurrentUser _currentUser => LazyServiceProvider.LazyGetRequiredService<ICurrentUser>();
        private ISettingManager SettingManager => LazyServiceProvider.LazyGetRequiredService<ISettingManager>();

        /// <summary>
        /// 创建电商订单: checks and prices the cart (promotions, card prices, purchase limits), checks the address and
        /// the coupon, takes the stock, and writes the total order with one order per supplier, its goods and
        /// addresses, the coupon used, the promotion and group-buy rows and who earns commission. Nothing is
        /// written when a check fails: the response then is empty (with the purchase limits broken, if any), and a
        /// failure after stock was taken throws so that the unit of work undoes it.
        /// </summary>
        private async Task<CreateShopOrderResponseDto> CreateShopOrderFunctionAsync(CreateShopOrderRequestDto input)
        {
            // Returned unchanged by every check that fails before stock is taken, so a caller sees
            // failure as a response with no TotalOrderId set.
            var response = new CreateShopOrderResponseDto();
            var shopOrder = input.ShopOrder;

            // Checks the chosen SKUs for this order source. An empty result means they cannot be
            // bought and ends creation with the empty response.
            var goodSkuInfoList = await CheckShopGoodsFunctionAsync(shopOrder.ShopOrderGoodsSkuDto, input.OrderSource).ConfigureAwait(false);
            if (!goodSkuInfoList.Any())
            {
                return response;
            }

            var extraBuyGoodsSkuInfoList = new List<GoodSkuInfoDto>();
            // Extra-buy SKUs are optional, but when some are sent they must all pass the same
            // check, or nothing is created.
            if (shopOrder.ExtraBuyGoodsSkuDto.Any())
            {
                extraBuyGoodsSkuInfoList = await CheckShopGoodsFunctionAsync(shopOrder.ExtraBuyGoodsSkuDto, input.OrderSource).ConfigureAwait(false);
                if (!extraBuyGoodsSkuInfoList.Any())
                {
                    return response;
                }
            }

            // Prices main and extra-buy lines together into order lines. The response's limit list
            // is handed in to be filled, and an empty result ends creation with that response.
            var orderGoodsLines = await ShopOrderGoods(goodSkuInfoList, extraBuyGoodsSkuInfoList, input.OrderSource, response.ShopOrderGoodsLimit).ConfigureAwait(false);
            if (!orderGoodsLines.Any())
            {
                return response;
            }

            // The address must belong to the current buyer. An unknown one throws, unlike the
            // checks above, which return empty.
            var userAddress = await _userAddressesRepository.FindAsync(x => x.Id == shopOrder.UserAddressesId && x.UserId == CurrentUser.Id).ConfigureAwait(false);
            if (userAddress == null)
            {
                throw new DataNotExistsErrorException("userAddresses");
            }

            UserCoupons userCoupon = null;
            decimal couponPrice = 0;
            var couponShares = new Dictionary<NewShopOrderGoodsDto, decimal>();
            if (shopOrder.UserCouponId.HasValue)
            {
                // The coupon must be the buyer's, unused and valid now. A coupon failing any of
                // these ends creation quietly with the empty response.
                userCoupon = await _userCouponsRepository.FindAsync(x => x.Id == shopOrder.UserCouponId && x.UserId == CurrentUser.Id && !x.IsUsed
                    && x.ValidityStartTime <= DateTime.Now && x.ValidityEndTime >= DateTime.Now).ConfigureAwait(false);
                if (userCoupon == null)
                {
                    return response;
                }

                (couponPrice, var couponLines) = await CouponPriceAsync(userCoupon, orderGoodsLines).ConfigureAwait(false);
                // Zero means no line may take the coupon, or the lines it may take fall short of
                // its condition.
                if (couponPrice <= 0)
                {
                    return response;
                }

                // The coupon comes off the lines it may be used on, in proportion to their money; the last of them takes what is left.
                var couponLeft = couponPrice;
                // couponLinesMoney is positive here, since CouponPriceAsync returns 0 otherwise.
                // Shares are keyed by the line objects, so the supplier grouping below finds each
                // share. Example: a coupon of 10 over lines of 30 and 70 gives round(10·30/100, 2)
                // = 3, then the remaining 7. Three lines of 10 give 3.33, 3.33 and 3.34, so the
                // shares always add up to couponPrice.
                var couponLinesMoney = couponLines.Sum(x => x.ActualPrice);
                foreach (var line in couponLines)
                {
                    couponShares[line] = line == couponLines[^1] ? couponLeft : Math.Round(couponPrice * line.ActualPrice / couponLinesMoney, 2);
                    couponLeft -= couponShares[line];
                }
            }

            // Stock is taken only after every check that returns empty. A non-empty message means
            // some SKU ran short; from here on failures throw rather than return, because stock is
            // already held.
            var stockOut = await ShopGoodsStockOutFunctionAsync(orderGoodsLines, input.OrderSource).ConfigureAwait(false);
            if (!stockOut.IsNullOrEmpty())
            {
                throw new UserFriendlyException(stockOut);
            }

            // The total number is also the prefix of every supplier order number below.
            var totalNo = Util.Tools.getId("T");
            // The payable window is the shortest positive CloseTimeMinutes of any line. Lines of
            // 15 and 0 give 15; lines all 0 give the 30-minute default; a single line of 60 gives
            // 60.
            var closeTimeMinutes = orderGoodsLines.Where(x => x.CloseTimeMinutes > 0).Select(x => x.CloseTimeMinutes).DefaultIfEmpty(DefaultCloseTimeMinutes).Min();
            // TotalAmount is list price times count, before promotions. TotalPayMoney is the
            // promotion-priced sum less the coupon, floored at zero. Sign and finish times start
            // at DateTime.MinValue, which the status setters read as not yet set.
            var totalOrder = new TotalOrders
            {
                TenantId = CurrentTenant.Id,
                TotalNo = totalNo,
                SiteCode = input.SiteCode,
                ChannelCode = input.ChannelCode,
                Category = OrderCategory.GENERAL,
                Type = input.OrderType,
                DeliveryType = input.DeliveryType,
                Status = OrderStatus.WaitForPayment,
                PaymentStatus = PaymentStatus.Waitpayment,
                TotalAmount = orderGoodsLines.Sum(x => x.Price * x.SkuCount),
                TotalPayMoney = Math.Max(orderGoodsLines.Sum(x => x.ActualPrice) - couponPrice, 0),
                CloseTime = DateTime.Now.AddMinutes(closeTimeMinutes),
                SignTime = DateTime.MinValue,
                FinishTime = DateTime.MinValue
            };
            // Inserted before the supplier orders, which carry totalOrder.Id.
            await _totalOrdersRepository.InsertAsync(totalOrder).ConfigureAwait(false);

            var supplierIndex = 0;
            // One order per SupplierId, numbered from 1, so the second supplier's order is
            // TotalNo-2.
            foreach (var supplierLines in orderGoodsLines.GroupBy(x => x.SupplierId))
            {
                supplierIndex++;
                var linesMoney = supplierLines.Sum(x => x.ActualPrice);
                // Lines without a share count 0, so the orders' CouponPrice values add up to
                // couponPrice across suppliers.
                var linesCoupon = supplierLines.Sum(x => couponShares.GetValueOrDefault(x));
                // TotalMoney is before the coupon; TotalPayMoney and AdjustBeforeMoney are after
                // it. Every supplier order records the same coupon ids, even when none of its
                // lines took a share.
                var order = new Orders
                {
                    No = totalNo + "-" + supplierIndex,
                    TotalOrderId = totalOrder.Id,
                    SiteCode = input.SiteCode,
                    ChannelCode = input.ChannelCode,
                    SupplierId = supplierLines.Key,
                    OrderSource = input.OrderSource,
                    Category = OrderCategory.GENERAL,
                    Type = input.DeliveryType,
                    Status = OrderStatus.WaitForPayment,
                    PaymentStatus = PaymentStatus.Waitpayment,
                    TotalPayMoney = linesMoney - linesCoupon,
                    AdjustBeforeMoney = linesMoney - linesCoupon,
                    TotalMoney = linesMoney,
                    CouponPrice = linesCoupon,
                    OrderGoodsSkuCount = supplierLines.Sum(x => x.SkuCount),
                    UserCouponId = userCoupon?.Id,
                    CouponIds = userCoupon?.CouponsId.ToString(),
                    Message = shopOrder.Message,
                    SignTime = DateTime.MinValue,
                    FinishTime = DateTime.MinValue
                };
                // Inserted before its goods and address, which carry order.Id.
                await _ordersRepository.InsertAsync(order).ConfigureAwait(false);

                // Built in the order of supplierLines; the Zip below relies on this to pair each
                // goods row with its line.
                var orderGoods = supplierLines.Select(line => new OrderGoods
                {
                    OrderId = order.Id,
                    OrderNo = order.No,
                    SiteCode = input.SiteCode,
                    SupplierId = supplierLines.Key,
                    UserId = CurrentUser.Id.Value,
                    GoodsId = line.GoodsId,
                    GoodsCode = line.GoodsCode,
                    GoodsName = line.GoodsName,
                    Type = line.Type,
                    IsGift = line.IsGift,
                    SKUId = line.SkuId,
                    SKUCode = line.SkuCode,
                    SKUName = line.SkuName,
                    SKUThumb = line.SkuThumb,
                    Title = line.Title,
                    Specifications = line.Specifications,
                    MarketingId = line.MarketingId == Guid.Empty ? null : line.MarketingId,
                    OrderGoodsType = line.OrderGoodsType,
                    Count = line.SkuCount,
                    NormalCount = line.NormalCount,
                    MarketingCount = line.MarketingCount,
                    Price = line.Price,
                    CostPrice = line.CostPrice,
                    EquityCard = line.EquityCard,
                    EquityCardPrice = line.EquityCardPrice,
                    TotalMoney = line.Price * line.SkuCount,
                    ActualPrice = line.ActualPrice,
                    NormalAmount = line.NormalAmount,
                    MarketingAmount = line.MarketingAmount,
                    AdjustBeforeMoney = line.ActualPrice,
                    MarketingBeforeAmount = line.MarketingAmount,
                    PromotionMoney = line.TimeLimitAmount + line.GroupBuyDiscountAmount + line.PackageDiscountAmount + line.ExtraBuyAmount
                        + line.NthDiscountAmount + line.FullMuchDiscountAmount + line.SecKillAmount,
                    OrderStatus = OrderStatus.WaitForPayment
                }).ToList();
                // A line's share of the coupon comes off what it costs; its promotion and normal money keep their ratio.
                foreach (var (goods, line) in orderGoods.Zip(supplierLines).Where(x => couponShares.ContainsKey(x.Second)))
                {
                    goods.CouponPrice = couponShares[line];
                    // AdjustBeforeMoney still holds the pre-coupon price at this point, which the
                    // ratio on the next line needs, so it is overwritten only afterwards.
                    goods.ActualPrice -= goods.CouponPrice;
                    // Example: a line of 100 with 40 of promotion money and a coupon share of 10
                    // becomes 90, of which round(40/100·90, 2) = 36 is promotion money and 54
                    // normal. The before-adjust fields then take these after-coupon values.
                    goods.MarketingAmount = goods.AdjustBeforeMoney == 0 ? 0 : Math.Round(goods.MarketingAmount / goods.AdjustBeforeMoney * goods.ActualPrice, 2);
                    goods.NormalAmount = goods.ActualPrice - goods.MarketingAmount;
                    goods.AdjustBeforeMoney = goods.ActualPrice;
                    goods.MarketingBeforeAmount = goods.MarketingAmount;
                }
                // Runs before the goods are inserted, given the referral code (or an empty string)
                // and the group-solitaire id. Its result is a string, and an empty one aborts the
                // whole order by throwing.
                var distribution = await InsertOrderGoodsHandleAsync(0, order.Id, shopOrder.DistributionUserCode ?? string.Empty, shopOrder.GroupSolitaireId, orderGoods, false).ConfigureAwait(false);
                if (distribution.IsNullOrEmpty())
                {
                    throw new UserFriendlyException("网络异常，请稍后重试！");
                }
                // All goods of this supplier's order are saved in one batch.
                await _orderGoodsRepository.InsertManyAsync(orderGoods).ConfigureAwait(false);

                // Every supplier order gets its own copy of the address values, so later edits to
                // the buyer's saved address leave the order unchanged.
                var orderAddress = await _orderAddressManager.CreateAsync(order.Id, userAddress.UserName, userAddress.Address, userAddress.Mobile, userAddress.ProvinceId,
                    userAddress.CityId, userAddress.CountyId, userAddress.ProvinceName, userAddress.CityName, userAddress.CountyName).ConfigureAwait(false);
                await _orderAddressesRepository.InsertAsync(orderAddress).ConfigureAwait(false);
            }

            // The coupon is marked used once for the whole total order, after all orders exist.
            // Its row records the full couponPrice, not a per-supplier share.
            if (userCoupon != null)
            {
                // The manager only sets the flag; the repository update right after saves it.
                await _userCouponsManager.UpdateIsUsedAsync(userCoupon, true).ConfigureAwait(false);
                await _userCouponsRepository.UpdateAsync(userCoupon).ConfigureAwait(false);
                await _orderGrouponRepository.InsertAsync(new OrderGroupon
                {
                    TotalOrderId = totalOrder.Id,
                    GrouponId = userCoupon.CouponsId,
                    UserGrouponId = userCoupon.Id,
                    CouponPrice = couponPrice
                }).ConfigureAwait(false);
            }

            // Runs last, so the promotion rows copy the total order's final id, status and payment
            // state.
            await InsertMarketingOrdersAsync(totalOrder, orderGoodsLines, shopOrder.GroupBuyId).ConfigureAwait(false);

            _logger.LogInformation($"-----App：CreateShopOrderFunctionAsync，电商订单创建完成，TotalOrderId：{totalOrder.Id}，TotalNo：{totalNo}，UserId：{CurrentUser.Id}！");
            // Only a successful creation fills these. TotalPayMoney is the after-coupon amount the
            // buyer is asked to pay.
            response.TotalOrderId = totalOrder.Id;
            response.TotalNo = totalNo;
            response.TotalPayMoney = totalOrder.TotalPayMoney;
            return response;
        }

        /// <summary>
        /// What the coupon takes off: its worth (CouponsParam), at most the money of the lines it may be used on (those
        /// whose promotion allows coupons and, for a coupon of listed goods, the listed or the unlisted SKUs), and
        /// nothing when that money is below its condition; with the lines it may be used on.
        /// </summary>
        private async Task<(decimal Price, List<NewShopOrderGoodsDto> Lines)> CouponPriceAsync(UserCoupons userCoupon, List<NewShopOrderGoodsDto> orderGoodsLines)
        {
            // These SKU ids act as an include list for Specified coupons and an exclude list for
            // NotAvailable ones; All coupons ignore them.
            var couponSkuIds = (await _couponsGoodsRepository.GetListAsync(x => x.CouponsId == userCoupon.CouponsId).ConfigureAwait(false)).Select(x => x.SkuId).ToList();
            // Lines with UseCoupon false never qualify, whatever the coupon type.
            var usableLines = orderGoodsLines.Where(x => x.UseCoupon
                && (userCoupon.ShopGoodsCouponsType == ShopGoodsCouponsType.All
                    || (userCoupon.ShopGoodsCouponsType == ShopGoodsCouponsType.Specified && couponSkuIds.Contains(x.SkuId))
                    || (userCoupon.ShopGoodsCouponsType == ShopGoodsCouponsType.NotAvailable && !couponSkuIds.Contains(x.SkuId))))
                .ToList();
            var usable = usableLines.Sum(x => x.ActualPrice);
            // Example: a coupon of 20 with condition 100 gives 20 on usable money of 150 and 0 on
            // 90. A coupon of 20 with no condition on usable money of 15 gives 15.
            if (usable <= 0 || usable < userCoupon.CouponsCondition)
            {
                // The usable lines come back even with a price of 0; the caller returns before
                // using them.
                return (0, usableLines);
            }
            return (Math.Min(userCoupon.CouponsParam, usable), usableLines);
        }

        /// <summary>
        /// The rows of the promotions in the order: one per promotion with the money of its lines, and, for the lines
        /// of a group-buy promotion, the group buy joined (groupBuyId) or a new one the buyer opens.
        /// </summary>
        private async Task InsertMarketingOrdersAsync(TotalOrders totalOrder, List<NewShopOrderGoodsDto> orderGoodsLines, Guid? groupBuyId)
        {
            // Lines without a promotion carry Guid.Empty and are left out; each promotion gets one
            // group.
            var marketingLines = orderGoodsLines.Where(x => x.MarketingId != Guid.Empty).GroupBy(x => x.MarketingId).ToList();
            if (!marketingLines.Any())
            {
                return;
            }

            var marketingIds = marketingLines.Select(x => x.Key).ToList();
            // All promotions of the order are loaded in one query rather than one per group.
            var marketings = await _marketingRepository.GetListAsync(x => marketingIds.Contains(x.Id)).ConfigureAwait(false);
            foreach (var lines in marketingLines)
            {
                // One row per promotion. Its money is its lines' promotion-priced sum before the
                // coupon, and its states are copied from the total order, which is waiting for
                // payment at creation.
                await _marketingActivityOrdersRepository.InsertAsync(new MarketingActivityOrders
                {
                    MarketingId = lines.Key,
                    TotalOrderId = totalOrder.Id,
                    TotalPayMoney = lines.Sum(x => x.ActualPrice),
                    PaymentStatus = totalOrder.PaymentStatus,
                    Status = totalOrder.Status
                }).ConfigureAwait(false);

                // A promotion missing from the load gives null here and is skipped like any type
                // other than group buying.
                var marketing = marketings.FirstOrDefault(x => x.Id == lines.Key);
                if (marketing?.Type != ShopMarketingType.GroupBuying)
                {
                    continue;
                }

                foreach (var line in lines)
                {
                    // A group buy to join must be not yet completed and for this line's SKU, so a
                    // joined group buy accepts only lines of its own SKU.
                    var groupBuy = groupBuyId.HasValue
                        ? await _marketingGroupBuyRepository.FindAsync(x => x.Id == groupBuyId.Value && x.SkuId == line.SkuId && x.Status == ShopMarketingGroupBuyStatus.NotCompleted).ConfigureAwait(false)
                        : null;
                    // A requested but unmatched group buy throws, which undoes the whole order
                    // including the stock taken.
                    if (groupBuyId.HasValue && groupBuy == null)
                    {
                        throw new DataNotExistsErrorException("groupBuy");
                    }

                    // Without groupBuyId, the buyer opens a new group buy for each line and is
                    // recorded as its GroupUser.
                    if (groupBuy == null)
                    {
                        // Group size and time limit come from the promotion's config JSON. A
                        // config that yields nothing leaves both at 0.
                        var groupByConfig = JsonHelper.Deserialize<GroupByConfigDto>(marketing.Config);
                        groupBuy = new MarketingGroupBuy
                        {
                            MarketingId = marketing.Id,
                            GoodsId = line.GoodsId,
                            SkuId = line.SkuId,
                            GroupUser = CurrentUser.Id.Value,
                            GroupNumber = groupByConfig?.GroupNumber ?? 0,
                            GroupTimeLimit = groupByConfig?.GroupTimeLimit ?? 0,
                            TotalOrderId = totalOrder.Id,
                            Status = ShopMarketingGroupBuyStatus.NotCompleted,
                            CreateTime = DateTime.Now
                        };
                        await _marketingGroupBuyRepository.InsertAsync(groupBuy).ConfigureAwait(false);
                    }

                    // One member row per line, whether the group buy was joined or opened.
                    await _marketingGroupBuyOrderRepository.InsertAsync(new MarketingGroupBuyOrder
                    {
                        GroupBuyId = groupBuy.Id,
                        TotalOrderId = totalOrder.Id,
                        GoodsId = line.GoodsId,
                        SkuId = line.SkuId,
                        UserId = CurrentUser.Id.Value,
                        PaymentStatus = totalOrder.PaymentStatus
                    }).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// 积分商城立即下单: the points-mall total order (TotalOrderId) whose points were taken, to be paid; empty when
        /// it is not the buyer's.
        /// </summary>
        private async Task<CreateShopOrderResponseDto> ImmediateCreateSingleShopOrderAsync(CreateShopOrderRequestDto input)
        {
            var response = new CreateShopOrderResponseDto();
            // The id, the number and the buyer as creator must all match. Any mismatch gives the
            // empty response rather than an error.
            var totalOrder = await _totalOrdersRepository.FindAsync(x => x.Id == input.TotalOrderId && x.TotalNo == input.TotalNo && x.CreatorId == CurrentUser.Id).ConfigureAwait(false);
            if (totalOrder == null)
            {
                return response;
            }

            // Nothing is created or changed; the response only echoes the existing order so it can
            // be paid.
            response.TotalOrderId = totalOrder.Id;
            response.TotalNo = totalOrder.TotalNo;
            response.TotalPayMoney = totalOrder.TotalPayMoney;
            return response;
        }

        /// <summary>
        /// The BaoFu pay request of the older pay entry: the order number as the out trade number, the money in cents,
        /// the synopsis as the body; null when BaoFu did not take it.
        /// </summary>
        private async Task<UnifiedOrderCreateResponseDto> CreateOrderBaoFuPayFunctionAsync(ApplicationClients applicationClient, string orderNo, decimal totalPayMoney, string synopsis)
        {
            var request = new UnifiedOrderCreateRequestDto();
            request.UnifiedOrderCreateDto.OutTradeNo = orderNo;
            // The gateway takes whole cents: 12.34 becomes 1234. A fraction of a cent is rounded
            // by Convert.ToInt32, to the even neighbour at exactly half.
            request.UnifiedOrderCreateDto.TxnAmt = Convert.ToInt32(totalPayMoney * 100);
            request.UnifiedOrderCreateDto.TotalAmt = Convert.ToInt32(totalPayMoney * 100);
            // Local server time in yyyyMMddHHmmss form.
            request.UnifiedOrderCreateDto.TxnTime = DateTime.Now.ToString("yyyyMMddHHmmss");
            request.UnifiedOrderCreateDto.PayExtend.Body = synopsis;
            var result = await OrderBaoFuPayFunctionAsync(applicationClient, request).ConfigureAwait(false);
            // An empty OutTradeNo in the reply is read as a refusal and turned into null, which
            // callers must check.
            return result.OutTradeNo.IsNullOrEmpty() ? null : result;
        }

        /// <summary>
        /// Prices a promotion's lines with the strategy of its type: time-limited discount or purchase, seckill,
        /// package price, extra-buy. A group buy prices a line at its goods row (Discount tenths for DiscountType 1, else
        /// the present price), the saving in GroupBuyDiscountAmount; a row with neither (the newer form's), a line without
        /// a row, or another promotion type without a pricing strategy keeps the price. All claim the lines. "ok" when priced; "" when the promotion
        /// refuses the lines.
        /// </summary>
        private async Task<string> DoMarketing(ShopOrderGoodsMarketingDto shopOrderGoodsMarketing)
        {
            // Each promotion type maps to its pricing strategy, resolved from the container. Group
            // buying and any unlisted type map to null and are priced below instead.
            IShopMarketingStrategy strategy = shopOrderGoodsMarketing.Type switch
            {
                ShopMarketingType.LimitedTimeDiscount or ShopMarketingType.LimitedTimePurchase => LazyServiceProvider.LazyGetRequiredService<TimeLimitStrategy>(),
                ShopMarketingType.Seckill => LazyServiceProvider.LazyGetRequiredService<SecKillStrategy>(),
                ShopMarketingType.PackagePrice => LazyServiceProvider.LazyGetRequiredService<PackagePriceStrategy>(),
                ShopMarketingType.ExtraBuy => LazyServiceProvider.LazyGetRequiredService<ExtraBuyStrategy>(),
                _ => null
            };
            if (strategy == null)
            {
                // Every line is copied into a new priced line tagged with the promotion, so lines
                // left unpriced still count as claimed by it.
                foreach (var line in shopOrderGoodsMarketing.OldShopOrderGoodsMarketing)
                {
                    var newLine = new NewShopOrderGoodsDto();
                    JsonHelper.CopyProperties(line, newLine);
                    newLine.MarketingId = shopOrderGoodsMarketing.Id;
                    newLine.MarketingType = shopOrderGoodsMarketing.Type;
                    if (shopOrderGoodsMarketing.Type == ShopMarketingType.GroupBuying && (line.MarketingDiscountType == ShopMarketingDiscountType.Discount || line.MarketingPrice > 0))
                    {
                        // Example: a discount of 8 on a line of 200 gives 200·8/10 = 160, a saving
                        // of 40. A fixed group price of 50 for 3 SKUs gives 150, saving the line's
                        // ActualPrice less 150.
                        newLine.ActualPrice = line.MarketingDiscountType == ShopMarketingDiscountType.Discount ? line.ActualPrice * line.MarketingDiscount / 10 : line.MarketingPrice * line.SkuCount;
                        newLine.GroupBuyDiscountAmount = line.ActualPrice - newLine.ActualPrice;
                    }
                    shopOrderGoodsMarketing.NewShopOrderGoodsDto.Add(newLine);
                }
                // This path never refuses lines.
                return "ok";
            }

            // The shared marketing service holds the strategy set here, so it must be set right
            // before DoCalculate; that result is passed on unchanged.
            _shopMarketingService.SetShopMarketingStrategy(strategy);
            return await _shopMarketingService.DoCalculate(shopOrderGoodsMarketing).ConfigureAwait(false);
        }

        /// <summary>
        /// Whether buying buyCount more stays within the goods' purchase limit, given the lines bought before (their
        /// NormalCount) in the limit's period (all time, this day, week from Monday, month or year), and how many may
        /// still be bought. No limit, or a limit of 0, allows anything.
        /// </summary>
        private (bool, int) CheckGoodsLimit(LimitPurchaseDto limitPurchase, List<OrderGoods> orderGoods, int buyCount)
        {
            // A missing limit or one of 0 or less reports 0 remaining, which callers must not read
            // as "none left".
            if (limitPurchase == null || limitPurchase.LimitCount <= 0)
            {
                return (true, 0);
            }

            var today = DateTime.Now.Date;
            // The week starts on Monday: ((int)DayOfWeek + 6) % 7 counts the days since then, so
            // Sunday (0) goes back 6 days and Wednesday (3) back 2. An unlisted type counts all
            // time from DateTime.MinValue.
            var periodStart = limitPurchase.Type switch
            {
                LimitPurchaseType.LimitDay => today,
                LimitPurchaseType.LimitWeek => today.AddDays(-(((int)today.DayOfWeek + 6) % 7)),
                LimitPurchaseType.LimitMonth => new DateTime(today.Year, today.Month, 1),
                LimitPurchaseType.LimitYear => new DateTime(today.Year, 1, 1),
                _ => DateTime.MinValue
            };
            // Only NormalCount counts towards the limit, so units bought at a promotion price do
            // not use it up.
            var bought = orderGoods.Where(x => x.CreationTime >= periodStart).Sum(x => x.NormalCount);
            // Example: a limit of 5 with 3 bought this period allows buying 2 but not 3, and
            // reports 2 left. With 7 already bought, the remainder is clamped at 0.
            return (bought + buyCount <= limitPurchase.LimitCount, Math.Max(limitPurchase.LimitCount - bought, 0));
        }
    }
}
