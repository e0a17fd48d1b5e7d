/*
 * Runs the city scene's UI. It registers the scene buttons and decides which ones are visible and
 * enabled. It moves the city camera between the main view and the hangar, opens the world map, the
 * arena ranking popup and the arena match search, and walks the player through tutorials.
 * ExtendedStart wires listeners and buttons, reads whether the current node has a hangar and
 * tavern, and enters the InitCamera state. Each ExtendedUpdate then runs that state machine, the
 * tutorial countdown, the city-name hide timer and the map light controller. Tutorial steps change
 * only through SetTutorialStep, which runs the exit actions of the old step before the entry
 * actions of the new one.
 */
using UnityEngine;
using System.Collections.Generic;

public class CityUI : UIMonoBehaviour {
	
	// CONSTANTS
	private const float TRANSITION_DURATION = 0.25f;
	
	/// <summary>
	/// None lasts until ExtendedStart ends. InitCamera waits for the camera to become ready.
	/// Running keeps the UI flow task flag in sync every frame.
	/// </summary>
	private enum EState {
		None,
		InitCamera,
		Running
	};

	/// <summary>
	/// Declaration order does not drive progression; the switch in AdvanceTutorialStep does.
	/// InHangar, InMap, WaitForArenaFight and WaitForUserInTavern have no entry action here and are
	/// left only through other calls or events.
	/// </summary>
	private enum ETutorialStep {
		None,
		WaitForEnterInMainView,
		GoToHangarAutomatically,
		TeachHangarButton,
		InHangar,
		PresentMap,
		TeachMapButton,
		InMap,
		TeachShopButton,
		TeachArenaButton,
		ShowArenaRanking,
		PresentArenaRules,
		TeachArenaFightButton,
		WaitForArenaFight,
		CongratsArenaFight,
		FinishArenaTutorial,
		TeachTavernButton,
		WaitForUserInTavern,
	};
		
	private CityCamera cityCamera;

    private Popup popup;

	/// <summary>
	/// Every entry is shown, hidden, faded and enabled as a group. UpdateButtonsDisability looks up
	/// each button's scene ID to decide whether it is enabled.
	/// </summary>
	public List<SSButtonScene> mainButtons = new List<SSButtonScene>();
	
	public SSButtonScene arenaButton;
	public SSButtonScene hangarButton;
	public SSButtonScene tavernButton;
	public SSButtonScene mapButton;
	
	public BoxCollider noButtonCollider;
	
	public AudioClip music;
	
	/// <summary>
	/// Defaults to true and is overwritten in ExtendedStart only when a node sku is known.
	/// IsButtonIdInThisSettlement reads this cached value rather than querying again.
	/// </summary>
	bool hasHangar = false;
	
	public UILabel cityNameLabel;
	/// <summary>
	/// Counts up only after the typewriter has finished; once it passes 2 seconds the welcome label
	/// is hidden.
	/// </summary>
	float cityNameTimer = 0.0f;
	bool cityNameStartCount = false;
	TypewriterEffect cityNameTypeWritter;
	
	/// <summary>
	/// Set when the arena is requested while in the hangar, and consumed by OnBackFromHangarDone
	/// once the camera is back in the main view.
	/// </summary>
	bool needsToOpenArena = false;

	/// <summary>
	/// Holds whatever the last OnArenaBtn call obtained, possibly null. The arena tutorial steps
	/// switch this popup between Locked, TeachFight and Normal modes.
	/// </summary>
	private RankingsPopup arenaRankingPopup;
	/// <summary>
	/// Created lazily by GetCityTavernLightController and torn down by hand in ExtendedOnDestroy.
	/// </summary>
	private CityTavernLightController cityTavernLigthController;

	private CityUI.ETutorialStep currentTutorialStep = CityUI.ETutorialStep.None;
	private SpeechTask tutorialSpeechTask = null;
	/// <summary>
	/// Countdown in seconds that every step change resets to zero. Only ShowArenaRanking sets it,
	/// to 2.0, and TutorialUpdate advances that step when it runs out.
	/// </summary>
	private float tutorialTime = 0.0f;

	private WorldMapLightController mapLightController;
    public GameObject mapAndNavigationPrefab;

	private EState state = EState.None;
	
	// Use this for initialization
	protected override void ExtendedAwake() {
		SetupDefaultUserDataUI();
	}
	
