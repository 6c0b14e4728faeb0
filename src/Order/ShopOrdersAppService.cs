using System;
using Volo.Abp.Domain.Repositories;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QuaviNia.XTime.Common.Enum.Invoice;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Goods.Public.Dto;
using QuaviNia.XTime.Shop.Exceptions;
using QuaviNia.XTime.Shop.Marketing;
using QuaviNia.XTime.Shop.Order.Manager;
using QuaviNia.XTime.Shop.Shop.Dto;
using Microsoft.Extensions.Logging;
using QuaviNia.XTime.Shop.User;
using QuaviNia.XTime.Shop.Shop;
using Volo.Abp;
using Volo.Abp.Uow;

namespace QuaviNia.XTime.Shop.Order
{
    public partial class ShopOrdersAppService : Volo.Abp.Application.Services.ApplicationService, IShopOrdersAppService
    {
        [UnitOfWork]
        [RemoteService(false)]
        public async Task UpdateTotalOrderAddressFunctionAsync(Guid totalOrderId, UpdateOrderAddressAppRequestDto input)
        {
            // Filtering by CreatorId makes another user's order id fail with the same not-found
            // exception as an id that does not exist.
            var totalOrder = await (await _totalOrdersRepository.GetQueryableAsync()).Where(x => x.Id == totalOrderId && x.CreatorId == CurrentUser.Id).FirstOrDefaultAsync();
            if (totalOrder == null)
            {
                throw new DataNotExistsErrorException("totalOrder");
            }
            // A total order with no sub-orders updates nothing and returns without error.
            var orders = await (await _ordersRepository.GetQueryableAsync()).Where(x => x.TotalOrderId == totalOrder.Id).ToListAsync();
            if (orders.Count > 0)
            {
                var orderIds = orders.Select(x => x.Id).ToList();
                var orderAddressList = await (await _orderAddressesRepository.GetQueryableAsync()).Where(x => orderIds.Contains(x.OrderId)).ToListAsync();
                // This throws only when no sub-order has an address at all. A sub-order without an
                // address is skipped in the loop below while the others are still updated.
                if (orderAddressList.Count == 0)
                {
                    throw new DataNotExistsErrorException("orderAddressList");
                }
                foreach (var order in orders)
                {
                    // Only the first address row of each sub-order goes through the manager;
                    // further rows for the same sub-order are left as loaded.
                    var orderAddress = orderAddressList.Where(x => x.OrderId == order.Id).FirstOrDefault();
                    if (orderAddress != null)
                    {
                        // Every sub-order receives the same input values, so after the call all
                        // sub-orders of the total order share one address.
                        await _orderAddressManager.UpdateAsync(orderAddress, input.UserName, input.Address, input.Mobile, input.ProvinceId, input.CityId, input.CountyId, input.ProvinceName, input.CityName, input.CountyName);
                    }
                }
                // Persists the whole loaded list, including rows the loop did not pass to the
                // manager.
                await _orderAddressesRepository.UpdateManyAsync(orderAddressList);
            }
        }
        /// <summary>
        /// With validUser false the creator filter on the total order is dropped, so any caller can
        /// read it. The after-sales, review and invoice queries below still filter by
        /// CurrentUser.Id, so for anyone but the creator they find none of the creator's rows.
        /// </summary>
        [UnitOfWork]
        [RemoteService(false)]
        [AllowAnonymous]
        public async Task<GetTotalOrderInfoResponseDto> GetTotalOrderFunctionAsync(Guid totalOrderId, bool validUser = true)
        {
            var response = new GetTotalOrderInfoResponseDto();
            var totalOrderModel = await (await _totalOrdersRepository.GetQueryableAsync()).Where(x => x.Id == totalOrderId).WhereIf(validUser, x => x.CreatorId == CurrentUser.Id).FirstOrDefaultAsync();
            if (totalOrderModel == null)
            {
                throw new DataNotExistsErrorException("totalOrderModel");
            }
            var result = new GetTotalOrderInfoResponseDto();
            // CreateTime is set from CreationTime after the mapping.
            result.ShopTotalOrderInfo = ObjectMapper.Map<TotalOrders, ShopTotalOrderInfo>(totalOrderModel);
            result.ShopTotalOrderInfo.CreateTime = totalOrderModel.CreationTime;
            // Loaded once up front because both the invoice check and the per-goods after-sale
            // state below read it.
            var shopAfterSalesOrderList = (await _afterSalesOrdersRepository.GetQueryableAsync()).Where(x => x.CreatorId == CurrentUser.Id && x.TotalOrderId == totalOrderModel.Id).ToList();

            // IsInvoices is computed only for orders that are 已付款 and 已完成; otherwise it keeps
            // whatever the mapping produced.
            if (totalOrderModel.PaymentStatus == PaymentStatus.已付款 && totalOrderModel.Status == OrderStatus.已完成)
            {
                result.ShopTotalOrderInfo.IsInvoices = await CheckShopTotalOrderInvoices(shopAfterSalesOrderList, totalOrderModel).ConfigureAwait(false);
            }

            var groupBuyTotalOrder = await (await _marketingGroupBuyOrderRepository.GetQueryableAsync()).Where(x => x.TotalOrderId == totalOrderModel.Id).FirstOrDefaultAsync();
            if (groupBuyTotalOrder != null)
            {
                // Counts every paid order in the same group buy, not just this user's, to find how
                // many places are taken.
                var shopMarketingGroupBuyOrderList = await (await _marketingGroupBuyOrderRepository.GetQueryableAsync()).Where(x => x.GroupBuyId == groupBuyTotalOrder.GroupBuyId && x.PaymentStatus == PaymentStatus.已付款).ToListAsync();
                var shopMarketingGroupBuy = (await _marketingGroupBuyRepository.GetQueryableAsync()).Where(x => x.Id == groupBuyTotalOrder.GroupBuyId).FirstOrDefault();
                if (shopMarketingGroupBuy != null)
                {
                    result.ShopTotalOrderInfo.GroupBuyId = shopMarketingGroupBuy.Id;
                    // The remainder is GroupNumber minus the paid count, floored at zero. For
                    // example, GroupNumber 5 with 3 paid gives 2, and with 6 paid gives 0.
                    result.ShopTotalOrderInfo.GroupBuyRemainderCount = shopMarketingGroupBuy.GroupNumber - shopMarketingGroupBuyOrderList.Count <= 0 ? 0 : shopMarketingGroupBuy.GroupNumber - shopMarketingGroupBuyOrderList.Count;
                }
            }
            var OrderGroupon = await (await _orderGrouponRepository.GetQueryableAsync()).Where(x => x.TotalOrderId == totalOrderModel.Id).ToListAsync();
            // Only the first groupon record of the total order is used.
            var shopOrderGrouponModel = OrderGroupon.FirstOrDefault();
            if (shopOrderGrouponModel != null)
            {
                // The coupon is matched by the groupon's GrouponId and the order creator's id
                // rather than the current user, so it is also filled in when validUser is false.
                var userCoupons = (await _userCouponsRepository.GetListAsync(x => x.CouponsId == shopOrderGrouponModel.GrouponId && x.UserId == totalOrderModel.CreatorId)).FirstOrDefault();
                if (userCoupons != null)
                    result.OrderCoupons = ObjectMapper.Map<UserCoupons, OrderCoupons>(userCoupons);
            }

            // Without sub-orders, ShopOrderInfo and ShopOrderAddress stay unset in the response.
            var orderList = await (await _ordersRepository.GetQueryableAsync()).Where(x => x.TotalOrderId == totalOrderModel.Id).ToListAsync();
            if (orderList.Any())
            {
                var ordersIds = orderList.Select(x => x.Id).ToList();
                var ordersGoodsList = await (await _orderGoodsRepository.GetQueryableAsync()).Where(x => ordersIds.Contains(x.OrderId)).ToListAsync();
                var logisticsList = await (await _orderLogisticsRepository.GetQueryableAsync()).Where(x => ordersIds.Contains(x.OrderId)).ToListAsync();
                // Kept as an IQueryable without ToList, so the lookup for each goods line below
                // runs its own query.
                var shopOrderGoodsReviewsList = (await _orderGoodsReviewsRepository.GetQueryableAsync()).Where(x => x.UserID == CurrentUser.Id && x.TotalOrderId == totalOrderModel.Id);
                // Lines without a campaign contribute Guid.Empty here; those lines are skipped
                // when the marketing info is attached.
                var marketingIds = ordersGoodsList.Select(x => x.MarketingId).ToList();
                var marketingList = (await _marketingRepository.GetQueryableAsync()).Where(x => marketingIds.Contains(x.Id)).ToList();

                List<ShopOrderInfo> orders = new List<ShopOrderInfo>();
                foreach (var item in orderList)
                {
                    var order = ObjectMapper.Map<Orders, ShopOrderInfo>(item);

                    // Only the first logistics record of each sub-order is shown.
                    var logistics = logisticsList.Where(x => x.OrderId == item.Id).FirstOrDefault();
                    if (logistics != null)
                    {
                        order.LogisticsName = logistics.LogisticsName;
                        order.LogisticsCode = logistics.LogisticsCode;
                        order.LogisticsNo = logistics.LogisticsNo;
                    }

                    var ordersGoods = ordersGoodsList.Where(x => x.OrderId == item.Id).ToList();
                    if (ordersGoods.Count > 0)
                    {
                        foreach (var goods in ordersGoods)
                        {
                            var orderGoods = ObjectMapper.Map<OrderGoods, ShopOrderGoodsDto>(goods);
                            if (orderGoods.MarketingId != Guid.Empty)
                            {
                                var marketingInfo = marketingList.Where(x => x.Id == orderGoods.MarketingId).FirstOrDefault();
                                if (marketingInfo != null)
                                {
                                    orderGoods.MarketingInfo = ObjectMapper.Map<Marketing.Marketing, MarketingInfoDto>(marketingInfo);
                                }
                            }
                            // After-sale and review state is worked out only for paid sub-orders.
                            // Lines of unpaid sub-orders are added with just their mapped fields
                            // and marketing info.
                            if (item.PaymentStatus == PaymentStatus.已付款)
                            {
                                // Any after-sale record for the line, whatever its own status,
                                // marks the line 申请中.
                                AfterSalesOrders shopAfterSalesOrder = shopAfterSalesOrderList.FirstOrDefault(x => x.ShopOrderGoodsId == orderGoods.Id);
                                if (shopAfterSalesOrder != null)
                                {
                                    orderGoods.AfterSalesOrderId = shopAfterSalesOrder.Id;
                                    orderGoods.OrderAfterSaleStatus = OrderAfterSaleStatus.申请中;
                                }
                                else
                                {
                                    // A FinishTime of DateTime.MinValue means the sub-order has no
                                    // finish time, which counts as 正常. Otherwise the after-sale
                                    // window is seven days: finished ten days ago gives 超时,
                                    // finished five days ago gives 正常.
                                    if (item.FinishTime == DateTime.MinValue)
                                    {
                                        orderGoods.OrderAfterSaleStatus = OrderAfterSaleStatus.正常;
                                    }
                                    else
                                    {
                                        if (item.FinishTime.AddDays(7) < DateTime.Now)
                                            orderGoods.OrderAfterSaleStatus = OrderAfterSaleStatus.超时;
                                        else
                                            orderGoods.OrderAfterSaleStatus = OrderAfterSaleStatus.正常;
                                    }
                                }

                                // An existing review sets 已评价 and bypasses every other review rule
                                // for the line.
                                var shopOrderGoodsReviews = shopOrderGoodsReviewsList.Where(x => x.ShopOrderGoodsId == orderGoods.Id).FirstOrDefault();
                                if (shopOrderGoodsReviews != null)
                                {
                                    orderGoods.IsReview = IsReview.已评价;
                                    orderGoods.ReviewId = shopOrderGoodsReviews.Id;
                                }
                                else
                                {
                                    if (shopAfterSalesOrder != null)
                                    {
                                        // An after-sale record in any status other than these four
                                        // blocks reviewing.
                                        if (shopAfterSalesOrder.AfterSaleStatus != AfterSaleStatus.进入商品未退款 && 
                                            shopAfterSalesOrder.AfterSaleStatus != AfterSaleStatus.款项实际已全额退回 && 
                                            shopAfterSalesOrder.AfterSaleStatus != AfterSaleStatus.仅退款成功 && 
                                            shopAfterSalesOrder.AfterSaleStatus != AfterSaleStatus.关闭)
                                        {
                                            orderGoods.IsReview = IsReview.不能点评;
                                        }
                                        // A 仅退款成功 record also blocks reviewing when its type is
                                        // 退货退款 or 换货.
                                        if (shopAfterSalesOrder.AfterSaleStatus == AfterSaleStatus.仅退款成功 && 
                                            (shopAfterSalesOrder.AfterSaleType == AfterSaleType.退货退款 || 
                                            shopAfterSalesOrder.AfterSaleType == AfterSaleType.换货))
                                        {
                                            orderGoods.IsReview = IsReview.不能点评;
                                        }
                                    }

                                    // The review window is open only when the sub-order is 已完成,
                                    // has a finish time, and finished no more than 14 days ago.
                                    // Inside the window, 能点评 is set only if no after-sale rule
                                    // above already chose a value. Outside the window, 不能点评
                                    // overrides everything.
                                    if (item.Status == OrderStatus.已完成 && item.FinishTime != DateTime.MinValue && item.FinishTime.AddDays(14) >= DateTime.Now)
                                    {
                                        if (!orderGoods.IsReview.HasValue)
                                        {
                                            orderGoods.IsReview = IsReview.能点评;
                                        }
                                    }
                                    else
                                    {
                                        orderGoods.IsReview = IsReview.不能点评;
                                    }
                                }
                            }
                            order.ShopOrderGoods.Add(orderGoods);
                        }
                    }
                    orders.Add(order);
                }
                result.ShopOrderInfo = orders;

                // Addresses of all sub-orders are loaded, but only the first row is mapped into
                // the response.
                var OrderAddressList = await (await _orderAddressesRepository.GetQueryableAsync()).Where(x => ordersIds.Contains(x.OrderId)).ToListAsync();
                if (OrderAddressList.Count > 0)
                    result.ShopOrderAddress = ObjectMapper.Map<OrderAddresses, ShopOrderAddress>(OrderAddressList[0]);
            }
            response = result;
            return response;
        }

