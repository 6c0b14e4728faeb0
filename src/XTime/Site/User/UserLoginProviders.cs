using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Site.User;

/// <summary>
/// A user's login through an application client, with the ids WeChat gives it.
/// </summary>
public class UserLoginProviders : AggregateRoot<Guid>
{
    public Guid ApplicationClientId { get; set; }

    public string UnionId { get; set; }

    public string Openid { get; set; }

    protected UserLoginProviders()
    {
    }

    public UserLoginProviders(Guid id) : base(id)
    {
    }
}