	protected override void ExtendedStart() {
        // Created before anything else so that OpenMap, CloseMap and ExtendedUpdate always have a
        // controller to drive.
        CreateMapLightController();
		SetupFlowTask(FlowManager.EScene.City);

		// Later code uses cityCamera without null checks, so the main camera must carry a
		// CityCamera component.
		cityCamera = Camera.main.GetComponent<CityCamera>();
		
		AntialiasingAsPostEffect antialiasing = cityCamera.gameObject.GetComponent<AntialiasingAsPostEffect>();
		if (antialiasing != null) {
			// Antialiasing is on only for a positive factor; 0 turns the effect off.
			antialiasing.enabled = InstanceManager.CustomSettings.AntialiasingFactor > 0;
			antialiasing.mode = AAMode.FXAA3Console;
		}
		
		// Event Listeners
		EventManager.Instance.AddEventListener(EventManager.EventName.CityUIGoToHangar, this);
		// The same three event names are removed in ExtendedOnDestroy; any new listener added here
		// needs a matching removal.
		EventManager.Instance.AddEventListener(EventManager.EventName.CityUIGoToArena, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.HangarLeadUserToCity, this);
		
		// Play music
		InstanceManager.AudioManager.MusicCrossFade(music);

		// Register the buttons in the parent to receive events.
		if (mapButton != null) {
			// Unassigned buttons are skipped, so the base class only learns the scene IDs of
			// buttons that exist.
			RegisterButtonScene(UIMonoBehaviour.EButtonSceneId.Map, mapButton);
		}
		
		if (tavernButton != null) {
			RegisterButtonScene(UIMonoBehaviour.EButtonSceneId.Tavern, tavernButton);
		}
		
		if (hangarButton != null) {
			RegisterButtonScene(UIMonoBehaviour.EButtonSceneId.Hangar, hangarButton);
		}
		
		if (arenaButton != null) {
			RegisterButtonScene(UIMonoBehaviour.EButtonSceneId.Arena, arenaButton);
		}

        // Both flags stay true when no node sku is known. hasTavern is only logged here; the
        // tavern is queried again in IsButtonIdInThisSettlement.
        bool hasTavern = true;
        hasHangar = true;
        string nodeSku = Session.Instance.NodeSku;
		
		WorldMapManager wmManager = InstanceManager.WorldMapManager;
		
		// If you're at a node...
		// ... and we already know the Node Sku ...
		if (nodeSku != null && nodeSku != string.Empty) {
		
			hasTavern = wmManager.HasTavern(nodeSku);
			hasHangar = wmManager.HasHangar(nodeSku);
		
			// Show the city name ...
			FlowManager.EScene scenePrevType = InstanceManager.FlowManager.GetPreviousScene();
			
			Debug.Log("scenePrevType: "+scenePrevType);
			
			// The welcome text appears only when arriving from the world map and navigation scene.
			// Any other previous scene, and a missing sku, hide the label.
			if (scenePrevType == FlowManager.EScene.WorldMapAndNavigation) {
				ShowCityName();
			}
			// ... or don't.
			else {
				HideCityName();
			}
		}
		else {
			HideCityName();
		}
		
		Debug.Log("nodeSku = "+nodeSku+" hasTavern = "+hasTavern+" hasHangar = "+hasHangar);
		
		UpdateButtonsLook();
		
		UserData userData = InstanceManager.MyUserData;

		// On returning from a PvP fight, the arena ranking popup is reopened. If the arena
		// tutorial is running, the tutorial jumps straight to CongratsArenaFight before
		// PvPFlowManager is told the player is back.
		if( userData.GetFlowSite() == UserData.EFlowSite.PVP )
		{
			OnArenaBtn();

			if(InstanceManager.FlowManager.CurrentTutorialType == FlowManager.ETutorialType.TeachArena)
                SetTutorialStep(CityUI.ETutorialStep.CongratsArenaFight);

			InstanceManager.PvPFlowManager.BackInCity();
		}

		// The state is recorded before re-applying each ship's currentHP. If that call turns a
		// REPAIRING ship IDLE, the repair end is logged and sent to the server with the ship's sid
		// and HP. Ships that were already IDLE or are still repairing send nothing.
		if (hasHangar)
		{
			ShipData.EState s = ShipData.EState.IDLE;
			foreach (ShipData shipData in userData.availableShips)
			{
				s = shipData.CurrentState;
				shipData.SetHP(shipData.currentHP);
				if (s == ShipData.EState.REPAIRING && shipData.CurrentState == ShipData.EState.IDLE)
				{
					shipData.Debug_RepairEnd("Changes state to IDLE");
					InstanceManager.RequestNetwork.RepairShip(shipData.sid, shipData.currentHP);
				}
			}
		}
		

		// Entering InitCamera disables the flow task and turns UI minimum mode on until the camera
		// reports it is ready.
		SetState( EState.InitCamera );
	}
	
	private void ShowCityName() {
		if( cityNameLabel != null ) {
			cityNameLabel.gameObject.SetActive( true );
			cityNameLabel.width = 900;
			string cityName = Localization.Get(InstanceManager.WorldMapManager.GetNodeTidName(Session.Instance.NodeSku));
			string cityWelcomeText = Localization.ReplaceParameters("TID_UI_CITY_WELCOME", new string[] { cityName } );
			// Removes every space-plus-newline pair from the localized welcome text, joining its
			// lines.
			cityWelcomeText = cityWelcomeText.Replace(" \n", string.Empty);
			// The typewriter is restarted with the new text. Without this component, the hide
			// countdown in ExtendedUpdate never starts and the label stays visible.
			cityNameTypeWritter = (TypewriterEffect)cityNameLabel.GetComponent("TypewriterEffect");
			cityNameLabel.text = cityWelcomeText;
			if (cityNameTypeWritter != null) {
				cityNameTypeWritter.Reset(cityWelcomeText);
			}
			// Resets the countdown so a second welcome waits for its own typewriter run.
			cityNameTimer = 0.0f;
			cityNameStartCount = false;
		}
	}
	
	private void HideCityName() {
		if( cityNameLabel != null ) {
			cityNameLabel.gameObject.SetActive( false );
		}
	}
	
