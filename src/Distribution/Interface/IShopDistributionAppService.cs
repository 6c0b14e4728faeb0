/*
 * Declares the salesperson-side distribution service: commission totals, paged orders and members,
 * plus commission settlement and rollback.
 */
using QuaviNia.XTime.Shop.Shop.Dto;
using QuaviNia.XTime.Shop.Shop.Dto.ShopDistribution;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Distribution.Interface;

/// <summary>
/// A salesperson's commissions, orders and members, and the settlement and rollback of commissions (not published remotely).
/// </summary>
public interface IShopDistributionAppService : IApplicationService
{
    Task<ShopDistributionUserCommissionResponseDto> GetUserCommissionAsync(ShopDistributionUserCommissionRequestDto input);

    Task<PagedResultDto<ShopDistributionOrderPageResponseDto>> GetShopDistributionOrderPageAsync(ShopDistributionOrderPageRequestDto input);

    Task<PagedResultDto<ShopDistributionMemberPageResponseDto>> GetShopDistributionMemberPageAsync(ShopDistributionMemberPageRequestDto input);

    /// <summary>
    /// Settles commissions for orders in the given time range on one site and reports the outcome
    /// in a result DTO.
    /// </summary>
    Task<ShopDistributionCommissionCalcResultDto> CommissionCalcFunctionAsync(DateTime beginSearchTime, DateTime endSearchTime, string siteCode);

    /// <summary>
    /// Receives the affected order goods rows and the site code whose commissions are to be
    /// reversed.
    /// </summary>
    Task ShopDistributionCommissionRollBackAsync(List<ShopOrderGoodsDto> shopOrderGoodsDtoList, string siteCode);
}
