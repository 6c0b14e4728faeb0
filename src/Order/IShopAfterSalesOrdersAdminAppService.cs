using QuaviNia.XTime.Shop.Order.Dto.Admin;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Order;

/// <summary>
/// The admin's after-sale cases: the list and a case, a refund the system opens when a mall purchase fails, moving a
/// case on, and the refund notice.
/// </summary>
public interface IShopAfterSalesOrdersAdminAppService : IApplicationService
{
    Task<string> ShopDistributionOrderAfterSalesAsync(Guid orderId);

    Task<AfterSaleStatusChangeResponseDto> AfterSaleStatusChangeAsync(Guid id, AfterSaleStatusChangeRequestDto input);

    Task<AfterSaleStatusChangeResponseDto> AfterSaleStatusChangeAsync(Guid id, OrderAfterSaleStatusChangeRequestDto input);

    Task<PagedResultDto<AfterSalesOrderPageResponseDto>> GetAfterSalesOrderPageAsync(AfterSalesOrderPageRequestDto input);

    Task<AfterSalesOrderResponseDto> GetAfterSalesOrdersAsync(Guid id);

    Task<RefundCallbackResponseDto> RefundCallbackFunctionAsync(Guid appId);
}
