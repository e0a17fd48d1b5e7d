/*
 * Drives one tuning item tile: SetInfo binds a definition and picks the tile's look, and
 * SetSelected handles selection and a flip animation. Binding tracks the item's sku with the
 * tuning manager and loads the icon asynchronously. It then chooses between a locked look (lock,
 * required tier, darkened colors, icon moved onto the lock) and an unlocked one, whose price area
 * shows owned, an FC progress bar, or an SC or PC price. IsUnlocked reads the ship cached by
 * SetInfo, so SetInfo must run before it.
 */
using UnityEngine;

public class CustomizationItemBox : MonoBehaviour {
	public UILabel title;
	public UITexture itemIcon;
	Vector2 itemIconSize;
	public UILabel priceValue;
	public UISprite currencyIcon;
	public GameObject priceContainer;
	public GameObject selectionBorder;
	public GameObject lockSymbol;
	public UILabel lockLevel;
	public UILabel unlockDescription;
	public GameObject progressBar;
	public UISprite progressBarFill;
	public UISprite background;
	public GameObject shadowBackground;

	// Alerts
	public GameObject exclamationMark;
	
	/// <summary>
	/// Id of the latest async icon request; LoadIcon ignores callbacks carrying any other id, so a
	/// slow load for an earlier definition cannot overwrite the icon.
	/// </summary>
	public int iconId = -1;
	DefinitionNode definition;
	string sku;
	ShipData currentShip;
	int tierRequired;
	/// <summary>
	/// Tracks the darkened state so that darkening and undarkening each apply once and the 0.6
	/// factor never stacks.
	/// </summary>
	bool darkened;
	bool hasPriceFC = false;
	Vector3 iconPosition;

	public GameObject loadingSprite;

	bool isFlipped = false;
	/// <summary>
	/// Counts the tween finishes of one flip: 0 means the scale-down is still running.
	/// </summary>
	int flipStep = 0;

	TweenScale tweenScale;

	void Awake() {
		selectionBorder.SetActive(false);
		// Cached so LoadIcon can fit each new texture into the original widget size and SetInfo
		// can restore the icon's position.
		itemIconSize = new Vector2(itemIcon.width, itemIcon.height);
		iconPosition = itemIcon.transform.localPosition;
		unlockDescription.gameObject.SetActive(false);
	}
	
	public void SetSelected(bool value, bool flipAnim = true){
		selectionBorder.SetActive(value);

		// Flipping
		if(flipAnim){
			bool isOwned = IsOwned();
			bool isUnlocked = IsUnlocked();

			// Owned or locked tiles never flip; StartFlip also requires an FC price.
			bool animate = !isOwned && isUnlocked;
			if(animate){
				StartFlip();
			}
		}

		if(!value && !string.IsNullOrEmpty(sku))
		{
			InstanceManager.TuningManager.RemoveItem(sku);
		}
		if(!value)
		{
			ShowLoading(false);
		}
	}

	public void ShowLoading(bool _show) {
		if(loadingSprite != null) {
			loadingSprite.SetActive(_show);
		}
	}
	
