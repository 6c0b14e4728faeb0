using QuaviNia.XTime.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// A group solitaire (群接龙) a distributor runs from StartTime to EndTime: a list of SKUs that people sign up to buy.
/// </summary>
public class GroupSolitaire : FullAuditedAggregateRoot<Guid>
{
    public string SiteCode { get; set; }

    public string Title { get; set; }

    public string Synopsis { get; set; }

    /// <summary>
    /// The pictures, comma-separated.
    /// </summary>
    public string Images { get; set; }

    public DateTime StartTime { get; set; }

    public DateTime EndTime { get; set; }

    public Guid DistributionUserId { get; set; }

    public bool IsPublic { get; set; }

    public Status Status { get; set; }

    public DateTime CreateTime { get; set; }

    /// <summary>
    /// The latest sign-ups, JSON of a list of ShopGroupSolitaireGoodsConfig.
    /// </summary>
    public string OrderGoodsJson { get; set; }

    public int JoinCount { get; set; }

    public int VisitCount { get; set; }
}
