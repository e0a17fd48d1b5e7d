// Stand-in for UnityEngine's Social API and UnityEngine.SocialPlatforms (Unity engine): no game
// service is here, so the local user is never signed in and authenticating reports failure.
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
		public string userName { get { return "Player"; } }
		public string id { get { return "0"; } }
		public IUserProfile[] friends { get { return new IUserProfile[0]; } }
		public bool authenticated { get { return false; } }

		public void Authenticate(Action<bool> callback)
		{
			if (callback != null)
				callback(false);
		}
	}
}

namespace UnityEngine
{
	using UnityEngine.SocialPlatforms;

	public static class Social
	{
		static readonly ILocalUser user = new LocalUser();

		public static ILocalUser localUser
		{
			get { return user; }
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
