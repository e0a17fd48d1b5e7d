using UnityEngine;
using System;

/// <summary>
/// Class to manage a buy button prefab for room shops.
/// </summary>
public class RoomShopButton : MonoBehaviour {

	// Public members.
	public UILabel roomName;		// Name of the room inside the prefab, if any.
	public UILabel buyPrice;		// Price of the room inside the prefab.
	public UISprite iconBox;		// Icon of the room.
	public UISprite iconBuyButton;	// Icon of the button (v.g. $, c).
	public Color boltsBackgroundColor = Color.grey;	// Background color for bolt icons
	public Color hotBackgroundColor = Color.grey;	// Background color for "hot" tag
	public UITexture iconTexture;	// Icon if the element is a ship.
	public UITexture iconTextureRoom;	// Icon of new rooms
	public UITexture roomIcon;		// Icon of repesenting elements from room data (iconName)
	public UIGrid titleGrid;		// Title grid for the button.
	public GameObject buyContainer;			// Container for the price and the icon of the buy button.
	public UIGrid infoRoom;			// Panel to contain items for a ship or a room
	public GameObject infoButton;		// Panel that contains the more info button
	public UISprite background;				// Back of the buy button
	public UISprite backgroundShine;			// Back of the buy button
	public UISprite backgroundGradientTop;			// Back of the buy button
	public UISprite backgroundGradientBottom;			// Back of the buy button
	private Color originalBackgrondColor;	// Color of the back
	private Color originalShineColor;	// Color of the back
	private Color originalGradientTopColor;	// Color of the back
	private Color originalGradientBottomColor;	// Color of the back
	private Color originalPercentageBackColor;
	private Color originalPercentageLabelColor;
	private Color originalOfferColor;
	public GameObject exclamationMark;

	// Private members.
	private const float DARKEN_FACTOR = 0.5f;	// A 50% of darkening
	private DefinitionNode definition;		// Definition node of the prefab.
	[HideInInspector] public RoomData roomData;				// Data about the room from where the element we are representing comes from.
	private Vector2 iconTextureSize;		// Original size for iconTexture.
	private Vector2 roomIconSize;			// Original size for roomIcon.
	private Vector2 iconSpriteSize;		// Original size for iconSprite.
	private Vector2 amountIconSize;		// Original size for amountIcon.
	private Vector2 iconTextureRoomSize;	// Original size for iconTextureRoom.
	public Transform arrowAnchor;			// The 3D transform that the anchor arrow will be anchored to.
	public GameObject amountContainer;		// Container for the amount and the icon.
	public UISprite amountIcon;			// Icon of the amount.
	public UILabel amountLabel;			// Amount to buy.
	public UILabel amountMultiplier;	// Amount offer.
	public UISprite offerBack;	// Amount offer.
	public UILabel offerLabel;	// Amount offer.
	public GameObject percentageContainer;	// Container for the discount
	public UISprite percentageBack;	// Amount offer.
	public UILabel percentageLabel;	// Amount offer.
	public GameObject lockContainer;// Container for the lock information
	public UILabel lockLevel;		// Level for the next ship
    public GameObject lockLevelTitle;// Level title for the next ship
    public UISprite lockIcon;       // Lock icon for the room
    private Vector2 iconBuyButtonSize;	// Original size of iconBuyButton.
	private bool darkened;				// If the background has been darkened.
	private GameObject newRoomIcon;		// New room icon, added as a child.

