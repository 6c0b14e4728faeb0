namespace QuaviNia.XTime.Common.Helper.ObjectHelp;

public static class ObjectHelper
{
    /// <summary>
    /// The comma-separated parts of the text; none for null or empty text.
    /// </summary>
    public static string[] StringToArray(string text) =>
        string.IsNullOrEmpty(text) ? Array.Empty<string>() : text.Split(',');
}
