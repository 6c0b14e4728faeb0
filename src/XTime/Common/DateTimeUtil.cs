namespace QuaviNia.XTime.Common;

public static class DateTimeUtil
{
    /// <summary>
    /// The days, begun ones counted whole, from now until end; 0 or less once end has passed.
    /// </summary>
    public static int CalcDateDay(DateTime end, DateTime now) => (int)Math.Ceiling((end - now).TotalDays);
}
