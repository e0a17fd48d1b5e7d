/*
 * Runs the hangar screen. It builds a ship carousel from the owned ships followed by shop ships
 * not yet bought, loads the selected ship's prefab asynchronously onto shipBase, and tweens that
 * base between intro, city and hangar anchors. Player actions move the screen through hangar modes
 * (selection, upgrade, edit, tuning, ship view); each mode swaps the bottom panel, back button and
 * cameras, and restores them on return. Ship changes arrive as ShipSlotSelected events, which
 * queue the ship in nextShip until ExtendedUpdate can start its load. A tutorial step machine and
 * a per-frame fleet section sit on top of this.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameDefinitions;
using UnityEngine;

public class NewHangarUI : UIMonoBehaviour
{
    /// <summary>
    /// Seconds used for the back-button fade transitions and for the panel move-in delay after
    /// leaving the upgrade panel.
    /// </summary>
    private const float TRANSITION_DURATION = 0.25f;
    private const float DISTANCE_BETWEEN_SHIPBUTTONS = 250;
    /// <summary>
    /// Seconds for the main shipBase tweens between anchors, and for the hangar smoke on the first
    /// ship load.
    /// </summary>
    private const float SHIP_TRANSITION_DURATION = 2f;
    /// <summary>
    /// Found with FindObjectOfType in ExtendedStart when not assigned in the inspector; it is
    /// switched off while the ship view camera is in use.
    /// </summary>
    public CityCamera cityCamera;
    /// <summary>
    /// Located in ExtendedStart and kept inactive except during ship view and tuning, when
    /// ShowShipViewMode swaps it in for the city camera.
    /// </summary>
    private ShipViewCamera shipViewCamera;
    /// <summary>
    /// Copied from the city camera's culling mask in ExtendedStart; in this class it is only
    /// written to the log.
    /// </summary>
    public int cityCameraLayers;

    public Transform shipBase;

    /// <summary>
    /// shipBase snaps here before the first loaded ship tweens into place; later loads snap to
    /// hangarShipPosition instead.
    /// </summary>
    public Transform introShipPosition;
    public Transform outShipPosition;
    public Transform cityShipPosition;
    public Transform hangarShipPosition;
    public Transform editShipPosition;
    /// <summary>
    /// MoveCurrentShip tweens toward this anchor, so callers set it first; for example, OnHangarBtn
    /// sets it to the hangar anchor before the 2-second move.
    /// </summary>
    Transform currentShipPosition;
    /// <summary>
    /// Set by MoveCurrentShip and cleared when HangarShipMoveEnd arrives; TutorialUpdate holds
    /// waiting steps until it is false.
    /// </summary>
    bool isCurrentShipMoving;

    public EditShipUI editShipUI;

    public SSButtonScene backToCityBtn;

    public GameObject shipRoot;
    public GameObject shipsPanel;

    public GameObject FleetManagementButtonGO;
    public GameObject FleetManagementCancelButtonGO;
    public GameObject FleetManagementExploringMessageGO;
    public UILabel FleetManagementTitleLabel;
    public UILabel FleetManagementTimeLeftLabel;

    public GameObject shipTemplate;
    /// <summary>
    /// Holds the previous prefab only while LoadShip detaches and destroys it; a non-null value
    /// makes LoadShip return false and leave the ship queued.
    /// </summary>
    GameObject oldShip;
    /// <summary>
    /// The ship whose prefab load was last requested. ShipSlotSelected compares against it so that
    /// re-selecting the ship already shown does not reload it.
    /// </summary>
    ShipData lastLoadedShip;
    /// <summary>
    /// Ship waiting to be loaded. ExtendedUpdate consumes it once no prefab request is pending, and
    /// LoadShip refills it when it cannot load yet.
    /// </summary>
    ShipData nextShip;

    /// <summary>
    /// Index into shipSlots for the carousel position. It is -1 when the current ship matches no
    /// slot, and it wraps around in OnNextShip and OnPrevShip.
    /// </summary>
    int shipSlotSelected;
    /// <summary>
    /// Set from every ShipSlotSelected event. It can be an unbought shop ship carrying a negative
    /// sid from GetNotBoughtShips.
    /// </summary>
    ShipData currentShip;

    PoolGameObjects shipDotsPool;

    public GameObject shipDotPrefab;
    public GameObject shipDotsRoot;
    public GameObject leftArrow;
    public GameObject rightArrow;

    /// <summary>
    /// One instance is reused: OnShipSlotSelected overwrites its ship and dispatches it again on
    /// each selection.
    /// </summary>
    private ShipSlotSelected shipSelectedEvent = new ShipSlotSelected();
    private ShipSlotLoaded shipSlotLoaded = new ShipSlotLoaded();
    /// <summary>
    /// Last ship passed to OnShipSlotSelected. A later call for the same sid is dropped unless
    /// forced; BackFromUpgradeIsOut clears it so the same ship can be re-sent.
    /// </summary>
    ShipData waitForShip;
    /// <summary>
    /// Ship that was selected when the player entered the hangar. On leaving, it may be replaced by
    /// the first owned ship that is not exploring.
    /// </summary>
    ShipData defaultShip;

    public ShipUpgradePanel upgradePanel;

    UserData userData;

    /// <summary>
    /// Set when a new slot is chosen, so ExtendedUpdate calls LoadShip even when nextShip is null.
    /// In that case LoadShip(null) just removes the shown prefab.
    /// </summary>
    private bool forceReload = false;

    enum EHangarMode
    {
        OUT_OF_HANGAR = 0,
        SHIP_SELECTION = 1,
        UPGRADE_SHIP = 2,
        EDIT_SHIP = 3,
        SHIP_VIEW = 4 ,
        TUNNING_VIEW = 5
    }
    EHangarMode currentMode;
    /// <summary>
    /// Mode that was active before ship view opened; ShipViewFadeDoneBack uses it to restore the
    /// matching panel and then makes it current again.
    /// </summary>
    EHangarMode previourMode;
    /// <summary>
    /// True during the WaitingForEnterInHangar tutorial step; MovePanelIn then enables only the
    /// waited-for ship's button instead of all of them.
    /// </summary>
    private bool showOnlyCurrentShipInPanel;
    private PopupInstant shipViewPopup;
    public CustomizationUI customizationUI;

    public ShipInfoPanel infoPanel;
    /// <summary>
    /// A carousel entry. Owned ships are always unlocked; unbought shop ships carry the unlock flag
    /// of their shop item.
    /// </summary>
    struct ShipSlot
    {
        public ShipData ship;
        public bool unlocked;
    }
    List<ShipSlot> shipSlots = new List<ShipSlot>();
    List<PageDot> shipDots = new List<PageDot>();
    bool hasHangar = false;

    public GameObject statePanelPrefab;

    /// <summary>
    /// allShips and allShipsUnlockFlag are parallel lists filled together by GetNotBoughtShips, so
    /// the same index refers to the same ship.
    /// </summary>
    List<ShipData> allShips;
    List<bool> allShipsUnlockFlag;

    public AudioSource hangarAmbienceSound;

    /// <summary>
    /// Touch-controller state captured on entering the hangar. OnBackFronHangarBtn switches the
    /// controller back off if it was off before.
    /// </summary>
    private bool sceneTouchControllerWasEnabled;

    public GameObject shipViewMode;

    /// <summary>
    /// True between HangarStart and leaving the hangar; HangarLeadUserToCity only acts while it is
    /// set.
    /// </summary>
    private bool inHangar;

    /// <summary>
    /// Fleet popup currently open. The fleet tutorial steps toggle its accept buttons; it is
    /// cleared when that popup closes.
    /// </summary>
    private FleetUI popupFleet;

    /// <summary>
    /// The first completed prefab load flies in from the intro anchor over
    /// SHIP_TRANSITION_DURATION; later loads snap to the hangar anchor.
    /// </summary>
    private bool firstLoadShip = true;

    #region In-Game Tutorial

    /// <summary>
    /// Declaration order matters. The HangarUpgradeShip handler compares numeric values, so any
    /// step declared before FinishUpgrade is treated as not yet finished.
    /// </summary>
    private enum ETutorialStep
    {
        None,
        WaitingForEnterInHangar,
        SuggestEditButton,
        TeachEditButton,
        TeachEditInstallRoom,
        TeachEditAccept,
        ShowEditResults,
        TeachSpeedUp,
        TeachUpgradeButton,
        WaitForStartUpgrade,
        TeachStartUpgrade,
        WaitForInstantUpgrade,
        SpeechSpeedUpgradeUp,
        FinishUpgrade,
        TeachBackButton,
        WaitForSpeechPresentFleet,
        SpeechPresentFleet,
        TeachFleetButton,
        WaitForSpeechExplainFleet,
        SpeechExplainFleet,
        Done
    }

    private ETutorialStep currentTutorialStep;
    /// <summary>
    /// Set on entering WaitingForEnterInHangar or ShowEditResults, and reset by every
    /// SetTutorialStep. TutorialUpdate advances the step once the ship stops moving.
    /// </summary>
    bool tutorialIsWaitingForShipAnimation;
    /// <summary>
    /// True when a hangar tutorial detoured through the repair speed-up. NextTutorialStep then
    /// sends TeachSpeedUp back to the tutorial's real first step.
    /// </summary>
    bool needsToRepairBeforeTutorial;
    private SpeechTask tutorialSpeechTask;
    /// <summary>
    /// Countdown in seconds. TutorialUpdate advances the step when it drops to zero or below, and
    /// zero means no countdown; the speech-wait steps set it to 1.
    /// </summary>
    private float tutorialTime;

    #endregion

    /// <summary>
    /// Optionally instantiates the ship-view prefab and aims its ShipViewCamera at shipBase, then
    /// puts the sub-UIs into their starting active state and sets up pooled page dots. The fleet
    /// widgets start hidden; FleetManagement_Update turns on the ones that apply.
    /// </summary>
    protected override void ExtendedAwake()
    {
        if(shipViewMode)
        {
            // The instance is not kept in a field; ExtendedStart later finds a ShipViewCamera with
            // FindObjectOfType.
            GameObject go = GameObject.Instantiate(shipViewMode) as GameObject;
            ShipViewCamera svc = go.GetComponent<ShipViewCamera>();
            if(svc != null)
            {
                svc.target = shipBase;
            }
        }
        if (editShipUI != null) editShipUI.gameObject.SetActive(true);
        if (customizationUI != null) customizationUI.gameObject.SetActive(false);
        if (shipRoot != null) shipRoot.transform.parent.gameObject.SetActive(true);
        if (backToCityBtn != null) backToCityBtn.transform.parent.gameObject.SetActive(true);

        // The pool creates dots through CreateDotObject, which adds each one as a child of
        // shipDotsRoot. RefreshDots activates the dots it takes from the pool.
        shipDotsPool = gameObject.AddComponent<PoolGameObjects>();
        shipDotsPool.SetCreateCallback(CreateDotObject);
        shipDotPrefab.SetActive(false);

        // All three fleet objects are dereferenced here without checks, so they must be assigned
        // in the inspector.
        FleetManagementButtonGO.SetActive(false);
        FleetManagementCancelButtonGO.SetActive(false);
        FleetManagementExploringMessageGO.SetActive(false);
    }

    private GameObject CreateDotObject()
    {
        return NGUITools.AddChild(shipDotsRoot, shipDotPrefab);
    }

	/// <summary>
	/// Finds the cameras and decides whether this node has a hangar. With a hangar, it subscribes
	/// to events, builds the slots and hooks the edit and tuning completion callbacks. Whether or
	/// not there is a hangar, it then selects the user's ship, parks the panels and back button,
	/// and refreshes the fleet widgets once.
	/// </summary>
	protected override void ExtendedStart ()
	{
        if (cityCamera == null)
        {
            cityCamera = FindObjectOfType(typeof(CityCamera)) as CityCamera;
        }

        cityCameraLayers = cityCamera.GetComponent<Camera>().cullingMask;

        if (shipViewCamera == null)
        {
            shipViewCamera = FindObjectOfType(typeof(ShipViewCamera)) as ShipViewCamera;
        }
        if (shipViewCamera != null) shipViewCamera.gameObject.SetActive(false);

        Debug.Log("CAMERA LAYERS: " + cityCameraLayers);

        string sku = Session.Instance.NodeSku;
        // An empty node sku counts as having a hangar; otherwise the world map decides. Without a
        // hangar the object is deactivated, but the rest of this method still runs.
        hasHangar = string.IsNullOrEmpty(sku) ? true : InstanceManager.WorldMapManager.HasHangar(sku);

        if (hasHangar)
        {
            EventManager.Instance.AddEventListener(EventManager.EventName.ShipSlotSelected, this);

            // The ship starts parked at the city anchor; OnHangarBtn later moves it to the hangar
            // anchor.
            currentShipPosition = cityShipPosition;

            userData = InstanceManager.MyUserData;

            EventManager.Instance.AddEventListener(EventManager.EventName.HangarShowUpgrade, this);
            EventManager.Instance.AddEventListener(EventManager.EventName.HangarUpgradeShip, this);
            EventManager.Instance.AddEventListener(EventManager.EventName.HangarBackFromUpgrade, this);
            EventManager.Instance.AddEventListener(EventManager.EventName.HangarStart, this);
            EventManager.Instance.AddEventListener(EventManager.EventName.HangarRefreshShips, this);
            EventManager.Instance.AddEventListener(EventManager.EventName.HangarShipBought, this);
            EventManager.Instance.AddEventListener(EventManager.EventName.HangarShipMoveEnd, this);
            EventManager.Instance.AddEventListener(EventManager.EventName.HangarShipTouched, this);
            EventManager.Instance.AddEventListener(EventManager.EventName.HangarLeadUserToCity, this);

            EventManager.Instance.AddEventListener(EventManager.EventName.UIUpdateTop, this);
            EventManager.Instance.AddEventListener(EventManager.EventName.UIMinimumModeOn, this);
            EventManager.Instance.AddEventListener(EventManager.EventName.UIMinimumModeOff, this);

            // The slots must exist before SetSlotIndexFromSelectedShip looks up the current ship's
            // index below.
            CreateShipSlots();
            

            editShipUI.onDoneEditing += new EditShipUI.OnDoneEditing(OnDoneEditingShip);
            customizationUI.OnAcceptTunningDone = OnDoneTunningShip;
            customizationUI.shipViewCamera = shipViewCamera;
        }
        else
        {
            gameObject.SetActive(false);
        }

        // SetSlotIndexFromSelectedShip matches on currentShip, which the ShipSlotSelected handler
        // sets, so it relies on this dispatch reaching that handler first.
        OnShipSlotSelected(InstanceManager.MyUserData.currentShip);
        SetSlotIndexFromSelectedShip();

        // The panel starts 1024 units down and inactive, the same resting place MovePanelOut uses;
        // MovePanelIn brings it back to the origin.
        SetPanelOutside(shipRoot);
        upgradePanel.gameObject.SetActive(false);

        statePanelPrefab.SetActive(false);

        if(backToCityBtn != null)
        {
            RegisterButtonScene(EButtonSceneId.Back, backToCityBtn);
            backToCityBtn.SetIsVisible(false, false, null);
        }
        ClearTutorial();

        if(hangarAmbienceSound != null)
        {
            hangarAmbienceSound.Stop();
        }
        
        // Removed again in ExtendedOnDestroy, guarded there by a check that the scene controller
        // still exists.
        UISceneController.Instance.sceneTouchController.onSwipe += OnSwipe;

        FleetManagement_Update();
    }

    
    /// <summary>
    /// Swipes only page ships in SHIP_SELECTION mode, and only while the ship options allow
    /// navigation. A swipe whose x component exceeds 0.5 (for example 0.8) goes to the previous
    /// ship, one below -0.5 goes to the next, and anything in between, such as a mostly vertical
    /// swipe with x = 0.3, is ignored.
    /// </summary>
    public void OnSwipe(int id, Vector2 startPos, Vector2 dir)
    {
        if (currentMode == EHangarMode.SHIP_SELECTION)
        {
            if (infoPanel.shipOptions.IsNavigationEnabled())
            {
                if (dir.x > 0.5f)
                {
                    OnPrevShip();
                }
                else if (dir.x < -0.5)
                {
                    OnNextShip();
                }
            }
        }
    }
    /// <summary>
    /// Puts a panel at the off-screen offset MovePanelOut also uses and deactivates it without a
    /// tween.
    /// </summary>
    void SetPanelOutside(GameObject panel)
    {
        panel.transform.localPosition = Vector3.down * 1024;
        panel.SetActive(false);
    }

    /// <summary>
    /// Reads the comma-separated item skus of one shop category, resolves each item's ship through
    /// its useAction, and keeps only ship types the user does not own. Each kept ship gets a
    /// descending negative sid, so three unbought ships get -1, -2 and -3 in list order. Each
    /// unlock flag comes from the item sku, not the ship sku.
    /// </summary>
    void GetNotBoughtShips()
    {
        UserData ud = InstanceManager.MyUserData;
        if (ud == null)
        {
            ud = InstanceManager.MyUserData;
        }
        allShips = new List<ShipData>();
        allShipsUnlockFlag = new List<bool>();

        DefinitionNode category = DefinitionsManager.Instance.GetDefinitionFromCategory("shopCategories", "shop_category_5");
        string itemSkus = category.Get("items");
        // Split keeps any whitespace around the commas, so each entry must match an item sku
        // exactly.
        string[] itemz = itemSkus.Split(',');
        int id = -1;
        for (int i = 0; i < itemz.Length; i++)
        {
            string itemSku = itemz[i];
            DefinitionNode item = DefinitionsManager.Instance.GetDefinitionFromCategory("items", itemSku);
            DefinitionNode ship = DefinitionsManager.Instance.GetDefinitionFromCategory("ships", item.Get("useAction"));

            // Ownership is tested by ship type, not sku, so owning any ship of a type hides every
            // shop ship of that type.
            ShipData shipOwned = ud.GetAvailableShipByType(ship.Get("type"));
            if (shipOwned == null)
            {
                ShipData temp = new ShipData();
                temp.LoadDataFromSku(item.Get("useAction"), true);
                temp.sid = id;
                id--;
                allShips.Add(temp);
                allShipsUnlockFlag.Add(ud.IsItemUnlocked(itemSku));
            }
        }
    }

    /// <summary>
    /// Rebuilds the carousel with owned ships first, in availableShips order, then the unbought
    /// shop ships, and resizes the dots to match. shipSlotSelected is not recomputed here, so after
    /// a rebuild it can point at a different ship until SetSlotIndexFromSelectedShip runs.
    /// </summary>
    void CreateShipSlots()
    {
        shipSlots.Clear();

        for (int i = 0; i < userData.availableShips.Count; ++i)
        {
            ShipData myShip = userData.availableShips[i];
            ShipSlot shipSlot;
            shipSlot.ship = myShip;
            shipSlot.unlocked = true;
            shipSlots.Add(shipSlot);
        }

        GetNotBoughtShips();

        // Ownership is checked again by type, so a ship type already in the owned section does not
        // get a second slot.
        int total = allShips.Count;
        for (int p = 0; p < total; p++)
        {
            ShipData myShip = userData.GetAvailableShipByType(allShips[p].type);
            if (myShip == null)
            {
                myShip = allShips[p];

                ShipSlot shipSlot;
                shipSlot.ship = myShip;
                shipSlot.unlocked = allShipsUnlockFlag[p];
                shipSlots.Add(shipSlot);
            }
        }

        RefreshDots();
    }

    /// <summary>
    /// Returns every current dot to the pool, then lays out one dot per slot spaced 40 units apart.
    /// With 5 slots, iniPos.x = -(5/2)*40 = -100, so the dots sit at -100, -60, -20, 20 and 60.
    /// </summary>
    void RefreshDots()
    {
        int num = shipDots.Count;
        for (int i = 0; i < num; i++)
        {
            shipDots[i].gameObject.SetActive(false);
            shipDotsPool.ReturnToPool(shipDots[i].gameObject);
        }
        shipDots.Clear();

        int dotSize = 40;
        Vector3 iniPos = Vector3.left * (shipSlots.Count / 2f) * (float)dotSize;
        for (int i = 0; i < shipSlots.Count; i++)
        {
            GameObject dot = shipDotsPool.GetFromPool();
            dot.SetActive(true);
            dot.transform.localPosition = iniPos + Vector3.right * i * dotSize;
            PageDot dotComponent = dot.GetComponent<PageDot>();
            // The PageDot component is disabled; its look is driven only through SetDelta in
            // SelectDot.
            dotComponent.enabled = false;
            shipDots.Add(dotComponent);
        }
    }

    /// <summary>
    /// Gives the selected slot's dot delta 1 and every other dot delta 0; with shipSlotSelected at
    /// -1, no dot is highlighted.
    /// </summary>
    void SelectDot()
    {
        for (int i = 0; i < shipDots.Count; i++)
        {
            shipDots[i].SetDelta(i == shipSlotSelected ? 1 : 0);
        }
    }

    public void SetAllShipsButtonsEnabled(bool value)
    {
    }

    /// <summary>
    /// The collider follows the button's unlock state whatever value is passed, so a locked button
    /// stays untouchable even when it is shown as enabled.
    /// </summary>
    public void SetShipButtonEnabled(ShipButton sb, bool value)
    {
        if (sb != null)
        {
            sb.gameObject.GetComponent<Collider>().enabled = sb.isUnlocked;
            sb.SetIsEnabled(value);
        }
    }

    public ShipButton GetShipButtonBySid(int sid)
    {
        ShipButton sbOUT = null;

        return sbOUT;
    }

    void CheckBackToCityButton(ShipData ship)
    {
    }

	/// <summary>
	/// Unsubscribes the events registered in ExtendedStart and the swipe handler, resets the
	/// tutorial, returns dots to the pool, and drops references. The callbacks set on editShipUI
	/// and customizationUI are cleared through those references before they are nulled.
	/// </summary>
	protected override void ExtendedOnDestroy ()
    {
        // This only runs while the EventManager singleton still exists at teardown.
        if (EventManager.Instance)
        {
            EventManager.Instance.RemoveEventListener(EventManager.EventName.ShipSlotSelected, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarShowUpgrade, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarUpgradeShip, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarBackFromUpgrade, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarStart, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarRefreshShips, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarShipBought, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarShipMoveEnd, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarShipTouched, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarLeadUserToCity, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.UIUpdateTop, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.UIMinimumModeOn, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.UIMinimumModeOff, this);
        }
        
        if(UISceneController.Instance != null)
        {
            UISceneController.Instance.sceneTouchController.onSwipe -= OnSwipe;
        }

        DestroyTutorial();

        if (shipDots != null)
        {
            int num = shipDots.Count;
            for (int i = 0; i < num; i++)
            {
                shipDotsPool.ReturnToPool(shipDots[i].gameObject);
            }
        }

        shipDotsPool = null;
        shipDotPrefab = null;
        shipDotsRoot = null;
        cityCamera = null;
        shipBase = null;
        introShipPosition = null;
        outShipPosition = null;
        cityShipPosition = null;
        hangarShipPosition = null;
        editShipPosition = null;
        currentShipPosition = null;
        editShipUI.onDoneEditing = null;
        editShipUI = null;
        backToCityBtn = null;
        shipRoot = null;
        shipsPanel = null;
        shipTemplate = null;
        oldShip = null;
        lastLoadedShip = null;
        nextShip = null;
        shipSlots = null;
        currentShip = null;
        shipDots = null;
        leftArrow = null;
        rightArrow = null;
        shipSelectedEvent = null;
        waitForShip = null;
        defaultShip = null;
        upgradePanel = null;
        userData = null;
        infoPanel = null;
        statePanelPrefab = null;
        allShips = null;
        allShipsUnlockFlag = null;
        hangarAmbienceSound = null;
        customizationUI.OnAcceptTunningDone = null;
        popupFleet = null;
    }

	/// <summary>
	/// Per-frame work runs only outside profiler flow mode and while the user's flow site is the
	/// settlement. It starts queued ship loads, ticks owned ships, steps the tutorial, handles
	/// keyboard paging and refreshes the fleet widgets.
	/// </summary>
	protected override void ExtendedUpdate ()
    {
        if (BuildSettings.FLOW_MODE == BuildSettings.EFlowMode.PROFILER) return;

        if (InstanceManager.MyUserData.GetFlowSite() != UserData.EFlowSite.SETTLEMENT) return;

        // INSTANCE THE SHIP OF THE SELECTED OPTION
        if (nextShip != null || forceReload)
        {
            // A load starts only when no prefab request is pending (the id is -1). If LoadShip
            // returns false, nextShip stays queued for a later frame. forceReload is cleared after
            // any attempt, so selecting a null ship leads to a single LoadShip(null) that removes
            // the shown prefab.
            if (loadLoadShipCoroutineId == -1)
            {
                if (LoadShip(nextShip) == true)
                {
                    nextShip = null;
                }
                forceReload = false;
            }
        }

        // Every owned ship's own Update runs here each frame, whichever ship is being displayed.
        foreach (ShipData ship in userData.availableShips)
        {
            ship.Update();
        }

        TutorialUpdate();    

        // Arrow keys page the carousel the same way swipes do, but only when the config enables
        // keyboard input and the hangar is in selection mode.
        if (currentMode == EHangarMode.SHIP_SELECTION && InstanceManager.Config.UseKeyboard())
        {
            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                OnNextShip();
            }
            else if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                OnPrevShip();
            }
        }

        FleetManagement_Update();
	}

    /// <summary>
    /// Enters ship view. It is ignored while the edit UI is moving in or when the current ship is
    /// not owned. It hides the current mode's UI, records the mode, queues the ship-view popup
    /// inactive, then queues a fade whose onOpened handler, ShipViewFadeDone, swaps the cameras and
    /// reveals the popup.
    /// </summary>
    void OnGoToShowShipView()
    {
        if (editShipUI.isMoveIn) return;
        if (!currentShip.IsOwned()) return;
        switch (currentMode)
        {
            case EHangarMode.EDIT_SHIP:
                editShipUI.DropDraggingObject();
                editShipUI.MoveOut();
                break;

            case EHangarMode.SHIP_SELECTION:
                DisableButtonScene(backToCityBtn);
                MovePanelOut(shipRoot);
                break;
            case EHangarMode.UPGRADE_SHIP:
                MovePanelOut(shipRoot);
                break;
        }
        
        // currentMode becomes SHIP_VIEW right away, before the fade opens, so a second
        // HangarShipTouched event cannot re-enter this method.
        previourMode = currentMode;
        currentMode = EHangarMode.SHIP_VIEW;

        shipViewPopup = InstanceManager.PopupFactory.GetShipViewPopup();

        InstanceManager.PopupManager.EnqueuePopup(shipViewPopup);
        // Both the close button and the popup's own close lead to OnBackFromShipView, which
        // removes both handlers on its first run.
        UIEventListener.Get(shipViewPopup.closeButton).onClick += OnBackFromShipView;
        shipViewPopup.onClosed += ShipViewClosed;
        shipViewPopup.gameObject.SetActive(false);
        // fade

        PopupFade fadeP = InstanceManager.PopupFactory.GetFadePopup();
        // Black with zero alpha; the fade popup is used for its onOpened timing, not its colour.
        Color c = Color.black;
        c.a = 0.0f;
        fadeP.SetColor(c);
        fadeP.onOpened += ShipViewFadeDone;
        InstanceManager.PopupManager.EnqueuePopup(fadeP);
    }

    /// <summary>
    /// Runs once the entry fade has opened. It resets and activates the ship view camera, stops the
    /// model's movement, closes the fade 0.1 seconds later through WaitToClose, shows the popup
    /// queued earlier, and hides the top UI.
    /// </summary>
    public void ShipViewFadeDone(Popup _popup)
    {
        shipViewCamera.ResetCamera();
        ShowShipViewMode();
        if (shipTemplate != null)
        {
            ShipView view = shipTemplate.GetComponentInChildren<ShipView>();
            if (view != null)
            {
                // An amplitude of zero keeps the model still in ship view; ShipViewFadeDoneBack
                // calls SetOriginalMovementAmplitude to restore it.
                view.SetMovementAmplitude(0.0f);
            }
        }

        PopupFade fadeP = _popup as PopupFade;
        // WaitToClose casts nothing itself, so a popup that is not a PopupFade would arrive here
        // as null.
        StartCoroutine(WaitToClose(fadeP));
        shipViewPopup.gameObject.SetActive(true);
        EventManager.Instance.DispatchEvent(EventManager.EventName.UIHideTop);
    }

    /// <summary>
    /// Swaps the city camera for the ship view camera and hides the shop and profile buttons. Both
    /// ship view and tuning use it.
    /// </summary>
    public void ShowShipViewMode()
    {
        cityCamera.gameObject.SetActive(false);
        shipViewCamera.gameObject.SetActive(true);
        shipViewCamera.OnEnter();
        EventManager.Instance.DispatchEvent(EventManager.EventName.UIHideShopButton);
        EventManager.Instance.DispatchEvent(EventManager.EventName.UIHideProfileButton);
    }

    /// <summary>
    /// Reverses ShowShipViewMode; unlike the ship-view exit path, it deactivates the camera before
    /// calling OnExit.
    /// </summary>
    public void HideShipViewMode()
    {
        cityCamera.gameObject.SetActive(true);
        shipViewCamera.gameObject.SetActive(false);
        shipViewCamera.OnExit();
        EventManager.Instance.DispatchEvent(EventManager.EventName.UIShowShopButton);
        EventManager.Instance.DispatchEvent(EventManager.EventName.UIShowProfileButton);
    }

    /// <summary>
    /// Closes the popup after 0.1 seconds, giving the fade a moment on screen after its onOpened
    /// callback has run.
    /// </summary>
    IEnumerator WaitToClose(Popup _popup)
    {
        yield return new WaitForSeconds(0.1f);
        _popup.Close(false);
        yield return null;
    }

    void ShipViewClosed(Popup p)
    {
        OnBackFromShipView(null);
    }

    /// <summary>
    /// Starts leaving ship view, and acts only in SHIP_VIEW mode. Both handlers are removed first
    /// so the popup's later close cannot call this again; the actual restore happens in
    /// ShipViewFadeDoneBack when the fade opens. If PopupFactory is null, no fade is queued and the
    /// mode stays SHIP_VIEW.
    /// </summary>
    protected void OnBackFromShipView(GameObject go)
    {
        if (currentMode == EHangarMode.SHIP_VIEW)
        {
            UIEventListener.Get(shipViewPopup.closeButton).onClick -= OnBackFromShipView;
            shipViewPopup.onClosed -= ShipViewClosed;

            if (InstanceManager.PopupFactory != null)
            {
                PopupFade fadeP = InstanceManager.PopupFactory.GetFadePopup();
                Color c = Color.black;
                c.a = 0.0f;
                fadeP.SetColor(c);
                fadeP.onOpened += ShipViewFadeDoneBack;
                InstanceManager.PopupManager.EnqueuePopup(fadeP);
            }
        }
    }

    /// <summary>
    /// Restores the city camera, closes the fade and the ship-view popup, returns the model's
    /// movement, shows the top UI, shop and profile buttons, and re-enters the previous mode.
    /// </summary>
    public void ShipViewFadeDoneBack(Popup _popup)
    {
        cityCamera.gameObject.SetActive(true);
        shipViewCamera.OnExit();
        shipViewCamera.gameObject.SetActive(false);

        PopupFade fadeP = _popup as PopupFade;
        StartCoroutine(WaitToClose(fadeP));

        // The popup may already be closed when this path started from its own onClosed event.
        if (!shipViewPopup.IsClosed())
        {
            shipViewPopup.Close(true);
        }
        shipViewPopup = null;
        if (shipTemplate != null)
        {
            ShipView view = shipTemplate.GetComponentInChildren<ShipView>();
            if (view != null)
            {
                view.SetOriginalMovementAmplitude();
            }
        }

        EventManager.Instance.DispatchEvent(EventManager.EventName.UIShowTop);

        EventManager.Instance.DispatchEvent(EventManager.EventName.UIShowShopButton);
        EventManager.Instance.DispatchEvent(EventManager.EventName.UIShowProfileButton);

        // Mirrors the switch in OnGoToShowShipView. Modes without a case, such as TUNNING_VIEW,
        // get only the mode restored.
        switch (previourMode)
        {
            case EHangarMode.EDIT_SHIP:
                editShipUI.MoveIn();
                break;

            case EHangarMode.SHIP_SELECTION:
                EnableButtonScene(backToCityBtn);
                MovePanelIn(shipRoot, 0f);
                break;
            case EHangarMode.UPGRADE_SHIP:
                MovePanelIn(shipRoot, 0f);
                break;
        }

        currentMode = previourMode;
    }

    /// <summary>
    /// Central event handler. It handles slot selection and reload queuing, the upgrade preview,
    /// tutorial advancement, hangar entry and exit, ship purchase particles, carousel rebuilds,
    /// ship-move completion, ship touches and minimum UI mode.
    /// </summary>
    protected override void ExtendedOnCustomEvent (EventManager.EventName type, CustomEvent ev)
    {
        switch (type)
        {
            case EventManager.EventName.ShipSlotSelected :
                ShipSlotSelected slot = ev as ShipSlotSelected;
                currentShip = slot.ship;
                // Reload rule: with a load queued, reload only if the ship differs from the queued
                // one; otherwise compare with the last loaded ship. With A shown and nothing
                // queued, selecting A again changes only currentShip, while selecting B queues B
                // and sets forceReload.
                if ((nextShip != null && nextShip != slot.ship) || (nextShip == null && lastLoadedShip != slot.ship))
                {
                    nextShip = slot.ship;
                    // Only events flagged with setShipToUserData write the selection into user
                    // data, and the sid is copied only for a non-null ship.
                    if (slot.setShipToUserData)
                    {
                        UserData userData = InstanceManager.MyUserData;
                        userData.currentShip = slot.ship;
                        if (slot.ship != null)
                        {
                            userData.currentShipSid = slot.ship.sid;
                        }
                    }
                    forceReload = true;
                }
                break;

            case EventManager.EventName.HangarShowUpgrade:
                HangarShowUpgrade onUpgradeShip = ev as HangarShowUpgrade;
                // Shows the event's ship on the loaded model; OnBackFromUpgrade sends the current
                // ship back through this case to reset the preview.
                ShipView view = shipTemplate.GetComponentInChildren<ShipView>();
                view.SetAs(onUpgradeShip.shipUpgrade);
                break;

            case EventManager.EventName.HangarUpgradeShip:
                {
                    // Chek if we have to advance a tutorial
                    FlowManager fm = InstanceManager.FlowManager;
                    // During an UpgradeShip tutorial, any step declared before FinishUpgrade jumps
                    // to it; at TeachSpeedUp (7 < 13) it jumps, while FinishUpgrade or later is
                    // left alone so a repeated event does not restart it.
                    if (fm.CurrentTutorialType == FlowManager.ETutorialType.UpgradeShip)
                    {
                        if ((int)currentTutorialStep < (int)ETutorialStep.FinishUpgrade)
                        {
                            SetTutorialStep(ETutorialStep.FinishUpgrade);
                        }
                    }
               } break;

            case EventManager.EventName.HangarBackFromUpgrade:
                OnBackFromUpgrade();
                break;

            // inHangar is set before OnHangarBtn runs, so HangarLeadUserToCity can act from then
            // on.
            case EventManager.EventName.HangarStart:
				inHangar = true;
                OnHangarBtn();
                break;

            case EventManager.EventName.HangarShipBought:
                if (shipTemplate != null)
                {
                    ShipView shipViewBought = shipTemplate.GetComponentInChildren<ShipView>();
                    // The particle prefab is loaded by name from Resources under
                    // Prefabs/Particles. A missing prefab is skipped, and the spawned effect is
                    // placed at the model without a parent.
                    if (shipViewBought != null && !string.IsNullOrEmpty(shipViewBought.onBuyParticle))
                    {
                        GameObject effect = Resources.Load("Prefabs/Particles/" + shipViewBought.onBuyParticle) as GameObject;
                        if (effect != null) Instantiate(effect, shipViewBought.transform.position, shipViewBought.transform.rotation);
                    }
                }
            break;

            case EventManager.EventName.HangarRefreshShips :
                {
                    // force bypasses the same-sid check in OnShipSlotSelected, so the event is
                    // sent even though the selected ship did not change.
                    CreateShipSlots();
                    OnShipSlotSelected(InstanceManager.MyUserData.currentShip, true);
                } break;

            case EventManager.EventName.HangarShipMoveEnd :
                isCurrentShipMoving = false;
                break;

            case EventManager.EventName.HangarShipTouched:
                // A touch opens ship view only inside the hangar, only with a ShipViewCamera
                // found, only when no tutorial is running, and only when ship view is not already
                // open.
                if (currentMode != EHangarMode.OUT_OF_HANGAR && shipViewCamera != null && !InstanceManager.FlowManager.IsATutorialRunning())
                {
                    if(currentMode != EHangarMode.SHIP_VIEW)
                     OnGoToShowShipView();
                }
                break;

            case EventManager.EventName.HangarLeadUserToCity:
                // Leaving is triggered only when HangarStart has put the screen inside the hangar.
                if(inHangar)
                    OnBackFronHangarBtn();
                break;

            case EventManager.EventName.UIUpdateTop:
                break;

            case EventManager.EventName.UIMinimumModeOn:
                SetUIMinimumModeIsOn(true);
                break;

            case EventManager.EventName.UIMinimumModeOff:
                SetUIMinimumModeIsOn(false);
                break;
        }
    }

    /// <summary>
    /// True when the loaded model shows the user's current ship; UpgradeInCheck polls it each
    /// frame. It is false while no prefab is attached, since LoadShip clears shipTemplate before
    /// requesting a new one.
    /// </summary>
    public bool IsLastSelectedShipLoaded()
    {
        if(shipTemplate != null)
        {
            ShipView shipView = shipTemplate.GetComponentInChildren<ShipView>();
            return (shipView.model.shipData == InstanceManager.MyUserData.currentShip);
        }

        return false;
    }

    /// <summary>
    /// Dispatches ShipSlotSelected unless the same sid was the last one sent: after selecting sid
    /// 4, another call with sid 4 returns early unless force is true. A null ship is always
    /// dispatched.
    /// </summary>
    private void OnShipSlotSelected(ShipData ship, bool force = false)
    {
        if (!force && ship != null && waitForShip != null)
        {
            if (waitForShip.sid == ship.sid)
            {
                return;
            }
        }

        // waitForShip is stored before dispatch, so MovePanelIn can look up this ship's button by
        // its sid.
        waitForShip = ship;
        shipSelectedEvent.ship = ship;
        CheckBackToCityButton(ship);

        EventManager.Instance.DispatchEvent(shipSelectedEvent);
    }

    /// <summary>
    /// Finds currentShip's slot by reference and highlights its dot. If no slot matches, the index
    /// is -1 and the previously highlighted dot stays as it was.
    /// </summary>
    void SetSlotIndexFromSelectedShip()
    {
        shipSlotSelected = -1;
        for (int i = 0; i < shipSlots.Count; i++)
        {
            if (shipSlots[i].ship == currentShip)
            {
                shipSlotSelected = i;
                SelectDot();
                break;
            }
        }
    }

    /// <summary>
    /// Replaces the displayed prefab. The current template is detached, its collider set back to
    /// non-trigger, its smoke ended, a GameObjectDestroyed event broadcast, and the object
    /// destroyed; then an async prefab request is made for the new ship. Returns true once the swap
    /// has been handled, or false with the ship queued in nextShip.
    /// </summary>
    public bool LoadShip(ShipData ship)
    {
        if (oldShip == null)
        {
            if (shipTemplate != null)
            {
                oldShip = shipTemplate;
                // Unparented before destruction so it no longer follows shipBase.
                oldShip.transform.parent = null;
                ShipView view = oldShip.GetComponentInChildren<ShipView>();
                if (view != null)
                {
                    view.SetColliderToTrigger(false);
                    view.EndHangarSmoke();
                }
                GameObjectDestroyed ev = new GameObjectDestroyed();
                ev.go = oldShip;
                EventManager.Instance.DispatchEvent(ev);
                
                Destroy(oldShip);
                oldShip = null;

                // With no new ship coming, HangarShipMoveEnd is dispatched here so
                // isCurrentShipMoving is cleared and tutorial steps waiting on the ship are not
                // left stuck.
                if(ship == null)
                {
                    EventManager.Instance.DispatchEvent(EventManager.EventName.HangarShipMoveEnd);
                }
            }

            // Cleared before the request, so IsLastSelectedShipLoaded reports false until
            // EndLoadingShip attaches the new prefab.
            shipTemplate = null;

            if (ship != null)
            {
                lastLoadedShip = ship;
                // The returned id marks the only request whose result EndLoadingShip will accept,
                // and it keeps ExtendedUpdate from starting another load meanwhile.
                loadLoadShipCoroutineId = ship.CreatePrefabAsync(InstanceManager.RequestNetwork.i_uid, EndLoadingShip);
            }

            return true;
        }
        else
        {
            nextShip = ship;
            return false;
        }
    }

    /// <summary>
    /// -1 means no prefab request is pending; any other value is the id of the latest request.
    /// </summary>
    private int loadLoadShipCoroutineId = -1;

    private IEnumerator LoadingShip(ShipData _ship)
    {
        lastLoadedShip = _ship;
        yield return null;

        ShipData ship = _ship;
        shipTemplate = ship.CreatePrefab();
        loadLoadShipCoroutineId = -1;
        EndLoadingShip(shipTemplate, loadLoadShipCoroutineId);
    }

    /// <summary>
    /// Callback for the async prefab request. A result is used only if its id matches the latest
    /// request and shipBase still exists; anything else is destroyed. For example, a result tagged
    /// 6 arriving while 7 is pending is discarded.
    /// </summary>
    private void EndLoadingShip(GameObject go, int coroutineId)
    {
        // The id goes back to -1 before the new prefab is placed, which frees ExtendedUpdate to
        // start the next queued load.
        if (coroutineId == loadLoadShipCoroutineId && shipBase != null)
        {
            loadLoadShipCoroutineId = -1;
            shipTemplate = go;
            shipTemplate.transform.parent = shipBase;
            shipTemplate.transform.localPosition = Vector3.zero;
            shipTemplate.transform.localRotation = Quaternion.identity;

            ShipView view = shipTemplate.GetComponentInChildren<ShipView>();
            if (view != null)
            {
                view.SetColliderToTrigger(true);
            }

            // The first load snaps the base to the intro anchor and flies it to
            // currentShipPosition over 2 seconds with matching smoke. Later loads set the hangar
            // anchor as target and snap there, so their 0.1-second tween is only a settle.
            if (firstLoadShip)
            {
                shipBase.transform.position = introShipPosition.position;
                shipBase.transform.rotation = introShipPosition.rotation;

                MoveCurrentShip(SHIP_TRANSITION_DURATION);

                if (view != null)
                {
                    view.StartHangarSmoke(SHIP_TRANSITION_DURATION);
                }
            }
            else
            {
                currentShipPosition = hangarShipPosition;
                shipBase.transform.position = hangarShipPosition.position;
                shipBase.transform.rotation = hangarShipPosition.rotation;

                MoveCurrentShip(0.1f);

                if (view != null)
                {
                    view.StartHangarSmoke(0.1f);
                }
            }

            // Cleared after the first accepted load, even if that load happened while the player
            // was outside the hangar.
            firstLoadShip = false;

            // Tell that the current ship has been loaded
            if (view.model.shipData == InstanceManager.MyUserData.currentShip)
            {
                // Only the user's current ship announces ShipSlotLoaded; a model loaded for
                // another slot skips this and the lock-symbol update.
                shipSlotLoaded.sv = view;
                EventManager.Instance.DispatchEvent(shipSlotLoaded);

                // Neither unlocked nor owned: the model is marked not buyable and the lock symbol
                // is anchored to it. Unlocked but not owned: SetUnlocked(false) is applied. In
                // both of these other cases the lock symbol is hidden.
                if (!InstanceManager.MyUserData.currentShip.IsUnlocked() && !InstanceManager.MyUserData.currentShip.IsOwned())
                {
                    view.SetNotBuyable();
                    infoPanel.SetLockSymbolVisible(true, view.transform);
                }
                else
                {
                    if (!InstanceManager.MyUserData.currentShip.IsOwned())
                    {
                        view.SetUnlocked(false);
                    }

                    infoPanel.SetLockSymbolVisible(false, null);
                }
            }
        }
        else
        {
            Destroy(go);
        }
    }

    /// <summary>
    /// Enters the hangar. A hangar-related tutorial starts first, the selected ship is remembered
    /// as defaultShip, ambience plays, the back button and panel come in (the panel after 0.4
    /// seconds), and the ship flies from the city to the hangar anchor. The scene touch controller
    /// is forced on, and its previous state is kept for the way out.
    /// </summary>
    void OnHangarBtn()
    {
        // Tutorial
        if(IsATutorialRelatedToHangarRunning())
        {
            // Starting the tutorial first lets its step setup shape the back button before
            // EnableButtonScene reads the tutorial state below.
            StartTutorial(InstanceManager.FlowManager.CurrentTutorialType);
        }
        defaultShip = userData.currentShip;
        if(hangarAmbienceSound != null)
        {
            hangarAmbienceSound.Play();
        }
        EnableButtonScene(backToCityBtn);
        MovePanelIn(shipRoot, 0.4f);
        currentShipPosition = hangarShipPosition;
        MoveCurrentShip(SHIP_TRANSITION_DURATION);
        OnShipSlotSelected(InstanceManager.MyUserData.currentShip);
        currentMode = EHangarMode.SHIP_SELECTION;
        // The previous state is captured before the controller is forced on; OnBackFronHangarBtn
        // uses it to switch the controller off again.
        sceneTouchControllerWasEnabled = UISceneController.Instance.IsSceneTouchControllerEnabled();
        UISceneController.Instance.SetSceneTouchControllerIsEnabled(true);
    }

    /// <summary>
    /// Leaves the hangar. The selection falls back to a usable ship when needed, the panel and back
    /// button go out, the ship flies back to the city anchor, any tutorial step advances, and the
    /// chosen ship is saved locally and sent to the server.
    /// </summary>
    void OnBackFronHangarBtn()
    {
		inHangar = false;

        // Falls back when the selected ship is not owned, or when fleet management is on and
        // either the selected ship or defaultShip is exploring. For example, leaving while viewing
        // an unbought ship reverts to the first owned ship that is not exploring; if every owned
        // ship is exploring, defaultShip is kept as it was.
        if (!userData.currentShip.IsOwned()
            || (InstanceManager.Config.UseFleetManagement()
            && (InstanceManager.FleetManager.IsShipExploring(currentShip.sku) || InstanceManager.FleetManager.IsShipExploring(defaultShip.sku))))
        {
            // Search order is availableShips order, so with two idle ships the one listed first
            // becomes the selection.
            foreach (ShipData ship in InstanceManager.MyUserData.availableShips)
            {
                if (!InstanceManager.FleetManager.IsShipExploring(ship.sku))
                {
                    defaultShip = ship;
                    break;
                }
            }
            OnShipSlotSelected(defaultShip);
            SetSlotIndexFromSelectedShip();
        }

        if(hangarAmbienceSound != null)
        {
            hangarAmbienceSound.Stop();
        }

        NotifyButtonSceneClicked(backToCityBtn);
        DisableButtonScene(backToCityBtn);
        MovePanelOut(shipRoot);
        currentShipPosition = cityShipPosition;
        MoveCurrentShip(SHIP_TRANSITION_DURATION);

        // A running tutorial step moves on when the player leaves (for example TeachBackButton
        // goes to Done); otherwise a leftover edit suggestion is cleared.
        if (currentTutorialStep != ETutorialStep.None)
        {
            AdvanceCurrentTutorialStep();
        }
        else
        {
            if (GetInfoPanelOptionsMode() == ShipOptionButtons.EMode.SuggestEdit)
            {
                SetInfoPanelOptionsMode(ShipOptionButtons.EMode.Normal);
            }
        }

        // The selection reaches the server by its sid, so this relies on the fallback above having
        // replaced any unbought ship, which carries a negative sid.
        userData.SetCurrentShip(userData.currentShip);
        Debug.Log("SelectShip " + userData.currentShip.sid);
        InstanceManager.RequestNetwork.SelectShip(userData.currentShip.sid);
        currentMode = EHangarMode.OUT_OF_HANGAR;
        // If the controller was off before entering, it is switched off again; otherwise it stays
        // on.
        if(!sceneTouchControllerWasEnabled)
        {
            sceneTouchControllerWasEnabled = UISceneController.Instance.IsSceneTouchControllerEnabled();
            UISceneController.Instance.SetSceneTouchControllerIsEnabled(false);
        }
    }

    /// <summary>
    /// Returns true when the hangar has handled the back press itself. Sub-modes dispatch their
    /// back event or run their return handler. In SHIP_SELECTION it returns false only when
    /// back-to-city is allowed, letting the normal back flow leave the hangar. OUT_OF_HANGAR also
    /// returns true.
    /// </summary>
    public bool OnBackButtonPressed()
    {
        bool preventNormalBackControlFlow = true;

        if (currentMode == EHangarMode.EDIT_SHIP)
        {
            EventManager.Instance.DispatchEvent(EventManager.EventName.HangarBackFromEdit);
        }
        else if (currentMode == EHangarMode.TUNNING_VIEW)
        {
            EventManager.Instance.DispatchEvent(EventManager.EventName.HangarBackFromTuning);
        }
        else if (currentMode == EHangarMode.UPGRADE_SHIP)
        {
            OnBackFromUpgrade();
        }
        else if (currentMode == EHangarMode.SHIP_VIEW)
        {
            OnBackFromShipView(null);
        }
        else if (currentMode == EHangarMode.SHIP_SELECTION)
        {
            // During a hangar tutorial, back is blocked at steps where IsBackToCityBtnEnabled is
            // false.
            if (IsBackToCityBtnEnabled())
            {
                preventNormalBackControlFlow = false;
            }
        }

        return preventNormalBackControlFlow;
    }

    /// <summary>
    /// Opens the upgrade panel from selection mode only. The panel slides out and OnShipPanelOut
    /// then runs UpgradeInCheck to swap the panel content and bring it back.
    /// </summary>
    void OnUpgradeShip()
    {
        if (currentMode != EHangarMode.SHIP_SELECTION) return;
        currentMode = EHangarMode.UPGRADE_SHIP;
        DisableButtonScene(backToCityBtn);
        // The completion callback is added after MovePanelOut's own deactivation callback, so the
        // panel is already inactive when OnShipPanelOut starts the coroutine on this component.
        MovePanelOut(shipRoot, 0f, OnShipPanelOut);

        if (currentTutorialStep == ETutorialStep.TeachUpgradeButton)
        {
            UISceneController.Instance.HideTutorialArrow();
        }
        else
        {
            if (GetInfoPanelOptionsMode() == ShipOptionButtons.EMode.SuggestEdit)
            {
                SetInfoPanelOptionsMode(ShipOptionButtons.EMode.Normal);
            }
        }

        InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.ClickUpgrade);
    }
    /// <summary>
    /// Called when the panel has finished sliding out for an upgrade; the panel content swap
    /// happens in UpgradeInCheck.
    /// </summary>
    public void OnShipPanelOut()
    {
        StartCoroutine(UpgradeInCheck());
    }

    /// <summary>
    /// Waits frame by frame until the loaded model is the user's current ship, so the upgrade panel
    /// never shows an older model. It then swaps the options for the upgrade panel inside shipRoot
    /// and slides it back in after 0.1 seconds.
    /// </summary>
    IEnumerator UpgradeInCheck()
    {
        while (!IsLastSelectedShipLoaded()) yield return null;

        infoPanel.shipOptions.gameObject.SetActive(false);
        upgradePanel.gameObject.SetActive(true);
        // The power display stays visible only when the ship is already at its maximum level;
        // below it, the upgrade panel replaces it.
        if (currentShip.level < currentShip.GetMaxLevel())
        {
            infoPanel.powerContainer.SetActive(false);
        }
        upgradePanel.UpdateCurrentShip();
        MovePanelIn(shipRoot, 0.1f, OnUpgradePanelMoveInDone);

        if (currentTutorialStep == ETutorialStep.TeachUpgradeButton)
        {
            AdvanceCurrentTutorialStep();
        }
    }

    /// <summary>
    /// Runs when the upgrade panel has finished sliding in; at WaitForStartUpgrade this moves the
    /// tutorial on to TeachStartUpgrade.
    /// </summary>
    void OnUpgradePanelMoveInDone()
    {
        if (currentTutorialStep == ETutorialStep.WaitForStartUpgrade)
        {
            AdvanceCurrentTutorialStep();
        }
    }

    /// <summary>
    /// Opens the room editor from selection mode only. The ship tween targets the unchanged
    /// currentShipPosition, the panel goes out, the edit UI comes in and the city camera switches
    /// to its edit view.
    /// </summary>
    void OnEditShip()
    {
        if (currentMode != EHangarMode.SHIP_SELECTION) return;

        Debug.Log("OnEditShip");

        InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.ClickEdit);
        currentMode = EHangarMode.EDIT_SHIP;

        // ANIM TO THE CURRENT SHIP 
        MoveCurrentShip(SHIP_TRANSITION_DURATION);
        // END

        DisableButtonScene(backToCityBtn);
        MovePanelOut(shipRoot);

        editShipUI.MoveIn();
        
        // OnDoneEditingShip switches back with GotoHangarView.
        cityCamera.GoToEditView();

        if (currentTutorialStep == ETutorialStep.TeachEditButton)
        {
            AdvanceCurrentTutorialStep();
        }
        else
        {
            if (GetInfoPanelOptionsMode() == ShipOptionButtons.EMode.SuggestEdit)
            {
                SetInfoPanelOptionsMode(ShipOptionButtons.EMode.Normal);
            }
        }
    }

    /// <summary>
    /// Opens tuning from selection mode only. The ship view camera is switched on at once, but the
    /// customization UI appears only after the feat catalog check calls back.
    /// </summary>
    public void OnTunningButtonClicked()
    {
        if (currentMode != EHangarMode.SHIP_SELECTION) return;

        currentMode = EHangarMode.TUNNING_VIEW;
        // ANIM TO THE CURRENT SHIP 
        MoveCurrentShip(SHIP_TRANSITION_DURATION);
        // END

        DisableButtonScene(backToCityBtn);
        MovePanelOut(shipRoot);

        ShowShipViewMode();

        // The completion callback, not this method, activates and moves in the customization UI.
        InstanceManager.FeatManager.CheckCatalog(OnCheckTuningCatalogDone);     
    }

    void OnCheckTuningCatalogDone()
    {
        customizationUI.gameObject.SetActive(true);
        customizationUI.MoveIn(this);
    }

    /// <summary>
    /// Called by the customization UI when tuning is accepted. It returns to selection mode, flies
    /// the ship to the hangar anchor, restores the panel and back button, and gives control back to
    /// the city camera.
    /// </summary>
    void OnDoneTunningShip()
    {
        currentMode = EHangarMode.SHIP_SELECTION;
        // ANIM TO THE CURRENT SHIP
        currentShipPosition = hangarShipPosition;
        MoveCurrentShip(SHIP_TRANSITION_DURATION);
        // END

        EnableButtonScene(backToCityBtn);
        MovePanelIn(shipRoot);
        customizationUI.MoveOut();
        cityCamera.GotoHangarView();
            
        HideShipViewMode();
    }

    /// <summary>
    /// Callback from the edit UI when editing is done. It returns to selection mode, restores the
    /// panel and camera, and advances the tutorial if it was teaching the accept button.
    /// </summary>
    void OnDoneEditingShip()
    {
        currentMode = EHangarMode.SHIP_SELECTION;
        // ANIM TO THE CURRENT SHIP
        currentShipPosition = hangarShipPosition;
        MoveCurrentShip(SHIP_TRANSITION_DURATION);
        // END

        EnableButtonScene(backToCityBtn);
        MovePanelIn(shipRoot);
        editShipUI.MoveOut();
        cityCamera.GotoHangarView();

        if (currentTutorialStep == ETutorialStep.TeachEditAccept)
        {
            AdvanceCurrentTutorialStep();
        }

        // Static flag shared with ExclamationMarkController; clearing it removes the edit-ship
        // hint after an edit.
        ExclamationMarkController.editShipIsVisible = false;
    }

    /// <summary>
    /// Pays to finish the current ship's repair (soft currency) or upgrade (premium currency,
    /// priced from the remaining time). The tutorial step advances as soon as the button is used,
    /// before the transaction result is known.
    /// </summary>
    void OnSpeedUp()
    {
        if (userData.currentShip.CurrentState == ShipData.EState.REPAIRING)
        {
            // Repair is paused while the transaction is processed; OnSpeedUpRepairTransaction
            // unpauses it whether or not payment succeeds.
            userData.currentShip.repairingPaused = true;

            int goldPrice = userData.currentShip.GetRepairPrice();
            Transaction trSoft = Transaction.GetSoftCurrencyTransaction(-goldPrice);
            InstanceManager.LackOfResourcesController.ProcessTransaction(trSoft, OnSpeedUpRepairTransaction, MetricsManager.ESpentCurrency.ship_repair, userData.currentShip.sku);
        }
        else if (userData.currentShip.CurrentState == ShipData.EState.UPGRADING)
        {
            // TimeToPC converts the remaining seconds into a premium price, so the same upgrade
            // costs less the closer it is to finishing.
            long timeToChange = (long)userData.currentShip.GetTimeToChageState();
            int price = RulesManager.Instance.TimeToPC(timeToChange);

            Transaction trPre = Transaction.GetPremiumCurrencyTransaction(-price);
            InstanceManager.LackOfResourcesController.ProcessTransaction(trPre, OnSpeedUpUpgradeTransaction, MetricsManager.ESpentCurrency.ship_upgrade, userData.currentShip.sku);
        }

        if (currentTutorialStep == ETutorialStep.TeachSpeedUp)
        {
            AdvanceCurrentTutorialStep();
        }
    }

    /// <summary>
    /// Buys the item whose useAction is this ship's sku, the reverse of the item-to-ship lookup in
    /// GetNotBoughtShips.
    /// </summary>
    void OnBuyShip()
    {
        string shipSku = userData.currentShip.sku;
        // The lookup result is used without a null check, so an item entry must exist for every
        // ship shown in the carousel.
        DefinitionNode referenceItem = DefinitionsManager.Instance.GetDefinitionByVariable("items", "useAction", shipSku);
        InstanceManager.ShopManager.BuyItem(referenceItem.Get("sku"), true);
    }

    /// <summary>
    /// Asks for confirmation before cancelling an upgrade; the body shows the refund percentage,
    /// and RealOnCancelUpgrade runs if the player accepts.
    /// </summary>
    void OnCancel()
    {
        if (userData.currentShip.CurrentState == ShipData.EState.UPGRADING)
        {
            // Modal drop-down question
            string title = Localization.Get("TID_UI_POPUP_CANCEL_UPGRADE_TITLE");
            int refund = RulesManager.Instance.GetSettingsRefundPercentage();
            string body = Localization.ReplaceParameters("TID_UI_POPUP_CANCEL_UPGRADE_BODY", new string[] { refund.ToString() });
            string accept = Localization.Get("TID_EDIT_SHIP_CONFIRM");
            string cancel = Localization.Get("TID_EDIT_SHIP_CANCEL");
            InstanceManager.PopupFactory.ShowConfirmationPopupShort(title, body, accept, cancel, RealOnCancelUpgrade);
        }
    }

    /// <summary>
    /// Cancels the upgrade and refunds part of its soft-currency cost. If no definition exists for
    /// the upgrade sku, nothing happens.
    /// </summary>
    void RealOnCancelUpgrade()
    {
        // The state is checked again because the upgrade may have finished while the confirmation
        // popup was open.
        if (userData.currentShip.CurrentState == ShipData.EState.UPGRADING)
        {
            double refund = RulesManager.Instance.GetSettingsRefundPercentage();
            DefinitionNode shipData = DefinitionsManager.Instance.GetDefinitionFromCategory("ships", userData.currentShip.upgradeSku);
            if (shipData != null)
            {
                Debug.Log(shipData.GetAsInt("gameCurrencyCost", 0));
                // The refund is rounded up: a cost of 999 at 30 percent gives ceil(299.7) = 300,
                // while 1250 at 30 percent gives exactly 375.
                int gold = (int)System.Math.Ceiling((shipData.GetAsInt("gameCurrencyCost", 0) * refund) / 100f);

                // The server is sent the refund transaction first; the currency is then applied
                // locally and the ship's upgrade cancelled.
                Transaction tr = Transaction.GetSoftCurrencyTransaction(gold);
                InstanceManager.RequestNetwork.CancelUpgradeShip(userData.currentShip.sid, tr);
                tr.Perform();
                userData.currentShip.CancelUpgrade();
            }
        }
    }    

    /// <summary>
    /// On success the ship is fully repaired: the server request carries the transaction, metrics
    /// and notifications follow, the payment is performed, HP is set to the maximum and unfrozen,
    /// and ShipRepaired is broadcast.
    /// </summary>
    void OnSpeedUpRepairTransaction(Transaction _tr, bool _success)
    {
        if (_success)
        {
            InstanceManager.MetricsManager.tutorialFunnel.Mark_ShipJustRepaired();

            // Max HP is read before Debug_RepairEnd runs, and the same value is sent to the server
            // and set locally.
            int maxHp = userData.currentShip.GetMaxHP();
            userData.currentShip.Debug_RepairEnd("SpeedUp From hangar");
            InstanceManager.RequestNetwork.RepairShip(userData.currentShip.sid, maxHp, _tr);
            InstanceManager.FastNotificationsManager.Launch_ShipStatus_Repaired(userData.currentShip.sku);
            _tr.Metrics_NotifySpentCurrency(MetricsManager.ESpentCurrency.ship_repair, "notAnItem");
            _tr.Perform();

            userData.currentShip.SetHP(maxHp);
            userData.currentShip.SetHpIsFrozen(false);

            ShipRepaired e = new ShipRepaired();
            e.ship = userData.currentShip;
            EventManager.Instance.DispatchEvent(e);
        }

        Debug.Log("OnSpeedUpRepairTransaction " + _success);
        // The pause set in OnSpeedUp is lifted here on both success and failure.
        userData.currentShip.repairingPaused = false;
    }

    /// <summary>
    /// On success the upgrade is finished at once and the ship is re-announced with
    /// ShipSlotSelected so listeners refresh. A failed payment changes nothing.
    /// </summary>
    void OnSpeedUpUpgradeTransaction(Transaction _tr, bool _success)
    {
        if (_success)
        {
            InstanceManager.MetricsManager.tutorialFunnel.Notify_CompleteUpgrade(true);

            // Remaining time is read again here, since it has shrunk since OnSpeedUp computed the
            // price.
            long timeToChange = (long)userData.currentShip.GetTimeToChageState();

            InstanceManager.RequestNetwork.SpeedUpUpgradeShip(userData.currentShip.sid, timeToChange, _tr);
            _tr.Metrics_NotifySpentCurrency(MetricsManager.ESpentCurrency.ship_upgrade, userData.currentShip.upgradeSku);
            _tr.Perform();

            userData.currentShip.EndUpgrade();
            // A new event is created rather than reusing shipSelectedEvent, so this dispatch does
            // not change waitForShip.
            ShipSlotSelected sl = new ShipSlotSelected();
            sl.ship = userData.currentShip;
            EventManager.Instance.DispatchEvent(sl);
            
        }
    }

    /// <summary>
    /// Leaves the upgrade panel. The preview is reset to the current ship, the mode switches to
    /// selection at once, and the panel slides out; BackFromUpgradeIsOut then restores its normal
    /// content.
    /// </summary>
    public void OnBackFromUpgrade()
    {
        Debug.Log("OnBackFromUpgrade");
        // The HangarShowUpgrade handler calls SetAs on the loaded model with this ship, undoing
        // any upgrade preview.
        HangarShowUpgrade hsu = new HangarShowUpgrade();
        hsu.shipUpgrade = InstanceManager.MyUserData.currentShip;
        EventManager.Instance.DispatchEvent(hsu);
        currentMode = EHangarMode.SHIP_SELECTION;
        EnableButtonScene(backToCityBtn);
        MovePanelOut(shipRoot, 0f, BackFromUpgradeIsOut);
    }

    void BackFromUpgradeIsOut()
    {
        upgradePanel.SetMode(ShipUpgradePanel.EMode.Normal);
        upgradePanel.backName.enabled = true;
        upgradePanel.gameObject.SetActive(false);
        infoPanel.powerContainer.SetActive(true);
        infoPanel.shipOptions.gameObject.SetActive(true);

        MovePanelIn(shipRoot, TRANSITION_DURATION);

        // Clearing waitForShip lets the next call re-send the current ship even though its sid has
        // not changed.
        waitForShip = null;
        OnShipSlotSelected(InstanceManager.MyUserData.currentShip);

        if (currentTutorialStep == ETutorialStep.TeachStartUpgrade)
        {
            AdvanceCurrentTutorialStep();
        }
    }


    void OnBackFromEdit()
    {
        currentMode = EHangarMode.EDIT_SHIP;
        // ANIM TO THE CURRENT SHIP
        currentShipPosition = hangarShipPosition;
        MoveCurrentShip(SHIP_TRANSITION_DURATION);
        // END

        cityCamera.GotoHangarView();
    }

    /// <summary>
    /// Outside a hangar tutorial, back-to-city is always allowed. During one, it is allowed only at
    /// None or TeachBackButton, and at TeachEditButton only when the tutorial type is a suggestion.
    /// </summary>
    bool IsBackToCityBtnEnabled()
    {
        bool _value = true;

        if (IsATutorialRelatedToHangarRunning())
        {
            _value = false;

            switch (currentTutorialStep)
            {
                case ETutorialStep.None:
                case ETutorialStep.TeachBackButton:
                    _value = true;
                    break;

                case ETutorialStep.TeachEditButton:
                    _value = InstanceManager.FlowManager.IsTutorialTypeASuggestion(InstanceManager.FlowManager.CurrentTutorialType);
                    break;
            }
        }
        return _value;
    }
    
    /// <summary>
    /// Shows a scene button and enables it. For back-to-city, visibility also needs the flow
    /// manager to report being in the hangar and either no hangar tutorial or the back button
    /// already introduced; its enabled state follows IsBackToCityBtnEnabled.
    /// </summary>
    void EnableButtonScene(SSButtonScene btn)
    {
        bool isVisible = true;
        bool isEnabled = true;

        if(btn == backToCityBtn)
        {
            // FlowManager is null-checked only in this second half; the first half already
            // dereferences it when a hangar tutorial is running.
            isVisible = (!IsATutorialRelatedToHangarRunning() || HasBackButtonBeenIntroducedToTheUser())
                && (InstanceManager.FlowManager != null && InstanceManager.FlowManager.IsInHangar);
            isEnabled = IsBackToCityBtnEnabled();
        }

        btn.IsActive = true;
        btn.SetIsVisible(isVisible);
        if (isVisible) btn.PlayTransitionToVisible(TRANSITION_DURATION);
        btn.IsEnabled =  isEnabled;
    }

    /// <summary>
    /// Fades the button out only if it is visible; IsActive and IsEnabled are left as they were.
    /// </summary>
    void DisableButtonScene(SSButtonScene btn)
    {
        if (btn.GetIsVisible()) btn.PlayTransitionToInvisible(TRANSITION_DURATION);
    }    

    void EnableButton(GameObject btn)
    {
        btn.GetComponent<Collider>().enabled = true;
        btn.SetActive(true);
        btn.GetComponent<UIButton>().enabled = true;
        TweenAlpha.Begin(btn, TRANSITION_DURATION, 1f);
    }

    void DisableButton(GameObject btn)
    {
        btn.GetComponent<Collider>().enabled = false;
        btn.GetComponent<UIButton>().enabled = false;
		TweenAlpha tweenAlpha = TweenAlpha.Begin(btn, TRANSITION_DURATION, 0f);
        EventDelegate.Add(tweenAlpha.onFinished, () => { btn.SetActive(false); }, true);
    }

    /// <summary>
    /// Activates the panel and tweens it to the origin over 0.1 seconds after delay. The optional
    /// callback, named onPanelOut, runs when this move-in finishes.
    /// </summary>
    void MovePanelIn(GameObject go, float delay = 0.1f, EventDelegate.Callback onPanelOut = null)
    {
        go.SetActive(true);

        if(showOnlyCurrentShipInPanel)
        {
            SetAllShipsButtonsEnabled(false);
            if (waitForShip != null)
            {
                ShipButton shipSelected = GetShipButtonBySid(waitForShip.sid);
                if (shipSelected != null)
                {
                    SetShipButtonEnabled(shipSelected, true);
                }
            }
        }
        else
        {
            SetAllShipsButtonsEnabled(true);
        }

        TweenPosition tween = TweenPosition.Begin(go, 0.1f, Vector3.zero);
        tween.delay = delay;

        if (onPanelOut != null)
        {
            EventDelegate.Add(tween.onFinished, onPanelOut);
        }
    }

    /// <summary>
    /// Tweens the panel 1024 units down over 0.1 seconds and deactivates it when done. Earlier
    /// finish callbacks are cleared first because Begin can hand back a tween already on this
    /// object, whose callbacks would otherwise fire too.
    /// </summary>
    void MovePanelOut(GameObject go, float delay = 0f, EventDelegate.Callback onPanelOut = null)
    {
        TweenPosition tween = TweenPosition.Begin(go, 0.1f, Vector3.down * 1024);
        // Clearing also drops the callback of an unfinished move-in, so an interrupted MovePanelIn
        // never runs its completion.
        if(tween.onFinished != null)
        {
            tween.onFinished.Clear();
        }
        tween.delay = delay;
        EventDelegate.Add(tween.onFinished, () => 
        {
            go.SetActive(false);
        });

        if(onPanelOut != null)
        {
            EventDelegate.Add(tween.onFinished, onPanelOut);
        }


    }

    /// <summary>
    /// Tweens shipBase's position and rotation toward currentShipPosition over the same time. Only
    /// the rotation tween dispatches HangarShipMoveEnd, and that event clears isCurrentShipMoving.
    /// </summary>
    void MoveCurrentShip(float time)
    {
        isCurrentShipMoving = true;

        // ANIM TO THE CURRENT SHIP 
        TweenPosition.Begin(shipBase.gameObject, time, currentShipPosition.position);
        // The finish delegate is added on every call; EventDelegate.Add is used without the
        // one-shot flag DisableButton passes.
        TweenRotation tween = TweenRotation.Begin(shipBase.gameObject, time, currentShipPosition.rotation);
        EventDelegate.Add(tween.onFinished, delegate ()
        {
            EventManager.Instance.DispatchEvent(EventManager.EventName.HangarShipMoveEnd);
        });
        // END
    }

    private void SetShipsSlotsPanelUiIsEnabled(bool _value)
    {

    }

    /// <summary>
    /// Does nothing when there is no info panel; the optional callback reaches the ship options and
    /// runs when their mode change completes.
    /// </summary>
    private void SetInfoPanelOptionsMode(ShipOptionButtons.EMode _value, EventDelegate.Callback _onModeDone = null)
    {
        if (infoPanel != null)
        {
            infoPanel.shipOptions.SetMode(_value, _onModeDone);
        }
    }

    /// <summary>
    /// Reports Normal when there is no info panel, so the checks that clear SuggestEdit do nothing
    /// then.
    /// </summary>
    private ShipOptionButtons.EMode GetInfoPanelOptionsMode()
    {
        return (infoPanel != null) ? infoPanel.shipOptions.GetMode() : ShipOptionButtons.EMode.Normal;
    }

    #region In-Game Tutorial methods

    /// <summary>
    /// Drops the speech task reference and resets the tutorial; it runs from ExtendedOnDestroy.
    /// </summary>
    private void DestroyTutorial()
    {
        tutorialSpeechTask = null;
        ClearTutorial();
    }

    /// <summary>
    /// Resets to the None step, restoring the normal hangar UI, and clears the repair detour flag.
    /// </summary>
    private void ClearTutorial()
    {
        SetTutorialStep(ETutorialStep.None);
        needsToRepairBeforeTutorial = false;
    }

    /// <summary>
    /// Changes the tutorial step in two phases. The first switch undoes side effects of the step
    /// being left (re-showing the info panel, hiding arrows, unlocking UI, re-enabling fleet accept
    /// buttons). The second sets up the new step. Steps without a case in the second switch only
    /// change currentTutorialStep.
    /// </summary>
    private void SetTutorialStep(ETutorialStep _step)
    {
        FlowManager.ETutorialType tutorialType = FlowManager.ETutorialType.None;
        if (InstanceManager.FlowManager != null)
        {
            tutorialType = InstanceManager.FlowManager.CurrentTutorialType;
        }

        // This switch reads the old step, so it must run before currentTutorialStep is overwritten
        // below.
        switch (currentTutorialStep)
        {
            case ETutorialStep.ShowEditResults:
                if (infoPanel != null)
                {
                    infoPanel.gameObject.SetActive(true);
                }
                break;

            case ETutorialStep.TeachSpeedUp:
                needsToRepairBeforeTutorial = false;
                if (tutorialType == FlowManager.ETutorialType.UpgradeShip)
                {
                    UISceneController.Instance.HideTutorialArrow();
                }
                break;

            case ETutorialStep.TeachFleetButton:
                UISceneController.Instance.HideTutorialArrow();
                break;

            case ETutorialStep.WaitForSpeechPresentFleet:
            case ETutorialStep.WaitForSpeechExplainFleet:
                UISceneController.Instance.UnlockUI();
                break;

            case ETutorialStep.SpeechExplainFleet:
                if (popupFleet != null)
                    popupFleet.lowLevel_SetAcceptExplorationsButtonsToDisabled(false);
                break;
        }

        // Every step change clears the waiting flag; only the WaitingForEnterInHangar and
        // ShowEditResults cases below set it again.
        currentTutorialStep = _step;
        tutorialIsWaitingForShipAnimation = false;

        switch (currentTutorialStep)
        {
            // Restores the normal hangar UI but keeps SuggestEdit if it is showing, so an edit
            // suggestion outlives the tutorial that set it.
            case ETutorialStep.None:
                {
                    SetShipsSlotsPanelUiIsEnabled(true);
                    if (GetInfoPanelOptionsMode() != ShipOptionButtons.EMode.SuggestEdit)
                    {
                        SetInfoPanelOptionsMode(ShipOptionButtons.EMode.Normal);
                    }
                    EnableButtonScene(backToCityBtn);
                    upgradePanel.SetMode(ShipUpgradePanel.EMode.Normal);
                    showOnlyCurrentShipInPanel = false;
                    tutorialTime = 0f;
                }
                break;

            // Locks the options and back button until the ship has arrived and the panel has
            // settled; TutorialUpdate then advances. The edit button's exclamation mark is hidden
            // when the upgrade tutorial or a repair detour is coming.
            case ETutorialStep.WaitingForEnterInHangar:
                {
                    if (HasBackButtonBeenIntroducedToTheUser())
                    {
                        SetBackToCityBtnIsEnabled(IsBackToCityBtnEnabled());
                    }
                    else
                    {
                        backToCityBtn.SetIsVisible(false, false, null);
                    }
                    SetShipsSlotsPanelUiIsEnabled(false);
                    SetInfoPanelOptionsMode(ShipOptionButtons.EMode.AllButtonsDisabled);
                    tutorialIsWaitingForShipAnimation = true;
                    showOnlyCurrentShipInPanel = true;

                    if (tutorialType == FlowManager.ETutorialType.UpgradeShip || NeedsToRepairBeforeTutorial())
                    {
                        ExclamationMarkController.SetLocationIsAvailable(ExclamationMarkController.ELocation.HANGAR_EDIT_SHIP_BUTTON, false);
                    }
                }
                break;

            // SuggestEditButton has no waiting: it sets the mode and immediately advances, and
            // NextTutorialStep maps it to Done.
            case ETutorialStep.SuggestEditButton:
                {
                    SetInfoPanelOptionsMode(ShipOptionButtons.EMode.SuggestEdit);
                    AdvanceCurrentTutorialStep();
                }
                break;

            case ETutorialStep.TeachEditButton:
                {
                    SetInfoPanelOptionsMode(ShipOptionButtons.EMode.TeachEdit);
                    ExclamationMarkController.SetLocationIsAvailable(ExclamationMarkController.ELocation.HANGAR_EDIT_SHIP_BUTTON, true);
                }
                break;

            // Chooses which room to teach by tutorial type: TeachInstallFlare uses a fixed room
            // sku, TeachInstallRoomBought uses the sku from settings and only logs a warning when
            // that is empty, and the other types use the first room in a category.
            case ETutorialStep.TeachEditInstallRoom:
                {
                    SetInfoPanelOptionsMode(ShipOptionButtons.EMode.AllButtonsDisabled);
                    if (tutorialType == FlowManager.ETutorialType.TeachInstallFlare)
                    {
                        string sku = "tos_flare_01a";
                        editShipUI.TeachToInstallRoomBySku(sku);
                    }
                    else if (tutorialType == FlowManager.ETutorialType.TeachInstallRoomBought)
                    {
                        string sku = RulesManager.Instance.GetSettingsShopTutorialRoomSku();
                        if (string.IsNullOrEmpty(sku))
                        {
                            Debug.LogWarning("Empty room sku to be used in TEACH INSTALL ROOM BOUGHT tutorial");
                        }
                        else
                        {
                            editShipUI.TeachToInstallRoomBySku(sku);
                        }
                    }
                    else
                    {
                        // Shield tutorials use the defense category; other tutorials that reach
                        // this branch fall back to attack.
                        RoomData.ERoomCategory category = RoomData.ERoomCategory.ATTACK;
                        if (tutorialType == FlowManager.ETutorialType.TeachInstallFirstShield || tutorialType == FlowManager.ETutorialType.TeachInstallSecondShield || tutorialType == FlowManager.ETutorialType.TeachInstallFlare)
                        {
                            category = RoomData.ERoomCategory.DEFENSE;
                        }
                        editShipUI.TeachToInstallFirstRoomInCategory(category);
                    }
                }
                break;

            case ETutorialStep.TeachEditAccept:
                {
                    editShipUI.TeachToAccept();
                }
                break;

            // The info panel stays hidden while the edit results play; leaving this step re-shows
            // it. The tutorial is marked finished in FlowManager here, before the remaining steps
            // run.
            case ETutorialStep.ShowEditResults:
                {
                    if (infoPanel != null)
                    {
                        infoPanel.gameObject.SetActive(false);
                    }
                    tutorialIsWaitingForShipAnimation = true;
                    InstanceManager.FlowManager.PersistFinishTutorial(InstanceManager.FlowManager.CurrentTutorialType);
                }
                break;

            // The step advances through the options' mode-done callback, as well as when OnSpeedUp
            // is used.
            case ETutorialStep.TeachSpeedUp:
                {
                    SetInfoPanelOptionsMode(ShipOptionButtons.EMode.TeachSpeedUp, AdvanceCurrentTutorialStep);
                }
                break;

            case ETutorialStep.TeachUpgradeButton:
                {
                    SetInfoPanelOptionsMode(ShipOptionButtons.EMode.TeachUpgrade);
                }
                break;

            case ETutorialStep.WaitForStartUpgrade:
                {
                    SetInfoPanelOptionsMode(ShipOptionButtons.EMode.AllButtonsDisabled);
                    upgradePanel.SetMode(ShipUpgradePanel.EMode.AllButtonsDisabled);
                }
                break;

            case ETutorialStep.TeachStartUpgrade:
                {
                    upgradePanel.SetMode(ShipUpgradePanel.EMode.TeachStartUpgrade);
                }
                break;

            // The tutorial is marked finished here; the 1-second countdown then leads to the
            // speed-up speech.
            case ETutorialStep.WaitForInstantUpgrade:
                {
                    SetInfoPanelOptionsMode(ShipOptionButtons.EMode.AllButtonsDisabled);
                    InstanceManager.FlowManager.PersistFinishTutorial(InstanceManager.FlowManager.CurrentTutorialType);
                    tutorialTime = 1f;
                }
                break;

            case ETutorialStep.SpeechSpeedUpgradeUp:
                {
                    ShowTutorialSpeech("speech_tutorial_speed_up", SpeechPlayerMission.ECurtainType.BlurFrom3D);
                }
                break;

            case ETutorialStep.TeachBackButton:
                {
                    SetInfoPanelOptionsMode(ShipOptionButtons.EMode.AllButtonsDisabled);
                    TeachButton(EButtonSceneId.Back, AdvanceCurrentTutorialStep);
                    SetBackToCityBtnIsEnabled(true);
                }
                break;

            // Done is reached through Invoke, which calls GoToDone by its string name after 1
            // second, so renaming GoToDone breaks this step.
            case ETutorialStep.FinishUpgrade:
                {
                    SetInfoPanelOptionsMode(ShipOptionButtons.EMode.AllButtonsDisabled);
                    // NextTutorialStep has no entry for FinishUpgrade, so this delayed call is the
                    // only way it moves on.
                    Invoke("GoToDone", 1.0f);
                }
                break;

            case ETutorialStep.SpeechPresentFleet:
                {
                    ShowTutorialSpeech("speech_tutorial_fleet_intro", SpeechPlayerMission.ECurtainType.BlurFrom3D);
                }
                break;

            case ETutorialStep.SpeechExplainFleet:
                {
                    ShowTutorialSpeech("speech_tutorial_fleet_last", SpeechPlayerMission.ECurtainType.BlurFade);
                }
                break;

            // Points the tutorial arrow at the fleet button, using the button's own arrow anchor
            // when it has one.
            case ETutorialStep.TeachFleetButton:
                {
                    SetInfoPanelOptionsMode(ShipOptionButtons.EMode.AllButtonsDisabled);
                    if (FleetManagementButtonGO != null)
                    {
                        UISceneController scene = UISceneController.Instance;
                        if (scene != null)
                        {
                            scene.ShowTutorialArrow(0);

                            Transform arrowAnchor = null;
                            VALLARAButton button = FleetManagementButtonGO.GetComponent<VALLARAButton>();
                            if (button != null)
                            {
                                arrowAnchor = button.arrowAnchor;
                            }

                            scene.SetTutorialArrowAtWorldPosition(FleetManagementButtonGO.transform.position, arrowAnchor, true);
                        }
                    }
                }
                break;

            // A 1-second countdown leads into the speech step, and the UI stays locked until one
            // of these steps is left, whose exit case unlocks it.
            case ETutorialStep.WaitForSpeechPresentFleet:
            case ETutorialStep.WaitForSpeechExplainFleet:
                tutorialTime = 1f;
                // Since the speech might take longer than the time set the first time, lock UI interaction
                UISceneController.Instance.LockUI();
                SetInfoPanelOptionsMode(ShipOptionButtons.EMode.AllButtonsDisabled);
                if (popupFleet != null)
                    popupFleet.lowLevel_SetAcceptExplorationsButtonsToDisabled(true);
                break;

            case ETutorialStep.Done:
                {
                    FinishTutorial(InstanceManager.FlowManager.CurrentTutorialType);
                }
                break;
        }
    }

    void GoToDone()
    {
        SetTutorialStep(ETutorialStep.Done);
    }

    private bool HasBackButtonBeenIntroducedToTheUser()
    {
        return InstanceManager.FlowManager.IsButtonUnlocked(EButtonSceneId.Hangar);
    }

    private bool NeedsToRepairBeforeTutorial()
    {
        bool _value = false;
        FlowManager.ETutorialType tutorialType = InstanceManager.FlowManager.CurrentTutorialType;
        bool isRepairing = InstanceManager.MyUserData.currentShip.IsRepairing();
        if (isRepairing)
        {
            if (tutorialType == FlowManager.ETutorialType.EditShip || tutorialType == FlowManager.ETutorialType.UpgradeShip)
            {
                _value = true;
            }
        }
        return _value;
    }

    /// <summary>
    /// Transition table from one step to the next; any step without a case maps to None. For
    /// EditShip the flow is WaitingForEnterInHangar, TeachEditButton, TeachEditInstallRoom,
    /// TeachEditAccept, ShowEditResults, TeachBackButton, Done. For UpgradeShip it is
    /// TeachUpgradeButton, WaitForStartUpgrade, TeachStartUpgrade, WaitForInstantUpgrade,
    /// SpeechSpeedUpgradeUp, TeachSpeedUp, FinishUpgrade.
    /// </summary>
    private ETutorialStep NextTutorialStep(ETutorialStep _step)
    {
        ETutorialStep nextTutorialStep = ETutorialStep.None;
        FlowManager.ETutorialType tutorialType = InstanceManager.FlowManager.CurrentTutorialType;
        switch (_step)
        {
            // A ship still repairing at the start of an edit or upgrade tutorial detours through
            // the RepairShip flow first. The tutorial type is swapped only in this local variable;
            // FlowManager still reports the real type.
            case ETutorialStep.WaitingForEnterInHangar:
                {
                    needsToRepairBeforeTutorial = false;
                    if (NeedsToRepairBeforeTutorial())
                    {
                        tutorialType = FlowManager.ETutorialType.RepairShip;
                        needsToRepairBeforeTutorial = true;
                    }

                    nextTutorialStep = GetFirstTutorialStep(tutorialType);
                }
                break;

            case ETutorialStep.TeachEditButton:
                {
                    if (tutorialType == FlowManager.ETutorialType.UpgradeShip)
                    {
                        nextTutorialStep = ETutorialStep.Done;
                    }
                    else
                    {
                        nextTutorialStep = ETutorialStep.TeachEditInstallRoom;
                    }
                }
                break;

            case ETutorialStep.ShowEditResults:
                {
                    nextTutorialStep = ETutorialStep.TeachBackButton;
                }
                break;

            case ETutorialStep.TeachEditInstallRoom:
                {
                    nextTutorialStep = ETutorialStep.TeachEditAccept;
                }
                break;

            case ETutorialStep.TeachEditAccept:
                {
                    if (tutorialType == FlowManager.ETutorialType.TeachInstallRoomBought)
                    {
                        nextTutorialStep = ETutorialStep.Done;
                    }
                    else
                    {
                        nextTutorialStep = ETutorialStep.ShowEditResults;
                    }
                }
                break;

            // NextTutorialStep runs before SetTutorialStep clears needsToRepairBeforeTutorial on
            // leaving TeachSpeedUp, so the detour flag is still readable here and returns to the
            // real tutorial's first step.
            case ETutorialStep.TeachSpeedUp:
                {
                    if (needsToRepairBeforeTutorial)
                    {
                        nextTutorialStep = GetFirstTutorialStep(tutorialType);
                    }
                    else if (tutorialType == FlowManager.ETutorialType.UpgradeShip)
                    {
                        nextTutorialStep = ETutorialStep.FinishUpgrade;
                    }
                    else
                    {
                        nextTutorialStep = ETutorialStep.TeachBackButton;
                    }
                }
                break;

            case ETutorialStep.TeachUpgradeButton:
                {
                    nextTutorialStep = ETutorialStep.WaitForStartUpgrade;
                }
                break;

            case ETutorialStep.WaitForStartUpgrade:
                {
                    nextTutorialStep = ETutorialStep.TeachStartUpgrade;
                }
                break;

            case ETutorialStep.TeachStartUpgrade:
                {
                    nextTutorialStep = ETutorialStep.WaitForInstantUpgrade;
                }
                break;

            case ETutorialStep.WaitForInstantUpgrade:
                {
                    nextTutorialStep = ETutorialStep.SpeechSpeedUpgradeUp;
                }
                break;

            case ETutorialStep.SpeechSpeedUpgradeUp:
                {
                    nextTutorialStep = ETutorialStep.TeachSpeedUp;
                }
                break;

            case ETutorialStep.SuggestEditButton:
                {
                    nextTutorialStep = ETutorialStep.Done;
                }
                break;

            case ETutorialStep.TeachBackButton:
                {
                    nextTutorialStep = ETutorialStep.Done;
                }
                break;

            case ETutorialStep.WaitForSpeechPresentFleet:
                {
                    nextTutorialStep = ETutorialStep.SpeechPresentFleet;
                }
                break;

            case ETutorialStep.SpeechPresentFleet:
                {
                    nextTutorialStep = ETutorialStep.TeachFleetButton;
                }
                break;

            case ETutorialStep.TeachFleetButton:
                {
                    nextTutorialStep = ETutorialStep.WaitForSpeechExplainFleet;
                }
                break;

            case ETutorialStep.WaitForSpeechExplainFleet:
                {
                    nextTutorialStep = ETutorialStep.SpeechExplainFleet;
                }
                break;

            case ETutorialStep.SpeechExplainFleet:
                {
                    nextTutorialStep = ETutorialStep.Done;
                }
                break;
        }

        return nextTutorialStep;
    }

    /// <summary>
    /// Maps a tutorial type to its first step; types not listed give None, which ends the tutorial
    /// step machine.
    /// </summary>
    private ETutorialStep GetFirstTutorialStep(FlowManager.ETutorialType _tutorialType)
    {
        ETutorialStep firstTutorialStep = ETutorialStep.None;
        switch (_tutorialType)
        {
            case FlowManager.ETutorialType.EditShip:
            case FlowManager.ETutorialType.TeachInstallFirstShield:
            case FlowManager.ETutorialType.TeachInstallSecondShield:
            case FlowManager.ETutorialType.TeachInstallFlare:
            case FlowManager.ETutorialType.TeachInstallRoomBought:
                {
                    firstTutorialStep = ETutorialStep.TeachEditButton;
                }
                break;

            case FlowManager.ETutorialType.RepairShip:
                {
                    firstTutorialStep = ETutorialStep.TeachSpeedUp;
                }
                break;

            case FlowManager.ETutorialType.UpgradeShip:
                {
                    firstTutorialStep = ETutorialStep.TeachUpgradeButton;
                }
                break;
        }
        return firstTutorialStep;
    }

    /// <summary>
    /// Does nothing unless a hangar-related tutorial is running, so the UI callbacks that call it
    /// are harmless outside tutorials.
    /// </summary>
    public void AdvanceCurrentTutorialStep()
    {
        if (IsATutorialRelatedToHangarRunning())
        {
            ETutorialStep nextStep = NextTutorialStep(currentTutorialStep);
            SetTutorialStep(nextStep);
        }
    }

    /// <summary>
    /// True only with a flow manager present, a tutorial running, and that tutorial's type related
    /// to the hangar.
    /// </summary>
    private bool IsATutorialRelatedToHangarRunning()
    {
        FlowManager flowManager = InstanceManager.FlowManager;
        return flowManager != null && flowManager.IsATutorialRunning() && flowManager.IsTutorialTypeRelatedToHangar(flowManager.CurrentTutorialType);
    }

    /// <summary>
    /// Sets the starting state for a tutorial shown in the hangar. TeachMap goes straight to the
    /// back-button step, TeachShop only locks the back button and options without any step,
    /// TeachFleet waits for its intro speech, and every other type waits for the ship to arrive.
    /// </summary>
    private void StartTutorial(FlowManager.ETutorialType _tutorialType)
    {
        switch (_tutorialType)
        {
            case FlowManager.ETutorialType.TeachMap:
                {
                    SetTutorialStep(ETutorialStep.TeachBackButton);
                }
                break;

            // Whether the back button is disabled or hidden depends on whether the hangar button
            // has been unlocked in the flow.
            case FlowManager.ETutorialType.TeachShop:
                {
                    if (HasBackButtonBeenIntroducedToTheUser())
                    {
                        SetBackToCityBtnIsEnabled(false);
                    }
                    else
                    {
                        backToCityBtn.SetIsVisible(false, false, null);
                    }
                    SetInfoPanelOptionsMode(ShipOptionButtons.EMode.AllButtonsDisabled);
                }
                break;

            case FlowManager.ETutorialType.TeachFleet:
                {
                    SetBackToCityBtnIsEnabled(false);
                    SetTutorialStep(ETutorialStep.WaitForSpeechPresentFleet);
                }
                break;

            default:
                {
                    SetTutorialStep(ETutorialStep.WaitingForEnterInHangar);
                }
                break;
        }
    }

    /// <summary>
    /// Any previous speech task is returned before a new one is requested. If none is available, no
    /// callback is set, so the step does not advance through speech.
    /// </summary>
    private void ShowTutorialSpeech(string _speechSku, SpeechPlayerMission.ECurtainType _curtainType = SpeechPlayerMission.ECurtainType.BlurFrom3D)
    {
        if (tutorialSpeechTask != null)
        {
            InstanceManager.TaskManager.ReturnTask(tutorialSpeechTask);
        }
        tutorialSpeechTask = InstanceManager.TaskManager.GetSpeechTaskOptionsSetFromContent(_speechSku, RulesManager.ESpeechPage.P1);
        // The curtain type is applied before Perform, which takes OnTutorialSpeechDone as its
        // completion callback.
        if (tutorialSpeechTask != null)
        {
            tutorialSpeechTask.CurtainType = _curtainType;
            tutorialSpeechTask.Perform(OnTutorialSpeechDone);
        }
    }

    /// <summary>
    /// Returns the finished task and advances the step; the speech steps move on only through here.
    /// </summary>
    private void OnTutorialSpeechDone()
    {
        if (tutorialSpeechTask != null)
        {
            InstanceManager.TaskManager.ReturnTask(tutorialSpeechTask);
        }
        AdvanceCurrentTutorialStep();
    }

    /// <summary>
    /// Runs each frame while a step is active. A positive tutorialTime counts down by frame time
    /// and advances the step when it reaches zero; for example, 1 second at 60 frames per second
    /// takes about 60 frames. A step-specific check follows.
    /// </summary>
    private void TutorialUpdate()
    {
        if (currentTutorialStep != ETutorialStep.None)
        {
            if (tutorialTime > 0f)
            {
                tutorialTime -= Time.deltaTime;
                if (tutorialTime <= 0f)
                {
                    AdvanceCurrentTutorialStep();
                }
            }

            switch (currentTutorialStep)
            {
                case ETutorialStep.WaitingForEnterInHangar:
                    {
                        // The hangar entry counts as done when the ship has stopped and the panel
                        // sits exactly at the origin, or when there is no panel.
                        bool isShipReady = !isCurrentShipMoving;
                        if (isShipReady)
                        {
                            isShipReady = shipRoot == null || shipRoot.transform.localPosition == Vector3.zero;
                        }
                        if (isShipReady)
                        {
                            AdvanceCurrentTutorialStep();
                        }
                    }
                    break;

                // Steps that set tutorialIsWaitingForShipAnimation advance on the first frame the
                // ship is not moving.
                default:
                    {
                        if (tutorialIsWaitingForShipAnimation && !isCurrentShipMoving)
                        {
                            AdvanceCurrentTutorialStep();
                        }
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Starts a tutorial only while the flow manager reports being in the hangar, and only for
    /// hangar-related types or TeachMap, TeachShop or TeachFleet.
    /// </summary>
    protected override void OnTutorialStarted(FlowManager.ETutorialType _tutorialType)
    {
        if (InstanceManager.FlowManager.IsInHangar)
        {
            bool needsToStartTutorial = InstanceManager.FlowManager.IsTutorialTypeRelatedToHangar(_tutorialType)
                                    || _tutorialType == FlowManager.ETutorialType.TeachMap
                                    || _tutorialType == FlowManager.ETutorialType.TeachShop
                                    || _tutorialType == FlowManager.ETutorialType.TeachFleet;
            if (needsToStartTutorial)
            {
                StartTutorial(_tutorialType);
            }
        }
    }

    /// <summary>
    /// For TeachShop, UpgradeShip and TeachInstallRoomBought, the back button and normal options
    /// are restored, and the edit hint returns after the upgrade tutorial. Any finished tutorial
    /// then resets the step to None.
    /// </summary>
    protected override void OnTutorialFinished(FlowManager.ETutorialType _tutorialType)
    {
        switch (_tutorialType)
        {
            case FlowManager.ETutorialType.TeachShop:
            case FlowManager.ETutorialType.UpgradeShip:
            case FlowManager.ETutorialType.TeachInstallRoomBought:
                {
                    if (_tutorialType == FlowManager.ETutorialType.UpgradeShip)
                    {
                        ExclamationMarkController.SetLocationIsAvailable(ExclamationMarkController.ELocation.HANGAR_EDIT_SHIP_BUTTON, true);
                    }

                    if (HasBackButtonBeenIntroducedToTheUser())
                    {
                        SetBackToCityBtnIsEnabled(true);
                    }
                    else
                    {
                        backToCityBtn.SetIsVisible(true, false, null);
                    }
                    SetInfoPanelOptionsMode(ShipOptionButtons.EMode.Normal);
                }
                break;
        }
        SetTutorialStep(ETutorialStep.None);
    }

    /// <summary>
    /// Keeps the back-to-city exclamation mark available only while the button itself is enabled.
    /// </summary>
    private void SetBackToCityBtnIsEnabled(bool _value)
    {
        backToCityBtn.IsEnabled = _value;
        ExclamationMarkController.SetLocationIsAvailable(ExclamationMarkController.ELocation.HANGAR_GO_TO_CITY_BUTTON, _value);
    }

    #endregion

    /// <summary>
    /// Minimum mode hides the back button, info panel, ships panel and ship root, and switching it
    /// off shows them again; speech turns it on and off through OnSpeechOn and OnSpeechOff.
    /// </summary>
    private void SetUIMinimumModeIsOn(bool _value)
    {
        bool isActive = !_value;

        if (backToCityBtn != null)
        {
            backToCityBtn.IsActive = isActive;
        }

        

        if (infoPanel != null)
        {
            NGUITools.SetActiveSelf(infoPanel.gameObject, isActive);
        }

        if (shipsPanel != null)
        {
            NGUITools.SetActiveSelf(shipsPanel, isActive);
        }

        if (shipRoot != null)
        {
            NGUITools.SetActiveSelf(shipRoot, isActive);
        }
    }

    protected override void OnSpeechOn()
    {
        SetUIMinimumModeIsOn(true);
    }

    protected override void OnSpeechOff()
    {
        SetUIMinimumModeIsOn(false);
    }   

    /// <summary>
    /// Pages forward and wraps around: with 4 slots, index 3 goes to 0. An index of -1 goes to 0.
    /// An edit suggestion is cleared even when not in selection mode.
    /// </summary>
    public void OnNextShip()
    {
        if (currentMode == EHangarMode.SHIP_SELECTION)
        {
            MessageToUnlock.RemovePreviousMessage();
            // MessageToUnlock.RemovePreviousMessage runs just before this, so a message from the
            // previous slot does not stay over the new one.
            shipSlotSelected++;
            if (shipSlotSelected >= shipSlots.Count)
            {
                shipSlotSelected = 0;
            }

            OnShipSlotSelected(shipSlots[shipSlotSelected].ship);
            SelectDot();
        }

        if (GetInfoPanelOptionsMode() == ShipOptionButtons.EMode.SuggestEdit)
        {
            SetInfoPanelOptionsMode(ShipOptionButtons.EMode.Normal);
        }
    }

    /// <summary>
    /// Pages backward and wraps around: with 4 slots, index 0 goes to 3, and an index of -1 also
    /// wraps to the last slot.
    /// </summary>
    public void OnPrevShip()
    {
        if (currentMode == EHangarMode.SHIP_SELECTION)
        {
            MessageToUnlock.RemovePreviousMessage();
            shipSlotSelected--;
            if (shipSlotSelected < 0)
            {
                shipSlotSelected = shipSlots.Count - 1;
            }

            OnShipSlotSelected(shipSlots[shipSlotSelected].ship);
            SelectDot();
        }

        if (GetInfoPanelOptionsMode() == ShipOptionButtons.EMode.SuggestEdit)
        {
            SetInfoPanelOptionsMode(ShipOptionButtons.EMode.Normal);
        }
    }

    /// <summary>
    /// Returns an empty string when the index is out of range or the slot has no ship.
    /// </summary>
    public string GetShipSelectedSku()
    {
        if (shipSlots != null &&  shipSlotSelected >= 0 && shipSlotSelected < shipSlots.Count)
        {
            if (shipSlots[shipSlotSelected].ship != null)
            {
                return shipSlots[shipSlotSelected].ship.sku;
            }
        }
        return string.Empty;
    }

    public ShipData GetCurrentShip()
    {
        return currentShip;
    }

    #region Fleet Management

    /// <summary>
    /// Refreshes the fleet widgets each frame for the selected slot. An exploring ship shows the
    /// message, time left and cancel button; otherwise the fleet button appears for an idle owned
    /// ship and may auto-start the fleet tutorial. Nothing changes when fleet management is off.
    /// </summary>
    private void FleetManagement_Update()
    {
		if(InstanceManager.Config.UseFleetManagement () && shipSlotSelected >= 0 && shipSlotSelected < shipSlots.Count)
		{
			// Indexes shipSlots with shipSlotSelected directly, so it runs only with a valid selection;
			// SetSlotIndexFromSelectedShip leaves it at -1 when the current ship is not in any
			// slot.
			bool shipIsExploring = InstanceManager.FleetManager.IsShipExploring (shipSlots [shipSlotSelected].ship.sku);

			// Both the exploring message and the cancel button follow the slot's exploring state;
			// the title and time labels are updated only when an exploration index is found.
			FleetManagementExploringMessageGO.SetActive (shipIsExploring);
			if (shipIsExploring)
			{
				int exploringIndex = InstanceManager.FleetManager.GetExploringIndex (shipSlots [shipSlotSelected].ship.sku);
				if (exploringIndex >= 0)
				{
					FleetManagementTitleLabel.text =
						Localization.Get ("TID_FLEET_HANGAR_EXPLORE_SHIPSENT", new string[]{
							Localization.Get (shipSlots [shipSlotSelected].ship.shipDefinition.Get ("tidName"))
						});

					// The unit follows the remaining seconds: under 60 shows seconds, under 3600
					// minutes, under 86400 hours, and anything else days. For example, 90 shows
					// minutes, 7200 hours, and exactly 86400 days.
					float timeLeft = InstanceManager.FleetManager.GetExplorationTimeLeft (exploringIndex);
					string suffix = string.Empty;
					if (timeLeft < 60.0f)
					{
						suffix = Localization.Get ("TID_FLEET_TIME_SECONDS", new string[]{
							MyUtils.FormatSecondsLeft (timeLeft, false)
						});
					}
					else if (timeLeft < 3600.0f)
					{
						suffix = Localization.Get ("TID_FLEET_TIME_MINUTES", new string[]{
							MyUtils.FormatMinutesLeft (timeLeft, false)
						});
					}
					else if (timeLeft < 86400.0f)
					{
						suffix = Localization.Get ("TID_FLEET_TIME_HOURS", new string[]{
							MyUtils.FormatHoursLeft (timeLeft, false)
						});
					}
					else
					{
						suffix = Localization.Get ("TID_FLEET_TIME_DAYS", new string[]{
							MyUtils.FormatDaysLeft (timeLeft, false)
						});
					}
					FleetManagementTimeLeftLabel.text = suffix;
				}

				FleetManagementButtonGO.SetActive (false);
				FleetManagementCancelButtonGO.SetActive (true);
				Vector3 vec = FleetManagementCancelButtonGO.transform.localPosition;
				// The button is placed relative to the ship root's width: with a width of 1280, x
				// becomes -1280 + 200 = -1080.
				vec.x = -shipRoot.GetComponent<UIWidget> ().width + 200;
				FleetManagementCancelButtonGO.transform.localPosition = vec;
			}
			else
			{
				FleetManagementCancelButtonGO.SetActive (false);
				// This test uses the user's current ship, not the slot's ship, to decide whether
				// the fleet button is hidden.
				if (InstanceManager.MyUserData.currentShip.CurrentState != ShipData.EState.IDLE || !InstanceManager.MyUserData.currentShip.IsOwned ())
				{
					FleetManagementButtonGO.SetActive (false);
				}
				else
				{
					// The fleet tutorial starts only when fleet is unlocked, the player is in the
					// hangar, TeachFleet has not been played, no tutorial is running, no flow
					// tasks are pending and no popups are open. Once it runs, IsATutorialRunning
					// stops it from starting again.
					FlowManager flowMgr = InstanceManager.FlowManager;

					//launch the tutorial
					if (flowMgr.IsFleetUnlocked () && flowMgr.IsInHangar
						&& !flowMgr.HasTutorialTypeBeenPlayed (FlowManager.ETutorialType.TeachFleet)
						&& !flowMgr.IsATutorialRunning ()
						&& !UISceneController.Instance.IsThereFlowTasksPending ()
						&& InstanceManager.PopupManager.GetPopupsCount () == 0)
					{
						FlowManager.ETutorialType tutorialType = FlowManager.ETutorialType.TeachFleet;
						TutorialEvent ev = UISceneController.GetTutorialEvent ();
						ev.Setup (TutorialEvent.EAction.Start, tutorialType);
						EventManager.Instance.DispatchEvent (ev);
					}

                    // While the intro speech for the fleet tutorial is pending, the button is
                    // shown but disabled.
                    bool isFleetUnlocked = InstanceManager.FlowManager.IsFleetUnlocked();
                    if(flowMgr.CurrentTutorialType == FlowManager.ETutorialType.TeachFleet
                        && currentTutorialStep == ETutorialStep.WaitForSpeechPresentFleet)
                    {
                        isFleetUnlocked = false;
                    }
					//Unlock the button if it's time
					FleetManagementButtonGO.SetActive (true);
					FleetManagementButtonGO.GetComponent<VALLARAButton> ().isEnabled = isFleetUnlocked;
					Vector3 vec = FleetManagementButtonGO.transform.localPosition;
					vec.x = -shipRoot.GetComponent<UIWidget> ().width + 200;
					FleetManagementButtonGO.transform.localPosition = vec;
				}
			}
		}
    }

    /// <summary>
    /// Opens the fleet popup and keeps it in popupFleet for the tutorial. At the TeachFleetButton
    /// step of the fleet tutorial, the click also advances to the next step.
    /// </summary>
    public void OnFleetManagementButtonClicked()
    {
        popupFleet = InstanceManager.PopupFactory.GetPopupFleet();
        if (popupFleet != null)
        {
            popupFleet.onClosed += OnPopupFleetClosed;
            InstanceManager.PopupManager.EnqueuePopup(popupFleet);
        }

        if (InstanceManager.FlowManager.CurrentTutorialType == FlowManager.ETutorialType.TeachFleet
            && currentTutorialStep == ETutorialStep.TeachFleetButton)
        {
            AdvanceCurrentTutorialStep();
        }
    }

    /// <summary>
    /// Lets go of the popup only when the closed popup is the one being tracked.
    /// </summary>
    private void OnPopupFleetClosed(Popup popup)
    {
        if (popup == popupFleet 
            && popup != null)
        {
            popupFleet.onClosed -= OnPopupFleetClosed;
            popupFleet = null;
        }
    }

    /// <summary>
    /// Asks for confirmation before cancelling the selected slot's exploration. The popup shows the
    /// owned ship whose sku matches the exploration, or the user's current ship if none matches,
    /// together with that ship's power and the reward definition for it.
    /// </summary>
    public void OnFleetManagementCancelButtonClicked()
    {
        int exploringIndex = InstanceManager.FleetManager.GetExploringIndex (shipSlots [shipSlotSelected].ship.sku);
        if (exploringIndex >= 0)
        {
            FleetCancelConfirmationPopup popup = InstanceManager.PopupFactory.GetPopupFleetCancelConfirmation ();
            popup.hangarUI = this;
            popup.explorationIndex = exploringIndex;

            //Instead of showing the selected ship, as in the mockup, show the ship that is being used in the exploration
            ShipData shipData = InstanceManager.MyUserData.currentShip;
            // Owned ships are matched by sku against the exploration data, and the first match is
            // used.
            foreach (ShipData ship in InstanceManager.MyUserData.availableShips)
            {
                if (ship.sku == InstanceManager.FleetManager.GetExplorationData (exploringIndex).shipSku)
                {
                    shipData = ship;
                    break;
                }
            }

            // The same power value fills the popup and selects the reward definition through
            // FindFleetRewardDef.
            int shipPower = shipData.GetShipPower ();
            popup.Populate (shipData, shipPower, FleetRewardsDef.FindFleetRewardDef (shipPower));
            InstanceManager.PopupManager.EnqueuePopup (popup);
        }
    }

    /// <summary>
    /// Called with the confirmed index. Only a running exploration is cancelled, and the widgets
    /// are refreshed at once instead of waiting for the next frame.
    /// </summary>
    public void FleetManager_OnCancelExploration(int explorationIndex)
    {
        if (InstanceManager.FleetManager.GetExplorationState(explorationIndex) == FleetManager.EExplorationState.RUNNING)
        {
            InstanceManager.FleetManager.CancelExploration (explorationIndex);
            FleetManagement_Update ();
        }
    }

    #endregion
}
