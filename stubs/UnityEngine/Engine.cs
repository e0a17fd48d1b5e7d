// Stand-in for the Unity engine's player loop (Unity engine): the one entry for the host and the tests.
// RunFrame runs one frame (time, Start, Update, Invoke, coroutines, animation events, LateUpdate,
// end-of-frame destroys and a pending level load); the rest of the class keeps the scene's objects for
// the other stand-ins.

namespace UnityEngine
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Runtime.ExceptionServices;

	public static class Engine
	{
		sealed class PendingDestroy
		{
			internal Object target;
			internal float dueTime;
		}

		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<PendingDestroy> destroyQueue = new List<PendingDestroy>();
		static float fixedTimeAccumulated;
		static string resourcesPath;
		static string dataPath;

		/// <summary>Builds the named scene's root objects; called by Application.LoadLevel(Async).</summary>
		public static Action<string> SceneBuilder;

		/// <summary>Set by Application.Quit.</summary>
		public static bool QuitRequested;

		/// <summary>The folder Resources.Load reads; default &lt;AppContext.BaseDirectory&gt;/Resources.</summary>
		public static string ResourcesPath
		{
			get { return resourcesPath ?? Path.Combine(AppContext.BaseDirectory, "Resources"); }
			set
			{
				resourcesPath = value;
				Resources.ClearCache();
			}
		}

		/// <summary>Application.persistentDataPath; default a folder under the temp folder.</summary>
		public static string DataPath
		{
			get { return dataPath ?? Path.Combine(Path.GetTempPath(), "GameData"); }
			set
			{
				dataPath = value;
				PlayerPrefs.ClearCache();
			}
		}

		/// <summary>Runs one frame of deltaTime unscaled seconds.</summary>
		public static void RunFrame(float deltaTime)
		{
			Time.Advance(deltaTime);
			Input.BeginFrame();

			MonoBehaviour[] snapshot = behaviours.ToArray();
			foreach (MonoBehaviour mb in snapshot)
			{
				if (!mb.engineStarted && IsRunning(mb))
				{
					mb.engineStarted = true;
					Lifecycle.Send(mb, "Start");
				}
			}
			fixedTimeAccumulated += Time.deltaTime;
			for (int step = 0; step < 10 && Time.fixedDeltaTime > 0f && fixedTimeAccumulated >= Time.fixedDeltaTime; step++)
			{
				fixedTimeAccumulated -= Time.fixedDeltaTime;
				Time.inFixedStep = true;
				foreach (MonoBehaviour mb in snapshot)
				{
					if (mb.engineStarted && IsRunning(mb))
						Lifecycle.Send(mb, "FixedUpdate");
				}
				Time.inFixedStep = false;
			}
			if (fixedTimeAccumulated > Time.fixedDeltaTime)
				fixedTimeAccumulated = 0f;
			foreach (MonoBehaviour mb in snapshot)
			{
				if (mb.engineStarted && IsRunning(mb))
					Lifecycle.Send(mb, "Update");
			}
			Coroutines.RunInvokes();
			Coroutines.RunFrame();
			Animator.RunEvents();
			foreach (MonoBehaviour mb in snapshot)
			{
				if (mb.engineStarted && IsRunning(mb))
					Lifecycle.Send(mb, "LateUpdate");
			}
			RunDestroys();
			Application.RunPendingLoad();
			Input.EndFrame();
		}

		static bool IsRunning(MonoBehaviour mb)
		{
			return !mb.engineDestroyed && mb.engineEnabled && mb.engineAwoken && mb.engineOwner.activeInHierarchy;
		}

		/// <summary>Destroys every object (kept ones too) and clears caches, input, time and the quit flag.</summary>
		public static void Reset()
		{
			// OnDestroy handlers may build new objects (a singleton asked for while it is being torn
			// down); they are destroyed in the next pass, so nothing outlives the reset.
			for (int pass = 0; pass < 10 && objects.Exists(go => !go.engineDestroyed); pass++)
			{
				foreach (GameObject go in objects.ToArray())
				{
					if (!go.engineDestroyed && go.transform.engineParent == null)
						DestroyGameObjectNow(go);
				}
				foreach (GameObject go in objects.ToArray())
					DestroyGameObjectNow(go);
			}
			objects.Clear();
			behaviours.Clear();
			destroyQueue.Clear();
			Coroutines.Reset();
			Animator.Reset();
			Resources.ClearCache();
			PlayerPrefs.ClearCache();
			Input.Reset();
			Time.Reset();
			Screen.Reset();
			fixedTimeAccumulated = 0f;
			Application.Reset();
			Social.Reset();
			Random.InitState(Random.DefaultSeed);
			QuitRequested = false;
		}

		/// <summary>Builds a live scene object tree from prefab text (lines as in Resources/*.prefab).</summary>
		public static GameObject CreateFromPrefabText(string name, string text)
		{
			GameObject root = PrefabFile.Build(name, text, null);
			BringToLife(root, null);
			return root;
		}

		/// <summary>Applies prefab field lines to an object tree of the scene (see PrefabFile).</summary>
		public static void ApplyPrefabLines(GameObject root, string text)
		{
			PrefabFile.ApplyFields(root.name, root, text);
		}

		// ---- Registry (used by the other stand-ins) ----

		internal static void RegisterObject(GameObject go)
		{
			if (go.engineRegistered)
				return;
			go.engineRegistered = true;
			objects.Add(go);
		}

		internal static void RegisterBehaviour(MonoBehaviour mb)
		{
			if (mb.engineListed)
				return;
			mb.engineListed = true;
			behaviours.Add(mb);
		}

		internal static GameObject[] LiveObjects()
		{
			return objects.ToArray();
		}

		internal static List<GameObject> Roots()
		{
			List<GameObject> roots = new List<GameObject>();
			foreach (GameObject go in objects)
			{
				if (!go.engineDestroyed && go.transform.engineParent == null)
					roots.Add(go);
			}
			return roots;
		}

		internal static IEnumerable<MonoBehaviour> LiveBehaviours()
		{
			return behaviours.ToArray();
		}

		/// <summary>Active scene objects of that type (a GameObject, component or interface type).</summary>
		internal static List<Object> FindLive(Type type, bool firstOnly)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in objects)
			{
				if (go.engineDestroyed || !go.activeInHierarchy)
					continue;
				if (type.IsInstanceOfType(go))
				{
					found.Add(go);
				}
				else
				{
					foreach (Component c in go.engineComponents)
					{
						if (!c.engineDestroyed && type.IsInstanceOfType(c))
							found.Add(c);
					}
				}
				if (firstOnly && found.Count > 0)
					break;
			}
			return found;
		}

		internal static List<GameObject> Subtree(GameObject root)
		{
			List<GameObject> list = new List<GameObject>();
			AddSubtree(root, list);
			return list;
		}

		static void AddSubtree(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform child in go.transform.engineChildren)
				AddSubtree(child.gameObject, list);
		}

		/// <summary>Creates a component for go through its constructor, whatever its access level.</summary>
		internal static Component CreateComponent(Type type, GameObject go)
		{
			Component.enginePendingOwner = go;
			Component c;
			try
			{
				c = (Component)Activator.CreateInstance(type, true);
			}
			catch (System.Reflection.TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
				throw;
			}
			finally
			{
				Component.enginePendingOwner = null;
			}
			c.engineOwner = go;
			return c;
		}

		/// <summary>Turns a tree built as an asset into scene objects (under parent), then activates it.</summary>
		internal static void BringToLife(GameObject root, Transform parent)
		{
			if (parent != null)
				root.transform.SetParent(parent, false);
			foreach (GameObject go in Subtree(root))
			{
				go.engineIsAsset = false;
				RegisterObject(go);
				foreach (Component c in go.engineComponents)
				{
					if (c is MonoBehaviour)
						RegisterBehaviour((MonoBehaviour)c);
				}
			}
			if (root.activeInHierarchy)
				Lifecycle.Activate(root);
		}

		// ---- Destroy ----

		internal static void QueueDestroy(Object target, float delay)
		{
			PendingDestroy p = new PendingDestroy();
			p.target = target;
			p.dueTime = Time.time + Math.Max(0f, delay);
			destroyQueue.Add(p);
		}

		static void RunDestroys()
		{
			foreach (PendingDestroy p in destroyQueue.ToArray())
			{
				if (p.dueTime > Time.time && !p.target.EngineIsDead())
					continue;
				destroyQueue.Remove(p);
				if (!p.target.EngineIsDead())
					DestroyNow(p.target);
			}
		}

		internal static void DestroyNow(Object target)
		{
			if (target is GameObject)
				DestroyGameObjectNow((GameObject)target);
			else if (target is Transform)
				Debug.LogError("Can't destroy Transform component of '" + target.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
			else if (target is Component)
				DestroyComponentNow((Component)target);
			else
				target.engineDestroyed = true;
		}

		static void DestroyGameObjectNow(GameObject go)
		{
			if (go.engineDestroyed)
				return;
			List<GameObject> tree = Subtree(go);
			if (!go.engineIsAsset)
			{
				if (go.activeInHierarchy)
					Lifecycle.Deactivate(go);
				foreach (GameObject g in tree)
				{
					foreach (Component c in g.engineComponents.ToArray())
					{
						MonoBehaviour mb = c as MonoBehaviour;
						if (mb != null && !mb.engineDestroyed)
							Lifecycle.Teardown(mb);
					}
				}
			}
			Transform parent = go.transform.engineParent;
			if (!ReferenceEquals(parent, null))
				parent.engineChildren.Remove(go.transform);
			go.transform.engineParent = null;
			foreach (GameObject g in tree)
			{
				g.engineDestroyed = true;
				foreach (Component c in g.engineComponents)
				{
					c.engineDestroyed = true;
					if (c is MonoBehaviour)
						behaviours.Remove((MonoBehaviour)c);
				}
				if (g.engineRegistered)
				{
					objects.Remove(g);
					g.engineRegistered = false;
				}
			}
		}

		static void DestroyComponentNow(Component c)
		{
			if (c.engineDestroyed)
				return;
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				if (!c.engineOwner.engineIsAsset)
					Lifecycle.Teardown(mb);
				behaviours.Remove(mb);
			}
			c.engineOwner.engineComponents.Remove(c);
			c.engineDestroyed = true;
		}
	}
}
