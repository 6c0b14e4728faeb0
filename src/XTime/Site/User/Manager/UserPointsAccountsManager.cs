using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Site.User.Manager;

/// <summary>
/// The Site module's manager of users' points accounts; the sign-in service holds it and calls none of its members.
/// </summary>
public class UserPointsAccountsManager : DomainService
{
}
