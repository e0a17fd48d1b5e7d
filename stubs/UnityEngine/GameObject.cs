// Stand-in for UnityEngine's GameObject (Unity engine): a named node carrying a Transform and a list of
// components, with active state, tag and layer. Scene objects take part in the frame loop; prefab
// objects loaded through Resources are assets (no lifecycle calls) until instantiated.

namespace UnityEngine
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;

	public sealed class GameObject : Object
	{
		[NonSerialized]
		internal readonly List<Component> engineComponents = new List<Component>();
		[NonSerialized]
		internal bool engineIsAsset;
		[NonSerialized]
		internal bool engineActiveSelf = true;
		[NonSerialized]
		internal bool engineKeepOnLoad;
		[NonSerialized]
		internal bool engineRegistered;
		[NonSerialized]
		Transform transformComponent;
		[NonSerialized]
		string tagValue = "Untagged";
		[NonSerialized]
		int layerValue;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, false)
		{
		}

		public GameObject(string name, params Type[] engineComponents) : this(name, false)
		{
			foreach (Type t in engineComponents)
				AddComponent(t);
		}

		/// <summary>Creates an asset object (prefab part, not in the scene) or a scene object.</summary>
		internal GameObject(string name, bool asset)
		{
			engineName = name ?? "";
			engineIsAsset = asset;
			transformComponent = (Transform)Engine.CreateComponent(typeof(Transform), this);
			engineComponents.Add(transformComponent);
			if (!asset)
				Engine.RegisterObject(this);
		}

		public Transform transform
		{
			get { return transformComponent; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public string tag
		{
			get { return tagValue; }
			// Any non-empty string is stored as the tag in this stub, while Unity raises an error
			// for a tag that is not defined in its tag manager.
			set { tagValue = string.IsNullOrEmpty(value) ? "Untagged" : value; }
		}

		public int layer
		{
			get { return layerValue; }
			// Any int is stored here, while Unity accepts only layers 0 to 31 and logs an error
			// for other values.
			set { layerValue = value; }
		}

		// ---- Activity ----

		public bool activeSelf
		{
			get { return engineActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (engineDestroyed)
					return false;
				for (Transform t = transformComponent; t != null; t = t.engineParent)
				{
					if (!t.gameObject.engineActiveSelf)
						return false;
				}
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (engineDestroyed || engineActiveSelf == value)
				return;
			bool was = activeInHierarchy;
			engineActiveSelf = value;
			bool now = activeInHierarchy;
			if (engineIsAsset)
				return;
			if (!was && now)
				Lifecycle.Activate(this);
			else if (was && !now)
				Lifecycle.Deactivate(this);
		}

		// ---- Components ----

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			// A destroyed object throws InvalidOperationException here, where Unity throws
			// MissingReferenceException.
			if (engineDestroyed)
				throw new InvalidOperationException("AddComponent on a destroyed GameObject '" + engineName + "'");
			if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
			{
				Debug.LogError("AddComponent: cannot add type " + componentType);
				return null;
			}
			if (componentType == typeof(Transform))
				return transformComponent;
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type needed in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 })
				{
					if (needed != null && GetComponent(needed) == null)
						AddComponent(needed);
				}
			}
			// DisallowMultipleComponent is not checked, so a second component of such a type is
			// added here, where Unity refuses it.
			Component c = Engine.CreateComponent(componentType, this);
			engineComponents.Add(c);
			if (!engineIsAsset)
				Lifecycle.ComponentAdded(c);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in engineComponents)
			{
				if (c is T)
					return (T)(object)c;
			}
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in engineComponents)
			{
				if (type.IsInstanceOfType(c))
					return c;
			}
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in engineComponents)
			{
				if (c.GetType().Name == type)
					return c;
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> result = new List<T>();
			foreach (Component c in engineComponents)
			{
				if (c is T)
					result.Add((T)(object)c);
			}
			return result.ToArray();
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> result = new List<Component>();
			foreach (Component c in engineComponents)
			{
				if (type.IsInstanceOfType(c))
					result.Add(c);
			}
			return result.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			CollectInChildren(this, typeof(T), includeInactive, found, true);
			return found.Count > 0 ? found[0] : default(T);
		}

		public Component GetComponentInChildren(Type type)
		{
			List<Component> found = new List<Component>();
			CollectInChildren(this, type, false, found, true);
			return found.Count > 0 ? found[0] : null;
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			CollectInChildren(this, typeof(T), includeInactive, found, false);
			return found.ToArray();
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
		{
			result.Clear();
			CollectInChildren(this, typeof(T), includeInactive, result, false);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> found = new List<Component>();
			CollectInChildren(this, type, includeInactive, found, false);
			return found.ToArray();
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = transformComponent; t != null; t = t.engineParent)
			{
				if (!t.gameObject.activeInHierarchy)
					continue;
				T c = t.gameObject.GetComponent<T>();
				if (c != null)
					return c;
			}
			return default(T);
		}

		static void CollectInChildren<T>(GameObject go, Type type, bool includeInactive, List<T> found, bool firstOnly)
		{
			if (!includeInactive && !go.activeInHierarchy)
				return;
			foreach (Component c in go.engineComponents)
			{
				if (type.IsInstanceOfType(c))
				{
					found.Add((T)(object)c);
					if (firstOnly)
						return;
				}
			}
			foreach (Transform child in go.transformComponent.engineChildren.ToArray())
			{
				CollectInChildren(child.gameObject, type, includeInactive, found, firstOnly);
				if (firstOnly && found.Count > 0)
					return;
			}
		}

		// ---- Messages ----

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		/// <summary>Calls the named method (any access, zero or one parameter) on every MonoBehaviour here.</summary>
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Lifecycle.SendMessageTo(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		// ---- Static finders ----

		/// <summary>An active scene object by name, or by path ("A/B", "/Root/Child").</summary>
		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			if (name.Contains("/"))
			{
				bool absolute = name.StartsWith("/");
				string path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				string first = slash < 0 ? path : path.Substring(0, slash);
				string rest = slash < 0 ? null : path.Substring(slash + 1);
				foreach (GameObject go in Engine.LiveObjects())
				{
					if (go.engineName != first || (absolute && go.transformComponent.engineParent != null))
						continue;
					Transform t = rest == null ? go.transformComponent : go.transformComponent.Find(rest);
					if (t != null && t.gameObject.activeInHierarchy)
						return t.gameObject;
				}
				return null;
			}
			foreach (GameObject go in Engine.LiveObjects())
			{
				if (go.engineName == name && go.activeInHierarchy)
					return go;
			}
			return null;
		}

		public static GameObject FindWithTag(string tag)
		{
			return FindGameObjectWithTag(tag);
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			// A tag that is not defined gives null in this stub, unlike Unity, which throws.
			foreach (GameObject go in Engine.LiveObjects())
			{
				if (go.tagValue == tag && go.activeInHierarchy)
					return go;
			}
			return null;
		}
	}
}
