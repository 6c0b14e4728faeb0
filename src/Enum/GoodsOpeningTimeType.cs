namespace QuaviNia.XTime.Shop.Enum;

/// <summary>
/// When a goods goes on sale; unset (0) is at once.
/// </summary>
public enum GoodsOpeningTimeType
{
    /// <summary>At the goods' OpeningTime; the goods waits in the warehouse until then.</summary>
    指定时间开售 = 1,

    AppointmentTimeOpening = 指定时间开售,

    Appoint = 指定时间开售
}
