using QuaviNia.XTime.Shop.Marketing.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Marketing;

/// <summary>
/// A card bought outside the shop, entered by the admin so that the buyer can take it up.
/// </summary>
public class EquityCardExchange : FullAuditedAggregateRoot<Guid>
{
    public string SiteCode { get; set; }

    public string Mobile { get; set; }

    public Guid UserId { get; set; }

    public string UserName { get; set; }

    public Guid EquityCardId { get; set; }

    public string EquityCardName { get; set; }

    public Guid? InviterId { get; set; }

    public string InviterName { get; set; }

    public EquityCardExchangeStatus Status { get; set; }

    public DateTime BuyDate { get; set; }

    public decimal PayAmount { get; set; }

    /// <summary>The card record the exchange became; empty until then.</summary>
    public Guid RecordId { get; set; }

    public string OrderNo { get; set; }

    public DateTime CreateTime { get; set; }
}