	/// <summary>
	/// Awake method.
	/// </summary>
	void Awake () {

		// Get size of components;
		if (iconBuyButton != null) {
			// Sizes are captured before any SetInfo call changes the widgets. They are used as the
			// fixed target boxes for OptimizeImageScale, so repeated calls don't shrink or grow
			// the icons cumulatively.
			iconBuyButtonSize = new Vector2 (iconBuyButton.width, iconBuyButton.height);
		}
		if (roomIcon != null) {
			roomIconSize = new Vector2 (roomIcon.width, roomIcon.height);
		}
		if (iconTextureRoom != null) {
			iconTextureRoomSize = new Vector2 (iconTextureRoom.width, iconTextureRoom.height);
		}
		if (iconBox != null) {
			iconSpriteSize = new Vector2 (iconBox.width, iconBox.height);
		}
		if (iconTexture != null) {
			iconTextureSize = new Vector2 (iconTexture.width, iconTexture.height);
		}
		if (amountIcon != null) {
			amountIconSize = new Vector2 (amountIcon.width, amountIcon.height);
		}

		// Save original back color.
		if (background != null) {
			// Original colours are saved so that non-currency offers can restore them after a coin
			// offer tinted the button.
			originalBackgrondColor = background.color;
		}
		if (backgroundShine != null) {
			originalShineColor = backgroundShine.color;
		}
		if (backgroundGradientTop != null) {
			originalGradientTopColor = backgroundGradientTop.color;
		}
		if (backgroundGradientBottom != null) {
			originalGradientBottomColor = backgroundGradientBottom.color;
		}
		if (percentageBack != null) {
			originalPercentageBackColor = percentageBack.color;
		}
		if (percentageLabel != null) {
			originalPercentageLabelColor = percentageLabel.color;
		}
		if (offerBack != null) {
			originalOfferColor = offerBack.color;
		}

	}

	/// <summary>
	/// Unity callback method on destroy.
	/// </summary>
	void OnDestroy() {
		roomName = null;
		buyPrice = null;
		iconBox = null;
		iconBuyButton = null;
		iconTexture = null;
		iconTextureRoom = null;
		roomIcon = null;
		titleGrid = null;
		buyContainer = null;
		infoRoom = null;
		infoButton = null;
		background = null;
		backgroundShine = null;
		backgroundGradientTop = null;
		backgroundGradientBottom = null;
		exclamationMark = null;
		definition = null;
		roomData = null;
		arrowAnchor = null;
		amountContainer = null;
		amountIcon = null;
		amountLabel = null;
		amountMultiplier = null;
		offerBack = null;
		offerLabel = null;
		percentageContainer = null;
		percentageBack = null;
		percentageLabel = null;
		lockContainer = null;
		lockLevel = null;
		lockLevelTitle = null;
		lockIcon = null;
	}

