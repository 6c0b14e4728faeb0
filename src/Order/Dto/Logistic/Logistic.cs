using QuaviNia.XTime.Shop.Shop.Dto.Logistic;

namespace QuaviNia.XTime.Shop.Order.Dto.Logistic;

/// <summary>
/// A parcel as the courier tracks it, its steps newest first.
/// </summary>
public class Logistic
{
    public string CpCode { get; set; }

    public string CpMobile { get; set; }

    public string CpUrl { get; set; }

    public string MailNo { get; set; }

    public string TakeTime { get; set; }

    public string LogisticsCompanyName { get; set; }

    public string LogisticsStatus { get; set; }

    public string LogisticsStatusDesc { get; set; }

    public List<LogisticsTraceInfo> LogisticsTraceInfo { get; set; } = new();
}
