using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Xml;

/// <summary>
/// Every definition of the game, by category and sku. At construction it reads each category listed
/// in Resources/rules/index from rules/&lt;category&gt;.xml, preferring a copy downloaded to
/// persistentDataPath/rules by ResourceLoader; downloaded categories the index lacks are read too.
/// </summary>
public class DefinitionsManager
{
	private const string RULES_FOLDER = "rules";
	private const string INDEX_FILE = "index";
	private const string FILE_EXTENSION = ".xml";
	private const string ATT_SKU = "sku";
	private const string ATT_TYPE = "type";
	private const string ATT_LEVEL = "levelId";
	private const string ATT_CATEGORY = "category";

	private static DefinitionsManager instance = null;

	// Categories in index order; each keeps its definitions in file order.
	private Dictionary<string, Dictionary<string, DefinitionNode>> definitions;
	private bool ready;

	public static DefinitionsManager Instance
	{
		get
		{
			if(instance == null)
			{
				instance = new DefinitionsManager();
			}
			return instance;
		}
	}

	private DefinitionsManager()
	{
		definitions = new Dictionary<string, Dictionary<string, DefinitionNode>>();
		ready = false;
		LoadDefinitions();
	}

	public bool IsReady()
	{
		return ready;
	}

	private void LoadDefinitions()
	{
		TextAsset index = Resources.Load(RULES_FOLDER + "/" + INDEX_FILE, typeof(TextAsset)) as TextAsset;
		if(index == null)
		{
			Debug.LogError("DefinitionsManager: no " + RULES_FOLDER + "/" + INDEX_FILE + " in Resources");
			return;
		}

		string[] lines = index.text.Split('\n');
		for(int i = 0; i < lines.Length; i++)
		{
			string category = lines[i].Trim();
			if(category.Length == 0 || category.StartsWith("#"))
			{
				continue;
			}
			if(category.EndsWith(FILE_EXTENSION))
			{
				category = category.Substring(0, category.Length - FILE_EXTENSION.Length);
			}
			LoadCategory(category);
		}

		// A category downloaded by ResourceLoader that the built-in index does not list yet.
		string downloadedFolder = Application.persistentDataPath + "/" + RULES_FOLDER;
		if(Directory.Exists(downloadedFolder))
		{
			string[] files = Directory.GetFiles(downloadedFolder, "*" + FILE_EXTENSION);
			System.Array.Sort(files, System.StringComparer.Ordinal);
			for(int i = 0; i < files.Length; i++)
			{
				string category = Path.GetFileNameWithoutExtension(files[i]);
				if(!definitions.ContainsKey(category))
				{
					LoadCategory(category);
				}
			}
		}
		ready = true;
	}

	/// <summary>
	/// ResourceLoader deletes a downloaded file whose built-in version is newer, so a downloaded copy
	/// that exists is the one to use.
	/// </summary>
	private void LoadCategory(string _category)
	{
		string xml = null;
		string downloadedPath = Application.persistentDataPath + "/" + RULES_FOLDER + "/" + _category + FILE_EXTENSION;
		if(File.Exists(downloadedPath))
		{
			xml = File.ReadAllText(downloadedPath);
		}
		else
		{
			TextAsset asset = Resources.Load(RULES_FOLDER + "/" + _category, typeof(TextAsset)) as TextAsset;
			if(asset != null)
			{
				xml = asset.text;
			}
		}

		Dictionary<string, DefinitionNode> categoryDefinitions = new Dictionary<string, DefinitionNode>();
		definitions[_category] = categoryDefinitions;
		if(xml == null)
		{
			Debug.LogError("DefinitionsManager: no rules file for category " + _category);
			return;
		}

		XmlDocument document = new XmlDocument();
		try
		{
			document.LoadXml(xml);
		}
		catch(XmlException e)
		{
			Debug.LogError("DefinitionsManager: rules file " + _category + " cannot be read: " + e.Message);
			return;
		}

		if(document.DocumentElement == null)
		{
			return;
		}

		foreach(XmlNode child in document.DocumentElement.ChildNodes)
		{
			XmlElement element = child as XmlElement;
			if(element == null)
			{
				continue;
			}

			Dictionary<string, string> values = new Dictionary<string, string>();
			foreach(XmlAttribute attribute in element.Attributes)
			{
				values[attribute.Name] = attribute.Value;
			}

			string sku;
			if(!values.TryGetValue(ATT_SKU, out sku) || string.IsNullOrEmpty(sku))
			{
				Debug.LogError("DefinitionsManager: a definition without sku in " + _category);
				continue;
			}
			if(categoryDefinitions.ContainsKey(sku))
			{
				Debug.LogError("DefinitionsManager: sku " + sku + " is repeated in " + _category);
				continue;
			}
			categoryDefinitions.Add(sku, new DefinitionNode(values));
		}
	}

