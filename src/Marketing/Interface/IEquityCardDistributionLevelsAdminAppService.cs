/*
 * Declares admin calls on distributor levels: page, read by id, create, update, delete and read by
 * name. GetByNameAsync takes a name only. EquityCardDistributionLevelManager keeps each name
 * unique within its site.
 */
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Marketing.Interface;

/// <summary>
/// Managing card distributor levels (admin; only GetByNameAsync is published remotely).
/// </summary>
public interface IEquityCardDistributionLevelsAdminAppService : IApplicationService
{
    Task<PagedResultDto<EquityCardDistributionLevelsPageResponseDto>> GetPageAsync(EquityCardDistributionLevelsPageRequestDto input);

    Task<EquityCardDistributionLevelResponseDto> GetAsync(Guid id);

    Task<EquityCardsDistributionLevelCreateResponseDto> CreateAsync(EquityCardsDistributionLevelCreateRequestDto input);

    Task<EquityCardsDistributionLevelUpdateResponseDto> UpdateAsync(Guid id, EquityCardsDistributionLevelUpdateRequestDto input);

    Task<EquityCardsDistributionLevelDeleteResponseDto> DeleteAsync(Guid levelId);

    Task<EquityCardDistributionLevelResponseDto> GetByNameAsync(string name);
}
