namespace QuaviNia.XTime.Shop.Shared;

/// <summary>
/// A tab of a SKU's reviews, by stars: bad is 1, medium 2–3, good 4–5.
/// </summary>
public enum ShopGoodsReviewType
{
    Bad = 1,

    Medium = 2,

    Good = 3
}
