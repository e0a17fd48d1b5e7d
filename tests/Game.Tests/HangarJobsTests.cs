extern alias server;

using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs B1-B8: the city's hangar, its ships, rooms, looks and fleet, answered offline, but for the
/// fleet's loot (B8), which the stand-in server keeps.
/// </summary>
public class HangarJobsTests
{
	[Fact]
	public void B1TheHangarButtonMovesToTheHangarViewAndBackToTheCity()
	{
		GameRun.StartInQuietCity();
		CityUI city = Object.FindObjectOfType<CityUI>();
		NewHangarUI hangar = Object.FindObjectOfType<NewHangarUI>();

		EnterHangar();
		Assert.True(InstanceManager.FlowManager.IsInHangar);
		Assert.False(city.hangarButton.GetIsVisible());
		Assert.True(hangar.backToCityBtn.GetIsVisible());
		Assert.Equal(hangar.hangarShipPosition.position, hangar.shipBase.position);

		// Back (Escape) is the hangar's back button, as its tap is.
		Input.SetKeyDown(KeyCode.Escape);
		GameRun.Frames(2.5f);
		Assert.False(InstanceManager.FlowManager.IsInHangar);
		Assert.True(city.hangarButton.GetIsVisible() && city.hangarButton.IsEnabled);
		Assert.Equal(InstanceManager.FlowManager.IsButtonUnlocked(UIMonoBehaviour.EButtonSceneId.Tavern), city.tavernButton.IsEnabled);
		Assert.Equal(hangar.cityShipPosition.position, hangar.shipBase.position);
	}

	[Fact]
	public void B2TheShipShownWhenLeavingTheHangarBecomesTheSelectedShip()
	{
		GameRun.StartInQuietCity();
		UserData user = InstanceManager.MyUserData;
		List<string> sent = GameRun.RecordGameActions();
		NewHangarUI hangar = Object.FindObjectOfType<NewHangarUI>();

		EnterHangar();
		GameRun.Click(hangar.rightArrow);
		GameRun.Frames(1);
		Assert.Equal("ship_support_001", hangar.GetShipSelectedSku());
		Assert.Equal("ship_support_001", Object.FindObjectOfType<ShipView>().model.shipData.sku);

		LeaveHangar();
		Assert.Equal(2, user.currentShip.sid);
		Assert.Equal(2, user.currentShipSid);
		Assert.Contains("ship/select", sent);
	}

	[Fact]
	public void B3ADamagedShipIsStoppedBeforeSailingAndItsRepairIsSpedUpInTheHangar()
	{
		GameRun.StartInQuietCity();
		UserData user = InstanceManager.MyUserData;
		List<string> sent = GameRun.RecordGameActions();
		CityUI city = Object.FindObjectOfType<CityUI>();
		NewHangarUI hangar = Object.FindObjectOfType<NewHangarUI>();
		ShipData ship = user.currentShip;
		ship.SetHP(40);

		// Sailing from the map with 40 HP (at most askForRepair): closing the repair offer lets the
		// repair go on.
		UICamera.Notify(city.mapButton.gameObject, "OnClick", null);
		GameRun.Frames(1);
		WorldMapAndNavigationController map = Object.FindObjectOfType<WorldMapAndNavigationController>();
		UICamera.Notify(map.GetComponentsInChildren<UILabel>().First(l => l.gameObject.name == "node_oasis").gameObject, "OnClick", null);
		UICamera.Notify(map.sailBtn.gameObject, "OnClick", null);
		GameRun.Frames(0.5f);
		PopupRepairShip repair = Object.FindObjectOfType<PopupRepairShip>();
		GameRun.Click(repair.closeButton);

		// With 15 HP (at most minHP of the hull): repair, or go to the hangar.
		ship.SetHP(15);
		GameRun.Frames(0.5f);
		Assert.False(ship.repairingPaused);
		Assert.Equal(ShipData.EState.REPAIRING, ship.CurrentState);
		UICamera.Notify(map.sailBtn.gameObject, "OnClick", null);
		GameRun.Frames(0.5f);
		repair = Object.FindObjectOfType<PopupRepairShip>();
		Assert.Equal("43", repair.priceLabel.text);
		GameRun.Click(repair.cancelLabel.transform.parent.gameObject);
		GameRun.Frames(2.5f);
		Assert.True(InstanceManager.FlowManager.IsInHangar);

		// The speed-up pays the missing HP in SC (repairPrice for a whole hull, rounded up).
		ShipOptionButtons options = hangar.infoPanel.shipOptions;
		Assert.Equal("43", options.speedUpBtn.textLabel.text);
		GameRun.Click(options.speedUpBtn.gameObject);
		GameRun.Frames(0.5f);
		Assert.Equal(957, user.softCurrency);
		Assert.Equal(100, ship.currentHP);
		Assert.Equal(ShipData.EState.IDLE, ship.CurrentState);
		Assert.Contains("ship/repair", sent);
	}

