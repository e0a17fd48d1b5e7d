using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using SimpleJSON;

/// <summary>
/// The game's link to its server: the actions the game sends and the delegates its replies come
/// back through. RequestNetworkOnline sends them over HTTP; RequestNetworkOffline answers them
/// itself from the local profile. It logs in by itself when it starts.
/// </summary>
public abstract class RequestNetwork : MonoBehaviour
{
	public delegate void OnAuthResponse(bool success, JSONNode response);
	public delegate void OnMergeResponse(JSONNode response);
	public delegate void OnMergeResponseError(JSONNode response);
	public delegate void OnRequestAuthKey(string authKey);
	public delegate void OnActionResponse(string action, JSONNode response);
	public delegate void OnActionResponseError(string action, JSONNode response);
	public delegate void OnRequestResponse(string response, string cmd, string responseStatus);
	public delegate void OnRequestResponseError(int errorCode, string errorDesc, string response, string cmd);

	public enum EPvPMatchFinishReason
	{
		Cancel,
		RtError,
		Battle,
		BattlesDisabled,
		UserQuitted
	}

	/// <summary>
	/// Which delegates answer a request: the login, the game, leaderboard or social delegates, or
	/// the callbacks given with the request.
	/// </summary>
	protected enum EChannel
	{
		Auth,
		Game,
		Leaderboard,
		Social,
		Callback
	}

	/// <summary>
	/// One action on its way: its name, its parameters and who gets the answer.
	/// </summary>
	protected class Request
	{
		public string					action;
		public EChannel					channel;
		public JSONClass				data = new JSONClass();
		public OnRequestResponse		onSuccess;
		public OnRequestResponseError	onError;
	}

	public const string CLIENT_VERSION						= "1.2.0";
	public const string CLIENT_BUILD						= "120";
	public const string DEVICE_PLATFORM						= "android";

	// Action names. Online each one is the path of its request (see RequestNetworkOnline).
	public const string ACTION_AUTH							= "auth";
	public const string ACTION_UNIVERSE						= "universe";
	public const string ACTION_PVP_MATCH					= "pvp/match";
	public const string ACTION_PVP_FINISH					= "pvp/finish";
	public const string ACTION_BUY_SHIP						= "purchase/ship";
	public const string ACTION_BUY_ROOM						= "purchase/room";
	public const string ACTION_BUY_SOFT_CURRENCY			= "purchase/softcurrency";
	public const string ACTION_BUY_TUNING					= "purchase/tuning";
	public const string ACTION_BUY_JUNKYARD					= "purchase/junkyard";
	public const string ACTION_BUY_PACK						= "purchase/roompack";
	public const string ACTION_OPEN_PACK					= "roompack/open";
	public const string ACTION_VERIFY_PURCHASE				= "purchase/verify";
	public const string ACTION_PENDING_TRANSACTIONS			= "purchase/pending";
	public const string ACTION_SHIP_SELECT					= "ship/select";
	public const string ACTION_SHIP_REPAIR					= "ship/repair";
	public const string ACTION_SHIP_UPGRADE_START			= "ship/upgrade/start";
	public const string ACTION_SHIP_UPGRADE_INSTANT			= "ship/upgrade/instant";
	public const string ACTION_SHIP_UPGRADE_SPEEDUP			= "ship/upgrade/speedup";
	public const string ACTION_SHIP_UPGRADE_CANCEL			= "ship/upgrade/cancel";
	public const string ACTION_SHIP_EDIT					= "ship/edit";
	public const string ACTION_SHIP_TUNING					= "ship/tuning";
	public const string ACTION_FLEET_COLLECT				= "fleet/collect";
	public const string ACTION_ROOM_UNBOLT					= "room/unbolt";
	public const string ACTION_ROOM_UPGRADE					= "room/upgrade";
	public const string ACTION_ROOM_SELL					= "room/sell";
	public const string ACTION_WORLDMAP_JUMP_START			= "worldmap/jump/start";
	public const string ACTION_WORLDMAP_JUMP_END			= "worldmap/jump/end";
	public const string ACTION_WORLDMAP_JUMP_RESETED		= "worldmap/jump/reseted";
	public const string ACTION_WORLDMAP_CORRECT_HANGAR		= "worldmap/correct/hangar";
	public const string ACTION_WORLDMAP_CORRECT_NODE		= "worldmap/correct/node";
	public const string ACTION_WORLDMAP_CORRECT_SIDEMISSION	= "worldmap/correct/sidemission";
	public const string ACTION_WORLDMAP_ENDBATTLE_STARTED	= "worldmap/endbattle/started";
	public const string ACTION_WORLDMAP_ENDBATTLE_STEP		= "worldmap/endbattle/step";
	public const string ACTION_WORLDMAP_ENDBATTLE_RESETED	= "worldmap/endbattle/reseted";
	public const string ACTION_DAILY_MISSIONS_GET			= "dailymissions/get";
	public const string ACTION_DAILY_MISSIONS_RENEW			= "dailymissions/renew";
	public const string ACTION_DAILY_MISSIONS_SYNC			= "dailymissions/sync";
	public const string ACTION_DAILY_MISSIONS_REWARDED		= "dailymissions/rewarded";
	public const string ACTION_DAILY_MISSIONS_EXPIRED		= "dailymissions/expired";
	public const string ACTION_DEVICE_SETTINGS				= "settings/device";
	public const string ACTION_LANGUAGE						= "settings/language";
	public const string ACTION_STARTER_PACK_TIME			= "user/starterpack";
	public const string ACTION_FLAG							= "user/flag";
	public const string ACTION_CUSTOMIZER_REWARD			= "customizer/reward";
	public const string ACTION_DEVICE_TOKEN					= "user/devicetoken";
	public const string ACTION_ASSETS						= "assets/lut";
	public const string ACTION_CHEAT						= "cheat";
	public const string ACTION_CHEAT_CURRENCY				= "cheat/currency";
	public const string ACTION_DEBUG						= "debug/action";
	public const string ACTION_DEBUG_MEMORY					= "debug/memory";
	public const string ACTION_LEADERBOARD_GLOBAL			= "/api/leaderboard/global";
	public const string ACTION_LEADERBOARD_LOCAL			= "/api/leaderboard/local";
	public const string ACTION_LEADERBOARD_FRIENDS			= "/api/leaderboard/friends";
	public const string ACTION_LEAGUE_INFO					= "/api/league/info";
	public const string ACTION_SOCIAL_MAPPINGS				= "/api/social/mappings";
	public const string ACTION_SOCIAL_ADD					= "/api/social/add";

