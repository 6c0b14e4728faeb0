using QuaviNia.XTime.PagingBase.AbpPaging;

namespace QuaviNia.XTime.Shop.Shop.Dto.Logistic;

/// <summary>
/// A parcel to track: its number, the last four digits of the phone it goes to, and the courier's code if known.
/// </summary>
public class GetLogisticRequestDto
{
    public string Number { get; set; }

    public string Mobile { get; set; }

    public string Type { get; set; }
}

/// <summary>
/// The tracking service's answer, in its own JSON names.
/// </summary>
public class GetLogisticResponseDto
{
    public bool success { get; set; }

    public string code { get; set; }

    public string msg { get; set; }

    public LogisticData data { get; set; }
}

public class LogisticData
{
    public List<LogisticInfo> info { get; set; }
}

public class LogisticInfo
{
    public string cpCode { get; set; }

    public string cpMobile { get; set; }

    public string cpUrl { get; set; }

    public string mailNo { get; set; }

    public string takeTime { get; set; }

    public string logisticsCompanyName { get; set; }

    public string logisticsStatus { get; set; }

    public string logisticsStatusDesc { get; set; }

    public List<LogisticTraceDetail> logisticsTraceDetailList { get; set; }
}

/// <summary>A step of a parcel; time is in milliseconds since 1970 (UTC).</summary>
public class LogisticTraceDetail
{
    public string desc { get; set; }

    public long time { get; set; }
}

/// <summary>
/// A step of a parcel as the shop shows it.
/// </summary>
public class LogisticsTraceInfo
{
    public string Desc { get; set; }

    public DateTime Time { get; set; }
}

/// <summary>
/// A parcel of my order and where it is.
/// </summary>
public class GetShopOrderLogisticResponseDto
{
    public string LogisticsNo { get; set; }

    public QuaviNia.XTime.Shop.Order.Dto.Logistic.Logistic Logistic { get; set; }
}

public class GetAfterSaleOrderLogisticRequestDto
{
    public Guid AfterSaleOrderId { get; set; }

    public Guid AfterSaleOrderRecordId { get; set; }
}

public class GetLogisticsPageRequestDto : PagedRequestDto
{
    public string SiteCode { get; set; }

    public string Keyword { get; set; }
}

/// <summary>
/// A courier.
/// </summary>
public class GetLogisticsPageResponseDto
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public string Code { get; set; }

    public int Sort { get; set; }
}
