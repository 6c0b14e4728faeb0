using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// An order line placed through a group solitaire.
/// </summary>
public class GroupSolitaireOrder : FullAuditedAggregateRoot<Guid>
{
    public string SiteCode { get; set; }

    public Guid GroupSolitaireId { get; set; }

    public Guid OrderId { get; set; }

    public Guid GoodsId { get; set; }

    public Guid SkuId { get; set; }
}