	// Answers, all carried over to the new object when the online mode changes (InstanceManager).
	public OnAuthResponse			onAuthResponse;
	public OnMergeResponse			onMergeResponse;
	public OnMergeResponseError		onMergeResponseError;
	public OnRequestAuthKey			onAuthKey;
	public OnActionResponse			onGameResponse;
	public OnActionResponseError	onGameResponseError;
	public OnActionResponse			onLeaderboardResponse;
	public OnActionResponseError	onLeaderboardResponseError;
	public OnActionResponse			onSocialResponse;
	public OnActionResponseError	onSocialResponseError;

	// The logged-in player; uid is i_uid as text.
	public long		i_uid = 0;
	public string	uid = string.Empty;
	public string	platform = DEVICE_PLATFORM;
	public string	token = string.Empty;
	public string	serverUrl = string.Empty;

	/// <summary>
	/// Set once another network object has taken this one's place; requests still reaching this
	/// one go on to the current one.
	/// </summary>
	protected bool replaced = false;

	private bool logged = false;
	private bool newUser = false;
	private string country = GetDeviceCountry();
	private double serverTimeOffset = 0;
	private System.Random worldMapRandom = new System.Random(0);
	private List<Request> waitingForLogin = new List<Request>();
	private RequestCache leaderboardCache = new RequestCache();

	private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	public string ClientBuild
	{
		get
		{
			return CLIENT_BUILD;
		}
	}

	public string ClientVersion
	{
		get
		{
			return CLIENT_VERSION;
		}
	}

	public string Country
	{
		get
		{
			return country;
		}
	}

	public abstract bool IsOnline();

	/// <summary>
	/// Starts the login: RequestNetworkOnline asks the server, RequestNetworkOffline logs in
	/// locally. Either one ends in OnLogged.
	/// </summary>
	protected abstract void Login();

	/// <summary>
	/// Carries out one request once the player is logged in.
	/// </summary>
	protected abstract void SendToServer(Request _request);

	void Start()
	{
		Login();
	}

	/// <summary>
	/// Logs in again, as the account LoginManager holds now (after a merge that keeps the external
	/// platform's game); requests wait meanwhile.
	/// </summary>
	public void Relogin()
	{
		logged = false;
		Login();
	}

	void OnDestroy()
	{
		replaced = true;
	}

	public bool IsLogged()
	{
		return logged;
	}

	public bool IsNewUser()
	{
		return newUser;
	}

	public bool HasConnection()
	{
		return Application.internetReachability != NetworkReachability.NotReachable;
	}

	/// <summary>
	/// Seconds since 1970 (UTC) on the server's clock: the local clock plus the difference the
	/// server last reported.
	/// </summary>
	public double GetServerTime()
	{
		return GetLocalTime() + serverTimeOffset;
	}

	/// <summary>
	/// A number from _min to _max, both included, from the generator seeded at login, so the
	/// server can repeat the world map rolls in the same order.
	/// </summary>
	public int GetWorldMapRandomInRange(int _min, int _max)
	{
		if(_max < _min)
		{
			return _min;
		}
		return worldMapRandom.Next(_min, _max + 1);
	}

	public void CleanLeaderboardCache()
	{
		leaderboardCache.CleanCache();
	}

