/*
 * Small working replacement for the SimpleJSON library, which no registry serves: the few members
 * the scripts call, with the parsing handed on to System.Text.Json. An absent key or index gives a
 * node that compares equal to null and reads as "", 0, false or an empty array.
 */
using System.Globalization;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        /// <summary>
        /// Throws a JsonException for text that is not JSON.
        /// </summary>
        public static JSONNode Parse(string json)
        {
            return new JSONNode(JsonDocument.Parse(json).RootElement);
        }
    }

    public class JSONNode
    {
        protected readonly JsonElement? element;

        internal JSONNode(JsonElement? element)
        {
            this.element = element;
        }

        public JSONNode this[string key]
        {
            get
            {
                JsonElement child;
                if (element?.ValueKind == JsonValueKind.Object && element.Value.TryGetProperty(key, out child))
                {
                    return new JSONNode(child);
                }
                return new JSONNode(null);
            }
        }

        public JSONNode this[int index]
        {
            get
            {
                if (element?.ValueKind == JsonValueKind.Array && index >= 0 && index < element.Value.GetArrayLength())
                {
                    return new JSONNode(element.Value[index]);
                }
                return new JSONNode(null);
            }
        }

        /// <summary>
        /// A string's text, or a number's or boolean's JSON text, which is invariant-culture.
        /// </summary>
        public string Value
        {
            get
            {
                switch (element?.ValueKind)
                {
                    case JsonValueKind.String:
                        return element.Value.GetString();
                    case JsonValueKind.Number:
                    case JsonValueKind.True:
                    case JsonValueKind.False:
                        return element.Value.GetRawText();
                    default:
                        return "";
                }
            }
        }

        public double AsDouble
        {
            get
            {
                double value;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
            }
        }

        public float AsFloat
        {
            get { return (float)AsDouble; }
        }

        public bool AsBool
        {
            get
            {
                bool value;
                return bool.TryParse(Value, out value) && value;
            }
        }

        public JSONArray AsArray
        {
            get { return new JSONArray(element?.ValueKind == JsonValueKind.Array ? element : null); }
        }

        public static bool operator ==(JSONNode node, object other)
        {
            return other == null ? (object)node == null || node.element == null : ReferenceEquals(node, other);
        }

        public static bool operator !=(JSONNode node, object other)
        {
            return !(node == other);
        }

        public override bool Equals(object other)
        {
            return this == other;
        }

        public override int GetHashCode()
        {
            return element.GetHashCode();
        }
    }

    public class JSONArray : JSONNode
    {
        internal JSONArray(JsonElement? element) : base(element)
        {
        }

        public int Count
        {
            get { return element == null ? 0 : element.Value.GetArrayLength(); }
        }
    }
}
