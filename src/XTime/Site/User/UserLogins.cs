using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Site.User;

/// <summary>
/// A sign-in of a user account; the admin order service holds its repository.
/// </summary>
public class UserLogins : Entity<Guid>
{
}
