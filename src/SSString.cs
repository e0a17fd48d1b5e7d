using System.Collections.Generic;

/// <summary>
/// A text built from a TID or a plain text, with U-parameters (%U0, %U1, ...) and tag parameters
/// replaced in the resolved string. Shared temp instances and a pool avoid allocations.
/// </summary>
public class SSString
{
	private const string U_PARAM_PREFIX = "%U";
	private const int TEMP_STRINGS_COUNT = 4;

	/// <summary>
	/// A parameter value: a plain text, or a TID resolved through Localization when read.
	/// </summary>
	private struct Param
	{
		public string value;
		public bool isTid;

		public Param(string _value, bool _isTid)
		{
			value = _value;
			isTid = _isTid;
		}

		public string Resolve()
		{
			if(isTid)
			{
				return Localization.Get(value);
			}
			return value ?? string.Empty;
		}
	}

	private static SSString[] tempStrings = new SSString[TEMP_STRINGS_COUNT];
	private static Stack<SSString> pool = new Stack<SSString>();

	private string tid = null;
	private string text = null;
	private Dictionary<int, Param> uParams = new Dictionary<int, Param>();
	private List<string> tagOrder = new List<string>();
	private Dictionary<string, Param> tagParams = new Dictionary<string, Param>();

	/// <summary>
	/// Setting a TID replaces any plain text; the parameters are kept until Clear.
	/// </summary>
	public string Tid
	{
		get
		{
			return tid;
		}
		set
		{
			tid = value;
			text = null;
		}
	}

	/// <summary>
	/// The resolved string: the TID's text (or the plain text) with every parameter replaced.
	/// Setting it gives a plain text and drops the TID.
	/// </summary>
	public string Text
	{
		get
		{
			return Resolve();
		}
		set
		{
			text = value;
			tid = null;
		}
	}

	/// <summary>
	/// The shared temp string of that slot, cleared. Its value must be used before the slot is
	/// asked for again.
	/// </summary>
	public static SSString GetSSStringTemp(int _index = 0)
	{
		if(_index >= tempStrings.Length)
		{
			System.Array.Resize(ref tempStrings, _index + 1);
		}
		if(tempStrings[_index] == null)
		{
			tempStrings[_index] = new SSString();
		}
		tempStrings[_index].Clear();
		return tempStrings[_index];
	}

	/// <summary>
	/// A cleared string from the pool, kept by the caller until ReturnSSString.
	/// </summary>
	public static SSString GetSSString()
	{
		SSString result = (pool.Count > 0) ? pool.Pop() : new SSString();
		result.Clear();
		return result;
	}

	public static void ReturnSSString(SSString _value)
	{
		if(_value != null && !pool.Contains(_value))
		{
			_value.Clear();
			pool.Push(_value);
		}
	}

	public void Clear()
	{
		tid = null;
		text = null;
		uParams.Clear();
		tagOrder.Clear();
		tagParams.Clear();
	}

	public void SetUParamText(int _index, string _text)
	{
		uParams[_index] = new Param(_text, false);
	}

	public void SetUParamTid(int _index, string _tid)
	{
		uParams[_index] = new Param(_tid, true);
	}

	public void SetTagParamText(string _tag, string _text)
	{
		SetTagParam(_tag, new Param(_text, false));
	}

	public void SetTagParamTid(string _tag, string _tid)
	{
		SetTagParam(_tag, new Param(_tid, true));
	}

	private void SetTagParam(string _tag, Param _param)
	{
		if(string.IsNullOrEmpty(_tag))
		{
			return;
		}
		if(!tagParams.ContainsKey(_tag))
		{
			tagOrder.Add(_tag);
		}
		tagParams[_tag] = _param;
	}

	private string Resolve()
	{
		string result;
		if(tid != null)
		{
			result = Localization.Get(tid);
		}
		else
		{
			result = text ?? string.Empty;
		}

		if(uParams.Count > 0)
		{
			// Highest index first, so %U1 never eats the start of %U10.
			List<int> indices = new List<int>(uParams.Keys);
			indices.Sort();
			for(int i = indices.Count - 1; i >= 0; i--)
			{
				result = result.Replace(U_PARAM_PREFIX + indices[i], uParams[indices[i]].Resolve());
			}
		}

		for(int i = 0; i < tagOrder.Count; i++)
		{
			result = result.Replace(tagOrder[i], tagParams[tagOrder[i]].Resolve());
		}
		return result;
	}
}