	[Fact]
	public void B4UpgradeTimedCancelSpeedUpAndInstantFollowTheShipLevels()
	{
		GameRun.StartInQuietCity();
		UserData user = InstanceManager.MyUserData;
		List<string> sent = GameRun.RecordGameActions();
		NewHangarUI hangar = Object.FindObjectOfType<NewHangarUI>();
		ShipOptionButtons options = hangar.infoPanel.shipOptions;
		ShipUpgradePanel panel = hangar.upgradePanel;
		ShipData ship = user.currentShip;
		EnterHangar();

		// Timed: level 2 costs its gameCurrencyCost and takes its timeToUpgrade.
		OpenUpgradePanel(hangar);
		Assert.Equal("500", panel.startUpgradeBtn.textLabel.text);
		Assert.Equal(" +40", Object.FindObjectOfType<CompareShipPanel>().healthSection.transform.Find("next_value_label").GetComponent<UILabel>().text);
		GameRun.Click(panel.startUpgradeBtn.gameObject);
		GameRun.Frames(1);
		Assert.Equal(500, user.softCurrency);
		Assert.Equal(ShipData.EState.UPGRADING, ship.CurrentState);
		Assert.InRange(ship.GetTimeToChageState(), 1790, 1800);

		// Cancel: half the cost back (refundPercentage).
		GameRun.Click(options.cancelBtn);
		Confirm();
		Assert.Equal(750, user.softCurrency);
		Assert.Equal(ShipData.EState.IDLE, ship.CurrentState);
		Assert.Equal(1, ship.level);

		// Again, then speed up: the seconds left in PC (timeToPCRate 60).
		OpenUpgradePanel(hangar);
		GameRun.Click(panel.startUpgradeBtn.gameObject);
		GameRun.Frames(1);
		GameRun.Click(options.speedUpBtn.gameObject);
		GameRun.Frames(0.5f);
		Assert.Equal(250, user.softCurrency);
		Assert.Equal(20, user.premiumCurrency);
		Assert.Equal("ship_dps_002", ship.sku);
		Assert.Equal(140, ship.maxHP);

		// Instant to level 3: its cost and time in PC.
		OpenUpgradePanel(hangar);
		Assert.Equal("20", panel.instantUpgradeBtn.textLabel.text);
		GameRun.Click(panel.instantUpgradeBtn.gameObject);
		GameRun.Frames(0.5f);
		Assert.Equal(0, user.premiumCurrency);
		Assert.Equal(3, ship.level);
		Assert.Equal(ShipData.EState.IDLE, ship.CurrentState);
		Assert.Equal(new[] { "ship/upgrade/start", "ship/upgrade/cancel", "ship/upgrade/start", "ship/upgrade/speedup", "ship/upgrade/instant" },
			sent.Where(a => a.StartsWith("ship/upgrade/")));
	}

