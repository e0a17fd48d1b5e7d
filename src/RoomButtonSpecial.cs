using UnityEngine;

/// <summary>
/// The battle button of the ship's special room: it fills with the room's loading, shows ready or
/// not ready, can be switched off (EDIT mode, for tutorials), and plays a shuffle while a new
/// random special replaces the used one.
/// </summary>
public class RoomButtonSpecial : MonoBehaviour, EventListener
{
	public enum EButtonMode
	{
		BATTLE,
		EDIT
	}

	public enum EButtonViewMode
	{
		NONE,
		READY,
		NOT_READY,
		ACTIVE,
		SPECIAL_DISABLED
	}

	[HideInInspector]
	public RoomModel room;
	[HideInInspector]
	public RoomData data;
	public EButtonMode currentMode = EButtonMode.BATTLE;
	public EButtonViewMode currentViewMode = EButtonViewMode.NONE;
	public Transform arrowAnchor;
	public Transform tutorialFocusAnchor;
	public UISprite loadingBar;
	public UILabel nameLabel;
	public GameObject readyRoot;
	public GameObject disabledRoot;
	/// <summary>
	/// Seconds the shuffle plays when a new special comes in.
	/// </summary>
	public float randomAnimationDuration = 2.0f;
	public float selectDuration = 0.2f;

	private ShipModel ship;
	private float randomAnimationTime = 0;
	private float selectTime = 0;

	void Awake()
	{
		EventManager.Instance.AddEventListener(EventManager.EventName.SpecialReplaced, this);
	}

	void OnDestroy()
	{
		if (EventManager.IsValid())
		{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.SpecialReplaced, this);
		}
		room = null;
		data = null;
		ship = null;
	}

	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
	{
		if (type == EventManager.EventName.SpecialReplaced)
		{
			SpecialReplaced replaced = ev as SpecialReplaced;
			if (replaced != null && replaced.room != null && replaced.room == room)
			{
				data = room.roomData;
				randomAnimationTime = randomAnimationDuration;
				ShowName();
			}
		}
	}

	public void SetInfo(ShipModel _ship, RoomModel _room)
	{
		ship = _ship;
		room = _room;
		data = room != null ? room.roomData : null;
		ShowName();
	}

	public void SetMode(EButtonMode mode)
	{
		currentMode = mode;
	}

	public void SetViewMode(EButtonViewMode mode, bool forced = false)
	{
		if (currentViewMode == mode && !forced)
		{
			return;
		}
		currentViewMode = mode;
		if (readyRoot != null)
		{
			readyRoot.SetActive(mode == EButtonViewMode.READY);
		}
		if (disabledRoot != null)
		{
			disabledRoot.SetActive(mode == EButtonViewMode.SPECIAL_DISABLED);
		}
	}

	/// <summary>
	/// The press feedback of a use: the button shows active for a moment.
	/// </summary>
	public void OneSelect()
	{
		selectTime = selectDuration;
		SetViewMode(EButtonViewMode.ACTIVE);
	}

	public bool IsPlayingRandomAnimation()
	{
		return randomAnimationTime > 0;
	}

	void Update()
	{
		if (randomAnimationTime > 0)
		{
			randomAnimationTime -= Time.deltaTime;
		}
		if (selectTime > 0)
		{
			selectTime -= Time.deltaTime;
			return;
		}
		if (room == null || currentMode != EButtonMode.BATTLE)
		{
			return;
		}
		if (loadingBar != null)
		{
			loadingBar.fillAmount = room.GetDeltaCost();
		}
		if (room.IsActivated())
		{
			SetViewMode(EButtonViewMode.ACTIVE);
		}
		else if (ship != null && ship.IsRoomReady(room) && !IsPlayingRandomAnimation())
		{
			SetViewMode(EButtonViewMode.READY);
		}
		else
		{
			SetViewMode(EButtonViewMode.NOT_READY);
		}
	}

	private void ShowName()
	{
		if (nameLabel != null && data != null && data.itemDefinition != null)
		{
			nameLabel.text = Localization.Get(data.itemDefinition.Get("tidName"));
		}
	}
}
