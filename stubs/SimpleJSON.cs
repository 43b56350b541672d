// Stand-in for the SimpleJSON script: JSON.Parse and the reads the game makes of a node, with the
// parsing handed to System.Text.Json. A missing key gives an empty node.
using System.Globalization;
using System.Text.Json;

namespace SimpleJSON
{
    public class JSONNode
    {
        private readonly JsonElement element;
        private readonly bool exists;

        internal JSONNode(JsonElement element, bool exists)
        {
            this.element = element;
            this.exists = exists;
        }

        public JSONNode this[string key]
        {
            get
            {
                JsonElement child;
                if (exists && element.ValueKind == JsonValueKind.Object && element.TryGetProperty(key, out child))
                {
                    return new JSONNode(child, true);
                }
                return new JSONNode(default(JsonElement), false);
            }
        }

        /// <summary>
        /// A string's text, or a number's or literal's text as written; "" for a missing node.
        /// </summary>
        public string Value
        {
            get
            {
                if (!exists) return "";
                return element.ValueKind == JsonValueKind.String ? element.GetString() : element.GetRawText();
            }
        }

        public int AsInt
        {
            get
            {
                double value;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? (int)value : 0;
            }
        }
    }

    public static class JSON
    {
        public static JSONNode Parse(string json)
        {
            return new JSONNode(JsonDocument.Parse(json).RootElement, true);
        }
    }
}
