namespace QuaviNia.XTime.Shop.Marketing.Dto.Admin;

/// <summary>
/// The goods of a SKU a promotion may take.
/// </summary>
public class MarketingGoodsDto
{
    public Guid GoodsId { get; set; }

    public string Name { get; set; }

    public string Synopsis { get; set; }

    public List<string> Thumbs { get; set; }

    public string VideoUrl { get; set; }

    public bool IsRecommend { get; set; }

    /// <summary>
    /// The goods' prices per member level (older model).
    /// </summary>
    public List<DiscountLevelPriceDto> DiscountLevelPrice { get; set; } = new List<DiscountLevelPriceDto>();
}
