// Stand-in for the GameSparks SDK's JSON handling (GameSparks.Core): turns values into JSON tokens and back, with whole numbers kept as integers.
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameSparks.Core
{
    internal static class GSJson
    {
        // Whole numbers are written as integers, so "5" and not "5.0" reaches the readers.
        internal static JValue Number(double value)
        {
            if (Math.Floor(value) == value && Math.Abs(value) < 9007199254740992d)
                return new JValue((long)value);
            return new JValue(value);
        }

        // Enums go by name, as the SDK serialises them.
        internal static JToken FromValue(object value)
        {
            if (value == null) return JValue.CreateNull();
            if (value is JToken) return (JToken)value;
            if (value is GSData) return ((GSData)value).m_data;
            if (value is Enum) return new JValue(value.ToString());
            if (value is string) return new JValue((string)value);
            if (value is bool) return new JValue((bool)value);
            if (value is IConvertible && !(value is char)) return Number(Convert.ToDouble(value));
            if (value is IEnumerable)
            {
                JArray array = new JArray();
                foreach (object item in (IEnumerable)value) array.Add(FromValue(item));
                return array;
            }
            return JToken.FromObject(value);
        }

        internal static object ToPlain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    Dictionary<string, object> dictionary = new Dictionary<string, object>();
                    foreach (JProperty property in ((JObject)token).Properties())
                        dictionary[property.Name] = ToPlain(property.Value);
                    return dictionary;
                case JTokenType.Array:
                    List<object> list = new List<object>();
                    foreach (JToken item in (JArray)token) list.Add(ToPlain(item));
                    return list;
                case JTokenType.Integer: return (long)token;
                case JTokenType.Float: return (double)token;
                case JTokenType.Boolean: return (bool)token;
                case JTokenType.Null:
                case JTokenType.Undefined: return null;
                default: return (string)token;
            }
        }

        // Date-looking strings stay strings.
        internal static JToken Parse(string json)
        {
            using (JsonTextReader reader = new JsonTextReader(new System.IO.StringReader(json)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                return JToken.ReadFrom(reader);
            }
        }
    }
}
