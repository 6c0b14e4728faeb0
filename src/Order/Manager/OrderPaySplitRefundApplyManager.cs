/*
 * Builds split-refund application rows that always begin as Pending, then moves them to another
 * status with an optional error message, in memory only.
 */
using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Order.Manager;

/// <summary>
/// Makes and moves BaoFu split-refund applications; the caller saves them through IOrderPaySplitRefundApplyRepository.
/// </summary>
public class OrderPaySplitRefundApplyManager : DomainService
{
    public Task<OrderPaySplitRefundApply> CreateAsync(Guid totalOrderId, Guid afterSaleOrderId, string refundTradeId, string refundOrderId, string refundReason,
        decimal refundAmount) =>
        Task.FromResult(new OrderPaySplitRefundApply
        {
            TotalOrderId = totalOrderId,
            AfterSaleOrderId = afterSaleOrderId,
            RefundTradeId = refundTradeId,
            RefundOrderId = refundOrderId,
            RefundReason = refundReason,
            RefundAmount = refundAmount,
            Status = OrderPaySplitRefundApplyStatus.Pending
        });

    /// <summary>
    /// ErrorMsg is overwritten on every call, so moving to a new status without a message clears
    /// any earlier error to an empty string.
    /// </summary>
    public Task UpdateStatusAsync(OrderPaySplitRefundApply apply, OrderPaySplitRefundApplyStatus status, string errorMsg = "")
    {
        apply.Status = status;
        apply.ErrorMsg = errorMsg;
        return Task.CompletedTask;
    }
}