	[Fact]
	public void B5ARoomDraggedFromTheInventoryIntoAnEmptySlotIsSavedWithTheShip()
	{
		GameRun.StartInQuietCity();
		UserData user = InstanceManager.MyUserData;
		List<string> sent = GameRun.RecordGameActions();
		NewHangarUI hangar = Object.FindObjectOfType<NewHangarUI>();
		EditShipUI edit = hangar.editShipUI;
		ShipData ship = user.currentShip;
		EnterHangar();

		GameRun.Click(hangar.infoPanel.shipOptions.editBtn);
		GameRun.Frames(1.5f);
		Tab(edit.roomInventory.attackTab);
		RoomButton fromInventory = edit.roomInventory.GetRoomButtons().First(b => b.gameObject.activeInHierarchy && b.data.sku == "laser_001");
		RoomButton emptySlot = edit.currentLoadedRoomsRoot.GetComponentsInChildren<RoomButton>().First(b => b.data.IsEmpty() && b.data.category == RoomData.ERoomCategory.ATTACK);

		GameRun.Drag(fromInventory.gameObject, emptySlot.gameObject);
		Assert.Equal(new[] { "special_kamikaze_001", "laser_001", "laser_001", "shield_001" }, ship.rooms.Select(r => r.sku));
		Assert.Equal(0, user.inventoryData.GetAmount(InventoryData.EItemType.ROOM, "laser_001"));

		// The first time a laser is fitted it is presented.
		PopupItemPresentation presentation = Object.FindObjectOfType<PopupItemPresentation>();
		Assert.Equal("New room", presentation.titleLabel.text);
		UICamera.Notify(presentation.acceptButton, "OnClick", null);
		GameRun.Frames(0.5f);

		GameRun.Click(edit.acceptBtn);
		GameRun.Frames(1);
		Assert.Contains("ship/edit", sent);
		Assert.False(edit.anchor.activeSelf);
	}

	[Fact]
	public void B6UnboltAndUpgradeRoomsFromTheEditorShortcuts()
	{
		GameRun.StartInQuietCity();
		UserData user = InstanceManager.MyUserData;
		List<string> sent = GameRun.RecordGameActions();
		NewHangarUI hangar = Object.FindObjectOfType<NewHangarUI>();
		EditShipUI edit = hangar.editShipUI;
		ShipData ship = user.currentShip;
		EnterHangar();
		GameRun.Click(hangar.infoPanel.shipOptions.editBtn);
		GameRun.Frames(1.5f);

		// Unbolt the shield of the inventory: its unboltR1 (the last copy asks first).
		Tab(edit.roomInventory.defenseTab);
		RoomButton shield = edit.roomInventory.GetRoomButtons().First(b => b.gameObject.activeInHierarchy && b.data.sku == "shield_001");
		// (its info, a defense room's, turns the extras' line prefab off again)
		Shortcut(shield, "Info");
		Assert.False(Object.FindObjectOfType<PopInfoRoom>().extraIconsPrefab.activeSelf);
		ClosePopups();
		Shortcut(shield, "Recycle");
		Confirm();
		PopupMessage unbolted = (PopupMessage)InstanceManager.PopupManager.GetLastPopup();
		Assert.Equal("+2", unbolted.resourcesAnchorGO.GetComponentsInChildren<UILabel>()[0].text);
		GameRun.Click(unbolted.yesButton);
		GameRun.Frames(0.5f);
		Assert.Equal(2, user.R1);
		Assert.Equal(0, user.inventoryData.GetAmount(InventoryData.EItemType.ROOM, "shield_001"));

		// Upgrade the fitted laser: the next roomOrder of its name, paid with its upgradePrice*. (A
		// room's info offers no sell outside the shop: its sell button is the shop's buy button.)
		Tab(edit.roomInventory.attackTab);
		RoomButton fitted = edit.currentLoadedRoomsRoot.GetComponentsInChildren<RoomButton>().First(b => b.data.sku == "laser_001");
		Shortcut(fitted, "Upgrade");
		PopInfoRoom info = Object.FindObjectOfType<PopInfoRoom>();
		Assert.Equal("100", info.upgradeResourcesPriceAnchorGO[3].GetComponent<UILabel>().text);
		GameRun.Click(info.upgrade2ButtonGO);
		GameRun.Frames(0.5f);
		Assert.Equal(0, user.R1);
		Assert.Equal(900, user.softCurrency);
		Assert.Equal("laser_002", ship.rooms[1].sku);
		Assert.Equal(new[] { "room/unbolt", "room/upgrade" }, sent.Where(a => a.StartsWith("room/")));
	}

