using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// A prize of a lottery game, drawn at Rate percent; Count are given out in all and RemainderCount are left.
/// </summary>
public class ProbabilityGamePrizes : FullAuditedAggregateRoot<Guid>
{
    public string SiteCode { get; set; }

    public Guid GameId { get; set; }

    public string Name { get; set; }

    public string Thumb { get; set; }

    public PrizeType Type { get; set; }

    public Guid? RelateId { get; set; }

    public string RelatedName { get; set; }

    public int PointCount { get; set; }

    public decimal Capital { get; set; }

    public int Count { get; set; }

    public int UsedCount { get; set; }

    public int RemainderCount { get; set; }

    public decimal Rate { get; set; }

    public int Sort { get; set; }
}
