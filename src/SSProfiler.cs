/*
 * Builds a catalog of prefabs under Resources and checks it against game definitions, then reports
 * sizes and per-type limits. The catalog is built lazily on the first GetResources* call. It comes
 * either from a "profiler" text asset listing paths or from a walk of Assets/Resources/Prefabs,
 * and each prefab is typed by its subfolder. Room, ship and character definitions are then matched
 * by full path: matches link their definition, unmatched definitions go to a missing list, and
 * unlinked entries of linkable types form the not-used list. Separately, Build and a per-frame
 * Update step through every build scene and then return to the profiler scene.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

using SimpleJSON;

public class SSProfiler
{
	/// <summary>
	/// Order matters: SetAllTypes and SendReport cast the indices of prefabsTypeMax to this enum,
	/// so its seven entries line up with these seven values.
	/// </summary>
	public enum EPrefabType
	{
		None,
		Room,
		Ship,
		Sector,
		Potato,
		Scenes,
		Other
	}

	public class PrefabTypeFilter
	{
		/// <summary>
		/// Holds each enabled type at most once and never holds None.
		/// </summary>
		private List<EPrefabType> typesOn = new List<EPrefabType>();

		public PrefabTypeFilter()
		{
		}

		public void SetAllTypes(bool _enabled)
		{
			// Runs over indices 0 to 6. Index 0 is None, which AddType and RemoveType ignore.
			for (int i = 0; i < SSProfiler.prefabsTypeMax.Count; ++i)
			{
				this.SetType((EPrefabType)i, _enabled);
			}
		}

		public void SetType(EPrefabType _type, bool _enabled)
		{
			if (_enabled)
			{
				this.AddType(_type);
			}
			else
			{
				this.RemoveType(_type);
			}
		}

		private bool IsAValidType(EPrefabType _type)
		{
			return _type != EPrefabType.None;
		}

		private void AddType(EPrefabType _type)
		{
			if (this.IsAValidType(_type))
			{
				if(!this.typesOn.Contains(_type))
				{
					this.typesOn.Add(_type);
				}
			}
		}

		private void RemoveType(EPrefabType _type)
		{
			if (this.IsAValidType(_type))
			{
				if(this.typesOn.Contains(_type))
				{
					this.typesOn.Remove(_type);
				}
			}
		}

		/// <summary>
		/// A new filter with nothing enabled matches no type, unlike passing a null filter to
		/// GetResourcesPrefabs, which matches all.
		/// </summary>
		public bool MeetsFilter(EPrefabType _type)
		{
			return this.typesOn.Contains(_type);
		}
	}

	public class Prefab
	{
		public string path;
		public string name;
		public EPrefabType type;
		public DefinitionNode def;
	
		public uint bytes;

		public Prefab()
		{

		}

		public void Setup(string _path, string _name, EPrefabType _type, DefinitionNode _def)
		{
			this.path = _path;
			this.name = _name;
			this.type = _type;
			this.def = _def;

			this.bytes = 0;
		}

		private double GetMegabytes()
		{
			// Example: 3,670,016 bytes / 1,048,576 = 3.5 megabytes, then rounded to two decimals.
			double megabytes = bytes / (1024.0 * 1024.0);
			megabytes = Math.Round(megabytes, 2);
			return megabytes;
		}

		public JSONNode ToJSON()
		{
			JSONNode jsonNode = new JSONClass();
			jsonNode.Add("id", name);
			jsonNode.Add("size", new JSONData(GetMegabytes()));
			jsonNode.Add("type", type.ToString());

			return jsonNode;
		}

		public string FullPrefabName
		{
			get
			{
				// Path always ends in "/", so "Prefabs/Rooms/" + "A" gives "Prefabs/Rooms/A". All
				// catalog lookups compare against this string.
				return this.path + this.name;
			}
		}

		public bool IsUsed()
		{
			// Only Room, Ship and Potato entries can be unused, and only when no definition was
			// linked by ProcessDef. Every other type counts as used.
			return !CanTypeBeReportedAsNotUsed() || (def != null);
		}

		private bool CanTypeBeReportedAsNotUsed()
		{
			return (type == EPrefabType.Room) || (type == EPrefabType.Ship) || (type == EPrefabType.Potato);
		}

		public bool IsCalculateSizeEnabled()
		{
			// SendReport leaves Other entries out of the assets array.
			return type != EPrefabType.Other;
		}
	}

	private const float SIZE_INFINITY = 10000f;

	private enum EMode
	{
		None,
		GeneratingPrefabsFromScenes
	}

	private EMode mode = EMode.None;
	
	/// <summary>
	/// Set by NotifyLevelWasLoaded and consumed by the next Update, which moves the scene tour one
	/// step.
	/// </summary>
	private bool loadingSceneIndexNeedsToAdvance = false;
	/// <summary>
	/// Starts at -1, so the first advance loads scene index 0.
	/// </summary>
	private int loadingScenesIndex = -1;
	private string profilerSceneName;

	private bool isResourcesFileGenerated = false;
	private List<Prefab> resourcesPrefabs;
	private List<Prefab> resourcesNotUsedPrefabs;
	private List<Prefab> resourcesMissingPrefabs;
	private static Dictionary<string, int> ui;
	/// <summary>
	/// Holds one maximum per EPrefabType value, indexed by the enum cast to int. Its count also
	/// serves as the number of types.
	/// </summary>
	private static List<float> prefabsTypeMax = new List<float>{
		0,
		0,
		0,
		0,
		0,
		0,
		0,
	};

	public void CreatePrefabFromScene(GameObject _go)
	{
	}

	public void NotifyProfilerSceneLoaded()
	{
		// The tour comes back to this scene when it is over.
		this.profilerSceneName = Application.loadedLevelName;
	}

	public void NotifyProfilerSceneDestroyed()
	{

	}

	/// <summary>
	/// Only advances while touring scenes. Level loads at other times are ignored.
	/// </summary>
	public void NotifyLevelWasLoaded()
	{
		if(this.mode == EMode.GeneratingPrefabsFromScenes)
		{
			loadingSceneIndexNeedsToAdvance = true;
		}
	}

	public void Build()
	{
		SetMode(EMode.GeneratingPrefabsFromScenes);

		this.loadingScenesIndex = -1;
		// Raises the flag directly, so the next Update loads the first scene without waiting for a
		// level load.
		NotifyLevelWasLoaded();
	}

	private void SetMode(EMode _value)
	{
		this.mode = _value;
	}

	public static int GetPrefabTypesCount()
	{
		return SSProfiler.prefabsTypeMax.Count;
	}

	public bool IsResourcesFileGenerated
	{
		get
		{
			return this.isResourcesFileGenerated;
		}
	}

	public void SendReport()
	{
		JSONNode root = new JSONClass();
		JSONArray assets = new JSONArray();
		root.Add("assets", assets);

		List<Prefab> prefabs = GetResourcesPrefabs();
		if(prefabs != null)
		{
			for(int i = 0, count = prefabs.Count; i < count; ++i)
			{
				if(prefabs[i].IsCalculateSizeEnabled())
				{
					assets.Add(prefabs[i].ToJSON());
				}
			}
		}

		JSONArray rules = new JSONArray();
		root.Add("rules", rules);

		if(prefabsTypeMax != null)
		{
			for(int i = 0; i < prefabsTypeMax.Count; i++)
			{
				// Skips index 0 (None), so six rules are emitted, each naming the type and its
				// maximum.
				if((EPrefabType)i != EPrefabType.None)
				{
					JSONNode rule = new JSONClass();
					rule.Add("type", (SSProfiler.EPrefabType)i + "");
					rule.Add("max", new JSONData(prefabsTypeMax[i]));
					rules.Add(rule);
				}
			}
		}

		Debug.Log("report = " + root.ToString());

		InstanceManager.RequestNetwork.DebugMemoryMonitor(root as JSONClass);
	}

	private void PrepareResources()
	{
		// The null check means the catalog is built once. ClearResources nulls only
		// resourcesPrefabs, so the next call rebuilds all three lists.
		if(this.resourcesPrefabs == null)
		{
			this.resourcesPrefabs = new List<Prefab>();

			bool useResourcesFile = true;
			string resourcesFileName = "profiler";
			TextAsset asset = Resources.Load(resourcesFileName, typeof(TextAsset)) as TextAsset;
			if(useResourcesFile && asset != null)
			{
				this.isResourcesFileGenerated = true;
				Log("Assets read from " + resourcesFileName);
				// Expects "assets" to be an array of path strings. A parse that returns null
				// leaves the catalog empty.
				JSONNode root = JSON.Parse(asset.text);
				if(root != null)
				{
					JSONArray prefabs = root["assets"].AsArray;
					for(int i = 0, count = prefabs.Count; i < count; ++i)
					{
						PopulateResourcesPrefab(prefabs[i].Value);
					}
				}
			}
			else
			{
				Log("Assets read from directory");
				// An empty subpath starts the walk at the Prefabs root. The relative path resolves
				// against the process working directory.
				PopulateResourcesPrefabFilesInDirectory(string.Empty);
			}
			
			this.resourcesMissingPrefabs = new List<Prefab>();
			
			string name;
			string directoryName;
			EPrefabType type;
			
			Dictionary<string, DefinitionNode> dic = null;
			
			// Runs after the catalog is filled, so ProcessDef can link definitions to existing
			// entries. The not-used pass must come after all three definition groups.
			dic = DefinitionsManager.Instance.GetDefinitions("rooms");
			if(dic != null)
			{
				type = EPrefabType.Room;
				foreach(KeyValuePair<string, DefinitionNode> entry in dic)
				{
					name = entry.Value.Get("assetName");
					directoryName = "Prefabs/Rooms/";
					ProcessDef(entry.Value, directoryName, name, type);
				}
			}
			
			dic = DefinitionsManager.Instance.GetDefinitions("ships");
			if(dic != null)
			{
				type = EPrefabType.Ship;
				foreach(KeyValuePair<string, DefinitionNode> entry in dic)
				{
					name = entry.Value.Get("assetName");
					directoryName = "Prefabs/Ships/";
					ProcessDef(entry.Value, directoryName, name, type);
				}
			}
			
			dic = DefinitionsManager.Instance.GetDefinitions("characters");
			if(dic != null)
			{
				type = EPrefabType.Potato;
				foreach(KeyValuePair<string, DefinitionNode> entry in dic)
				{
					// Characters name their asset under "prefab" rather than "assetName".
					name = entry.Value.Get("prefab");
					directoryName = "Prefabs/Characters/";
					ProcessDef(entry.Value, directoryName, name, type);
				}
			}

			this.resourcesNotUsedPrefabs = new List<Prefab>();

			int i2;
			int count2 = resourcesPrefabs.Count;

			Log("Prefabs not used:");

			for(i2 = 0; i2 < count2; ++i2)
			{
				if(!resourcesPrefabs[i2].IsUsed())
				{
					Log(resourcesPrefabs[i2].FullPrefabName);
					
					// Keeps each prefab in the not-used list only once.
					if(!this.resourcesNotUsedPrefabs.Contains(this.resourcesPrefabs[i2]))
					{
						this.resourcesNotUsedPrefabs.Add(this.resourcesPrefabs[i2]);
					}
				}
			}
		}
	}

	private void ClearResources()
	{
		this.resourcesPrefabs = null;
	}

	private void GenerateResourcesFile() 
	{
	}

	/// <summary>
	/// If the full path is already in the catalog, the definition is linked, and a later definition
	/// with the same asset replaces an earlier one. Otherwise a new entry is added to the missing
	/// list, once per full path.
	/// </summary>
	private void ProcessDef(DefinitionNode _def, string _directoryName, string _prefabName, EPrefabType _type)
	{
		
		string fullPrefabName = _directoryName + _prefabName;
		
		Prefab prefab = GetPrefabInResourcesCatalog(fullPrefabName);
		
		if (prefab == null)
		{
			if(GetPrefabInCatalog(fullPrefabName, this.resourcesMissingPrefabs) == null)
			{
				prefab = new Prefab();
				prefab.Setup(_directoryName, _prefabName, _type, _def);
				
				this.resourcesMissingPrefabs.Add(prefab);
				
			}
		}
		else
		{
			prefab.def = _def;
		}	
	}

	private void PopulateResourcesPrefabFilesInDirectory(string _directoryPath)
	{
		// Example: a subpath of "/Rooms" reads Assets/Resources/Prefabs/Rooms, and "A.prefab"
		// there becomes "Prefabs/Rooms/A". Only the exact ".prefab" extension is kept.
		string directoryURL = "Assets/Resources/Prefabs" + _directoryPath;

		DirectoryInfo info = new DirectoryInfo(directoryURL);
		DirectoryInfo[] directories = info.GetDirectories();
		FileInfo[] files = info.GetFiles("*");

		int i, count = files.Length;
		
		for(i = 0; i < count; ++i)
		{
			if(files[i].Extension == ".prefab")
			{
				// Cuts the name at its first dot, so "A.b.prefab" becomes "A".
				string name = files[i].Name.Split('.')[0];
				string path = "Prefabs" + _directoryPath + "/";
				PopulateResourcesPrefab(path + name);
			}
		}

		count = directories.Length;
		string directoryName;
		for(i = 0; i < count; ++i)
		{
			directoryName = directories[i].Name;
			// A folder named Atlas is skipped at any depth, along with everything below it.
			if(directoryName != "Atlas")
			{
				PopulateResourcesPrefabFilesInDirectory(_directoryPath + "/" + directoryName);
			}
		}
	}

	private void PopulateResourcesPrefab(string _fullPath)
	{
		// Strips any extension, since entries from the text asset may carry one.
		_fullPath = _fullPath.Split('.')[0];

		string[] splittedFullPath = _fullPath.Split('/');

		int i;
		int count = splittedFullPath.Length;

		string prefabName = splittedFullPath[count - 1];

		string thirdLevelDirectory = string.Empty;
		string path = string.Empty;

		// Trace for "Prefabs/Rooms/A": prefabName is "A", path is "Prefabs/Rooms/", and
		// thirdLevelDirectory skips index 0 to give "/Rooms". A deeper "Prefabs/Rooms/Sub/A" gives
		// "/Rooms/Sub", which falls to Other.
		for(i = 0; i < count - 1; ++i)
		{
			if(i > 0)
			{
				thirdLevelDirectory = thirdLevelDirectory + "/" + splittedFullPath[i];
			}
			path = path + splittedFullPath[i] + "/";
		}
		
		// Duplicate paths are ignored. The check matches because path + prefabName rebuilds
		// _fullPath exactly.
		if(!IsPrefabNameInResourcesCatalog(_fullPath))
		{
			EPrefabType type;

			switch(thirdLevelDirectory)
			{
			case "/Rooms":
				type = EPrefabType.Room;
				break;
			case "/Ships":
				type = EPrefabType.Ship;
				break;
			case "/WorldMapSectors":
				type = EPrefabType.Sector;
				break;
			case "/Temp":
				type = EPrefabType.Scenes;
				break;
			default:
				// Any path containing "/Characters", such as "/Characters/Hero", is typed Potato.
				if(thirdLevelDirectory.Contains("/Characters"))
				{
					type = EPrefabType.Potato;
				}
				else
				{
					type = EPrefabType.Other;
				}
				break;
			}
		
			Prefab prefab = new Prefab();
			prefab.Setup(path, prefabName, type, null);

			this.resourcesPrefabs.Add(prefab);		
		}
	}
	
	private bool IsPrefabNameInResourcesCatalog(string _fullName)
	{
		return !(GetPrefabInResourcesCatalog(_fullName) == null);
	}

	private Prefab GetPrefabInCatalog(string _name, List<Prefab> _list)
	{
		Prefab prefab = null;

		if(_list != null)
		{
			int i;
			int count = _list.Count;

			// A linear scan that stops at the first match, so building the catalog costs time
			// quadratic in its size.
			for(i = 0; i < count && (prefab == null); ++i)
			{
				if(_name == _list[i].FullPrefabName)
				{
					prefab = _list[i];
				}
			}
		}

		return prefab;
	}
	
	private Prefab GetPrefabInResourcesCatalog(string _name)
	{
		return GetPrefabInCatalog(_name, this.resourcesPrefabs);
	}
	
	public List<Prefab> GetResourcesPrefabs(PrefabTypeFilter _filter = null)
	{
		this.PrepareResources();

		List<Prefab> list = new List<Prefab>();

		int i;
		int count = this.resourcesPrefabs.Count;
		
		for(i = 0; i < count; ++i)
		{
			// Returns a new list each call, but the Prefab objects are shared with the catalog.
			if(_filter == null || _filter.MeetsFilter(this.resourcesPrefabs[i].type))
			{
				list.Add(this.resourcesPrefabs[i]);
			}
		}

		return list;
	}

	public List<Prefab> GetResourcesNotUsedPrefabs()
	{
		this.PrepareResources();
		// Returns the internal list itself, so changes made by a caller show up in later calls.
		return this.resourcesNotUsedPrefabs;
	}

	public List<Prefab> GetResourcesMissingPrefabs()
	{
		this.PrepareResources();
		return this.resourcesMissingPrefabs;
	}

	public static void Log(string _value)
	{
		Debug.Log("[PROFILER] " + _value);
	}

	public void Update()
	{
		// Must be called every frame for the tour to progress. Each step runs once per flag raise.
		if (this.loadingSceneIndexNeedsToAdvance) 
		{
			this.loadingSceneIndexNeedsToAdvance = false;

			this.loadingScenesIndex++;
			
			// Reaching the scene count ends the tour: mode resets, the catalog is dropped and the
			// profiler scene reloads.
			if(this.loadingScenesIndex == BuildSettings.scenes.Length)
			{
				SetMode(EMode.None);

				this.ClearResources();

				// generate file
				this.GenerateResourcesFile();
				
				// Depends on NotifyProfilerSceneLoaded having stored the scene name before Build
				// was called.
				Application.LoadLevel(this.profilerSceneName);
			}
			else
			{
				string scene = BuildSettings.GetSceneByIndex(this.loadingScenesIndex, true);
				// The profiler scene is not reloaded mid-tour. Raising the flag again makes the
				// next Update move past it.
				if(scene == this.profilerSceneName)
				{
					NotifyLevelWasLoaded();
				}
				else
				{
					Application.LoadLevel(BuildSettings.GetSceneByIndex(this.loadingScenesIndex, true));
				}
			}
		}
	}
}
