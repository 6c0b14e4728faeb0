using QuaviNia.XTime.Shop.Shop.Dto;

namespace QuaviNia.XTime.Shop.Goods;

/// <summary>
/// A goods' settings, kept as JSON in GoodsInfo.Config (Delivery, LimitsPurchases, Gifts, Distribution), and the
/// fields the older goods-detail model showed.
/// </summary>
public class GoodsInfoConfigDto
{
    public DeliveryConfigDto Delivery { get; set; }

    /// <summary>
    /// How many one shopper may buy in a period; none, or a LimitCount of 0, is no limit.
    /// </summary>
    public LimitPurchaseDto LimitsPurchases { get; set; }

    /// <summary>
    /// The gift goods (GetGiftPage) that come with it.
    /// </summary>
    public List<Guid> Gifts { get; set; }

    public DistributionConfigDto Distribution { get; set; }

    public Guid Id { get; set; }

    public string ContentDetail { get; set; }

    public bool AllowComment { get; set; }

    public int CommentCount { get; set; }

    public int CommentPoints { get; set; }

    public decimal CommissionMoney { get; set; }

    public decimal CostPrice { get; set; }

    public decimal Deduct { get; set; }

    public string GoodsAttribute { get; set; }

    public string GoodsNumber { get; set; }

    public decimal GoodsPostage { get; set; }

    public decimal GoodsPrice { get; set; }

    public string GoodsSpec { get; set; }

    public int GoodsType { get; set; }

    public bool HideGoodsStock { get; set; }

    public bool HideGoodsVirtualSalesCount { get; set; }

    public bool IsApproved { get; set; }

    public bool IsBestGoods { get; set; }

    public bool IsDel { get; set; }

    public bool IsForbidSale { get; set; }

    public bool IsFreeShipping { get; set; }

    public bool IsHomeShow { get; set; }

    public bool IsMarketable { get; set; }

    public bool IsNew { get; set; }

    public bool IsVirtual { get; set; }

    public int Quantity { get; set; }

    public decimal RealPrice { get; set; }

    public int SaleNums { get; set; }

    public int Score { get; set; }

    public Guid ShopId { get; set; }
}

/// <summary>
/// How a goods is delivered.
/// </summary>
public class DeliveryConfigDto
{
    public Guid? DeliveryTemplateId { get; set; }
}

/// <summary>
/// Whether salespeople earn on a goods, and the commission percentages of the first and second level.
/// </summary>
public class DistributionConfigDto
{
    public bool IsDistribution { get; set; }

    public decimal PercentLv1 { get; set; }

    public decimal PercentLv2 { get; set; }
}

/// <summary>
/// When stock goes out, the least one order takes, and the purchase limit.
/// </summary>
public class StockAndPurchaseLimitsDto
{
    public Enum.ReduceStockType ReduceStockType { get; set; }

    public int MinBuy { get; set; }

    public LimitPurchaseDto LimitPurchase { get; set; }
}

/// <summary>
/// A goods' or SKU's price for holders of a member card, with the card's icon, name, synopsis and activation price.
/// </summary>
public class EquityCardPriceDto
{
    /// <summary>
    /// The card (EquityCards.Id).
    /// </summary>
    public Guid Id { get; set; }

    public decimal Price { get; set; }

    public string ICO { get; set; }

    public string Name { get; set; }

    public string Synopsis { get; set; }

    public decimal ActivationPrice { get; set; }
}

/// <summary>
/// Changes the stock of SKUs by the counts given; Type says why.
/// </summary>
public class GoodsStockAdjustmentRequestDto
{
    public Enum.GoodsStockAdjustmentType Type { get; set; }

    public List<SkuStockAdjustmentDto> SkuStockAdjustments { get; set; }
}

public class SkuStockAdjustmentDto
{
    public Guid SkuId { get; set; }

    /// <summary>
    /// Added to the stock; negative takes away.
    /// </summary>
    public int AdjustmentCount { get; set; }
}
