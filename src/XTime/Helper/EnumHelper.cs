using System.ComponentModel;
using System.Reflection;

namespace QuaviNia.XTime.Helper;

public static class EnumHelper
{
    /// <summary>
    /// The member's [Description], or its name when it has none (or the number when no member has that value).
    /// </summary>
    public static string GetDescription<T>(this T value) where T : System.Enum =>
        typeof(T).GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
}
