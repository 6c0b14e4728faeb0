using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// An equity card a user holds, and when it is valid; Config (JSON) holds what the holder filled in, OrderNo the
/// order it was bought with.
/// </summary>
public class EquityCardRecords : FullAuditedAggregateRoot<Guid>
{
    public Guid UserId { get; set; }

    public Guid EquityCardId { get; set; }

    public DateTime ValidityStartTime { get; set; }

    public DateTime ValidityEndTime { get; set; }

    public string SiteCode { get; set; }

    public string UserName { get; set; }

    public string EquityCardName { get; set; }

    public string Config { get; set; }

    public string Remark { get; set; }

    public DateTime CreateDate { get; set; }

    public string OrderNo { get; set; }

    public string UnionId { get; set; }

    /// <summary>Whether the card was handed out (released) to the holder.</summary>
    public bool? IsRelease { get; set; }

    public void SetConfig(string config) => Config = config;
}