	/// <summary>
	/// Debug: shows the out-of-sync error as if the server had reported it.
	/// </summary>
	public void ForceOutOfSync()
	{
		NotifyNetError(0, "Out of sync forced", true);
	}

	////////////////////
	// LOGIN AND DATA //
	////////////////////

	public void RequestUniverse()
	{
		Send(NewRequest(ACTION_UNIVERSE));
	}

	public void RequestDeviceSettings()
	{
		Request request = NewRequest(ACTION_DEVICE_SETTINGS);
		request.data["model"] = SystemInfo.deviceModel;
		Send(request);
	}

	public void UpdateAssets(OnRequestResponse _onResponse)
	{
		Request request = NewRequest(ACTION_ASSETS, EChannel.Callback);
		request.onSuccess = _onResponse;
		Send(request);
	}

	public void SetLanguage(string _isoCode)
	{
		Request request = NewRequest(ACTION_LANGUAGE);
		request.data["language"] = _isoCode;
		Send(request);
	}

	public void SetStarterPackTime(long _time)
	{
		Request request = NewRequest(ACTION_STARTER_PACK_TIME);
		request.data["time"] = _time.ToString();
		Send(request);
	}

	public void SetFlag(string _group, string _key, string _value)
	{
		Request request = NewRequest(ACTION_FLAG);
		request.data["group"] = _group;
		request.data["key"] = _key;
		request.data["value"] = _value;
		Send(request);
	}

	/// <summary>
	/// The reward of a customizer's welcome popup, taken: that popup (its customization code and
	/// type) is not offered again.
	/// </summary>
	public void CustomizerReward(long _customizationCode, string _popupType, Transaction _transaction)
	{
		Request request = NewRequest(ACTION_CUSTOMIZER_REWARD);
		request.data["code"] = _customizationCode.ToString();
		request.data["type"] = _popupType ?? string.Empty;
		AddTransaction(request, _transaction);
		Send(request);
	}

	public void SendDeviceTokenForRemoteNotifications(string _deviceToken)
	{
		Request request = NewRequest(ACTION_DEVICE_TOKEN);
		request.data["deviceToken"] = _deviceToken;
		Send(request);
	}

	////////////////
	// PURCHASES //
	////////////////

	public void BuyShip(string _itemSku, string _shipSku, Transaction _transaction)
	{
		Request request = NewRequest(ACTION_BUY_SHIP);
		request.data["item"] = _itemSku;
		request.data["ship"] = _shipSku;
		AddTransaction(request, _transaction);
		Send(request);
	}

	public void BuyRoom(string _itemSku, string _roomSku, Transaction _transaction)
	{
		Request request = NewRequest(ACTION_BUY_ROOM);
		request.data["item"] = _itemSku;
		request.data["room"] = _roomSku;
		AddTransaction(request, _transaction);
		Send(request);
	}

	public void BuySoftCurrency(string _itemSku, Transaction _transaction)
	{
		Request request = NewRequest(ACTION_BUY_SOFT_CURRENCY);
		request.data["item"] = _itemSku;
		AddTransaction(request, _transaction);
		Send(request);
	}

	public void BuyTuningItem(string _sku, Transaction _transaction)
	{
		Request request = NewRequest(ACTION_BUY_TUNING);
		request.data["item"] = _sku;
		AddTransaction(request, _transaction);
		Send(request);
	}

	public void BuyPack(string _itemSku, Transaction _transaction)
	{
		Request request = NewRequest(ACTION_BUY_PACK);
		request.data["item"] = _itemSku;
		AddTransaction(request, _transaction);
		Send(request);
	}

	/// <summary>
	/// Opens a bought pack; the answer lists the rooms as "rooms": "sku1,sku2,...".
	/// </summary>
	public void OpenPack(string _itemSku, bool _isTutorial)
	{
		Request request = NewRequest(ACTION_OPEN_PACK);
		request.data["item"] = _itemSku;
		request.data["tutorial"] = _isTutorial ? "true" : "false";
		Send(request);
	}

	public void BuyJunkyard(string _junkyardSku, Transaction _transaction, List<Transaction> _rewards, JSONClass _purchaseInfo)
	{
		Request request = NewRequest(ACTION_BUY_JUNKYARD);
		request.data["item"] = _junkyardSku;
		AddTransaction(request, _transaction);

		JSONArray rewards = new JSONArray();
		if(_rewards != null)
		{
			foreach(Transaction reward in _rewards)
			{
				rewards.Add(reward != null ? reward.ToJSON() : new JSONClass());
			}
		}
		request.data["rewards"] = rewards;
		request.data["info"] = _purchaseInfo != null ? (JSONNode)_purchaseInfo : new JSONClass();
		Send(request);
	}

