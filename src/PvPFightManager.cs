/*
 * Runs one two-ship battle scene and its tutorials and hints. ConfigOfflineBattle or
 * ConfigOnlineBattle resets the per-battle flags, creates an authorization service and registers
 * ships through SetupPlayer. StartOfflineFight or StartOnlineFight then marks the scene as
 * started. Each frame, Update ticks the service and steps EFightState from WAIT_PLAYERS to
 * WAIT_START (two ships registered) and then signals SceneReady. StartEvent moves the state to
 * COUNTDOWN, and the countdown leads to FIGHT. Service callbacks (ActivateSomething,
 * DelayedAction, HazardAction, EndFight) apply results to the ship views, and EndFight queues an
 * EndFight event that Update dispatches once the ending conditions hold. Tutorials are integer
 * step machines keyed by tutorialType, and the nested Hint objects show timed reminder arrows in a
 * fixed precedence.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class PvPFightManager : SceneManager
{
    /// <summary>
    /// Written by config (WAIT_PLAYERS), Update (WAIT_START, FIGHT), StartEvent (COUNTDOWN) and
    /// OnCustomEvent (END on EndFight, NONE on PopupPlunderClosed). Only WAIT_PLAYERS, WAIT_START,
    /// COUNTDOWN and FIGHT do per-frame work in Update.
    /// </summary>
    public enum EFightState
    {
        NONE,
        WAIT_PLAYERS,
        WAIT_START,
        COUNTDOWN,
        FIGHT,
        END
    }

    #region Offline Config
    /// <summary>
    /// Camera that Clear resets between battles.
    /// </summary>
    public ShipCamera shipCamera;

    /// <summary>
    /// Scene object for the local side; Awake reads its PVPAI, and SetupPlayer hands the local ship
    /// instance to its ShipControl.
    /// </summary>
    public GameObject player1;
    /// <summary>
    /// Controller of the local ship, assigned by SetupPlayer when the owner equals the local uid.
    /// GetShipById, GetEnemyShip and most tutorial steps read player1_template.model, so they need
    /// SetupPlayer to have run first.
    /// </summary>
    private ShipController player1_template;

    /// <summary>
    /// Scene object whose PVPAI drives the opponent in offline fights, bot fights and tutorials.
    /// </summary>
    public GameObject player2;
    /// <summary>
    /// Controller of the opposing ship; SetupPlayer puts any owner other than the local uid here.
    /// </summary>
    private ShipController player2_template;
    #endregion

    #region Online Config
    /// <summary>
    /// Disabled by both config methods and by EndFight; it is only ever cleared or switched off in
    /// this class.
    /// </summary>
    private PVPAI aiPlayer1;
    /// <summary>
    /// Opponent AI. Enabled offline and for online bots; tutorials switch it on and off to give the
    /// player quiet phases.
    /// </summary>
    private PVPAI aiPlayer2;
    #endregion

    /// <summary>
    /// Counts SetupPlayer calls since the last config. WAIT_PLAYERS moves on once this reaches 2.
    /// </summary>
    private int playersConnected;
    #region Prefabs
    /// <summary>
    /// Parent for transient battle objects; Clear destroys its children.
    /// </summary>
    public UnityEngine.GameObject tempObjectsRoot;
    #endregion

    #region Delegates
    public delegate void OnlinePlayerLoaded(GameObject go);
    /// <summary>
    /// Raised by SetupOnlinePlayer with the new ship root, after SetupPlayer has registered it.
    /// </summary>
    public OnlinePlayerLoaded onOnlinePlayerLoaded = null;
    /// <summary>
    /// Callback type for LoadPlayerAsync; receives the ship root once its prefab has been created.
    /// </summary>
    public delegate void LoadCallback(GameObject ship);
    #endregion

    /// <summary>
    /// Per-frame phase of the battle; see EFightState for who writes each value.
    /// </summary>
    public EFightState state = EFightState.NONE;
    //---
    private bool sceneReady = false;
    /// <summary>
    /// Set by StartOfflineFight/StartOnlineFight and cleared by Clear. WAIT_START does not report
    /// readiness until it is true.
    /// </summary>
    private bool sceneStarted = false;
    /// <summary>
    /// Chooses the boss victory track in PlayVictoryMusic; StartOnlineFight forces it false.
    /// </summary>
    public bool isBoss = false;
    /// <summary>
    /// Set only by the OnStartFightDone callback that StartEvent hands to the HUD. Both config
    /// methods clear it, and tutorial updates wait for it before touching HUD buttons.
    /// </summary>
    private bool fightReady = false; // True when shipHud is finished
    //---

	public ExternalViewUI hud;
	public WorldMinimapController minimap;


	/// <summary>
	/// Seconds left in COUNTDOWN. StartEvent sets it to 0, or to the "inicialCountdown" rule when a
	/// HUD exists and useCountdown is on. At 0, the next COUNTDOWN frame goes straight to FIGHT.
	/// </summary>
	public float countdown = 5f;
	/// <summary>
	/// Set by EndFight. It blocks further retreats and, together with endFightEvent, lets the FIGHT
	/// branch schedule the end-of-battle dispatch.
	/// </summary>
	private bool endDone = false;
	/// <summary>
	/// Set when the player retreats. EndFight reports it to analytics and clears it on a win.
	/// </summary>
	private bool hasRetreated = false;

    /// <summary>
    /// Cached in Start from InstanceManager. ActivateSomething reads its playOffline flag to decide
    /// who pays energy.
    /// </summary>
    private UserData myUserData = null;

    /// <summary>
    /// Pending end-of-battle event built by EndFight. The FIGHT branch of Update consumes it once
    /// and nulls it, so the event is scheduled a single time.
    /// </summary>
    private EndFight endFightEvent;
    /// <summary>
    /// Fallback timer, set to 3 s by EndFight. When the reason is 0, the end dispatch also happens
    /// once this runs out, even if both ships still stand.
    /// </summary>
    private float endFightDelay;
    /// <summary>
    /// Number of local special-room activations this battle. It is reset by both config methods and
    /// sent to metrics in EndFight and on a main-mission win.
    /// </summary>
    private int specialRoomUsedCount;
    /// <summary>
    /// True for every online fight and optional offline; StartEvent picks between the HUD countdown
    /// and an immediate start.
    /// </summary>
    private bool useCountdown;
    /// <summary>
    /// Found once in Start. When present, it is told about the battle result outside the PvP flow
    /// site.
    /// </summary>
    private WorldMapAndNavigationController worldMapAndNavigationController;

	/// <summary>
	/// Looks up both PVPAI components, so player1 and player2 must carry one; otherwise later
	/// enable/disable calls dereference null.
	/// </summary>
	private void Awake() 
	{
		InstanceManager.CurrentSceneManager = this;

        aiPlayer1 = player1.GetComponent<PVPAI>();
        aiPlayer2 = player2.GetComponent<PVPAI>();
        state = EFightState.NONE;
	}

    /// <summary>
    /// Registers for the five events that OnCustomEvent handles; OnDestroy removes the same five,
    /// so a listener added here must also be removed there.
    /// </summary>
    private void Start()
    {
        SetWorldMapAndNavigationController(FindObjectOfType(typeof(WorldMapAndNavigationController)) as WorldMapAndNavigationController);
        EventManager.Instance.AddEventListener(EventManager.EventName.EndFight, this, false);
        EventManager.Instance.AddEventListener(EventManager.EventName.PopupPlunderClosed, this, false);
        EventManager.Instance.AddEventListener(EventManager.EventName.RoomActivated, this, false);
        EventManager.Instance.AddEventListener(EventManager.EventName.RoomButtonSelected, this, false);
        EventManager.Instance.AddEventListener(EventManager.EventName.RetreatFight, this, false);

        myUserData = InstanceManager.MyUserData;
    }

    /// <summary>
    /// Unsubscribes first, then stops the service through CloseFight and drops references so the
    /// destroyed scene keeps no ship, HUD or user data alive.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        // The event manager singleton may already be gone during scene teardown, so removal is
        // skipped rather than dereferencing null.
        if (EventManager.Instance != null)
        {
            EventManager.Instance.RemoveEventListener(EventManager.EventName.EndFight, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.PopupPlunderClosed, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.RoomActivated, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.RoomButtonSelected, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.RetreatFight, this);
        }

        // Resets the tutorial and stops and detaches the authorization service; it is a no-op on
        // the service if EndFight already closed it.
        CloseFight();

        shipCamera = null;
        player1 = null;
        player1_template = null;
        player2 = null;
        player2_template = null;
        aiPlayer1 = null;
        aiPlayer2 = null;
        tempObjectsRoot = null;
        hud = null;
        minimap = null;
        myUserData = null;

        // Drops the hint dictionary and current hint; LoadHints rebuilds them on the next
        // StartHints.
        UnloadHints();
    }

	/// <summary>
	/// Exposes the enum's ordinal for inspection, e.g. NONE is 0 and FIGHT is 4.
	/// </summary>
	public int debugView_state { get { return (int)state; } }

    #region OFFLINE
    /// <summary>
    /// Must run before StartOfflineFight. The service is created and started before the SetupPlayer
    /// calls, because SetupPlayer sends each ship's configuration to it. Each ship's owner comes
    /// from its own view model, so the local ship's model owner must equal RequestNetwork.i_uid for
    /// it to land in player1.
    /// </summary>
    public void ConfigOfflineBattle(GameObject _player1, GameObject _player2, bool _useCountdown, string hazard_sku)
    {
        // Clears the shared battle state inherited from SceneManager so nothing carries over from
        // a previous fight.
        battleState.Reset();
        useCountdown = _useCountdown;

        playersConnected = 0;

        sceneReady = false;
        sceneStarted = false;
        fightReady = false;

        // Waits here until both SetupPlayer calls below have raised playersConnected to 2.
        state = EFightState.WAIT_PLAYERS;

        // Here we create the authorization services /////
        authorizationService = new OfflineAuthorizationService();
        // The service reports back through this manager, so it needs the link before StartService.
        authorizationService.SetSceneManager(this);

        ((OfflineAuthorizationService)authorizationService).SetupHazard(hazard_sku);
        // hazard_sku is handed to the offline service before it starts, so the hazard is part of
        // the service from its first update.
        authorizationService.StartService();

	    // Offline, the local player acts by hand and player2 is AI-driven from the start.
	    aiPlayer1.enabled = false;
	    aiPlayer2.enabled = true;

        ShipView player1View = _player1.GetComponentInChildren<ShipView>();
        // SetupPlayer classifies by owner, not by argument order, so swapping the two GameObjects
        // would still put the local-uid ship in player1.
        SetupPlayer(_player1, player1View.model.owner);

        ShipView player2View = _player2.GetComponentInChildren<ShipView>();
        SetupPlayer(_player2, player2View.model.owner);

        // Reset here rather than in Clear, so it counts from the configured battle onward.
        specialRoomUsedCount = 0;
    }

    /// <summary>
    /// Loads the opponent AI profile for the given owner; call after ConfigOfflineBattle so
    /// aiPlayer2 has the ship it drives.
    /// </summary>
    public void SetupEnemyAI(string aiSku, long _owner)
    {
        this.aiPlayer2.LoadAI(aiSku, _owner);
    }

    /// <summary>
    /// Lets callers pause the opponent AI without touching tutorial timers.
    /// </summary>
    public void EnablePlayer2AI(bool _enable = true)
    {
        this.aiPlayer2.enabled = _enable;
    }
	
    /// <summary>
    /// Must follow ConfigOfflineBattle. It sets the tutorial (from the flow manager or from the
    /// argument), then starts hints, because StartHints only enables them when tutorialType is
    /// None. It dereferences hud unconditionally and sets sceneStarted, which lets WAIT_START
    /// report readiness.
    /// </summary>
    public void StartOfflineFight(bool _specialRoomUnlocked = true, bool _showExtraPlunder = true, bool _showExtraPlunderTutorial = false, bool _showRetreatBtn = true, ETutorialType _tutorialType = ETutorialType.None,
                                  bool _startFlowTutorial = false, Mission.EStep _missionStep = Mission.EStep.None) {
        // Only a locked special room needs action, since special rooms start enabled; the hud
        // check only gates this call, as player1 is read directly.
        if (hud != null && !_specialRoomUnlocked) {
            ShipControl player1Control = player1.GetComponent<ShipControl>();
            if (player1Control != null)
            {
                player1Control.EnableSpecialRoom(_specialRoomUnlocked);
            }
        }

        if (_startFlowTutorial)
        {
            // The first argument is true outside the PvP flow site; the flow manager uses it with
            // the mission step to pick a battle tutorial, or None.
            FlowManager.ETutorialType flowTutorialType = InstanceManager.FlowManager.GetBattleTutorialTypeToStart(InstanceManager.MyUserData.GetFlowSite() != UserData.EFlowSite.PVP, _missionStep, true);
            StartFlowManagerTutorial(flowTutorialType);
        }
        else
        {
            SetTutorialType(_tutorialType);
        }

        // Hints run only outside the PvP flow site; _specialRoomUnlocked also gates the
        // special-room and flare hints.
        if (InstanceManager.MyUserData.GetFlowSite() != UserData.EFlowSite.PVP)
        {
            StartHints(_specialRoomUnlocked);
        }

        hud.Setup(_showExtraPlunder, _showExtraPlunderTutorial, _showRetreatBtn);
        
        // Starting the timer at DEBUG_TIMER makes the next Update, with 10 >= 10, push debug info
        // at once instead of after 10 s.
        updateTimeDebug = DEBUG_TIMER;
        sceneStarted = true;

        // false marks a PvE battle for the daily counter; StartOnlineFight passes true.
        InstanceManager.MetricsManager.parameters.DailyBattles_inc(false);
        InstanceManager.MetricsManager.GameStageChanged(MetricsManager.EGameState.PvE_Battle);
    }

    /// <summary>
    /// Cancels a battle. For example if an error in the Prepare battle procedures should be done
    /// </summary>
    public void DismissBattle()
    {
        // Clears the HUD, camera, AI and temp objects without having fought.
        Clear();
    }
    #endregion

    #region ONLINE
    /// <summary>
    /// Registers only the local ship. The opponent arrives later through SetupOnlinePlayer, which
    /// the service or, when simulating, WaitToStartNet calls. WAIT_PLAYERS therefore holds until
    /// that second SetupPlayer.
    /// </summary>
    public void ConfigOnlineBattle(GameObject _player1)
    {
        battleState.Reset();

	    // Both AIs stay off until SetupOnlinePlayer learns whether the opponent is a bot.
	    aiPlayer1.enabled = false;
	    aiPlayer2.enabled = false;

        // Online fights always show the HUD countdown in StartEvent.
        useCountdown = true;

        playersConnected = 0;

        sceneReady = false;
        sceneStarted = false;
        fightReady = false;
        
        state = EFightState.WAIT_PLAYERS;

        // Here we create the authorization services /////
        if (!this.simulateOnline)
        {
            this.authorizationService = new RealTimeAuthorizationService();
        }
        else
        {
            // If we want to simulate online squences locally
            this.authorizationService = new OfflineAuthorizationService();
        }
        // Same ordering rule as offline: the service must exist before SetupPlayer communicates
        // the ship configuration.
        this.authorizationService.SetSceneManager(this);
        this.authorizationService.StartService();
        
        // Uses the local uid as owner so IsPlayer1 places this ship in player1.
        SetupPlayer(_player1, InstanceManager.RequestNetwork.i_uid);

        // Cleared before the network wait so counting starts with the fight.
        specialRoomUsedCount = 0;
        // Started by name so the coroutine runs on this MonoBehaviour and ends with it.
        StartCoroutine("WaitToStartNet");
    }
	
	/// <summary>
	/// Online counterpart of StartOfflineFight. Hints are not started on this path, and the HUD
	/// gets extra plunder and retreat enabled with no plunder tutorial.
	/// </summary>
	public void StartOnlineFight() 
	{
        updateTimeDebug = DEBUG_TIMER;
        sceneStarted = true;
        isBoss = false;

        // The false argument asks for the tutorial as if in the PvP site; None leaves tutorialType
        // at None through StartFlowManagerTutorial.
        FlowManager.ETutorialType flowTutorialType = InstanceManager.FlowManager.GetBattleTutorialTypeToStart(false, Mission.EStep.None, true);
        StartFlowManagerTutorial(flowTutorialType);
        
        hud.Setup(true, false, true);

        InstanceManager.MetricsManager.parameters.DailyBattles_inc(true);
        InstanceManager.MetricsManager.GameStageChanged(MetricsManager.EGameState.PvP_Battle);
	}
    #endregion

    /// <summary>
    /// Resetting the tutorial to None also finishes a started flow tutorial and resumes an
    /// interrupted one. The service is stopped and detached so it can no longer call back into this
    /// manager; the null check makes repeated calls harmless.
    /// </summary>
    private void CloseFight()
    {
        SetTutorialType(ETutorialType.None);

        if (authorizationService != null)
        {
            authorizationService.StopService();
            authorizationService.SetSceneManager(null);
            authorizationService = null;
        }
    }

    /// <summary>
    /// Resets per-battle UI, AI and flags. It leaves state and playersConnected alone, since the
    /// next config method sets those.
    /// </summary>
    public void Clear()
    {
        CloseFight();

        if (shipCamera != null)
        {
            shipCamera.Clear();
        }

        if (hud != null)
        {
            hud.Clear();
        }

        if (aiPlayer1 != null)
        {
            aiPlayer1.Clear();
        }        

        if (aiPlayer2 != null)
        {
            aiPlayer2.Clear();
        }

        if (tempObjectsRoot != null)
        {
            // Removes every spawned child but keeps the root for the next battle.
            NGUITools.DestroyAllChildren(tempObjectsRoot.transform, false);
        }

		// These flags let the next battle's EndFight, retreat and WAIT_START logic start fresh.
		endDone = false;
        endFightEvent = null;
		hasRetreated = false;
        sceneStarted = false;
    }

    #region Online methods
    /// <summary>
    /// Online-only setup step, run as a coroutine from ConfigOnlineBattle.
    /// </summary>
    private IEnumerator WaitToStartNet()
    {
        Log("WaitToStartNet");

        // Delay minimal to allow the server sends us , after we are connected, the START command
        // to avoid semaphore between do a RealTimeNetwork.Instance.pauseProcessing=true and the starting of the fight
        RealTimeNetwork.Instance.pauseProcessing = false;

        // Waits one frame before creating the simulated opponent.
        yield return null;
        if (this.simulateOnline == true)
        {
            // uid + 1 differs from the local uid, so SetupPlayer files this copy of the local
            // ship's data as player2, which completes the two players needed to leave
            // WAIT_PLAYERS.
            this.SetupOnlinePlayer(InstanceManager.RequestNetwork.i_uid + 1, player1_template.view.model.shipData, false, string.Empty);
        }

    }

	/// <summary>
	/// Seconds since the last debug push; compared against DEBUG_TIMER.
	/// </summary>
	private float updateTimeDebug = 0f;
    /// <summary>
    /// Gates the verbose Log calls in the event and activation handlers.
    /// </summary>
    private bool debug = false;

    /// <summary>
    /// When set, the online flow uses the offline service and WaitToStartNet builds a mirror
    /// opponent locally.
    /// </summary>
    private bool simulateOnline = false;
    /// <summary>
    /// Set by SetupOnlinePlayer. With a bot opponent, remote activations do not consume energy here
    /// and failed bot activations are refunded.
    /// </summary>
    private bool onlineIsBot = false;

    /// <summary>
    /// Per-frame order: tick the service, push debug data, handle keyboard cheats, advance the
    /// fight state, then the tutorial and the hints. Service results therefore land before the
    /// state checks of the same frame.
    /// </summary>
    private void Update()
    {
        if (this.authorizationService != null)
        {
            // The service receives frame time from here; it has no update loop of its own in this
            // scene.
            this.authorizationService.Update(Time.deltaTime);
        }

        // Every DEBUG_TIMER (10 s) of frame time, debug builds send the JSON from GetInfoPackage
        // to the debug console.
        updateTimeDebug += Time.deltaTime;
        if (updateTimeDebug >= DEBUG_TIMER)
        {
            updateTimeDebug = 0;
            if (Config.GetMode() == BuildSettings.EBuildMode.DEBUG)
            {
                DebugConsole.Instance.UpdatePvpData((int)SendType.PLAYER_INFO_UPDATE, this.GetInfoPackage());
            }
        }

        // Keyboard cheats are read only when config allows a keyboard. The else-if chain means at
        // most one key acts per frame.
        if (InstanceManager.Config.UseKeyboard() == true)
        {
            if (Input.GetKeyDown(KeyCode.G) == true && this.authorizationService != null)
            {
                // Tells the service player1 wins and zeroes player2's HP locally, so the FIGHT end
                // check also sees a dead ship.
                this.authorizationService.CheatWin(this.player1_template.model.owner);
                this.player2_template.model.currentHP = 0;
            }
            else if (Input.GetKeyDown(KeyCode.P) == true && this.authorizationService != null)
            {
                // Mirror of the G key, giving the win to player2.
                this.authorizationService.CheatWin(this.player2_template.model.owner);
                this.player1_template.model.currentHP = 0;
            }
            else if (Input.GetKeyDown(KeyCode.H) == true && this.hud != null)
            {
                // Shows the hazard feedback icon for a fixed hazard sku without starting a hazard.
                this.hud.ShowMainFeedbackIconForHazard("haz_sandstorm_lv_1");
            }
            else if (Input.GetKeyDown(KeyCode.E) == true && this.authorizationService != null)
            {
                // Asks the service to raise an error for the local uid.
                this.authorizationService.SendError((int)InstanceManager.RequestNetwork.i_uid);
            }
            else if (Input.GetKeyDown(KeyCode.A) == true)
            {
                // Finds player1's first room that is not special, not empty and still alive, and
                // deals damage equal to its HP.
                List<RoomModel> roomsModel = this.player1_template.model.rooms;
                if (roomsModel != null)
                {
                    int count = roomsModel.Count;
                    RoomModel roomFound = null;
                    // The loop stops as soon as roomFound stays non-null, so the first qualifying
                    // room in list order is picked.
                    for (int i = 0; i < count && roomFound == null; i++)
                    {
                        roomFound = roomsModel[i];
                        if (roomFound.roomData.IsSpecial() == true || roomFound.currentHP <= 0 || roomFound.roomData.IsEmpty()==true)
                        {
                            roomFound = null;
                        }
                    }

                    if (roomFound != null)
                    {
                        // WARNING: this changes the model locally, but does not imply changes for the views !!!
                        roomFound.Damage(roomFound.currentHP, null);
                    }
                }
            }
            else if (Input.GetKeyDown(KeyCode.S) == true)
            {
                // Opposite of the A key: finds player1's first destroyed, non-special, non-empty
                // room.
                List<RoomModel> roomsModel = this.player1_template.model.rooms;
                if (roomsModel != null)
                {
                    int count = roomsModel.Count;
                    RoomModel roomFound = null;
                    for (int i = 0; i < count && roomFound == null; i++)
                    {
                        roomFound = roomsModel[i];
                        // Here currentHP > 0 disqualifies, so only rooms at 0 HP or below qualify.
                        if (roomFound.roomData.IsSpecial() == true || roomFound.currentHP > 0 || roomFound.roomData.IsEmpty() == true)
                        {
                            roomFound = null;
                        }
                    }

                    if (roomFound != null)
                    {
                        // WARNING: this changes the model locally, but does not imply changes for the views !!!
                        roomFound.Repair(10, null);
                    }
                }
            }

            else if (Input.GetKeyDown(KeyCode.Y) == true)
            {
                // Toggles hint pausing; it has an effect only while hints are enabled, since both
                // calls check hintsAreEnabled.
                if (hintsArePaused == true)
                {
                    this.ResumeHints();
                }
                else
                {
                    this.PauseHints();
                }
            }
        }

        switch (this.state)
        {
            case EFightState.WAIT_PLAYERS:
                // Leaves only after two SetupPlayer calls, and only while sceneReady is still
                // false, so a finished handshake is not repeated.
                if (playersConnected >= 2 && sceneReady == false)
                {
                    state = EFightState.WAIT_START;
                }
                break;

            case EFightState.WAIT_START:
                // Reports readiness once, after the matching Start*Fight call has set
                // sceneStarted; StartEvent later moves the state on.
                if (this.sceneReady == false && sceneStarted)
                {
                    authorizationService.SceneReady();
                    sceneReady = true;
                }
                break;

            case EFightState.COUNTDOWN:
                // Counts down by frame time; the HUD shows the remaining value until it reaches
                // zero.
                countdown -= Time.deltaTime;
                if (countdown <= 0)
                {
                    // A new epic-battle tracker records both ships' HP at fight start, so its
                    // later percentages are relative to this moment.
                    state = EFightState.FIGHT;
                    this._epicBattleState = new EpicBattleConditionState();
                    this._epicBattleState.Init(this);
                    // ResumeAI undoes the PauseAI that StartEvent dispatched while the entrance
                    // played.
                    EventManager.Instance.DispatchEvent(EventManager.EventName.CountdownFinished);
                    EventManager.Instance.DispatchEvent(EventManager.EventName.ResumeAI);
                    if (hud != null)
                    {
                        hud.StopCountdown();
                    }
                    // Every tutorial's INIT constant is 0, so this moves whichever tutorial is
                    // still at its first step to step 1 when the countdown ends.
                    if (tutorialType!=ETutorialType.None && currentTutorialStep==TUTORIAL_ENERGY_AND_SHOOT_INIT)
                    {
                        AdvanceTutorialStep();
                    }
                }
                else
                {
                    if (hud != null)
                    {
                        hud.SetCountdown(countdown);
                    }
                }
                break;

            case EFightState.FIGHT:

				// Updates the epic-game-turn flag every FIGHT frame; the flag only ever turns on.
				this._epicBattleState.CheckConditions(this);

                if (endDone && endFightEvent!=null)
                {
                    // With reason 0 the dispatch waits until a ship has no HP or no live rooms, or
                    // until the 3 s delay runs out. For example, reason 0 with both ships alive
                    // schedules it about 3 s after EndFight, and a nonzero reason schedules it on
                    // the next frame. The dispatch itself happens one second later in
                    // DelayedEndFight.
                    endFightDelay-=Time.deltaTime;

                    // There is an exception for the close of pvp fight from server that is notified with state=END_BATTLE (that is 12) when philosopher server consolidates the pvp battles (winner data)
                    // So in that case we need dont needed to wait to the end fight animation and go to end of battle
                    if ( (this.endFightEvent.reason == 0 && (  player1_template.model.currentHP <= 0 || !player1_template.model.HasRoomsAlive() || 
                                                               player2_template.model.currentHP <=0 || !player2_template.model.HasRoomsAlive() || 
                                                               endFightDelay <=0))
                         || this.endFightEvent.reason != 0)
                    {
						// Outside the PvP site the world map learns the result: a win needs reason
						// 0 with the local uid as winner, and reason 2 counts as a retreat.
						if ( InstanceManager.MyUserData.GetFlowSite() != UserData.EFlowSite.PVP && worldMapAndNavigationController != null )
		                {
							bool win = endFightEvent.reason == 0 && endFightEvent.winner == InstanceManager.RequestNetwork.i_uid;
							bool retreated = endFightEvent.reason == 2;
							worldMapAndNavigationController.Battle_NotifyIsOver(win,retreated);
		                }

                        StartCoroutine(DelayedEndFight(endFightEvent));
                        // Nulling the event stops this branch from scheduling the dispatch again
                        // on later frames.
                        endFightEvent = null;
                    }
                }
                break;

            case EFightState.END:
                break;
                // No default by design
        }

		// Runs in every state, so tutorial timers and steps keep moving during the countdown too.
		TutorialUpdate();

        // Update hints
        this.UpdateHints();
    }

    /// <summary>
    /// Waits one second, then dispatches the stored event; the EndFight case of OnCustomEvent casts
    /// it to EndFight and plays the ending.
    /// </summary>
    private IEnumerator DelayedEndFight(CustomEvent _event)
    {
        // Give some time for the End Fight animation
        yield return new WaitForSeconds(1.0f);

        // Notify and exit.
        EventManager.Instance.DispatchEvent(_event);
        yield return null;
    }

    /// <summary>
    /// Resumes the fight by event, the same dispatch as ResumeFight.
    /// </summary>
    private void OnPresentBattleDone()
    {
        EventManager.Instance.DispatchEvent(EventManager.EventName.ResumeFight);
    }

    /// <summary>
    /// Handles the events registered in Start. RoomActivated and RoomButtonSelected first feed the
    /// hints and then advance the running tutorial's step machine.
    /// </summary>
    public override void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
    {
        if (debug)
        {
            Log("[PvPFightManager] OnCustomEvent() type: " + type.ToString()+"  event: "+ ev.ToString());
        }

        switch (type)
        {
            case EventManager.EventName.RetreatFight:
                // After EndFight has run, retreat requests are ignored, so a battle is not ended
                // twice.
                if (this.endDone == false)
                {
                    this.hasRetreated = true;
                    this.authorizationService.Retreat(InstanceManager.RequestNetwork.i_uid);
                }
                break;

            // Network failures are handled through NetFailure, not this event.
            case EventManager.EventName.RealTimeNetFailure:
                break;
            case EventManager.EventName.EndFight:
            {
                // Stops the FIGHT-branch work; PopupPlunderClosed later returns the state to NONE.
                state = EFightState.END;

                UserData myUserData = InstanceManager.MyUserData;
                // Copies the user's current ship data into player1's model before saving, so the
                // saved ship reflects user data rather than the battle copy.
                player1_template.model.shipData = myUserData.currentShip;
                player1_template.model.SaveShipData();
            
                // Assumes the event is an EndFight; an event of another type would make endEvent
                // null and the next line would throw.
                EndFight endEvent = ev as EndFight;
                // Victory music needs reason 0 and the local uid as winner; any other reason,
                // including retreat or the reason 3 from NetFailure, plays the defeat track.
                if (endEvent.reason == 0 && endEvent.winner == InstanceManager.RequestNetwork.i_uid)
                {
                    PlayVictoryMusic(this.isBoss);
                    // The tutorial funnel records wins only for jumps generated by the main
                    // mission.
                    if (Session.Instance.jumpEvent != null && Session.Instance.jumpEvent.WasGeneratedByMainMission() == true)
                    {
                        InstanceManager.MetricsManager.tutorialFunnel.Notify_WinBattle(this.specialRoomUsedCount);
                    }
                }
                else
                {
                    PlayDefeatMusic();
                }

                if ( InstanceManager.MyUserData.GetFlowSite() == UserData.EFlowSite.PVP )
                {
				    // In the PvP site, the PvP flow gets the winner and reason.
				    InstanceManager.PvPFlowManager.BattleIsOver( endEvent.winner , endEvent.reason );
                }

                // GetHud finds the HUD by scene search if the field is unset.
                GetHud().NotifyEndFight( endEvent );
                break;
            }
            case EventManager.EventName.PopupPlunderClosed:
                // Returns to NONE, which ends all per-frame state work until the next config.
                state = EFightState.NONE;
                break;
            case EventManager.EventName.RoomActivated:
            {
                // Only activations of rooms the local player owns drive hints, metrics and
                // tutorials.
                RoomActivated roomActivatedEvent = ev as RoomActivated;

                if (roomActivatedEvent.room != null && roomActivatedEvent.room.model.owner == InstanceManager.RequestNetwork.i_uid)
                {
                    if (roomActivatedEvent.target != null)
                    {
						// Activation with a target counts as the tutorial funnel's SelectTarget
						// step.
						InstanceManager.MetricsManager.tutorialFunnel.Notify ( TutorialFunnel.ESteps.SelectTarget, null, TutorialFunnel.EChapter.None );
                    }
					
                    // first of all notify hints represents almost all possible hints except first reminder tutorial (SelectSystem)
                    this.NotifyHintsRoomActivated(roomActivatedEvent.room.model);

                    // Feedback for special rooms (called here instead of RoomView.cs by design + special case for boss fights)
                    if (roomActivatedEvent.room.model.IsSpecial() == true)
                    {
                        // Special activations are counted for EndFight metrics, and the room
                        // definition supplies the feedback text.
                        this.specialRoomUsedCount ++;
                        ShowSpecialRoomTriggeredFeedback(roomActivatedEvent.room.model.roomData.definition);
                    }

                    // second of all notify tutorial that are based on player's actions
                    switch (tutorialType)
                    {
                        // An enemy room chosen as target is locked as tutorialTargetRoomModel,
                        // which TEACH_TARGET_LOCKED then watches for destruction.
                        case ETutorialType.EnergyAndShoot:
                            if (roomActivatedEvent.target != null)
                            {
                                RoomView roomSelected = roomActivatedEvent.target.GetComponent<RoomView>();
                                if (roomSelected!=null)
                                {
                                    if (currentTutorialStep == TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CLICK_ON_TARGET ||
                                        currentTutorialStep == TUTORIAL_ENERGY_AND_SHOOT_TEACH_TARGET_LOCKED)
                                    {
                                        SetTutorialTargetAtRoom(roomSelected.model);
                                        if (currentTutorialStep == TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CLICK_ON_TARGET)
                                        {
                                            SetTutorialStep(TUTORIAL_ENERGY_AND_SHOOT_TEACH_TARGET_LOCKED);
                                        }
                                    }
                                }
                            }
                            break;

                        // Activating on a target while the laser tutorial waits for one moves
                        // straight to its finish step.
                        case ETutorialType.Laser:
                            if (roomActivatedEvent.target != null )
                            {
                                if (currentTutorialStep == TUTORIAL_LASER_WAIT_FOR_CLICK_ON_TARGET )
                                {
                                    SetTutorialStep(TUTORIAL_LASER_FINISH);
                                }
                            }
                            break;

                        // Any activation before step 5 jumps there. For example, at step 2
                        // (WAIT_FOR_ENERGY) a normal shot moves to WAIT_FOR_SPECIAL_ROOM, which
                        // re-enables the special room. In PRESENT (6), only a special activation
                        // advances, to CONGRATS.
                        case ETutorialType.SpecialRoom:
                            if (currentTutorialStep < TUTORIAL_SPECIAL_ROOM_WAIT_FOR_SPECIAL_ROOM )
                            {
                                SetTutorialStep(TUTORIAL_SPECIAL_ROOM_WAIT_FOR_SPECIAL_ROOM);
                            }
                            else if (currentTutorialStep == TUTORIAL_SPECIAL_ROOM_PRESENT_SPECIAL_ROOM && roomActivatedEvent.room.model.IsSpecial() == true)
                            {
                                // CONGRATS watches this room and advances once it is no longer
                                // activated.
                                SetTutorialActivatedRoomModel(roomActivatedEvent.room.model);
                                SetTutorialStep(TUTORIAL_SPECIAL_ROOM_CONGRATS);
                            }
                            break;
						// Any special activation moves to WAIT_FOR_SHUFFLING.
						// TUTORIAL_ENERGY_AND_SHOOT_INIT + 1 is 1, the same value as
						// TUTORIAL_RANDOM_SPECIAL_ROOM_WAIT_FOR_SHOOTING, so a normal shot at step
						// 1 moves to WAIT_FOR_SPECIAL_ROOM.
						case ETutorialType.RandomSpecialRoom:
							if (roomActivatedEvent.room.model.IsSpecial () == true)
							{
								SetTutorialStep (TUTORIAL_RANDOM_SPECIAL_ROOM_WAIT_FOR_SHUFFLING);								
							} else if (currentTutorialStep == TUTORIAL_ENERGY_AND_SHOOT_INIT + 1)
							{
								SetTutorialStep (TUTORIAL_RANDOM_SPECIAL_ROOM_WAIT_FOR_SPECIAL_ROOM);
							}
							break;

                        case ETutorialType.SpecialStrike:
							// TUTORIAL_SPECIAL_STRIKE_INIT + 1 is the EXPLAIN step; a special
							// activation there finishes the tutorial.
							if (roomActivatedEvent.room.model.IsSpecial() == true && currentTutorialStep==TUTORIAL_SPECIAL_STRIKE_INIT+1)
							{
								SetTutorialStep(TUTORIAL_SPECIAL_STRIKE_FINISH);
							}
							break;

                        // In the shoot step, the first piercing-weapon activation plays the
                        // congratulation speech once, and targeting a room named "shield" moves on
                        // to waiting for the shields to fall.
                        case ETutorialType.Piercing:
                            if (currentTutorialStep == TUTORIAL_PIERCING_WAIT_FOR_SHOOT_WITH_PEARCING)
                            {
                                if (this.tutorialPiercingCongratsShown == false &&
                                    roomActivatedEvent.room != null && roomActivatedEvent.room.model != null && roomActivatedEvent.room.model != null &&
                                    roomActivatedEvent.room.model.roomData != null &&
                                    roomActivatedEvent.room.model.roomData.weapon != null &&
                                    roomActivatedEvent.room.model.roomData.weapon.piercing == true)
                                {
                                    this.tutorialPiercingCongratsShown = true;
                                    UISceneController.Instance.PlaySpeechBattleFeedbackTid ( "TID_TUTORIAL_PIERCING_3_DESC", TUTORIAL_SPEECH_TIME , null );
                                }

                                if (roomActivatedEvent.target != null)
                                {
                                    RoomView roomSelected = roomActivatedEvent.target.GetComponent<RoomView>();
                                    if (roomSelected != null && roomSelected.model.roomData.name == "shield")
                                    {
                                        SetTutorialStep( TUTORIAL_PIERCING_WAITING_FOR_SHIELD_DESTROYED );
                                    }
                                }
                            }
                            break;
                    }
                }
                break;
            }
            // A null room means the player deselected; hints and tutorials both treat that as
            // going back a step.
            case EventManager.EventName.RoomButtonSelected:
            {
                RoomButtonSelected roomSelectedEvent = ev as RoomButtonSelected;

                if ( roomSelectedEvent.room != null )
                {
                    // Any real selection counts as the tutorial funnel's SelectRoom step.
                    InstanceManager.MetricsManager.tutorialFunnel.Notify ( TutorialFunnel.ESteps.SelectRoom, null, TutorialFunnel.EChapter.None );
                    NotifyHintsRoomSelected(roomSelectedEvent.room.model);
                }
                else
                {
                    NotifyHintsRoomUnselected();
                }

                switch (tutorialType)
                {
                    // Deselecting while waiting for or locking a target goes back to step 3 (click
                    // a room). Selecting a room at step 3 moves to step 4 (click a target).
                    case ETutorialType.EnergyAndShoot:
                        if (roomSelectedEvent.room == null)
                        {
                            if (currentTutorialStep == TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CLICK_ON_TARGET ||
                                currentTutorialStep == TUTORIAL_ENERGY_AND_SHOOT_TEACH_TARGET_LOCKED)
                            {
                                SetTutorialStep(TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CLICK_ON_ROOM);
                            }
                        }
                        else
                        {
                            if (currentTutorialStep == TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CLICK_ON_ROOM)
                            {
                                SetTutorialStep(TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CLICK_ON_TARGET);
                            }
                        }

                        break;

                    // Deselecting at step 4 goes back to CHOOSE_ROOM so a room is picked again.
                    // Selecting any room before step 3 makes that room the tutorial room and waits
                    // for its energy, replacing the laser room the update picked.
                    case ETutorialType.Laser:
                        if (roomSelectedEvent.room == null)
                        {
                            if (currentTutorialStep == TUTORIAL_LASER_WAIT_FOR_CLICK_ON_TARGET)
                            {
                                SetTutorialStep(TUTORIAL_LASER_CHOOSE_ROOM);
                            }
                        }
                        else
                        {
                            if (currentTutorialStep < TUTORIAL_LASER_WAIT_FOR_CLICK_ON_ROOM)
                            {
                                tutorialTargetRoomModel = roomSelectedEvent.room.model;
                                SetTutorialStep(TUTORIAL_LASER_WAIT_FOR_ENERGY);
                            }
                            else if (currentTutorialStep == TUTORIAL_LASER_WAIT_FOR_CLICK_ON_ROOM)
                            {
                                SetTutorialStep(TUTORIAL_LASER_WAIT_FOR_CLICK_ON_TARGET);
                            }
                        }
                        break;

                    // Same transitions as the laser tutorial, using the special-room step
                    // constants.
                    case ETutorialType.SpecialRoom:
                        if (roomSelectedEvent.room == null)
                        {
                            if (currentTutorialStep == TUTORIAL_SPECIAL_ROOM_WAIT_FOR_CLICK_ON_TARGET)
                            {
                                SetTutorialStep(TUTORIAL_SPECIAL_ROOM_CHOOSE_ROOM);
                            }
                        }
                        else
                        {
                            if (currentTutorialStep < TUTORIAL_SPECIAL_ROOM_WAIT_FOR_CLICK_ON_ROOM)
                            {
                                tutorialTargetRoomModel = roomSelectedEvent.room.model;
                                SetTutorialStep(TUTORIAL_SPECIAL_ROOM_WAIT_FOR_ENERGY);
                            }
                            else if (currentTutorialStep == TUTORIAL_SPECIAL_ROOM_WAIT_FOR_CLICK_ON_ROOM)
                            {
                                SetTutorialStep(TUTORIAL_SPECIAL_ROOM_WAIT_FOR_CLICK_ON_TARGET);
                            }
                        }
                        break;

                    // Compares the room id under the arrow's HUD button with the selection (-1
                    // when deselected). For example, if the arrow points at the button for room 5,
                    // selecting room 5 at step 4 moves to step 5, and selecting anything else at
                    // step 5 goes back to 4.
                    case ETutorialType.Piercing:

                        if (this.hud!=null && this.tutorialRoomToPointToHudIndex > -1)
                        {
                            // Assumes the pointed button exists; the index is set only from a
                            // found button in TutorialPiercingUpdate.
                            int roomIndex = this.hud.GetRoomButtonByHudIndex(this.tutorialRoomToPointToHudIndex).room.roomId;
                            int selectedRoomIndex = roomSelectedEvent.room != null ? roomSelectedEvent.room.model.roomId : -1;
                            if (currentTutorialStep == TUTORIAL_PIERCING_WAIT_FOR_CLICK_ON_ROOM )
                            {
                                if (selectedRoomIndex == roomIndex)
                                {
                                    SetTutorialStep(TUTORIAL_PIERCING_WAIT_FOR_SHOOT_WITH_PEARCING);
                                }
                            }
                            else if (currentTutorialStep == TUTORIAL_PIERCING_WAIT_FOR_SHOOT_WITH_PEARCING )
                            {
                                if (selectedRoomIndex != roomIndex)
                                {
                                    SetTutorialStep(TUTORIAL_PIERCING_WAIT_FOR_CLICK_ON_ROOM);
                                }
                            }
                        }
                        break;

                    default:
                        // No default by design
                        break;
                }

                break;
            }
            default:
                break;
        }
    }

    /// <summary>
    /// Static so other screens can play the same ending music; boss fights use the shorter boss
    /// track.
    /// </summary>
    public static void PlayVictoryMusic(bool _isBoss)
    {
        if (_isBoss == true)
        {
            InstanceManager.AudioManager.MusicCrossFade("musics/SANDSTORM_VICTORIA_SHORT", 0.0f, false, false, null);
        }
        else
        {
            InstanceManager.AudioManager.MusicCrossFade("musics/SANDSTORM_VICTORIA_SHORT_V6", 0.0f, false, false, null);
        }
    }

    /// <summary>
    /// Static defeat track, shared like PlayVictoryMusic.
    /// </summary>
    public static void PlayDefeatMusic()
    {
        InstanceManager.AudioManager.MusicCrossFade("musics/SANDSTORM_DERROTA", 0.0f, false, false, null);
    }

    // Authoritative Acces
    public override void AuthActivateRoom(RoomView room)
    {
        if (debug)
        {
            Log("AuthActivateRoom " + room.model.roomId);
        }

        // Send message to authorization server
        if (this.authorizationService != null)
        {
            // Only sends the request. In this class, the room's Activate call is made from
            // ActivateSomething, so nothing moves on screen from this call alone.
            this.authorizationService.ActivateRoom(room.model.owner, room.model.roomId);
        }
    }

    /// <summary>
    /// Sends the same untargeted ActivateRoom request as AuthActivateRoom; the ship argument only
    /// appears in the debug log.
    /// </summary>
    public override void AuthActivateRoomOn(RoomView room, ShipView ship)
    {
        if (debug)
        {
            Log("AuthActivateRoomOn SHIP" + room.model.roomId + " " + ship.model.owner);
        }

        // Send message to authorization server
        if (this.authorizationService != null)
        {
            this.authorizationService.ActivateRoom(room.model.owner, room.model.roomId);
        }
    }

    public override void AuthActivateRoomOn(RoomView room, RoomView otherRoom)
    {
        if (debug)
        {
            Log("AuthActivateRoomOn " + room.model.roomId + " " + otherRoom.model.roomId);
        }

        // Send message to authorization server
        if (this.authorizationService != null)
        {
            // Sends both ends of the action as owner and room-id pairs; ActivateSomethingOn
            // resolves them back to views.
            this.authorizationService.ActivateRoomOn(room.model.owner, room.model.roomId, otherRoom.model.owner, otherRoom.model.roomId);
        }
    }

    public override void AuthActivateRoomOn(RoomView room, DroneView otherDrone)
    {
        if (debug)
        {
            Log("AuthActivateRoomOn Drone");
        }

        // Send message to authorization server
        if (this.authorizationService != null)
        {
            // The target is addressed by drone id in the same slot as a room id; GetGameObjectFrom
            // treats ids outside the room range as drones.
            this.authorizationService.ActivateRoomOn(room.model.owner, room.model.roomId, otherDrone.model.owner, otherDrone.model.droneId);
        }
    }

    public override void AuthDroneShoot(DroneModel drone)
    {
        if (debug)
        {
            Log("AuthDroneShoot");
        }

        if (this.authorizationService != null)
        {
            // A drone shot names the drone id as source, the enemy ship's owner, and -1 as the
            // target index.
            this.authorizationService.ActivateRoomOn(drone.owner, drone.droneId, GetEnemyShip(drone.owner).model.owner, -1);
        }
    }

    /// <summary>
    /// The local player is always player1; any other owner counts as player2.
    /// </summary>
    private bool IsPlayer1(long who)
    {
        bool isPlayer1 = (who == InstanceManager.RequestNetwork.i_uid);
        return isPlayer1;
    }

    /**
* It loads the ship and instantiates the prefab into the parent.
*/
    public UnityEngine.GameObject LoadPlayer(long who, SimpleJSON.JSONNode json)
    {
        // Parses the JSON into a new ShipData, then builds the ship through the ShipData overload.
        ShipData shipData = new ShipData();
        shipData.LoadData(json);

        return LoadPlayer(who, shipData);
    }

    /// <summary>
    /// Builds the prefab owned by who, names the root "Ship", and starts the ship view before
    /// returning, so callers get a live ship.
    /// </summary>
    public UnityEngine.GameObject LoadPlayer(long who, ShipData shipData)
    {
        UnityEngine.GameObject ship = shipData.CreatePrefab(who);
        ship.name = "Ship";

        ShipView shipView = ship.GetComponentInChildren<ShipView>();
        shipView.StartEvent();

        return ship;
    }

    /// <summary>
    /// Same as the JSON LoadPlayer but asynchronous; the view is started before the callback, and a
    /// null callback is allowed.
    /// </summary>
    public void LoadPlayerAsync(long who, SimpleJSON.JSONNode json, LoadCallback _callback)
    {
        ShipData shipData = new ShipData();
        shipData.LoadData(json);

        shipData.CreatePrefabAsync(who, (ship, coroutineid) => {
            ShipView shipView = ship.GetComponentInChildren<ShipView>();
            shipView.StartEvent();

            if (_callback != null)
                _callback(ship);
        });
    }

    /// <summary>
    /// Builds the opponent ship, registers it, notifies listeners, and sets up the AI. isBot both
    /// enables aiPlayer2 and changes the energy bookkeeping in ActivateSomething.
    /// </summary>
    public override void SetupOnlinePlayer(long who, ShipData shipData, bool isBot = false, string aiProfile="")
    {
        GameObject go = LoadPlayer(who, shipData);

        SetupPlayer(go, who);
        // We need to broadcast the creation of the "ship" because CombatHUD needs to listen so that we can spawn a BattleEvent which
        // receives the name of the ship in order to tie up coordinates to its armor once the transform position changes (scrolling)
        // This is somewhat ugly because the script knows something that way too much.
        if (onOnlinePlayerLoaded != null)
        {
            onOnlinePlayerLoaded(go);
        }

        this.aiPlayer2.enabled = isBot;
        this.onlineIsBot = isBot;
        if (isBot)
        {
            // Only a bot gets an AI profile; a human opponent's actions arrive through the
            // service.
            this.aiPlayer2.LoadAI(aiProfile, who);
        }
    }

    /// <summary>
    /// Expects the ship root's first child to carry a ShipView, and adds a ShipController there if
    /// missing. It sends the view's configuration to the authorization service, so a service must
    /// already exist. Each call raises playersConnected, so registering the same side twice also
    /// counts twice.
    /// </summary>
    public void SetupPlayer(UnityEngine.GameObject shipInstance, long owner)
    {
        // The controller and view live on the first child of the spawned root, not on the root
        // itself.
        UnityEngine.GameObject shipProfileRoot = shipInstance.transform.GetChild(0).gameObject;
        ShipController ctrl = shipProfileRoot.GetComponent<ShipController>();
        if (ctrl == null)
        {
            ctrl = shipProfileRoot.AddComponent<ShipController>();
        }

        ShipView view = shipProfileRoot.GetComponent<ShipView>();
        ctrl.SetShipInfo(view);
        // The configuration is keyed by the view model's owner, not the owner argument used below
        // to pick the side.
        this.authorizationService.ComunicateConfiguration(view.model.owner, view.model);

        // The local ship is also handed to player1's ShipControl so input acts on it.
        if ( IsPlayer1( owner ) == true )
        {
            ShipControl player1Control = player1.GetComponent<ShipControl>();
            player1Control.SetShip(shipProfileRoot);
            player1_template = ctrl;
            player1_template.SetOwner(owner);
            // GetHud fills the hud field if needed, which is why hud can be used directly inside
            // the check.
            if (this.GetHud() != null)
            {
                hud.playerBarsUpdater.SetShip (player1_template.model);
            }
        }
        else
        {
            player2_template = ctrl;
            player2_template.SetOwner(owner);
            if (this.GetHud() != null)
            {
                hud.enemyBarsUpdated.SetShip (player2_template.model);
            }
        }

        // Two registrations let WAIT_PLAYERS move to WAIT_START.
        playersConnected++;
    }
    #endregion

    /// <summary>
    /// Moves the battle into COUNTDOWN. With a HUD, it starts either a timed countdown or an
    /// immediate start animation, both ending in OnStartFightDone. With no HUD, countdown stays 0
    /// and the next frame enters FIGHT. AI is paused here and resumed when the countdown ends.
    /// </summary>
    public override void StartEvent()
    {
		if ( InstanceManager.MyUserData.GetFlowSite() == UserData.EFlowSite.PVP )
		{
			InstanceManager.PvPFlowManager.NotifyBattleStartedFromServer();
		}

        base.StartEvent();

        // Zeroed before the HUD check so that without a HUD or countdown the fight starts on the
        // next COUNTDOWN frame.
        countdown = 0;
        this.state = EFightState.COUNTDOWN;
        
        if (hud != null)
        {
            if (useCountdown)
            {
				// The countdown length comes from the rules setting, defaulting to 1 s.
				countdown = RulesManager.Instance.settings.GetAsFloat("inicialCountdown", 1); 
                hud.StartCountdown(countdown, OnStartFightDone);
            }
            else
            {
                hud.StartFight(OnStartFightDone);
            }
        }

        EventManager.Instance.DispatchEvent(EventManager.EventName.StartFight);
        EventManager.Instance.DispatchEvent(EventManager.EventName.PauseAI); // Pausem la IA pk estarem sincronitzant les animacions d'entrada amb el ship flying.

        // Records the battle start time for metrics.
        InstanceManager.MetricsManager.parameters.mBattleStartAt = InstanceManager.MetricsManager.parameters.getCurrentTimeMillis();
    }

    /// <summary>
    /// Tutorial updates that touch the HUD wait for this flag.
    /// </summary>
    private void OnStartFightDone()
    {
        fightReady = true;
    }

    /*
     * Authoritative Server
     * Broadcast activate command
     */
    public override void ActivateSomething(long who, int index, DeltaState _deltaState)
    {
        if (debug)
        {
            Log("ActivateSomething  who: " + who + " / index: " + index);
        }

        // Unknown ids resolve to player2, since GetShipById returns player2_template for any
        // non-player1 owner.
        ShipController attacker = GetShipById(who);
        // index is a room id, resolved to its slot's RoomView.
        RoomView room = attacker.view.GetSlotFromRoomId(index).roomView;

        // Energy for a remote human's activation is deducted here. Local activations and bot or
        // offline opponents are not charged in this method.
        if (who != InstanceManager.RequestNetwork.i_uid && !myUserData.playOffline && !this.onlineIsBot)
        {
            attacker.ConsumeEnergy(room);
        }
  
        // The delta state from the service carries the authoritative outcome that the room view
        // plays.
        room.Activate(_deltaState);
    }

    /// <summary>
    /// Indices from 0 to rooms.Count - 1 are room ids and everything else goes to the drone branch.
    /// For example, with 6 rooms, index 5 is a room and index 6 is looked up as a drone.
    /// </summary>
    public override void ActivateSomethingOn(long who, int index, long otherWho, int otherIndex, DeltaState _deltaState)
    {
        if (debug)
        {
            Log("ActivateSomethingOn  who: " + who + " index: " + index + " otherWho: " + otherWho + " otherIndex: " + otherIndex);
        }

        ShipController attacker = GetShipById(who);
        ShipController target = GetShipById(otherWho);

        if (index < attacker.model.rooms.Count && index >= 0)
        {
            if (debug)
            {
                Log("ActivateSomethingOn() - Source is a ROOM: " + attacker.model.rooms[index].roomData.itemSku);
            }

            // Source ROOM
            RoomView room = attacker.view.GetSlotFromRoomId(index).roomView;
            // The target is a room view or drone GameObject, or null when otherIndex matches
            // neither.
            GameObject targetSb = GetGameObjectFrom(target, otherIndex);

            if (who != InstanceManager.RequestNetwork.i_uid && !myUserData.playOffline && !this.onlineIsBot)
            {
                attacker.ConsumeEnergy(room);
            }
            room.ActivateOn(targetSb, _deltaState);
        }
        else
        {
            if (debug)
            {
                Log("ActivateSomethingOn() - Source is a DRONE");
            }

            // Source DRONE
            DroneView drone = attacker.GetDroneById(index);   // less costly algorithm
        }
    }

    /// <summary>
    /// Returns energy for a rejected room activation when the source is the local player, or an
    /// online bot. Drone sources get no refund.
    /// </summary>
    public override void ActivateSomethingOnError(long who, int what, long otherWho, int otherWhat, DeltaState _deltaState, ErrorCode error)
    {
        ShipController attacker = GetShipById(who);

        // Only in case of potential sources being ROOM
        if (what < attacker.model.rooms.Count && what >= 0)
        {
            // Source ROOM
            if (who == InstanceManager.RequestNetwork.i_uid || ( !myUserData.playOffline && this.onlineIsBot == true ) )
            {
                RoomView room = attacker.view.GetSlotFromRoomId(what).roomView;
                attacker.ReturnEnergy(room);
            }
        }
    }

    /// <summary>
    /// Plays the second phase of an action. The target may be missing (null ship or unknown index),
    /// in which case the room or drone receives a null target.
    /// </summary>
    public override void DelayedAction(long who, int what, long otherWho, int otherWhat, DeltaState _deltaState, GameMessage.Delayed.DelayedOrigin origin)
    {
        if (debug)
        {
            Log("Delayed Action origin: " + origin.ToString() + " who: " + who + " index: " + what + " otherWho: " + otherWho + " otherIndex: " + otherWhat);
            _deltaState.Dump();
        }

        ShipController attacker = GetShipById(who);
        ShipController target = GetShipById(otherWho);

        GameObject targetSb = null;
        if (target!=null)
        {
            targetSb = GetGameObjectFrom(target, otherWhat);
        }
        if (what < attacker.model.rooms.Count && what >= 0)
        {
            // Source ROOM
            RoomView room = attacker.view.GetSlotFromRoomId(what).roomView;
            // The room view applies the delayed effect with the delta state and the resolved
            // target.
            room.DelayedAction(origin, _deltaState, targetSb);
        }
        else
        {
            // Source DRONE
            DroneView drone = attacker.GetDroneById(what);   // less costly algorithm
            if (drone != null)
            {
               drone.DelayedAction ( origin , _deltaState , targetSb );
            }
        }
    }

    /// <summary>
    /// One event object is reused and overwritten for every hazard dispatch.
    /// </summary>
    private HazardEvent hazardEvent = new HazardEvent();
    /// <summary>
    /// Set by START. END and ACTIVITY report this definition, so they describe the most recently
    /// started hazard.
    /// </summary>
    private DefinitionNode lastStartedHazard;
    /// <summary>
    /// START and END dispatch only when a hazard definition has been found; ACTIVITY needs a
    /// non-null _deltaState despite its default.
    /// </summary>
    public override void HazardAction(string hazard_sku, HazardCommand command, DeltaState _deltaState = null)
    {
        switch(command)
        {
            case HazardCommand.START:
            case HazardCommand.END:
                if (command == HazardCommand.START)
                {
                    lastStartedHazard = DefinitionsManager.Instance.GetDefinitionFromCategory("hazards",hazard_sku);
                    // The HUD is dereferenced without a check when a hazard starts.
                    this.hud.ShowMainFeedbackIconForHazard(hazard_sku);
                }
                
                if (lastStartedHazard != null)
                {
                    this.hazardEvent.command = command;
                    this.hazardEvent.hazard = lastStartedHazard;
                    EventManager.Instance.DispatchEvent(this.hazardEvent);
                }

                break;
            case HazardCommand.ACTIVITY:
            {
                // Applies each room's HP change as slot damage. For example, a roomsHP entry of
                // -15 becomes SlotDamage(15), and +10 becomes SlotDamage(-10).
                foreach (KeyValuePair<long, UserDelta> keyValue in _deltaState.usersDelta)
                {
                    ShipController ship = GetShipById(keyValue.Key);
                    UserDelta delta = keyValue.Value;
                    foreach (KeyValuePair<int, int> roomUpdate in delta.roomsHP)
                    {
                        // Rooms without a slot in the view are skipped.
                        SlotView slot = ship.view.GetSlotFromRoomId(roomUpdate.Key);
                        if (slot != null)
                        {
                            int roomDelta = delta.roomsHP[roomUpdate.Key];
                            slot.SlotDamage(-roomDelta, 0f, 0f, 0);
                        }
                    }
                }
                this.hazardEvent.command = command;
                this.hazardEvent.hazard = lastStartedHazard;
                EventManager.Instance.DispatchEvent(this.hazardEvent);
                break;
            }
        }
    }

    /// <summary>
    /// Called by the service or by NetFailure with reason 3. It records the result for Update to
    /// dispatch, reports metrics, leagues, ads and daily missions, moves the tutorial to its end
    /// step, and stops the service through CloseFight. The PvP branches run only when the user's
    /// flow site is PVP.
    /// </summary>
    public override void EndFight(long winnerID, int reason, PvPPlayerInfo pvpUserInfo = null, PvPPlayerInfo pvpRivalInfo = null)
    {
		if (this._epicBattleState != null)
		{
			// Runs the close-win check on the final HP before the result is read.
			this._epicBattleState.Finish(this);
		}

        endDone = true;
        // Update's FIGHT branch consumes this event; endDone is what lets that branch look at it.
        endFightEvent = new EndFight();
        endFightEvent.reason = reason;
        endFightEvent.winner = winnerID;
        endFightEvent.pvpUserInfo = pvpUserInfo;
        endFightEvent.pvpRivalInfo = pvpRivalInfo;

        endFightDelay = 3.0f; // Waiting 3 secs before end the fight

        // Builds a comma-separated sku list of non-special rooms. For example, rooms laser,
        // special, shield give "laser,shield". player2 uses the same loop.
        string player1RoomSkus = string.Empty;
        foreach (RoomModel room in player1_template.model.rooms)
        {
            if (room.roomData.IsSpecial() == false)
            {
                if (player1RoomSkus.Length > 0)
                {
                    player1RoomSkus += ",";
                }
                player1RoomSkus += room.roomData.sku;
            }
        }

        string player2RoomSkus = string.Empty;
        foreach (RoomModel room in player2_template.model.rooms)
        {
            if (room.roomData.IsSpecial() == false)
            {
                if (player2RoomSkus.Length > 0)
                {
                    player2RoomSkus += ",";
                }
                player2RoomSkus += room.roomData.sku;
            }
        }

        // Both AIs stop acting once the result is known.
        if (aiPlayer1 != null && aiPlayer1.enabled == true)
        {
            aiPlayer1.enabled = false;
        }

        if (aiPlayer2 != null && aiPlayer2.enabled == true)
        {
            aiPlayer2.enabled = false;
        }

        bool isPvPEndFight = InstanceManager.MyUserData.GetFlowSite() == UserData.EFlowSite.PVP;
        // Any winner id other than the local uid counts as a loss, whatever the reason.
        bool winIcon = winnerID == InstanceManager.RequestNetwork.i_uid;
        InstanceManager.MetricsManager.BattleIsOver(isPvPEndFight,
                                                    winIcon,
                                                    player1RoomSkus,
                                                    player2RoomSkus,
                                                    InstanceManager.MyUserData.currentShip.sku);
        // PvP reports the ELO sent by the server (kept at 0 if none came); PvE reports the mission
        // score.
        int currentScore = 0;
        if (isPvPEndFight == true)
        {
            // Set the current elo
            if (pvpUserInfo != null)
            {
                currentScore = pvpUserInfo.currentELO;
                InstanceManager.MyUserData.elo = pvpUserInfo.currentELO;
            }

            // PvP battles drop the real-time connection here, so nothing else arrives after the
            // result.
            if (RealTimeNetwork.Instance.IsConnected() == true)
            {
                RealTimeNetwork.Instance.Disconnect();
            }
        }
        else
        {
            currentScore = InstanceManager.MyUserData.missionData.PlayerMissionScore;
        }
		InstanceManager.MetricsManager.BattleIsOverInfo(isPvPEndFight, winIcon,
						this.specialRoomUsedCount, currentScore );
        InstanceManager.MetricsManager.GameStageChanged(isPvPEndFight? MetricsManager.EGameState.PvP_Menu : MetricsManager.EGameState.PvE_Menu);

        // Pvp analytics
        if (isPvPEndFight == true)
        {
            // A win overrides an earlier retreat request for reporting.
            if(winIcon==true)
            {
                this.hasRetreated = false;
            }
            
            // Values are strings; concatenating bools gives "True" or "False".
            Dictionary<string, string> dataDictionary = new Dictionary<string, string>();
			dataDictionary ["win"] = "" + winIcon;
            dataDictionary["hasRetreated"] = "" + this.hasRetreated;
            dataDictionary["reason"] = "" + reason;
            // True only when the server supplied player info.
            dataDictionary["sentByServer"] = "" + (pvpUserInfo != null);

            InstanceManager.RequestNetwork.DebugAction("pvp_endFight", dataDictionary);

            if(this.hasRetreated==false)
            {
                // A retreated PvP battle does not count toward daily missions.
                InstanceManager.DailyMissionsController.Notify_PvPBattleDone(winIcon);
            }
        }

        // Pvp leagues
        if (isPvPEndFight == true )
        {
            if (winIcon == true)
            {
                // League win bonuses skip battles the PvP flow marks as fake; the ad event is
                // still recorded.
                if (InstanceManager.PvPFlowManager.IsFakePvP == false)
                {
                    InstanceManager.LeaguesManager.ApplyBonusWhenBattleWon ();
                }
                    
                InstanceManager.AdsManager.RegisterEvent ( AdsManager.AdEventReasons.PvPWin );
            }
            else
            {
                InstanceManager.AdsManager.RegisterEvent ( AdsManager.AdEventReasons.PvPLose );
            }

            InstanceManager.LeaguesManager.OnNewBattleFinished();
        }
        else if ( !winIcon ) // PvE case
        {
            // Only PvE defeats register an ad event; PvE wins do not.
            InstanceManager.AdsManager.RegisterEvent ( AdsManager.AdEventReasons.PvEDefeat );
        }

        // Tutorials
        this.CancelHints();

        // Finish tutorial at this moment, because we might have play more than once
        switch (tutorialType)
        {
            // Each tutorial is pushed to its final step so its end handlers run, before CloseFight
            // resets the type to None.
            case ETutorialType.EnergyAndShoot:
                this.SetTutorialStep( TUTORIAL_ENERGY_AND_SHOOT_CONGRATS );
                break;

            case ETutorialType.Laser:
                this.SetTutorialStep ( TUTORIAL_LASER_FINISH );
                break;

            case ETutorialType.SpecialRoom:
                this.SetTutorialStep ( TUTORIAL_SPECIAL_ROOM_FINISH );
                break;

            case ETutorialType.RandomSpecialRoom:
                this.SetTutorialStep(TUTORIAL_RANDOM_SPECIAL_ROOM_FINISH);
                break;

			case ETutorialType.SpecialStrike:
				this.SetTutorialStep(TUTORIAL_SPECIAL_STRIKE_FINISH);
				break;

            case ETutorialType.Piercing:
                // The guard keeps the piercing finish step from being exited and re-entered.
                if (currentTutorialStep != TUTORIAL_PIERCING_FINISH)
                {
                    this.SetTutorialStep(TUTORIAL_PIERCING_FINISH);
                }
                break;
        }

        // Stops and detaches the service, so late messages cannot reach this manager.
        this.CloseFight();
    }

    /// <summary>
    /// Lets other components tell whether a result has been recorded.
    /// </summary>
    public bool IsEndDone()
    {
        return endDone;
    }

    /// <summary>
    /// During FIGHT the battle ends as a loss to the opponent with reason 3. In any other state, HP
    /// is restored and the flow returns to the settlement.
    /// </summary>
    public override void NetFailure()
    {
        // If we are cut in the middle of the fight we count this battle as lose
        switch (this.state)
        {
            case EFightState.FIGHT:
                ShipController enemy = GetEnemyShip(InstanceManager.RequestNetwork.i_uid); // Get current opponent
                this.EndFight(enemy.model.owner, 3, null, null);
                break;
            default:
                InstanceManager.MyUserData.RestoreHpAfterPvP();
                InstanceManager.FlowManager.GoToCurrentSettlement();
                break;
        }
    }

    /// <summary>
    /// Resolves a target id on a ship: ids below rooms.Count are room ids, others are drone ids,
    /// and null is returned when neither matches.
    /// </summary>
    private GameObject GetGameObjectFrom(ShipController sb, int id)
    {
        if (id < sb.model.rooms.Count && id >= 0)
        {
            return sb.view.GetSlotFromRoomId(id).roomView.gameObject;
        }
        else
        {
            DroneView drone = sb.GetDroneById(id);            
            if (drone != null)
            {
                return drone.gameObject;
            }
        }

        return null;
    }

    /// <summary>
    /// Any id other than player1's owner returns player2.
    /// </summary>
    public ShipController GetMeShip(long me)
    {
        ShipController p = null;
        if (me == player1_template.model.owner)
        {
            p = player1_template;
        }
        else
        {
            p = player2_template;
        }
        return p;
    }

    /// <summary>
    /// Returns player2 for player1's owner and player1 for any other id.
    /// </summary>
    public override ShipController GetEnemyShip(long me)
    {
        ShipController p = null;
        if (me == player1_template.model.owner)
        {
            p = player2_template;
        }
        else
        {
            p = player1_template;
        }
        return p;
    }

    /// <summary>
    /// Owner id of the side opposite the local player.
    /// </summary>
    private long GetEnemyOwner()
    {
        ShipController enemy = GetEnemyShip(InstanceManager.RequestNetwork.i_uid);
        return enemy.GetOwner();
    }

    /// <summary>
    /// Picks a room id in [0, rooms.Count) of the ship opposite me, since the int overload of
    /// Random.Range excludes its upper bound. The chosen room may be destroyed or special.
    /// </summary>
    public override GameObject GetRandomTarget(long me)
    {
        ShipController sb = null;

        if (me == player1_template.model.owner)
        {
            sb = player2_template;
        }
        else
        {
            sb = player1_template;
        }

        List<RoomModel> tasks = sb.model.rooms;
        int random = UnityEngine.Random.Range(0, tasks.Count);
        Log(random + "");

        return sb.view.GetSlotFromRoomId(random).gameObject;
    }

    /// <summary>
    /// Any id that is not player1's owner maps to player2, including unknown ids.
    /// </summary>
    public override ShipController GetShipById(long id)
    {
        ShipController player = null;
        if (id == player1_template.model.owner)
        {
            player = player1_template;
        }
        else
        {
            player = player2_template;
        }

        return player;
    }

    /// <summary>
    /// Returns a JSON object keyed by owner id strings. player1's key comes from GetCurrentPlayerId
    /// and player2's from its model owner; each value is the parsed output of GetInfoFromShipModel.
    /// Missing templates are simply left out.
    /// </summary>
    public override string GetInfoPackage()
    {
        SimpleJSON.JSONNode root = new SimpleJSON.JSONClass();

        if (this.player1_template != null)
        {
            string shipModelSTR1 = this.GetInfoFromShipModel(this.player1_template.model);
            SimpleJSON.JSONNode shipModelJSON1 = SimpleJSON.JSON.Parse(shipModelSTR1);
            root[this.GetCurrentPlayerId().ToString ()] = shipModelJSON1;
        }

        if (this.player2_template != null)
        {
            string shipModelSTR2 = this.GetInfoFromShipModel(this.player2_template.model);
            SimpleJSON.JSONNode shipModelJSON2 = SimpleJSON.JSON.Parse(shipModelSTR2);
            root[this.player2_template.model.owner.ToString()] = shipModelJSON2;
        }

        return root.ToString();
    }
    
    /// <summary>
    /// Root under which transient battle objects are parented.
    /// </summary>
    public override GameObject GetTempObjectsRoot()
    {
        return tempObjectsRoot;
    }

    /// <summary>
    /// Shape:
    /// {"deployedAttackDrones":{droneId:{"droneDefinition":[{"droneHP":..}],"hp":..,"droneId":..}},"shield":..,"health":{"hp":..,"maxRoomsHp":{roomId:..},"roomsHp":{roomId:..}}}.
    /// Numbers are stored as strings.
    /// </summary>
    private string GetInfoFromShipModel(ShipModel shipModel)
    {
        SimpleJSON.JSONNode root = new SimpleJSON.JSONClass();

        SimpleJSON.JSONClass deployedAttackDronesSubNode = new SimpleJSON.JSONClass();
        SimpleJSON.JSONNode droneModelSubNode;
        SimpleJSON.JSONNode droneModelDetailSubNode;

        foreach (DroneModel droneModel in shipModel.drones)
        {
            droneModelSubNode = new SimpleJSON.JSONClass();
            droneModelDetailSubNode = new SimpleJSON.JSONClass();

            droneModelSubNode["droneHP"] = droneModel.droneData.droneHP.ToString();
            // Adding to a missing SimpleJSON key creates an array there, so droneDefinition
            // becomes a one-element array.
            droneModelDetailSubNode["droneDefinition"].Add(droneModelSubNode);
            droneModelDetailSubNode["hp"] = droneModel.currentHP.ToString();
            droneModelDetailSubNode["droneId"] = droneModel.droneId.ToString();

            deployedAttackDronesSubNode[droneModel.droneId.ToString()] = droneModelDetailSubNode;
        }

        root["deployedAttackDrones"] = deployedAttackDronesSubNode;

        root["shield"] = shipModel.currentShield.ToString();

        SimpleJSON.JSONNode slotsHPSubNode = new SimpleJSON.JSONClass();
        SimpleJSON.JSONNode slotsMaxHPSubNode = new SimpleJSON.JSONClass();
        SimpleJSON.JSONNode slotsCurrentHP = new SimpleJSON.JSONClass();

        slotsHPSubNode["hp"] = shipModel.currentHP.ToString();

        foreach (RoomModel room in shipModel.rooms)
        {
            slotsMaxHPSubNode[room.roomId.ToString()] = room.GetMaxHP().ToString();
            slotsCurrentHP[room.roomId.ToString()] = room.currentHP.ToString();
        }

        slotsHPSubNode["maxRoomsHp"] = slotsMaxHPSubNode;
        slotsHPSubNode["roomsHp"] = slotsCurrentHP;

        root.Add("health", slotsHPSubNode);
        
        return root.ToString();
    }

    /// <summary>
    /// Falls back to a scene search and caches the result in hud; a scene without ExternalViewUI
    /// returns null.
    /// </summary>
    public ExternalViewUI GetHud()
    {
        if (this.hud == null)
        {
            this.hud = FindObjectOfType(typeof(ExternalViewUI)) as ExternalViewUI;
        }
        return this.hud;
    }

    /// <summary>
    /// Also forwards the controller to the HUD when one is found.
    /// </summary>
    private void SetWorldMapAndNavigationController ( WorldMapAndNavigationController _value )
    {
        this.worldMapAndNavigationController = _value;

		ExternalViewUI eui = this.GetHud();
	    if (eui != null)
	    {
		    eui.SetWorldMapAndNavigationController (this.worldMapAndNavigationController);
	    }
    }

    /*
     * To resume the fight player have clicked on Retreat
    */
    public void ResumeFight()
    {
        // Dispatches ResumeFight so listeners resume after a retreat prompt.
        EventManager.Instance.DispatchEvent(EventManager.EventName.ResumeFight);
    }

	// #### TUTORIAL ####
	
    #region Constants    
	public enum ETutorialType
	{
		/// <summary>
		/// None turns off every tutorial dispatch; each other value selects one Enter/Exit/Update
		/// handler set and one step-constant group below. Step numbers of different tutorials
		/// overlap, so a step means something only together with tutorialType.
		/// </summary>
		None = 0,

		EnergyAndShoot,
		Laser,
        SpecialRoom,
        Piercing,
		RandomSpecialRoom,
		SpecialStrike,
	}

    #region Tutorial EnergyAndShoot Constants
      
        // Steps at the first turn
	    private const int TUTORIAL_ENERGY_AND_SHOOT_INIT = 0;
	    private const int TUTORIAL_ENERGY_AND_SHOOT_EXPLAIN_ENERGY = 1;
	    private const int TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_ENERGY = 2;

        // Steps that can be repeated
	    private const int TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CLICK_ON_ROOM = 3;
	    private const int TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CLICK_ON_TARGET = 4;
	    private const int TUTORIAL_ENERGY_AND_SHOOT_TEACH_TARGET_LOCKED = 5;

        // Last steps
	    private const int TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CONGRATS = 6;
	    private const int TUTORIAL_ENERGY_AND_SHOOT_CONGRATS = 7;

	    private const int TUTORIAL_ENERGY_AND_SHOOT_ROOM_TO_CLICK_INDEX = 0;  // Index of BAr/Button of the room the player have to be clicked
    #endregion

    #region Tutorial Laser Constants
        /// <summary>
        /// Laser flow: 0 → 1 on countdown end; 1 finds a live laser button; 2 waits for its energy;
        /// 3 and 4 point at the room and then at a target; 5 ends.
        /// </summary>
        private const int TUTORIAL_LASER_INIT = 0;
        private const int TUTORIAL_LASER_CHOOSE_ROOM = 1;
        private const int TUTORIAL_LASER_WAIT_FOR_ENERGY = 2;
        private const int TUTORIAL_LASER_WAIT_FOR_CLICK_ON_ROOM = 3;
        private const int TUTORIAL_LASER_WAIT_FOR_CLICK_ON_TARGET = 4;
        private const int TUTORIAL_LASER_FINISH = 5;
    #endregion

    #region Tutorial Special Room Constants
	    /// <summary>
	    /// Special-room flow runs 0–4 like the laser flow with the cheapest weapon. Then 5
	    /// re-enables the special room, 6 presents it, 7 waits for the activation to end, 8
	    /// explains loading, and 9 ends after that speech.
	    /// </summary>
	    private const int TUTORIAL_SPECIAL_ROOM_INIT = 0;    
	    private const int TUTORIAL_SPECIAL_ROOM_CHOOSE_ROOM = 1;    
	    private const int TUTORIAL_SPECIAL_ROOM_WAIT_FOR_ENERGY = 2;    
	    private const int TUTORIAL_SPECIAL_ROOM_WAIT_FOR_CLICK_ON_ROOM = 3;    
	    private const int TUTORIAL_SPECIAL_ROOM_WAIT_FOR_CLICK_ON_TARGET = 4;    
	    private const int TUTORIAL_SPECIAL_ROOM_WAIT_FOR_SPECIAL_ROOM = 5;    
	    private const int TUTORIAL_SPECIAL_ROOM_PRESENT_SPECIAL_ROOM = 6;    
	    private const int TUTORIAL_SPECIAL_ROOM_CONGRATS = 7;    
        private const int TUTORIAL_SPECIAL_ROOM_EXPLAIN_LOADING = 8;
        private const int TUTORIAL_SPECIAL_ROOM_FINISH = 9;
    #endregion

    #region Tutorial Piercing Constants
        /// <summary>
        /// Piercing flow: 0 → 1 on countdown end. Step 1 explains shields and, on speech end, goes
        /// to 2, which waits for an enemy shield. Steps 3–5 find and use a piercing weapon, 6 waits
        /// for every shield room to die, and then the laser tutorial takes over.
        /// </summary>
        private const int TUTORIAL_PIERCING_INIT = 0;

        private const int TUTORIAL_PIERCING_EXPLAIN_PIERCING = 1;
        private const int TUTORIAL_PIERCING_WAIT_FOR_ENEMY_SHIELD = 2;

        // The following states can be cycled 
        private const int TUTORIAL_PIERCING_WAIT_FOR_ROOM_READY = 3;
        private const int TUTORIAL_PIERCING_WAIT_FOR_CLICK_ON_ROOM = 4;
        private const int TUTORIAL_PIERCING_WAIT_FOR_SHOOT_WITH_PEARCING = 5;

        // Last step
        private const int TUTORIAL_PIERCING_WAITING_FOR_SHIELD_DESTROYED = 6;
        private const int TUTORIAL_PIERCING_FINISH = 7;
    #endregion

    #region Tutorial Random Special Room Constants
	    /// <summary>
	    /// Random-special flow: 0 → 1 on countdown end, a normal shot → 2, a ready special room →
	    /// 3, a special activation → 4, shuffle starts → 5, shuffle ends → 6, which persists and
	    /// clears the tutorial.
	    /// </summary>
	    private const int TUTORIAL_RANDOM_SPECIAL_ROOM_INIT = 0;	
        private const int TUTORIAL_RANDOM_SPECIAL_ROOM_WAIT_FOR_SHOOTING = 1;
	    private const int TUTORIAL_RANDOM_SPECIAL_ROOM_WAIT_FOR_SPECIAL_ROOM = 2;
	    private const int TUTORIAL_RANDOM_SPECIAL_ROOM_PRESENT_SPECIAL_ROOM = 3;
        private const int TUTORIAL_RANDOM_SPECIAL_ROOM_WAIT_FOR_SHUFFLING = 4;	    
	    private const int TUTORIAL_RANDOM_SPECIAL_PRESENT_SHUFFLING = 5;
        private const int TUTORIAL_RANDOM_SPECIAL_ROOM_FINISH = 6;
    #endregion

    #region Tutorial Special Strike Constants
        /// <summary>
        /// Special-strike flow starts mid-fight from TutorialUpdate at 1, and a special activation
        /// moves to 2, which persists and clears it.
        /// </summary>
        private const int TUTORIAL_SPECIAL_STRIKE_INIT = 0;
        private const int TUTORIAL_SPECIAL_STRIKE_EXPLAIN = 1;
        private const int TUTORIAL_SPECIAL_STRIKE_FINISH = 2;
    #endregion
    #endregion

	#region Variables for online tutorial
	/// <summary>
	/// Seconds left before TutorialUpdate turns the opponent AI off again; -1 means no timer.
	/// </summary>
	private float tutorialAITime = -1f;
	#endregion

	#region Variables for all tutorials
	/// <summary>
	/// One-shot timer that calls OnTutorialTimeDone when it crosses zero; -1 means idle.
	/// </summary>
	private float tutorialTime = -1f;
	#endregion

    #region Tutorial LaserTutorial Variables
	/// <summary>
	/// HUD button index of the room the arrow should point at, or -1 before one is picked.
	/// </summary>
	private int tutorialRoomToPointToHudIndex = -1;
    #endregion

	// TUTORIAL
	private ETutorialType tutorialType;
	/// <summary>
	/// Current step of tutorialType; -1 until SetTutorialType advances to step 0.
	/// </summary>
	private int currentTutorialStep;
	/// <summary>
	/// Step exited by the last SetTutorialStep; EnergyAndShoot uses it to choose the target speech.
	/// </summary>
	private int lastTutorialStep;
	/// <summary>
	/// Room whose activation completed the special-room tutorial; CONGRATS waits for it to
	/// deactivate.
	/// </summary>
	private RoomModel tutorialActivatedRoomModel;
	/// <summary>
	/// In EnergyAndShoot this is the locked enemy room, in Laser and SpecialRoom the player's own
	/// chosen room, and in Piercing the enemy shield room.
	/// </summary>
	private RoomModel tutorialTargetRoomModel;
	/// <summary>
	/// Delay before the current step's arrow appears; values at or below zero never fire.
	/// </summary>
	private float tutorialTimeToShowArrow;
	/// <summary>
	/// Set when the watched room dies; EnergyAndShoot uses it to choose a speech.
	/// </summary>
	private bool tutorialRoomDestroyed;
	/// <summary>
	/// Once set, TEACH_TARGET_LOCKED no longer re-enables the opponent AI.
	/// </summary>
	private bool tutorialAITimeExpired;
	/// <summary>
	/// One-shot flag: the next qualifying update shows the highlight and clears it.
	/// </summary>
	private bool tutorialNeedsToHighlight;
	/// <summary>
	/// Flow tutorial paused by StartFlowManagerTutorial, resumed when tutorialType returns to None.
	/// </summary>
	private FlowManager.ETutorialType flowTutorialTypeInterrupted;
    /// <summary>
    /// Flow tutorial begun for this battle, finished when tutorialType returns to None.
    /// </summary>
    private FlowManager.ETutorialType flowTutorialTypeStarted;
    /// <summary>
    /// Keeps the piercing congratulation speech to a single play per tutorial run.
    /// </summary>
    private bool tutorialPiercingCongratsShown = false;

    // Main feedback text
    private SSString mainFeedbackText;

    #region Tutorial methods
    /// <summary>
    /// Resets every per-tutorial field and advances from -1 to step 0, which enters the INIT step
    /// of the new type. Setting None closes the flow tutorial started here and resumes any
    /// interrupted one. It also pauses enabled hints while a tutorial runs and resumes them
    /// otherwise.
    /// </summary>
    private void SetTutorialType(ETutorialType _value)
    {
        tutorialType = _value;
        tutorialTimeToShowArrow = 0f;
        tutorialRoomDestroyed = false;
        tutorialTargetRoomModel = null;
        tutorialActivatedRoomModel = null;
        tutorialNeedsToHighlight = false;
        currentTutorialStep = -1;
        lastTutorialStep = -1;
        tutorialAITime = -1f;
        // From step -1 this calls the type's Exit handler with -1, which matches no case, then
        // enters step 0.
        AdvanceTutorialStep();

        if (tutorialType == ETutorialType.None)
        {
            FlowManager flowManager = InstanceManager.FlowManager;
            if (flowTutorialTypeStarted != FlowManager.ETutorialType.None)
            {
                if (flowManager != null)
                {
                    flowManager.FinishTutorial(flowTutorialTypeStarted);
                }
                flowTutorialTypeStarted = FlowManager.ETutorialType.None;
            }

            if (flowTutorialTypeInterrupted != FlowManager.ETutorialType.None)
            {
                if (flowManager != null)
                {
                    flowManager.ResumeTutorial(flowTutorialTypeInterrupted);
                }
                flowTutorialTypeInterrupted = FlowManager.ETutorialType.None;
            }
        }

        if (hintsAreEnabled == true)
        {
            if (tutorialType == ETutorialType.None)
            {
                this.ResumeHints();
            }
            else
            {
                this.PauseHints();
            }
        }
    }

    /// <summary>
    /// Enters the step numbered one above the current one.
    /// </summary>
    private void AdvanceTutorialStep()
    {
        SetTutorialStep(currentTutorialStep + 1);
    }

    /// <summary>
    /// Runs the current step's exit handler, records it in lastTutorialStep, then runs the new
    /// step's enter handler. With tutorialType None nothing changes. Some enter handlers call
    /// SetTutorialType(None) themselves, which resets the step to -1.
    /// </summary>
    private void SetTutorialStep(int _step)
    {
        if (tutorialType != ETutorialType.None)
        {
            switch (tutorialType)
            {
                case ETutorialType.EnergyAndShoot:
                    ExitTutorialEnergyAndShootStep(currentTutorialStep);
                    break;
                case ETutorialType.Laser:
                    ExitTutorialLaserStep(currentTutorialStep);
                    break;
                case ETutorialType.SpecialRoom:
                    ExitTutorialSpecialRoomStep(currentTutorialStep);
                    break;
                case ETutorialType.Piercing:
                    ExitTutorialPiercingStep(currentTutorialStep);
                    break;
                case ETutorialType.RandomSpecialRoom:
                    ExitTutorialRandomSpecialRoomStep(currentTutorialStep);
                    break;
                case ETutorialType.SpecialStrike:
                    ExitTutorialSpecialStrikeStep(currentTutorialStep);
                    break;
            }

            lastTutorialStep = currentTutorialStep;
            currentTutorialStep = _step;

            switch (tutorialType)
            {
                case ETutorialType.EnergyAndShoot:
                    EnterTutorialEnergyAndShootStep(currentTutorialStep);
                    break;
                case ETutorialType.Laser:
                    EnterTutorialLaserStep(currentTutorialStep);
                    break;
                case ETutorialType.SpecialRoom:
                    EnterTutorialSpecialRoomStep(currentTutorialStep);
                    break;
                case ETutorialType.Piercing:
                    EnterTutorialPiercingStep(currentTutorialStep);
                    break;
                case ETutorialType.RandomSpecialRoom:
                    EnterTutorialRandomSpecialRoomStep(currentTutorialStep);
                    break;
                case ETutorialType.SpecialStrike:
                    EnterTutorialSpecialStrikeStep(currentTutorialStep);
                    break;
            }
        }
    }

    /// <summary>
    /// Ticks the arrow, AI and tutorial timers and runs the type's update. When no tutorial is
    /// running during FIGHT, it also checks whether the flow manager wants the special-strike
    /// tutorial.
    /// </summary>
    private void TutorialUpdate()
    {
        if (tutorialTimeToShowArrow > 0f)
        {
            // For example, a value of 1 fires the step's arrow after about one second of frames,
            // then stays at or below zero until a step sets it again.
            tutorialTimeToShowArrow -= Time.deltaTime;
            if (tutorialTimeToShowArrow <= 0f)
            {
                OnTimeToShowArrowDone();
            }
        }

        switch (tutorialType)
        {
            case ETutorialType.EnergyAndShoot:
                TutorialEnergyAndShootUpdate();
                break;
            case ETutorialType.Laser:
                TutorialLaserUpdate();
                break;
            case ETutorialType.SpecialRoom:
                TutorialSpecialRoomUpdate();
                break;
            case ETutorialType.Piercing:
                TutorialPiercingUpdate();
                break;
            case ETutorialType.RandomSpecialRoom:
                TutorialRandomSpecialRoomUpdate();
                break;
            case ETutorialType.SpecialStrike:
                TutorialSpecialStrikeUpdate();
                break;
        }

        if (tutorialAITime > 0f)
        {
            tutorialAITime -= Time.deltaTime;
            if (tutorialAITime <= 0f)
            {
                // After the window ends, the AI is off and tutorialAITimeExpired keeps it from
                // being switched on again.
                aiPlayer2.enabled = false;
                tutorialAITime = -1f;
                tutorialAITimeExpired = true;
            }
        }

        if (tutorialTime > 0f)
        {
            tutorialTime -= Time.deltaTime;
            if (tutorialTime <= 0f)
            {
                OnTutorialTimeDone();
                tutorialTime = -1f;
            }
        }

        // The special strike tutorial starts in the middle of a battle
        if (tutorialType == ETutorialType.None && hud != null && state == EFightState.FIGHT)
        {
            RoomButtonSpecial specialButton = hud.GetRoomButtonSpecial();
            if (specialButton != null && specialButton.IsPlayingRandomAnimation() == false)
            {
                FlowManager.ETutorialType strikeTutorialType = FlowManager.ETutorialType.BattleSpecialStrike;
                if (specialButton.data.special.IsStrike() == true &&
                    InstanceManager.FlowManager.NeedsBattleTutorialTypeToStart(strikeTutorialType, InstanceManager.MyUserData.GetFlowSite() != UserData.EFlowSite.PVP, Mission.EStep.None, false) == true)
                {
                    StartFlowManagerTutorial(strikeTutorialType);
                    AdvanceTutorialStep();
                }
            }
        }
    }

    /// <summary>
    /// Remembers the requested flow tutorial and whichever one it interrupts, pauses the
    /// interrupted one, starts the new one and maps it to the local tutorial type. None just clears
    /// the local tutorial.
    /// </summary>
    private void StartFlowManagerTutorial(FlowManager.ETutorialType _flowTutorialType)
    {
        if (_flowTutorialType != FlowManager.ETutorialType.None)
        {
            FlowManager flowManager = InstanceManager.FlowManager;
            flowTutorialTypeStarted = _flowTutorialType;
            flowTutorialTypeInterrupted = flowManager.CurrentTutorialType;
            if (flowTutorialTypeInterrupted != FlowManager.ETutorialType.None)
            {
                flowManager.PauseTutorial();
            }

            flowManager.StartTutorial(_flowTutorialType);
            SetTutorialType(flowManager.FlowBattleTutorialTypeToPvPTutorialType(_flowTutorialType));
        }
        else
        {
            SetTutorialType(ETutorialType.None);
        }
    }

    private void SetTutorialTargetAtRoom(RoomModel _value)
    {
        tutorialTargetRoomModel = _value;
    }

    private void SetTutorialActivatedRoomModel(RoomModel _value)
    {
        tutorialActivatedRoomModel = _value;
    }

    /// <summary>
    /// Among HUD buttons of live weapon rooms, returns either the first index or the one with the
    /// lowest cost, with ties going to the earlier index. For example, costs [3,2,2] give index 1.
    /// It returns -1 when no such button exists.
    /// </summary>
    private int GetAnyRoomButtonSortedInHudIndex(bool _lowestEnergy)
    {
        int roomIndex = -1;
        List<RoomButton> roomButtons = hud.GetRoomButtonsSortedInHud();
        if (roomButtons != null && roomButtons.Count > 0)
        {
            int count = roomButtons.Count;
            for (int i = 0; i < count; i++)
            {
                if (roomButtons[i].room.roomData.weapon != null && roomButtons[i].room.currentHP > 0)
                {
                    if (_lowestEnergy == true)
                    {
                        if (roomIndex == -1 || roomButtons[i].room.roomData.cost < roomButtons[roomIndex].room.roomData.cost)
                        {
                            roomIndex = i;
                        }
                    }
                    else
                    {
                        roomIndex = i;
                        break;
                    }
                }
            }
        }

        return roomIndex;
    }

    /// <summary>
    /// Points the arrow at the first live enemy slot, optionally only one whose room has the given
    /// name. One slot fewer is scanned when the enemy has a special room.
    /// </summary>
    private void ShowTutorialArrowOnAnyTarget(string _roomName = null)
    {
        ShipController enemy = GetEnemyShip(InstanceManager.RequestNetwork.i_uid);
        int count = enemy.model.rooms.Count;
        if (enemy.model.HasSpecialRoom() == true)
        {
            count--;
        }

        for (int i = 0; i < count; i++)
        {
            ContextHUD contextHud = hud.GetSlotContextByHudIndex(-1, i);
            if (contextHud != null && contextHud.room.model.currentHP > 0)
            {
                if (_roomName == null || contextHud.room.model.roomData.name == _roomName)
                {
                    hud.ArrowToSlotContext(-1, i);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Only EnergyAndShoot, SpecialRoom and Piercing react to a speech ending.
    /// </summary>
    private void OnTutorialSpeechDone()
    {
        switch (tutorialType)
        {
            case ETutorialType.EnergyAndShoot:
                OnTutorialSpeechEnergyAndShootDone();
                break;
            case ETutorialType.SpecialRoom:
                OnTutorialSpeechSpecialRoomDone();
                break;
            case ETutorialType.Piercing:
                OnTutorialSpeechPiercingDone();
                break;
        }
    }

    /// <summary>
    /// Routes the expired arrow delay to the running tutorial's handler.
    /// </summary>
    private void OnTimeToShowArrowDone()
    {
        switch (tutorialType)
        {
            case ETutorialType.EnergyAndShoot:
                OnTimeToShowArrowEnergyAndShootDone();
                break;
            case ETutorialType.Laser:
                OnTimeToShowArrowLaserDone();
                break;
            case ETutorialType.SpecialRoom:
                OnTimeToShowArrowSpecialRoomDone();
                break;
            case ETutorialType.Piercing:
                OnTimeToShowArrowPiercingDone();
                break;
            case ETutorialType.RandomSpecialRoom:
                OnTimeToShowArrowRandomSpecialRoomDone();
                break;
            case ETutorialType.SpecialStrike:
                OnTimeToShowArrowSpecialStrikeDone();
                break;
        }
    }

    /// <summary>
    /// Routes the expired tutorialTime to the running tutorial's handler.
    /// </summary>
    private void OnTutorialTimeDone()
    {
        switch (tutorialType)
        {
            case ETutorialType.EnergyAndShoot:
                OnTutorialTimeEnergyAndShootDone();
                break;
            case ETutorialType.SpecialRoom:
                OnTutorialTimeSpecialRoomDone();
                break;
            case ETutorialType.RandomSpecialRoom:
                OnTutorialTimeRandomSpecialRoomDone();
                break;
            case ETutorialType.SpecialStrike:
                OnTutorialTimeSpecialStrikeDone();
                break;
        }
    }

    /// <summary>
    /// Passes along whether player1's special room is enabled, so the HUD can treat that button
    /// accordingly.
    /// </summary>
    private void TutorialSetAllRoomButtonsAreClickable(bool _value)
    {
        if (hud != null)
        {
            bool specialRoomEnabled = false;
            ShipControl player1Control = player1.GetComponent<ShipControl>();
            if (player1Control != null)
            {
                specialRoomEnabled = player1Control.IsSpecialRoomEnabled();
            }

            hud.SetAllRoomButtonsAreClickable(_value, specialRoomEnabled);
        }
    }
    #endregion

    #region Tutorial EnergyAndShoot methods
    /// <summary>
    /// Default arrow delay is 1 s for each step. INIT stops local mana and the AI, and EXPLAIN
    /// locks the UI for 2 s. WAIT_FOR_ENERGY resumes the fight, and the arrow timer then restarts
    /// mana. Steps 3–5 loop over room, target and kill. CONGRATS is reached from EndFight.
    /// </summary>
    private void EnterTutorialEnergyAndShootStep(int _step)
    {
        string tid;
        tutorialTimeToShowArrow = 1f;
        switch (_step)
        {
            case TUTORIAL_ENERGY_AND_SHOOT_INIT:
                // This is a static flag, so it stops mana loading for every ShipController until
                // the WAIT_FOR_ENERGY arrow callback sets it back.
                ShipController.loadManaPlayer = false;
                aiPlayer2.enabled = false;
                break;

            case TUTORIAL_ENERGY_AND_SHOOT_EXPLAIN_ENERGY:
                UISceneController.Instance.LockUI();
                UISceneController.Instance.PlaySpeechBattleFeedbackTid("TID_TUTORIAL_BATTLE_01", -1f, null);
                // After 2 s, OnTutorialTimeEnergyAndShootDone advances to WAIT_FOR_ENERGY; the
                // highlight flag waits for fightReady in the update.
                tutorialTime = 2f;
                tutorialNeedsToHighlight = true;
                break;

            case TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_ENERGY:
                // Undoes the PauseFight that the INIT update kept dispatching.
                EventManager.Instance.DispatchEvent(EventManager.EventName.ResumeFight);
                break;

            case TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CLICK_ON_ROOM:
                tutorialTimeToShowArrow = 0.1f;
                UISceneController.Instance.PlaySpeechBattleFeedbackTid("TID_TUTORIAL_BATTLE_02", -1f, null);
                break;

            case TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CLICK_ON_TARGET:
                // Returning here from TEACH_TARGET_LOCKED, after a kill, uses the follow-up
                // speech.
                tid = (lastTutorialStep == TUTORIAL_ENERGY_AND_SHOOT_TEACH_TARGET_LOCKED) ? "TID_TUTORIAL_BATTLE_05" : "TID_TUTORIAL_BATTLE_03";
                UISceneController.Instance.PlaySpeechBattleFeedbackTid(tid, -1f, null);
                break;

            case TUTORIAL_ENERGY_AND_SHOOT_TEACH_TARGET_LOCKED:
                tid = tutorialRoomDestroyed ? "TID_TUTORIAL_BATTLE_06" : "TID_TUTORIAL_BATTLE_04";
                UISceneController.Instance.PlaySpeechBattleFeedbackTid(tid, TUTORIAL_SPEECH_TIME, null);
                // Gives the opponent a 20 s window of activity, once per tutorial run.
                if (aiPlayer2.enabled == false && tutorialAITimeExpired == false)
                {
                    aiPlayer2.enabled = true;
                    tutorialAITime = 20f;
                }
                break;

            case TUTORIAL_ENERGY_AND_SHOOT_CONGRATS:
                if (hud != null)
                {
                    hud.HideArrow();
                }
                UISceneController.Instance.HideTutorialCurtain();
                // The speech callback acts only at INIT, so finishing this speech leaves the step
                // unchanged.
                UISceneController.Instance.PlaySpeechBattleFeedbackTid("TID_TUTORIAL_BATTLE_07", TUTORIAL_SPEECH_TIME, OnTutorialSpeechDone);
                break;
        }
    }

    /// <summary>
    /// Leaving WAIT_FOR_ENERGY undoes the lock, curtain and pulse from the earlier steps and logs
    /// the funnel step. Leaving a click step hides its arrow.
    /// </summary>
    private void ExitTutorialEnergyAndShootStep(int _step)
    {
        switch (_step)
        {
            case TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_ENERGY:
                UISceneController.Instance.UnlockUI();
                hud.playerBarsUpdater.StopEnergyPulse();
                UISceneController.Instance.HideTutorialCurtain();
                InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.WaitedForEnergy, null, TutorialFunnel.EChapter.None);
                break;

            case TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CLICK_ON_ROOM:
            case TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CLICK_ON_TARGET:
                if (hud != null)
                {
                    hud.HideArrow();
                }
                UISceneController.Instance.HideTutorialCurtain();
                UISceneController.Instance.SetPauseButtonEnabled(true);
                break;
        }
    }

    /// <summary>
    /// INIT keeps the fight paused once the scene is ready; the countdown end in Update advances
    /// it. WAIT_FOR_ENERGY waits for any ready weapon room, and TEACH_TARGET_LOCKED waits for the
    /// locked enemy room to die.
    /// </summary>
    private void TutorialEnergyAndShootUpdate()
    {
        switch (currentTutorialStep)
        {
            case TUTORIAL_ENERGY_AND_SHOOT_INIT:
                if (sceneReady == true)
                {
                    EventManager.Instance.DispatchEvent(EventManager.EventName.PauseFight);
                }
                break;

            case TUTORIAL_ENERGY_AND_SHOOT_EXPLAIN_ENERGY:
                // The highlight is shown once, after the HUD start animation ends and the energy
                // bar exists.
                if (fightReady && hud != null && hud.playerEnergyBar != null && tutorialNeedsToHighlight)
                {
                    tutorialNeedsToHighlight = false;
                    UISceneController.Instance.ShowTutorialCurtain();
                    UISceneController.Instance.SetPauseButtonEnabled(false);
                    hud.TutorialFocusEnergy(false, 1.5f);
                }
                break;

            case TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_ENERGY:
                // Any ready weapon room moves the tutorial on to pointing at a room button.
                if (player1_template.model.IsAnyRoomReady(RoomData.ERoomType.WEAPON) == true)
                {
                    SetTutorialStep(TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CLICK_ON_ROOM);
                }
                break;

            case TUTORIAL_ENERGY_AND_SHOOT_TEACH_TARGET_LOCKED:
                // When the locked room dies, the tutorial returns to targeting if the enemy still
                // has live rooms, and otherwise waits for EndFight to reach CONGRATS.
                if (tutorialTargetRoomModel != null && tutorialTargetRoomModel.currentHP <= 0)
                {
                    tutorialRoomDestroyed = true;
                    InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.KillTarget, null, TutorialFunnel.EChapter.None);

                    ShipController enemy = GetEnemyShip(InstanceManager.RequestNetwork.i_uid);
                    if (enemy.model.HasRoomsAlive() == true)
                    {
                        SetTutorialStep(TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CLICK_ON_TARGET);
                    }
                    else
                    {
                        SetTutorialStep(TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CONGRATS);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// The speech callback advances only from INIT.
    /// </summary>
    private void OnTutorialSpeechEnergyAndShootDone()
    {
        if (currentTutorialStep == TUTORIAL_ENERGY_AND_SHOOT_INIT)
        {
            AdvanceTutorialStep();
        }
    }

    private void OnTimeToShowArrowEnergyAndShootDone()
    {
        switch (currentTutorialStep)
        {
            case TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_ENERGY:
                // Re-enables the static mana loading stopped at INIT and pulses the energy bar.
                ShipController.loadManaPlayer = true;
                hud.playerBarsUpdater.StartEnergyPulse();
                break;

            case TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CLICK_ON_ROOM:
                // Points at the first HUD room button.
                hud.ArrowToRoomButton(TUTORIAL_ENERGY_AND_SHOOT_ROOM_TO_CLICK_INDEX);
                break;

            case TUTORIAL_ENERGY_AND_SHOOT_WAIT_FOR_CLICK_ON_TARGET:
                ShowTutorialArrowOnAnyTarget(null);
                break;
        }
    }

    /// <summary>
    /// The 2 s explain timer moves the tutorial on to WAIT_FOR_ENERGY.
    /// </summary>
    private void OnTutorialTimeEnergyAndShootDone()
    {
        if (currentTutorialStep == TUTORIAL_ENERGY_AND_SHOOT_EXPLAIN_ENERGY)
        {
            AdvanceTutorialStep();
        }
    }
    #endregion

    #region Tutorial Laser methods
    /// <summary>
    /// Step 0 has no update, so the countdown end in Update advances it; the click steps show their
    /// arrow after 0.1 s.
    /// </summary>
    private void EnterTutorialLaserStep(int _step)
    {
        tutorialTimeToShowArrow = 1f;
        switch (_step)
        {
            case TUTORIAL_LASER_INIT:
                tutorialRoomToPointToHudIndex = -1;
                break;

            case TUTORIAL_LASER_WAIT_FOR_CLICK_ON_ROOM:
            case TUTORIAL_LASER_WAIT_FOR_CLICK_ON_TARGET:
                tutorialTimeToShowArrow = 0.1f;
                break;
        }
    }

    /// <summary>
    /// Leaving a click step removes its arrow.
    /// </summary>
    private void ExitTutorialLaserStep(int _step)
    {
        switch (_step)
        {
            case TUTORIAL_LASER_WAIT_FOR_CLICK_ON_ROOM:
            case TUTORIAL_LASER_WAIT_FOR_CLICK_ON_TARGET:
                if (hud != null)
                {
                    hud.HideArrow();
                }
                break;
        }
    }

    /// <summary>
    /// CHOOSE_ROOM takes the first live button named "laser", or finishes if none exists.
    /// WAIT_FOR_ENERGY re-chooses if that room dies, and once it is ready goes to the target step
    /// or the room step depending on whether its button is selected. A death during the room step
    /// finishes the tutorial.
    /// </summary>
    private void TutorialLaserUpdate()
    {
        switch (currentTutorialStep)
        {
            case TUTORIAL_LASER_CHOOSE_ROOM:
                if (fightReady == true)
                {
                    List<RoomButton> roomButtons = hud.GetRoomButtonsSortedInHud();
                    if (roomButtons != null && roomButtons.Count > 0)
                    {
                        string laserRoomName = "laser";
                        int count = roomButtons.Count;
                        int i = 0;
                        for (; i < count; i++)
                        {
                            if (roomButtons[i].room.roomData.weapon != null && roomButtons[i].room.roomData.name == laserRoomName && roomButtons[i].room.currentHP > 0)
                            {
                                break;
                            }
                        }

                        // i reaching count means no live laser room, so the tutorial ends instead
                        // of waiting.
                        if (i < count)
                        {
                            tutorialRoomToPointToHudIndex = i;
                            SetTutorialTargetAtRoom(roomButtons[i].room);
                            SetTutorialStep(TUTORIAL_LASER_WAIT_FOR_ENERGY);
                        }
                        else
                        {
                            SetTutorialStep(TUTORIAL_LASER_FINISH);
                        }
                    }
                }
                break;

            case TUTORIAL_LASER_WAIT_FOR_ENERGY:
                if (tutorialTargetRoomModel != null)
                {
                    if (tutorialTargetRoomModel.currentHP <= 0)
                    {
                        SetTutorialStep(TUTORIAL_LASER_CHOOSE_ROOM);
                    }
                    else if (player1_template.model.IsRoomReady(tutorialTargetRoomModel) == true)
                    {
                        // A missing button sends the tutorial back to choosing a room.
                        RoomButton roomButton = hud.RoomModelToRoomButton(tutorialTargetRoomModel);
                        if (roomButton == null)
                        {
                            SetTutorialStep(TUTORIAL_LASER_CHOOSE_ROOM);
                        }
                        else if (roomButton.Selected == true)
                        {
                            SetTutorialStep(TUTORIAL_LASER_WAIT_FOR_CLICK_ON_TARGET);
                        }
                        else
                        {
                            SetTutorialStep(TUTORIAL_LASER_WAIT_FOR_CLICK_ON_ROOM);
                        }
                    }
                }
                break;

            case TUTORIAL_LASER_WAIT_FOR_CLICK_ON_ROOM:
                if (tutorialTargetRoomModel != null && tutorialTargetRoomModel.currentHP <= 0)
                {
                    tutorialRoomDestroyed = true;
                    SetTutorialStep(TUTORIAL_LASER_FINISH);
                }
                break;
        }
    }

    /// <summary>
    /// The room arrow uses the index found in CHOOSE_ROOM; the target arrow uses any live enemy
    /// slot.
    /// </summary>
    private void OnTimeToShowArrowLaserDone()
    {
        switch (currentTutorialStep)
        {
            case TUTORIAL_LASER_WAIT_FOR_CLICK_ON_ROOM:
                hud.ArrowToRoomButton(tutorialRoomToPointToHudIndex);
                break;

            case TUTORIAL_LASER_WAIT_FOR_CLICK_ON_TARGET:
                ShowTutorialArrowOnAnyTarget(null);
                break;
        }
    }
    #endregion

    #region Tutorial SpecialRoom methods
    /// <summary>
    /// INIT locks the special room until WAIT_FOR_SPECIAL_ROOM unlocks it; PRESENT, CONGRATS and
    /// EXPLAIN_LOADING each play their speech.
    /// </summary>
    private void EnterTutorialSpecialRoomStep(int _step)
    {
        ShipControl player1Control = player1.GetComponent<ShipControl>();
        switch (_step)
        {
            case TUTORIAL_SPECIAL_ROOM_INIT:
                if (hud != null)
                {
                    if (player1Control != null)
                    {
                        player1Control.EnableSpecialRoom(false);
                    }
                    tutorialRoomToPointToHudIndex = -1;
                }
                break;

            case TUTORIAL_SPECIAL_ROOM_WAIT_FOR_CLICK_ON_ROOM:
            case TUTORIAL_SPECIAL_ROOM_WAIT_FOR_CLICK_ON_TARGET:
                tutorialTimeToShowArrow = 0.1f;
                break;

            case TUTORIAL_SPECIAL_ROOM_WAIT_FOR_SPECIAL_ROOM:
                InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.SpecialRoomAppears, null, TutorialFunnel.EChapter.None);
                if (hud != null && player1Control != null)
                {
                    player1Control.EnableSpecialRoom(true);
                }
                break;

            case TUTORIAL_SPECIAL_ROOM_PRESENT_SPECIAL_ROOM:
                UISceneController.Instance.PlaySpeechBattleFeedbackTid(HINT_SPECIAL_ROOM_FEEDBACK_TID, -1f, null);
                break;

            case TUTORIAL_SPECIAL_ROOM_CONGRATS:
                UISceneController.Instance.PlaySpeechBattleFeedbackTid("TID_TUTORIAL_SPECIAL_02", -1f, null);
                break;

            case TUTORIAL_SPECIAL_ROOM_EXPLAIN_LOADING:
                UISceneController.Instance.PlaySpeechBattleFeedbackTid("TID_TUTORIAL_SPECIAL_03", TUTORIAL_SPEECH_TIME, null);
                break;

            case TUTORIAL_SPECIAL_ROOM_FINISH:
                Log("Special room tutorial finished");
                break;
        }

        // Runs after the switch, so every step here, including the two click steps set to 0.1
        // above, ends with a one-second arrow delay.
        tutorialTimeToShowArrow = 1f;
    }

    /// <summary>
    /// Leaving a click step hides the arrow; leaving a speech step closes the speech.
    /// </summary>
    private void ExitTutorialSpecialRoomStep(int _step)
    {
        switch (_step)
        {
            case TUTORIAL_SPECIAL_ROOM_WAIT_FOR_CLICK_ON_ROOM:
            case TUTORIAL_SPECIAL_ROOM_WAIT_FOR_CLICK_ON_TARGET:
                if (hud != null)
                {
                    hud.HideArrow();
                }
                break;

            case TUTORIAL_SPECIAL_ROOM_PRESENT_SPECIAL_ROOM:
            case TUTORIAL_SPECIAL_ROOM_CONGRATS:
            case TUTORIAL_SPECIAL_ROOM_EXPLAIN_LOADING:
                UISceneController.Instance.ExitSpeechBattleFeedback();
                break;
        }
    }

    /// <summary>
    /// Same room and energy loop as the laser tutorial, but it starts from the cheapest live
    /// weapon, and a death during the room step restarts the choice instead of finishing. Later
    /// steps wait for the special room in slot 0 to be ready and then for its activation to end.
    /// </summary>
    private void TutorialSpecialRoomUpdate()
    {
        switch (currentTutorialStep)
        {
            case TUTORIAL_SPECIAL_ROOM_CHOOSE_ROOM:
                if (fightReady == true)
                {
                    int roomIndex = GetAnyRoomButtonSortedInHudIndex(true);
                    List<RoomButton> roomButtons = hud.GetRoomButtonsSortedInHud();
                    if (roomButtons != null && roomIndex > -1)
                    {
                        tutorialRoomToPointToHudIndex = roomIndex;
                        SetTutorialTargetAtRoom(roomButtons[tutorialRoomToPointToHudIndex].room);
                        SetTutorialStep(TUTORIAL_SPECIAL_ROOM_WAIT_FOR_ENERGY);
                    }
                    else
                    {
                        SetTutorialStep(TUTORIAL_SPECIAL_ROOM_FINISH);
                    }
                }
                break;

            case TUTORIAL_SPECIAL_ROOM_WAIT_FOR_ENERGY:
                if (tutorialTargetRoomModel != null)
                {
                    if (tutorialTargetRoomModel.currentHP <= 0)
                    {
                        SetTutorialStep(TUTORIAL_SPECIAL_ROOM_CHOOSE_ROOM);
                    }
                    else if (player1_template.model.IsRoomReady(tutorialTargetRoomModel) == true)
                    {
                        RoomButton roomButton = hud.RoomModelToRoomButton(tutorialTargetRoomModel);
                        if (roomButton == null)
                        {
                            SetTutorialStep(TUTORIAL_SPECIAL_ROOM_CHOOSE_ROOM);
                        }
                        else if (roomButton.Selected == true)
                        {
                            SetTutorialStep(TUTORIAL_SPECIAL_ROOM_WAIT_FOR_CLICK_ON_TARGET);
                        }
                        else
                        {
                            SetTutorialStep(TUTORIAL_SPECIAL_ROOM_WAIT_FOR_CLICK_ON_ROOM);
                        }
                    }
                }
                break;

            case TUTORIAL_SPECIAL_ROOM_WAIT_FOR_CLICK_ON_ROOM:
                if (tutorialTargetRoomModel != null && tutorialTargetRoomModel.currentHP <= 0)
                {
                    tutorialRoomDestroyed = true;
                    SetTutorialStep(TUTORIAL_SPECIAL_ROOM_CHOOSE_ROOM);
                }
                break;

            case TUTORIAL_SPECIAL_ROOM_WAIT_FOR_SPECIAL_ROOM:
                // Only rooms[0] is checked, so the special room must be first in player1's room
                // list.
                if (player1_template.model.rooms != null && player1_template.model.rooms.Count > 0 &&
                    player1_template.model.rooms[0].IsSpecial() == true && player1_template.model.rooms[0].IsReady() == true)
                {
                    SetTutorialStep(TUTORIAL_SPECIAL_ROOM_PRESENT_SPECIAL_ROOM);
                }
                break;

            case TUTORIAL_SPECIAL_ROOM_CONGRATS:
                // Set by the RoomActivated handler right before it enters CONGRATS.
                if (tutorialActivatedRoomModel.IsActivated() == false)
                {
                    SetTutorialStep(TUTORIAL_SPECIAL_ROOM_EXPLAIN_LOADING);
                }
                break;
        }
    }

    /// <summary>
    /// The loading speech's end finishes the tutorial.
    /// </summary>
    private void OnTutorialSpeechSpecialRoomDone()
    {
        if (currentTutorialStep == TUTORIAL_SPECIAL_ROOM_EXPLAIN_LOADING)
        {
            SetTutorialStep(TUTORIAL_SPECIAL_ROOM_FINISH);
        }
    }

    /// <summary>
    /// PRESENT_SPECIAL_ROOM points at the special room button instead of a numbered one.
    /// </summary>
    private void OnTimeToShowArrowSpecialRoomDone()
    {
        switch (currentTutorialStep)
        {
            case TUTORIAL_SPECIAL_ROOM_WAIT_FOR_CLICK_ON_ROOM:
                hud.ArrowToRoomButton(tutorialRoomToPointToHudIndex);
                break;

            case TUTORIAL_SPECIAL_ROOM_WAIT_FOR_CLICK_ON_TARGET:
                ShowTutorialArrowOnAnyTarget(null);
                break;

            case TUTORIAL_SPECIAL_ROOM_PRESENT_SPECIAL_ROOM:
                hud.ShowArrowOnSpecialRoom();
                break;
        }
    }

    private void OnTutorialTimeSpecialRoomDone()
    {
    }
    #endregion

    #region Tutorial Piercing methods
    /// <summary>
    /// Arrow delay defaults to 0 (no arrow); only the click and shoot steps set 1 s. INIT silences
    /// the AI and locks the special room. EXPLAIN curtains the screen and picks the enemy's first
    /// non-special room with a shield value above -1, or null, as the target.
    /// </summary>
    private void EnterTutorialPiercingStep(int _step)
    {
        UISceneController uiSceneController = UISceneController.Instance;
        tutorialTimeToShowArrow = 0f;
        switch (_step)
        {
            case TUTORIAL_PIERCING_INIT:
                tutorialPiercingCongratsShown = false;
                aiPlayer2.enabled = false;
                ShipControl player1Control = player1.GetComponent<ShipControl>();
                if (player1Control != null)
                {
                    player1Control.EnableSpecialRoom(false);
                }
                break;

            case TUTORIAL_PIERCING_EXPLAIN_PIERCING:
                uiSceneController.PlaySpeechBattleFeedbackTid("TID_TUTORIAL_PIERCING_1_DESC", TUTORIAL_SPEECH_TIME, OnTutorialSpeechDone);
                uiSceneController.ShowTutorialCurtain();
                uiSceneController.SetPauseButtonEnabled(false);
                uiSceneController.LockUI();
                tutorialNeedsToHighlight = true;

                // Looks for the enemy shield room
                ShipController enemy = GetEnemyShip(InstanceManager.RequestNetwork.i_uid);
                int count = enemy.model.rooms.Count;
                RoomModel shieldRoom = null;
                for (int i = 0; i < count; i++)
                {
                    shieldRoom = enemy.model.rooms[i];
                    // shield > -1 marks a support room that provides shields; the loop leaves
                    // shieldRoom null when none qualifies.
                    if (shieldRoom.IsSpecial() == false && shieldRoom.roomData.support != null && shieldRoom.roomData.support.shield > -1)
                    {
                        break;
                    }
                    shieldRoom = null;
                }
                SetTutorialTargetAtRoom(shieldRoom);
                break;

            case TUTORIAL_PIERCING_WAIT_FOR_ROOM_READY:
                tutorialRoomToPointToHudIndex = -1;
                break;

            case TUTORIAL_PIERCING_WAIT_FOR_CLICK_ON_ROOM:
                tutorialTimeToShowArrow = 1f;
                uiSceneController.PlaySpeechBattleFeedbackTid("TID_TUTORIAL_PIERCING_2_DESC", -1f, null);
                break;

            case TUTORIAL_PIERCING_WAIT_FOR_SHOOT_WITH_PEARCING:
                tutorialTimeToShowArrow = 1f;
                break;
        }
    }

    /// <summary>
    /// Leaving EXPLAIN undoes its curtain, lock and highlight and lets the AI act. Leaving the
    /// click step re-enables the special room.
    /// </summary>
    private void ExitTutorialPiercingStep(int _step)
    {
        UISceneController uiSceneController = UISceneController.Instance;
        switch (_step)
        {
            case TUTORIAL_PIERCING_EXPLAIN_PIERCING:
                uiSceneController.HideTutorialCurtain();
                uiSceneController.SetPauseButtonEnabled(true);
                uiSceneController.UnlockUI();
                uiSceneController.TutorialUnhighlightAllGameObjects();
                if (hud != null)
                {
                    hud.enemyBarsUpdated.StopShieldPulse();
                }
                aiPlayer2.enabled = true;
                InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.ShieldTuto, null, TutorialFunnel.EChapter.None);
                break;

            case TUTORIAL_PIERCING_WAIT_FOR_CLICK_ON_ROOM:
                hud.HideArrow();
                uiSceneController.ExitSpeechBattleFeedback();
                ShipControl player1Control = player1.GetComponent<ShipControl>();
                if (player1Control != null)
                {
                    player1Control.EnableSpecialRoom(true);
                }
                break;

            case TUTORIAL_PIERCING_WAIT_FOR_SHOOT_WITH_PEARCING:
                hud.HideArrow();
                break;
        }
    }

    /// <summary>
    /// EXPLAIN keeps a focus ring on the shield room's HUD position. Later steps wait for an enemy
    /// shield, then for a ready piercing weapon, and fall back when either is lost. Once no enemy
    /// room named "shield" is alive, the laser tutorial takes over.
    /// </summary>
    private void TutorialPiercingUpdate()
    {
        switch (currentTutorialStep)
        {
            case TUTORIAL_PIERCING_EXPLAIN_PIERCING:
                if (fightReady && hud != null)
                {
                    bool showFocus = false;
                    if (tutorialNeedsToHighlight == true)
                    {
                        tutorialNeedsToHighlight = false;
                        UISceneController.Instance.TutorialHighlightGameObject(hud.enemyBarsUpdated.shieldSection);
                        hud.enemyBarsUpdated.StartShieldPulse();
                        showFocus = true;
                    }

                    ShipController enemy = GetEnemyShip(InstanceManager.RequestNetwork.i_uid);
                    int count = enemy.model.rooms.Count;
                    if (enemy.model.HasSpecialRoom() == true)
                    {
                        count--;
                    }

                    for (int i = 0; i < count; i++)
                    {
                        ContextHUD contextHud = hud.GetSlotContextByHudIndex(-1, i);
                        if (contextHud != null && contextHud.room.model == tutorialTargetRoomModel)
                        {
                            Vector3 focusPosition = contextHud.lifeAndIconTransform.transform.position;
                            // Moves the focus point slightly right of the room's life icon.
                            focusPosition.x += 0.1f;
                            if (showFocus == true)
                            {
                                UISceneController.Instance.ShowTutorialFocusInWorldPos(focusPosition, 160f, 160f, 1.5f, 0.7f);
                            }
                            else
                            {
                                UISceneController.Instance.UpdateTutorialFocusWorldPosition(focusPosition);
                            }
                            break;
                        }
                    }
                }
                break;

            case TUTORIAL_PIERCING_WAIT_FOR_ROOM_READY:
                // The search runs only while no button is chosen; WAIT_FOR_ROOM_READY's enter
                // handler resets the index to -1.
                if (hud != null && tutorialRoomToPointToHudIndex == -1)
                {
                    List<RoomButton> roomButtons = hud.GetRoomButtonsSortedInHud();
                    int count = roomButtons.Count;
                    int i = 0;
                    for (; i < count; i++)
                    {
                        if (roomButtons[i].room.roomData.weapon != null && roomButtons[i].room.roomData.weapon.piercing == true &&
                            roomButtons[i].room.currentHP > 0 && player1_template.model.IsRoomReady(roomButtons[i].room) == true)
                        {
                            break;
                        }
                    }

                    if (i < count)
                    {
                        tutorialRoomToPointToHudIndex = i;
                        SetTutorialStep(TUTORIAL_PIERCING_WAIT_FOR_CLICK_ON_ROOM);
                    }
                }
                break;

            case TUTORIAL_PIERCING_WAIT_FOR_ENEMY_SHIELD:
                // The tutorial waits until the enemy actually has a shield before asking for a
                // piercing shot.
                if (player2_template.model.currentShield > 0)
                {
                    SetTutorialStep(TUTORIAL_PIERCING_WAIT_FOR_ROOM_READY);
                }
                break;

            case TUTORIAL_PIERCING_WAIT_FOR_CLICK_ON_ROOM:
                if (player2_template.model.currentShield <= 0)
                {
                    SetTutorialStep(TUTORIAL_PIERCING_WAIT_FOR_ENEMY_SHIELD);
                }
                else if (hud != null)
                {
                    RoomButton roomButton = hud.GetRoomButtonByHudIndex(tutorialRoomToPointToHudIndex);
                    if (roomButton != null && roomButton.room.currentHP <= 0)
                    {
                        SetTutorialStep(TUTORIAL_PIERCING_WAIT_FOR_ROOM_READY);
                    }
                }
                break;

            case TUTORIAL_PIERCING_WAITING_FOR_SHIELD_DESTROYED:
                List<RoomModel> roomsAlive = player2_template.model.GetRoomsAlive();
                bool shieldsDestroyed = true;
                if (roomsAlive != null)
                {
                    int count = roomsAlive.Count;
                    for (int i = 0; i < count; i++)
                    {
                        if (roomsAlive[i].roomData.name == "shield" && roomsAlive[i].currentHP > 0)
                        {
                            shieldsDestroyed = false;
                            break;
                        }
                    }
                }

                if (shieldsDestroyed == true)
                {
                    // Switching to Laser enters its step 0 and the advance moves it to
                    // CHOOSE_ROOM, so the laser flow resumes mid-fight.
                    SetTutorialType(ETutorialType.Laser);
                    AdvanceTutorialStep();
                }
                break;
        }
    }

    /// <summary>
    /// The explanation speech's end moves the tutorial to waiting for an enemy shield.
    /// </summary>
    private void OnTutorialSpeechPiercingDone()
    {
        if (currentTutorialStep == TUTORIAL_PIERCING_EXPLAIN_PIERCING)
        {
            SetTutorialStep(TUTORIAL_PIERCING_WAIT_FOR_ENEMY_SHIELD);
        }
    }

    private void OnTimeToShowArrowPiercingDone()
    {
        switch (currentTutorialStep)
        {
            case TUTORIAL_PIERCING_WAIT_FOR_CLICK_ON_ROOM:
                if (hud != null)
                {
                    hud.ArrowToRoomButton(tutorialRoomToPointToHudIndex);
                }
                break;

            case TUTORIAL_PIERCING_WAIT_FOR_SHOOT_WITH_PEARCING:
                // During the shoot step, the arrow goes only to a live enemy room named "shield".
                ShowTutorialArrowOnAnyTarget("shield");
                break;
        }
    }
    #endregion

    #region Tutorial RandomSpecialRoom methods
    /// <summary>
    /// Only the presenting steps and FINISH do anything on entry; FINISH persists completion and
    /// clears the tutorial type from inside this handler.
    /// </summary>
    private void EnterTutorialRandomSpecialRoomStep(int _step)
    {
        tutorialTimeToShowArrow = 1f;
        switch (_step)
        {
            case TUTORIAL_RANDOM_SPECIAL_ROOM_PRESENT_SPECIAL_ROOM:
                if (hud != null)
                {
                    UISceneController.Instance.PlaySpeechBattleFeedbackTid(HINT_SPECIAL_ROOM_FEEDBACK_TID, -1f, null);
                }
                break;

            case TUTORIAL_RANDOM_SPECIAL_PRESENT_SHUFFLING:
                if (hud != null)
                {
                    UISceneController.Instance.PlaySpeechBattleFeedbackTid("TID_TUTORIAL_SPECIALRANDOM_INTRO_01", -1f, null);
                }
                break;

            case TUTORIAL_RANDOM_SPECIAL_ROOM_FINISH:
                InstanceManager.FlowManager.PersistFinishTutorial(FlowManager.ETutorialType.BattleRandomSpecialRoom);
                SetTutorialType(ETutorialType.None);
                break;
        }
    }

    /// <summary>
    /// Leaving a presenting step closes its speech.
    /// </summary>
    private void ExitTutorialRandomSpecialRoomStep(int _step)
    {
        switch (_step)
        {
            case TUTORIAL_RANDOM_SPECIAL_ROOM_PRESENT_SPECIAL_ROOM:
            case TUTORIAL_RANDOM_SPECIAL_PRESENT_SHUFFLING:
                UISceneController.Instance.ExitSpeechBattleFeedback();
                break;
        }
    }

    /// <summary>
    /// Waits for the special room in slot 0 to be ready, then for the special button's shuffle
    /// animation to start and stop.
    /// </summary>
    private void TutorialRandomSpecialRoomUpdate()
    {
        switch (currentTutorialStep)
        {
            case TUTORIAL_RANDOM_SPECIAL_ROOM_WAIT_FOR_SPECIAL_ROOM:
                if (player1_template.model.rooms != null && player1_template.model.rooms.Count > 0 &&
                    player1_template.model.rooms[0].IsSpecial() == true && player1_template.model.rooms[0].IsReady() == true)
                {
                    SetTutorialStep(TUTORIAL_RANDOM_SPECIAL_ROOM_PRESENT_SPECIAL_ROOM);
                }
                break;

            case TUTORIAL_RANDOM_SPECIAL_ROOM_WAIT_FOR_SHUFFLING:
                if (hud != null)
                {
                    RoomButtonSpecial specialButton = hud.GetRoomButtonSpecial();
                    if (specialButton != null && specialButton.IsPlayingRandomAnimation() == true)
                    {
                        SetTutorialStep(TUTORIAL_RANDOM_SPECIAL_PRESENT_SHUFFLING);
                    }
                }
                break;

            case TUTORIAL_RANDOM_SPECIAL_PRESENT_SHUFFLING:
                if (hud != null)
                {
                    RoomButtonSpecial specialButton = hud.GetRoomButtonSpecial();
                    if (specialButton != null && specialButton.IsPlayingRandomAnimation() == false)
                    {
                        SetTutorialStep(TUTORIAL_RANDOM_SPECIAL_ROOM_FINISH);
                    }
                }
                break;
        }
    }

    private void OnTutorialTimeRandomSpecialRoomDone()
    {
    }

    /// <summary>
    /// Points at the special room while it is being presented.
    /// </summary>
    private void OnTimeToShowArrowRandomSpecialRoomDone()
    {
        if (currentTutorialStep == TUTORIAL_RANDOM_SPECIAL_ROOM_PRESENT_SPECIAL_ROOM)
        {
            hud.ShowArrowOnSpecialRoom();
        }
    }
    #endregion

    #region Tutorial SpecialStrike methods
    /// <summary>
    /// FINISH persists whichever flow tutorial is current, then clears the tutorial type.
    /// </summary>
    private void EnterTutorialSpecialStrikeStep(int _step)
    {
        tutorialTimeToShowArrow = 1f;
        switch (_step)
        {
            case TUTORIAL_SPECIAL_STRIKE_EXPLAIN:
                if (hud != null)
                {
                    UISceneController.Instance.PlaySpeechBattleFeedbackTid("TID_TUTORIAL_SPECIALRANDOM_INTRO_02", -1f, null);
                }
                break;

            case TUTORIAL_SPECIAL_STRIKE_FINISH:
                FlowManager flowManager = InstanceManager.FlowManager;
                FlowManager.ETutorialType currentFlowTutorialType = flowManager.CurrentTutorialType;
                flowManager.PersistFinishTutorial(currentFlowTutorialType);
                SetTutorialType(ETutorialType.None);
                break;
        }
    }

    /// <summary>
    /// Leaving EXPLAIN closes its speech.
    /// </summary>
    private void ExitTutorialSpecialStrikeStep(int _step)
    {
        if (_step == TUTORIAL_SPECIAL_STRIKE_EXPLAIN)
        {
            UISceneController.Instance.ExitSpeechBattleFeedback();
        }
    }

    private void TutorialSpecialStrikeUpdate()
    {
    }

    private void OnTutorialTimeSpecialStrikeDone()
    {
    }

    private void OnTimeToShowArrowSpecialStrikeDone()
    {
    }
    #endregion

    #region Main feedback text
    /// <summary>
    /// Reads the text id from the definition's "tidTrigger" value; null definitions show nothing.
    /// </summary>
    private void ShowSpecialRoomTriggeredFeedback(DefinitionNode _def)
    {
        if (_def != null)
        {
            SSString feedbackText = GetMainFeedbackText();
            feedbackText.Tid = _def.Get("tidTrigger");
            ShowMainFeedbakText(feedbackText);
        }
    }

    /// <summary>
    /// One SSString is reused and cleared for each message.
    /// </summary>
    private SSString GetMainFeedbackText()
    {
        if (mainFeedbackText == null)
        {
            mainFeedbackText = SSString.GetSSString();
        }
        else
        {
            mainFeedbackText.Clear();
        }

        return mainFeedbackText;
    }

    /// <summary>
    /// Does nothing without a HUD.
    /// </summary>
    private void ShowMainFeedbakText(SSString _value)
    {
        if (hud != null)
        {
            hud.ShowMainFeedbackText(_value, null, false);
        }
    }
    #endregion

    #region Hints

    #region Constants       
    /// <summary>
    /// Keys of the hint dictionary; HINTS_PRECEDENCE gives the order in which they are considered.
    /// </summary>
    private enum EHintId
    {
        None = 0,
        RemindSpecialRoom,  // RemindActivateSpecial
        RemindSystems,
        RemindTargets,
        RemindRechargeFlares,
    };

    // The hints are ordered by precedence, that means that if there are several hints that needs to run, only the one with higher precedence
    // will do it
    private static EHintId[] HINTS_PRECEDENCE = {
                                            EHintId.RemindSystems,
                                            EHintId.RemindTargets,
                                            EHintId.RemindSpecialRoom,
                                            EHintId.RemindRechargeFlares
                                        };

    #region Constants for remind to activate special room hints
    /// <summary>
    /// Default timings: wait 10 s after the condition holds, show the first arrow for 5 s, then
    /// wait 15 s and show the second for 8 s.
    /// </summary>
    private const float HINT_DEFAULT_TIME_TO_WAIT_FOR_FIRST_REMINDER = 10f;
    private const float HINT_DEFAULT_TIME_TO_SHOW_FIRST_REMINDER = 5f;

    private const float HINT_DEFAULT_TIME_TO_WAIT_FOR_SECOND_REMINDER = 15f;
    private const float HINT_DEFAULT_TIME_TO_SHOW_SECOND_REMINDER = 8f;

    private const float HINT_DEFAULT_TIME_TO_SHOW_SPEECH_FEEDBACK = 3f;

    private const float HINT_SPECIAL_ROOM_TIME_TO_WAIT_FOR_FIRST_REMINDER = HINT_DEFAULT_TIME_TO_WAIT_FOR_FIRST_REMINDER;
    private const float HINT_SPECIAL_ROOM_TIME_TO_SHOW_FIRST_REMINDER = HINT_DEFAULT_TIME_TO_SHOW_FIRST_REMINDER;

    private const float HINT_SPECIAL_ROOM_TIME_TO_WAIT_FOR_SECOND_REMINDER = HINT_DEFAULT_TIME_TO_WAIT_FOR_SECOND_REMINDER;
    private const float HINT_SPECIAL_ROOM_TIME_TO_SHOW_SECOND_REMINDER = HINT_DEFAULT_TIME_TO_SHOW_SECOND_REMINDER;

    /// <summary>
    /// Spoken on the second special-room reminder, and also by two tutorial steps.
    /// </summary>
    private const string HINT_SPECIAL_ROOM_FEEDBACK_TID = "TID_TUTORIAL_SPECIAL_01";
    #endregion
    #region Constants for remind to select system hints
    /// <summary>
    /// Systems hint: 3 s wait, 5 s arrow, then 8 s wait, 5 s arrow.
    /// </summary>
    private const float HINT_SYSTEMS_TIME_TO_WAIT_FOR_FIRST_REMINDER = 3f;
    private const float HINT_SYSTEMS_TIME_TO_SHOW_FIRST_REMINDER = 5f;

    private const float HINT_SYSTEMS_TIME_TO_WAIT_FOR_SECOND_REMINDER = 8f;
    private const float HINT_SYSTEMS_TIME_TO_SHOW_SECOND_REMINDER = 5f;

    /// <summary>
    /// A null text id means no speech; only the special-room hint has one.
    /// </summary>
    private const string HINT_SYSTEMS_FEEDBACK_TID = null;
    #endregion
	#region Constants for remind to choose target
	/// <summary>
	/// Target hint: 5 s wait, 5 s arrow, then 10 s wait, 5 s arrow.
	/// </summary>
	private const float HINT_TARGETS_TIME_TO_WAIT_FOR_FIRST_REMINDER = 5f;
	private const float HINT_TARGETS_TIME_TO_SHOW_FIRST_REMINDER = 5f;

	private const float HINT_TARGETS_TIME_TO_WAIT_FOR_SECOND_REMINDER = 10f;
	private const float HINT_TARGETS_TIME_TO_SHOW_SECOND_REMINDER = 5f;

	private const string HINT_TARGETS_FEEDBACK_TID = null;
    #endregion

    #region Constants for remind to recharge flares
    /// <summary>
    /// Flares hint: 5 s wait, 5 s arrow, then 10 s wait, 5 s arrow.
    /// </summary>
    private const float HINT_RECHARGE_FLARES_TIME_TO_WAIT_FOR_FIRST_REMINDER = 5f;
    private const float HINT_RECHARGE_FLARES_TO_SHOW_FIRST_REMINDER = 5f;
    private const float HINT_RECHARGE_FLARES_TO_WAIT_FOR_SECOND_REMINDER = 10f;
    private const float HINT_RECHARGE_FLARES_TO_SHOW_SECOND_REMINDER = 5f;
    private const string HINT_RECHARGE_FLARES_FEEDBACK_TID = null;
    #endregion
    #endregion

    #region Hints methods
    /// <summary>
    /// Builds the hints once per load. It needs both templates, because the target hint reads
    /// player2_template.model without a check. The special-room hint uses only the first special
    /// room, and the flares hint exists only when a room is named "flare".
    /// </summary>
    private void LoadHints()
    {
        if (hints == null)
        {
            // Every hint reaches the HUD through this static link.
            Hint.fightManager = this;
            hints = new Dictionary<EHintId, Hint>();

            if (player1_template != null && player1_template.model != null)
            {
                ShipModel ship = player1_template.model;
                List<RoomModel> rooms = ship.rooms;

                // Remind to select a system
                Hint hint = new Hint();
                hint.SetupRemindToSelectAnyRoom(ship, rooms, false);
                hint.SetupFirstReminder(HINT_SYSTEMS_TIME_TO_WAIT_FOR_FIRST_REMINDER, HINT_SYSTEMS_TIME_TO_SHOW_FIRST_REMINDER);
                hint.SetupSecondReminder(HINT_SYSTEMS_TIME_TO_WAIT_FOR_SECOND_REMINDER, HINT_SYSTEMS_TIME_TO_SHOW_SECOND_REMINDER);
                hint.SetupFeedback(HINT_SYSTEMS_FEEDBACK_TID, HINT_DEFAULT_TIME_TO_SHOW_SPEECH_FEEDBACK);
                hints.Add(EHintId.RemindSystems, hint);

                // Remind to choose a target
                hint = new Hint();
                hint.SetupRemindToSelectAnyTarget(player2_template.model, rooms);
                hint.SetupFirstReminder(HINT_TARGETS_TIME_TO_WAIT_FOR_FIRST_REMINDER, HINT_TARGETS_TIME_TO_SHOW_FIRST_REMINDER);
                hint.SetupSecondReminder(HINT_TARGETS_TIME_TO_WAIT_FOR_SECOND_REMINDER, HINT_TARGETS_TIME_TO_SHOW_SECOND_REMINDER);
                hint.SetupFeedback(HINT_TARGETS_FEEDBACK_TID, HINT_DEFAULT_TIME_TO_SHOW_SPEECH_FEEDBACK);
                hints.Add(EHintId.RemindTargets, hint);

                // Remind to activate the special room
                int count = rooms.Count;
                for (int i = 0; i < count; i++)
                {
                    if (rooms[i] != null && rooms[i].IsSpecial() == true)
                    {
                        hint = new Hint();
                        hint.SetupRemindToActivateARoom(ship, rooms[i], true);
                        hint.SetupFirstReminder(HINT_SPECIAL_ROOM_TIME_TO_WAIT_FOR_FIRST_REMINDER, HINT_SPECIAL_ROOM_TIME_TO_SHOW_FIRST_REMINDER);
                        hint.SetupSecondReminder(HINT_SPECIAL_ROOM_TIME_TO_WAIT_FOR_SECOND_REMINDER, HINT_SPECIAL_ROOM_TIME_TO_SHOW_SECOND_REMINDER);
                        hint.SetupFeedback(HINT_SPECIAL_ROOM_FEEDBACK_TID, HINT_DEFAULT_TIME_TO_SHOW_SPEECH_FEEDBACK);
                        hints.Add(EHintId.RemindSpecialRoom, hint);
                        break;
                    }
                }

                // Remind to recharge flares
                if (ContainsRoomOfName(rooms, "flare") == true)
                {
                    hint = new Hint();
                    hint.SetupRemindToChargeFlares(ship, rooms);
                    hint.SetupFirstReminder(HINT_RECHARGE_FLARES_TIME_TO_WAIT_FOR_FIRST_REMINDER, HINT_RECHARGE_FLARES_TO_SHOW_FIRST_REMINDER);
                    hint.SetupSecondReminder(HINT_RECHARGE_FLARES_TO_WAIT_FOR_SECOND_REMINDER, HINT_RECHARGE_FLARES_TO_SHOW_SECOND_REMINDER);
                    hint.SetupFeedback(HINT_RECHARGE_FLARES_FEEDBACK_TID, HINT_DEFAULT_TIME_TO_SHOW_SPEECH_FEEDBACK);
                    hints.Add(EHintId.RemindRechargeFlares, hint);
                }
            }
        }
    }

    /// <summary>
    /// Null lists and null rooms or room data are skipped and count as not found.
    /// </summary>
    private bool ContainsRoomOfName(List<RoomModel> _rooms, string _roomName)
    {
        bool found = false;
        if (_rooms != null)
        {
            int count = _rooms.Count;
            for (int i = 0; i < count && found == false; i++)
            {
                if (_rooms[i] != null && _rooms[i].roomData != null && _rooms[i].roomData.name == _roomName)
                {
                    found = true;
                }
            }
        }

        return found;
    }

    /// <summary>
    /// Drops the hints; LoadHints rebuilds them on the next StartHints.
    /// </summary>
    private void UnloadHints()
    {
        hints = null;
        currentHint = null;
    }

    /// <summary>
    /// Enables hints only when no tutorial is running. Systems and targets are always unlocked.
    /// Special-room and flare hints also need the special room unlocked and the special-room
    /// tutorial already played. Unlocked hints are then initialized in precedence order.
    /// </summary>
    private void StartHints(bool _specialRoomUnlocked)
    {
        LoadHints();

        if (tutorialType == ETutorialType.None && hints != null)
        {
            hintsAreEnabled = true;
            hintsArePaused = false;

            EHintId hintId = EHintId.RemindSystems;
            if (hints.ContainsKey(hintId) && hints[hintId] != null)
            {
                hints[hintId].Unlocked = true;
            }

            hintId = EHintId.RemindTargets;
            if (hints.ContainsKey(hintId) && hints[hintId] != null)
            {
                hints[hintId].Unlocked = true;
            }

            bool specialRoomHintsUnlocked = _specialRoomUnlocked && InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.BattleSpecialRoom);
            hintId = EHintId.RemindSpecialRoom;
            if (specialRoomHintsUnlocked && hints.ContainsKey(hintId) && hints[hintId] != null)
            {
                hints[hintId].Unlocked = true;
            }

            hintId = EHintId.RemindRechargeFlares;
            if (specialRoomHintsUnlocked && hints.ContainsKey(hintId) && hints[hintId] != null)
            {
                hints[hintId].Unlocked = true;
            }

            int count = HINTS_PRECEDENCE.Length;
            for (int i = 0; i < count; i++)
            {
                hintId = HINTS_PRECEDENCE[i];
                if (hints.ContainsKey(hintId) && hints[hintId].Unlocked == true)
                {
                    hints[hintId].Init();
                }
            }
        }
    }

    /// <summary>
    /// Updates every unlocked hint, though timers tick only in the running one. It keeps the
    /// current hint while it is running and ready, otherwise it runs the first ready hint in
    /// precedence. For example, if systems and targets are both ready, systems runs and targets
    /// waits.
    /// </summary>
    private void UpdateHints()
    {
        if (hints != null && hintsAreEnabled == true && hintsArePaused == false)
        {
            int count = HINTS_PRECEDENCE.Length;
            EHintId hintId;
            for (int i = 0; i < count; i++)
            {
                hintId = HINTS_PRECEDENCE[i];
                if (hints.ContainsKey(hintId) && hints[hintId].Unlocked == true)
                {
                    hints[hintId].Update();
                }
            }

            // A hint that has finished or fallen back to waiting loses its running flag before a
            // new one is chosen.
            if (currentHint == null || currentHint.Running == false || currentHint.Ready == false)
            {
                Hint previousHint = currentHint;
                if (currentHint != null)
                {
                    currentHint.Running = false;
                }
                currentHint = null;

                for (int i = 0; i < count && currentHint == null; i++)
                {
                    hintId = HINTS_PRECEDENCE[i];
                    if (hints.ContainsKey(hintId) && hints[hintId].Ready == true)
                    {
                        Log("Hint " + hintId + " initialized");
                        currentHint = hints[hintId];
                        currentHint.Running = true;
                    }
                }

                if (currentHint == null && previousHint != null)
                {
                    Log("No Hint");
                }
            }
        }
    }

    /// <summary>
    /// Forwards to every loaded hint; each hint ignores the event unless it is unlocked and of a
    /// matching type.
    /// </summary>
    private void NotifyHintsRoomActivated(RoomModel _room)
    {
        if (hints != null)
        {
            int count = HINTS_PRECEDENCE.Length;
            for (int i = 0; i < count; i++)
            {
                EHintId hintId = HINTS_PRECEDENCE[i];
                if (hints.ContainsKey(hintId))
                {
                    hints[hintId].NotifyRoomActivated(_room);
                }
            }
        }
    }

    /// <summary>
    /// Forwards to every loaded hint; each hint ignores the event unless it is unlocked and of a
    /// matching type.
    /// </summary>
    private void NotifyHintsRoomSelected(RoomModel _room)
    {
        if (hints != null)
        {
            int count = HINTS_PRECEDENCE.Length;
            for (int i = 0; i < count; i++)
            {
                EHintId hintId = HINTS_PRECEDENCE[i];
                if (hints.ContainsKey(hintId))
                {
                    hints[hintId].NotifyRoomSelected(_room);
                }
            }
        }
    }

    /// <summary>
    /// Forwards to every loaded hint; each hint ignores the event unless it is unlocked and of a
    /// matching type.
    /// </summary>
    private void NotifyHintsRoomUnselected()
    {
        if (hints != null)
        {
            int count = HINTS_PRECEDENCE.Length;
            for (int i = 0; i < count; i++)
            {
                EHintId hintId = HINTS_PRECEDENCE[i];
                if (hints.ContainsKey(hintId))
                {
                    hints[hintId].NotifyRoomUnselected();
                }
            }
        }
    }

    /// <summary>
    /// Disables hints, finishes the current one and relocks them all, so only StartHints can turn
    /// them on again.
    /// </summary>
    private void CancelHints()
    {
        hintsAreEnabled = false;
        hintsArePaused = false;

        if (currentHint != null)
        {
            currentHint.Cancel();
            currentHint = null;
        }

        if (hints != null)
        {
            int count = HINTS_PRECEDENCE.Length;
            for (int i = 0; i < count; i++)
            {
                EHintId hintId = HINTS_PRECEDENCE[i];
                if (hints.ContainsKey(hintId))
                {
                    hints[hintId].Unlocked = false;
                }
            }
        }
    }

    /// <summary>
    /// Cancelling finishes the current hint, which also relocks it, so ResumeHints continues only
    /// the hints that are still unlocked.
    /// </summary>
    private void PauseHints()
    {
        if (hintsAreEnabled == true)
        {
            if (currentHint != null)
            {
                currentHint.Cancel();
            }
            hintsArePaused = true;
        }
    }

    /// <summary>
    /// Clears the pause only when hints are enabled.
    /// </summary>
    private void ResumeHints()
    {
        if (hintsAreEnabled == true)
        {
            hintsArePaused = false;
        }
    }
    #endregion
    #endregion

    #region private classes
    /// <summary>
    /// One reminder. It waits for its condition, then becomes ready (WaitForShowingReminder) and,
    /// while running, shows an arrow for a set time. It may repeat once as a second reminder.
    /// Finishing returns it to None, disabled and locked.
    /// </summary>
    private class Hint
    {
        #region Constants
        /// <summary>
        /// Ready covers WaitForShowingReminder and ShowReminder; None and WaitForCondition are not
        /// ready.
        /// </summary>
        private enum EState
        {
            None = 0,
            WaitForCondition,
            WaitForShowingReminder,
            ShowReminder,
        }

        /// <summary>
        /// What the WaitForCondition state checks in Update.
        /// </summary>
        private enum ECondition
        {
            None = 0,
            RoomToBeReady,
            AllRoomsToBeReady,
            RoomToBeSelected,
            RunningOutOfFlares,
        }

        /// <summary>
        /// Chooses which room events matter and how the arrow is placed.
        /// </summary>
        private enum EType
        {
            None = 0,
            RemindToActivateARoom,
            RemindToSelectAnyRoom,
            RemindToSelectAnyTarget,
            RemindToRechargeFlares,
        }
        #endregion
        #region public static
        /// <summary>
        /// Shared by all hints and set in LoadHints; hints use its hud for arrows.
        /// </summary>
        public static PvPFightManager fightManager;
        #endregion
        #region private variables
        private EType type = EType.None;
        /// <summary>
        /// True from Init until Finish; Update does nothing while false.
        /// </summary>
        private bool enabled;
        /// <summary>
        /// Must be true for the manager to update the hint and for room events to reach it.
        /// </summary>
        private bool unlocked;
        /// <summary>
        /// Only the running hint's timer counts down, which is how precedence holds back the
        /// others.
        /// </summary>
        private bool running;

        /// <summary>
        /// Countdown of the current phase in seconds; -1 means no timer.
        /// </summary>
        private float currentTime;
        private ShipModel ship;
        private RoomModel room;
        private List<RoomModel> rooms;
        private string roomName;
        #region Variable to check system's hint
        /// <summary>
        /// When set, a relevant room event during the first wait sends the hint back to
        /// WaitForCondition instead of finishing it.
        /// </summary>
        private bool ignoreEventsWhileWaitingForFirstReminder;
        #endregion
        #region Variables to check reminder
        private float timerToWaitForFirstReminder;
        private float timerToShowFirstReminder;

        private float timerToWaitForSecondReminder;
        private float timerToShowSecondReminder;
        #endregion
        #region Variables to check feedback
        private string feedbackTid;
        private float feedbackTime;
        #endregion

        /// <summary>
        /// 0 while on the first reminder, 1 on the second.
        /// </summary>
        int reminders;
        /// <summary>
        /// Enemy slot currently under the target hint's arrow.
        /// </summary>
        private ContextHUD targetContextHUD;

        private EState state;
        #endregion
        #region Constructor
        /// <summary>
        /// Starts locked and disabled in state None; Init enables it.
        /// </summary>
        public Hint()
        {
            this.type = EType.None;
            this.Enabled = false;
            this.Unlocked = false;
            this.Running = false;
            this.CurrentTime = -1f;
            this.room = null;
            this.rooms = null;
            this.Condition = ECondition.None;
            this.SetState( EState.None );
        }
        #endregion
        #region Private properties
        private ECondition Condition { get; set; }
        #endregion
        #region Public properties
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public bool Unlocked
        {
            get
            {
                return unlocked;
            }
            set
            {
                unlocked = value;
            }
        }

        public bool Running
        {
            get
            {
                return running;
            }
            set
            {
                running = value;
            }
        }

        /// <summary>
        /// True once the condition has held and the hint is waiting to show or showing its arrow.
        /// </summary>
        public bool Ready
        {
            get { return this.state != EState.WaitForCondition && this.state != EState.None; }
        }

        /// <summary>
        /// Entering WaitForShowingReminder starts the wait timer for the current reminder.
        /// </summary>
        private void MarkAsReady()
        {
            this.SetState( EState.WaitForShowingReminder  );
        }

        private float CurrentTime
        {
            get { return currentTime; }
            set { currentTime = value; }
        }
        #endregion
        #region Private methods
        /// <summary>
        /// Leaving ShowReminder hides the arrow, and on the second reminder also the speech.
        /// Entering a state resets the timer and may chain: a target hint that already has a room
        /// finishes if that room is activated, else becomes ready at once. Entering ShowReminder
        /// finishes the hint when no arrow can be shown.
        /// </summary>
        private void SetState(EState _state)
        {
            switch (this.state)
            {
                case EState.ShowReminder:
                    fightManager.hud.HideArrow();

                    if (this.reminders==1 && this.HasToShowFeedback() == true)
                    {
                        UISceneController.Instance.ExitSpeechBattleFeedback();
                    }
                    break;

                default:
                    // No default by design
                    break;
            }

            this.state = _state;
            this.CurrentTime = -1f;
            switch (this.state)
            {
                case EState.WaitForCondition:
                    {
                        switch (this.Condition)
                        {
                            case ECondition.RoomToBeSelected:
                                if (this.room != null )
                                {
                                    if (this.room.IsActivated() == true)
                                    {
                                        this.Finish();
                                    }
                                    else
                                    {
                                        this.MarkAsReady();
                                    }
                                }            
                                break;
                            default:
                                // No default by design
                                break;
                        }
                        break;
                    }

                case EState.WaitForShowingReminder:
                    // For example, the systems hint waits 3 s before its first reminder and 8 s
                    // before its second.
                    this.CurrentTime = (this.reminders == 0) ? this.timerToWaitForFirstReminder : this.timerToWaitForSecondReminder;
                    break;

                case EState.ShowReminder:

                    bool showingReminderViewSuccessful = false;
                    switch (this.type)
                    {
                        case EType.RemindToSelectAnyTarget:
                            this.targetContextHUD = this.ShowArrowOnContextHud();
                            showingReminderViewSuccessful = this.targetContextHUD != null;
                            break;

                        case EType.RemindToActivateARoom:
                        case EType.RemindToSelectAnyRoom:
                        case EType.RemindToRechargeFlares:
                            // The activate-a-room hint keeps its fixed room; the other types pick
                            // the best room again each time.
                            bool forceToChooseRoom = this.type != EType.RemindToActivateARoom;
                            RoomModel roomSelected = this.ShowArrowOnRoom (forceToChooseRoom);
                            showingReminderViewSuccessful = roomSelected != null;
                            break;
                    }

                    if(showingReminderViewSuccessful == true)
                    {
                        this.CurrentTime = (this.reminders == 0) ? this.timerToShowFirstReminder : this.timerToShowSecondReminder;
                        // Speech plays only on the second reminder, and only for hints with a text
                        // id.
                        if (this.reminders == 1 && HasToShowFeedback() == true)
                        {
                            UISceneController.Instance.PlaySpeechBattleFeedbackTid(this.feedbackTid, this.feedbackTime, null);
                        }
                    }
                    else
                    {
                        this.Finish();
                    }                
                    break;

                default:
                    // No default by design
                    break;
            }
        }

        /// <summary>
        /// Shared by the Setup* helpers; each helper then sets the room or rooms its type needs.
        /// </summary>
        private void Setup ( EType _type, ECondition _condition, ShipModel _ship, bool _ignoreEventsWhileWaitingForFirstReminder)
        {
            this.type = _type;
            this.ship = _ship;
            this.Condition = _condition;
            this.ignoreEventsWhileWaitingForFirstReminder = _ignoreEventsWhileWaitingForFirstReminder;
        }

        public void SetupFirstReminder(float _timerToWaitForFirstReminder, float _timerToShowFirstReminder)
        {
            this.timerToWaitForFirstReminder = _timerToWaitForFirstReminder;
            this.timerToShowFirstReminder = _timerToShowFirstReminder;
        }

        public void SetupSecondReminder(float _timerToWaitForSecondReminder, float _timerToShowSecondReminder)
        {
            this.timerToWaitForSecondReminder = _timerToWaitForSecondReminder;
            this.timerToShowSecondReminder = _timerToShowSecondReminder;
        }

        public void SetupFeedback(string _tid, float _time)
        {
            this.feedbackTid = _tid;
            this.feedbackTime = _time;
        }

        /// <summary>
        /// All second-reminder waits configured in this class are positive, so each hint here can
        /// show a second reminder.
        /// </summary>
        private bool HasToShowSecondReminder()
        {
            return this.timerToWaitForSecondReminder > 0 ;
        }

        /// <summary>
        /// Only hints with a non-empty text id speak.
        /// </summary>
        private bool HasToShowFeedback()
        {
            return !string.IsNullOrEmpty ( this.feedbackTid );
        }

        /// <summary>
        /// Watches one room until it is ready and not activated.
        /// </summary>
        public void SetupRemindToActivateARoom(ShipModel _ship, RoomModel _room, bool _ignoreEventsWhileWaitingForFirstReminder)
        {
            this.Setup( EType.RemindToActivateARoom, ECondition.RoomToBeReady, _ship, _ignoreEventsWhileWaitingForFirstReminder ); 
            this.room = _room;
        }

        /// <summary>
        /// Fires when every usable room has energy and nothing is activated.
        /// </summary>
        public void SetupRemindToSelectAnyRoom(ShipModel _ship,List<RoomModel> _rooms, bool _ignoreEventsWhileWaitingForFirstReminder)
        {
            this.Setup( EType.RemindToSelectAnyRoom, ECondition.AllRoomsToBeReady, _ship, _ignoreEventsWhileWaitingForFirstReminder ); 
            this.rooms = _rooms;
        }

        /// <summary>
        /// ship here is the enemy ship, whose slots receive the arrow, while rooms are the player's
        /// rooms whose selection matters.
        /// </summary>
        public void SetupRemindToSelectAnyTarget(ShipModel _enemyShip, List<RoomModel> _userRooms)
        {
            this.Setup( EType.RemindToSelectAnyTarget, ECondition.RoomToBeSelected, _enemyShip, false ); 
            this.rooms = _userRooms;
        }

        /// <summary>
        /// roomName limits ChooseRoomToSuggest to rooms named "flare".
        /// </summary>
        public void SetupRemindToChargeFlares(ShipModel _ship, List<RoomModel> _rooms)
        {
            this.Setup( EType.RemindToRechargeFlares, ECondition.RunningOutOfFlares, _ship, false );
            this.rooms = _rooms;
            this.roomName = "flare";
        }
        #endregion
        #region Public methods
        /// <summary>
        /// Starts the condition wait with the first reminder; does nothing if already enabled.
        /// </summary>
        public void Init()
        {
            if ( this.Enabled == false )
            {
                this.Enabled = true;
                this.CurrentTime = -1;
                this.reminders = 0;
                this.SetState( EState.WaitForCondition );
            }
        }

        /// <summary>
        /// A relevant room event finishes the hint, since the player did what it asks. With
        /// ignoreEventsWhileWaitingForFirstReminder, an event during the first wait restarts the
        /// condition instead, and a disabled hint ignores it.
        /// </summary>
        private void NotifyRoomEvent ( RoomModel _room )
        {
            if ( this.Unlocked == true && this.IsRoomRelevant (  _room ) == true )
            {
                bool changeState = true;
                // First I check with the event exception variable
                if ( this.ignoreEventsWhileWaitingForFirstReminder == true )
                {
                    if ( this.Enabled == false )
                    {
                        changeState = false;
                    }
                    else if ( this.state == EState.WaitForShowingReminder && this.reminders == 0 )
                    {
                        changeState = false;
                        this.SetState( EState.WaitForCondition );
                    }
                }

                if ( changeState == true )
                {
                    this.Finish();
                }
            }
        }

        /// <summary>
        /// The target hint finishes when the room it was waiting on gets activated.
        /// </summary>
        public void NotifyRoomActivated(RoomModel _room)
        {
            if (this.Unlocked == true)
            {
                switch (this.type)
                {
                    case EType.RemindToActivateARoom:
                        this.NotifyRoomEvent(_room);
                        break;

                    case EType.RemindToSelectAnyTarget:
                        // The initial room to suggest the activation gets activated
                        if (this.room == _room)
                        {
                            Finish();
                        }
                        break;

                    default:
                        // No default by design
                        break;
                }
            }
        }

        /// <summary>
        /// For the target hint, selecting a relevant room stores it and, while waiting for the
        /// RoomToBeSelected condition, makes the hint ready. Selecting an irrelevant room clears
        /// it.
        /// </summary>
        public void NotifyRoomSelected ( RoomModel _room )
        {
            if ( this.Unlocked == true )
            {
                switch ( this.type )
                {
                    case EType.RemindToSelectAnyRoom:
                        this.NotifyRoomEvent ( _room );
                        break;

                    case EType.RemindToSelectAnyTarget:
                        if ( this.IsRoomRelevant( _room ) )
                        {
                            room = _room;
                            if ( this.Enabled == true && this.state == Hint.EState.WaitForCondition && this.Condition == ECondition.RoomToBeSelected )
                            {
                                this.MarkAsReady ();
                            }
                        }
                        else
                        {
                            this.UnselectRoom();
                        }
                        break;

                    default:
                        // No default by design
                        break;
                }
            }

        }

        /// <summary>
        /// Deselecting clears the target hint's room and sends it back to waiting.
        /// </summary>
        public void NotifyRoomUnselected()
        {
            if ( this.Unlocked == true )
            {
                switch ( this.type )
                {
                    case EType.RemindToSelectAnyTarget:
                        this.UnselectRoom();
                        break;

                    default:
                        // No default by design
                        break;
                }
            }
        }

        /// <summary>
        /// Ticks the running hint's timer. Next, it gives the flares hint a chance to end early,
        /// then handles the state: checking the condition, moving from wait to show, or from show
        /// to the second reminder, finish or a repositioned arrow.
        /// </summary>
        public void Update()
        {
            if (this.Enabled == true)
            {
                bool isTimerFinished = false;
                if (this.CurrentTime > -1f && this.Running == true)
                {
                    this.CurrentTime -= Time.deltaTime;

                    if(this.CurrentTime <= 0f)
                    {
                        this.CurrentTime = -1f;
                        isTimerFinished = true;
                    }
                }

                switch (this.type)
                {
                    case EType.RemindToRechargeFlares:
                        // Flares were recharged. During the first wait this restarts the
                        // condition; while showing, or on the second reminder, it finishes. Either
                        // way the state switch below is skipped this frame.
                        if(this.state != EState.WaitForCondition &&
                            this.ship != null && 
                            this.ship.currentFlares > 0)
                        {
                            //hint is running and user has recharged the flares
                            if(this.reminders == 0 && this.state != EState.ShowReminder)
                            {
                                //hint is running and user has recharged the flares (we must wait for another timer)
                                this.SetState(EState.WaitForCondition);
                            }
                            else
                            {
                                //user has recharged the flares
                                this.Finish();
                            }
                            return;//// <--- There is a return!
                        }
                        break;

                    default:
                        // No default by design
                        break;
                }

                switch (this.state)
                {
                    case EState.WaitForCondition:
                        bool conditionIsFullFilled = false;
                        bool impossibleSuccedingCondition = false;
                        switch (this.Condition)
                        {
                            case ECondition.RoomToBeReady:
                                // Ready means energy is available and the room is not already
                                // activated.
                                conditionIsFullFilled = this.room != null && this.ship.IsRoomReady(this.room) && !room.activated;
                                break;

                            case ECondition.AllRoomsToBeReady:
                                if (this.rooms != null)
                                {
                                    int count = this.rooms.Count;
                                    int i = 0;
                                    for (; i < count; i++)
                                    {
                                        // Empty, special and dead rooms are skipped, and the rest
                                        // must all be energy-ready and not activated. For example,
                                        // with three weapon rooms where one lacks energy, the loop
                                        // stops early and no hint is shown.
                                        if (rooms[i].roomData.IsEmpty() == true || rooms[i].roomData.IsSpecial() == true || rooms[i].currentHP <= 0 || (this.ship.IsRoomEnergyReady(rooms[i]) == true && !rooms[i].activated))
                                        {
                                            // if room is not relevant we continue checking
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                    if (i == count)
                                    {
                                        RoomModel roomToSuggest = this.ChooseRoomToSuggest();
                                        if (roomToSuggest != null)
                                        {
                                            conditionIsFullFilled = true;
                                        }
                                    }
                                }
                                break;

                            // This condition is never fulfilled here; readiness comes from
                            // NotifyRoomSelected. Here the hint finishes if no live room that
                            // needs a target exists.
                            case ECondition.RoomToBeSelected:
                                RoomModel roomSelected = null;
                                if (rooms != null)
                                {
                                    // i holds the count and j is the index.
                                    for (int i = this.rooms.Count, j = 0; j < i && roomSelected == null; j++)
                                    {
                                        if (rooms[j].IsSpecial() == false && rooms[j].roomData.IsEmpty() == false && rooms[j].currentHP > 0 && rooms[j].NeedsTarget() == true)
                                        {
                                            roomSelected = rooms[j];
                                        }
                                    }
                                }
                                if (roomSelected == null)
                                {
                                    impossibleSuccedingCondition = true;
                                }
                                break;

                            case ECondition.RunningOutOfFlares:
                                // Ready when the ship has no flares left.
                                conditionIsFullFilled = this.ship != null && this.ship.currentFlares == 0;
                                break;

                            default:
                                // No default by design
                                break;
                        }

                        if (conditionIsFullFilled == true)
                        {
                            this.MarkAsReady();
                        }
                        else if (impossibleSuccedingCondition == true)
                        {
                            this.Finish();
                        }

                        break;

                    case EState.WaitForShowingReminder:
                        if (isTimerFinished == true)
                        {
                            this.SetState(EState.ShowReminder);
                        }
                        break;

                    case EState.ShowReminder:
                        // After the first arrow, a second reminder follows when configured; after
                        // the second, the hint finishes.
                        if (isTimerFinished == true)
                        {
                            if (this.state == EState.ShowReminder && this.reminders == 0 && this.HasToShowSecondReminder() == true )
                            {
                                this.reminders++;
                                this.SetState(EState.WaitForShowingReminder);
                            }
                            else
                            {
                                this.Finish();
                            }
                        }
                        else
                        {
                            // While showing, a dead target or room moves the arrow to another
                            // candidate, or finishes the hint if none remains.
                            switch (this.type)
                            {
                                case EType.RemindToSelectAnyTarget:
                                    if (this.targetContextHUD != null && this.targetContextHUD.room.model.currentHP <= 0)
                                    {
                                        this.targetContextHUD = this.ShowArrowOnContextHud();
                                        if (this.targetContextHUD == null)
                                        {
                                            this.Finish();
                                        }
                                    }
                                    break;

                                case EType.RemindToActivateARoom:
                                case EType.RemindToSelectAnyRoom:
                                    if (this.room != null && this.room.currentHP <= 0)
                                    {
                                        bool forceToChooseRoom = this.type != EType.RemindToActivateARoom;
                                        RoomModel roomSelected = this.ShowArrowOnRoom(forceToChooseRoom);
                                        if (roomSelected == null)
                                        {
                                            this.Finish();
                                        }
                                    }
                                    break;

                                default:
                                    // No default by design
                                    break;
                            }
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Finishes only an enabled hint.
        /// </summary>
        public void Cancel()
        {
            if(this.Enabled == true)
            {
                this.Finish();
            }
        }

        /// <summary>
        /// Disables, relocks and stops the hint; SetState(None) hides a showing arrow.
        /// </summary>
        private void Finish()
        {
            this.Enabled = false;
            this.Unlocked = false;
            this.Running = false;

            this.SetState( EState.None );
        }
        #endregion
        #region Other methods
        /// <summary>
        /// The activate-a-room hint cares about its own room only. The other two care about the
        /// player's rooms, and the target hint only about rooms that need a target.
        /// </summary>
        private bool IsRoomRelevant(RoomModel _room)
        {
            bool roomIsRelevant = false;
            switch (this.type)
            {
                case EType.RemindToActivateARoom:
                    roomIsRelevant = _room == this.room;
                    break;

                case EType.RemindToSelectAnyRoom:
                case EType.RemindToSelectAnyTarget:
                    roomIsRelevant = this.rooms != null && this.rooms.Contains(_room);
                    if (roomIsRelevant == true && this.type == EType.RemindToSelectAnyTarget)
                    {
                        roomIsRelevant = _room.NeedsTarget();
                    }
                    break;
                default:
                    // No default by design
                    break;
            }

            return roomIsRelevant;
        }

        /// <summary>
        /// Only hints waiting on a selection go back to WaitForCondition.
        /// </summary>
        private void UnselectRoom()
        {
            this.room = null;
            if ( this.Enabled == true  && this.Condition ==  ECondition.RoomToBeSelected)
            {
                this.SetState ( Hint.EState.WaitForCondition );
            }
        }

        /// <summary>
        /// Picks the highest-rated ready room that is not empty or special, filtered by roomName
        /// when set; ties keep the earlier room.
        /// </summary>
        private RoomModel ChooseRoomToSuggest()
        {
            RoomModel roomToSuggest = null;
            if (this.rooms != null)
            {
                int count = this.rooms.Count;
                for (int i = 0; i < count; i++)
                {
                    RoomModel roomToEvaluate = this.rooms[i];
                    if (roomToEvaluate.roomData.IsEmpty() == false && roomToEvaluate.roomData.IsSpecial() == false && this.ship.IsRoomReady(roomToEvaluate) == true)
                    {
                        if (this.roomName == null || roomToEvaluate.roomData.name == this.roomName)
                        {
                            if (roomToSuggest == null || roomToEvaluate.roomData.GetRoomRating() > roomToSuggest.roomData.GetRoomRating())
                            {
                                roomToSuggest = roomToEvaluate;
                            }
                        }
                    }
                }
            }

            return roomToSuggest;
        }

        /* -----------------------------------------------------------------------------------------------
 * GetRoomIndexInRooms()
 *
 * -------------------------------------------------------------------------------------------------
 * Return the index of current room skipping special and empty rooms
 * 
 * */
        private int GetRoomIndexInRooms ( RoomModel _room )
        {
            // Counts the non-special, non-empty rooms before _room to get its HUD button index.
            // For example, [special, laser, empty, shield] gives 1 for shield.
            int index = -1;
            if ( this.rooms != null )
            {
                index = 0;
                int i;
                int count = rooms.Count;
                for ( i = 0 ; i < count ; i++ )
                {
                    if ( this.rooms[i] == _room )
                    {
                        break;
                    }
                    else if (this.rooms[i].IsSpecial() == false && this.rooms[i].roomData.IsEmpty() == false)
                    {
                        index++;
                    }
                }

                // -1 is returned when the counted index equals the list size.
                if ( index == count )
                {
                    index = -1;
                }
            }

            return index;
        }

        // Returns the room selected successfully
        private RoomModel ShowArrowOnRoom(bool _forceToChooseRoom)
        {
            // Rooms are re-chosen when none is set or the hint type asks for a fresh choice.
            if (this.room == null || _forceToChooseRoom == true)
            {
                this.room = this.ChooseRoomToSuggest();
            }

            if (this.room != null)
            {
                // Special rooms have their own HUD button rather than a numbered one.
                if (this.room.IsSpecial() == true)
                {
                    fightManager.hud.ShowArrowOnSpecialRoom();
                }
                else
                {
                    // So lets find the index
                    int indexToSuggest = this.GetRoomIndexInRooms(this.room);
                    if (indexToSuggest > -1)
                    {
                        fightManager.hud.ArrowToRoomButton(indexToSuggest);
                    }
                }
            }

            return room;
        }

        // Returns the context hud selected succesfully
        private ContextHUD ShowArrowOnContextHud()
        {
            ContextHUD selectedContextHUD = null;
            int i;
            int count = this.ship.rooms.Count;

            if (this.ship.HasSpecialRoom() == true)
            {
                count--;
            }

            ContextHUD contextHud;

            ExternalViewUI hud = fightManager.hud;

            for (i = 0; i < count; i++)
            {
                contextHud = hud.GetSlotContextByHudIndex(-1, i);
                if (contextHud != null && contextHud.room.model.currentHP > 0)
                {
                    selectedContextHUD = contextHud;
                    hud.ArrowToSlotContext(-1, i);
                    break;
                }
            }

            return selectedContextHUD;
        }
        #endregion
    }

    /// <summary>
    /// Store the discovered conditions on the battle
    /// </summary>
	public class EpicBattleConditionState
    {
        /// <summary>
        /// Each flag, once set, stays set for the battle.
        /// </summary>
        private bool _conditionEpicGameTurn = false;    
        private bool _conditionCloseWin = false;
        private bool _conditionExtremePower = false;

        /// <summary>
        /// Thresholds read from rule settings in InitVariables.
        /// </summary>
        private int LEVEL_THRESHOLD;
        private float EPIC_GAME_HP_PERCENTAGE_DIFF;
        private float CLOSE_WIN_P1_MAX_HP;
        private float CLOSE_WIN_ROOM_MAX_HP;

        // Calculations on the evaluation below
		
        /// <summary>
        /// The current player hp to check at the end of he battle
        /// </summary>
        private float player1HpAtStart;
        /// <summary>
        /// The current opponent hp will be used to consider the battle diff in losses.
        /// </summary>
        private float player2HpAtStart;

		/// <summary>
		/// Called when FIGHT begins. It records both starting HPs, which later percentages are
		/// measured against, and decides extreme power once.
		/// </summary>
		public void Init(PvPFightManager fightManager)
		{
            InitVariables();
			// Fill the battle evaluation on the battle start
			ShipController player1 = fightManager.player1_template;
			ShipController player2 = fightManager.player2_template;

            this.player1HpAtStart = player1.model.currentHP;
            this.player2HpAtStart = player2.model.currentHP;
            CheckExtremePowerConditions( player1, player2 );
		}

        /// <summary>
        /// Defaults when a rule is missing: level gap 0, HP advantage 1.0, and 0 for both critical
        /// HP fractions.
        /// </summary>
        private void InitVariables ()
        {
            this.LEVEL_THRESHOLD = RulesManager.Instance.settings.GetAsInt("epicWinTierDifference", 0);
            this.EPIC_GAME_HP_PERCENTAGE_DIFF = RulesManager.Instance.settings.GetAsFloat("epicWinAdvantage", 1.0f);
            this.CLOSE_WIN_P1_MAX_HP = RulesManager.Instance.settings.GetAsFloat("epicWinCriticalShipHp", 0f);
            this.CLOSE_WIN_ROOM_MAX_HP = RulesManager.Instance.settings.GetAsFloat("epicWinCriticalRoomHp", 0f);
        }

        /// <summary>
        /// Only the close-win check runs here, against the final HP.
        /// </summary>
        public void Finish( PvPFightManager fightManager )
        {
            ShipController player1 = fightManager.player1_template;
            CheckCloseWinConditions( player1 );
        }

		/// <summary>
		/// Compares each side's fractional HP loss since the start. For example, with a threshold
		/// of 0.5, player1 falling from 100 to 10 (0.9) while player2 falls from 200 to 180 (0.1)
		/// gives 0.8, which sets the flag.
		/// </summary>
		private void CheckEpicGameTurnConditions( ShipController player1, ShipController player2 )
		{
			// Comparison of the diferential loss agains the opponent during the battle
			float p1Hp = player1.model.currentHP;
			float p1Loses = (this.player1HpAtStart - p1Hp) / this.player1HpAtStart;

			p1Hp = player2.model.currentHP;
			float p2Loses = (this.player2HpAtStart - p1Hp) / this.player2HpAtStart;

            bool condition = p1Loses - p2Loses > this.EPIC_GAME_HP_PERCENTAGE_DIFF;
            _conditionEpicGameTurn |= condition;
		}

        /// <summary>
        /// Compares the current life of the user and the rooms to the constants below
        /// </summary>
        /// <param name="player1"></param>
        private void CheckCloseWinConditions( ShipController player1 )
        {
            // True when player1 ends with a single live room under the room HP fraction.
            // Otherwise: if player1 started below the critical fraction, ending at half or less of
            // the starting HP counts; if not, ending below that fraction counts. For example,
            // maxHP 1000, critical 0.2 and start 150 give 0.15, so ending at 75 or less counts.
            bool condition = false;
            List<RoomModel> rooms = player1.model.GetRoomsAlive();
            if (rooms != null && rooms.Count == 1)
            {
                float p1RoomHp = (float) rooms[0].currentHP / (float) rooms[0].GetMaxHP ();
                condition = p1RoomHp < this.CLOSE_WIN_ROOM_MAX_HP;
            }

            // Only user 
            if (condition == false)
            {
                // Condition one player in critical state
                float p1Hp = this.player1HpAtStart / player1.model.maxHP;
                if (p1Hp < this.CLOSE_WIN_P1_MAX_HP)
                {
                    // Percentage of remaining live
                    p1Hp = player1.model.currentHP / this.player1HpAtStart;
                    condition = p1Hp <= 0.5;
                }
                else
                {
                    // No rooms condition and low live in general
                    p1Hp = (float)player1.model.currentHP / (float)player1.model.maxHP;
                    condition = p1Hp < this.CLOSE_WIN_P1_MAX_HP;
                }
            }

            _conditionCloseWin |= condition;
        }

        /// <summary>
        /// For example, with a threshold of 2, an opponent at level 7 against player1 at level 4
        /// gives 3, which sets the flag.
        /// </summary>
        private void CheckExtremePowerConditions ( ShipController player1, ShipController player2 )
        {
            // Condition above diferential level
            _conditionExtremePower = (player2.model.shipData.level - player1.model.shipData.level) > this.LEVEL_THRESHOLD;
        }

        /// <summary>
        /// Called every FIGHT frame from Update.
        /// </summary>
        public void CheckConditions ( PvPFightManager fightManager )
        {
            CheckEpicGameTurnConditions ( fightManager.player1_template , fightManager.player2_template );
        }

		/// <summary>
		/// Retrieves the harder condition to describe the citation on the posterior popup
		/// </summary>
		/// <returns>The result.</returns>
		public int GetResult()
		{
            // Priority: close win, then epic turn, then extreme power, else not epic.
            if (_conditionCloseWin == true)
			{
                return RESULT_EPIC_BATTLE_CLOSE_WIN;
			}

            if (_conditionEpicGameTurn == true)
            {
                return RESULT_EPIC_BATTLE_EPIC_GAME;
            }

            if (_conditionExtremePower == true)
            {
                return RESULT_EPIC_BATTLE_EXTREME_POWER;
            }

            return RESULT_EPIC_BATTLE_NOT_EPIC;
		}

		/// <summary>
		/// Retrieves Tid to display 
		/// </summary>
		/// <returns>The result tid.</returns>
		public string GetResultTid ()
		{
            // The default case is reached when the result is not epic.
            switch (GetResult()) {
            case RESULT_EPIC_BATTLE_CLOSE_WIN:
                return "TID_UI_POPUP_EVERYPLAY_DESC_02";
            case RESULT_EPIC_BATTLE_EPIC_GAME:
                return "TID_UI_POPUP_EVERYPLAY_DESC_01";
            case RESULT_EPIC_BATTLE_EXTREME_POWER:
                return "TID_UI_POPUP_EVERYPLAY_DESC_03";
            default:
                return "### THIS SHOULDN'T BE SHOWN ###";            
            }
		}
	}
    #endregion

    #region internal variables
    
    #region Epic battle variables
	/// <summary>
	/// Epic game condition state. Is discovered over the battle
	/// </summary>
    private EpicBattleConditionState _epicBattleState;
	#endregion

    #region HintsVariables
    /// <summary>
    /// Built by LoadHints, keyed by hint id; null until then and after UnloadHints.
    /// </summary>
    Dictionary<EHintId, PvPFightManager.Hint> hints;
    /// <summary>
    /// Hint allowed to run its timer this frame; chosen in UpdateHints.
    /// </summary>
    Hint currentHint;
    public bool forceHints;
    /// <summary>
    /// Set by StartHints, cleared by CancelHints; Pause/Resume act only while it is true.
    /// </summary>
    bool hintsAreEnabled;
    /// <summary>
    /// Stops UpdateHints while set.
    /// </summary>
    bool hintsArePaused;
    #endregion
    #endregion

    #region private constants
    public const float TIME_OUT = 360f;
    /// <summary>
    /// Seconds each timed tutorial speech stays up.
    /// </summary>
    private const float TUTORIAL_SPEECH_TIME = 4f;

    #region Result constants
    /// <summary>
    /// Values returned by EpicBattleConditionState.GetResult.
    /// </summary>
    public const int RESULT_EPIC_BATTLE_NOT_EPIC = 0;
    public const int RESULT_EPIC_BATTLE_CLOSE_WIN = 1;
	public const int RESULT_EPIC_BATTLE_EPIC_GAME = 2;
	public const int RESULT_EPIC_BATTLE_EXTREME_POWER = 3;
    #endregion
    #region debug constants
    /// <summary>
    /// Seconds between debug data pushes in Update.
    /// </summary>
    private const float DEBUG_TIMER = 10f;
    private const string DEBUG_TAG = "[PvPFightManager] ";
    #endregion
    #endregion

    /// <summary>
    /// Null until the first FIGHT of this scene; afterwards it holds the latest battle's tracker.
    /// </summary>
    public EpicBattleConditionState GetEpicBattleConditionState()
    {
        return _epicBattleState;
    }

    /// <summary>
    /// Prefixes messages with the manager's tag.
    /// </summary>
    public static void Log(string _msg)
    {
        Debug.Log(DEBUG_TAG + _msg);
    }

    public static void LogError(string _msg)
    {
        Debug.LogError(DEBUG_TAG + _msg);
    }
}
