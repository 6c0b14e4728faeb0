using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations.Schema;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Auditing;

namespace QuaviNia.XTime.Shop.User;

/// <summary>
/// A user's money in the shop. Two models stand side by side: Balance and BalanceFrozen (payouts, freezing)
/// and Capital with its non-withdrawable part CapitalNonWithdrawal (commission income, withdrawal requests);
/// and the user's site, nickname and mobile as the salesperson's member list shows them.
/// </summary>
public class UserExtends : AggregateRoot<Guid>
{
    public Guid UserId { get; set; }

    public decimal Balance { get; set; }

    public decimal BalanceFrozen { get; set; }

    public decimal Capital { get; set; }

    public decimal CapitalNonWithdrawal { get; set; }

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
