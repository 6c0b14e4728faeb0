using System.ComponentModel.DataAnnotations.Schema;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Auditing;

namespace QuaviNia.XTime.Shop.User;

/// <summary>
/// A user's money in the shop: Balance is withdrawable, BalanceFrozen not (payouts, freezing); the shop side
/// reads the same wallet as Capital (both together) and CapitalNonWithdrawal (the frozen part);
/// and the user's site, nickname and mobile as the salesperson's member list shows them.
/// </summary>
public class UserExtends : AggregateRoot<Guid>
{
    public Guid UserId { get; set; }

    public decimal Balance { get; set; }

    public decimal BalanceFrozen { get; set; }

    [NotMapped]
    public decimal Capital => Balance + BalanceFrozen;

    [NotMapped]
    public decimal CapitalNonWithdrawal => BalanceFrozen;

    public string Avatar { get; set; }

    public string SiteCode { get; set; }

    public string Nickname { get; set; }

    public string Mobile { get; set; }

    public DateTime CreationTime { get; set; }

    [NotMapped]
    public DateTime CreateTime { get => CreationTime; set => CreationTime = value; }

    [NotMapped]
    public string AvatarFileId { get => Avatar; set => Avatar = value; }

    /// <summary>Avatar under the card pages' name (computed column).</summary>
    public string AvatarUrl { get; set; }

    public string UnionId { get; set; }

    public string WeChatNickName { get; set; }
}
