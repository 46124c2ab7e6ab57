// Stand-in for the Facebook SDK's MiniJSON (Facebook.MiniJSON.Json): reads real JSON with Newtonsoft.Json into MiniJSON's shapes (Dictionary<string, object>, List<object>, string, long, double, bool, null).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Facebook.MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            // A null string throws here, since StringReader rejects null, unlike MiniJSON's
            // Deserialize, which returns null for null input.
            JsonTextReader reader = new JsonTextReader(new StringReader(json));
            reader.DateParseHandling = DateParseHandling.None;
            return ToObject(JToken.ReadFrom(reader));
        }

        static object ToObject(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    Dictionary<string, object> table = new Dictionary<string, object>();
                    foreach (JProperty property in ((JObject)token).Properties())
                    {
                        table[property.Name] = ToObject(property.Value);
                    }
                    return table;
                case JTokenType.Array:
                    List<object> array = new List<object>();
                    foreach (JToken item in (JArray)token)
                    {
                        array.Add(ToObject(item));
                    }
                    return array;
                case JTokenType.Integer:
                    return token.Value<long>();
                case JTokenType.Float:
                    return token.Value<double>();
                case JTokenType.Boolean:
                    return token.Value<bool>();
                case JTokenType.Null:
                    return null;
                default:
                    return token.Value<string>();
            }
        }
    }
}
