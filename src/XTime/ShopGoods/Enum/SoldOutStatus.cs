namespace QuaviNia.XTime.ShopGoods.Enum;

/// <summary>
/// Goods.Status seen as on or off the shelf.
/// </summary>
public static class SoldOutStatus
{
    /// <summary>On the shelf (GoodsStatus.Release).</summary>
    public const int In = 1;
}

/// <summary>
/// A sort direction.
/// </summary>
public enum OrderByType
{
    ASC = 0,

    DESC = 1
}
