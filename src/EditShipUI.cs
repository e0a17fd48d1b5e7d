/*
 * Runs the hangar's ship-editing screen: it lays out an edit slot for each usable attack and
 * defense slot of the ship view and lets the player drag inventory rooms onto slots of the same
 * category. Dropping a room removes the installed one from the 3D ship, returns it to the
 * inventory when it is not empty, and assembles the new one in its place. MoveIn waits for the
 * hangar ship to load, rebuilds the slots through SetShip and tweens the panel in, while MoveOut
 * reverses it; Update feeds the pointer to the moving or adding drag each frame and the release
 * handlers finish the drop. A mode field runs tutorial steps that lock widgets and show a guiding
 * finger or arrow. Tapping a room opens an animated shortcut overlay whose info, upgrade and
 * recycle actions lead to info popups or to unbolting the room for resources.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

public class EditShipUI : MonoBehaviour, EventListener
{
#region EXPOSED VARS
    /// <summary>
    /// Seconds for the anchor position tween in both MoveIn and MoveOut.
    /// </summary>
    private const float IN_DURATION = 0.5f;
    /// <summary>
    /// Prefix of a PlayerPrefs key built as prefix plus the room definition's "name"; a stored 0
    /// (the default) means the presentation popup has not been shown yet, and 1 is written when
    /// that popup closes.
    /// </summary>
    public const string KEY_ROOM_PRESENTATION = "presentation";

    public NewHangarUI hangarUI;

    public GameObject endButtonsRoot;
    public GameObject acceptBtn;
    public GameObject flipBtn;
    public UILabel flipLabel;

    public GameObject anchor;
    public GameObject currentLoadedRoomsRoot;
    public GameObject roomButtonPrefab;

    /// <summary>
    /// One floating button, created in Start under addingRoomPanel and shared by both drag kinds:
    /// it is the dragged object when adding from the inventory and a visual copy when moving a ship
    /// room.
    /// </summary>
    private RoomButton addingButton;
    private Vector3 addingButtonOrigin;
    /// <summary>
    /// Room picked up from the inventory in the current or last adding drag; UpdateAddingRoom and
    /// ShowChangeRoomOptions compare slot categories against it, and it is not cleared after the
    /// drop.
    /// </summary>
    private RoomData addingRoomData;

    public UISprite roomsBack;
    public BoxCollider roomsDetector;

    public GameObject roomsInventoryAnchor;
    public RoomsInventoryView roomInventory;

    public UILabel shipName;
    public UILabel shipLevel;
    public UITexture shipIcon;
    public UILabel powerLabel;

    /// <summary>
    /// Designed icon size captured in Awake, before MakePixelPerfect resizes the widget; SetShip
    /// passes it to OptimizeImageScale as the box to fit each new ship icon into.
    /// </summary>
    private Vector2 shipIconSize;
    /// <summary>
    /// Invoked near the end of OnAcceptButton when set.
    /// </summary>
    public OnDoneEditing onDoneEditing;
#endregion
    #region private vars
    private ShipView currentShipView;
    private ShipData currentShip;
    /// <summary>
    /// Created in Start from a fixed sku and handed to roomInventory.ViewNormal at the end of
    /// SetShip.
    /// </summary>
    private RoomData emptyAttackData;

    public delegate void OnDoneEditing();

    /// <summary>
    /// Non-null exactly while a room is being dragged; Update moves things only then. In ADDING it
    /// is addingButton's object, in MOVING it is the ship room button itself.
    /// </summary>
    private GameObject draggingObject;
    private RoomButton draggingButton;
    /// <summary>
    /// One entry for each ship slot SetShip accepted, in slot order; the list is cleared and
    /// refilled on every SetShip.
    /// </summary>
    private List<EditShipSlot> editShipSlots = new List<EditShipSlot>();
    /// <summary>
    /// NONE when idle, ADDING or MOVING during a room drag, DRAGGING while a horizontal inventory
    /// drag is being forwarded to the scroll view.
    /// </summary>
    private EDraggingMode dragMode;
    /// <summary>
    /// Found in Start from this object's layer; drag movement in Update is skipped while it is
    /// null.
    /// </summary>
    private Camera uiCamera;

    public GameObject editShipSlotPrefab;
    /// <summary>
    /// A single reused event instance; its ship is set in SetShip and OnAcceptButton, and it is
    /// dispatched after each install and on accept.
    /// </summary>
    private ShipSlotSelected slotSelectedEvent;
    public UIDragScrollView scrollView;

    /// <summary>
    /// At most one info popup is opened from here: CreatePopInfoRoom does not open another while
    /// this is set, and OnCustomEvent clears it when the PopupClosed event names this popup.
    /// </summary>
    private PopInfoRoom infoPopup;
    /// <summary>
    /// Faded to 0.25 alpha while an info popup is open and back to 1 when that popup closes.
    /// </summary>
    private UIPanel parentPanel;

    public GameObject addingRoomPanel;

    public List<AudioClip> installRoomSounds = new List<AudioClip>();
    public AudioClip removeRoomSound;
    public AudioClip onSellRoomSound;

    /// <summary>
    /// Awake sets this to true whatever the inspector holds; OnFlipRooms toggles it, and new or
    /// refreshed ship buttons adopt it.
    /// </summary>
    public bool roomsFlipped = false;

    public GameObject editShipParticle;

    /// <summary>
    /// Room whose presentation popup was most recently queued; OnRoomPresentationClosed writes its
    /// PlayerPrefs flag.
    /// </summary>
    private RoomData roomPresented;

    public GameObject shipEditCam;
    /// <summary>
    /// Instantiated in Awake only when the config asks for a dark background; it stays inactive
    /// until MoveIn.
    /// </summary>
    private GameObject darkener;
    private TweenAlpha darkenerTween;

    // 1st Round Vars

    public bool isMoveIn = false;


    // TUTORIAL BEGIN

    enum EMode
    {
        Normal                  = 0,
        TeachInstallRoom        = 1,
        TeachAccept             = 2,
    }

    /// <summary>
    /// Normal means no tutorial is running; every change goes through SetMode so the old mode's
    /// teardown runs first.
    /// </summary>
    private EMode                           mode;

    // TeachInstallRoom Mode Vars

    private RoomData.ERoomCategory          teachToInstallInventoryCategory;
    /// <summary>
    /// When non-null, PrepareShipForTeachInstallRoom looks the room up by this sku and ignores the
    /// category field.
    /// </summary>
    private string                          teachToInstallRoomSku;
    /// <summary>
    /// Inventory button the install tutorial focuses on; it is looked up once per teach request and
    /// cleared by ResetTeachToInstall, which also stops the looping finger hint.
    /// </summary>
    private RoomButton                      teachToInstallInventoryRoomButton;

    // TUTORIAL END


    // ---- Room Button ShortCut Vars Begin -----

    private bool roomButtonShowingShortCutsIsFromShip;
    /// <summary>
    /// Button whose shortcut overlay is open, or null when none is; a second tap on this same
    /// button opens its info popup instead.
    /// </summary>
    private RoomButton roomButtonShowingShortCuts;

    /// <summary>
    /// Room captured when recycle is pressed, because the overlay is cleaned before the
    /// confirmation popup appears; DoUnboltRoom reads it after the player confirms.
    /// </summary>
    private RoomData roomButtonShotCutsSelected;

    /// <summary>
    /// 0 while the lines open, 1 while the buttons pop in, 2 or more once the animation is
    /// finished.
    /// </summary>
    private int roomButtonShortCutState;
    /// <summary>
    /// Seconds spent in the current shortcut state; reset to 0 at each state change.
    /// </summary>
    private float roomButtonShortCutTimer;

    #endregion

    #region UNITY CALLBACKS
    void Awake()
    {
        //Get the IconSixe
        if (shipIcon != null)
        {
            // Taken here, before SetShip calls MakePixelPerfect, so the fit box stays the prefab's
            // designed size.
            shipIconSize = new Vector2(shipIcon.width, shipIcon.height);
        }

        // Forces the flipped face regardless of the serialized value.
        roomsFlipped = true;

        // The darkener is created at most once, and only when the config enables the dark
        // background.
        if (InstanceManager.Config.UseDarkBackgroundInEditShip() && darkener == null)
        {
            GameObject darkenerPrefab = Resources.Load<GameObject>("Prefabs/UI/Darkener");
            darkener = GameObject.Instantiate(darkenerPrefab) as GameObject;
            darkenerTween = darkener.GetComponentInChildren<TweenAlpha>();
            darkener.SetActive(false);
        }
    }

    void Start()
    {
        // mode starts at Normal, so no teardown runs; SetMode still calls ShowArrowOnBtn with
        // null, which hides any tutorial arrow.
        ClearMode();

        // Starts off screen at y -1024, the same position MoveOut tweens back to.
        anchor.transform.localPosition = new Vector3(0, -1024);
        endButtonsRoot.SetActive(false);
        // Scale zero hides the accept button until MoveIn pops it to full size.
        acceptBtn.transform.localScale = Vector3.zero;
        roomsInventoryAnchor.SetActive(false);

        if (uiCamera == null)
        {
            uiCamera = NGUITools.FindCameraForLayer(this.gameObject.layer);
        }

        // Later passed to roomInventory.ViewNormal at the end of SetShip.
        emptyAttackData = RoomData.CreateRoomData("empty_001");

        slotSelectedEvent = new ShipSlotSelected();

        parentPanel = NGUITools.FindInParents<UIPanel>(this.transform);

        // Each listener added here is removed again in OnDestroy.
        EventManager.Instance.AddEventListener( EventManager.EventName.PopupClosed, this );
        EventManager.Instance.AddEventListener( EventManager.EventName.HangarSellShip, this );
        EventManager.Instance.AddEventListener( EventManager.EventName.HangarBackFromEdit, this );

        // Builds the shared floating drag button with a minimum view depth of 10; it stays
        // inactive until a drag begins.
        GameObject go = NGUITools.AddChild(addingRoomPanel, roomButtonPrefab);
        addingButton = go.GetComponent<RoomButton>();
        addingButton.SetMode(RoomButton.EButtonMode.EDIT);
        addingButton.SetMinViewDepth(10);
        go.SetActive(false);
    }

    void OnDestroy()
    {
        // it may be called when the game is already finished
        if( EventManager.Instance != null )
        {
            EventManager.Instance.RemoveEventListener( EventManager.EventName.PopupClosed, this );
            EventManager.Instance.RemoveEventListener( EventManager.EventName.HangarSellShip, this );
            EventManager.Instance.RemoveEventListener( EventManager.EventName.HangarBackFromEdit, this );
        }

        // Drops references to scene objects and data held by this component.
        hangarUI = null;
        endButtonsRoot = null;
        acceptBtn = null;
        flipBtn = null;
        flipLabel = null;
        anchor = null;
        currentLoadedRoomsRoot = null;
        roomButtonPrefab = null;
        addingButton = null;
        addingRoomData = null;
        roomsBack = null;
        roomsDetector = null;
        roomsInventoryAnchor = null;
        roomInventory = null;
        shipName = null;
        shipLevel = null;
        shipIcon = null;
        currentShipView = null;
        currentShip = null;
        emptyAttackData = null;
        draggingObject = null;
        draggingButton = null;
        uiCamera = null;
        editShipSlotPrefab = null;
        editShipSlots = null;
        slotSelectedEvent = null;
        scrollView = null;
        infoPopup = null;
        parentPanel = null;
        addingRoomPanel = null;
        installRoomSounds = null;
        removeRoomSound = null;
        onSellRoomSound = null;
        editShipParticle = null;

        teachToInstallInventoryRoomButton = null;

        roomPresented = null;
    }
#endregion
    void Update()
    {
        // Only room drags follow the pointer; NONE and DRAGGING fall through the switch unchanged.
        if (draggingObject != null && uiCamera != null)
        {
            // The pointer position is passed to ViewportToWorldPoint, so it is treated as viewport
            // coordinates.
            Vector3 pos = MyUtils.GetMousePosition();

            switch (dragMode)
            {
                case EDraggingMode.MOVING:
                    UpdateMovingRoom(pos);
                    break;

                case EDraggingMode.ADDING:
                    UpdateAddingRoom(pos);
                    break;
            }
        }

        // Keeps the edit camera on the main camera's pose every frame while the dark background is
        // in use.
        if (InstanceManager.Config.UseDarkBackgroundInEditShip()&&shipEditCam != null)
        {
            shipEditCam.transform.position = Camera.main.transform.position;
            shipEditCam.transform.rotation = Camera.main.transform.rotation;
        }

        // Advances the shortcut overlay animation; it returns at once when no overlay is open.
        RoomButtonShortCut_Update();
    }


    #region UPDATE METHODS

    /// <summary>
    /// Moves the dragged ship button to the pointer and keeps the floating copy on top of it in the
    /// selected view.
    /// </summary>
    private void UpdateMovingRoom(Vector3 pos, bool finishMovement = false)
    {
        draggingObject.transform.position = uiCamera.ViewportToWorldPoint(pos);

        addingButton.transform.position = draggingObject.transform.position;
        addingButton.SetViewMode(RoomButton.EButtonViewMode.EDIT_SELECTED, false);
    }

    /// <summary>
    /// Runs every frame while adding and once more with finishMovement true on release; only the
    /// release call installs a room, into the slot FindClosestShipSlot picks.
    /// </summary>
    private void UpdateAddingRoom(Vector3 pos, bool finishMovement = false)
    {
        draggingObject.transform.position = uiCamera.ViewportToWorldPoint(pos);
        ShowChangeRoomOptions();

        EditShipSlot closestShipSlot = FindClosestShipSlot(draggingObject);

        if (closestShipSlot != null)
        {
            // A slot found by FindClosestShipSlot always has a button, since only slots with one
            // can be picked.
            RoomButton closestButton = closestShipSlot.asignedButton;

            bool canAdd = closestButton != null;

            if (canAdd)
            {
                // During a tutorial only the disabled view blocks the drop, so category is not
                // compared; outside one the slot's room must share the dragged room's category.
                if (IsTutorialRunning())
                {
                    canAdd = closestButton.currentViewMode != RoomButton.EButtonViewMode.EDIT_DISABLED;
                }
                else
                {
                    canAdd = closestButton.data.category == addingRoomData.category;
                }
            }

            if (canAdd)
            {
                closestButton.SetViewMode(RoomButton.EButtonViewMode.EDIT_SELECTED, false);

                if (finishMovement)
                {
                    // The dragged room leaves the inventory view and loses its new-item mark
                    // before anything is installed.
                    roomInventory.RemoveRoom(addingRoomData);
                    InstanceManager.MyUserData.inventoryData.exclamationMark.RemoveItem(addingRoomData.sku);
                    // A fresh RoomData is created from the sku, so the ship slot does not share
                    // the inventory's instance.
                    RoomData forceInstantiateRoom = RoomData.CreateRoomData(addingRoomData.sku);

                    // Empty placeholders are not put into the inventory; only a real room being
                    // replaced is returned.
                    if (!closestButton.data.IsEmpty())
                    {
                        roomInventory.AddRoom(closestButton.data);
                    }

                    // The old room is taken off the 3D ship before the new one is assembled at the
                    // same slot and room index.
                    currentShipView.Disassemble(closestButton.data);

                    InstanceManager.AudioManager.PlayClipAtPoint(removeRoomSound, Vector3.zero);

                    if (editShipParticle != null)
                    {
                        // The effect is parented to the 3D slot and reset to its local origin so
                        // it plays where the room appears.
                        GameObject GO = GameObject.Instantiate(editShipParticle) as GameObject;
                        SlotView slot = currentShipView.slots[closestShipSlot.slotIndex];
                        GO.transform.parent = slot.gameObject.transform;
                        GO.transform.localPosition = Vector3.zero;
                        GO.transform.localRotation = Quaternion.identity;

                        // Defense slots get the effect turned 180 degrees about world Y.
                        if (closestShipSlot.category == RoomData.ERoomCategory.DEFENSE)
                        {
                            GO.transform.Rotate(0f, 180f, 0f, Space.World);
                        }
                    }

                    // slotIndex indexes currentShipView.slots and roomIndex was assigned in
                    // SetShip, so the view places the new room where the old one was.
                    currentShipView.Assemble(forceInstantiateRoom, closestShipSlot.slotIndex, closestShipSlot.roomIndex);

                    // Random.Range with int bounds excludes the maximum, so each clip index from 0
                    // to Count-1 can be chosen.
                    InstanceManager.AudioManager.PlayClipAtPoint(installRoomSounds[UnityEngine.Random.Range(0,installRoomSounds.Count)], Vector3.zero);
                    closestButton.SetRoomData(forceInstantiateRoom);

                    // Removing before adding leaves exactly one click handler, including on
                    // buttons CreateRoomButton built empty without one.
                    UIEventListener.Get(closestButton.gameObject).onClick -= OnRoomButton;
                    UIEventListener.Get(closestButton.gameObject).onClick += OnRoomButton;

                    if (closestButton.dragHere != null)
                    {
                        // The drag-here hint shows only while the slot holds an empty room.
                        closestButton.dragHere.gameObject.SetActive(forceInstantiateRoom.IsEmpty());
                    }

                    if (IsTutorialRunning())
                    {
                        hangarUI.AdvanceCurrentTutorialStep();
                    }
					// Reported on every install, tutorial or not.
					InstanceManager.MetricsManager.tutorialFunnel.Notify( TutorialFunnel.ESteps.DragRoom, null, TutorialFunnel.EChapter.None );
                    EventManager.Instance.DispatchEvent(slotSelectedEvent);
                    roomInventory.UpdateButtonsPos(true);
                    roomInventory.UpdateButtonsPos(false);

                    // check if the room has been shown to player
                    if (PlayerPrefs.GetInt(KEY_ROOM_PRESENTATION + forceInstantiateRoom.definition.Get("name"), 0) == 0)
                    {
                        roomPresented = forceInstantiateRoom;
                        PopupItemPresentation popup = InstanceManager.PopupFactory.GetPopupRoomPresentation(roomPresented);
                        if (popup != null)
                        {
                            popup.onClosed += OnRoomPresentationClosed;
                            InstanceManager.PopupManager.EnqueuePopup(popup);
                        }
                    }

                    // Power is recalculated after the swap so the label matches the new room.
                    powerLabel.text = currentShip.GetShipPower().ToString();
                }
            }
        }
    }

    private void OnRoomPresentationClosed( Popup p )
    {
        // The handler removes itself so a closed popup does not keep a reference to this
        // component.
        if( p != null )
            p.onClosed -= OnRoomPresentationClosed;

        if( roomPresented != null )
            PlayerPrefs.SetInt(KEY_ROOM_PRESENTATION + roomPresented.definition.Get("name"), 1);
    }

    /// <summary>
    /// Candidates are only slots whose button collider bounds intersect the dragged collider; among
    /// them the nearest wins. Example: overlaps at distances 3 and 5 give the 3 slot; with no
    /// overlap each value stays float.MaxValue, the strict comparison never passes, and null is
    /// returned.
    /// </summary>
    private EditShipSlot FindClosestShipSlot(GameObject dragging)
    {
        float diff = float.MaxValue;
        EditShipSlot closestShipSlot = null;
        int len = editShipSlots.Count;

        for (int i = 0; i < len; i++)
        {
            EditShipSlot slot = editShipSlots[i];
            float newDiff = float.MaxValue;

            if (slot.asignedButton != null)
            {
                bool onTriggerRange = dragging.GetComponent<Collider>().bounds.Intersects(slot.asignedButton.GetComponent<Collider>().bounds);

                if (onTriggerRange)
                {
                    newDiff = Vector3.Distance(dragging.transform.position, slot.asignedButton.transform.position);
                }
            }
            if (newDiff < diff)
            {
                diff = newDiff;
                closestShipSlot = slot;
            }
        }

        return closestShipSlot;
    }

    public void SetShip()
    {
        // Destroy takes effect at frame end, so old slots vanish from the scene while the list is
        // rebuilt now.
        foreach (Transform child in currentLoadedRoomsRoot.transform)
        {
            GameObject.Destroy(child.gameObject);
        }
        editShipSlots.Clear();

        // The 3D view comes from the hangar's ship template, the data from the user's current
        // ship.
        currentShipView = hangarUI.shipTemplate.GetComponentInChildren<ShipView>();
        currentShip = InstanceManager.MyUserData.currentShip;

        shipName.Tid = currentShip.shipDefinition.Get("tidName");
        powerLabel.text = currentShip.GetShipPower().ToString();

        shipLevel.Tid = "TID_HANGAR_SHIP_LEVEL";
        shipLevel.SetUParamText(0, currentShip.shipDefinition.Get("levelId"));

        if (shipIcon != null)
        {
            shipIcon.mainTexture = InstanceManager.AssetLoader.Load(currentShip.GetPrimarySpecialIcon()) as Texture;
            shipIcon.MakePixelPerfect();
            MyUtils.OptimizeImageScale(shipIcon, shipIconSize);
        }

        // Slots are accepted in view order up to the ship's limits. Example: with maxAttackRooms 2
        // and three attack slots in the view, the third is skipped; slots of neither type are
        // skipped too.
        int total = currentShipView.slots.Count;
        int attackInstalled = 0;
        int defenseInstalled = 0;

        for (int i = 0; i < total; i++)
        {
            SlotView slot = currentShipView.slots[i];
            RoomData.ERoomCategory editCategory = RoomData.ERoomCategory.NONE;

            if (slot.slotType == SlotView.ESlotType.ATTACK)
            {
                if (attackInstalled >= currentShip.maxAttackRooms)
                {
                    continue;
                }

                attackInstalled++;
                editCategory = RoomData.ERoomCategory.ATTACK;
            }
            else if (slot.slotType == SlotView.ESlotType.DEFENSE)
            {
                if ( defenseInstalled >= currentShip.maxDefenseRooms)
                {
                    continue;
                }

                defenseInstalled++;
                editCategory = RoomData.ERoomCategory.DEFENSE;
            }
            else // No room
            {
                continue;
            }

            GameObject go = NGUITools.AddChild(currentLoadedRoomsRoot, editShipSlotPrefab);

            EditShipSlot editSlot = go.GetComponent<EditShipSlot>();
            editSlot.category = editCategory;
            editSlot.SetCategory(editCategory);
            // Keeps the index into currentShipView.slots that install and replace use when
            // assembling.
            editSlot.slotIndex = i;
            editShipSlots.Add(editSlot);

            // Lets the 2D slot widget track its 3D slot on screen.
            Follow3D follower = go.GetComponent<Follow3D>();
            follower.follow = slot.transform;
        }

        // Rooms are matched from index 1 on, so index 0 gets no button; each room takes the first
        // free slot of its category in slot order.
        total = currentShip.rooms.Count;

        for (int i = 1; i < total; i++)
        {
            bool set = false;

            for (int j = 0; j < editShipSlots.Count && !set; j++)
            {
                EditShipSlot slot = editShipSlots[j];
                if (slot.asignedButton == null && slot.category == currentShip.rooms[i].category)
                {
                    slot.SetAssignedRoombutton(CreateRoomButton(currentShip.rooms[i], slot.buttonRoot));
                    // Stored so later Assemble calls put a new room at this room index.
                    slot.roomIndex = i;
                    set = true;
                }
            }

            // A room with no free slot of its category is only logged and gets no button.
            if (!set)
            {
                Debug.LogError("Something went wrong asigning edit ship slots");
            }

        }

        addingButton.gameObject.SetActive(false);

        // The inventory is pointed at the new ship and reset to page 0 before the normal view is
        // applied.
        roomInventory.SetReferenceShip(currentShip);
        roomInventory.SetPage(0);
        roomInventory.RefreshRooms();
        roomInventory.ViewNormal(emptyAttackData);

        slotSelectedEvent.ship = currentShip;
        roomInventory.SendSelectedCat();
    }

    private RoomButton CreateRoomButton(RoomData roomData, GameObject parent)
    {
        // New buttons take the current flip state; only non-empty rooms get a click handler here,
        // and the drag-here hint shows only for empty ones.
        GameObject go = NGUITools.AddChild(parent, roomButtonPrefab);
        RoomButton button = go.GetComponent<RoomButton>();
        button.SetRoomData(roomData);
        button.SetMode(RoomButton.EButtonMode.EDIT);
        button.SetViewMode(RoomButton.EButtonViewMode.EDIT_NORMAL, false);
        button.SetFlip(roomsFlipped);

        if (!roomData.IsEmpty())
        {
            UIEventListener.Get(go).onClick += OnRoomButton;
        }

        if (button.dragHere != null)
        {
            button.dragHere.gameObject.SetActive(roomData.IsEmpty());
        }

        // Back reference so the button can call into this screen.
        button.editShipUI = this;

        return button;
    }

    private RoomButton CreateEmptyButton(RoomData roomData, GameObject parent)
    {
        // Unlike CreateRoomButton, this always wires the click, whatever the room, and sets
        // neither flip nor the drag-here hint.
        GameObject go = NGUITools.AddChild(parent, roomButtonPrefab);
        UIEventListener.Get(go).onClick += OnRoomButton;

        RoomButton button = go.GetComponent<RoomButton>();
        button.SetRoomData(roomData);
        button.SetMode(RoomButton.EButtonMode.EDIT);
        button.SetViewMode(RoomButton.EButtonViewMode.EDIT_NORMAL, false);

        return button;
    }

    /// <summary>
    /// Two passes over the ship buttons, inactive ones included: first an empty room of the
    /// category, then any room of it. Example: buttons [attack full, defense empty, attack empty]
    /// asked for attack give the third; with no empty attack room the first. Null when nothing
    /// matches or the root is missing.
    /// </summary>
    private RoomButton GetRoomSlotToInstallIn(RoomData.ERoomCategory roomCategory)
    {
        RoomButton buttonFound = null;
        if (currentLoadedRoomsRoot != null)
        {
            RoomButton[] roomButtons = currentLoadedRoomsRoot.GetComponentsInChildren<RoomButton>( true );
            if (roomButtons != null)
            {
                int count = roomButtons.Length;
                RoomData roomData;
                for (int i = 0; i < count && buttonFound == null; i++)     // Find empty with category
                {
                    roomData = roomButtons[i].data;
                    if (roomData != null && roomData.IsEmpty() && roomData.category == roomCategory)     // We need to find the slot with the right attack/defense room
                    {
                        //found
                        buttonFound = roomButtons[i];
                    }
                }
                if( buttonFound == null && count > 0 )      // Find with category
                {
                    for (int i = 0; i < count && buttonFound == null; i++)
                    {
                        roomData = roomButtons[i].data;
                        if (roomData != null && roomData.category == roomCategory)
                        {
                            //found
                            buttonFound = roomButtons[i];
                        }
                    }
                }
            }
        }

        return buttonFound;
    }
    #endregion


    #region 1ST ROUND
    public void MoveIn()
    {

        // Marks the screen as entering; OnMoveInDone clears it after the tween ends.
        isMoveIn = true;
        StartCoroutine(MoveInCheck());
    }

    /// <summary>
    /// Polls once per frame until the hangar reports the selected ship loaded, so SetShip never
    /// reads an unloaded template.
    /// </summary>
    IEnumerator MoveInCheck()
    {
        bool loaded = false;
        while (!loaded)
        {
            loaded = hangarUI.IsLastSelectedShipLoaded();
            yield return null;
        }

        SetShip();

        endButtonsRoot.SetActive(true);
        anchor.SetActive(true);

        // TweenPosition.Begin can return a tweener already on anchor, so its onFinished is cleared
        // to drop a callback left from an earlier move.
        TweenPosition tp = TweenPosition.Begin(anchor, IN_DURATION, Vector3.zero);

        if( tp.onFinished != null )
            tp.onFinished.Clear();

        // Added as one-shot, so it fires once for this tween.
        EventDelegate.Add(tp.onFinished, delegate()
        {
            OnMoveInDone();
        }
        , true); //passing by delegate to prevent GC

        roomsInventoryAnchor.SetActive(true);

        // TUTORIAL BEGIN

        if (mode == EMode.TeachInstallRoom)
        {
            PrepareShipForTeachInstallRoom();
        }
        else
        {
            // Picks the opening inventory tab: no attack rooms but some defense gives DEFENSE,
            // none of either gives ATTACK, anything else keeps the current tab.
            int attackRooms = roomInventory.GetRoomsAmountInCategory(RoomData.ERoomCategory.ATTACK);
            int defenseRooms = roomInventory.GetRoomsAmountInCategory(RoomData.ERoomCategory.DEFENSE);

            if (attackRooms == 0 && defenseRooms > 0)
            {
                roomInventory.SetCategoryTab(RoomData.ERoomCategory.DEFENSE);
            }
            else if (defenseRooms == 0 && attackRooms == 0)
            {
                roomInventory.SetCategoryTab(RoomData.ERoomCategory.ATTACK);
            }
        }
        // TUTORIAL END

        TweenScale ts = TweenScale.Begin(roomsInventoryAnchor, 0.25f, Vector3.one);
        ts.from = Vector3.one * 3f;
        acceptBtn.SetActive(true);
        ts = TweenScale.Begin(acceptBtn, 0.25f, Vector3.one);
        ts.delay = 0.25f;

        // Static flag marking the edit screen as visible.
        ExclamationMarkController.editShipIsVisible = true;
        // stuff for shipEditCam
        ChangeShipCamera();

        if (darkener != null)
        {
            darkener.SetActive(true);

            if (darkenerTween != null)
            {
                darkenerTween.PlayForward();
            }
        }
    }

    private void OnMoveInDone()
    {
        // TUTORIAL BEGIN

        if (mode == EMode.TeachInstallRoom)
        {
            // The finger hint starts after a half-second delay, once the panel has arrived.
            ShowFingerFromInventoryToSlot(0.5f);
        }
        // TUTORIAL END

        currentLoadedRoomsRoot.SetActive(true);
        RefreshShipRooms();
        isMoveIn = false;
    }


    /// <summary>
    /// sets up the ShipEditCam and configures Chamaleon and AlphaBlurEffect accordingly
    /// </summary>
    private void ChangeShipCamera()
    {
        // Removes the Ship, ShipRoom and Darkener layers from the main camera and gives the edit
        // camera its pose and field of view. NameToLayer returns -1 for an unknown name, and -1 &
        // 31 is 31, so that case clears bit 31.
        if (InstanceManager.Config.UseDarkBackgroundInEditShip() && shipEditCam != null)
        {
            shipEditCam.SetActive(true);
            Camera camera = Camera.main;

            if (camera != null)
            {
                int mask = LayerMask.NameToLayer("Ship");
                camera.cullingMask &= ~(1 << (mask & 31));
                mask = LayerMask.NameToLayer("ShipRoom");
                camera.cullingMask &= ~(1 << (mask & 31));
                mask = LayerMask.NameToLayer("Darkener");
                camera.cullingMask &= ~(1 << (mask & 31));
            }

            GameObject root = GameObject.Find("UI Root");

            if (root != null)
            {
                Camera uiCam = root.GetComponentInChildren<Camera>();
                // Depth 2 orders the UI camera relative to the other cameras while editing.
                uiCam.depth = 2f;
            }

            if (camera != null)
            {
                shipEditCam.transform.position = camera.transform.position;
                shipEditCam.transform.rotation = camera.transform.rotation;

                Camera c = shipEditCam.GetComponent<Camera>();
                c.fieldOfView = Camera.main.fieldOfView;
            }
        }
    }

    /// <summary>
    /// Reverses MoveIn: shows the top UI, hides ship buttons at once and slides the panel down to
    /// the off-screen y -1024.
    /// </summary>
    public void MoveOut()
    {
        EventManager.Instance.DispatchEvent(EventManager.EventName.UIShowTop);

        TweenPosition tp = TweenPosition.Begin(anchor, IN_DURATION, new Vector3(0, -1024));
        // Clears a callback a previous tween on anchor may still hold, as in MoveInCheck.
        if( tp.onFinished != null )
            tp.onFinished.Clear();

        currentLoadedRoomsRoot.SetActive(false);

        EventDelegate.Add(tp.onFinished, delegate()
        {
            OnMoveOutDone();
        }
        , true); //passing by delegate to prevent GC

        if (darkener != null && darkenerTween != null)
        {
            // Fades the darkener out; OnMoveOutDone deactivates it after the slide.
            darkenerTween.PlayReverse();
        }

    }

    private void OnMoveOutDone()
    {
        // Runs once the slide-out finishes; it turns off the edit camera and puts back the Ship
        // and ShipRoom bits in the main camera's culling mask.
        anchor.SetActive(false);
        if (shipEditCam != null)
        {
            shipEditCam.SetActive(false);

            Camera camera = Camera.main;
            if (camera != null)
            {
                //enable ship layer in the main camera again
                int mask = LayerMask.NameToLayer("Ship");
                camera.cullingMask |= (1 << (mask & 31));
                mask = LayerMask.NameToLayer("ShipRoom");
                camera.cullingMask |= (1 << (mask & 31));
            }

            if (darkener != null)
            {
                darkener.SetActive(false);
            }
        }
    }
    #endregion

    void OnAcceptButton()
    {
        // Closes the overlay and ends any drag first, so a room held at accept is dropped at the
        // pointer before the ship is saved.
        RoomButtonShortCut_Clean();
        DropDraggingObject();

        InstanceManager.RequestNetwork.SaveEditShip(currentShip);
        slotSelectedEvent.ship = currentShip;
        EventManager.Instance.DispatchEvent(slotSelectedEvent);

        // Accepting completes the accept tutorial and restores normal mode and widgets.
        if( mode == EMode.TeachAccept )
            SetMode( EMode.Normal );


        // TUTORIAL END

        // notify callback
        if (onDoneEditing != null)
            onDoneEditing();

		InstanceManager.MetricsManager.tutorialFunnel.Notify( TutorialFunnel.ESteps.InstallRoom, null, TutorialFunnel.EChapter.None );

        // Clears the new-item marks once editing is confirmed.
        InstanceManager.MyUserData.inventoryData.exclamationMark.ResetNewItemsList();
    }

    /// <summary>
    /// Forces ADDING so the release branch of OnPressRoomButtonFromInventory runs, which tries an
    /// install at the pointer and clears the drag state.
    /// </summary>
    public void DropDraggingObject()
    {
        if (draggingObject != null)
        {
            dragMode = EDraggingMode.ADDING;
            OnPressRoomButtonFromInventory(null, false);
        }
    }

    private enum EDraggingMode
    {
        NONE,
        /// <summary>
        /// DRAGGING means a horizontal inventory drag is being forwarded to the scroll view.
        /// </summary>
        ADDING,
        MOVING,
        DRAGGING
    }

    void OnFlipRooms()
    {
        // Every inventory and active ship button is flipped to the new state; the label's text id
        // is chosen from the same state.
        roomsFlipped = !roomsFlipped;

        RoomButton[] roomsButtons = roomInventory.GetRoomButtons().ToArray();

        foreach (RoomButton button in roomsButtons)
        {
            button.FlipRoom(roomsFlipped);
        }

        // Without the include-inactive flag only active ship buttons are returned.
        roomsButtons = currentLoadedRoomsRoot.GetComponentsInChildren<RoomButton>();
        foreach (RoomButton button in roomsButtons)
        {
            button.FlipRoom(roomsFlipped);
        }

        if (roomsFlipped)
        {
            flipLabel.Tid = "TID_GEN_ROOM_STATS";
        }
        else
        {
            flipLabel.Tid = "TID_GEN_ROOM_POWER";
        }
    }

    public void RefreshShipRooms()
    {
        // Reapplies the flip state to active ship buttons after they are shown.
        RoomButton[] roomsButtons = currentLoadedRoomsRoot.GetComponentsInChildren<RoomButton>();

        foreach (RoomButton button in roomsButtons)
        {
            button.SetFlip(roomsFlipped);
        }

    }

    private void ForceRemove(string sku)
    {
        // Disassembles the first room with this sku from the 3D view only; without a match an
        // error is logged.
        for (int i = 0; i < currentShip.rooms.Count; i++ )
        {
            if (currentShip.rooms[i].sku == sku)
            {
                currentShipView.Disassemble(currentShip.rooms[i]);
                return;
            }
        }
        Debug.LogError("Force Remove Didn't work");
    }

    public void OnDragRoomButton(GameObject go, Vector2 drag)
    {
        // Picking up ship rooms is ignored during tutorials and while another drag holds
        // draggingObject.
        if (!IsTutorialRunning())
        {
            if (draggingObject == null)
            {
                RoomButton button = go.GetComponent<RoomButton>();

                // don't allow to pickup or move disabled rooms
                if( button.currentViewMode == RoomButton.EButtonViewMode.EDIT_DISABLED )
                    return;

                // The real button goes invisible and the floating copy shows its data while it is
                // moved.
                dragMode = EDraggingMode.MOVING;

                draggingObject = go;
                draggingButton = draggingObject.GetComponent<RoomButton>();
                draggingButton.SetViewMode(RoomButton.EButtonViewMode.EDIT_INVISIBLE, false);
                addingButton.SetRoomData(draggingButton.data);
                addingButton.SetViewMode(RoomButton.EButtonViewMode.EDIT_SELECTED, false);

                addingButton.gameObject.SetActive(true);
            }
        }
    }

    public void OnPressRoomButton(GameObject go, bool press)
    {
        // Only the release ends a move; the press-down call does nothing.
        if (dragMode == EDraggingMode.MOVING && !press)
        {
            DropDraggingLoadedRoom();
            dragMode = EDraggingMode.NONE;
        }
    }

    private void DropDraggingLoadedRoom()
    {
        if (draggingObject != null)
        {
            Vector3 pos = MyUtils.GetMousePosition();

            // Restores the ship button view and hides the floating copy before the final position
            // update.
            draggingButton.SetViewMode(RoomButton.EButtonViewMode.EDIT_NORMAL, false);
            addingButton.gameObject.SetActive(false);
            UpdateMovingRoom(pos, true);

            draggingObject = null;
        }
    }

    public void OnDragRoomButtonFromInventory(GameObject go, Vector2 drag)
    {
        RoomButton button = go.GetComponent<RoomButton>();

        // The first drag event decides the mode and DRAGGING then persists. Example: a move of
        // (10, 2) has normalized x 0.98, over 0.95, so it scrolls; (10, 5) gives 0.89 and picks up
        // the room.
        if (draggingObject == null)
        {
            if (dragMode == EDraggingMode.DRAGGING || Mathf.Abs(drag.normalized.x) > .95f) //Only scroll Horizontal
            {
                if (dragMode != EDraggingMode.DRAGGING)
                {
                    // The scroll view gets a synthetic press first, so it starts its own drag
                    // before receiving the deltas.
                    scrollView.SendMessage("OnPress", true);
                }

                scrollView.SendMessage("OnDrag", drag);
                dragMode = EDraggingMode.DRAGGING;
            }
            else
            {
                // don't allow to pickup or move disabled rooms
                if( button.currentViewMode == RoomButton.EButtonViewMode.EDIT_DISABLED )
                    return;

                //open adding mode.
                InstanceManager.MyUserData.inventoryData.exclamationMark.RemoveItem(button.data.sku);
                // The floating button becomes the dragged object, carrying the inventory room's
                // data.
                dragMode = EDraggingMode.ADDING;
                draggingObject = addingButton.gameObject;
                addingRoomData = button.data;
                addingButton.SetRoomData(addingRoomData);
                addingButton.SetViewMode(RoomButton.EButtonViewMode.EDIT_SELECTED, false);
                addingButton.gameObject.SetActive(true);
                roomInventory.ViewAdding(addingRoomData);

                ShowChangeRoomOptions();

                // TUTORIAL BEGIN

                // - Update the view to only highlight empty slots
                // - Position the finger to drag from inventory to the left
                if (mode == EMode.TeachInstallRoom && teachToInstallInventoryRoomButton != null)
                {
                    // The tutorial finger is retargeted to the slot the room should go into.
                    RoomButton slotForRoom = GetRoomSlotToInstallIn(teachToInstallInventoryRoomButton.data.category);
                    if (slotForRoom != null)
                    {
                        UISceneController uiCtrl = UISceneController.Instance;
                        if (uiCtrl != null)
                        {
                            ResetFingerFade();
                            TweenTransform fingerTTr = uiCtrl.GetFingerTweenTransform();
                            float timeToReachSource = 0.5f;     // Fade duration
                            if (fingerTTr != null)
                            {
                                // Reaches the slot in the finger tween's remaining time. Example:
                                // factor 0.6 of a 1 s tween gives 0.4 s; without a tween 0.5 s is
                                // used.
                                timeToReachSource = (1f - fingerTTr.tweenFactor) * fingerTTr.duration;      // Calculated depending on the remaining duration
                            }
                            Vector3 toPos = slotForRoom.transform.position;
                            ShowFingerFromCurrentPositionToWorldPosition(toPos, timeToReachSource);
                        }
                    }
                }

                RoomButtonShortCut_Clean();     // Close ISC
            }
        }
    }

    private void ShowChangeRoomOptions()
    {
        // Outside tutorials, slots of the dragged room's category show normally and others show as
        // not useful; it is reapplied every frame of an adding drag.
        if( !IsTutorialRunning() )
        {
            // Show valid slots
            int len = editShipSlots.Count;
            RoomButton button;
            for (int i = 0; i < len; i++)
            {
                button = editShipSlots[i].asignedButton;
                // only show the valid slot when in Normal mode
                if( button != null )
                {
                    if( button.data.category == addingRoomData.category )
                    {
                        button.SetViewMode(RoomButton.EButtonViewMode.EDIT_NORMAL, false);
                    }
                    else
                    {
                        button.SetViewMode(RoomButton.EButtonViewMode.EDIT_NOT_USEFUL, false);
                    }
                }
            }
        }
    }

    public void OnPressRoomButtonFromInventory(GameObject go, bool press)
    {
        // Release ends an adding drag: one final install attempt at the pointer, then the floating
        // button is hidden and the drag state is cleared.
        if (dragMode == EDraggingMode.ADDING)
        {
            if (!press && draggingObject != null)
            {
                UpdateAddingRoom(MyUtils.GetMousePosition(), true);
                addingButton.SetViewMode(RoomButton.EButtonViewMode.EDIT_NORMAL, false);
                addingButton.gameObject.SetActive(false);

                draggingObject = null;
                dragMode = EDraggingMode.NONE;

                if( IsTutorialRunning() )
                {
                    // In a tutorial only the target inventory button's view is restored, so the
                    // other widgets stay disabled.
                    if( teachToInstallInventoryRoomButton != null )
                        teachToInstallInventoryRoomButton.SetViewMode(RoomButton.EButtonViewMode.EDIT_NORMAL, false);
                }
                else
                {
                    LoadedRoomsViewMode(RoomButton.EButtonViewMode.EDIT_NORMAL);
                    roomInventory.ViewNormal( addingRoomData );
                }

                // TUTORIAL BEGIN

                // - Default view is normal for staick rooms
                // - Position the finger to drag from inventory to the left
                // - Indicates the route that needs to be dragged
                if (mode == EMode.TeachInstallRoom)
                {
                    ShowFingerFromInventoryToSlot(0f);
                }

                // TUTORIAL END
            }
        }
        else if (dragMode == EDraggingMode.DRAGGING)
        {
            // Ends the forwarded scroll with a synthetic release.
            scrollView.SendMessage("OnPress", false);
            dragMode = EDraggingMode.NONE;
        }
    }

    /// <summary>
    /// Buttons in the empty view keep it; every slot still refreshes its color.
    /// </summary>
    private void LoadedRoomsViewMode(RoomButton.EButtonViewMode mode)
    {
        int len = editShipSlots.Count;
        for (int i = 0; i < len; i++)
        {
            if (editShipSlots[i].asignedButton != null && editShipSlots[i].asignedButton.currentViewMode != RoomButton.EButtonViewMode.EDIT_EMPTY)
            {
                editShipSlots[i].asignedButton.SetViewMode(mode, false);
            }

            editShipSlots[i].UpdateColor();
        }
    }

    public void OnRoomButton(GameObject go)
    {
        RoomButton button = go.GetComponent<RoomButton>();

        // Empty rooms ignore taps; the first tap on a room opens its shortcut overlay and a tap on
        // the room already showing it opens the info popup.
        if (!button.data.IsEmpty())
        {
			if (button == roomButtonShowingShortCuts == true)
			{
				RoomButtonShortCut_Clean ();
				OpenRoomInfoOrUpgradeRoom (button, false);
			}
			else
			{
				RoomButtonShortCut_ShowShortCuts(button, true);
			}
        }
    }

    public void OnRoomButtonInventory(GameObject go)
    {
		// Inventory taps are ignored during tutorials, unlike ship taps.
		if (!IsTutorialRunning ())
		{
			RoomButton button = go.GetComponent<RoomButton> ();

			if (!button.data.IsEmpty ())
			{
				if (button == roomButtonShowingShortCuts == true)
				{
					RoomButtonShortCut_Clean();
					OpenRoomInfoOrUpgradeRoom(button, false);
				}
				else
				{
					RoomButtonShortCut_ShowShortCuts(button, false);
				}
			}
		}
    }

    /// <summary>
    /// Opens the info popup only when none is open, then dims the parent panel to 0.25 alpha over
    /// 0.1 s in either case.
    /// </summary>
    public void CreatePopInfoRoom(RoomData roomData, int q, GameObject box, HangarSellRoom.EOrigin origin, EditShipUI editShipUI = null, bool goToUpgrade = false)
    {
        if (infoPopup == null)
        {
            infoPopup = InstanceManager.PopupManager.OpenPopupInfoRoom(roomData, origin, box, editShipUI, goToUpgrade);
        }

        TweenAlpha.Begin(parentPanel.gameObject, 0.1f, 0.25f);
    }

    public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
    {
        switch(type)
        {
            case EventManager.EventName.PopupClosed:
                PopupEvent popup = ev as PopupEvent;
                // Only this screen's own info popup restores the panel alpha.
                if( popup.popup == infoPopup )
                {
                    TweenAlpha.Begin(parentPanel.gameObject, 0.1f, 1f);
                    infoPopup = null;
                }
                break;

            case EventManager.EventName.HangarSellShip:
                HangarSellRoom info = ev as HangarSellRoom;
                OnSellRoom( info );
                break;
            case EventManager.EventName.HangarBackFromEdit:
                // Leaving edit from the hangar behaves exactly like pressing accept.
                OnAcceptButton();
                break;
        }
    }

    private void OnSellRoom(HangarSellRoom sellEvent)
    {

       if (onSellRoomSound != null)
           InstanceManager.AudioManager.PlayClipAtPoint(onSellRoomSound, Vector3.zero);

        RoomData room = sellEvent.room;

        // The selling price is parsed with int.Parse, which throws for text that is not an
        // integer.
        Transaction t = Transaction.GetSoftCurrencyTransaction(int.Parse(room.GetSellingPriceSC()));

        // Network save, sale request, inventory decrement and metrics happen only for the
        // CurrentShip origin; the transaction is performed for every origin.
        switch (sellEvent.from)
        {
            case HangarSellRoom.EOrigin.CurrentShip:
                InstanceManager.RequestNetwork.SaveEditShip(currentShip);
                InstanceManager.RequestNetwork.SellRoom(room.itemSku, room.sku, t);
                InstanceManager.MyUserData.inventoryData.AddAmount(InventoryData.EItemType.ROOM,room.sku, -1);
                InstanceManager.MyUserData.inventoryData.exclamationMark.RemoveItem(room.sku);
                InstanceManager.MetricsManager.PlayerGainOrLostItem(room.sku, MetricsManager.EItemAction.sell);
                EventManager.Instance.DispatchEvent(EventManager.EventName.HangarRefreshRoomsInventory);
                break;
        }

        t.Perform(true);
    }

    #region TUTORIAL
    // - Modes
    // - Nothing available
    // - Install Room from Inventory
    // - Move Room from Base to Wreck Ship
    // - Accept
    //
    // Example :
    // editShipUI.TeachToCreateRoom(ROOM_SKU) -- No drag, no tap

    private void ClearMode()
    {
        // Returns to Normal through SetMode, so the current mode's teardown runs.
        SetMode(EMode.Normal);
    }

    private void SetMode( EMode _value )
    {
        // Tears down the old mode before storing the new one, then sets up the new mode; the arrow
        // is shown only on the accept button in TeachAccept and hidden otherwise.
        switch (mode)
        {
            case EMode.TeachInstallRoom:
                HideFinger();
                ResetTeachToInstall();
                break;

            case EMode.TeachAccept:
                HideArrow();
                EnableAllWidgets();
                break;
        }

        mode = _value;

        GameObject btn = null;

        switch (mode)
        {
            case EMode.TeachInstallRoom:
				PrepareShipForTeachInstallRoom();
                break;

            case EMode.TeachAccept:
                btn = acceptBtn;
                DisableAllWidgets();
                if (acceptBtn != null)
                    acceptBtn.GetComponent<VALLARAButton>().isEnabled = true;
                break;
        }
        
        ShowArrowOnBtn(btn);
    }

    private void PrepareShipForTeachInstallRoom()
    {
        // Finds the target inventory button once, by sku or by category, then locks the UI and
        // leaves only that button and its destination slot active. It runs from SetMode and again
        // from MoveInCheck.
        if (currentShip != null && roomInventory != null)
        {
            // 1ยบ search the inventory button to use
            if (teachToInstallInventoryRoomButton == null)
            {
                if (teachToInstallRoomSku != null)  // search by sku
                {
                    DefinitionNode roomDef = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", teachToInstallRoomSku);
                    if (roomDef != null)
                    {
                        // The inventory is switched to the room's tab before searching so its
                        // button is on screen.
                        string roomCategoryString = roomDef.Get("category");    // We need to put the inventory on its category for the teacher to works
                        if (!String.IsNullOrEmpty(roomCategoryString))
                        {
                            RoomData.ERoomCategory roomCategory = RoomData.GetCategoryFromString(roomCategoryString);
                            roomInventory.SetCategoryTab( roomCategory );
                        }
                    }

                    teachToInstallInventoryRoomButton = roomInventory.SearchButton(teachToInstallRoomSku);
                }
                else if (teachToInstallInventoryCategory != RoomData.ERoomCategory.NONE)    // search by category
                {
                    roomInventory.SetCategoryTab( teachToInstallInventoryCategory );

                    // Search the room
                    List<RoomButton> roomsBtnsInventory = roomInventory.GetRoomButtons();
                    int roomCount = roomsBtnsInventory.Count;
                    // With ANY, any installable non-empty room qualifies; otherwise the first one
                    // of the chosen category is taken.
                    bool checkCategory = (teachToInstallInventoryCategory != RoomData.ERoomCategory.ANY);
                    RoomData roomData;
                    int i;
                    for (i = 0; i < roomCount && teachToInstallInventoryRoomButton == null; ++i)
                    {
                        roomData = roomsBtnsInventory[i].data;
                        if (roomData != null)
                        {
                            // Only for rooms that can be installed, because we don't have resources
                            if ( roomData.MeetsRequierements(currentShip) && !roomData.IsEmpty() )
                            {
                                // Only with the selected category, if it isn't ANY
                                if (roomData.category == teachToInstallInventoryCategory || !checkCategory)
                                {
                                    teachToInstallInventoryRoomButton = roomsBtnsInventory[i];
                                }
                            }
                        }
                    }
                }

                // The tutorial does not start highlighting when no button was found; only an error
                // is logged.
                if (teachToInstallInventoryRoomButton == null)
                {
                    string errorMsg = "Error starting TeachToInstall mode:";
                    if (teachToInstallRoomSku != null)
                    {
                        errorMsg += " no room with sku " + teachToInstallRoomSku + " in inventory.";
                    }
                    else
                    {
                        errorMsg += " No rooms of category " + teachToInstallInventoryCategory + " found in the inventory";
                    }
                    Debug.LogError(errorMsg);
                }
            }

            if (teachToInstallInventoryRoomButton != null)
            {
                // Edit Inventory
                int roomInventoryPos = RoomSkuToInventoryIndex( teachToInstallInventoryRoomButton.data.sku );
                roomInventory.SetPage( roomInventory.GetPageByInventoryIndex( roomInventoryPos ) );     // This allow us for fast setting (with page.AddRoom)
                DisableAllWidgets();
                // Disabling all widgets first and then re-enabling two leaves only the target
                // button and its slot usable.
                teachToInstallInventoryRoomButton.SetViewMode(RoomButton.EButtonViewMode.EDIT_NORMAL, false);

                // Edit Ship
                RoomButton roomButtonInSlot = GetRoomSlotToInstallIn(teachToInstallInventoryRoomButton.data.category);
                if (roomButtonInSlot != null)
                {
                    roomButtonInSlot.SetViewMode(RoomButton.EButtonViewMode.EDIT_NORMAL, false);
                }
            }
        }
    }

    private bool IsTutorialRunning()
    {
        // Both teach modes count as a running tutorial, including TeachAccept.
        return (mode != EMode.Normal);
    }

    private void ResetTeachToInstall()
    {
        // Clears the target so the next Prepare searches again and ShowFingerFromInventoryToSlot
        // stops the finger loop.
        teachToInstallInventoryCategory         = RoomData.ERoomCategory.NONE;
        teachToInstallRoomSku                   = null;
        teachToInstallInventoryRoomButton       = null;
    }

    /// <summary>
    /// Update the view to only highlight empty slots
    /// Position the finger to drag from inventory to the left
    /// Indicates the route that needs to be dragged
    /// </summary>
    public void TeachToInstallFirstRoomInCategory(RoomData.ERoomCategory _category)
    {
        // Clears any earlier target before the category is set and the mode is entered.
        ResetTeachToInstall();

        teachToInstallInventoryCategory = _category;

        SetMode(EMode.TeachInstallRoom);
    }

    public void TeachToInstallRoomBySku(string _roomSku)
    {
        ResetTeachToInstall();

        teachToInstallRoomSku = _roomSku;

        SetMode(EMode.TeachInstallRoom);
    }

    public void TeachToAccept()
    {
        SetMode(EMode.TeachAccept);
    }

    private int RoomSkuToInventoryIndex( string _roomSku )
    {
        // Linear scan for the first button with this sku. Example: skus [a, b, c] with b give 1; a
        // null or empty list or no match gives -1.
        int index = -1;

        List<RoomButton> roomsBtnsInventory = roomInventory.GetRoomButtons();

        if (roomsBtnsInventory != null)
        {
            int roomCount = roomsBtnsInventory.Count;
            if (roomCount > 0)
            {
                int i = 0;
                for (i = 0; i < roomCount && roomsBtnsInventory[i].data.sku != _roomSku; ++i);

                if (i < roomCount)
                {
                    index = i;
                }
            }
        }

        return index;
    }

    private void DisableAllWidgets()
    {
        // Locks tabs, scrolling, every room button, and the accept and flip buttons.
        roomInventory.SetTabsAreEnabled(false);
        roomInventory.SetViewMode(RoomButton.EButtonViewMode.EDIT_DISABLED);
        roomInventory.SetScrollIsEnabled(false);
        LoadedRoomsViewMode(RoomButton.EButtonViewMode.EDIT_DISABLED);
        if (acceptBtn != null)
            acceptBtn.GetComponent<VALLARAButton>().isEnabled = false;
        if (flipBtn != null)
            flipBtn.GetComponent<VALLARAButton>().isEnabled = false;
    }

    private void EnableAllWidgets()
    {
        // Unlocks tabs, scrolling and both buttons; room button view modes are not changed here.
        roomInventory.SetTabsAreEnabled(true);
        roomInventory.SetScrollIsEnabled(true);
        if (acceptBtn != null)
            acceptBtn.GetComponent<VALLARAButton>().isEnabled = true;
        if (flipBtn != null)
            flipBtn.GetComponent<VALLARAButton>().isEnabled = true;
    }

    private void HideArrow()
    {
        UISceneController ctrl = UISceneController.Instance;
        if (ctrl != null)
        {
            ctrl.HideTutorialArrow();
        }
    }
    /// <summary>
    /// A null button hides the arrow; otherwise the arrow goes to the button, using its arrowAnchor
    /// when it has a VALLARAButton.
    /// </summary>
    private void ShowArrowOnBtn(GameObject btn)
    {
        UISceneController ctrl = UISceneController.Instance;
        if (ctrl != null)
        {
            if (btn != null)
            {
                ctrl.ShowTutorialArrow( 0 );
                Transform extraTransform = null;
                VALLARAButton vallaraButton = btn.GetComponent<VALLARAButton>();
                if (vallaraButton != null)
                {
                    extraTransform = vallaraButton.arrowAnchor;
                }
                ctrl.SetTutorialArrowAtWorldPosition(btn.transform.position, extraTransform);
            }
            else
            {
                ctrl.HideTutorialArrow();
            }

        }
    }


    private void HideFinger()
    {
        UISceneController ctrl = UISceneController.Instance;
        if (ctrl != null)
        {
            ctrl.HideFinger();
        }
    }
    /// <summary>
    /// Starts the finger loop: when the move tween ends the finger fades over 0.5 s, resets, and
    /// moves again with no delay for as long as a tutorial target exists.
    /// </summary>
    private void ShowFingerAtTransform(Transform _from, Transform _to, float _delay)
    {
        UISceneController ctrl = UISceneController.Instance;
        if (ctrl != null)
        {
            ctrl.ShowFinger();
            ctrl.SetFingerAtTransform(_from, _to, _delay);

            TweenTransform fingerTT = ctrl.GetFingerTweenTransform();
            if (fingerTT != null)
            {
                // Registered one-shot, so each run adds exactly one finish callback.
                EventDelegate.Add(fingerTT.onFinished, OnFingerMoveDone, true);
            }
        }
    }

    private void OnFingerMoveDone()
    {
        UISceneController ctrl = UISceneController.Instance;
        if (ctrl != null)
        {
            ctrl.StartFingerFade(OnFingerFadeDone, 0.5f);
        }
    }

    private void OnFingerFadeDone()
    {
        ResetFingerFade();
        ShowFingerFromInventoryToSlot(0f);
    }

    private void ResetFingerFade()
    {
        UISceneController ctrl = UISceneController.Instance;
        if (ctrl != null)
        {
            ctrl.ResetFingerFade();
        }
    }


    private void ShowFingerAtWorldPositions(Vector3 _from, Vector3 _to)
    {
        UISceneController ctrl = UISceneController.Instance;
        if (ctrl != null)
        {
            ctrl.ShowFinger();
            // Ping-pong style moves the finger back and forth between the two points.
            ctrl.SetFingerAtWorldPositions(_from, _to, UITweener.Style.PingPong, 0);
        }
    }

    private void ShowFingerFromCurrentPositionToWorldPosition(Vector3 _to, float _duration)
    {
        UISceneController ctrl = UISceneController.Instance;
        if (ctrl != null)
        {
            // Moves the finger from wherever it is now to the target over the given time.
            ctrl.SetFingerFromCurrentPositionToWorldPosition(_to, _duration);
        }
    }
    
    private void ShowFingerFromInventoryToSlot(float _delay)
    {
        // Needs both a target inventory button and a destination slot; otherwise no finger is
        // shown.
        if (roomInventory != null && teachToInstallInventoryRoomButton != null)
        {
            RoomButton roomButtonInSlot = GetRoomSlotToInstallIn(teachToInstallInventoryRoomButton.data.category);
            if (roomButtonInSlot != null)
            {
                ShowFingerAtTransform(teachToInstallInventoryRoomButton.transform, roomButtonInSlot.transform, _delay);
            }
        }
    }
    #endregion

    /// <summary>
    /// CHEAT. Replaces a room in the ship
    /// </summary>
    /// <param name="roomIndex"></param>
    /// <param name="newRoomSku"></param>
    public void ReplaceRoomInCurrentShip(int roomIndex, string newRoomSku)
    {
        // room shown in ship -> remove
        RoomData prevRoom = currentShip.rooms[roomIndex];

        // find its EditShipSlot (containing the RoomButton)
        EditShipSlot editShipSlot = null;
        // Finds the slot SetShip gave this room index; if several match, the last one wins.
        for(int i=0; i < editShipSlots.Count; i++)
        {
            if (editShipSlots[i].roomIndex == roomIndex)
            {
                editShipSlot = editShipSlots[i];
            }
        }

        // The old room leaves the 3D view before the new one is assembled at the same slot and
        // index.
        currentShipView.Disassemble(prevRoom);

        RoomData newRoom = RoomData.CreateRoomData(newRoomSku);

        // update button
        editShipSlot.asignedButton.SetRoomData(newRoom);
        // Reapplies the button's current view mode with the second flag set, after its data
        // changed.
        editShipSlot.asignedButton.SetViewMode(editShipSlot.asignedButton.currentViewMode, true);

        // add to view
        currentShipView.Assemble(newRoom, editShipSlot.slotIndex, roomIndex);
    }


	// ---- Room Button ShortCut Begin -----

	public void RoomButtonShortCut_Clean()
	{
		// Hides both shortcut anchors and the blur and shows the info button again; it can be
		// called with no overlay open.
		if (roomButtonShowingShortCuts != null)
		{
			roomButtonShowingShortCuts.shortcutUpAnchorGO.SetActive(false);
			roomButtonShowingShortCuts.shortcutDownAnchorGO.SetActive(false);
			roomButtonShowingShortCuts.blur.gameObject.SetActive(false);
			roomButtonShowingShortCuts.infoButton.gameObject.SetActive(true);
		}

		roomButtonShowingShortCuts = null;
		roomButtonShortCutState = 0;
	}

	private void RoomButtonShortCut_ShowShortCuts(RoomButton roomButton, bool roomInShip)
	{
		// Any other open overlay is closed first, so at most one button shows shortcuts.
		RoomButtonShortCut_Clean();

		roomButtonShowingShortCutsIsFromShip = roomInShip;

		roomButtonShowingShortCuts = roomButton;

		// The upgrade shortcut is enabled only when a next upgrade sku exists for this room.
		bool nextUpgradeRoomExists = !string.IsNullOrEmpty(PopInfoRoom.FindNextRoomSkuUpgrade(roomButton.data.sku));
		Color roomRarityColor = roomButton.normalColor;
		RoomData.ERarity rarity = RoomData.GetRarityFromString(roomButton.data.definition.Get("rarity"));
		// RARE and EPIC take their own colors; any other rarity keeps the normal color.
		switch (rarity)
		{
		case RoomData.ERarity.RARE:
			roomRarityColor = roomButton.rareColor;
			break;
		case RoomData.ERarity.EPIC:
			roomRarityColor = roomButton.epicColor;
			break;
		}

		// Ship rooms use the upper anchor and inventory rooms the lower one.
		if (roomInShip == true)
		{
			roomButton.shortcutUpAnchorGO.SetActive(true);
			roomButtonShowingShortCuts.shortcutUpUpgradeVALLARAButton.isEnabled = nextUpgradeRoomExists;
			roomButtonShowingShortCuts.shortcutUpLinesSprite.color = roomRarityColor;
		}
		else
		{
			roomButton.shortcutDownAnchorGO.SetActive(true);
			roomButtonShowingShortCuts.shortcutDownUpgradeVALLARAButton.isEnabled = nextUpgradeRoomExists;
			roomButtonShowingShortCuts.shortcutDownLinesSprite.color = roomRarityColor;
		}

		roomButtonShowingShortCuts.blur.gameObject.SetActive(true);
		roomButtonShowingShortCuts.blur.depth = 100;
		roomButtonShowingShortCuts.blur.color = roomRarityColor;
		roomButtonShortCutState = 0;
		roomButtonShortCutTimer = 0f;

		// Both anchors' buttons are hidden and the lines collapsed to zero width so
		// RoomButtonShortCut_Update can animate them in; the upper anchor has two buttons here,
		// the lower three.
		roomButtonShowingShortCuts.shortcutUpAnchorGO.transform.GetChild(0).gameObject.SetActive(false);
		roomButtonShowingShortCuts.shortcutUpAnchorGO.transform.GetChild(1).gameObject.SetActive(false);
		roomButtonShowingShortCuts.shortcutDownAnchorGO.transform.GetChild(0).gameObject.SetActive(false);
		roomButtonShowingShortCuts.shortcutDownAnchorGO.transform.GetChild(1).gameObject.SetActive(false);
		roomButtonShowingShortCuts.shortcutDownAnchorGO.transform.GetChild(2).gameObject.SetActive(false);
		roomButtonShowingShortCuts.shortcutUpLinesSprite.transform.localScale = new Vector3(0f, 1f);
		roomButtonShowingShortCuts.shortcutDownLinesSprite.transform.localScale = new Vector3(0f, 1f);

		roomButtonShowingShortCuts.infoButton.gameObject.SetActive(false);
	}

	private void RoomButtonShortCut_Update()
	{
		if (roomButtonShowingShortCuts == null)
		{
			return;
		}

		// State 0 widens the lines over 0.1 s, state 1 scales the buttons over 0.075 s, and later
		// states match no case, so the overlay then stays still.
		roomButtonShortCutTimer += Time.deltaTime;

		switch (roomButtonShortCutState)
		{
		case 0:		// Open LINES

			float openLinesTime = 0.1f;
			// Example: at 0.05 s the lines are at half width; Mathf.Min keeps the scale at 1 once
			// the timer passes 0.1 s.
			float transformFactor = Mathf.Min(1f, roomButtonShortCutTimer / openLinesTime);
			roomButtonShowingShortCuts.shortcutUpLinesSprite.transform.localScale = new Vector3(transformFactor, 1f);
			roomButtonShowingShortCuts.shortcutDownLinesSprite.transform.localScale = new Vector3(transformFactor, 1f);

			// The buttons are set to zero scale before being activated, so they appear only
			// through the pop-in.
			if (roomButtonShortCutTimer > openLinesTime)
			{
				// DO FOR BUTTONS
				roomButtonShowingShortCuts.shortcutUpAnchorGO.transform.GetChild(0).localScale = new Vector3(0f, 0f);
				roomButtonShowingShortCuts.shortcutDownAnchorGO.transform.GetChild(0).localScale = new Vector3(0f, 0f);
				roomButtonShowingShortCuts.shortcutUpAnchorGO.transform.GetChild(1).localScale = new Vector3(0f, 0f);
				roomButtonShowingShortCuts.shortcutDownAnchorGO.transform.GetChild(1).localScale = new Vector3(0f, 0f);
				roomButtonShowingShortCuts.shortcutDownAnchorGO.transform.GetChild(2).localScale = new Vector3(0f, 0f);
				roomButtonShowingShortCuts.shortcutUpAnchorGO.transform.GetChild(0).gameObject.SetActive(true);
				roomButtonShowingShortCuts.shortcutDownAnchorGO.transform.GetChild(0).gameObject.SetActive(true);
				roomButtonShowingShortCuts.shortcutUpAnchorGO.transform.GetChild(1).gameObject.SetActive(true);
				roomButtonShowingShortCuts.shortcutDownAnchorGO.transform.GetChild(1).gameObject.SetActive(true);
				roomButtonShowingShortCuts.shortcutDownAnchorGO.transform.GetChild(2).gameObject.SetActive(true);

				roomButtonShortCutTimer = 0f;
				roomButtonShortCutState++;
			}

			break;

		case 1:		// Open RECYCLE, UPGRADE, INFO buttons

            float openButtonsTime = 0.075f;
            // Example: at 0.03 s the buttons are at 0.4 of full size.
            float popOfInScaleFactor = Mathf.Min(1f, roomButtonShortCutTimer / openButtonsTime);
			roomButtonShowingShortCuts.shortcutUpAnchorGO.transform.GetChild(0).localScale = new Vector3(popOfInScaleFactor, popOfInScaleFactor);
			roomButtonShowingShortCuts.shortcutDownAnchorGO.transform.GetChild(0).localScale = new Vector3(popOfInScaleFactor, popOfInScaleFactor);
			roomButtonShowingShortCuts.shortcutUpAnchorGO.transform.GetChild(1).localScale = new Vector3(popOfInScaleFactor, popOfInScaleFactor);
			roomButtonShowingShortCuts.shortcutDownAnchorGO.transform.GetChild(1).localScale = new Vector3(popOfInScaleFactor, popOfInScaleFactor);
			roomButtonShowingShortCuts.shortcutDownAnchorGO.transform.GetChild(2).localScale = new Vector3(popOfInScaleFactor, popOfInScaleFactor);

			if (roomButtonShortCutTimer > openButtonsTime)
			{
				// open recycle done
				roomButtonShortCutTimer = 0f;
				roomButtonShortCutState++;
			}

			break;
		}
	}

	public void OnRoomShortCutInfo(RoomButton roomButton)
	{
        Debug.Log("INFO");
		// Closing the overlay first leaves the info popup as the only open layer.
		RoomButtonShortCut_Clean ();
		OpenRoomInfoOrUpgradeRoom (roomButton, false);
	}

	public void OnRoomShortCutUpgrade(RoomButton roomButton)
	{
        Debug.Log("UPGRADE");
		RoomButtonShortCut_Clean ();
		OpenRoomInfoOrUpgradeRoom (roomButton, true);
	}

	private void OpenRoomInfoOrUpgradeRoom(RoomButton roomButton, bool goToUpgrade)
	{
		// Reads the origin recorded when the overlay was shown; ship rooms pass quantity 1 and
		// this screen, inventory rooms pass the owned amount and no screen.
		if (roomButtonShowingShortCutsIsFromShip == true)
		{
			CreatePopInfoRoom(roomButton.data,
                1,
				roomButton.gameObject,
				HangarSellRoom.EOrigin.CurrentShip, this, goToUpgrade);
		}
		else
		{
            int q = (int)InstanceManager.MyUserData.inventoryData.GetAmount(InventoryData.EItemType.ROOM, roomButton.data.sku);
			CreatePopInfoRoom (roomButton.data,
                q,
				roomButton.gameObject,
				HangarSellRoom.EOrigin.Inventory, null, goToUpgrade);
		}
	}

	public void OnRoomShortCutRecycle(RoomButton roomButton)
	{
        Debug.Log("RECYCLE");
		// Reads the room from the open overlay before Clean clears it.
		roomButtonShotCutsSelected = roomButtonShowingShortCuts.data;
		RoomData roomData = roomButtonShotCutsSelected;
		RoomButtonShortCut_Clean ();
		// An owned count of exactly 1 gets the last-room warning; otherwise rare and epic
		// definitions get a rarity warning, and other rooms a generic one. Yes always runs
		// DoUnboltRoom and No runs the empty handler.
		if (InstanceManager.MyUserData.inventoryData.GetAmount(InventoryData.EItemType.ROOM, roomData.sku) == 1)
		{
			// show last room confirm popup

			string roomName = Localization.Get (roomData.definition.Get ("tidName"));
			string title = Localization.Get ("TID_HANGAR_UNBOLT");
			string desc = Localization.ReplaceParameters ("TID_POPUP_WARNING_UNBOLT_LAST_ROOM_DESC", new string[]{ roomName });
			string yes = Localization.Get ("TID_EDIT_SHIP_CONFIRM");
			string no = Localization.Get ("TID_EDIT_SHIP_CANCEL");

            InstanceManager.PopupFactory.ShowConfirmationPopupShort(title, desc, yes, no,
				new PopupMessage.ResponseYes (DoUnboltRoom),
				new PopupMessage.ResponseNo (CloseConfirmPopup));
		}
		else
		{
			DefinitionNode roomDefinition = DefinitionsManager.Instance.GetDefinitionFromCategory ("rooms", roomData.sku);
			string rarity = roomDefinition.Get ("rarity");
			if (rarity == "rare" || rarity == "epic")
			{
				// show rare or epic confirm popup
				string rarityTid = (rarity == "rare" ? "TID_UI_ROOM_RARE_SHORT" : "TID_UI_ROOM_EPIC_SHORT");
				string title = Localization.ReplaceParameters ("TID_POPUP_WARNING_UNBOLT_RARE_ROOM_NAME", new string[]{ Localization.Get (rarityTid) });
				string desc = Localization.ReplaceParameters ("TID_POPUP_WARNING_UNBOLT_RARE_ROOM_DESC", new string[]{ Localization.Get (rarityTid) });
				string yes = Localization.Get ("TID_EDIT_SHIP_CONFIRM");
				string no = Localization.Get ("TID_EDIT_SHIP_CANCEL");

                InstanceManager.PopupFactory.ShowConfirmationPopupShort(title, desc, yes, no,
                    new PopupMessage.ResponseYes(DoUnboltRoom),
                    new PopupMessage.ResponseNo(CloseConfirmPopup));
			}
			else
			{
				// show normal confirm popup
				string title = Localization.Get ("TID_HANGAR_UNBOLT");
				string desc = Localization.Get ("TID_POPUP_WARNING_UNBOLT_CONFIRMATION");
				string yes = Localization.Get ("TID_EDIT_SHIP_CONFIRM");
				string no = Localization.Get ("TID_EDIT_SHIP_CANCEL");

                InstanceManager.PopupFactory.ShowConfirmationPopupShort(title, desc, yes, no,
                    new PopupMessage.ResponseYes(DoUnboltRoom),
                    new PopupMessage.ResponseNo(CloseConfirmPopup));
			}
		}
	}

	private void CloseConfirmPopup()
	{
		// do nothing
	}

	private void DoUnboltRoom()
	{
		// Works on the room saved when recycle was pressed.
		RoomData roomData = roomButtonShotCutsSelected;

		// perform the whole unbolting process
		InstanceManager.RequestNetwork.SaveEditShip(InstanceManager.MyUserData.currentShip);

		DefinitionNode roomDefinition = DefinitionsManager.Instance.GetDefinitionFromCategory ("rooms", roomData.sku);
		// Each reward defaults to 0 when the definition lacks it.
		int unboltR1 = roomDefinition.GetAsInt ("unboltR1", 0);
		int unboltR2 = roomDefinition.GetAsInt ("unboltR2", 0);
		int unboltR3 = roomDefinition.GetAsInt ("unboltR3", 0);

		// One transaction carries all three resources: R1 as the base, with R2 and R3 joined as
		// raw parts.
		Transaction t = Transaction.GetR1CurrencyTransaction (unboltR1);
		string rawTransaction = Transaction.GetR2CurrencyRawTransaction (unboltR2);
		t.JoinRaw (rawTransaction);
		rawTransaction = Transaction.GetR3CurrencyRawTransaction (unboltR3);
		t.JoinRaw (rawTransaction);

        InstanceManager.RequestNetwork.RoomSystemUnbolt(roomData.sku, t);

		// Local totals and the inventory count change right after the request is sent.
		InstanceManager.MyUserData.R1 += unboltR1;
		InstanceManager.MyUserData.R2 += unboltR2;
		InstanceManager.MyUserData.R3 += unboltR3;
        InstanceManager.MyUserData.inventoryData.AddAmount(InventoryData.EItemType.ROOM, roomData.sku, -1);
        EventManager.Instance.DispatchEvent(EventManager.EventName.HangarRefreshRoomsInventory);

        InstanceManager.MetricsManager.PlayerGainOrLostItem(roomData.sku, MetricsManager.EItemAction.unbolt);

        // Metrics record only resources actually gained.
        if (unboltR1 > 0)
        {
            InstanceManager.MetricsManager.PlayerGainResources(MetricsManager.EResource.R1, unboltR1, MetricsManager.EGainCurrency.unbolt);
        }
        if (unboltR2 > 0)
        {
            InstanceManager.MetricsManager.PlayerGainResources(MetricsManager.EResource.R2, unboltR2, MetricsManager.EGainCurrency.unbolt);
        }
        if (unboltR3 > 0)
        {
            InstanceManager.MetricsManager.PlayerGainResources(MetricsManager.EResource.R3, unboltR3, MetricsManager.EGainCurrency.unbolt);
        }

        PopupMessage pm = InstanceManager.PopupFactory.GetPopupUnboltDone();
        pm.SetCloseButtonIsLocked(true);
        // The three labels are taken in child order and filled with R1, R2 and R3 in turn.
        UILabel[] labels = pm.resourcesAnchorGO.GetComponentsInChildren<UILabel>();
        labels[0].SetText("+" + unboltR1, true);
        labels[1].SetText("+" + unboltR2, true);
        labels[2].SetText("+" + unboltR3, true);
        // Each field is centered first and then the anchor's DistributeArea spaces them.
        this.RepositionUnboltFields(pm.resourcesAnchorGO.transform.GetChild(0).gameObject);
        this.RepositionUnboltFields(pm.resourcesAnchorGO.transform.GetChild(1).gameObject);
        this.RepositionUnboltFields(pm.resourcesAnchorGO.transform.GetChild(2).gameObject);
        DistributeArea da = pm.resourcesAnchorGO.GetComponent<DistributeArea>();
        da.Distribute();
        pm.title.Tid = "TID_POPUP_UNBOLT_OUTCOME_NAME";
        pm.text.Tid = "TID_POPUP_UNBOLT_OUTCOME_DESC";
        pm.yesButton.GetComponentInChildren<UILabel>().Tid = "TID_POPUP_UNBOLT_OUTCOME_BUTTON";
        InstanceManager.PopupManager.EnqueuePopup(pm);
	}

    private void RepositionUnboltFields(GameObject parent)
    {
        // Centers an icon and amount pair on the parent's origin, treating each widget's position
        // as its center. Example: icon 40 wide, amount 60: icon x = (-100 + 40) / 2 = -30, amount
        // x = -30 + 50 = 20, so the pair spans -50 to 50.
        Vector3 pos = Vector3.zero;
        Transform trans = parent.transform.Find("Icon");
        UISprite icon = trans.GetComponentInChildren<UISprite>();
        trans = parent.transform.Find("Amount");
        UILabel amount = trans.GetComponentInChildren<UILabel>();
        float totalWidth = icon.width + amount.width;
        pos.x = (-totalWidth + icon.width) / 2f;
        icon.transform.localPosition = pos;
        pos.x += (icon.width + amount.width) / 2f;
        amount.transform.localPosition = pos;
    }

	// ---- Room Button ShortCut End -----

}
