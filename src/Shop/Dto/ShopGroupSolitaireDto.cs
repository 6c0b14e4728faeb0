using QuaviNia.XTime.Enum;
using QuaviNia.XTime.PagingBase.AbpPaging;
using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Marketing;

namespace QuaviNia.XTime.Shop.Shop.Dto;

/// <summary>
/// A page of my group solitaires, by tab.
/// </summary>
public class GetShopGroupSolitairePageRequestDto : PagedRequestDto
{
    public string SiteCode { get; set; }

    public GroupSolitaireType? GroupSolitaireType { get; set; }
}

/// <summary>
/// A group solitaire as its distributor sees it, with the latest sign-ups.
/// </summary>
public class GetShopGroupSolitairePageResponseDto
{
    public Guid Id { get; set; }

    public string SiteCode { get; set; }

    public string Title { get; set; }

    public string Synopsis { get; set; }

    public List<string> Images { get; set; }

    public DateTime StartTime { get; set; }

    public DateTime EndTime { get; set; }

    public Guid DistributionUserId { get; set; }

    public string DistributionUserName { get; set; }

    public string Avatar { get; set; }

    public bool IsPublic { get; set; }

    public Status Status { get; set; }

    public DateTime CreateTime { get; set; }

    public int JoinCount { get; set; }

    public int VisitCount { get; set; }

    public List<ShopGroupSolitaireGoodsConfig> OrderGoodsJson { get; set; }

    public GroupSolitaireType? GroupSolitaireType { get; set; }
}

/// <summary>
/// A group solitaire with its goods and SKUs and their running promotions, and how many its distributor runs.
/// </summary>
public class GetShopGroupSolitaireResponseDto : GetShopGroupSolitairePageResponseDto
{
    public int TotalCount { get; set; }

    public List<ShopGroupSolitaireGoodsDto> ShopGroupSolitaireGoodsList { get; set; }
}

/// <summary>
/// A sign-up shown on a group solitaire.
/// </summary>
public class ShopGroupSolitaireGoodsConfig
{
    public string UserName { get; set; }

    public string GoodsName { get; set; }

    public string SkuName { get; set; }

    public int Count { get; set; }
}

public class ShopGroupSolitaireGoodsDto
{
    public Guid GoodsId { get; set; }

    public string GoodsName { get; set; }

    public List<SolitaireGoodsEquityCardPriceDto> EquityCardPrice { get; set; }

    public decimal MarketPrice { get; set; }

    public int MaxBuy { get; set; }

    public int MinBuy { get; set; }

    public decimal Price { get; set; }

    public int SalesVolume { get; set; }

    public List<string> Thumb { get; set; }

    public DateTime OpeningTime { get; set; }

    public GoodsOpeningTimeType OpeningTimeType { get; set; }

    public DateTime? PublishDate { get; set; }

    public LimitPurchaseDto LimitsPurchases { get; set; }

    public List<ShopGroupSolitaireGoodsSkuDto> ShopGroupSolitaireGoodsSku { get; set; }
}

public class ShopGroupSolitaireGoodsSkuDto
{
    public Guid SkuId { get; set; }

    public string SkuName { get; set; }

    public string Name { get; set; }

    public string Title { get; set; }

    public string Specifications { get; set; }

    public List<SolitaireGoodsEquityCardPriceDto> EquityCardPrice { get; set; }

    public string Images { get; set; }

    public string Thumb { get; set; }

    public decimal MarketPrice { get; set; }

    public int MaxBuy { get; set; }

    public int MinBuy { get; set; }

    public decimal Price { get; set; }

    public int PurchaseCount { get; set; }

    public int Stock { get; set; }

    public bool IsDefaults { get; set; }

    public int SalesVolume { get; set; }

    public MarketingInfo MarketingInfo { get; set; }
}

/// <summary>
/// A goods' or SKU's price for holders of a member card.
/// </summary>
public class SolitaireGoodsEquityCardPriceDto
{
    public Guid Id { get; set; }

    public decimal Price { get; set; }

    public string ICO { get; set; }
}

/// <summary>
/// New content of an unpublished group solitaire of mine.
/// </summary>
public class UpdateShopGroupSolitaireRequestDto
{
    public string Title { get; set; }

    public string Synopsis { get; set; }

    public List<string> Images { get; set; }

    public DateTime StartTime { get; set; }

    public DateTime EndTime { get; set; }

    public bool IsPublic { get; set; }

    public List<Guid> SkuIds { get; set; }
}

/// <summary>
/// A new group solitaire of mine: its SKUs must all exist.
/// </summary>
public class CreateShopGroupSolitaireRequestDto : UpdateShopGroupSolitaireRequestDto
{
    public string SiteCode { get; set; }
}

public class CreateShopGroupSolitaireResponseDto
{
    public bool Result { get; set; }

    public Guid Id { get; set; }
}

public class UpdateShopGroupSolitaireResponseDto
{
    public bool Result { get; set; }
}

public class DeleteShopGroupSolitaireResponseDto
{
    public bool Result { get; set; }
}

/// <summary>
/// Publishes (or keeps hidden) an unpublished group solitaire of mine.
/// </summary>
public class PubilcShopGroupSolitaireRequestDto
{
    public Guid Id { get; set; }

    public bool IsPublic { get; set; }
}

public class PubilcShopGroupSolitaireResponseDto
{
    public bool Result { get; set; }
}

/// <summary>
/// Me as a distributor: how many public group solitaires I run and how many joined them.
/// </summary>
public class DistributionUserInfoResponseDto
{
    public Guid DistributionUserId { get; set; }

    public string DistributionUserName { get; set; }

    public string Avatar { get; set; }

    public int SolitaireTotalCount { get; set; }

    public int SolitaireJoinTotalCount { get; set; }
}
