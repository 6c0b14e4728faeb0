namespace QuaviNia.XTime.Shop.Coupon.Dto;

/// <summary>
/// A SKU a coupon lists, as the admin's coupon shows it.
/// </summary>
public class ShopGood
{
    public string GoodsName { get; set; }

    public Guid SkuId { get; set; }

    public string Images { get; set; }

    public decimal Price { get; set; }

    public string Specifications { get; set; }

    public int Stock { get; set; }
}
