/*
 * Declares the admin service over salespeople, teams and per-salesperson statistics. Salespeople
 * get paged listing, read by id, status and review-status changes and edits. Teams get paging,
 * creation, update and deletion by groupId. Statistics can be paged, read singly or exported.
 */
using Microsoft.AspNetCore.Mvc;
using QuaviNia.XTime.Shop.Distribution.Dto.Admin;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Distribution.Interface;

/// <summary>
/// The shop's management of salespeople, teams and salesperson performance (not published remotely).
/// </summary>
public interface IDistributionAdminAppService : IApplicationService
{
    Task<PagedResultDto<DistributionGroupsUserPageResponseDto>> GetDistributionGroupsUserPageAsync(DistributionGroupsUserPageRequestDto input);

    /// <summary>
    /// These three answer with a bool Result flag rather than the updated salesperson.
    /// </summary>
    Task<CreateUpdateDistributionGroupsUserResponseDto> UpdateStatusAsync(DistributionGroupsUserUpdateStatusDto input);

    Task<CreateUpdateDistributionGroupsUserResponseDto> UpdateReviewStatusAsync(DistributionGroupsUserUpdateReviewStatusDto input);

    Task<CreateUpdateDistributionGroupsUserResponseDto> UpdateAsync(DistributionGroupsUserUpdateDto input);

    Task<DistributionGroupsUserDto> SelectAsync(Guid id);

    Task<PagedResultDto<DistributionGroupsPageResponseDto>> GetDistributionGroupsPageAsync(DistributionGroupsPageRequestDto input);

    Task<CreateUpdateDistributionGroupsResponseDto> CreateAsync(DistributionGroupCreateRequestDto input);

    Task UpdateDistributionGroupsAsync(Guid groupId, DistributionGroupsUpdateRequestDto input);

    Task DeleteDistributionGroupsAsync(Guid groupId);

    Task<PagedResultDto<DistributionUserStatisticsPageResponseDto>> GetDistributionUserStatiticsInfoPageAsync(DistributionUserStatiticsInfoPageRequestDto input);

    Task<DistributionUserStatisticsDto> SelectStatisticsAsync(Guid id);

    /// <summary>
    /// Returns an MVC IActionResult instead of a DTO, hence the ASP.NET Core MVC import; it takes
    /// the same filter as the statistics page.
    /// </summary>
    Task<IActionResult> DistributionUserStatisticsExportAsync(DistributionUserStatiticsInfoPageRequestDto input);
}
