using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using SimpleJSON;

/// <summary>
/// Plays without a server: answers every action itself, in the next frame, from the local profile
/// (Resources/offline/universe, kept in memory and brought up to date with the player's data).
/// </summary>
public class RequestNetworkOffline : RequestNetwork
{
	private const string PROFILE_RESOURCE			= "offline/universe";
	private const string ASSETS_LUT_RESOURCE		= "assetsLUT";
	private const string PROFILE_DAILY_MISSIONS		= "dailyMissions";
	private const string PROFILE_LAST_FREE_PACK		= "lastFreeRoomPack";
	private const string PROFILE_DEVICE_SETTINGS	= "deviceSettings";
	private const string PROFILE_LANGUAGE			= "language";
	private const string PROFILE_REPORTED_LEAGUE	= "reportedLeague";
	private const string PROFILE_SHOWN_LEADERBOARDS	= "shownLeaderboards";
	private const string PACK_ELEMENTS_CATEGORY		= "roomPackElementDefinitions";
	private const string STARTER_PACKS_CATEGORY		= "starterPacks";
	private const string SEASONS_CATEGORY			= "seasons";
	private const int DAILY_MISSIONS_AMOUNT			= 3;

	private JSONNode universe;
	private List<Request> toAnswer = new List<Request>();
	private List<string> pendingTransactions = new List<string>();
	private int nextTransactionId = 1;

	public override bool IsOnline()
	{
		return false;
	}

	/// <summary>
	/// Logs in as the profile's user; a profile without a numeric userId gets one made from the
	/// device id.
	/// </summary>
	protected override void Login()
	{
		LoginManager.Instance.Authenticate();
		InstanceManager.MetricsManager.LoadingFunnel(MetricsManager.ELoadingFunnelStep.LOGIN);
		LoadProfile();

		JSONClass profile = GetProfile();
		long userId;
		if(!long.TryParse((string)profile["userId"], NumberStyles.Integer, CultureInfo.InvariantCulture, out userId) || userId <= 0)
		{
			userId = DeviceIdToUserId(LoginManager.Instance.DeviceId);
			profile["userId"] = userId.ToString(CultureInfo.InvariantCulture);
		}

		JSONClass reply = new JSONClass();
		reply["uid"] = userId.ToString(CultureInfo.InvariantCulture);
		reply["token"] = "offline";
		reply["isNewUser"] = LoginManager.Instance.IsNewDevice() ? "true" : "false";
		reply["randomSeed"] = (userId % int.MaxValue).ToString(CultureInfo.InvariantCulture);
		reply["country"] = string.IsNullOrEmpty((string)profile["country"]) ? GetDeviceCountry() : (string)profile["country"];
		// The profile's "config" holds the Config parameters a server would send for this player, and
		// its "customizer" the customizer, if any.
		reply["config"] = (profile["config"] as JSONClass) ?? new JSONClass();
		if(profile["customizer"] != null)
		{
			reply["customizer"] = profile["customizer"];
		}
		OnLogged(reply);
	}

	protected override void SendToServer(Request _request)
	{
		toAnswer.Add(_request);
	}

	void Update()
	{
		if(toAnswer.Count == 0)
		{
			return;
		}

		List<Request> requests = toAnswer;
		toAnswer = new List<Request>();
		foreach(Request request in requests)
		{
			switch(request.channel)
			{
				case EChannel.Game:
					SyncProfileWithUserData();
					AnswerGameAction(request);
					break;
				case EChannel.Leaderboard:
					Answer(request, request.action == ACTION_LEAGUE_INFO ? GetLeagueInfo() : GetLeaderboard(request.action));
					break;
				case EChannel.Social:
					Answer(request, GetSocialAnswer(request));
					break;
				case EChannel.Callback:
					AnswerCallback(request);
					break;
			}
		}
	}

