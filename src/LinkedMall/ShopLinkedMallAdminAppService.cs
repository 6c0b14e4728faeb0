/*
 * Connects the shop's goods, orders and after-sales records with the LinkedMall distribution
 * platform, using the Alibaba Cloud Linkedmall SDK and a LinkedMall helper class. The admin
 * queries read the category tree from Redis, fetch one item's detail with a new SDK client, or
 * page through bill details. The five anonymous callback handlers share most of one pattern: echo
 * the requestId, store the raw payload as a callback record, check the signature, switch to the
 * configured tenant, load local records, change them through domain managers, save them through
 * repositories, and answer SUCCESS, or FAIL only when an exception is caught. The creation
 * callback stores the main and sub orders that the status and logistics callbacks later look up. A
 * logistics change to signed then flows into the shop order, its combined total order and its
 * order goods through UpdateOrderStatus.
 */
using AlibabaCloud.SDK.Linkedmall20220531.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;
using QuaviNia.XTime.Caching.Extension;
using QuaviNia.XTime.Common.Helper;
using QuaviNia.XTime.Helper;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.Goods.Manager;
using QuaviNia.XTime.Shop.LinkedMall.Dto.Admin;
using QuaviNia.XTime.Shop.LinkedMall.Manager;
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Shop.Order.Manager;
using QuaviNia.XTime.Site.Site;
using GoodsSKU = QuaviNia.XTime.Shop.Goods.GoodsSKU;

