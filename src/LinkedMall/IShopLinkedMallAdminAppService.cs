/*
 * Declares admin-side calls on the mall. Catalogue reads return untyped objects, and each callback
 * handler takes its own request DTO and answers with the shared DistributionResponseDto. Bill
 * detail comes back paged.
 */
using QuaviNia.XTime.Shop.LinkedMall.Dto.Admin;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.LinkedMall;

/// <summary>
/// The mall's catalogue and bills for the admin, and the five callbacks the mall sends.
/// </summary>
public interface IShopLinkedMallAdminAppService : IApplicationService
{
    Task<object> GetMallCategoryListAsync();

    Task<object> GetMallGoodsDetailAsync(string lmItemId);

    Task<DistributionResponseDto> SyncDistributionStatusAsync(SyncDistributionStatusRequestDto input);

    Task<DistributionResponseDto> SyncDistributionOrderInfoAsync(SyncDistributionOrderInfoRequestDto input);

    Task<DistributionResponseDto> SyncDistributionLogisticsInfoAsync(SyncDistributionLogisticsInfoRequestDto input);

    Task<DistributionResponseDto> SyncDistributionRefundInfoAsync(SyncDistributionRefundInfoRequestDto input);

    Task<DistributionResponseDto> DistributionItemChangeNotifyAsync(DistributionItemChangeNotifyRequestDto input);

    /// <summary>
    /// Items are plain strings in ABP's PagedResultDto, which also carries the total count across
    /// pages.
    /// </summary>
    Task<PagedResultDto<string>> QueryDistributionBillDetailAsync(DistributionBillDetailRequestDto input);
}
