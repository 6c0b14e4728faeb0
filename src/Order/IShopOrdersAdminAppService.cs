using QuaviNia.XTime.Shop.Order.Dto.Admin;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Order;

/// <summary>
/// The admin's orders of a site (header SiteCode): the list, one in full, its state, note, price and address,
/// closing an unpaid one, and one user's orders.
/// </summary>
public interface IShopOrdersAdminAppService : IApplicationService
{
    Task<PagedResultDto<OrdersPageResponseDto>> GetOrdersPageAsync(OrdersPageRequestDto input);

    Task<OrderCreateUpdateResponseDto> UpdateOrderStatusAsync(Guid orderId, UpdateOrderStatusRequestDto input);

    Task<OrderCreateUpdateResponseDto> UpdateOrderRemarkAsync(Guid orderId, UpdateOrderRemarkRequestDto input);

    Task<OrderCreateUpdateResponseDto> UpdateOrderPriceAsync(Guid orderId, UpdateOrderPriceRequestDto input);

    Task UpdateOrderAddressAsync(Guid orderId, UpdateOrderAddressRequestDto input);

    Task<OrdersDto> GetOrderAsync(Guid orderId);

    Task<string> CloseOrderAsync(Guid id);

    Task<PagedResultDto<UserOrdersPageResponseDto>> GetUserOrdersPageFunctionAsync(UserOrdersPageRequestDto input);
}
