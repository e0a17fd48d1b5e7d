/*
 * Runs the ship tuning screen, which has a skins page and a pieces page. Choices are previewed on
 * the ShipView at once. Each previewed sku is kept only if the player owns it and the ship's level
 * meets its tier requirement. Otherwise the sku recorded in SetShip is restored. This check runs
 * when a page is left and when OK is pressed. MoveIn waits for the hangar ship to load, records
 * the ship, builds the scroll and opens the pieces page. MoveOut slides the page away and
 * deactivates the screen. While a purchase is open, isBuying blocks every button.
 */
using UnityEngine;
using System.Collections;

public class CustomizationUI : MonoBehaviour, EventListener
{
	public delegate void OnAcceptTunningDoneDelegate();
	public OnAcceptTunningDoneDelegate OnAcceptTunningDone;

	public struct CameraPosition
	{
		public float targetX;
		public float targetY;
		public float targetDistance;
		public Vector3 upDisplacement;

		public CameraPosition(float tx, float ty, float td, Vector3 up)
		{
			// SetCameraPosition later truncates targetX and targetY to whole numbers.
			targetX = tx;
			targetY = ty;
			targetDistance = td;
			upDisplacement = up;
		}
	};

	public enum ECustomizationPage
	{
		None = -1,
		Skins = 0,
		Pieces
	}

	const float IN_DURATION = .5f;

	[Separator("Pages", 40)]
	public CustomizationSkinsPage skinsPage;
	public CustomizationPiecesPage piecesPage;

	[Separator("Common Buttons", 40)]
	public VALLARAButton buttonSkins;
	public VALLARAButton buttonPieces;
	public VALLARAButton buttonBuy;
	public VALLARAButton buttonOk;
	public GameObject commonButtonsContainer;

	[Separator("Scroll View", 40)]
	public CustomizationScroll scrollView;

	private GameObject currentPage;

	[HideInInspector]
	public ECustomizationPage currentCustomizationPage = ECustomizationPage.None;

	[HideInInspector]
	public ShipViewCamera shipViewCamera;

	[HideInInspector]
	public bool allowDragShip;

	ShipData shipData;
	ShipView shipView;

	string skinSku;
	string frontSku;
	string cabinSku;
	string lateralSku;
	string engineSku;
	string backWingSku;

	/// <summary>
	/// Baseline skus from SetShip; unowned or locked previews revert to these.
	/// </summary>
	string originalSkinSku;
	string originalFrontSku;
	string originalCabinSku;
	string originalLateralSku;
	string originalEngineSku;
	string originalBackWingSku;

	/// <summary>
	/// Set when any changed sku is kept, so OK saves the ship to the network.
	/// </summary>
	bool needsProfileUpdate;
	bool isBuying;
	/// <summary>
	/// Set by MoveOut so the panel's move-out finish deactivates the whole screen.
	/// </summary>
	bool finishing;

	System.Collections.IEnumerator loadPartProcess;
	System.Collections.IEnumerator loadSkinProcess;

	/// <summary>
	/// Slot of the most recent SetPart, which PartLoaded checks before clearing the loading state.
	/// </summary>
	int lastLoadedPart = -1;

	void Awake()
	{
		buttonBuy.gameObject.SetActive(false);
	}
	
	void Start()
	{
		skinsPage.gameObject.SetActive(false);
		piecesPage.gameObject.SetActive(false);

		// Pages are parked 1024 units below and tween up to zero in MoveInPanel.
		Vector3 pos = Vector3.down * 1024;
		skinsPage.transform.localPosition = pos;
		piecesPage.transform.localPosition = pos;

		EventManager.Instance.AddEventListener(EventManager.EventName.HangarBackFromTuning, this, false);
	}