	protected override void ExtendedOnDestroy() {
		// The event manager may already be gone during scene teardown, hence the guard.
		if (EventManager.Instance != null) {
			EventManager.Instance.RemoveEventListener(EventManager.EventName.CityUIGoToHangar, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.CityUIGoToArena, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarLeadUserToCity, this);
		}

        if (mapLightController != null) {
            // These controllers are plain objects built with new, so their OnDestroy has to be
            // called from here.
            mapLightController.OnDestroy();
            mapLightController = null;
        }

		if (cityTavernLigthController != null) {
			cityTavernLigthController.OnDestroy();
			cityTavernLigthController = null;
		}

        cityCamera = null;
        mainButtons = null;
        popup = null;
        arenaButton = null;
        hangarButton = null;
        tavernButton = null;
        mapButton = null;
        noButtonCollider = null;
        music = null;
        cityNameLabel = null;
        cityNameTypeWritter = null;
        arenaRankingPopup = null;
        tutorialSpeechTask = null;
        mapAndNavigationPrefab = null;
	}
	
	protected override void ExtendedOnCustomEvent(EventManager.EventName type, CustomEvent ev) {
		switch (type) {
		case EventManager.EventName.CityUIGoToHangar:
			OnHangarBtn();
			break;

		case EventManager.EventName.CityUIGoToArena:
			// An arena request from inside the hangar first leads the player back to the city,
			// which this instance also listens for. The pending flag makes OnBackFromHangarDone
			// open the arena after the camera arrives.
			if(InstanceManager.FlowManager.IsInHangar)
			{
				needsToOpenArena = true;
				EventManager.Instance.DispatchEvent(EventManager.EventName.HangarLeadUserToCity);
			}
			else
				OnArenaBtn();
			break;
		
		case EventManager.EventName.HangarLeadUserToCity:
			// Outside the hangar this event does nothing.
			if(InstanceManager.FlowManager.IsInHangar)
				OnBackFronHangarBtn();
			break;
		}
	}
	
	protected override void ExtendedUpdate() {
		UpdateState();

		TutorialUpdate();
		
		// The hide countdown starts only once the label is active and the typewriter reports it is
		// over.
		if( cityNameLabel != null && cityNameLabel.gameObject.activeSelf && !cityNameStartCount) {
			if (cityNameTypeWritter != null && cityNameTypeWritter.IsOver()) {
				cityNameStartCount = true;
			}
		}

		if (cityNameStartCount) {
			cityNameTimer += Time.deltaTime;
			// The check is strictly greater than 2, so at 60 frames per second the label hides on
			// roughly the 121st frame after the typewriter ends.
			if (cityNameTimer > 2.0f) {
				HideCityName();
				cityNameStartCount = false;
			}
		}

		// The map controller has no update of its own and is driven from here each frame.
		if (mapLightController != null) {
			mapLightController.Update();
		}
	}
	
	/// <summary>
	/// Hangar uses the value cached in ExtendedStart. Tavern is queried live and is true when no
	/// node sku is known. Every other ID counts as present.
	/// </summary>
	bool IsButtonIdInThisSettlement(UIMonoBehaviour.EButtonSceneId id) {
		bool v = true;
		
		switch (id) {
		case UIMonoBehaviour.EButtonSceneId.Hangar:
			v = hasHangar;
			break;
		case UIMonoBehaviour.EButtonSceneId.Tavern: {
			v = true;
			string nodeSku = Session.Instance.NodeSku;
			if (nodeSku != null && nodeSku != string.Empty) {
				v = InstanceManager.WorldMapManager.HasTavern(nodeSku);
			}
			break;
		}
		}
		
		return v;
	}
	
	void UpdateButtonsVisibility() {
		
		// Every main button is made visible, whatever the settlement contains.
		foreach (SSButtonScene ssbutton in mainButtons) {
			ssbutton.SetIsVisible(true);
		}
	}
	
	/// <summary>
	/// In editor mode every button is enabled. Otherwise FlowManager's unlock state decides, and an
	/// unlocked Arena also needs the arena config enabled or the player offline. For example, an
	/// unlocked arena that is disabled in config stays enabled while offline and is disabled when
	/// online.
	/// </summary>
	void UpdateButtonsDisability() {
		
		foreach (SSButtonScene ssbutton in mainButtons) {

			UIMonoBehaviour.EButtonSceneId id = GetButtonSceneId(ssbutton);
			
			bool v;
			if( IsEditorModeEnabled() ) {
				v = true;
			}
			else {
				v = InstanceManager.FlowManager.IsButtonUnlocked(id);

				switch(id)
				{
				case UIMonoBehaviour.EButtonSceneId.Arena:
					if(v)
						v = InstanceManager.Config.IsArenaEnabled() || !InstanceManager.RequestNetwork.IsOnline();
					break;
				}
			}
			
			ssbutton.IsEnabled = v;
			
		}
	}
	
	void UpdateButtonsLook() {
		UpdateButtonsVisibility();
		UpdateButtonsDisability();
	}
	
	void OnMapBtn() {
		NotifyButtonSceneClicked(mapButton);
		OpenMap();
	}