	private void AnswerGameAction(Request _request)
	{
		JSONClass profile = GetProfile();

		switch(_request.action)
		{
			case ACTION_UNIVERSE:
				Answer(_request, JSON.Parse(universe.ToString()));
				break;

			case ACTION_PVP_MATCH:
				// The arena needs the server's real-time socket; offline the game plays fake matches.
				AnswerError(_request, 503, NewError(503, "No game server"));
				break;

			case ACTION_BUY_PACK:
				DefinitionNode pack = DefinitionsManager.Instance.GetDefinitionFromCategory("items", (string)_request.data["item"]);
				if(pack != null && !pack.Has("pricePC") && !pack.Has("priceSC"))
				{
					profile[PROFILE_LAST_FREE_PACK] = ((long)(GetServerTime() * 1000)).ToString(CultureInfo.InvariantCulture);
				}
				Answer(_request, new JSONClass());
				break;

			case ACTION_OPEN_PACK:
				AnswerOpenPack(_request);
				break;

			case ACTION_PENDING_TRANSACTIONS:
				JSONArray transactions = new JSONArray();
				foreach(string raw in pendingTransactions)
				{
					JSONClass transaction = new JSONClass();
					transaction["id"] = (nextTransactionId++).ToString(CultureInfo.InvariantCulture);
					transaction["raw"] = raw;
					transactions.Add(transaction);
				}
				pendingTransactions.Clear();
				JSONClass pending = new JSONClass();
				pending["transactions"] = transactions;
				Answer(_request, pending);
				break;

			case ACTION_DEVICE_SETTINGS:
				// The profile's "deviceSettings" hold the settings a server would send for this device.
				Answer(_request, JSON.Parse(((profile[PROFILE_DEVICE_SETTINGS] as JSONClass) ?? new JSONClass()).ToString()));
				break;

			case ACTION_LANGUAGE:
				profile[PROFILE_LANGUAGE] = (string)_request.data["language"];
				Answer(_request, new JSONClass());
				break;

			case ACTION_STARTER_PACK_TIME:
				profile[UserData.DATA_ATT_STARTER_PACK_TIME] = (string)_request.data["time"];
				Answer(_request, new JSONClass());
				break;

			case ACTION_FLAG:
				profile["flags"][(string)_request.data["group"]][(string)_request.data["key"]] = (string)_request.data["value"];
				Answer(_request, new JSONClass());
				break;

			case ACTION_CUSTOMIZER_REWARD:
				// The profile's customizer no longer holds the popup whose reward was taken.
				List<JSONNode> customizations = new List<JSONNode>(profile["customizer"]["customizations"].Childs);
				customizations.Add(profile["customizer"]["experiment"]);
				foreach(JSONNode customization in customizations)
				{
					JSONClass popups = customization["content"]["popups"] as JSONClass;
					if(popups != null && customization["code"].AsLong == _request.data["code"].AsLong)
					{
						popups.m_Dict.Remove((string)_request.data["type"]);
					}
				}
				Answer(_request, new JSONClass());
				break;

			case ACTION_DAILY_MISSIONS_GET:
			case ACTION_DAILY_MISSIONS_RENEW:
			case ACTION_DAILY_MISSIONS_SYNC:
			case ACTION_DAILY_MISSIONS_REWARDED:
			case ACTION_DAILY_MISSIONS_EXPIRED:
				Answer(_request, JSON.Parse(ApplyDailyMissionsAction(_request).ToString()));
				break;

			default:
				// Everything else changes only the player's data, which the game applies itself and
				// SyncProfileWithUserData keeps.
				Answer(_request, new JSONClass());
				break;
		}
	}

	private void AnswerCallback(Request _request)
	{
		switch(_request.action)
		{
			case ACTION_ASSETS:
				// The built-in LUT: everything is up to date.
				TextAsset lut = Resources.Load(ASSETS_LUT_RESOURCE, typeof(TextAsset)) as TextAsset;
				JSONNode lutJson = lut != null ? JSON.Parse(lut.text) : null;
				Answer(_request, lutJson != null ? lutJson : new JSONClass());
				break;

			case ACTION_VERIFY_PURCHASE:
				AnswerVerifyPurchase(_request);
				break;

			default:
				AnswerError(_request, 404, NewError(404, "Unknown action " + _request.action));
				break;
		}
	}

	/// <summary>
	/// A store purchase is paid: what it buys waits as a pending transaction, which the game asks
	/// for next (PendingTransactions). A premium currency pack gives its amount; a starter pack its
	/// rewards, and it is not offered again.
	/// </summary>
	private void AnswerVerifyPurchase(Request _request)
	{
		JSONNode purchase = JSON.Parse((string)_request.data["purchase"]);
		string productId = purchase != null ? (string)purchase["productId"] : string.Empty;
		DefinitionNode credits = DefinitionsManager.Instance.GetDefinitionByVariable("credits", StoreManager.GetStoreDefinitionsID(), productId);
		DefinitionNode starterPack = DefinitionsManager.Instance.GetDefinitionByVariable(STARTER_PACKS_CATEGORY, StoreManager.GetStoreDefinitionsID(), productId);
		if(credits != null)
		{
			pendingTransactions.Add(Transaction.GetPremiumCurrencyRawTransaction(credits.GetAsInt("useAction", 0)));
		}
		else if(starterPack != null)
		{
			pendingTransactions.Add(starterPack.Get("rewards"));
			GetProfile()[UserData.DATA_ATT_STARTER_PACK_BOUGHT] = "true";
		}
		else
		{
			AnswerError(_request, 404, NewError(404, "Unknown product " + productId));
			return;
		}

		JSONClass reply = new JSONClass();
		reply["status"] = "PAID";
		reply["orderId"] = (string)purchase["orderId"];
		reply["productId"] = productId;
		reply["noTrack"] = "true";
		Answer(_request, reply);
	}

