using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Loads the game's assets (icons, room models, renders) by name, at once or in the background:
/// from the bundle downloaded for it if there is one, otherwise from Resources. Loaded assets are
/// kept by name.
/// </summary>
public class AssetLoader : MonoBehaviour
{
	public delegate void OnAssetLoaded(Object _asset, int _id);

	// Downloaded asset bundles live under persistentDataPath in this folder (ResourceLoader puts
	// them there), each named after its asset, with the asset file's extension.
	private const string PLATFORM_FOLDER = "Android";

	private Dictionary<string, Object> assets = new Dictionary<string, Object>();
	private int lastLoadId = 0;

	public static string GetAssetLoaderPlatform()
	{
		return PLATFORM_FOLDER;
	}

	/// <summary>
	/// The asset, or null when there is none with that name.
	/// </summary>
	public Object Load(string _name)
	{
		if(string.IsNullOrEmpty(_name))
		{
			return null;
		}

		Object asset;
		if(!assets.TryGetValue(_name, out asset) || asset == null)
		{
			asset = LoadDownloaded(_name);
			if(asset == null)
			{
				asset = Resources.Load(_name);
			}
			if(asset != null)
			{
				assets[_name] = asset;
			}
		}

		return asset;
	}

	/// <summary>
	/// Starts loading and returns the load's id; the callback gets the asset (null when missing)
	/// and that id on a later frame.
	/// </summary>
	public int LoadAsync(string _name, OnAssetLoaded _onLoaded)
	{
		lastLoadId++;
		StartCoroutine(DoLoadAsync(_name, lastLoadId, _onLoaded));
		return lastLoadId;
	}

	private IEnumerator DoLoadAsync(string _name, int _id, OnAssetLoaded _onLoaded)
	{
		Object asset = null;
		if(!string.IsNullOrEmpty(_name) && !(assets.TryGetValue(_name, out asset) && asset != null))
		{
			asset = LoadDownloaded(_name);
			if(asset == null)
			{
				ResourceRequest request = Resources.LoadAsync(_name);
				yield return request;
				asset = request.asset;
			}
			else
			{
				yield return null;
			}
			if(asset != null)
			{
				assets[_name] = asset;
			}
		}
		else
		{
			yield return null;
		}

		if(_onLoaded != null)
		{
			_onLoaded(asset, _id);
		}
	}

	/// <summary>
	/// The asset from its downloaded bundle (not its ".manifest"); null when none was downloaded.
	/// </summary>
	private static Object LoadDownloaded(string _name)
	{
		string path = Application.persistentDataPath + "/" + PLATFORM_FOLDER + "/" + _name;
		string folder = Path.GetDirectoryName(path);
		if(!Directory.Exists(folder))
		{
			return null;
		}
		foreach(string file in Directory.GetFiles(folder, Path.GetFileName(path) + ".*"))
		{
			if(!file.EndsWith(".manifest"))
			{
				AssetBundle bundle = AssetBundle.LoadFromFile(file);
				Object asset = bundle.LoadAsset(Path.GetFileName(_name));
				bundle.Unload(false);
				return asset;
			}
		}
		return null;
	}
}
