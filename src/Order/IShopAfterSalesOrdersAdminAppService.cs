using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Order;

/// <summary>
/// The admin's after-sale cases: a refund the system opens when a mall purchase fails, and moving a case on.
/// </summary>
public interface IShopAfterSalesOrdersAdminAppService : IApplicationService
{
    Task<string> ShopDistributionOrderAfterSalesAsync(Guid orderId);

    Task<AfterSaleStatusChangeResponseDto> AfterSaleStatusChangeAsync(Guid id, AfterSaleStatusChangeRequestDto input);
}