	[Fact]
	public void B7ASkinAndAPartBoughtInTheCustomizationAreKeptOnTheShip()
	{
		GameRun.StartInQuietCity();
		UserData user = InstanceManager.MyUserData;
		List<string> sent = GameRun.RecordGameActions();
		NewHangarUI hangar = Object.FindObjectOfType<NewHangarUI>();
		CustomizationUI customization = hangar.customizationUI;
		ShipData ship = user.currentShip;
		EnterHangar();

		// Tuning opens from level 2: an instant upgrade first.
		OpenUpgradePanel(hangar);
		GameRun.Click(hangar.upgradePanel.instantUpgradeBtn.gameObject);
		GameRun.Frames(0.5f);
		GameRun.Click(hangar.upgradePanel.backBtn.gameObject);
		GameRun.Frames(1);
		Assert.Equal(2, ship.level);

		// It opens on the parts: the Engine tab selects the fitted engine, and another is bought.
		GameRun.Click(hangar.infoPanel.shipOptions.tunningBtn);
		GameRun.Frames(1.5f);
		Tab(customization.piecesPage.tabButtons[1]);
		CustomizationItemBox fitted = customization.scrollView.selectedBox.GetComponent<CustomizationItemBox>();
		Assert.Equal("part_raven_engine_001", fitted.GetSku());
		Assert.NotNull(fitted.itemIcon.mainTexture);
		BuyItem(customization, "part_raven_engine_002", "100");
		Assert.Equal(900, user.softCurrency);

		GameRun.Click(customization.buttonSkins.gameObject);
		GameRun.Frames(1);
		BuyItem(customization, "skin_raven_001", "150");
		Assert.Equal(750, user.softCurrency);
		Assert.Equal(1, user.inventoryData.GetAmount(InventoryData.EItemType.TUNING, "skin_raven_001"));

		GameRun.Click(customization.buttonOk.gameObject);
		GameRun.Frames(1);
		Assert.Equal("skin_raven_001", ship.GetSkin());
		Assert.Equal("part_raven_engine_002", ship.GetPartSku(1));
		Assert.Equal(new[] { "purchase/tuning", "purchase/tuning", "ship/tuning" }, sent.Where(a => a.Contains("tuning")));
	}

	[Fact]
	public void B8AShipSentExploringCanBeCalledBackOrBringsItsRewardWhenDone()
	{
		GameRun.WithServer(delegate(server::GameServer gameServer)
		{
			GameRun.StartInQuietCity();
			UserData user = InstanceManager.MyUserData;
			NewHangarUI hangar = Object.FindObjectOfType<NewHangarUI>();
			FleetManager fleet = InstanceManager.FleetManager;
			EnterHangar();

			// Send the current ship: the reward tier of its power (fleet_reward_001).
			FleetExploreWidget slot = OpenFleet(hangar);
			Assert.Equal("100", slot.Ready_RewardSCLabel.text);
			UICamera.Notify(slot.buttonAccept.gameObject, "OnClick", null);
			GameRun.Frames(1);
			Assert.True(fleet.IsShipExploring("ship_dps_001"));
			Assert.True(hangar.FleetManagementCancelButtonGO.activeSelf);

			// Call it back from the hangar.
			GameRun.Click(hangar.FleetManagementCancelButtonGO);
			GameRun.Frames(0.5f);
			UICamera.Notify(Object.FindObjectOfType<FleetCancelConfirmationPopup>().yesButton, "OnClick", null);
			GameRun.Frames(1);
			Assert.False(fleet.IsShipExploring("ship_dps_001"));
			Assert.Equal(FleetManager.EExplorationState.READY, fleet.GetExplorationState(0));

			// Send it again; an hour later (the tier's duration) the loot is collected.
			slot = OpenFleet(hangar);
			UICamera.Notify(slot.buttonAccept.gameObject, "OnClick", null);
			GameRun.Frames(1);
			fleet.GetExplorationData(0).endTime = InstanceManager.RequestNetwork.GetServerTime();
			GameRun.Frames(0.5f);
			Assert.Equal(FleetManager.EExplorationState.COMPLETED, fleet.GetExplorationState(0));
			slot = OpenFleet(hangar);
			UICamera.Notify(slot.buttonCollect.gameObject, "OnClick", null);
			GameRun.Frames(2);
			Assert.Equal(1100, user.softCurrency);
			Assert.Equal(1, user.R1);
			Assert.Equal(FleetManager.EExplorationState.READY, fleet.GetExplorationState(0));

			// The loot reached the server: the next start keeps it.
			GameRun.StartInCity(_sameDevice: true);
			Assert.Equal(1100, InstanceManager.MyUserData.softCurrency);
			Assert.Equal(1, InstanceManager.MyUserData.R1);
		});
	}

