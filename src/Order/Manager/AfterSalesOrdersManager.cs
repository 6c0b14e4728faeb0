/*
 * Creates after-sale cases with a fresh Guid and business number, and changes their case status,
 * refund status and finish time in memory. UpdateAfterSaleStatus also has
 * AfterSalesOrderRecordsManager build a record of the move, while UpdateAfterSaleStatusChange
 * changes the status alone and leaves no record. Nothing here saves, so the caller must persist
 * the changed case and, after UpdateAfterSaleStatus, the returned record too.
 */
using QuaviNia.XTime.Common.Helper.IdHelp;
using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Order.Manager;

/// <summary>
/// Opens after-sale cases and moves them; a move makes the step to record. The caller saves both.
/// </summary>
public class AfterSalesOrdersManager : DomainService
{
    private readonly AfterSalesOrderRecordsManager _afterSalesOrderRecordsManager;

    public AfterSalesOrdersManager(AfterSalesOrderRecordsManager afterSalesOrderRecordsManager)
    {
        _afterSalesOrderRecordsManager = afterSalesOrderRecordsManager;
    }

    /// <summary>
    /// Id comes from Guid.NewGuid() through the constructor, so the case's Id can be copied into
    /// linked rows such as AfterSalesOrderGoods before the case is saved.
    /// </summary>
    public Task<AfterSalesOrders> CreateAsync(string siteCode, string channelCode, AfterSaleStatus afterSaleStatus, RefundStatus refundStatus, AfterSaleType afterSaleType,
        AfterSaleGoodsStatus afterSaleGoodsStatus, string afterSaleReason, string message, string images, int skuCount, decimal refundMoney, Guid totalOrderId,
        string totalNo, Guid orderId, string orderNo, Guid shopOrderGoodsId, OperatorType operatorType) =>
        Task.FromResult(new AfterSalesOrders(Guid.NewGuid())
        {
            No = IdWorkHelper.CreateBusinessNo(IdWorkHelper.Create().NextId().ToString()),
            SiteCode = siteCode,
            ChannelCode = channelCode,
            AfterSaleStatus = afterSaleStatus,
            RefundStatus = refundStatus,
            AfterSaleType = afterSaleType,
            AfterSaleGoodsStatus = afterSaleGoodsStatus,
            AfterSaleReason = afterSaleReason,
            Message = message,
            Images = images,
            SkuCount = skuCount,
            RefundMoney = refundMoney,
            TotalOrderId = totalOrderId,
            TotalNo = totalNo,
            OrderId = orderId,
            OrderNo = orderNo,
            ShopOrderGoodsId = shopOrderGoodsId,
            OperatorType = operatorType
        });

    /// <summary>
    /// Moves the case and returns the step that records the move, with the return parcel when there is one.
    /// </summary>
    public Task<AfterSalesOrderRecords> UpdateAfterSaleStatus(AfterSalesOrders afterSalesOrders, AfterSaleStatus afterSaleStatus, Guid logisticsId, string logisticsNo,
        string customerMessage, string businessMessage, OperatorType operatorType)
    {
        // The case's status is set before the record is built, and the same new status goes into
        // the record, so the two agree. The record also copies the case's site, channel, Id, No
        // and type.
        afterSalesOrders.AfterSaleStatus = afterSaleStatus;
        // Empty strings fill the record fields this move has no data for. logisticsId is not
        // nullable, so a move with no return parcel still has to pass some Guid.
        return _afterSalesOrderRecordsManager.CreateAsync(afterSalesOrders.SiteCode, afterSalesOrders.ChannelCode, afterSalesOrders.Id, afterSalesOrders.No,
            afterSalesOrders.AfterSaleType, afterSaleStatus, customerMessage, businessMessage, string.Empty, logisticsId, string.Empty, string.Empty, logisticsNo,
            string.Empty, string.Empty, string.Empty, operatorType);
    }

    /// <summary>
    /// Makes the same change as UpdateAfterSaleStatus but builds no record, so the move leaves no
    /// history step.
    /// </summary>
    public Task UpdateAfterSaleStatusChange(AfterSalesOrders afterSalesOrders, AfterSaleStatus afterSaleStatus)
    {
        afterSalesOrders.AfterSaleStatus = afterSaleStatus;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Sets FinishTime only and leaves the case status untouched, so the status must be moved
    /// separately.
    /// </summary>
    public Task UpdateAfterSaleOrderFinishTime(AfterSalesOrders afterSalesOrders, DateTime finishTime)
    {
        afterSalesOrders.FinishTime = finishTime;
        return Task.CompletedTask;
    }

    public Task UpdateAfterSaleOrderRefundStatus(AfterSalesOrders afterSalesOrders, RefundStatus refundStatus)
    {
        afterSalesOrders.RefundStatus = refundStatus;
        return Task.CompletedTask;
    }
}
