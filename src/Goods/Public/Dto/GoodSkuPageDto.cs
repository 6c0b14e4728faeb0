using QuaviNia.XTime.PagingBase.AbpPaging;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Marketing.Enum;
using QuaviNia.XTime.ShopGoods.Enum;

namespace QuaviNia.XTime.Shop.Goods.Public.Dto;

/// <summary>
/// A page of the shop's SKUs. PageAsync reads the codes, PageIndex/PageSize and the filters from SiteCode to
/// MarketingType; GetGoodSkuPageAsync, the older list, reads SkipCount/MaxResultCount/Sorting and the rest.
/// </summary>
public class GoodSkuPageRequestDto : PagedRequestDto
{
    public string SiteCode { get; set; }

    public string ChannelCode { get; set; }

    public Guid CategoryId { get; set; }

    public string Keyword { get; set; }

    public int? Type { get; set; }

    public bool? IsRecommend { get; set; }

    public GoodsSortType SortType { get; set; }

    /// <summary>
    /// Only the SKUs the coupon may be used on.
    /// </summary>
    public Guid CouponsId { get; set; }

    /// <summary>
    /// Only the SKUs the promotion lists, with its progress.
    /// </summary>
    public Guid? MarketingId { get; set; }

    /// <summary>
    /// Only the SKUs listed by a running promotion of the type.
    /// </summary>
    public ShopMarketingType? MarketingType { get; set; }

    public int SkipCount { get; set; }

    public int MaxResultCount { get; set; } = 10;

    public string Sorting { get; set; }

    public Guid? SiteId { get; set; }

    public Guid? ChannelId { get; set; }

    public string Title { get; set; }

    public List<Guid> CategoriesIds { get; set; }

    public DateTime? CreationTime { get; set; }

    public bool? IsNew { get; set; }

    public bool? IsShow { get; set; }

    public bool? IsSoldOut { get; set; }

    public bool? IsTop { get; set; }

    public List<int> StatusList { get; set; }

    public List<Guid> GoodsSkuIds { get; set; } = new List<Guid>();

    public SalesChannelType SalesChannelType { get; set; }

    public OrderByType IsTopSort { get; set; }

    public OrderByType SortTypeRequestTypeEnum { get; set; }
}

/// <summary>
/// A SKU of the shop's list. PageAsync fills the goods' fields, ShopGoodsSkuInfo and a MarketingInfo; the older
/// GetGoodSkuPageAsync fills Goods, GoodsSku and a list of MarketingInfoDto.
/// </summary>
public class GoodSkuPageResponseDto
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public string Synopsis { get; set; }

    public int Type { get; set; }

    public decimal MarketPrice { get; set; }

    public decimal Price { get; set; }

    public string Thumb { get; set; }

    public int SalesVolume { get; set; }

    public ShopGoodsSkuDto ShopGoodsSkuInfo { get; set; }

    public dynamic MarketingInfo { get; set; }

    public QuaviNia.XTime.Shop.Goods.Goods Goods { get; set; }

    public GoodsSKU GoodsSku { get; set; }
}

public class ShopGoodsSkuDto
{
    public Guid SkuId { get; set; }

    public string Thumb { get; set; }

    public decimal Price { get; set; }

    public string Name { get; set; }

    public string Title { get; set; }

    public string Specifications { get; set; }

    public int Stock { get; set; }

    public int SalesVolume { get; set; }

    public decimal MarketPrice { get; set; }

    public List<EquityCardPriceDto> EquityCardPrice { get; set; }
}
