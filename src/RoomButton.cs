/*
 * Draws one ship room as an NGUI button and keeps its look in step with a RoomModel and its
 * RoomData. SetInfo or SetRoomData loads the data and fits the room's icon prefab, SetMode picks
 * the screen context, and SetViewMode switches child objects and colors, with GetBackColor and
 * GetIconColor reading the current view mode. In BATTLE mode with a room set, Update calls
 * UpdateBattleMode each frame: it polls the model to choose READY, NOT_READY or DESTROYED, toggles
 * particle effects, eases the health and energy bars, and picks a feedback state whose pulse
 * Update then animates. EventManager events registered in Start and removed in OnDestroy trigger
 * the use flash, the hit shake and repair particles. Select, OneSelect and Deselect save and
 * restore the view mode around BATTLE_SELECTED, and SetDarken and SetUndarken are paired through a
 * flag.
 */
using UnityEngine;

/// <summary>
/// room button
/// </summary>
public class RoomButton : MonoBehaviour, EventListener
{
    /// <summary>
    /// Screen context set by SetMode. Update only drives per-frame logic for BATTLE; the EDIT case
    /// does nothing each frame, and the other modes only change which objects SetMode shows or
    /// hides.
    /// </summary>
    public enum EButtonMode
    {
        BATTLE,
        EDIT,
        INVENTORY,
        PLUNDER_REWARD,
        BATTLE_ENEMY
    }

    /// <summary>
    /// Visual states handled by SetViewMode. That method first undoes the state being left (only
    /// EDIT_DISABLED, EDIT_EMPTY and BATTLE_SELECTED have undo steps), then applies the new one.
    /// NONE is only the starting value of oldMode.
    /// </summary>
    public enum EButtonViewMode
    {
        NONE,
        EDIT_SELECTED,
        EDIT_TO_REMOVE,
        EDIT_NOT_USEFUL,
        EDIT_NORMAL,
        EDIT_INVISIBLE,
        EDIT_DISABLED,
        EDIT_EMPTY,
        READY,
        NOT_READY,
        BATTLE_SELECTED,
        HEAVILY_DAMAGED,
        DESTROYED,
        BASIC
    }

    /// <summary>
    /// Extra marker on top of the view mode, chosen each battle frame by UpdateBattleMode and
    /// applied by SetFeedback. Maxed hides the energy cost and shows the maxed object. Refill
    /// pulses the icon and the refill marker.
    /// </summary>
    private enum EFeedback
    {
        None,
        Maxed,
        Refill
    }

    /// <summary>
    /// Length in seconds of one Refill pulse; Update takes server time modulo this value as the
    /// phase.
    /// </summary>
    private const float REFILL_PERIOD = 1.5f;
    private const float REFILL_MAX_SCALE = 1.0f;
    private const float REFILL_MIN_SCALE = 0.9f;
    /// <summary>
    /// Equals 0.1, so the icon shrinks from 1.0 down to 0.9 while the refill marker grows from 0.9
    /// up to 1.0, in opposite phase.
    /// </summary>
    private const float REFILL_SCALE_AMPLITUDE = REFILL_MAX_SCALE - REFILL_MIN_SCALE;

    #region public Color things
    public Color frameColorWhenSelected = Color.white;
    public Color frameColorWhenReady = Color.black;
    public Color frameColorWhenNoEnergy = Color.black;
    public Color frameColorWhenDead = Color.black;

    public Color frameEditNotSelected = Color.black;

    public Color iconColorReadyOrSelected = Color.white;
    public Color iconColorNoEnergy = Color.grey;
    public Color iconColorDead = Color.red;

	public Color normalColor = Color.grey;
	public Color rareColor = Color.grey;
	public Color epicColor = Color.grey;
	public Color specificColor = Color.gray;
    #endregion

    /// <summary>
    /// As initialized the two colors are equal, so the Color.Lerp in UpdateBattleMode gives the
    /// same color at any fill amount unless either static is reassigned.
    /// </summary>
    public static Color COLOR_ROOM_LOADING_0 = new Color(1.0f, 0.69411767f, 0.0f);
    public static Color COLOR_ROOM_LOADING_100 = new Color(1.0f, 0.69411767f, 0.0f);

    /// <summary>
    /// Static, so it is shared by every RoomButton; the READY, NOT_READY and BATTLE_SELECTED view
    /// modes pass it to SetEnergyRootActive.
    /// </summary>
    public static bool showEnergyOnBattle = true;

    /// <summary>
    /// Set by Select and OneSelect and cleared by Deselect and onCompletedOneSelect. While it is
    /// true, UpdateBattleMode leaves the view mode at BATTLE_SELECTED and does not recolor the icon
    /// or back.
    /// </summary>
    private bool selected = false;
    /// <summary>
    /// Parent for spawned particle effects, and the object HitEffect jitters; EndHitEffect puts it
    /// back at local zero.
    /// </summary>
    public GameObject anchor;
    /// <summary>
    /// Assigned only by SetInfo; UpdateBattleMode asks it whether the room is ready.
    /// </summary>
    private ShipModel ship;
    /// <summary>
    /// Stays null until SetInfo, and Update returns at once while it is null, so a button with no
    /// room shows no battle behavior.
    /// </summary>
    [HideInInspector]public RoomModel room;
    /// <summary>
    /// Set by SetRoomData, which can be called without SetInfo, so data may be present while room
    /// is still null.
    /// </summary>
    [HideInInspector] public RoomData data;

    // Text
    public UILabel labelName;

    // Icon
    public UITexture icon;
    /// <summary>
    /// Cached by IconTransform the first time it is read.
    /// </summary>
    private Transform iconTransform;
    public Vector2 iconSize = Vector2.zero;

    /// <summary>
    /// Instance of the icon prefab made by SetRoomData and placed where the icon texture sits,
    /// which is then disabled. The next SetRoomData call destroys it before loading a new one.
    /// </summary>
    private GameObject roomIcon;
    /// <summary>
    /// Child widgets of roomIcon, recolored together by SetIconColor. Null when the prefab has none
    /// or after roomIcon is replaced; SetIconColor looks them up again when it needs them.
    /// </summary>
    private UIWidget[] roomIconWidgets;
    private Transform roomIconTransform;
    /// <summary>
    /// Fit scale from SetRoomData. Any scale written to the room icon is multiplied by it, so the
    /// Refill pulse and its reset keep the icon fitted to the slot.
    /// </summary>
    private float roomIconScale = 1f;

    /// <summary>
    /// Lazily caches icon.transform; returns null while icon is unassigned.
    /// </summary>
    private Transform IconTransform
    {
        get
        {
            if (iconTransform == null && icon != null)
            {
                iconTransform = icon.transform;
            }
            return iconTransform;
        }
    }

    /// <summary>
    /// Lazily caches roomIcon.transform; it must be reset when roomIcon changes to point at the new
    /// instance.
    /// </summary>
    private Transform RoomIconTransform
    {
        get
        {
            if (roomIconTransform == null && roomIcon != null)
            {
                roomIconTransform = roomIcon.transform;
            }
            return roomIconTransform;
        }
    }

	// Back
	public UISprite back;
	public UISprite back1;
	public UISprite back2;
    public UISprite blur;
    /// <summary>
    /// True means the front side is shown (power visible, energy and type hidden); SetFlip keeps it
    /// updated for non-empty rooms and edit view modes reapply it.
    /// </summary>
    public bool flipped = true;
    public UISprite readySprite;
    public UISprite piercingSprite = null;
    public UISprite blockableSprite = null;

    // Health
    public GameObject healthRoot;
    public UISprite healthBar;
    public UISprite healthBack;

    // Cost
    public GameObject energyRoot;
    public UISprite energyIcon;
    public UILabel costText = null;

    // Type
    public GameObject typeRoot;
    public UISprite typeIcon;
    public UILabel typeText = null;

    public UISprite loadingBar;

    /// <summary>
    /// Start scale for the use flash. FlipBackground sets x to -1 for DEFENSE rooms so the flash
    /// mirrors the back sprite, and UsedFlash grows it to 1.5 times this value.
    /// </summary>
    private Vector3 flashScale = Vector3.one;

    // position
    private Vector3 startPosition;

    // Dying effects
    private float dyingDelta = 0;

    // Hit effect
    private float hitEffect = 0f;

