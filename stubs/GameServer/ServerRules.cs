// Stand-in for the game server's copy of the game rules: it reads the game's own definition files,
// Resources/rules/<category>.xml (<definitions> with one <definition sku=".." attr=".."/> each), by
// path, or the newest copy the server serves for the game to download; nothing is copied.

using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

/// <summary>
/// The definitions the server reads (credits, daily missions, items, leagues, room packs, rooms,
/// seasons, ships), one category file at a time, loaded on first use.
/// </summary>
public class ServerRules
{
	/// <summary>
	/// One definition: its attributes as text.
	/// </summary>
	public class Definition
	{
		public Dictionary<string, string> attributes = new Dictionary<string, string>();

		public string Sku
		{
			get
			{
				return Get("sku");
			}
		}

		public bool Has(string _key)
		{
			return attributes.ContainsKey(_key);
		}

		public string Get(string _key)
		{
			string value;
			return attributes.TryGetValue(_key, out value) ? value : string.Empty;
		}

		public int GetInt(string _key, int _default)
		{
			int value;
			return int.TryParse(Get(_key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : _default;
		}
	}

	private string rulesPath;
	private string assetsPath;
	private Dictionary<string, List<Definition>> categories = new Dictionary<string, List<Definition>>();

	/// <summary>
	/// _assetsPath is the folder of the files served to the game (<version>/rules/<category>.xml), or
	/// null.
	/// </summary>
	public ServerRules(string _resourcesPath, string _assetsPath = null)
	{
		rulesPath = Path.Combine(_resourcesPath, "rules");
		assetsPath = _assetsPath;
	}

	/// <summary>
	/// The folders of the files served to the game (<version>/<path>) by version, lowest first; none
	/// without an assets folder.
	/// </summary>
	public static SortedDictionary<int, string> GetServedFolders(string _assetsPath)
	{
		SortedDictionary<int, string> folders = new SortedDictionary<int, string>();
		foreach(string folder in _assetsPath != null && Directory.Exists(_assetsPath) ? Directory.GetDirectories(_assetsPath) : new string[0])
		{
			int version;
			if(int.TryParse(Path.GetFileName(folder), NumberStyles.Integer, CultureInfo.InvariantCulture, out version) && version > 0)
			{
				folders[version] = folder;
			}
		}
		return folders;
	}

	/// <summary>
	/// The definitions of a category in file order, from the highest version the assets folder
	/// serves of its file, which the game downloads, or else the game's own; empty when it has none.
	/// </summary>
	public List<Definition> GetDefinitions(string _category)
	{
		List<Definition> definitions;
		if(!categories.TryGetValue(_category, out definitions))
		{
			definitions = new List<Definition>();
			string file = Path.Combine(rulesPath, _category + ".xml");
			foreach(string folder in GetServedFolders(assetsPath).Values)
			{
				string served = Path.Combine(folder, "rules", _category + ".xml");
				if(File.Exists(served))
				{
					file = served;
				}
			}
			if(File.Exists(file))
			{
				foreach(XElement element in XDocument.Load(file).Root.Elements("definition"))
				{
					Definition definition = new Definition();
					foreach(XAttribute attribute in element.Attributes())
					{
						definition.attributes[attribute.Name.LocalName] = attribute.Value;
					}
					definitions.Add(definition);
				}
			}
			categories[_category] = definitions;
		}
		return definitions;
	}

	public Definition GetDefinition(string _category, string _sku)
	{
		return Find(_category, "sku", _sku);
	}

	/// <summary>
	/// The first definition of the category whose attribute has this value; null when none has.
	/// </summary>
	public Definition Find(string _category, string _key, string _value)
	{
		foreach(Definition definition in GetDefinitions(_category))
		{
			if(definition.Has(_key) && definition.Get(_key) == _value)
			{
				return definition;
			}
		}
		return null;
	}

	public List<Definition> FindAll(string _category, string _key, string _value)
	{
		List<Definition> found = new List<Definition>();
		foreach(Definition definition in GetDefinitions(_category))
		{
			if(definition.Get(_key) == _value)
			{
				found.Add(definition);
			}
		}
		return found;
	}
}
