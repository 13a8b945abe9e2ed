/*
 * Converts JSON text into plain .NET values through a Newtonsoft JToken tree, then reads single
 * values out of that tree by dotted path. Parse converts the whole document once, recursing
 * through Conv; Get walks the resulting dictionaries one key per path segment; Str and Num build
 * on Get and coerce the leaf into text or a number. Get, Str and Num only understand the
 * Dictionary, List, double, bool and string shapes that Conv produces, so they expect Parse's
 * output rather than raw JTokens.
 */
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace SelvaNex
{
    /// <summary>Leitura leve das respostas JSON dos bancos: objetos viram Dictionary&lt;string, object&gt;,
    /// listas viram List&lt;object&gt;, números double, e o resto string/bool/null. Caminhos com ponto
    /// ("amount.value") descem pelos objetos.</summary>
    public static class MiniJson
    {
        public static object Parse(string json)
        {
            if (string.IsNullOrEmpty(json)) return null;
            // Malformed text gives null instead of an exception, the same result as empty input or
            // a literal JSON null.
            try { return Conv(JToken.Parse(json)); }
            catch (Newtonsoft.Json.JsonException) { return null; }
        }

        static object Conv(JToken t)
        {
            switch (t.Type)
            {
                case JTokenType.Object:
                    var d = new Dictionary<string, object>();
                    foreach (var p in ((JObject)t).Properties()) d[p.Name] = Conv(p.Value);
                    return d;
                case JTokenType.Array:
                    var l = new List<object>();
                    foreach (var x in (JArray)t) l.Add(Conv(x));
                    return l;
                case JTokenType.Integer:
                // Integers become double too, so whole numbers above 2^53 lose precision.
                case JTokenType.Float: return t.Value<double>();
                case JTokenType.Boolean: return t.Value<bool>();
                case JTokenType.Null:
                case JTokenType.Undefined: return null;
                // Any other token kind, such as a date, comes back as its string form.
                default: return t.Value<string>();
            }
        }

        public static object Get(object node, string path)
        {
            if (node == null || string.IsNullOrEmpty(path)) return node;
            foreach (var part in path.Split('.'))
            {
                var d = node as Dictionary<string, object>;
                // A missing key or a non-object partway yields null; lists cannot be stepped into.
                // For {"amount":{"value":"9.90"}}, "amount.value" gives the inner dictionary and
                // then "9.90".
                if (d == null || !d.TryGetValue(part, out node)) return null;
            }
            return node;
        }

        public static string Str(object node, string path)
        {
            object v = Get(node, path);
            if (v == null || v is Dictionary<string, object> || v is List<object>) return null;
            // Round-trip format with invariant culture, so 9.9 becomes "9.9" whatever the
            // machine's locale.
            if (v is double n) return n.ToString("R", CultureInfo.InvariantCulture);
            if (v is bool b) return b ? "true" : "false";
            return v as string;
        }

        /// <summary>O número no caminho (aceita número em texto, como o "9.90" do PayPal); 0 se não houver.</summary>
        public static double Num(object node, string path)
        {
            object v = Get(node, path);
            if (v is double n) return n;
            // Text such as "9.90" parses to 9.9; missing paths, bools, containers and unparseable
            // text all fall through to 0.
            if (v is string s && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out n)) return n;
            return 0;
        }
    }
}
