using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Shop;

/// <summary>
/// A user's daily sign-in on a site, made that day or supplemented later with a card; CreateTime is the day it counts for.
/// </summary>
public class SignIn : FullAuditedAggregateRoot<Guid>
{
    public string SiteCode { get; set; }

    public Guid UserId { get; set; }

    public SignInType Type { get; set; }

    public DateTime CreateTime { get; set; }
}

/// <summary>
/// A prize a sign-in won by a rule: points, or a supplement card that is used up when a missed day is signed.
/// </summary>
public class SignInPrize : FullAuditedAggregateRoot<Guid>
{
    public string SiteCode { get; set; }

    public Guid SignInId { get; set; }

    public Guid UserId { get; set; }

    public Guid RuleId { get; set; }

    public SignInPrizeType PrizeType { get; set; }

    public int Count { get; set; }

    public bool IsUsed { get; set; }
}

/// <summary>
/// A sign-in rule: after Days signed in a row (every Days when it loops) the prizes of its SignInPrizeConfig (JSON).
/// </summary>
public class SignInRules : FullAuditedAggregateRoot<Guid>
{
    public string SiteCode { get; set; }

    public string Name { get; set; }

    public string Synopsis { get; set; }

    public int Days { get; set; }

    public string SignInPrizeConfig { get; set; }

    public int Sort { get; set; }

    public bool IsLoop { get; set; }
}
