using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// The player's flags: string values by group and key, e.g. default/tutorialFunnelCurrentStep. They
/// come in the profile's "flags" object ({group: {key: value}}); a flag set with saveToServer is also
/// sent to the server.
/// </summary>
public class FlagsData
{
	private Dictionary<string, Dictionary<string, string>> flags = new Dictionary<string, Dictionary<string, string>>();

	public void Clear()
	{
		flags.Clear();
	}

	public void LoadData(JSONNode _data)
	{
		flags.Clear();
		JSONClass groups = _data as JSONClass;
		if(groups == null)
		{
			return;
		}
		foreach(KeyValuePair<string, JSONNode> group in groups.m_Dict)
		{
			JSONClass keys = group.Value as JSONClass;
			if(keys == null)
			{
				continue;
			}
			Dictionary<string, string> values = new Dictionary<string, string>();
			foreach(KeyValuePair<string, JSONNode> key in keys.m_Dict)
			{
				values[key.Key] = key.Value.Value;
			}
			flags[group.Key] = values;
		}
	}

	public JSONNode ToJSON()
	{
		JSONClass result = new JSONClass();
		foreach(KeyValuePair<string, Dictionary<string, string>> group in flags)
		{
			JSONClass keys = new JSONClass();
			foreach(KeyValuePair<string, string> key in group.Value)
			{
				keys.Add(key.Key, key.Value);
			}
			result.Add(group.Key, keys);
		}
		return result;
	}

	public bool ContainsFlag(string _group, string _key)
	{
		Dictionary<string, string> values;
		return flags.TryGetValue(_group, out values) && values.ContainsKey(_key);
	}

	/// <summary>
	/// The flag's value, or null when it is not set.
	/// </summary>
	public string GetFlagAsString(string _group, string _key)
	{
		Dictionary<string, string> values;
		string value;
		if(flags.TryGetValue(_group, out values) && values.TryGetValue(_key, out value))
		{
			return value;
		}
		return null;
	}

	/// <summary>
	/// 0 when the flag is not set or is not a number.
	/// </summary>
	public int GetFlagAsInt(string _group, string _key)
	{
		int result;
		if(int.TryParse(GetFlagAsString(_group, _key), out result))
		{
			return result;
		}
		return 0;
	}

	/// <summary>
	/// false when the flag is not set.
	/// </summary>
	public bool GetFlagAsBool(string _group, string _key)
	{
		bool result;
		if(bool.TryParse(GetFlagAsString(_group, _key), out result))
		{
			return result;
		}
		return false;
	}

	public void SetFlag(string _group, string _key, string _value, bool saveToServer = false)
	{
		Dictionary<string, string> values;
		if(!flags.TryGetValue(_group, out values))
		{
			values = new Dictionary<string, string>();
			flags[_group] = values;
		}
		values[_key] = _value;

		if(saveToServer && InstanceManager.RequestNetwork != null)
		{
			InstanceManager.RequestNetwork.SetFlag(_group, _key, _value);
		}
	}

	public void SetFlagAsBool(string _group, string _key, bool _value, bool saveToServer = false)
	{
		SetFlag(_group, _key, _value ? "true" : "false", saveToServer);
	}
}