namespace QuaviNia.XTime.Shop.LinkedMall
{
    /// <summary>
    /// This applies to every public method except the callback handlers, which check the platform signature.
    /// </summary>
    [Authorize]
    public class ShopLinkedMallAdminAppService :
      ApplicationService,
      IShopLinkedMallAdminAppService
    {
        /// <summary>
        /// Log sink for every handler; failures in the callbacks are logged and turned into
        /// response codes rather than thrown, so this log is where a failed sync can be traced.
        /// </summary>
        private readonly ILogger<ShopLinkedMallAdminAppService> _logger;
        private readonly IChannelsRepository _channelRepository;
        private readonly ISitesRepository _sitesRepository;
        private readonly IGoodsRepository _goodsRepository;
        private readonly ILinkedMallGoodsRepository _linkedMallGoodsRepository;
        /// <summary>
        /// Used only by GetMallCategoryListAsync, which reads the category tree from Redis; no code
        /// in this class writes that cache entry.
        /// </summary>
        private readonly IRedisDistributedExtension _distributedCacheExtension;
        /// <summary>
        /// The procure-goods records link one platform distribution trade to one shop order. They
        /// carry the site, channel, total order and order identifiers that the creation callback
        /// copies onto every main and sub order it builds.
        /// </summary>
        private readonly LinkedMallProcureGoodsManager _linkedMallProcureGoodsManager;
        private readonly ILinkedMallProcureGoodsRepository _linkedMallProcureGoodsRepository;
        private readonly LinkedMallMainOrderManager _linkedMallMainOrderManager;
        private readonly ILinkedMallMainOrderRepository _linkedMallMainOrderRepository;
        private readonly LinkedMallSubOrderManager _linkedMallSubOrderManager;
        private readonly ILinkedMallSubOrderRepository _linkedMallSubOrderRepository;
        /// <summary>
        /// Each callback handler creates one record through this manager and inserts it through the
        /// repository below, holding the full serialized payload and the callback type.
        /// </summary>
        private readonly LinkedMallCallBackRecordsManager _linkedMallCallBackRecordsManager;
        private readonly ILinkedMallCallBackRecordsRepository _linkedMallCallBackRecordsRepository;
        private readonly LinkedMallLogisticsManager _linkedMallLogisticsManager;
        private readonly ILinkedMallLogisticsRepository _linkedMallLogisticsRepository;
        private readonly IOrderLogisticsRepository _orderLogisticsRepository;
        private readonly OrderLogisticsManager _orderLogisticsManager;
        private readonly ITotalOrdersRepository _totalOrdersRepository;
        private readonly IOrdersRepository _ordersRepository;
        private readonly TotalOrderManager _totalOrderManager;
        private readonly IOrderGoodsRepository _orderGoodsRepository;
        private readonly IGoodsSkuRepository _goodsSkuRepository;
        private readonly LinkedMallSubOrderAfterSaleManager _linkedMallSubOrderAfterSaleManager;
        private readonly ILinkedMallSubOrderAfterSaleRepository _linkedMallSubOrderAfterSaleRepository;
        /// <summary>
        /// Another application service used for two things: starting an after-sale when a procure
        /// trade closes, and moving an after-sale to a new status when a refund notice arrives.
        /// </summary>
        private readonly ShopAfterSalesOrdersAdminAppService _shopAfterSalesOrdersAdminAppService;
        private readonly GoodsSKUManager _goodsSkuManager;
        private readonly GoodsManager _goodsManager;
        private readonly GoodsInfoManager _goodsInfoManager;
        private readonly IGoodsInfoRepository _goodsInfoRepository;
        /// <summary>
        /// The callback handlers switch this to TenantId before they query, so the repositories'
        /// tenant filters apply to the configured tenant. The IDisposable returned by Change is
        /// never disposed, so the switch lasts for the rest of the call.
        /// </summary>
        private readonly ICurrentTenant _currentTenant;
        /// <summary>
        /// Read from configuration each time the service is constructed. It is sent as both
        /// TenantId and DistributorId in every SDK request built here.
        /// </summary>
        private readonly string DistributorId = ConfigHelper.Configuration["LinkedMallConfig:DistributorId"];
        /// <summary>
        /// The configured mall id, sent with item-detail and bill requests and written into every
        /// callback record regardless of the payload.
        /// </summary>
        private readonly string DistributionMallId = ConfigHelper.Configuration["LinkedMallConfig:DistributionMallId"];
        private readonly string ChannelSupplierId = ConfigHelper.Configuration["LinkedMallConfig:ChannelSupplierId"];
        /// <summary>
        /// Guid.Parse throws when this setting is missing or is not a GUID, so construction of the
        /// whole service fails rather than any single callback.
        /// </summary>
        private readonly Guid TenantId = Guid.Parse(ConfigHelper.Configuration["LinkedMallConfig:TenantId"]);

        /// <summary>
        /// Every dependency is supplied by the dependency injection container; the constructor only
        /// stores each one and does no other work.
        /// </summary>
        public ShopLinkedMallAdminAppService(
          ILogger<ShopLinkedMallAdminAppService> logger,
          IChannelsRepository channelRepository,
          ISitesRepository sitesRepository,
          IGoodsRepository goodsRepository,
          ILinkedMallGoodsRepository linkedMallGoodsRepository,
          IRedisDistributedExtension distributedCacheExtension,
          LinkedMallProcureGoodsManager linkedMallProcureGoodsManager,
          ILinkedMallProcureGoodsRepository linkedMallProcureGoodsRepository,
          LinkedMallMainOrderManager linkedMallMainOrderManager,
          ILinkedMallMainOrderRepository linkedMallMainOrderRepository,
          LinkedMallSubOrderManager linkedMallSubOrderManager,
          ILinkedMallSubOrderRepository linkedMallSubOrderRepository,
          LinkedMallCallBackRecordsManager linkedMallCallBackRecordsManager,
          ILinkedMallCallBackRecordsRepository linkedMallCallBackRecordsRepository,
          LinkedMallLogisticsManager linkedMallLogisticsManager,
          ILinkedMallLogisticsRepository linkedMallLogisticsRepository,
          IOrderLogisticsRepository orderLogisticsRepository,
          OrderLogisticsManager orderLogisticsManager,
          ITotalOrdersRepository totalOrdersRepository,
          IOrdersRepository ordersRepository,
          TotalOrderManager totalOrderManager,
          IOrderGoodsRepository orderGoodsRepository,
          IGoodsSkuRepository goodsSkuRepository,
          LinkedMallSubOrderAfterSaleManager linkedMallSubOrderAfterSaleManager,
          ILinkedMallSubOrderAfterSaleRepository linkedMallSubOrderAfterSaleRepository,
          ShopAfterSalesOrdersAdminAppService shopAfterSalesOrdersAdminAppService,
          GoodsSKUManager goodsSkuManager,
          GoodsManager goodsManager,
          GoodsInfoManager goodsInfoManager,
          IGoodsInfoRepository goodsInfoRepository,
          ICurrentTenant currentTenant)
        {
            _logger = logger;
            _channelRepository = channelRepository;
            _sitesRepository = sitesRepository;
            _goodsRepository = goodsRepository;
            _linkedMallGoodsRepository = linkedMallGoodsRepository;
            _distributedCacheExtension = distributedCacheExtension;
            _linkedMallProcureGoodsManager = linkedMallProcureGoodsManager;
            _linkedMallProcureGoodsRepository = linkedMallProcureGoodsRepository;
            _linkedMallMainOrderManager = linkedMallMainOrderManager;
            _linkedMallMainOrderRepository = linkedMallMainOrderRepository;
            _linkedMallSubOrderManager = linkedMallSubOrderManager;
            _linkedMallSubOrderRepository = linkedMallSubOrderRepository;
            _linkedMallCallBackRecordsManager = linkedMallCallBackRecordsManager;
            _linkedMallCallBackRecordsRepository = linkedMallCallBackRecordsRepository;
            _linkedMallLogisticsManager = linkedMallLogisticsManager;
            _linkedMallLogisticsRepository = linkedMallLogisticsRepository;
            _orderLogisticsRepository = orderLogisticsRepository;
            _orderLogisticsManager = orderLogisticsManager;
            _totalOrdersRepository = totalOrdersRepository;
            _ordersRepository = ordersRepository;
            _totalOrderManager = totalOrderManager;
            _orderGoodsRepository = orderGoodsRepository;
            _goodsSkuRepository = goodsSkuRepository;
            _linkedMallSubOrderAfterSaleManager = linkedMallSubOrderAfterSaleManager;
            _linkedMallSubOrderAfterSaleRepository = linkedMallSubOrderAfterSaleRepository;
            _shopAfterSalesOrdersAdminAppService = shopAfterSalesOrdersAdminAppService;
            _goodsSkuManager = goodsSkuManager;
            _goodsManager = goodsManager;
            _goodsInfoManager = goodsInfoManager;
            _goodsInfoRepository = goodsInfoRepository;
            _currentTenant = currentTenant;
        }

        /// <summary>
        /// Splits a slash-separated id path into its parts, for example "10/20/30" becomes three
        /// strings; an input with no slash gives a one-element array.
        /// </summary>
        private string[] GetSplitList(string categoryIds) => categoryIds.Split('/');

        /// <summary>
        /// Returns null when the cache key is absent. Otherwise the cached JSON is deserialized
        /// into the nested category type at the end of this class, so children come back as a tree.
        /// </summary>
        public async Task<object?> GetMallCategoryListAsync()
        {
            string key = "LinkedMallGoogsCategoryKey";
            string? result = await _distributedCacheExtension.StringGetAsync(key);
            if (result == null)
            {
                return null;
            }
            // Deserializing into the subclass instead of the SDK model keeps the Childs lists that
            // the SDK model has no property for.
            var data = JsonConvert.DeserializeObject<List<QueryMallCategoryListResponseBodyModelWithChild>>(result);
            return data;
        }

        /// <summary>
        /// 分销商品详情
        /// </summary>
        /// <param name="lmItemId"></param>
        /// <returns></returns>
        public async Task<object?> GetMallGoodsDetailAsync(string lmItemId)
        {
            // A new SDK client is built for each call from the access settings in configuration;
            // no client is cached or shared between requests.
            var client = CreateClient();
            // DistributorId is passed for both the tenant and the distributor fields of the
            // request, the same pairing used by every other platform request in this class.
            QueryItemDetailWithDivisionRequest request = new QueryItemDetailWithDivisionRequest()
            {
                TenantId = DistributorId,
                DistributorId = DistributorId,
                DistributionMallId = DistributionMallId,
                LmItemId = lmItemId
            };
            var queryItemDetailWithDivisionResponse = await client.QueryItemDetailWithDivisionAsync(request);
            // Gives null for a non-200 HTTP status, for a body whose Success flag is missing, or
            // for a missing Model. A present Success flag is not checked for true here.
            if (queryItemDetailWithDivisionResponse?.StatusCode != 200 || queryItemDetailWithDivisionResponse.Body?.Success == null || queryItemDetailWithDivisionResponse.Body?.Model == null)
            {
                return null;
            }

            // Turns the platform category code into a display label; unknown or null codes fall
            // back to the physical-goods label, as GetCategory shows.
            var channelDetail = GetCategory(queryItemDetailWithDivisionResponse.Body.Model.LmItemCategory);

            // Only the first SKU's status is shown. With no SKUs the value is null and the ??
            // below substitutes 1 before the cast to ItemStatus.
            var status = queryItemDetailWithDivisionResponse.Body.Model.SkuModels?.FirstOrDefault()?.Status;

            // Anonymous result: the category label, the status enum's description text, the price
            // range string built by GetScope from every SKU's price in cents, and the raw platform
            // model.
            var data = new
            {
                channelDetail,
                status = EnumHelper.GetDescription<ItemStatus>((ItemStatus)(status ?? 1)),
                scope = GetScope(queryItemDetailWithDivisionResponse.Body.Model.SkuModels.Select(s => s.PriceCent).ToList()),
                detail = queryItemDetailWithDivisionResponse.Body.Model
            };

            return data;
        }

        /// <summary>
        /// Builds a price label from prices in cents: the lowest and highest are divided by 100.
        /// For [1990, 2990] this gives "19.9~29.9", and for [500, 500] it gives a single value. Min
        /// and Max on nullable longs skip nulls; when the list is empty or every price is null they
        /// return null and .Value throws InvalidOperationException.
        /// </summary>
        private string GetScope(List<long?> priceList)
        {
            long? minValue = priceList.Min();
            long? maxValue = priceList.Max();

            decimal minDecimal = Math.Round(minValue.Value / (decimal)100, 2);
            decimal maxDecimal = Math.Round(maxValue.Value / (decimal)100, 2);

            // The comparison is on the cent values, so prices that differ only below one cent
            // still produce a range rather than a single number.
            string scope = minValue == maxValue ? minDecimal.ToString() : $"{minDecimal}~{maxDecimal}";
            return scope;
        }

        /// <summary>
        /// Maps the three known category codes to Chinese labels for physical goods, coupons and
        /// movie tickets. Any other code, including null, falls to the default branch and gets the
        /// physical-goods label.
        /// </summary>
        private string GetCategory(string? lmItemCategory)
        {
            string channelDetail = "";
            switch (lmItemCategory)
            {
                case "entity":
                    channelDetail = "实物商品";
                    break;
                case "aliComBenifit":
                    channelDetail = "猫超卡券";
                    break;
                case "movieTicket":
                    channelDetail = "电影票";
                    break;
                default:
                    channelDetail = "实物商品";
                    break;
            }

            return channelDetail;
        }

        /// <summary>
        /// Reads the access key id, secret and endpoint from the LinkedMall configuration section
        /// each time it is called; missing settings are passed on to the SDK as null.
        /// </summary>
        private AlibabaCloud.SDK.Linkedmall20220531.Client CreateClient()
        {
            AlibabaCloud.OpenApiClient.Models.Config config = new()
            {
                AccessKeyId = ConfigHelper.Configuration["LinkedMallConfig:AccessKeyId"],
                AccessKeySecret = ConfigHelper.Configuration["LinkedMallConfig:AccessKeySecret"],
                Endpoint = ConfigHelper.Configuration["LinkedMallConfig:Endpoint"]
            };
            return new AlibabaCloud.SDK.Linkedmall20220531.Client(config);
        }

        /// <summary>
        /// 分销采购订单创建消息通知接口
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [AllowAnonymous]
        public async Task<DistributionResponseDto> SyncDistributionStatusAsync(SyncDistributionStatusRequestDto input)
        {
            // Handles the platform's notice about a distribution trade's outcome. The response
            // always echoes requestId, and code is set on every path before returning. The call
            // runs in a unit of work, and because every exception is caught inside, the unit of
            // work still completes: anything saved before a failure is kept.
            var response = new DistributionResponseDto()
            {
                requestId = input.requestId
            };

            try
            {
                // The callback record is stored before the signature check, so every payload is
                // kept, including ones that fail verification. Fields this notice lacks are filled
                // with empty strings and an item id of 0.
                LinkedMallCallBackRecords shopLinkedMallCallBackRecords = await _linkedMallCallBackRecordsManager.CreateAsync(input.requestId, input.distributorId, DistributionMallId, string.Empty, 0, input.distributionTradeId, string.Empty, string.Empty, CallBackType.SyncDistributionStatus, JsonConvert.SerializeObject(input));
                await _linkedMallCallBackRecordsRepository.InsertAsync(shopLinkedMallCallBackRecords);

                // Serializing the DTO and reading it back as a dictionary gives a
                // field-name-to-value map built from the DTO's JSON property names, which is the
                // form the Verify helper takes.
                Dictionary<string, object> dic = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(JsonConvert.SerializeObject(input));
                // A failed check is logged and answered with SUCCESS without touching any order
                // data; only the callback record stored above remains.
                if (!QuaviNia.XTime.Shop.LinkedMall.Admin.LinkedMall.Verify(dic))
                {
                    _logger.LogError($"-----Admin：SyncDistributionStatusAsync，分销采购订单创建结果通知验签失败，RequestId：{input.requestId} ！");
                    response.code = "SUCCESS";
                    return response;
                }

                // Switched only after verification; the callback record above was therefore
                // inserted under whatever tenant the request arrived with.
                _currentTenant.Change(TenantId);

                // The procure record is found by the platform trade id alone. An unknown trade is
                // logged and answered with SUCCESS, with nothing changed.
                var shopLinkedMallProcureGoods = (await _linkedMallProcureGoodsRepository.GetQueryableAsync()).FirstOrDefault(x => x.DistributionTradeId == input.distributionTradeId);
                if (shopLinkedMallProcureGoods == null)
                {
                    _logger.LogError($"-----Admin：SyncDistributionStatusAsync，分销采购订单不存在，DistributionTradeId：{input.distributionTradeId}，DistributionOutTradeId:{input.distributionOutTradeId}！");
                    response.code = "SUCCESS";
                    return response;
                }

                // Blank status or blank reason fields leave the stored values as they were, so a
                // notice carrying only sub-order data changes neither.
                if (!input.distributionTradeStatus.IsNullOrEmpty())
                {
                    await _linkedMallProcureGoodsManager.UpdateDistributionTradeStatus(shopLinkedMallProcureGoods, input.distributionTradeStatus);
                    _logger.LogInformation($"-----Admin：SyncDistributionStatusAsync，修改分销采购订单交易状态，ShopLinkedMallProcureGoodsId：{shopLinkedMallProcureGoods.Id}，DistributionTradeStatus：{input.distributionTradeStatus}！");
                }

                if (!input.failReason.IsNullOrEmpty())
                {
                    await _linkedMallProcureGoodsManager.UpdateReason(shopLinkedMallProcureGoods, input.failReason);
                    _logger.LogInformation($"-----Admin：SyncDistributionStatusAsync，修改分销采购订单交易失败原因，ShopLinkedMallProcureGoodsId：{shopLinkedMallProcureGoods.Id}，FailReason：{input.failReason} ！");
                }

                //判断分销采购订单是否交易失败：交易失败发起售后并更新售后状态
                if (shopLinkedMallProcureGoods.DistributionTradeStatus == DistributionTradeStatus.NORMAL_CLOSE || shopLinkedMallProcureGoods.DistributionTradeStatus == DistributionTradeStatus.ABNORMAL_CLOSE)
                {
                    // Runs when the stored status, after the update above, is either close status.
                    // The after-sale service returns an empty or null string on failure; that is
                    // only logged, and the handler still goes on to save sub-orders and answer
                    // SUCCESS.
                    string distributionOrderAfterSales = await _shopAfterSalesOrdersAdminAppService.ShopDistributionOrderAfterSalesAsync(shopLinkedMallProcureGoods.OrderId);
                    if (string.IsNullOrEmpty(distributionOrderAfterSales))
                    {
                        _logger.LogError($"-----Admin：SyncDistributionStatusAsync，分销采购失败，系统发起售后异常，OrderId：{shopLinkedMallProcureGoods.OrderId}！");
                    }
                    else
                    {
                        _logger.LogInformation($"-----Admin：SyncDistributionStatusAsync，分销采购失败，系统发起售后成功，OrderId：{shopLinkedMallProcureGoods.OrderId}！");
                    }
                }

                //子单存在，保存分销子单数据
                if (!input.subDistributionOrderInfoList.IsNullOrEmpty())
                {
                    // subDistributionOrderInfoList arrives as a JSON string rather than an object,
                    // and is parsed a few lines below into main orders, each with its own
                    // sub-order list.
                    _logger.LogInformation($"-----Admin：SyncDistributionStatusAsync，开始添加分销子订单信息，DistributionTradeId：{input.distributionTradeId}！");

                    // Both queries are deferred. They run at the Any checks and the deletes
                    // further down, after every new entity has been built but before any of them
                    // are inserted, so they see only earlier rows.
                    IQueryable<LinkedMallMainOrder> shopLinkedMallMainOrders = (await _linkedMallMainOrderRepository.GetQueryableAsync()).Where(x => x.DistributionTradeId == input.distributionTradeId);
                    IQueryable<LinkedMallSubOrder> shopLinkedMallSubOrders = (await _linkedMallSubOrderRepository.GetQueryableAsync()).Where(x => x.DistributionTradeId == input.distributionTradeId);

                    List<MainDistributionOrderInfo>? orderInfo = JsonConvert.DeserializeObject<List<MainDistributionOrderInfo>?>(input.subDistributionOrderInfoList!);

                    // An empty list skips the whole replace step, so any earlier main and sub
                    // orders for this trade stay as they were.
                    if (orderInfo.Any())
                    {
                        _logger.LogInformation($"-----Admin：SyncDistributionStatusAsync，解析子单数据，DistributionTradeId：{input.distributionTradeId}！");

                        List<LinkedMallMainOrder> shopLinkedMallMainOrderList = new List<LinkedMallMainOrder>();
                        List<LinkedMallSubOrder> shopLinkedMallSubOrderList = new List<LinkedMallSubOrder>();
                        foreach (MainDistributionOrderInfo mainOrders in orderInfo)
                        {
                            // Each main order copies site, channel, total order and order
                            // identifiers from the procure record, which is how later callbacks
                            // get back from a platform order to the shop order.
                            LinkedMallMainOrder shopLinkedMallMainOrder = await _linkedMallMainOrderManager.CreateAsync(shopLinkedMallProcureGoods.SiteCode, shopLinkedMallProcureGoods.ChannelCode, input.distributionTradeId, mainOrders.mainDistributionOrderId, mainOrders.logisticsStatus, mainOrders.orderAmount, mainOrders.orderStatus, mainOrders.createDate, shopLinkedMallProcureGoods.TotalOrderId, shopLinkedMallProcureGoods.TotalNo, shopLinkedMallProcureGoods.OrderId, shopLinkedMallProcureGoods.No);
                            shopLinkedMallMainOrderList.Add(shopLinkedMallMainOrder);

                            // A main order with no sub-orders is still saved below; only the SKU
                            // mapping and sub-order creation are skipped.
                            if (mainOrders.subOrderList.Any())
                            {
                                // Maps each shop order-goods line to its platform SKU id through
                                // the shop SKU, so each platform sub-order can be tied to the line
                                // it fulfils. The map is rebuilt for every main order that has
                                // sub-orders.
                                List<(Guid shopOrderGoodsId, Guid SKUId, long lmSkuId)> goods = new List<(Guid shopOrderGoodsId, Guid SKUId, long lmSkuId)>();
                                IQueryable<OrderGoods> shopOrderGoods = (await _orderGoodsRepository.GetQueryableAsync()).Where(x => x.OrderId == shopLinkedMallProcureGoods.OrderId);
                                if (shopOrderGoods.Any())
                                {
                                    List<Guid> skuIds = shopOrderGoods.Select(x => x.SKUId).ToList();
                                    List<GoodsSKU> shopGoodsSku = await _goodsSkuRepository.GetListAsync(x => skuIds.Contains(x.Id));
                                    foreach (OrderGoods item in shopOrderGoods)
                                    {
                                        // A shop SKU that cannot be found is logged and left out
                                        // of the map; sub-orders for that SKU then get an empty
                                        // order-goods id below.
                                        var lmSkuId = shopGoodsSku.FirstOrDefault(x => x.Id == item.SKUId);
                                        if (lmSkuId != null)
                                        {
                                            goods.Add((item.Id, item.SKUId, lmSkuId.LMSkuId));
                                        }
                                        else
                                        {
                                            _logger.LogError($"-----Admin：SyncDistributionStatusAsync，未查询电商商品Sku对应的LM商品SkuId，电商商品SkuId：{item.SKUId}！");
                                        }
                                    }
                                }

                                foreach (SubDistributionOrderInfo subOrders in mainOrders.subOrderList)
                                {
                                    // Matched by comparing the platform SKU id as text, for
                                    // example 12345 matches "12345". With no match FirstOrDefault
                                    // returns the default tuple, so shopOrderGoodsId is
                                    // Guid.Empty.
                                    Guid shopOrderGoodsId = goods.FirstOrDefault(x => x.lmSkuId.ToString() == subOrders.skuId).shopOrderGoodsId;
                                    // Only the first price entry is used; a missing or empty price
                                    // list gives a null price to the manager.
                                    string? price = subOrders.itemPriceList?.FirstOrDefault()?.fundAmountMoney;
                                    LinkedMallSubOrder shopLinkedMallSubOrder = await _linkedMallSubOrderManager.CreateAsync(shopLinkedMallProcureGoods.SiteCode, shopLinkedMallProcureGoods.ChannelCode, input.distributionTradeId, mainOrders.mainDistributionOrderId, subOrders.subDistributionOrderId, subOrders.itemId, subOrders.itemPic, price, subOrders.itemTitle, subOrders.number, subOrders.skuId, subOrders.skuName, subOrders.orderStatus, subOrders.logisticsStatus, shopLinkedMallProcureGoods.TotalOrderId, shopLinkedMallProcureGoods.TotalNo, shopLinkedMallProcureGoods.OrderId, shopLinkedMallProcureGoods.No, shopOrderGoodsId);
                                    shopLinkedMallSubOrderList.Add(shopLinkedMallSubOrder);
                                }
                            }
                        }

                        // Existing rows for this trade are deleted before the new ones are
                        // inserted, so a repeated notice for the same trade replaces the main and
                        // sub orders instead of adding duplicates.
                        if (shopLinkedMallMainOrders.Any() || shopLinkedMallSubOrders.Any())
                        {
                            await _linkedMallMainOrderRepository.DeleteManyAsync(shopLinkedMallMainOrders);
                            await _linkedMallSubOrderRepository.DeleteManyAsync(shopLinkedMallSubOrders);
                        }

                        await _linkedMallMainOrderRepository.InsertManyAsync(shopLinkedMallMainOrderList);
                        await _linkedMallSubOrderRepository.InsertManyAsync(shopLinkedMallSubOrderList);

                        _logger.LogInformation($"-----Admin：SyncDistributionStatusAsync，保存子单数据，DistributionTradeId：{input.distributionTradeId}！");
                    }
                }

                // The procure record is saved last, carrying the status and reason changes made
                // above; the early returns all happen before any change to it.
                await _linkedMallProcureGoodsRepository.UpdateAsync(shopLinkedMallProcureGoods);
                response.code = "SUCCESS";
            }
            catch (Exception e)
            {
                // Any exception, including a failed JSON parse of the sub-order list, is logged
                // and answered with FAIL; changes already saved in this call are not undone here.
                _logger.LogError(e, "分销采购订单创建结果通知异常！");
                response.code = "FAIL";
            }
            return response;
        }

        /// <summary>
        /// 分销采购订单状态同步通知接口
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [AllowAnonymous]
        public async Task<DistributionResponseDto> SyncDistributionOrderInfoAsync(SyncDistributionOrderInfoRequestDto input)
        {
            // Handles status changes for a main order or one sub-order. As in the other callbacks,
            // the response echoes requestId and every path sets the code.
            var response = new DistributionResponseDto()
            {
                requestId = input.requestId
            };

            try
            {
                //创建回调记录
                LinkedMallCallBackRecords shopLinkedMallCallBackRecords = await _linkedMallCallBackRecordsManager.CreateAsync(input.requestId, input.distributorId, DistributionMallId, string.Empty, 0, string.Empty, input.mainDistributionOrderId, input.subDistributionOrderId, CallBackType.SyncDistributionOrderInfo, JsonConvert.SerializeObject(input));
                // Stored before verification, keyed by main and sub order ids instead of a trade
                // id, with an item id of 0.
                await _linkedMallCallBackRecordsRepository.InsertAsync(shopLinkedMallCallBackRecords);

                //验证签名
                Dictionary<string, object> dic = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(JsonConvert.SerializeObject(input));
                // Verification failure is answered with SUCCESS and changes nothing beyond the
                // callback record.
                if (!QuaviNia.XTime.Shop.LinkedMall.Admin.LinkedMall.Verify(dic))
                {
                    _logger.LogError($"-----Admin：SyncDistributionOrderInfoAsync，分销采购订单状态同步通知验签失败，RequestId：{input.requestId}！");
                    response.code = "SUCCESS";
                    return response;
                }

                // With an empty mainFlag the whole update block is skipped and SUCCESS is
                // returned, and the tenant is never switched for this call.
                if (!input.mainFlag.IsNullOrEmpty())
                {
                    //主单状态变更
                    _currentTenant.Change(TenantId);

                    // The main order must already exist, which means the creation callback for its
                    // trade has been handled first. Otherwise the notice is logged and answered
                    // with SUCCESS.
                    var shopLinkedMallMainOrders = await _linkedMallMainOrderRepository.FindAsync(x => x.MainDistributionOrderId == input.mainDistributionOrderId);
                    if (shopLinkedMallMainOrders == null)
                    {
                        _logger.LogError($"-----Admin：SyncDistributionOrderInfoAsync，分销采购订单状态同步未查询到主单信息，RequestId：{input.requestId}，MainDistributionOrderId：{input.mainDistributionOrderId}！");
                        response.code = "SUCCESS";
                        return response;
                    }

                    // Deferred query of every sub-order under this main order; it runs again at
                    // each Any, FirstOrDefault, Where and Count below.
                    var shopLinkedMallSubOrders = (await _linkedMallSubOrderRepository.GetQueryableAsync()).Where(x => x.MainDistributionOrderId == input.mainDistributionOrderId);
                    if (!shopLinkedMallSubOrders.Any())
                    {
                        _logger.LogError($"-----Admin：SyncDistributionOrderInfoAsync，分销采购订单状态同步未查询到子单信息，RequestId：{input.requestId}，MainDistributionOrderId：{input.mainDistributionOrderId}！");
                        response.code = "SUCCESS";
                        return response;
                    }

                    // Collects only the sub-orders actually changed so the batch update at the end
                    // saves just those.
                    List<LinkedMallSubOrder> newShopLinkedMallSubOrders = new List<LinkedMallSubOrder>();
                    //1-主单状态；0-子单状态
                    if (input.mainFlag == "1")
                    {
                        // A value of "1" sets the main order and every one of its sub-orders to
                        // the same status.
                        await _linkedMallMainOrderManager.UpdateOrderStatus(shopLinkedMallMainOrders, input.orderStatus);
                        foreach (LinkedMallSubOrder subOrder in shopLinkedMallSubOrders)
                        {
                            await _linkedMallSubOrderManager.UpdateOrderStatus(subOrder, input.orderStatus);
                            newShopLinkedMallSubOrders.Add(subOrder);
                        }
                        // Logs the main order's stored status after the manager has converted and
                        // applied the raw value.
                        _logger.LogInformation($"-----Admin：SyncDistributionOrderInfoAsync，修改分销采购订单状态，MainDistributionOrderId：{input.mainDistributionOrderId}，OrderStatus：{shopLinkedMallMainOrders.OrderStatus}！");
                    }
                    else
                    {
                        // Any other non-empty flag is treated as a sub-order change. An unknown
                        // sub-order id changes nothing, but the main order is still saved below.
                        var subOrder = shopLinkedMallSubOrders.FirstOrDefault(x => x.SubDistributionOrderId == input.subDistributionOrderId);
                        if (subOrder != null)
                        {
                            await _linkedMallSubOrderManager.UpdateOrderStatus(subOrder, input.orderStatus);
                            newShopLinkedMallSubOrders.Add(subOrder);
                            _logger.LogInformation($"-----Admin：SyncDistributionOrderInfoAsync，修改分销子单状态，SubDistributionOrderId：{input.subDistributionOrderId}，OrderStatus：{subOrder.OrderStatus}！");

                            //判断是否最后一个子单，如果是同时修改主单状态
                            var notUpdateSubOrder = shopLinkedMallSubOrders.Where(x => x.SubDistributionOrderId != input.subDistributionOrderId);
                            // LMOrderStatus converts the raw status text into the stored status,
                            // so both sides of the comparison are in the same form.
                            var notUpdateSubOrderStatus = notUpdateSubOrder.Where(x => x.OrderStatus == _linkedMallSubOrderManager.LMOrderStatus(input.orderStatus));
                            // When every other sub-order already has the new status, this one was
                            // the last to change, so the main order follows. For example, with
                            // three sub-orders where two already have the status, 2 equals 2. With
                            // a single sub-order both counts are 0, so the main order always
                            // follows.
                            if (notUpdateSubOrder.Count() == notUpdateSubOrderStatus.Count())
                            {
                                // Skips the main-order update when it already holds that status,
                                // so a repeated notice does not rewrite it.
                                if (shopLinkedMallMainOrders.OrderStatus != _linkedMallSubOrderManager.LMOrderStatus(input.orderStatus))
                                {
                                    await _linkedMallMainOrderManager.UpdateOrderStatus(shopLinkedMallMainOrders, input.orderStatus);
                                    _logger.LogInformation($"-----Admin：SyncDistributionOrderInfoAsync，修改分销主单状态，MainDistributionOrderId：{shopLinkedMallMainOrders.MainDistributionOrderId}，OrderStatus：{shopLinkedMallMainOrders.OrderStatus}！");
                                }
                            }
                        }
                    }

                    // The main order is saved on every path through this branch, even when only a
                    // sub-order or nothing changed.
                    await _linkedMallMainOrderRepository.UpdateAsync(shopLinkedMallMainOrders);
                    await _linkedMallSubOrderRepository.UpdateManyAsync(newShopLinkedMallSubOrders);
                }

                response.code = "SUCCESS";
            }
            catch (Exception e)
            {
                _logger.LogError(e, "分销采购订单状态同步通知异常！");
                response.code = "FAIL";
            }
            return response;
        }
        /// <summary>
        /// 分销采购订单物流通知接口
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [AllowAnonymous]
        public async Task<DistributionResponseDto> SyncDistributionLogisticsInfoAsync(SyncDistributionLogisticsInfoRequestDto input)
        {
            // Handles logistics notices for one sub-order: a status change, a tracking number, or
            // both, each processed independently.
            var response = new DistributionResponseDto()
            {
                requestId = input.requestId
            };

            try
            {
                //创建回调记录
                LinkedMallCallBackRecords shopLinkedMallCallBackRecords = await _linkedMallCallBackRecordsManager.CreateAsync(input.requestId, input.distributorId, DistributionMallId, string.Empty, 0, string.Empty, input.mainDistributionOrderId, input.subDistributionOrderId, CallBackType.SyncDistributionLogisticsInfo, JsonConvert.SerializeObject(input));
                // Stored before verification, with the main and sub order ids from the notice.
                await _linkedMallCallBackRecordsRepository.InsertAsync(shopLinkedMallCallBackRecords);

                //验证签名
                Dictionary<string, object> dic = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(JsonConvert.SerializeObject(input));
                // A failed check is answered with SUCCESS and leaves orders and logistics
                // untouched.
                if (!QuaviNia.XTime.Shop.LinkedMall.Admin.LinkedMall.Verify(dic))
                {
                    _logger.LogError($"-----Admin：SyncDistributionLogisticsInfoAsync，分销采购订单物流通知验签失败，RequestId：{input.requestId}！");
                    response.code = "SUCCESS";
                    return response;
                }

                // The lookups below depend on this switch to find records of the configured
                // tenant.
                _currentTenant.Change(TenantId);

                // Both the main order and the named sub-order must exist; a missing one is logged
                // and answered with SUCCESS without touching logistics.
                LinkedMallMainOrder? shopLinkedMallMainOrders = await _linkedMallMainOrderRepository.FindAsync(x => x.MainDistributionOrderId == input.mainDistributionOrderId);
                if (shopLinkedMallMainOrders == null)
                {
                    _logger.LogError($"-----Admin：SyncDistributionLogisticsInfoAsync，主分销订单不存在，RequestId：{input.requestId}，MainDistributionOrderId：{input.mainDistributionOrderId} ！");
                    response.code = "SUCCESS";
                    return response;
                }

                // Deferred query of all sub-orders under the main order, used both to find the
                // named sub-order and to compare its siblings.
                IQueryable<LinkedMallSubOrder> shopLinkedMallSubOrders = (await _linkedMallSubOrderRepository.GetQueryableAsync()).Where(x => x.MainDistributionOrderId == input.mainDistributionOrderId);
                LinkedMallSubOrder? subOrder = shopLinkedMallSubOrders.FirstOrDefault(x => x.SubDistributionOrderId == input.subDistributionOrderId);
                if (subOrder == null)
                {
                    _logger.LogError($"-----Admin：SyncDistributionLogisticsInfoAsync，RequestId：{input.requestId}，子分销订单不存在，SubDistributionOrderId：{input.subDistributionOrderId} ！");
                    response.code = "SUCCESS";
                    return response;
                }

                // The status is applied only when present and different from the stored value
                // after conversion by LogisticStatus, so a repeated notice with the same status
                // does nothing here.
                if (!input.logisticsStatus.IsNullOrEmpty() && subOrder.LogisticsStatus != _linkedMallSubOrderManager.LogisticStatus(input.logisticsStatus))
                {
                    await _linkedMallSubOrderManager.UpdateOrderLogisticsStatus(subOrder, input.logisticsStatus);
                    // Saved at once, before the sibling check below, which compares only the other
                    // sub-orders.
                    await _linkedMallSubOrderRepository.UpdateAsync(subOrder);
                    _logger.LogInformation($"-----Admin：SyncDistributionLogisticsInfoAsync，修改子单物流状态，ShopLinkedMallSubOrderId：{subOrder.Id}，LogisticsStatus：{input.logisticsStatus} ！");

                    var notUpdateSubOrder = shopLinkedMallSubOrders.Where(x => x.SubDistributionOrderId != input.subDistributionOrderId);
                    var notUpdateSubOrderLogisticsStatus = notUpdateSubOrder.Where(x => x.LogisticsStatus == _linkedMallSubOrderManager.LogisticStatus(input.logisticsStatus));
                    // Same rule as the order-status callback: when all other sub-orders already
                    // have the new logistics status, the main order takes it too. A main order
                    // with one sub-order always follows.
                    if (notUpdateSubOrder.Count() == notUpdateSubOrderLogisticsStatus.Count())
                    {
                        if (shopLinkedMallMainOrders.LogisticsStatus != _linkedMallSubOrderManager.LogisticStatus(input.logisticsStatus))
                        {
                            await _linkedMallMainOrderManager.UpdateOrderLogisticsStatus(shopLinkedMallMainOrders, input.logisticsStatus);
                            await _linkedMallMainOrderRepository.UpdateAsync(shopLinkedMallMainOrders);
                            _logger.LogInformation($"-----Admin：SyncDistributionLogisticsInfoAsync，修改主单物流状态，ShopLinkedMallMainOrderId：{shopLinkedMallMainOrders.Id}，LogisticsStatus：{input.logisticsStatus} ！");
                        }
                    }
                    //已签收修改电商订单发货信息
                    if (_linkedMallSubOrderManager.LogisticStatus(input.logisticsStatus) == LogisticsStatus.SIGNED)
                    {
                        // Runs only when this notice changed a sub-order to signed, so repeated
                        // signed notices do not call it again. UpdateOrderStatus catches its own
                        // errors, so a failure there still ends in SUCCESS.
                        await UpdateOrderStatus(shopLinkedMallMainOrders.OrderId);
                    }
                }

                // Tracking data is handled whether or not a status was sent or changed.
                if (!input.mailNo.IsNullOrEmpty())
                {
                    //企业购物流
                    LinkedMallLogistics? shopLinkedMallLogistics = (await _linkedMallLogisticsRepository.GetQueryableAsync()).FirstOrDefault(x => x.MainDistributionOrderId == input.mainDistributionOrderId && x.SubDistributionOrderId == input.subDistributionOrderId);
                    // A platform logistics record is created only once per main and sub order
                    // pair; a later notice with a different tracking number for the same pair
                    // neither adds nor changes one.
                    if (shopLinkedMallLogistics == null)
                    {
                        //物流记录
                        shopLinkedMallLogistics = await _linkedMallLogisticsManager.CreateAsync(shopLinkedMallMainOrders.SiteCode, shopLinkedMallMainOrders.ChannelCode, input.mainDistributionOrderId, input.subDistributionOrderId, input.mailNo, input.logisticsCompanyName, input.companyCode, input.modifiedTime);
                        await _linkedMallLogisticsRepository.InsertAsync(shopLinkedMallLogistics);
                        _logger.LogInformation($"-----Admin：SyncDistributionLogisticsInfoAsync，企业购订单物流发货添加记录，MainDistributionOrderId：{input.mainDistributionOrderId}，SubDistributionOrderId：{input.subDistributionOrderId}，MailNo：{input.mailNo} ，LogisticsName：{input.logisticsCompanyName}！");
                    }

                    //电商订单物流记录
                    OrderLogistics? shopOrderLogistics = (await _orderLogisticsRepository.GetQueryableAsync()).FirstOrDefault(x => x.OrderId == shopLinkedMallMainOrders.OrderId && x.LogisticsNo == input.mailNo);
                    // The shop's delivery record is keyed by shop order and tracking number, so
                    // several sub-orders shipped under one tracking number produce a single shop
                    // delivery record.
                    if (shopOrderLogistics == null)
                    {
                        shopOrderLogistics = await _orderLogisticsManager.CreateAsync(shopLinkedMallMainOrders.SiteCode, shopLinkedMallMainOrders.OrderId, shopLinkedMallMainOrders.No, Guid.Empty, input.logisticsCompanyName, input.companyCode, input.mailNo);
                        await _orderLogisticsRepository.InsertAsync(shopOrderLogistics);
                        _logger.LogInformation($"-----Admin：SyncDistributionLogisticsInfoAsync，企业购订单物流发货添加电商订单发货记录，OrderId：{shopLinkedMallMainOrders.OrderId}，MainDistributionOrderId：{input.mainDistributionOrderId}，SubDistributionOrderId：{input.subDistributionOrderId}，MailNo：{input.mailNo} ，LogisticsName：{input.logisticsCompanyName}！");
                    }
                }
                // Reached after either part ran, after neither ran, or after only one of them did.
                response.code = "SUCCESS";
            }
            catch (Exception e)
            {
                // Exceptions from either part are logged and answered with FAIL; records saved
                // earlier in the call stay saved.
                _logger.LogError(e, "分销采购订单物流通知异常！");
                response.code = "FAIL";
            }
            return response;
        }

        /// <summary>
        /// 修改订单发货状态
        /// </summary>
        /// <param name="OrderId"></param>
        /// <returns></returns>
        private async Task UpdateOrderStatus(Guid OrderId)
        {
            // Marks a shop order as delivered and awaiting review. All errors are caught and
            // logged here, so the calling logistics handler never sees them.
            try
            {
                var orderItem = await _ordersRepository.FindAsync(x => x.Id == OrderId);
                // A missing shop order is logged and the method returns without further changes.
                if (orderItem == null)
                {
                    _logger.LogError($"-----Admin：UpdateOrderStatus，电商订单不存在，OrderId：{OrderId}");
                    return;
                }

                //发货中
                if (orderItem.Status == OrderStatus.WAITING_RECEIVING || orderItem.Status == OrderStatus.ISSUED)
                {
                    //发货状态
                    await _totalOrderManager.UpdateShopOrderDeliveryStatus(orderItem, DeliveryStatus.DELIVERED);
                    // Uses local server time for the delivery time, as it does for the finish
                    // times below.
                    await _totalOrderManager.UpdateShopOrderDeliveryTime(orderItem, DateTime.Now);

                    // An empty TotalOrderId means the order is not part of a combined order, so
                    // only the order itself and its goods are updated.
                    if (orderItem.TotalOrderId != Guid.Empty)
                    {
                        // Loads the other orders under the same combined order, excluding this
                        // one, whose own status was just changed in memory.
                        var orderList = await _ordersRepository.GetListAsync(x => x.TotalOrderId == orderItem.TotalOrderId && x.Id != orderItem.Id);
                        if (orderList.Count > 0)
                        {
                            // The combined order is completed only when every sibling has a
                            // delivery status other than NON_DELIVERY. For example, with two
                            // siblings where one is still undelivered, 1 differs from 2 and the
                            // combined order is left as it is.
                            var deliveryOrderCount = orderList.Count(x => x.DeliveryStatus != DeliveryStatus.NON_DELIVERY);
                            if (orderList.Count == deliveryOrderCount)
                            {
                                TotalOrders? totalOrder = await _totalOrdersRepository.GetAsync(orderItem.TotalOrderId);
                                if (totalOrder != null)
                                {
                                    //发货状态
                                    await _totalOrderManager.UpdateShopTotalOrderDeliveryStatus(totalOrder, DeliveryStatus.DELIVERED);
                                    await _totalOrderManager.UpdateShopTotalOrderDeliveryTime(totalOrder, DateTime.Now);
                                    await _totalOrderManager.UpdateShopTotalOrderStatus(totalOrder, OrderStatus.WAITING_REVIEW);
                                    // Sets the finish time 14 days after now; a delivery handled
                                    // at noon on the 1st gives noon on the 15th.
                                    await _totalOrderManager.UpdateShopTotalOrderFinishTime(totalOrder, DateTime.Now.AddDays(14));
                                    await _totalOrdersRepository.UpdateAsync(totalOrder);
                                    _logger.LogInformation($"-----Admin：UpdateOrderStatus，企业购订单物流发货修改电商合单状态，TotalOrderId：{totalOrder.Id}！");
                                }
                            }
                        }
                        else
                        {
                            // With no siblings this order alone decides, so the combined order is
                            // marked delivered and awaiting review directly.
                            TotalOrders? totalOrder = await _totalOrdersRepository.GetAsync(orderItem.TotalOrderId);
                            if (totalOrder != null)
                            {
                                await _totalOrderManager.UpdateShopTotalOrderDeliveryStatus(totalOrder, DeliveryStatus.DELIVERED);
                                await _totalOrderManager.UpdateShopTotalOrderDeliveryTime(totalOrder, DateTime.Now);
                                await _totalOrderManager.UpdateShopTotalOrderStatus(totalOrder, OrderStatus.WAITING_REVIEW);
                                await _totalOrderManager.UpdateShopTotalOrderFinishTime(totalOrder, DateTime.Now.AddDays(14));
                                await _totalOrdersRepository.UpdateAsync(totalOrder);
                                _logger.LogInformation($"-----Admin：UpdateOrderStatus，企业购订单物流发货修改电商合单状态，TotalOrderId：{totalOrder.Id}！");
                            }
                        }
                    }

                    //订单状态
                    await _totalOrderManager.UpdateShopOrderStatus(orderItem, OrderStatus.WAITING_REVIEW);
                    // The order is saved only here, after the combined order, inside the branch
                    // for the two delivering statuses; orders in any other status are left
                    // untouched and nothing is logged.
                    await _ordersRepository.UpdateAsync(orderItem);
                    //商品订单状态
                    if (orderItem.Category == OrderCategory.GENERAL)
                    {
                        // Only general orders have their goods lines moved to awaiting review;
                        // other categories change the order alone.
                        List<OrderGoods> orderGoods = await _orderGoodsRepository.GetListAsync(x => x.OrderId == OrderId);
                        if (orderGoods.Any())
                        {
                            foreach (OrderGoods item in orderGoods)
                            {
                                await _totalOrderManager.UpdateShopOrderGoodsOrderStatus(item, OrderStatus.WAITING_REVIEW);
                            }

                            // Saved as one batch after every line is updated; with no lines
                            // nothing is saved and no log is written.
                            await _orderGoodsRepository.UpdateManyAsync(orderGoods);
                            _logger.LogInformation($"-----Admin：UpdateOrderStatus，企业购订单物流发货修改电商订单商品状态，OrderId：{OrderId}！");
                        }
                    }
                    _logger.LogInformation($"-----Admin：UpdateOrderStatus，企业购订单物流发货修改电商订单状态，OrderId：{OrderId}！");
                }

            }
            catch (Exception e)
            {
                // Swallowed after logging. Changes already saved in this call, such as the
                // combined order, are not undone.
                _logger.LogError(e, "修改电商订单发货状态异常！");
            }
        }

        /// <summary>
        /// 分销采购订单退款消息通知接口
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [AllowAnonymous]
        public async Task<DistributionResponseDto> SyncDistributionRefundInfoAsync(SyncDistributionRefundInfoRequestDto input)
        {
            // Handles refund notices: updates the stored after-sale record from the notice and
            // from a fresh platform query, then maps the platform dispute status onto the shop's
            // after-sale status.
            var response = new DistributionResponseDto()
            {
                requestId = input.requestId
            };

            try
            {
                //创建回调记录
                LinkedMallCallBackRecords shopLinkedMallCallBackRecords = await _linkedMallCallBackRecordsManager.CreateAsync(input.requestId, input.distributorId, DistributionMallId, string.Empty, 0, string.Empty, input.mainDistributionOrderId, input.subDistributionOrderId, CallBackType.SyncDistributionRefundInfo, JsonConvert.SerializeObject(input));
                // Stored before verification with main and sub order ids; the dispute id is kept
                // only inside the serialized payload.
                await _linkedMallCallBackRecordsRepository.InsertAsync(shopLinkedMallCallBackRecords);

                //验证签名
                Dictionary<string, object> dic = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(JsonConvert.SerializeObject(input));
                // A failed check is answered with SUCCESS and updates nothing.
                if (!QuaviNia.XTime.Shop.LinkedMall.Admin.LinkedMall.Verify(dic))
                {
                    _logger.LogError($"-----Admin：SyncDistributionRefundInfoAsync，分销采购订单退款消息通知验签失败，RequestId：{input.requestId}");
                    response.code = "SUCCESS";
                    return response;
                }

                _currentTenant.Change(TenantId);

                // The after-sale record must match main order id, sub-order id and dispute id
                // together; disputeId has to parse as a long. Only records that already exist are
                // updated, and this handler never creates one.
                var shopLinkedMallSubOrderAfterSale = (await _linkedMallSubOrderAfterSaleRepository.GetQueryableAsync()).FirstOrDefault(x => x.MainDistributionOrderId == input.mainDistributionOrderId && x.SubDistributionOrderId == input.subDistributionOrderId && x.DisputeId == long.Parse(input.disputeId));
                if (shopLinkedMallSubOrderAfterSale == null)
                {
                    _logger.LogError($"-----Admin：SyncDistributionRefundInfoAsync，售后记录不存在，RequestId：{input.requestId}，SubDistributionOrderId：{input.subDistributionOrderId}，DisputeId：{input.disputeId}");
                    response.code = "SUCCESS";
                    return response;
                }

                //修改售后信息
                await _linkedMallSubOrderAfterSaleManager.UpdateSyncDistributionRefundInfo(shopLinkedMallSubOrderAfterSale, input.payOrderId, input.gmtCreate, input.refundFee, input.previousRefundFee, input.goodsFee, input.postFee, input.messageType, input.refuseReasonId, input.refuseReasonText, input.returnGoodsLogistics);

                //查询退款申请详情接口
                QueryRefundApplicationDetail4DistributionRequest queryRefundApplicationDetail4Distribution = new QueryRefundApplicationDetail4DistributionRequest()
                {
                    TenantId = DistributorId,
                    DistributorId = DistributorId,
                    SubDistributionOrderId = shopLinkedMallSubOrderAfterSale.SubDistributionOrderId
                };
                // The refund detail is fetched again for the sub-order, and its fields are copied
                // onto the record after the notice's own fields, so values from this query are the
                // ones kept where both sources set the same field.
                var queryRefund = await QuaviNia.XTime.Shop.LinkedMall.Admin.LinkedMall.Create(_logger).QueryRefundApplicationDetail4Distribution(queryRefundApplicationDetail4Distribution);
                //修改售后信息
                await _linkedMallSubOrderAfterSaleManager.UpdateQueryRefund(shopLinkedMallSubOrderAfterSale, queryRefund.DisputeStatus, queryRefund.DisputeType, queryRefund.OrderLogisticsStatus, queryRefund.ReturnGoodLogisticsStatus, queryRefund.SellerRefuseReason, queryRefund.RefundFee, queryRefund.RealRefundFee, queryRefund.DisputeDesc, queryRefund.SellerAgreeMsg, queryRefund.SellerRefuseAgreementMessage, queryRefund.DisputeCreateTime, queryRefund.DisputeEndTime, queryRefund.RefunderAddress, queryRefund.RefunderName, queryRefund.RefunderTel, queryRefund.RefunderZipCode);
                // Saved before the shop status is changed, so the dispute data is stored even if
                // the status change below throws and the call answers FAIL.
                await _linkedMallSubOrderAfterSaleRepository.UpdateAsync(shopLinkedMallSubOrderAfterSale);
                _logger.LogInformation($"-----Admin：SyncDistributionRefundInfoAsync，修改分销采购订单退款申请，SubDistributionOrderId：{shopLinkedMallSubOrderAfterSale.SubDistributionOrderId}，DisputeId：{input.disputeId}，DisputeStatus：{shopLinkedMallSubOrderAfterSale.DisputeStatus}，BizClaimType：{shopLinkedMallSubOrderAfterSale.BizClaimType}");

                //修改电商售后状态
                if (shopLinkedMallSubOrderAfterSale.DisputeStatus != null)
                {
                    // Stays null for any status the switches below do not list, and then the shop
                    // after-sale is left unchanged.
                    AfterSaleStatusChangeRequestDto? afterSaleStatusRequest = null;

                    //退货退款
                    if (shopLinkedMallSubOrderAfterSale.BizClaimType == BizClaimType.HUABIAO_REFUND_RETURN)
                    {
                        // Return-and-refund disputes: a settled dispute moves the shop after-sale
                        // to waiting for refund, and a normally closed trade marks it invalid with
                        // the seller's refusal reason as the message.
                        switch (shopLinkedMallSubOrderAfterSale.DisputeStatus)
                        {
                            //已完成—方案达成
                            case DisputeStatus.SETTLED:
                                // A settled return-and-refund dispute waits for refund in the shop
                                // rather than being marked processed as in the refund-only branch.
                                afterSaleStatusRequest = new AfterSaleStatusChangeRequestDto { AfterSaleStatus = AfterSaleStatus.WAITING_REFUND };
                                break;
                            //售后成功—交易正常关闭
                            case DisputeStatus.TRADE_NORMAL_CLOSE:
                                afterSaleStatusRequest = new AfterSaleStatusChangeRequestDto { AfterSaleStatus = AfterSaleStatus.INVALID, Message = shopLinkedMallSubOrderAfterSale.SellerRefuseReason };
                                break;
                        }
                    }
                    //只退款
                    else
                    {
                        // Any other claim type is treated as refund only, and four dispute
                        // statuses are mapped.
                        switch (shopLinkedMallSubOrderAfterSale.DisputeStatus)
                        {
                            //等待卖家处理
                            case DisputeStatus.WAITING_SELLER_AGREE:
                                // Waiting for the seller here leads to waiting for refund in the
                                // shop.
                                afterSaleStatusRequest = new AfterSaleStatusChangeRequestDto { AfterSaleStatus = AfterSaleStatus.WAITING_REFUND };
                                break;
                            //售后成功—交易正常关闭
                            case DisputeStatus.TRADE_NORMAL_CLOSE:
                                afterSaleStatusRequest = new AfterSaleStatusChangeRequestDto { AfterSaleStatus = AfterSaleStatus.INVALID, Message = shopLinkedMallSubOrderAfterSale.SellerRefuseReason };
                                break;
                            //买家已经撤销售后单
                            case DisputeStatus.BUYER_CANCEL:
                                // Buyer cancellation leads to the returner-withdrawn status.
                                afterSaleStatusRequest = new AfterSaleStatusChangeRequestDto { AfterSaleStatus = AfterSaleStatus.RETURNER_WITHDRAW };
                                break;
                            //已完成—方案达成
                            case DisputeStatus.SETTLED:
                                // A settled refund-only dispute is marked processed in the shop.
                                afterSaleStatusRequest = new AfterSaleStatusChangeRequestDto { AfterSaleStatus = AfterSaleStatus.PROCESSED };
                                break;
                        }
                    }

                    if (afterSaleStatusRequest != null)
                    {
                        // A null AfterSaleOrderId becomes Guid.Empty through GetValueOrDefault
                        // before it reaches the after-sale service.
                        await _shopAfterSalesOrdersAdminAppService.AfterSaleStatusChangeAsync(shopLinkedMallSubOrderAfterSale.AfterSaleOrderId.GetValueOrDefault(), afterSaleStatusRequest);
                    }
                }
                response.code = "SUCCESS";
            }
            catch (Exception e)
            {
                // Any exception, such as one from the platform query or the status change, is
                // logged and answered with FAIL.
                _logger.LogError(e, "分销采购订单退款消息通知异常！");
                response.code = "FAIL";
            }
            return response;
        }

        /// <summary>
        /// 分销商品库信息变更通知
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        [AllowAnonymous]
        public async Task<DistributionResponseDto> DistributionItemChangeNotifyAsync(DistributionItemChangeNotifyRequestDto input)
        {
            // Handles item-library change notices and keeps the matching shop goods and SKUs in
            // step with the platform: stock, cost price, titles, images and details.
            var response = new DistributionResponseDto()
            {
                requestId = input.requestId
            };

            try
            {
                // Unlike the other callbacks, the tenant is switched before any record or
                // signature work, because the goods lookup decides whether the notice is processed
                // at all.
                _currentTenant.Change(TenantId);

                // A notice for an item with no matching shop goods is answered with SUCCESS
                // without storing a callback record or checking the signature.
                var shopGoods = (await _goodsRepository.GetQueryableAsync()).FirstOrDefault(x => x.LMItemId == input.lmItemId);
                if (shopGoods != null)
                {
                    //创建回调记录
                    LinkedMallCallBackRecords shopLinkedMallCallBackRecords = await _linkedMallCallBackRecordsManager.CreateAsync(input.requestId, string.Empty, DistributionMallId, input.lmItemId, input.itemId.Value, string.Empty, string.Empty, string.Empty, CallBackType.DistributionItemChange, JsonConvert.SerializeObject(input));
                    // itemId.Value throws when the notice has no itemId; that ends in the catch
                    // below with FAIL.
                    await _linkedMallCallBackRecordsRepository.InsertAsync(shopLinkedMallCallBackRecords);

                    //验证签名
                    Dictionary<string, object> dic = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(JsonConvert.SerializeObject(input));
                    // A failed check is answered with SUCCESS after the record has been stored,
                    // and nothing is synced.
                    if (!QuaviNia.XTime.Shop.LinkedMall.Admin.LinkedMall.Verify(dic))
                    {
                        _logger.LogError($"-----Admin：DistributionItemChangeNotifyAsync，分销商品库信息变更通知验签失败，RequestId：{input.requestId}");
                        response.code = "SUCCESS";
                        return response;
                    }


                    // Each notice type parses extInfo into its own shape. Types not listed here
                    // fall through and are answered with SUCCESS with no change.
                    switch (input.noticeType)
                    {
                        //商品上架
                        case "ITEM_UP_SHELF":
                            // Parsed as a single SKU notice; the SKU must belong to the matched
                            // goods.
                            var linkedMallGoodsUp = JsonConvert.DeserializeObject<NoticeType_Item>(input.extInfo);
                            if (linkedMallGoodsUp != null)
                            {
                                // SKUs are matched on both platform SKU id and goods id, so a SKU
                                // id shared with another goods record is not touched.
                                var shopGoodsSku = (await _goodsSkuRepository.GetQueryableAsync()).FirstOrDefault(x => x.LMSkuId == linkedMallGoodsUp.skuId && x.GoodsId == shopGoods.Id);
                                if (shopGoodsSku != null)
                                {
                                    //https://open.taobao.global/doc?articleId=139132&docType=1&treeId=5000000000000049&treeVersion=119
                                    QueryItemDetailWithDivisionRequest queryItemDetailWithDivisionRequest = new QueryItemDetailWithDivisionRequest()
                                    {
                                        TenantId = DistributorId,
                                        DistributorId = DistributorId,
                                        DistributionMallId = DistributionMallId,
                                        LmItemId = input.lmItemId
                                    };

                                    // On up-shelf the SKU's current data is fetched from the
                                    // platform instead of taken from the notice, which restores
                                    // the stock set to 0 by down-shelf or remove notices.
                                    var queryItemDetail = await QuaviNia.XTime.Shop.LinkedMall.Admin.LinkedMall.Create(_logger).QueryItemDetailWithDivision(queryItemDetailWithDivisionRequest);
                                    var lmSku = queryItemDetail.SkuModels.FirstOrDefault(x => x.SkuId == shopGoodsSku.LMSkuId);
                                    if (lmSku != null)
                                    {
                                        if (lmSku.Quantity != null && lmSku.Quantity != null)
                                        {
                                            await _goodsSkuManager.UpdateSkuStockAsync(shopGoodsSku, lmSku.Quantity.Value);
                                        }
                                        if (lmSku.PriceCent != null && lmSku.PriceCent != null)
                                        {
                                            // Cents become currency units, for example 12345 gives
                                            // 123.45.
                                            decimal costPrice = Math.Round((decimal)lmSku.PriceCent.Value / 100, 2);
                                            await _goodsSkuManager.UpdateCostPriceAsync(shopGoodsSku, costPrice);
                                        }
                                        if (lmSku.SkuTitle != null && !lmSku.SkuTitle.IsNullOrEmpty())
                                        {
                                            // The SKU title is the goods name followed directly by
                                            // the platform SKU title with no separator; "Tea" and
                                            // "500g" give "Tea500g".
                                            await _goodsSkuManager.UpdateTitleAsync(shopGoodsSku, shopGoods.Name + lmSku.SkuTitle);
                                        }

                                        if (lmSku.SkuPicUrl != null && !lmSku.SkuPicUrl.IsNullOrEmpty())
                                        {
                                            // Adds the https: scheme when absent, so a
                                            // protocol-relative value starting with // becomes a
                                            // full https address; a value that already contains
                                            // "https:" is kept.
                                            string skuPicUrl = lmSku.SkuPicUrl.Contains("https:") ? lmSku.SkuPicUrl : "https:" + lmSku.SkuPicUrl;
                                            await _goodsSkuManager.UpdateImagesAsync(shopGoodsSku, skuPicUrl);
                                        }
                                    }
                                    // The SKU is saved and logged even when the platform detail
                                    // does not list it, in which case nothing on it changed.
                                    await _goodsSkuRepository.UpdateAsync(shopGoodsSku);
                                    _logger.LogInformation($"-----Admin：DistributionItemChangeNotifyAsync，企业购商品规格上架，ShopGoodsSkuId：{shopGoodsSku.Id}！");
                                }
                            }
                            break;
                        //商品下架
                        case "ITEM_DOWN_SHELF":
                            // Down-shelf keeps the SKU but sets its stock to 0, so it can no
                            // longer be bought until an up-shelf notice restores stock.
                            var linkedMallGoodsDown = JsonConvert.DeserializeObject<NoticeType_Item>(input.extInfo);
                            if (linkedMallGoodsDown != null)
                            {
                                var shopGoodsSku = (await _goodsSkuRepository.GetQueryableAsync()).FirstOrDefault(x => x.LMSkuId == linkedMallGoodsDown.skuId && x.GoodsId == shopGoods.Id);
                                if (shopGoodsSku != null)
                                {
                                    _logger.LogInformation($"-----Admin：DistributionItemChangeNotifyAsync，企业购商品规格下架，同步修改商品规格库存为0，ShopGoodsSkuId：{shopGoodsSku.Id}，原库存：{shopGoodsSku.Stock}！");
                                    await _goodsSkuManager.UpdateSkuStockAsync(shopGoodsSku, 0);
                                    await _goodsSkuRepository.UpdateAsync(shopGoodsSku);
                                }
                            }
                            break;
                        //商品删除
                        case "REMOVE_ITEM":
                            // Removal is handled the same way as down-shelf: the shop SKU is kept
                            // and only its stock is set to 0.
                            var linkedMallGoodsRemove = JsonConvert.DeserializeObject<NoticeType_Item>(input.extInfo);
                            if (linkedMallGoodsRemove != null)
                            {
                                var shopGoodsSku = (await _goodsSkuRepository.GetQueryableAsync()).FirstOrDefault(x => x.LMSkuId == linkedMallGoodsRemove.skuId && x.GoodsId == shopGoods.Id);
                                if (shopGoodsSku != null)
                                {
                                    _logger.LogInformation($"-----Admin：DistributionItemChangeNotifyAsync，企业购商品规格删除，修改商品规格库存为0，ShopGoodsSkuId：{shopGoodsSku.Id}，原库存：{shopGoodsSku.Stock}！");
                                    await _goodsSkuManager.UpdateSkuStockAsync(shopGoodsSku, 0);
                                    await _goodsSkuRepository.UpdateAsync(shopGoodsSku);
                                }
                            }
                            break;
                        //当你修改了渠道价格（淘宝天猫），菜鸟加工价格（菜鸟），京东采销价（京东）时，会收到此通知
                        case "MODIFY_PRICE":
                            // Only the cost price changes, to newPriceCent divided by 100; the
                            // selling price of the shop SKU is left alone.
                            var linkedMallGoodsModify = JsonConvert.DeserializeObject<NoticeType_MODIFY_PRICE>(input.extInfo);
                            if (linkedMallGoodsModify != null)
                            {
                                var shopGoodsSku = (await _goodsSkuRepository.GetQueryableAsync()).FirstOrDefault(x => x.LMSkuId == linkedMallGoodsModify.skuId && x.GoodsId == shopGoods.Id);
                                if (shopGoodsSku != null)
                                {
                                    decimal costPrice = Math.Round((decimal)linkedMallGoodsModify.newPriceCent / 100, 2);
                                    await _goodsSkuManager.UpdateCostPriceAsync(shopGoodsSku, costPrice);
                                    await _goodsSkuRepository.UpdateAsync(shopGoodsSku);
                                    _logger.LogInformation($"-----Admin：DistributionItemChangeNotifyAsync，企业购商品规格渠道价格变更，同步修改商品规格成本价，ShopGoodsSkuId：{shopGoodsSku.Id}，原成本价：{shopGoodsSku.CostPrice}，修改后成本价：{costPrice}！");
                                }
                            }
                            break;
                        //菜鸟货品详情变更 包括货品标题变更，主图变更，详情变更，增删改SKU
                        case "EDIT_ITEM":
                            //https://open.taobao.global/doc?articleId=130083&docType=1&treeId=5000000000000049&treeVersion=119
                            var linkedMallGoodsEDIT = JsonConvert.DeserializeObject<NoticeType_EDIT_ITEM>(input.extInfo);
                            if (linkedMallGoodsEDIT != null)
                            {
                                //标题 主图
                                string thumbs = string.Empty;
                                if (linkedMallGoodsEDIT.images.Any())
                                {
                                    for (int i = 0; i < linkedMallGoodsEDIT.images.Count; i++)
                                    {
                                        if (!linkedMallGoodsEDIT.images[i].Contains("https:"))
                                        {
                                            thumbs += "https:" + linkedMallGoodsEDIT.images[i];
                                        }
                                        else
                                        {
                                            thumbs += linkedMallGoodsEDIT.images[i];
                                        }

                                        if (i < linkedMallGoodsEDIT.images.Count - 1)
                                        {
                                            thumbs += $",";
                                        }
                                    }
                                }
                                // Name and thumbnails are always overwritten, even when the image
                                // list is empty and thumbs is still an empty string.
                                await _goodsManager.UpdateNameThumbAsync(shopGoods, linkedMallGoodsEDIT.title, thumbs);
                                await _goodsRepository.UpdateAsync(shopGoods);

                                //详情
                                if (!linkedMallGoodsEDIT.descOption.IsNullOrEmpty())
                                {
                                    // Details are updated only when the notice carries a
                                    // description and the goods already has a details record; no
                                    // details record is created here.
                                    var goodsInfo = await _goodsInfoRepository.FindAsync(x => x.GoodsId == shopGoods.Id);
                                    if (goodsInfo != null)
                                    {
                                        await _goodsInfoManager.UpdateContentAsync(goodsInfo, linkedMallGoodsEDIT.descOption);
                                        await _goodsInfoRepository.UpdateAsync(goodsInfo);
                                    }
                                }
                                _logger.LogInformation($"-----Admin：DistributionItemChangeNotifyAsync，企业购商品图文详情变更，同步修改商品信息，ShopGoodsId：{shopGoods.Id}！");
                            }
                            break;
                        //当货品sku标题修改时，会收到此通知
                        case "CHANGE_SKU_TITLE":
                            // This notice carries a list of SKUs, so several titles can change at
                            // once; SKUs not found under this goods are skipped.
                            var linkedMallGoodsSKUTITLE = JsonConvert.DeserializeObject<List<NoticeType_CHANGE_SKU_TITLE>>(input.extInfo);
                            if (linkedMallGoodsSKUTITLE != null && linkedMallGoodsSKUTITLE.Any())
                            {
                                List<long> lmSkuIds = linkedMallGoodsSKUTITLE.Select(x => x.skuId).ToList();
                                // Deferred query; each FirstOrDefault below and the batch update
                                // run it against the database again.
                                IQueryable<GoodsSKU> shopGoodsSkuList = (await _goodsSkuRepository.GetQueryableAsync()).Where(x => lmSkuIds.Contains(x.LMSkuId) && x.GoodsId == shopGoods.Id);
                                foreach (var item in linkedMallGoodsSKUTITLE)
                                {
                                    var shopGoodsSku = shopGoodsSkuList.FirstOrDefault(x => x.LMSkuId == item.skuId);
                                    if (shopGoodsSku != null)
                                    {
                                        // Title is again the goods name followed directly by the
                                        // SKU title, matching the up-shelf sync above.
                                        await _goodsSkuManager.UpdateTitleAsync(shopGoodsSku, shopGoods.Name + item.skuTitle);
                                    }
                                }

                                await _goodsSkuRepository.UpdateManyAsync(shopGoodsSkuList);
                                _logger.LogInformation($"-----Admin：DistributionItemChangeNotifyAsync，企业购商品规格标题变更，同步修改商品规格标题，ShopGoodsSkuIds：{string.Join(",", shopGoodsSkuList.Select(x => x.Id))}！");
                            }
                            break;
                        //如果SKU的图片修改， 会收到此通知
                        case "CHANGE_SKU_IMAGE":
                            // Like the title notice, a list of SKU images, each with the same
                            // https: prefix rule.
                            var linkedMallGoodsSKUIMAGE = JsonConvert.DeserializeObject<List<NoticeType_CHANGE_SKU_IMAGE>>(input.extInfo);
                            if (linkedMallGoodsSKUIMAGE != null && linkedMallGoodsSKUIMAGE.Any())
                            {
                                List<long> lmSkuIds = linkedMallGoodsSKUIMAGE.Select(x => x.skuId).ToList();
                                IQueryable<GoodsSKU> shopGoodsSkuList = (await _goodsSkuRepository.GetQueryableAsync()).Where(x => lmSkuIds.Contains(x.LMSkuId) && x.GoodsId == shopGoods.Id);
                                foreach (var item in linkedMallGoodsSKUIMAGE)
                                {
                                    var shopGoodsSku = shopGoodsSkuList.FirstOrDefault(x => x.LMSkuId == item.skuId);
                                    if (shopGoodsSku != null)
                                    {
                                        // The same prefix rule as the up-shelf sync: only a value
                                        // without "https:" gets the scheme added.
                                        string skuPicUrl = item.skuPicUrl.Contains("https:") ? item.skuPicUrl : "https:" + item.skuPicUrl;
                                        await _goodsSkuManager.UpdateImagesAsync(shopGoodsSku, skuPicUrl);
                                    }
                                }

                                await _goodsSkuRepository.UpdateManyAsync(shopGoodsSkuList);
                                _logger.LogInformation($"-----Admin：DistributionItemChangeNotifyAsync，企业购商品规格图片变更，同步修改商品规格图片，ShopGoodsSkuIds：{string.Join(",", shopGoodsSkuList.Select(x => x.Id))}！");
                            }
                            break;
                    }
                }

                // Also reached when no goods matched or when the notice type is not handled.
                response.code = "SUCCESS";
            }
            catch (Exception e)
            {
                // Exceptions, including JSON parsing errors in extInfo, are logged and answered
                // with FAIL.
                _logger.LogError(e, "分销商品库信息变更通知异常！");
                response.code = "FAIL";
            }
            return response;
        }

        /// <summary>
        /// 查询分销账单明细
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [UnitOfWork]
        public async Task<PagedResultDto<string>> QueryDistributionBillDetailAsync(DistributionBillDetailRequestDto input)
        {
            // Starts as an empty page; if anything throws, this empty result is returned and the
            // error is only logged.
            PagedResultDto<string> response = new PagedResultDto<string>();
            try
            {
                // Page index and size are passed straight through, so the caller's page numbering
                // must be the one the platform expects.
                QueryDistributionBillDetailRequest queryDistributionBillDetailRequest = new QueryDistributionBillDetailRequest()
                {
                    TenantId = DistributorId,
                    DistributorId = DistributorId,
                    DistributionMallId = DistributionMallId,
                    PageNumber = input.PageIndex,
                    PageSize = input.PageSize,
                    BillPeriod = input.BillPeriod,
                    BillId = input.BillId
                };
                var count = 0;
                List<string> orders = new List<string>();
                // A null result leaves the count at 0 and the list empty; otherwise Total.Value is
                // read, which throws if the platform omits the total.
                var distributionBillList = await QuaviNia.XTime.Shop.LinkedMall.Admin.LinkedMall.Create(_logger).QueryDistributionBillDetail(queryDistributionBillDetailRequest);
                if (distributionBillList != null)
                {
                    count = distributionBillList.Total.Value;
                    orders = distributionBillList.Data;
                }

                response = new PagedResultDto<string>()
                {
                    Items = orders,
                    TotalCount = count
                };
            }
            catch (Exception e)
            {
                _logger.LogError(e, "企业购账单明细查询异常！");
            }
            return response;
        }

        /// <summary>
        /// Extends the SDK's category model with a Childs list so the cached category JSON can be
        /// read back as a tree, each node holding its own children.
        /// </summary>
        public class QueryMallCategoryListResponseBodyModelWithChild : QueryMallCategoryListResponseBody.QueryMallCategoryListResponseBodyModel
        {
            /// <summary>
            /// Holds child categories of the same type, so the tree can nest to any depth the
            /// cached JSON has.
            /// </summary>
            public List<QueryMallCategoryListResponseBodyModelWithChild> Childs { get; set; }
        }
    }
}
