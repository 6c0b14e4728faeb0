/*
 * A withdrawal as returned to the user, filled from UserWithdrawal by matching names, carrying the
 * fee split and both status tracks.
 */
using QuaviNia.XTime.Common.Enum;
using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.User.Dto;

/// <summary>
/// A withdrawal record as a payout's first step returns it.
/// </summary>
public class UserWithdrawalDto
{
    public Guid Id { get; set; }

    public Guid UserId { get; set; }

    public decimal Capital { get; set; }

    public decimal ActualAmount { get; set; }

    public decimal ChargeAmount { get; set; }

    public decimal FeeRate { get; set; }

    /// <summary>
    /// Generated as W, a 14-digit local timestamp and six random digits, unless a number is
    /// supplied.
    /// </summary>
    public string UserWithdrawalNumber { get; set; }

    public UserWithdrawalStatus Status { get; set; }

    public AuditStatusEnum? AuditStatus { get; set; }

    public TransferStatusEnum? TransferStatus { get; set; }

    public DateTime CreationTime { get; set; }
}
