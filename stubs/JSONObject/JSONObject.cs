// Stand-in for the JSONObject asset (global JSONObject): a small JSON tree with the asset's members (type, list, keys, str, n, f, i, b); parsing and writing are handed to Newtonsoft.Json.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class JSONObject
{
    public enum Type
    {
        NULL,
        STRING,
        NUMBER,
        OBJECT,
        ARRAY,
        BOOL
    }

    public Type type = Type.NULL;
    // The children of an object or an array; for an object, keys holds their names in order.
    public List<JSONObject> list;
    public List<string> keys;
    public string str;
    public double n;
    public long i;
    public bool b;
    // Whether the number was written without a fraction, so it is written back the same way.
    bool m_IsInteger;

    JSONObject()
    {
    }

    public JSONObject(string json)
    {
        JsonTextReader reader = new JsonTextReader(new StringReader(json));
        reader.DateParseHandling = DateParseHandling.None;
        Read(JToken.ReadFrom(reader));
    }

    public float f
    {
        get { return (float)n; }
    }

    public int Count
    {
        get { return list == null ? 0 : list.Count; }
    }

    public JSONObject this[int index]
    {
        get { return list[index]; }
    }

    public JSONObject this[string name]
    {
        get { return GetField(name); }
    }

    // A null JSONObject; Add turns it into an array.
    public static JSONObject Create()
    {
        return new JSONObject();
    }

    public static JSONObject Create(string json)
    {
        return new JSONObject(json);
    }

    // The depth and strictness settings of the asset's parser are not needed: the whole text is
    // read as standard JSON.
    public static JSONObject Create(string json, int maxDepth, bool storeExcessLevels, bool strict)
    {
        return new JSONObject(json);
    }

    public bool HasField(string name)
    {
        return keys != null && keys.Contains(name);
    }

    // Null when this is not an object or has no such field.
    public JSONObject GetField(string name)
    {
        if (type != Type.OBJECT)
        {
            return null;
        }
        int index = keys.IndexOf(name);
        return index < 0 ? null : list[index];
    }

    public void Add(string value)
    {
        JSONObject item = new JSONObject();
        item.type = Type.STRING;
        item.str = value;
        MakeArray();
        list.Add(item);
    }

    // Compact JSON.
    public override string ToString()
    {
        return ToToken().ToString(Formatting.None);
    }

    void MakeArray()
    {
        if (type == Type.NULL)
        {
            type = Type.ARRAY;
            list = new List<JSONObject>();
        }
    }

    void Read(JToken token)
    {
        switch (token.Type)
        {
            case JTokenType.Object:
                type = Type.OBJECT;
                list = new List<JSONObject>();
                keys = new List<string>();
                foreach (JProperty property in ((JObject)token).Properties())
                {
                    keys.Add(property.Name);
                    list.Add(FromToken(property.Value));
                }
                break;
            case JTokenType.Array:
                type = Type.ARRAY;
                list = new List<JSONObject>();
                foreach (JToken item in (JArray)token)
                {
                    list.Add(FromToken(item));
                }
                break;
            case JTokenType.Integer:
                type = Type.NUMBER;
                m_IsInteger = true;
                i = token.Value<long>();
                n = i;
                break;
            case JTokenType.Float:
                type = Type.NUMBER;
                n = token.Value<double>();
                i = (long)n;
                break;
            case JTokenType.Boolean:
                type = Type.BOOL;
                b = token.Value<bool>();
                break;
            case JTokenType.Null:
                type = Type.NULL;
                break;
            default:
                type = Type.STRING;
                str = token.Value<string>();
                break;
        }
    }

    static JSONObject FromToken(JToken token)
    {
        JSONObject obj = new JSONObject();
        obj.Read(token);
        return obj;
    }

    JToken ToToken()
    {
        switch (type)
        {
            case Type.OBJECT:
                JObject jObject = new JObject();
                for (int index = 0; index < list.Count; index++)
                {
                    jObject[keys[index]] = list[index].ToToken();
                }
                return jObject;
            case Type.ARRAY:
                JArray jArray = new JArray();
                foreach (JSONObject item in list)
                {
                    jArray.Add(item.ToToken());
                }
                return jArray;
            case Type.NUMBER:
                return m_IsInteger ? new JValue(i) : new JValue(n);
            case Type.BOOL:
                return new JValue(b);
            case Type.STRING:
                return new JValue(str);
            default:
                return JValue.CreateNull();
        }
    }
}
