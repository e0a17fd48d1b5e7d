/*
 * Drives a HUD marker for one room slot, drone or ship, made of a health bar, an icon, a rotating
 * target reticle and a charge indicator. One of SetRoom, SetDrone or SetShip picks the mode and
 * decides whether the object is an enemy. EventManager events then reach OnCustomEvent, which
 * updates the selected room, the hit timer and the charge marker. CheckTargeting maps targeting
 * type, mode and side to an IDLE, TARGET or INVISIBLE view, and SetState applies that view through
 * alpha and scale tweens while switching the collider. Update polls hit points every frame, plays
 * the red hit fade and keeps colors in step with the saved target.
 */
using UnityEngine;
using System.Collections.Generic;
using Math = UnityEngine.Mathf;

public class ContextHUD : MonoBehaviour, EventListener
{
	/// <summary>
	/// States passed to SetState; NONE is only the starting value, so the first real state always
	/// differs from it.
	/// </summary>
	public enum EContextView
	{
		NONE = 0,
		IDLE,
		INVISIBLE,
		TARGET
	}
	/// <summary>
	/// Chooses which model GetObjectLife and GetObjectOwner read; it is set by SetRoom, SetDrone or
	/// SetShip.
	/// </summary>
	private enum EMode
	{
		NONE = 0,
		DRONE,
		SLOT,
		SHIP
	}

	public static Color ELECTRIC_BLUE = MyUtils.HexToColor("4df39b");
	/// <summary>
	/// Used for a dead enemy marker (RGB 0, 90, 96 out of 255).
	/// </summary>
	public static Color DARK_BLUE = new Color(0, 90.0f/255.0f, 96.0f/255.0f);
	
	/// <summary>
	/// Seconds for every alpha and scale tween started by the view methods.
	/// </summary>
	private const float TRANSFORM_DURATION = 0.2f;
	/// <summary>
	/// Seconds of the red hit fade; Update divides the time left by this, so the fade factor runs
	/// from 1 down to 0.
	/// </summary>
	private const float HIT_EFFECT_TIME = 0.5f;

	[HideInInspector]
	public DroneView drone = null;
	[HideInInspector]
	public RoomView room = null;
	[HideInInspector]
	public ShipView shipView = null;
	[HideInInspector]
	public ShipModel ship;

	private GameObject roomParentSlot = null;

	/// <summary>
	/// Hit points last drawn; Update compares current HP with this and calls SetLife only when they
	/// differ.
	/// </summary>
	private float lastHP = -1;
	/// <summary>
	/// Divisor for the health bar fill; it stays -1 unless Config runs.
	/// </summary>
	private float maxHealth  = -1;
	/// <summary>
	/// Makes the next SetState reapply its view even when the state has not changed.
	/// </summary>
	private bool forceStateChange = true;

	public GameObject iconParent = null;
	public Vector2 iconSize;
	private GameObject roomIcon = null;
	private UIWidget[] roomIconWidgets = null;
	public GameObject targetTransform;
	public UISprite innerTarget;
	public UISprite outTarget;
	public UISprite sqTarget;
	public UISprite chargeTarget;
	public Transform lifeAndIconTransform;

	public UITexture healthBar;
	/// <summary>
	/// Countdown in seconds; while positive, Update runs the hit fade.
	/// </summary>
	private float hitEffect = 0;
	/// <summary>
	/// True while the hit fade owns the colors; SetState switches only the collider while this is
	/// set.
	/// </summary>
	private bool hitEffectStarted = false;
	private bool isEnemy = false;

	public EContextView currentContextView = EContextView.NONE;
	
	public Transform anchor;
	/// <summary>
	/// Transform taken from Follow3D for enemy rooms; its distance to the camera decides when the
	/// marker activates.
	/// </summary>
	private Transform following;
	private float minDistance = 20;
	/// <summary>
	/// Whether the anchor has been tweened to full scale; enemy rooms reset this to false and start
	/// at scale zero.
	/// </summary>
	private bool activated = false;
	private RoomView selectedRoom = null;
	public GameObject raisingTextPrefab;
	private Transform cameraTransform;