	public void SetInfo(DefinitionNode def) {
		// Undoes darkening left by an earlier locked binding, so a rebound unlocked item starts
		// from normal colors.
		if(darkened) {
			background.color = MyUtils.UnDarken(background.color, 0.6f);
			itemIcon.color = MyUtils.UnDarken(itemIcon.color, 0.6f);
			darkened = false;
		}
		
		definition = def;
		// Only a change of sku unregisters the old alert and item; the new sku is registered below
		// on every call.
		if(sku != null && sku != definition.Get("sku"))
		{
			// Unregister from notifications manager
			if(exclamationMark != null)
			{
				InstanceManager.TuningManager.UnregisterSku(exclamationMark);
			}
			
			InstanceManager.TuningManager.RemoveItem(sku);
		}
		
		sku = definition.Get("sku");
		
		if(exclamationMark != null)
		{
			InstanceManager.TuningManager.RegisterSku(exclamationMark, sku);
		}
		
		currentShip = InstanceManager.MyUserData.currentShip;
		// A missing tierRequirement defaults to 0, which any ship level of 0 or more unlocks.
		tierRequired = definition.GetAsInt("tierRequirement",0);

		if(definition.Has("tidName")) {
			title.Tid = definition.Get("tidName");
		}

		if(definition.Has("iconName")) {
			// Clears the old texture and replaces iconId, so the previous request's callback is
			// ignored.
			itemIcon.mainTexture = null;
			iconId = InstanceManager.AssetLoader.LoadAsync(definition.Get("iconName"), LoadIcon);
			ShowLoading(true);
		}

		itemIcon.transform.localPosition = iconPosition;

		CenterWidgets cw;
		if(IsUnlocked()) {
			lockSymbol.SetActive(false);
			
			if(IsOwned()){
				priceContainer.SetActive(true);
				currencyIcon.gameObject.SetActive(false);
				priceValue.Tid = "TID_HANGAR_TUNING_OWNED";

				progressBar.SetActive(false);

				hasPriceFC = false;
			} else if(def.Has("priceFC")) {
				priceContainer.SetActive(false);
				progressBar.SetActive(true);
				
				FeatManager.PriceFC price = InstanceManager.FeatManager.RawPriceFCToPriceFC(def.Get("priceFC"));
				unlockDescription.ssString = RulesManager.Instance.Feats_GetDescription(price);

				// A price of 10 with 4 held fills 0.4; holding 15 is clamped to a full bar.
				SetProgressFillBar(price.amount, InstanceManager.FeatManager.GetCurrentFC(price.currencySku));

				hasPriceFC = true;
			} else if(def.Has("priceSC")) {
				SetPrice(def.Get("priceSC"), "icon_coins");
			} else if(def.Has("pricePC")) {
				SetPrice(def.Get("pricePC"), "icon_currency");
			}

			cw = priceContainer.GetComponent<CenterWidgets>();
			shadowBackground.SetActive(true);
		} else {
			progressBar.SetActive(false);
			lockSymbol.SetActive(true);
			lockLevel.text = tierRequired.ToString();
			priceContainer.SetActive(false);
			
			// Locked tiles center the tier label's group instead of the price container.
			cw = lockLevel.GetComponentInParent<CenterWidgets>();

			itemIcon.transform.localPosition = lockSymbol.transform.localPosition;

			if(!darkened) {
				background.color = MyUtils.Darken(background.color, 0.6f);
				itemIcon.color = MyUtils.Darken(itemIcon.color, 0.6f);
				darkened = true;
			}
			shadowBackground.SetActive(false);
		}

		
		// force the centering of the cost as some tids (different languages) larger than others.
		if(cw != null)
		{
			cw.DoCenterWidgets();
		}
		
		// init
		isFlipped = false;
		// Every bind resets the tile to the icon face.
		SetFlipped(isFlipped);
	}

	void LoadIcon(Object go, int assetId) {
		// A stale result skips the texture assignment, but the loading indicator is hidden either
		// way.
		if(iconId == assetId) {
			itemIcon.mainTexture = go as Texture;
			itemIcon.MakePixelPerfect();

			MyUtils.OptimizeImageScale(itemIcon, itemIconSize);
		}

		ShowLoading(false);
	}

	void SetPrice(string price, string currency) {
		currencyIcon.gameObject.SetActive(true);
		priceContainer.SetActive(true);
		currencyIcon.spriteName = currency;
		priceValue.text = price;

		progressBar.SetActive(false);

		hasPriceFC = false;
	}

	void SetProgressFillBar(float max, float value) {
		value = Mathf.Clamp(value, 0, max);
		float percent = value / max;
		progressBarFill.fillAmount = percent;
	}
	
	public string GetSku() {
		return sku;
	}

	public bool IsOwned() {
		return InstanceManager.MyUserData.inventoryData.GetAmount(InventoryData.EItemType.TUNING, sku) > 0;
	}

	public bool IsUnlocked() {
		return tierRequired <= currentShip.level;
	}

	public DefinitionNode Definition {
		get { return definition; }
	}
	
	void StartFlip() {
		if(hasPriceFC) {
			if(tweenScale == null) {
				// Created once, scaling to zero height over 0.2 s; later flips replay the same
				// tween.
				tweenScale = TweenScale.Begin(gameObject, 0.2f, new Vector3(1, 0, 1));
			}
			tweenScale.SetOnFinished(OnFinishScale);
			flipStep = 0;
			tweenScale.PlayForward();
		}
	}

	void OnFinishScale() {
		if(flipStep == 0) {
			tweenScale.SetOnFinished(OnFinishScale);
			// At zero height the faces swap and the tween reverses back to full size, so the swap
			// is never seen; flipStep then becomes 1, so the finish of the reverse does nothing.
			tweenScale.PlayReverse();
			isFlipped = !isFlipped;
			SetFlipped(isFlipped);
		}
		flipStep ++;
	}
	
	public void SetFlipped(bool value) {
		if(value){ // flip FC
			itemIcon.gameObject.SetActive(false);
			unlockDescription.gameObject.SetActive(true);
		} else { // flip Icon
			itemIcon.gameObject.SetActive(true);
			unlockDescription.gameObject.SetActive(false);
		}
	}
}
