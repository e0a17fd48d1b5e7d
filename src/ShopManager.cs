/*
 * Runs in-game shop purchases. BuyItem looks up the sku in the items, ship_skins or ship_parts
 * definitions and routes it to a per-type Buy method. That method builds a negative-price
 * Transaction and either passes it straight to OnBuyProcessTransaction when the player can afford
 * it, or hands it to the lack-of-resources controller with that same method as callback.
 * OnBuyProcessTransaction stores the transaction and, if confirmation is needed, shows a popup
 * whose accept calls DoBuy; DoBuy sends the server request, and FinishBuy then applies the item
 * locally and performs the transaction. Room packs differ: their transaction is performed when the
 * network reports purchase/roompack, and rewards arrive through roompack/open. The fields
 * itemBought, itemType, itemReferenceObject, currentTransaction and isBuying carry one purchase at
 * a time across these steps.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;
using System;

public class ShopManager
{
	/// <summary>
	/// Cached result of GetMaxPackAmount; -1 means not yet computed.
	/// </summary>
	private int maxPackAmount = -1;

	/// <summary>
	/// Values of the definitions' type field, plus the two tuning kinds, that select the purchase
	/// path in BuyItem, DoBuy and FinishBuy.
	/// </summary>
	private const string TYPE_SHIP = "ship";
	private const string TYPE_ROOM = "room";
	private const string TYPE_SC = "soft_currency";
	private const string TYPE_PACK = "roomPack";
	private const string TYPE_SHIP_SKIN = "shipSkin";
	private const string TYPE_SHIP_PART = "shipPart";


	public delegate void ShowNotificationDelegate(string title, string message);
	/// <summary>
	/// Set only by BuyShip. BuyRoom and BuyCurrency also use it for error popups when it still
	/// holds a delegate from an earlier ship purchase, and fall back to the popup factory
	/// otherwise.
	/// </summary>
	private ShowNotificationDelegate ShowNotificationPopup;
	public delegate void FinishBuyProcessDelegate(Popup p);
	/// <summary>
	/// One-shot callback: whoever finishes or cancels a purchase invokes it with null and clears
	/// it, so a caller must assign it again before each purchase.
	/// </summary>
	public FinishBuyProcessDelegate OnFinishBuyProcess;

	// Buy/use globals
	private string itemBought;                      // Item sku bought
	private string itemType;                        // Type of item - this is a DB Type (item, ship or room)
	private string itemReferenceObject;            // Reference object sku - this is the SKU of something defined in one of the defition category (ship or room)
	/// <summary>
	/// Decides in OnBuyProcessTransaction whether a confirmation popup comes before DoBuy.
	/// </summary>
	private bool needsConfirmation;


	public ExclamationMark exclamationMark = new ExclamationMark();

	/// <summary>
	/// Transaction of the purchase in flight, set on success in OnBuyProcessTransaction and applied
	/// by PerformBuyTransaction.
	/// </summary>
	private Transaction currentTransaction;

	/// <summary>
	/// If RequestNetwork is null at this point, this constructor does not subscribe, and the
	/// handlers stay unregistered even if the network appears later.
	/// </summary>
	public ShopManager()
	{
		if (InstanceManager.RequestNetwork != null)
		{
			// Subscribe to error and server response callbacks
			InstanceManager.RequestNetwork.onGameResponse += OnShopResponse;
			InstanceManager.RequestNetwork.onGameResponseError += OnShopResponseError;
		}
	}

    /// <summary>
    /// Must be called before dropping the instance; otherwise the network keeps references to its
    /// handlers and keeps calling them.
    /// </summary>
    public void Destroy()
    {
		if (InstanceManager.RequestNetwork != null)
		{
			// Unsubscribe from error and server response callbacks
			InstanceManager.RequestNetwork.onGameResponse -= OnShopResponse;
			InstanceManager.RequestNetwork.onGameResponseError -= OnShopResponseError;
		}
	}

	/// <summary>
	/// Reads lastFreeRoomPack and divides it by 1000, so 1500000 is stored as 1500. A missing or
	/// empty field resets the timestamp to 0, which makes IsFreePack true once the server time
	/// exceeds the free pack interval.
	/// </summary>
	public void LoadData(SimpleJSON.JSONNode _data)
	{
		if (_data != null)
		{
			// Last free room pack
			LastFreeRoomPackBoughtAtTimeStamp = (string.IsNullOrEmpty(_data["lastFreeRoomPack"])) ? 0 : ((double)_data["lastFreeRoomPack"].AsDouble / 1000.0);
		}
	}

	private double lastFreeRoomPackTimeStamp;
	public double LastFreeRoomPackBoughtAtTimeStamp
	{
		get
		{
			return lastFreeRoomPackTimeStamp;
		}
		set
		{
			lastFreeRoomPackTimeStamp = value;
		}
	}

	/// <summary>
	/// Never reset here, so the free-pack exclamation mark is added at most once per instance.
	/// </summary>
	bool freePackExclamationMarkIsShow;
	public void Update()
	{
		// Because of short-circuit order, IsFreePack and the tutorial check only run while the
		// mark has not been shown yet.
		if (!freePackExclamationMarkIsShow && IsFreePack() && InstanceManager.FlowManager.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.TeachShop))
		{
			freePackExclamationMarkIsShow = true;

			DefinitionNode freePackDef = RulesManager.Instance.GetFreePack();
			string freePackSku = freePackDef.Get("sku");
			exclamationMark.AddedNewItem(freePackSku, "default");
		}
	}

	/// <summary>
	/// True when at least GetFreeRoomPackTime has passed since the last free pack, in the units of
	/// GetServerTime. For example, server time 5000, last pack 1400 and interval 3600 give 3600
	/// &gt;= 3600, so true.
	/// </summary>
	public bool IsFreePack()
	{
		double serverTime = InstanceManager.RequestNetwork.GetServerTime();
		double lastTimeStamp = lastFreeRoomPackTimeStamp;
		double timeDif = serverTime - lastTimeStamp;
		return timeDif >= RulesManager.Instance.GetFreeRoomPackTime();
	}

	// Starts the pack opening cycle
	private void OpenRewards(string[] shuffled)
	{
		InstanceManager.PopupFactory.OpenPopupRewardPack(shuffled);
	}

	/// <summary>
	/// Handles both steps of a room pack purchase; other actions pass through without effect.
	/// </summary>
	public void OnShopResponse(string action, JSONNode response)
	{

		// Depending on the response, we perform a transaction or not
		if (action == "purchase/roompack")
		{
			// The pack's transaction is performed only here, after the server confirms, unlike
			// other item types, which FinishBuy performs right after the request.
			// PerformBuyTransaction also clears isBuying.
			currentTransaction.Metrics_NotifySpentCurrency(MetricsManager.ESpentCurrency.systems_pack, itemBought);
			// Perform transaction (SERVER)
			PerformBuyTransaction();
			// Open visual feedback
			InstanceManager.PopupFactory.OpenPopupOpenPack(itemBought);

			// An item with neither price is the free pack, so its timestamp is set to the current
			// server time, which restarts the IsFreePack interval.
			var item = DefinitionsManager.Instance.GetDefinitionFromCategory("items", itemBought);
			if (!item.Has("pricePC") && !item.Has("priceSC"))
			{
				//this is a freepack
				InstanceManager.ShopManager.LastFreeRoomPackBoughtAtTimeStamp = InstanceManager.RequestNetwork.GetServerTime();
			}

			ShopUI shopUI = InstanceManager.PopupManager.GetShopOpened();
			if (shopUI != null)
				shopUI.OpenShopCategory("shop_category_6");
		}
		if (action == "roompack/open")
		{
			// The server sends the room skus as one comma-separated string.
			var rooms = (string)response["rooms"];
			var packRewardsList = rooms.Split(',');

			if (packRewardsList != null && packRewardsList.Length > 0)
			{
				int count = packRewardsList.Length;
				for (int i = 0; i < count; i++)
				{
					// Add amount
					InstanceManager.MyUserData.inventoryData.AddAmount(InventoryData.EItemType.ROOM, packRewardsList[i], 1, true);
					// An amount of exactly 1 after adding means this is the first copy, so it is
					// marked new in the inventory.
					if (InstanceManager.MyUserData.inventoryData.GetAmount(InventoryData.EItemType.ROOM, packRewardsList[i]) == 1)
					{
						//this is a new item.
						InstanceManager.MyUserData.inventoryData.exclamationMark.AddedNewItem(packRewardsList[i]
							, InstanceManager.MyUserData.inventoryData.GetRoomItemCategory(packRewardsList[i]));
					}
					//Log Metrics
					InstanceManager.MetricsManager.PlayerGainOrLostItem(packRewardsList[i], MetricsManager.EItemAction.systems_pack);
				}
				EventManager.Instance.DispatchEvent(EventManager.EventName.HangarRefreshRoomsInventory);

				//Order packRewardsList by rarity
				DefinitionNode[] defFromRewards = new DefinitionNode[packRewardsList.Length];
				for (int i = 0; i < defFromRewards.Length; ++i)
				{
					defFromRewards[i] = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", packRewardsList[i]);
				}
				// Sorts from common to epic. For example, an epic room, a plain common room and a
				// common room with shipTypeRequirement come out as common, specific (the one with
				// the requirement), epic. A rarity missing from the list gets index -1 and sorts
				// first. Array.Sort is not stable, so rooms of equal rarity may change order.
				Array.Sort(defFromRewards, (def1, def2) =>
				{
					string[] _rarityOrder = { "common", "specific", "rare", "epic"};
					string rarity1 = def1.Get("rarity");
					{
						if (rarity1 == "common" && def1.Has("shipTypeRequirement"))
						{
							rarity1 = "specific";
						}
					}
					int index1 = Array.IndexOf(_rarityOrder, rarity1);
					string rarity2 = def2.Get("rarity");
					{
						if (rarity2 == "common" && def2.Has("shipTypeRequirement"))
						{
							rarity2 = "specific";
						}
					}
					int index2 = Array.IndexOf(_rarityOrder, rarity2);
					return index1.CompareTo(index2);
				});
				// Rewrites the sku array in sorted order and keeps it for ShowPackRewards.
				for (int i = 0; i < defFromRewards.Length; ++i)
				{
					packRewardsList[i] = defFromRewards[i].Get("sku");
				}
				this.packRewardsList = packRewardsList;
			}
		}
	}
	/// <summary>
	/// Holds null between DoBuy sending a pack purchase and the roompack/open response, and the
	/// last pack's sorted rewards after that.
	/// </summary>
	private string[] packRewardsList;
	public void ShowPackRewards()
	{
		OpenRewards(packRewardsList);
	}

	/// <summary>
	/// Only roompack/open errors are shown to the player; other failed actions are ignored here.
	/// </summary>
	public void OnShopResponseError(string action, JSONNode response)
	{
		if (action == "roompack/open")
		{
			InstanceManager.PopupFactory.ShowNotificationPopup("ERROR", (string)response["errorDesc"]);

		}
	}

	/// <summary>
	/// Receives the event when the buy transaction has finished
	/// </summary>
	/// <param name="action">Type of the item that has been bought</param>
	public void FinishBuy(string action)
	{
		// Reached from DoBuy right after the server request is sent, so the item is applied
		// locally without waiting for the response.
		if (action == TYPE_SHIP)
		{
			InstanceManager.MetricsManager.BuyItem(currentTransaction.originalPremiumCurrency > 0,
				itemReferenceObject, MetricsManager.StoreId.ships);
			currentTransaction.Metrics_NotifySpentCurrency(MetricsManager.ESpentCurrency.ships, itemReferenceObject);
			// The new ship is built from itemReferenceObject, the sku stored by BuyShip.
			ShipData newShip = new ShipData();
			newShip.LoadDataFromSku(itemReferenceObject, true);

			InstanceManager.MyUserData.AddShip(newShip);

			InstanceManager.MyUserData.inventoryData.AddTunningFromData(newShip);

			// If the player's current ship has the same type as the new one, the new ship replaces
			// it as the current ship.
			if (InstanceManager.MyUserData != null
				&& InstanceManager.MyUserData.currentShip.type == newShip.type)
			{
				InstanceManager.MyUserData.currentShip = newShip;
			}

			EventManager.Instance.DispatchEvent(EventManager.EventName.HangarShipBought);
			EventManager.Instance.DispatchEvent(EventManager.EventName.HangarRefreshShips);

			// Perform transaction (local)
			PerformBuyTransaction();

			// Open notification
			InstanceManager.FastNotificationsManager.Launch_ItemsPurchased_Ship(newShip);

			ShopUI shopUI = InstanceManager.PopupManager.GetShopOpened();
			if (shopUI != null)
				shopUI.OpenShopCategory("shop_category_5");
		}
		else if (action == TYPE_ROOM)
		{
			InstanceManager.MetricsManager.BuyItem(currentTransaction.originalPremiumCurrency > 0,
				itemReferenceObject, MetricsManager.StoreId.rooms);
			// Rooms whose category is attack are reported as attack rooms; any other category
			// counts as support.
			bool isAttackRoom = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", itemReferenceObject).Get("category").Equals("attack");
			currentTransaction.Metrics_NotifySpentCurrency(isAttackRoom ? MetricsManager.ESpentCurrency.attack_rooms : MetricsManager.ESpentCurrency.support_rooms, itemReferenceObject);

			// Add amount
			InstanceManager.MyUserData.inventoryData.AddAmount(InventoryData.EItemType.ROOM, itemReferenceObject, 1, true);
			InstanceManager.MyUserData.inventoryData.exclamationMark.AddedNewItem(itemReferenceObject
				,InstanceManager.MyUserData.inventoryData.GetRoomItemCategory(itemReferenceObject));
			//Log Metrics
			InstanceManager.MetricsManager.PlayerGainOrLostItem(itemReferenceObject, MetricsManager.EItemAction.buy);

			EventManager.Instance.DispatchEvent(EventManager.EventName.HangarRefreshRoomsInventory);

			var selectedItemDef = DefinitionsManager.Instance.GetDefinitionFromCategory("items", itemBought);

			// Perform transaction (local)
			PerformBuyTransaction();

			InstanceManager.AudioManager.PlayClip("sfx/Buy Weapon_A");

			Popup popupInfo = InstanceManager.PopupManager.GetPopupInfoRoomIsOpened();
			if (popupInfo != null)
				popupInfo.Close();

			// The item's useAction names the room definition used for the purchase notification.
			var actionRoom = selectedItemDef.Get("useAction");
			var defRoom = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", actionRoom);
			InstanceManager.FastNotificationsManager.Launch_ItemsPurchased_Room(defRoom);
		}
		else if (action == TYPE_SC)
		{
			InstanceManager.MetricsManager.BuyItem(currentTransaction.originalPremiumCurrency > 0,
				itemBought, MetricsManager.StoreId.currency);
			currentTransaction.Metrics_NotifySpentCurrency(MetricsManager.ESpentCurrency.sc_pack, itemBought);

			var selectedItemDef = DefinitionsManager.Instance.GetDefinitionFromCategory("items", itemBought);

			// Perform transaction (local)
			PerformBuyTransaction();

			InstanceManager.FastNotificationsManager.Launch_ItemsPurchased_SC(selectedItemDef);
        }
		else if (action == TYPE_SHIP_SKIN || action == TYPE_SHIP_PART)
		{
			// Skins and parts share one metrics bucket and are added to the inventory as tuning
			// items under their own definition sku.
			currentTransaction.Metrics_NotifySpentCurrency(MetricsManager.ESpentCurrency.ship_part, itemBought);

			// Perform transaction (local)
			PerformBuyTransaction();

			InstanceManager.MetricsManager.ShipPartObtained(itemBought, "purchase");
			InstanceManager.MyUserData.inventoryData.AddAmount(InventoryData.EItemType.TUNING, itemBought, 1, true);
		}

		// For packs the callback stays set here, and FinishBuy does not invoke it.
		if (action != TYPE_PACK && OnFinishBuyProcess != null)
		{
			OnFinishBuyProcess.Invoke(null);
			OnFinishBuyProcess = null;
		}
    }

	/// <summary>
	/// Returns the largest useAction among the credits definitions; for example, 100, 550 and 1200
	/// give 1200. The result is cached after the first computation. When there are no credits
	/// definitions it stays -1 and is recomputed on the next call.
	/// </summary>
	public int GetMaxPackAmount()
	{
		if (maxPackAmount == -1)
		{
			Dictionary<string, DefinitionNode> defs = DefinitionsManager.Instance.GetDefinitions("credits");
			if (defs != null)
			{
				foreach (DefinitionNode d in defs.Values)
				{
					maxPackAmount = Mathf.Max(maxPackAmount, d.GetAsInt("useAction", 0));
				}
			}
		}
		
		return maxPackAmount;
	}

	/// <summary>
	/// Purchase lock: set by BuyItem and by each DoBuy case, and cleared by PerformBuyTransaction,
	/// OnCancelBuy, a failed transaction and the store purchase paths.
	/// </summary>
	private bool isBuying = false;

	/// <summary>
	/// Applies currentTransaction and releases the purchase lock; requires a transaction already
	/// stored by OnBuyProcessTransaction.
	/// </summary>
	private void PerformBuyTransaction()
	{
		currentTransaction.Perform(true);
		isBuying = false;
	}

	/// <summary>
	/// Purchase item. Open confirmation popup and nothing else
	/// </summary>
	/// <param name="_itemSku">Item sku</param>
	/// <param name="doConfirmation"></param>
	/// <param name="forced"></param>
	public void BuyItem(string _itemSku, bool doConfirmation = true, bool forced = false)
	{
		// A purchase already in progress blocks new ones unless forced is set.
		if (isBuying && !forced)
		{
			return;
		}

		isBuying = true;

		needsConfirmation = false;
		// Cleared so that BuyShipTuning is the only path that sets it. DoBuy falls back to this
		// field only for skus without an items definition.
		itemType = null;

		// Lookup order is items, then ship_skins, then ship_parts. A sku found in none of them is
		// treated as currency and goes to BuyCurrency.
		DefinitionNode selectedItemDef = DefinitionsManager.Instance.GetDefinitionFromCategory("items", _itemSku); ;
		// Get Item Definition
		if (selectedItemDef == null)
		{
			selectedItemDef = DefinitionsManager.Instance.GetDefinitionFromCategory("ship_skins", _itemSku);
			if (selectedItemDef != null)
				BuyShipTuning(selectedItemDef, TYPE_SHIP_SKIN);
			else
			{
				selectedItemDef = DefinitionsManager.Instance.GetDefinitionFromCategory("ship_parts", _itemSku);
				if (selectedItemDef != null)
					BuyShipTuning(selectedItemDef, TYPE_SHIP_PART);
				else
					BuyCurrency(_itemSku);
			}
		}
		else
		{
			// The doConfirmation argument overwrites the definition's confirmation flag on the
			// next line, so the argument is the value that holds.
			needsConfirmation = selectedItemDef.GetAsBool("confirmation", false);
			needsConfirmation = doConfirmation;
			// This local shadows the itemType field, which stays null for items-category
			// purchases; DoBuy reads their type from the definition instead.
			string itemType = selectedItemDef.Get("type");
			string actionSku = selectedItemDef.Get("useAction");

			// Check what item has been bought
			switch (itemType)
			{
				case TYPE_SC:
					BuyCurrency(_itemSku);
					break;
				case TYPE_SHIP:
					BuyShip(_itemSku, actionSku, ShowNotificationPopup);
					break;
				case TYPE_ROOM:
					BuyRoom(_itemSku, actionSku);
					break;
				case TYPE_PACK:
					// This one pack sku never asks for confirmation.
					if (_itemSku == "it_309") //bundle_bronze
					{
						needsConfirmation = false;
					}
					BuyPack(_itemSku);
					break;
			}

			// Room and ship items remove the exclamation mark keyed by their useAction sku as soon
			// as the purchase starts, whatever its outcome.
			if (TYPE_ROOM.Equals(selectedItemDef.Get("type")) || TYPE_SHIP.Equals(selectedItemDef.Get("type")))
			{	//remove the exclamation mark
				exclamationMark.RemoveItem(selectedItemDef.Get("useAction"));
			}
		}
	}

	/// <summary>
	/// Tuning purchases always ask for confirmation. A soft price is used when present, else a
	/// premium price, else a free soft transaction. Prices become negative amounts; for example,
	/// priceSC 250 gives a -250 soft transaction.
	/// </summary>
	private void BuyShipTuning(DefinitionNode def, string type)
	{
		var sku = def.Get("sku");
		itemBought = sku;
		itemType = type;
        needsConfirmation = true;
        Transaction transaction;
		if (def.Has("priceSC"))
		{
			int rawPriceSC = def.GetAsInt("priceSC", 0);
			transaction = Transaction.GetSoftCurrencyTransaction(-rawPriceSC);
			// Affordable purchases go straight on. Otherwise the lack-of-resources controller
			// decides and reports back through OnBuyProcessTransaction with its own success flag.
			if (rawPriceSC <= InstanceManager.MyUserData.softCurrency)
				OnBuyProcessTransaction(transaction, true);
			else
				InstanceManager.LackOfResourcesController.ProcessTransaction(transaction, OnBuyProcessTransaction, MetricsManager.ESpentCurrency.ship_part, sku);
		}
		else if (def.Has("pricePC"))
		{
			int rawPricePC = def.GetAsInt("pricePC", 0);
			transaction = Transaction.GetPremiumCurrencyTransaction(-rawPricePC);
			if (rawPricePC <= InstanceManager.MyUserData.premiumCurrency)
				OnBuyProcessTransaction(transaction, true);
			else
				InstanceManager.LackOfResourcesController.ProcessTransaction(transaction, OnBuyProcessTransaction, MetricsManager.ESpentCurrency.ship_part, sku);
		}
		else
		{
			transaction = Transaction.GetSoftCurrencyTransaction(0);
			OnBuyProcessTransaction(transaction, true);
		}

	}

	/// <summary>
	/// Uses the same price choice as BuyShipTuning, but with the pack metrics type and with
	/// confirmation as set by BuyItem.
	/// </summary>
	private void BuyPack(string _itemSku)
	{
		itemBought = _itemSku;
		DefinitionNode selectedItemDef = DefinitionsManager.Instance.GetDefinitionFromCategory("items", _itemSku);


		if (selectedItemDef != null)
		{
			Transaction transaction;
			if (selectedItemDef.Has("priceSC"))
			{
				int rawPriceSC = selectedItemDef.GetAsInt("priceSC", 0);
				transaction = Transaction.GetSoftCurrencyTransaction(-rawPriceSC);
				if (rawPriceSC <= InstanceManager.MyUserData.softCurrency)
					OnBuyProcessTransaction(transaction, true);
				else
					InstanceManager.LackOfResourcesController.ProcessTransaction(transaction, OnBuyProcessTransaction, MetricsManager.ESpentCurrency.pack, _itemSku);
			}
			else if (selectedItemDef.Has("pricePC"))
			{
				int rawPricePC = selectedItemDef.GetAsInt("pricePC", 0);
				transaction = Transaction.GetPremiumCurrencyTransaction(-rawPricePC);
				if (rawPricePC <= InstanceManager.MyUserData.premiumCurrency)
					OnBuyProcessTransaction(transaction, true);
				else
					InstanceManager.LackOfResourcesController.ProcessTransaction(transaction, OnBuyProcessTransaction, MetricsManager.ESpentCurrency.pack, _itemSku);
			}
			else
			{
				transaction = Transaction.GetSoftCurrencyTransaction(0);
				OnBuyProcessTransaction(transaction, true);
			}
		}
		else
		{
			Debug.LogError("Item " + _itemSku + " not found.");
		}
	}

	/// <summary>
	/// Purchase a ship through the given item
	/// </summary>
	/// <param name="_itemSku">Item the player is buying</param>
	/// <param name="ship_sku">Ship sku (its reference object definition sku)</param>
	/// <param name="_showNotification">Show notification delegate</param>
	public void BuyShip(string _itemSku, string ship_sku, ShowNotificationDelegate _showNotification = null)
	{
		// The ship definition is read from the item's useAction, not from the ship_sku argument.
		string errorMessage = string.Empty;
		DefinitionNode selectedItemDef = DefinitionsManager.Instance.GetDefinitionFromCategory("items", _itemSku);
		DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory("ships", selectedItemDef.Get("useAction"));
		

		// Owning an available ship of the same type blocks the purchase with a warning.
		if (InstanceManager.MyUserData.GetAvailableShipByType(def.Get("type")) != null)
		{
			InstanceManager.PopupFactory.ShowNotificationPopup(Localization.Get("TID_POPUP_WARNING_SHIP_OWNED_NAME"), Localization.Get("TID_POPUP_WARNING_SHIP_OWNED_DESC"));
			return;
		}
		// Save item sku. We will use it to assign the item to the player after the purchase has been confirmed
		itemBought = _itemSku;
		// Save reference object sku. We will use it to know what reference object to give
		itemReferenceObject = ship_sku;

		ShowNotificationPopup = _showNotification;
		if (selectedItemDef != null)
		{
			// Ships are priced in soft currency only; a missing priceSC makes the price 0.
			int rawPrice = selectedItemDef.GetAsInt("priceSC", 0);
			Transaction t = Transaction.GetSoftCurrencyTransaction(-rawPrice);
			if (rawPrice <= InstanceManager.MyUserData.softCurrency)
			{
				UserData u = InstanceManager.MyUserData;
				// The hangar slot check applies only when the player can already afford the ship;
				// for example, 3 ships and 3 slots give the No Hangar SLOT message.
				if (u.availableShips.Count < u.hangarSlots)
				{
					OnBuyProcessTransaction(t, true);
				}
				else
				{
					errorMessage = "No Hangar SLOT";
				}
			}
			else
			{
				InstanceManager.LackOfResourcesController.ProcessTransaction(t, OnBuyProcessTransaction, MetricsManager.ESpentCurrency.ships, ship_sku);
			}
		}
		else
		{
			Debug.LogError("SKU " + _itemSku + " not found");
		}

		string errorTitle = Localization.Get("TID_SHOP_CATEGORY_SHIPS");
		if (!string.IsNullOrEmpty(errorMessage))
		{
			if (ShowNotificationPopup != null)
				ShowNotificationPopup(errorTitle, errorMessage);
			else
				InstanceManager.PopupFactory.ShowNotificationPopup(errorTitle, errorMessage);
		}
	}

	/// <summary>
	/// This is called when a local transaction at prices stage has been performed
	/// </summary>
	/// <param name="tr">Transaction object</param>
	/// <param name="success"></param>
	private void OnBuyProcessTransaction(Transaction tr, bool success)
    {
		// The Buy methods call this directly with success true; the lack-of-resources controller
		// calls it with its own result.
		if (success)
		{
            currentTransaction = tr;

            if (needsConfirmation)
            {
				string itemName;

				DefinitionNode def;
				// Tuning items are looked up in their own categories, since they have no items
				// definition.
				if (itemType == TYPE_SHIP_PART)
				{
					def = DefinitionsManager.Instance.GetDefinitionFromCategory("ship_parts", itemBought);
				}
				else if (itemType == TYPE_SHIP_SKIN)
				{
					def = DefinitionsManager.Instance.GetDefinitionFromCategory("ship_skins", itemBought);
				}
				else
				{
					def = DefinitionsManager.Instance.GetDefinitionFromCategory("items", itemBought);
				}
				// The name's single parameter is filled with an empty string before the name goes
				// into the confirmation body.
				itemName = Localization.ReplaceParameters(def.Get("tidName"), new string[] { string.Empty });
				string notifTitle = Localization.Get("TID_SHOP_CATEGORY_CURRENCIES");
				string notifMessage = Localization.ReplaceParameters("TID_UI_POPUP_INFO_BUY_ITEM_CONFIRMATION_BODY", new string[] { itemName });
				string yesBtn = Localization.Get("TID_BUTTON_CONFIRM");
				string noBtn = Localization.Get("TID_EDIT_SHIP_CANCEL");
				// Accepting runs DoBuy with currentTransaction; cancelling runs OnCancelBuy, which
				// releases the lock.
				InstanceManager.PopupFactory.ShowConfirmationPopupPayShort(notifTitle, notifMessage, yesBtn, noBtn, tr, DoBuy, OnCancelBuy);
            }
            else
                DoBuy();
        }
        else
        {
			// On failure the purchase ends: the finish callback fires once and new purchases are
			// allowed again.
			if (OnFinishBuyProcess != null)
			{
				OnFinishBuyProcess.Invoke(null);
				OnFinishBuyProcess = null;
			}
			isBuying = false;
		}
    }

	/// <summary>
	/// Performs the purchase after the user has accepted it
	/// </summary>
	private void DoBuy() 
	{
		// A shortfall at this point is only reported to the server as a debug action; the purchase
		// still proceeds.
		if (InstanceManager.MyUserData != null) 
		{
			if (currentTransaction != null) 
			{
				if (!currentTransaction.HasEnoughResources()) {
					Dictionary<string, string> dict = new Dictionary<string, string>();
					dict["rawTransaction"] = currentTransaction.GetOriginalRaw();
					dict["pc"] = ""+InstanceManager.MyUserData.premiumCurrency;
					dict["sc"] = ""+InstanceManager.MyUserData.softCurrency;
					InstanceManager.RequestNetwork.DebugAction("Shop_Not_Enough_Resources", dict);
				}
			}
		}

		Transaction transaction = currentTransaction;

		// Items definitions supply the type. Tuning skus have none, so the itemType field set by
		// BuyShipTuning is used instead.
		DefinitionNode _def = DefinitionsManager.Instance.GetDefinitionFromCategory("items", itemBought);

		string buyingItemType;
		if (_def != null)
			buyingItemType = _def.Get("type");
		else
			buyingItemType = itemType;

		// Each case marks the purchase busy and sends its request. FinishBuy then clears the lock
		// for every type except packs, whose lock clears on the purchase/roompack response.
		switch (buyingItemType)
		{
			case TYPE_SHIP:
				isBuying = true;
				InstanceManager.RequestNetwork.BuyShip(itemBought, itemReferenceObject, transaction);
				break;
			case TYPE_ROOM:
				isBuying = true;
				InstanceManager.RequestNetwork.BuyRoom(itemBought, itemReferenceObject, transaction);
				InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.BuyRoom, null, TutorialFunnel.EChapter.None);
				break;
			case TYPE_SC:
				isBuying = true;
				InstanceManager.RequestNetwork.BuySoftCurrency(itemBought, transaction);
				break;
			case TYPE_PACK:
				isBuying = true;
				// Cleared so ShowPackRewards cannot show the previous pack before roompack/open
				// delivers the new list.
				packRewardsList = null;
				// The pack is bought and opened in two requests sent back to back, and isTutorial
				// is sent with the open request.
				InstanceManager.RequestNetwork.BuyPack(itemBought, transaction);

				bool isTutorial = false;
				ShopUI shopUI = InstanceManager.PopupManager.GetShopOpened();
				if (shopUI != null)
					isTutorial = shopUI.IsPlayingTutorial();
				//pass the isTutorial value
				InstanceManager.RequestNetwork.OpenPack(itemBought, isTutorial);

				InstanceManager.FeatManager.NotifyPurchaseRoomPack();
				break;
			case TYPE_SHIP_SKIN:
			case TYPE_SHIP_PART:
				isBuying = true;
				InstanceManager.RequestNetwork.BuyTuningItem(itemBought, transaction);
				break;
		}

		FinishBuy(buyingItemType);
	}

    /// <summary>
    /// Ends a declined purchase: the finish callback fires once and isBuying is cleared without
    /// applying the transaction.
    /// </summary>
    void OnCancelBuy()
	{
		if (OnFinishBuyProcess != null)
		{
			OnFinishBuyProcess.Invoke(null);
			OnFinishBuyProcess = null;
		}
		isBuying = false;
	}

	/// <summary>
	/// Purchase room. Opens confirmation popup and nothing else
	/// </summary>
	/// <param name="_itemSku">Item that is being bought</param>
	/// <param name="room_sku">Reference object sku</param>
	private void BuyRoom(string _itemSku, string room_sku)
	{
		DefinitionNode selectedItemDef;
		string errorMessage = string.Empty;

		string errorTitle = Localization.Get("TID_SHOP_CATEGORY_ROOMS");
		int rawPrice = 0;

		// The price comes from the item definition's priceSC; this path has no premium price for
		// rooms.
		selectedItemDef = DefinitionsManager.Instance.GetDefinitionFromCategory("items", _itemSku);
		rawPrice = selectedItemDef.GetAsInt("priceSC", 0);

		// Save the current item sku and reference object sku
		// Will be used once the confirmation is back so we give the item
		itemBought = _itemSku;
		itemReferenceObject = room_sku;


		if (selectedItemDef != null)
		{
			Transaction rawLackResourceTransaction = Transaction.GetSoftCurrencyTransaction(-rawPrice);
			if (rawPrice <= InstanceManager.MyUserData.softCurrency)
				OnBuyProcessTransaction(rawLackResourceTransaction, true);
			else
			{
				// When the player cannot pay, the metrics type depends on the room's category, as
				// in FinishBuy.
				MetricsManager.ESpentCurrency spentType = "attack".Equals(DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", room_sku).Get("category")) ? MetricsManager.ESpentCurrency.attack_rooms : MetricsManager.ESpentCurrency.support_rooms;
				InstanceManager.LackOfResourcesController.ProcessTransaction(rawLackResourceTransaction, OnBuyProcessTransaction, spentType, room_sku);
			}
		}
		else
			errorMessage = "SKU " + room_sku + " not found";

		if (!string.IsNullOrEmpty(errorMessage))
		{
			if (ShowNotificationPopup != null)
				ShowNotificationPopup(errorTitle, errorMessage);
			else
				InstanceManager.PopupFactory.ShowNotificationPopup(errorTitle, errorMessage);
		}
	}

	/// <summary>
	/// Buy currency
	/// </summary>
	/// <param name="currencySku">Currency sku</param>
	private void BuyCurrency(string currencySku)
	{

		string errorMessage = string.Empty;

		// A sku without an items definition may be a credits entry sold through the store. A sku
		// with one is soft currency bought with premium currency.
		DefinitionNode validDef = DefinitionsManager.Instance.GetDefinitionFromCategory("items", currencySku);

		string notifTitle = Localization.Get("TID_SHOP_CATEGORY_CURRENCIES");


		itemBought = currencySku;

		if (validDef == null)
		{
			// This may be premium currency. For this, we need to actually check the Definitions for _soft_currency
			// and see if the sku matches one.

			Dictionary<string, DefinitionNode> defs = DefinitionsManager.Instance.GetDefinitions("credits");

			// Linear search over the credits definitions for a matching sku; foundIndex stays -1
			// when none match.
			int currentIndex = 0;
			int foundIndex = -1;
			foreach (DefinitionNode def in defs.Values)
			{
				Debug.Log("[IAB] Buying currency with sku " + currencySku + " - currently checking " + def.Get("sku"));
				if (def.Get("sku") == currencySku)
				{
					foundIndex = currentIndex;
					break;
				}

				currentIndex++;
			}
			if (foundIndex > -1)
			{
				// Buy the currency
				if (!InstanceManager.RequestNetwork.HasConnection())
				{
					// Without a connection a non-fatal critical error is raised and the purchase
					// stops.
					InstanceManager.FlowManager.NotifyCriticalError(false);
					return;
				}

				// The store purchase runs outside this class, so isBuying is released right away
				// and no Transaction is created.
				UISceneController.Instance.OpenWaitingPopup();
				InstanceManager.StoreManager.BuyPremiumCurrency(currencySku);
				isBuying = false;
				return;
			}

		}
		else
		{
			int rawPrice = validDef.GetAsInt("pricePC", 0);
			int rawCurrencyAmount = validDef.GetAsInt("useAction", 0);

			// One transaction both charges premium currency and grants soft currency; for example,
			// pricePC 10 and useAction 500 give -10 premium joined with +500 soft.
			Transaction transaction = Transaction.GetPremiumCurrencyTransaction(-rawPrice);
			transaction.JoinRaw(Transaction.GetSoftCurrencyRawTransaction(rawCurrencyAmount));

			if (rawPrice <= InstanceManager.MyUserData.premiumCurrency)
				OnBuyProcessTransaction(transaction, true);
			else
			{
				// No sku is passed for metrics here, unlike the other lack-of-resources calls.
				InstanceManager.LackOfResourcesController.ProcessTransaction(transaction, OnBuyProcessTransaction, MetricsManager.ESpentCurrency.other);
			}


		}

		// Notification for error (this will only happen outside of the confirmation part
		if (!string.IsNullOrEmpty(errorMessage))
		{
			if (ShowNotificationPopup != null)
				ShowNotificationPopup(notifTitle, errorMessage);
			else
				InstanceManager.PopupFactory.ShowNotificationPopup(notifTitle, errorMessage);
		}
	}

	/// <summary>
	/// Skips the isBuying check, sends the starter pack to the store purchase after a connection
	/// check, and then clears isBuying.
	/// </summary>
	public void BuyStarterPack(string starter_pack_sku)
	{
		if (!InstanceManager.RequestNetwork.HasConnection())
		{
			InstanceManager.FlowManager.NotifyCriticalError(false);
			return;
		}

		UISceneController.Instance.OpenWaitingPopup();
		InstanceManager.StoreManager.BuyStarterPack(starter_pack_sku);
		isBuying = false;
	}
}
