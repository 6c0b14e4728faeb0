using QuaviNia.XTime.Enum;
using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// A lottery game of a site: from StartDate to EndDate a player may play JoinLimitTime times per JoinType period
/// and TotalJoinLimitTime times in all (0: no limit), for DeductionPointCount points a play.
/// </summary>
public class ProbabilityGames : FullAuditedAggregateRoot<Guid>
{
    public string SiteCode { get; set; }

    public string Name { get; set; }

    public string Code { get; set; }

    public int Type { get; set; }

    public int DeductionPointCount { get; set; }

    public string Synopsis { get; set; }

    public DateTime StartDate { get; set; }

    public DateTime EndDate { get; set; }

    public ProbabilityGamesJoinType JoinType { get; set; }

    public int JoinLimitTime { get; set; }

    public int TotalJoinLimitTime { get; set; }

    /// <summary>
    /// The game's look and options, JSON.
    /// </summary>
    public string Config { get; set; }

    public int WinCount { get; set; }

    public string Rules { get; set; }

    public string ShareTitle { get; set; }

    public string ShareDescription { get; set; }

    public string ThumbImg { get; set; }

    public Status Status { get; set; }
}
