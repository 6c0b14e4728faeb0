/*
 * Stores one invoice request made against a total order, as an ABP full-audited aggregate root
 * with a Guid key, so it also carries ABP's creation, change and soft-delete audit fields. It
 * keeps the amount asked for beside the order's paid total, the invoice type, tax type and state,
 * the title and delivery details, and the buyer's id and name.
 */
using QuaviNia.XTime.Common.Enum.Invoice;
using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities.Auditing;

namespace QuaviNia.XTime.Shop.Order;

/// <summary>
/// An invoice a buyer asked for on a total order: the amount, its title and where it goes, and its state.
/// </summary>
public class TotalOrderInvoices : FullAuditedAggregateRoot<Guid>
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public Guid TotalOrderId { get; set; }

    public string TotalNo { get; set; }

    public decimal TotalPayMoney { get; set; }

    public decimal InvoiceAmount { get; set; }

    public InvoiceStatus InvoiceStatus { get; set; }

    public InvoiceType InvoiceType { get; set; }

    public TaxInvoiceType TaxInvoiceType { get; set; }

    public InvoiceTitleType InvoiceTitleType { get; set; }

    public string Title { get; set; }

    public string TaxpayerNo { get; set; }

    public string OpeningBank { get; set; }

    public string BankAccount { get; set; }

    public string CompanyAddress { get; set; }

    public string CompanyMoblie { get; set; }

    public string Remark { get; set; }

    public string Email { get; set; }

    public Guid UserId { get; set; }

    public string UserName { get; set; }

    /// <summary>
    /// CreateTime is a field of its own, set by whoever fills the entity, apart from the
    /// CreationTime the audited base keeps.
    /// </summary>
    public DateTime CreateTime { get; set; }
}
