// Stand-in for UnityEngine's Resources (Unity engine): loads from the folder Engine.ResourcesPath.
// A ".prefab" file is a prefab (see PrefabFile), text files are TextAssets, image and sound files are
// blank placeholders. Art asked for by type, or untyped under Textures/, is a blank placeholder even
// with no file; anything else that is not there is null. Loaded assets are cached per path; lookups
// ignore case as a fallback.

namespace UnityEngine
{
	using System;
	using System.Collections.Generic;
	using System.IO;

	public static class Resources
	{
		static readonly string[] textExtensions = { ".txt", ".json", ".xml", ".bytes", ".csv", ".html", ".htm", ".yaml", "" };
		static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".gif", ".bmp" };
		static readonly string[] soundExtensions = { ".wav", ".ogg", ".mp3", ".aif", ".aiff" };

		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
		static Dictionary<string, string> fileIndex;

		internal static void ClearCache()
		{
			cache.Clear();
			fileIndex = null;
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null)
				return null;
			Type type = systemTypeInstance ?? typeof(Object);
			path = path.Replace('\\', '/').Trim('/');
			string file = FindFile(path, type);
			Object asset = file == null ? null : LoadFile(path, file, type);
			if (asset != null && type.IsInstanceOfType(asset))
				return asset;
			GameObject prefab = asset as GameObject;
			if (prefab != null && typeof(Component).IsAssignableFrom(type))
				return prefab.GetComponent(type);
			// Unity gives null for a path with no matching asset, but this stub returns a blank
			// placeholder for art types, so code that tests Load for null to detect a missing
			// asset takes a different branch here.
			if (IsArtType(type))
				return CachedPlaceholder(path, type);
			// Untyped, what a missing path of the textures folder holds is a texture.
			if (type == typeof(Object) && path.StartsWith("Textures/", StringComparison.OrdinalIgnoreCase))
				return CachedPlaceholder(path, typeof(Texture2D));
			return null;
		}

		public static ResourceRequest LoadAsync(string path)
		{
			return LoadAsync(path, typeof(Object));
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object
		{
			return LoadAsync(path, typeof(T));
		}

		/// <summary>Loads at once; a coroutine yielding the request goes on next frame.</summary>
		public static ResourceRequest LoadAsync(string path, Type type)
		{
			ResourceRequest request = new ResourceRequest();
			request.loaded = Load(path, type);
			request.Complete();
			return request;
		}

		/// <summary>Every asset of type T in the folder (and below it), or the asset the path names.</summary>
		public static T[] LoadAll<T>(string path) where T : Object
		{
			List<T> result = new List<T>();
			foreach (Object o in LoadAll(path, typeof(T)))
				result.Add((T)o);
			return result.ToArray();
		}

		public static Object[] LoadAll(string path)
		{
			return LoadAll(path, typeof(Object));
		}

		public static Object[] LoadAll(string path, Type type)
		{
			List<Object> result = new List<Object>();
			path = (path ?? "").Replace('\\', '/').Trim('/');
			string dir = FindDirectory(path);
			if (dir != null)
			{
				List<string> files = new List<string>(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
				files.Sort(StringComparer.Ordinal);
				foreach (string f in files)
				{
					string relative = Path.GetRelativePath(ResourcesRoot, f).Replace('\\', '/');
					string assetPath = StripExtension(relative);
					Object o = LoadFile(assetPath, f, type);
					if (o != null && type.IsInstanceOfType(o))
						result.Add(o);
				}
				return result.ToArray();
			}
			string file = FindFile(path, type);
			if (file != null)
			{
				Object o = LoadFile(path, file, type);
				if (o != null && type.IsInstanceOfType(o))
					result.Add(o);
			}
			return result.ToArray();
		}

		/// <summary>The asset of a file outside Resources, as Load reads its kind (AssetBundle).</summary>
		internal static Object LoadBundleFile(string file)
		{
			return LoadFile(file, file, typeof(Object));
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			// Nothing is freed and the cache is kept, so later Loads return the same objects,
			// while Unity unloads assets that are no longer referenced.
			AsyncOperation op = new AsyncOperation();
			op.Complete();
			return op;
		}

		// ---- Files ----

		static string ResourcesRoot
		{
			get { return Engine.ResourcesPath; }
		}

		static string StripExtension(string relative)
		{
			string ext = Path.GetExtension(relative);
			return ext.Length == 0 ? relative : relative.Substring(0, relative.Length - ext.Length);
		}

		/// <summary>Lower-cased relative path (with extension) to the real file, for lookups that ignore case.</summary>
		static Dictionary<string, string> FileIndex
		{
			get
			{
				if (fileIndex == null)
				{
					fileIndex = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					if (Directory.Exists(ResourcesRoot))
					{
						foreach (string f in Directory.GetFiles(ResourcesRoot, "*", SearchOption.AllDirectories))
						{
							string relative = Path.GetRelativePath(ResourcesRoot, f).Replace('\\', '/');
							if (!fileIndex.ContainsKey(relative))
								fileIndex[relative] = f;
						}
					}
				}
				return fileIndex;
			}
		}

		static string FindDirectory(string path)
		{
			string exact = Path.Combine(ResourcesRoot, path);
			if (Directory.Exists(exact))
				return exact;
			return null;
		}

		static string FindFile(string path, Type type)
		{
			foreach (string ext in ExtensionsFor(type))
			{
				string exact = Path.Combine(ResourcesRoot, path + ext);
				if (File.Exists(exact))
					return exact;
			}
			foreach (string ext in ExtensionsFor(type))
			{
				string found;
				if (FileIndex.TryGetValue(path + ext, out found) && File.Exists(found))
					return found;
			}
			return null;
		}

		static IEnumerable<string> ExtensionsFor(Type type)
		{
			List<string> list = new List<string>();
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type == typeof(Object))
				list.Add(".prefab");
			if (type == typeof(TextAsset) || type == typeof(Object))
				list.AddRange(textExtensions);
			if (typeof(Texture).IsAssignableFrom(type) || type == typeof(Sprite) || type == typeof(Object))
				list.AddRange(imageExtensions);
			if (type == typeof(AudioClip) || type == typeof(Object))
				list.AddRange(soundExtensions);
			if (type == typeof(Material) || type == typeof(Object))
				list.Add(".mat");
			if (type == typeof(Font) || type == typeof(Object))
			{
				list.Add(".ttf");
				list.Add(".otf");
			}
			return list;
		}

		static Object LoadFile(string path, string file, Type type)
		{
			string ext = Path.GetExtension(file).ToLowerInvariant();
			string key = path + "|" + KindOf(ext, type);
			Object cached;
			if (cache.TryGetValue(key, out cached) && !cached.EngineIsDead())
				return cached;
			string name = Path.GetFileNameWithoutExtension(file);
			Object asset = null;
			if (ext == ".prefab")
			{
				// Cached before it is filled in, so prefabs that name each other do not loop.
				asset = PrefabFile.Build(name, File.ReadAllText(file), o => cache[key] = o);
			}
			else if (Array.IndexOf(imageExtensions, ext) >= 0)
			{
				Texture2D tex = new Texture2D(64, 64);
				tex.LoadImage(File.ReadAllBytes(file));
				tex.name = name;
				asset = type == typeof(Sprite) ? (Object)new Sprite(name, tex) : tex;
			}
			else if (Array.IndexOf(soundExtensions, ext) >= 0)
			{
				// The file's contents are never read, so the clip carries only its name and no
				// sound data, unlike Unity, which imports the audio.
				asset = new AudioClip();
				asset.name = name;
			}
			else if (ext == ".mat")
			{
				// Materials and fonts are also blank objects with only the file's name, and the
				// file is not parsed.
				asset = new Material();
				asset.name = name;
			}
			else if (ext == ".ttf" || ext == ".otf")
			{
				asset = new Font();
				asset.name = name;
			}
			else if (Array.IndexOf(textExtensions, ext) >= 0)
			{
				asset = new TextAsset(name, File.ReadAllBytes(file));
			}
			if (asset != null)
				cache[key] = asset;
			return asset;
		}

		static string KindOf(string ext, Type type)
		{
			if (Array.IndexOf(imageExtensions, ext) >= 0)
				return type == typeof(Sprite) ? "sprite" : "texture";
			return ext;
		}

		// ---- Placeholders ----

		internal static bool IsArtType(Type type)
		{
			return typeof(Texture).IsAssignableFrom(type) || type == typeof(Sprite) || type == typeof(AudioClip)
				|| typeof(Material).IsAssignableFrom(type) || type == typeof(Font) || typeof(Shader).IsAssignableFrom(type);
		}

		static Object CachedPlaceholder(string path, Type type)
		{
			string key = path + "|placeholder:" + type.FullName;
			Object cached;
			if (cache.TryGetValue(key, out cached) && !cached.EngineIsDead())
				return cached;
			Object o = Placeholder(type, Path.GetFileName(path));
			if (o != null)
				cache[key] = o;
			return o;
		}

		/// <summary>A blank asset of an art type (texture, sprite, sound, material, font, shader).</summary>
		internal static Object Placeholder(Type type, string name)
		{
			Object o;
			if (type == typeof(Sprite))
				o = new Sprite(name, new Texture2D(64, 64));
			else if (type == typeof(Texture) || type == typeof(Texture2D))
				o = new Texture2D(64, 64);
			else if (type == typeof(AudioClip))
				o = new AudioClip();
			else if (type == typeof(Material))
				o = new Material();
			else if (type == typeof(Font))
				o = new Font();
			else if (type == typeof(Shader))
				o = new Shader(name);
			else if (type == typeof(TextAsset))
				o = new TextAsset(name, new byte[0]);
			else if (typeof(Object).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject) && !type.IsAbstract)
				o = (Object)Activator.CreateInstance(type, true);
			else
				return null;
			o.name = name;
			return o;
		}

		internal static bool PngSize(byte[] data, out int width, out int height)
		{
			width = 0;
			height = 0;
			if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != 0x50 || data[2] != 0x4E || data[3] != 0x47)
				return false;
			width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
			height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			return true;
		}
	}
}
