/*
 * The invoice title fields returned to the user, filled from UserInvoiceTitles by matching member
 * names.
 */
using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.User.Dto;

/// <summary>
/// One of the user's invoice titles.
/// </summary>
public class UserInvoiceTitlesResponseDto
{
    public Guid Id { get; set; }

    public string SiteCode { get; set; }

    public TaxInvoiceType TaxInvoiceType { get; set; }

    public InvoiceTitleType InvoiceTitleType { get; set; }

    public string Title { get; set; }

    public string TaxpayerNo { get; set; }

    public string OpeningBank { get; set; }

    public string BankAccount { get; set; }

    public string CompanyAddress { get; set; }

    public string CompanyMoblie { get; set; }

    /// <summary>
    /// Changed by the manager's create, update and SetDefaultTitle calls.
    /// </summary>
    public bool IsDefault { get; set; }

    /// <summary>
    /// Local time, set once by UserInvoiceTitlesManager.CreateAsync; updates leave it alone.
    /// </summary>
    public DateTime CreateTime { get; set; }
}
