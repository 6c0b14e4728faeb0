using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Site.Application;

/// <summary>
/// An application (an app of the platform) that users sign in to through its clients.
/// </summary>
public class Applications : AggregateRoot<Guid>
{
    protected Applications()
    {
    }

    public Applications(Guid id) : base(id)
    {
    }

    /// <summary>The code the application's payment settings name it by.</summary>
    public string Code { get; set; }

    /// <summary>The tenant the application's payments are made for.</summary>
    public Guid? TenantId { get; set; }
}
