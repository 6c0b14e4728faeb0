namespace QuaviNia.XTime.Shop.Shop;

/// <summary>
/// A SKU of an order as the mall knows it: its mall item and SKU ids, how many, and the shop's cost price.
/// </summary>
public class GoodSkuInfoDto
{
    public string LMItemId { get; set; }

    public long LMSkuId { get; set; }

    public int SkuCount { get; set; }

    public decimal CostPrice { get; set; }
}
