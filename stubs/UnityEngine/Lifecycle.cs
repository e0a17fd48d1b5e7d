// Stand-in for the Unity engine's script message dispatch (Unity engine): finds a MonoBehaviour's
// message methods by name (any access level, up the class hierarchy, cached per type) and calls them
// when components are added, activated, enabled, disabled and destroyed. Exceptions thrown by a message
// are logged and the frame goes on, as in Unity.

namespace UnityEngine
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Reflection;

	internal static class Lifecycle
	{
		const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> cache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		/// <summary>The most derived method of that name taking paramCount parameters (-1: zero or one).</summary>
		internal static MethodInfo FindMethod(Type type, string name, int paramCount)
		{
			Dictionary<string, MethodInfo> perType;
			if (!cache.TryGetValue(type, out perType))
			{
				perType = new Dictionary<string, MethodInfo>();
				cache[type] = perType;
			}
			string key = name + "/" + paramCount;
			MethodInfo found;
			if (perType.TryGetValue(key, out found))
				return found;
			found = null;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(AnyInstance))
				{
					if (m.Name != name || m.IsGenericMethodDefinition)
						continue;
					int n = m.GetParameters().Length;
					if (paramCount >= 0 ? n == paramCount : n <= 1)
					{
						if (found == null || n < found.GetParameters().Length)
							found = m;
					}
				}
				if (found != null)
					break;
			}
			perType[key] = found;
			return found;
		}

		/// <summary>Calls a message if the behaviour defines it; returns whether it did.</summary>
		internal static bool Send(MonoBehaviour mb, string message)
		{
			MethodInfo m = FindMethod(mb.GetType(), message, 0);
			if (m == null)
				return false;
			Invoke(mb, m, null);
			return true;
		}

		internal static bool Send(MonoBehaviour mb, string message, object arg)
		{
			MethodInfo m = FindMethod(mb.GetType(), message, 1);
			if (m == null)
				return false;
			Invoke(mb, m, new object[] { arg });
			return true;
		}

		/// <summary>OnLevelWasLoaded, declared with or without the level parameter (always 0 here).</summary>
		internal static void SendLevelLoaded(MonoBehaviour mb)
		{
			MethodInfo m = FindMethod(mb.GetType(), "OnLevelWasLoaded", -1);
			if (m != null)
				Invoke(mb, m, m.GetParameters().Length == 1 ? new object[] { 0 } : null);
		}

		internal static object Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
		{
			try
			{
				object result = m.Invoke(mb, args);
				IEnumerator routine = result as IEnumerator;
				if (routine != null && m.ReturnType == typeof(IEnumerator) && IsMessage(m.Name))
					Coroutines.Start(mb, routine, null);
				return result;
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
		}

		static bool IsMessage(string name)
		{
			return name == "Start" || name == "Awake" || name == "OnEnable" || name == "OnLevelWasLoaded";
		}

		/// <summary>Calls a method by name with zero or one argument; false if there is none.</summary>
		internal static bool CallByName(MonoBehaviour mb, string methodName, object value, out object result)
		{
			result = null;
			MethodInfo m = null;
			if (value != null)
				m = FindMethod(mb.GetType(), methodName, 1);
			if (m == null)
				m = FindMethod(mb.GetType(), methodName, -1);
			if (m == null)
				return false;
			object[] args = m.GetParameters().Length == 1 ? new object[] { value } : null;
			try
			{
				result = m.Invoke(mb, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			return true;
		}

		internal static bool SendMessageTo(GameObject go, string methodName, object value)
		{
			if (!go.activeInHierarchy)
				return false;
			bool any = false;
			foreach (Component c in go.engineComponents.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null)
					continue;
				object ignored;
				any |= CallByName(mb, methodName, value, out ignored);
			}
			return any;
		}

		// ---- Lifecycle transitions ----

		/// <summary>A component was added to a live object: Awake and OnEnable when the object is active.</summary>
		internal static void ComponentAdded(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null)
				return;
			Engine.RegisterBehaviour(mb);
			if (!c.engineOwner.activeInHierarchy)
				return;
			AwakeAndEnable(mb);
		}

		static void AwakeAndEnable(MonoBehaviour mb)
		{
			if (!mb.engineAwoken)
			{
				mb.engineAwoken = true;
				Send(mb, "Awake");
			}
			if (mb.engineDestroyed || !mb.engineOwner.activeInHierarchy)
				return;
			if (mb.engineEnabled && !mb.engineOnEnableCalled)
			{
				mb.engineOnEnableCalled = true;
				Send(mb, "OnEnable");
			}
		}

		/// <summary>The object's hierarchy became active: Awake (once) and OnEnable down the tree.</summary>
		internal static void Activate(GameObject go)
		{
			if (go.engineDestroyed || !go.activeInHierarchy)
				return;
			foreach (Component c in go.engineComponents.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.engineDestroyed)
					continue;
				if (!go.activeInHierarchy)
					return;
				AwakeAndEnable(mb);
			}
			foreach (Transform child in go.transform.engineChildren.ToArray())
			{
				if (child.gameObject.engineActiveSelf)
					Activate(child.gameObject);
			}
		}

		/// <summary>The object's hierarchy became inactive: OnDisable down the tree, coroutines stop.</summary>
		internal static void Deactivate(GameObject go)
		{
			foreach (Component c in go.engineComponents.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.engineDestroyed)
					continue;
				Coroutines.StopAll(mb);
				if (mb.engineOnEnableCalled)
				{
					mb.engineOnEnableCalled = false;
					Send(mb, "OnDisable");
				}
			}
			foreach (Transform child in go.transform.engineChildren.ToArray())
			{
				if (child.gameObject.engineActiveSelf)
					Deactivate(child.gameObject);
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || mb.EngineIsDead() || mb.engineOwner.engineIsAsset || !mb.engineOwner.activeInHierarchy)
				return;
			if (mb.engineEnabled && mb.engineAwoken && !mb.engineOnEnableCalled)
			{
				mb.engineOnEnableCalled = true;
				Send(mb, "OnEnable");
			}
			else if (!mb.engineEnabled && mb.engineOnEnableCalled)
			{
				mb.engineOnEnableCalled = false;
				Send(mb, "OnDisable");
			}
		}

		/// <summary>OnDisable (if enabled) and OnDestroy (if awoken) for a behaviour about to go.</summary>
		internal static void Teardown(MonoBehaviour mb)
		{
			Coroutines.StopAll(mb);
			Coroutines.CancelInvoke(mb, null);
			if (mb.engineOnEnableCalled)
			{
				mb.engineOnEnableCalled = false;
				Send(mb, "OnDisable");
			}
			if (mb.engineAwoken)
				Send(mb, "OnDestroy");
		}
	}
}
