using System.ComponentModel.DataAnnotations.Schema;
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

    public Guid UserId { get; set; }

    public DateTime SubscribeTime { get; set; }

    /// <summary>The order code's name of Openid.</summary>
    [NotMapped]
    public string OpenId { get => Openid; set => Openid = value; }

    protected UserLoginProviders()
    {
    }

    public UserLoginProviders(Guid id) : base(id)
    {
    }
}
