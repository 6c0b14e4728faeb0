namespace QuaviNia.XTime.Shop.Enum;

/// <summary>
/// An order's state; 1 is awaiting payment (order goods keep it as an int).
/// </summary>
public enum OrderStatus
{
    /// <summary>Paid and handed to the supplier, not yet shipped.</summary>
    ISSUED = 3,

    /// <summary>Shipped, on its way to the buyer.</summary>
    WAITING_RECEIVING = 4,

    /// <summary>Signed for by the buyer.</summary>
    WAITING_REVIEW = 5
}

/// <summary>
/// Whether an order has been delivered.
/// </summary>
public enum DeliveryStatus
{
    NON_DELIVERY = 0,

    DELIVERED = 1
}

/// <summary>
/// The kind of an order.
/// </summary>
public enum OrderCategory
{
    GENERAL = 0
}
