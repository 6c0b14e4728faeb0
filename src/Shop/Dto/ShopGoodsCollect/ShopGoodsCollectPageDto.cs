using QuaviNia.XTime.PagingBase.AbpPaging;

namespace QuaviNia.XTime.Shop.Shop.Dto.ShopGoodsCollect;

public class ShopGoodsCollectPageRequestDto : PagedRequestDto
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }
}

/// <summary>
/// One of the user's favourites, with the goods and SKU fields kept when it was added.
/// </summary>
public class ShopGoodsCollectPageResponseDto
{
    public Guid Id { get; set; }

    public Guid GoodsId { get; set; }

    public string GoodsCode { get; set; }

    public string GoodsName { get; set; }

    public Guid SkuId { get; set; }

    public string SkuCode { get; set; }

    public string SkuName { get; set; }

    public decimal Price { get; set; }

    public string Thumb { get; set; }

    public string Title { get; set; }

    public string Specifications { get; set; }

    public DateTime CreateTime { get; set; }
}
