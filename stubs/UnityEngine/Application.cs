// Stand-in for UnityEngine's Application (Unity engine): level loading through Engine.SceneBuilder,
// the data folder, quitting, and plain platform values (an Android player, English, online).

namespace UnityEngine
{
	using System;
	using System.IO;

	public static class Application
	{
		static string pendingLevel;
		static AsyncOperation pendingOperation;
		static string levelName = "";

		public static bool isPlaying
		{
			get { return true; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.Android; }
		}

		public static SystemLanguage systemLanguage
		{
			get { return SystemLanguage.English; }
		}

		public static NetworkReachability internetReachability
		{
			get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
		}

		public static int targetFrameRate { get; set; } = -1;

		/// <summary>Engine.DataPath, created on first use.</summary>
		public static string persistentDataPath
		{
			get
			{
				string path = Engine.DataPath;
				if (!Directory.Exists(path))
					Directory.CreateDirectory(path);
				return path;
			}
		}

		public static string loadedLevelName
		{
			get { return levelName; }
		}

		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
		}

		/// <summary>Writes a blank PNG (nothing is rendered); a relative name goes under persistentDataPath.</summary>
		public static void CaptureScreenshot(string filename)
		{
			string path = Path.IsPathRooted(filename) ? filename : Path.Combine(persistentDataPath, filename);
			File.WriteAllBytes(path, Texture2D.BlankPng);
		}

		/// <summary>Calls OnApplicationQuit on the scripts, then sets Engine.QuitRequested.</summary>
		public static void Quit()
		{
			foreach (MonoBehaviour mb in Engine.LiveBehaviours())
			{
				if (!mb.engineDestroyed && mb.engineOwner.activeInHierarchy)
					Lifecycle.Send(mb, "OnApplicationQuit");
			}
			Engine.QuitRequested = true;
		}

		/// <summary>Loads the level at the end of the current frame.</summary>
		public static void LoadLevel(string name)
		{
			pendingLevel = name;
			pendingOperation = null;
		}

		/// <summary>Loads the level at the end of a frame once allowSceneActivation is true.</summary>
		public static AsyncOperation LoadLevelAsync(string name)
		{
			AsyncOperation op = new AsyncOperation();
			pendingLevel = name;
			pendingOperation = op;
			return op;
		}

		internal static void RunPendingLoad()
		{
			if (pendingLevel == null)
				return;
			if (pendingOperation != null && !pendingOperation.allowSceneActivation)
				return;
			string name = pendingLevel;
			AsyncOperation op = pendingOperation;
			pendingLevel = null;
			pendingOperation = null;

			MonoBehaviour[] alive = LoadScene(name);
			foreach (MonoBehaviour mb in alive)
			{
				if (!mb.engineDestroyed && mb.engineOwner.activeInHierarchy)
					Lifecycle.SendLevelLoaded(mb);
			}
			if (op != null)
				op.Complete();
		}

		/// <summary>Destroys the roots not kept, builds the new scene; returns the behaviours then alive (kept and new), which all hear OnLevelWasLoaded.</summary>
		static MonoBehaviour[] LoadScene(string name)
		{
			foreach (GameObject root in Engine.Roots())
			{
				if (!root.engineKeepOnLoad)
					Engine.DestroyNow(root);
			}
			levelName = name;
			if (Engine.SceneBuilder != null)
			{
				try
				{
					Engine.SceneBuilder(name);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			else
			{
				Debug.LogWarning("Application.LoadLevel: no Engine.SceneBuilder to build '" + name + "'");
			}
			return new System.Collections.Generic.List<MonoBehaviour>(Engine.LiveBehaviours()).ToArray();
		}

		internal static void Reset()
		{
			pendingLevel = null;
			pendingOperation = null;
			levelName = "";
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		WebGLPlayer = 17
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2
	}

	public enum SystemLanguage
	{
		Afrikaans = 0,
		Arabic = 1,
		Basque = 2,
		Belarusian = 3,
		Bulgarian = 4,
		Catalan = 5,
		Chinese = 6,
		Czech = 7,
		Danish = 8,
		Dutch = 9,
		English = 10,
		Estonian = 11,
		Faroese = 12,
		Finnish = 13,
		French = 14,
		German = 15,
		Greek = 16,
		Hebrew = 17,
		Icelandic = 19,
		Indonesian = 20,
		Italian = 21,
		Japanese = 22,
		Korean = 23,
		Latvian = 24,
		Lithuanian = 25,
		Norwegian = 26,
		Polish = 27,
		Portuguese = 28,
		Romanian = 29,
		Russian = 30,
		SerboCroatian = 31,
		Slovak = 32,
		Slovenian = 33,
		Spanish = 34,
		Swedish = 35,
		Thai = 36,
		Turkish = 37,
		Ukrainian = 38,
		Vietnamese = 39,
		Hungarian = 18,
		Unknown = 40
	}
}
