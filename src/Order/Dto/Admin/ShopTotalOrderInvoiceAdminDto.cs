using QuaviNia.XTime.Common.Enum.Invoice;
using QuaviNia.XTime.PagingBase.AbpPaging;
using QuaviNia.XTime.Shop.Shop.Dto.ShopTotalOrderInvoice;

namespace QuaviNia.XTime.Shop.Order.Dto.Admin;

/// <summary>
/// The shop's page of invoices: of a site and channel, by total order number or buyer name, time and state.
/// </summary>
public class ShopTotalOrderInvoicePageRequestDto : PagedRequestDto
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public string Keyword { get; set; }

    public DateTime? StartTime { get; set; }

    public DateTime? EndTime { get; set; }

    public InvoiceStatus? InvoiceStatus { get; set; }
}

public class ShopTotalOrderInvoicePageResponseDto : Shop.Dto.ShopTotalOrderInvoice.ShopTotalOrderInvoicePageResponseDto
{
    public string UserName { get; set; }
}

/// <summary>
/// An invoice in full, for the shop.
/// </summary>
public class ShopTotalOrderInvoiceResponseDto : ShopTotalOrderInvoiceInfoResponseDto
{
    public Guid UserId { get; set; }

    public string UserName { get; set; }
}

public class ShopTotalOrderInvoiceStatusRequestDto
{
    public InvoiceStatus InvoiceStatus { get; set; }
}

public class ShopTotalOrderInvoiceStatusResponseDto
{
    public bool Result { get; set; }
}