	/// <summary>
	/// Handles taps that hit no button. With the city camera active, the last touch is raycast into
	/// the scene. A hit on the Ship or ShipRoom layer goes to the hangar when in the city and the
	/// hangar button is enabled, or dispatches HangarShipTouched when already in the hangar. With
	/// the camera inactive, the tap is forwarded as a UINoButton event carrying its screen
	/// position.
	/// </summary>
	public void OnNoBtn() {
        Vector2 pos = UICamera.lastTouchPosition;

        if (cityCamera.isActiveAndEnabled) {
            Ray ray = cityCamera.GetComponent<Camera>().ScreenPointToRay(new Vector3(pos.x, pos.y, 0));
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit)) {
                int collidedLayer = hit.collider.gameObject.layer;
                if (collidedLayer == LayerMask.NameToLayer("Ship") || collidedLayer == LayerMask.NameToLayer("ShipRoom")) {
                    if (!InstanceManager.FlowManager.IsInHangar) {
                        if(hangarButton.IsEnabled)
                            OnHangarBtn();
                    } else if ( InstanceManager.FlowManager.IsInHangar ) {
                        EventManager.Instance.DispatchEvent(EventManager.EventName.HangarShipTouched);
                    }
                }
            }
        } else {
            UINoButton ev = new UINoButton();
            ev.screenPosition = pos;

            EventManager.Instance.DispatchEvent(ev);
        }
    }
	
	public void OnHangarBtn() {

		// The map and ranking popup are closed first so they do not stay over the hangar view.
		if (IsMapOpen()) {
			CloseMap();
		}

        if(arenaRankingPopup != null)
            arenaRankingPopup.Close(false);

		// During TeachHangarButton the click itself advances the tutorial to InHangar.
		if (currentTutorialStep == CityUI.ETutorialStep.TeachHangarButton) {
			AdvanceTutorialStep();
		}

		NotifyButtonSceneClicked( hangarButton );

		this.GoToHangar(1.0f, TRANSITION_DURATION);
	}

	/// <summary>
	/// Sets IsInHangar before the camera moves, fades out every main button and announces
	/// HangarStart. UpdateState passes zero durations to restore the hangar view instantly.
	/// </summary>
	private void GoToHangar(float _cameraTransitionTime, float _buttonsTransitionTime) {
		InstanceManager.MetricsManager.tutorialFunnel.Notify( TutorialFunnel.ESteps.EnterHangar, null, TutorialFunnel.EChapter.None);
		InstanceManager.FlowManager.IsInHangar = true;
		cityCamera.GotoHangarView(_cameraTransitionTime);
		int nButtons = mainButtons.Count;
		for (int i = 0; i < nButtons; i++) {
			SSButtonScene button = mainButtons[i];
			button.PlayTransitionToInvisible(_buttonsTransitionTime);
		}
		EventManager.Instance.DispatchEvent(EventManager.EventName.HangarStart);
	}
	
	/// <summary>
	/// Buttons fade back in but stay disabled until the camera reaches the main view, where
	/// OnBackFromHangarDone re-enables them. Exclamation marks are hidden for the length of the
	/// transition.
	/// </summary>
	public void OnBackFronHangarBtn() {
        InstanceManager.FlowManager.IsInHangar = false;
        InstanceManager.MetricsManager.tutorialFunnel.Notify( TutorialFunnel.ESteps.EnterCity, null, TutorialFunnel.EChapter.None);
        cityCamera.GotoMainView(1.0f, OnBackFromHangarDone);
		int nButtons = mainButtons.Count;
		for (int i = 0; i < nButtons; i++) {
			SSButtonScene button = mainButtons[i];
            button.PlayTransitionToVisible(TRANSITION_DURATION);
		}
		UpdateButtonsVisibility();
		SetAllButtonsSceneAreEnabled(false);
		EventManager.Instance.DispatchEvent(EventManager.EventName.HangarEnd);

		HangarToCity_SetExclamationMarksAvailability(false);
    }

    /// <summary>
    /// Runs as the camera callback at the end of the move back to the main view.
    /// </summary>
    private void OnBackFromHangarDone() {
        UpdateButtonsDisability();

        // A tutorial that was parked until the main view is reached now gets its real first step
        // from its type.
        if (currentTutorialStep == CityUI.ETutorialStep.WaitForEnterInMainView && InstanceManager.FlowManager.IsATutorialRunning()) {
            SetTutorialStep(GetTutorialStepAccordingToTutorialType(InstanceManager.FlowManager.CurrentTutorialType));
        }

		HangarToCity_SetExclamationMarksAvailability(true);

        // The flag is cleared before opening the arena, so a second return does not reopen it.
        if (needsToOpenArena) {
            needsToOpenArena = false;

            OnArenaBtn();
        }
    }

	private void HangarToCity_SetExclamationMarksAvailability(bool _value) {
		ExclamationMarkController.SetLocationIsAvailable(ExclamationMarkController.ELocation.CITY_GO_TO_HANGAR_ICON, _value);
		ExclamationMarkController.SetLocationIsAvailable(ExclamationMarkController.ELocation.GO_TO_MAP_BUTTON, _value);
		ExclamationMarkController.SetLocationIsAvailable(ExclamationMarkController.ELocation.DAILY_MISSIONS_MAJOR_UPDATE, _value);
	}
	
	private void OnTavernBtn() {

		// Advancing here moves TeachTavernButton to WaitForUserInTavern before the scene change
		// starts.
		if (currentTutorialStep == CityUI.ETutorialStep.TeachTavernButton) {
			AdvanceTutorialStep();
		}

	    Debug.Log( "OnTavernBtn" );

		NotifyButtonSceneClicked( tavernButton );

        UISceneController.Instance.FlowStartGoingToScene( FlowManager.EScene.Tavern );
	}
	
	void OnArenaBtn() {
		NotifyButtonSceneClicked( arenaButton );

        // The field is overwritten even with null, and later tutorial steps only act on it when it
        // is not null.
        arenaRankingPopup = InstanceManager.PopupFactory.GetRankingsPopup();

        if(arenaRankingPopup != null)
        {
            InstanceManager.PopupManager.EnqueuePopup(arenaRankingPopup);
        }
        
		// Advancing after enqueueing moves TeachArenaButton to ShowArenaRanking, which locks the
		// popup that was just queued.
		if (currentTutorialStep == CityUI.ETutorialStep.TeachArenaButton) {
			AdvanceTutorialStep();
		}
    }

	public void OnFightBtn() {
		// GoToArena runs only as the readiness callback, so the ship check always comes before a
		// match starts.
		PvP_CheckIfShipIsReady(GoToArena);
	}

	private void GoToArena() {
		// Do the fight!
		if (currentTutorialStep == CityUI.ETutorialStep.TeachArenaFightButton) {
			AdvanceTutorialStep();
		}
	
		// Being offline is treated like the arena tutorial, so a fake match is started instead of
		// an online one.
		bool isTutorial = InstanceManager.FlowManager.CurrentTutorialType == FlowManager.ETutorialType.TeachArena;

		if( !InstanceManager.RequestNetwork.IsOnline() )
		{
			isTutorial = true;
		}
		
		InstanceManager.DailyMissionsController.Notify_PvPMatchStarted();
		// A match starts with a nonzero i_uid or in tutorial mode. For example, online, outside
		// the tutorial and with i_uid 0, only the no-connection popup is shown.
		if (InstanceManager.RequestNetwork.i_uid != 0 || isTutorial) {
			if (isTutorial) {
				InstanceManager.PvPFlowManager.StartFakeMatch();
			}
			else {
				InstanceManager.PvPFlowManager.StartOnlineMatch();
			}
			// The UI stays locked while the searching popup is up; OnCancelArena unlocks it when
			// that popup closes.
			UISceneController.Instance.LockUI();
			
			GameObject obj = Instantiate(Resources.Load("Prefabs/Popups/ArenaVSPopup")) as GameObject;
			
			ArenaVSPopup arenaVsPopup = obj.GetComponent<ArenaVSPopup>();
			
			arenaVsPopup.mode = ArenaVSPopup.EMode.SEARCHING;
			arenaVsPopup.SetCreationMode(Popup.ECreationMode.Instantiated);
			// The close handler unsubscribes itself so a reused popup does not call it twice.
			arenaVsPopup.onClosed += OnCancelArena;
			
			InstanceManager.PopupManager.EnqueuePopup( arenaVsPopup );
		}
		else {
			string messageTitle = Localization.Get( "TID_PVP_NO_CONNECTION_TITLE" );
			string messageBody = Localization.Get( "TID_PVP_NO_CONNECTION_BODY" );
			string okMsg = Localization.Get( "TID_GENERAL_OK" );
			
			PopupMessage popupMessage = InstanceManager.PopupFactory.ShowConfirmationPopupShort( messageTitle, messageBody, okMsg, null, null, null, null, false );
			popupMessage.onClosed += OnCloseNoConnectionPopup;
		}
	}

	/// <summary>
	/// In the WaitForArenaFight step, closing the search popup returns the tutorial to
	/// TeachArenaFightButton instead of unlocking the UI directly.
	/// </summary>
	private void OnCancelArena(Popup _popup) {
		if (_popup != null) {
			_popup.onClosed -= OnCancelArena;
		}

		if (currentTutorialStep == CityUI.ETutorialStep.WaitForArenaFight) {
			SetTutorialStep(CityUI.ETutorialStep.TeachArenaFightButton);
		}
		else if (UISceneController.Instance != null) {
			UISceneController.Instance.UnlockUI();
		}
	}
	
	/// <summary>
	/// Built on first use, with OnHangarBtn as the callback it is set up with.
	/// </summary>
	private CityTavernLightController GetCityTavernLightController() {
		if( cityTavernLigthController == null ) {
			cityTavernLigthController = new CityTavernLightController();
			cityTavernLigthController.Setup(OnHangarBtn);
		}
		return cityTavernLigthController;
	}
	
	private void PvP_CheckIfShipIsReady(EventDelegate.Callback _onReady) {
		GetCityTavernLightController().PvP_CheckIfShipIsReadyToFight(_onReady);
	}
	
	private void PvE_CheckIfShipIsReady(EventDelegate.Callback _onReady) {
		GetCityTavernLightController().PvE_CheckIfShipIsReadyToFight(_onReady);
	}

	private void OnCloseNoConnectionPopup(Popup _popup) {
		_popup.onClosed -= OnCloseNoConnectionPopup;
	}

	void OnProfileBtn() {

	}

	#region SpeechTask
	/// <summary>
	/// Scene buttons are deactivated while a speech is showing and reactivated when it ends.
	/// </summary>
	protected override void OnSpeechOn() {
		SetAllButtonsSceneAreActive(false);
	}
	
	protected override void OnSpeechOff() {
		SetAllButtonsSceneAreActive(true);
	}
	#endregion

	#region Tutorial
	/// <summary>
	/// Exit actions for the old step run first, then the step and timer change, then entry actions
	/// for the new step. Speech tasks held by a step are returned to the task manager on exit.
	/// </summary>
	private void SetTutorialStep(CityUI.ETutorialStep _value) {

		// Leaving...
		switch (currentTutorialStep) {
		case CityUI.ETutorialStep.PresentMap:
		case CityUI.ETutorialStep.PresentArenaRules:
			if (tutorialSpeechTask != null) {
				InstanceManager.TaskManager.ReturnTask(tutorialSpeechTask);
				tutorialSpeechTask = null;
			}
			break;
		case CityUI.ETutorialStep.CongratsArenaFight:
			if (tutorialSpeechTask != null) {
				InstanceManager.TaskManager.ReturnTask(tutorialSpeechTask);
				tutorialSpeechTask = null;
			}
			// The unlock mirrors the lock applied on entering CongratsArenaFight, which also
			// happens only when the popup exists.
			if( arenaRankingPopup != null ) {
				arenaRankingPopup.SetMode(RankingsPopup.EMode.Normal);
				UISceneController.Instance.UnlockUI();
			}
			break;
		case CityUI.ETutorialStep.ShowArenaRanking:
			UISceneController.Instance.UnlockUI();
			break;
		case CityUI.ETutorialStep.TeachArenaFightButton:
			UISceneController.Instance.UnlockUI();
			// Leaving TeachArenaFightButton unlocks the UI and also reverses UISceneController's
			// unlock-all-objects state.
			UISceneController.Instance.UndoUnlockAllGOs();
			break;
		}

		// Transition...
		currentTutorialStep = _value;
		tutorialTime = 0.0f;
		
		// Entering...
		switch (currentTutorialStep) {
		case CityUI.ETutorialStep.TeachHangarButton:
			// For Hangar and Map, the taught button advances the tutorial through the callback.
			// Arena and Tavern pass null and advance from their own click handlers.
			TeachButton(UIMonoBehaviour.EButtonSceneId.Hangar, AdvanceTutorialStep);
			break;
		case CityUI.ETutorialStep.TeachMapButton:
			TeachButton(UIMonoBehaviour.EButtonSceneId.Map, AdvanceTutorialStep);
			break;
		case CityUI.ETutorialStep.TeachShopButton:
			SetAllButtonsSceneAreEnabled(false);
			break;
		case CityUI.ETutorialStep.TeachArenaButton:
			InstanceManager.FastNotificationsManager.Launch_FeatureUnlocked_Arena();
			TeachButton(UIMonoBehaviour.EButtonSceneId.Arena, null);
			TutorialArena_SetExclamationMarksAvailability(false);
			break;
		case CityUI.ETutorialStep.ShowArenaRanking:
			if( arenaRankingPopup != null ) {
				arenaRankingPopup.SetMode(RankingsPopup.EMode.Locked);
			}
			// Starts a 2-second countdown; TutorialUpdate then advances to PresentArenaRules.
			tutorialTime = 2.0f;
			break;
		case CityUI.ETutorialStep.PresentMap:
			tutorialSpeechTask = InstanceManager.TaskManager.GetSpeechTaskOptionsSetFromContent("speech_tutorial_go_to_map", RulesManager.ESpeechPage.P1);
			if( tutorialSpeechTask != null ) {
				// Process tags...
				Mission mission = InstanceManager.MyUserData.missionData.GetMainMission();
				if (mission != null) {
					mission.ProcessTags(tutorialSpeechTask);
				}
				// The tutorial advances when the speech finishes. If no speech task is available,
				// the step stays put.
				tutorialSpeechTask.Perform(AdvanceTutorialStep);
			}
			break;
		case CityUI.ETutorialStep.PresentArenaRules:
			tutorialSpeechTask = InstanceManager.TaskManager.GetSpeechTaskOptionsSetFromContent("speech_tutorial_pvp_fight", RulesManager.ESpeechPage.P1);
			if( tutorialSpeechTask != null ) {
				tutorialSpeechTask.CurtainType = SpeechPlayerMission.ECurtainType.BlurFade;
				tutorialSpeechTask.Perform(AdvanceTutorialStep);
			}
			break;
		case CityUI.ETutorialStep.TeachArenaFightButton:
			if( arenaRankingPopup != null ) {
				arenaRankingPopup.SetMode(RankingsPopup.EMode.TeachFight);
			}
			break;
		case CityUI.ETutorialStep.CongratsArenaFight:
			InstanceManager.FlowManager.PersistFinishTutorial(FlowManager.ETutorialType.TeachArena);
			if( arenaRankingPopup != null ) {
				arenaRankingPopup.SetMode(RankingsPopup.EMode.Locked);
				UISceneController.Instance.LockUI();
			}
			// The closing speech depends on whether the last battle was won.
			string fileName = InstanceManager.PvPFlowManager.WasLastBattleAVictory() ? "speech_tutorial_pvp_end" : "speech_tutorial_pvp_end_v2" ;
			tutorialSpeechTask = InstanceManager.TaskManager.GetSpeechTaskOptionsSetFromContent(fileName, RulesManager.ESpeechPage.P1);
			if( tutorialSpeechTask != null ) {
				tutorialSpeechTask.CurtainType = SpeechPlayerMission.ECurtainType.BlurFade;
				tutorialSpeechTask.Perform(AdvanceTutorialStep);
			}
			TutorialArena_SetExclamationMarksAvailability(false);
			break;
		case CityUI.ETutorialStep.FinishArenaTutorial:
			FinishTutorial(FlowManager.ETutorialType.TeachArena);
			TutorialArena_SetExclamationMarksAvailability(true);
			// The nested call leaves FinishArenaTutorial, which has no exit actions, and settles
			// on None.
			SetTutorialStep(CityUI.ETutorialStep.None);
			break;
		case CityUI.ETutorialStep.TeachTavernButton:
			InstanceManager.FastNotificationsManager.Launch_FeatureUnlocked_Tavern();
			TeachButton(UIMonoBehaviour.EButtonSceneId.Tavern, null);
			TutorialTavern_SetExclamationMarksAvailability(false);
			break;
		}
	}

	private void TutorialArena_SetExclamationMarksAvailability(bool _value) {
		ExclamationMarkController.SetLocationIsAvailable(ExclamationMarkController.ELocation.CITY_GO_TO_HANGAR_ICON, _value);
		ExclamationMarkController.SetLocationIsAvailable(ExclamationMarkController.ELocation.GO_TO_MAP_BUTTON, _value);
		ExclamationMarkController.SetLocationIsAvailable(ExclamationMarkController.ELocation.DAILY_MISSIONS_MAJOR_UPDATE, _value);
	}

	private void TutorialTavern_SetExclamationMarksAvailability(bool _value) {
		ExclamationMarkController.SetLocationIsAvailable(ExclamationMarkController.ELocation.CITY_GO_TO_HANGAR_ICON, _value);
		ExclamationMarkController.SetLocationIsAvailable(ExclamationMarkController.ELocation.GO_TO_MAP_BUTTON, _value);
	}

	/// <summary>
	/// Maps each step to its successor. PresentMap advances only while the TeachMap tutorial is
	/// running. Steps not listed, such as InHangar or WaitForArenaFight, are not moved by this
	/// method.
	/// </summary>
	private void AdvanceTutorialStep() {
		switch (currentTutorialStep) {
		case CityUI.ETutorialStep.GoToHangarAutomatically:
		case CityUI.ETutorialStep.TeachHangarButton:
			SetTutorialStep(CityUI.ETutorialStep.InHangar);
			break;
		case CityUI.ETutorialStep.TeachMapButton:
			SetTutorialStep(CityUI.ETutorialStep.InMap);
			break;
		case CityUI.ETutorialStep.PresentMap: {
			FlowManager.ETutorialType currentTutorialType = InstanceManager.FlowManager.CurrentTutorialType;
			switch (currentTutorialType) {
			case FlowManager.ETutorialType.TeachMap:
				SetTutorialStep(CityUI.ETutorialStep.TeachMapButton);
				break;
			}
			break;
		}
		case CityUI.ETutorialStep.TeachArenaButton:
			SetTutorialStep(CityUI.ETutorialStep.ShowArenaRanking);
			break;
		case CityUI.ETutorialStep.ShowArenaRanking:
			SetTutorialStep(CityUI.ETutorialStep.PresentArenaRules);
			break;
		case CityUI.ETutorialStep.PresentArenaRules:
			SetTutorialStep(CityUI.ETutorialStep.TeachArenaFightButton);
			break;
		case CityUI.ETutorialStep.TeachArenaFightButton:
			SetTutorialStep(CityUI.ETutorialStep.WaitForArenaFight);
			break;
		case CityUI.ETutorialStep.CongratsArenaFight:
			SetTutorialStep(CityUI.ETutorialStep.FinishArenaTutorial);
			break;
		case CityUI.ETutorialStep.TeachTavernButton:
			SetTutorialStep(CityUI.ETutorialStep.WaitForUserInTavern);
			break;
		}
	}

	
	/// <summary>
	/// Location comes before tutorial type. EditShip outside the hangar teaches the hangar button,
	/// and other hangar tutorials go there automatically. A main-view tutorial started inside the
	/// hangar waits for the return. Only when none of these apply is the type mapped directly. For
	/// example, TeachArena started in the hangar, if it counts as main-view, waits, and is mapped
	/// to TeachArenaButton in OnBackFromHangarDone.
	/// </summary>
	protected override void OnTutorialStarted(FlowManager.ETutorialType _tutorialType) {
		FlowManager flowManager = InstanceManager.FlowManager;
		CityUI.ETutorialStep step = CityUI.ETutorialStep.None;

		if (_tutorialType == FlowManager.ETutorialType.EditShip && !flowManager.IsInHangar) {
			step = CityUI.ETutorialStep.TeachHangarButton;
		}
		else if (flowManager.IsTutorialTypeRelatedToHangar(_tutorialType) && !flowManager.IsInHangar) {
			step = CityUI.ETutorialStep.GoToHangarAutomatically;
		}
		else if (flowManager.IsTutorialTypeRelatedToMainView(_tutorialType) && flowManager.IsInHangar) {
			step = CityUI.ETutorialStep.WaitForEnterInMainView;
		}

		if (step == CityUI.ETutorialStep.None) {
			step = GetTutorialStepAccordingToTutorialType(_tutorialType);
		}

		SetTutorialStep(step);
	}

	/// <summary>
	/// Types with no city step map to None.
	/// </summary>
	private CityUI.ETutorialStep GetTutorialStepAccordingToTutorialType(FlowManager.ETutorialType _tutorialType) {
		CityUI.ETutorialStep step = CityUI.ETutorialStep.None;
		switch (_tutorialType) {
		case FlowManager.ETutorialType.TeachMap:
			step = CityUI.ETutorialStep.PresentMap;
			break;
		case FlowManager.ETutorialType.TeachShop:
			step = CityUI.ETutorialStep.TeachShopButton;
			break;
		case FlowManager.ETutorialType.TeachArena:
			step = CityUI.ETutorialStep.TeachArenaButton;
			break;
		case FlowManager.ETutorialType.TeachTavern:
			step = CityUI.ETutorialStep.TeachTavernButton;
			break;
		}

		return step;
	}

	protected override void OnTutorialFinished(FlowManager.ETutorialType _tutorialType) {
		switch (_tutorialType) {
		case FlowManager.ETutorialType.TeachShop:
			// Entering TeachShopButton disabled every button, so finishing the shop tutorial
			// restores their enabled state, but only when the city view is showing.
			if (!InstanceManager.FlowManager.IsInHangar) {
				UpdateButtonsDisability();
			}
			break;
		}
		SetTutorialStep(CityUI.ETutorialStep.None);
	}
	
	/// <summary>
	/// The timer ticks only while positive, and the over flag is true only on the frame it crosses
	/// zero. For example, a 2.0 countdown at 60 frames per second fires after about 120 frames.
	/// </summary>
	private void TutorialUpdate() {
		if (currentTutorialStep != CityUI.ETutorialStep.None) {
			
			bool tutorialTimerIsOver = false;
			if (tutorialTime > 0.0f) {
				tutorialTime -= Time.deltaTime;
				if (tutorialTime <= 0.0f) {
					tutorialTimerIsOver = true;
				}
			}
			
			switch (currentTutorialStep) {
			case CityUI.ETutorialStep.GoToHangarAutomatically:
				// Waits until FlowManager reports a tutorial type, then moves to the hangar.
				// OnHangarBtn does not advance this step itself, so the explicit advance moves it
				// to InHangar.
				if (InstanceManager.FlowManager.CurrentTutorialType != FlowManager.ETutorialType.None) {
					OnHangarBtn();
					AdvanceTutorialStep();
				}
				break;
			case CityUI.ETutorialStep.ShowArenaRanking:
				if (tutorialTimerIsOver) {
					AdvanceTutorialStep();
				}
				break;
			}
		}
	}
	#endregion
	
	// Special context dependent functions
	#region WorldMap
	private void CreateMapLightController() {
		// Ship readiness for PvE is checked through the tavern light controller before the map
		// starts a mission.
		if (mapLightController == null) {
			mapLightController = new WorldMapLightController();
			mapLightController.Setup(transform, this.mapAndNavigationPrefab, PvE_CheckIfShipIsReady, WorldMapAndNavigationController.EMissionLogMode.Default);
		}
	}

	private void OpenMap() {
		// Relies on the controller that ExtendedStart created.
		mapLightController.OpenMap(OnCloseMap);
	}
	
	private void CloseMap() {
		if (mapLightController != null) {
			mapLightController.CloseMap();
		}
	}

	private void OnCloseMap() {
		// Closing the map during InMap sends the tutorial back to TeachMapButton, which teaches
		// the map button again.
		if (currentTutorialStep == CityUI.ETutorialStep.InMap) {
			SetTutorialStep(CityUI.ETutorialStep.TeachMapButton);
		}
	}

	private bool IsMapOpen() {
		return (mapLightController != null && mapLightController.IsMapOpen());
	}
	#endregion
	
	// State Machine
	private void SetState(EState _value) {
		
		// Leaving InitCamera sends UIMinimumModeOff, pairing with the UIMinimumModeOn sent on
		// entry.
		switch (state) {
		case EState.InitCamera:
			EventManager.Instance.DispatchEvent(EventManager.EventName.UIMinimumModeOff);
			break;
		}
		
		state = _value;
		
		switch (state) {
		case EState.InitCamera:
			
			SetFlowTaskIsEnabled( false );
			
			EventManager.Instance.DispatchEvent(EventManager.EventName.UIMinimumModeOn);
			
			break;
		case EState.Running:
			
			// Running syncs the flow task flag on the same frame it is entered instead of waiting
			// for the next update.
			UpdateState();
			
			break;
		}
	}
	
	private void UpdateState() {
		switch (state) {
		case EState.InitCamera:
			// Once the camera can start, the view saved in FlowManager is restored instantly: the
			// hangar with zero durations, otherwise the main view.
			if (cityCamera.IsReadyToBeStarted) {
				if (InstanceManager.FlowManager.IsInHangar) {
					GoToHangar(0.0f, 0.0f);
				}
				else {
					cityCamera.GotoMainView(0.0f);
				}
				SetState(EState.Running);
			}

			break;
		
		case EState.Running:
			UISceneController uiSceneController = UISceneController.Instance;
			if (uiSceneController != null) {
				// The flow task is enabled only when the camera is not moving and no tutorial is
				// running, and it is written only when it differs from the current value.
				bool flowTaskEnabled = !cityCamera.IsInTransition() && !InstanceManager.FlowManager.IsATutorialRunning();
				if (uiSceneController.GetFlowTaskIsEnabled() != flowTaskEnabled) {
					uiSceneController.SetFlowTaskIsEnabled( flowTaskEnabled );
				}
			}
			
			break;
		}
	}
	
}