	/// <summary>
	/// The category's definitions by sku, in file order; empty for an unknown category.
	/// </summary>
	public Dictionary<string, DefinitionNode> GetDefinitions(string _category)
	{
		Dictionary<string, DefinitionNode> result;
		if(_category != null && definitions.TryGetValue(_category, out result))
		{
			return result;
		}
		return new Dictionary<string, DefinitionNode>();
	}

	public DefinitionNode GetDefinitionFromCategory(string _category, string _sku)
	{
		DefinitionNode result = null;
		Dictionary<string, DefinitionNode> categoryDefinitions;
		if(_category != null && _sku != null && definitions.TryGetValue(_category, out categoryDefinitions))
		{
			categoryDefinitions.TryGetValue(_sku, out result);
		}
		return result;
	}

	/// <summary>
	/// Looks the sku up in every category, in index order.
	/// </summary>
	public DefinitionNode GetDefinition(string _sku)
	{
		if(_sku != null)
		{
			foreach(Dictionary<string, DefinitionNode> categoryDefinitions in definitions.Values)
			{
				DefinitionNode result;
				if(categoryDefinitions.TryGetValue(_sku, out result))
				{
					return result;
				}
			}
		}
		return null;
	}

	public List<DefinitionNode> GetDefinitionsListByVariable(string _category, string _variable, string _value)
	{
		List<DefinitionNode> result = new List<DefinitionNode>();
		foreach(DefinitionNode node in GetDefinitions(_category).Values)
		{
			if(node.Get(_variable) == _value)
			{
				result.Add(node);
			}
		}
		return result;
	}

	public DefinitionNode GetDefinitionByVariable(string _category, string _variable, string _value)
	{
		foreach(DefinitionNode node in GetDefinitions(_category).Values)
		{
			if(node.Get(_variable) == _value)
			{
				return node;
			}
		}
		return null;
	}

	public List<DefinitionNode> GetDefinitionsWithType(string _category, string _type)
	{
		return GetDefinitionsListByVariable(_category, ATT_TYPE, _type);
	}

	/// <summary>
	/// The "category" attribute of the definition with this sku (attack, defense, … for rooms), or
	/// null when no definition has the sku.
	/// </summary>
	public string GetCategoryForSku(string _sku)
	{
		DefinitionNode node = GetDefinition(_sku);
		return (node == null) ? null : node.Get(ATT_CATEGORY);
	}

	/// <summary>
	/// The definition with the highest levelId among the category's definitions of this type; null
	/// when there are none.
	/// </summary>
	public DefinitionNode GetMaxLevelByType(string _category, string _type)
	{
		DefinitionNode max = null;
		List<DefinitionNode> nodes = GetDefinitionsWithType(_category, _type);
		for(int i = 0; i < nodes.Count; i++)
		{
			if(max == null || nodes[i].GetAsInt(ATT_LEVEL, 0) > max.GetAsInt(ATT_LEVEL, 0))
			{
				max = nodes[i];
			}
		}
		return max;
	}
}
