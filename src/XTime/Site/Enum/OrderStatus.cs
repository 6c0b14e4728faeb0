namespace QuaviNia.XTime.Site.Enum;

/// <summary>
/// OrderAddresses.SaleStatus as the parcel tracking names it.
/// </summary>
public static class OrderStatus
{
    public const QuaviNia.XTime.Shop.Enum.SaleStatus Normal = QuaviNia.XTime.Shop.Enum.SaleStatus.Normal;
}
