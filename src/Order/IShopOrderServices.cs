using QuaviNia.XTime.Shop.Order.Dto.Admin;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Order;

/// <summary>
/// The shop's view of the reviews of an order's items: the reply and whether each is shown.
/// </summary>
public interface IShopOrderGoodsReviewsAdminAppService : IApplicationService
{
    Task<List<ShopOrderGoodsReviewsResponseDto>> ShopOrderGoodsReviewsAsync(Guid id);

    Task<UpdateShopOrderGoodsReviewsResponseDto> UpdateShopOrderGoodsReviewsAsync(Guid id, UpdateShopOrderGoodsReviewsRequestDto input);
}

/// <summary>
/// The shop's invoices: the page, one in full, and its state.
/// </summary>
public interface IShopTotalOrderInvoicesAdminAppService : IApplicationService
{
    Task<PagedResultDto<ShopTotalOrderInvoicePageResponseDto>> ShopTotalOrderInvoicePageAsync(ShopTotalOrderInvoicePageRequestDto input);

    Task<ShopTotalOrderInvoiceResponseDto> ShopTotalOrderInvoiceAsync(Guid id);

    Task<ShopTotalOrderInvoiceStatusResponseDto> ShopTotalOrderInvoiceStatusAsync(Guid id, ShopTotalOrderInvoiceStatusRequestDto input);
}
