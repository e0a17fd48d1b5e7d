/*
 * Drives the player's room buttons in battle. SetShip builds one button per non-empty room of the
 * local player's ship, plus a special-room button. A tap on a button selects its room as
 * savedRoom. Rooms that need a target then take one from taps or drags on ships, rooms or drones.
 * Update fires the saved command through CurrentSceneManager once the room is ready, waiting at
 * least one second between attempts. It drops targets and selections that are destroyed or
 * stunned. Every change to the saved room or target is broadcast as a BattleSavedCommand.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

// handles room button selection and targeting in the battle scene
public class ShipControl : MonoBehaviour, EventListener
{
    private ShipController myShip = null;
    public GameObject roomButtonPrefab;
    /// <summary>
    /// Loaded from Resources in Awake and instantiated once per SetShip under the SpecialButtonRoot
    /// child.
    /// </summary>
    private GameObject specialRoomButtonPrefab;
	
	/// <summary>
	/// One event instance is reused for every dispatch, so listeners receive the same object with
	/// its room field overwritten.
	/// </summary>
	private RoomButtonSelected roomButtonSelectedEvent = new RoomButtonSelected();
    // We keep several instances, so we can handle the presses on screen
    private List<RoomButton> buttons = new List<RoomButton>();
    
    /// <summary>
    /// selectedRoom drives the button highlight and target validation. savedRoom is the room whose
    /// command Update will execute. Both are set together in OnRoomButton, but a forced DeselectUI
    /// clears only selectedRoom.
    /// </summary>
    private RoomView selectedRoom = null;
    private RoomButton selectedButton = null;
    private bool needsTarget = false;
    /// <summary>
    /// The button currently held down. A drag from it selects it if it is not already selected.
    /// </summary>
    private RoomButton futureRoomButton = null;

    private ShipCamera camScript = null;
    /// <summary>
    /// Set to -1 in Awake and replaced with the ship owner's id in SetShip. Buttons are only built
    /// when this equals the local user's id.
    /// </summary>
    private long owner = 0;

    /// <summary>
    /// Static, so the value is shared by every ShipControl instance.
    /// </summary>
    public static GameObject savedTarget = null;
    private RoomModel.ETargetType savedTargetType = RoomModel.ETargetType.UNDEFINED;
    public RoomView savedRoom = null;
    private BattleSavedCommand savedCommandEvent = new BattleSavedCommand();
    
    /// <summary>
    /// Counts down each frame. Issuing a command sets it to 1.0, which spaces repeated firing by at
    /// least a second. Every new tap resets it to 0 so that a fresh choice acts at once.
    /// </summary>
    private float minDelay = 0.0f;

    // Tutorial arrow
    private bool showingArrow = false;

    private Vector3 startAimingPosition = Vector3.zero;
    public ComposedLine aimingLine = null;
    private bool debug = false;

    /// <summary>
    /// True only while a button that needs a target is being dragged. Update holds activation until
    /// the finger lifts.
    /// </summary>
    private bool dragging = false;
    private RoomButtonSpecial specialroom = null;

    private SSString battleFeedbackText;

    void Awake()
    {
        owner = -1;
        string prefab_fullPath = "Prefabs/UI/Battle/RoomButtonSpecial_2";
        specialRoomButtonPrefab = Resources.Load(prefab_fullPath) as GameObject;
    }
	
	void Start () 
    {
        EventManager.Instance.AddEventListener(EventManager.EventName.SlotSelected, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.EndFight, this);

        // The camera receives whatever owner holds when Start runs.
        camScript = Camera.main.GetComponent<ShipCamera>();
        if(camScript != null)
        {
            camScript.owner = owner;
        }
        roomButtonSelectedEvent.room = null;
	}

    void Update() 
    {
        // With keyboard input enabled, T sets the HP of the first room with HP left, from index 1
        // up, to zero.
        if(Input.GetKeyDown(KeyCode.T) && InstanceManager.Config.UseKeyboard())
        {

            for (int i = 1; i < myShip.model.rooms.Count; i++)
            {
                if (myShip.model.rooms[i].currentHP > 0)
                {
                    myShip.model.rooms[i].currentHP = 0;
                    break;
                }
            }
        }
		
		
        minDelay -= Time.deltaTime;
        // A command waits for a saved room that is not already active, for the delay to expire,
        // and for no aiming drag in progress.
        if(savedRoom != null && minDelay <= 0.0f && !savedRoom.IsActive() && !dragging)
        {

            if (selectedButton != null)
            {
                // The button shows ready only when the room needs no target or a target is already
                // chosen.
                selectedButton.readyToBeActivated = !needsTarget || savedTarget != null;
            }

            if(myShip.IsRoomReady(savedRoom))
            {
                minDelay = 1.0f;
                // Rooms without a target activate immediately, and the whole selection is then
                // cleared.
                if(!needsTarget)
                {
                    if(debug)
                        Debug.Log("[ShipControl] Room pre-activated. sku: " + ((savedRoom != null)? savedRoom.model.roomData.itemSku : "null") );
                    InstanceManager.CurrentSceneManager.AuthActivateRoom(savedRoom);
                    savedRoom.Preactivation();
                    DeselectUI(true);
                    RemoveSavedButton();
                }
                else
                {
                    if(savedTarget != null)
                    {
                        if(debug)
                            Debug.Log("[ShipControl] targetRoom selected. type: " + savedTargetType.ToString() );

                        bool targetSelected = false;
                        // The saved target type picks the component looked up on savedTarget and
                        // the AuthActivateRoomOn overload used. UNDEFINED leaves targetSelected
                        // false, and nothing is sent.
                        switch(savedTargetType)
                        {
                            case RoomModel.ETargetType.DRONE:
                            {
                                DroneView dr = savedTarget.GetComponent<DroneView>();
                                savedRoom.PreactivationOn(savedTarget);
                                if(debug)
                                    Debug.Log("[ShipControl] Click on DRONE");
                                InstanceManager.CurrentSceneManager.AuthActivateRoomOn(savedRoom,dr);
                                targetSelected = true;
                                break;
                            }
                            case RoomModel.ETargetType.ROOM:
                            {
                                RoomView rv = savedTarget.GetComponent<RoomView>();
                                savedRoom.PreactivationOn(savedTarget);
                                if(debug)
                                    Debug.Log("[ShipControl] Click on ROOM");
                                InstanceManager.CurrentSceneManager.AuthActivateRoomOn(savedRoom,rv);
                                targetSelected = true;
                                break;
                            }
                            case RoomModel.ETargetType.SHIP:
                            {
                                ShipView sv = savedTarget.GetComponent<ShipView>();
                                savedRoom.PreactivationOn(savedTarget);
                                if(debug)
                                    Debug.Log("[ShipControl] Click on SHIP");
                                InstanceManager.CurrentSceneManager.AuthActivateRoomOn(savedRoom,sv);
                                targetSelected = true;
                                break;
                                
                            }
						}
						if(targetSelected && savedRoom != null)
						{
							if (savedRoom.model.roomData.type != RoomData.ERoomType.WEAPON)
							{
								// Not weapon? Clear immediately the selection
								DeselectUI(true);
	                        	RemoveSavedButton();
							}
							else
							{
	                            // A weapon keeps its selection. Without autofire only the target
	                            // is cleared, so the next shot needs a new tap. With autofire the
	                            // target stays, and the weapon fires again on the next ready cycle
	                            // after minDelay.
	                            if (!InstanceManager.SettingsManager.IsAutofireEnabled())
	                            {
	                                // keep target selection for weapon, but also reset savedTarget to enable a new click
	                                savedTarget = null;
	                                DispatchSavedTargetEvent();
	                            }
							}
						}
                    }
                }
            }

        }

        if (savedRoom != null)
        {
            if (savedTarget != null)
            {
                RoomData info = selectedRoom.model.roomData;
                // Target checks are skipped for repair rooms, so they keep targets at zero HP.
                if (info.support == null || info.support.repair <= 0)
                {
                    switch(savedTargetType)
                    {
                        case RoomModel.ETargetType.DRONE:
                        {
                            if (savedTarget.GetComponent<DroneView>().model.currentHP <= 0)
                                savedTarget = null;

                            break;
                        }
                        case RoomModel.ETargetType.ROOM:
                        {
                            // Room targets at zero HP are dropped only when the saved room is a
                            // weapon.
                            if (savedTarget.GetComponent<RoomView>().model.currentHP <= 0 && savedRoom.model.roomData.type == RoomData.ERoomType.WEAPON)
                                savedTarget = null;

                            break;
                        }
                        case RoomModel.ETargetType.SHIP:
                        {
                            if (savedTarget.GetComponent<ShipView>().model.currentHP <= 0)
                                savedTarget = null;

                            break;
                        }
                    }
                    // No longer a valid targetroom, so removing
                    if (savedTarget == null)
                    {
                        DispatchSavedTargetEvent();
                    }
                }
            }
            // Losing all HP or being stunned cancels the player's own selected command.
            if (savedRoom.model.currentHP <= 0 || savedRoom.model.IsStunned())
            {
                DeselectUI(true);
                RemoveSavedButton();
            }


        }

        // With keyboard input enabled, A plays a sample battle feedback line.
        if(Input.GetKeyDown(KeyCode.A) && InstanceManager.Config.UseKeyboard())
        {
            PlayBattleFeedback("TID_NPC_BATTLE_UI_NO_DAMAGED_SYSTEMS");
        }
    }

    void OnDestroy()
    {
        // The pooled feedback string is handed back before references are cleared.
        ClearBattleFeedback();

        if (EventManager.Instance != null)
        {
            EventManager.Instance.RemoveEventListeners(this);
        }
        myShip = null;

        roomButtonPrefab = null;
        specialRoomButtonPrefab = null;

        specialroom = null;
        selectedRoom = null;
        selectedButton = null;
        futureRoomButton = null;
        camScript = null;

        roomButtonSelectedEvent = null;
        buttons = null;

        savedRoom = null;
        savedTarget = null;

        savedCommandEvent = null;

        aimingLine = null;
    }

    /// <summary>
    /// The end of a fight hides a pending tutorial arrow and cancels any selection or saved
    /// command, whatever the reason or winner.
    /// </summary>
    private void onEndGameEvent(int reason, long winner)
    {
        if (showingArrow)
        {
            showingArrow = false;
            // Tutorial: hide arrow
            UISceneController sc = UISceneController.Instance;
            if (sc != null)
            {
                sc.HideTutorialArrow();
            }
        }
        DeselectUI(true);
        RemoveSavedButton();
    }

    public void SetShip(GameObject ship)
    {
        myShip = ship.GetComponent<ShipController> ();
        ShipView sv = ship.GetComponent<ShipView>();
        owner = sv.model.owner;

        // Only the local player's ship gets buttons and an aiming line. For other owners only
        // myShip and owner are set.
        if(owner == InstanceManager.RequestNetwork.i_uid)
        {
            ExternalViewUI cb = GameObject.FindObjectOfType<ExternalViewUI>();
            aimingLine = cb.aimingObject.GetComponent<ComposedLine> ();
            if (aimingLine != null)
            {
                aimingLine.gameObject.SetActive(false);
            }

            Transform pos = cb.controlRoot.transform.FindChild("ButtonsRoot");

            Transform posSpecial = cb.controlRoot.transform.FindChild("SpecialButtonRoot");
            // The special button is always created and is hidden below if the ship has no special
            // room.
            GameObject b3 = NGUITools.AddChild(posSpecial.gameObject,specialRoomButtonPrefab);
            RoomButtonSpecial room_3 = b3.GetComponent<RoomButtonSpecial>();
            specialroom = room_3;
            
            int qty = myShip.view.slots.Count;
            bool foundSpecial = false;
            int roomIdx = 0;
            for (int i = 0; i < qty; i++)
            {
                SlotView slot = myShip.view.slots[i];
                if(slot.roomView!=null  && slot.roomView.model.roomData.type!=RoomData.ERoomType.EMPTY)
                {
                    if (!slot.roomView.model.IsSpecial())
                    {
                        // roomIdx counts only regular non-empty rooms, so buttons fill Pos_0,
                        // Pos_1, … in slot order with no gaps. The "0." format gives the plain
                        // integer.
                        Transform place = pos.FindChild("Pos_" + roomIdx.ToString("0."));
                        GameObject b = NGUITools.AddChild(place.gameObject,roomButtonPrefab);

                        b.transform.parent = place;
                        b.transform.localPosition = Vector3.zero;

                        // Click, press and drag on each regular button are routed to OnRoomButton,
                        // OnRoomButtonPress and OnRoomButtonDrag.
                        UIEventListener.Get(b).onClick += OnRoomButton;
                        UIEventListener.Get(b).onPress += OnRoomButtonPress;
                        UIEventListener.Get(b).onDrag += OnRoomButtonDrag;


                        RoomButton room = b.GetComponent<RoomButton>();
                        room.SetInfo(myShip.model, slot.roomView.model);
                        room.SetMode(RoomButton.EButtonMode.BATTLE);

                        buttons.Add(room);

                        roomIdx++;
                    }
                    else
                    {
                        foundSpecial = true;
                        room_3.SetInfo(myShip.model,slot.roomView.model);
                        room_3.SetMode(RoomButtonSpecial.EButtonMode.BATTLE);
                        UIEventListener.Get(room_3.gameObject).onClick += OnRoomButtonSpecial;
                    }
                }
            }
            if (!foundSpecial)
            {
                room_3.gameObject.SetActive(false);
            } else {
                room_3.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Disabling puts the button into EDIT mode, which IsSpecialRoomEnabled reads as disabled.
    /// </summary>
    public void EnableSpecialRoom(bool _value)
    {
        if (specialroom != null)
        {
            if (_value)
            {
                specialroom.SetMode(RoomButtonSpecial.EButtonMode.BATTLE);
                specialroom.SetViewMode(RoomButtonSpecial.EButtonViewMode.READY,false);
            } else  {
                // disabled
                specialroom.SetMode(RoomButtonSpecial.EButtonMode.EDIT);
                specialroom.SetViewMode(RoomButtonSpecial.EButtonViewMode.SPECIAL_DISABLED,false);
            }
        }
    }

    public RoomButtonSpecial SpecialRoom
    {
        get{return specialroom;}
    }

    public bool IsSpecialRoomEnabled()
    {
        return (specialroom!=null) && (specialroom.currentMode == RoomButtonSpecial.EButtonMode.BATTLE);
    }

    public void ShowArrowOnSpecialRoom()
    {
        RoomButtonSpecial btn = specialroom;

        // The arrow is only shown when the special button holds a special room. showingArrow lets
        // activation or the end of the fight hide it again.
        if (btn.room.IsSpecial())
        {
            // Start showing
            showingArrow = true;

            // Tutorial: show arrow
            UISceneController.Instance.ShowTutorialArrow();
            Transform arrowTr = btn.arrowAnchor;
            // Uses the button's own transform when it has no arrowAnchor.
            if (arrowTr == null)
            {
                arrowTr = btn.transform;
            }
            UISceneController.Instance.SetTutorialArrowAtWorldPosition(btn.transform.position,arrowTr,true);
        }
    }

    // EVENTS
    public void OnDragOverShip(GameObject go)
    {
        // Dragging over a ship counts as a tap, so releasing an aiming drag over a target selects
        // it.
        OnTapShip(go);
    }

    public void OnTapShip(GameObject go)
    {
        if(debug)
            Debug.Log("[ShipControl] OnTapShip()");
        
        // Taps only matter while the selected room is waiting for a target.
        if (needsTarget)
        {
            ContextHUD repHUD = go.GetComponent<ContextHUD>();
            
            if(repHUD!=null && selectedRoom.IsValidTarget(repHUD.ship.owner,RoomModel.ETargetType.SHIP))
            {
                savedTarget = repHUD.shipView.gameObject;
                savedTargetType = RoomModel.ETargetType.SHIP;
                // The delay is zeroed so Update can fire on the next ready frame, and the
                // non-forced DeselectUI keeps the room selected.
                minDelay = 0.0f;
                DeselectUI();
                DispatchSavedTargetEvent();
            }
        }
    }

    public void OnDragOverRoom(GameObject go)
    {
        OnTapRoom(go);
    }

    public void OnDragOutRoom(GameObject go)
    {
        ContextHUD repHUD = go.GetComponent<ContextHUD>();
        // Only clears the target when the object dragged out of is the one currently saved.
        if (repHUD != null && repHUD.room.gameObject == savedTarget)
        {
            savedTarget = null;
            DispatchSavedTargetEvent();
        }
    }

    public void OnTapRoom(GameObject go)
    {
        if(debug)
            Debug.Log("[ShipControl] OnTapRoom()");
        
        if (needsTarget)
        {
            ContextHUD repHUD = go.GetComponent<ContextHUD>();

            if(repHUD!=null && selectedRoom.IsValidTarget(repHUD.room.model.owner,RoomModel.ETargetType.ROOM))
            {
                savedTarget = repHUD.room.gameObject;
                savedTargetType = RoomModel.ETargetType.ROOM;
                minDelay = 0.0f;
                DeselectUI();
                DispatchSavedTargetEvent();
            }
        }
    }

    public void OnDragOverDrone(GameObject go)
    {
        OnTapDrone(go);
    }

    public void OnDragOutDrone(GameObject go)
    {
        ContextHUD repHUD = go.GetComponent<ContextHUD>();
        if (repHUD != null && repHUD.drone.gameObject == savedTarget)
        {
            savedTarget = null;
            DispatchSavedTargetEvent();
        }
    }

    public void OnTapDrone(GameObject go)
    {
        if (debug)
            Debug.Log("[ShipControl] OnTapDrone()");

        if (needsTarget)
        {
            ContextHUD repHUD = go.GetComponent<ContextHUD>();

            if(repHUD!=null && selectedRoom.IsValidTarget(repHUD.drone.model.owner,RoomModel.ETargetType.DRONE))
            {
                savedTarget = repHUD.drone.gameObject;
                savedTargetType = RoomModel.ETargetType.DRONE;
                minDelay = 0.0f;
                DeselectUI();
                DispatchSavedTargetEvent();
            }
        }
    }

    /// <summary>
    /// Linear search over the ship's slots. Null means the model belongs to no slot of this ship.
    /// </summary>
    private RoomView GetRoomView(RoomModel roomModel)
    {
        ShipView shipView = myShip.view;

        for (int i = 0; i < shipView.slots.Count; i++)
        {
            if (shipView.slots[i].roomView != null && shipView.slots[i].roomView.model == roomModel)
            {
                return shipView.slots[i].roomView;
            }
        }
        return null;
    }
    
    /// <summary>
    /// Always drops the pending pressed button. A non-forced call keeps the selection and only
    /// re-broadcasts it. A forced call also clears needsTarget and the highlight, and broadcasts a
    /// null room. The saved command is cleared separately by RemoveSavedButton.
    /// </summary>
    public void DeselectUI(bool forced= false)
    {
        futureRoomButton = null;

        if (selectedRoom != null)
        {
            if (forced)
            {
                needsTarget = false;
                selectedRoom = null;
                if (selectedButton != null)
                    selectedButton.Deselect();
                selectedButton = null;
                roomButtonSelectedEvent.room = null;
                EventManager.Instance.DispatchEvent(roomButtonSelectedEvent);
            } else {
                EventManager.Instance.DispatchEvent(roomButtonSelectedEvent);
            }


           
        }


    }
    public void OnCustomEvent (EventManager.EventName type, CustomEvent ev)
    {
        if(debug)
			Debug.Log("[ShipControl] OnCustomEvent() type: " + type.ToString() + "  event: " + ev.ToString() );
        // Only EndFight is handled. A SlotSelected event, although registered in Start, falls
        // through with no effect.
        switch(type)
        {
            case EventManager.EventName.EndFight:
                EndFight endFightEvent = ev as EndFight;
                onEndGameEvent(endFightEvent.reason,endFightEvent.winner);
                break;
        }
    }

    public void OnRoomButtonDrag(GameObject go, Vector2 delta)
    {
        // Dragging from a button that is not yet selected selects it first, so press-and-drag aims
        // in one gesture.
        if (selectedButton != futureRoomButton && futureRoomButton != null)
        {
            OnRoomButton(futureRoomButton.gameObject);
        }
        dragging = needsTarget;

        // Update aiming
        if(aimingLine != null && needsTarget)
        {
            aimingLine.gameObject.SetActive(true);
            
            Vector3 touchPos3d = UICamera.currentCamera.ScreenToWorldPoint((Vector3)UICamera.lastTouchPosition);
            Vector3 touchPos = aimingLine.transform.InverseTransformPoint(touchPos3d);
            // Both ends of the line get the same +100 z offset, so it is drawn at a consistent
            // depth in the line's local space.
            touchPos.z += 100.0f;
            
            aimingLine.SetLocations(startAimingPosition,touchPos);
        }
                
    }

    public void OnRoomButtonPress(GameObject go, bool press)
    {
        if (press)
        {
            // Records where aiming starts. The other end is filled in on the first drag.
            futureRoomButton = go.GetComponent<RoomButton>();

            // Initialize aiming (the touchPos is initialized in drag)
            if(aimingLine != null)
            {
                startAimingPosition = aimingLine.transform.InverseTransformPoint(futureRoomButton.aimingAnchor.transform.position);
                startAimingPosition.z += 100.0f;
            }
        }
        else
        {
            // Releasing ends the drag, so Update may fire, and hides the aiming line.
            dragging = false;
            if (aimingLine != null)
            {
                aimingLine.gameObject.SetActive(false);
            }
        }
    }

    public void OnRoomButtonSpecial(GameObject go)
    {
        if (debug)
            Debug.Log("[ShipControl] OnRoomButtonSpecial() GameObject: " + go.ToString());

        RoomButtonSpecial btn = go.GetComponent<RoomButtonSpecial>();
        RoomView rView = GetRoomView(btn.room);
        
        if (rView == null)
            return;
            
        // The special room fires straight away when ready, with no selection or target. A tap
        // while it is not ready is ignored.
        if(myShip.IsRoomReady(rView))
        {
            btn.OneSelect();
            InstanceManager.CurrentSceneManager.AuthActivateRoom(rView);
            rView.Preactivation();

            if (showingArrow)
            {
                showingArrow = false;

                // Tutorial: hide arrow
                UISceneController sc = UISceneController.Instance;
                if (sc != null)
                {
                    sc.HideTutorialArrow();
                }
            }
        }
    }

    /// <summary>
    /// Three outcomes. A tap on a valid target room while targeting saves it as the target. A tap
    /// on the already selected room cancels the selection. Any other room becomes the new
    /// selection.
    /// </summary>
    public void OnRoomButton(GameObject go)
    {
        if (debug)
            Debug.Log("[ShipControl] OnRoomButton() GameObject: " + ((go!=null)?go.ToString():"null"));
        
        RoomButton btn = go.GetComponent<RoomButton>();
        RoomView rView = GetRoomView(btn.room);
        
        if (rView == null)
            return;
                
        if(needsTarget && selectedRoom.IsValidTarget(rView.model.owner,RoomModel.ETargetType.ROOM))
        {
            minDelay = 0.0f;
            savedTarget = rView.gameObject;
            savedTargetType = RoomModel.ETargetType.ROOM;
            DeselectUI();
            DispatchSavedTargetEvent();
        }
        else if(selectedRoom == rView) //Cancel selected room
        {
            needsTarget = false;
            DeselectUI(true);
            RemoveSavedButton();
        }
        else
        {
            // Destroyed or stunned rooms cannot be selected, and the previous selection stays as
            // it was.
            if (rView.model.currentHP == 0 || rView.model.IsStunned())
                return;
            
            // Clears any earlier saved command before the new room replaces it.
            RemoveSavedButton();


            if(selectedButton!=null)
            {
                selectedButton.Deselect();
            }



            selectedRoom = rView;
            selectedButton = btn;
            roomButtonSelectedEvent.room = rView;
            EventManager.Instance.DispatchEvent(roomButtonSelectedEvent);
            savedRoom = rView;
            minDelay = 0.0f;

            // Decides whether Update fires at once or waits for a target tap.
            needsTarget = rView.NeedsTarget();

            selectedButton.Select();

            
            DispatchSavedTargetEvent();
        }
    }

    /// <summary>
    /// Clears the saved command but not the button selection. Callers pair it with DeselectUI(true)
    /// to reset both.
    /// </summary>
    private void RemoveSavedButton()
    {
        savedRoom = null;
        savedTarget = null;
        savedTargetType = RoomModel.ETargetType.UNDEFINED;
        DispatchSavedTargetEvent();
    }

    /// <summary>
    /// The same event object is refilled with the current room, target and type on each dispatch.
    /// </summary>
    private void DispatchSavedTargetEvent()
    {
        savedCommandEvent.savedRoom = savedRoom;
        savedCommandEvent.savedTarget = savedTarget;
        savedCommandEvent.savedTargetType = savedTargetType;
        EventManager.Instance.DispatchEvent(savedCommandEvent);
    }

    private void ClearBattleFeedback()
    {
        if (battleFeedbackText != null)
        {
            SSString.ReturnSSString(battleFeedbackText);
        }
    }

    /// <summary>
    /// The pooled SSString is fetched once and then reused for every message. An empty param skips
    /// the parameter slot. Nothing plays without a UISceneController.
    /// </summary>
    private void PlayBattleFeedback(string _tid, string param="")
    {
        if (UISceneController.Instance != null)
        {
            if (battleFeedbackText == null)
            {
                battleFeedbackText = SSString.GetSSString();
            }
            battleFeedbackText.Tid = _tid;
            if (param != string.Empty)
                battleFeedbackText.SetUParamText( 0, param);
            
            UISceneController.Instance.PlaySpeechBattleFeedback( battleFeedbackText, 2.0f );
        }
    }
}
