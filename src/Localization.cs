using UnityEngine;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// The texts of the current language, by TID. Each language is a text file of TID_X=text lines,
/// found through its localization definition's txtName; a missing TID shows as the TID itself.
/// </summary>
public static class Localization
{
	private const string FOLDER = "localization";
	private const string U_PARAM_PREFIX = "%U";

	private static string currentLanguage = null;
	private static Dictionary<string, string> texts = new Dictionary<string, string>();

	/// <summary>
	/// The language SKU (e.g. lang_english). Setting it loads that language's texts: the copy
	/// downloaded to persistentDataPath/localization if there is one, else the bundled one.
	/// </summary>
	public static string language
	{
		get
		{
			return currentLanguage;
		}
		set
		{
			if(value == currentLanguage)
			{
				return;
			}
			currentLanguage = value;
			Load(value);
		}
	}

	public static string Get(string _tid)
	{
		if(string.IsNullOrEmpty(_tid))
		{
			return string.Empty;
		}
		string result;
		if(texts.TryGetValue(_tid, out result))
		{
			return result;
		}
		return _tid;
	}

	public static string Get(string _tid, params string[] _parameters)
	{
		return ReplaceParameters(_tid, _parameters);
	}

	/// <summary>
	/// The TID's text with %U0, %U1, ... replaced by the parameters in order.
	/// </summary>
	public static string ReplaceParameters(string _tid, params string[] _parameters)
	{
		string result = Get(_tid);
		if(_parameters != null)
		{
			// Highest index first, so %U1 never eats the start of %U10.
			for(int i = _parameters.Length - 1; i >= 0; i--)
			{
				result = result.Replace(U_PARAM_PREFIX + i, _parameters[i] ?? string.Empty);
			}
		}
		return result;
	}

	private static void Load(string _language)
	{
		texts = new Dictionary<string, string>();
		if(string.IsNullOrEmpty(_language))
		{
			return;
		}

		string txtName = _language;
		LocalizationDef def = Rules.GetLocalizationDef(_language);
		if(def != null && !string.IsNullOrEmpty(def.txtName))
		{
			txtName = def.txtName;
		}

		string content = null;
		string downloadedPath = Application.persistentDataPath + "/" + FOLDER + "/" + txtName + ".txt";
		if(File.Exists(downloadedPath))
		{
			content = File.ReadAllText(downloadedPath);
		}
		else
		{
			TextAsset asset = Resources.Load(FOLDER + "/" + txtName) as TextAsset;
			if(asset != null)
			{
				content = asset.text;
			}
		}

		if(content == null)
		{
			Debug.Log("[Localization] no texts found for " + _language + " (" + txtName + ")");
			return;
		}
		Parse(content);
	}

	/// <summary>
	/// One TID=text per line; the text runs to the end of the line and \n in it is a line break.
	/// Empty lines and lines starting with # are skipped.
	/// </summary>
	private static void Parse(string _content)
	{
		string[] lines = _content.TrimStart('\uFEFF').Split('\n');
		for(int i = 0; i < lines.Length; i++)
		{
			string line = lines[i].TrimEnd('\r');
			if(line.Length == 0 || line.StartsWith("#"))
			{
				continue;
			}
			int separator = line.IndexOf('=');
			if(separator <= 0)
			{
				continue;
			}
			string key = line.Substring(0, separator).Trim();
			string value = line.Substring(separator + 1).Replace("\\n", "\n");
			if(key.Length > 0)
			{
				texts[key] = value;
			}
		}
	}
}
