// Stand-in for UnityEngine's AssetBundle (Unity engine): a bundle here is one asset's file in the form
// Resources reads (a prefab file, an image, a text file), named with its extension; LoadAsset gives
// that asset.

namespace UnityEngine
{
	using System.IO;

	public sealed class AssetBundle : Object
	{
		string file;

		/// <summary>The bundle in the file; null when there is no such file.</summary>
		public static AssetBundle LoadFromFile(string path)
		{
			if (!File.Exists(path))
				return null;
			AssetBundle bundle = new AssetBundle();
			bundle.file = path;
			return bundle;
		}

		public Object LoadAsset(string name)
		{
			return Resources.LoadBundleFile(file);
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
		}
	}
}