	/// <summary>
	/// Sets the item info.
	/// </summary>
	/// <param name='def'>Definition node from the definitions file.</param>
	public void SetInfo(DefinitionNode def) {
		// Undo any darkening left from a previous offer first, so a reused button that is now
		// unlocked starts at full colour. The darkened flag keeps this a no-op when nothing was
		// darkened.
		UnDarken();
		Vector3 auxPos = Vector3.zero;
		definition = def;
		string iconName = null;
		string useAction = def.Get("useAction");

		// Hide all elements.
		if (iconTexture != null) {
			iconTexture.gameObject.SetActive(false);
		}
		if (iconTextureRoom != null) {
			iconTextureRoom.gameObject.SetActive(false);
		}
		if (lockContainer != null) {
			lockContainer.SetActive(false);
			lockLevel.gameObject.SetActive(false);
            lockIcon.gameObject.SetActive(false);
            lockLevelTitle.SetActive(false);
		}
		if (newRoomIcon != null) {
			// Destroy the room icon child created by an earlier SetInfo call so that icons from
			// reused buttons don't stack. It is destroyed immediately so the old child is gone
			// before the new one is added to the same parent.
			GameObject.DestroyImmediate(newRoomIcon);
		}

		// For each type of element we have a way to handle everything.
		switch (def.Get("type")) {
		// Rooms have a building info as well as material info.
		case "room":

			// Activate and set buy button.
			infoButton.SetActive(true);

			// Create room data.
			roomData = new RoomData();
			roomData.LoadSkuData(useAction);

			// Try to paint an icon of the room.
			iconTextureRoom.gameObject.SetActive(true);
			iconBox.gameObject.SetActive(false);
			iconTextureRoom.color = Color.white;

			// Load the texture into the element.
			string textureName = roomData.itemDefinition.Get("assetName");
			LoadTexture("Textures/RoomRenders/" + textureName, iconTextureRoom);

			// Get texture size and optimize the size of the image.
			MyUtils.OptimizeImageScale(iconTextureRoom, iconTextureRoomSize);

			// Create the new elements needed to show the room.
			string roomIconPath = roomData.definition.Get("iconName");
			GameObject loadedObj = InstanceManager.AssetLoader.Load(roomIconPath) as GameObject;
			if (loadedObj != null) {

				// Add the elements to the GUI as child of the same parent of the room icon.
				GameObject newIcon = NGUITools.AddChild(roomIcon.transform.parent.gameObject, loadedObj);
				newIcon.transform.localPosition = roomIcon.transform.localPosition;

				// Calculate scale.
				Rect containerRect = MyUtils.GetContainerRect(newIcon, false);
				// Scale by the axis that overshoots the original roomIcon box the most, so that
				// axis fits exactly. With a 100x50 box and a 200x60 icon, wDiff is 100 and hDiff
				// is 10, so scale = 100/200 = 0.5 and the icon becomes 100x30.
				float wDiff = containerRect.width-roomIconSize.x;
				float hDiff = containerRect.height-roomIconSize.y;
				float scale = 1f;
				if (wDiff > hDiff) {
					scale = roomIconSize.x / containerRect.width;
				} else {
					scale = roomIconSize.y / containerRect.height;
				}
				newIcon.transform.localScale = Vector3.one *scale;
				// Put the icon at roomIcon's depth so it draws in the same layer as the hidden
				// placeholder.
				MyUtils.AddDepth(newIcon,roomIcon.depth,true);
				loadedObj = null;
				// Keep a reference so the next SetInfo call can destroy this child.
				newRoomIcon = newIcon;
			}

			// Hide normal icon.
			roomIcon.enabled = false;

			// Activate room info.
			infoRoom.gameObject.SetActive(true);

			// Add the power bubble.
			SetRoomValue("Power", roomData.definition.Get("roomRating"));

			// Hide the rest of the field.
			SetRoomValue("Health", string.Empty, false);
			// Rooms only show Power; the other stat bubbles are hidden explicitly in case a
			// previous use of this button showed them.
			SetRoomValue("Energy", string.Empty, false);
			SetRoomValue("Shield", string.Empty, false);
			SetRoomValue("Repair", string.Empty, false);
			SetRoomValue("Damage", string.Empty, false);

			// Reposition room info data.
			infoRoom.Reposition();

			// In case the ship is locked show the tier required.
			if (roomData.tierReq > InstanceManager.MyUserData.currentShip.level
			    && lockContainer != null) {

				// Show lock level data.
				lockContainer.SetActive(true);
				lockLevel.gameObject.SetActive(true);
				lockLevelTitle.SetActive(true);
				lockLevel.text = roomData.tierReq.ToString();
			}
			break;

		case "ship":

			// Fill icon.
			iconTexture.gameObject.SetActive(true);
			iconTexture.color = Color.white;
			LoadTexture("Textures/ShipIcons/" + def.Get("iconName"), iconTexture);

			// Optimize image scale.
			MyUtils.OptimizeImageScale(iconTexture, iconTextureSize);

			// Don't show other elements.
			iconBox.gameObject.SetActive(false);
			infoButton.SetActive(false);
			roomIcon.gameObject.SetActive(false);
			infoRoom.gameObject.SetActive(false);
			break;

		default:
			// Deactivate the elements hidden.
			if (roomIcon != null) {
				roomIcon.gameObject.SetActive(false);
			}
			if (infoButton != null) {
				infoButton.SetActive(false);
			}
			if (infoRoom != null) {
				infoRoom.gameObject.SetActive(false);
			}

			// If its currency, apply proper color.
			if (def.Get("type") == "soft_currency") {
				// Coin offers tint every background part from boltsBackgroundColor. Other offers
				// get the colours saved in Awake back, which undoes a tint from earlier use of the
				// button.
				background.color = boltsBackgroundColor;
				backgroundShine.color = MyUtils.UnDarken(boltsBackgroundColor, 0.3f);
				backgroundGradientTop.color = MyUtils.Darken(boltsBackgroundColor, 0.9f);
				backgroundGradientBottom.color = MyUtils.Darken(boltsBackgroundColor, 0.9f);
				percentageBack.color = boltsBackgroundColor;
				percentageLabel.color = MyUtils.Darken(boltsBackgroundColor, 0.9f);
			} else {
				background.color = originalBackgrondColor;
				backgroundShine.color = originalShineColor;
				backgroundGradientTop.color = originalGradientTopColor;
				backgroundGradientBottom.color = originalGradientBottomColor;
				percentageBack.color = originalPercentageBackColor;
				percentageLabel.color = originalPercentageLabelColor;
			}

			// See is there's a special tag.
			if (def.Has("tag")) {
				string tag = def.Get("tag");
				offerBack.gameObject.SetActive(true);

				// Best calue offering.
				if (tag == "best_value") {
					// Restore the saved offer colour, because a previous "hot" tag may have
					// recoloured offerBack.
					offerBack.color = originalOfferColor;
					offerLabel.Tid = "TID_SHOP_TAG_BEST_VALUE";
				}

				// Hot offering.
				else if (tag == "hot") {
					offerBack.color = hotBackgroundColor;
					offerLabel.Tid = "TID_SHOP_TAG_HOT";
					offerLabel.color = Color.white;
				}
				else {
					// Any other tag value hides the tag instead of showing an empty badge.
					offerBack.gameObject.SetActive(false);
				}
			} else {
				offerBack.gameObject.SetActive(false);
			}

			// See if there's a discount to show.
			if (def.Has("discount")) {
				percentageContainer.SetActive(true);
				string discount = def.Get("discount");
				percentageLabel.text = Localization.ReplaceParameters("TID_SHOP_TAG_DISCOUNT_AMOUNT", new string[] { discount });
			} else {
				percentageContainer.SetActive(false);
			}

			// Check if we have an icon name.
			if (def.Has("iconName")) {

				// iconName exists, so its assigned.
				iconName = def.Get("iconName");
			}

			// Check if its a junkyard to change the icon to debug a special icon for it.
			if (def.Get("type") == "junkyard") {
				// Junkyard offers always use this sprite, even when the definition has an
				// iconName.
				iconName = "icon_junkyard";
			}

			// If we have a valid icon, assign it.
			if (iconBox != null) {
				iconBox.gameObject.SetActive(true);
				iconBox.spriteName = iconName;
				iconBox.MakePixelPerfect ();

				// Get texture size and optimize the size of the image.
				MyUtils.OptimizeImageScale(iconBox, iconSpriteSize);
			}
			break;
		}

		// Check if we have a name.
		iconName = string.Empty;
		if (def.Has("tidName")) {
			iconName = def.Get("tidName");
		}

		// If we have the TID for this button, write the name and adjust the buy button.
		if (roomName != null) {
			if (!string.IsNullOrEmpty(iconName)) {
				roomName.gameObject.SetActive(true);
				roomName.SetText(Localization.Get(iconName));
			}
			else {
				roomName.gameObject.SetActive(false);
			}
		}

		// Move label so the room icon can be better centered.
		if (roomIcon != null && !roomIcon.gameObject.activeSelf) {
			// With the room icon hidden, the name is centred horizontally.
			auxPos = roomName.transform.localPosition;
			auxPos.x = 0;
			roomName.transform.localPosition = auxPos;
		}

		// Reposition the title grid.
		if (titleGrid != null) {
			titleGrid.Reposition();
		}

		// Set price data.
		SetPrice();
		// The badge is registered under useAction, the same key that room offers load their sku
		// data from.
		InstanceManager.ShopManager.exclamationMark.RegisterSkuWithExclamationMarkGO(exclamationMark, useAction);
	}

