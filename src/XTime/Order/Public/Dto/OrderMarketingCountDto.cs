namespace QuaviNia.XTime.Order.Public.Dto;

/// <summary>
/// What an order discount of the older promotion model takes off: Amount (and Discount from Amount on), for
/// ProductQuantity items.
/// </summary>
public class OrderMarketingCountDto
{
    public decimal Amount { get; set; }

    public decimal Discount { get; set; }

    public int ProductQuantity { get; set; }
}