	/// <summary>
	/// Checks a store purchase (its JSON and signature); the answer, {status, orderId, productId,
	/// noTrack}, goes to the callbacks given here.
	/// </summary>
	public void VerifyPurchaseTransaction(string _purchaseJson, string _signature, OnRequestResponse _onSuccess, OnRequestResponseError _onError)
	{
		Request request = NewRequest(ACTION_VERIFY_PURCHASE, EChannel.Callback);
		request.data["purchase"] = _purchaseJson;
		request.data["signature"] = _signature;
		request.onSuccess = _onSuccess;
		request.onError = _onError;
		Send(request);
	}

	/// <summary>
	/// Asks for the transactions the server holds for the player (paid purchases, video rewards);
	/// each one in the answer is performed here.
	/// </summary>
	public void PendingTransactions(bool _atLogin)
	{
		Request request = NewRequest(ACTION_PENDING_TRANSACTIONS);
		request.data["atLogin"] = _atLogin ? "true" : "false";
		Send(request);
	}

	///////////
	// SHIPS //
	///////////

	public void SelectShip(int _sid)
	{
		Request request = NewRequest(ACTION_SHIP_SELECT);
		request.data["sid"] = _sid.ToString();
		Send(request);
	}

	/// <summary>
	/// A repair that ended (no transaction) or one paid to end now.
	/// </summary>
	public void RepairShip(int _sid, int _hp, Transaction _transaction = null)
	{
		Request request = NewRequest(ACTION_SHIP_REPAIR);
		request.data["sid"] = _sid.ToString();
		request.data["hp"] = _hp.ToString();
		AddTransaction(request, _transaction);
		Send(request);
	}

	public void StartUpgradeShip(int _sid, string _upgradeSku, Transaction _transaction)
	{
		Request request = NewRequest(ACTION_SHIP_UPGRADE_START);
		request.data["sid"] = _sid.ToString();
		request.data["ship"] = _upgradeSku;
		AddTransaction(request, _transaction);
		Send(request);
	}

	public void InstantUpgradeShip(int _sid, string _upgradeSku, Transaction _transaction)
	{
		Request request = NewRequest(ACTION_SHIP_UPGRADE_INSTANT);
		request.data["sid"] = _sid.ToString();
		request.data["ship"] = _upgradeSku;
		AddTransaction(request, _transaction);
		Send(request);
	}

	public void SpeedUpUpgradeShip(int _sid, long _secondsLeft, Transaction _transaction)
	{
		Request request = NewRequest(ACTION_SHIP_UPGRADE_SPEEDUP);
		request.data["sid"] = _sid.ToString();
		request.data["seconds"] = _secondsLeft.ToString();
		AddTransaction(request, _transaction);
		Send(request);
	}

	public void CancelUpgradeShip(int _sid, Transaction _transaction)
	{
		Request request = NewRequest(ACTION_SHIP_UPGRADE_CANCEL);
		request.data["sid"] = _sid.ToString();
		AddTransaction(request, _transaction);
		Send(request);
	}

	public void SaveEditShip(ShipData _ship)
	{
		Send(NewShipRequest(ACTION_SHIP_EDIT, _ship));
	}

	public void SaveTuningShip(ShipData _ship)
	{
		Send(NewShipRequest(ACTION_SHIP_TUNING, _ship));
	}

	/// <summary>
	/// The loot of a fleet exploration of that reward tier, collected.
	/// </summary>
	public void CollectFleetReward(string _rewardSku, Transaction _transaction)
	{
		Request request = NewRequest(ACTION_FLEET_COLLECT);
		request.data["reward"] = _rewardSku ?? string.Empty;
		AddTransaction(request, _transaction);
		Send(request);
	}

	///////////
	// ROOMS //
	///////////

	public void RoomSystemUnbolt(string _roomSku, Transaction _transaction)
	{
		Request request = NewRequest(ACTION_ROOM_UNBOLT);
		request.data["room"] = _roomSku;
		AddTransaction(request, _transaction);
		Send(request);
	}

	/// <summary>
	/// Upgrades a room of the inventory.
	/// </summary>
	public void RoomSystemUpgrade(string _roomSku, string _upgradedRoomSku, Transaction _transaction)
	{
		Request request = NewRequest(ACTION_ROOM_UPGRADE);
		request.data["room"] = _roomSku;
		request.data["upgradedRoom"] = _upgradedRoomSku;
		AddTransaction(request, _transaction);
		Send(request);
	}

	/// <summary>
	/// Upgrades the room fitted at _roomIndex of ship _sid.
	/// </summary>
	public void RoomSystemUpgrade(int _sid, int _roomIndex, string _roomSku, string _upgradedRoomSku, Transaction _transaction)
	{
		Request request = NewRequest(ACTION_ROOM_UPGRADE);
		request.data["sid"] = _sid.ToString();
		request.data["index"] = _roomIndex.ToString();
		request.data["room"] = _roomSku;
		request.data["upgradedRoom"] = _upgradedRoomSku;
		AddTransaction(request, _transaction);
		Send(request);
	}

	public void SellRoom(string _itemSku, string _roomSku, Transaction _transaction)
	{
		Request request = NewRequest(ACTION_ROOM_SELL);
		request.data["item"] = _itemSku;
		request.data["room"] = _roomSku;
		AddTransaction(request, _transaction);
		Send(request);
	}

