// Part of the GoKit stand-in (GoKit tween library): the hidden component that advances the tweens.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hidden component on a kept game object; each Update advances every running tween by
/// Time.deltaTime.
/// </summary>
internal class GoRunner : MonoBehaviour
{
	private static GoRunner instance;

	private List<Tween> tweens = new List<Tween>();

	internal static void Add(Tween tween)
	{
		if (instance == null)
		{
			GameObject go = new GameObject("GoKit");
			UnityEngine.Object.DontDestroyOnLoad(go);
			instance = go.AddComponent<GoRunner>();
		}
		instance.tweens.Add(tween);
	}

	internal static void RemoveTarget(object target)
	{
		if (instance != null)
		{
			instance.tweens.RemoveAll(t => ReferenceEquals(t.target, target));
		}
	}

	void Update()
	{
		float deltaTime = Time.deltaTime;
		foreach (Tween tween in tweens.ToArray())
		{
			if (!tweens.Contains(tween))
			{
				continue;
			}
			bool over;
			try
			{
				over = tween.Advance(deltaTime);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				over = true;
			}
			if (over)
			{
				tweens.Remove(tween);
			}
		}
	}
}
