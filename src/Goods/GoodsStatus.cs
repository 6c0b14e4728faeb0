namespace QuaviNia.XTime.Shop.Goods;

/// <summary>
/// The values of Goods.Status (an int column) under the names the code uses.
/// </summary>
public static class GoodsStatus
{
    /// <summary>On sale.</summary>
    public const int Release = 1;

    /// <summary>In the warehouse, not on sale yet.</summary>
    public const int 仓库中 = 2;

    public const int ToBeOnline = 仓库中;
}

/// <summary>
/// Goods.Status as the shopper's side names it.
/// </summary>
public static class ShopGoodsStatus
{
    public const int Normal = GoodsStatus.Release;
}

/// <summary>
/// GoodsSKU.Status as the order code names it.
/// </summary>
public static class GoodStatus
{
    public const int Up = GoodsStatus.Release;
}

/// <summary>
/// Goods.Status as the order code names it.
/// </summary>
public static class GoodsStateEnum
{
    public const int InSelling = GoodsStatus.Release;
}
