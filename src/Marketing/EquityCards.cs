using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// A member (equity) card; goods and SKUs carry their prices per card.
/// </summary>
public class EquityCards : FullAuditedAggregateRoot<Guid>
{
    public string Name { get; set; }

    public string ICO { get; set; }

    public string Synopsis { get; set; }

    /// <summary>
    /// What activating the card costs.
    /// </summary>
    public decimal Price { get; set; }
}
