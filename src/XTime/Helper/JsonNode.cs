using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QuaviNia.XTime.Helper;

/// <summary>
/// A JSON value that can be read as a flat list of its leaves.
/// </summary>
public class JsonNode
{
    private readonly JToken _token;

    public JsonNode(JToken token)
    {
        _token = token;
    }

    /// <summary>
    /// Every leaf under the node by its dotted path from the node ("a.b"); an array is one leaf whose value is
    /// its JSON text, a scalar's value is its text.
    /// </summary>
    public IEnumerable<JsonNodeLeaf> HierarchyHandle() => Leaves(_token, string.Empty);

    private static IEnumerable<JsonNodeLeaf> Leaves(JToken token, string path)
    {
        if (token is JObject jObject)
        {
            return jObject.Properties().SelectMany(p => Leaves(p.Value, path.Length == 0 ? p.Name : $"{path}.{p.Name}"));
        }

        var value = token is JValue jValue ? jValue.Value?.ToString() : token.ToString(Formatting.None);
        return new[] { new JsonNodeLeaf(path, value) };
    }
}

/// <summary>
/// A leaf of a JsonNode: its path and its value as text.
/// </summary>
public record JsonNodeLeaf(string Keypath, string Value);
