/*
 * Holds the data passed to and from the admin goods calls. GoodsCreateUpdateResponseDto is what
 * create, update, stock and recommend calls return. GoodsIsRecommendRequestDto carries the one
 * flag that the recommend call changes.
 */
using QuaviNia.XTime.Shop.Enum;

namespace QuaviNia.XTime.Shop.Goods.Admin.Dto;

/// <summary>
/// Whether a goods was saved, and its SKUs that were made or changed.
/// </summary>
public class GoodsCreateUpdateResponseDto
{
    public bool Result { get; set; }

    public Guid GoodsId { get; set; }

    /// <summary>
    /// Each entry pairs one SKU with the fields of the goods it belongs to.
    /// </summary>
    public List<GoodsSkuInfoDto> SkuInfoDtos { get; set; }
}

/// <summary>
/// One flat row per SKU. It repeats the goods' name, code, MinBuy, type, gift flag, supplier and
/// stock rule next to that SKU's own prices, stock and specification, so a reader needs no separate
/// goods lookup.
/// </summary>
public class GoodsSkuInfoDto
{
    public Guid GoodsId { get; set; }

    public string GoodsName { get; set; }

    public string GoodsCode { get; set; }

    public int MinBuy { get; set; }

    public int Type { get; set; }

    public bool IsGift { get; set; }

    public Guid SupplierId { get; set; }

    public ReduceStockType ReduceStockType { get; set; }

    public Guid SkuId { get; set; }

    public string SkuCode { get; set; }

    public string SkuName { get; set; }

    public string SkuThumb { get; set; }

    public decimal SkuCostPrice { get; set; }

    public decimal SkuPrice { get; set; }

    public int SkuStock { get; set; }

    public decimal SkuMarketPrice { get; set; }

    public string Specifications { get; set; }

    public string Title { get; set; }

    public long LMSkuId { get; set; }
}

/// <summary>
/// Body of UpdateIsRecommendGoodsAsync. Only the flag is sent here, because the goods id travels as
/// a separate argument.
/// </summary>
public class GoodsIsRecommendRequestDto
{
    public bool IsRecommend { get; set; }
}
