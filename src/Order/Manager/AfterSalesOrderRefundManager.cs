/*
 * Builds AfterSalesOrderRefund entities from caller data and changes their RefundStatus in memory.
 * Neither method saves, so the caller must write through the repository for a change to persist.
 */
using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Order.Manager;

/// <summary>
/// Makes and moves the refund of an after-sale case; the caller saves it through IAfterSalesOrderRefundRepository.
/// </summary>
public class AfterSalesOrderRefundManager : DomainService
{
    /// <summary>
    /// The starting status is whatever the caller passes rather than a fixed value, and Id is left
    /// unset.
    /// </summary>
    public Task<AfterSalesOrderRefund> CreateAsync(Guid afterSalesOrderId, string afterSalesOrderNo, string refundNo, string refundOrderId, string refundReason,
        string tradeNo, string totalNo, decimal refundMoney, RefundStatus refundStatus, string remark) =>
        Task.FromResult(new AfterSalesOrderRefund
        {
            AfterSalesOrderId = afterSalesOrderId,
            AfterSalesOrderNo = afterSalesOrderNo,
            RefundNo = refundNo,
            RefundOrderId = refundOrderId,
            RefundReason = refundReason,
            TradeNo = tradeNo,
            TotalNo = totalNo,
            RefundMoney = refundMoney,
            RefundStatus = refundStatus,
            Remark = remark
        });

    /// <summary>
    /// Overwrites the status with no check on the current one, so any status may follow any other.
    /// </summary>
    public Task UpdateStatusAsync(AfterSalesOrderRefund afterSalesOrderRefund, RefundStatus refundStatus)
    {
        afterSalesOrderRefund.RefundStatus = refundStatus;
        return Task.CompletedTask;
    }
}
