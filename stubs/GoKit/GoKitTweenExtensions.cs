// Stand-in for GoKit's Transform extensions (GoKit tween library): one-call tweens on a Transform.
using UnityEngine;

public static class GoKitTweenExtensions
{
	/// <summary>Tweens the world position to endValue over duration seconds.</summary>
	public static Tween positionTo(this Transform self, float duration, Vector3 endValue)
	{
		return Go.to(self, duration, new TweenConfig().position(endValue));
	}
}
