/*
 * Serves read-only admin queries over distribution groups and over the records that link users to
 * those groups. Each method makes one repository call and maps the entity to a DTO through ABP's
 * ObjectMapper. Each method runs in a unit of work, logs any exception with its own message and
 * rethrows it. The group lookup, the three single-record lookups and the count return a newly
 * constructed response DTO rather than null, and a lookup that finds nothing returns that DTO with
 * its fields unset. Callers therefore have to inspect the returned fields to tell a miss from a
 * hit.
 */
using QuaviNia.XTime.Shop.Marketing.Dto.Admin;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp.Application.Services;
using Microsoft.Extensions.Logging;
using Volo.Abp.Uow;
using QuaviNia.XTime.Shop.Marketing.Interface;
using QuaviNia.XTime.Helper;
using System.Linq;

namespace QuaviNia.XTime.Shop.Marketing;

[Authorize]
public class EquityCardDistributionGroupsAdminAppService : ApplicationService, IEquityCardDistributionGroupsAdminAppService
{
    private readonly ILogger<EquityCardDistributionGroupsAdminAppService> _logger;
    /// <summary>
    /// Repository of group definitions, read only by GetAsync.
    /// </summary>
    private readonly IEquityCardDistributionGroupsRepository _equityCardDistributionGroupsRepository;
    /// <summary>
    /// Repository of user-to-group membership rows, which backs every query here except GetAsync.
    /// </summary>
    private readonly IEquityCardDistributionUserGroupsRepository _equityCardDistributionUserGroupsRepository;

    public EquityCardDistributionGroupsAdminAppService(
        ILogger<EquityCardDistributionGroupsAdminAppService> logger,
        IEquityCardDistributionGroupsRepository equityCardDistributionGroupsRepository,
        IEquityCardDistributionUserGroupsRepository equityCardDistributionUserGroupsRepository
    )
    {
        _logger = logger;
        _equityCardDistributionGroupsRepository = equityCardDistributionGroupsRepository;
        _equityCardDistributionUserGroupsRepository = equityCardDistributionUserGroupsRepository;
    }

    /// <summary>
    /// 获取单个分销分组
    /// </summary>
    /// <param name="id">分组ID</param>
    /// <returns>分组信息</returns>
    [UnitOfWork]
    public virtual async Task<EquityCardDistributionGroupsResponseDto> GetAsync(Guid id)
    {
        // Returned as is when no group has this id, so the caller gets an empty DTO instead of
        // null.
        EquityCardDistributionGroupsResponseDto response = new EquityCardDistributionGroupsResponseDto();
        try
        {
            // FindAsync yields null when no row matches, which the check below turns into the
            // empty response.
            var equityCardDistributionGroups = await _equityCardDistributionGroupsRepository.FindAsync(x => x.Id == id);
            if (equityCardDistributionGroups == null)
            {
                return response;
            }
            var equityCardDistributionGroupsDto = ObjectMapper.Map<EquityCardDistributionGroups, EquityCardDistributionGroupsResponseDto>(equityCardDistributionGroups);
            response = equityCardDistributionGroupsDto;
            return response;
        }
        catch (Exception e)
        {
            // `throw;` rethrows the original exception with its stack trace intact after logging,
            // so the failure still reaches the caller and the unit of work.
            _logger.LogError(e, "权益卡分销分组详情异常");
            throw;
        }
    }

