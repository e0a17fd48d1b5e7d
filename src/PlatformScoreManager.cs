using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reports achievements and the PvP score to the platform's social service (Game Center / Google
/// Play through UnityEngine.Social). While the player is not signed in, the reports wait and are
/// sent once signed in; an achievement is only reported when its progress goes up.
/// </summary>
public class PlatformScoreManager : MonoBehaviour
{
	public const string GENERAL_LEADERBOARD = "general";

	/// <summary>
	/// Achievement sku to the platform's id (the "achievements" definition's platformId, else the
	/// sku).
	/// </summary>
	private Dictionary<string, string> achievementIds = new Dictionary<string, string>();
	/// <summary>
	/// Highest progress reported (or waiting), 0 to 100, per platform id.
	/// </summary>
	private Dictionary<string, double> reportedProgress = new Dictionary<string, double>();
	private Dictionary<string, double> pendingProgress = new Dictionary<string, double>();
	private Dictionary<string, long> pendingScores = new Dictionary<string, long>();

	public void LoadAchievementsDefinitions()
	{
		achievementIds.Clear();
		foreach(DefinitionNode def in DefinitionsManager.Instance.GetDefinitions("achievements").Values)
		{
			string sku = def.Get("sku");
			string platformId = def.Get("platformId");
			achievementIds[sku] = string.IsNullOrEmpty(platformId) ? sku : platformId;
		}
	}

	/// <summary>
	/// Progress from 0 to 1 (more is capped at 1).
	/// </summary>
	public void ReportAchievementProgress(string _sku, double _progress)
	{
		string id;
		if(_sku == null || !achievementIds.TryGetValue(_sku, out id))
		{
			id = _sku;
		}
		if(string.IsNullOrEmpty(id))
		{
			return;
		}
		double percent = System.Math.Min(1.0, System.Math.Max(0.0, _progress)) * 100.0;
		double reported;
		if(reportedProgress.TryGetValue(id, out reported) && reported >= percent)
		{
			return;
		}
		reportedProgress[id] = percent;
		pendingProgress[id] = percent;
		SendPending();
	}

	public void ReportScore(string _leaderboardId, long _score)
	{
		pendingScores[_leaderboardId] = _score;
		SendPending();
	}

	public void ShowAchievementsUI()
	{
		if(Social.localUser.authenticated)
		{
			Social.ShowAchievementsUI();
		}
	}

	public void ShowLeaderboardUI()
	{
		if(Social.localUser.authenticated)
		{
			Social.ShowLeaderboardUI();
		}
	}

	void Update()
	{
		if(pendingProgress.Count > 0 || pendingScores.Count > 0)
		{
			SendPending();
		}
	}

	private void SendPending()
	{
		if(!Social.localUser.authenticated)
		{
			return;
		}

		foreach(KeyValuePair<string, double> pair in pendingProgress)
		{
			string id = pair.Key;
			Social.ReportProgress(id, pair.Value, (bool _success) => {
				if(!_success)
				{
					Debug.LogWarning("PlatformScoreManager: achievement " + id + " not reported");
				}
			});
		}
		pendingProgress.Clear();

		foreach(KeyValuePair<string, long> pair in pendingScores)
		{
			string board = pair.Key;
			Social.ReportScore(pair.Value, board, (bool _success) => {
				if(!_success)
				{
					Debug.LogWarning("PlatformScoreManager: score for " + board + " not reported");
				}
			});
		}
		pendingScores.Clear();
	}
}
