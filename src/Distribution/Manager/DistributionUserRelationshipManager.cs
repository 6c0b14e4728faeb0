using QuaviNia.XTime.Shop.User;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Distribution.Manager;

/// <summary>
/// Binds a user to the owner of an invite code on a site; the caller saves the rows.
/// </summary>
public class DistributionUserRelationshipManager : DomainService
{
    private readonly IDistributionUserCodesRepository _userCodesRepository;
    private readonly IDistributionUserRelationshipRepository _relationshipRepository;
    private readonly IUsersRepository _usersRepository;

    public DistributionUserRelationshipManager(IDistributionUserCodesRepository userCodesRepository, IDistributionUserRelationshipRepository relationshipRepository, IUsersRepository usersRepository)
    {
        _userCodesRepository = userCodesRepository;
        _relationshipRepository = relationshipRepository;
        _usersRepository = usersRepository;
    }

    /// <summary>
    /// The Layer 1 row to the code's owner and, when the owner was invited on the site, the Layer 2 row to the
    /// owner's inviter. Null for an unknown code or the user's own code.
    /// </summary>
    public async Task<IEnumerable<DistributionUserRelationship>> CreateAsync(string siteCode, Guid userId, string inviterCode)
    {
        var userCode = await _userCodesRepository.FindAsync(x => x.Code == inviterCode).ConfigureAwait(false);
        if (userCode == null || userCode.UserId == userId)
        {
            return null;
        }

        var userName = (await _usersRepository.FindAsync(x => x.Id == userId).ConfigureAwait(false))?.Name;
        var relationships = new List<DistributionUserRelationship>
        {
            await CreateRowAsync(siteCode, userId, userName, userCode.UserId, 1).ConfigureAwait(false)
        };

        var inviterLink = await _relationshipRepository.FindAsync(x => x.UserId == userCode.UserId && x.Layer == 1
            && x.SiteCode == siteCode && x.Status == DistributionUserRelationshipStatusEmnu.Normal).ConfigureAwait(false);
        if (inviterLink?.InviterId != null && inviterLink.InviterId != userId)
        {
            relationships.Add(await CreateRowAsync(siteCode, userId, userName, inviterLink.InviterId.Value, 2).ConfigureAwait(false));
        }

        return relationships;
    }

    private async Task<DistributionUserRelationship> CreateRowAsync(string siteCode, Guid userId, string userName, Guid inviterId, int layer) =>
        new()
        {
            SiteCode = siteCode,
            UserId = userId,
            UserName = userName,
            InviterId = inviterId,
            InviterName = (await _usersRepository.FindAsync(x => x.Id == inviterId).ConfigureAwait(false))?.Name,
            Layer = layer,
            Status = DistributionUserRelationshipStatusEmnu.Normal,
            CreateDate = DateTime.Now
        };
}