	///////////////
	// WORLD MAP //
	///////////////

	public void WorldMapStartJump(string _nodeToSku, string _eventTypeSku, bool _accepted, string _missionSku, int _missionServerId)
	{
		Request request = NewRequest(ACTION_WORLDMAP_JUMP_START);
		request.data["nodeTo"] = _nodeToSku;
		request.data["eventType"] = _eventTypeSku;
		request.data["accepted"] = _accepted ? "true" : "false";
		request.data["mission"] = _missionSku ?? string.Empty;
		request.data["missionServerId"] = _missionServerId.ToString();
		Send(request);
	}

	public void WorldMapEndJump(string _nodeToSku, string _eventTypeSku, bool _accepted, bool _success, Transaction _transaction,
	                            string _nodeCompletedSku, bool _hangarExists, string _missionSku, int _missionServerId,
	                            bool _markJumpStepAsCompleted, int _accumulateKillSideMissionServerId, int _enemyServerIdOrJumpBackSideMissionId,
	                            int _playerMissionScore, int _finalHp, string _enemySku)
	{
		Request request = NewRequest(ACTION_WORLDMAP_JUMP_END);
		request.data["nodeTo"] = _nodeToSku;
		request.data["eventType"] = _eventTypeSku;
		request.data["accepted"] = _accepted ? "true" : "false";
		request.data["success"] = _success ? "true" : "false";
		AddTransaction(request, _transaction);
		request.data["nodeCompleted"] = _nodeCompletedSku ?? string.Empty;
		request.data["hangarExists"] = _hangarExists ? "true" : "false";
		request.data["mission"] = _missionSku ?? string.Empty;
		request.data["missionServerId"] = _missionServerId.ToString();
		request.data["markJumpStepAsCompleted"] = _markJumpStepAsCompleted ? "true" : "false";
		request.data["accumulateKillSideMissionServerId"] = _accumulateKillSideMissionServerId.ToString();
		request.data["enemyServerIdOrJumpBackSideMissionId"] = _enemyServerIdOrJumpBackSideMissionId.ToString();
		request.data["playerMissionScore"] = _playerMissionScore.ToString();
		request.data["hp"] = _finalHp.ToString();
		request.data["enemy"] = _enemySku ?? string.Empty;
		Send(request);
	}

	public void SaveWorldMapJumpReseted()
	{
		Send(NewRequest(ACTION_WORLDMAP_JUMP_RESETED));
	}

	public void WorldMapCorrectLatestHangarNodeSku(string _serverNodeSku, string _nodeSku)
	{
		Request request = NewRequest(ACTION_WORLDMAP_CORRECT_HANGAR);
		request.data["from"] = _serverNodeSku ?? string.Empty;
		request.data["to"] = _nodeSku;
		Send(request);
	}

	public void WorldMapCorrectShipCurrentNodeSku(string _serverNodeSku, string _nodeSku)
	{
		Request request = NewRequest(ACTION_WORLDMAP_CORRECT_NODE);
		request.data["from"] = _serverNodeSku ?? string.Empty;
		request.data["to"] = _nodeSku;
		Send(request);
	}

	public void WorldMapCorrectSideMissionNodeDestinationSku(int _missionServerId, string _serverNodeSku, string _nodeSku)
	{
		Request request = NewRequest(ACTION_WORLDMAP_CORRECT_SIDEMISSION);
		request.data["missionServerId"] = _missionServerId.ToString();
		request.data["from"] = _serverNodeSku ?? string.Empty;
		request.data["to"] = _nodeSku;
		Send(request);
	}

	/// <summary>
	/// Saves a battle whose end has to be resumed if the game stops before it is shown.
	/// </summary>
	public void SaveWorldMapEndBattleStarted(string _step, string _enemySku, string _eventType, string _reward, string _speech, string _hp)
	{
		Request request = NewRequest(ACTION_WORLDMAP_ENDBATTLE_STARTED);
		request.data["step"] = _step ?? string.Empty;
		request.data["enemy"] = _enemySku ?? string.Empty;
		request.data["eventType"] = _eventType ?? string.Empty;
		request.data["reward"] = _reward ?? string.Empty;
		request.data["speech"] = _speech ?? string.Empty;
		request.data["hp"] = _hp;
		Send(request);
	}

	public void SaveWorldMapEndBattleStep(string _step)
	{
		Request request = NewRequest(ACTION_WORLDMAP_ENDBATTLE_STEP);
		request.data["step"] = _step ?? string.Empty;
		Send(request);
	}

	public void SaveWorldMapEndBattleReseted()
	{
		Send(NewRequest(ACTION_WORLDMAP_ENDBATTLE_RESETED));
	}

	/////////
	// PVP //
	/////////

