namespace QuaviNia.XTime.Shop.Service.Dto.Admin;

/// <summary>
/// A points-mall activity's figures: units left and exchanged, and its paid orders' buyers, count and money.
/// </summary>
public class GetShopPointsMallActivityDataResponseDto
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public DateTime StartTime { get; set; }

    public DateTime EndTime { get; set; }

    public int RemainderCount { get; set; }

    public int ExchangeCount { get; set; }

    public int TotalUser { get; set; }

    public int TotalOrder { get; set; }

    public decimal TotalOrderMoney { get; set; }
}
