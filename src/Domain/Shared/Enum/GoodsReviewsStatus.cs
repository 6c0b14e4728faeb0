namespace QuaviNia.XTime.Shop.Domain.Shared.Enum;

/// <summary>
/// OrderGoodsReviews.Status (the Status enum) as the goods' review list names it.
/// </summary>
public static class GoodsReviewsStatus
{
    /// <summary>Shown to shoppers.</summary>
    public const QuaviNia.XTime.Enum.Status Passed = QuaviNia.XTime.Enum.Status.Normal;
}
