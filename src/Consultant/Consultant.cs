using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Consultant;

/// <summary>
/// A consultant who looks after card holders.
/// </summary>
public class Consultant : FullAuditedAggregateRoot<Guid>
{
    public string ConsultantName { get; set; }
}

/// <summary>
/// A card holder looked after by a consultant.
/// </summary>
public class ConsultantUser : FullAuditedAggregateRoot<Guid>
{
    public Guid UserId { get; set; }

    public Guid ConsultantId { get; set; }
}
