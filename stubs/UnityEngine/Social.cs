// Stand-in for UnityEngine's Social API and UnityEngine.SocialPlatforms (Unity engine): the game
// service's local user is a local test user, signed in when Authenticate is called (as the Facebook
// stand-in logs in its test user); it has no friends there. Scores and achievements are not
// reported.
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		void Authenticate(Action<bool> callback);
		IUserProfile[] friends { get; }
		bool authenticated { get; }
	}

	internal sealed class LocalUser : ILocalUser
	{
		bool signedIn;

		public string userName { get { return "Local Player"; } }
		public string id { get { return "local_player"; } }
		public IUserProfile[] friends { get { return new IUserProfile[0]; } }
		public bool authenticated { get { return signedIn; } }

		public void Authenticate(Action<bool> callback)
		{
			signedIn = true;
			if (callback != null)
				callback(true);
		}
	}
}

namespace UnityEngine
{
	using UnityEngine.SocialPlatforms;

	public static class Social
	{
		static ILocalUser user = new LocalUser();

		public static ILocalUser localUser
		{
			get { return user; }
		}

		/// <summary>A new run of the app starts signed out (Engine.Reset).</summary>
		internal static void Reset()
		{
			user = new LocalUser();
		}

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			if (callback != null)
				callback(false);
		}

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (callback != null)
				callback(false);
		}

		public static void ShowAchievementsUI()
		{
		}

		public static void ShowLeaderboardUI()
		{
		}
	}
}
