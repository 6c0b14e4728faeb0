/*
 * Declares read-only lookups of distributor teams: a team by id, its member count, memberships for
 * several users at once, and one membership by groupUserId, by groupUserId and userId, or by
 * userId alone.
 */
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using Volo.Abp.Application.Services;

namespace QuaviNia.XTime.Shop.Marketing.Interface;

/// <summary>
/// Reading card distributor teams and their memberships (admin).
/// </summary>
public interface IEquityCardDistributionGroupsAdminAppService : IApplicationService
{
    Task<EquityCardDistributionGroupsResponseDto> GetAsync(Guid id);

    Task<EquityCardDistributionUserGroupsCountResponseDto> GetUserCountAsync(Guid groupId);

    Task<List<EquityCardDistributionUserGroupsDto>> GetListAsync(List<Guid> userIds);

    Task<EquityCardDistributionUserGroupsDto> GetUserGroupsAsync(Guid groupUserId);

    Task<EquityCardDistributionUserGroupsDto> GetUserGroupsAsync(Guid groupUserId, Guid userId);

    Task<EquityCardDistributionUserGroupsDto> GetUserGroupsByUserIdAsync(Guid userId);
}
