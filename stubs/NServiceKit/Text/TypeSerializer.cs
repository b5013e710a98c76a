// Stand-in for NServiceKit (not served here): NServiceKit.Text's JSV TypeSerializer, handing on to ServiceStack.Text.
using System.Collections.Generic;
using ServiceStack.Text;

namespace NServiceKit.Text
{
    /// <summary>
    /// Writes and reads the JSV text format through ServiceStack.Text's TypeSerializer.
    /// </summary>
    public static class TypeSerializer
    {
        /// <summary>Serializes <paramref name="value"/> to JSV.</summary>
        public static string SerializeToString<T>(T value)
        {
            return ServiceStack.Text.TypeSerializer.SerializeToString(value);
        }

        /// <summary>
        /// Reads a <typeparamref name="T"/> from JSV. Type hints (<c>__type</c>) in the text are ignored: the
        /// declared types are used. As in NServiceKit, a <c>Dictionary&lt;string, object&gt;</c> gets each value
        /// as its JSV text (a string), which can then be read into its own type.
        /// </summary>
        public static T DeserializeFromString<T>(string value)
        {
            using (JsConfigScope scope = JsConfig.BeginScope())
            {
                scope.TypeFinder = _ => null;
                if (typeof(T) == typeof(Dictionary<string, object>))
                {
                    return (T)(object)ReadUntypedDictionary(value);
                }

                return ServiceStack.Text.TypeSerializer.DeserializeFromString<T>(value);
            }
        }

        private static Dictionary<string, object> ReadUntypedDictionary(string value)
        {
            var texts = ServiceStack.Text.TypeSerializer.DeserializeFromString<Dictionary<string, string>>(value);
            if (texts == null)
            {
                return null;
            }

            var result = new Dictionary<string, object>(texts.Count);
            foreach (var entry in texts)
            {
                result.Add(entry.Key, entry.Value);
            }

            return result;
        }
    }
}
