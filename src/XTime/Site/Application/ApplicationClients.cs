using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Site.Application;

/// <summary>
/// A client of an application (for example a mini program) with its own user logins.
/// </summary>
public class ApplicationClients : AggregateRoot<Guid>
{
    public Guid ApplicationId { get; set; }

    public string Code { get; set; }

    /// <summary>JSON of ApplicationClientConfigDto (the platform's app id).</summary>
    public string Config { get; set; }

    protected ApplicationClients()
    {
    }

    public ApplicationClients(Guid id) : base(id)
    {
    }
}