	/// <summary>
	/// Draws one room for each element of the pack's sequence context (roomPackElementDefinitions
	/// with context = the item's sequenceContext).
	/// </summary>
	private void AnswerOpenPack(Request _request)
	{
		string itemSku = (string)_request.data["item"];
		DefinitionNode pack = DefinitionsManager.Instance.GetDefinitionFromCategory("items", itemSku);
		string context = pack != null ? pack.Get("sequenceContext") : null;

		List<string> rooms = new List<string>();
		foreach(DefinitionNode element in DefinitionsManager.Instance.GetDefinitionsListByVariable(PACK_ELEMENTS_CATEGORY, "context", context))
		{
			string room = DrawPackRoom(element);
			if(!string.IsNullOrEmpty(room))
			{
				rooms.Add(room);
			}
		}

		if(rooms.Count == 0)
		{
			AnswerError(_request, 404, NewError(404, "No rooms for the pack " + itemSku));
			return;
		}

		JSONClass reply = new JSONClass();
		reply["rooms"] = string.Join(",", rooms.ToArray());
		Answer(_request, reply);
	}

	/// <summary>
	/// elementType "room_sku": the room of item itemSku. Otherwise a random room item ("items" of
	/// type room) with the element's rarity and a group from minRoomGroup to maxRoomGroup.
	/// </summary>
	private string DrawPackRoom(DefinitionNode _element)
	{
		if(_element.Get("elementType") == "room_sku" || (_element.Has("itemSku") && !_element.Has("elementType")))
		{
			DefinitionNode item = DefinitionsManager.Instance.GetDefinitionFromCategory("items", _element.Get("itemSku"));
			return item != null ? item.Get("useAction") : null;
		}

		string rarity = _element.Get("rarity");
		int minGroup = _element.GetAsInt("minRoomGroup", 0);
		int maxGroup = _element.GetAsInt("maxRoomGroup", int.MaxValue);

		List<string> candidates = new List<string>();
		foreach(DefinitionNode item in DefinitionsManager.Instance.GetDefinitionsWithType("items", "room"))
		{
			int group = item.GetAsInt("group", 0);
			DefinitionNode room = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", item.Get("useAction"));
			if(room != null && group >= minGroup && group <= maxGroup && (string.IsNullOrEmpty(rarity) || room.Get("rarity") == rarity))
			{
				candidates.Add(item.Get("useAction"));
			}
		}

		return candidates.Count > 0 ? candidates[UnityEngine.Random.Range(0, candidates.Count)] : null;
	}

	/// <summary>
	/// Applies a daily missions action to the profile's missions state and returns that state.
	/// </summary>
	private JSONNode ApplyDailyMissionsAction(Request _request)
	{
		JSONClass profile = GetProfile();
		if(profile[PROFILE_DAILY_MISSIONS] == null || _request.action == ACTION_DAILY_MISSIONS_RENEW)
		{
			profile[PROFILE_DAILY_MISSIONS] = CreateDailyMissions();
		}
		JSONNode state = profile[PROFILE_DAILY_MISSIONS];

		switch(_request.action)
		{
			case ACTION_DAILY_MISSIONS_SYNC:
				if(_request.data["state"]["missions"] != null)
				{
					state["missions"] = _request.data["state"]["missions"];
				}
				break;

			case ACTION_DAILY_MISSIONS_REWARDED:
				foreach(JSONNode mission in state["missions"].Childs)
				{
					if((string)mission["sku"] == (string)_request.data["sku"])
					{
						mission["status"] = "COLLECTED";
					}
				}
				break;

			case ACTION_DAILY_MISSIONS_EXPIRED:
				state["status"] = "EXPIRED";
				break;
		}
		return state;
	}

