using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.Shop.Dto.PointsMall;

/// <summary>
/// One activity goods, by its activity and its own id.
/// </summary>
public class GetPointsMallGoodsRequestDto
{
    public Guid ActivityId { get; set; }

    public Guid ActivityGoodsId { get; set; }
}

/// <summary>
/// An activity goods with its activity's state, its SKU and its goods; each part is null when not found.
/// </summary>
public class GetPointsMallGoodsResponseDto
{
    public PointsMallActivityGoods PointsMallActivityGoods { get; set; }

    public PointsMallGoodSku PointsMallGoodSku { get; set; }

    public PointsMallGoods PointsMallGoods { get; set; }
}

/// <summary>
/// An activity goods' price and counts, with its activity's name, limit, direct-buy flag and state.
/// </summary>
public class PointsMallActivityGoods
{
    public Guid ActivityId { get; set; }

    public Guid ActivityGoodsId { get; set; }

    public decimal Money { get; set; }

    public int Points { get; set; }

    public int ReleaseCount { get; set; }

    public int RemainderCount { get; set; }

    public string Name { get; set; }

    public int LimitCount { get; set; }

    public bool IsDirectBuy { get; set; }

    public ProbabilityGamesType ActivityType { get; set; }
}

/// <summary>
/// The SKU an activity goods sells.
/// </summary>
public class PointsMallGoodSku
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public string Images { get; set; }

    public decimal MarketPrice { get; set; }

    public decimal Price { get; set; }

    public string Specifications { get; set; }

    public string Thumb { get; set; }

    public string Title { get; set; }
}

/// <summary>
/// The goods of an activity goods, with its pictures as a list and its introduction.
/// </summary>
public class PointsMallGoods
{
    public Guid Id { get; set; }

    public string Name { get; set; }

    public string ShareSynopsis { get; set; }

    public string Synopsis { get; set; }

    public int Type { get; set; }

    public List<string> Thumb { get; set; }

    public int MaxBuy { get; set; }

    public int MinBuy { get; set; }

    public string VideoUrl { get; set; }

    public GoodsInfoDto Info { get; set; }
}

/// <summary>
/// The storefront's goods introduction under the points-mall's name: the same shape as the goods detail's.
/// </summary>
public class GoodsInfoDto : QuaviNia.XTime.Shop.Goods.Public.Dto.GoodsInfoDto
{
}
