// Stand-in for GoKit's Go (GoKit tween library): starts and stops tweens.
using UnityEngine;

/// <summary>
/// Tween entry points. Tweens advance each frame (scaled time) in a hidden runner on a kept game
/// object.
/// </summary>
public static class Go
{
	/// <summary>Tweens the target's properties from their current values to the config's end values.</summary>
	public static Tween to(object target, float duration, TweenConfig config)
	{
		Tween tween = new Tween(target as Transform, duration, config);
		GoRunner.Add(tween);
		return tween;
	}

	/// <summary>Stops the target's tweens where they are; their complete handlers are not called.</summary>
	public static void killAllTweensWithTarget(object target)
	{
		GoRunner.RemoveTarget(target);
	}
}
