// Stand-in for com.unity3d.player.UnityPlayer (Unity engine, the Android player's Java class): the
// current activity that plug-ins are given.
using UnityEngine;

namespace com.unity3d.player
{
	public static class UnityPlayer
	{
		public static AndroidJavaObject currentActivity = new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity");
	}
}
