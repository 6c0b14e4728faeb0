using QuaviNia.XTime.Shop.Exceptions;
using QuaviNia.XTime.Shop.User;
using QuaviNia.XTime.Shop.User.Enum;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Distribution.Manager;

/// <summary>
/// Makes salespeople (one per user and site, enabled and waiting for review) and changes their inviter and team.
/// The caller saves.
/// </summary>
public class DistributionGroupsUserManager : DomainService
{
    private readonly IDistributionUserGroupsRepository _userGroupsRepository;
    private readonly IDistributionGroupsRepository _groupsRepository;
    private readonly IUsersRepository _usersRepository;

    public DistributionGroupsUserManager(IDistributionUserGroupsRepository userGroupsRepository, IDistributionGroupsRepository groupsRepository, IUsersRepository usersRepository)
    {
        _userGroupsRepository = userGroupsRepository;
        _groupsRepository = groupsRepository;
        _usersRepository = usersRepository;
    }

    public async Task<DistributionUserGroups> CreateAsync(string siteCode, Guid userId)
    {
        if (await _userGroupsRepository.FindAsync(x => x.UserId == userId && x.SiteCode == siteCode).ConfigureAwait(false) != null)
        {
            throw new DataAlreadyExistsErrorException("distributionUser");
        }

        return new DistributionUserGroups
        {
            UserId = userId,
            SiteCode = siteCode,
            Status = DistributionUserStatus.Enabled,
            ReviewStatus = DistributionUserReviewStatus.Pending
        };
    }

    /// <summary>
    /// The user of the phone number becomes the inviter; the chain's first inviter is the inviter's own first
    /// inviter on the site, or the inviter when they have none.
    /// </summary>
    public async Task UpdateInviterUser(DistributionUserGroups userGroup, string inviterPhone)
    {
        var inviter = await _usersRepository.FindAsync(x => x.PhoneNumber == inviterPhone).ConfigureAwait(false);
        if (inviter == null)
        {
            throw new DataNotExistsErrorException(nameof(inviter));
        }

        var inviterGroup = await _userGroupsRepository.FindAsync(x => x.UserId == inviter.Id && x.SiteCode == userGroup.SiteCode).ConfigureAwait(false);
        userGroup.InviterId = inviter.Id;
        userGroup.RootInviterId = inviterGroup?.RootInviterId ?? inviter.Id;
    }

    public async Task UpdateGroup(DistributionUserGroups userGroup, Guid groupId)
    {
        var group = await _groupsRepository.FindAsync(groupId).ConfigureAwait(false);
        if (group == null)
        {
            throw new DataNotExistsErrorException(nameof(group));
        }

        userGroup.GroupId = group.Id;
    }
}