        /// <summary>
        /// Returns true when the total order may be invoiced. Either it has no after-sales or some
        /// amount remains after refunds, and in addition it has no invoice or all of its invoices
        /// are 红冲. Any exception is logged and the method returns false, because result is false at
        /// every point where the code can throw.
        /// </summary>
        private async Task<bool> CheckShopTotalOrderInvoices(List<AfterSalesOrders> shopAfterSalesOrderList, TotalOrders totalOrderModel)
        {
            bool result = false;
            try
            {
                if (shopAfterSalesOrderList.Any())
                {
                    // Starts from TotalPayMoney and subtracts RefundMoney for each after-sale
                    // whose status is not 进入商品未退款, 款项实际已全额退回 or 关闭 and whose type is not 补发商品. For
                    // example, paying 100 with one counted refund of 30 leaves 70, which gives
                    // true; counted refunds totalling 100 leave 0, which gives false.
                    var invoiceAmount = totalOrderModel.TotalPayMoney;
                    foreach (var item in shopAfterSalesOrderList)
                    {
                        if (item.AfterSaleStatus != AfterSaleStatus.进入商品未退款 && item.AfterSaleStatus != AfterSaleStatus.款项实际已全额退回)
                        {
                            if (item.AfterSaleType == AfterSaleType.补发商品 || item.AfterSaleStatus == AfterSaleStatus.关闭)
                            {
                                continue;
                            }
                            invoiceAmount = invoiceAmount - item.RefundMoney;
                        }
                    }
                    // Only an exact zero blocks invoicing; any other remainder passes this step.
                    if (invoiceAmount == 0) result = false;
                    else result = true;
                }
                else
                {
                    // A total order without after-sales skips the amount check.
                    result = true;
                }
                if (result)
                {
                    // From here the existing invoices alone decide the result.
                    result = false;
                    var shopTotalOrderInvoices = await (await _totalOrderInvoicesRepository.GetQueryableAsync()).Where(x => x.TotalOrderId == totalOrderModel.Id && x.UserId == CurrentUser.Id).ToListAsync();
                    if (!shopTotalOrderInvoices.Any()) result = true;
                    else
                    {
                        // If every existing invoice is 红冲, a new one is allowed; one invoice in
                        // any other status keeps the result false.
                        if (shopTotalOrderInvoices.Where(x => x.InvoiceStatus == InvoiceStatus.红冲).Count() == shopTotalOrderInvoices.Count()) result = true;
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "校验合单是否可以开票异常！");
            }
            return result;
        }

        /// <summary>
        /// Deletes only total orders that are 已完成 or 待付款; any other status throws
        /// StatusErrorException.
        /// </summary>
        [UnitOfWork]
        [RemoteService(false)]
        public async Task DeleteTotalOrdersFunctionAsync(Guid totalOrderId)
        {
            var totalOrderModel = await (await _totalOrdersRepository.GetQueryableAsync()).Where(x => x.Id == totalOrderId && x.CreatorId == CurrentUser.Id).FirstOrDefaultAsync();
            if (totalOrderModel == null)
            {
                throw new DataNotExistsErrorException("totalOrderModel");
            }
            if (totalOrderModel.Status == OrderStatus.已完成 || totalOrderModel.Status == OrderStatus.待付款)
            {
                // An after-sale whose status is none of the four listed ones counts as still open,
                // and any such record blocks the deletion with InUseErrorException.
                var afterSaleOrders = await (await _afterSalesOrdersRepository.GetQueryableAsync()).Where(x => x.TotalOrderId == totalOrderId && x.AfterSaleStatus != AfterSaleStatus.进入商品未退款 && x.AfterSaleStatus != AfterSaleStatus.关闭 && x.AfterSaleStatus != AfterSaleStatus.款项实际已全额退回 && x.AfterSaleStatus != AfterSaleStatus.仅退款成功).ToListAsync();
                if (afterSaleOrders.Any())
                {
                    throw new InUseErrorException("afterSaleOrders");
                }
                // The total order and then its sub-orders are deleted inside the same unit of
                // work. Goods, address and logistics rows are not deleted by this method.
                await _totalOrdersRepository.DeleteAsync(x => x.Id == totalOrderId);
                var shopOrders = await (await _ordersRepository.GetQueryableAsync()).Where(x => x.TotalOrderId == totalOrderId).ToListAsync();
                if (shopOrders.Any())
                {
                    await _ordersRepository.DeleteManyAsync(shopOrders);
                }
            }
            else
            {
                throw new StatusErrorException("totalOrderModel");
            }
        }
    }
}
