namespace QuaviNia.XTime.Helper;

public static class DateTimeHelper
{
    /// <summary>The local time of milliseconds since 1970 (UTC).</summary>
    public static DateTime GetDateTimeMilliseconds(long milliseconds) => DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).LocalDateTime;
}
