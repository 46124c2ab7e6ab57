// Stand-in for the GameSparks SDK's data objects (GameSparks.Core.GSData, GSRequestData): a JSON object with typed getters; every JSON number reads as a double, int or long.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameSparks.Core
{
    public class GSData
    {
        internal readonly JObject m_data;

        internal GSData() : this(new JObject()) { }

        internal GSData(JObject data)
        {
            m_data = data;
        }

        // A copy in plain values (string, long, double, bool, dictionaries, lists).
        public IDictionary<string, object> BaseData { get { return (IDictionary<string, object>)GSJson.ToPlain(m_data); } }

        public string JSON { get { return m_data.ToString(Formatting.None); } }

        public bool ContainsKey(string key)
        {
            return m_data.ContainsKey(key);
        }

        public string GetString(string key)
        {
            JToken token = m_data[key];
            return token != null && token.Type == JTokenType.String ? (string)token : null;
        }

        public double? GetDouble(string key)
        {
            JToken token = m_data[key];
            if (token == null || (token.Type != JTokenType.Integer && token.Type != JTokenType.Float)) return null;
            return (double)token;
        }

        public int? GetInt(string key)
        {
            double? value = GetDouble(key);
            return value.HasValue ? (int?)(int)value.Value : null;
        }

        public long? GetLong(string key)
        {
            double? value = GetDouble(key);
            return value.HasValue ? (long?)(long)value.Value : null;
        }

        public long? GetNumber(string key)
        {
            return GetLong(key);
        }

        public bool? GetBoolean(string key)
        {
            JToken token = m_data[key];
            return token != null && token.Type == JTokenType.Boolean ? (bool?)(bool)token : null;
        }

        public GSData GetGSData(string key)
        {
            JObject value = m_data[key] as JObject;
            return value != null ? new GSData(value) : null;
        }

        public List<GSData> GetGSDataList(string key)
        {
            JArray array = m_data[key] as JArray;
            if (array == null) return null;
            List<GSData> list = new List<GSData>();
            foreach (JToken item in array)
                if (item is JObject) list.Add(new GSData((JObject)item));
            return list;
        }
    }

    public class GSRequestData : GSData
    {
        public GSRequestData() { }

        public GSRequestData AddString(string key, string value)
        {
            m_data[key] = GSJson.FromValue(value);
            return this;
        }

        public GSRequestData AddNumber(string key, int value)
        {
            m_data[key] = GSJson.Number(value);
            return this;
        }

        public GSRequestData AddNumber(string key, double value)
        {
            m_data[key] = GSJson.Number(value);
            return this;
        }

        public GSRequestData AddBoolean(string key, bool value)
        {
            m_data[key] = new JValue(value);
            return this;
        }

        public GSRequestData AddObject(string key, GSData value)
        {
            m_data[key] = GSJson.FromValue(value);
            return this;
        }

        public GSRequestData AddStringList(string key, List<string> value)
        {
            m_data[key] = GSJson.FromValue(value);
            return this;
        }

        public GSRequestData AddNumberList(string key, List<int> value)
        {
            m_data[key] = GSJson.FromValue(value);
            return this;
        }

        // Enum values are written as their names.
        public void Add(string key, object value)
        {
            m_data[key] = GSJson.FromValue(value);
        }
    }
}