	// ---- helpers ----

	private static void EnterHangar()
	{
		CityUI city = Object.FindObjectOfType<CityUI>();
		Assert.True(UICamera.Notify(city.hangarButton.gameObject, "OnClick", null));
		GameRun.Frames(2.5f);
	}

	/// <summary>The hangar's back button: it leads the user to the city.</summary>
	private static void LeaveHangar()
	{
		Assert.True(GameRun.Click(Object.FindObjectOfType<NewHangarUI>().backToCityBtn.gameObject));
		GameRun.Frames(2.5f);
	}

	private static void OpenUpgradePanel(NewHangarUI hangar)
	{
		GameRun.Click(hangar.infoPanel.shipOptions.upgradeBtn);
		GameRun.Frames(1);
		Assert.True(hangar.upgradePanel.gameObject.activeInHierarchy);
	}

	/// <summary>Presses yes on the open confirmation.</summary>
	private static void Confirm()
	{
		GameRun.Frames(0.5f);
		PopupMessage popup = (PopupMessage)InstanceManager.PopupManager.GetLastPopup();
		GameRun.Click(popup.yesButton);
		GameRun.Frames(0.5f);
	}

	/// <summary>Taps a tab of the room inventory.</summary>
	private static void Tab(UIToggle tab)
	{
		Assert.True(UICamera.Notify(tab.gameObject, "OnClick", null));
		GameRun.Frames(0.5f);
	}

	/// <summary>Taps a room button of the editor, then the shortcut of that name.</summary>
	private static void Shortcut(RoomButton room, string name)
	{
		UICamera.Notify(room.gameObject, "OnClick", null);
		GameRun.Frames(0.5f);
		Transform anchor = room.shortcutDownAnchorGO.activeSelf ? room.shortcutDownAnchorGO.transform : room.shortcutUpAnchorGO.transform;
		GameRun.Click(anchor.Find(name).gameObject);
		GameRun.Frames(0.5f);
	}

	/// <summary>Closes the popups left open (their close buttons).</summary>
	private static void ClosePopups()
	{
		while(InstanceManager.PopupManager.GetPopupsCount() > 0)
		{
			InstanceManager.PopupManager.GetLastPopup().Close();
			GameRun.Frames(0.5f);
		}
	}

	/// <summary>Opens the fleet popup from the hangar's fleet button; gives its first exploration slot.</summary>
	private static FleetExploreWidget OpenFleet(NewHangarUI hangar)
	{
		ClosePopups();
		GameRun.Click(hangar.FleetManagementButtonGO);
		GameRun.Frames(1);
		return Object.FindObjectOfType<FleetUI>().GetComponentsInChildren<FleetExploreWidget>()[0];
	}

	/// <summary>Picks an item of the customization list (it shows its price) and buys it.</summary>
	private static void BuyItem(CustomizationUI _customization, string _sku, string _price)
	{
		CustomizationItemBox box = _customization.GetComponentsInChildren<CustomizationItemBox>().First(b => b.GetSku() == _sku);
		Assert.Equal(_price, box.priceValue.text);
		UICamera.Notify(box.gameObject, "OnClick", null);
		GameRun.Frames(0.5f);
		GameRun.Click(_customization.buttonBuy.gameObject);
		ConfirmPay();
	}

	/// <summary>Presses the pay button of the open purchase confirmation.</summary>
	private static void ConfirmPay()
	{
		GameRun.Frames(0.5f);
		PopupMessage popup = (PopupMessage)InstanceManager.PopupManager.GetLastPopup();
		GameRun.Click(popup.pcButton);
		GameRun.Frames(0.5f);
	}
}
