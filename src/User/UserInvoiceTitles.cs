using QuaviNia.XTime.Shop.Enum;
using Volo.Abp.Domain.Entities;

namespace QuaviNia.XTime.Shop.User;

/// <summary>
/// An invoice title (发票抬头) that a user keeps for invoicing orders on a site.
/// </summary>
public class UserInvoiceTitles : AggregateRoot<Guid>
{
    public Guid UserId { get; set; }

    public string SiteCode { get; set; }

    public TaxInvoiceType TaxInvoiceType { get; set; }

    public InvoiceTitleType InvoiceTitleType { get; set; }

    public string Title { get; set; }

    public string TaxpayerNo { get; set; }

    public string OpeningBank { get; set; }

    public string BankAccount { get; set; }

    public string CompanyAddress { get; set; }

    public string CompanyMoblie { get; set; }

    public bool IsDefault { get; set; }

    public DateTime CreateTime { get; set; }
}