	/// <summary>
	/// Weapon room whose charge keeps chargeTarget visible; cleared once its chargeTime reaches
	/// zero.
	/// </summary>
	private RoomView aimingRoomView = null;
	private RoomData.ETargetingType targeting = RoomData.ETargetingType.NONE;
	private EMode mode = EMode.NONE;
	private GameObject viewObject;
	public GameObject warningSignal;

	/// <summary>
	/// Gates floating health numbers; StartFight and SetDrone turn it on, EndFight turns it off.
	/// </summary>
	private bool allowSpawnChangeLife = false;

	void Awake()
	{
		// isEnemy is still false here, so the non-enemy branch fades everything to zero.
		SetIdleView();
		if(warningSignal != null) 
			warningSignal.SetActive(false);
	}

	void Start ()
	{
		EventManager.Instance.AddEventListener (EventManager.EventName.RoomButtonSelected, this);
		EventManager.Instance.AddEventListener (EventManager.EventName.CountdownFinished, this);
		EventManager.Instance.AddEventListener (EventManager.EventName.ShipDamageImpact, this);
		EventManager.Instance.AddEventListener (EventManager.EventName.GameObjectDestroyed, this);
		EventManager.Instance.AddEventListener (EventManager.EventName.BattleSavedCommand, this);
		EventManager.Instance.AddEventListener (EventManager.EventName.DroneCommand, this);
		EventManager.Instance.AddEventListener (EventManager.EventName.DroneDamageImpact, this);
		EventManager.Instance.AddEventListener (EventManager.EventName.StartFight, this);
		EventManager.Instance.AddEventListener (EventManager.EventName.EndFight, this);
		EventManager.Instance.AddEventListener (EventManager.EventName.RoomActivated, this);

		// Random start angles keep several markers from spinning in step.
		innerTarget.transform.Rotate(Vector3.forward, Random.Range(0f,360f), Space.World);
		outTarget.transform.Rotate(Vector3.forward, Random.Range(0f,360f), Space.World);

		Activate();
	}

	void OnDestroy()
	{
		if(EventManager.Instance != null)
		{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.RoomButtonSelected, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.CountdownFinished, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.ShipDamageImpact, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.GameObjectDestroyed, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.BattleSavedCommand, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.DroneCommand, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.DroneDamageImpact, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.StartFight, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.EndFight, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.RoomActivated, this);
		}

		drone = null;
		room = null;
		shipView = null;
		ship = null;

