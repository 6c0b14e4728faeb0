namespace QuaviNia.XTime.Shop.Enum;

/// <summary>
/// When a goods' stock goes out; unset (0) is when the order is placed.
/// </summary>
public enum ReduceStockType
{
    /// <summary>When the order is paid.</summary>
    OrderPay = 1
}