	void OnDestroy()
	{
		scrollView.DestroyBoxes();
		scrollView = null;

		if (EventManager.Instance != null)
		{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.HangarBackFromTuning, this);
		}
	}

	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
	{
		switch(type)
		{
		case EventManager.EventName.HangarBackFromTuning:
			// Returning to the hangar accepts the tuning like the OK button.
			OnButtonOkClicked();
			break;
		}
	}

	public void ChangePage(ECustomizationPage newPage)
	{
		if(newPage != currentCustomizationPage)
		{
			switch(currentCustomizationPage)
			{
				case ECustomizationPage.Skins:
					MoveOutPanel(skinsPage.gameObject);
					// Leaving a page validates its previews before the new page loads.
					CheckSkinCanBeAssigned();
				break;
				
				case ECustomizationPage.Pieces:
					MoveOutPanel(piecesPage.gameObject);
					CheckPiecesCanBeAssigned();
				break;
			}

			currentCustomizationPage = newPage;

			switch(currentCustomizationPage)
			{
			case ECustomizationPage.Skins:
				MoveInPanel(skinsPage.gameObject);
				skinsPage.LoadItems();

				buttonSkins.isEnabled = false;
				buttonPieces.isEnabled = true;

				currentPage = skinsPage.gameObject;

				allowDragShip = true;
				break;
			case ECustomizationPage.Pieces:
				MoveInPanel(piecesPage.gameObject);

				piecesPage.LoadItems();

				buttonPieces.isEnabled = false;
				buttonSkins.isEnabled = true;

				currentPage = piecesPage.gameObject;

				allowDragShip = false;
				break;
			}
			UISceneController.Instance.SetSceneTouchControllerIsEnabled(allowDragShip);
		}
	}

	public void OnButtonSkinsClicked()
	{
		if(isBuying)
			return;

		ChangePage(ECustomizationPage.Skins);
	}

	public void OnButtonPiecesClicked()
	{
		if (isBuying)
			return;
		
		ChangePage(ECustomizationPage.Pieces);
	}

	public void OnButtonOkClicked()
	{
		if(isBuying)
			return;

		// Order matters: previews are validated before saving so only kept skus reach the network.
		scrollView.DestroyBoxes();
		currentCustomizationPage = ECustomizationPage.None;

		commonButtonsContainer.SetActive(false);

		CheckSkinCanBeAssigned();
		CheckPiecesCanBeAssigned();

		if(needsProfileUpdate)
		{
			InstanceManager.RequestNetwork.SaveTuningShip(shipData);
		}
		
		if(OnAcceptTunningDone != null)
		{
			OnAcceptTunningDone();
		}
	}

	public void OnButtonBuyClicked()
	{
		if(isBuying)
			return;

		isBuying = true;

		// Requires a selected box; the buy button is shown only after one is selected.
		CustomizationItemBox itemBox = scrollView.selectedBox.GetComponent<CustomizationItemBox>();
		InstanceManager.ShopManager.OnFinishBuyProcess = FinishBuyProcess;
		InstanceManager.ShopManager.BuyItem(itemBox.GetSku(), true, false);
	}

	public void FinishBuyProcess(Popup p)
	{
		isBuying = false;

		// Re-filling the boxes picks up the purchase before the buy button is re-evaluated.
		scrollView.RelocateItemBoxes();
		CustomizationItemBox itemBox = scrollView.selectedBox.GetComponent<CustomizationItemBox>();
		SetBuyButton(!itemBox.IsOwned() && itemBox.IsUnlocked(), itemBox.Definition);
	}

	public void SetBuyButton(bool active, DefinitionNode def)
	{
		buttonBuy.gameObject.SetActive(active);
		if(active)
		{
			Transform container = buttonBuy.transform.FindChild("Content");
			UILabel label = container.FindChild("Label").GetComponent<UILabel>();
			UISprite icon = container.FindChild("Icon").GetComponent<UISprite>();
			// Soft-currency price is preferred. With no price at all the button stays hidden.
			if(def.Has("priceSC"))
			{
				label.text = def.Get("priceSC");
				icon.spriteName = "icon_coins";
			}
			else if(def.Has("pricePC"))
			{
				label.text = def.Get("pricePC");
				icon.spriteName = "icon_currency";
			}
			else
			{
				buttonBuy.gameObject.SetActive(false);
			}

			CenterWidgets centerWidgets = container.GetComponent<CenterWidgets>();
			if(centerWidgets != null)
			{
				centerWidgets.DoCenterWidgets();
			}
		}
	}

	void CheckSkinCanBeAssigned()
	{
		if(skinSku != originalSkinSku)
		{
			string skuToAssign;
			
			DefinitionNode skin = DefinitionsManager.Instance.GetDefinitionFromCategory("ship_skins", skinSku);
			int tierRequirement = skin.GetAsInt("tierRequirement", 0);

			// Only kept when the item is in the tuning inventory and its tierRequirement (default
			// 0) is at most the ship's level.
			if(InstanceManager.MyUserData.inventoryData.GetManagerFromType(InventoryData.EItemType.TUNING).GetAmount(skinSku) > 0 
			   && tierRequirement <= shipData.level)
			{
				skuToAssign = skinSku;
				needsProfileUpdate = true;
			}
			else
			{
				skuToAssign = originalSkinSku;
			}
			
			// Stops a preview still loading so it cannot replace the assigned skin.
			if(loadSkinProcess != null)
			{
				StopCoroutine(loadSkinProcess);
				loadSkinProcess = null;
			}

			shipData.SetSkin(skuToAssign);
			StartCoroutine(shipView.LoadSkinAsync(skuToAssign, null));
			skinSku = skuToAssign;
		}
	}

	public void CheckPiecesCanBeAssigned()
	{
		// Slot numbers 0 to 4 match those used by SetPart, GetPart and SetShip.
		frontSku 		= CheckPieceCanBeAssigned(frontSku, 	originalFrontSku, 	0);
		engineSku 		= CheckPieceCanBeAssigned(engineSku, 	originalEngineSku, 	1);
		lateralSku 		= CheckPieceCanBeAssigned(lateralSku, 	originalLateralSku, 2);
		cabinSku 		= CheckPieceCanBeAssigned(cabinSku, 	originalCabinSku, 	3);
		backWingSku 	= CheckPieceCanBeAssigned(backWingSku, 	originalBackWingSku,4);
	}

	string CheckPieceCanBeAssigned(string pieceSku, string originalPieceSku, int partIndex)
	{
		// With no original part, the slot is cleared and stays empty unless the previewed piece can be kept.
		if(string.IsNullOrEmpty(originalPieceSku) && !CanKeepPiece(pieceSku))
		{
			shipView.RemovePartAt(partIndex);
			return originalPieceSku;
		}
		
		string skuToAssign = originalPieceSku;
		
		if(pieceSku != originalPieceSku)
		{
			DefinitionNode piece = DefinitionsManager.Instance.GetDefinitionFromCategory("ship_parts", pieceSku);
			if(piece != null)
			{	
				if(CanKeepPiece(pieceSku))
				{
					skuToAssign = pieceSku;
					needsProfileUpdate = true;
				}
				else
				{
					skuToAssign = originalPieceSku;
				}
				
				// The slot comes from the definition's 1-based partType, not from partIndex.
				int partIdx = piece.GetAsInt("partType", 0) - 1;
				if(loadPartProcess != null)
				{
					StopCoroutine(loadPartProcess);
					loadPartProcess = null;
				}
				shipData.SetPartSku(partIdx, skuToAssign);
				StartCoroutine(shipView.LoadPartAsync(partIdx, skuToAssign, null));
			}
		}
		// The original sku is returned unchanged when nothing changed or the sku has no part
		// definition.
		return skuToAssign;
	}

	/// <summary>
	/// An existing piece the player owns and the ship's level allows.
	/// </summary>
	bool CanKeepPiece(string sku)
	{
		if(string.IsNullOrEmpty(sku))
			return false;
		DefinitionNode piece = DefinitionsManager.Instance.GetDefinitionFromCategory("ship_parts", sku);
		return piece != null
			&& InstanceManager.MyUserData.inventoryData.GetManagerFromType(InventoryData.EItemType.TUNING).GetAmount(sku) > 0
			&& piece.GetAsInt("tierRequirement", 0) <= shipData.level;
	}

	/// <summary>
	/// Records both the working skus and their originals; call before any preview or check.
	/// </summary>
	public void SetShip(ShipData ship, ShipView view)
	{
		shipData = ship;
		shipView = view;

		skinSku		= shipData.GetSkin();
		frontSku	= shipData.GetPartSku(0);
		engineSku	= shipData.GetPartSku(1);
		lateralSku	= shipData.GetPartSku(2);
		cabinSku	= shipData.GetPartSku(3);
		backWingSku	= shipData.GetPartSku(4);

		originalSkinSku		= skinSku;
		originalFrontSku	= frontSku;
		originalEngineSku	= engineSku;
		originalLateralSku	= lateralSku;
		originalCabinSku	= cabinSku;
		originalBackWingSku	= backWingSku;
	}

	public void SetSkin(string sku)
	{
		skinSku = sku;

		// Stopping the earlier load means only the newest skin reports back. An empty sku is
		// recorded but nothing loads.
		if(loadSkinProcess != null)
		{
			StopCoroutine(loadSkinProcess);
			loadSkinProcess = null;
		}

		if(!string.IsNullOrEmpty(sku))
		{
			loadSkinProcess = shipView.LoadSkinAsync(skinSku, SkinLoaded);
			StartCoroutine(loadSkinProcess);
		}
	}

	void SkinLoaded(GameObject go)
	{
		if(currentCustomizationPage == ECustomizationPage.Skins)
		{
			scrollView.ElementLoaded();
		}
	}

	public void SetPart(string sku, int id)
	{
		lastLoadedPart = id;
		// An id outside 0 to 4 records nothing but still starts the load.
		switch(id)
		{
			case 0:	frontSku = sku; 	break;
			case 1: engineSku = sku; 	break;
			case 2: lateralSku = sku; 	break;
			case 3: cabinSku = sku; 	break;
			case 4: backWingSku = sku; 	break;
		}

		if(!string.IsNullOrEmpty(sku))
		{
			loadPartProcess = shipView.LoadPartAsync(id, sku, PartLoaded);
			StartCoroutine(loadPartProcess);
		}
	}

	void PartLoaded(GameObject go)
	{
		if(currentCustomizationPage == ECustomizationPage.Pieces)
		{
			// The loading state clears only once the most recently requested slot has loaded.
			if(shipView.IsPartLoaded(lastLoadedPart))
			{
				scrollView.ElementLoaded();
			}
		}
	}

	public string GetSkin()
	{
		return skinSku;
	}

	public string GetPart(int id)
	{
		switch(id)
		{
			case 0: 	return frontSku;
			case 1: 	return engineSku;
			case 2: 	return lateralSku;
			case 3: 	return cabinSku;
			case 4: 	return backWingSku;
		}
		// Any id outside 0 to 4 gives null.
		return null;
	}

	public string GetShipName()
	{
		return shipData.shipDefinition.Get("shipName");
	}

	public void SetCameraPosition(CameraPosition position)
	{
		if(shipViewCamera != null)
		{
			shipViewCamera.SetPosition((int)position.targetX, (int)position.targetY);
			shipViewCamera.upDisplacement = position.upDisplacement;
			shipViewCamera.targetDistance = position.targetDistance;
		}
	}

	[HideInInspector]
	public bool isMoveIn;

	void MoveInPanel(GameObject panel)
	{
		isMoveIn = true;
		commonButtonsContainer.SetActive(false);
		scrollView.gameObject.SetActive(false);
		panel.SetActive(true);
		// Buttons and scroll stay hidden until the tween ends in OnMoveInDone.
		TweenPosition tweenS = TweenPosition.Begin(panel, IN_DURATION, Vector3.zero);
		tweenS.SetOnFinished(OnMoveInDone);
	}

	void OnMoveInDone()
	{
		isMoveIn = false;
		scrollView.gameObject.SetActive(true);
		commonButtonsContainer.SetActive(true);
	}

	void MoveOutPanel(GameObject panel)
	{
		TweenPosition tweenS = TweenPosition.Begin(panel, .5f, Vector3.down * 1024);
		EventDelegate.Add(tweenS.onFinished, delegate() {
			// Registered as one-shot so the callback is removed after it first runs.
			OnMoveOutDone(panel);
		}, true);
	}

	void OnMoveOutDone(GameObject panel)
	{
		panel.SetActive(false);
		if(finishing)
		{
			gameObject.SetActive(false);
		}
	}

	public void MoveIn(NewHangarUI hangarUI)
	{
		finishing = false;
		StartCoroutine(MoveInCheck(hangarUI));
	}

	IEnumerator MoveInCheck(NewHangarUI hangarUI)
	{
		bool loaded = false;
		// Polls once per frame until the hangar's selected ship has loaded.
		while(!loaded)
		{
			loaded = hangarUI.IsLastSelectedShipLoaded();
			yield return null;
		}

		ShipView currentShipView = hangarUI.shipTemplate.GetComponentInChildren<ShipView>();
		currentShipView.SetMovementAmplitude(0);
		ShipData currentShip =  InstanceManager.MyUserData.currentShip;

		SetShip(currentShip, currentShipView);
		// SetupScroll must come before ChangePage, whose LoadItems needs the box layout.
		scrollView.SetupScroll();

		skinsPage.gameObject.SetActive(true);

		ChangePage(ECustomizationPage.Pieces);

		shipViewCamera.movementSpeed = 5f;
	}

	public void MoveOut()
	{
		shipView.SetOriginalMovementAmplitude();
		MoveOutPanel(currentPage);
		scrollView.DestroyBoxes();
		shipViewCamera.movementSpeed = 10f;

		// Set after the tween starts; it is read only when the tween ends, which comes later.
		finishing = true;
	}
}