		roomParentSlot = null;
		iconParent = null;
		roomIcon = null;
		targetTransform = null;
		innerTarget = null;
		outTarget = null;
		sqTarget = null;
		lifeAndIconTransform = null;
		healthBar = null;
		anchor = null;
		following = null;
		selectedRoom = null;
		raisingTextPrefab = null;
		cameraTransform = null;
		viewObject = null;
		warningSignal = null;
	}

	void Update ()
	{
		// The lookup is retried each frame until a main camera exists.
		if(cameraTransform == null && Camera.main != null) cameraTransform = Camera.main.transform;

		// Inner ring turns 42 degrees a second and outer ring 24 the other way; deltaTime makes
		// the speed independent of frame rate.
		innerTarget.transform.Rotate(Vector3.forward, 42 * Time.deltaTime, Space.World);
		outTarget.transform.Rotate(Vector3.forward, -24 * Time.deltaTime, Space.World);

		if(isEnemy)
		{
			if(!activated)
			{
				// Distance from camera to the followed object; once it is within minDistance (20),
				// Activate runs, and it never runs again.
				float d = (following.position - cameraTransform.position).magnitude;

				if(d <= minDistance) //activar solo si esta cerca
				{
					Activate();
				}
			}
			UpdateIfTargetMarkIsVisibleAndCollidable();
		}

		// Polling catches HP changes that arrive without a damage event, and SetLife is skipped
		// when the value is unchanged.
		float HP = GetObjectLife();
		if(lastHP != HP) SetLife(HP);

		if(hitEffect > 0)
		{
			hitEffect -= Time.deltaTime;
			// Example: with 0.25 s left, delta is 0.5, halfway between the state color and red;
			// once the timer drops below zero, EndHitEffect restores the state view.
			if(hitEffect < 0) EndHitEffect(); else SetToHitEffect(hitEffect/HIT_EFFECT_TIME);
		}
		else if(activated && roomIconWidgets != null) 
		{
			Color c = GetStateColor();
			c.a = roomIconWidgets[0].alpha;
			Color iconColor = c;
			if(isEnemy)
			{
				// Enemy icons stay white while the reticle takes the state color.
				iconColor = Color.white;
				iconColor.a = roomIconWidgets[0].alpha;
			}
			SetColor(c, iconColor);
		}

		if(currentContextView == EContextView.TARGET && selectedRoom != null)
		{
			bool isMainTarget = ShipControl.savedTarget != null && viewObject == ShipControl.savedTarget.gameObject;

			if(isMainTarget)
			{
				float cost = 0;
				// Within one second of the selected room last aiming at this object, the inner
				// ring pulses toward blue, or red for enemies, with sin(time*20), about 3.2 pulses
				// a second.
				if(selectedRoom.lastTarget == viewObject && Time.time <= selectedRoom.lastTargetTime + 1) // 1 sec
				{
					outTarget.transform.localScale = Vector3.one;
					outTarget.alpha = 1;

					Color c = ELECTRIC_BLUE;
					if(isEnemy) c = Color.red;

					innerTarget.color = Color.Lerp(innerTarget.color, c, (Math.Sin(Time.time * 20)+1)*0.5f);
				}
				else
				{
					// Example: cost 0.25 gives outer scale 1.75 and alpha 0.25; cost 1 gives scale
					// 1 and alpha 1.
					cost = selectedRoom.model.GetDeltaCost();
					outTarget.transform.localScale = Vector3.one + Vector3.one * (1 - cost);
					outTarget.alpha = cost;
				}
			}
			else
			{
				outTarget.transform.localScale = Vector3.one;
				outTarget.alpha = 1;
			}
		}

		switch(mode)
		{
			case EMode.SLOT:
			{
				if(warningSignal != null && isEnemy)
				{
					// Enemy slots show the warning while their room is charging.
					warningSignal.SetActive(room.model.IsCharging());
				}
				break;
			}
			
			default:
				break;
		}
		
		if(chargeTarget.gameObject.activeInHierarchy && aimingRoomView != null)
		{
			// The charge marker hides once the aiming room's chargeTime is zero or less.
			if(aimingRoomView.model.chargeTime <= 0)
			{
				chargeTarget.gameObject.SetActive(false);
				aimingRoomView = null;
			}
		}
	}

	/// <summary>
	/// Returns 0 for mode NONE or a cleared drone; callers treat 0 or less as dead.
	/// </summary>
	private float GetObjectLife()
	{
		float HP = 0;
		switch(mode)
		{
		case EMode.DRONE:
			if(drone != null) HP = drone.model.currentHP;
			break;
		case EMode.SLOT:
			HP = room.model.currentHP;
			break;
		case EMode.SHIP:
			HP = ship.currentHP;
			break;
		}
		return HP;
	}

	private long GetObjectOwner()
	{
		// Returned unchanged when mode is NONE.
		long owner = -1234;
		switch(mode)
		{
		case EMode.SLOT:
			owner = room.model.owner;
			break;
		case EMode.DRONE:
			owner = drone.model.owner;
			break;
		case EMode.SHIP:
			owner = ship.owner;
			break;
		}
		return owner;
	}

	/// <summary>
	/// The first call stops alpha tweens and snaps everything to red; later calls lerp back toward
	/// the state color as delta falls toward 0.
	/// </summary>
	private void SetToHitEffect(float delta)
	{
		if(!hitEffectStarted)
		{
			StopAllAlphaTweens();
			SetColor(Color.red, Color.red);
			hitEffectStarted = true;
		}
		else
		{
			Color c = Color.Lerp(GetStateColor(), Color.red, delta);
			Color iconColor = c;
			if(isEnemy)
			{
				iconColor = Color.Lerp(Color.white, Color.red, delta);;
			}
			SetColor(c, iconColor);
		}
	}

	/// <summary>
	/// Forcing the state change makes CheckTargeting reapply the view that was held back during the
	/// fade.
	/// </summary>
	private void EndHitEffect()
	{
		hitEffectStarted = false;
		forceStateChange = true;
		CheckTargeting();
	}

	private void Activate()
	{
		if(!activated)
		{
			TweenScale.Begin(anchor.gameObject,0.25f,Vector3.one);
			activated = true;
		}
	}

	/// <summary>
	/// Loads the icon named in the room definition, sizes it with Config and compares the owner
	/// with the current player. Enemy markers start with the anchor at scale zero and activated
	/// false, so Update reveals them by camera distance. roomParentSlot holds the parent ship's
	/// object so that its GameObjectDestroyed event removes this marker.
	/// </summary>
	public void SetRoom(RoomView r)
	{
		roomParentSlot = null;
		room = r;
		mode = EMode.SLOT;
		viewObject = room.gameObject;
		if(room != null)
		{
			roomParentSlot = room.parentSlot.parentShip.gameObject;

			string iconName = r.model.roomData.definition.Get("iconName");
			GameObject icon = InstanceManager.AssetLoader.Load(iconName) as GameObject;
			Config(icon, room.model.GetMaxHP());

			if(InstanceManager.CurrentSceneManager.GetCurrentPlayerId() != r.model.owner)
			{
				isEnemy = true;
				anchor.localScale = Vector3.zero;
				following = GetComponent<Follow3D>().follow;
				activated = false;
			}
			else 
				isEnemy = false;

			ship = r.parentSlot.parentShip.model;
			// Overwrites the full-health value from Config, so HP already lost does not spawn a
			// number.
			lastHP = room.model.currentHP;
			SetState(EContextView.IDLE);
		}
	}

	/// <summary>
	/// Passing null clears the drone but keeps mode DRONE, so GetObjectLife returns 0 from then on;
	/// the destroy command relies on this. The ship model is looked up by the drone owner's id.
	/// </summary>
	public void SetDrone(DroneView dr)
	{
		drone = dr;
		mode = EMode.DRONE;
		if(drone != null)
		{
			allowSpawnChangeLife = true;
			viewObject = dr.gameObject;
			string iconName = dr.model.definition.Get("iconName");
			GameObject icon = InstanceManager.AssetLoader.Load(iconName) as GameObject;
			if(icon == null)
			{
				// Config still runs without an icon and sets health values.
				Debug.Log(iconName);
			}
			Config(icon, drone.model.droneData.droneHP);
			isEnemy = dr.model.owner != InstanceManager.CurrentSceneManager.GetCurrentPlayerId();

			ship = InstanceManager.CurrentSceneManager.GetShipById(dr.model.owner).model;
			SetState(EContextView.IDLE);
		}
	}

	/// <summary>
	/// Hides the life and icon group and never calls Config; SetLife returns at once for ships.
	/// </summary>
	public void SetShip(ShipView s)
	{
		mode = EMode.SHIP;
		lifeAndIconTransform.gameObject.SetActive(false);
		innerTarget.color = ELECTRIC_BLUE;
		outTarget.color = ELECTRIC_BLUE;
		viewObject = s.gameObject;
		isEnemy = s.model.owner != InstanceManager.CurrentSceneManager.GetCurrentPlayerId();
		shipView = s;
		ship = s.model;
		SetState(EContextView.IDLE);
	}

	/// <summary>
	/// Puts the icon under iconParent and scales it evenly to fit iconSize on the axis that
	/// overshoots more. Example: container 200x100 with iconSize 50x50 gives hratio 150 &gt; vratio
	/// 50, so scale 0.25 and a 50x25 icon. The vertical offset uses the unscaled container height.
	/// </summary>
	private void Config(GameObject prefab, int _maxHealth)
	{
		if(prefab != null)
		{
			GameObject roomModel = NGUITools.AddChild(iconParent, prefab);

			Rect container = MyUtils.GetContainerRect(roomModel);
			float hratio = container.width - iconSize.x;
			float vratio = container.height - iconSize.y;

			float scale = 1;
			Vector3 pos = Vector2.zero;
			pos.y += container.height;
			roomModel.transform.localPosition = pos;

			if(hratio > vratio)
			{
				scale = iconSize.x / container.width;
			}
			else
			{
				scale = iconSize.y / container.height;
			}

			roomModel.transform.localScale = Vector3.one * scale;
			// Raises the icon's widget depth by 2.
			MyUtils.AddDepth(roomModel, 2);
			roomIcon = roomModel;
			roomIconWidgets = roomModel.GetComponentsInChildren<UIWidget>();
		}

		SetColorToRoomWidgets(ELECTRIC_BLUE);
		innerTarget.color = ELECTRIC_BLUE;
		outTarget.color = ELECTRIC_BLUE;

		// lastHP starts at full health, so a drone spawned below full shows the difference on its
		// first Update.
		lastHP = _maxHealth;
		maxHealth = _maxHealth;
	}

	void SetColorToRoomWidgets(Color c)
	{
		if(roomIconWidgets != null) for(int i = 0, size = roomIconWidgets.Length; i < size; i++) roomIconWidgets[i].color = c;
	}

	public void SetDistanceToSlot(int distanceToSlot)
	{
		// Forces CheckTargeting to reapply the current view.
		forceStateChange = true;
		CheckTargeting ();
	}

	/// <summary>
	/// Recolors the icon and rings, spawns a floating number for the change, then sets the health
	/// bar fill. Ship markers return at once.
	/// </summary>
	public void SetLife(float l, bool isCritical = false)
	{
		if(mode == EMode.SHIP)
		{
			return;
		}
		if(mode != EMode.SHIP && isEnemy)
		{
			UpdateIfTargetMarkIsVisibleAndCollidable();
		}

		Color c = GetStateColor();

		if(roomIconWidgets != null)
		{
			c.a = roomIconWidgets[0].alpha;
			SetColorToRoomWidgets(c);
		}
		c.a = innerTarget.color.a; innerTarget.color = c;
		c.a = outTarget.color.a; outTarget.color = c;

		// Truncates before subtracting: 10.6 to 10.2 gives 0 and no number, while 10.2 to 9.9
		// gives -1.
		int dif = (int)l - (int)lastHP;
		if (dif != 0 && allowSpawnChangeLife)
		{
			GameObject go = NGUITools.AddChild(anchor.gameObject, raisingTextPrefab);
			go.transform.localPosition = Vector3.up * 50;
			RaisingText rt = go.GetComponent<RaisingText>();
			
			if(dif < 0)
			{
				if(isCritical)
				{
					rt.SetMode(RaisingText.Mode.CRITICAL_DAMAGE);
					rt.SetValue(dif);
				}
				else
				{
					rt.SetMode(RaisingText.Mode.HEALTH_CHANGE);
					rt.SetValue(dif);
				}
			}
			else
			{
				// Change text mode if value > 0  (it means that room has healed)
				rt.SetMode(RaisingText.Mode.HEALTH_CHANGE);
				rt.SetValue(dif);
			}
			
			
			if(mode == EMode.DRONE)
			{
				// Drone numbers end their scale tween at one.
				TweenScale ts = go.GetComponent<TweenScale>();
				if(ts != null) 
				{
					ts.to = Vector3.one;
				}
			}
		}
		// Example: 30 of 120 HP fills a quarter of the bar.
		healthBar.fillAmount = (float)l / (float)maxHealth;
		lastHP = l;
	}

	void SetColor(Color c, Color iconColor)
	{
		SetColorToRoomWidgets(iconColor);
		innerTarget.color = c;
		outTarget.color = c;
		sqTarget.color = c;
	}

	/// <summary>
	/// The saved target gets white over anything else; a dead object gets dark blue if it is an
	/// enemy and red if not; anything else gets electric blue.
	/// </summary>
	Color GetStateColor()
	{
		Color c = ELECTRIC_BLUE;
		if(GetObjectLife() <= 0)
		{
			if(isEnemy) c = DARK_BLUE;
			else c = Color.red;
		}
		
		if(ShipControl.savedTarget != null && viewObject == ShipControl.savedTarget.gameObject) 
		{
			c = Color.white;
		}
		return c;
	}

	public void OnCustomEvent (EventManager.EventName type, CustomEvent ev)
	{
		switch(type)
		{
			case EventManager.EventName.RoomActivated:
				RoomActivated activateRoom = ev as RoomActivated;
				// The target's children are searched for a RoomView, then a DroneView, then a
				// ShipView; the first kind found decides whether the activated room aims at this
				// marker.
				if(activateRoom.target != null)
				{
					bool isMyWeapon = false;
					RoomView roomOne = activateRoom.target.GetComponentInChildren<RoomView>();
					if(roomOne != null)
					{
						isMyWeapon = roomOne == room;
					}
					else
					{
						DroneView drone = activateRoom.target.GetComponentInChildren<DroneView>();
						if(drone != null)
						{
							isMyWeapon = drone == this.drone;
						}
						else
						{
							ShipView shipView = activateRoom.target.GetComponentInChildren<ShipView>();
							if(shipView != null)
							{
								isMyWeapon = shipView == this.shipView;
							}
						}
					}

					// Shows the charge marker only for charging weapons aimed here, and only when
					// it is not already shown.
					if(activateRoom.room.model.roomData.weapon != null && !chargeTarget.gameObject.activeInHierarchy && 
					   activateRoom.room.model.roomData.weapon.charge > 0 && isMyWeapon)
					{
						chargeTarget.gameObject.SetActive(true);
						aimingRoomView = activateRoom.room;
					}
				}
				break;
			
			case EventManager.EventName.RoomButtonSelected:
			{
				RoomButtonSelected rb = ev as RoomButtonSelected;
				OnRoomSelected(rb.room);
				break;
			}

			case EventManager.EventName.CountdownFinished:
			{
				if(!activated) Activate();
				break;
			}

			case EventManager.EventName.ShipDamageImpact:
			{
				if(mode == EMode.SLOT)
				{
					ShipDamageImpact sdi = ev as ShipDamageImpact;
					// Only hits on this slot's room start the fade and pass the critical flag; the
					// lastHP check then stops Update from drawing the same change again.
					if(sdi.to != null && sdi.to.roomView == room)
					{
						hitEffect = HIT_EFFECT_TIME;
						float hp = GetObjectLife();
						if(lastHP != hp) SetLife(hp, sdi.isCritical);
					}
				}
				break;
			}

			case EventManager.EventName.GameObjectDestroyed:
				GameObjectDestroyed god = ev as GameObjectDestroyed;
				// The marker removes itself when its parent ship's object is destroyed.
				if(mode == EMode.SLOT && god.go == roomParentSlot)
				{
					Destroy(gameObject);
				}
				break;

			case EventManager.EventName.BattleSavedCommand:
				CheckTargetView();
				break;

			case EventManager.EventName.DroneCommand:
			{
				if(mode == EMode.DRONE)
				{
					DroneCommand dc = ev as DroneCommand;
					// Clears the drone first, so later frames read 0 HP, then destroys the marker.
					if(dc.drone == drone && dc.command == "destroy") 
					{
						SetDrone(null);
						NGUITools.Destroy(gameObject);
					}
				}
				break;
			}

			case EventManager.EventName.DroneDamageImpact:
			{
				if(mode == EMode.DRONE)
				{
					DroneDamageImpact ddi = ev as DroneDamageImpact;
					if(ddi.to != null && ddi.to == drone)
					{
						hitEffect = HIT_EFFECT_TIME;
						float hp = GetObjectLife();
						if(lastHP != hp) SetLife(hp, ddi.isCritical);
					}
				}
				break;
			}

			case EventManager.EventName.StartFight:
			{
				allowSpawnChangeLife = true;
				break;
			}

			case EventManager.EventName.EndFight:
			{
				allowSpawnChangeLife = false;
				break;
			}
		}
	}

	/// <summary>
	/// A null selection sets targeting to NONE; otherwise the room's targeting type is used.
	/// </summary>
	public void OnRoomSelected(RoomView room)
	{
		selectedRoom = room;
		if(selectedRoom == null) targeting = RoomData.ETargetingType.NONE;
		else targeting = selectedRoom.model.roomData.targeting;
		CheckTargeting();
	}



	/// <summary>
	/// In TARGET, the saved target shows the rotating rings and the others show the square.
	/// </summary>
	public void CheckTargetView()
	{
		if(currentContextView == EContextView.TARGET)
		{
			bool isMainTarget = ShipControl.savedTarget != null && viewObject == ShipControl.savedTarget.gameObject;
			innerTarget.gameObject.SetActive(isMainTarget);
			outTarget.gameObject.SetActive(isMainTarget);
			sqTarget.gameObject.SetActive(!isMainTarget);
		}
	}

	/// <summary>
	/// Enemy slots and drones become TARGET for OPPONENT_ALL or OPPONENT_GROUP, INVISIBLE for
	/// OPPONENT_HULL or PLAYER_ROOM, and otherwise drones become INVISIBLE and slots IDLE. Enemy
	/// ships become TARGET only for OPPONENT_HULL. Own slots with PLAYER_ROOM and own ships with
	/// PLAYER_SHIP become TARGET, and everything else INVISIBLE. An enemy marker in mode NONE is
	/// left alone.
	/// </summary>
	public void CheckTargeting()
	{
		if(isEnemy)
		{
			if(mode == EMode.DRONE || mode == EMode.SLOT)
			{
				if(targeting == RoomData.ETargetingType.OPPONENT_ALL || targeting == RoomData.ETargetingType.OPPONENT_GROUP)
				{
					SetState(EContextView.TARGET);
				}
				else if(targeting == RoomData.ETargetingType.OPPONENT_HULL || targeting == RoomData.ETargetingType.PLAYER_ROOM)
				{
					SetState(EContextView.INVISIBLE);
				}
				else if(mode == EMode.DRONE) SetState (EContextView.INVISIBLE);
				else SetState (EContextView.IDLE);
			}
			else if(mode == EMode.SHIP)
			{
				if(targeting == RoomData.ETargetingType.OPPONENT_HULL)
				{
					SetState(EContextView.TARGET);
				}
				else 
				{
					SetState(EContextView.INVISIBLE);
				}
			}
		}
		else
		{
			if(mode == EMode.SLOT && targeting == RoomData.ETargetingType.PLAYER_ROOM) 
			{
				bool isPositive = false;
				// selectedRoom is not null here, because OnRoomSelected sets targeting to NONE
				// when it is null.
				switch(selectedRoom.model.roomData.type)
				{
					case RoomData.ERoomType.SUPPORT:
					isPositive = true;
					break;

					default: 
					isPositive = true;
					break;
				}
				if(isPositive) SetState(EContextView.TARGET);
				else SetState(EContextView.INVISIBLE);
			}
			else if(mode == EMode.SHIP && targeting == RoomData.ETargetingType.PLAYER_SHIP) 
			{
				SetState(EContextView.TARGET);
			}
			else
			{
				SetState (EContextView.INVISIBLE);
			}
		}
	}

	void SetState(EContextView newState)
	{
		if(mode != EMode.SHIP)
		{
			// The collider is on only in TARGET; for enemy slots and drones the object must also
			// have HP above 0.
			GetComponent<Collider>().enabled = (newState == EContextView.TARGET) && (!isEnemy || GetObjectLife() > 0);
		}
		else
		{
			GetComponent<Collider>().enabled = (newState == EContextView.TARGET);
		}

		// The collider is updated even during the hit fade, but view tweens wait until
		// EndHitEffect forces them.
		if(hitEffectStarted) return;

		if(currentContextView != newState || forceStateChange)
		{
			// Running alpha tweens are stopped before new ones begin.
			StopAllAlphaTweens();
			forceStateChange = false;
			currentContextView = newState;
			switch(currentContextView)
			{
			case EContextView.IDLE:
				SetIdleView();
				break;
			case EContextView.TARGET:
				SetToTargetView();
				break;
			case EContextView.INVISIBLE:
				SetToInvisibleView();
				break;
			}
		}
	}

	private void SetIdleView()
	{
		// Enemies keep the icon and health bar visible with the reticle hidden; own objects hide
		// all of it.
		if(isEnemy)
		{
			TweenAlpha.Begin(innerTarget.gameObject, TRANSFORM_DURATION, 0);
			TweenAlpha.Begin(outTarget.gameObject, TRANSFORM_DURATION, 0);
			if(roomIcon != null)
                TweenAlpha.Begin(roomIcon, TRANSFORM_DURATION, 1);
			TweenScale.Begin(targetTransform, TRANSFORM_DURATION, Vector3.zero);
			TweenAlpha.Begin(healthBar.gameObject, TRANSFORM_DURATION, 1);
		}
		else
		{
			TweenAlpha.Begin(innerTarget.gameObject, TRANSFORM_DURATION, 0);
			TweenAlpha.Begin(outTarget.gameObject, TRANSFORM_DURATION, 0);
			if(roomIcon != null)
				TweenAlpha.Begin(roomIcon, TRANSFORM_DURATION, 0);
			TweenScale.Begin(targetTransform, TRANSFORM_DURATION, Vector3.zero);
			TweenAlpha.Begin(healthBar.gameObject, TRANSFORM_DURATION, 0);
		}
	}

	private void SetToInvisibleView()
	{
		TweenAlpha.Begin(innerTarget.gameObject, TRANSFORM_DURATION, 0);
		TweenAlpha.Begin(outTarget.gameObject, TRANSFORM_DURATION, 0);
		if(roomIcon != null)
			TweenAlpha.Begin(roomIcon, TRANSFORM_DURATION, 0);
		TweenScale.Begin(targetTransform, TRANSFORM_DURATION, Vector3.zero);
		TweenAlpha.Begin(healthBar.gameObject, TRANSFORM_DURATION, 0);
	}

	private void SetToTargetView()
	{
		TweenAlpha.Begin(innerTarget.gameObject, TRANSFORM_DURATION, 1);
		// Outer ring stops at half alpha; the Update paths may change it later.
		TweenAlpha.Begin(outTarget.gameObject, TRANSFORM_DURATION, 0.5f);
		if(roomIcon != null)
			TweenAlpha.Begin(roomIcon, TRANSFORM_DURATION, 1);
		TweenScale.Begin(targetTransform, TRANSFORM_DURATION, Vector3.one);
		TweenAlpha.Begin(healthBar.gameObject, TRANSFORM_DURATION, 1);
	}

	/// <summary>
	/// Disabled TweenAlpha components stop updating; TweenScale components are not touched.
	/// </summary>
	private void StopAllAlphaTweens()
	{
		List<TweenAlpha> tweens = new List<TweenAlpha>();
		
		tweens.AddRange(innerTarget.gameObject.GetComponents<TweenAlpha>());
		tweens.AddRange(outTarget.gameObject.GetComponents<TweenAlpha>());
		if(roomIcon != null)
			tweens.AddRange(roomIcon.GetComponents<TweenAlpha>());
		tweens.AddRange(targetTransform.GetComponents<TweenAlpha>());
		tweens.AddRange(healthBar.gameObject.GetComponents<TweenAlpha>());
		
		foreach(UITweener ta in tweens)
		{
			ta.enabled = false;
		}
	}

	private void UpdateIfTargetMarkIsVisibleAndCollidable()
	{
		// Hidden when dead or when a drone repairs this room; otherwise the collider follows the
		// TARGET state. This runs each frame for enemies and from SetLife.
		if(GetObjectLife() <= 0 || (room != null && ship.isRoomRepairingByDrone(room.model.roomId)))
		{
			anchor.gameObject.SetActive(false);
			GetComponent<Collider>().enabled = false;
		}
		else
		{
			anchor.gameObject.SetActive(true);
			GetComponent<Collider>().enabled = currentContextView == EContextView.TARGET;
		}
	}
}
