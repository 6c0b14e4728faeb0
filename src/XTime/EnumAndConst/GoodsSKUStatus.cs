namespace QuaviNia.XTime.EnumAndConst;

/// <summary>
/// The values of GoodsSKU.Status (an int column).
/// </summary>
public static class GoodsSKUStatus
{
    /// <summary>On sale.</summary>
    public const int Release = QuaviNia.XTime.Shop.Goods.GoodsStatus.Release;
}
