/*
 * Runs the battle HUD for one fight, from the intro animation to the results and plunder popups.
 * It listens to the event manager for ships, slots and drones starting so it can attach a floating
 * context HUD to each. It counts room activations for each side, flashes the screen when a room is
 * destroyed or the local ship is hit, and spawns floating text when a missile is blocked or
 * intercepted. When the game calls NotifyEndFight, a coroutine waits, may show a defeat curtain,
 * then opens either the PvP results popup or the world-map results. The plunder popup and
 * EndBattle follow from there. Tutorial helpers find room buttons and slot HUDs by a
 * position-sorted index so arrows and focus rings can point at them.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Linq;
using System.Collections.Generic;


/// <summary>
/// Implements EventListener so OnCustomEvent receives the events registered in Awake and Start; all
/// of them are removed again in OnDestroy.
/// </summary>
public class ExternalViewUI : MonoBehaviour,EventListener
{
	//--------------------------------------------------
	
	#region CONSTANTS
	private const bool USE_MORE_PLUNDER = true;
	/// <summary>
	/// Duration used both to show the defeat curtain in DelayedEndGame and to hide it again in
	/// EndBattle.
	/// </summary>
	private const float TRANSITION_TO_RESULTS_TIME = 0.3f;
	/// <summary>
	/// Tint of the curtain shown to the losing player before the results popup.
	/// </summary>
	private static Color TRANSITION_TO_RESULTS_DEFEAT_COLOR = new Color(0.47843137f, 0.023529412f, 0.023529412f);
	/// <summary>
	/// Alpha the defeat curtain reaches while it covers the battle view.
	/// </summary>
	private const float TRANSITION_TO_RESULTS_MAX_ALPHA = 0.6f;
	/// <summary>
	/// Seconds passed to the feedback text controller each time ShowMainFeedbackText runs.
	/// </summary>
	private const float MAIN_FEEDBACK_TEXT_TIME = 3f;
	private const bool CACHE_MAIN_FEEDBACK_ICONS = true;
	#endregion
	
	//--------------------------------------------------
	
	#region INSPECTOR_DATA
	public static float rootSize = 1.0f;
	
	/// <summary>
	/// Parent for every context HUD and raising text created at runtime, so clearing this object
	/// removes all the floating battle widgets.
	/// </summary>
	public GameObject slotContextsRoot;
	public GameObject contextHUDPrefab;
	public GameObject raisingTextPrefab;

	
	public GameObject countdown;
	public UILabel countdownText;
	public UILabel countdownNumber;
	
	public GameObject battleUIRoot;

	public GameObject controlRoot;
	public GameObject pauseButtonRoot;
	public GameObject playerInfoRoot;
	public GameObject enemyInfoRoot;

	public GameObject retreatBtn;
	public GameObject pauseBtn;

	/// <summary>
	/// Both bar updaters are optional and get Clear called between battles.
	/// </summary>
	public ShipBarsUpdater playerBarsUpdater;
	public ShipBarsUpdater enemyBarsUpdated;
	#endregion

	//--------------------------------------------------
	
	#region PRIVATE_FIELDS
	private Dictionary<RoomData,int> roomsUsage = new Dictionary<RoomData,int>();
	/// <summary>
	/// Activation counts per room for rooms not owned by the current player; roomsUsage holds the
	/// local player's. Both are filled by RoomActivated events, read by GetMostUsedRooms and the
	/// PvE defeat popup, and emptied by Clear.
	/// </summary>
	private Dictionary<RoomData,int> enemyRoomsUsage = new Dictionary<RoomData,int>();

	private Camera	uiCamera;
	private ShipControl shipControl;
	private bool won = false;
	
	public GameObject touchBackground;

	/// <summary>
	/// Callback stored by SkipBattle and run after the exit-scene cleanup; Clear drops it.
	/// </summary>
	private EventDelegate.Callback					onSkipBattleDone = null;
	
	/// <summary>
	/// Filled lazily by the SpecialRoomButtonRoot property.
	/// </summary>
	private Transform					specialRoomButtonRoot = null;
	/// <summary>
	/// Scene-wide scan of RoomButton components, cached by the RoomButtons property and reset by
	/// Clear so the next battle scans again.
	/// </summary>
	private RoomButton[]				roomButtons = null;
	/// <summary>
	/// Non-special room buttons ordered top-to-bottom, then left-to-right; built once by
	/// GetRoomButtonsSortedInHud and reset by Clear.
	/// </summary>
	private List<RoomButton> 			roomButtonsSortedInHud = null;
	/// <summary>
	/// Filled lazily by GetSlotContextByHudIndex with every ContextHUD in the scene; Clear resets
	/// it.
	/// </summary>
	private ContextHUD[]				contextHUDs = null;		//order is from creation

	private bool						showExtraPlunder = false;
	private bool						showExtraPlunderTutorial = false;
	private bool						showRetreatBtn = false;
	/// <summary>
	/// Passed to the plunder popup; set true after a PvE win and false when a PvP victory popup
	/// closes.
	/// </summary>
	private bool						showSkull = false;
	
	public GameObject playerEnergyBar;
	public GameObject aimingObject;
	
	
	/// <summary>
	/// One-shot callback; OnIntroShipControl runs it when the control root slide-in ends, then
	/// nulls it.
	/// </summary>
	private EventDelegate.Callback					onStartFightDone = null;
	
	public UITexture						whiteFlash;
	public UITexture						redFlash;

	private TopUI							topUI = null;
	
	/// <summary>
	/// Enemy ship level as text, handed to the plunder popup; set when the battle ends or by
	/// ShowPvEResults.
	/// </summary>
	private string							shipLevelForNewsFeed = null;
	
	private WorldMapAndNavigationController worldMapAndNavigationController = null;

	private PopupMessage					retreatPopup;
	/// <summary>
	/// Set by the accept button and read only when the popup closes, so closing without accepting
	/// never triggers a retreat.
	/// </summary>
	private bool 							retreatAccepted;

	public Transform						arrowAnchor;
	
	private SpeechTask						speechTask = null;
	private EventDelegate.Callback 			onSpeechDone = null;
	/// <summary>
	/// Keeps the extra-plunder tutorial speech to at most one showing for this component.
	/// </summary>
	private bool							speechExtraPlunderShown = false;
	
	private bool							shareInPlunderIsAllowed = false;
	
	private PopupPlunder					plunder;

	/// <summary>
	/// Remembered across an asynchronous fade so OnEndFadeOut knows what to do once the screen is
	/// dark.
	/// </summary>
	private EFadeReason						fadeReason = EFadeReason.None;

	private MainFeedBackTextController mainFeedbackText = null;

	/// <summary>
	/// Hazard icons keyed by hazard sku, created lazily; this class owns them and destroys them in
	/// ClearMainFeedbackIcons.
	/// </summary>
	private Dictionary<string, GameObject>	mainFeedbackIcons = null;
	#endregion

	//==================================================

	#region MONOBEHAVIOUR
	void Awake() 
	{
		// Uniform scale from the static rootSize, so a value set before Awake applies to every
		// instance created afterwards.
		battleUIRoot.transform.localScale = Vector3.one * rootSize;

		// These four listeners are added in Awake, before any Start runs, so HUDs are still
		// created for ships and slots whose start events fire before this component's Start.
		EventManager.Instance.AddEventListener(EventManager.EventName.ShipBehaviourStart, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.SlotStart, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.ShipStart, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.ShipsCollision, this);

		// The flash textures stay hidden until RoomDestroyedFlash or ShipCollisionFlash enables
		// them for one tween.
		if(whiteFlash!=null)
			whiteFlash.enabled=false;
		if(redFlash!=null)
			redFlash.enabled=false;
		
		// Every tap and drag handler wired in the context-HUD methods goes through this
		// ShipControl, so one must exist in the scene.
		if ( shipControl==null)
			shipControl = FindObjectOfType(typeof(ShipControl)) as ShipControl;
		
		topUI = FindObjectOfType<TopUI>();
		shipLevelForNewsFeed=null;

		// The retreat button stays hidden until StopCountdown shows it, and only in the PvP flow.
		retreatBtn.SetActive(false);
		if (pauseBtn != null)
		{			
			pauseBtn.SetActive(false);
		}
	}

	/// <summary>
	/// True when a pause button root is assigned in the inspector.
	/// </summary>
	private bool ICanShowSettingButton(){
		return pauseButtonRoot != null;
	}

	void Start() 
	{
		//hide top
		if(InstanceManager.MyUserData.GetFlowSite()==UserData.EFlowSite.PVP)
		{
			EventManager.Instance.DispatchEvent(EventManager.EventName.UIHideTop);
		}

		// The UI camera is taken from the parents; raycastAll makes NGUI report every collider
		// under a touch instead of only the nearest.
		if(uiCamera==null)
		{
			uiCamera=gameObject.GetComponentInParent<Camera>();
			UICamera uic=uiCamera.GetComponent<UICamera>();
			if (uic != null)
				uic.raycastAll=true;
		}

		EventManager.Instance.AddEventListener(EventManager.EventName.DroneCommand, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.RoomActivated, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.RoomDestroyed, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.MissileCommand, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.UIFadeEvent, this);
		
		if (countdown!=null)
			countdown.SetActive(false);
		
		// Everything starts hidden; IntroFightControl brings the roots back in with tweens.
		DeactivateControls();
		
		if (topUI == null)
			topUI = FindObjectOfType<TopUI>();

		// Creates the feedback text widget once per battle view.
		GetMainFeedBackText();
	}
	
	
	void OnDestroy()
	{
		// On scene teardown the event manager may already be destroyed, hence the check before
		// unsubscribing.
		if (EventManager.Instance != null)
		{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.ShipBehaviourStart, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.SlotStart, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.ShipStart, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.DroneCommand, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.RoomActivated, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.RoomDestroyed, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.MissileCommand, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.UIFadeEvent, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.ShipsCollision, this);
		}
		
		// References are nulled so this destroyed component keeps no scene objects or callbacks
		// reachable.
		uiCamera = null;
		
		slotContextsRoot = null;
		contextHUDPrefab = null;
		raisingTextPrefab = null;
		
		shipControl = null;
		countdown = null;
		countdownText = null;
		countdownNumber = null;
		battleUIRoot = null;
		controlRoot = null;
		pauseButtonRoot = null;
		playerInfoRoot = null;
		enemyInfoRoot = null;
		retreatBtn = null;
		pauseBtn = null;
		playerBarsUpdater = null;
		enemyBarsUpdated = null;
		
		roomsUsage = null;
		enemyRoomsUsage = null;
		
		touchBackground = null;
		onSkipBattleDone = null;
		
		specialRoomButtonRoot = null;
		roomButtons = null;
		roomButtonsSortedInHud = null;
		contextHUDs = null;
		specialRoomButtonRoot = null;
		playerEnergyBar = null;
		aimingObject = null;
		onStartFightDone = null;
		whiteFlash = null;
		redFlash = null;
		topUI = null;
		retreatPopup = null;
		arrowAnchor = null;
		mainFeedbackText = null;
		
		plunder = null;
		
		// The speech task goes back to the task manager and the cached hazard icons are destroyed.
		ClearSpeech();
		ClearMainFeedbackIcons();
	}
	#endregion

	//==================================================

	#region UI_HANDLING
	private void DeactivateControls()
	{
		// Hides every battle control root; each one is optional, so each is null-checked.
		if (controlRoot!=null) 
		{
			controlRoot.SetActive(false);
		}
		// When the in-HUD pause root is hidden, the top UI's settings button takes its place.
		if (pauseButtonRoot!=null) 
		{
			pauseButtonRoot.SetActive(false);	
			if (topUI!=null)
				topUI.SetSettingsIsVisible(true);
		}
		if (playerInfoRoot!=null) 
		{
			playerInfoRoot.SetActive(false);	
		}
		if (enemyInfoRoot!=null) 
		{
			enemyInfoRoot.SetActive(false);	
		}
		if (retreatBtn!=null) 
		{
			retreatBtn.SetActive(false);	
		}
		if (pauseBtn != null) 
		{
			pauseBtn.SetActive(false);
		}
	}

	/// <summary>
	/// Called before a battle to set the flags later read by the intro, the countdown and the
	/// plunder popup.
	/// </summary>
	public void Setup(bool _showExtraPlunder,bool _showExtraPlunderTutorial, bool _showRetreatBtn)
	{
		EventManager.Instance.DispatchEvent(EventManager.EventName.UIHideTop);

		showExtraPlunder = _showExtraPlunder;
		showExtraPlunderTutorial = _showExtraPlunderTutorial;
		// The retreat button is honoured only in the PvP flow, whatever the caller passes.
		showRetreatBtn = _showRetreatBtn && (InstanceManager.MyUserData.GetFlowSite()==UserData.EFlowSite.PVP);
	}
	
	/// <summary>
	/// Resets the HUD between battles: re-enables the battle root, hides the controls, destroys
	/// generated buttons and empties every cache and counter.
	/// </summary>
	public void Clear()
	{
		contextHUDs = null;
		
		battleUIRoot.SetActive(true);
		
		DeactivateControls();
		
		if (controlRoot!=null)
		{
			//buttons
			int counter, childCount;
			Transform controlRootTransform = controlRoot.transform;
			Transform buttonsRootTransform = controlRootTransform.FindChild("ButtonsRoot");
			if (buttonsRootTransform!=null)
			{
				childCount = buttonsRootTransform.childCount;
				for (counter=0;counter<childCount;counter++)
				{
					// Destroys the children of each ButtonsRoot child, keeping the holder objects
					// themselves.
					NGUITools.DestroyAllChildren(buttonsRootTransform.GetChild(counter));
				}
			}
			
			//special room button
			Transform specialRoomButtonRootTransform = SpecialRoomButtonRoot;
			if (specialRoomButtonRootTransform!=null)
				NGUITools.DestroyAllChildren(specialRoomButtonRootTransform);
		}
		
		if (playerBarsUpdater!=null)
		{
			playerBarsUpdater.Clear();
		}
		
		if (enemyBarsUpdated!=null)
		{
			enemyBarsUpdated.Clear();
		}
		
		onSkipBattleDone = null;
		
		// The caches are dropped so the next lookup scans the scene again instead of returning
		// buttons from the previous battle.
		roomButtons = null;
		roomButtonsSortedInHud = null;
		contextHUDs = null;
		
		roomsUsage.Clear();
		enemyRoomsUsage.Clear();
	}

	/// <summary>
	/// Finds the SpecialButtonRoot child of controlRoot on first use; while it is not found the
	/// lookup is retried on each access.
	/// </summary>
	private Transform SpecialRoomButtonRoot
	{
		get
		{
            if (specialRoomButtonRoot == null && controlRoot != null && controlRoot != null)
            {
                specialRoomButtonRoot = controlRoot.transform.FindChild("SpecialButtonRoot");
            }
            return specialRoomButtonRoot;
        }
    }
	
	/// <summary>
	/// Shows or hides the special room button holder, if it exists.
	/// </summary>
	public void SetSpecialRoomIsVisible(bool _value)
	{
		Transform specialRoomButtonRootTransform = SpecialRoomButtonRoot;
		if (specialRoomButtonRootTransform!=null)
			NGUITools.SetActiveSelf(specialRoomButtonRootTransform.gameObject, _value);
	}
	
	public void ShowArrowOnSpecialRoom()
	{
		if (shipControl!=null)
		{
			shipControl.ShowArrowOnSpecialRoom();
		}
	}
	#endregion

	//==================================================

	#region ENDGAME
	private bool IsMe(long uid)
	{
		// Compares a user id with the id of the local network user.
		return uid == InstanceManager.RequestNetwork.i_uid;
	}

	/// <summary>
	/// False only when reason is 2 outside the PvP flow; for example, reason 2 in PvE means no
	/// wait, no curtain and EndBattle straight away.
	/// </summary>
	private bool NeedsToShowPopupResults(int reason, long winner)
	{
		return !( reason == 2 && InstanceManager.MyUserData.GetFlowSite() != UserData.EFlowSite.PVP );
	}

	/// <summary>
	/// Coroutine started by NotifyEndFight. It hides the battle UI, waits 4 seconds when results
	/// will be shown, and for a loser polls each frame until the curtain's callback fires; only
	/// then does onEndGameEvent route to the results.
	/// </summary>
	IEnumerator DelayedEndGame(int reason, long winner,
	                           SceneManager.PvPPlayerInfo pvpUserInfo, SceneManager.PvPPlayerInfo pvpRivalInfo
	                           ) 
	{
		battleUIRoot.SetActive(false);

		if( NeedsToShowPopupResults(reason, winner))
		{
			yield return new WaitForSeconds(4);
		}

		if(winner != InstanceManager.RequestNetwork.i_uid && NeedsToShowPopupResults(reason, winner))
		{
			// transition to skull background
			bool _isDone = false;
			UISceneController.Instance.ShowPopupsCurtainBottom(TRANSITION_TO_RESULTS_DEFEAT_COLOR, TRANSITION_TO_RESULTS_TIME, TRANSITION_TO_RESULTS_MAX_ALPHA, 
			                         () => {
				_isDone = true;
			});
			// Yields one frame at a time until the curtain callback sets the flag, so results
			// never open over a half-faded curtain.
			while( _isDone == false)
			{
				yield return null;
			}
		}
		onEndGameEvent(reason, winner, pvpUserInfo, pvpRivalInfo); 
	}

	/// <summary>
	/// Lazily caches every RoomButton in the scene, including special ones; Clear resets it.
	/// </summary>
	private RoomButton[] RoomButtons
	{
		get
		{
			if ( roomButtons == null )
			{
				roomButtons = FindObjectsOfType<RoomButton>();	
			}
			return roomButtons;
		}
	}

	/// <summary>
	/// Decides the local outcome from the winner id. PvP opens the PvP results popup; otherwise the
	/// world map shows results, unless the share popup is shown first, in which case its close
	/// callback shows them.
	/// </summary>
	private void onEndGameEvent(int reason, long winner,
	                            SceneManager.PvPPlayerInfo pvpUserInfo, SceneManager.PvPPlayerInfo pvpRivalInfo )
	{
		if( NeedsToShowPopupResults(reason, winner) )
		{
			if (winner == InstanceManager.RequestNetwork.i_uid)
				won = true;
			else 
				won = false;

			// The enemy ship is looked up relative to the local user id, and its level is kept for
			// the plunder popup.
			ShipController c = InstanceManager.CurrentSceneManager.GetEnemyShip( InstanceManager.RequestNetwork.i_uid);
			if(c!=null)
				shipLevelForNewsFeed = c.model.shipData.level.ToString();


			if ( InstanceManager.MyUserData.GetFlowSite() == UserData.EFlowSite.PVP)
			{
				OpenPopupPvPBattleResults(won, reason, pvpUserInfo, pvpRivalInfo);
			}
			else
			{
				bool showBattleResults = true;

				// A win that meets the share conditions shows the share popup first;
				// OnEveryPlayHypeDone then opens the world-map results.
				if(won && NeedsToShowEveryPlayHype())
				{
					showBattleResults = false;
					ShowEveryPlayHype();
				}

				if(showBattleResults && (worldMapAndNavigationController!=null))
				{
						worldMapAndNavigationController.Battle_ShowResults();
				}
			}
		}
		else
		{
			// particular for the retreat on pvp
			EndBattle();
		}
	}

	/// <summary>
	/// True only when sharing in battle is configured, recording is enabled, the feature is
	/// unlocked and the fight manager reports an epic-battle result other than not-epic.
	/// </summary>
	private bool NeedsToShowEveryPlayHype()
	{
		if(InstanceManager.Config.UseShareInBattle() && RecordingManager.Instance.IsRecordingEnabled && InstanceManager.FlowManager.IsShowEveryPlayUnlocked())
		{
			PvPFightManager pvpFigtManager = FindObjectOfType<PvPFightManager>();
			return pvpFigtManager.GetEpicBattleConditionState()!=null && pvpFigtManager.GetEpicBattleConditionState().GetResult()!= PvPFightManager.RESULT_EPIC_BATTLE_NOT_EPIC;
		}
		return false;
	}

	/// <summary>
	/// Builds the share popup from the recording thumbnail and the epic-battle result text, with
	/// OnEveryPlayHypeDone as its close callback.
	/// </summary>
	public void ShowEveryPlayHype()
	{
		PvPFightManager pvpFigtManager = FindObjectOfType<PvPFightManager>();
		
		PopupEveryplay _popupEveryplay = InstanceManager.PopupFactory.GetEveryplaySharePopup(
			RecordingManager.Instance.GetThumbnailTexture(),
			pvpFigtManager.GetEpicBattleConditionState().GetResultTid(),
			OnEveryPlayHypeDone);
		InstanceManager.PopupManager.EnqueuePopup(_popupEveryplay);
	}

	/// <summary>
	/// Shows world-map results after the share popup, but only outside the PvP flow.
	/// </summary>
	private void OnEveryPlayHypeDone(Popup _popup)
	{
		if((worldMapAndNavigationController!=null) && (InstanceManager.MyUserData != null) && (InstanceManager.MyUserData.GetFlowSite() != UserData.EFlowSite.PVP) )
		{
			worldMapAndNavigationController.Battle_ShowResults();
		}
	}
	
	/// <summary>
	/// PvE end of battle: a win resets used plunders and opens the plunder popup with the skull; a
	/// loss opens the battle result popup with both sides' room usage.
	/// </summary>
	public void ShowPvEResults(bool _won, int _enemyShipLevel, bool _showExtraPlunder,bool _showExtraPlunderTutorial,bool _shareIsAllowed)
	{
		showExtraPlunder = _showExtraPlunder;
		showExtraPlunderTutorial = _showExtraPlunderTutorial;
		shipLevelForNewsFeed = _enemyShipLevel.ToString();

		bool showTop = true;
			
		if ( _won)
		{
			showSkull=true;
			InstanceManager.PlunderManager.ResetPlundersUsed();
			// The reopen flag is true when either extra plunder or its tutorial is requested.
			ShowPlunderPopup (showExtraPlunder||showExtraPlunderTutorial, _shareIsAllowed);
		}
		else
		{
			PopupBattleResult _popup = InstanceManager.PopupFactory.GetPopupBattleResult();
			_popup.ExternalViewUI = this;
			_popup.SetPopup(roomsUsage, enemyRoomsUsage);
			InstanceManager.PopupManager.EnqueuePopup(_popup);
		}

		if (showTop)
			EventManager.Instance.DispatchEvent(EventManager.EventName.UIShowTop);
	}
	
	/// <summary>
	/// Picks up to _amount non-special rooms by activation count, highest first. Each pass scans
	/// all keys and takes the largest count not yet chosen; a strict comparison keeps the first key
	/// met on ties.
	/// </summary>
	private List<RoomData> GetMostUsedRooms(Dictionary<RoomData,int> _rooms, int _amount)
	{
		List<RoomData> retObj = new List<RoomData>();
		if (_rooms!=null)
		{
            RoomData roomData;
            
			if (_rooms.Count<_amount)
				_amount = _rooms.Count;
			
			// Example: counts {A:5, B:2, C:5, S:9} with S special and _amount 3 give A and C (in
			// enumeration order), then B. S is never picked, and when fewer non-special rooms
			// exist a pass adds nothing, so the list can be shorter.
			for(;_amount>0;_amount--)
			{
				int max = -1;
				roomData = null;
				foreach( RoomData rd in _rooms.Keys)
				{
					if ( _rooms[rd]>max && !retObj.Contains(rd) && !rd.IsSpecial())
					{
						max = _rooms[rd];
						roomData = rd;
					}
				}

				if (roomData!=null)
				{
					retObj.Add(roomData);
				}
			}
		}
		return retObj;
	}
	
	/// <summary>
	/// Fills both player panels of the PvP results popup, the local player from user data and the
	/// rival from the enemy config. The reason code is mapped to a popup reason, and the popup is
	/// set up as victory or defeat before it is queued.
	/// </summary>
	private void OpenPopupPvPBattleResults(bool won, int _reason, SceneManager.PvPPlayerInfo pvpUserInfo, SceneManager.PvPPlayerInfo pvpRivalInfo)
	{
		PopupPvPBattleResults popup = InstanceManager.PopupFactory.GetPopupPvPBattleResults();
		FacebookManager fbManager = InstanceManager.FacebookManager;
		string id = string.Empty;
		
		// A logged-in local player is identified by "me"; otherwise the id stays empty.
		if ( fbManager.IsLoggedIn() )
		{
			id = "me";
		}
		
		string userName = InstanceManager.MyUserData.userName;
		ShipData userShipData = InstanceManager.MyUserData.currentShip;
		
		popup.SetPlayer1Info( userName, id) ;
		popup.SetPlayer1ShipInfo(userShipData, GetMostUsedRooms(roomsUsage,3));



		// Rank and score are set only when the server sent info for that player.
		if(pvpUserInfo!=null) {
			popup.SetPlayer1Rank(pvpUserInfo.GetRank(), pvpUserInfo.HasPromoted(), pvpUserInfo.HasDemoted());
			popup.SetPlayer1Score(pvpUserInfo.GetCurrentScore(),pvpUserInfo.GetDeltaScore());
		}



		PvPFlowManager.EnemyPlayerConfig enemyPlayerConfig = InstanceManager.PvPFlowManager.enemyPlayerConfig;
		
		id = enemyPlayerConfig.facebookId;
		userName = enemyPlayerConfig.name;
		userShipData = enemyPlayerConfig.ship;
		
		popup.SetPlayer2Info(userName, id) ;
		popup.SetPlayer2ShipInfo(userShipData, GetMostUsedRooms(enemyRoomsUsage,3));



		if(pvpRivalInfo!=null) {
			popup.SetPlayer2Rank(pvpRivalInfo.GetRank(), pvpRivalInfo.HasPromoted(), pvpRivalInfo.HasDemoted());
			popup.SetPlayer2Score(pvpRivalInfo.GetCurrentScore(),pvpRivalInfo.GetDeltaScore());
		}
		
		// Reason 2 maps to Retreat, 3 to Disconnected, and any other code keeps KO.
		PopupPvPBattleResults.EReason popupReason = PopupPvPBattleResults.EReason.KO;
		switch( _reason )
		{
		case 2:
			popupReason = PopupPvPBattleResults.EReason.Retreat;
			break;
		case 3:
			popupReason = PopupPvPBattleResults.EReason.Disconnected;
			break;
		}
		
		if (won)
		{
			string unopenedChestRawTransaction = null;
			// A bonus chest transaction is attached only for a real PvP fight while fighting in a
			// league; otherwise it stays null.
			if ( InstanceManager.PvPFlowManager.IsFakePvP == false && InstanceManager.LeaguesManager.GetState() == LeaguesManager.EState.FIGHTING_IN_A_LEAGUE )
			{
				unopenedChestRawTransaction = InstanceManager.LeaguesManager.GetBonusRawTransactionOfEndOfBattleWon();
			}

			popup.SetupVictory(popupReason,unopenedChestRawTransaction);
		}
		else
		{
			popup.SetupDefeat(popupReason);
		}
		
		popup.onClosed = OnPopupPvPBattleResultsClosed;
		InstanceManager.PopupManager.EnqueuePopup(popup);
	}
	
	/// <summary>
	/// A victory continues to the plunder popup, without the skull and with sharing allowed, and
	/// shows the top bar. A defeat ends the battle.
	/// </summary>
	private void OnPopupPvPBattleResultsClosed(Popup popup)
	{		
		if (popup!=null)
		{
			PopupPvPBattleResults p = popup as PopupPvPBattleResults;
			if (p!=null)
			{
				if (p.IsVictory)
				{
					// If there is no plunder manager, closing a victory popup does nothing
					// further.
					if (InstanceManager.PlunderManager!=null)
					{
						showSkull=false;
						InstanceManager.PlunderManager.ResetPlundersUsed();
						shareInPlunderIsAllowed = true;
						ShowPlunderPopup(showExtraPlunder||showExtraPlunderTutorial,shareInPlunderIsAllowed);
						
						EventManager.Instance.DispatchEvent(EventManager.EventName.UIShowTop);
					}
				}
				else
				{
					EndBattle();
				}
				
				p = null;
			}
		}
	}
	
	/// <summary>
	/// Exit cleanup shared by SkipBattle and the PvP end path: re-enables NGUI input, disconnects
	/// the real-time network and switches the user to hangar mode.
	/// </summary>
	private void OnExitSceneTransitionDone()
	{
		UICamera uic=uiCamera.GetComponent<UICamera>();
		if (uic != null)
			uic.EnableAllInput();

		if (RealTimeNetwork.Instance != null)
			RealTimeNetwork.Instance.Disconnect();

		if (InstanceManager.MyUserData != null)
			InstanceManager.MyUserData.mode=UserData.EGameMode.HANGAR;
	}
	
	/// <summary>
	/// The stored skip callback runs only after the exit cleanup.
	/// </summary>
	private void OnSkipBattleDone()
	{
		OnExitSceneTransitionDone();

		if (onSkipBattleDone!=null)
		{
			onSkipBattleDone();
		}
	}

	/// <summary>
	/// Entry point when a fight ends: closes any open retreat popup, switches the pause menu to map
	/// mode and starts the delayed end-game coroutine.
	/// </summary>
	public void NotifyEndFight(EndFight ef)
	{
		if (retreatPopup!=null && retreatPopup.IsClosed()==false)
			retreatPopup.Close(false);
		
		if (topUI!=null)
			topUI.SetPauseMenuMode(SettingsUI.EMode.Map);
		
		StartCoroutine(DelayedEndGame(ef.reason, ef.winner, ef.pvpUserInfo, ef.pvpRivalInfo));

		// Win and loss totals are updated right away, before the coroutine's delay has passed.
		if ( ef.winner == InstanceManager.RequestNetwork.i_uid )
			InstanceManager.MyUserData.totalWins++;
		else 
			InstanceManager.MyUserData.totalLosses++;
	}
	#endregion

	//==================================================

	#region CUSTOM_EVENT_LISTENER

	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
	{
		// Routes each subscribed event to its handler; a cast that fails gives null, and most
		// branches use the result without a check.
		switch (type)
		{
		case EventManager.EventName.ShipBehaviourStart: 
		{
			ShipControllerStart ess = ev as ShipControllerStart;
			break;
		}
		case EventManager.EventName.ShipStart:
		{
			ShipStart ess = ev as ShipStart;
			CreateShipContextHUD(ess.ship);
			break;
		}
		case EventManager.EventName.SlotStart:
		{
			SlotStart ess = ev as SlotStart;
			// Context HUDs are made only for occupied, non-special rooms.
			if (ess.slot.roomView!=null && 
			    ess.slot.roomView.model.roomData.type != RoomData.ERoomType.EMPTY &&
			    ess.slot.roomView.model.IsSpecial()==false)
				CreateSlotContextHUD(ess.slot);
			break;
		}
		case EventManager.EventName.DroneCommand:
		{
			DroneCommand dc = ev as DroneCommand;
			// Only the "start" drone command creates a HUD.
			if (dc.command=="start")
			{
				CreateDroneContextHUD(dc.drone);
			}
			break;
		}
		case EventManager.EventName.RoomActivated:
		{
			RoomActivated ra = ev as RoomActivated;
			RoomData rd = ra.room.model.roomData;
			
			// Ownership against the current player id decides which counter is bumped; the first
			// activation adds 0 and then increments it to 1.
			if ( InstanceManager.CurrentSceneManager.GetCurrentPlayerId() == ra.room.model.owner )
			{
				if(!roomsUsage.ContainsKey(rd))
					roomsUsage.Add(rd, 0);
				
				roomsUsage[rd] ++;
			}
			else
			{
				if(!enemyRoomsUsage.ContainsKey(rd))
					enemyRoomsUsage.Add(rd, 0);
				
				enemyRoomsUsage[rd] ++;
			}
			break;
		}
		
		case EventManager.EventName.MissileCommand:
		{
			MissileCommand mc = ev as MissileCommand;
			switch( mc.command )
			{
			case MissileCommand.ECommand.BLOCKED:
			{
				// The text is placed at the missile: world to screen through the main camera, then
				// screen to UI world through uiCamera. The Vector2 drops the screen depth, so the
				// point is computed at depth zero.
				GameObject raisingTextObject = NGUITools.AddChild(slotContextsRoot, raisingTextPrefab);

				Vector2 screenPosition = Camera.main.WorldToScreenPoint(mc.missile.transform.position);
				raisingTextObject.transform.position = uiCamera.ScreenToWorldPoint(screenPosition);

				RaisingText raisingText = raisingTextObject.GetComponent<RaisingText> ();
				raisingText.SetMode(RaisingText.Mode.BLOCKED);
				break;
			}
			case MissileCommand.ECommand.INTERCEPTED:
			{
				GameObject raisingTextObject = NGUITools.AddChild(slotContextsRoot, raisingTextPrefab);
				
				Vector2 screenPosition = Camera.main.WorldToScreenPoint(mc.missile.transform.position);
				raisingTextObject.transform.position = uiCamera.ScreenToWorldPoint(screenPosition);
				
				RaisingText raisingText = raisingTextObject.GetComponent<RaisingText> ();
				raisingText.SetMode(RaisingText.Mode.INTERCEPTED);
				break;
			}

			}
			
			break;
		}

		case EventManager.EventName.RoomDestroyed:
		{
			RoomDestroyed rd = ev as RoomDestroyed;
			if ( rd.room != null)
			{
				RoomDestroyedFlash();
			}
			break;
		}	

		case EventManager.EventName.UIFadeEvent:
		{
			UIFadeEvent _e=ev as UIFadeEvent;
			if(_e!=null)
			{
				OnCustomFadeEvent(_e);
			}
			break;
		}

		case EventManager.EventName.ShipsCollision:
		{
			ShipsCollision sc = ev as ShipsCollision;
			// The red flash plays only when the second ship in the collision belongs to the local
			// user.
			if ( sc.ship2.model.owner == InstanceManager.RequestNetwork.i_uid )
			{
				ShipCollisionFlash();
			}
			break;
		}

		default:
			// nothing
			break;
		}
	}
	#endregion

	//==================================================

	#region FLASHES
	public void RoomDestroyedFlash()
	{
		// Alpha tweens from 1 to 0 over 0.5 s; the one-shot finish handler hides the texture
		// again.
		whiteFlash.enabled=true;
		
		TweenAlpha tweenAlpha = TweenAlpha.Begin(whiteFlash.gameObject, 0.5f, 0.0f);
		tweenAlpha.from = 1f;
		EventDelegate.Add(tweenAlpha.onFinished, delegate() {
			whiteFlash.enabled=false;
		}, true);
	}

	public void ShipCollisionFlash()
	{
		// Same fade as the white flash, on the red texture.
		redFlash.enabled=true;
		
		TweenAlpha tweenAlpha = TweenAlpha.Begin(redFlash.gameObject, 0.5f, 0.0f);
		tweenAlpha.from = 1f;
		EventDelegate.Add(tweenAlpha.onFinished, delegate() {
			redFlash.enabled=false;
		}, true);
	}
	#endregion

	//==================================================

	#region SKIP_AND_END_BATTLE
	public void SkipBattle(EventDelegate.Callback _onSkipBattleDone)
	{
		// Stores the callback, then runs the exit cleanup and the callback at once.
		onSkipBattleDone=_onSkipBattleDone;
		OnSkipBattleDone();
	}
	
	public void EndBattle()
	{
		// Hides the defeat curtain if it is still up. PvP runs the exit cleanup and fades to the
		// current settlement; other flows dispatch PlunderFinished and tell the world map that
		// results are over.
		if (InstanceManager.MyUserData!=null)
		{
			if(UISceneController.Instance.IsPopupsCurtainBottomOn())
			{
				UISceneController.Instance.HidePopupsCurtainBottom(TRANSITION_TO_RESULTS_TIME);
			}

			if ( InstanceManager.MyUserData.GetFlowSite() == UserData.EFlowSite.PVP)
			{
				OnExitSceneTransitionDone();
				
				StartFadeOut(EFadeReason.GoToCurrentSettlement);
			}
			else
			{
				if(UISceneController.Instance != null)
					EventManager.Instance.DispatchEvent(EventManager.EventName.PlunderFinished);

				if(worldMapAndNavigationController!=null)
				{
					worldMapAndNavigationController.Battle_NotifyResultsIsOver();
				}
			}

			if (topUI!=null)
				topUI.SetPauseMenuMode(SettingsUI.EMode.Map);
		}
		
		// bugfix CR-1580
		HideMainFeedbackText();
		ClearMainFeedbackIcons();
	}
	
	#endregion

	//==================================================

	#region COUNTDOWN AND INTRO FIGHT CONTROL
	public void StartCountdown(float t, EventDelegate.Callback onStartFightDone = null)
	{
		countdown.SetActive(true);

		countdownText.Tid = "TID_BATTLE_STUDY_OPPONENT";
		SetCountdown(t);

		this.onStartFightDone = onStartFightDone;

		IntroFightControl(t*0.75f);
	}


	/// <summary>
	/// Starts the intro with no delay, and in the top UI sets the standard PvE pause menu and hides
	/// the danger level.
	/// </summary>
	public void StartFight(EventDelegate.Callback onStartFightDone = null)
	{
		this.onStartFightDone = onStartFightDone;

		// set the standard pause menu
		if (topUI != null)
		{
			topUI.gameObject.SetActive(true);
			topUI.SetPauseMenuMode(SettingsUI.EMode.Pve);
			topUI.SetPauseIsVisible(true);
			topUI.SetDangerLevelIsVisible(false);
		}

		IntroFightControl();
	}


	/// <summary>
	/// Places each root off-screen, then tweens it back. The control root is moved 700 units down,
	/// the pause root one screen height up and the info roots one screen width left and right.
	/// </summary>
	void IntroFightControl(float delay = 0)
	{
		UIRoot uiRoot = NGUITools.FindInParents<UIRoot>(gameObject);
		// Screen width in UI units is activeHeight times the aspect ratio; with activeHeight 720
		// on 1920x1080 it is 720 * 1.777… = 1280 after truncation.
		int uiWidth = (int)(uiRoot.activeHeight * ((float)Screen.width / (float)Screen.height));

		controlRoot.SetActive(true);
		Vector3 controlRootInitialPos = controlRoot.transform.localPosition;
		controlRoot.transform.localPosition = controlRoot.transform.localPosition + (Vector3.down * 700);

		if (pauseButtonRoot!=null)
		{
			pauseButtonRoot.transform.localPosition = (Vector3.up * uiRoot.activeHeight);
		}

		if (playerInfoRoot!=null)
		{
			playerInfoRoot.transform.localPosition = (Vector3.left * uiWidth);
		}

		enemyInfoRoot.transform.localPosition = (Vector3.right * uiWidth);

		TweenPosition tp;

		float animationTime = 0.5f;
		tp = TweenPosition.Begin(controlRoot, animationTime, controlRootInitialPos);
		tp.delay = delay * 0.75f;
		// ignoreTimeScale false makes the slide-ins follow Time.timeScale, so they stop while the
		// game is paused.
		tp.ignoreTimeScale = false;
		// The one-shot finish handler runs onStartFightDone once the controls are in place.
		EventDelegate.Add(tp.onFinished, OnIntroShipControl, true);

		if (pauseButtonRoot!=null)
		{
			if (topUI!=null)
				topUI.SetPauseIsVisible(false);
			
			if( pauseBtn != null)
			{
				// The pause button shows only when the retreat button will not.
				pauseBtn.SetActive(!showRetreatBtn);
			}
			
			pauseButtonRoot.SetActive(true);
			tp = TweenPosition.Begin(pauseButtonRoot, animationTime, Vector3.zero);
			tp.delay = delay * 0.5f;
			tp.ignoreTimeScale = false;
		}

		if (playerInfoRoot!=null)
		{
			playerInfoRoot.SetActive(true);
			tp = TweenPosition.Begin(playerInfoRoot, animationTime, Vector3.zero);
			tp.delay = delay * 0.5f;
			tp.ignoreTimeScale = false;
		}

		// Unlike the other roots, enemyInfoRoot is required here.
		enemyInfoRoot.SetActive(true);
		tp = TweenPosition.Begin(enemyInfoRoot, animationTime, Vector3.zero);
		tp.delay = delay * 0.5f;
		tp.ignoreTimeScale = false;
	}


	/// <summary>
	/// Runs the start-fight callback at most once, then clears it.
	/// </summary>
	public void OnIntroShipControl()
	{
		if (onStartFightDone != null)
		{
			onStartFightDone();

			onStartFightDone = null;
		}
	}


	public void SetCountdown(float f)
	{
		// Shows the truncated value plus one: 2.3 shows 3, 0.4 shows 1 and 3.0 shows 4.
		countdownNumber.text = ((int)f + 1).ToString();
	}
	
	/// <summary>
	/// Hides the countdown and, when retreat is allowed, drops the retreat button from 200 units
	/// above into its place, hiding the top UI's pause.
	/// </summary>
	public void StopCountdown()
	{
		countdown.SetActive(false);

		// show the retreat button
		if (retreatBtn!=null && showRetreatBtn)
		{
			retreatBtn.SetActive(true);
			Transform retreatBtnTransform = retreatBtn.transform;
			Vector3 lp = retreatBtnTransform.localPosition;
			Vector3 lpAux = lp + (Vector3.up*200);
			retreatBtnTransform.localPosition = lpAux;
			
			TweenPosition tp = TweenPosition.Begin(retreatBtn, 0.5f, lp);
			tp.ignoreTimeScale = false;

			if (topUI!=null)
				topUI.SetPauseIsVisible(false);
		}
	}
	#endregion

	//==================================================

	#region CONTEXT_HUD
	void CreateShipContextHUD(ShipView ship)
	{
		// Creates a ship HUD that follows the ship's target object if it has one, else the ship.
		// Taps and drag-overs go to ShipControl, with the HUD passed as the "go" argument.
		GameObject shipContextHud = NGUITools.AddChild(slotContextsRoot, contextHUDPrefab);	
		Follow3D f = shipContextHud.GetComponent<Follow3D>();
		if (ship.shipTarget!=null)
			f.follow = ship.shipTarget.transform;
		else 
			f.follow = ship.transform;
		f.uiCam= uiCamera;
		
		ContextHUD context = shipContextHud.GetComponent<ContextHUD> ();
		context.SetShip ( ship );
		
		UIEventListener.Get(shipContextHud).onClick += shipControl.OnTapShip;
		
		UIEventTrigger shipContextHudET = shipContextHud.GetComponent<UIEventTrigger>();
		// The drag-over delegate is bound by method name, so the name must match a method on
		// ShipControl.
		EventDelegate dragOverEvent = new EventDelegate(shipControl,"OnDragOverShip");
		dragOverEvent.parameters[0] = new EventDelegate.Parameter( context.gameObject, "go");
		shipContextHudET.onDragOver.Add(dragOverEvent);
	}
	
	/// <summary>
	/// Room HUDs follow the slot's room anchor; attack slots sit 0.45 units above it, defense slots
	/// 0.45 below, and other slot types keep the prefab offset.
	/// </summary>
	void CreateSlotContextHUD(SlotView slot)
	{
		GameObject roomContextHud = NGUITools.AddChild(slotContextsRoot, contextHUDPrefab);	
		Follow3D f = roomContextHud.GetComponent<Follow3D>();
		f.follow = slot.roomAnchor;
		switch(slot.slotType)
		{
		case SlotView.ESlotType.ATTACK:
		{
			f.offset = Vector3.up * 0.45f;
			break;
		}
		case SlotView.ESlotType.DEFENSE:
		{
			f.offset = Vector3.down * 0.45f;
			break;
		}
		}
		f.uiCam = uiCamera;
		
		ContextHUD context = roomContextHud.GetComponent<ContextHUD> ();
		context.SetRoom(slot.roomView);
		// The slot's context distance is passed on to the HUD.
		context.SetDistanceToSlot(slot.contextDistance);
		
		UIEventListener.Get(roomContextHud).onClick += shipControl.OnTapRoom;
		
		UIEventTrigger hudET = roomContextHud.GetComponent<UIEventTrigger>();
		EventDelegate dragOverEvent = new EventDelegate(shipControl,"OnDragOverRoom");
		dragOverEvent.parameters[0] = new EventDelegate.Parameter( context.gameObject, "go");
		hudET.onDragOver.Add(dragOverEvent);
	}
	
	/// <summary>
	/// Drone HUDs are given the currently saved room so their target view matches the player's
	/// current selection.
	/// </summary>
	void CreateDroneContextHUD(DroneView dr)
	{
		GameObject droneContextHud = NGUITools.AddChild(slotContextsRoot, contextHUDPrefab);
		ContextHUD context = droneContextHud.GetComponent<ContextHUD> ();
		context.SetDrone (dr);
		ShipControl shipControl= this.shipControl.GetComponent<ShipControl> ();
		if(shipControl!=null)
		{
			context.OnRoomSelected(shipControl.savedRoom);
			context.CheckTargetView();
		}
		Follow3D f = droneContextHud.GetComponent<Follow3D>();
		f.follow = dr.transform;
		f.uiCam= uiCamera;
		
		UIEventListener.Get(droneContextHud).onClick += this.shipControl.OnTapDrone;
		
		UIEventTrigger droneContextHudET = droneContextHud.GetComponent<UIEventTrigger>();
		EventDelegate dragOverEvent = new EventDelegate(this.shipControl,"OnDragOverDrone");
		dragOverEvent.parameters[0] = new EventDelegate.Parameter( context.gameObject, "go");
		droneContextHudET.onDragOver.Add(dragOverEvent);
	}
	#endregion

	//==================================================

	#region TUTORIAL
	
	public void SetWorldMapAndNavigationController( WorldMapAndNavigationController _value )
	{
		// The world map controller receives the PvE result and reward notifications; while it is
		// null those steps are skipped.
		worldMapAndNavigationController = _value;
	}
	
	public RoomButtonSpecial GetRoomButtonSpecial()
	{
		// Null when there is no ShipControl.
		return shipControl != null ? shipControl.SpecialRoom : null;
	}
	
	/// <summary>
	/// Returns the button at that position in the sorted HUD list, or null when the index is
	/// outside the scanned button array.
	/// </summary>
	public RoomButton GetRoomButtonByHudIndex( int _index )
	{
		RoomButton retObj = null;
		RoomButton[] _buttons = RoomButtons;
		if ( _buttons != null )
		{
			if ( ( _index > -1 ) && ( _index < _buttons.Length ) )
			{
				List<RoomButton> roomButtons = GetRoomButtonsSortedInHud();
				retObj = roomButtons[_index];
			}
		}
		return retObj;
	}
	
	/// <summary>
	/// Built once: drops missing buttons, room-less buttons and special rooms, then sorts by each
	/// button's parent local position.
	/// </summary>
	public List<RoomButton> GetRoomButtonsSortedInHud()
	{
		if ( roomButtonsSortedInHud == null )
		{
			RoomButton[] arrayRoomButtons = RoomButtons;
			if ( arrayRoomButtons != null )
			{
				roomButtonsSortedInHud = new List<RoomButton>();
				int counter;
				int length = arrayRoomButtons.Length;
				for( counter = 0; counter < length; counter ++)
				{
					// don't include ugly ( no room / not in "my" ship ) and special room here
					if(arrayRoomButtons[counter] != null && arrayRoomButtons[counter].room != null && !arrayRoomButtons[counter].room.IsSpecial())
						roomButtonsSortedInHud.Add(arrayRoomButtons[counter]);
				}
				
				// Example: parents at (0,10), (5,10) and (0,0) sort as (0,10), (5,10), (0,0):
				// higher y first, then lower x.
				roomButtonsSortedInHud.Sort( delegate( RoomButton r1, RoomButton r2 )
                {
					return SortPositions( r1.transform.parent.transform.localPosition, r2.transform.parent.transform.localPosition ); 
				});
			}
		}
		
		return roomButtonsSortedInHud;
	}
	
	/// <summary>
	/// Linear search giving the first sorted index whose room id matches, or -1.
	/// </summary>
	public int GetHudIndexByRoomId( int _roomId )
	{
		int retObj = -1;
		List<RoomButton> roomButtons = GetRoomButtonsSortedInHud();
		if ( roomButtons != null )
		{
			int counter;
			int length = roomButtons.Count;
			for( counter = 0; (counter < length) && (retObj==-1); counter ++)
			{
				if ( roomButtons[counter].room.roomId == _roomId )
				{
					retObj = counter;
				}
			}
		}
		return retObj;
	}
	
	/// <summary>
	/// Finds a button by room model identity in the sorted list; null if none.
	/// </summary>
	public RoomButton RoomModelToRoomButton( RoomModel roomModel )
	{
		RoomButton retObj = null;
		List<RoomButton> roomButtons = GetRoomButtonsSortedInHud();
		if ( roomButtons != null )
		{
			int counter;
			int length = roomButtons.Count;
			for( counter = 0; (counter < length) && (retObj == null); counter ++)
			{
				if ( roomButtons[counter].room == roomModel )
				{
					retObj = roomButtons[counter];
				}
			}
		}
		return retObj;
	}
	
	
	/// <summary>
	/// Keeps the room HUDs owned by owner, sorts them left to right by local x and returns the one
	/// at index, or null when out of range.
	/// </summary>
	public ContextHUD GetSlotContextByHudIndex( long owner, int index )
	{
		ContextHUD retObj = null;
		
		if ( contextHUDs == null)
			contextHUDs = FindObjectsOfType<ContextHUD>();
		
		if ( contextHUDs != null && ( index > -1 ) && ( index < contextHUDs.Length ) )
		{
			//sort first
			List<ContextHUD> chsorted = new List<ContextHUD>();
			int counter;
			int length = contextHUDs.Length;
			for( counter = 0; counter < length; counter ++)
			{
				// checking the owner
				if(contextHUDs[counter].room != null && 
				   contextHUDs[counter].room.model.owner == owner
				   )
				   chsorted.Add(contextHUDs[counter]);
			}
			chsorted.Sort( delegate( ContextHUD x, ContextHUD y )
			{
				return SortPositionsHorizontally( x.transform.localPosition, y.transform.localPosition ); 
			});
			
			if ( ( index > -1 ) && ( index < chsorted.Count ) )
			{
				retObj = chsorted[index];			
			}
		}
		return retObj;
	}
	
	/// <summary>
	/// Comparator for List.Sort: a higher y comes first, and equal y falls back to the horizontal
	/// order.
	/// </summary>
	int SortPositions( Vector3 _pos1, Vector3 _pos2 )
	{
		float _pos1y = _pos1.y;
		float _pos2y = _pos2.y;
		
		//(prioridad de "y" sobre "x")
		if(_pos1y>_pos2y) 
			return -1;
		else if(_pos1y<_pos2y)
			return 1;
		else
			return SortPositionsHorizontally( _pos1, _pos2 );
	}
	
	/// <summary>
	/// Ascending by x; equal x returns 0, so the sort may leave those in any order.
	/// </summary>
	int SortPositionsHorizontally( Vector3 _pos1, Vector3 _pos2 )
	{
		float _pos1x = _pos1.x;
		float _pos2x = _pos2.x;
		if ( _pos1x == _pos2x )
			return 0;
		else if( _pos1x < _pos2x )
			return -1;
		else
			return 1;
	}
	
	/// <summary>
	/// Enables or disables each button's BoxCollider; special rooms are touched only when
	/// _alsoSpecialRoom is true.
	/// </summary>
	public void SetAllRoomButtonsAreClickable(bool _value, bool _alsoSpecialRoom)
	{
		RoomButton[] _buttons = RoomButtons;
		if ( _buttons != null )
		{
			int counter;
			int length = _buttons.Length;
			for( counter = 0; counter < length; counter ++)
			{
				if (_alsoSpecialRoom || !_buttons[counter].room.IsSpecial() )
				{
					BoxCollider collider = _buttons[counter].GetComponent<BoxCollider>();
					if ( collider != null )
					{
						collider.enabled = _value;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Opens the top UI's pause popup if there is a top UI.
	/// </summary>
	public void OnPauseBtnClicked()
	{
		if ( topUI != null )
		{
			topUI.OpenPause();
		}
	}

	/// <summary>
	/// The confirmation popup is created and its close handler subscribed only the first time.
	/// Outside PvP the game is frozen with timeScale 0 until the popup closes.
	/// </summary>
	public void OnRetreatBtnClicked()
	{
		if ( retreatPopup == null )
		{
			string title			= Localization.Get("TID_UI_POPUP_RETREAT_TITLE");
			string text				= Localization.Get("TID_UI_POPUP_RETREAT_DESC");
			string acceptLabel		= Localization.Get("TID_BUTTON_CONFIRM");
			
			retreatPopup = InstanceManager.PopupFactory.ShowConfirmationPopupShort(title, text, acceptLabel, string.Empty, OnAcceptRetreat, null, null, false);
			
			retreatPopup.onClosed += OnRetreatPopupClosed;
		}
		// The flag is reset on every open, so only an accept during this showing triggers the
		// retreat.
		retreatAccepted = false;

		if(InstanceManager.MyUserData.GetFlowSite() != UserData.EFlowSite.PVP)
			Time.timeScale = 0;
	}
	
	/// <summary>
	/// Restores time outside PvP, then dispatches RetreatFight only if accept was pressed, clearing
	/// the flag first.
	/// </summary>
	void OnRetreatPopupClosed(Popup _popup)
	{
		if(InstanceManager.MyUserData.GetFlowSite() != UserData.EFlowSite.PVP)
			Time.timeScale = 1f;

		if ( retreatAccepted )
		{
			retreatAccepted = false;
			EventManager.Instance.DispatchEvent( EventManager.EventName.RetreatFight );
		}
	}
	
	void OnAcceptRetreat()
	{
		retreatAccepted = true;
	}

	/// <summary>
	/// Hides the shared tutorial arrow.
	/// </summary>
	public void HideArrow()
	{
		UISceneController.Instance.HideTutorialArrow();
	}
	
	/// <summary>
	/// Points the tutorial arrow at a room button, lifted by half the ready sprite's scaled height;
	/// height 100 at scale 0.8 lifts it by 40.
	/// </summary>
	public void ArrowToRoomButton( int index )
	{
		RoomButton rb = GetRoomButtonByHudIndex( index );
		if ( rb != null )
		{
			// The anchor is created on demand when none is assigned.
			if(arrowAnchor == null)
				arrowAnchor = new GameObject().transform;
			
			Vector3 p = Vector3.zero;
			p.y = rb.readySprite.localSize.y * rb.readySprite.transform.localScale.y / 2;
			arrowAnchor.localPosition = p;
			arrowAnchor.localRotation = Quaternion.identity;
			UISceneController.Instance.ShowTutorialArrow(-1);
			UISceneController.Instance.SetTutorialArrowAtWorldPosition(rb.transform.position, arrowAnchor, true);
		}
	}

	/// <summary>
	/// Points the arrow at a slot HUD from below: the anchor sits half the target sprite's height
	/// down and is turned 180 degrees about z.
	/// </summary>
	public void ArrowToSlotContext( long owner, int index )
	{
		ContextHUD hud = GetSlotContextByHudIndex(owner, index );
		if ( hud != null )
		{
			if(arrowAnchor == null)
				arrowAnchor = new GameObject().transform;

			Vector3 p = Vector3.zero;
			p.y = -(hud.sqTarget.localSize.y * hud.sqTarget.transform.localScale.y) / 2;
			arrowAnchor.localPosition = p;
			Vector3 eulers = Vector3.zero;
			eulers.z = 180; 
			arrowAnchor.localEulerAngles = eulers;
			UISceneController.Instance.ShowTutorialArrow(-1);

			// With a Follow3D the arrow tracks the followed world object; otherwise it is placed
			// at the HUD's current position.
			Follow3D follow3D = hud.GetComponent<Follow3D>();
			if ( follow3D != null )
			{
				UISceneController.Instance.SetTutorialArrowAtTransform(follow3D.follow, arrowAnchor);
			}
			else
			{
				UISceneController.Instance.SetTutorialArrowAtWorldPosition(hud.transform.position, arrowAnchor, true);
			}
		}
	}

	/// <summary>
	/// Gives any running speech task back to the task manager and forgets the callback.
	/// </summary>
	private void ClearSpeech()
	{
		if(speechTask != null)
		{
			if(InstanceManager.TaskManager != null)
			{
				InstanceManager.TaskManager.ReturnTask(speechTask);
			}

			speechTask = null;
		}
		onSpeechDone = null;
	}

	/// <summary>
	/// Any previous speech is cleared first, so at most one speech task and callback are held.
	/// </summary>
	private void ShowSpeech(string _speechSku, EventDelegate.Callback _onSpeechDone = null)
	{
		ClearSpeech();
		
		onSpeechDone = _onSpeechDone;
		
		speechTask = InstanceManager.TaskManager.GetSpeechTaskOptionsSetFromContent(_speechSku, RulesManager.ESpeechPage.P1);
		if ( speechTask != null )
		{
			speechTask.Perform(OnSpeechDone,null);
		}
	}

	/// <summary>
	/// The caller's callback runs before the task is returned and the fields are cleared.
	/// </summary>
	private void OnSpeechDone()
	{
		if ( onSpeechDone != null )
		{
			onSpeechDone();
		}
		ClearSpeech();
	}
	
	/// <summary>
	/// The first call with the tutorial flag plays the extra-plunder speech, whose completion opens
	/// the popup; later calls open it directly.
	/// </summary>
	public void ShowPlunderPopup(bool _reopen, bool _shareIsAllowed)
	{
		shareInPlunderIsAllowed = _shareIsAllowed;
		if ( showExtraPlunderTutorial && !speechExtraPlunderShown )
		{
			ShowSpeech("speech_tutorial_extra_plunder", OnSpeechExtraPlunderDone);
		}
		else
		{
			bool showExtraPlunderNow = showExtraPlunder;
			DoShowPlunderPopup( _reopen, showExtraPlunderNow );
		}
	}
	
	/// <summary>
	/// Loads the plunder popup asynchronously; OnPopupPlunder sets it up from the showExtraPlunder,
	/// showExtraPlunderTutorial, showSkull and share fields.
	/// </summary>
	private void DoShowPlunderPopup( bool _reopen, bool _showExtraPlunder)
	{
		if (InstanceManager.PopupFactory != null)
			InstanceManager.PopupFactory.GetPopupPlunderAsync(OnPopupPlunder);
	}
	
	/// <summary>
	/// Configures the loaded popup and queues it, or waits for an open pause popup to close before
	/// queuing.
	/// </summary>
	void OnPopupPlunder(Popup _popup)
	{
		plunder = _popup as PopupPlunder;
		plunder.SetCreationMode(Popup.ECreationMode.Instantiated);
		
		plunder.SetupPlunder(showExtraPlunder, showExtraPlunderTutorial, shipLevelForNewsFeed, showSkull, shareInPlunderIsAllowed);
		plunder.ExternalViewUI = this;
		
		SettingsUI ui = InstanceManager.PopupManager.GetPopupPauseIsOpened() as SettingsUI;
		if (ui!=null) {
			ui.onClosed += EnqueuePlunder;
		}
		else {
			InstanceManager.PopupManager.EnqueuePopup(plunder);
		}
	}
	
	/// <summary>
	/// Unsubscribes itself first, so the plunder popup is queued once per wait.
	/// </summary>
	void EnqueuePlunder(Popup p) 
	{
		p.onClosed -= EnqueuePlunder;
		InstanceManager.PopupManager.EnqueuePopup(plunder);
	}
	
	/// <summary>
	/// Marks the speech as shown before opening the popup, so the speech is not played again.
	/// </summary>
	private void OnSpeechExtraPlunderDone()
	{
		speechExtraPlunderShown = true;
		DoShowPlunderPopup( true, true );
	}
	
	/// <summary>
	/// Outside PvP, tells the world map that the reward was collected.
	/// </summary>
	public void OnPlunderClicked()
	{
		if ( InstanceManager.MyUserData.GetFlowSite() != UserData.EFlowSite.PVP )
		{
			if(worldMapAndNavigationController!=null)
			{
				worldMapAndNavigationController.Battle_NotifyRewardCollected();
			}
		}		
	}

	/// <summary>
	/// Highlights the HUD holder (the parent) of the indexed room button.
	/// </summary>
	public void TutorialHighlightRoom( int index )
	{
		RoomButton rb = GetRoomButtonByHudIndex(index);
		if ( rb != null )
		{
			Transform hudTransform = rb.transform.parent;
			
			if ( hudTransform != null )
			{
				UISceneController.Instance.TutorialHighlightGameObject(hudTransform.gameObject);
			}
		}
	}

	/// <summary>
	/// Reverses TutorialHighlightRoom for the same index.
	/// </summary>
	public void TutorialUnhighlightRoom( int index )
	{
		RoomButton rb = GetRoomButtonByHudIndex(index);
		if ( rb != null )
		{
			Transform hudTransform = rb.transform.parent;
			
			if ( hudTransform != null )
			{
				UISceneController.Instance.TutorialUnhighlightGameObject(hudTransform.gameObject);
			}
		}
	}

	/// <summary>
	/// Shows a round focus at position with the given radius on both axes; with unlock, the
	/// target's parent is also unlocked for input.
	/// </summary>
	private void PlayTutorialFocus( Transform target, Vector3 position, bool unlock, float radius = 120f, float focusAnimTime = 0f )
	{
        if ( target!= null )
		{
			UISceneController.Instance.ShowTutorialFocusInWorldPos( position, radius, radius, focusAnimTime, 0.7f);
			
			if ( unlock )
			{
				Transform t=target.parent;
				if(t!=null)
					UISceneController.Instance.UnlockGO(t.gameObject);
			}
		}
	}

	/// <summary>
	/// The focus is nudged 0.06 world units above the button's position.
	/// </summary>
	public void TutorialFocusRoom( int index, bool unlock, float focusAnimTime = 0f )
	{
		RoomButton rb = GetRoomButtonByHudIndex(index);
		if ( rb != null ) 
		{
			Vector3 pos=rb.transform.position;
			pos.y+=0.06f;
			PlayTutorialFocus(rb.transform,pos, unlock,120f,focusAnimTime);
		}
	}

	/// <summary>
	/// Focuses on the special room's focus anchor when it has one, else on the button itself.
	/// </summary>
	public void TutorialFocusRoomSpecial( bool unlock, float focusAnimTime = 0f )
	{
		if ( shipControl != null && shipControl.SpecialRoom != null ) 
		{
			Transform target = shipControl.SpecialRoom.transform;
			Vector3 position = shipControl.SpecialRoom.tutorialFocusAnchor != null ? shipControl.SpecialRoom.tutorialFocusAnchor.position : target.position;
			PlayTutorialFocus(target, position, unlock, 120f, focusAnimTime);
		}
	}

	/// <summary>
	/// Focuses the energy bar, at its anchor if set, with 200 instead of the default 120.
	/// </summary>
	public void TutorialFocusEnergy( bool unlock, float focusAnimTime = 0f )
	{
		if ( playerBarsUpdater != null ) 
		{
			Transform target = playerBarsUpdater.energyTutorialFocusAnchor != null ? playerBarsUpdater.energyTutorialFocusAnchor : playerBarsUpdater.transform;
			float diameter = 200f;
			PlayTutorialFocus(target, target.position, unlock, diameter, focusAnimTime);
		}
	}
	#endregion

	//==================================================

	#region UIFADE_EVENTS

	private enum EFadeReason
	{
		/// <summary>
		/// No action after the fade.
		/// </summary>
		None,

		/// <summary>
		/// Load the current settlement once the fade-out ends.
		/// </summary>
		GoToCurrentSettlement
	}


	/// <summary>
	/// Stores the reason, then dispatches a start-out fade event with this as its dispatcher.
	/// </summary>
	private void StartFadeOut(EFadeReason _fadeReason=EFadeReason.None)
	{
		fadeReason=_fadeReason;
		
		UIFadeEvent _fe=UISceneController.GetUIFadeEvent();
		_fe.SetupStartOut(this, true);		
		EventManager.Instance.DispatchEvent(_fe);
	}

	

	
	// custom events
	private void OnEndFadeOut(bool _dispatchedByThis)
	{
		// Acts only on fades this component started, then resets the reason so a later fade does
		// nothing.
		if(_dispatchedByThis)
		{
			switch (fadeReason)
			{
			case EFadeReason.GoToCurrentSettlement:
				InstanceManager.FlowManager.GoToCurrentSettlement();	
				break;
				
			}
			fadeReason=EFadeReason.None;
		}
	}
	
	// UIFadeEvents
	private void OnCustomFadeEvent(UIFadeEvent _ev)
	{
		// Only the FinishOut action is handled; other fade actions are ignored.
		switch(_ev.action)
		{
		case UIFadeEvent.EAction.FinishOut:
			OnEndFadeOut(_ev.dispatcher==this);
			break;
		}
	}
	#endregion

	#region MAIN FEEDBACK TEXT METHODS
	/// <summary>
	/// Loads the feedback text prefab from Resources and adds it as a child. If the prefab is
	/// missing, mainFeedbackText stays null and feedback calls do nothing.
	/// </summary>
	private void GetMainFeedBackText()
	{
		var feedbackText = Resources.Load("Prefabs/UI/Battle/MainFeedBackTextController") as GameObject;
		if(feedbackText!=null)
		{
			GameObject _mainFB=NGUITools.AddChild(gameObject, feedbackText);
			mainFeedbackText=_mainFB.GetComponentInChildren<MainFeedBackTextController>();
			feedbackText = null;
		}
	}
	
	/// <summary>
	/// Forwards text, optional icon and ownership flag to the controller with the fixed display
	/// time.
	/// </summary>
	public void ShowMainFeedbackText(SSString _value, GameObject _item = null, bool _ownsItem = false)
	{
		if(mainFeedbackText!=null)
		{
			mainFeedbackText.ShowMainFeedBackText(_value, _item, _ownsItem, MAIN_FEEDBACK_TEXT_TIME);
		}
	}
	private void HideMainFeedbackText()
	{
	}
	private void OnMainFeedbackDone()
	{
	}

	/// <summary>
	/// Destroys every cached icon still alive and empties the cache, keeping the dictionary for
	/// reuse.
	/// </summary>
	private void ClearMainFeedbackIcons()
	{
		if(mainFeedbackIcons!=null)
		{
			foreach(KeyValuePair<string, GameObject> _rs in mainFeedbackIcons)
			{
				if(_rs.Value!=null)
				{
					GameObject.Destroy(_rs.Value);
				}
			}
			mainFeedbackIcons.Clear();
		}
	}

	/// <summary>
	/// Returns the cached icon for the key, or null when nothing is cached.
	/// </summary>
	private GameObject GetMainFeedbackIcon(string _key)
	{
		GameObject _ret = null;
		if(mainFeedbackIcons!=null)
		{
			if(mainFeedbackIcons.ContainsKey(_key))
			{
				_ret = mainFeedbackIcons[_key];
			}
		}
		return _ret;
	}

	/// <summary>
	/// Caches an icon under a key; an existing icon under that key is destroyed and replaced.
	/// </summary>
	private void StoreMainFeedbackIcon(string _key, GameObject _go)
	{
		if(mainFeedbackIcons==null)
		{
			mainFeedbackIcons = new Dictionary<string, GameObject>();
		}

		if(mainFeedbackIcons.ContainsKey(_key))
		{
			GameObject.Destroy(mainFeedbackIcons[_key]);
			mainFeedbackIcons[_key] = _go;
		}
		else
		{
			mainFeedbackIcons.Add(_key, _go);
		}
	}

	// import methods
	public void ShowMainFeedbackIconForHazard(string _hazardSku)
	{
		// Unknown hazard skus do nothing. Otherwise the cached icon is reused or a new signal is
		// created and cached, and it is shown with the hazard's name text.
		DefinitionNode _hazardDef=DefinitionsManager.Instance.GetDefinitionFromCategory("hazards", _hazardSku);
		if(_hazardDef!=null)
		{
			GameObject _hazardIcon = GetMainFeedbackIcon(_hazardSku);
			if(_hazardIcon==null)
			{
				_hazardIcon = InstanceManager.ResourcesCatalog.CreateWorldMapHazardSignal(_hazardSku, true);
				StoreMainFeedbackIcon(_hazardSku, _hazardIcon);
			}
			
			SSString _value = SSString.GetSSStringTemp(0);	
			_value.Tid=RulesManager.Instance.GetHazardTidName(_hazardDef);
			ShowMainFeedbackText(_value, _hazardIcon);
		}
	}
	#endregion

}
