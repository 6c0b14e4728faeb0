/*
 * Declares the admin service for distribution levels: paged listing, read by id, create, update,
 * delete and a status change.
 */
using QuaviNia.XTime.Shop.Distribution.Dto.Admin;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Distribution.Interface;

/// <summary>
/// The shop's management of a site's distribution levels; one level is always the default.
/// </summary>
public interface IDistributionLevelsAdminAppService : IApplicationService
{
    Task<PagedResultDto<GetDistributionLevelPageResponseDto>> GetDistributionLevelPageAsync(GetDistributionLevelPageRequestDto input);

    Task<CreateDistributionLevelResponseDto> CreateDistributionLevelAsync(CreateDistributionLevelRequestDto input);

    Task UpdateDistributionLevelAsync(Guid id, UpdateDistributionLevelRequestDto input);

    Task DeleteDistributionLevelAsync(Guid id);

    Task<GetDistributionLevelResponseDto> GetDistributionLevelAsync(Guid id);

    /// <summary>
    /// Status has its own call with its own request DTO, apart from the full update.
    /// </summary>
    Task UpdateDistributionLevelStatusAsync(Guid id, UpdateDistributionLevelStatusRequestDto input);
}
