// Stand-in for the storage of the outside servers (not available here): the System.Text.Json
// settings and helpers the stand-ins use for their files and for handing out copies.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Pegasus.Client.Stubs
{
    /// <summary>
    /// JSON files of the stand-ins: indented, NaN and infinities allowed.
    /// </summary>
    internal static class StoreJson
    {
        /// <summary>
        /// Options of every stand-in file.
        /// </summary>
        public static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            WriteIndented = true,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
        };

        /// <summary>
        /// A deep copy through a JSON round trip.
        /// </summary>
        public static T Clone<T>(T value)
        {
            return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value, Options), Options);
        }

        /// <summary>
        /// Reads a file, or gives null when it does not exist.
        /// </summary>
        public static T Load<T>(string path) where T : class
        {
            if (!File.Exists(path))
            {
                return null;
            }

            return JsonSerializer.Deserialize<T>(File.ReadAllText(path), Options);
        }

        /// <summary>
        /// Writes a file through a temporary file, so a failed write leaves the old file whole.
        /// </summary>
        public static void Save<T>(string path, T value)
        {
            string directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            string temporary = path + ".tmp";
            File.WriteAllText(temporary, JsonSerializer.Serialize(value, Options));
            File.Move(temporary, path, true);
        }

        /// <summary>
        /// Replaces the JsonElement values that JSON gives a Dictionary&lt;string, object&gt; by plain
        /// values: double, bool, string, List&lt;double&gt; (arrays of numbers), List&lt;object&gt;,
        /// Dictionary&lt;string, object&gt; or null.
        /// </summary>
        public static Dictionary<string, object> ToPlainValues(Dictionary<string, object> values)
        {
            if (values == null)
            {
                return null;
            }

            var plain = new Dictionary<string, object>(values.Count);
            foreach (KeyValuePair<string, object> entry in values)
            {
                plain[entry.Key] = entry.Value is JsonElement element ? ToPlainValue(element) : entry.Value;
            }

            return plain;
        }

        private static object ToPlainValue(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Number:
                    return element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                case JsonValueKind.String:
                    string text = element.GetString();
                    return IsNamedNumber(text) ? double.Parse(text, System.Globalization.CultureInfo.InvariantCulture) : text;
                case JsonValueKind.Array:
                    List<JsonElement> items = element.EnumerateArray().ToList();
                    if (items.All(IsNumber))
                    {
                        return items.Select(i => (double)ToPlainValue(i)).ToList();
                    }

                    return items.Select(ToPlainValue).ToList();
                case JsonValueKind.Object:
                    return ToPlainValues(element.EnumerateObject().ToDictionary(p => p.Name, p => (object)p.Value));
                default:
                    return null;
            }
        }

        private static bool IsNumber(JsonElement element)
        {
            return element.ValueKind == JsonValueKind.Number
                || (element.ValueKind == JsonValueKind.String && IsNamedNumber(element.GetString()));
        }

        /// <summary>
        /// The spellings JSON uses for NaN and the infinities.
        /// </summary>
        private static bool IsNamedNumber(string text)
        {
            return text == "NaN" || text == "Infinity" || text == "-Infinity";
        }
    }
}
