/*
 * One selectable ship slot in the hangar list, which shows the ship icon and name and a repair or
 * upgrade countdown. Selection is driven by ShipSlotSelected events comparing sku, and
 * HangarUpgradeShip events with a matching sid replace the ship data. Update polls the ship state
 * each frame and only changes the timer section when the state changes. Clicks reach
 * onShipButtonClick only while the slot is unlocked.
 */
using UnityEngine;

public class ShipButton : MonoBehaviour, EventListener 
{
	public delegate void OnShipButtonClick(ShipData data);
	public GameObject root;
	public UITexture texture;
	public UILabel shipName;
	public GameObject infoSection;
	public UISprite timerIcon;
	public UILabel timerLabel;
	public GameObject timeSection;
	public GameObject selectionSection;
	public ShipData ship;
	private bool selected;

	public bool isUnlocked = true;

	public OnShipButtonClick onShipButtonClick;

	public ShipData.EState lastKnownState ;

	public Color labelWhenSelected;
	public Color labelWhenNotSelected;

	public Color textureWhenNotSelected;

	private void Awake() 
	{
		// selected starts true so that the Deselect guard passes and the unselected colours are
		// applied on creation.
		selected = true;	// So, the call to Deselect() will really deselect this.
		Deselect ();
		
		EventManager.Instance.AddEventListener (EventManager.EventName.ShipSlotSelected, this, false);
	}

	// Use this for initialization
	void Start () 
	{
		EventManager.Instance.AddEventListener (EventManager.EventName.HangarUpgradeShip, this, false);
	}

	void OnDestroy()
	{
		if (EventManager.Instance != null) 
		{
			EventManager.Instance.RemoveEventListener (EventManager.EventName.ShipSlotSelected, this);
			EventManager.Instance.RemoveEventListener (EventManager.EventName.HangarUpgradeShip, this);
		}
	}

	void Update()
	{
		if (ship != null) 
		{
			// The timer icon and section are only switched when the state changes. Leaving IDLE
			// shows the section, and returning to IDLE hides it and resets the info position.
			if(lastKnownState != ship.CurrentState)
			{	
				if(ship.CurrentState != ShipData.EState.IDLE)
				{
					timeSection.SetActive(true);
					
					if(ship.CurrentState == ShipData.EState.REPAIRING)	
					{
						timerIcon.spriteName = "icon_repair";				
					}
					else												
					{
						timerIcon.spriteName = "icon_upgrade";
					}
				} 
				else
				{
					timeSection.SetActive(false);
					infoSection.transform.localPosition = Vector3.zero;
				}
				
				lastKnownState = ship.CurrentState;
			}
			
			// The countdown text is refreshed every frame while the ship is not idle.
			if(lastKnownState != ShipData.EState.IDLE)
			{
				timerLabel.text = ship.GetTimeStrToChangeState();
			}
		}
	}

	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
	{
		switch (type)
		{
			case EventManager.EventName.ShipSlotSelected:
			{
				ShipSlotSelected slotSelectedEvent = ev as ShipSlotSelected;
				if (slotSelectedEvent.ship.sku != ship.sku)
				{
					Deselect();
				}
				else
				{
					Select();
				}
				break;
			}
			case EventManager.EventName.HangarUpgradeShip:
			{
				HangarUpgradeShip upgradeShipEvent = ev as HangarUpgradeShip;
				// Upgrades are matched by sid, but selection is matched by sku.
				if (upgradeShipEvent.upgrade.sid == ship.sid)
				{
					SetData(upgradeShipEvent.upgrade);
				}
				break;
			}
		}
	}

	public void SetData(ShipData s)
	{
		ship = s;
		shipName.Tid = s.shipDefinition.Get("tidName");

		// Get the icon...
		string iconName = ship.shipDefinition.Get("iconName");
		Debug.Log ("iconname: " + iconName);
		Texture2D iconTexture = Resources.Load("Textures/ShipIcons/" + iconName) as Texture2D;

		if (iconTexture != null) 
		{
			texture.mainTexture = iconTexture;
			// Pixel-perfect sizing comes first so that the 0.7 scale is applied to the icon's
			// native size.
			texture.MakePixelPerfect();	// In case the icon has different dimensions...
			texture.transform.localScale = Vector3.one * 0.7f;
		} 
		else 
		{
			Debug.Log(iconName + " not found");
		}
	}

	public void SetUnlocked(bool _isUnlocked)
	{
		isUnlocked = _isUnlocked;
		// A locked slot turns off its collider, so it receives no clicks, and it is tinted black
		// whatever its selection.
		GetComponent<Collider>().enabled = isUnlocked;

		if (isUnlocked)
		{
			if(selected)
			{
				texture.color = Color.white;	
			}
			else
			{
				texture.color = textureWhenNotSelected;
			}
		}
		else
		{
			texture.color = Color.black;
		}
	}

	public void Select()
	{
		if (! selected) 
		{
			selected = true;
			selectionSection.SetActive(true);
			shipName.color = labelWhenSelected;
			
			if (texture != null) 
			{
				if(isUnlocked)
				{
					texture.color = Color.white;	
				}
				else
				{
					texture.color = Color.black;
				}
			}
		}
	}
	
	public void Deselect()
	{
		if (selected) 
		{
			selected = false;
			selectionSection.SetActive(false);
			shipName.color = labelWhenNotSelected;

			if (texture != null) 
			{
				if(isUnlocked)
				{
					texture.color = textureWhenNotSelected;	
				}
				else
				{
					texture.color = Color.black;
				}
			}
		}
	}
	
	private void OnClick()
	{
		if (onShipButtonClick != null && isUnlocked) 
		{
			onShipButtonClick (ship);	
		}
	}

	public void SetIsEnabled(bool value)
	{
		// Disabled slots are drawn at half alpha on both the icon and the name.
		float alpha;
		if (value) 
			alpha = 1.0f;
		else
			alpha = 0.5f;
			
		texture.alpha = alpha;
		shipName.alpha = alpha;
	}
}
