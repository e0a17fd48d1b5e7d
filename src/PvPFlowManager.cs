/*
 * Drives a PvP match through a small state machine. StartOnlineMatch or StartFakeMatch moves NONE
 * to CONNECTING. A pvp/match server response, or a one-second timer for the tutorial fake match,
 * then leads to SEEKING_ENEMY. An INFO real-time message, or the fake timer, moves to ENEMY_FOUND
 * and loads the PvP scene, and GoToPvPBattle then moves to BATTLE. The state field changes only
 * through the State setter: entering NONE undoes season changes to room definitions, and entering
 * CONNECTING for an online match applies them. Network callbacks are wired in Start and removed in
 * OnDestroy, and RealTimeNetFailure events trigger cleanup that depends on the current state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using SimpleJSON;

public class PvPFlowManager : MonoBehaviour, EventListener 
{
	private const string DEBUG_TAG = "[PvP] ";

	public enum PvPFlowState
	{
		NONE,
		CONNECTING,
		SEEKING_ENEMY,
		ENEMY_FOUND,
		BATTLE,
		LOADING_BATTLE,
	}

	public enum PvPNetError
	{
		NONE,
		SOCKED_CLOSED,
		SEND_EXCEPTION,
		SERVER_ERROR
	}

	PvPFlowState state = PvPFlowState.NONE;
	float connectingTime;
	float seekingTime;
	float seekingTotalTime;

	/// <summary>
	/// Index-aligned with PvPNetError: each enum value's integer is its position in this list, so
	/// reordering either one changes the reported sku.
	/// </summary>
	static List<string> pveNetErrorSkus = new List<string>()
	{
		"none",
		"socked_closed",
		"send_exception",
		"server_error"
	};

	public static string PvPNetErrorToSku(PvPFlowManager.PvPNetError _value)
	{
		// Any value outside the list falls back to "none"; for example SERVER_ERROR is 3 and maps
		// to "server_error".
		var _intValue = (int)_value;
		return (_intValue < 0 || _intValue >= pveNetErrorSkus.Count) ? pveNetErrorSkus[0] : pveNetErrorSkus[_intValue];
	}

	public static void DebugAction_TrackError(PvPFlowManager.PvPNetError _error, string _message = null)
	{
		// The sku always goes under "reason", and the message is added under "message" only when
		// it is non-empty.
		Dictionary<string, string> _params = new Dictionary<string, string>();
		_params["reason"] = PvPNetErrorToSku(_error);
		if (!string.IsNullOrEmpty(_message))
		{
			_params["message"] = _message;
		}

		InstanceManager.RequestNetwork.DebugAction("debug/pvp_error", _params);
	}

	/// <summary>
	/// Set once the first online search window expires and a second search message is sent; cleared
	/// when a new pvp/match response starts seeking.
	/// </summary>
	bool extendedSearch;
	bool isFakePvP;
    /// <summary>
    /// Set when a net failure ends the match after the enemy was found or during battle; BackInCity
    /// consumes it to show the match-lost popup once.
    /// </summary>
    private bool connectionError;
    /// <summary>
    /// Both hold -1 until BattleIsOver stores a result, and GoToPvPBattle resets them before each
    /// battle.
    /// </summary>
    private long lastBattleWinner;
    private int lastBattleReason;
    /// <summary>
    /// Set by NotifyBattleStartedFromServer and cleared when a match starts; it decides whether a
    /// failed battle is still reported to daily missions.
    /// </summary>
    private bool battleHasStartedOnServerSide;
    /// <summary>
    /// Server time when the pvp/match request was sent, used to reject a response that arrives too
    /// late.
    /// </summary>
    private double matchStartedAt;

    /// <summary>
    /// Enemy details for the current match; id -1 means no server player id is known.
    /// </summary>
    public struct EnemyPlayerConfig
	{
		public long id;
		public ShipData ship;
		public bool isBot;
		public string name;
		public string facebookId;

		public void Reset()
		{
			this.id = -1;
			this.ship = null;
			this.isBot = false;
			this.name = string.Empty;
			this.facebookId = string.Empty;
		}

		public void SetFakeEnemy(string _enemySku)
		{
			// Besides its own fields, this writes the enemy ship and AI skus into the Session, and
			// the name is a fixed localized rival name.
			this.id = -1;
			Session.Instance.shipSku = _enemySku;
			Session.Instance.aiSku = RulesManager.Instance.GetEnemyShipAISku(_enemySku);
			this.ship = ShipData.GetShipDataBySku(_enemySku);
			this.isBot = false;
			this.name = Localization.Get("TID_TUTORIAL_PVP_FIGHT_RIVAL_NAME");
			this.facebookId = string.Empty;
		}
	}
	
	public EnemyPlayerConfig enemyPlayerConfig;

	public PvPFlowState State 
	{
		get { return state; }
		private set 
		{
			// Side effects run on every assignment, even if the value is unchanged: NONE undoes
			// the season, and CONNECTING applies the current season unless the match is fake.
			state = value;

			switch (state)
			{
				case PvPFlowState.NONE: UnapplySeason(); break;
				case PvPFlowState.CONNECTING:
				{
					if(!isFakePvP)
					{
						string _seasonSku = GetCurrentSeasonSku();
						ApplySeason(_seasonSku);
					}
				}
				break;
			}
		}
	}

	string GetCurrentSeasonSku()
	{
		// Returns null when leagues are off, and ApplySeason treats that as no season.
		string _seasonSku = null;
		if(InstanceManager.Config.UseLeagues())
		{
			_seasonSku = InstanceManager.LeaguesManager.GetLeagueData().seasonSku;
		}

		return _seasonSku;
	}

	public bool IsFakePvP { get { return isFakePvP;} }

	static Dictionary<string, int> rk;
	
	static Dictionary<string, int> rl;

	// Use this for initialization
	void Awake () 
	{
		// Gives the enemy id -1 and empty strings instead of struct defaults.
		enemyPlayerConfig.Reset();

		EventManager.Instance.AddEventListener(EventManager.EventName.RealTimeNetFailure, this);
        ResetLastBattleResults();
	}

	// Use this for initialization
	void Start () 
	{
		// Each subscription added here has a matching removal in OnDestroy.
		InstanceManager.RequestNetwork.onGameResponse += onGameCommand;
		InstanceManager.RequestNetwork.onGameResponseError += onGameCommandError;

		RealTimeNetwork.Instance.onRecieveMessage += onRecieveMessage;
	}

    public void NotifyBattleStartedFromServer ()
    {
        this.battleHasStartedOnServerSide = true;
    }

	public void StartOnlineMatch()
	{
		// Ignored unless idle, so a repeated start during a match does nothing.
		if (State == PvPFlowState.NONE) 
		{
            battleHasStartedOnServerSide = false;

			isFakePvP = false;
			// Entering CONNECTING before the request applies the season and lets onGameCommand
			// accept the pvp/match response.
			State = PvPFlowState.CONNECTING;

			var _userShip = InstanceManager.MyUserData.currentShip;
			InstanceManager.MyUserData.PrepareForPvP(false);

			InstanceManager.RequestNetwork.RequestPvPMatch(_userShip.currentHP, _userShip.sid, GetCurrentSeasonSku());
            // Stamped after the request is sent; onGameCommand compares the response time against
            // it.
            matchStartedAt = InstanceManager.RequestNetwork.GetServerTime();
		}
	}

	public void StartFakeMatch()
	{
		if (State == PvPFlowState.NONE)
		{
            battleHasStartedOnServerSide = false;

			string _enemySku = RulesManager.Instance.GetSettingsArenaTutorialEnemySku();
			// Without a configured enemy sku the call logs an error and the state stays NONE.
			if (string.IsNullOrEmpty(_enemySku))
			{
				DebugLogError("No enemy sku defined in settings for Arena tutorial");
				return;
			}

			InstanceManager.MyUserData.PrepareForPvP(true);

			this.enemyPlayerConfig.SetFakeEnemy(_enemySku);

			isFakePvP = true;
			// Fake matches skip the server: Update counts this one second down before seeking
			// starts.
			this.connectingTime = 1f;
			State = PvPFlowState.CONNECTING;
		}
	}

	public void CancelMatch()
	{
		// The NONE transition undoes the season first; then HP is restored, the real-time link is
		// closed and the cancel is reported.
		State = PvPFlowState.NONE;

		InstanceManager.MyUserData.RestoreHpAfterPvP();
		if (RealTimeNetwork.Instance.IsConnected())
		{
			RealTimeNetwork.Instance.Disconnect();
		}

        if (InstanceManager.MyUserData != null)
        {
            InstanceManager.MyUserData.FinishPvPMatch(RequestNetwork.EPvPMatchFinishReason.Cancel);
            InstanceManager.MyUserData.SetFlowSite(UserData.EFlowSite.SETTLEMENT);
        }
	}

	public void RealTimeError()
	{
		// Same cleanup as CancelMatch, but it reports RtError and leaves the flow site to the
		// caller.
		State = PvPFlowState.NONE;

		InstanceManager.MyUserData.RestoreHpAfterPvP();
		if (RealTimeNetwork.Instance.IsConnected())
		{
			RealTimeNetwork.Instance.Disconnect();
		}

        if (InstanceManager.MyUserData != null)
        {
            InstanceManager.MyUserData.FinishPvPMatch(RequestNetwork.EPvPMatchFinishReason.RtError);
        }
	}
	
	public void OnDestroy()
	{
		// Null and validity checks let this teardown run even when the network or event singletons
		// are already gone.
		var _requestNetworkInstance = InstanceManager.RequestNetwork;
		if (_requestNetworkInstance != null)
		{
			_requestNetworkInstance.onGameResponse -= onGameCommand;
			_requestNetworkInstance.onGameResponseError -= onGameCommandError;
		}

		if (RealTimeNetwork.Instance != null)
		{
			if (RealTimeNetwork.Instance.IsConnected())
			{
				RealTimeNetwork.Instance.Disconnect();
			}

			RealTimeNetwork.Instance.onRecieveMessage -= onRecieveMessage;
		}

		if(EventManager.IsValid())
		{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.RealTimeNetFailure, this);
		}
	}

	// Update is called once per frame
	void Update ()
	{
		// Only CONNECTING and SEEKING_ENEMY do timed work; other states do nothing per frame.
		switch(State)
		{
			case PvPFlowState.CONNECTING:
			{
				// Only the fake match advances here; an online match leaves CONNECTING through
				// onGameCommand.
				if(isFakePvP && connectingTime > 0)
				{
					connectingTime -= Time.deltaTime;
					if(connectingTime <= 0)
					{
						State = PvPFlowState.SEEKING_ENEMY;
						seekingTime = RulesManager.Instance.settings.GetAsFloat("waitingTimeFirst", 10f);
						seekingTotalTime = seekingTime;
					}
				}
			}
			break;

			case PvPFlowState.SEEKING_ENEMY:
			{
				if(isFakePvP)
				{	//simulamos que encontramos contrincante
					// The fake search ends after a quarter of the window. With waitingTimeFirst
					// 10, loading starts once seekingTime drops below 7.5, about 2.5 seconds in.
					if(seekingTime < seekingTotalTime / 4.0f * 3.0f)
					{
						GoToPvPLoading();
					}
				}

				if(seekingTime > 0)
				{
					seekingTime -= Time.deltaTime;

					// When the first online window runs out, a search message is sent and the
					// window is extended once by waitingTimeSecond, so the total becomes, for
					// example, 10 + 10 = 20. After the second expiry nothing more happens here.
					if(seekingTime <= 0)
					{
						// la primera vez que expira el timepo de busqueda en el servidor
						if ( !isFakePvP && !extendedSearch )
						{
							RealTimeNetwork.Instance.SendSearchMessage();

							seekingTime = RulesManager.Instance.settings.GetAsFloat("waitingTimeSecond", 10f);
							seekingTotalTime += seekingTime;

							extendedSearch = true;
						}
					}
				}
			}
			break;
		}
	}

	public float GetSeekingTime()
	{
		return seekingTime;
	}

	public float GetTotalSeekTime()
	{
		return seekingTotalTime;
	}

	public bool IsExtendedSearch()
	{
		return extendedSearch;
	}

	void onGameCommand(string action, JSONNode res)
	{
		switch (action) 
		{
			case "pvp/match":
				// Responses are ignored unless the state is still CONNECTING, so a late answer
				// after a cancel does nothing.
				if (State == PvPFlowState.CONNECTING)
				{	//Connect rt server.
                    var now = InstanceManager.RequestNetwork.GetServerTime();
                    // A response that arrives 5 or more server-time units after the request is
                    // treated as a failed match.
                    if (now - matchStartedAt >= 5)
                    { // too slow!
                        PvPMatchError();
                    }
                    else if (res["battlesDisabled"].AsBool)
                    {
                        EventManager.Instance.DispatchEvent(EventManager.EventName.PvPBattleDisabled);
                        if (InstanceManager.MyUserData != null)
                        {
                            InstanceManager.MyUserData.FinishPvPMatch(RequestNetwork.EPvPMatchFinishReason.BattlesDisabled);
                            InstanceManager.MyUserData.RestoreHpAfterPvP();
                        }
                        State = PvPFlowState.NONE;
                    }
                    else
                    {
                        string _host = (string)res["host"];
                        int _port = res["port"].AsInt;

                        // Connect is checked right away with IsConnected; if the link is not up,
                        // the match fails.
                        RealTimeNetwork.Instance.Connect(_host, _port);
                        if (RealTimeNetwork.Instance.IsConnected())
                        {
                            string _ticket = (string)res["ticket"];
                            State = PvPFlowState.SEEKING_ENEMY;

                            // Search timers restart here, with extendedSearch false and a fresh
                            // waitingTimeFirst window.
                            this.extendedSearch = false;
                            this.seekingTime = RulesManager.Instance.settings.GetAsFloat("waitingTimeFirst", 10f);
                            this.seekingTotalTime = this.seekingTime;

                            // Real-time processing is unpaused here and paused again in
                            // GoToPvPLoading.
                            RealTimeNetwork.Instance.pauseProcessing = false;
                            RealTimeNetwork.Instance.SendAuthMessage(_ticket);
                            InstanceManager.MetricsManager.PVPBattleStartSearch();
                        }
                        else
                        {
                            PvPMatchError();
                        }
                    }
				}
				break;

			default:
				break;
		}
	}

	void onGameCommandError(string action, JSONNode res)
	{
		switch (action)
		{
			case "pvp/match": PvPMatchError(); break;
			default: break;
		}
	}

	void PvPMatchError()
	{
		// Shared failure exit: it dispatches PvPCannotConnect, reports RtError, restores HP and
		// returns to NONE.
		EventManager.Instance.DispatchEvent(EventManager.EventName.PvPCannotConnect);

		if (InstanceManager.MyUserData != null)
		{
			InstanceManager.MyUserData.FinishPvPMatch(RequestNetwork.EPvPMatchFinishReason.RtError);
			InstanceManager.MyUserData.RestoreHpAfterPvP();
		}

		State = PvPFlowState.NONE;
	}

	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
	{
		switch (type)
		{
			case EventManager.EventName.RealTimeNetFailure:
			{
				CheckNetError();
			}
			break;
		}
	}

	void CheckNetError()
	{
		// Only SEEKING_ENEMY, ENEMY_FOUND and BATTLE react to a real-time failure; other states
		// ignore it.
		switch (State)
		{
			case PvPFlowState.SEEKING_ENEMY:
			{
				RealTimeError();

				if (InstanceManager.MyUserData != null)
				{
					InstanceManager.MyUserData.SetFlowSite(UserData.EFlowSite.SETTLEMENT);
				}
				break;
			}
			case PvPFlowState.ENEMY_FOUND:
			{
				// Once the enemy was found, the player is sent back to the settlement, and
				// connectionError makes BackInCity show the lost-match popup.
				RealTimeError();
				connectionError = true;
				InstanceManager.FlowManager.GoToCurrentSettlement();
				break;
			}

			case PvPFlowState.BATTLE:
			{
				bool isError = false;
				// In battle the fight manager handles the failure if it exists and is in FIGHT or
				// END; any other case takes the full error exit below.
				var _pvPFightManager = FindObjectOfType(typeof(PvPFightManager)) as PvPFightManager;
				if (_pvPFightManager != null)
				{
					switch (_pvPFightManager.state)
					{
						case PvPFightManager.EFightState.FIGHT:
						{
							// If the fight has not ended, it is ended locally after a debug
							// report, naming the enemy ship's owner as winner with reason 3.
							if (!_pvPFightManager.IsEndDone())
							{
								InstanceManager.RequestNetwork.DebugAction("debug/pvp_client_forces_disconnected");
								var _enemyShip = _pvPFightManager.GetEnemyShip(InstanceManager.RequestNetwork.i_uid);
								_pvPFightManager.EndFight(_enemyShip.model.owner, 3, null, null);
							}

							if (RealTimeNetwork.Instance.IsConnected())
							{
								RealTimeNetwork.Instance.Disconnect();
							}
						}
						break;

						case PvPFightManager.EFightState.END:
						{
							if (RealTimeNetwork.Instance.IsConnected())
							{
								RealTimeNetwork.Instance.Disconnect();
							}
						}
						break;

						default: isError = true; break;
					}
				}
				else isError = true;

				if (isError)
				{
                    // Daily missions are notified with false only if the server had signalled the
                    // battle start.
                    if (battleHasStartedOnServerSide)
                    {
                        InstanceManager.DailyMissionsController.Notify_PvPBattleDone(false);
                    }
                    RealTimeError();
                    connectionError = true;
                    InstanceManager.FlowManager.GoToCurrentSettlement();
				}
				break;
			}
		}
	}

	void onRecieveMessage(GameMessage.Message msg)
	{
		DebugLog("onRecieveMessage " + msg.type);

		switch(msg.type)
		{
			case GameMessage.Message.MessageType.INFO:
			{
				// INFO is only acted on while seeking; if vs is null, the earlier enemy values
				// stay.
				if(State == PvPFlowState.SEEKING_ENEMY)
				{
					if(msg.vs != null)
					{
						this.enemyPlayerConfig.name = msg.vs.name;
						this.enemyPlayerConfig.facebookId = msg.vs.fbid;
						
						ShipData _shipData = new ShipData();
						// The enemy ship arrives as a JSON string and is parsed into a new
						// ShipData.
						_shipData.LoadData(JSON.Parse(msg.vs.shipConfig));
						this.enemyPlayerConfig.ship = _shipData;
						
						this.enemyPlayerConfig.isBot = msg.vs.bot;

						this.enemyPlayerConfig.id = msg.userId;

						InstanceManager.MetricsManager.PVPBattleStartBattle(this.enemyPlayerConfig.isBot);
					}

                    InstanceManager.RequestNetwork.CleanLeaderboardCache ();

					GoToPvPLoading();
				}
			}
			break;

			case GameMessage.Message.MessageType.START_FIGHT: { } break;

			case GameMessage.Message.MessageType.ERROR:
			{
				// Server errors are tracked and then re-raised as RealTimeNetFailure, so
				// CheckNetError does the cleanup.
				PvPFlowManager.DebugAction_TrackError(PvPNetError.SERVER_ERROR);
				EventManager.Instance.DispatchEvent(EventManager.EventName.RealTimeNetFailure);
			}
			break;
		}
	}

	public void SceneReady()
	{
		GameMessage.Message _sceneReadyMsg = new GameMessage.Message();
		_sceneReadyMsg.type = GameMessage.Message.MessageType.SCENE_READY;
		
		RealTimeNetwork.Instance.Send(_sceneReadyMsg, true);
	}

	void GoToPvPLoading()
	{
		InstanceManager.MyUserData.mode = UserData.EGameMode.FIGHT;

		State = PvPFlowState.ENEMY_FOUND;
		// Real-time processing stays paused from here through loading.
		RealTimeNetwork.Instance.pauseProcessing = true;
		InstanceManager.FlowManager.GoToPvPLoading();
	}

	public void GoToPvPBattle()
	{
        // Clears the last results first so an older result cannot be read for this battle.
        ResetLastBattleResults();
		State = PvPFlowState.BATTLE;
		InstanceManager.FlowManager.GoToPvPBattle();
	}

	public void AllowSceneActivation(bool allow)
	{
		Session.Instance.loadingLevel.allowSceneActivation = allow;
	}

	public void BattleIsOver(long winner, int reason)
	{
        // The result is stored before going to NONE so BackInCity and WasLastBattleAVictory can
        // read it after cleanup.
        lastBattleWinner = winner;
        lastBattleReason = reason;
		State = PvPFlowState.NONE;

		if (RealTimeNetwork.Instance.IsConnected())
		{
			RealTimeNetwork.Instance.Disconnect();
		}

        if (InstanceManager.MyUserData != null)
        {
            InstanceManager.MyUserData.FinishPvPMatch(RequestNetwork.EPvPMatchFinishReason.Battle);
        }
    }

    public void BackInCity()
    {
		if(connectionError)
		{
			connectionError = false;
			UISceneController.Instance.ShowPvPMatchLost();
		}

		if (InstanceManager.MyUserData != null) 
		{
			InstanceManager.MyUserData.SetFlowSite (UserData.EFlowSite.SETTLEMENT);
		}
		InstanceManager.DailyMissionsController.SyncWithServer();

		// Fake matches and battles whose reason is not 0 skip feats; this path reads
		// enemyPlayerConfig.ship, which is set during the search.
		if (!IsFakePvP && lastBattleReason == 0)
		{
			// Comprueba si ha ganado la batalla (Battle finished (0))
			InstanceManager.FeatManager.NotifyBattleEnd(
				false, 
				WasLastBattleAVictory(), 
				InstanceManager.MyUserData.currentShip.sku,
				this.enemyPlayerConfig.ship.sku);
		}
    }

	public void LandUserFromPvP()
	{
		// Reports UserQuitted and moves to the settlement without touching the state machine.
		InstanceManager.MyUserData.FinishPvPMatch(RequestNetwork.EPvPMatchFinishReason.UserQuitted);
		InstanceManager.MyUserData.SetFlowSite (UserData.EFlowSite.SETTLEMENT);
	}

    void ResetLastBattleResults ()
    {
        this.lastBattleReason = -1;
        this.lastBattleWinner = -1;
    }

	public bool WasLastBattleAVictory()
	{
        // True only for reason 0 with the local uid as winner; after a reset both values are -1,
        // so it is false.
        return (this.lastBattleReason == 0 && this.lastBattleWinner == InstanceManager.RequestNetwork.i_uid);
    }

	private void DebugLog(string msg)
	{
		Debug.Log(DEBUG_TAG + msg);
	}

	private void DebugLogError(string msg)
	{
		Debug.LogError(DEBUG_TAG + msg);
	}

	#region Season
	/// <summary>
	/// Season currently applied to room definitions; null when none is applied.
	/// </summary>
	private string SeasonSku { get; set; }

	private void ApplySeason(string seasonSku)
	{
		// Stored before the checks, so UnapplySeason still clears it even if nothing was applied.
		SeasonSku = seasonSku;

		if(!string.IsNullOrEmpty(seasonSku))
		{
			DefinitionNode definition = DefinitionsManager.Instance.GetDefinitionFromCategory("seasons", seasonSku);
			if(definition == null)
			{
				DebugLog("No definition found for season sku " + seasonSku);
				return;
			}

			RulesManager rm = RulesManager.Instance;
			RulesManager.ESeasonConditionType conditionType = rm.Seasons_GetConditionType(definition);
			string conditionTarget = rm.Seasons_GetConditionTarget(definition);
			string conditionVar = rm.Seasons_GetConditionVariable(definition);
			float percentageChange = rm.Seasons_GetConditionPercentage(definition);

			// Only RoomName conditions change anything; other condition types leave the
			// definitions as they are.
			switch(conditionType)
			{
				case RulesManager.ESeasonConditionType.RoomName:
				{
					Dictionary<string, DefinitionNode> rooms = DefinitionsManager.Instance.GetDefinitions("rooms");
					foreach(KeyValuePair<string, DefinitionNode> pair in rooms)
					{
						if(rm.Rooms_GetName(pair.Value) == conditionTarget)
						{
							// Rooms are reset to their original values first, so applying twice
							// scales from the base instead of compounding; for example, a base of
							// 2 with percentage 1.5 becomes 3.
							pair.Value.ResetToOriginalValues();

							// A missing variable counts as 1, so the result is just the
							// percentage.
							float currentValue = pair.Value.GetAsFloat(conditionVar, 1.0f);
							currentValue *= percentageChange;
							pair.Value.changeValue(conditionVar, currentValue.ToString(), true);
						}
					}
				}
				break;
			}
		}
	}

	private void UnapplySeason()
	{
		if(!string.IsNullOrEmpty(SeasonSku))
		{
			string seasonSku = SeasonSku;
			DefinitionNode definition = DefinitionsManager.Instance.GetDefinitionFromCategory("seasons", seasonSku);
			// Cleared before the lookup, so a missing definition is not retried on the next NONE.
			SeasonSku = null;
			if(definition == null)
			{
				DebugLog("No definition found for season sku " + seasonSku);
				return;
			}

			RulesManager rm = RulesManager.Instance;
			RulesManager.ESeasonConditionType conditionType = rm.Seasons_GetConditionType(definition);
			string conditionTarget = rm.Seasons_GetConditionTarget(definition);

			switch(conditionType)
			{
				case RulesManager.ESeasonConditionType.RoomName:
				{
					Dictionary<string, DefinitionNode> rooms = DefinitionsManager.Instance.GetDefinitions("rooms");
					foreach(KeyValuePair<string, DefinitionNode> pair in rooms)
					{
						if(rm.Rooms_GetName(pair.Value) == conditionTarget)
						{
							// Undoing is just a reset of every room whose name matches; the
							// changed variable is not needed.
							pair.Value.ResetToOriginalValues();
						}
					}
				}
				break;
			}
		}
	}
	#endregion
}
