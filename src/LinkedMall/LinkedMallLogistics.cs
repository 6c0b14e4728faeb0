/*
 * Keeps one shipment row for a sub-order, tied to the mall by string order ids and given ABP's
 * full auditing with soft deletion.
 */
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.LinkedMall;

/// <summary>
/// The parcel the mall shipped a sub-order in.
/// </summary>
public class LinkedMallLogistics : FullAuditedAggregateRoot<Guid>
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public string MainDistributionOrderId { get; set; }

    public string SubDistributionOrderId { get; set; }

    public string MailNo { get; set; }

    public string LogisticsCompanyName { get; set; }

    public string CompanyCode { get; set; }

    /// <summary>
    /// Stored as text, not as a DateTime.
    /// </summary>
    public string ModifiedTime { get; set; }
}
