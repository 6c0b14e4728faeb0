/*
 * Holds one user withdrawal as an ABP full-audited aggregate keyed by Guid, so its base adds
 * creation, change and soft-delete audit fields. The decimal amounts Capital, ActualAmount,
 * ChargeAmount and FeeRate sit side by side, and no code here links them to each other. The
 * parameterless constructor is protected, so other code can create one only through the
 * constructor that takes an id.
 */
using QuaviNia.XTime.Common.Enum;
using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.User;

/// <summary>
/// A withdrawal: the request under admin review (Status) and its payout (AuditStatus, TransferStatus).
/// </summary>
public class UserWithdrawal : FullAuditedAggregateRoot<Guid>
{
    public Guid UserId { get; set; }

    public string SiteCode { get; set; }

    public Guid ClientId { get; set; }

    public Guid ApplicationId { get; set; }

    public decimal Capital { get; set; }

    public decimal ActualAmount { get; set; }

    public decimal ChargeAmount { get; set; }

    public decimal FeeRate { get; set; }

    public int TransactionDays { get; set; }

    public UserWithdrawalStatus Status { get; set; }

    public WithdrawalType Type { get; set; }

    public string Synopsis { get; set; }

    public string UserWithdrawalNumber { get; set; }

    public AuditStatusEnum? AuditStatus { get; set; }

    public TransferStatusEnum? TransferStatus { get; set; }

    public string FailReason { get; set; }

    public string FailSubCode { get; set; }

    protected UserWithdrawal()
    {
    }

    public UserWithdrawal(Guid id) : base(id)
    {
    }
}
