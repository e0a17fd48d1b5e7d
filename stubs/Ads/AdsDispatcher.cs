// Part of the ads stand-in (Chartboost and AdColony for Unity): delivers the SDKs' callbacks on the
// main thread in a later frame, as their own game objects do.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hidden component on a kept game object; callbacks posted during a frame run in the next Update.
/// </summary>
internal class AdsDispatcher : MonoBehaviour
{
	private static AdsDispatcher instance;

	private List<Action> pending = new List<Action>();

	internal static void Post(Action action)
	{
		if (instance == null)
		{
			GameObject go = new GameObject("AdsSDK");
			UnityEngine.Object.DontDestroyOnLoad(go);
			instance = go.AddComponent<AdsDispatcher>();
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
