using Microsoft.EntityFrameworkCore;

namespace QuaviNia.XTime.Shop.Domain.Users;

/// <summary>
/// The name and picture a user shows, kept in the user's row.
/// </summary>
[Owned]
public class UserProfile
{
    public string RealName { get; set; }

    public string PictureUrl { get; set; }
}