	/// <summary>
	/// New missions starting now, drawn from the daily mission definitions; EMPTY when there are none.
	/// </summary>
	private JSONClass CreateDailyMissions()
	{
		List<string> skus = new List<string>(DefinitionsManager.Instance.GetDefinitions(Rules.DAILY_MISSIONS_CATEGORY).Keys);

		JSONArray missions = new JSONArray();
		while(skus.Count > 0 && missions.Count < DAILY_MISSIONS_AMOUNT)
		{
			int index = UnityEngine.Random.Range(0, skus.Count);
			JSONClass mission = new JSONClass();
			mission["sku"] = skus[index];
			mission["status"] = "RUNNING";
			mission["progress"] = "0";
			missions.Add(mission);
			skus.RemoveAt(index);
		}

		JSONClass state = new JSONClass();
		state["status"] = missions.Count > 0 ? "RUNNING" : "EMPTY";
		state["startingTime"] = ((long)(GetServerTime() * 1000)).ToString(CultureInfo.InvariantCulture);
		state["missions"] = missions;
		return state;
	}

	/// <summary>
	/// The leaderboard of the only player known offline: the local one, first. "starting" is the
	/// board the player was last shown (the profile keeps it), at first "current".
	/// </summary>
	private JSONNode GetLeaderboard(string _action)
	{
		JSONArray players = new JSONArray();
		UserData userData = GetLoadedUserData();
		if(userData != null)
		{
			players.Add(GetLeaderboardEntry(userData));
		}

		JSONNode shown = GetProfile()[PROFILE_SHOWN_LEADERBOARDS][_action];
		JSONClass reply = new JSONClass();
		reply["current"] = players;
		reply["starting"] = JSON.Parse((shown != null ? shown : players).ToString());
		reply["rank"] = players.Count > 0 ? "1" : "--";
		GetProfile()[PROFILE_SHOWN_LEADERBOARDS][_action] = JSON.Parse(players.ToString());
		return reply;
	}

	private JSONClass GetLeaderboardEntry(UserData _userData)
	{
		JSONClass me = new JSONClass();
		me["uid"] = uid;
		me["name"] = _userData.userName;
		me["score"] = _userData.elo.ToString(CultureInfo.InvariantCulture);
		me["mostUsedShip"] = _userData.currentShip != null ? _userData.currentShip.type : string.Empty;
		me["shipPower"] = _userData.currentShip != null ? _userData.currentShip.GetShipPower().ToString() : "0";
		me["totalWin"] = _userData.totalWins.ToString(CultureInfo.InvariantCulture);
		me["totalLoss"] = _userData.totalLosses.ToString(CultureInfo.InvariantCulture);
		me["countryCode"] = string.IsNullOrEmpty(_userData.country) ? Country : _userData.country;
		me["fbid"] = string.Empty;
		return me;
	}

	/// <summary>
	/// The season running now and the player's league in it: none before the first arena battle,
	/// then the highest league whose minScore the ELO reaches, where the local player is the only
	/// one ranked; "change" tells a league other than the one last reported (the profile keeps it).
	/// Without seasons the leagues are under maintenance.
	/// </summary>
	private JSONNode GetLeagueInfo()
	{
		JSONClass reply = new JSONClass();
		double timeOver;
		DefinitionNode season = GetCurrentSeason(out timeOver);
		if(season == null)
		{
			reply["state"] = "MAINTENANCE";
			return reply;
		}
		reply["seasonSku"] = season.sku;
		reply["timeOver"] = ((long)timeOver).ToString(CultureInfo.InvariantCulture);

		UserData userData = GetLoadedUserData();
		List<DefinitionNode> leagues = new List<DefinitionNode>(DefinitionsManager.Instance.GetDefinitions(LeaguesManager.LEAGUES_CATEGORY).Values);
		int index = (userData != null && userData.totalWins + userData.totalLosses > 0) ? GetLeagueIndex(leagues.ConvertAll(definition => definition.GetAsInt("minScore", 0)), userData.elo) : -1;
		if(index < 0)
		{
			reply["state"] = "YOU_NEED_TO_FIGHT_PVP";
			return reply;
		}
		DefinitionNode league = leagues[index];

		DefinitionNode reported = DefinitionsManager.Instance.GetDefinitionFromCategory(LeaguesManager.LEAGUES_CATEGORY, (string)GetProfile()[PROFILE_REPORTED_LEAGUE]);
		if(reported != null && reported.sku != league.sku)
		{
			reply["change"] = reported.GetAsInt("minScore", 0) < league.GetAsInt("minScore", 0) ? "PROMOTED" : "DEVOTED";
		}
		GetProfile()[PROFILE_REPORTED_LEAGUE] = league.sku;

		JSONClass me = GetLeaderboardEntry(userData);
		me["position"] = "1";
		JSONArray ranking = new JSONArray();
		ranking.Add(me);
		reply["state"] = "FIGHTING_IN_A_LEAGUE";
		reply["leagueSku"] = league.sku;
		reply["score"] = (string)me["score"];
		reply["position"] = "1";
		reply["ranking"] = ranking;
		return reply;
	}

