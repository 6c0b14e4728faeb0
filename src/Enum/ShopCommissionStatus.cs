namespace QuaviNia.XTime.Shop.Enum;

/// <summary>
/// Where a distribution commission stands; the salesperson's commission list also reads 3 as lapsed and 4 as arrived.
/// </summary>
public enum ShopCommissionStatus
{
    /// <summary>Taken back: the line it was earned on was refunded.</summary>
    OutStanding = 0,

    /// <summary>Earned on a finished order, waiting for the settlement run.</summary>
    ToBeSettled = 1,

    /// <summary>Settled by the settlement run: moved from pending settlement to the salesperson's total.</summary>
    ToBeReceived = 2
}
