using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QuaviNia.XTime.Helper;

public static class JsonHelper
{
    /// <summary>
    /// Copies each readable property of the source to the target's writable property of the same name, where
    /// the value's type fits it.
    /// </summary>
    public static void CopyProperties(object source, object target)
    {
        var targetProperties = target.GetType().GetProperties().Where(p => p.CanWrite).ToDictionary(p => p.Name);
        foreach (var sourceProperty in source.GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
        {
            if (targetProperties.TryGetValue(sourceProperty.Name, out var targetProperty)
                && targetProperty.PropertyType.IsAssignableFrom(sourceProperty.PropertyType))
            {
                targetProperty.SetValue(target, sourceProperty.GetValue(source));
            }
        }
    }

    public static string SerializeObject(object value) => JsonConvert.SerializeObject(value);

    /// <summary>The object the JSON holds; the default for null or empty text.</summary>
    public static T Deserialize<T>(string json) => string.IsNullOrEmpty(json) ? default : JsonConvert.DeserializeObject<T>(json);

    public static Dictionary<TKey, TValue> DeserializeStringToDictionary<TKey, TValue>(string json) => Deserialize<Dictionary<TKey, TValue>>(json);

    /// <summary>
    /// The value as a JSON node.
    /// </summary>
    public static JsonNode ToJson(object value) => new JsonNode(value == null ? JValue.CreateNull() : JToken.FromObject(value));

    public static T ToJsonObject<T>(string json) => Deserialize<T>(json);
}
