/*
 * Shows one room's details (icon, rating, rarity colours, tier and ship-type requirements, stat
 * rows, extras, owned count) and offers buy, unbolt or upgrade actions depending on where the
 * popup was opened from. Callers fill it with SetRoom, then SetOrigin, which reads roomData and so
 * must come after it, optionally SetBoxOrigin and SetEditShipUI, and then Open. When a box origin
 * is set, the popup grows out of that box and shrinks back into it. Each action goes through a
 * confirmation or resource check before it changes user data, sends network requests, dispatches
 * events and logs metrics. An upgrade takes two presses of OnUpgradeButton, one to preview costs
 * and stat changes and one to commit, after which Update animates the old values toward the new
 * room's values over two seconds.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LinqTools;

public class PopInfoRoom : Popup 
{
	/// <summary>
	/// OnUpgradeButton flips between INFO and UPGRADE to decide whether a press opens the cost
	/// preview or commits the upgrade.
	/// </summary>
	private enum EState
	{
		INFO,
		UNBOLT,
		UPGRADE,
	}
	
	/// <summary>
	/// Filled on the committing press of OnUpgradeButton and read back in
	/// OnLackOfResourcesResponse_roomUpgrade, whose callback receives only the transaction. shipSid
	/// and roomIndex are written only when the origin is CurrentShip.
	/// </summary>
	private struct BackupData_roomUpgrade
	{
		public int shipSid;
		public int roomIndex;
		
		public string upgradedRoomSku;
	}
	
	private EState state;

	public GameObject anchor;
	public GameObject MainInfoOrBuyAnchorGO;
	public GameObject MainUpgradeAnchorGO;
	
	public ButtonSupport backButton;
	public VALLARAButton sellButton;
	public UILabel sellLabel;
	public UIGrid sellGrid;

	public GameObject tierInfoGO;
	public GameObject upgradeDescriptionGO;
	public GameObject extrasGO;
	public GameObject descriptionGO;
	public GameObject unboltButtonGO;
	public GameObject upgradeButtonGO;
	public GameObject upgrade2ButtonGO;

	public UILabel title;
	public UILabel typeText;
	public UILabel description;
	
	public UILabel tierTitle;
	public UILabel powerfull;
	
	public UILabel tierValue;
	public UISprite tierBox;
	/// <summary>
	/// Captured in Awake before anything recolours the label, so SetRoom can restore it after a
	/// previous room painted it red.
	/// </summary>
	private Color tierOriginalColor;

	public UITexture roomTexture;

	public UILabel powerfullValue;

	public UILabel typeRequired;

	public UILabel roomsAmountTitle;
	public UILabel roomsAmount;
	public UISprite amountBackground;
	
	public GameObject roomPropertiesLineGO;
	public UIGrid roomPropertiesGrid;

	public GameObject roomTierUpgradeTypeGO;
	
	public UISprite upgradeResourcesBackgroundSprite;
	public GameObject[] upgradeResourcesStatusAnchorGO;
	public GameObject[] upgradeResourcesPriceAnchorGO;
	public UILabel upgradeRoomNameLabel;

	public UIAsset3DContainer container;

	public GameObject property;
	public DistributeArea propertiesGrid;

	public GameObject extrasContainer;
	public UILabel extrasDescription;
	public GameObject extraIconsPrefab;
	public UISprite extrasBackground;
	public GameObject extrasDescriptionsAnchor;

	public UILabel rareText;
	public UISprite rareBackgroundSprite;
	public UISprite shineInside;
	
	public UISprite closeButtonBackground;
	public UISprite closeButtonEx;

	public UISprite popupBackground;
	
	public Color colorNoMoneyEnough = Color.red;
	
	public Color normalColor = Color.grey;
	public Color rareColor = Color.grey;
	public Color epicColor = Color.grey;
	public Color specificColor = Color.grey;
	
	/// <summary>
	/// Red shade applied to the tier and ship-type fields when the current ship does not meet the
	/// room's requirement.
	/// </summary>
	private readonly Color COLOR_NO_LEVEL_ENOUGH = new Color(180/255f, 41/255f, 38/255f);

	public Camera camOver2D;

	public GameObject upgradeBar;
	public UISprite[] squares;

	/// <summary>
	/// Replaced by the next room's data after a successful upgrade, so every Populate call that
	/// follows shows the upgraded room.
	/// </summary>
	private RoomData roomData;
	private HangarSellRoom.EOrigin roomOrigin;

	/// <summary>
	/// Starting point of the post-upgrade interpolation; roomData is the end point.
	/// </summary>
	private RoomData upgradedFromRoomData;
	/// <summary>
	/// True while upgradingTimer runs; Update checks it to drive the transition and to re-enable
	/// the upgrade button when the timer finishes.
	/// </summary>
	private bool upgrading;
	private FakeTimer upgradingTimer = new FakeTimer();

	/// <summary>
	/// When non-null, Open and PlayOpenAnimation start the popup at this object's position and at
	/// scaleOrigin instead of using the base animation.
	/// </summary>
	private GameObject boxOrigin;
	private Vector3 scaleOrigin;
	private GameObject blackCurtain;

	/// <summary>
	/// Copies on the current ship plus copies in inventory, recomputed by UpdateRoomAmount;
	/// OnUnboltButton compares it with 1 to pick the last-copy warning.
	/// </summary>
	private long roomAmount;
	
	private EditShipUI editShipUI;
	
	/// <summary>
	/// Cached the first time the upgrade preview is shown, so each later preview shrinks from the
	/// original layout and not from an already shrunk one.
	/// </summary>
	private Vector3 upgradeResourcesBackgroundSpritePosition;
	private int upgradeResourcesBackgroundSpriteHeight;
	
	private RoomPropertiesHeader header;
	
	private BackupData_roomUpgrade backupData_roomUpgrade;

	/// <summary>
	/// Set by PlayTutorialBuyRoom; OnOpenAnimationDone then points the tutorial arrow at the buy
	/// button, and OnBuyRoom ends the tutorial.
	/// </summary>
	private bool tutorialBuyRoomEnabled = false;
	private EventDelegate.Callback tutorialOnDone = null;

	protected override void Awake()
	{
		// Must run before SetRoom can recolour tierValue, or the red could be cached as the
		// original colour.
		tierOriginalColor = tierValue.color;

		CalculaterOver2DViewport();
		
		base.Awake();

		MainInfoOrBuyAnchorGO.SetActive(true);
		MainUpgradeAnchorGO.SetActive(false);
		// The stat row is a template that AddRoomProperty clones and activates, so the template
		// itself stays hidden.
		roomPropertiesLineGO.SetActive(false);

		// The properties header sits on the same object as propertiesGrid; it fills the stat
		// display and supplies the localisation keys used by PopulateExtras and the upgrade
		// preview.
		header = propertiesGrid.GetComponent<RoomPropertiesHeader>();
	}

	public override void OnDestroy()
	{
		container.Remove3DObject();
		
		// Both handlers are removed because SetOrigin subscribes OnBuyRoom for shop rooms.
		// Removing a handler that was never added leaves the delegate unchanged.
		UIEventListener.Get(sellButton.gameObject).onClick -= OnBuyRoom;
		UIEventListener.Get(sellButton.gameObject).onClick -= OnSellRoom;
		
		base.OnDestroy();
	}
	
	private void SetUpgradeBars(DefinitionNode def)
	{
		// roomOrder sets how many squares are lit. For example, with roomOrder 3 and five squares,
		// the first three get alpha 1 and the last two 0.1. A missing or zero value dims them all.
		int roomOrder = def.GetAsInt("roomOrder", 0);

		for (int i = 0; i < squares.Length; ++i)
		{
			if (i < roomOrder)
			{
				squares[i].alpha = 1.0f;
			}
			else
			{
				squares[i].alpha = 0.1f;
			}
		}
	}

	public override void Open()
	{
		// Without a box origin, the standard popup opening runs. Otherwise the popup is enabled at
		// the box's position and scale so PlayOpenAnimation can tween it to the centre at full
		// size.
		if(boxOrigin == null)
		{
			base.Open();
		}
		else
		{
			executeOpenAnimation = true;
			enabled = true;
			
			transform.position = boxOrigin.transform.position;
			transform.localScale = scaleOrigin;
			
			// The curtain is cached so it can stay hidden while the popup grows and be shown once
			// the open animation ends.
			Transform bc = transform.FindChild("BlackCurtain");
			if(bc != null)
			{
				blackCurtain = bc.gameObject;
			}
		}

		tierInfoGO.SetActive(true);

		// Raises the currency bar's depth while this popup is open; OnBack restores the panel's
		// original depth.
		UISceneController.Instance.topUI.SetCurrencyDepth(7);
	}

	protected override void Update()
	{
		base.Update();
		
		if(upgrading)
		{
			// While upgrading, the timer advances each frame and the rating and properties are
			// interpolated. When it finishes, SetupUpgradeButton re-enables the button that the
			// upgrade disabled, or shows the max label if there is no further tier.
			upgradingTimer.Update(Time.deltaTime);
			UpdateUpgradingValues();
			
			if(upgradingTimer.HasFinished())
			{
				upgrading = false;
				SetupUpgradeButton();
			}
		}
	}


	private void UpdateUpgradingValues()
	{
		// The timer's delta is the interpolation factor. For example, going from rating 100 to 150
		// at delta 0.5 gives 125; the int cast drops fractions.
		float delta = upgradingTimer.GetDelta();
		
		int auxRating = (int) Mathf.Lerp(upgradedFromRoomData.GetRoomRating(), roomData.GetRoomRating(), delta);
		SetRoomRating(auxRating);
		
		header.PropertyTransition(upgradedFromRoomData, roomData, delta);
	}

	private void OnBack()
	{
		UISceneController.Instance.topUI.SetCurrencyDepth(UISceneController.Instance.GetOriginalCurrenciesPanelDepth());
		
		Close(false);
	}

	public void SetRoom(RoomData room)
	{
		roomData = room;
		
		// If the prefab named by the definition's iconName loads, it is added as a sibling of
		// roomTexture, scaled to fit the texture's area, and the texture is hidden. If it fails to
		// load, the texture stays visible.
		GameObject iconRoomPrefab = InstanceManager.AssetLoader.Load(roomData.definition.Get("iconName")) as GameObject;
		if(iconRoomPrefab != null)
		{
			Vector2 alotedSpace = new Vector2(roomTexture.width, roomTexture.height);

			GameObject iconRoom = NGUITools.AddChild(roomTexture.transform.parent.gameObject, iconRoomPrefab);
			iconRoom.transform.localPosition = roomTexture.transform.localPosition;
			Rect iconRect = MyUtils.GetContainerRect(iconRoom, false);

			// The axis that overshoots most decides the scale. For example, with a 200x100 area
			// and a 300x120 icon, widthDif 100 beats heightDif 20, so the factor is 200/300 ≈
			// 0.67, giving about 200x80. An icon smaller than the area gets a factor above 1.
			float widthDif = iconRect.width - alotedSpace.x;
			float heightDif = iconRect.height - alotedSpace.y;

			float scaleFixFactor = 1.0f;

			if(widthDif > heightDif)
			{
				scaleFixFactor = alotedSpace.x / iconRect.width;
			}
			else
			{
				scaleFixFactor = alotedSpace.y / iconRect.height;
			}

			iconRoom.transform.localScale = Vector3.one * scaleFixFactor;

			// Raises the icon's widget depths relative to the hidden texture's depth so it draws
			// in that layer.
			MyUtils.AddDepth(iconRoom, roomTexture.depth, true);

			iconRoomPrefab = null;

			roomTexture.enabled = false;
		}

		SetUpgradeBars(roomData.definition);

		title.SetText(Localization.Get(roomData.modelName));

		// Any category other than ATTACK gets the support label.
		typeText.Tid = room.category == RoomData.ERoomCategory.ATTACK ? "TID_UI_POPUP_ROOM_ATTACK" : "TID_UI_POPUP_ROOM_SUPPORT";

		description.SetText(Localization.Get(room.modelDescription));

		// Rarity colours are applied before the tier check below, because they also set tierTitle
		// and tierBox, which the red override must win over.
		PopulateRarityValuesAndColors();
		PopulateTierData();

		header.PopulateRoomProperties(property, roomData);
		PopulateExtras();

		tierValue.SetText(room.tierReq.ToString());
		
		// Reset first so a room that meets its requirement doesn't keep red from a previously
		// shown room.
		tierValue.color = tierOriginalColor;
		
		if( room.tierReq > InstanceManager.MyUserData.currentShip.level )
		{
			tierValue.color = COLOR_NO_LEVEL_ENOUGH;
			tierTitle.color = COLOR_NO_LEVEL_ENOUGH;
			tierBox.color = COLOR_NO_LEVEL_ENOUGH;
		}

		// Shows the definition's selling price on the action button; SetOrigin overwrites this
		// label with the purchase price for shop rooms.
		UILabel labelInChildren = sellButton.GetComponentInChildren<UILabel>();
		if(room.itemDefinition != null && labelInChildren != null)
		{
			labelInChildren.text = room.itemDefinition.Get("sellingPriceSC");
		}

		UpdateRoomAmount();
	}

	private void PopulateTierData()
	{
		SetRoomRating(roomData.definition.GetAsInt("roomRating", 0));
		
		// An empty requirement means the room fits every ship. Otherwise the name comes from the
		// first ship definition of that type, and the label is red when the current ship is a
		// different type.
		if (string.IsNullOrEmpty(roomData.shipTypeRequirement))
		{
			typeRequired.Tid = "TID_GEN_ALL";
		}
		else
		{
			// Cleared first so the label stays blank if no ship definition matches the type.
			typeRequired.Tid = String.Empty;
			List<DefinitionNode> ships = DefinitionsManager.Instance.GetDefinitionsWithType("ships", roomData.shipTypeRequirement);
			if (ships != null && ships.Count > 0 && ships[0] != null)
			{
				typeRequired.Tid = ships[0].Get("tidName"); 
				
				if( roomData.shipTypeRequirement != InstanceManager.MyUserData.currentShip.type )
				{
					typeRequired.color = COLOR_NO_LEVEL_ENOUGH;
				}

			}
		}
	}

	private void SetRoomRating(int rating)
	{
		powerfullValue.SetText(rating.ToString());
	}

	private void PopulateRarityValuesAndColors()
	{
		// Picks one accent colour from the rarity and derives every tinted widget from it. COMMON
		// splits on whether the room is tied to a ship type; plain common rooms hide the rarity
		// badge entirely.
		RoomData.ERarity rarity = RoomData.GetRarityFromString(roomData.definition.Get("rarity"));
		Color color = new Color();

		switch(rarity)
		{
		case RoomData.ERarity.RARE:
			color = rareColor;
			rareText.Tid = "TID_UI_ROOM_RARE";
			break;
		case RoomData.ERarity.EPIC:
			color = epicColor;
			rareText.Tid = "TID_UI_ROOM_EPIC";
			break;
		case RoomData.ERarity.COMMON:
			if( !string.IsNullOrEmpty(roomData.shipTypeRequirement) )
			{
				color = specificColor;
				rareText.Tid = "TID_UI_ROOM_SHIP_SPECIFIC";
			}
			else
			{
				color = normalColor;
				// Hides the badge's parent, so neither the text nor its background shows for plain
				// common rooms.
				rareText.transform.parent.gameObject.SetActive(false);
			}
			break;
		}

		rareText.color = color;
		rareBackgroundSprite.color = color;
		tierTitle.color = color;
		powerfull.color = color;
		popupBackground.color = color;

		// Darken and UnDarken produce shades of the same accent colour, so the frame, shine and
		// amount box stay in one colour family.
		tierBox.color = color.Darken(0.1f);
		extrasBackground.color = color.Darken(0.1f);
		shineInside.color = color.UnDarken(0.6f);
		amountBackground.color = color;
		roomsAmount.color = color.Darken(0.3f);
		closeButtonBackground.color = color;
		// Copies the already darkened amount colour so the title and value match.
		roomsAmountTitle.color = roomsAmount.color;
	}

	private void PopulateExtras()
	{
		// Two outputs are built. Icon lines for piercing and blockable are stacked downward
		// through SetExtraIcon, and a comma-joined text of the remaining effects is placed below
		// the last icon.
		bool hasExtraIcons = false;
		string extraText = string.Empty;

		// The template must be active when cloned so that the copies are active; it is hidden
		// again after the icon lines are made.
		extraIconsPrefab.SetActive(true);
		// Clears lines from an earlier call, since PopulateExtras runs again after an upgrade.
		NGUITools.DestroyAllChildren(extrasDescriptionsAnchor.transform, true);
		// Starts at the template's position. Each icon line moves it down by its label height, and
		// the text block is finally placed at the resulting position.
		Vector3 extraPos = extraIconsPrefab.transform.localPosition;

		if (roomData.category == RoomData.ERoomCategory.ATTACK)
		{
			if (roomData.definition.GetAsBool("piercing", false))
			{
				extraPos = SetExtraIcon(Localization.Get(header.GetValueFromDefAndVariable("piercing", "variableTID")), "icon_piercing", extraPos);
				hasExtraIcons = true;
			}

			string extraBonuses = string.Empty;

			// The charge text takes the chargingTime value as a parameter; the other entries are
			// plain localised strings.
			if (roomData.definition.GetAsInt("chargingTime", 0) > 0)
			{
				extraBonuses +=
					Localization.ReplaceParameters(header.GetValueFromDefAndVariable("charge", "variableTID"),
						new[] {roomData.definition.Get("chargingTime")}) + ", ";
			}

			if (!roomData.definition.GetAsBool("damageToHull", false))
			{
				extraBonuses += Localization.Get(header.GetValueFromDefAndVariable("damageToRoom", "variableTID")) + ", ";
			}
			
			if (!roomData.definition.GetAsBool("damageToRoom", false))
			{
				extraBonuses += Localization.Get(header.GetValueFromDefAndVariable("damageToHull", "variableTID")) + ", ";
			}
			
			if (roomData.definition.GetAsFloat("tesla", 0) > 0)
			{
				extraBonuses += Localization.Get(header.GetValueFromDefAndVariable("tesla", "variableTID")) + ", ";
			}
			
			if (roomData.definition.GetAsFloat("damageRandomShot", 0) > 0)
			{
				extraBonuses += Localization.Get(header.GetValueFromDefAndVariable("damageRandomShot", "variableTID")) + ", ";
			}

			// Attack bonuses become the start of the text, and the ATTACK/DEFENSE block below
			// appends to it.
			if (!string.IsNullOrEmpty(extraBonuses))
			{
				extraText = extraBonuses;
			}
		}
		
		if (roomData.category == RoomData.ERoomCategory.ATTACK || roomData.category == RoomData.ERoomCategory.DEFENSE)
		{
			if (roomData.definition.GetAsBool("blockable", false))
			{
				extraPos = SetExtraIcon(Localization.Get(header.GetValueFromDefAndVariable("blockable", "variableTID")), "icon_blockable", extraPos);
				hasExtraIcons = true;
			}

			extraIconsPrefab.SetActive(false);

			if (roomData.definition.GetAsFloat("stunDuration", 0) > 0)
			{
				extraText +=
					Localization.Get(header.GetValueFromDefAndVariable("stunDuration", "variableTID")) + ", ";
			}

			if (roomData.definition.GetAsFloat("burnTotalDamage", 0) > 0)
			{
				extraText +=
					Localization.Get(header.GetValueFromDefAndVariable("burnTotalDamage", "variableTID")) + ", ";
			}
			
			if (roomData.definition.GetAsFloat("energyDischarge", 0) > 0)
			{
				extraText +=
					Localization.Get(header.GetValueFromDefAndVariable("energyDischarge", "variableTID")) + ", ";
			}

			// This is the last possible entry, so no separator is added after it.
			if (roomData.definition.GetAsBool("overload", false))
			{
				extraText +=
					Localization.Get(header.GetValueFromDefAndVariable("overload", "variableTID"));
			}
		}

		if (!string.IsNullOrEmpty(extraText))
		{
			// Removes the trailing separator. For example, "Stun, Burn, " becomes "Stun, Burn".
			if (extraText.EndsWith(", "))
			{
				extraText = extraText.Substring(0, extraText.Length - 2);
			}

			extrasDescription.SetText(extraText, true);
			extrasDescription.transform.localPosition = extraPos;
		}
		else
		{
			// With no text, the extras box stays visible only if at least one icon line was added.
			extrasContainer.SetActive(hasExtraIcons);
			extrasDescription.gameObject.SetActive(false);
		}
	}

	public void SetOrigin(HangarSellRoom.EOrigin _origin)
	{
		// Hides all action buttons, then enables them by origin: shop rooms get the buy button at
		// priceSC, rooms on the current ship get only upgrade, and any other origin gets unbolt
		// plus upgrade. roomData must already be set.
		roomOrigin = _origin;
		sellLabel.gameObject.SetActive(false);
		sellButton.gameObject.SetActive(false);

		unboltButtonGO.SetActive(false);
		upgradeButtonGO.SetActive(false);

		switch (roomOrigin)
		{
			case HangarSellRoom.EOrigin.Shop:
			sellLabel.gameObject.SetActive(true);
			sellButton.gameObject.SetActive(true);

			UILabel labelInChildren = sellButton.GetComponentInChildren<UILabel>();
			int priceSC = roomData.itemDefinition.GetAsInt("priceSC", 0);
			labelInChildren.text = priceSC.ToString();
			sellLabel.SetText(Localization.ReplaceParameters("TID_HANGAR_BUY_FOR", new string[] { ":" }));

			// Subscribes on every call with the Shop origin; OnDestroy removes the handler.
			UIEventListener.Get(sellButton.gameObject).onClick += OnBuyRoom;
				break;
			case HangarSellRoom.EOrigin.CurrentShip:
				SetupUpgradeButton();
				break;
			default:
				unboltButtonGO.SetActive(true);
				SetupUpgradeButton();
				break;
		}

		// Re-lays out the sell row after its children were shown or hidden.
		sellGrid.Reposition();
	}

	private void SetupUpgradeButton()
	{
		upgradeButtonGO.SetActive(true);
		// The button is always shown. Its label and enabled state depend on whether a higher-order
		// room with the same name and tier exists.
		string nextSku = FindNextRoomSkuUpgrade(roomData.sku);
		
		if(string.IsNullOrEmpty(nextSku))
		{
			upgradeButtonGO.GetComponentInChildren<UILabel>().Tid = "TID_HANGAR_UPGRADE_MAX";
			upgradeButtonGO.GetComponentInChildren<VALLARAButton>().isEnabled = false;
		}
		else
		{
			upgradeButtonGO.GetComponentInChildren<UILabel>().Tid = "TID_HANGAR_UPGRADE_SHIP";
			upgradeButtonGO.GetComponentInChildren<VALLARAButton>().isEnabled = true;
		}
	}
	
	public void SetBoxOrigin(GameObject _boxOrigin)
	{
		boxOrigin = _boxOrigin;
		
		// A null origin clears boxOrigin, so Open falls back to the standard animation;
		// scaleOrigin keeps its old value but is not used then.
		if(_boxOrigin == null)
		{
			return;
		}
		
		// The popup's reference size is 940x708, so the starting scale is the box collider's size
		// over it. For example, a 235x177 collider gives (0.25, 0.25). Without a collider, the
		// scale stays 1.
		float widthReference = 940;
		float heightReference = 708;

		float widthScale = 1.0f;
		float heightScale = 1.0f;
		BoxCollider collider = boxOrigin.GetComponent<BoxCollider>();
		if(collider != null)
		{
			widthScale = collider.size.x / widthReference;
			heightScale = collider.size.y / heightReference;
		}
		
		scaleOrigin = new Vector3(widthScale, heightScale, 1);
	}

	public void SetEditShipUI( EditShipUI editShipUI )
	{
		this.editShipUI = editShipUI;
	}

	private void OnSellRoom(GameObject go)
	{
		// The 3D model is hidden while the confirmation is up; CloseConfirmPopup shows it again on
		// cancel or after the sale.
		container.gameObject.SetActive(false);

		string nameRoom = Localization.Get(roomData.definition.Get("tidName"));

		string description = Localization.ReplaceParameters("TID_UI_POPUP_INFO_SELL_ROOM_CONFIRMATION_BODY", new[] {nameRoom});
		string cfm = Localization.Get("TID_EDIT_SHIP_CONFIRM");
		string cancel = Localization.Get("TID_EDIT_SHIP_CANCEL");
		InstanceManager.PopupFactory.ShowConfirmationPopupShort(string.Empty, description, cfm, cancel,new PopupMessage.ResponseYes(SellRoom), new PopupMessage.ResponseNo(CloseConfirmPopup));
	}

	public void SellRoom()
	{
		// The sale itself is carried out by whoever handles the HangarSellRoom event, using the
		// room and its origin.
		HangarSellRoom evt = new HangarSellRoom();
		evt.room = roomData;
		evt.from = roomOrigin;

		EventManager.Instance.DispatchEvent(evt);

		UpdateRoomAmount();
		CloseConfirmPopup();

		// The popup closes only after the delayed check finds no copies left in inventory.
		StartCoroutine(CheckCloseThisPopup());
	}

	private IEnumerator CheckCloseThisPopup()
	{
		yield return new WaitForSeconds(0.5f);

		// Only the inventory count is checked, not copies mounted on the current ship.
		var amount = InstanceManager.MyUserData.inventoryData.GetAmount(InventoryData.EItemType.ROOM, roomData.sku);
		if (amount <= 0) Close(false);
	}

	private void UpdateRoomAmount()
	{
		// Sums matching skus on the current ship and in inventory. For example, two mounted plus
		// one in inventory shows 3.
		roomAmount = 0;
		List<RoomData> listRooms = InstanceManager.MyUserData.currentShip.rooms;
		foreach(RoomData room in listRooms)
		{
			if(roomData.sku == room.sku)
			{
				roomAmount++;
			}
		}
		roomAmount += InstanceManager.MyUserData.inventoryData.GetAmount(InventoryData.EItemType.ROOM, roomData.sku);

		roomsAmount.text = roomAmount.ToString();
	}
	
	private void OnBuyRoom(GameObject go)
	{
		// The purchase goes through ShopManager; during the buy-room tutorial, the first press
		// also ends the tutorial.
		InstanceManager.ShopManager.BuyItem(roomData.itemSku);

		if (tutorialBuyRoomEnabled)
		{
			FinishTutorialBuyRoom();
		}
	}
	
	private void CloseConfirmPopup()
	{
		container.gameObject.SetActive(true);
	}
	
	protected override UITweener PlayOpenAnimation()
	{
		// With a box origin, position goes to zero, alpha from 0 to 1 and scale to one over the
		// default duration. OnOpenAnimationDone is attached to the scale tween, and null is
		// returned since completion is handled here.
		if(boxOrigin == null)
		{
			return base.PlayOpenAnimation();
		}
		
		if(blackCurtain != null)
		{
			blackCurtain.SetActive(false);
		}
		
		float duration = DEFAULT_ANIM_DURATION;
		
		TweenPosition.Begin(gameObject, duration, Vector3.zero);
		TweenAlpha tweenAlpha = TweenAlpha.Begin(gameObject, duration, 1);
		tweenAlpha.from = 0;
		
		TweenScale tween = TweenScale.Begin(gameObject, duration, Vector3.one);
		tween.AddOnFinished(OnOpenAnimationDone);
		
		return null;
	}
	
	protected override void PlayCloseAnimation()
	{
		if(blackCurtain != null)
		{
			blackCurtain.SetActive(false);
		}

		// The 3D model is removed before shrinking. The tweens created on open are played in
		// reverse, and the scale tween's finish triggers OnCloseAnimationDone.
		container.Remove3DObject();

		TweenPosition tweenPosition = GetComponent<TweenPosition>();
		if( tweenPosition != null )
		{
			tweenPosition.PlayReverse();
		}

		TweenScale tweenScale = GetComponent<TweenScale>();
		if(tweenScale != null)
		{
			tweenScale.SetOnFinished(OnCloseAnimationDone);
			tweenScale.PlayReverse();
		}
		
		TweenAlpha tweenAlpha = GetComponent<TweenAlpha>();
		if(tweenAlpha != null)
		{
			tweenAlpha.PlayReverse();
		}
	}
	
	protected override void OnCloseAnimationDone()
	{
		if(blackCurtain != null)
		{
			blackCurtain.SetActive(false);
		}

		base.OnCloseAnimationDone();
	}

	protected override void OnOpenAnimationDone()
	{
		// During the buy-room tutorial, the arrow is placed on the buy button's anchor and the
		// back button is disabled, so the popup can only be left by buying.
		if (tutorialBuyRoomEnabled)
		{
			UISceneController.Instance.ShowTutorialArrow(-1);
			UISceneController.Instance.SetTutorialArrowAtWorldPosition(sellButton.arrowAnchor.transform.position, null, true);
			if (backButton != null)
			{
				VALLARAButton buttonBack = backButton.GetComponentInChildren<VALLARAButton>();
				if (buttonBack != null)
				{
					buttonBack.isEnabled = false;
				}
			}
		}

		base.OnOpenAnimationDone();

		// The 3D room model is created only after the open animation has finished.
		Load3DAsset();

		InstanceManager.PopupManager.SortPopupsByDepth();

		if(blackCurtain != null)
		{
			blackCurtain.SetActive(true);
		}
	}

	/// <summary>
	/// Must be called before the open animation ends for the arrow to appear. onDone runs once,
	/// when the room is bought.
	/// </summary>
	public void PlayTutorialBuyRoom(EventDelegate.Callback onDone = null)
	{
		tutorialBuyRoomEnabled = true;
		tutorialOnDone = onDone;
	}

	private void FinishTutorialBuyRoom()
	{
		tutorialBuyRoomEnabled = false;
		UISceneController.Instance.HideTutorialArrow();

		if (tutorialOnDone != null)
		{
			tutorialOnDone();
			tutorialOnDone = null;
		}
	}

	public void OnUnboltButton()
	{
		// Chooses one of three warnings: last copy when the total count is 1, a rarity warning for
		// rare or epic rooms, or a generic confirmation. Each leads to DoUnboltRoom on confirm.
		if (roomAmount == 1)
		{
			container.gameObject.SetActive(false);
			
			string nameRoom = Localization.Get(roomData.definition.Get("tidName"));
			
			string title = Localization.Get("TID_HANGAR_UNBOLT");
			string description = Localization.ReplaceParameters("TID_POPUP_WARNING_UNBOLT_LAST_ROOM_DESC", new[] {nameRoom});
			string cfm = Localization.Get("TID_EDIT_SHIP_CONFIRM");
			string cancel = Localization.Get("TID_EDIT_SHIP_CANCEL");
			InstanceManager.PopupFactory.ShowConfirmationPopupShort(title, description, cfm, cancel,new PopupMessage.ResponseYes(DoUnboltRoom), new PopupMessage.ResponseNo(CloseConfirmPopup));
		}
		else
		{
			DefinitionNode definition = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", roomData.sku);
			string roomRarity = definition.Get("rarity");
			if (roomRarity == "rare" || roomRarity == "epic")
			{
				container.gameObject.SetActive(false);

				string tid = roomRarity == "rare" ? "TID_UI_ROOM_RARE_SHORT" : "TID_UI_ROOM_EPIC_SHORT";
				string title = Localization.ReplaceParameters("TID_POPUP_WARNING_UNBOLT_RARE_ROOM_NAME", new[] { Localization.Get(tid) });
				string description = Localization.ReplaceParameters("TID_POPUP_WARNING_UNBOLT_RARE_ROOM_DESC", new[] { Localization.Get(tid) });
				string cfm = Localization.Get("TID_EDIT_SHIP_CONFIRM");
				string cancel = Localization.Get("TID_EDIT_SHIP_CANCEL");
				InstanceManager.PopupFactory.ShowConfirmationPopupShort(title, description, cfm, cancel,new PopupMessage.ResponseYes(DoUnboltRoom), new PopupMessage.ResponseNo(CloseConfirmPopup));
			}
			else
			{
				container.gameObject.SetActive(false);
				
				string title = Localization.Get("TID_HANGAR_UNBOLT");
				string description = Localization.Get("TID_POPUP_WARNING_UNBOLT_CONFIRMATION");
				string cfm = Localization.Get("TID_EDIT_SHIP_CONFIRM");
				string cancel = Localization.Get("TID_EDIT_SHIP_CANCEL");
				InstanceManager.PopupFactory.ShowConfirmationPopupShort(title, description, cfm, cancel,new PopupMessage.ResponseYes(DoUnboltRoom), new PopupMessage.ResponseNo(CloseConfirmPopup));
			}
		}
	}

	private void DoUnboltRoom()
	{
		// Saves the ship first, then sends one transaction that joins the R1, R2 and R3 refunds
		// from the unboltR fields. The same amounts are applied locally, one copy is taken from
		// inventory, and the hangar is told to refresh.
		InstanceManager.RequestNetwork.SaveEditShip(InstanceManager.MyUserData.currentShip);
		
		DefinitionNode definition = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", roomData.sku);
		
		int r1 = definition.GetAsInt("unboltR1", 0);
		int r2 = definition.GetAsInt("unboltR2", 0);
		int r3 = definition.GetAsInt("unboltR3", 0);
		
		Transaction tr = Transaction.GetR1CurrencyTransaction(r1);

		string addItem = Transaction.GetR2CurrencyRawTransaction(r2);
		tr.JoinRaw(addItem);
		
		addItem = Transaction.GetR3CurrencyRawTransaction(r3);
		tr.JoinRaw(addItem);

		InstanceManager.RequestNetwork.RoomSystemUnbolt(roomData.sku, tr);

		InstanceManager.MyUserData.R1 += r1;
		InstanceManager.MyUserData.R2 += r2;
		InstanceManager.MyUserData.R3 += r3;
		InstanceManager.MyUserData.inventoryData.AddAmount(InventoryData.EItemType.ROOM, roomData.sku, -1);

		EventManager.Instance.DispatchEvent(EventManager.EventName.HangarRefreshRoomsInventory);

		InstanceManager.MetricsManager.PlayerGainOrLostItem(roomData.sku, MetricsManager.EItemAction.unbolt);
		// Only positive refunds are logged, so zero amounts from missing definition fields produce
		// no metrics.
		if (r1 > 0)
		{
			InstanceManager.MetricsManager.PlayerGainResources(MetricsManager.EResource.R1, r1,
				MetricsManager.EGainCurrency.unbolt);
		}
		if (r2 > 0)
		{
			InstanceManager.MetricsManager.PlayerGainResources(MetricsManager.EResource.R2, r2,
				MetricsManager.EGainCurrency.unbolt);
		}
		if (r3 > 0)
		{
			InstanceManager.MetricsManager.PlayerGainResources(MetricsManager.EResource.R3, r3,
				MetricsManager.EGainCurrency.unbolt);
		}
		
		container.gameObject.SetActive(false);

		PopupMessage popup = InstanceManager.PopupFactory.GetPopupUnboltDone();
		
		// The close button is locked, so the outcome popup is dismissed through its yes button.
		// Both yes and close lead to OnUnboltPopupDone.
		popup.SetCloseButtonIsLocked(true);
		
		UILabel[] labels = popup.resourcesAnchorGO.GetComponentsInChildren<UILabel>();
		
		// Labels are taken in child order, matching R1, R2 and R3.
		labels[0].SetText("+" + r1);
		labels[1].SetText("+" + r2);
		labels[2].SetText("+" + r3);

		RepositionUnboltFields(popup.resourcesAnchorGO.transform.GetChild(0).gameObject);
		RepositionUnboltFields(popup.resourcesAnchorGO.transform.GetChild(1).gameObject);
		RepositionUnboltFields(popup.resourcesAnchorGO.transform.GetChild(2).gameObject);
		
		DistributeArea distribute = popup.resourcesAnchorGO.GetComponent<DistributeArea>();
		distribute.Distribute();
		
		popup.title.Tid = "TID_POPUP_UNBOLT_OUTCOME_NAME";
		popup.text.Tid = "TID_POPUP_UNBOLT_OUTCOME_DESC";
		popup.yesButton.GetComponentInChildren<UILabel>().Tid = "TID_POPUP_UNBOLT_OUTCOME_BUTTON";
		popup.onResponseYes += OnUnboltPopupDone;
		popup.onClosed += OnUnboltPopupClose;
		InstanceManager.PopupManager.EnqueuePopup(popup);
	}
	
	private void RepositionUnboltFields( GameObject parent )
	{
		// Centres the icon and amount pair around x=0, assuming centred pivots. For example, icon
		// 40 and amount 60: target = -100+40 = -60, so the icon sits at -30 (spanning -50..-10)
		// and the amount at -30+50 = 20 (spanning -10..50).
		Vector3 pos = Vector3.zero;
		
		// Getting the amount icon and value.
		Transform trans = parent.transform.Find("Icon");
		UISprite icon = trans.GetComponentInChildren<UISprite>();
		
		trans = parent.transform.Find("Amount");
		UILabel amount = trans.GetComponentInChildren<UILabel>();
		
		// Starting position for the icon.
		float totalWidth = (icon.width + amount.width);
		float target = -totalWidth;
		target += icon.width;

		pos.x = target / 2;
		icon.transform.localPosition = pos;

		// Starting position for the amount.
		pos.x += (icon.width + amount.width) / 2;
		amount.transform.localPosition = pos;
	}

	private void OnUnboltPopupClose(Popup popup = null)
	{
		OnUnboltPopupDone();
	}

	private void OnUnboltPopupDone()
	{
		// If copies remain in inventory, the 3D model is shown again; otherwise the popup closes
		// through OnBack, which also restores the currency depth.
		UpdateRoomAmount();

		long amount = InstanceManager.MyUserData.inventoryData.GetAmount(InventoryData.EItemType.ROOM, roomData.sku);

		if (amount > 0)
		{
			container.gameObject.SetActive(true);
		}
		else
		{
			OnBack();
		}
	}

	public void OnUpgradeButton()
	{
		// The first press switches to the preview panel. It shows owned R1 to R3, the next room's
		// upgradePrice costs in red where the player has too little, stat rows with their changes,
		// and any rarity change.
		if(state != EState.UPGRADE)
		{
			state = EState.UPGRADE;
			MainInfoOrBuyAnchorGO.SetActive(false);
			MainUpgradeAnchorGO.SetActive(true);
			
			upgradeResourcesStatusAnchorGO[0].GetComponentInChildren<UILabel>().SetText(string.Empty + InstanceManager.MyUserData.R1);
			upgradeResourcesStatusAnchorGO[1].GetComponentInChildren<UILabel>().SetText(string.Empty + InstanceManager.MyUserData.R2);
			upgradeResourcesStatusAnchorGO[2].GetComponentInChildren<UILabel>().SetText(string.Empty + InstanceManager.MyUserData.R3);
			
			string nextSku = FindNextRoomSkuUpgrade(roomData.sku);
			
			if(!string.IsNullOrEmpty(nextSku))
			{
				DefinitionNode currentRoomDef = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", roomData.sku);
				DefinitionNode nextRoomSkuDef = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", nextSku);
				int r1 = nextRoomSkuDef.GetAsInt("upgradePriceR1", 0);
				int r2 = nextRoomSkuDef.GetAsInt("upgradePriceR2", 0);
				int r3 = nextRoomSkuDef.GetAsInt("upgradePriceR3", 0);
				int sc = nextRoomSkuDef.GetAsInt("upgradePriceSC", 0);
				
				upgradeResourcesPriceAnchorGO[0].GetComponentInChildren<UILabel>().SetText(string.Empty + r1);
				upgradeResourcesPriceAnchorGO[1].GetComponentInChildren<UILabel>().SetText(string.Empty + r2);
				upgradeResourcesPriceAnchorGO[2].GetComponentInChildren<UILabel>().SetText(string.Empty + r3);
				upgradeResourcesPriceAnchorGO[3].GetComponentInChildren<UILabel>().SetText(string.Empty + sc);
				
				if(InstanceManager.MyUserData.R1 < r1) { upgradeResourcesPriceAnchorGO[0].GetComponentInChildren<UILabel>().color = colorNoMoneyEnough; }
				if(InstanceManager.MyUserData.R2 < r2) { upgradeResourcesPriceAnchorGO[1].GetComponentInChildren<UILabel>().color = colorNoMoneyEnough; }
				if(InstanceManager.MyUserData.R3 < r3) { upgradeResourcesPriceAnchorGO[2].GetComponentInChildren<UILabel>().color = colorNoMoneyEnough; }
				if(InstanceManager.MyUserData.softCurrency < sc) { upgradeResourcesPriceAnchorGO[3].GetComponentInChildren<UILabel>().color = colorNoMoneyEnough; }
				
				// Old rows are removed because the preview can be opened again, after an upgrade
				// or after returning to the info panel.
				ClearRoomProperties();

				// Counts rows left out (non-drone, no charge time, drone attack room) so the
				// background can shrink by one step for each.
				int shortLines = 0;

				AddRoomProperty("icon_rating", "TID_GEN_ROOM_POWER", currentRoomDef.GetAsInt("roomRating", 0), nextRoomSkuDef.GetAsInt("roomRating", 0), false, true);
				AddRoomProperty("icon_life", header.GetDefForVariableName("HP").Get("variableTID"), currentRoomDef.GetAsInt("HP", 0), nextRoomSkuDef.GetAsInt("HP", 0));

				if (roomData.type == RoomData.ERoomType.DRONE)
				{
					AddRoomProperty("icon_drone", header.GetDefForVariableName("droneDPS").Get("variableTID"), currentRoomDef.GetAsInt("droneHP", 0), nextRoomSkuDef.GetAsInt("droneHP", 0));
				}
				else
				{
					shortLines++;
				}

				AddRoomProperty("icon_energy", header.GetDefForVariableName("costEnergy").Get("variableTID"), currentRoomDef.GetAsInt("costEnergy", 0), nextRoomSkuDef.GetAsInt("costEnergy", 0));

				float currentRoomChargeTime = currentRoomDef.GetAsFloat("chargeTime", 0);

				if (roomData.category == RoomData.ERoomCategory.ATTACK && currentRoomChargeTime > 0)
				{
					AddRoomProperty(string.Empty, "TID_UI_POPUP_INFO_VARIABLE_CHARGE_NAME_UPGRADE", currentRoomDef.GetAsInt("chargeTime", 0), nextRoomSkuDef.GetAsInt("chargeTime", 0));
				}
				else
				{
					shortLines++;
				}

				RulesManager rm = RulesManager.Instance;

				if (roomData.category == RoomData.ERoomCategory.ATTACK)
				{
					if (roomData.type != RoomData.ERoomType.DRONE)
					{
						// lastOneLine hides the separator sprite under the damage row.
						AddRoomProperty("icon_attack", header.GetDefForVariableName("damage").Get("variableTID"), rm.Rooms_GetDamageAsInt(currentRoomDef), rm.Rooms_GetDamageAsInt(nextRoomSkuDef), true);
					}
					else
					{
						shortLines++;
					}
				}
				else
				{
					// Defense rows appear only when the current definition has the key and the
					// value changes; they don't add to shortLines.
					var roomShield = 0;
					var nextRoomShield = 0;

					if (currentRoomDef.Has("shield"))
					{
						roomShield = currentRoomDef.GetAsInt("shield", 0);
						nextRoomShield = nextRoomSkuDef.GetAsInt("shield", 0);

						if (roomShield != nextRoomShield)
						{
							AddRoomProperty("icon_defense", header.GetDefForVariableName("shield").Get("variableTID"), roomShield, nextRoomShield, true);
						}
					}

					if (currentRoomDef.Has("stunDuration"))
					{
						roomShield = currentRoomDef.GetAsInt("stunDuration", 0);
						nextRoomShield = nextRoomSkuDef.GetAsInt("stunDuration", 0);

						if (roomShield != nextRoomShield)
						{
							AddRoomProperty("icon_stun", header.GetDefForVariableName("stunDuration").Get("variableTID"), roomShield, nextRoomShield, true);
						}
					}

					if (currentRoomDef.Has("flare"))
					{
						roomShield = currentRoomDef.GetAsInt("flare", 0);
						nextRoomShield = nextRoomSkuDef.GetAsInt("flare", 0);

						if (roomShield != nextRoomShield)
						{
							AddRoomProperty("icon_flare", header.GetDefForVariableName("flare").Get("variableTID"), roomShield, nextRoomShield, true);
						}
					}
				}

				roomPropertiesGrid.Reposition();

				if (upgradeResourcesBackgroundSpriteHeight == 0)
				{
					upgradeResourcesBackgroundSpritePosition = upgradeResourcesBackgroundSprite.transform.localPosition;
					upgradeResourcesBackgroundSpriteHeight = upgradeResourcesBackgroundSprite.width;
				}

				int originalHeight = upgradeResourcesBackgroundSpriteHeight;
				
				// Each omitted row removes a sixth of the original size, and the background moves
				// up by half of that. For example, 600 with two omitted rows gives 600-200 = 400
				// and a shift of 100. Integer division drops remainders.
				int finalHeight = originalHeight - ((originalHeight / 6) * shortLines);
				
				upgradeResourcesBackgroundSprite.width = finalHeight;

				Vector3 backgroundPos = upgradeResourcesBackgroundSpritePosition;
				backgroundPos.y += ((originalHeight / 12) * shortLines);

				upgradeResourcesBackgroundSprite.transform.localPosition = backgroundPos;

				string rarity = currentRoomDef.Get("rarity");
				string nextRarity = nextRoomSkuDef.Get("rarity");

				// When rarity changes, the first label shows the current rarity and the second the
				// next one. The background and badge are recoloured only when the current rarity
				// is rare or epic.
				if (rarity.Equals(nextRarity))
				{
					roomTierUpgradeTypeGO.SetActive(false);
				}
				else
				{
					roomTierUpgradeTypeGO.SetActive(true);
					UILabel[] labels = roomTierUpgradeTypeGO.GetComponentsInChildren<UILabel>();
					if (rarity == "rare")
					{
						labels[0].Tid = "TID_UI_ROOM_RARE_SHORT";
						labels[0].color = rareColor;
						upgradeResourcesBackgroundSprite.color = rareColor;
						roomTierUpgradeTypeGO.transform.FindChild("Bg").GetComponent<UISprite>().color = rareColor;
					}
					else if (rarity == "epic")
					{
						labels[0].Tid = "TID_UI_ROOM_EPIC_SHORT";
						labels[0].color = epicColor;
						upgradeResourcesBackgroundSprite.color = epicColor;
						roomTierUpgradeTypeGO.transform.FindChild("Bg").GetComponent<UISprite>().color = epicColor;
					}
					else
					{
						labels[0].color = normalColor;
						labels[0].Tid = "TID_UI_ROOM_COMMON_SHORT";
					}

					if (nextRarity == "rare")
					{
						labels[1].Tid = "TID_UI_ROOM_RARE_SHORT";
						labels[1].color = rareColor;
					}
					else if (nextRarity == "epic")
					{
						labels[1].Tid = "TID_UI_ROOM_EPIC_SHORT";
						labels[1].color = epicColor;
					}
					else
					{
						labels[1].color = normalColor;
						labels[1].Tid = "TID_UI_ROOM_COMMON_SHORT";
					}
				}

				upgradeRoomNameLabel.Tid = nextRoomSkuDef.Get("tidName");

			}
			else
			{
				// At the last tier, the preview's confirm button shows the max label and is
				// disabled.
				upgrade2ButtonGO.GetComponentInChildren<UILabel>().Tid = "TID_HANGAR_UPGRADE_MAX";
				upgrade2ButtonGO.GetComponentInChildren<VALLARAButton>().isEnabled = false;
			}
		}
 		else if(state == EState.UPGRADE)
		{
			// The second press goes back to INFO and commits. It builds a transaction of -sc soft
			// currency with the R1 to R3 costs as negative amounts, then passes it to the
			// lack-of-resources flow, which reports back through
			// OnLackOfResourcesResponse_roomUpgrade.
			state = EState.INFO;
			
			string nextRoomStringSKU = FindNextRoomSkuUpgrade(roomData.sku);
			
			if(!string.IsNullOrEmpty( nextRoomStringSKU ))
			{
				DefinitionNode upgradeToNextRoomDefinition = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", nextRoomStringSKU);
				int r1 = upgradeToNextRoomDefinition.GetAsInt("upgradePriceR1", 0);
				int r2 = upgradeToNextRoomDefinition.GetAsInt("upgradePriceR2", 0);
				int r3 = upgradeToNextRoomDefinition.GetAsInt("upgradePriceR3", 0);
				int sc = upgradeToNextRoomDefinition.GetAsInt("upgradePriceSC", 0);
				
				Transaction trscv = Transaction.GetSoftCurrencyTransaction(-sc);
				trscv.SetOriginalR1Currency(-r1);
				trscv.SetOriginalR2Currency(-r2);
				trscv.SetOriginalR3Currency(-r3);
				
				if( roomOrigin == HangarSellRoom.EOrigin.CurrentShip )
				{
					int upgradedShipSid = InstanceManager.MyUserData.currentShip.sid;
					// Takes the first ship slot holding this sku; if none matches, index 0 is
					// kept.
					int upgradedIndex = 0;
					List<RoomData> listRooms = InstanceManager.MyUserData.currentShip.rooms;
					for(int i=0; i<listRooms.Count; ++i)
					{
						if(listRooms[i] != null && listRooms[i].sku == roomData.sku)
						{
							upgradedIndex = i;
							break;
						}
					}
					
					this.backupData_roomUpgrade.shipSid = upgradedShipSid;
					this.backupData_roomUpgrade.roomIndex = upgradedIndex;
				}
				this.backupData_roomUpgrade.upgradedRoomSku = nextRoomStringSKU;
				
				InstanceManager.LackOfResourcesController.ProcessTransaction(trscv, OnLackOfResourcesResponse_roomUpgrade, MetricsManager.ESpentCurrency.other);
			}
		}
	}
	
	public void OnLackOfResourcesResponse_roomUpgrade(Transaction tr, bool success)
	{
		// Nothing happens on failure. On success, the ship is saved, the upgrade request is sent,
		// and the room is swapped on the ship through editShipUI (set by SetEditShipUI) or in
		// inventory counts, before the transaction is performed.
		if(success)
		{
			InstanceManager.RequestNetwork.SaveEditShip(InstanceManager.MyUserData.currentShip);
			
			if(roomOrigin == HangarSellRoom.EOrigin.CurrentShip)
			{
				InstanceManager.RequestNetwork.RoomSystemUpgrade(this.backupData_roomUpgrade.shipSid, this.backupData_roomUpgrade.roomIndex-1, roomData.sku, this.backupData_roomUpgrade.upgradedRoomSku, tr);
				editShipUI.ReplaceRoomInCurrentShip(this.backupData_roomUpgrade.roomIndex, this.backupData_roomUpgrade.upgradedRoomSku);
			}
			else
			{
				InstanceManager.RequestNetwork.RoomSystemUpgrade(roomData.sku, this.backupData_roomUpgrade.upgradedRoomSku, tr);
				InstanceManager.MyUserData.inventoryData.AddAmount(InventoryData.EItemType.ROOM, roomData.sku, -1);
				InstanceManager.MyUserData.inventoryData.AddAmount(InventoryData.EItemType.ROOM, this.backupData_roomUpgrade.upgradedRoomSku, 1);
				EventManager.Instance.DispatchEvent(EventManager.EventName.HangarRefreshRoomsInventory);
			}

			tr.Metrics_NotifySpentCurrency(MetricsManager.ESpentCurrency.craft, "notAnItem");
			
			tr.Perform();

			// Starts the two-second transition from the old room to the new one; roomData is then
			// rebuilt from the upgraded sku and every panel is repopulated.
			upgrading = true;
			container.ShowUpgradedParticle();
			upgradedFromRoomData = roomData;
			upgradingTimer.Start(2f);
			
			roomData = RoomData.CreateRoomData( this.backupData_roomUpgrade.upgradedRoomSku );
			
			MainUpgradeAnchorGO.SetActive(false);
			MainInfoOrBuyAnchorGO.SetActive(true);
			
			PopulateTierData();
			header.PopulateRoomProperties(property, roomData);
			PopulateExtras();
			PopulateRarityValuesAndColors();
			SetOrigin(roomOrigin);
			
			InstanceManager.FastNotificationsManager.Launch_Room_Upgraded(roomData.definition);

			InstanceManager.MetricsManager.PlayerGainOrLostItem(roomData.sku, MetricsManager.EItemAction.crafted);
			
			InstanceManager.FeatManager.NotifyUpgradeRoom( this.backupData_roomUpgrade.upgradedRoomSku );
			
			// Converted resources are logged as purchased only when the transaction reports
			// premium currency spent on the conversion.
			if(tr.GetConversionPremiumCurrency() < 0)
			{
				if(tr.GetConversionR1Currency() > 0)
				{
					InstanceManager.MetricsManager.PlayerGainResources(MetricsManager.EResource.R1,
						tr.GetConversionR1Currency(), MetricsManager.EGainCurrency.purchased);
				}
				if(tr.GetConversionR2Currency() > 0)
				{
					InstanceManager.MetricsManager.PlayerGainResources(MetricsManager.EResource.R2,
						tr.GetConversionR2Currency(), MetricsManager.EGainCurrency.purchased);
				}
				if(tr.GetConversionR3Currency() > 0)
				{
					InstanceManager.MetricsManager.PlayerGainResources(MetricsManager.EResource.R3,
						tr.GetConversionR3Currency(), MetricsManager.EGainCurrency.purchased);
				}
				if(tr.GetConversionSoftCurrency() > 0)
				{
					InstanceManager.MetricsManager.PlayerGainCurrency(false,
						tr.GetConversionSoftCurrency(), MetricsManager.EGainCurrency.purchased);
				}
			}
			// Spent resources are logged against the new room's sku, because roomData was already
			// replaced.
			if(tr.GetOriginalR1Currency() < 0)
			{
				InstanceManager.MetricsManager.PlayerSpentResources(MetricsManager.EResource.R1,
					-tr.GetOriginalR1Currency(), roomData.sku, MetricsManager.ESpentCurrency.craft);
			}
			if(tr.GetOriginalR2Currency() < 0)
			{
				InstanceManager.MetricsManager.PlayerSpentResources(MetricsManager.EResource.R2,
					-tr.GetOriginalR2Currency(), roomData.sku, MetricsManager.ESpentCurrency.craft);
			}
			if(tr.GetOriginalR3Currency() < 0)
			{
				InstanceManager.MetricsManager.PlayerSpentResources(MetricsManager.EResource.R3,
					-tr.GetOriginalR3Currency(), roomData.sku, MetricsManager.ESpentCurrency.craft);
			}
			
			SetUpgradeBars(roomData.definition);
			
			// Replaces the new values just written by the Populate calls with the interpolation's
			// starting values; the button stays disabled until Update sees the timer finish.
			UpdateUpgradingValues();
			upgradeButtonGO.GetComponentInChildren<VALLARAButton>().isEnabled = false;
		}
	}
	
	public static string FindNextRoomSkuUpgrade(string currentRoomSku)
	{
		// Among definitions sharing the current room's name and tierRequirement, this picks the
		// other sku with the smallest roomOrder above the current one. For example, with orders 1,
		// 2 and 3 and current order 1, it returns the sku of order 2. It returns null when there
		// is none, and callers test with IsNullOrEmpty.
		DefinitionNode currentRoomData = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", currentRoomSku);

		int tierRequirement = currentRoomData.GetAsInt("tierRequirement", 0);
		int roomOrder = currentRoomData.GetAsInt("roomOrder", 0);
		List<DefinitionNode> listRoomsWithSameName = DefinitionsManager.Instance.GetDefinitionsListByVariable("rooms", "name", currentRoomData.Get("name"));
		
		string nextRoomSku = null;
		int nextRoomOrder = -1;
		for(int i=0; i<listRoomsWithSameName.Count; ++i)
		{
			if
			(
				(!currentRoomSku.Equals(listRoomsWithSameName[i].Get("sku"))) &&
				(tierRequirement == listRoomsWithSameName[i].GetAsInt("tierRequirement", 0)) &&
				(roomOrder < listRoomsWithSameName[i].GetAsInt("roomOrder", 0))
				)
			{
				if(nextRoomOrder < 0 || nextRoomOrder > listRoomsWithSameName[i].GetAsInt("roomOrder", 0))
				{
					nextRoomSku = listRoomsWithSameName[i].Get("sku");
					nextRoomOrder = listRoomsWithSameName[i].GetAsInt("roomOrder", 0);
				}
			}
		}

		return nextRoomSku;
	}

	private void ClearRoomProperties()
	{
		// Destroys the rows immediately and re-lays out the grid before new rows are added.
		NGUITools.DestroyAllChildren(roomPropertiesGrid.transform, true);
		roomPropertiesGrid.Reposition();
	}

	private GameObject AddRoomProperty(string spriteName, string nameTid, int amount, int newAmount, bool lastOneLine = false, bool iconScaleTo100 = false)
	{
		// Each row shows the current amount and the signed change. For example, 120→150 shows 120
		// and "+30", a drop shows "-10", and no change shows "0".
		int result = newAmount - amount;
		
		GameObject newLine = NGUITools.AddChild(roomPropertiesGrid.gameObject, roomPropertiesLineGO);
		// The clone starts inactive, since the template was deactivated in Awake.
		newLine.SetActive(true);
		newLine.transform.FindChild("Icon").GetComponent<UISprite>().spriteName = spriteName;
		newLine.transform.FindChild("Name").GetComponent<UILabel>().Tid = nameTid;
		newLine.transform.FindChild("Amount").GetComponent<UILabel>().SetText("" + amount);
		newLine.transform.FindChild("Sum").GetComponent<UILabel>().SetText((result > 0 ? "+" : string.Empty) + result);

		if(lastOneLine)
		{
			newLine.transform.FindChild("Sprite").GetComponent<UISprite>().enabled = false;
		}

		if (iconScaleTo100)
		{
			newLine.transform.FindChild("Icon").GetComponent<UISprite>().transform.localScale = new Vector3(1, 1, 1);
		}

		return newLine;
	}
	
	/// <summary>
	/// Runs in Awake before base.Awake; the rect it assigns gives camOver2D the full screen.
	/// </summary>
	private void CalculaterOver2DViewport()
	{
		// Get the reference.
		float w = camOver2D.rect.width;
		float refWidth = 1.7777778f;
		
		// Find the ratio on which we should aligh.
		float ratio = ((float)Screen.width / (float)Screen.height);
		
		// Adjust the boundaries to look the same no matter the ratio.
		w = w * refWidth / ratio;

		camOver2D.rect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
	}

	private void Load3DAsset()
	{
		container.Create3DRoomObject(roomData.sku);

		// Drone and support models are moved 50 units down after creation.
		if (roomData.type == RoomData.ERoomType.DRONE || roomData.type == RoomData.ERoomType.SUPPORT)
		{
			Vector3 pos = container.transform.localPosition;
			pos.y -= 50;
			container.transform.localPosition = pos;
		}
	}

	private Vector3 SetExtraIcon(string text, string icon, Vector3 pos)
	{
		// Clones the icon-line template under the extras anchor at pos, sets its text and sprite,
		// and returns pos lowered by the label's height so the next line stacks below. For
		// example, y 0 with a 30-high label returns y -30.
		GameObject lineExtrasDescription = NGUITools.AddChild(extrasDescriptionsAnchor, extraIconsPrefab);

		if (lineExtrasDescription != null)
		{
			lineExtrasDescription.transform.localPosition = pos;

			var labelRoomExtraDescription = lineExtrasDescription.GetComponentInChildren<UILabel>();
			if (labelRoomExtraDescription != null)
			{
				labelRoomExtraDescription.text = text;
				pos.y -= labelRoomExtraDescription.height;
			}

			var spriteExtraIcon = lineExtrasDescription.GetComponentInChildren<UISprite>();
			if (spriteExtraIcon != null)
			{
				spriteExtraIcon.spriteName = icon;
			}
		}

		return pos;
	}
}
