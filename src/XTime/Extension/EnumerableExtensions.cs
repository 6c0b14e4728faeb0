namespace QuaviNia.XTime.Extension;

public static class EnumerableExtensions
{
    /// <summary>
    /// The items as text, separated by the separator.
    /// </summary>
    public static string Join<T>(this IEnumerable<T> source, char separator) => string.Join(separator, source);
}
