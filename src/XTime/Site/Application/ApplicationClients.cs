using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Site.Application;

/// <summary>
/// A client of an application (for example a mini program) with its own user logins.
/// </summary>
public class ApplicationClients : AggregateRoot<Guid>
{
    public Guid ApplicationId { get; set; }

    protected ApplicationClients()
    {
    }

    public ApplicationClients(Guid id) : base(id)
    {
    }
}