    /// <summary>
    /// 获取分销分组下的用户数量
    /// </summary>
    /// <param name="groupId">分组ID</param>
    /// <returns>用户数量</returns>
    [UnitOfWork]
    public virtual async Task<EquityCardDistributionUserGroupsCountResponseDto> GetUserCountAsync(Guid groupId)
    {
        EquityCardDistributionUserGroupsCountResponseDto response = new EquityCardDistributionUserGroupsCountResponseDto();
        EquityCardDistributionUserGroupsCountResponseDto result = new EquityCardDistributionUserGroupsCountResponseDto();
        try
        {
            // Count runs against the IQueryable, so the provider computes it without materialising
            // the rows. A group with no members gives 0 rather than an error.
            var userGroupsCount = (await _equityCardDistributionUserGroupsRepository.GetQueryableAsync())
                .Count(x => x.GroupId == groupId);
            // The count goes into TotalCount; a group id that does not exist also yields 0.
            result.TotalCount = userGroupsCount;
            response = result;
            return response;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "获取分销分组下的用户数量异常");
            throw;
        }
    }

    /// <summary>
    /// 获取分销会员分组信息
    /// </summary>
    /// <param name="userIds">用户ID列表</param>
    /// <returns>分组信息</returns>
    [UnitOfWork]
    public virtual async Task<List<EquityCardDistributionUserGroupsDto>> GetListAsync(List<Guid> userIds)
    {
        List<EquityCardDistributionUserGroupsDto> response = new List<EquityCardDistributionUserGroupsDto>();
        try
        {
            // The Contains call filters membership rows whose UserId is in the list, so an empty
            // list returns an empty result. A user with two membership rows contributes two
            // entries: for users A and B, with A in two groups, the result has three DTOs.
            var equityCardDistributionUserGroups = await _equityCardDistributionUserGroupsRepository
                .GetListAsync(x => userIds.Contains(x.UserId));
            // The list is mapped element by element, so the result keeps one DTO per matched row.
            var equityCardDistributionUserGroupsDto = ObjectMapper.Map<List<EquityCardDistributionUserGroups>, List<EquityCardDistributionUserGroupsDto>>(equityCardDistributionUserGroups);
            response = equityCardDistributionUserGroupsDto;
            return response;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "获取分销分组下的用户列表异常");
            throw;
        }
    }

    /// <summary>
    /// 获取权益卡分销用户分组
    /// </summary>
    /// <param name="groupUserId">权益卡分销用户分组ID</param>
    /// <returns>权益卡分销用户分组</returns>
    [UnitOfWork]
    public virtual async Task<EquityCardDistributionUserGroupsDto> GetUserGroupsAsync(Guid groupUserId)
    {
        EquityCardDistributionUserGroupsDto response = new EquityCardDistributionUserGroupsDto();
        try
        {
            // Looks up a membership row by its own record Id, not by group id or user id.
            var userGroups = await _equityCardDistributionUserGroupsRepository.FindAsync(x => x.Id == groupUserId);
            if (userGroups == null)
            {
                return response;
            }
            var equityCardDistributionUserGroupsDto = ObjectMapper.Map<EquityCardDistributionUserGroups, EquityCardDistributionUserGroupsDto>(userGroups);
            response = equityCardDistributionUserGroupsDto;
            return response;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "获取权益卡分销用户分组异常");
            throw;
        }
    }

    /// <summary>
    /// 获取用户分销分组信息
    /// </summary>
    /// <param name="groupUserId">权益卡分销用户分组ID</param>
    /// <param name="userId">用户Id</param>
    /// <returns></returns>
    [UnitOfWork]
    public virtual async Task<EquityCardDistributionUserGroupsDto> GetUserGroupsAsync(Guid groupUserId, Guid userId)
    {
        EquityCardDistributionUserGroupsDto response = new EquityCardDistributionUserGroupsDto();
        try
        {
            // Both the record Id and the UserId must match. A valid record id paired with a
            // different user therefore returns the empty DTO, the same as an unknown id.
            var userGroups = await _equityCardDistributionUserGroupsRepository.FindAsync(x => x.Id == groupUserId && x.UserId == userId);
            if (userGroups == null)
            {
                return response;
            }
            var equityCardDistributionUserGroupsDto = ObjectMapper.Map<EquityCardDistributionUserGroups, EquityCardDistributionUserGroupsDto>(userGroups);
            response = equityCardDistributionUserGroupsDto;
            return response;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "获取权益卡分销用户分组异常");
            throw;
        }
    }
    
    /// <summary>
    /// 根据用户Id获取用户分销分组信息
    /// </summary>
    /// <param name="userId">用户Id</param>
    /// <returns>分组信息</returns>
    [UnitOfWork]
    public virtual async Task<EquityCardDistributionUserGroupsDto> GetUserGroupsByUserIdAsync(Guid userId)
    {
        EquityCardDistributionUserGroupsDto response = new EquityCardDistributionUserGroupsDto();
        try
        {
            // Matches on UserId alone, so no record id is needed; a user with no membership row
            // gets the empty DTO.
            var userGroups = await _equityCardDistributionUserGroupsRepository.FindAsync(x => x.UserId == userId);
            if (userGroups == null)
            {
                return response;
            }
            var equityCardDistributionUserGroupsDto = ObjectMapper.Map<EquityCardDistributionUserGroups, EquityCardDistributionUserGroupsDto>(userGroups);
            response = equityCardDistributionUserGroupsDto;
            return response;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "根据用户Id获取分销分组异常");
            throw;
        }
    }


}
