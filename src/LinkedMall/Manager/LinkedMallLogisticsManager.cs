/*
 * Builds one LinkedMallLogistics entity from strings the caller supplies, with no parsing, lookup
 * or I/O.
 */
using Volo.Abp.Domain.Services;

namespace QuaviNia.XTime.Shop.LinkedMall.Manager;

/// <summary>
/// Makes the rows of parcels the mall shipped; the caller saves them through ILinkedMallLogisticsRepository.
/// </summary>
public class LinkedMallLogisticsManager : DomainService
{
    /// <summary>
    /// Each call makes a new row, so recording the same mail number twice gives two rows; nothing
    /// here checks for an earlier one.
    /// </summary>
    public Task<LinkedMallLogistics> CreateAsync(string siteCode, string channelCode, string mainDistributionOrderId, string subDistributionOrderId,
        string mailNo, string logisticsCompanyName, string companyCode, string modifiedTime) =>
        Task.FromResult(new LinkedMallLogistics
        {
            SiteCode = siteCode,
            ChannelCode = channelCode,
            MainDistributionOrderId = mainDistributionOrderId,
            SubDistributionOrderId = subDistributionOrderId,
            MailNo = mailNo,
            LogisticsCompanyName = logisticsCompanyName,
            CompanyCode = companyCode,
            ModifiedTime = modifiedTime
        });
}
