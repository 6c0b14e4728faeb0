namespace QuaviNia.XTime.Shop.Enum;

/// <summary>
/// The order of the shop's SKU list.
/// </summary>
public enum GoodsSortType
{
    /// <summary>By the SKUs' Sort, ascending.</summary>
    Sort = 1,

    /// <summary>Best-selling first.</summary>
    DescSalesValue = 2,

    PriceAsc = 3,

    PriceDesc = 4
}