	/// <summary>
	/// Method to set the button price. Hides the button if value is not usable.
	/// </summary>
	private void SetPrice() {
		DefinitionNode def = definition;
		string price = string.Empty;
		string newIconName = string.Empty;
		string useAction = string.Empty;

		// Get the amount of the object.
		string amount = def.Get("useAction");
		int tempAmount;
		bool isPCSCPrice = false;
		// Only a numeric useAction is shown as a purchasable amount. A non-numeric one, such as a
		// sku, leaves useAction empty and the amount container hidden.
		if (int.TryParse(amount, out tempAmount)) {
			useAction = amount;
		}

		// Determine from which pocket the price will be taken.
		if (definition.Has("priceSC")) {
			price = def.Get("priceSC");
			newIconName = "icon_coins";
			// int.Parse throws on a non-numeric price. Only coin and premium currency prices are
			// checked against the player's balance.
			tempAmount = int.Parse(price);
			isPCSCPrice = true;
		} else if (definition.Has("priceUSD")) {
			// Make sure we have a valid price obtained from the store.
			price = InstanceManager.StoreManager.GetProductFormattedPriceByProductId(def.Get(StoreManager.GetStoreDefinitionsID()));
			// When the store returns no formatted price, the raw priceUSD value is shown with a
			// "$" prefix.
			if (price == null) {
				price = "$" + def.Get("priceUSD");
			}
		} else if (definition.Has("pricePC")) {
			price = def.Get("pricePC");
			newIconName = "icon_currency";
			tempAmount = int.Parse(price);
			isPCSCPrice = true;
		}

		// If we have no price, hide the button.
		if (string.IsNullOrEmpty(price)) {
			amountContainer.SetActive(false);
			buyContainer.SetActive(false);
		}
		else {

			// Set price.
			buyPrice.SetText(price);

			// Check currencies if this process to buy is done with coins
			CheckEnoughCurrencies check = buyPrice.GetComponent<CheckEnoughCurrencies>();
			if (check != null) {
				if (isPCSCPrice) {
					// True checks the balance against coins, false checks it against premium
					// currency.
					check.softCurrencies = definition.Has("priceSC");
					check.CheckCurrencies();
				}
				else {
					// Real-money prices skip the balance check, so colours left by a previous
					// check are reset.
					check.ResetColors();
				}
			}

			// Amount.
			// If we have no amounts, the item can't be a "price" only item.
			if (string.IsNullOrEmpty(useAction)) {
				amountContainer.SetActive(false);
			}

			// Item can become a purchase in itself.
			else {

				amountContainer.SetActive(true);
				amountLabel.SetText(useAction);

				// Fix icon size.
				amountIcon.spriteName = def.Get("type") == "soft_currency" ? "icon_coins" : "icon_currency";
				amountIcon.MakePixelPerfect();

				// Get texture size and optimize the size of the image.
				MyUtils.OptimizeImageScale(amountIcon, amountIconSize);

				// Reposition labels.
				float separation = 5;
				// Centre icon plus label as one block. With an icon 20 wide, a label 40 wide and a
				// separation of 5, totalW is 65, the icon sits at -22.5 and the label centre at
				// 12.5, which leaves a 5 gap between them.
				float totalW = amountIcon.width+amountLabel.width+separation;
				Vector3 auxPos = amountIcon.transform.localPosition;
				auxPos.x = -totalW/2f + (amountIcon.width/2f);
				amountIcon.transform.localPosition = auxPos;
				auxPos.x += (amountIcon.width+amountLabel.width)/2f + separation;
				amountLabel.transform.localPosition = auxPos;
			}

			// If the item is a ship, check if it's owned.
            string type = def.Get("type");
			if (type == "ship") {
				// Number of ships of this type owned by the user.
				DefinitionNode shipDef = DefinitionsManager.Instance.GetDefinitionFromCategory("ships", def.Get("useAction"));
				// An owned ship replaces the price with the owned text in orange and drops the
				// currency icon.
				if (shipDef != null && InstanceManager.MyUserData.GetAvailableShipByType(shipDef.Get("type")) != null) {
					newIconName = null;
					buyPrice.Tid = "TID_GEN_OWNED";
					if (check != null) {
						check.ResetColors();
					}
					buyPrice.color = MyUtils.RGBAColor(255,146,0,255);
				}
			}

            // Check if we have the item locked.
            if (type != "premium_currency" && !InstanceManager.MyUserData.IsItemUnlocked (definition.Get("sku"))) {
                buyPrice.Tid = "TID_GENERAL_NOT_AVAILABLE";
                newIconName = null;
                if (lockContainer != null) {
                    if (check != null) {
                        check.ResetColors();
                    }
                    lockContainer.SetActive (true);
                    lockLevel.gameObject.SetActive (false);
                    lockLevelTitle.SetActive (false);
                    lockIcon.gameObject.SetActive (true);

                    // Darken the image of the element to make obvious it's not usable.
                    if (iconTextureRoom != null) {
                        // Icons get an extra 0.8 darkening on top of the general darkening. Their
                        // colours are rewritten to white on the next SetInfo call.
                        iconTextureRoom.color = MyUtils.Darken(iconTextureRoom.color, 0.8f);
                    }
                    if (iconTexture != null) {
                        iconTexture.color = MyUtils.Darken(iconTexture.color, 0.8f);
                    }
                    // Darkening happens only when lockContainer exists.
                    Darken();
                }
            }

			// If we don't have any icon, make sure its not showing any.
			if (string.IsNullOrEmpty(newIconName)) {
				iconBuyButton.gameObject.SetActive(false);
			}

			// If we have icon, paint it correctly.
			else {
				iconBuyButton.gameObject.SetActive(true);
				iconBuyButton.spriteName = newIconName;
				iconBuyButton.MakePixelPerfect();

				// Get texture size and optimize the size of the image.
				MyUtils.OptimizeImageScale(iconBuyButton, iconBuyButtonSize);
			}
            
            // Reposition th fields.
            RepositionFields(this.buyContainer);
		}
	}

