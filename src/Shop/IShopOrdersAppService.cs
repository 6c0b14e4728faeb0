/*
 * Contract of the buyer's order service, covering an order's life from a signature and a SKU check
 * before placing, through creating and paying total orders and taking the payment service's
 * notices, to address edits, status changes and deletion. Most calls work on a total order by id,
 * while UpdateOrderStatusFunctionAsync and UpdateShopGoodsStockFunctionAsync take one order's id.
 * Two notice entries exist, one taking a typed ShopOrderPayBfCallBackRequestDto and one taking
 * only an app id.
 */
using QuaviNia.XTime.Shop.Order;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Shop.Dto;
using QuaviNia.XTime.Shop.Shop.Dto.ShopMarketing;
using QuaviNia.XTime.Shop.Shop.Dto.ShopOrder;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Shop;

/// <summary>
/// The buyer's orders: the order sign, placing, seeing, paying, cancelling, confirming and deleting them, and
/// the payment service's notice.
/// </summary>
public interface IShopOrdersAppService : IApplicationService
{
    Task<string> OrderSignGenerateFunctionAsync(ShopOrderSignGenerateRequestDto input);

    Task<CreateShopOrderResponseDto> CreateOrderFunctionAsync(CreateShopOrderRequestDto input);

    /// <summary>
    /// Checks a list of SKUs against the order source and returns one GoodSkuInfoDto list for them.
    /// </summary>
    Task<List<GoodSkuInfoDto>> CheckShopGoodsFunctionAsync(List<ShopOrderGoodsSkuDto> SkuList, OrderSource orderSource);

    /// <summary>
    /// validUser defaults to true, so a caller that passes only an id gets it set; turning it off
    /// needs an explicit false.
    /// </summary>
    Task<GetTotalOrderInfoResponseDto> GetTotalOrderFunctionAsync(Guid totalOrderId, bool validUser = true);

    Task<GetTotalOrderResponseDto> GetTotalOrderFunctionAsync(GetTotalOrderRequestDto input);

    Task<GetTotalOrderPaymentStatusResponseDto> GetTotalOrderPaymentStatusFunctionAsync(GetTotalOrderPaymentStatusRequestDto input);

    Task<ShopOrderResponseDto> CreateTotalOrderPayFunctionAsync(CreateOrderListPayRequestDto input);

    Task<PagedResultDto<TotalOrdersPageResponseDto>> GetShopOrderPageListAsync(TotalOrdersPageRequestDto input);

    Task UpdateTotalOrderAddressFunctionAsync(Guid totalOrderId, UpdateOrderAddressAppRequestDto input);

    Task DeleteTotalOrdersFunctionAsync(Guid totalOrderId);

    Task<UpdateShopOrderStatusResponseDto> UpdateTotalOrderStatusFunctionAsync(Guid totalOrderId, UpdateShopOrderStatusRequestDto input);

    Task<UpdateShopOrderStatusResponseDto> UpdateOrderStatusFunctionAsync(Guid orderId, UpdateShopOrderStatusRequestDto input);

    Task<UpdateShopGoodsStockResponseDto> UpdateShopGoodsStockFunctionAsync(Guid orderId);

    Task<TotalOrderResponseDto> ShopOrderPayFunctionAsync(ShopOrderPayRequestDto input);

    Task<TotalOrderResponseDto> TotalOrderFunctionAsync(TotalOrderRequestDto input);

    Task<ShopOrderPayBfCallBackResponseDto> OrderPayCallbackBaoFuFunctionAsync(ShopOrderPayBfCallBackRequestDto input);

    Task<OrderPayCallbackResponseDto> OrderPayCallbackFunctionAsync(string appId);

    /// <summary>
    /// Takes the order id, client, number, amount and text fields as separate arguments rather than
    /// one request type.
    /// </summary>
    Task<OrderPayResponseDto> AddOrder_WeChatJsapiAsync(Guid orderId, QuaviNia.XTime.Site.Application.ApplicationClients applicationClient, string orderNo,
        decimal totalPayMoney, string synopsis, string name);

    /// <summary>
    /// siteCode is an int here while SiteCode elsewhere is a string, so callers convert it before
    /// the call.
    /// </summary>
    Task<string> InsertOrderGoodsHandleAsync(int siteCode, Guid orderId, string distributionUserCode, Guid groupSolitaireId, List<OrderGoods> insertShopOrderGoods,
        bool mysteryCodeEnable);
}

/// <summary>
/// The extra-buy page of the shop.
/// </summary>
public interface IShopMarketingAppService : IApplicationService
{
    /// <summary>
    /// The service's only call; it returns extra-buy entries page by page.
    /// </summary>
    Task<PagedResultDto<ShopMarketingExtraBuyPageResponseDto>> ObtainShopMarketingExtraBuyPageFunctionAsync(ShopMarketingExtraBuyPageRequestDto input);
}

/// <summary>
/// Whether group-buy activities hold the stock an order takes; it throws when one does not.
/// </summary>
public interface IPingTuanActivityAppService : IApplicationService
{
    /// <summary>
    /// Takes a whole list, so every group-buy stock line of one order is checked in a single call.
    /// </summary>
    Task CheckPingTuanActivityStockStatusAsync(List<OrderPingTuanActivityStockOutInput> input);
}
