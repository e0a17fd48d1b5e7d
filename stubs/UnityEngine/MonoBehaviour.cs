// Stand-in for UnityEngine's MonoBehaviour (Unity engine): the base of the game's scripts. The engine
// calls its messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, …) by name;
// it runs coroutines and delayed Invoke calls.

namespace UnityEngine
{
	using System;
	using System.Collections;

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized]
		internal bool engineAwoken;
		[NonSerialized]
		internal bool engineStarted;
		[NonSerialized]
		internal bool engineOnEnableCalled;
		[NonSerialized]
		internal bool engineListed;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Coroutines.Start(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		/// <summary>Starts the coroutine returned by the named method (any access, zero or one parameter).</summary>
		public Coroutine StartCoroutine(string methodName, object value)
		{
			object result;
			if (!Lifecycle.CallByName(this, methodName, value, out result))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			IEnumerator routine = result as IEnumerator;
			if (routine == null)
				return null;
			return Coroutines.Start(this, routine, methodName);
		}

		public void StopCoroutine(Coroutine routine)
		{
			Coroutines.Stop(this, routine);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			Coroutines.Stop(this, routine);
		}

		public void StopCoroutine(string methodName)
		{
			Coroutines.Stop(this, methodName);
		}

		public void StopAllCoroutines()
		{
			Coroutines.StopAll(this);
		}

		/// <summary>Calls the named method after time seconds (scaled time).</summary>
		public void Invoke(string methodName, float time)
		{
			Coroutines.AddInvoke(this, methodName, time);
		}
	}
}