	/// <summary>
	/// Darkens the background.
	/// </summary>
	private void Darken() {
		// The flag stops repeated calls from compounding the darkening. UnDarken reverses it by
		// the same factor.
		if (!darkened) {
			// Every UIWidget under the button is affected, including icons and labels.
			UIWidget[] texts = base.gameObject.GetComponentsInChildren<UIWidget>();
			foreach (UIWidget text in texts) {
				text.color = MyUtils.Darken(text.color, DARKEN_FACTOR);
			}
			darkened = true;
		}
	}

	/// <summary>
	/// Recovers the light of the background.
	/// </summary>
	private void UnDarken() {
		if (darkened) {
			UIWidget[] texts = base.gameObject.GetComponentsInChildren<UIWidget>();
			foreach (UIWidget text in texts) {
				text.color = MyUtils.UnDarken(text.color, DARKEN_FACTOR);
			}
			darkened = false;
		}
	}

	/// <summary>
	/// Sets the room value.
	/// </summary>
	/// <param name='childName'>Child name.</param>
	/// <param name='value'>Value.</param>
	void SetRoomValue(string childName, string value, bool visible = true) {
		Transform child = infoRoom.transform.FindChild(childName);
		// An empty value always hides the field, whatever visible says.
		if (string.IsNullOrEmpty(value)) {
			visible = false;
		}

		// If the child found is not null, adjust its value.
		if (child != null) {

			// Adjust visibility.
			child.gameObject.SetActive(visible);
			if (visible) {
				// Adjust position of the fields.
				UILabel label = child.GetComponentInChildren<UILabel>();
				label.SetText(value);
				RepositionFields(child.gameObject);
			}
		}
	}

