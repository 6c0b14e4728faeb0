using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// A play of a lottery game by a user, and the prize it won.
/// </summary>
public class ProbabilityGameRecords : FullAuditedAggregateRoot<Guid>
{
    public string SiteCode { get; set; }

    public Guid GameId { get; set; }

    public Guid UserId { get; set; }

    public string UserName { get; set; }

    public int DeductPointCount { get; set; }

    public int RewardPointCount { get; set; }

    public decimal Capital { get; set; }

    public bool IsWin { get; set; }

    public Guid PrizeId { get; set; }

    public string PrizeName { get; set; }

    public string Remark { get; set; }

    public Guid? RelateId { get; set; }

    public string RelatedName { get; set; }

    public PrizeType PrizeType { get; set; }

    public PrizeReceiveStatus PrizeReceiveStatus { get; set; }

    /// <summary>The order code's name of PrizeReceiveStatus.</summary>
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public PrizeReceiveStatus Status { get => PrizeReceiveStatus; set => PrizeReceiveStatus = value; }

    public DateTime CreateDate { get; set; }
}
