// Stand-in for MiniJSON (the public MiniJSON script, copied into the game as Lanes.MiniJSON): JSON text to and from Dictionary<string, object>, List<object>, string, long, double, bool and null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace Lanes.MiniJSON
{
    public static class Json
    {
        /// <summary>
        /// Objects become Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;, numbers long when
        /// written without '.', 'e' or 'E' and double otherwise. Null or malformed text gives null.
        /// </summary>
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(json))
                {
                    return ToObject(doc.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object ToObject(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (JsonProperty p in e.EnumerateObject()) dict[p.Name] = ToObject(p.Value);
                    return dict;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (JsonElement item in e.EnumerateArray()) list.Add(ToObject(item));
                    return list;
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    string number = e.GetRawText();
                    if (number.IndexOfAny(new[] { '.', 'e', 'E' }) == -1) return long.Parse(number, CultureInfo.InvariantCulture);
                    return double.Parse(number, CultureInfo.InvariantCulture);
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Dictionaries and lists are written as JSON objects and arrays; any other value that is
        /// not a string, number, bool or null is written as its ToString() text.
        /// </summary>
        public static string Serialize(object obj)
        {
            var builder = new StringBuilder();
            Write(builder, obj);
            return builder.ToString();
        }

        private static void Write(StringBuilder b, object value)
        {
            if (value == null) { b.Append("null"); return; }
            if (value is string s) { WriteString(b, s); return; }
            if (value is bool flag) { b.Append(flag ? "true" : "false"); return; }
            if (value is IDictionary dict)
            {
                b.Append('{');
                bool first = true;
                foreach (DictionaryEntry entry in dict)
                {
                    if (!first) b.Append(',');
                    WriteString(b, entry.Key.ToString());
                    b.Append(':');
                    Write(b, entry.Value);
                    first = false;
                }
                b.Append('}');
                return;
            }
            if (value is IList list)
            {
                b.Append('[');
                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0) b.Append(',');
                    Write(b, list[i]);
                }
                b.Append(']');
                return;
            }
            if (value is char c) { WriteString(b, c.ToString()); return; }
            if (value is float f) { b.Append(f.ToString("R", CultureInfo.InvariantCulture)); return; }
            if (value is double d) { b.Append(d.ToString("R", CultureInfo.InvariantCulture)); return; }
            if (value is decimal m) { b.Append(m.ToString(CultureInfo.InvariantCulture)); return; }
            if (value is int || value is uint || value is long || value is ulong || value is short || value is ushort || value is byte || value is sbyte)
            {
                b.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
                return;
            }
            WriteString(b, value.ToString());
        }

        private static void WriteString(StringBuilder b, string s)
        {
            b.Append(JsonSerializer.Serialize(s));
        }
    }
}