	/// <summary>
	/// Asks for an arena match; the answer is {battlesDisabled, host, port, ticket} for the
	/// real-time socket.
	/// </summary>
	public void RequestPvPMatch(int _hp, int _sid, string _seasonSku)
	{
		Request request = NewRequest(ACTION_PVP_MATCH);
		request.data["hp"] = _hp.ToString();
		request.data["sid"] = _sid.ToString();
		request.data["season"] = _seasonSku ?? string.Empty;
		Send(request);
	}

	public void FinishPvPMatch(int _hp, int _sid, EPvPMatchFinishReason _reason)
	{
		Request request = NewRequest(ACTION_PVP_FINISH);
		request.data["hp"] = _hp.ToString();
		request.data["sid"] = _sid.ToString();
		request.data["reason"] = _reason.ToString();
		Send(request);
	}

	////////////////////
	// DAILY MISSIONS //
	////////////////////

	// Every daily missions answer is the missions state, {status, startingTime, missions}; the
	// answers to Get and Renew also go to DailyMissionsController.OnDailyMissionsReceived.

	public void DailyMissions_Get()
	{
		Send(NewRequest(ACTION_DAILY_MISSIONS_GET));
	}

	public void DailyMissions_Renew()
	{
		Send(NewRequest(ACTION_DAILY_MISSIONS_RENEW));
	}

	public void DailyMissions_Sync(JSONNode _missionsState)
	{
		Request request = NewRequest(ACTION_DAILY_MISSIONS_SYNC);
		request.data["state"] = _missionsState;
		Send(request);
	}

	public void DailyMissions_SetDailyMissionRewarded(string _sku, string _rawRewards)
	{
		Request request = NewRequest(ACTION_DAILY_MISSIONS_REWARDED);
		request.data["sku"] = _sku;
		request.data["reward"] = _rawRewards ?? string.Empty;
		Send(request);
	}

	public void DailyMissions_NotifyHasExpired()
	{
		Send(NewRequest(ACTION_DAILY_MISSIONS_EXPIRED));
	}

	//////////////////////////////
	// LEADERBOARDS AND SOCIAL //
	//////////////////////////////

	// Leaderboard answers are {current: [...], starting: [...], rank}, each entry {uid, name, score,
	// mostUsedShip, shipPower, totalWin, totalLoss, countryCode, fbid}.

	public void RequestGlobalLeaderboard()
	{
		Send(NewRequest(ACTION_LEADERBOARD_GLOBAL, EChannel.Leaderboard));
	}

	public void RequestRegionLeaderboard(string _region)
	{
		Request request = NewRequest(ACTION_LEADERBOARD_LOCAL, EChannel.Leaderboard);
		request.data["region"] = string.IsNullOrEmpty(_region) ? country : _region;
		Send(request);
	}

	public void RequestFriendsLeadeboard(List<string> _uids)
	{
		Request request = NewRequest(ACTION_LEADERBOARD_FRIENDS, EChannel.Leaderboard);
		JSONArray uids = new JSONArray();
		if(_uids != null)
		{
			foreach(string friendUid in _uids)
			{
				uids.Add(friendUid);
			}
		}
		request.data["uids"] = uids;
		Send(request);
	}

	/// <summary>
	/// The player's league: {state, seasonSku, leagueSku, score, position, timeOver, change,
	/// expired, ranking} (LeaguesManager reads it).
	/// </summary>
	public void RequestLeagueInfo()
	{
		Send(NewRequest(ACTION_LEAGUE_INFO, EChannel.Leaderboard));
	}

	/// <summary>
	/// Asks which players of the game the given platform friends are: {platform: [ids], ...} in,
	/// {gamecenter: [uids], facebook: [uids], googleplay: [uids]} back.
	/// </summary>
	public void GetSocialMapping(JSONNode _platformIds)
	{
		Request request = NewRequest(ACTION_SOCIAL_MAPPINGS, EChannel.Social);
		request.data["platforms"] = _platformIds != null ? _platformIds : new JSONClass();
		Send(request);
	}

	/// <summary>
	/// Links a social account (Facebook, or the external platform of LoginManager) to the player.
	/// The server refuses (409, with the other game as "cloud") an account that already holds
	/// another game, unless told to overwrite that link.
	/// </summary>
	public void AddSocialApi(string _platformKey, string _userId, string _token, bool _overwrite = false)
	{
		Request request = NewRequest(ACTION_SOCIAL_ADD, EChannel.Social);
		request.data["platform"] = _platformKey;
		request.data["userId"] = _userId ?? string.Empty;
		request.data["token"] = _token ?? string.Empty;
		if(_overwrite)
		{
			request.data["overwrite"] = "true";
		}
		Send(request);
	}

	////////////////////////
	// CHEATS AND DEBUG //
	////////////////////////

	public void SendCheat(string _cheat)
	{
		Request request = NewRequest(ACTION_CHEAT);
		request.data["cheat"] = _cheat;
		Send(request);
	}

