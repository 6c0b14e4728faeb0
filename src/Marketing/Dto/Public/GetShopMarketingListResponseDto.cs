namespace QuaviNia.XTime.Shop.Marketing.Dto.Public;

/// <summary>
/// A promotion of the shopper's list.
/// </summary>
public class GetShopMarketingListResponseDto
{
}

/// <summary>
/// An open group buy of a page.
/// </summary>
public class GetShopMarketingGroupBuyPageResponseDto
{
}

/// <summary>
/// A group buy in detail.
/// </summary>
public class GetShopMarketingGroupBuyResponseDto
{
}
