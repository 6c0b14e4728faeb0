/*
 * Wraps the LinkedMall distribution API for the shop. It turns a buyer's province, city and county
 * names into a division code, checks prices for and places distribution purchase orders, confirms
 * receipt, runs the after-sale refund steps and queries orders. Each call builds an SDK request
 * stamped with the configured identifiers and sends it through a client from LinkedMall.Create.
 * Most methods report success as "ok" or the mall's trade id, and failure as an empty string after
 * logging the exception. The refund steps share one after-sale record per main and sub
 * distribution order: the init step creates or refreshes it with the mall's reasons and fee
 * limits, and the apply and cancel steps read and update it, so init has to run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AlibabaCloud.SDK.Linkedmall20220531.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using QuaviNia.XTime.Common.Helper;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Exceptions;
using QuaviNia.XTime.Shop.LinkedMall.Manager;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Shop.Order.Manager;
using QuaviNia.XTime.Shop.Shop;
using QuaviNia.XTime.Shop.Shop.Dto.LinkedMall;
using QuaviNia.XTime.Shop.Shop.Dto.ShopAfterSalesOrder;
using QuaviNia.XTime.Site.Common;
using QuaviNia.XTime.Shop.User;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.AutoMapper;
using Volo.Abp.Security.Claims;
using Volo.Abp.Uow;

namespace QuaviNia.XTime.Shop.LinkedMall;

/// <summary>
/// Callers must be authenticated, except on the methods marked AllowAnonymous (placing an order and
/// cancelling a refund); every public method also carries RemoteService(false), so ABP does not
/// expose it as an automatic HTTP endpoint.
/// </summary>
[Authorize]
public class ShopLinkedMallAppService : ApplicationService, IShopLinkedMallAppService
{
    private readonly ILogger<ShopLinkedMallAppService> _logger;
    private readonly IUserAddressesRepository _userAddressesRepository;
    private readonly IRegionsRepository _regionsRepository;
    private readonly LinkedMallProcureGoodsManager _linkedMallProcureGoodsManager;
    private readonly ITotalOrdersRepository _totalOrdersRepository;
    private readonly IOrdersRepository _ordersRepository;
    private readonly TotalOrderManager _totalOrderManager;
    private readonly IOrderGoodsRepository _orderGoodsRepository;
    private readonly LinkedMallSubOrderAfterSaleManager _linkedMallSubOrderAfterSaleManager;
    private readonly ILinkedMallSubOrderAfterSaleRepository _linkedMallSubOrderAfterSaleRepository;
    private readonly ILogisticsCompaniesRepository _logisticsRepository;
    /// <summary>
    /// Holds the link from a mall trade id to the local total order and order, written once per
    /// trade when an order is placed.
    /// </summary>
    private readonly ILinkedMallProcureGoodsRepository _linkedMallProcureGoodsRepository;

    /// <summary>
    /// These three settings are read from configuration each time an instance is built;
    /// DistributorId fills both TenantId and DistributorId in every request below.
    /// </summary>
    private readonly string DistributorId = ConfigHelper.Configuration["LinkedMallConfig:DistributorId"];
    private readonly string DistributionMallId = ConfigHelper.Configuration["LinkedMallConfig:DistributionMallId"];
    private readonly string ChannelSupplierId = ConfigHelper.Configuration["LinkedMallConfig:ChannelSupplierId"];

    public ShopLinkedMallAppService(ILogger<ShopLinkedMallAppService> logger,
        IUserAddressesRepository userAddressesRepository, IRegionsRepository regionsRepository,
        LinkedMallProcureGoodsManager linkedMallProcureGoodsManager, ITotalOrdersRepository totalOrdersRepository,
        IOrdersRepository ordersRepository, TotalOrderManager totalOrderManager,
        IOrderGoodsRepository orderGoodsRepository, LinkedMallSubOrderAfterSaleManager linkedMallSubOrderAfterSaleManager,
        ILinkedMallSubOrderAfterSaleRepository linkedMallSubOrderAfterSaleRepository,
        ILogisticsCompaniesRepository logisticsRepository, ILinkedMallProcureGoodsRepository linkedMallProcureGoodsRepository)
    {
        _logger = logger;
        _userAddressesRepository = userAddressesRepository;
        _regionsRepository = regionsRepository;
        _linkedMallProcureGoodsManager = linkedMallProcureGoodsManager;
        _totalOrdersRepository = totalOrdersRepository;
        _ordersRepository = ordersRepository;
        _totalOrderManager = totalOrderManager;
        _orderGoodsRepository = orderGoodsRepository;
        _linkedMallSubOrderAfterSaleManager = linkedMallSubOrderAfterSaleManager;
        _linkedMallSubOrderAfterSaleRepository = linkedMallSubOrderAfterSaleRepository;
        _logisticsRepository = logisticsRepository;
        _linkedMallProcureGoodsRepository = linkedMallProcureGoodsRepository;
    }

    /// <summary>
    /// 获取子地域信息
    /// </summary>
    /// <param name="code">获取子地域信息父code</param>
    /// <returns>子地域信息</returns>
    [UnitOfWork]
    [RemoteService(false)]
    public async Task<object> QueryChildDivisionCodeByIdAsync(string code)
    {
        // The code is sent as the parent division, so the mall answers with its direct children;
        // the raw SDK result is returned untouched, and errors are not caught here.
        QueryChildDivisionCodeByIdRequest queryChildDivisionCodeByIdRequest = new QueryChildDivisionCodeByIdRequest
        {
            TenantId = this.DistributorId,
            DistributorId = DistributorId,
            DivisionCode = code,
        };

        var result = await LinkedMall.Create(_logger).QueryChildDivisionCodeByIdAsync(queryChildDivisionCodeByIdRequest).ConfigureAwait(false);

        return result;
    }

    /// <summary>
    /// 分销采购订单渲染
    /// </summary>
    /// <param name="input">分销采购订单渲染请求参数</param>
    /// <returns>返回分销采购订单渲染结果</returns>
    [UnitOfWork]
    [RemoteService(false)]
    public async Task<string> RenderDistributionOrderAsync(CreateDistributionOrderRequestDto input)
    {
        // Empty string means "do not proceed", whether the address failed to match, an item is
        // unsellable, a price differs or an exception was logged; only a full pass sets "ok".
        string response = string.Empty;
        try
        {
            this._logger.LogInformation($"-----App：{nameof(RenderDistributionOrderAsync)}，分销采购订单渲染，Input：{JsonConvert.SerializeObject(input)}！");
            // The mall needs a division code, not names, so the buyer's address is matched first;
            // no match ends the check without calling the mall.
            var divisionCode = await CheckUserAddresses(input.ProvinceName, input.CityName, input.CountyName).ConfigureAwait(false);
            if (string.IsNullOrEmpty(divisionCode))
            {
                return response;
            }

            // One request item per input SKU, all under the configured distribution mall; the SKU
            // id is sent as text.
            List<RenderDistributionOrderRequest.RenderDistributionOrderRequestItemInfoLists> items = new List<RenderDistributionOrderRequest.RenderDistributionOrderRequestItemInfoLists>();
            foreach (var item in input.GoodSkuInfo)
            {
                items.Add(new RenderDistributionOrderRequest.RenderDistributionOrderRequestItemInfoLists
                {
                    DistributionMallId = DistributionMallId,
                    LmItemId = item.LMItemId,
                    SkuId = item.LMSkuId.ToString(),
                    Quantity = item.SkuCount,
                });
            }

            // The same matched code fills both the division and town division fields of the
            // address, which travels as a JSON string.
            DeliveryAddress deliveryAddress = new DeliveryAddress
            {
                divisionCode = divisionCode,
                townDivisionCode = divisionCode,
                fullName = input.UserName,
                mobile = input.Mobile,
                addressDetail = input.Address
            };

            // The buyer here is the signed-in user, unlike the order creation call, which takes
            // the user id from the input.
            RenderDistributionOrderRequest request = new RenderDistributionOrderRequest
            {
                TenantId = this.DistributorId,
                DistributorId = this.DistributorId,
                DistributionSupplierId = this.ChannelSupplierId,
                DeliveryAddress = JsonConvert.SerializeObject(deliveryAddress),
                BuyerId = base.CurrentUser.Id.Value.ToString(),
                ItemInfoLists = items
            };
            var result = await LinkedMall.Create(_logger).RenderDistributionOrderAsync(request).ConfigureAwait(false);
            // Any unsellable entry fails the whole check, even when other items render.
            if (result.UnsellableRenderOrderInfos != null && result.UnsellableRenderOrderInfos.Any())
            {
                return response;
            }

            // When the mall returns no rendered orders at all, no price is compared and the result
            // is "ok".
            if (result.RenderOrderInfos != null && result.RenderOrderInfos.Any())
            {
                foreach (var OrderInfos in result.RenderOrderInfos)
                {
                    // Rendered orders with no items are skipped rather than treated as a mismatch.
                    if (!OrderInfos.ItemInfos.Any())
                    {
                        continue;
                    }
                    foreach (var item in OrderInfos.ItemInfos)
                    {
                        // Each rendered item must map back to an input SKU by both item id and SKU
                        // id; an item the caller did not send fails the check.
                        var goodsSku = input.GoodSkuInfo.FirstOrDefault(x => x.LMItemId == item.ItemId && x.LMSkuId == item.SkuId);
                        if (goodsSku != null)
                        {
                            // The mall price is in cents and is turned into yuan for comparison: a
                            // price of 1999 becomes 19.99, and a cost price of 19.90 would then
                            // fail the check.
                            if (goodsSku.CostPrice != Math.Round((decimal)item.Price.Value / 100, 2))
                            {
                                return response;
                            }
                        }
                        else
                        {
                            return response;
                        }
                    }
                }
            }

            // Reached only when the address matched, nothing was unsellable and every rendered
            // price equalled the caller's cost price.
            response = "ok";
        }
        catch (Exception e)
        {
            this._logger.LogError(e, $"分销采购订单渲染异常！");
        }
        return response;
    }

    /// <summary>
    /// 查询子地域信息
    /// </summary>
    /// <param name="code">父地域CODE</param>
    /// <returns>子地域列表</returns>
    private async Task<List<QueryChildDivisionCodeByIdResponseBody.QueryChildDivisionCodeByIdResponseBodyModel.QueryChildDivisionCodeByIdResponseBodyModelDivisionList>> QueryChildDivisionListAsync(string code)
    {
        // Starts as an empty list so a failed lookup reads as "no children" to the address matcher
        // instead of throwing.
        List<QueryChildDivisionCodeByIdResponseBody.QueryChildDivisionCodeByIdResponseBodyModel.QueryChildDivisionCodeByIdResponseBodyModelDivisionList> response = new List<QueryChildDivisionCodeByIdResponseBody.QueryChildDivisionCodeByIdResponseBodyModel.QueryChildDivisionCodeByIdResponseBodyModelDivisionList>();
        try
        {
            QueryChildDivisionCodeByIdRequest queryChildDivisionCodeByIdRequest = new QueryChildDivisionCodeByIdRequest
            {
                TenantId = this.DistributorId,
                DistributorId = DistributorId,
                DivisionCode = code,
            };

            var result = await LinkedMall.Create(_logger).QueryChildDivisionCodeByIdAsync(queryChildDivisionCodeByIdRequest).ConfigureAwait(false);

            // A response without a model throws here and is logged, leaving the empty list.
            response = result.Model.DivisionList;
        }
        catch (Exception e)
        {
            this._logger.LogError(e, $"查询地址接口异常！");
        }
        return response;
    }

    /// <summary>
    /// 获取用户归属地CODE
    /// </summary>
    /// <param name="ProvinceName">省名称</param>
    /// <param name="CityName">市名称</param>
    /// <param name="CountyName">区县名称</param>
    /// <returns>用户归属地CODE</returns>
    private async Task<string> CheckUserAddresses(string ProvinceName, string CityName, string CountyName)
    {
        // Returns the matched county-level code, or an empty string when any level fails to match
        // or a lookup throws.
        string response = string.Empty;
        try
        {
            string divisionCode = string.Empty;
            // The children of code "1" are searched by province name; each following level is
            // fetched with the code of the entry matched above it.
            var provinceList = await QueryChildDivisionListAsync("1").ConfigureAwait(false);
            if (provinceList.Any())
            {
                // Replace drops every occurrence of the character, so "北京市" becomes "北京"; matching
                // is by Contains and takes the first entry in the mall's list order.
                string provinceName = ProvinceName.Replace("市", "");
                var province = provinceList.FirstOrDefault(x => x.DivisionName.Contains(provinceName));
                if (province != null)
                {
                    var cityList = await QueryChildDivisionListAsync(province.DivisionCode.ToString()).ConfigureAwait(false);
                    if (cityList.Any())
                    {
                        // With exactly one child under the province, that child is used without
                        // looking at the city name; with several, the city name picks one.
                        if (cityList.Count == 1)
                        {
                            // The county name loses its district and county characters before
                            // matching, so "朝阳区" is searched as "朝阳"; a name that reduces to empty
                            // matches the first county.
                            var countyList = await QueryChildDivisionListAsync(cityList.FirstOrDefault().DivisionCode.ToString()).ConfigureAwait(false);
                            if (countyList.Any())
                            {
                                string countyName = CountyName.Replace("区", "").Replace("县", "");
                                var county = countyList.FirstOrDefault(x => x.DivisionName.Contains(countyName));
                                if (county != null)
                                    divisionCode = county.DivisionCode.ToString();
                            }
                        }
                        else
                        {
                            // Same first-match rule as the province: a city name contained in
                            // several entries resolves to the earliest one.
                            string cityName = CityName.Replace("市", "");
                            var city = cityList.FirstOrDefault(x => x.DivisionName.Contains(cityName));
                            if (city != null)
                            {
                                var countyList = await QueryChildDivisionListAsync(city.DivisionCode.ToString()).ConfigureAwait(false);
                                if (countyList.Any())
                                {
                                    string countyName = CountyName.Replace("区", "").Replace("县", "");
                                    var county = countyList.FirstOrDefault(x => x.DivisionName.Contains(countyName));
                                    if (county != null)
                                        divisionCode = county.DivisionCode.ToString();
                                }
                            }
                        }
                    }
                }
            }
            // A province or city match with no county match still yields an empty code, so partial
            // matches never reach the caller.
            if (divisionCode.IsNullOrEmpty())
            {
                return response;
            }
            response = divisionCode;
        }
        catch (Exception e)
        {
            this._logger.LogError(e, $"匹配用户地址异常！");
        }
        return response;
    }

    /// <summary>
    /// 分销采购订单创建请求
    /// </summary>
    /// <param name="input">分销采购订单创建请求参数</param>
    /// <returns>返回分销采购订单创建请求结果</returns>
    [UnitOfWork]
    [RemoteService(false)]
    [AllowAnonymous]
    public async Task<string> ApplyCreateDistributionOrderAsync(CreateDistributionOrderRequestDto input)
    {
        string response = string.Empty;
        try
        {
            this._logger.LogInformation($"-----App：{nameof(ApplyCreateDistributionOrderAsync)}，分销采购订单创建请求，Input：{JsonConvert.SerializeObject(input)}！");
            // Address matching and item building mirror the render check; an unmatched address
            // returns empty before any order is placed.
            var divisionCode = await CheckUserAddresses(input.ProvinceName, input.CityName, input.CountyName).ConfigureAwait(false);
            if (string.IsNullOrEmpty(divisionCode))
            {
                return response;
            }

            List<ApplyCreateDistributionOrderRequest.ApplyCreateDistributionOrderRequestItemInfoLists> items = new List<ApplyCreateDistributionOrderRequest.ApplyCreateDistributionOrderRequestItemInfoLists>();
            foreach (var item in input.GoodSkuInfo)
            {
                items.Add(new ApplyCreateDistributionOrderRequest.ApplyCreateDistributionOrderRequestItemInfoLists
                {
                    DistributionMallId = DistributionMallId,
                    LmItemId = item.LMItemId,
                    SkuId = item.LMSkuId.ToString(),
                    Quantity = item.SkuCount,
                });
            }

            DeliveryAddress deliveryAddress = new DeliveryAddress
            {
                divisionCode = divisionCode,
                townDivisionCode = divisionCode,
                fullName = input.UserName,
                mobile = input.Mobile,
                addressDetail = input.Address
            };

            // The local total order number goes out as the distributor's trade id, which ties the
            // mall's trade to the local order.
            ApplyCreateDistributionOrderRequest request = new ApplyCreateDistributionOrderRequest
            {
                TenantId = this.DistributorId,
                DistributorId = this.DistributorId,
                DistributionSupplierId = this.ChannelSupplierId,
                DistributionOutTradeId = input.TotalNo,
                DeliveryAddress = JsonConvert.SerializeObject(deliveryAddress),
                BuyerId = input.UserId.Value.ToString(),
                ItemInfoLists = items
            };
            // The mall's result is passed through unchanged. An exception before the mall answers, or an
            // unmatched address, gives an empty string.
            response = await LinkedMall.Create(_logger).ApplyCreateDistributionOrderAsync(request).ConfigureAwait(false);
            // The trade is kept once against the total order and its order, so that the mall's callbacks,
            // confirm receipt and cancel find it by trade id; the mall answers a repeated request with the same trade.
            if ((await _linkedMallProcureGoodsRepository.GetQueryableAsync().ConfigureAwait(false)).Any(x => x.DistributionTradeId == response))
            {
                return response;
            }
            // First throws when no total order has this number; the catch logs it and the trade id
            // already in the response is still returned, with nothing inserted.
            var totalOrder = (await _totalOrdersRepository.GetQueryableAsync().ConfigureAwait(false)).First(x => x.TotalNo == input.TotalNo);
            // When the total order has several orders, the trade is linked to the one with the
            // lowest number.
            var order = (await _ordersRepository.GetQueryableAsync().ConfigureAwait(false)).Where(x => x.TotalOrderId == totalOrder.Id).OrderBy(x => x.No).First();
            // The record carries site, channel, trade id and both order identities so that later
            // mall callbacks can be traced back to the local orders.
            var procureGoods = await _linkedMallProcureGoodsManager.CreateAsync(totalOrder.SiteCode, totalOrder.ChannelCode, response, totalOrder.Id, totalOrder.TotalNo, order.Id, order.No).ConfigureAwait(false);
            await _linkedMallProcureGoodsRepository.InsertAsync(procureGoods).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            this._logger.LogError(e, $"分销采购订单创建请求异常！");
        }
        return response;
    }

    /// <summary>
    /// 分销采购订单确认收货
    /// </summary>
    /// <param name="DistributionTradeId">分销订单ID</param>
    /// <returns>返回分销采购订单确认收货结果</returns>
    [UnitOfWork]
    [RemoteService(false)]
    public async Task<string> ConfirmDisburse4DistributionAsync(string DistributionTradeId)
    {
        // Empty unless the mall confirms receipt of the trade; both a false answer and an
        // exception leave it empty.
        string response = string.Empty;
        try
        {
            ConfirmDisburse4DistributionRequest request = new ConfirmDisburse4DistributionRequest
            {
                TenantId = this.DistributorId,
                DistributorId = this.DistributorId,
                DistributionTradeId = DistributionTradeId
            };
            var result = await LinkedMall.Create(_logger).ConfirmDisburse4Distribution(request).ConfigureAwait(false);
            if (!result)
            {
                return response;
            }
            response = "ok";
        }
        catch (Exception e)
        {
            this._logger.LogError(e, $"分销采购订单确认收货异常！");
        }
        return response;
    }

    /// <summary>
    /// 查询分销采购订单退款原因
    /// </summary>
    /// <param name="input">分销采购订单退款申请初始化请求参数</param>
    /// <returns>返回分销采购订单退款原因</returns>
    [UnitOfWork]
    [RemoteService(false)]
    public async Task<List<AfterSalesReasonResponseDto>> InitApplyRefund4DistributionAsync(InitApplyRefund4DistributionRequestDto input)
    {
        List<AfterSalesReasonResponseDto> response = new List<AfterSalesReasonResponseDto>();
        try
        {
            List<AfterSalesReasonResponseDto> result = new List<AfterSalesReasonResponseDto>();
            // Only two after-sale types are mapped; any other value keeps the refund-only claim
            // type.
            var bizClaimType = BizClaimType.Refund;
            switch (input.AfterSaleType)
            {
                case AfterSaleType.OnlyRefund:
                    bizClaimType = BizClaimType.Refund;
                    break;
                case AfterSaleType.ReturnOfGoodsThatNeedToBeFixed:
                    bizClaimType = BizClaimType.Return;
                    break;
            }
            // Unlisted goods statuses fall back to "not received".
            var subOrderGoodsStatus = SubOrderGoodsStatus.HaveNotReceive;
            switch (input.AfterSaleGoodsStatus)
            {
                case AfterSaleGoodsStatus.NotReceived:
                    subOrderGoodsStatus = SubOrderGoodsStatus.HaveNotReceive;
                    break;
                case AfterSaleGoodsStatus.Received:
                    subOrderGoodsStatus = SubOrderGoodsStatus.HaveReceive;
                    break;
                case AfterSaleGoodsStatus.InTransit:
                    subOrderGoodsStatus = SubOrderGoodsStatus.InTransit;
                    break;
            }
            InitApplyRefund4DistributionRequest request = new InitApplyRefund4DistributionRequest
            {
                TenantId = this.DistributorId,
                DistributorId = this.DistributorId,
                SubDistributionOrderId = input.SubDistributionOrderId,
                BizClaimType = (int)bizClaimType,
                GoodsStatus = (int)subOrderGoodsStatus
            };
            // The mall answers with the allowed refund reasons and the refund fee limits for this
            // sub order.
            var initApplyRefund = await LinkedMall.Create(_logger).InitApplyRefund4Distribution(request).ConfigureAwait(false);

            string reasonList = string.Empty;
            if (initApplyRefund.RefundReasonList.Any())
            {
                foreach (var item in initApplyRefund.RefundReasonList)
                {
                    // Reason ids come back as text and are parsed to long; a non-numeric id or a
                    // missing required flag throws, and the method then returns an empty list.
                    result.Add(new AfterSalesReasonResponseDto
                    {
                        ReasonTextId = long.Parse(item.ReasonTextId),
                        Reason = item.ReasonTips,
                        ProofRequired = item.ProofRequired.Value,
                        RefundDescRequired = item.RefundDescRequired.Value
                    });
                }
                reasonList = JsonConvert.SerializeObject(result);
            }

            // Fees are in cents and stored in yuan: a maximum of 1050 becomes 10.50, and an absent
            // value becomes 0.
            decimal minRefundFee = initApplyRefund.MaxRefundFeeData.MinRefundFee.HasValue ? Math.Round((decimal)initApplyRefund.MaxRefundFeeData.MinRefundFee.Value / 100, 2) : 0;
            decimal maxRefundFee = initApplyRefund.MaxRefundFeeData.MaxRefundFee.HasValue ? Math.Round((decimal)initApplyRefund.MaxRefundFeeData.MaxRefundFee.Value / 100, 2) : 0;

            // One after-sale record exists per sub and main order pair; it is created on the first
            // init and refreshed on each later one.
            var shopLinkedMallSubOrderAfterSale = (await _linkedMallSubOrderAfterSaleRepository.GetQueryableAsync().ConfigureAwait(false)).FirstOrDefault(x => x.SubDistributionOrderId == input.SubDistributionOrderId
                                                                  && x.MainDistributionOrderId == input.MainDistributionOrderId);
            if (shopLinkedMallSubOrderAfterSale == null)
            {
                // The serialized reason list is stored so that ApplyRefund4DistributionAsync can
                // check the chosen reason and its required message and proof.
                shopLinkedMallSubOrderAfterSale = await _linkedMallSubOrderAfterSaleManager.CreateAsync(input.SiteCode, input.ChannelCode, input.MainDistributionOrderId, input.SubDistributionOrderId, bizClaimType, subOrderGoodsStatus,
                    initApplyRefund.MainOrderRefund, minRefundFee, maxRefundFee, reasonList).ConfigureAwait(false);
                await this._linkedMallSubOrderAfterSaleRepository.InsertAsync(shopLinkedMallSubOrderAfterSale).ConfigureAwait(false);
            }
            else
            {
                await this._linkedMallSubOrderAfterSaleManager.UpdateInitApplyRefund(shopLinkedMallSubOrderAfterSale, bizClaimType, subOrderGoodsStatus, initApplyRefund.MainOrderRefund, minRefundFee, maxRefundFee, reasonList).ConfigureAwait(false);
                await this._linkedMallSubOrderAfterSaleRepository.UpdateAsync(shopLinkedMallSubOrderAfterSale).ConfigureAwait(false);
            }

            // The reasons are returned only after the record is saved; any failure before this
            // returns an empty list even if reasons were built.
            response = result;
        }
        catch (Exception e)
        {
            this._logger.LogError(e, $"分销采购订单退款申请初始化异常！");
        }
        return response;
    }

    /// <summary>
    /// 申请分销采购订单退款
    /// </summary>
    /// <param name="input">申请分销采购订单退款请求参数</param>
    /// <returns>返回申请分销采购订单退款结果</returns>
    [UnitOfWork]
    [RemoteService(false)]
    public async Task<string> ApplyRefund4DistributionAsync(ApplyRefund4DistributionRequestDto input)
    {
        string response = string.Empty;
        try
        {
            // Applying needs the record written by InitApplyRefund4DistributionAsync; without it,
            // nothing is sent.
            var shopLinkedMallSubOrderAfterSale = (await _linkedMallSubOrderAfterSaleRepository.GetQueryableAsync().ConfigureAwait(false)).FirstOrDefault(x => x.SubDistributionOrderId == input.SubDistributionOrderId
                                                      && x.MainDistributionOrderId == input.MainDistributionOrderId);
            if (shopLinkedMallSubOrderAfterSale == null)
            {
                return response;
            }
            // The reasons checked are the ones stored at init, not a fresh list from the mall;
            // when init stored none, this call ends with an empty result.
            var reasonList = JsonConvert.DeserializeObject<List<AfterSalesReasonResponseDto>>(shopLinkedMallSubOrderAfterSale?.ReasonList);
            if (!reasonList.Any())
            {
                return response;
            }

            // The chosen reason must be one the mall offered for this sub order.
            var reason = reasonList.FirstOrDefault(x => x.ReasonTextId == input.ReasonTextId);
            if (reason == null)
            {
                return response;
            }

            // A reason that needs a description rejects an empty message, and one that needs proof
            // rejects a missing or empty image list.
            if (reason.RefundDescRequired && input.Message.IsNullOrEmpty())
            {
                return response;
            }
            if (reason.ProofRequired && (input.Images.IsNullOrEmpty() || !input.Images.Any()))
            {
                return response;
            }

            // Same type and status mapping as the init step, with the same fallbacks for unlisted
            // values.
            var bizClaimType = BizClaimType.Refund;
            switch (input.AfterSaleType)
            {
                case AfterSaleType.OnlyRefund:
                    bizClaimType = BizClaimType.Refund;
                    break;
                case AfterSaleType.ReturnOfGoodsThatNeedToBeFixed:
                    bizClaimType = BizClaimType.Return;
                    break;
            }
            var subOrderGoodsStatus = SubOrderGoodsStatus.HaveNotReceive;
            switch (input.AfterSaleGoodsStatus)
            {
                case AfterSaleGoodsStatus.NotReceived:
                    subOrderGoodsStatus = SubOrderGoodsStatus.HaveNotReceive;
                    break;
                case AfterSaleGoodsStatus.Received:
                    subOrderGoodsStatus = SubOrderGoodsStatus.HaveReceive;
                    break;
                case AfterSaleGoodsStatus.InTransit:
                    subOrderGoodsStatus = SubOrderGoodsStatus.InTransit;
                    break;
            }
            // The fee sent is cost price × count in cents, with any fraction of a cent truncated
            // by the long cast: 12.50 × 2 × 100 gives 2500, 12.345 × 1 × 100 gives 1234.
            ApplyRefund4DistributionRequest request = new ApplyRefund4DistributionRequest
            {
                TenantId = this.DistributorId,
                DistributorId = this.DistributorId,
                SubDistributionOrderId = input.SubDistributionOrderId,
                BizClaimType = (int)bizClaimType,
                ApplyRefundFee = (long)(input.CostPrice * input.SkuCount * 100),
                ApplyRefundCount = input.SkuCount,
                ApplyReasonTextId = input.ReasonTextId,
                GoodsStatus = (int)subOrderGoodsStatus
            };
            // The message and pictures are attached only when given, so the request leaves those
            // fields unset otherwise.
            if (!input.Message.IsNullOrEmpty())
            {
                request.LeaveMessage = input.Message;
            }
            // This list is stored on the record even when no images were sent, in which case it
            // serializes as an empty JSON array.
            List<ApplyRefund4DistributionRequest.ApplyRefund4DistributionRequestLeavePictureLists> pictureList = new List<ApplyRefund4DistributionRequest.ApplyRefund4DistributionRequestLeavePictureLists>();
            if (!input.Images.IsNullOrEmpty() && input.Images.Any())
            {
                foreach (var item in input.Images)
                {
                    // Each picture carries the buyer's message as its description, or an empty
                    // string when there is none.
                    pictureList.Add(new ApplyRefund4DistributionRequest.ApplyRefund4DistributionRequestLeavePictureLists
                    {
                        Picture = item,
                        Desc = !input.Message.IsNullOrEmpty() ? input.Message : "",
                    });
                }
                request.LeavePictureLists = pictureList;
            }
            // The dispute id, status and type returned by the mall are stored so the cancel step
            // can find this record by dispute id.
            var applyRefund = await LinkedMall.Create(_logger).ApplyRefund4Distribution(request).ConfigureAwait(false);
            // The amount stored is rounded to two decimals with the default to-even rule, so
            // 12.345 is kept as 12.34, matching the 1234 cents sent above.
            await _linkedMallSubOrderAfterSaleManager.UpdateApplyRefund(shopLinkedMallSubOrderAfterSale, Math.Round(input.CostPrice * input.SkuCount, 2), input.SkuCount, input.ReasonTextId,
                    input.Message, JsonConvert.SerializeObject(pictureList), applyRefund.DisputeStatus, applyRefund.DisputeType,
                    applyRefund.DisputeId, input.AfterSaleOrderId).ConfigureAwait(false);

            await this._linkedMallSubOrderAfterSaleRepository.UpdateAsync(shopLinkedMallSubOrderAfterSale).ConfigureAwait(false);
            response = "ok";
        }
        catch (Exception e)
        {
            this._logger.LogError(e, $"分销采购订单退款申请异常！");
        }
        return response;
    }

    /// <summary>
    /// 取消申请分销采购订单退款
    /// </summary>
    /// <param name="input">取消申请分销采购订单退款请求参数</param>
    /// <returns>返回取消申请分销采购订单退款结果</returns>
    [UnitOfWork]
    [RemoteService(false)]
    [AllowAnonymous]
    public async Task<string> CancelRefund4DistributionAsync(CancelRefund4DistributionRequestDto input)
    {
        string response = string.Empty;
        try
        {
            // The record must match the main order, the sub order and the dispute id, so only a
            // refund that was applied for can be cancelled.
            var shopLinkedMallSubOrderAfterSale = (await _linkedMallSubOrderAfterSaleRepository.GetQueryableAsync().ConfigureAwait(false)).FirstOrDefault(x => x.MainDistributionOrderId == input.MainDistributionOrderId
                                                                  && x.SubDistributionOrderId == input.SubDistributionOrderId
                                                                  && x.DisputeId == input.DisputeId);
            if (shopLinkedMallSubOrderAfterSale == null)
            {
                return response;
            }
            // The dispute id sent is the one stored on the record, which equals the input's after
            // the match above.
            var cancelRefund4Distribution = new CancelRefund4DistributionRequest
            {
                TenantId = this.DistributorId,
                DistributorId = this.DistributorId,
                SubDistributionOrderId = input.SubDistributionOrderId,
                DisputeId = shopLinkedMallSubOrderAfterSale.DisputeId
            };
            var cancelRefund = await LinkedMall.Create(_logger).CancelRefund4Distribution(cancelRefund4Distribution).ConfigureAwait(false);
            // Amount, count, reason, dispute id and after-sale order id are passed as null and the
            // message and pictures as empty, while the mall's new dispute status and type are
            // stored.
            await _linkedMallSubOrderAfterSaleManager.UpdateApplyRefund(shopLinkedMallSubOrderAfterSale, null, null, null, string.Empty, string.Empty, cancelRefund.DisputeStatus, cancelRefund.DisputeType, null, null).ConfigureAwait(false);
            await this._linkedMallSubOrderAfterSaleRepository.UpdateAsync(shopLinkedMallSubOrderAfterSale).ConfigureAwait(false);
            response = "ok";
        }
        catch (Exception e)
        {
            this._logger.LogError(e, $"取消分销采购订单退款申请异常！");
        }
        return response;
    }

    /// <summary>
    /// 提交分销采购订单退货物流信息
    /// </summary>
    /// <param name="input">提交分销采购订单退货物流信息请求参数</param>
    /// <returns>返回提交分销采购订单退货物流信息结果</returns>
    [UnitOfWork]
    [RemoteService(false)]
    public async Task<string> SubmitReturnGoodLogistics4DistributionAsync(SubmitReturnGoodLogistics4DistributionRequestDto input)
    {
        string response = string.Empty;
        try
        {
            // The return carrier is chosen by local logistics company id and sent by its code; an
            // unknown id returns empty without calling the mall.
            var logisticsModel = (await _logisticsRepository.GetQueryableAsync().ConfigureAwait(false)).FirstOrDefault(x => x.Id == input.LogisticsId);
            if (logisticsModel == null)
            {
                return response;
            }
            var request = new SubmitReturnGoodLogistics4DistributionRequest
            {
                TenantId = this.DistributorId,
                DistributorId = this.DistributorId,
                SubDistributionOrderId = input.SubDistributionOrderId,
                DisputeId = input.DisputeId,
                LogisticsNo = input.LogisticsNo,
                CpCode = logisticsModel.Code
            };
            // The mall's answer is not inspected; "ok" means only that the call did not throw.
            await LinkedMall.Create(_logger).SubmitReturnGoodLogistics4Distribution(request).ConfigureAwait(false);
            response = "ok";
        }
        catch (Exception e)
        {
            this._logger.LogError(e, $"提交分销采购订单退货物流信息异常！");
        }
        return response;
    }

    /// <summary>
    /// 查询分销采购订单列表
    /// </summary>
    /// <param name="input">查询分销采购订单列表请求参数</param>
    /// <returns>查询分销采购订单列表结果</returns>
    [UnitOfWork]
    [RemoteService(false)]
    public async Task<object> QueryOrderList4DistributionAsync(QueryOrderList4DistributionRequestDto input)
    {
        // At least a trade id or a non-empty order list is required, since one of them has to
        // narrow the query.
        if (input.DistributionTradeId.IsNullOrEmpty() && !input.OrderList.Any())
        {
            throw new ParameterValueErrorException(nameof(input.DistributionTradeId));
        }

        // The filter goes to the mall as a JSON string whose keys are these property names as
        // written.
        var filterOption = new
        {
            orderStatus = input.OrderStatus,
            logisticsStatus = input.LogisticsStatus,
            orderList = input.OrderList,
            distributionTradeId = input.DistributionTradeId,
        };
        // Page number and size pass straight through from the input.
        QueryOrderList4DistributionRequest request = new QueryOrderList4DistributionRequest
        {
            TenantId = this.DistributorId,
            DistributorId = this.DistributorId,
            PageNumber = input.PageIndex,
            PageSize = input.PageSize,
            FilterOption = JsonConvert.SerializeObject(filterOption),
        };

        // Unlike the other calls, nothing is caught here, so mall errors reach the caller and the
        // raw SDK result is returned.
        var result = await LinkedMall.Create(_logger).QueryOrderList4Distribution(request).ConfigureAwait(false);

        return result;
    }
}
