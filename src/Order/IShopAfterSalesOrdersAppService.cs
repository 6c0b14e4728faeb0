using QuaviNia.XTime.Shop.Shop.Dto.ShopAfterSalesOrder;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Order;

/// <summary>
/// My after-sale cases: what a bought item allows and how much it refunds, applying, the list and one in full,
/// moving a case on; and BaoFu's split-refund notice.
/// </summary>
public interface IShopAfterSalesOrdersAppService : IApplicationService
{
    Task<CreateShopAfterSalesOrderResponseDto> CreateShopAfterSalesOrderAsync(CreateShopAfterSalesOrderRequestDto input);

    Task<OrderGoodRefundMoneyResponseDto> OrderGoodRefundMoneyAsync(OrderGoodRefundMoneyRequestDto input);

    Task<PagedResultDto<AfterSalesOrderPageResponseDto>> GetAfterSalesOrderPageAsync(AfterSalesOrderPageRequestDto input);

    Task<AfterSalesOrderResponseDto> GetAfterSalesOrdersAsync(Guid id);

    Task<AfterSaleStatusChangeResponseDto> AfterSaleStatusChangeAsync(Guid id, AfterSaleStatusChangeRequestDto input);

    Task<AfterSaleTypeResponseDto> GetAfterSaleTypeAsync(AfterSaleTypeRequestDto input);

    Task<List<AfterSaleGoodsStatusResponseDto>> GetAfterSaleGoodsStatusAsync(AfterSaleGoodsStatusRequestDto input);

    Task<List<AfterSalesReasonResponseDto>> GetAfterSalesReasonAsync(AfterSalesReasonRequestDto input);

    Task<CreateShopAfterSalesOrderResponseDto> ShopCreateAfterSalesOrderAsync(ShopCreateAfterSalesOrderRequestDto input);

    Task<AfterSaleOrderPaySplitRefundCallBackResponseDto> AfterSaleOrderPaySplitRefundCallBackAsync(AfterSaleOrderPaySplitRefundCallBackRequestDto input);
}
