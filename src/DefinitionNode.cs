using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// One definition of a rules file: its sku and its attributes, every value a string. Values
/// changed for a while (a PvP season) can be put back with ResetToOriginalValues.
/// </summary>
public class DefinitionNode
{
	private const string ATT_SKU = "sku";

	private Dictionary<string, string> values;
	// Values as they were before a temporary change, by key; only keys changed since the last reset.
	private Dictionary<string, string> originalValues;

	public DefinitionNode(Dictionary<string, string> _values)
	{
		values = _values;
		originalValues = new Dictionary<string, string>();
	}

	public string sku
	{
		get
		{
			return Get(ATT_SKU);
		}
	}

	/// <summary>
	/// The attribute's value, or null when the definition does not have it.
	/// </summary>
	public string Get(string _key)
	{
		string value;
		if(_key != null && values.TryGetValue(_key, out value))
		{
			return value;
		}
		return null;
	}

	public bool Has(string _key)
	{
		return _key != null && values.ContainsKey(_key);
	}

	public bool ContainsProperty(string _key)
	{
		return Has(_key);
	}

	/// <summary>
	/// A missing or unreadable value gives the default. Decimal values are truncated ("2.5" gives 2).
	/// </summary>
	public int GetAsInt(string _key, int _default)
	{
		string value = Get(_key);
		if(value != null)
		{
			int result;
			if(int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
			{
				return result;
			}
			double number;
			if(double.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
			{
				return (int)number;
			}
		}
		return _default;
	}

	public long GetAsLong(string _key, long _default)
	{
		string value = Get(_key);
		if(value != null)
		{
			long result;
			if(long.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
			{
				return result;
			}
			double number;
			if(double.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
			{
				return (long)number;
			}
		}
		return _default;
	}

	public float GetAsFloat(string _key, float _default)
	{
		string value = Get(_key);
		if(value != null)
		{
			float result;
			if(float.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
			{
				return result;
			}
		}
		return _default;
	}

	/// <summary>
	/// "true"/"false" in any case, or "1"/"0"; anything else gives the default.
	/// </summary>
	public bool GetAsBool(string _key, bool _default)
	{
		string value = Get(_key);
		if(value != null)
		{
			value = value.Trim();
			bool result;
			if(bool.TryParse(value, out result))
			{
				return result;
			}
			if(value == "1")
			{
				return true;
			}
			if(value == "0")
			{
				return false;
			}
		}
		return _default;
	}

	/// <summary>
	/// Sets a value. With _keepOriginal the value it replaces is remembered (only the first time
	/// until the next reset), so ResetToOriginalValues can put it back.
	/// </summary>
	public void changeValue(string _key, string _value, bool _keepOriginal)
	{
		if(_keepOriginal && !originalValues.ContainsKey(_key))
		{
			originalValues[_key] = Get(_key);
		}
		values[_key] = _value;
	}

	/// <summary>
	/// A server customization: the new value becomes the original one too, so resets keep it.
	/// </summary>
	public void changeValueByCustomizer(string _key, string _value)
	{
		values[_key] = _value;
		originalValues.Remove(_key);
	}

	public void ResetToOriginalValues()
	{
		foreach(KeyValuePair<string, string> pair in originalValues)
		{
			if(pair.Value == null)
			{
				values.Remove(pair.Key);
			}
			else
			{
				values[pair.Key] = pair.Value;
			}
		}
		originalValues.Clear();
	}
}