    // Particles
    public GameObject raritiesParticleTransform = null;
    public GameObject stunParticlePrefab = null;
    /// <summary>
    /// Created on first need by CheckEffect and then only played or stopped; the same lazy pattern
    /// holds for the charge, burning and dps systems.
    /// </summary>
    private ParticleSystem stunParticle = null;
    public GameObject chargeParticlePrefab = null;
    private ParticleSystem chargeParticle = null;
    public GameObject burningParticlePrefab = null;
    private ParticleSystem burningParticle = null;
    public GameObject repairParticlePrefab = null;
    public GameObject dpsParticlePrefab = null;
    private ParticleSystem dpsParticle = null;

    // Exclamation mark for useful rooms
    public GameObject exclamationMark;

    // Anchor for aiming rooms with a NOT_READY ship
    public Transform aimingAnchor;

    // Info Button
    public UISprite infoButton;
    public UISprite infoButtonPlus;

    // Power
    public GameObject powerContainer;
    public UILabel powerLabel;
    public UISprite powerIcon;

    // Battle VAriables
    [HideInInspector] public bool readyToBeActivated;

    // Button Mode
    public EButtonMode currentMode = EButtonMode.BATTLE;
    /// <summary>
    /// Starts at EDIT_EMPTY. SetViewMode only rebuilds the state when the new mode differs from
    /// this one, unless forced.
    /// </summary>
    public EButtonViewMode currentViewMode = EButtonViewMode.EDIT_EMPTY;

    // Animation
    public UILabel dragHere;
    public UISprite theFlash;
    public Transform arrowAnchor = null;

    public Transform tutorialFocusAnchor;

    public EditShipUI editShipUI;


    // Shortcut indicators and buttons
    public GameObject shortcutUpAnchorGO;
    public VALLARAButton shortcutUpUpgradeVALLARAButton;
    public UISprite shortcutUpLinesSprite;

    public GameObject shortcutDownAnchorGO;
    public VALLARAButton shortcutDownUpgradeVALLARAButton;
    public UISprite shortcutDownLinesSprite;

