// Stand-in for UnityEngine's Component and Behaviour (Unity engine): a component belongs to one
// GameObject and forwards the lookup helpers to it; a Behaviour can be enabled and disabled.

namespace UnityEngine
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// A component takes its GameObject from a thread-static field that Engine.CreateComponent sets
	/// just before construction and the constructor clears, so one built any other way has no
	/// owner. Such a component counts as dead, keeps its own name and gives null for gameObject and
	/// transform. Its tag, lookup and SendMessage calls throw NullReferenceException.
	/// </summary>
	public class Component : Object
	{
		/// <summary>The GameObject a component being constructed belongs to (set by Engine.CreateComponent).</summary>
		[ThreadStatic]
		internal static GameObject enginePendingOwner;

		[NonSerialized]
		internal GameObject engineOwner;

		public Component()
		{
			engineOwner = enginePendingOwner;
			enginePendingOwner = null;
		}

		internal override bool EngineIsDead()
		{
			return engineDestroyed || ReferenceEquals(engineOwner, null);
		}

		internal override string EngineGetName()
		{
			return ReferenceEquals(engineOwner, null) ? engineName : engineOwner.name;
		}

		internal override void EngineSetName(string value)
		{
			if (ReferenceEquals(engineOwner, null))
				engineName = value ?? "";
			else
				engineOwner.name = value;
		}

		public GameObject gameObject
		{
			get { return engineOwner; }
		}

		public Transform transform
		{
			get { return ReferenceEquals(engineOwner, null) ? null : engineOwner.transform; }
		}

		public string tag
		{
			get { return engineOwner.tag; }
			set { engineOwner.tag = value; }
		}

		public T GetComponent<T>() { return engineOwner.GetComponent<T>(); }
		public Component GetComponent(Type type) { return engineOwner.GetComponent(type); }
		public Component GetComponent(string type) { return engineOwner.GetComponent(type); }
		public T[] GetComponents<T>() { return engineOwner.GetComponents<T>(); }
		public Component[] GetComponents(Type type) { return engineOwner.GetComponents(type); }
		public T GetComponentInChildren<T>() { return engineOwner.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return engineOwner.GetComponentInChildren<T>(includeInactive); }
		public Component GetComponentInChildren(Type type) { return engineOwner.GetComponentInChildren(type); }
		public T[] GetComponentsInChildren<T>() { return engineOwner.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return engineOwner.GetComponentsInChildren<T>(includeInactive); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { engineOwner.GetComponentsInChildren<T>(includeInactive, result); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return engineOwner.GetComponentsInChildren(type, includeInactive); }
		public T GetComponentInParent<T>() { return engineOwner.GetComponentInParent<T>(); }

		public void SendMessage(string methodName) { engineOwner.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { engineOwner.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { engineOwner.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { engineOwner.SendMessage(methodName, value, options); }
	}

	public class Behaviour : Component
	{
		[NonSerialized]
		internal bool engineEnabled = true;

		public bool enabled
		{
			get { return engineEnabled; }
			set
			{
				if (engineEnabled == value)
					return;
				engineEnabled = value;
				Lifecycle.EnabledChanged(this);
			}
		}

		public bool isActiveAndEnabled
		{
			get { return engineEnabled && !EngineIsDead() && engineOwner.activeInHierarchy; }
		}
	}

	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}
}
