// Stand-in for UnityEngine.Object (Unity engine): the base of every engine object. A destroyed object
// (or a component never attached to a GameObject) compares equal to null and converts to false, as in
// Unity. Destroy, Instantiate, DontDestroyOnLoad and the Find helpers live here.

namespace UnityEngine
{
	using System;
	using System.Collections.Generic;

	public class Object
	{
		static int nextInstanceId = 1;

		[NonSerialized]
		internal bool engineDestroyed;
		[NonSerialized]
		internal string engineName = "";
		[NonSerialized]
		int instanceId;

		public Object()
		{
			instanceId = nextInstanceId++;
		}

		public string name
		{
			get { return EngineGetName(); }
			set { EngineSetName(value); }
		}

		internal virtual string EngineGetName()
		{
			return engineName;
		}

		internal virtual void EngineSetName(string value)
		{
			engineName = value ?? "";
		}

		/// <summary>True when the object is gone: destroyed, or a component that never got a GameObject.</summary>
		internal virtual bool EngineIsDead()
		{
			return engineDestroyed;
		}

		static bool IsNullOrDead(Object o)
		{
			return ReferenceEquals(o, null) || o.EngineIsDead();
		}

		public static implicit operator bool(Object exists)
		{
			return !IsNullOrDead(exists);
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = IsNullOrDead(x);
			bool yNull = IsNullOrDead(y);
			if (xNull || yNull)
				return xNull && yNull;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public override bool Equals(object other)
		{
			if (other == null)
				return IsNullOrDead(this);
			Object o = other as Object;
			if (ReferenceEquals(o, null))
				return false;
			return this == o;
		}

		public override int GetHashCode()
		{
			return instanceId;
		}

		public override string ToString()
		{
			if (EngineIsDead())
				return "null";
			return name + " (" + GetType().FullName + ")";
		}

		/// <summary>Copy of a plain asset (not a GameObject or component): a shallow field copy.</summary>
		internal Object EngineShallowClone()
		{
			Object copy = (Object)MemberwiseClone();
			copy.instanceId = nextInstanceId++;
			return copy;
		}

		// ---- Destroy ----

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		/// <summary>Destroys the object at the end of the frame in which t (scaled seconds) has passed.</summary>
		public static void Destroy(Object obj, float t)
		{
			if (IsNullOrDead(obj) || IsPrefabAsset(obj))
				return;
			Engine.QueueDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			DestroyImmediate(obj, false);
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsNullOrDead(obj) || (!allowDestroyingAssets && IsPrefabAsset(obj)))
				return;
			Engine.DestroyNow(obj);
		}

		/// <summary>Prefabs loaded through Resources are assets: Unity refuses to destroy them.</summary>
		static bool IsPrefabAsset(Object obj)
		{
			GameObject go = obj as GameObject;
			if (ReferenceEquals(go, null) && obj is Component)
				go = ((Component)obj).engineOwner;
			if (ReferenceEquals(go, null) || !go.engineIsAsset)
				return false;
			Debug.LogError("Destroying assets is not permitted to avoid data loss.");
			return true;
		}

		/// <summary>Keeps the object's root through level loads.</summary>
		public static void DontDestroyOnLoad(Object target)
		{
			if (IsNullOrDead(target))
				return;
			GameObject go = target as GameObject;
			if (ReferenceEquals(go, null) && target is Component)
				go = ((Component)target).gameObject;
			if (!ReferenceEquals(go, null))
				go.transform.root.gameObject.engineKeepOnLoad = true;
		}

		// ---- Find ----

		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in Engine.FindLive(type, true))
				return o;
			return null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			return Engine.FindLive(type, false).ToArray();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<Object> found = Engine.FindLive(typeof(T), false);
			T[] result = new T[found.Count];
			for (int i = 0; i < found.Count; i++)
				result[i] = (T)found[i];
			return result;
		}

		// ---- Instantiate ----

		public static Object Instantiate(Object original)
		{
			return Cloning.Instantiate(original, null, false, Vector3.zero, Quaternion.identity);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloning.Instantiate(original, null, true, position, rotation);
		}

		public static Object Instantiate(Object original, Transform parent)
		{
			return Cloning.Instantiate(original, parent, false, Vector3.zero, Quaternion.identity);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloning.Instantiate(original, null, false, Vector3.zero, Quaternion.identity);
		}
	}
}
