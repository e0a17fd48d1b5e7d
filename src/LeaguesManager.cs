using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

/// <summary>
/// The player's PvP league: the state and ranking the server sends for the current season, the
/// "new season" and "you are in league X" flags, league changes, and the league's bonus for a won
/// battle (the "leagues" definition's battleWonBonus raw transaction).
/// </summary>
public class LeaguesManager
{
	public enum EState
	{
		YOU_NEED_TO_FIGHT_PVP,
		FIGHTING_IN_A_LEAGUE,
		LEAGUE_EXPIRED,
		MAINTENANCE
	}

	public enum ELeagueChange
	{
		NONE,
		PROMOTED,
		DEVOTED
	}

	/// <summary>
	/// One ranking line of the league.
	/// </summary>
	public class RankingEntry
	{
		public string uid;
		public string name;
		public int position;
		public int previousPosition;
		public int score;
		public string mostUsedShip;
		public string countryCode;
		public int totalWins;
		public int totalLosses;
	}

	/// <summary>
	/// The league info of the last reply. timeOver is the server time (seconds) the season ends.
	/// </summary>
	public class LeagueData
	{
		public EState state = EState.MAINTENANCE;
		public string seasonSku;
		public string leagueSku;
		public int myScore;
		public int myPosition;
		public double timeOver;
		public ELeagueChange change = ELeagueChange.NONE;
		public string expiredLeagueSku;
		public string expiredSeasonSku;
		public int expiredSeasonPosition;
		public int expiredSeasonScore;
		public List<RankingEntry> ranking = new List<RankingEntry>();
	}

	/// <summary>
	/// Reply action of RequestNetwork.RequestLeagueInfo, on the leaderboard channel.
	/// </summary>
	public const string ACTION_LEAGUE_INFO = "/api/league/info";
	public const string LEAGUES_CATEGORY = "leagues";

	private const string PREFS_LAST_SEASON = "LeaguesManager.lastSeason";
	private const string PREFS_CHANGE_SEEN = "LeaguesManager.changeSeen";
	private const string PREFS_SHOW_YOU_ARE_IN = "LeaguesManager.showYouAreInXLeague";

	private LeagueData leagueData = new LeagueData();
	private bool infoAvailable = false;
	private bool infoIncomming = false;
	private bool newSeasonJustStarted = false;
	private string lastBattleBonusRaw = null;

	/// <summary>
	/// Listens to the leaderboard replies; InstanceManager carries the listeners over when it
	/// replaces the network object.
	/// </summary>
	public LeaguesManager()
	{
		RequestNetwork network = InstanceManager.RequestNetwork;
		if(network != null)
		{
			network.onLeaderboardResponse += OnLeaderboardResponse;
			network.onLeaderboardResponseError += OnLeaderboardResponseError;
		}
	}

	/// <summary>
	/// Asks the server for the league info; the reply arrives on the leaderboard channel.
	/// </summary>
	public void RequestInfo()
	{
		RequestNetwork network = InstanceManager.RequestNetwork;
		if(network == null)
		{
			SetMaintenance();
			return;
		}
		infoIncomming = true;
		network.RequestLeagueInfo();
	}

	public bool IsInfoAvailable()
	{
		return infoAvailable;
	}

	public bool IsInfoIncomming()
	{
		return infoIncomming;
	}

	/// <summary>
	/// The info is asked for again the next time it is needed.
	/// </summary>
	public void ResetInfo()
	{
		infoAvailable = false;
		infoIncomming = false;
	}

	public LeagueData GetLeagueData()
	{
		return leagueData;
	}

	public EState GetState()
	{
		return leagueData.state;
	}

	/// <summary>
	/// The promotion or demotion of this season, reported once.
	/// </summary>
	public ELeagueChange IsLeagueChanged()
	{
		if(leagueData.change == ELeagueChange.NONE)
		{
			return ELeagueChange.NONE;
		}
		string key = leagueData.seasonSku + ":" + leagueData.leagueSku;
		if(PlayerPrefs.GetString(PREFS_CHANGE_SEEN, string.Empty) == key)
		{
			return ELeagueChange.NONE;
		}
		PlayerPrefs.SetString(PREFS_CHANGE_SEEN, key);
		PlayerPrefs.Save();
		return leagueData.change;
	}

	public bool IsNewSeassonJustStarted()
	{
		return newSeasonJustStarted;
	}

	public void SetNewSeassonJustStarted(bool _value)
	{
		newSeasonJustStarted = _value;
	}

	public bool IsShowYouAreInXLeaguePopup()
	{
		return PlayerPrefs.GetInt(PREFS_SHOW_YOU_ARE_IN, 0) != 0;
	}

