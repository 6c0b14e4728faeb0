/*
 * Request and response shapes for buyer invoices on total orders. The update request holds only
 * the title and delivery details, and the create request extends it with site, channel, total
 * order, amount, invoice type and tax type, so an update can change who the invoice is made out to
 * but never its amount or order. Other shapes ask what amount an order may be invoiced for, set an
 * invoice's state, page invoices by site and channel, and read one invoice in full. Create, update
 * and status changes each answer with a bool.
 */
using QuaviNia.XTime.Common.Enum.Invoice;
using QuaviNia.XTime.PagingBase.AbpPaging;
using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.Shop.Dto.ShopTotalOrderInvoice;

/// <summary>
/// The title an invoice is made out to and where it is sent.
/// </summary>
public class UpdateShopTotalOrderInvoiceRequestDto
{
    public InvoiceTitleType InvoiceTitleType { get; set; }

    public string Title { get; set; }

    public string TaxpayerNo { get; set; }

    public string OpeningBank { get; set; }

    public string BankAccount { get; set; }

    public string CompanyAddress { get; set; }

    public string CompanyMoblie { get; set; }

    public string Remark { get; set; }

    public string Email { get; set; }
}

/// <summary>
/// An invoice asked for on my total order, for the amount it may have.
/// </summary>
public class ShopTotalOrderInvoiceRequestDto : UpdateShopTotalOrderInvoiceRequestDto
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public Guid TotalOrderId { get; set; }

    public decimal InvoiceAmount { get; set; }

    public InvoiceType InvoiceType { get; set; }

    public TaxInvoiceType TaxInvoiceType { get; set; }
}

public class ShopTotalOrderInvoiceResponseDto
{
    public bool Result { get; set; }
}

public class ShopTotalOrderInvoiceAmountRequestDto
{
    public Guid TotalOrderId { get; set; }
}

/// <summary>
/// What my total order may be invoiced for; none when nothing may be.
/// </summary>
public class ShopTotalOrderInvoiceAmountResponseDto
{
    public decimal? InvoiceAmount { get; set; }
}

public class UpdateShopTotalOrderInvoiceResponseDto
{
    public bool Result { get; set; }
}

/// <summary>
/// Only the new state is sent; the invoice is picked by the id passed beside this request.
/// </summary>
public class UpdateShopTotalOrderInvoiceStatusRequestDto
{
    public InvoiceStatus InvoiceStatus { get; set; }
}

public class UpdateShopTotalOrderInvoiceStatusResponseDto
{
    public bool Result { get; set; }
}

/// <summary>
/// SiteCode and ChannelCode narrow the page; page size and position come from PagedRequestDto.
/// </summary>
public class ShopTotalOrderInvoicePageRequestDto : PagedRequestDto
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }
}

/// <summary>
/// An invoice of mine.
/// </summary>
public class ShopTotalOrderInvoicePageResponseDto
{
    public Guid Id { get; set; }

    public Guid TotalOrderId { get; set; }

    public string TotalNo { get; set; }

    public decimal InvoiceAmount { get; set; }

    public InvoiceStatus InvoiceStatus { get; set; }

    public InvoiceType InvoiceType { get; set; }

    public InvoiceTitleType InvoiceTitleType { get; set; }

    public string Title { get; set; }

    public DateTime CreateTime { get; set; }
}

/// <summary>
/// Adds the paid total, tax type and the remaining title and delivery fields to the page row, so
/// one invoice's detail carries everything the list row has and more.
/// </summary>
public class ShopTotalOrderInvoiceInfoResponseDto : ShopTotalOrderInvoicePageResponseDto
{
    public decimal TotalPayMoney { get; set; }

    public TaxInvoiceType TaxInvoiceType { get; set; }

    public string TaxpayerNo { get; set; }

    public string OpeningBank { get; set; }

    public string BankAccount { get; set; }

    public string CompanyAddress { get; set; }

    public string CompanyMoblie { get; set; }

    public string Remark { get; set; }

    public string Email { get; set; }
}
