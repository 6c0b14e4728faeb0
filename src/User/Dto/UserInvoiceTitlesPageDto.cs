/*
 * Paging filter for a user's invoice titles by site, keyword, title type, tax invoice type and
 * default flag, plus the page row, which is the full title DTO unchanged.
 */
using QuaviNia.XTime.PagingBase.AbpPaging;
using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.User.Dto;

public class UserInvoiceTitlesPageRequestDto : PagedRequestDto
{
    public string SiteCode { get; set; }

    /// <summary>
    /// Matches the title or the taxpayer number.
    /// </summary>
    public string Keyword { get; set; }

    public InvoiceTitleType? InvoiceTitleType { get; set; }

    public TaxInvoiceType? TaxInvoiceType { get; set; }

    public bool? IsDefault { get; set; }
}

public class UserInvoiceTitlesPageResponseDto : UserInvoiceTitlesResponseDto
{
}