    /// <summary>
    /// Adjust the position of the fields of this button.
    /// </summary>
    void RepositionFields(GameObject child) {
        UILabel label = child.GetComponentInChildren<UILabel>();
        UISprite icon = child.GetComponentInChildren<UISprite>();
        Vector3 pos = Vector3.zero;
        // The label is fitted to its printed text plus 2. For example, a printed width of 37.3
        // becomes 40.
        label.width = (int)Mathf.Ceil(label.printedSize.x) + 2;
        if (icon != null) {
            float totalW = label.width+icon.width;
            pos = icon.transform.localPosition; pos.x = -totalW / 2f + icon.width / 2f; icon.transform.localPosition = pos;
            pos.x += icon.width / 2f;
            // Centre-type pivots are positioned by their middle, so half the label width is added.
            // Other pivots stay at the icon's right edge.
            if (label.pivot == UIWidget.Pivot.Center || label.pivot == UIWidget.Pivot.Top || label.pivot == UIWidget.Pivot.Bottom) {
                pos.x += label.width / 2f;
            }
            pos.y = label.transform.localPosition.y; label.transform.localPosition = pos;
        }
        else {
            // Without an icon, the label is centred.
            pos = label.transform.localPosition; pos.x = 0; label.transform.localPosition = pos;
        }
    }

	/// <summary>
	/// Loads a texture directly from the resources.
	/// </summary>
	/// <param name='path'>Path of the texture to load.</param>
	/// <param name='target'>Target UITexture.</param>
	private void LoadTexture(string path, UITexture target) {

		// Check if the texture exists.
		UnityEngine.Object obj = Resources.Load(path);
		// A missing texture is only logged, and the target keeps whatever texture it had before.
		if (obj != null) {

			// Proper texture.
			target.mainTexture = obj as Texture2D;
			target.MakePixelPerfect();
		} else {

			// Missing texture.
			Debug.Log(path+" not found");
		}
	}

	/// <summary>
	/// Gets the definition node.
	/// </summary>
	/// <value>The definition.</value>
	public DefinitionNode Definition {
		get {
			return definition;
		}
	}
}
