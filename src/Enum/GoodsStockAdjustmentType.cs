namespace QuaviNia.XTime.Shop.Enum;

/// <summary>
/// Why a SKU's stock is adjusted.
/// </summary>
public enum GoodsStockAdjustmentType
{
    /// <summary>An order was paid: stock goes out.</summary>
    Payment = 1,

    /// <summary>Goods come back: stock goes in.</summary>
    Restock = 2
}