	public void SendCheatAddCurrency(string _type, long _amount, string _sku)
	{
		Request request = NewRequest(ACTION_CHEAT_CURRENCY);
		request.data["type"] = _type;
		request.data["amount"] = _amount.ToString();
		request.data["sku"] = _sku ?? string.Empty;
		Send(request);
	}

	/// <summary>
	/// Reports a named event with optional data, for the server's logs.
	/// </summary>
	public void DebugAction(string _name, Dictionary<string, string> _data = null)
	{
		Request request = NewRequest(ACTION_DEBUG);
		request.data["name"] = _name;
		JSONClass data = new JSONClass();
		if(_data != null)
		{
			foreach(KeyValuePair<string, string> pair in _data)
			{
				data[pair.Key] = pair.Value ?? string.Empty;
			}
		}
		request.data["data"] = data;
		Send(request);
	}

	public void DebugMemoryMonitor(JSONClass _report)
	{
		Request request = NewRequest(ACTION_DEBUG_MEMORY);
		request.data["report"] = _report != null ? _report : new JSONClass();
		Send(request);
	}

	/////////////
	// ANSWERS //
	/////////////

	/// <summary>
	/// Requests made before the login is done wait for it.
	/// </summary>
	protected void Send(Request _request)
	{
		if(replaced)
		{
			RequestNetwork current = InstanceManager.RequestNetwork;
			if(current != null && current != this && _request.channel != EChannel.Auth)
			{
				current.Send(_request);
			}
			return;
		}

		if(!logged && _request.channel != EChannel.Auth)
		{
			waitingForLogin.Add(_request);
			return;
		}

		if(IsCached(_request))
		{
			JSONNode cached = leaderboardCache.Get(GetCacheKey(_request));
			if(cached != null)
			{
				Answer(_request, cached);
				return;
			}
		}

		SendToServer(_request);
	}

	/// <summary>
	/// The requests still waiting for the login, taken out of the queue.
	/// </summary>
	protected List<Request> TakeRequestsWaitingForLogin()
	{
		List<Request> requests = waitingForLogin;
		waitingForLogin = new List<Request>();
		return requests;
	}

	/// <summary>
	/// The login answer: {uid, token, isNewUser, serverTime, randomSeed, country, config,
	/// customizer}. Config holds the server's Config parameters; a customizer, when there is one,
	/// patches definitions and queues welcome popups (CustomizerManager).
	/// </summary>
	protected void OnLogged(JSONNode _response)
	{
		uid = (string)_response["uid"];
		long.TryParse(uid, NumberStyles.Integer, CultureInfo.InvariantCulture, out i_uid);
		token = (string)_response["token"];
		newUser = _response["isNewUser"].AsBool;
		if(!string.IsNullOrEmpty((string)_response["country"]))
		{
			country = (string)_response["country"];
		}
		if(_response["serverTime"] != null)
		{
			serverTimeOffset = _response["serverTime"].AsDouble - GetLocalTime();
		}
		worldMapRandom = new System.Random(_response["randomSeed"].AsInt);

		logged = true;
		Debug.Log("[RequestNetwork] Logged in " + (IsOnline() ? "online" : "offline") + " as " + uid);
		InstanceManager.MetricsManager.LoadingFunnel(MetricsManager.ELoadingFunnelStep.LOGIN_OK);

		InstanceManager.Config.PopulateRewritableParamsFromServer(_response["config"]);
		if(_response["customizer"] != null)
		{
			InstanceManager.CustomizerManager.processCustomizer(_response["customizer"]);
		}

		if(onAuthKey != null)
		{
			onAuthKey(token);
		}

		if(onAuthResponse != null)
		{
			onAuthResponse(true, _response);
		}

		foreach(Request request in TakeRequestsWaitingForLogin())
		{
			Send(request);
		}
	}

	/// <summary>
	/// Passes an answer to whoever waits for it, after the work that belongs to the network itself.
	/// </summary>
	protected void Answer(Request _request, JSONNode _response)
	{
		switch(_request.channel)
		{
			case EChannel.Auth:
				OnLogged(_response);
				break;

			case EChannel.Game:
				ApplyGameResponse(_request.action, _response);
				if(onGameResponse != null)
				{
					onGameResponse(_request.action, _response);
				}
				break;

			case EChannel.Leaderboard:
				if(IsCached(_request) && leaderboardCache.ShouldISave(GetCacheKey(_request), _response))
				{
					leaderboardCache.Save(GetCacheKey(_request), _response);
				}
				if(onLeaderboardResponse != null)
				{
					onLeaderboardResponse(_request.action, _response);
				}
				break;

			case EChannel.Social:
				if(_request.action == ACTION_SOCIAL_ADD && (string)_request.data["platform"] == LoginManager.Instance.SocialPlatform)
				{
					LoginManager.Instance.OnExternalMerged(true);
					if(onMergeResponse != null)
					{
						onMergeResponse(_response);
					}
				}
				if(onSocialResponse != null)
				{
					onSocialResponse(_request.action, _response);
				}
				break;

			case EChannel.Callback:
				if(_request.onSuccess != null)
				{
					_request.onSuccess(_response.ToString(), _request.action, "200");
				}
				break;
		}
	}

