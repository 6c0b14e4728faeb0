namespace QuaviNia.XTime.Shop.Enum;

/// <summary>
/// Why a card record's form is changed: after the card was paid for.
/// </summary>
public enum EquityCardRecordsUpdateType
{
    Payment = 1
}

/// <summary>
/// What an order log entry tells of.
/// </summary>
public enum OrderLogType
{
    Create = 1
}
