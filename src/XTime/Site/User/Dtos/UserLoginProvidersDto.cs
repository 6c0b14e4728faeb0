namespace QuaviNia.XTime.Site.User.Dtos;

/// <summary>
/// A user's login through an application client.
/// </summary>
public class UserLoginProvidersDto
{
    public Guid Id { get; set; }

    public Guid ApplicationClientId { get; set; }

    public string UnionId { get; set; }

    public string Openid { get; set; }
}
