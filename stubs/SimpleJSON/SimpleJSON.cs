// Small replacement for the SimpleJSON library: JSON.Parse and the JSONNode members the callers use, with the
// parsing handed to System.Text.Json.
using System.Text.Json;

namespace SimpleJSON
{
    public class JSONNode
    {
        private readonly JsonElement element;
        internal JSONNode(JsonElement element) { this.element = element; }

        public int Count => element.ValueKind == JsonValueKind.Array ? element.GetArrayLength() : 0;

        public JSONNode this[int index] => element.ValueKind == JsonValueKind.Array && index < Count ? new JSONNode(element[index]) : null;

        public JSONNode this[string key] => element.ValueKind == JsonValueKind.Object && element.TryGetProperty(key, out var v) ? new JSONNode(v) : null;

        /// <summary>The node's text: a string as it is, any other value as written in JSON, null as null.</summary>
        public string Value => element.ValueKind switch
        {
            JsonValueKind.String => element.GetString(),
            JsonValueKind.Null or JsonValueKind.Undefined => null,
            _ => element.GetRawText()
        };

        public static implicit operator string(JSONNode node) => node?.Value;
    }

    public static class JSON
    {
        /// <summary>null when the text is not JSON.</summary>
        public static JSONNode Parse(string text)
        {
            try { return new JSONNode(JsonDocument.Parse(text).RootElement.Clone()); }
            catch (JsonException) { return null; }
        }
    }
}
