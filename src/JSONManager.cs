using System;
using System.Collections.Generic;

/// <summary>
/// Typed reads over JSONObject. Every accessor reads the field from the object it is given, or
/// from the root this manager was loaded with when that object is omitted or null. A missing field
/// throws, so callers test HasField first where a field is optional.
/// </summary>
public class JSONManager
{
	private JSONObject m_root;

	/// <summary>
	/// No root; used with explicit objects only (JMng._JMng).
	/// </summary>
	public JSONManager()
	{
	}

	/// <summary>
	/// Loads the root from JSON text, such as the game config that MetaDB.GetJson hands back.
	/// </summary>
	public JSONManager(string json)
	{
		m_root = JSONObject.Create(json);
	}

	public bool HasField(string fieldName, JSONObject obj = null)
	{
		return (obj ?? m_root).HasField(fieldName);
	}

	public int GetIntField(string fieldName, JSONObject obj = null)
	{
		return (int)GetField(fieldName, obj).n;
	}

	public double GetDoubleField(string fieldName, JSONObject obj = null)
	{
		return GetField(fieldName, obj).n;
	}

	public string GetStringField(string fieldName, JSONObject obj = null)
	{
		return GetField(fieldName, obj).str;
	}

	public bool GetBoolField(string fieldName, JSONObject obj = null)
	{
		return GetField(fieldName, obj).b;
	}

	/// <summary>
	/// The field written back as JSON text, for the FromJson parsers.
	/// </summary>
	public string GetJSONString(string fieldName, JSONObject obj = null)
	{
		return GetField(fieldName, obj).ToString();
	}

	public JSONObject GetJSONObject(string fieldName, JSONObject obj = null)
	{
		return GetField(fieldName, obj);
	}

	public List<int> GetIntList(string fieldName, JSONObject obj = null)
	{
		return GetField(fieldName, obj).list.ConvertAll((JSONObject o) => (int)o.n);
	}

	public List<float> GetFloatList(string fieldName, JSONObject obj = null)
	{
		return GetField(fieldName, obj).list.ConvertAll((JSONObject o) => o.f);
	}

	public List<string> GetStringList(string fieldName, JSONObject obj = null)
	{
		return GetField(fieldName, obj).list.ConvertAll((JSONObject o) => o.str);
	}

	public List<bool> GetBoolList(string fieldName, JSONObject obj = null)
	{
		return GetField(fieldName, obj).list.ConvertAll((JSONObject o) => o.b);
	}

	/// <summary>
	/// Elements are stored as the enum's numbers, e.g. [0, 2] gives IdleScreen and Missions.
	/// </summary>
	public List<T> GetEnumList<T>(string fieldName, JSONObject obj = null)
	{
		return GetField(fieldName, obj).list.ConvertAll((JSONObject o) => (T)Enum.ToObject(typeof(T), (int)o.n));
	}

	/// <summary>
	/// Elements are stored as the enum's names, e.g. ["Wood", "Empty"].
	/// </summary>
	public List<T> GetStringEnumList<T>(string fieldName, JSONObject obj = null)
	{
		return GetField(fieldName, obj).list.ConvertAll((JSONObject o) => (T)Enum.Parse(typeof(T), o.str));
	}

	public List<List<int>> GetListOfIntList(string fieldName, JSONObject obj = null)
	{
		return GetField(fieldName, obj).list.ConvertAll((JSONObject l) => l.list.ConvertAll((JSONObject o) => (int)o.n));
	}

	public List<List<float>> GetListOfFloatList(string fieldName, JSONObject obj = null)
	{
		return GetField(fieldName, obj).list.ConvertAll((JSONObject l) => l.list.ConvertAll((JSONObject o) => o.f));
	}

	public List<List<List<double>>> GetListOfListOfListOfDouble(string fieldName, JSONObject obj = null)
	{
		return GetField(fieldName, obj).list.ConvertAll((JSONObject l) => l.list.ConvertAll((JSONObject m) => m.list.ConvertAll((JSONObject o) => o.n)));
	}

	public Dictionary<string, JSONObject> GetDicionaryOfJSONObject(string fieldName, JSONObject obj = null)
	{
		JSONObject field = GetField(fieldName, obj);
		Dictionary<string, JSONObject> result = new Dictionary<string, JSONObject>();
		for (int i = 0; i < field.keys.Count; i++)
		{
			result.Add(field.keys[i], field.GetField(field.keys[i]));
		}
		return result;
	}

	public Dictionary<string, List<int>> GetDictionaryOfIntList(string fieldName, JSONObject obj = null)
	{
		JSONObject field = GetField(fieldName, obj);
		Dictionary<string, List<int>> result = new Dictionary<string, List<int>>();
		for (int i = 0; i < field.keys.Count; i++)
		{
			result.Add(field.keys[i], GetIntList(field.keys[i], field));
		}
		return result;
	}

	public Dictionary<string, string> GetDictionaryOfString(string fieldName, JSONObject obj = null)
	{
		JSONObject field = GetField(fieldName, obj);
		Dictionary<string, string> result = new Dictionary<string, string>();
		for (int i = 0; i < field.keys.Count; i++)
		{
			result.Add(field.keys[i], GetStringField(field.keys[i], field));
		}
		return result;
	}

	/// <summary>
	/// A list of objects whose values are numbers, e.g. [{"min": 1, "max": 5}].
	/// </summary>
	public List<Dictionary<string, int>> GetListWithDictionary(string fieldName, JSONObject obj = null)
	{
		return GetField(fieldName, obj).list.ConvertAll((JSONObject item) =>
		{
			Dictionary<string, int> entry = new Dictionary<string, int>();
			for (int i = 0; i < item.keys.Count; i++)
			{
				entry.Add(item.keys[i], GetIntField(item.keys[i], item));
			}
			return entry;
		});
	}

	/// <summary>
	/// A list of objects whose values are strings, e.g. [{"Type": "Spins", "VideosPerRefresh": "3"}].
	/// </summary>
	public List<Dictionary<string, string>> GetListWithDictionaryOfStrings(string fieldName, JSONObject obj = null)
	{
		return GetField(fieldName, obj).list.ConvertAll((JSONObject item) =>
		{
			Dictionary<string, string> entry = new Dictionary<string, string>();
			for (int i = 0; i < item.keys.Count; i++)
			{
				entry.Add(item.keys[i], GetStringField(item.keys[i], item));
			}
			return entry;
		});
	}

	private JSONObject GetField(string fieldName, JSONObject obj)
	{
		return (obj ?? m_root).GetField(fieldName);
	}
}
