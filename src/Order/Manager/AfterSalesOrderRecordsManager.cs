using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Order.Manager;

/// <summary>
/// The steps of after-sale cases; the parcel tracking holds it, the after-sales services write with it. The caller
/// saves the steps through IAfterSalesOrderRecordsRepository.
/// </summary>
public class AfterSalesOrderRecordsManager : DomainService
{
    public Task<AfterSalesOrderRecords> CreateAsync(string siteCode, string channelCode, Guid afterSalesOrderId, string afterSalesOrderNo, AfterSaleType afterSaleType,
        AfterSaleStatus afterSaleStatus, string customerMessage, string businessMessage, string systemMessage, Guid logisticsId, string logisticsName,
        string logisticsCode, string logisticsNo, string mobile, string images, string remark, OperatorType operatorType, string errorMsg = "") =>
        Task.FromResult(new AfterSalesOrderRecords
        {
            SiteCode = siteCode,
            ChannelCode = channelCode,
            AfterSalesOrderId = afterSalesOrderId,
            AfterSalesOrderNo = afterSalesOrderNo,
            AfterSaleType = afterSaleType,
            AfterSaleStatus = afterSaleStatus,
            CustomerMessage = customerMessage,
            BusinessMessage = businessMessage,
            SystemMessage = systemMessage,
            LogisticsId = logisticsId,
            LogisticsName = logisticsName,
            LogisticsCode = logisticsCode,
            LogisticsNo = logisticsNo,
            Mobile = mobile,
            Images = images,
            Remark = remark,
            OperatorType = operatorType,
            ErrorMsg = errorMsg,
            CreateTime = DateTime.Now
        });

    /// <summary>
    /// Writes the step as the negotiation history shows it: who did what to which item, the money asked back, and
    /// the words the step carries.
    /// </summary>
    public Task NegotiationHistory(AfterSalesOrders afterSalesOrders, AfterSalesOrderRecords afterSalesOrderRecords, AfterSalesOrderGoods afterSalesOrderGoods,
        string operatorName, OperatorType operatorType)
    {
        afterSalesOrderRecords.OperatorName = operatorName;
        var words = new[] { afterSalesOrderRecords.CustomerMessage, afterSalesOrderRecords.BusinessMessage, afterSalesOrderRecords.SystemMessage, afterSalesOrderRecords.ErrorMsg }
            .Where(x => !string.IsNullOrEmpty(x));
        var goods = afterSalesOrderGoods == null ? string.Empty : $" {afterSalesOrderGoods.GoodsName} x{afterSalesOrderGoods.Count}";
        afterSalesOrderRecords.NegotiationHistory = $"{operatorType} {operatorName}: {afterSalesOrders.AfterSaleType} {afterSalesOrderRecords.AfterSaleStatus}{goods}, " +
                                                    $"{afterSalesOrders.RefundMoney:0.00} {string.Join("; ", words)}".TrimEnd();
        return Task.CompletedTask;
    }
}
