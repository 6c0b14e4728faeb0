/*
 * Declares three buyer-side application services that sit beside the order flow: reviews of bought
 * goods, parcel tracking for orders and after-sale cases, and invoices on total orders. Each call
 * takes or returns its own request and response types, with paged lists in ABP's PagedResultDto.
 * Apart from AnalysisLogistic, every member returns a task.
 */
using QuaviNia.XTime.Shop.Shop.Dto.Logistic;
using QuaviNia.XTime.Shop.Shop.Dto.ShopOrderGoodsReviews;
using QuaviNia.XTime.Shop.Shop.Dto.ShopTotalOrderInvoice;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Shop;

/// <summary>
/// My reviews of what I bought, and what still waits for one.
/// </summary>
public interface IShopOrderGoodsReviewsAppService : IApplicationService
{
    Task<CreateShopOrderGoodsReviewsResponseDto> CreateShopOrderGoodsReviewsAsync(CreateShopOrderGoodsReviewsRequestDto input);

    Task<PagedResultDto<ShopOrderGoodsReviewsPageResponseDto>> ShopOrderGoodsReviewsPageAsync(ShopOrderGoodsReviewsPageRequestDto input);

    Task<ShopOrderGoodsReviewsResponseDto> GetShopOrderGoodsReviewsAsync(Guid id);

    Task<ChangeShopOrderGoodsReviewsResponseDto> ChangeShopOrderGoodsReviewsAsync(Guid id, ChangeShopOrderGoodsReviewsRequestDto input);

    /// <summary>
    /// Pages bought goods that still lack a review, apart from the reviewed ones paged by
    /// ShopOrderGoodsReviewsPageAsync.
    /// </summary>
    Task<PagedResultDto<ShopOrderGoodsNotReviewsPageResponseDto>> ShopOrderGoodsNotReviewsPageAsync(ShopOrderGoodsNotReviewsPageRequestDto input);
}

/// <summary>
/// Where the parcels of my orders and after-sale cases are, and the couriers.
/// </summary>
public interface IShopOrderLogisticAppService : IApplicationService
{
    /// <summary>
    /// Returns a task despite having no Async suffix.
    /// </summary>
    Task<GetLogisticResponseDto> GetShopOrderLogistic(GetLogisticRequestDto input);

    /// <summary>
    /// Returns a list for one total order id, one entry per item found.
    /// </summary>
    Task<List<GetShopOrderLogisticResponseDto>> GetTotalOrderLogisticAsync(Guid id);

    /// <summary>
    /// Synchronous; it takes a GetLogisticResponseDto, the type GetShopOrderLogistic returns, and
    /// turns it into a Logistic, so a caller fetches first and then passes that result here.
    /// </summary>
    QuaviNia.XTime.Shop.Order.Dto.Logistic.Logistic AnalysisLogistic(GetLogisticResponseDto logisticInfo);

    Task<GetShopOrderLogisticResponseDto> GetAfterSaleOrderLogisticAsync(GetAfterSaleOrderLogisticRequestDto input);

    Task<PagedResultDto<GetLogisticsPageResponseDto>> GetLogisticsPageAsync(GetLogisticsPageRequestDto input);
}

/// <summary>
/// The invoices of my total orders.
/// </summary>
public interface IShopTotalOrderInvoicesAppService : IApplicationService
{
    Task<ShopTotalOrderInvoiceAmountResponseDto> ShopTotalOrderInvoiceAmountAsync(ShopTotalOrderInvoiceAmountRequestDto input);

    Task<ShopTotalOrderInvoiceResponseDto> ShopTotalOrderInvoiceAsync(ShopTotalOrderInvoiceRequestDto input);

    /// <summary>
    /// Changes only title and delivery details, picked by id; the state goes through the separate
    /// status call below.
    /// </summary>
    Task<UpdateShopTotalOrderInvoiceResponseDto> UpdateShopTotalOrderInvoiceAsync(Guid id, UpdateShopTotalOrderInvoiceRequestDto input);

    Task<UpdateShopTotalOrderInvoiceStatusResponseDto> UpdateShopTotalOrderInvoiceStatusAsync(Guid id, UpdateShopTotalOrderInvoiceStatusRequestDto input);

    Task<PagedResultDto<ShopTotalOrderInvoicePageResponseDto>> ShopTotalOrderInvoicePageAsync(ShopTotalOrderInvoicePageRequestDto input);

    Task<ShopTotalOrderInvoiceInfoResponseDto> ShopTotalOrderInvoiceInfoAsync(Guid id);
}
