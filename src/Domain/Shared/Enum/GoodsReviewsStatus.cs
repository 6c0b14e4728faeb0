namespace QuaviNia.XTime.Shop.Domain.Shared.Enum;

/// <summary>
/// The review state of a goods review (OrderGoodsReviews.Status).
/// </summary>
public enum GoodsReviewsStatus
{
    /// <summary>Shown to shoppers.</summary>
    Passed = 1
}