	public void SetShowYouAreInXLeaguePopup(bool _value)
	{
		PlayerPrefs.SetInt(PREFS_SHOW_YOU_ARE_IN, _value ? 1 : 0);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// A PvP battle was won in a league: its bonus becomes the one to give at the end of the battle.
	/// </summary>
	public void ApplyBonusWhenBattleWon()
	{
		lastBattleBonusRaw = null;
		if(leagueData.state == EState.FIGHTING_IN_A_LEAGUE)
		{
			DefinitionNode league = DefinitionsManager.Instance.GetDefinitionFromCategory(LEAGUES_CATEGORY, leagueData.leagueSku);
			if(league != null && !string.IsNullOrEmpty(league.Get("battleWonBonus")))
			{
				lastBattleBonusRaw = league.Get("battleWonBonus");
			}
		}
	}

	/// <summary>
	/// The raw transaction of the last won battle's league bonus, or null.
	/// </summary>
	public string GetBonusRawTransactionOfEndOfBattleWon()
	{
		return lastBattleBonusRaw;
	}

	/// <summary>
	/// Score and ranking have changed on the server, so the info is fetched again when next shown.
	/// </summary>
	public void OnNewBattleFinished()
	{
		infoAvailable = false;
		infoIncomming = false;
	}

	private void OnLeaderboardResponse(string _action, JSONNode _response)
	{
		if(_action == ACTION_LEAGUE_INFO)
		{
			LoadInfo(_response);
		}
	}

	private void OnLeaderboardResponseError(string _action, JSONNode _response)
	{
		if(_action == ACTION_LEAGUE_INFO)
		{
			SetMaintenance();
		}
	}

	private void SetMaintenance()
	{
		leagueData.state = EState.MAINTENANCE;
		infoAvailable = true;
		infoIncomming = false;
	}

	/// <summary>
	/// Reads {state, seasonSku, leagueSku, score, position, timeOver, change, expired:{leagueSku,
	/// seasonSku, position, score}, ranking:[{uid, name, position, previousPosition, score,
	/// mostUsedShip, countryCode, totalWin, totalLoss}]}.
	/// </summary>
	private void LoadInfo(JSONNode _data)
	{
		LeagueData data = new LeagueData();
		data.state = ParseState(_data["state"].Value);
		data.seasonSku = _data["seasonSku"].Value;
		data.leagueSku = _data["leagueSku"].Value;
		data.myScore = _data["score"].AsInt;
		data.myPosition = _data["position"].AsInt;
		data.timeOver = _data["timeOver"].AsDouble;
		data.change = ParseChange(_data["change"].Value);

		if(_data["expired"] != null)
		{
			JSONNode expired = _data["expired"];
			data.expiredLeagueSku = expired["leagueSku"].Value;
			data.expiredSeasonSku = expired["seasonSku"].Value;
			data.expiredSeasonPosition = expired["position"].AsInt;
			data.expiredSeasonScore = expired["score"].AsInt;
		}

		if(_data["ranking"] != null)
		{
			foreach(JSONNode line in _data["ranking"].Childs)
			{
				RankingEntry entry = new RankingEntry();
				entry.uid = line["uid"].Value;
				entry.name = line["name"].Value;
				entry.position = line["position"].AsInt;
				entry.previousPosition = (line["previousPosition"] != null) ? line["previousPosition"].AsInt : entry.position;
				entry.score = line["score"].AsInt;
				entry.mostUsedShip = line["mostUsedShip"].Value;
				entry.countryCode = line["countryCode"].Value;
				entry.totalWins = line["totalWin"].AsInt;
				entry.totalLosses = line["totalLoss"].AsInt;
				data.ranking.Add(entry);
			}
		}

		// A season other than the last one seen has just started.
		if(!string.IsNullOrEmpty(data.seasonSku))
		{
			string lastSeason = PlayerPrefs.GetString(PREFS_LAST_SEASON, string.Empty);
			if(lastSeason != data.seasonSku)
			{
				newSeasonJustStarted = !string.IsNullOrEmpty(lastSeason);
				PlayerPrefs.SetString(PREFS_LAST_SEASON, data.seasonSku);
				PlayerPrefs.Save();
			}
		}

		leagueData = data;
		infoAvailable = true;
		infoIncomming = false;
	}

	private static EState ParseState(string _value)
	{
		switch(_value)
		{
		case "YOU_NEED_TO_FIGHT_PVP":
			return EState.YOU_NEED_TO_FIGHT_PVP;
		case "FIGHTING_IN_A_LEAGUE":
			return EState.FIGHTING_IN_A_LEAGUE;
		case "LEAGUE_EXPIRED":
			return EState.LEAGUE_EXPIRED;
		default:
			return EState.MAINTENANCE;
		}
	}

	private static ELeagueChange ParseChange(string _value)
	{
		switch(_value)
		{
		case "PROMOTED":
			return ELeagueChange.PROMOTED;
		case "DEVOTED":
			return ELeagueChange.DEVOTED;
		default:
			return ELeagueChange.NONE;
		}
	}
}
