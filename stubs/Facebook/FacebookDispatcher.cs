// Part of the Facebook SDK stand-in (Facebook SDK for Unity): delivers the SDK's callbacks on the main
// thread in a later frame, as the SDK's own game object does.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	/// <summary>
	/// Hidden component on a kept game object; callbacks posted during a frame run in the next
	/// Update.
	/// </summary>
	internal class FacebookDispatcher : MonoBehaviour
	{
		private static FacebookDispatcher instance;

		private List<Action> pending = new List<Action>();

		internal static void Post(Action action)
		{
			if (instance == null)
			{
				GameObject go = new GameObject("FacebookSDK");
				UnityEngine.Object.DontDestroyOnLoad(go);
				instance = go.AddComponent<FacebookDispatcher>();
			}
			instance.pending.Add(action);
		}

		void Update()
		{
			if (pending.Count == 0)
			{
				return;
			}
			List<Action> now = pending;
			pending = new List<Action>();
			foreach (Action action in now)
			{
				try
				{
					action();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
	}
}
