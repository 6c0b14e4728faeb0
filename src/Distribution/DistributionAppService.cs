/*
 * Records and reads the calling user's distribution-group membership. CreateAsync asks
 * DistributionGroupsUserManager to build a membership for the given site code and the caller's id,
 * stores it, and reports success as a flag. SelectAsync loads the caller's membership and adds the
 * user's name and the group's name from two other repositories. Both methods need an authenticated
 * caller whose CurrentUser.Id has a value. Both catch every exception and log it, then return the
 * default DTO, so callers never receive an exception from these methods.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.Identity;
using Volo.Abp.Uow;
using QuaviNia.XTime.Shop.Distribution.Dto;
using QuaviNia.XTime.Shop.Distribution.Interface;
using QuaviNia.XTime.Shop.Distribution.Manager;
using QuaviNia.XTime.Shop.User;

namespace QuaviNia.XTime.Shop.Distribution
{
    [Authorize]
    public class DistributionAppService : ApplicationService, IDistributionAppService
    {
        private readonly IDistributionUserGroupsRepository _userGroupsRepository;
        private readonly IUsersRepository _userRepository;
        private readonly ILogger<DistributionAppService> _logger;
        private readonly IDistributionGroupsRepository _groupsRepository;
        private readonly DistributionGroupsUserManager _distributionGroupsUserManager;

        public DistributionAppService(IDistributionUserGroupsRepository distributionUserGroupsRepository, IUsersRepository identityUserRepository, ILogger<DistributionAppService> logger, IDistributionGroupsRepository distributionGroupsRepository, DistributionGroupsUserManager distributionGroupsUserManager)
        {
            _userGroupsRepository = distributionUserGroupsRepository;
            _userRepository = identityUserRepository;
            _logger = logger;
            _groupsRepository = distributionGroupsRepository;
            _distributionGroupsUserManager = distributionGroupsUserManager;
        }

        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task<CreateUpdateDistributionGroupsUserResponseDto> CreateAsync(DistributionGroupUserCreateRequestDto input)
        {
            CreateUpdateDistributionGroupsUserResponseDto response = new CreateUpdateDistributionGroupsUserResponseDto();
            try
            {
                // CurrentUser.Id!.Value throws when the caller has no id. The catch below handles
                // that like any other failure, so the method returns the default response.
                var usergroup = await _distributionGroupsUserManager.CreateAsync(input.SiteCode, CurrentUser.Id!.Value).ConfigureAwait(false);

                var result = await _userGroupsRepository.InsertAsync(usergroup).ConfigureAwait(false);
                // Result is true when the inserted entity comes back with an Id other than
                // Guid.Empty.
                response = new CreateUpdateDistributionGroupsUserResponseDto() { Result = result?.Id != Guid.Empty };
            }
            catch (Exception e)
            {
                // The exception is swallowed here. The method returns the DTO built before the try
                // block, so its Result keeps that type's default value.
                _logger.LogError(e, $"添加分销员出现异常");
            }
            return response;
        }

        [UnitOfWork]
        [RemoteService(false)]
        public virtual async Task<DistributionGroupsUserDto> SelectAsync()
        {
            DistributionGroupsUserDto response = new DistributionGroupsUserDto();
            try
            {
                // At most one membership per user is read. When the caller has none, an empty DTO
                // is returned and no name lookups run.
                var userGroup = await _userGroupsRepository.FindAsync(x => x.UserId == CurrentUser.Id!.Value).ConfigureAwait(false);
                if (userGroup == null)
                {
                    return response;
                }

                var dto = ObjectMapper.Map<DistributionUserGroups, DistributionGroupsUserDto>(userGroup);

                // The user and group lookups are independent. If either record is missing, only
                // that field is null and the rest of the DTO is still returned.
                dto.Name = (await _userRepository.FindAsync(x => x.Id == userGroup.UserId).ConfigureAwait(false))?.Name;
                dto.GroupName = (await _groupsRepository.FindAsync(userGroup.GroupId).ConfigureAwait(false))?.Name;
                response = dto;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"获取当前用户分销员信息出现异常");
            }

            return response;
        }
    }
}