	/// <summary>
	/// Passes an error, {errorCode, errorDesc}, to whoever waits for the answer.
	/// </summary>
	protected void AnswerError(Request _request, int _errorCode, JSONNode _response)
	{
		switch(_request.channel)
		{
			case EChannel.Auth:
				if(onAuthResponse != null)
				{
					onAuthResponse(false, _response);
				}
				break;

			case EChannel.Game:
				if(onGameResponseError != null)
				{
					onGameResponseError(_request.action, _response);
				}
				break;

			case EChannel.Leaderboard:
				if(onLeaderboardResponseError != null)
				{
					onLeaderboardResponseError(_request.action, _response);
				}
				break;

			case EChannel.Social:
				if(_request.action == ACTION_SOCIAL_ADD && (string)_request.data["platform"] == LoginManager.Instance.SocialPlatform)
				{
					LoginManager.Instance.OnExternalMerged(false);
					if(onMergeResponseError != null)
					{
						onMergeResponseError(_response);
					}
				}
				if(onSocialResponseError != null)
				{
					onSocialResponseError(_request.action, _response);
				}
				break;

			case EChannel.Callback:
				if(_request.onError != null)
				{
					_request.onError(_errorCode, (string)_response["errorDesc"], _response.ToString(), _request.action);
				}
				break;
		}
	}

	protected static JSONClass NewError(int _errorCode, string _errorDesc)
	{
		JSONClass error = new JSONClass();
		error["errorCode"] = _errorCode.ToString();
		error["errorDesc"] = _errorDesc ?? string.Empty;
		return error;
	}

	/// <summary>
	/// Shows the network error popup (UISceneController), which reloads the game when closed.
	/// </summary>
	protected void NotifyNetError(int _responseCode, string _message, bool _isOutOfSync)
	{
		NetError netError = new NetError();
		netError.response_code = _responseCode;
		netError.error_msg = _message;
		netError.isOutOfSync = _isOutOfSync;
		EventManager.Instance.DispatchEvent(netError);
	}

	/// <summary>
	/// The device's region as a two-letter code, "US" when the device has none.
	/// </summary>
	protected static string GetDeviceCountry()
	{
		string region = RegionInfo.CurrentRegion.TwoLetterISORegionName;
		return (string.IsNullOrEmpty(region) || region == "IV") ? "US" : region;
	}

	protected static double GetLocalTime()
	{
		return (DateTime.UtcNow - EPOCH).TotalSeconds;
	}

	/// <summary>
	/// Game answers that the network applies itself before the listeners get them.
	/// </summary>
	private void ApplyGameResponse(string _action, JSONNode _response)
	{
		switch(_action)
		{
			case ACTION_DAILY_MISSIONS_GET:
			case ACTION_DAILY_MISSIONS_RENEW:
				if(InstanceManager.DailyMissionsController != null)
				{
					InstanceManager.DailyMissionsController.OnDailyMissionsReceived(_response);
				}
				break;

			case ACTION_DEVICE_SETTINGS:
				if(InstanceManager.CustomSettings != null)
				{
					InstanceManager.CustomSettings.LoadSettings(_response);
				}
				break;

			case ACTION_PENDING_TRANSACTIONS:
				// {transactions: [{id, raw}]}: raw is a Transaction raw text such as "pc:100".
				foreach(JSONNode pending in _response["transactions"].Childs)
				{
					string raw = (string)pending["raw"];
					if(!string.IsNullOrEmpty(raw))
					{
						Transaction transaction = Transaction.GetTransactionTemp();
						transaction.JoinRaw(raw);
						transaction.Perform(true);
					}
				}
				break;
		}
	}

	private Request NewRequest(string _action, EChannel _channel = EChannel.Game)
	{
		Request request = new Request();
		request.action = _action;
		request.channel = _channel;
		return request;
	}

	private Request NewShipRequest(string _action, ShipData _ship)
	{
		Request request = NewRequest(_action);
		if(_ship != null)
		{
			request.data["sid"] = _ship.sid.ToString();
			request.data["ship"] = _ship.ToJSON();
		}
		return request;
	}

	private void AddTransaction(Request _request, Transaction _transaction)
	{
		if(_transaction != null)
		{
			_request.data["transaction"] = _transaction.ToJSON();
			_request.data["raw"] = _transaction.GetOriginalRaw();
		}
	}

	/// <summary>
	/// Leaderboards are kept a while; the league info is not, as LeaguesManager asks for it again
	/// only when it has changed (a battle finished).
	/// </summary>
	private bool IsCached(Request _request)
	{
		return _request.channel == EChannel.Leaderboard && _request.action != ACTION_LEAGUE_INFO;
	}

	private string GetCacheKey(Request _request)
	{
		return _request.action + _request.data.ToString();
	}
}