    /// <summary>
    /// Hides the blur, name label and drag hint before the first frame; view modes and SetMode turn
    /// them on again where needed.
    /// </summary>
    void Awake()
    {
        if (blur != null)
        {
            blur.gameObject.SetActive(false);
        }
        if (labelName != null)
        {
            labelName.gameObject.SetActive(false);
        }
        if (dragHere != null)
        {
            dragHere.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// View mode saved by Select and OneSelect just before they switch to BATTLE_SELECTED; Deselect
    /// restores it.
    /// </summary>
    private EButtonViewMode oldMode = EButtonViewMode.NONE;

    /// <summary>
    /// Select, OneSelect and Deselect tween back to this position, so moving the button after Start
    /// makes them return it to where it first was.
    /// </summary>
    void Start()
    {
        startPosition = transform.localPosition;

        // These four registrations must match the four removals in OnDestroy, or the manager keeps
        // calling a destroyed button.
        EventManager.Instance.AddEventListener(EventManager.EventName.ShipDamageImpact, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.RepairRoom, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.RepairSpecial, this);
        EventManager.Instance.AddEventListener(EventManager.EventName.RoomActivated, this);

        if(theFlash != null)
        {
            theFlash.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The null check skips removal when the EventManager instance is already gone during teardown.
    /// </summary>
    void OnDestroy()
    {
        if (EventManager.Instance != null)
        {
            EventManager.Instance.RemoveEventListener(EventManager.EventName.ShipDamageImpact, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.RepairRoom, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.RepairSpecial, this);
            EventManager.Instance.RemoveEventListener(EventManager.EventName.RoomActivated, this);
        }

        // Drops references to scene objects, prefabs and models so this component holds none of
        // them after destruction.
        anchor = null;
        ship = null;
        room = null;
        data = null;
        labelName = null;
        icon = null;
        roomIcon = null;
        roomIconWidgets = null;
        iconTransform = null;
        back = null;
        blur = null;
        readySprite = null;
        piercingSprite = null;
        blockableSprite = null;
        healthRoot = null;
        healthBar = null;
        healthBack = null;
        energyRoot = null;
        energyIcon = null;
        costText = null;
        typeRoot = null;
        typeIcon = null;
        typeText = null;
        loadingBar = null;
        raritiesParticleTransform = null;
        stunParticlePrefab = null;
        stunParticle = null;
        chargeParticlePrefab = null;
        chargeParticle = null;
        burningParticlePrefab = null;
        burningParticle = null;
        repairParticlePrefab = null;
        dpsParticlePrefab = null;
        dpsParticle = null;
        exclamationMark = null;
        aimingAnchor = null;
        infoButton = null;
        infoButtonPlus = null;
        powerContainer = null;
        powerLabel = null;
        powerIcon = null;
        dragHere = null;
        theFlash = null;
        maxed = null;
        refill = null;
        refillWidget = null;
        arrowAnchor = null;
        tutorialFocusAnchor = null;
    }

    /// <summary>
    /// Does nothing until SetInfo has given the button a room. The Refill pulse below runs in any
    /// mode while the feedback stays Refill, but only UpdateBattleMode sets it.
    /// </summary>
    void Update()
    {
        if (room == null)
        {
            return;
        }
        switch (currentMode)
        {
            case EButtonMode.BATTLE:
                {
                    UpdateBattleMode();
                    break;
                }
            case EButtonMode.EDIT:
                {
                        break;
                }
        }
        if(feedback == EFeedback.Refill)
        {
            // The phase comes from server time, so buttons reading the same clock pulse in step.
            // With s = sin(t·π/1.5): at t = 0, s = 0 and the icon is at scale 1.0 and alpha 1; at
            // t = 0.75, s = 1, the icon is 0.9 with alpha 0 and the refill marker is 1.0 and fully
            // visible.
            float t = (float)(InstanceManager.RequestNetwork.GetServerTime() % REFILL_PERIOD);
            float s = Mathf.Sin(t * Mathf.PI / REFILL_PERIOD);
            float size = REFILL_MAX_SCALE - REFILL_SCALE_AMPLITUDE * s;
            if(icon != null || roomIcon != null)
            {
                IconTransform.localScale = new Vector3(size, size, 1);
                if(roomIcon != null)
                {
                    RoomIconTransform.localScale = new Vector3(size, size, 1) * roomIconScale;
                }
                // Stored only; SetIconColor applies it on its next call, which in battle is the
                // next UpdateBattleMode frame.
                iconFeedbackAlpha = 1.0f - s;
            }
            if(refill != null)
            {
                size = REFILL_MIN_SCALE + REFILL_SCALE_AMPLITUDE * s;
                refill.localScale = new Vector3(size, size, 1);
                if(refillWidget != null)
                {
                    refillWidget.alpha = s;
                }
            }
        }
    }

    /// <summary>
    /// Each case casts the event to its concrete type and reacts only when the event refers to this
    /// button's room, or for RepairSpecial to any room of the same owner.
    /// </summary>
    public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
    {
        switch (type)
        {
            // player & opponent shipView Events
            case EventManager.EventName.RoomActivated:
            {
                RoomActivated e = ev as RoomActivated;
                if(e.room.model == room)
                {
                    UsedFlash();
                }
                break;
            }
            case EventManager.EventName.ShipDamageImpact:
            {
                ShipDamageImpact e = ev as ShipDamageImpact;
                if (e.to != null && e.to.roomView.model == room)
                {
					// Starts a 0.2 second shake; HitEffect counts it down and uses hitEffect / 0.2
					// as a blend factor that falls from 1 to 0.
					hitEffect = 0.2f;
                }
                break;
            }
            case EventManager.EventName.RepairSpecial:
            {
                RepairSpecial e = ev as RepairSpecial;
                if(e.owner == room.owner)
                {
                    RepairEffect();
                }
                break;
            }
            case EventManager.EventName.RepairRoom:
            {
                RepairRoom e = ev as RepairRoom;
                if(e.rv.model == room)
                {
                    RepairEffect();
                }
                break;
            }
        }
    }

    //-----------------------
    // Flash when room used
    //-----------------------
    private void UsedFlash()
    {
        // Resets scale and color before each flash, so a new activation restarts the animation
        // even if the previous one is still running.
        if(theFlash != null)
        {
            theFlash.gameObject.SetActive(true);
            theFlash.transform.localScale = flashScale;
            theFlash.color = Color.white;
            // Both tweens take 0.15 s: the flash grows to 1.5 times its start scale while fading
            // to alpha 0.
            TweenScale.Begin(theFlash.gameObject, 0.15f, flashScale * 1.5f);
            TweenAlpha alpha = TweenAlpha.Begin(theFlash.gameObject, 0.15f, 0);
            // Added as a one-shot delegate, so it is removed after firing once and repeated
            // flashes do not pile up HideFlash callbacks.
            EventDelegate.Add(alpha.onFinished, () => { HideFlash(); }, true);
        }
    }
    private void HideFlash()
    {
        theFlash.gameObject.SetActive(false);
    }


    /// <summary>
    /// Updates the battle mode.
    /// </summary>
    public void UpdateBattleMode()
    {
        // CheckEffect is called every frame so each particle system follows its condition both
        // ways, starting and stopping as the room state changes.
        CheckEffect(room.IsBurning(), ref burningParticle, burningParticlePrefab);
        CheckEffect(room.IsStunned(), ref stunParticle, stunParticlePrefab);
        CheckEffect(room.IsCharging(), ref chargeParticle, chargeParticlePrefab);
        // Only for weapon rooms: the dps particles follow whether the parent ship's first room is
        // activated and has a positive special damage increment.
        if(data.weapon != null)
        {
            RoomModel s = room.parentShip.rooms[0];
            if (s != null)
            {
                bool showDps = s.IsActivated() && s.roomData.special.specialDamageIncrement > 0;
                CheckEffect(showDps, ref dpsParticle, dpsParticlePrefab);
            }
        }
        // Stays None unless a rule below chooses Maxed or Refill; SetFeedback(None) then clears
        // any earlier marker.
        EFeedback newFeedback = EFeedback.None;
        if(room.currentHP > 0)
        {
            if (room.roomData.type == RoomData.ERoomType.SUPPORT)
            {
                RoomData.SupportData sd = room.roomData.support;
                // Maxed applies to support rooms that give shield or flares, and to drone rooms,
                // when the model reports the room as not useful.
                if (sd.shield > 0 || sd.flares > 0)
                {
                    if (!room.IsUseful())
                    {
                        newFeedback = EFeedback.Maxed;
                    }
                }
            }
            else if(room.roomData.type == RoomData.ERoomType.DRONE)
            {
                if(!room.IsUseful())
                {
                    newFeedback = EFeedback.Maxed;
                }
            }
            // When selected, this block is skipped: the view mode stays BATTLE_SELECTED, colors
            // are not refreshed and Refill cannot be chosen.
            if(!selected)
            {
                if (ship.IsRoomReady(room))
                {
                    SetViewMode(EButtonViewMode.READY);
                }
                else
                {
                    SetViewMode(EButtonViewMode.NOT_READY);
                }
                if (room.roomData.type == RoomData.ERoomType.SUPPORT)
                {
                    RoomData.SupportData sd = room.roomData.support;
                    // && binds tighter than ||, so this reads (gives shield and ship shield is
                    // empty) or (gives flares and ship flares are empty). Refill then replaces any
                    // Maxed set above.
                    if (sd.shield > 0 && room.parentShip.currentShield <= 0
                        || sd.flares > 0 && room.parentShip.currentFlares <= 0)
                    {
                        newFeedback = EFeedback.Refill;
                    }
                }
                // Below half HP the icon and back pulse toward the dead colors; otherwise they get
                // their plain view-mode colors.
                if (NeedsToPlayDyingEffect())
                {
                    DyingEffect();
                }
                else
                {
                    SetIconColor(GetIconColor());
                    if(back != null)
                    {
                        back.color = GetBackColor();
                    }
                } 
            }
            // The health bar eases toward the real HP even while the button is selected.
            UpdateHealthBar();
            if (loadingBar != null)
            {
                // Fill is energy over cost; for example 3 energy against a cost of 4 gives 0.75.
                // Only BATTLE_SELECTED and the debug energy fill show a bar; otherwise it is
                // emptied.
                if(currentViewMode == EButtonViewMode.BATTLE_SELECTED)
                {
                    float amount = room.parentShip.currentEnergy / room.cost;
                    loadingBar.fillAmount = amount;
                    loadingBar.color = Color.Lerp(COLOR_ROOM_LOADING_0 
                        , COLOR_ROOM_LOADING_100, amount);
                }
                else if(DebugConsole.debugEnergyFill)
                {
                    float amount = room.parentShip.currentEnergy / room.cost;
                    loadingBar.gameObject.SetActive(true);
                    loadingBar.fillAmount = amount;
                    if(amount < 1)
                    {
                        loadingBar.alpha = 0.35f;
                    }
                    else
                    {
                        loadingBar.alpha = 0.55f;
                    }
                }
                else
                {
                    loadingBar.fillAmount = 0;
                }
            }
	    }
		else
        {
            // A room at 0 HP or below is shown destroyed. Deselect only acts while selected; once
            // selection is cleared, later frames keep reapplying DESTROYED.
            SetViewMode(EButtonViewMode.DESTROYED);
            Deselect();
        }
        // SetFeedback does nothing when the value is unchanged, so calling it every frame only
        // costs a comparison.
        SetFeedback(newFeedback);
        // Runs for live and destroyed rooms, so hits still shake a destroyed room.
        HitEffect();
    }

    /// <summary>
    /// Each call adds a new instance of the repair prefab under the anchor; nothing in this class
    /// removes it.
    /// </summary>
    private void RepairEffect()
    {
        if(repairParticlePrefab)
        {
            NGUITools.AddChild(anchor, repairParticlePrefab);
        }
    }

    /// <summary>
    /// The ref parameter lets the caller's field cache the instance: the prefab is instantiated
    /// only the first time the effect is needed, and later calls only Play or Stop it when its
    /// state differs from _isActive.
    /// </summary>
    private void CheckEffect(bool _isActive, ref ParticleSystem _ps, GameObject _prefab)
    {
        if (_isActive && _ps == null && _prefab != null)
        {
            _ps = NGUITools.AddChild(anchor, _prefab).GetComponentInChildren<ParticleSystem>();
            Debug.Log(_ps);
        }
        if (_ps != null)
        {
            if (_ps.isPlaying == false && _isActive)
            {
                _ps.Play(true);
            }
            else if (_ps.isPlaying == true && _isActive == false)
            {
                _ps.Stop(true);
            }
        }
    }

    /// <summary>
    /// True below 50% HP: 40 of 100 gives 0.4 and is true, 50 of 100 gives 0.5 and is false.
    /// </summary>
    private bool NeedsToPlayDyingEffect()
    {
        return ((float)room.currentHP / (float)room.GetMaxHP()) < 0.5f;
    }

    /// <summary>
    /// dyingDelta grows 5 radians per second, so one dark-to-normal cycle lasts about 1.26 s
    /// (2π/5). The sine is mapped to 0..1 and used to blend from the dead colors to the normal
    /// ones.
    /// </summary>
    private void DyingEffect()
    {
        dyingDelta += Time.deltaTime*5;
        float sin = (Mathf.Sin(dyingDelta) + 1)/2;
        float a = icon.color.a;
        Color c = Color.Lerp(iconColorDead, GetIconColor(), sin);
        // Keeps the widget's current alpha so alpha levels set by SetAlpha survive the pulse.
        c.a = a;
        SetIconColor(c);
        if (back != null)
        {
            a = back.color.a;
            c = Color.Lerp(frameColorWhenDead, GetBackColor(), sin);
            c.a = a;
            back.color = c;
        }
    }

    /// <summary>
    /// Single path for icon coloring: it tints the icon texture and every widget of the room icon
    /// prefab. The room icon is only tinted while icon is assigned, because that block sits inside
    /// the icon check.
    /// </summary>
    private void SetIconColor(Color color)
    {
        if(icon != null)
        {
            // During Refill the pulse alpha from Update replaces the requested alpha, except when
            // the dying pulse runs, which keeps its own.
            if(feedback == EFeedback.Refill && !NeedsToPlayDyingEffect())
            {
                color.a = iconFeedbackAlpha;
            }
            icon.color = color;
            if(roomIcon != null)
            {
                if(roomIconWidgets == null)
                {
                    roomIconWidgets = roomIcon.GetComponentsInChildren<UIWidget>();
                }
                if(roomIconWidgets != null)
                {
                    for(int i = 0; i < roomIconWidgets.Length; i++)
                    {
                        roomIconWidgets[i].color = color;
                    }
                }
            }
        }
    }

	/// <summary>
	/// All callers go through here so the Maxed feedback can keep the energy cost hidden whatever
	/// value is passed.
	/// </summary>
	private void SetEnergyRootActive(bool value)
	{
		if (energyRoot != null) 
		{
            if(feedback == EFeedback.Maxed)
            {
                value = false;
            }
			energyRoot.SetActive (value);
		}
	}

	/// <summary>
	/// Frozen while the game is paused (timeScale 0). Random.Range with ints returns -10 to 9, so
	/// the anchor jumps by whole units each frame; z is left at 1.
	/// </summary>
	private void HitEffect()
	{
		if (hitEffect > 0.0f && anchor != null && Time.timeScale > 0.0f) 
		{
			hitEffect -= Time.deltaTime;
			if (hitEffect > 0.0f) 
			{
				Vector3 vec = Vector3.one;
				vec.x = Random.Range(-10, 10);
				vec.y = Random.Range(-10, 10);
				anchor.transform.localPosition = vec;
                // Destroyed rooms shake but keep their destroyed colors.
                if(currentViewMode != EButtonViewMode.DESTROYED)
                {
				    SetHitColor(hitEffect / 0.2f);
                }
			} 
			else 
			{
				EndHitEffect ();
			}
		}
	}

	/// <summary>
	/// Zeroes hitEffect before SetHitColor, so the blend factor is 0 and the plain view-mode colors
	/// come back.
	/// </summary>
	private void EndHitEffect()
	{
		hitEffect = 0.0f;
		anchor.transform.localPosition = Vector3.zero;
		SetHitColor (0.0f);
	}

	/// <summary>
	/// The blend factor is read from hitEffect / 0.2: with 0.1 s left the back and icon sit halfway
	/// to the dead colors.
	/// </summary>
	private void SetHitColor(float delta)
	{
		if (back != null) 
		{
			float a = back.color.a;
			Color c = Color.Lerp(GetBackColor(), frameColorWhenDead, hitEffect / 0.2f);
			c.a = a;
			back.color = c;
		}
        // Keeps the icon's current alpha so the hit tint does not undo SetAlpha.
        float ia = icon.alpha;
        Color col = Color.Lerp(GetIconColor(), iconColorDead, hitEffect / 0.2f);
        col.a = ia;
        SetIconColor(col);
	}

    //-------------
    // Health Bar
    //-------------
    public void UpdateHealthBar()
    {
        // Moves the fill a tenth of the remaining gap per call: from 1.0 toward 0.5 it shows 0.95,
        // then 0.905, and so on, so the speed depends on the frame rate.
        if (healthBar == null)
        {
            return;
        }
        float healthRatio = (float)room.currentHP / (float)room.GetMaxHP();
        healthBar.fillAmount = healthBar.fillAmount + ((healthRatio - healthBar.fillAmount) / 10);
        // Color runs from ShipBarsUpdater.c2 at empty to c1 at full.
        healthBar.color = Color.Lerp(ShipBarsUpdater.c2, ShipBarsUpdater.c1, healthBar.fillAmount);
        // Red while the shown fill is more than 0.005 above the real ratio, which only happens
        // while the bar is draining; a rising bar keeps the gradient color.
        if (healthBar.fillAmount - healthRatio > 0.005f)
        {
            healthBar.color = Color.red;
        }
    }

    //-------------
    // Room Data
    //-------------
    /// <summary>
    /// Sets the info.
    /// </summary>
    /// <param name="r">Room model data</param>
    public void SetInfo(ShipModel s, RoomModel r)
    {
        // Must run before Update does anything, because room stays null until here and ship is
        // needed for the readiness check.
        ship = s;
        room = r;
        SetRoomData(room.roomData);
    }

    /// <summary>
    /// Also used alone to show data without a model. The previous room icon instance is destroyed
    /// first so only one exists at a time.
    /// </summary>
    public void SetRoomData(RoomData roomData)
    {
        data = roomData;
        if(roomIcon != null)
        {
            Destroy(roomIcon);
            roomIconWidgets = null;
        }
        // The icon prefab is looked up by the definition's iconName; if it does not load, no room
        // icon is created and the icon texture is left as it is.
        string iconName = roomData.definition.Get("iconName");
        GameObject i = InstanceManager.AssetLoader.Load(iconName) as GameObject;
        if(i != null)
        {
            GameObject go = GameObject.Instantiate(i) as GameObject;
            roomIconWidgets = go.GetComponentsInChildren<UIWidget>();
            if(roomIconWidgets.Length == 0)
            {
                roomIconWidgets = null;
            }
            // Fits the prefab into the icon rect by scaling along the axis that overshoots more.
            // Icon 100×100 with a 200×150 prefab gives dw 100 and dh 50, so scale = 100/200 = 0.5
            // and the prefab becomes 100×75. A zero width or height is treated as 1 to avoid
            // dividing by zero.
            Rect rect = MyUtils.GetContainerRect(go);
            float dw = rect.width - icon.width;
            float dh = rect.height - icon.height;
            float scale = 1;
            float w = rect.width;
            float h = rect.height;
            if(w == 0)
            {
                w = 1;
            }
            if(h == 0)
            {
                h = 1;
            }
            if(dw > dh)
            {
                scale = icon.width/w;
            }
            else
            {
                scale = icon.height/h;
            }
            go.transform.localScale = Vector3.one * scale;
            roomIconScale = scale;
            // Offsets the prefab's widget depths from the icon's depth so it draws at the icon's
            // layer.
            MyUtils.AddDepth(go, icon.depth, true);
            i = null;
            roomIcon = go;
            Vector3 position = icon.transform.localPosition;
            // Parents the instance next to the icon and copies the icon's position, then hides the
            // texture so only the prefab shows.
            NGUITools.SetParentToChild(icon.transform.parent.gameObject, go, true);
            go.transform.localPosition = position;
            icon.enabled = false;
        }
        // Resets any scale left over from a Refill pulse; the room icon keeps its fitted scale.
        IconTransform.localScale = Vector3.one * 1f;
        if(roomIcon != null)
        {
            RoomIconTransform.localScale = Vector3.one * roomIconScale;
        }
        if (healthBar != null)
        {
            healthBar.color = ShipBarsUpdater.c1;
        }
        // Empty slots hide health, icon, info button and power. The non-empty branch does not
        // reactivate powerContainer; SetFlip controls that one.
        if(data.IsEmpty())
        {
            if(healthRoot != null)
            {
                healthRoot.SetActive(false);
            }
            if(icon != null)
            {
                icon.gameObject.SetActive(false);
            }
            if(roomIcon != null)
            {
                roomIcon.SetActive(false);
            }
            if(infoButton != null)
            {
                infoButton.gameObject.SetActive(false);
            }
            if(powerContainer != null)
            {
                powerContainer.SetActive(false);
            }
        }
        else
        {
            if (healthRoot != null)
            {
                healthRoot.SetActive(true);
            }
            if (icon != null)
            {
                icon.gameObject.SetActive(true);
            }
            if(roomIcon != null)
            {
                roomIcon.SetActive(true);
            }
            if (infoButton != null)
            {
                infoButton.gameObject.SetActive(true);
            }
          
        }
        if(costText != null)
        {
			// In this debug mode the label shows the model's cost truncated to an int instead of
			// the definition's text.
			if (DebugConsole.debugShieldByFour && room != null)
			{
				costText.text = "" + (int)room.cost;
			}
			else
			{
				costText.text = roomData.definition.Get("costEnergy");
			}
        }
        if (typeRoot != null)
        {
            if(data.IsEmpty())
            {
                typeRoot.gameObject.SetActive(false);
            }
            else
            {
                // The type row is shown only for a positive room power. The icon is made
                // pixel-perfect and then halved, so a 64×48 sprite ends at 32×24.
                float power = roomData.GetRoomPower();
                if(power > 0)
                {
                    typeRoot.gameObject.SetActive(true);
                    typeIcon.gameObject.SetActive(true);
                    typeText.gameObject.SetActive(true);
                    typeIcon.spriteName = data.GetTypeIcon();
                    typeIcon.MakePixelPerfect();

                    typeIcon.width /= 2;
                    typeIcon.height /= 2;

                    if (typeText != null)
                    {
                        typeText.text = power.ToString();
                    }
                }
                else
                {
                    typeRoot.gameObject.SetActive(false);
                    typeIcon.gameObject.SetActive(false); 
                    typeText.gameObject.SetActive(false);
                }
            }
        }

        if (labelName != null)
        {
            labelName.Tid = roomData.modelName;
        }
        if(powerLabel != null)
        {
            powerLabel.text = roomData.definition.Get("roomRating");
        }

        // Runs after the labels get their new text, so the rows are centered on the current
        // widths.
        CenterPower();
        CenterTypeIcon();
        CenterEnergy();
        // Energy is hidden for empty slots and, through SetEnergyRootActive, while feedback is
        // Maxed.
        SetEnergyRootActive(!data.IsEmpty());

        // Each marker is hidden first and shown only for weapons with that flag, so switching to a
        // room without the flag clears it.
        if(piercingSprite != null)
        {
            piercingSprite.gameObject.SetActive(false);
            if(data != null && data.weapon != null && data.weapon.piercing)
            {
                piercingSprite.gameObject.SetActive(true);
            }
        }

        if (blockableSprite != null)
        {
            blockableSprite.gameObject.SetActive(false);
            if (data != null && data.weapon != null && data.weapon.blockable)
            {
                blockableSprite.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Lays the icon and label out as a row centered on x = 0. With icon width 20 and label width
    /// 40 the row is 60 wide: the icon center goes to -30 + 10 = -20 and the label to the icon's
    /// right edge at -10.
    /// </summary>
    private void CenterPower()
    {
        if(powerIcon != null)
        {
            int width = powerIcon.width + powerLabel.width;
            Vector3 pos = powerIcon.transform.localPosition;
            pos.x = -width/2f + powerIcon.width/2f;
            powerIcon.transform.localPosition = pos;
            pos.x += powerIcon.width/2f;
            powerLabel.transform.localPosition = pos;
        }
    }

    private void CenterTypeIcon()
    {
        // Same centering as CenterPower for the type icon and text; both must be assigned, because
        // there is no null check here.
        int width = typeIcon.width + typeText.width;
        Vector3 pos = typeIcon.transform.localPosition;
        pos.x = -width / 2f + typeIcon.width / 2f;
        typeIcon.transform.localPosition = pos;
        pos.x += typeIcon.width / 2f;
        typeText.transform.localPosition = pos;
    }

    private void CenterEnergy()
    {
        // Same centering for the energy icon and cost text; both must be assigned.
        int width = energyIcon.width + costText.width;
        Vector3 pos = energyIcon.transform.localPosition;
        pos.x = -width / 2f + energyIcon.width / 2f;
        energyIcon.transform.localPosition = pos;
        pos.x += energyIcon.width / 2f;
        costText.transform.localPosition = pos;
    }

	//-------------
	// Orientation
	//-------------
    private void FlipBackground()
    {
        // Mirrors the back, blur and loading bar horizontally for DEFENSE rooms and forces
        // positive x scale for the others. Nothing changes, flashScale included, unless data, back
        // and blur are all set.
        if (data != null && back != null && blur != null)
        {
            Vector3 scale = back.transform.localScale;
            Vector3 blurScale = blur.transform.localScale;
            Vector3 loadingScale = Vector3.one;
            if (loadingBar != null)
            {
                loadingScale = loadingBar.transform.localScale;
            }
            // Reset on each call so a room that stops being DEFENSE gets an unmirrored flash
            // again.
            flashScale = Vector3.one;
            if (data.category == RoomData.ERoomCategory.DEFENSE)
            {
                scale.x = -Mathf.Abs(scale.x);
                blurScale.x = -Mathf.Abs(blurScale.x);
                loadingScale.x = -Mathf.Abs(loadingScale.x);
                flashScale.x = -1;
            }
            else
            {
                scale.x = Mathf.Abs(scale.x);
                blurScale.x = Mathf.Abs(blurScale.x);
                loadingScale.x = Mathf.Abs(loadingScale.x);
            }
            back.transform.localScale = scale;
            blur.transform.localScale = blurScale;
            if (loadingBar != null)
            {
                loadingBar.transform.localScale = loadingScale;
            }
        }
    }

    //---------
    // Flip
    //---------
    /// <summary>
    /// Flips the room.
    /// </summary>
    public void FlipRoom(bool front)
    {
        // Squeezes the button to zero width over 0.1 s; the one-shot callback swaps the content at
        // that point so the change is hidden mid-flip.
        TweenScale ts = TweenScale.Begin(gameObject, 0.1f, new Vector3(0, 1, 0));
        EventDelegate.Add(ts.onFinished, () => { FinishFlip(front); }, true);
    }

    public void FinishFlip(bool front)
    {
        // Content is swapped while the button is still squeezed, then it scales back to full size
        // over 0.1 s.
        SetFlip(front);
        TweenScale ts = TweenScale.Begin(gameObject, 0.1f, Vector3.one);
    }

    public void SetFlip(bool front)
    {
        // Front shows power and hides energy, type and weapon markers; back shows energy and type.
        // flipped is only updated for rooms with non-empty data.
        if (data != null && !data.IsEmpty())
        {
            if (!front)
            {
                SetEnergyRootActive(true);
                if (powerContainer != null)
                {
                    powerContainer.SetActive(false);
                }
                if (typeRoot != null)
                {
                    typeRoot.gameObject.SetActive(true);
                }
                if (data.weapon != null)
                {
                    if (piercingSprite != null && data.weapon.piercing)
                    {
                        piercingSprite.gameObject.SetActive(true);
                    }
                    if (blockableSprite != null && data.weapon.blockable)
                    {
                        blockableSprite.gameObject.SetActive(true);
                    }
                }
                flipped = false;
            }
            else
            {
                SetEnergyRootActive(false);
                if (powerContainer != null)
                {
                    powerContainer.SetActive(true);
                }
                if (typeRoot != null)
                {
                    typeRoot.gameObject.SetActive(false);
                }
                if(piercingSprite != null)
                {
                    piercingSprite.gameObject.SetActive(false);
                }
                if(blockableSprite != null)
                {
                    blockableSprite.gameObject.SetActive(false);
                }
                flipped = true;
            }
        }
        // Runs after either branch, so SetFlip leaves the piercing and blockable markers hidden on
        // both sides; only SetRoomData turns them on.
        if(piercingSprite != null)
        {
            piercingSprite.gameObject.SetActive(false);
        }
        if(blockableSprite != null)
        {
            blockableSprite.gameObject.SetActive(false);
        }
    }

    //---------
    // Mode
    //---------
    public void SetMode(EButtonMode newMode)
    {
        // The mode is stored first, because Update reads currentMode to decide whether battle
        // logic runs.
        currentMode = newMode;
        switch (newMode)
        {
            case EButtonMode.EDIT:
                {
                    // Edit mode shows whichever side was last chosen, recorded in flipped.
                    SetFlip(flipped);
                    if (loadingBar != null)
                    {
                        loadingBar.gameObject.SetActive(false);
                    }
                    break;
                }
            case EButtonMode.INVENTORY:
                {
                    if (labelName != null)
                    {
                        labelName.gameObject.SetActive(true);
                    }
                    if (back != null)
                    {
                        // Inventory marks the back green directly, without going through
                        // GetBackColor.
                        back.color = Color.green;
                    }
                    if (loadingBar != null)
                    {
                        loadingBar.gameObject.SetActive(false);
                    }
                    break;
                }
            case EButtonMode.BATTLE:
                {
                    // Starts on the front; the battle view modes applied later by UpdateBattleMode
                    // call SetFlip(false) and turn it over.
                    SetFlip(true);
                    if (loadingBar != null)
                    {
                        loadingBar.gameObject.SetActive(true);
                    }
                    break;
                }
            case EButtonMode.PLUNDER_REWARD:
                {
                    if (infoButton != null)
                    {
                        infoButton.gameObject.SetActive(false);
                    }
                    if (loadingBar != null)
                    {
                        loadingBar.gameObject.SetActive(false);
                    }
                    break;
                }
            case EButtonMode.BATTLE_ENEMY:
                {
                    if (loadingBar != null)
                    {
                        loadingBar.gameObject.SetActive(false);
                    }
                    break;
                }
        }
        // Runs after any mode so mirroring for DEFENSE rooms and the flash scale match the current
        // data.
        FlipBackground();
    }

	//---------
	// Level
	//---------
	public void SetNameQuantity(int q)
	{
		// Shows stacked copies of the back: a quantity of 2 shows back1 only, 3 or more shows
		// both. The copies take back's scale, mirroring included. back, back1 and back2 must all
		// be assigned.
		back1.gameObject.SetActive (q > 1);
		back2.gameObject.SetActive (q > 2);
		back1.transform.localScale = back.transform.localScale;
		back2.transform.localScale = back.transform.localScale;
	}

	//--------------
	// View Mode
	//--------------
    /// <summary>
    /// Sets the ship model's view mode.
    /// </summary>
    /// <param name="newMode">New mode.</param>
    /// 
    public void SetViewMode(EButtonViewMode newMode, bool forced = false)
    {
        // The body runs only when the mode changes or forced is true; FlipBackground and
        // CenterPower at the end run on every call.
        if (currentViewMode != newMode || forced)
        {
            // Lifts any darkening first so the colors below are computed from undarkened values;
            // only EDIT_DISABLED darkens again.
            SetUndarken();
            // Undo steps for the mode being left, before currentViewMode is overwritten.
            switch (currentViewMode)
            {
                case EButtonViewMode.EDIT_DISABLED:
                    {
                        // Re-enables the click collider, which EDIT_EMPTY and BASIC turn off.
                        BoxCollider collider = GetComponent<BoxCollider>();
                        if (collider != null)
                        {
                            collider.enabled = true;
                        }
                        break;
                    }
                case EButtonViewMode.EDIT_EMPTY:
                    {
                        BoxCollider collider = GetComponent<BoxCollider>();
                        if (collider != null)
                        {
                            collider.enabled = true;
                        }
                        // Going from empty straight to disabled only restores the collider; the
                        // EDIT_DISABLED setup below decides the rest.
                        if (EButtonViewMode.EDIT_DISABLED == newMode)
                        {
                            break;
                        }
                        blur.gameObject.SetActive(true);
                        if (labelName != null)
                        {
                            labelName.gameObject.SetActive(true);
                        }
                        if (healthRoot != null)
                        {
                            healthRoot.SetActive(true);
                        }
                        if (typeRoot != null)
                        {
                            typeRoot.gameObject.SetActive(true);
                        }
                        if (energyRoot != null)
                        {
                            energyRoot.gameObject.SetActive(true);
                        }
                        break;
                    }
                case EButtonViewMode.BATTLE_SELECTED:
                    {
                        if (back != null)
                        {
                            // BATTLE_SELECTED hides the back sprite, so leaving it shows the back
                            // again.
                            back.gameObject.SetActive(true);
                        }
                        break;
                    }
            }
            // Must be set before GetBackColor and GetIconColor, which both switch on the current
            // view mode.
            currentViewMode = newMode;
            if (back != null)
            {
                back.color = GetBackColor();
                // back1 and back2 mirror back's color and are expected to be assigned whenever
                // back is.
                back1.color = back.color;
                back2.color = back.color;
            }
            if (infoButton != null)
            {
                infoButton.color = GetBackColor();
                // The plus sign uses the frame color darkened by 0.5 so it stands out on the info
                // button.
                infoButtonPlus.color = MyUtils.Darken(GetBackColor(), 0.5f);
            }
            SetIconColor(GetIconColor());
            switch (currentViewMode)
            {
                case EButtonViewMode.EDIT_NORMAL:
                    {
                        SetFlip(flipped);
                        if (readySprite != null)
                        {
                            readySprite.gameObject.SetActive(false);
                        }
                        blur.gameObject.SetActive(false);
                        SetAlpha(1f);
                        if (back != null)
                        {
                            back.color = GetBackColor();
                        }
                        if (healthRoot != null)
                        {
                            healthRoot.SetActive(false);
                        }
                        if (infoButton != null)
                        {
                            // The info button is offered only when the slot holds a room.
                            infoButton.gameObject.SetActive(data != null && !data.IsEmpty());
                        }
                        break;
                    }
                case EButtonViewMode.EDIT_SELECTED:
                    {
                        SetFlip(flipped);
                        if (readySprite != null)
                        {
                            readySprite.gameObject.SetActive(false);
                        }
                        blur.gameObject.SetActive(true);
                        SetAlpha(1f);
                        if (infoButton != null)
                        {
                            infoButton.gameObject.SetActive(false);
                        }
                        if (healthRoot != null)
                        {
                            healthRoot.SetActive(false);
                        }
                        CenterPower();
                        break;
                    }
                case EButtonViewMode.EDIT_NOT_USEFUL:
                    {
                        SetFlip(flipped);
                        blur.gameObject.SetActive(false);
                        SetAlpha(0.5f);
                        if (healthRoot != null)
                        {
                            healthRoot.SetActive(false);
                        }
                        break;
                    }
                case EButtonViewMode.EDIT_TO_REMOVE:
                    {
                        SetFlip(flipped);
                        blur.gameObject.SetActive(true);
                        SetAlpha(0.5f);
                        if (healthRoot != null)
                        {
                            healthRoot.SetActive(false);
                        }
                        break;
                    }
                case EButtonViewMode.EDIT_INVISIBLE:
                    {
                        // SetAlpha skips widgets under an object named ExclamationMark, so the
                        // mark is hidden explicitly.
                        SetAlpha(0);
                        exclamationMark.SetActive(false);
                        break;
                    }
                case EButtonViewMode.EDIT_EMPTY:
                    {
                        // Empty slots receive no clicks until a later mode change re-enables the
                        // collider.
                        BoxCollider collider = GetComponent<BoxCollider>();
                        if (collider != null)
                        {
                            collider.enabled = false;
                        }
                        blur.gameObject.SetActive(false);
                        SetAlpha(0.5f);
                        if (labelName != null)
                        {
                            labelName.gameObject.SetActive(false);
                        }
                        if (healthRoot != null)
                        {
                            healthRoot.SetActive(false);
                        }
                        if (typeRoot != null)
                        {
                            typeRoot.gameObject.SetActive(false);
                        }
                        if (energyRoot != null)
                        {
                            energyRoot.gameObject.SetActive(false);
                        }
                        if (icon != null)
                        {
                            icon.gameObject.SetActive(false);
                        }
                        if(roomIcon != null)
                        {
                            roomIcon.SetActive(false);
                        }
                        if (healthRoot != null)
                        {
                            healthRoot.SetActive(false);
                        }
                        if (infoButton != null)
                        {
                            infoButton.gameObject.SetActive(false);
                        }
                        if (powerContainer != null)
                        {
                            powerContainer.SetActive(false);
                        }
                        break;
                    }
                case EButtonViewMode.NOT_READY:
                    {
                        SetFlip(false);
                        // Not-ready rooms draw at half alpha, except in the debug energy fill
                        // mode, where they stay fully opaque.
                        SetAlpha(0.5f);
                        if (DebugConsole.debugEnergyFill)
                        {
                            SetAlpha(1);
                        }
                        if (healthRoot != null)
                        {
                            healthRoot.SetActive(true);
                        }
                        if (readySprite != null)
                        {
                            readySprite.gameObject.SetActive(false);
                        }
                        if (blur != null)
                        {
                            blur.gameObject.SetActive(false);
                        }
                        SetEnergyRootActive(showEnergyOnBattle);
                        if (infoButton != null)
                        {
                            infoButton.gameObject.SetActive(false);
                        }
                        if (piercingSprite != null)
                        {
                            piercingSprite.gameObject.SetActive(false);
                        }
                        if (blockableSprite != null)
                        {
                            blockableSprite.gameObject.SetActive(false);
                        }
                        break;
                    }
                case EButtonViewMode.READY:
                    {
                        SetFlip(false);
                        SetAlpha(1);
                        if (healthRoot != null)
                        {
                            healthRoot.SetActive(true);
                        }
                        if (readySprite != null)
                        {
                            readySprite.gameObject.SetActive(true);
                        }
                        if (blur != null)
                        {
                            blur.gameObject.SetActive(false);
                        }
                        SetEnergyRootActive(showEnergyOnBattle);
                        if (infoButton != null)
                        {
                            infoButton.gameObject.SetActive(false);
                        }
                        if (piercingSprite != null)
                        {
                            piercingSprite.gameObject.SetActive(false);
                        }
                        if (blockableSprite != null)
                        {
                            blockableSprite.gameObject.SetActive(false);
                        }
                        break;
                    }
                case EButtonViewMode.BATTLE_SELECTED:
                    {
                        SetFlip(false);
                        if (blur != null)
                        {
                            blur.gameObject.SetActive(true);
                            // The blur frame takes the selection color while the back sprite is
                            // hidden.
                            blur.color = frameColorWhenSelected;
                        }
                        if (healthRoot != null)
                        {
                            healthRoot.SetActive(true);
                        }
                        SetEnergyRootActive(showEnergyOnBattle);
                        if (infoButton != null)
                        {
                            infoButton.gameObject.SetActive(false);
                        }
                        if (piercingSprite != null)
                        {
                            piercingSprite.gameObject.SetActive(false);
                        }
                        if (blockableSprite != null)
                        {
                            blockableSprite.gameObject.SetActive(false);
                        }
                        if (back != null)
                        {
                            back.gameObject.SetActive(false);
                        }
                        break;
                    }
                case EButtonViewMode.DESTROYED:
                    {
                        SetFlip(false);
                        if (healthRoot != null)
                        {
                            healthRoot.SetActive(false);
                        }
                        if (readySprite != null)
                        {
                            readySprite.gameObject.SetActive(false);
                        }
                        SetEnergyRootActive(false);
                        if (blur != null)
                        {
                            blur.gameObject.SetActive(false);
                        }
                        SetAlpha(0.5f);
                        if (loadingBar != null)
                        {
                            // Empties the loading bar, since UpdateBattleMode stops updating it
                            // once HP reaches 0.
                            loadingBar.fillAmount = 0;
                        }
                        if (infoButton != null)
                        {
                            infoButton.gameObject.SetActive(false);
                        }
                        if (piercingSprite != null)
                        {
                            piercingSprite.gameObject.SetActive(false);
                        }
                        if (blockableSprite != null)
                        {
                            blockableSprite.gameObject.SetActive(false);
                        }
                        break;
                    }
                case EButtonViewMode.EDIT_DISABLED:
                    {
                        SetFlip(flipped);
                        // A non-empty disabled room is drawn at full alpha and then darkened by
                        // 0.6; an empty one is only faded to half alpha.
                        if (data != null && !data.IsEmpty())
                        {
                            if (blur != null)
                            {
                                blur.gameObject.SetActive(false);
                            }
                            if (back != null)
                            {
                                back.color = GetBackColor();
                            }
                            if (healthRoot != null)
                            {
                                healthRoot.SetActive(false);
                            }
                            if (labelName != null)
                            {
                                labelName.gameObject.SetActive(true);
                            }
                            SetAlpha(1f);
                            SetDarken();
                        }
                        else
                        {
                            SetAlpha(0.5f);
                        }
                        break;
                    }
                case EButtonViewMode.BASIC:
                    {
                        // Like EDIT_EMPTY with the collider off, but at full alpha and with the
                        // icon left visible.
                        BoxCollider collider = GetComponent<BoxCollider>();
                        if (collider != null)
                        {
                            collider.enabled = false;
                        }
                        blur.gameObject.SetActive(false);
                        SetAlpha(1f);
                        if (labelName != null)
                        {
                            labelName.gameObject.SetActive(false);
                        }
                        if (healthRoot != null)
                        {
                            healthRoot.SetActive(false);
                        }
                        if (typeRoot != null)
                        {
                            typeRoot.gameObject.SetActive(false);
                        }
                        if (energyRoot != null)
                        {
                            energyRoot.gameObject.SetActive(false);
                        }
                        if (healthRoot != null)
                        {
                            healthRoot.SetActive(false);
                        }
                        if (infoButton != null)
                        {
                            infoButton.gameObject.SetActive(false);
                        }
                        if (powerContainer != null)
                        {
                            powerContainer.SetActive(false);
                        }
                        break;
                    }
            }
        }
        // Runs even when the mode did not change, so a same-mode call still refreshes mirroring
        // and power centering.
        FlipBackground();
        CenterPower();
    }

    /// <summary>
    /// False when no data is set; otherwise asks the data whether the player's current ship meets
    /// its requirements.
    /// </summary>
    private bool MeetsShipRequirement()
    {
        if(data == null)
        {
            return false;
        }
        return  data.MeetsRequierements(InstanceManager.MyUserData.currentShip);
    }

    /// <summary>
    /// Frame color for the current view mode. EDIT_DISABLED, EDIT_NORMAL and BASIC color by rarity,
    /// with COMMON split by whether a ship type is required. Modes with no case, such as
    /// EDIT_INVISIBLE and NONE, fall through to frameColorWhenReady.
    /// </summary>
    public Color GetBackColor()
    {
        switch (currentViewMode)
        {
            case EButtonViewMode.EDIT_DISABLED:
                {
                    // An unmet ship requirement wins over emptiness and rarity.
                    if(!MeetsShipRequirement())
                    {
                        return frameColorWhenDead;
                    }
                    if (data.IsEmpty())
                    {
                        return Color.black;
                    }
                    if (data != null)
                    {
                        // Rarities other than RARE, EPIC and COMMON fall through to
                        // frameEditNotSelected.
                        switch (RoomData.GetRarityFromString(data.definition.Get("rarity")))
                        {
                            case RoomData.ERarity.RARE:
                                {
                                    return rareColor;
                                }
                            case RoomData.ERarity.EPIC:
                                {
                                    return epicColor;
                                }
                            case RoomData.ERarity.COMMON:
                                {
                                    if (string.IsNullOrEmpty(data.shipTypeRequirement))
                                    {
                                        return normalColor;
                                    }
                                    else
                                    {
                                        return specificColor;
                                    }
                                }
                        }
                    }
                    return frameEditNotSelected;
                }
            case EButtonViewMode.EDIT_NORMAL:
            case EButtonViewMode.BASIC:
                {
                    if (data != null)
                    {
                        switch (RoomData.GetRarityFromString(data.definition.Get("rarity")))
                        {
                            case RoomData.ERarity.RARE:
                                {
                                    return rareColor;
                                }
                            case RoomData.ERarity.EPIC:
                                {
                                    return epicColor;
                                }
                            case RoomData.ERarity.COMMON:
                                {
                                    if (string.IsNullOrEmpty(data.shipTypeRequirement))
                                    {
                                        return normalColor;
                                    }
                                    else
                                    {
                                        return specificColor;
                                    }
                                }
                        }
                    }
                    return frameEditNotSelected;
                }
            case EButtonViewMode.EDIT_EMPTY:
                {
                    return Color.black;
                }
            case EButtonViewMode.EDIT_SELECTED:
                {
                    return frameColorWhenSelected;
                }
            case EButtonViewMode.EDIT_NOT_USEFUL:
                {
                    return frameEditNotSelected;
                }
            case EButtonViewMode.EDIT_TO_REMOVE:
                {
                    return frameEditNotSelected;
                }
            case EButtonViewMode.EDIT_INVISIBLE:
                {
                    break;
                }
            case EButtonViewMode.NOT_READY:
                {
                    // The debug energy fill makes not-ready rooms use the ready frame color.
                    if (DebugConsole.debugEnergyFill)
                    {
                        return frameColorWhenReady;
                    }
                    else
                    {
                        return frameColorWhenNoEnergy;
                    }
                }
            case EButtonViewMode.READY:
                {
                    return frameColorWhenReady;
                }
            case EButtonViewMode.BATTLE_SELECTED:
                {
                    return frameColorWhenSelected;
                }
            case EButtonViewMode.DESTROYED:
                {
                    return frameColorWhenDead;
                }
        }
        return frameColorWhenReady;
    }

    /// <summary>
    /// Icon tint per view mode: edit modes get white, EDIT_DISABLED gets the dead color only when
    /// the ship requirement is unmet, and the battle modes use their own colors.
    /// </summary>
    private Color GetIconColor()
    {
        switch (currentViewMode)
        {
            case EButtonViewMode.EDIT_NORMAL:
                {
                    break;
                }
            case EButtonViewMode.EDIT_SELECTED:
                {
                    break;
                }
            case EButtonViewMode.EDIT_NOT_USEFUL:
                {
                    break;
                }
            case EButtonViewMode.EDIT_TO_REMOVE:
                {
                    break;
                }
            case EButtonViewMode.EDIT_INVISIBLE:
                {
                    break;
                }
            case EButtonViewMode.NOT_READY:
                {
                    return iconColorNoEnergy;
                }
            case EButtonViewMode.READY:
                {
                    return iconColorReadyOrSelected;
                }
            case EButtonViewMode.BATTLE_SELECTED:
                {
                    return iconColorReadyOrSelected;
                }
            case EButtonViewMode.EDIT_DISABLED:
                {
                    if(!MeetsShipRequirement())
                    {
                        return iconColorDead;
                    }
                    break;
                }
            case EButtonViewMode.DESTROYED:
                {
                    return iconColorDead;
                }

        }
        return Color.white;
    }

    //---------------------
    // Select && Deselect
    //---------------------
    public bool Selected
    {
        get
        {
            return selected;
        }
    }

    public void Select()
    {
        // Ignored when already selected, so oldMode is not overwritten with BATTLE_SELECTED.
        if (!selected)
        {
            selected = true;
            Vector3 pos = startPosition;
            transform.localScale = Vector3.one;
            transform.localPosition = pos;
            transform.localScale = Vector3.one;
            // Resets to the start position and scale, then grows to 1.1 over 0.1 s in place.
            Go.to(transform, 0.1f, new TweenConfig().scale(1.1f).localPosition(pos));
            oldMode = currentViewMode;
            SetViewMode(EButtonViewMode.BATTLE_SELECTED);
            CenterPower();
        }
    }

    /// <summary>
    /// A bounce: the ping-pong tween with two iterations rises 20 units while growing to 1.1, then
    /// returns.
    /// </summary>
    public void OneSelect()
    {
        selected = true;
        Vector3 pos = startPosition;
        transform.localScale = Vector3.one;
        transform.localPosition = pos;
        pos.y += 20;
        Tween tween = Go.to(transform, 0.1f, 
            new TweenConfig().scale(1.1f).setIterations(2, LoopType.PingPong).localPosition(pos));
        // Completion only clears selected; in battle mode the next UpdateBattleMode frame then
        // replaces BATTLE_SELECTED with READY or NOT_READY.
        tween.setOnCompleteHandler((c) =>
        {
            onCompletedOneSelect();
        });
        // Saved so Deselect can restore it if it is called before the bounce ends.
        oldMode = currentViewMode;
        SetViewMode(EButtonViewMode.BATTLE_SELECTED);
    }

    public void onCompletedOneSelect()
    {
        selected = false;
    }

    /// <summary>
    /// Kills running tweens on the transform, such as a OneSelect bounce, before tweening back to
    /// scale 1 at the start position and restoring the saved view mode.
    /// </summary>
    public void Deselect()
    {
        if (selected)
        {
            readyToBeActivated = false;
            selected = false;
            Go.killAllTweensWithTarget(transform);
            Go.to(transform, 0.1f, new TweenConfig().scale(1.0f).localPosition(startPosition));
            SetViewMode(oldMode);
        }
    }

    //-------
    // Other
    //-------
    public void SetMinViewDepth(int d){
        // Shifts all widget depths, inactive ones included, so the lowest equals d and the order
        // is kept: depths 5, 7, 9 with d = 20 give delta 15 and become 20, 22, 24. With no widgets
        // the loops do not run.
        UIWidget[] widgets = gameObject.GetComponentsInChildren<UIWidget> (true);
		int min = int.MaxValue;
		int c = widgets.Length;
		for (int i = 0; i < c; i++) 
		{
			if(widgets[i].depth < min)
			{
				min = widgets[i].depth;
			}
		}
		int delta = d - min;
		for (int i = 0; i < c; i++) 
		{
			widgets[i].depth += delta;
		}
    }

    //-------
    // Alpha
    //-------
    public void SetAlpha(float alpha){
        // Includes inactive widgets. It skips the loading bar, widgets whose transform has no
        // parent, and children of an object named ExclamationMark.
        UIWidget[] widgets = gameObject.GetComponentsInChildren<UIWidget>(true);
        int c = widgets.Length;
        for (int i = 0; i < c; i++)
        {
            // don't set loading bar's alpha to 0
            Transform parent = widgets[i].transform.parent;
            if((widgets[i] != loadingBar) && (parent != null) 
                && parent.name != "ExclamationMark")
            {
                widgets[i].alpha = alpha;
            }
        }
    }

    /// <summary>
    /// Set by SetDarken and cleared by SetUndarken, so each applies at most once and the two stay
    /// paired.
    /// </summary>
    private bool darkened;

    public void SetDarken()
    {
        if(!darkened)
        {
            // Darkens the current colors by 0.6; SetUndarken uses the same factor to undo it. The
            // icon goes through SetIconColor so room icon widgets follow.
            float t = 0.6f;
            if(back != null)
            {
                back.color = MyUtils.Darken(back.color, t);
            }
            if(icon != null)
            {
                SetIconColor(MyUtils.Darken(icon.color, t));
            }
            if (infoButton != null)
            {
                infoButton.color = MyUtils.Darken(infoButton.color, t);
            }
            if (infoButtonPlus != null)
            {
                infoButtonPlus.color = MyUtils.Darken(infoButtonPlus.color, t);
            }
            darkened = true;
        }
    }

    /// <summary>
    /// Called at the start of each real SetViewMode change, so a darkened EDIT_DISABLED look is
    /// lifted before new colors are set.
    /// </summary>
    public void SetUndarken()
    {
        if(darkened)
        {
            float t = 0.6f;
            if (back != null)
            {
                back.color = MyUtils.UnDarken(back.color, t);
            }
            if (icon != null)
            {
                SetIconColor(MyUtils.UnDarken(icon.color, t));
            }
            if (infoButton != null)
            {
                infoButton.color = MyUtils.UnDarken(infoButton.color, t);
            }
            if (infoButtonPlus != null)
            {
                infoButtonPlus.color = MyUtils.UnDarken(infoButtonPlus.color, t);
            }
            darkened = false;
        }
    }

    /// <summary>
    /// Current feedback state, read by Update for the pulse, by SetIconColor for alpha and by
    /// SetEnergyRootActive.
    /// </summary>
    private EFeedback feedback = EFeedback.None;

    /// <summary>
    /// Marker shown while feedback is Maxed.
    /// </summary>
    public GameObject maxed;
    /// <summary>
    /// Marker pulsed by Update while feedback is Refill.
    /// </summary>
    public Transform refill;

    /// <summary>
    /// Fetched from refill the first time Refill is entered; Update fades it with the pulse.
    /// </summary>
    private UIWidget refillWidget;

    /// <summary>
    /// Written by the Refill pulse in Update and read by SetIconColor; reset to 1 when Refill
    /// starts.
    /// </summary>
    private float iconFeedbackAlpha = 1f;

    /// <summary>
    /// Acts only on a change: it undoes the old state, then sets up the new one.
    /// </summary>
    private void SetFeedback(EFeedback value)
    {
        if (feedback != value)
        {
            EFeedback old = feedback;
            // The new value is stored before the undo step, so SetEnergyRootActive(true) below no
            // longer sees Maxed and can show the cost again.
            feedback = value;
            switch(old)
            {
                case EFeedback.Maxed:
                    if(maxed != null)
                    {
                        NGUITools.SetActiveSelf(maxed, false);
                    }
                    SetEnergyRootActive(true);
                    break;
                case EFeedback.Refill:
                    if(refill != null)
                    {
                        NGUITools.SetActiveSelf(refill.gameObject, false);
                    }
                    if(icon != null || roomIcon != null)
                    {
                        // Puts the icon back to scale 1 and the room icon back to its fit scale
                        // after the pulse.
                        IconTransform.localScale = Vector3.one;
                        if(roomIcon != null)
                        {
                            RoomIconTransform.localScale = Vector3.one * roomIconScale;
                        }
                    }
                    break;
            }
            switch(feedback)
            {
                case EFeedback.None:
                    if(maxed != null)
                    {
                        NGUITools.SetActiveSelf(maxed, false);
                    }
                    if(refill != null)
                    {
                        NGUITools.SetActiveSelf(refill.gameObject, false);
                    }
                    // Recolors the icon now that feedback is no longer Refill, so the pulse alpha
                    // no longer applies.
                    SetIconColor(GetIconColor());
                    break;
                case EFeedback.Maxed:
                    SetEnergyRootActive(false);
                    if(maxed != null)
                    {
                        NGUITools.SetActiveSelf(maxed, true);
                    }
                    break;
                case EFeedback.Refill:
                    if(icon != null || roomIcon != null)
                    {
                        iconFeedbackAlpha = 1f;
                    }
                    if(refill != null)
                    {
                        NGUITools.SetActiveSelf(refill.gameObject, true);
                        if(refillWidget == null)
                        {
                            refillWidget = refill.gameObject.GetComponent<UIWidget>(); 
                        }
                    }
                    break;
            }
        }
    }

    //--------------------
    // Quick Action shits
    //-------------------
    public void OnRoomShotCut_ShowInfo()
    {
        // Forwards this button to the edit ship UI; editShipUI must be assigned, and the same
        // holds for the two handlers below.
        editShipUI.OnRoomShortCutInfo(this);
    }

    public void OnRoomShotCut_Recycle()
    {
        editShipUI.OnRoomShortCutRecycle(this);
    }

    public void OnRoomShotCut_Upgrade()
    {
        editShipUI.OnRoomShortCutUpgrade(this);
    }
}
