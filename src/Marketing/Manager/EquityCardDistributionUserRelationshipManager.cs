using QuaviNia.XTime.Shop.Distribution;
using QuaviNia.XTime.Shop.User;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Marketing.Manager;

/// <summary>
/// Binds a user to the card holder whose invite code they used, on a site; the caller saves the rows.
/// </summary>
public class EquityCardDistributionUserRelationshipManager : DomainService
{
    private readonly IEquityCardDistributionUserCodesRepository _userCodesRepository;
    private readonly IEquityCardDistributionUserRelationshipRepository _relationshipRepository;
    private readonly IUsersRepository _usersRepository;

    public EquityCardDistributionUserRelationshipManager(IEquityCardDistributionUserCodesRepository userCodesRepository,
        IEquityCardDistributionUserRelationshipRepository relationshipRepository, IUsersRepository usersRepository)
    {
        _userCodesRepository = userCodesRepository;
        _relationshipRepository = relationshipRepository;
        _usersRepository = usersRepository;
    }

    /// <summary>
    /// The Layer 1 row to the code's owner and, when the owner was invited on the site, the Layer 2 row to the
    /// owner's inviter. Null for an unknown code or the user's own code.
    /// </summary>
    public async Task<List<EquityCardDistributionUserRelationship>> CreateAsync(string siteCode, Guid userId, string inviterCode)
    {
        var userCode = await _userCodesRepository.FindAsync(x => x.Code == inviterCode).ConfigureAwait(false);
        if (userCode == null || userCode.UserId == userId)
        {
            return null;
        }

        var user = await _usersRepository.FindAsync(x => x.Id == userId).ConfigureAwait(false);
        var relationships = new List<EquityCardDistributionUserRelationship>
        {
            await CreateRowAsync(siteCode, userId, user, userCode.UserId, 1).ConfigureAwait(false)
        };

        var inviterLink = await _relationshipRepository.FindAsync(x => x.UserId == userCode.UserId && x.Layer == 1
            && x.SiteCode == siteCode && x.Status == DistributionUserRelationshipStatusEmnu.Normal).ConfigureAwait(false);
        if (inviterLink?.InviterId != null && inviterLink.InviterId != userId)
        {
            relationships.Add(await CreateRowAsync(siteCode, userId, user, inviterLink.InviterId.Value, 2).ConfigureAwait(false));
        }

        return relationships;
    }

    private async Task<EquityCardDistributionUserRelationship> CreateRowAsync(string siteCode, Guid userId, Domain.Users.Users user, Guid inviterId, int layer) =>
        new()
        {
            SiteCode = siteCode,
            UserId = userId,
            UserName = user?.Name,
            UserPhone = user?.PhoneNumber,
            InviterId = inviterId,
            InviterName = (await _usersRepository.FindAsync(x => x.Id == inviterId).ConfigureAwait(false))?.Name,
            Layer = layer,
            Status = DistributionUserRelationshipStatusEmnu.Normal,
            CreateDate = DateTime.Now
        };
}
