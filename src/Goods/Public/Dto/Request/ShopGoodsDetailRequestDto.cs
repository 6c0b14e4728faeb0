namespace QuaviNia.XTime.Shop.Goods.Public.Dto.Request;

/// <summary>
/// The promotion to show a goods with; none takes the goods' own.
/// </summary>
public class ShopGoodsDetailRequestDto
{
    public Guid? MarketingId { get; set; }
}