	/// <summary>
	/// Of leagues with these minScores, the index of the highest one the ELO reaches, or -1. The
	/// stand-in server places its players with it too.
	/// </summary>
	public static int GetLeagueIndex(List<int> _minScores, long _elo)
	{
		int index = -1;
		for(int i = 0; i < _minScores.Count; i++)
		{
			if(_minScores[i] <= _elo && (index < 0 || _minScores[i] > _minScores[index]))
			{
				index = i;
			}
		}
		return index;
	}

	/// <summary>
	/// The "seasons" definitions follow one another in file order (GetSeasonIndex); _timeOver is the
	/// server time the current one ends.
	/// </summary>
	private DefinitionNode GetCurrentSeason(out double _timeOver)
	{
		List<DefinitionNode> seasons = new List<DefinitionNode>(DefinitionsManager.Instance.GetDefinitions(SEASONS_CATEGORY).Values);
		int index = GetSeasonIndex(seasons.ConvertAll(season => season.GetAsLong("duration", 0)), GetServerTime(), out _timeOver);
		return index >= 0 ? seasons[index] : null;
	}

	/// <summary>
	/// Seasons of these durations (seconds) follow one another in that order, over and over since
	/// 1970: the index of the one running at _now, or -1 without any; _timeOver is when it ends.
	/// The stand-in server counts its seasons with it too.
	/// </summary>
	public static int GetSeasonIndex(List<long> _durations, double _now, out double _timeOver)
	{
		long cycle = 0;
		foreach(long duration in _durations)
		{
			cycle += duration;
		}
		double elapsed = cycle > 0 ? _now % cycle : 0;
		for(int i = 0; i < _durations.Count; i++)
		{
			if(elapsed < _durations[i])
			{
				_timeOver = _now - elapsed + _durations[i];
				return i;
			}
			elapsed -= _durations[i];
		}
		_timeOver = 0;
		return -1;
	}

	/// <summary>
	/// No other players are known offline: no friend plays the game.
	/// </summary>
	private JSONNode GetSocialAnswer(Request _request)
	{
		JSONClass reply = new JSONClass();
		if(_request.action == ACTION_SOCIAL_MAPPINGS)
		{
			reply[LoginManager.PLATFORM_KEY_GAMECENTER] = new JSONArray();
			reply[LoginManager.PLATFORM_KEY_FACEBOOK] = new JSONArray();
			reply[LoginManager.PLATFORM_KEY_GOOGLEPLAY] = new JSONArray();
		}
		return reply;
	}

	private void LoadProfile()
	{
		if(universe != null)
		{
			return;
		}

		TextAsset asset = Resources.Load(PROFILE_RESOURCE, typeof(TextAsset)) as TextAsset;
		universe = JSON.Parse(asset.text);

		SyncProfileWithUserData();
	}

	/// <summary>
	/// The player's part of the universe: the universe itself, which holds "ships".
	/// </summary>
	private JSONClass GetProfile()
	{
		return (JSONClass)universe;
	}

	/// <summary>
	/// Copies the player's data as the game holds it (UserData.ToJSON and its flags) into the
	/// profile, once the game has loaded it.
	/// </summary>
	private void SyncProfileWithUserData()
	{
		UserData userData = GetLoadedUserData();
		if(userData == null)
		{
			return;
		}

		JSONClass profile = GetProfile();
		JSONClass current = userData.ToJSON() as JSONClass;
		if(current != null)
		{
			foreach(KeyValuePair<string, JSONNode> pair in current.m_Dict)
			{
				profile[pair.Key] = pair.Value;
			}
		}
		profile["flags"] = userData.FlagsData.ToJSON();
	}

	private static UserData GetLoadedUserData()
	{
		UserDataController controller = InstanceManager.MyUserDataController;
		UserData userData = controller != null ? controller.UserData : null;
		return (userData != null && userData.missionData != null) ? userData : null;
	}

	/// <summary>
	/// A positive id made from the device id. It stays within the int range, because the PvP code
	/// narrows user ids to int.
	/// </summary>
	private static long DeviceIdToUserId(string _deviceId)
	{
		long hash = 17;
		foreach(char c in _deviceId)
		{
			hash = (hash * 31 + c) % 1000000000L;
		}
		return 1000000000L + hash;
	}
}
