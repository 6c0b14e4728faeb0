/*
 * Handles a shopper's after-sales requests on paid order lines. It reports which after-sale types,
 * goods states and reasons apply, computes the refundable amount, and creates the after-sales
 * order with its goods snapshot, first history record and optional exchange address. It also lists
 * and shows those orders and moves them through status changes. Order, line and after-sales
 * lookups start from rows filtered by CurrentUser.Id. Lines tied to a LinkedMall sub-order take a
 * separate branch that forwards each step to IShopLinkedMallAppService.
 * ShopCreateAfterSalesOrderAsync also requests a split refund and stores an apply record, which
 * AfterSaleOrderPaySplitRefundCallBackAsync later finds to settle the refund.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Shop;
using QuaviNia.XTime.Shop.Shop.Dto.ShopAfterSalesOrder;
using QuaviNia.XTime.Site.Site;
using QuaviNia.XTime.Shop.LinkedMall;
using QuaviNia.XTime.Shop.Order.Manager;
using QuaviNia.XTime.Shop.Shop.Dto;
using QuaviNia.XTime.Shop.Shop.Dto.LinkedMall;
using QuaviNia.XTime.Caching.Extension;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.Shop.Dto.Logistic;
using QuaviNia.XTime.Site.Common;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp;
using Microsoft.Extensions.Caching.Distributed;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Uow;
using QuaviNia.XTime.Shop.Supplier;
using StackExchange.Redis;
using static StackExchange.Redis.RedisChannel;
using Newtonsoft.Json;
using Microsoft.Extensions.DependencyInjection;
using QuaviNia.BaoFu.Payment;
using QuaviNia.BaoFu.Payment.Dtos;
using QuaviNia.XTime.Shop.LinkedMall.Dto;

namespace QuaviNia.XTime.Shop.Order
{
    /// <summary>
    /// 商城订单申请应用服务
    /// </summary>
    [Authorize]
    public class ShopAfterSalesOrdersAppService : ApplicationService, IShopAfterSalesOrdersAppService
    {
        /// <summary>
        /// 第三方主订单
        /// </summary>
        private readonly ITotalOrdersRepository _totalOrdersRepository;

        /// <summary>
        /// 订单
        /// </summary>
        private readonly IOrdersRepository _ordersRepository;

        /// <summary>
        /// 订单商品
        /// </summary>
        private readonly IOrderGoodsRepository _orderGoodsRepository;

        /// <summary>
        /// 售后订单
        /// </summary>
        private readonly IAfterSalesOrdersRepository _afterSalesOrdersRepository;

        /// <summary>
        /// 售后订单商品
        /// </summary>
        private readonly IAfterSalesOrderGoodsRepository _afterSalesOrderGoodsRepository;

        /// <summary>
        /// 售后订单历史记录
        /// </summary>
        private readonly IAfterSalesOrderRecordsRepository _afterSalesOrderRecordsRepository;

        /// <summary>
        /// 售后订单退款信息
        /// </summary>
        private readonly IAfterSalesOrderRefundRepository _afterSalesOrderRefundRepository;

        /// <summary>
        /// 订单地址
        /// </summary>
        private readonly IOrderAddressesRepository _orderAddressesRepository;

        /// <summary>
        /// 站点
        /// </summary>
        private readonly ISitesRepository _sitesRepository;

        /// <summary>
        /// 渠道
        /// </summary>
        private readonly IChannelsRepository _channelRepository;

        /// <summary>
        /// 日志
        /// </summary>
        private readonly ILogger<ShopAfterSalesOrdersAppService> _logger;

        /// <summary>
        /// 售后订单
        /// </summary>
        private readonly AfterSalesOrdersManager _afterSalesOrdersManager;

        /// <summary>
        /// 售后订单商品
        /// </summary>
        private readonly AfterSalesOrderGoodsManager _afterSalesOrderGoodsManager;

        /// <summary>
        /// 售后订单历史记录
        /// </summary>
        private readonly AfterSalesOrderRecordsManager _afterSalesOrderRecordsManager;

        /// <summary>
        /// 主订单
        /// </summary>
        private readonly TotalOrderManager _totalOrderManager;

        /// <summary>
        /// 订单地址
        /// </summary>
        private readonly OrderAddressManager _orderAddressManager;

        /// <summary>
        /// 商城订单物流
        /// </summary>
        private readonly IShopOrderLogisticAppService _shopOrderLogisticAppService;

        /// <summary>
        /// 供应商
        /// </summary>
        private readonly ISupplierRepository _supplierRepository;

        /// <summary>
        /// 商品
        /// </summary>
        private readonly IGoodsRepository _goodsRepository;

        /// <summary>
        /// 地域
        /// </summary>
        private readonly IRegionsRepository _regionsRepository;

        /// <summary>
        /// 缓存扩展
        /// </summary>
        private readonly IRedisDistributedExtension _distributedCacheExtension;

        /// <summary>
        /// 领猫子订单
        /// </summary>
        private readonly ILinkedMallSubOrderRepository _linkedMallSubOrderRepository;

        /// <summary>
        /// 领猫
        /// </summary>
        private readonly IShopLinkedMallAppService _shopLinkedMallAppService;

        /// <summary>
        /// 领猫子订单售后信息
        /// </summary>
        private readonly ILinkedMallSubOrderAfterSaleRepository _linkedMallSubOrderAfterSaleRepository;

        /// <summary>
        /// 实时拆单记录
        /// </summary>
        private readonly IOrderPaySplitRecordsRepository _orderPaySplitRecordsRepository;

        /// <summary>
        /// 实时拆单退款记录
        /// </summary>
        private readonly IOrderPaySplitRefundRecordsRepository _orderPaySplitRefundRecordsRepository;

        /// <summary>
        /// 实时拆单退款记录
        /// </summary>
        private readonly OrderPaySplitRefundRecordsManager _orderPaySplitRefundRecordsManager;

        /// <summary>
        /// 实时拆单退款提交信息
        /// </summary>
        private readonly IOrderPaySplitRefundApplyRepository _orderPaySplitRefundApplyRepository;

        /// <summary>
        /// 实时拆单退款提交信息
        /// </summary>
        private readonly OrderPaySplitRefundApplyManager _orderPaySplitRefundApplyManager;

        /// <summary>
        /// 售后订单退款
        /// </summary>
        private readonly AfterSalesOrderRefundManager _afterSalesOrderRefundManager;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="totalOrdersRepository"></param>
        /// <param name="ordersRepository"></param>
        /// <param name="orderGoodsRepository"></param>
        /// <param name="logger"></param>
        /// <param name="afterSalesOrdersManager"></param>
        /// <param name="afterSalesOrderGoodsManager"></param>
        /// <param name="afterSalesOrderRecordsManager"></param>
        /// <param name="afterSalesOrdersRepository"></param>
        /// <param name="afterSalesOrderGoodsRepository"></param>
        /// <param name="afterSalesOrderRecordsRepository"></param>
        /// <param name="afterSalesOrderRefundRepository"></param>
        /// <param name="totalOrderManager"></param>
        /// <param name="orderAddressManager"></param>
        /// <param name="orderAddressesRepository"></param>
        /// <param name="sitesRepository"></param>
        /// <param name="channelRepository"></param>
        /// <param name="shopOrderLogisticAppService"></param>
        /// <param name="supplierRepository"></param>
        /// <param name="goodsRepository"></param>
        /// <param name="regionsRepository"></param>
        /// <param name="distributedCacheExtension"></param>
        /// <param name="linkedMallSubOrderRepository"></param>
        /// <param name="shopLinkedMallAppService"></param>
        /// <param name="linkedMallSubOrderAfterSaleRepository"></param>
        /// <param name="orderPaySplitRecordsRepository"></param>
        /// <param name="orderPaySplitRefundRecordsRepository"></param>
        /// <param name="orderPaySplitRefundRecordsManager"></param>
        /// <param name="orderPaySplitRefundApplyRepository"></param>
        /// <param name="orderPaySplitRefundApplyManager"></param>
        /// <param name="afterSalesOrderRefundManager"></param>
        public ShopAfterSalesOrdersAppService(
            ITotalOrdersRepository totalOrdersRepository,
            IOrdersRepository ordersRepository,
            IOrderGoodsRepository orderGoodsRepository,
            ILogger<ShopAfterSalesOrdersAppService> logger,
            AfterSalesOrdersManager afterSalesOrdersManager,
            AfterSalesOrderGoodsManager afterSalesOrderGoodsManager,
            AfterSalesOrderRecordsManager afterSalesOrderRecordsManager,
            IAfterSalesOrdersRepository afterSalesOrdersRepository,
            IAfterSalesOrderGoodsRepository afterSalesOrderGoodsRepository,
            IAfterSalesOrderRecordsRepository afterSalesOrderRecordsRepository,
            IAfterSalesOrderRefundRepository afterSalesOrderRefundRepository,
            TotalOrderManager totalOrderManager,
            OrderAddressManager orderAddressManager,
            IOrderAddressesRepository orderAddressesRepository,
            ISitesRepository sitesRepository,
            IChannelsRepository channelRepository,
            IShopOrderLogisticAppService shopOrderLogisticAppService,
            ISupplierRepository supplierRepository,
            IGoodsRepository goodsRepository,
            IRegionsRepository regionsRepository,
            IRedisDistributedExtension distributedCacheExtension,
            ILinkedMallSubOrderRepository linkedMallSubOrderRepository,
            IShopLinkedMallAppService shopLinkedMallAppService,
            ILinkedMallSubOrderAfterSaleRepository linkedMallSubOrderAfterSaleRepository,
            IOrderPaySplitRecordsRepository orderPaySplitRecordsRepository,
            IOrderPaySplitRefundRecordsRepository orderPaySplitRefundRecordsRepository,
            OrderPaySplitRefundRecordsManager orderPaySplitRefundRecordsManager,
            IOrderPaySplitRefundApplyRepository orderPaySplitRefundApplyRepository,
            OrderPaySplitRefundApplyManager orderPaySplitRefundApplyManager,
            AfterSalesOrderRefundManager afterSalesOrderRefundManager)
        {
            // Stores the injected services and does nothing else. The methods below pass entities
            // returned by the managers (AfterSalesOrdersManager, AfterSalesOrderRecordsManager,
            // OrderPaySplitRefundApplyManager and the others) to an explicit repository Insert or
            // Update call, so a change should keep that pairing of manager call and repository
            // call.
            _totalOrdersRepository = totalOrdersRepository;
            _ordersRepository = ordersRepository;
            _orderGoodsRepository = orderGoodsRepository;
            _logger = logger;
            _afterSalesOrdersManager = afterSalesOrdersManager;
            _afterSalesOrdersRepository = afterSalesOrdersRepository;
            _afterSalesOrderGoodsManager = afterSalesOrderGoodsManager;
            _afterSalesOrderRecordsManager = afterSalesOrderRecordsManager;
            _afterSalesOrderGoodsRepository = afterSalesOrderGoodsRepository;
            _afterSalesOrderRecordsRepository = afterSalesOrderRecordsRepository;
            _afterSalesOrderRefundRepository = afterSalesOrderRefundRepository;
            _totalOrderManager = totalOrderManager;
            _orderAddressManager = orderAddressManager;
            _orderAddressesRepository = orderAddressesRepository;
            _sitesRepository = sitesRepository;
            _channelRepository = channelRepository;
            _shopOrderLogisticAppService = shopOrderLogisticAppService;
            _supplierRepository = supplierRepository;
            _goodsRepository = goodsRepository;
            _regionsRepository = regionsRepository;
            _distributedCacheExtension = distributedCacheExtension;
            _linkedMallSubOrderRepository = linkedMallSubOrderRepository;
            _shopLinkedMallAppService = shopLinkedMallAppService;
            _linkedMallSubOrderAfterSaleRepository = linkedMallSubOrderAfterSaleRepository;
            _orderPaySplitRecordsRepository = orderPaySplitRecordsRepository;
            _orderPaySplitRefundRecordsRepository = orderPaySplitRefundRecordsRepository;
            _orderPaySplitRefundRecordsManager = orderPaySplitRefundRecordsManager;
            _orderPaySplitRefundApplyRepository = orderPaySplitRefundApplyRepository;
            _orderPaySplitRefundApplyManager = orderPaySplitRefundApplyManager;
            _afterSalesOrderRefundManager = afterSalesOrderRefundManager;
        }



        /// <summary>
        /// 14.订单商品申请售后
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public async Task<CreateShopAfterSalesOrderResponseDto> CreateShopAfterSalesOrderAsync(CreateShopAfterSalesOrderRequestDto input)
        {
            // Creates a customer after-sales order for one order line. A chain of guards each
            // returns this default response, whose Result is never set to true. The order must be
            // the caller's and paid, and no earlier after-sales order may exist for the line. The
            // window after FinishTime must still be open: a FinishTime of Monday 10:00 allows
            // requests until the next Monday 10:00, and DateTime.MinValue means no deadline. The
            // total order, if referenced, and the line must be the caller's, and the count must
            // fit the purchase.
            var response = new CreateShopAfterSalesOrderResponseDto();

            try
            {
                // Because of the CreatorId filter, an order id that belongs to another user looks
                // the same as a missing order, and both cases return the same empty response.
                var order = await _ordersRepository.FindAsync(x => x.Id == input.OrderId && x.CreatorId == CurrentUser.Id).ConfigureAwait(false);
                if (order is null)
                {
                    return response;
                }

                if (order.PaymentStatus != PaymentStatus.Pay)
                {
                    //订单未支付
                    return response;
                }

                // The match ignores the status of the existing after-sales order. Once any
                // after-sales order exists for this user, order and line, a second request for
                // that line is refused, including when the first one ended in Cancel.
                var shopAfterSalesOrder = (await _afterSalesOrdersRepository.GetQueryableAsync().ConfigureAwait(false)).FirstOrDefault(x => x.CreatorId == CurrentUser.Id && x.ShopOrderGoodsId == input.OrderGoodsId && x.OrderId == input.OrderId);
                if (shopAfterSalesOrder is not null)
                {
                    //已有售后订单
                    return response;
                }

                //完成后7天可进行售后
                if (order.FinishTime != DateTime.MinValue && order.FinishTime.AddDays(7) < DateTime.Now)
                {
                    //售后日期已过
                    return response;
                }

                // totalOrder stays null when the order has an empty TotalOrderId. The after-sales
                // order then receives Guid.Empty and a null total number, and no payment refund is
                // attempted in ShopCreateAfterSalesOrderAsync. A non-empty id that does not
                // resolve to one of the caller's total orders stops the request.
                TotalOrders? totalOrder = null;
                if (order.TotalOrderId != Guid.Empty)
                {
                    totalOrder = await _totalOrdersRepository.FindAsync(x => x.Id == order.TotalOrderId && x.CreatorId == CurrentUser.Id).ConfigureAwait(false);
                    if (totalOrder is null)
                    {
                        return response;
                    }
                }

                // The line must match id, order, SKU and user together, so a SkuId that is not the
                // SKU of the given line fails here with the empty response.
                var ordersGoods = (await _orderGoodsRepository.GetQueryableAsync().ConfigureAwait(false)).FirstOrDefault(x => x.Id == input.OrderGoodsId && x.OrderId == input.OrderId && x.SKUId == input.SkuId && x.UserId == CurrentUser.Id);
                if (ordersGoods is null)
                {
                    return response;
                }
                // SkuCount may equal Count for a whole-line request; asking for 3 units of a line
                // bought with a Count of 2 is refused.
                if (input.SkuCount > ordersGoods.Count)
                {
                    //订单商品可售后的最大数量为：{ordersGoods.Count}
                    return response;
                }
                //图片
                var images = string.Empty;
                // Images are stored as one comma-joined string; a null or empty list leaves the
                // stored value as an empty string.
                if (input.Images?.Count > 0)
                    images = string.Join(",", input.Images);
                //售后状态
                var afterSaleStatus = AfterSaleStatus.AfterSaleApply;
                // Maps the requested type to the initial after-sale status, and any other type
                // keeps AfterSaleApply. For Exchange the refund amount is forced to zero, and the
                // refund ceiling check below is skipped. A request without UserAddressesId is
                // refused, because the exchange address created later is built from that id.
                switch (input.AfterSaleType)
                {
                    case AfterSaleType.RefundOnly:
                        afterSaleStatus = AfterSaleStatus.RefundApply;
                        break;
                    case AfterSaleType.ReturnAndRefund:
                        afterSaleStatus = AfterSaleStatus.ReturnGoodApply;
                        break;
                    case AfterSaleType.Exchange:
                        afterSaleStatus = AfterSaleStatus.Exchange;
                        input.RefundMoney = decimal.Zero;
                        if (input.UserAddressesId == Guid.Empty)
                        {
                            return response;
                        }
                        break;
                }

                //企业购业务
                var shopLinkedMallSubOrder = await _linkedMallSubOrderRepository.FindAsync(x => x.OrderId == input.OrderId && x.ShopOrderGoodsId == input.OrderGoodsId).ConfigureAwait(false);
                // A LinkedMall sub-order for this line switches the request into the LinkedMall
                // path. That path only accepts an after-sales request for the whole purchased
                // quantity: a line bought with Count 3 and a request for 2 is refused, while a
                // request for 3 passes.
                if (shopLinkedMallSubOrder is not null)
                {
                    if (input.SkuCount != ordersGoods.Count)
                    {
                        //企业购商品售后数量应等于商品购买数量：{ordersGoods.Count}
                        return response;
                    }
                }

                //售后退款、退款退货时检测是否可以退款
                if (input.AfterSaleType is AfterSaleType.RefundOnly or AfterSaleType.ReturnAndRefund)
                {
                    #region 检测是否可以退款

                    // Recomputes the refundable amount with OrderGoodRefundMoneyAsync and refuses
                    // any RefundMoney above it. Example: a plain line of 3 units with ActualPrice
                    // 100 and a request for 2 units gives a ceiling of 66.67, so 66.67 passes and
                    // 70 fails. If the helper fails its own checks or throws, it returns its
                    // default response, and the comparison is made against that response's
                    // RefundMoney.
                    var orderGoodRefundMoney = new OrderGoodRefundMoneyRequestDto()
                    {
                        OrderId = input.OrderId,
                        OrderGoodsId = input.OrderGoodsId,
                        SkuCount = input.SkuCount,
                        SkuId = input.SkuId
                    };
                    var checkRefundMoney = await OrderGoodRefundMoneyAsync(orderGoodRefundMoney).ConfigureAwait(false);
                    if (input.RefundMoney > checkRefundMoney.RefundMoney)
                    {
                        //退款金额超过可退金额
                        return response;
                    }

                    #endregion
                }

                // Builds the after-sales order with RefundStatus.Awaiting and the status chosen
                // above. It is inserted only near the end of this method, so its Id and No are
                // used by the LinkedMall, goods, record and address steps before the row is
                // written.
                var shopAfterSalesOrders = await _afterSalesOrdersManager.CreateAsync(
                     input.SiteCode,
                     input.ChannelCode,
                     afterSaleStatus,
                     RefundStatus.Awaiting,
                     input.AfterSaleType,
                     input.AfterSaleGoodsStatus,
                     input.AfterSaleReason,
                     input.Message,
                     images,
                     input.SkuCount,
                     input.RefundMoney,
                     totalOrder?.Id ?? Guid.Empty,
                     totalOrder?.TotalNo,
                     order.Id,
                    order.No,
                    input.OrderGoodsId,
                    OperatorType.Customer).ConfigureAwait(false);

                //领猫业务处理
                if (shopLinkedMallSubOrder is not null)
                {
                    // Forwards the request to LinkedMall with the sub-order ids, the caller's
                    // ReasonTextId, the images and message, and the line's CostPrice. It also
                    // passes the new after-sales order's Id. The call is made before any insert;
                    // if it throws, the catch below logs the error and rolls back the unit of
                    // work.
                    var applyRefund = await _shopLinkedMallAppService.ApplyRefund4DistributionAsync(new ApplyRefund4DistributionRequestDto()
                    {
                        MainDistributionOrderId = shopLinkedMallSubOrder.MainDistributionOrderId,
                        SubDistributionOrderId = shopLinkedMallSubOrder.SubDistributionOrderId,
                        AfterSaleType = input.AfterSaleType,
                        AfterSaleGoodsStatus = input.AfterSaleGoodsStatus,
                        ReasonTextId = input.ReasonTextId,
                        Images = input.Images,
                        Message = input.Message,
                        SkuCount = input.SkuCount,
                        CostPrice = ordersGoods.CostPrice,
                        AfterSaleOrderId = shopAfterSalesOrders.Id
                    }).ConfigureAwait(false);
                    _logger.LogInformation($"-----App：CreateShopAfterSalesOrderAsync，分销采购订单退款申请成功，UserId：{CurrentUser.Id}，ShopOrderGoodsId：{input.OrderGoodsId}，MainDistributionOrderId：{shopLinkedMallSubOrder.MainDistributionOrderId}，SubDistributionOrderId：{shopLinkedMallSubOrder.SubDistributionOrderId}！");
                }

                // Snapshots the purchased line (goods, SKU, title, thumbnail, specifications,
                // type, gift flag, price and points) onto the after-sales goods row. It copies
                // ordersGoods.Count, the purchased quantity, not input.SkuCount; the requested
                // count is passed to the after-sales order instead.
                var shopAfterSalesOrderGoods = await _afterSalesOrderGoodsManager.CreateAsync(
                     input.SiteCode,
                     input.ChannelCode,
                     shopAfterSalesOrders.Id,
                     shopAfterSalesOrders.No,
                     ordersGoods.GoodsId,
                     ordersGoods.GoodsCode,
                     ordersGoods.GoodsName,
                     ordersGoods.SKUId,
                     ordersGoods.SKUCode,
                     ordersGoods.SKUName,
                     ordersGoods.Title,
                     ordersGoods.SKUThumb,
                     ordersGoods.Specifications,
                     ordersGoods.Type,
                     ordersGoods.IsGift,
                     ordersGoods.Count,
                     ordersGoods.ActualPrice,
                     ordersGoods.UsedPoints).ConfigureAwait(false);

                // Creates the first history record for the new status with the customer's message
                // and OperatorType.Customer. The remaining positional arguments are passed as
                // empty strings and Guid.Empty.
                var shopAfterSalesOrderRecords = await _afterSalesOrderRecordsManager.CreateAsync(
                     input.SiteCode,
                     input.ChannelCode,
                     shopAfterSalesOrders.Id,
                     shopAfterSalesOrders.No,
                     input.AfterSaleType,
                     afterSaleStatus,
                     input.Message,
                     string.Empty,
                     string.Empty,
                     Guid.Empty,
                     string.Empty,
                     string.Empty,
                     string.Empty, string.Empty, string.Empty, string.Empty, OperatorType.Customer, string.Empty).ConfigureAwait(false);

                // NegotiationHistory receives the order, its first record and the goods snapshot
                // together with CurrentUser.Name, so it must run after all three entities have
                // been built.
                await _afterSalesOrderRecordsManager.NegotiationHistory(shopAfterSalesOrders, shopAfterSalesOrderRecords, shopAfterSalesOrderGoods, CurrentUser.Name, OperatorType.Customer).ConfigureAwait(false);

                // Gives the original order line the new after-sale status; the line entity is
                // saved by the UpdateAsync(ordersGoods) call further down, which must stay after
                // this call.
                await _totalOrderManager.UpdateShopOrderGoodsAfterSaleStatus(ordersGoods, afterSaleStatus).ConfigureAwait(false);

                // The exchange address is stored under the after-sales order's Id, not the
                // original order's, with SaleStatus.Aftersale. GetAfterSalesOrdersAsync uses the
                // same pair of fields to read it back.
                if (input.AfterSaleType is AfterSaleType.Exchange && input.UserAddressesId != Guid.Empty)
                {
                    //售后换货时创建换货地址
                    var afterSaleOrderAddress = await _orderAddressManager.CreateAsync(input.SiteCode, input.UserAddressesId, shopAfterSalesOrders.Id, SaleStatus.Aftersale, order.CreatorId.Value).ConfigureAwait(false);
                    await _orderAddressesRepository.InsertAsync(afterSaleOrderAddress).ConfigureAwait(false);
                }

                // The inserts and the order-line update run only after every guard and the
                // LinkedMall call have succeeded. Under the unit of work they are committed when
                // the method completes, and an exception raised anywhere above reaches the catch
                // that rolls them back.
                await _afterSalesOrdersRepository.InsertAsync(shopAfterSalesOrders).ConfigureAwait(false);
                await _afterSalesOrderGoodsRepository.InsertAsync(shopAfterSalesOrderGoods).ConfigureAwait(false);
                await _afterSalesOrderRecordsRepository.InsertAsync(shopAfterSalesOrderRecords).ConfigureAwait(false);
                await _orderGoodsRepository.UpdateAsync(ordersGoods).ConfigureAwait(false);

                // Result is true only on this path. Every early return and the catch hand back the
                // empty response created at the start of the method.
                response = new CreateShopAfterSalesOrderResponseDto()
                {
                    Result = true,
                };
            }
            catch (Exception e)
            {
                // Exceptions do not reach the caller. They are logged, the ambient unit of work is
                // rolled back when one exists, and the default response is returned.
                _logger.LogError(e, "申请售后异常！");
                if (CurrentUnitOfWork != null)
                {
                    await CurrentUnitOfWork.RollbackAsync().ConfigureAwait(false);
                }
            }

            return response;
        }

        /// <summary>
        /// 03.订单商品退款金额
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public async Task<OrderGoodRefundMoneyResponseDto> OrderGoodRefundMoneyAsync(OrderGoodRefundMoneyRequestDto input)
        {
            // Computes how much may be refunded for SkuCount units of one order line. It repeats
            // the ownership, payment and line checks of the create path, and returns the default
            // response when any of them fails or when SkuCount exceeds the purchase. A request for
            // the full quantity always gets the line's ActualPrice. Partial requests are prorated
            // and rounded to two decimals by Math.Round, whose default rounds midpoints to even.
            var response = new OrderGoodRefundMoneyResponseDto();
            try
            {
                var order = await _ordersRepository.FindAsync(x => x.Id == input.OrderId && x.CreatorId == CurrentUser.Id).ConfigureAwait(false);
                if (order is null)
                {
                    return response;
                }

                if (order.PaymentStatus != PaymentStatus.Pay)
                {
                    //订单未支付
                    return response;
                }

                var ordersGoods = (await _orderGoodsRepository.GetQueryableAsync().ConfigureAwait(false)).Where(x => x.Id == input.OrderGoodsId && x.OrderId == input.OrderId && x.SKUId == input.SkuId && x.UserId == CurrentUser.Id).FirstOrDefault();
                if (ordersGoods == null)
                {
                    return response;
                }
                if (input.SkuCount > ordersGoods.Count)
                {
                    //订单商品可售后的最大数量为：{ordersGoods.Count}
                    return response;
                }

                //计算退款金额
                var result = new OrderGoodRefundMoneyResponseDto();
                //普通商品
                if (ordersGoods.MarketingId == Guid.Empty)
                {
                    // Plain line: with ActualPrice 100, Count 3 and SkuCount 2 the result is
                    // Math.Round(100 / 3 * 2, 2) = 66.67. SkuCount 3 keeps the full 100, not 3 ×
                    // 33.33 = 99.99, so a full refund loses nothing to rounding.
                    result.RefundMoney = ordersGoods.ActualPrice;
                    if (input.SkuCount < ordersGoods.Count)
                    {
                        result.RefundMoney = Math.Round(ordersGoods.ActualPrice / ordersGoods.Count * input.SkuCount, 2);
                    }
                }
                //营销活动商品
                else
                {
                    // Marketing line: the price is split into MarketingCount units worth
                    // MarketingAmount and NormalCount units worth NormalAmount, and a partial
                    // refund uses marketing units first. Example: MarketingAmount 50 over 2 units,
                    // NormalAmount 60 over 3 units, and ActualPrice 110 for 5 units. SkuCount 1
                    // gives 50 / 2 × 1 = 25, SkuCount 2 gives exactly 50, SkuCount 4 gives 50 +
                    // Round(60 / 3 × 2, 2) = 90, and SkuCount 5 gives 110.
                    result.RefundMoney = ordersGoods.ActualPrice;
                    if (input.SkuCount < ordersGoods.Count)
                    {
                        //只退活动商品
                        if (input.SkuCount < ordersGoods.MarketingCount)
                        {
                            result.RefundMoney = Math.Round(ordersGoods.MarketingAmount / ordersGoods.MarketingCount * input.SkuCount, 2);
                        }
                        else
                        {
                            //退款金额 = 活动金额 + 普通金额
                            decimal refundMoney = ordersGoods.MarketingAmount;

                            //剩余商品
                            int remainderCount = input.SkuCount - ordersGoods.MarketingCount;
                            // The guard skips the normal-price term when the request covers only
                            // marketing units, so NormalCount is not used as a divisor in that
                            // case. If NormalCount is zero while units remain, the
                            // DivideByZeroException is caught below and the default response is
                            // returned.
                            if (remainderCount > 0)
                            {
                                refundMoney = refundMoney + Math.Round(ordersGoods.NormalAmount / ordersGoods.NormalCount * remainderCount, 2);
                            }

                            result.RefundMoney = refundMoney;
                        }
                    }
                }

                response = result;
            }
            catch (Exception e)
            {
                // Failures are logged and swallowed. Callers such as the two create methods then
                // compare against the default response's RefundMoney.
                _logger.LogError(e, "订单商品退款金额异常！");
            }

            return response;
        }

        /// <summary>
        /// 04.分页获取售后订单列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public async Task<PagedResultDto<AfterSalesOrderPageResponseDto>> GetAfterSalesOrderPageAsync(AfterSalesOrderPageRequestDto input)
        {
            // Returns one page of the caller's after-sales orders for a site and channel, newest
            // first, each with its goods snapshot and history. An unknown site or channel code
            // returns an empty PagedResultDto. TotalCount is taken from the filtered query before
            // paging, so it counts every matching order, not only the page.
            var response = new PagedResultDto<AfterSalesOrderPageResponseDto>();

            try
            {
                var site = await _sitesRepository.FindAsync(x => x.Code == input.SiteCode).ConfigureAwait(false);
                if (site is null)
                {
                    return response;
                }

                var channel = await _channelRepository.FindAsync(x => x.Code == input.ChannelCode).ConfigureAwait(false);
                if (channel is null)
                {
                    return response;
                }

                // PageSize becomes MaxResultCount and GetSkipCount() supplies the offset. PageBy
                // applies both after the CreationTime ordering below, so pages stay stable as long
                // as no new orders arrive.
                PagedAndSortedResultRequestDto requestDto = new()
                {
                    MaxResultCount = input.PageSize,
                    SkipCount = input.GetSkipCount()
                };

                var query = await _afterSalesOrdersRepository.GetQueryableAsync().ConfigureAwait(false);
                query = query.Where(x => x.ChannelCode == input.ChannelCode && x.SiteCode == input.SiteCode && x.CreatorId == CurrentUser.Id);
                // Ongoing means any status other than AfterSaleApply, Completed and Cancel.
                // Completed and Cancel match exactly. Any other list status adds no status filter
                // and lists all of the caller's orders for the site and channel.
                switch (input.AfterSaleOrderListStatus)
                {
                    case AfterSaleOrderListStatus.Ongoing:
                        query = query.Where(x => x.AfterSaleStatus != AfterSaleStatus.AfterSaleApply && x.AfterSaleStatus != AfterSaleStatus.Completed && x.AfterSaleStatus != AfterSaleStatus.Cancel);
                        break;
                    case AfterSaleOrderListStatus.Completed:
                        query = query.Where(x => x.AfterSaleStatus == AfterSaleStatus.Completed);
                        break;
                    case AfterSaleOrderListStatus.Cancel:
                        query = query.Where(x => x.AfterSaleStatus == AfterSaleStatus.Cancel);
                        break;
                }

                var count = query.Count();

                // ToList runs the paged query before Select, so the ObjectMapper mapping happens
                // in memory on at most PageSize rows.
                var list = query.OrderByDescending(x => x.CreationTime)
                    .PageBy(requestDto)
                    .ToList()
                    .Select(x =>
                    {
                        var item = ObjectMapper.Map<AfterSalesOrders, AfterSalesOrderPageResponseDto>(x);
                        return item;
                    }).ToList();

                // Goods and records for the whole page are fetched in two queries keyed by the
                // page's after-sales ids and then matched per item in memory, rather than with two
                // queries per order.
                if (list.Any())
                {
                    var afterSalesOrderIds = list.Select(x => x.Id).ToList();
                    var afterSalesOrderGoodList = await _afterSalesOrderGoodsRepository.GetListAsync(x => afterSalesOrderIds.Contains(x.AfterSalesOrderId)).ConfigureAwait(false);
                    var shopAfterSalesOrderRecordList = await _afterSalesOrderRecordsRepository.GetListAsync(x => afterSalesOrderIds.Contains(x.AfterSalesOrderId)).ConfigureAwait(false);

                    foreach (var item in list)
                    {
                        //退货物品
                        var afterSalesOrderGood = afterSalesOrderGoodList.FirstOrDefault(x => x.AfterSalesOrderId == item.Id);
                        // Only the first goods row found for each order is attached. An order
                        // without one keeps whatever the mapping produced for AfterSalesOrderGood.
                        if (afterSalesOrderGood is not null)
                        {
                            item.AfterSalesOrderGood = ObjectMapper.Map<AfterSalesOrderGoods, AfterSalesOrderGood>(afterSalesOrderGood);
                        }

                        //售后历史记录
                        var shopAfterSalesOrderRecord = shopAfterSalesOrderRecordList.Where(x => x.AfterSalesOrderId == item.Id).OrderByDescending(x => x.CreateTime).ToList();
                        // Records are attached newest first by CreateTime. An order with no
                        // records keeps whatever the mapping produced for AfterSalesOrderRecords.
                        if (shopAfterSalesOrderRecord.Any())
                        {
                            item.AfterSalesOrderRecords = ObjectMapper.Map<List<AfterSalesOrderRecords>, List<Shop.Dto.ShopAfterSalesOrder.AfterSalesOrderRecords>>(shopAfterSalesOrderRecord);
                        }
                    }
                }

                response = new PagedResultDto<AfterSalesOrderPageResponseDto>()
                {
                    Items = list,
                    TotalCount = count,
                };
            }
            catch (Exception e)
            {
                // On any exception the empty PagedResultDto created at the start is returned,
                // never a partial page.
                _logger.LogError(e, "分页获取售后订单列表异常!");
            }

            return response;
        }

        /// <summary>
        /// 05.获取售后订单详情
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public async Task<QuaviNia.XTime.Shop.Shop.Dto.ShopAfterSalesOrder.AfterSalesOrderResponseDto> GetAfterSalesOrdersAsync(Guid id)
        {
            // Builds the detail view of one of the caller's after-sales orders. It includes the
            // mapped header, the goods snapshot, a return address for returns and exchanges, the
            // history with logistics tracking, and the customer's exchange address. An id that is
            // not the caller's, or any exception, yields the default response.
            var response = new QuaviNia.XTime.Shop.Shop.Dto.ShopAfterSalesOrder.AfterSalesOrderResponseDto();
            try
            {
                var shopAfterSalesOrders = await _afterSalesOrdersRepository.FindAsync(x => x.Id == id && x.CreatorId == CurrentUser.Id).ConfigureAwait(false);
                if (shopAfterSalesOrders is null)
                {
                    return response;
                }

                var result = ObjectMapper.Map<AfterSalesOrders, AfterSalesOrderResponseDto>(shopAfterSalesOrders);
                result.CreateTime = shopAfterSalesOrders.CreationTime;

                //退货物品
                var drawAfterSalesOrderGoodQuery = await _afterSalesOrderGoodsRepository.GetQueryableAsync().ConfigureAwait(false);
                var afterSalesOrderGood = drawAfterSalesOrderGoodQuery.FirstOrDefault(x => x.AfterSalesOrderId == id);
                if (afterSalesOrderGood is not null)
                {
                    result.AfterSalesOrderGood = ObjectMapper.Map<AfterSalesOrderGoods, AfterSalesOrderGood>(afterSalesOrderGood);
                    // A return address is resolved only for ReturnAndRefund and Exchange, and only
                    // when the goods snapshot exists. A LinkedMall after-sale row for this order
                    // takes priority and supplies the refunder's phone, address and name, with
                    // nulls turned into empty strings. Otherwise the address comes from the
                    // supplier of the original goods.
                    if (shopAfterSalesOrders.AfterSaleType is AfterSaleType.ReturnAndRefund or AfterSaleType.Exchange)
                    {
                        //企业业务--收件地址
                        var shopLinkedMallSubOrderAfterSale = (await _linkedMallSubOrderAfterSaleRepository.GetQueryableAsync().ConfigureAwait(false)).FirstOrDefault(x => x.AfterSaleOrderId == shopAfterSalesOrders.Id);
                        if (shopLinkedMallSubOrderAfterSale is not null)
                        {
                            //领猫退货地址
                            result.SupplierAddress = new SupplierResponseDto()
                            {
                                Mobile = shopLinkedMallSubOrderAfterSale.RefunderTel ?? "",
                                Address = shopLinkedMallSubOrderAfterSale.RefunderAddress ?? "",
                                Name = shopLinkedMallSubOrderAfterSale.RefunderName ?? ""
                            };
                        }
                        else
                        {
                            var shopGoods = await _goodsRepository.FindAsync(x => x.Id == afterSalesOrderGood.GoodsId).ConfigureAwait(false);
                            // Goods that are not found, have an empty SupplierId, or point at a
                            // supplier that is not found leave SupplierAddress unset.
                            if (shopGoods is not null && shopGoods.SupplierId != Guid.Empty)
                            {
                                //O2O平台收件信息
                                var supplier = await _supplierRepository.FindAsync(x => x.Id == shopGoods.SupplierId).ConfigureAwait(false);
                                if (supplier is not null)
                                {
                                    var supplierAddress = ObjectMapper.Map<Supplier.Supplier, SupplierResponseDto>(supplier);
                                    supplierAddress.Mobile = supplier.UserMobile;
                                    // Province, city and county names are looked up one at a time
                                    // from the regions table by the ids the mapping placed on
                                    // supplierAddress. An id with no region row gives a null name
                                    // rather than an error.
                                    var regions = await _regionsRepository.GetQueryableAsync().ConfigureAwait(false);
                                    supplierAddress.ProvinceName = regions.FirstOrDefault(x => x.Id == supplierAddress.ProvinceId)?.Name;
                                    supplierAddress.CityName = regions.FirstOrDefault(x => x.Id == supplierAddress.CityId)?.Name;
                                    supplierAddress.CountyName = regions.FirstOrDefault(x => x.Id == supplierAddress.CountyId)?.Name;
                                    result.SupplierAddress = supplierAddress;
                                }
                            }
                        }
                    }
                }

                //售后历史记录
                var shopAfterSalesOrderRecords = await _afterSalesOrderRecordsRepository.GetListAsync(x => x.AfterSalesOrderId == id).ConfigureAwait(false);
                // Each history record is mapped one by one so that logistics tracking can be
                // attached to records that carry a tracking number.
                if (shopAfterSalesOrderRecords.Any())
                {
                    List<Shop.Dto.ShopAfterSalesOrder.AfterSalesOrderRecords> afterSalesOrderRecordList = new();

                    foreach (var item in shopAfterSalesOrderRecords)
                    {
                        var afterSalesOrderRecord = ObjectMapper.Map<AfterSalesOrderRecords, Shop.Dto.ShopAfterSalesOrder.AfterSalesOrderRecords>(item);
                        // Tracking is attached only to records in ReturnGoodlogistics or
                        // Exchanging status that have a LogisticsNo. While the order itself is
                        // still in one of those two statuses, tracking is fetched live. Once it
                        // has moved on, the stored LogisticsInfo JSON is parsed instead, and a
                        // record with no stored JSON gets no tracking.
                        if (new[]
                            {
                                AfterSaleStatus.ReturnGoodlogistics,
                                AfterSaleStatus.Exchanging
                            }.Contains(item.AfterSaleStatus) &&
                            !item.LogisticsNo.IsNullOrEmpty())
                        {
                            if (new[]
                                {
                                    AfterSaleStatus.ReturnGoodlogistics,
                                    AfterSaleStatus.Exchanging
                                }.Contains(shopAfterSalesOrders.AfterSaleStatus))
                            {
                                //走实时物流
                                var mobile = string.IsNullOrEmpty(item.Mobile) ? "" : item.Mobile[^4..];
                                // The live query sends the last four characters of the record's
                                // Mobile, or an empty string when none is stored. A Mobile shorter
                                // than four characters makes the range operator throw, and the
                                // method then returns the default response.
                                var logisticRequest = new GetLogisticRequestDto()
                                {
                                    Number = item.LogisticsNo,
                                    Mobile = mobile
                                };
                                // AnalysisLogistic converts the raw GetLogisticResponseDto into
                                // the record's Logistic value. The same conversion is applied to
                                // the stored JSON below, so live and stored tracking come out in
                                // the same shape.
                                afterSalesOrderRecord.Logistic = _shopOrderLogisticAppService.AnalysisLogistic(await _shopOrderLogisticAppService.GetShopOrderLogistic(logisticRequest).ConfigureAwait(false));
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(item.LogisticsInfo))
                                {
                                    //走缓存
                                    GetLogisticResponseDto? logisticInfo = JsonConvert.DeserializeObject<GetLogisticResponseDto>(item.LogisticsInfo);
                                    // DeserializeObject returns null for JSON text such as null,
                                    // and such a record simply gets no Logistic. Malformed JSON
                                    // throws into the catch and fails the whole detail request.
                                    if (logisticInfo != null)
                                    {
                                        afterSalesOrderRecord.Logistic = _shopOrderLogisticAppService.AnalysisLogistic(logisticInfo);
                                    }
                                }
                            }
                        }

                        afterSalesOrderRecordList.Add(afterSalesOrderRecord);
                    }


                    // Records are sorted newest first after mapping, the same order the list
                    // endpoint uses.
                    result.AfterSalesOrderRecords = afterSalesOrderRecordList.OrderByDescending(x => x.CreateTime).ToList();
                }

                //换货单情况下获取用户发货地址
                if (shopAfterSalesOrders.AfterSaleType is AfterSaleType.Exchange)
                {
                    //订单售后
                    var drawAfterSaleOrderAddressQuery = await _orderAddressesRepository.GetQueryableAsync().ConfigureAwait(false);
                    // Looks up the exchange address written by the create methods. Its OrderId
                    // holds the after-sales order's Id and its SaleStatus is Aftersale; if none is
                    // found, UserAfterSaleOrderAddress is left unset.
                    var afterSaleOrderAddress = drawAfterSaleOrderAddressQuery.FirstOrDefault(x => x.OrderId == shopAfterSalesOrders.Id && x.SaleStatus == SaleStatus.Aftersale);
                    if (afterSaleOrderAddress is not null)
                    {
                        result.UserAfterSaleOrderAddress = ObjectMapper.Map<OrderAddresses, ShopOrderAddress>(afterSaleOrderAddress);
                    }
                }


                response = result;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "获取售后订单详情异常!");
            }

            return response;
        }

        /// <summary>
        /// 06.售后订单状态变更
        /// </summary>
        /// <param name="id"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public async Task<AfterSaleStatusChangeResponseDto> AfterSaleStatusChangeAsync(Guid id, AfterSaleStatusChangeRequestDto input)
        {
            // Applies a customer-requested status change to one of the caller's after-sales
            // orders. When the requested status equals the current one, nothing is written and
            // Result is still true. Otherwise the change is recorded, an exchange confirmed as
            // Delivered is auto-completed, and LinkedMall is notified for cancel or
            // return-shipping steps. The order, its new records and the original line are then
            // saved.
            var response = new AfterSaleStatusChangeResponseDto() { Result = false };

            try
            {
                var shopAfterSalesOrders = await _afterSalesOrdersRepository.FindAsync(x => x.Id == id && x.CreatorId == CurrentUser.Id).ConfigureAwait(false);
                if (shopAfterSalesOrders is null)
                {
                    return response;
                }

                if (shopAfterSalesOrders.AfterSaleStatus != input.AfterSaleStatus)
                {
                    // The original order line must still be found for the caller. If it is not,
                    // the request fails before any change is recorded.
                    var ordersGoods = (await _orderGoodsRepository.GetQueryableAsync().ConfigureAwait(false)).FirstOrDefault(x => x.Id == shopAfterSalesOrders.ShopOrderGoodsId && x.OrderId == shopAfterSalesOrders.OrderId && x.UserId == CurrentUser.Id);
                    if (ordersGoods is null)
                    {
                        return response;
                    }
                    _logger.LogInformation($"-----App：AfterSaleStatusChangeAsync，售后订单状态变更开始，UserId：{CurrentUser.Id}，AfterSaleOrderId：{shopAfterSalesOrders.Id}，AfterSaleStatus：{input.AfterSaleStatus}！");

                    List<AfterSalesOrderRecords> shopAfterSalesOrderRecordsList = new List<AfterSalesOrderRecords>();

                    // UpdateAfterSaleStatus returns the history record for the change. The code
                    // after it reads shopAfterSalesOrders.AfterSaleStatus, so it sees whatever
                    // status this call left on the entity. Records are collected in a list and
                    // inserted in one batch near the end.
                    var shopAfterSalesOrderRecords = await _afterSalesOrdersManager.UpdateAfterSaleStatus(shopAfterSalesOrders, input.AfterSaleStatus, input.LogisticsId, input.LogisticsNo, input.Message, string.Empty, OperatorType.Customer).ConfigureAwait(false);

                    await _afterSalesOrderRecordsManager.NegotiationHistory(shopAfterSalesOrders, shopAfterSalesOrderRecords, null, CurrentUser.Name, OperatorType.Customer).ConfigureAwait(false);

                    shopAfterSalesOrderRecordsList.Add(shopAfterSalesOrderRecords);

                    switch (shopAfterSalesOrders.AfterSaleType)
                    {
                        // For an exchange, a customer confirming Delivered triggers a second
                        // change to Completed in the same call, with its own history record and
                        // DateTime.Now as the finish time. The Delivered record is kept as well,
                        // so one call adds two records. RefundOnly and ReturnAndRefund add nothing
                        // at this step.
                        case AfterSaleType.Exchange:
                            //换货完成
                            if (input.AfterSaleStatus == AfterSaleStatus.Delivered)
                            {
                                var shopAfterSalesOrderRecordsComplated = await _afterSalesOrdersManager.UpdateAfterSaleStatus(shopAfterSalesOrders, AfterSaleStatus.Completed, Guid.Empty, string.Empty, string.Empty, string.Empty, OperatorType.Customer).ConfigureAwait(false);
                                await _afterSalesOrderRecordsManager.NegotiationHistory(shopAfterSalesOrders, shopAfterSalesOrderRecordsComplated, null, CurrentUser.Name, OperatorType.Customer).ConfigureAwait(false);
                                shopAfterSalesOrderRecordsList.Add(shopAfterSalesOrderRecordsComplated);

                                await _afterSalesOrdersManager.UpdateAfterSaleOrderFinishTime(shopAfterSalesOrders, DateTime.Now).ConfigureAwait(false);

                                _logger.LogInformation($"-----App：AfterSaleStatusChangeAsync，用户收货修改售后订单状态，UserId：{CurrentUser.Id}，AfterSaleOrderId：{shopAfterSalesOrders.Id}，AfterSaleStatus：{AfterSaleStatus.Completed}！");
                            }
                            break;
                        case AfterSaleType.RefundOnly:

                            break;
                        case AfterSaleType.ReturnAndRefund:

                            break;
                    }

                    //分销领猫业务处理
                    var shopLinkedMallSubOrderAfterSale = (await _linkedMallSubOrderAfterSaleRepository.GetQueryableAsync().ConfigureAwait(false)).FirstOrDefault(x => x.AfterSaleOrderId == shopAfterSalesOrders.Id);
                    // The LinkedMall follow-up uses the status now on the entity. Cancel sends a
                    // cancel for the stored DisputeId, and ReturnGoodlogistics submits the
                    // customer's LogisticsId and LogisticsNo; other statuses send nothing. These
                    // calls run before the local rows are saved, and an exception from them skips
                    // all saving.
                    if (shopLinkedMallSubOrderAfterSale is not null)
                    {
                        _logger.LogInformation($"-----App：AfterSaleStatusChangeAsync，企业购商品售后处理开始，UserId：{CurrentUser.Id}，AfterSaleOrderId：{shopAfterSalesOrders.Id}！");
                        if (shopAfterSalesOrders.AfterSaleStatus == AfterSaleStatus.Cancel)
                        {
                            var cancelRefundRequest = new CancelRefund4DistributionRequestDto()
                            {
                                MainDistributionOrderId = shopLinkedMallSubOrderAfterSale.MainDistributionOrderId,
                                SubDistributionOrderId = shopLinkedMallSubOrderAfterSale.SubDistributionOrderId,
                                DisputeId = shopLinkedMallSubOrderAfterSale.DisputeId
                            };
                            var cancelRefund = await _shopLinkedMallAppService.CancelRefund4DistributionAsync(cancelRefundRequest).ConfigureAwait(false);
                        }
                        else if (shopAfterSalesOrders.AfterSaleStatus == AfterSaleStatus.ReturnGoodlogistics)
                        {
                            var submitReturnGoodRequest = new SubmitReturnGoodLogistics4DistributionRequestDto()
                            {
                                MainDistributionOrderId = shopLinkedMallSubOrderAfterSale.MainDistributionOrderId,
                                SubDistributionOrderId = shopLinkedMallSubOrderAfterSale.SubDistributionOrderId,
                                DisputeId = shopLinkedMallSubOrderAfterSale.DisputeId,
                                LogisticsId = input.LogisticsId,
                                LogisticsNo = input.LogisticsNo,
                            };
                            var submitReturnGoodLogistics = await _shopLinkedMallAppService.SubmitReturnGoodLogistics4DistributionAsync(submitReturnGoodRequest).ConfigureAwait(false);
                        }
                    }


                    // Saves the collected records and the order. It then passes the final status
                    // to UpdateShopOrderGoodsAfterSaleStatus before saving the original line, so
                    // that call must stay ahead of the line's UpdateAsync.
                    await _afterSalesOrderRecordsRepository.InsertManyAsync(shopAfterSalesOrderRecordsList).ConfigureAwait(false);
                    await _afterSalesOrdersRepository.UpdateAsync(shopAfterSalesOrders).ConfigureAwait(false);
                    await _totalOrderManager.UpdateShopOrderGoodsAfterSaleStatus(ordersGoods, shopAfterSalesOrders.AfterSaleStatus).ConfigureAwait(false);
                    await _orderGoodsRepository.UpdateAsync(ordersGoods).ConfigureAwait(false);

                    // A Completed order appends one entry, named ShopOrderGoodsId and holding the
                    // original line's id, to the ShopOrderGoodsStreamKey stream. Through the
                    // exchange auto-completion above, a Delivered request can also reach this
                    // branch.
                    if (shopAfterSalesOrders.AfterSaleStatus == AfterSaleStatus.Completed)
                    {
                        //写入订单商品Redis
                        await _distributedCacheExtension.StreamAddManyAsync("ShopOrderGoodsStreamKey", new List<NameValueEntry>() { new NameValueEntry("ShopOrderGoodsId", shopAfterSalesOrders.ShopOrderGoodsId.ToString()) }).ConfigureAwait(false);
                        _logger.LogInformation($"-----App：AfterSaleStatusChangeAsync，售后订单写入Redis完成，ShopOrderGoodsId：{shopAfterSalesOrders.ShopOrderGoodsId}");
                    }
                }

                response = new AfterSaleStatusChangeResponseDto()
                {
                    Result = true,
                };
            }
            catch (Exception e)
            {
                // Errors are logged and the response keeps Result false.
                _logger.LogError(e, "售后订单状态变更异常！");
            }

            return response;
        }

        /// <summary>
        /// 07.获取订单商品售后方式
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public async Task<AfterSaleTypeResponseDto> GetAfterSaleTypeAsync(AfterSaleTypeRequestDto input)
        {
            // Lists which after-sale types the caller may choose for one order line. LinkedMall
            // lines are decided by the sub-order's order and logistics status and are flagged with
            // IsLMOrderGoods; other lines are decided by the line's OrderStatus. A status with no
            // case leaves AfterSaleType as the DTO default, and a missing line, missing order or
            // unpaid order returns the default response.
            var response = new AfterSaleTypeResponseDto();
            try
            {
                var result = new Shop.Dto.ShopAfterSalesOrder.AfterSaleTypeResponseDto();

                var query = await _orderGoodsRepository.GetQueryableAsync().ConfigureAwait(false);
                var shopOrderGoods = query.FirstOrDefault(x => x.Id == input.OrderGoodsId && x.UserId == CurrentUser.Id);
                if (shopOrderGoods is null)
                {
                    return response;
                }

                var order = await _ordersRepository.FindAsync(x => x.Id == shopOrderGoods.OrderId && x.CreatorId == CurrentUser.Id).ConfigureAwait(false);
                if (order is null)
                {
                    return response;
                }

                if (order.PaymentStatus != PaymentStatus.Pay)
                {
                    //订单未支付
                    return response;
                }

                //企业购业务
                var shopLinkedMallSubOrder = await _linkedMallSubOrderRepository.FindAsync(x => x.OrderId == shopOrderGoods.OrderId && x.ShopOrderGoodsId == input.OrderGoodsId).ConfigureAwait(false);
                if (shopLinkedMallSubOrder is not null)
                {
                    result.IsLMOrderGoods = true;
                    switch (shopLinkedMallSubOrder.OrderStatus)
                    {
                        // WaitSellerSend allows only RefundOnly before shipping (NotShip or
                        // Chinaebsigningordering) and adds ReturnAndRefund at NoticeSigning. Any
                        // other logistics status offers nothing. WaitBuyerConfirmGoods offers
                        // RefundOnly and ReturnAndRefund, so LinkedMall lines are never offered
                        // Exchange here.
                        case LinkedMallOrderStatus.WaitSellerSend:
                            if (shopLinkedMallSubOrder.LogisticsStatus is LogisticsStatus.NotShip or LogisticsStatus.Chinaebsigningordering)
                            {
                                //未发货
                                result.AfterSaleType = new List<AfterSaleTypeDto>()
                                {
                                    new AfterSaleTypeDto()
                                    {
                                        AfterSaleType = AfterSaleType.RefundOnly,
                                        AfterSaleTypeDesc = AfterSaleType.RefundOnly.GetDescription(),
                                    },
                                };
                            }
                            else if (shopLinkedMallSubOrder.LogisticsStatus == LogisticsStatus.NoticeSigning)
                            {
                                //已发货
                                result.AfterSaleType = new List<AfterSaleTypeDto>()
                                {
                                    new AfterSaleTypeDto()
                                    {
                                        AfterSaleType = AfterSaleType.RefundOnly,
                                        AfterSaleTypeDesc = AfterSaleType.RefundOnly.GetDescription()
                                    },
                                    new AfterSaleTypeDto()
                                    {
                                        AfterSaleType = AfterSaleType.ReturnAndRefund,
                                        AfterSaleTypeDesc = AfterSaleType.ReturnAndRefund.GetDescription()
                                    }
                                };
                            }

                            break;
                        case LinkedMallOrderStatus.WaitBuyerConfirmGoods:
                            result.AfterSaleType = new List<AfterSaleTypeDto>() {
                                new AfterSaleTypeDto() {
                                    AfterSaleType = AfterSaleType.RefundOnly,
                                    AfterSaleTypeDesc = AfterSaleType.RefundOnly.GetDescription()
                                },
                                new AfterSaleTypeDto()
                                {
                                    AfterSaleType = AfterSaleType.ReturnAndRefund,
                                    AfterSaleTypeDesc = AfterSaleType.ReturnAndRefund.GetDescription(),
                                },
                            };
                            break;
                    }
                }
                else
                {
                    // PendingDelivery and Shipped allow only RefundOnly, and Delivered allows all
                    // three types. Canceled or Completed allow ReturnAndRefund and Exchange but
                    // not RefundOnly.
                    switch (shopOrderGoods.OrderStatus)
                    {
                        case OrderStatus.PendingDelivery:
                        case OrderStatus.Shipped://待收货只能退款
                            result.AfterSaleType = new List<AfterSaleTypeDto>() {
                                new AfterSaleTypeDto() {
                                    AfterSaleType = AfterSaleType.RefundOnly,
                                    AfterSaleTypeDesc = AfterSaleType.RefundOnly.GetDescription()
                                },
                            };
                            break;
                        case OrderStatus.Delivered://已收货可退款退货、换货
                            result.AfterSaleType = new List<AfterSaleTypeDto>() {
                                 new AfterSaleTypeDto() {
                                    AfterSaleType = AfterSaleType.RefundOnly,
                                    AfterSaleTypeDesc = AfterSaleType.RefundOnly.GetDescription()
                                },
                                new AfterSaleTypeDto()
                                {
                                    AfterSaleType = AfterSaleType.ReturnAndRefund,
                                    AfterSaleTypeDesc = AfterSaleType.ReturnAndRefund.GetDescription(),
                                },
                                new AfterSaleTypeDto()
                                {
                                    AfterSaleType = AfterSaleType.Exchange,
                                    AfterSaleTypeDesc = AfterSaleType.Exchange.GetDescription(),
                                }
                            };
                            break;
                        case OrderStatus.Canceled:
                        case OrderStatus.Completed://已取消已完成可退款退货、换货
                            result.AfterSaleType = new List<AfterSaleTypeDto>() {
                                new AfterSaleTypeDto()
                                {
                                    AfterSaleType = AfterSaleType.ReturnAndRefund,
                                    AfterSaleTypeDesc = AfterSaleType.ReturnAndRefund.GetDescription(),
                                },
                                new AfterSaleTypeDto()
                                {
                                    AfterSaleType = AfterSaleType.Exchange,
                                    AfterSaleTypeDesc = AfterSaleType.Exchange.GetDescription(),
                                }
                            };
                            break;
                    }
                }

                response = result;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "获取订单商品售后方式异常！");
            }

            return response;
        }

        /// <summary>
        /// 08.获取售后货物状态
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public async Task<List<AfterSaleGoodsStatusResponseDto>> GetAfterSaleGoodsStatusAsync(AfterSaleGoodsStatusRequestDto input)
        {
            // Lists the goods conditions (NotReceived, Delivered, AbnormalReceipt) the caller may
            // report for an after-sale type on one order line. It uses the same split between
            // LinkedMall and plain lines as GetAfterSaleTypeAsync. A missing line, or a status
            // with no case, returns an empty list.
            var response = new List<AfterSaleGoodsStatusResponseDto>();
            try
            {
                var result = new List<AfterSaleGoodsStatusResponseDto>() { };

                var query = await _orderGoodsRepository.GetQueryableAsync().ConfigureAwait(false);
                var shopOrderGoods = query.FirstOrDefault(x => x.Id == input.OrderGoodsId && x.UserId == CurrentUser.Id);
                if (shopOrderGoods is null)
                {
                    return response;
                }
                var afterSalesTypeList = await GetAfterSaleTypeAsync(new AfterSaleTypeRequestDto() { OrderGoodsId = input.OrderGoodsId }).ConfigureAwait(false);
                //企业购业务
                var shopLinkedMallSubOrder = await _linkedMallSubOrderRepository.FindAsync(x => x.OrderId == shopOrderGoods.OrderId && x.ShopOrderGoodsId == input.OrderGoodsId).ConfigureAwait(false);
                if (shopLinkedMallSubOrder is not null)
                {
                    // For LinkedMall lines, WaitSellerSend with RefundOnly gives NotReceived
                    // before shipping and Delivered at NoticeSigning. WaitSellerSend with
                    // ReturnAndRefund gives AbnormalReceipt, and any other type gives an empty
                    // list. WaitBuyerConfirmGoods gives AbnormalReceipt whatever the type.
                    switch (shopLinkedMallSubOrder.OrderStatus)
                    {
                        case LinkedMallOrderStatus.WaitSellerSend:
                            if (input.AfterSaleType == AfterSaleType.RefundOnly)
                            {
                                if (shopLinkedMallSubOrder.LogisticsStatus is LogisticsStatus.NotShip or LogisticsStatus.Chinaebsigningordering)
                                {
                                    result = new List<AfterSaleGoodsStatusResponseDto>()
                                        {
                                            new AfterSaleGoodsStatusResponseDto()
                                            {
                                                AfterSaleGoodsStatus = AfterSaleGoodsStatus.NotReceived,
                                                AfterSaleGoodsStatusDesc = AfterSaleGoodsStatus.NotReceived.GetDescription()
                                            }
                                        };
                                }//已发货
                                else if (shopLinkedMallSubOrder.LogisticsStatus == LogisticsStatus.NoticeSigning)
                                {
                                    result = new List<AfterSaleGoodsStatusResponseDto>()
                                        {
                                            new AfterSaleGoodsStatusResponseDto()
                                            {
                                                AfterSaleGoodsStatus = AfterSaleGoodsStatus.Delivered,
                                                AfterSaleGoodsStatusDesc = AfterSaleGoodsStatus.Delivered.GetDescription()
                                            }
                                        };
                                }
                            }
                            else if (input.AfterSaleType == AfterSaleType.ReturnAndRefund)
                            {
                                result = new List<AfterSaleGoodsStatusResponseDto>()
                                        {
                                            new AfterSaleGoodsStatusResponseDto()
                                            {
                                                AfterSaleGoodsStatus = AfterSaleGoodsStatus.AbnormalReceipt,
                                                AfterSaleGoodsStatusDesc = AfterSaleGoodsStatus.AbnormalReceipt.GetDescription()
                                            }
                                        };
                            }
                            break;
                        case LinkedMallOrderStatus.WaitBuyerConfirmGoods:
                            result = new List<AfterSaleGoodsStatusResponseDto>()
                                        {
                                            new AfterSaleGoodsStatusResponseDto()
                                            {
                                                AfterSaleGoodsStatus = AfterSaleGoodsStatus.AbnormalReceipt,
                                                AfterSaleGoodsStatusDesc = AfterSaleGoodsStatus.AbnormalReceipt.GetDescription()
                                            }
                                        };
                            break;
                    }
                }
                else
                {
                    // Plain lines ignore input.AfterSaleType. PendingDelivery and Shipped give
                    // NotReceived, Delivered gives Delivered and AbnormalReceipt, and Canceled or
                    // Completed give AbnormalReceipt.
                    switch (shopOrderGoods.OrderStatus)
                    {
                        case OrderStatus.PendingDelivery:
                        case OrderStatus.Shipped://待收货只能退款
                            result = new List<AfterSaleGoodsStatusResponseDto>()
                                {
                                    new AfterSaleGoodsStatusResponseDto()
                                    {
                                        AfterSaleGoodsStatus = AfterSaleGoodsStatus.NotReceived,
                                        AfterSaleGoodsStatusDesc = AfterSaleGoodsStatus.NotReceived.GetDescription()
                                    },
                                };
                            break;
                        case OrderStatus.Delivered://已收货可退款退货、换货
                            result = new List<AfterSaleGoodsStatusResponseDto>()
                                {
                                    new AfterSaleGoodsStatusResponseDto()
                                    {
                                        AfterSaleGoodsStatus = AfterSaleGoodsStatus.Delivered,
                                        AfterSaleGoodsStatusDesc = AfterSaleGoodsStatus.Delivered.GetDescription()
                                    },
                                    new AfterSaleGoodsStatusResponseDto()
                                    {
                                        AfterSaleGoodsStatus = AfterSaleGoodsStatus.AbnormalReceipt,
                                        AfterSaleGoodsStatusDesc = AfterSaleGoodsStatus.AbnormalReceipt.GetDescription()
                                    }
                                };
                            break;
                        case OrderStatus.Canceled:
                        case OrderStatus.Completed://已取消已完成可退款退货、换货
                            result = new List<AfterSaleGoodsStatusResponseDto>()
                                {
                                    new AfterSaleGoodsStatusResponseDto()
                                    {
                                        AfterSaleGoodsStatus = AfterSaleGoodsStatus.AbnormalReceipt,
                                        AfterSaleGoodsStatusDesc = AfterSaleGoodsStatus.AbnormalReceipt.GetDescription()
                                    }
                                };
                            break;
                    }
                }

                response = result;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "获取售后货物状态异常！");
            }

            return response;
        }

        /// <summary>
        /// 09.获取订单商品售后原因
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [RemoteService(false)]
        public async Task<List<AfterSalesReasonResponseDto>> GetAfterSalesReasonAsync(AfterSalesReasonRequestDto input)
        {
            // Returns the selectable reasons for an after-sales request on one of the caller's
            // order lines. LinkedMall lines get the list that InitApplyRefund4DistributionAsync
            // returns for the sub-order, type and goods status; other lines get a fixed list per
            // type. A missing line returns an empty list.
            var response = new List<AfterSalesReasonResponseDto>();
            try
            {
                //固定售后原因
                var result = new List<AfterSalesReasonResponseDto>()
                {

                };
                var query = await _orderGoodsRepository.GetQueryableAsync().ConfigureAwait(false);
                var shopOrderGoods = query.FirstOrDefault(x => x.Id == input.OrderGoodsId && x.UserId == CurrentUser.Id);
                if (shopOrderGoods is null)
                {
                    return response;
                }

                var shopLinkedMallSubOrder = await _linkedMallSubOrderRepository.FindAsync(x => x.OrderId == shopOrderGoods.OrderId && x.ShopOrderGoodsId == input.OrderGoodsId).ConfigureAwait(false);
                if (shopLinkedMallSubOrder is not null)
                {
                    var initApplyRefund = await _shopLinkedMallAppService.InitApplyRefund4DistributionAsync(new InitApplyRefund4DistributionRequestDto()
                    {
                        SiteCode = shopLinkedMallSubOrder.SiteCode,
                        ChannelCode = shopLinkedMallSubOrder.ChannelCode,
                        MainDistributionOrderId = shopLinkedMallSubOrder.MainDistributionOrderId,
                        SubDistributionOrderId = shopLinkedMallSubOrder.SubDistributionOrderId,
                        AfterSaleType = input.AfterSaleType,
                        AfterSaleGoodsStatus = input.AfterSaleGoodsStatus
                    }).ConfigureAwait(false);
                    result = initApplyRefund;
                }
                else
                {
                    // Fixed reason ids are grouped by type: 1 to 4 for RefundOnly, 11 to 16 for
                    // ReturnAndRefund and 21 to 25 for Exchange, so no id is shared between types.
                    // The last entry of each group sets RefundDescRequired. Any other type leaves
                    // the list empty.
                    switch (input.AfterSaleType)
                    {
                        case AfterSaleType.RefundOnly://仅退款原因
                                                      //售后原因
                            result = new List<AfterSalesReasonResponseDto>()
                                {
                                    new AfterSalesReasonResponseDto() {ReasonTextId = 1, Reason = "未发货不要了" },
                                    new AfterSalesReasonResponseDto() {ReasonTextId = 2, Reason = "拍错了，重新下单" },
                                    new AfterSalesReasonResponseDto() {ReasonTextId = 3, Reason = "换一家，重新购买" },
                                    new AfterSalesReasonResponseDto() {ReasonTextId = 4, Reason = "其他", RefundDescRequired = true },
                                };
                            break;
                        case AfterSaleType.ReturnAndRefund://退款退货原因
                            result = new List<AfterSalesReasonResponseDto>()
                                {
                                    new AfterSalesReasonResponseDto() {ReasonTextId = 11, Reason = "7天无理由" },
                                    new AfterSalesReasonResponseDto() {ReasonTextId = 12, Reason = "商品质量/故障问题" },
                                    new AfterSalesReasonResponseDto() {ReasonTextId = 13, Reason = "商品破损/包装问题" },
                                    new AfterSalesReasonResponseDto() {ReasonTextId = 14, Reason = "少件/发错货/未收到货" },
                                    new AfterSalesReasonResponseDto() {ReasonTextId = 15, Reason = "实物与商品描述不相符" },
                                    new AfterSalesReasonResponseDto() {ReasonTextId = 16, Reason = "其他", RefundDescRequired = true },
                                };
                            break;
                        case AfterSaleType.Exchange://换货原因
                            result = new List<AfterSalesReasonResponseDto>()
                                {
                                    new AfterSalesReasonResponseDto() {ReasonTextId = 21, Reason = "商品质量/故障问题" },
                                    new AfterSalesReasonResponseDto() {ReasonTextId = 22, Reason = "商品破损/包装问题" },
                                    new AfterSalesReasonResponseDto() {ReasonTextId = 23, Reason = "少件/发错货/未收到货" },
                                    new AfterSalesReasonResponseDto() {ReasonTextId = 24, Reason = "实物与商品描述不相符" },
                                    new AfterSalesReasonResponseDto() {ReasonTextId = 25, Reason = "其他", RefundDescRequired = true },
                                };
                            break;
                    }
                }
                response = result;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "获取订单商品售后原因异常！");
            }

            return response;
        }




        /// <summary>
        /// 14.订单商品申请售后
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<CreateShopAfterSalesOrderResponseDto> ShopCreateAfterSalesOrderAsync(ShopCreateAfterSalesOrderRequestDto input)
        {
            // Repeats the checks and entity creation of CreateShopAfterSalesOrderAsync on the
            // fields of input.AfterSalesOrderRequestDto. After the local rows are queued, it
            // submits a split refund for RefundOnly and ReturnAndRefund requests and records the
            // accepted apply. It carries neither the UnitOfWork nor the RemoteService(false)
            // attribute that the other customer methods have. Its catch still rolls back the
            // current unit of work when one exists.
            var response = new CreateShopAfterSalesOrderResponseDto();

            try
            {
                // Every early return below happens before the payment call, so a refused request
                // never reaches RealTimeIndependentAccountRefund.
                var order = await _ordersRepository.FindAsync(x => x.Id == input.AfterSalesOrderRequestDto.OrderId && x.CreatorId == CurrentUser.Id).ConfigureAwait(false);
                if (order is null)
                {
                    return response;
                }

                if (order.PaymentStatus != PaymentStatus.Pay)
                {
                    //订单未支付
                    return response;
                }

                var shopAfterSalesOrder = (await _afterSalesOrdersRepository.GetQueryableAsync().ConfigureAwait(false)).FirstOrDefault(x => x.CreatorId == CurrentUser.Id && x.ShopOrderGoodsId == input.AfterSalesOrderRequestDto.OrderGoodsId && x.OrderId == input.AfterSalesOrderRequestDto.OrderId);
                if (shopAfterSalesOrder is not null)
                {
                    //已有售后订单
                    return response;
                }

                //完成后7天可进行售后
                if (order.FinishTime != DateTime.MinValue && order.FinishTime.AddDays(7) < DateTime.Now)
                {
                    //售后日期已过
                    return response;
                }

                TotalOrders? totalOrder = null;
                if (order.TotalOrderId != Guid.Empty)
                {
                    totalOrder = await _totalOrdersRepository.FindAsync(x => x.Id == order.TotalOrderId && x.CreatorId == CurrentUser.Id).ConfigureAwait(false);
                    if (totalOrder is null)
                    {
                        return response;
                    }
                }

                var ordersGoods = (await _orderGoodsRepository.GetQueryableAsync().ConfigureAwait(false)).FirstOrDefault(x => x.Id == input.AfterSalesOrderRequestDto.OrderGoodsId && x.OrderId == input.AfterSalesOrderRequestDto.OrderId && x.SKUId == input.AfterSalesOrderRequestDto.SkuId && x.UserId == CurrentUser.Id);
                if (ordersGoods is null)
                {
                    return response;
                }
                if (input.AfterSalesOrderRequestDto.SkuCount > ordersGoods.Count)
                {
                    //订单商品可售后的最大数量为：{ordersGoods.Count}
                    return response;
                }
                //图片
                var images = string.Empty;
                if (input.AfterSalesOrderRequestDto.Images?.Count > 0)
                    images = string.Join(",", input.AfterSalesOrderRequestDto.Images);
                //售后状态
                var afterSaleStatus = AfterSaleStatus.AfterSaleApply;
                switch (input.AfterSalesOrderRequestDto.AfterSaleType)
                {
                    case AfterSaleType.RefundOnly:
                        afterSaleStatus = AfterSaleStatus.RefundApply;
                        break;
                    case AfterSaleType.ReturnAndRefund:
                        afterSaleStatus = AfterSaleStatus.ReturnGoodApply;
                        break;
                    case AfterSaleType.Exchange:
                        afterSaleStatus = AfterSaleStatus.Exchange;
                        input.AfterSalesOrderRequestDto.RefundMoney = decimal.Zero;
                        if (input.AfterSalesOrderRequestDto.UserAddressesId == Guid.Empty)
                        {
                            return response;
                        }
                        break;
                }

                //企业购业务
                var shopLinkedMallSubOrder = await _linkedMallSubOrderRepository.FindAsync(x => x.OrderId == input.AfterSalesOrderRequestDto.OrderId && x.ShopOrderGoodsId == input.AfterSalesOrderRequestDto.OrderGoodsId).ConfigureAwait(false);
                if (shopLinkedMallSubOrder is not null)
                {
                    if (input.AfterSalesOrderRequestDto.SkuCount != ordersGoods.Count)
                    {
                        //企业购商品售后数量应等于商品购买数量：{ordersGoods.Count}
                        return response;
                    }
                }

                // refundResponse stays null unless the payment refund is requested below, and it
                // is only read inside that branch.
                RealTimeIndependentAccountRefundApplyResponseDto? refundResponse = null;
                //售后退款、退款退货时检测是否可以退款
                if (input.AfterSalesOrderRequestDto.AfterSaleType is AfterSaleType.RefundOnly or AfterSaleType.ReturnAndRefund)
                {
                    #region 检测是否可以退款

                    var orderGoodRefundMoney = new OrderGoodRefundMoneyRequestDto()
                    {
                        OrderId = input.AfterSalesOrderRequestDto.OrderId,
                        OrderGoodsId = input.AfterSalesOrderRequestDto.OrderGoodsId,
                        SkuCount = input.AfterSalesOrderRequestDto.SkuCount,
                        SkuId = input.AfterSalesOrderRequestDto.SkuId
                    };
                    // Bounds RefundMoney before the after-sales order is built. That order's
                    // RefundMoney later supplies the amount sent in the payment refund.
                    var checkRefundMoney = await OrderGoodRefundMoneyAsync(orderGoodRefundMoney).ConfigureAwait(false);
                    if (input.AfterSalesOrderRequestDto.RefundMoney > checkRefundMoney.RefundMoney)
                    {
                        //退款金额超过可退金额
                        return response;
                    }

                    #endregion
                }

                var shopAfterSalesOrders = await _afterSalesOrdersManager.CreateAsync(
                     input.AfterSalesOrderRequestDto.SiteCode,
                     input.AfterSalesOrderRequestDto.ChannelCode,
                     afterSaleStatus,
                     RefundStatus.Awaiting,
                     input.AfterSalesOrderRequestDto.AfterSaleType,
                     input.AfterSalesOrderRequestDto.AfterSaleGoodsStatus,
                     input.AfterSalesOrderRequestDto.AfterSaleReason,
                     input.AfterSalesOrderRequestDto.Message,
                     images,
                     input.AfterSalesOrderRequestDto.SkuCount,
                     input.AfterSalesOrderRequestDto.RefundMoney,
                     totalOrder?.Id ?? Guid.Empty,
                     totalOrder?.TotalNo,
                     order.Id,
                    order.No,
                    input.AfterSalesOrderRequestDto.OrderGoodsId,
                    OperatorType.Customer).ConfigureAwait(false);

                //企业业务处理
                if (shopLinkedMallSubOrder is not null)
                {
                    // Same LinkedMall request as in the create path, issued before any local
                    // insert.
                    var applyRefund = await _shopLinkedMallAppService.ApplyRefund4DistributionAsync(new ApplyRefund4DistributionRequestDto()
                    {
                        MainDistributionOrderId = shopLinkedMallSubOrder.MainDistributionOrderId,
                        SubDistributionOrderId = shopLinkedMallSubOrder.SubDistributionOrderId,
                        AfterSaleType = input.AfterSalesOrderRequestDto.AfterSaleType,
                        AfterSaleGoodsStatus = input.AfterSalesOrderRequestDto.AfterSaleGoodsStatus,
                        ReasonTextId = input.AfterSalesOrderRequestDto.ReasonTextId,
                        Images = input.AfterSalesOrderRequestDto.Images,
                        Message = input.AfterSalesOrderRequestDto.Message,
                        SkuCount = input.AfterSalesOrderRequestDto.SkuCount,
                        CostPrice = ordersGoods.CostPrice,
                        AfterSaleOrderId = shopAfterSalesOrders.Id
                    }).ConfigureAwait(false);
                    _logger.LogInformation($"-----App：ShopCreateAfterSalesOrderAsync，分销采购订单退款申请成功，UserId：{CurrentUser.Id}，ShopOrderGoodsId：{input.AfterSalesOrderRequestDto.OrderGoodsId}，MainDistributionOrderId：{shopLinkedMallSubOrder.MainDistributionOrderId}，SubDistributionOrderId：{shopLinkedMallSubOrder.SubDistributionOrderId}！");
                }

                var shopAfterSalesOrderGoods = await _afterSalesOrderGoodsManager.CreateAsync(
                     input.AfterSalesOrderRequestDto.SiteCode,
                     input.AfterSalesOrderRequestDto.ChannelCode,
                     shopAfterSalesOrders.Id,
                     shopAfterSalesOrders.No,
                     ordersGoods.GoodsId,
                     ordersGoods.GoodsCode,
                     ordersGoods.GoodsName,
                     ordersGoods.SKUId,
                     ordersGoods.SKUCode,
                     ordersGoods.SKUName,
                     ordersGoods.Title,
                     ordersGoods.SKUThumb,
                     ordersGoods.Specifications,
                     ordersGoods.Type,
                     ordersGoods.IsGift,
                     ordersGoods.Count,
                     ordersGoods.ActualPrice,
                     ordersGoods.UsedPoints).ConfigureAwait(false);

                var shopAfterSalesOrderRecords = await _afterSalesOrderRecordsManager.CreateAsync(
                     input.AfterSalesOrderRequestDto.SiteCode,
                     input.AfterSalesOrderRequestDto.ChannelCode,
                     shopAfterSalesOrders.Id,
                     shopAfterSalesOrders.No,
                     input.AfterSalesOrderRequestDto.AfterSaleType,
                     afterSaleStatus,
                     input.AfterSalesOrderRequestDto.Message,
                     string.Empty,
                     string.Empty,
                     Guid.Empty,
                     string.Empty,
                     string.Empty,
                     string.Empty, string.Empty, string.Empty, string.Empty, OperatorType.Customer, string.Empty).ConfigureAwait(false);

                await _afterSalesOrderRecordsManager.NegotiationHistory(shopAfterSalesOrders, shopAfterSalesOrderRecords, shopAfterSalesOrderGoods, CurrentUser.Name, OperatorType.Customer).ConfigureAwait(false);

                await _totalOrderManager.UpdateShopOrderGoodsAfterSaleStatus(ordersGoods, afterSaleStatus).ConfigureAwait(false);

                if (input.AfterSalesOrderRequestDto.AfterSaleType is AfterSaleType.Exchange && input.AfterSalesOrderRequestDto.UserAddressesId != Guid.Empty)
                {
                    //售后换货时创建换货地址
                    var afterSaleOrderAddress = await _orderAddressManager.CreateAsync(input.AfterSalesOrderRequestDto.SiteCode, input.AfterSalesOrderRequestDto.UserAddressesId, shopAfterSalesOrders.Id, SaleStatus.Aftersale, order.CreatorId.Value).ConfigureAwait(false);
                    await _orderAddressesRepository.InsertAsync(afterSaleOrderAddress).ConfigureAwait(false);
                }

                // The inserts come before the payment refund request. If that request throws, the
                // catch rolls back these queued rows together with everything else.
                await _afterSalesOrdersRepository.InsertAsync(shopAfterSalesOrders).ConfigureAwait(false);
                await _afterSalesOrderGoodsRepository.InsertAsync(shopAfterSalesOrderGoods).ConfigureAwait(false);
                await _afterSalesOrderRecordsRepository.InsertAsync(shopAfterSalesOrderRecords).ConfigureAwait(false);
                await _orderGoodsRepository.UpdateAsync(ordersGoods).ConfigureAwait(false);

                //退款、退货退款向宝付申请分账退款，待后台确认
                if (input.AfterSalesOrderRequestDto.AfterSaleType is AfterSaleType.RefundOnly or AfterSaleType.ReturnAndRefund && totalOrder is not null)
                {
                    // The payment is looked up by the total order's Id, so the refund branch needs
                    // totalOrder. The pattern binds as type is (RefundOnly or ReturnAndRefund)
                    // before the &&. When no payment is found, OriginTradeNo is sent as null.
                    var payment = await LazyServiceProvider.LazyGetRequiredService<IOrderPaymentsRepository>().FindAsync(x => x.OrderId == totalOrder.Id).ConfigureAwait(false);
                    // RefundTradeId is the after-sales order's No. RefundAmt is in cents and
                    // truncated by the int cast: 66.67 becomes 6667, and 12.345 would become 1234.
                    // BfRefundApplyAsync returns an empty DTO when the request is refused and
                    // rethrows exceptions, which this method's catch turns into a rollback.
                    refundResponse = await BfRefundApplyAsync(new RealTimeIndependentAccountRefundApplyRequestDto()
                    {
                        RefundTradeId = shopAfterSalesOrders.No,
                        OriginTradeNo = payment?.TradeNo,
                        RefundAmt = (int)(shopAfterSalesOrders.RefundMoney * 100),
                        RefundReason = shopAfterSalesOrders.AfterSaleReason
                    }).ConfigureAwait(false);
                    // Only an accepted request, marked by a non-empty RefundOrderId, creates the
                    // OrderPaySplitRefundApply row. The callback later finds that row by the
                    // RefundTradeId and RefundOrderId pair, so without it a notification for this
                    // refund returns the empty response. A refused request still leaves the
                    // after-sales order created, with Result true.
                    if (!string.IsNullOrEmpty(refundResponse.RefundOrderId))
                    {
                        var refundApply = await _orderPaySplitRefundApplyManager.CreateAsync(totalOrder.Id, shopAfterSalesOrders.Id, refundResponse.RefundTradeId,
                            refundResponse.RefundOrderId, shopAfterSalesOrders.AfterSaleReason, shopAfterSalesOrders.RefundMoney).ConfigureAwait(false);
                        await _orderPaySplitRefundApplyRepository.InsertAsync(refundApply).ConfigureAwait(false);
                    }
                }

                response = new CreateShopAfterSalesOrderResponseDto()
                {
                    Result = true,
                };
            }
            catch (Exception e)
            {
                _logger.LogError(e, "申请售后异常！");
                if (CurrentUnitOfWork != null)
                {
                    await CurrentUnitOfWork.RollbackAsync().ConfigureAwait(false);
                }
            }

            return response;
        }
   
        /// <summary>
        /// 退款回调
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [AllowAnonymous]
        public async Task<AfterSaleOrderPaySplitRefundCallBackResponseDto> AfterSaleOrderPaySplitRefundCallBackAsync(AfterSaleOrderPaySplitRefundCallBackRequestDto input)
        {
            // Receives the refund result from the payment side. It maps the result onto the
            // split-refund apply row, the after-sales refund row and, for final outcomes, the
            // after-sales order. It allows anonymous calls and filters by no user; the apply row
            // is found by the RefundTradeId and RefundOrderId pair. Unlike the other methods, it
            // rethrows exceptions after logging them.
            var response = new AfterSaleOrderPaySplitRefundCallBackResponseDto();
            try
            {
                _logger.LogInformation("-----退款回调处理开始,input:{Input}", JsonHelper.SerializeObject(input));

                var refundApply = await _orderPaySplitRefundApplyRepository.FindAsync(x => x.RefundTradeId == input.RefundTradeId && x.RefundOrderId == input.RefundOrderId).ConfigureAwait(false);
                if (refundApply is null)
                {
                    // Returns the default response with no changes when the apply row, the
                    // after-sales order or its AfterSalesOrderRefund row is missing. It does the
                    // same when the apply is already RefundSuccess, so a repeated success
                    // notification changes nothing and gets Result false.
                    return response;
                }

                if (refundApply.Status == OrderPaySplitRefundApplyStatus.RefundSuccess)
                {
                    return response;
                }

                var afterSaleOrder = await _afterSalesOrdersRepository.FindAsync(x => x.Id == refundApply.AfterSaleOrderId).ConfigureAwait(false);
                if (afterSaleOrder is null)
                {
                    return response;
                }

                var afterSalesOrderRefund = await _afterSalesOrderRefundRepository.FindAsync(x => x.AfterSalesOrderId == afterSaleOrder.Id).ConfigureAwait(false);
                if (afterSalesOrderRefund is null)
                {
                    return response;
                }

                OrderPaySplitRefundApplyStatus refundApplyStatus = OrderPaySplitRefundApplyStatus.RefundSuccess;
                AfterSaleStatus afterSaleStatus = afterSaleOrder.AfterSaleStatus;
                RefundStatus refundStatus = afterSalesOrderRefund.RefundStatus;

                switch (input.RefundStatus)
                {
                    case "S":
                        refundApplyStatus = OrderPaySplitRefundApplyStatus.RefundSuccess;
                        refundStatus = RefundStatus.Closed;
                        afterSaleStatus = AfterSaleStatus.Completed;
                        break;
                    case "F":
                        refundApplyStatus = OrderPaySplitRefundApplyStatus.RefundFail;
                        refundStatus = RefundStatus.Fail;
                        afterSaleStatus = AfterSaleStatus.Refused;//售后拒绝：业务系统原因给用户退款失败
                        break;
                    case "P":
                        refundApplyStatus = OrderPaySplitRefundApplyStatus.RefundApply;
                        refundStatus = RefundStatus.Refunding;
                        break;
                    case "I":
                        refundApplyStatus = OrderPaySplitRefundApplyStatus.RefundSendMq;
                        refundStatus = RefundStatus.Refunding;
                        break;
                }

                _logger.LogInformation("-----退款回调处理开始修改状态,refundApplyStatus:{RefundApplyStatus},refundStatus:{RefundStatus},afterSaleStatus:{AfterSaleStatus}", refundApplyStatus, refundStatus, afterSaleStatus);

                // The apply status is stored together with the notification's ErrorMsg, and the
                // refund row gets the mapped RefundStatus before being saved.
                await _orderPaySplitRefundApplyManager.UpdateStatusAsync(refundApply, refundApplyStatus, input.ErrorMsg).ConfigureAwait(false);

                await _afterSalesOrderRefundManager.UpdateStatusAsync(afterSalesOrderRefund, refundStatus).ConfigureAwait(false);

                await _afterSalesOrderRefundRepository.UpdateAsync(afterSalesOrderRefund).ConfigureAwait(false);

                // A status record is written only when the resulting after-sale status is Refused
                // or Completed. Because the test uses the resulting value, an order already in one
                // of those statuses gets another record even for P or I. The change is recorded as
                // OperatorType.System, with ErrorMsg passed along.
                if (afterSaleStatus is AfterSaleStatus.Refused or AfterSaleStatus.Completed)
                {
                    var afterSalesOrderRecord = await _afterSalesOrdersManager.UpdateAfterSaleStatus(afterSaleOrder, afterSaleStatus, Guid.Empty, string.Empty, string.Empty, input.ErrorMsg, OperatorType.System).ConfigureAwait(false);
                    await _afterSalesOrdersRepository.UpdateAsync(afterSaleOrder).ConfigureAwait(false);
                    await _afterSalesOrderRecordsRepository.InsertAsync(afterSalesOrderRecord).ConfigureAwait(false);
                }
                _logger.LogInformation("-----退款回调处理完成");

                // The success response carries the after-sales order's CreatorId and Id along with
                // Result true.
                response = new AfterSaleOrderPaySplitRefundCallBackResponseDto()
                {
                    Result = true,
                    UserId = afterSaleOrder.CreatorId,
                    AfterSaleOrderId = afterSaleOrder.Id,
                };

                return response;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "退款回调异常");

                // Rethrowing lets whoever sent the notification see the failure instead of an
                // empty response.
                throw;
            }
        }

        /// <summary>
        /// 宝付退款申请
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private Task<RealTimeIndependentAccountRefundApplyResponseDto> BfRefundApplyAsync(RealTimeIndependentAccountRefundApplyRequestDto input)
        {
            // Wraps the synchronous RealTimeIndependentAccountRefund.RefundApply call in a
            // completed Task. A result with Success false is logged with its ErrorMsg and turned
            // into an empty DTO, whose RefundOrderId the caller tests before storing anything.
            // Exceptions are logged and rethrown.
            var response = new RealTimeIndependentAccountRefundApplyResponseDto();

            try
            {
                _logger.LogInformation("-----宝付退款申请请求开始,input:{Input}", JsonHelper.SerializeObject(input));

                var refundResponseData = RealTimeIndependentAccountRefund.RefundApply(input);
                if (!refundResponseData.Success)
                {
                    _logger.LogError("-----宝付退款申请请求失败,失败原因:{Message}", refundResponseData.ErrorMsg);
                    return Task.FromResult(response);
                }
                else
                {
                    _logger.LogInformation("-----宝付退款申请请求成功,返回数据:{Data}", JsonHelper.SerializeObject(refundResponseData.Result));
                    response = refundResponseData.Result;
                }

                return Task.FromResult(response);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "宝付退款申请异常");

                throw;
            }
        }
    }
}
