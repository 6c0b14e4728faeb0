namespace QuaviNia.XTime.Shop.Enum;

/// <summary>
/// Which goods a coupon applies to. The code names each state in several ways; the aliases have the value of
/// the member of the same meaning.
/// </summary>
public enum ShopGoodsCouponsType
{
    /// <summary>All goods.</summary>
    AllGoods = 1,

    /// <summary>Only the goods the coupon lists.</summary>
    Specified = 2,

    /// <summary>All goods but the ones the coupon lists.</summary>
    NotAvailable = 3,

    All = AllGoods,
    Part = Specified,
    ExceptPart = NotAvailable
}
