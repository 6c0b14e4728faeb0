using QuaviNia.XTime.Shop.Enum;
using QuaviNia.XTime.Shop.Goods;
using QuaviNia.XTime.Shop.Shop.Dto;

namespace QuaviNia.XTime.Shop.Shop;

/// <summary>
/// A SKU of an order as checked for it: the goods and SKU, how many, the list, cost and cheapest held card price,
/// the purchase limit, and its mall item and SKU ids.
/// </summary>
public class GoodSkuInfoDto
{
    public Guid GoodsId { get; set; }

    public string GoodsCode { get; set; }

    public string GoodsName { get; set; }

    public int MinBuy { get; set; }

    public int Type { get; set; }

    public bool IsGift { get; set; }

    public Guid SupplierId { get; set; }

    public ReduceStockType ReduceStockType { get; set; }

    public Guid SkuId { get; set; }

    public string SkuCode { get; set; }

    public string SkuName { get; set; }

    public string SkuThumb { get; set; }

    public string Title { get; set; }

    public string Specifications { get; set; }

    public decimal Price { get; set; }

    public decimal CostPrice { get; set; }

    public int SkuCount { get; set; }

    public EquityCardPriceDto EquityCardPrice { get; set; }

    public LimitPurchaseDto LimitPurchase { get; set; }

    public long ItemId { get; set; }

    public string LMItemId { get; set; }

    public long LMSkuId { get; set; }
}
