/*
 * Groups the shop's calls on the mall: address division lookup, order render, create and
 * confirm-disburse, the refund steps and order listing. Most return a string; the lookup and
 * listing return untyped objects, and refund init returns reason DTOs.
 */
using QuaviNia.XTime.Shop.Shop.Dto.LinkedMall;
using QuaviNia.XTime.Shop.Shop.Dto.ShopAfterSalesOrder;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.LinkedMall;

/// <summary>
/// The shop's orders and after-sale cases at the mall, called in-process by the order services.
/// </summary>
public interface IShopLinkedMallAppService : IApplicationService
{
    Task<object> QueryChildDivisionCodeByIdAsync(string code);

    Task<string> RenderDistributionOrderAsync(CreateDistributionOrderRequestDto input);

    Task<string> ApplyCreateDistributionOrderAsync(CreateDistributionOrderRequestDto input);

    /// <summary>
    /// Takes the trade id bare, unlike its siblings, which take request DTOs.
    /// </summary>
    Task<string> ConfirmDisburse4DistributionAsync(string DistributionTradeId);

    Task<List<AfterSalesReasonResponseDto>> InitApplyRefund4DistributionAsync(InitApplyRefund4DistributionRequestDto input);

    Task<string> ApplyRefund4DistributionAsync(ApplyRefund4DistributionRequestDto input);

    Task<string> CancelRefund4DistributionAsync(CancelRefund4DistributionRequestDto input);

    Task<string> SubmitReturnGoodLogistics4DistributionAsync(SubmitReturnGoodLogistics4DistributionRequestDto input);

    Task<object> QueryOrderList4DistributionAsync(QueryOrderList4DistributionRequestDto input);
}
