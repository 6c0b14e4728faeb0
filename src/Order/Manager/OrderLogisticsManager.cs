/*
 * Builds one OrderLogistics row per parcel by copying the given fields, with no checks and no
 * save.
 */
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.Order.Manager;

/// <summary>
/// Makes an order's parcel rows; the caller saves them through IOrderLogisticsRepository.
/// </summary>
public class OrderLogisticsManager : DomainService
{
    /// <summary>
    /// logisticsInfo defaults to an empty string, so a caller with no info to give stores empty
    /// text rather than null.
    /// </summary>
    public Task<OrderLogistics> CreateAsync(string siteCode, Guid orderId, string no, Guid logisticsId, string logisticsName, string logisticsCode, string logisticsNo,
        string logisticsInfo = "") =>
        Task.FromResult(new OrderLogistics
        {
            SiteCode = siteCode,
            OrderId = orderId,
            No = no,
            LogisticsId = logisticsId,
            LogisticsName = logisticsName,
            LogisticsCode = logisticsCode,
            LogisticsNo = logisticsNo,
            LogisticsInfo = logisticsInfo
        });
}
