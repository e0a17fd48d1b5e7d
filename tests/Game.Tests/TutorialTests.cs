using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Job E4: the hangar, shop and battle tutorials, each started where the game starts it, stepped
/// through by the player and saved as played, with the tutorial funnel following.
/// </summary>
public class TutorialTests
{
	[Fact]
	public void E4TheEditShipTutorialLeadsToTheHangarTeachesToFitARoomAndIsSavedOnLeaving()
	{
		GameRun.StartInCity();
		FlowManager flow = InstanceManager.FlowManager;
		UserData user = InstanceManager.MyUserData;
		TutorialFunnel funnel = InstanceManager.MetricsManager.tutorialFunnel;
		CityUI city = Object.FindObjectOfType<CityUI>();
		NewHangarUI hangar = Object.FindObjectOfType<NewHangarUI>();
		ShipOptionButtons options = hangar.infoPanel.shipOptions;

		// A player not taught to edit the ship: the city's flow offers it after the briefing and
		// points at the hangar.
		user.FlagsData.SetFlagAsBool("tutorial", "tutorial_EditShip", false);
		PlayUntilTutorial(FlowManager.ETutorialType.EditShip);
		Assert.True(UISceneController.Instance.TutorialArrowIsActive);
		Assert.True(UICamera.Notify(city.hangarButton.gameObject, "OnClick", null));
		GameRun.Frames(2.5f);

		// In the hangar only the edit button works.
		Assert.True(options.editBtn.GetComponent<VALLARAButton>().isEnabled);
		Assert.False(options.upgradeBtn.GetComponent<VALLARAButton>().isEnabled);
		funnel.WaittingForStep = 12;
		Assert.Equal("02.04_click_edit", funnel.GetWaittingForStep());
		GameRun.Click(options.editBtn);
		GameRun.Frames(1.5f);
		Assert.Equal("02.05_drag_room", funnel.GetWaittingForStep());

		// The first attack room of the inventory is taught, to the empty attack slot.
		EditShipUI edit = hangar.editShipUI;
		RoomButton taught = edit.roomInventory.GetRoomButtons().Single(b => b.gameObject.activeInHierarchy && b.currentViewMode == RoomButton.EButtonViewMode.EDIT_NORMAL);
		Assert.Equal("laser_001", taught.data.sku);
		RoomButton emptySlot = edit.currentLoadedRoomsRoot.GetComponentsInChildren<RoomButton>().Single(b => b.currentViewMode == RoomButton.EButtonViewMode.EDIT_NORMAL);
		GameRun.Drag(taught.gameObject, emptySlot.gameObject);
		Assert.Equal("laser_001", user.currentShip.rooms[2].sku);
		Assert.Equal("02.06_install_room", funnel.GetWaittingForStep());
		PopupItemPresentation presentation = Object.FindObjectOfType<PopupItemPresentation>();
		UICamera.Notify(presentation.acceptButton, "OnClick", null);
		GameRun.Frames(0.5f);

		// Then accepting, which keeps it as played; once the ship is back the back button is
		// taught, and it ends the tutorial.
		Assert.True(UISceneController.Instance.TutorialArrowIsActive);
		GameRun.Click(edit.acceptBtn);
		GameRun.Frames(0.5f);
		Assert.False(UISceneController.Instance.TutorialArrowIsActive);
		Assert.Equal("02.07_city", funnel.GetWaittingForStep());
		Assert.True(flow.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.EditShip));
		Assert.True(GameRun.Until(() => UISceneController.Instance.TutorialArrowIsActive, 5));
		Assert.Equal(FlowManager.ETutorialType.EditShip, flow.CurrentTutorialType);
		Assert.True(GameRun.Click(hangar.backToCityBtn.gameObject));
		GameRun.Frames(2.5f);
		Assert.Equal(FlowManager.ETutorialType.None, flow.CurrentTutorialType);
		Assert.Equal("true", user.FlagsData.GetFlagAsString("tutorial", "tutorial_EditShip"));
		Assert.Equal("02.08_click_speech_map", funnel.GetWaittingForStep());
	}

	[Fact]
	public void E4TheShopTutorialPointsAtTheShopOpensItsRoomAndEndsWhenTheRoomIsBought()
	{
		GameRun.StartInCity();
		FlowManager flow = InstanceManager.FlowManager;
		UserData user = InstanceManager.MyUserData;
		TutorialFunnel funnel = InstanceManager.MetricsManager.tutorialFunnel;
		TopUI top = Object.FindObjectOfType<TopUI>();
		VALLARAButton shopButton = top.shopBtn.GetComponentInChildren<VALLARAButton>();

		// A player not taught the shop: it stays locked until the flow plays its tutorial, which
		// points at the shop button after a second.
		user.FlagsData.SetFlagAsBool("tutorial", "tutorial_TeachShop", false);
		Assert.False(flow.IsShopUnlocked());
		PlayUntilTutorial(FlowManager.ETutorialType.TeachShop);
		Assert.False(shopButton.isEnabled);
		Assert.True(GameRun.Until(() => UISceneController.Instance.TutorialArrowIsActive, 2));
		Assert.True(shopButton.isEnabled);

		// The shop opens on the attack rooms and, after the focus, points at the tutorial's room.
		funnel.WaittingForStep = 69;
		Assert.Equal("10.05_open_shop", funnel.GetWaittingForStep());
		UICamera.Notify(top.shopBtn, "OnClick", null);
		GameRun.Frames(0.5f);
		ShopUI shop = InstanceManager.PopupManager.GetShopOpened();
		Assert.True(shop.IsPlayingTutorial());
		Assert.Equal("10.06_click_info", funnel.GetWaittingForStep());
		Assert.True(GameRun.Until(() => UISceneController.Instance.TutorialArrowIsActive, 3));
		// (lifted over the tutorial's curtain)
		RoomShopButton laser = Object.FindObjectsOfType<RoomShopButton>().Single();
		Assert.Equal("it_laser_001", laser.Definition.Get("sku"));

		// Its info popup teaches to buy it: the tutorial is kept as played and the shop closes.
		UICamera.Notify(laser.gameObject, "OnClick", null);
		GameRun.Frames(1);
		Assert.Equal("10.07_buy_room", funnel.GetWaittingForStep());
		PopInfoRoom info = Object.FindObjectOfType<PopInfoRoom>();
		UICamera.Notify(info.sellButton.gameObject, "OnClick", null);
		Assert.True(flow.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.TeachShop));
		Assert.True(GameRun.Until(() => InstanceManager.PopupManager.GetShopOpened() == null, 5));
		Assert.Equal(FlowManager.ETutorialType.None, flow.CurrentTutorialType);
		Assert.Equal("true", user.FlagsData.GetFlagAsString("tutorial", "tutorial_TeachShop"));
		Assert.True(flow.IsShopUnlocked());

		// The purchase confirmed, the funnel moves on.
		PopupMessage confirmation = (PopupMessage)InstanceManager.PopupManager.GetLastPopup();
		GameRun.Click(confirmation.pcButton);
		GameRun.Frames(0.5f);
		Assert.Equal(2, user.inventoryData.GetAmount(InventoryData.EItemType.ROOM, "laser_001"));
		Assert.Equal("10.08_city", funnel.GetWaittingForStep());
	}

	[Fact]
	public void E4TheFirstMissionDoneTheHangarTeachesToUpgradeAndSpeedUpThenTheFleet()
	{
		GameRun.StartInCity();
		FlowManager flow = InstanceManager.FlowManager;
		UserData user = InstanceManager.MyUserData;

		// A player past the first mission, not taught to upgrade nor the fleet: the city's flow
		// takes the ship to the hangar, where only the upgrade button works.
		user.FlagsData.SetFlagAsBool("tutorial", "tutorial_UpgradeShip", false);
		user.FlagsData.SetFlagAsBool("tutorial", "tutorial_TeachFleet", false);
		user.missionData.LoadData(SimpleJSON.JSON.Parse("{\"lastMainMissionCompleted\":\"mm_001\"}"));
		PlayUntilTutorial(FlowManager.ETutorialType.UpgradeShip);
		NewHangarUI hangar = Object.FindObjectOfType<NewHangarUI>();
		ShipOptionButtons options = hangar.infoPanel.shipOptions;
		Assert.True(GameRun.Until(() => options.upgradeBtn.GetComponent<VALLARAButton>().isEnabled, 5));
		Assert.False(options.editBtn.GetComponent<VALLARAButton>().isEnabled);

		// Starting the upgrade keeps it as played; the crew then teaches to finish it with PC.
		GameRun.Click(options.upgradeBtn);
		GameRun.Frames(0.5f);
		GameRun.Click(hangar.upgradePanel.startUpgradeBtn.gameObject);
		Assert.True(GameRun.Until(() => flow.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.UpgradeShip), 2));
		PlayUntil(() => options.speedUpBtn.GetComponent<VALLARAButton>().isEnabled);
		GameRun.Click(options.speedUpBtn.gameObject);
		Assert.Equal(2, user.currentShip.level);

		// Then, with nothing else to teach, the hangar presents the fleet and points at it.
		PlayUntilTutorial(FlowManager.ETutorialType.TeachFleet);
		PlayUntil(() => UISceneController.Instance.TutorialArrowIsActive);
		GameRun.Click(hangar.FleetManagementButtonGO);
		PlayUntil(() => flow.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.TeachFleet));
		Assert.Equal(FlowManager.ETutorialType.None, flow.CurrentTutorialType);
	}

	[Fact]
	public void E4ANewPlayerIsTaughtTheMapThenTheFirstMissionsBattleTeachesEnergyAndShootSavedWhenItEnds()
	{
		FlowManager flow;
		UserData user;
		TutorialFunnel funnel;
		long me;
		// The analytics stand-ins log the funnel's events.
		using LogCapture log = new LogCapture();
		// A critical hit can sink the enemy before the lesson's target is down (the shots fall at random):
		// the funnel then waits at that step for good, and another new player plays the start again.
		for(int attempt = 1; ; attempt++)
		{
			GameRun.StartInCity(true);
			flow = InstanceManager.FlowManager;
			user = InstanceManager.MyUserData;
			funnel = InstanceManager.MetricsManager.tutorialFunnel;
			me = InstanceManager.RequestNetwork.i_uid;

			// A new player: the first mission's briefing, then, the mission taken, the map tutorial,
			// which ends on setting sail.
			PlayUntilTutorial(FlowManager.ETutorialType.TeachMap);
			Assert.False(flow.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.BattleEnergyAndShoot));
			PlayUntil(() => UISceneController.Instance.TutorialArrowIsActive);
			Sail("node_oasis");
			Assert.True(flow.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.TeachMap));

			// The first leg explores and lands in the oasis' tavern (the funnel has its start and the
			// first event presented); the second leg is the mission's battle, where the battle tutorial
			// of that step (tutorials.xml) starts.
			PlayUntil(() => Object.FindObjectOfType<TavernUI>() != null);
			GameRun.Frames(1);
			Assert.Equal("01.03_waited_for_energy", funnel.GetWaittingForStep());
			Sail("node_scavengers");
			PlayUntilTutorial(FlowManager.ETutorialType.BattleEnergyAndShoot);
			PvPFightManager fight = Object.FindObjectOfType<PvPFightManager>();
			Assert.Equal(UserData.EFlowSite.MAP, user.GetFlowSite());

			// The crew explains the energy, then teaches to pick a weapon and a target.
			WaitForFeedback("Our rooms run on energy, captain. Watch the bar fill up.");
			WaitForFeedback("We have energy. Pick a weapon room.");
			Assert.Equal("01.04_select_room", funnel.GetWaittingForStep());
			RoomButton laser = Object.FindObjectsOfType<RoomButton>().Single(b => b.transform.parent.name == "Pos_0");
			UICamera.Notify(laser.gameObject, "OnClick", null);
			WaitForFeedback("Now pick a room of the enemy to aim at.");
			Assert.Equal("01.05_select_target_1", funnel.GetWaittingForStep());
			ContextHUD target = Object.FindObjectsOfType<ContextHUD>().Single(m => m.room != null && m.room.model.owner != me && m.room.model.roomData.sku == "laser_001");
			UICamera.Notify(target.gameObject, "OnClick", null);
			WaitForFeedback("Target locked! The room fires whenever it has energy.");
			Assert.Equal("01.06_kill_target_1", funnel.GetWaittingForStep());
			Assert.Equal(FlowManager.ETutorialType.BattleEnergyAndShoot, flow.CurrentTutorialType);

			// Each room taken down, the crew asks for another target, until the fight is won; the
			// tutorial ends with it, saved as played.
			Assert.True(GameRun.Until(delegate()
			{
				if(FeedbackIs("Pick another room of the enemy."))
				{
					UICamera.Notify(Object.FindObjectsOfType<ContextHUD>().First(m => m.room != null && m.room.model.owner != me && m.room.model.currentHP > 0).gameObject, "OnClick", null);
				}
				return fight.state == PvPFightManager.EFightState.END;
			}, 120));
			WaitForFeedback("Well fought, captain!");
			Assert.Equal(FlowManager.ETutorialType.None, flow.CurrentTutorialType);
			Assert.Equal("true", user.FlagsData.GetFlagAsString("tutorial", "tutorial_BattleEnergyAndShoot"));
			if(funnel.GetWaittingForStep() == "01.09_click_plunder" || attempt == 3)
			{
				break;
			}
		}
		Assert.Equal("01.09_click_plunder", funnel.GetWaittingForStep());
		// The funnel's event of the won battle gives the ship's HP as a fraction of its most.
		string won = log.Text.Split('\n').Last(l => l.Contains("LogEvent SAND_TUTO") && l.Contains("Tuto_Step=01.08_win_battle1"));
		Assert.Contains(" Hp_Percentage=" + (float)user.currentShip.currentHP / user.currentShip.GetMaxHP() + " ", won + " ");

		// The funnel follows the player on: the plunder taken, the game loads the city the mission
		// ends in (02.01_loading), whose flow teaches the shop, then the edit in the hangar
		// (02.02_hangar), a damaged ship repaired first, then the upgrade, whose crew's speech is answered.
		PopupPlunder plunder = null;
		Assert.True(GameRun.Until(() => (plunder = Object.FindObjectOfType<PopupPlunder>()) != null, 10));
		GameRun.Click(plunder.GetComponentsInChildren<PlunderBox>()[0].gameObject);
		Assert.Equal("02.01_loading", funnel.GetWaittingForStep());
		Assert.True(GameRun.Until(delegate()
		{
			GameRun.Click(plunder.gameObject);
			return Object.FindObjectOfType<CityUI>() != null;
		}, 10));
		Assert.Equal("02.02_hangar", funnel.GetWaittingForStep());
		PlayUntilTutorial(FlowManager.ETutorialType.TeachShop);
		PlayUntil(() => UISceneController.Instance.TutorialArrowIsActive);
		BuyTheShopTutorialsRoom();

		PlayUntilTutorial(FlowManager.ETutorialType.EditShip);
		PlayUntil(() => UISceneController.Instance.TutorialArrowIsActive);
		GameRun.Click(Object.FindObjectOfType<CityUI>().hangarButton.gameObject);
		NewHangarUI hangar = Object.FindObjectOfType<NewHangarUI>();
		ShipOptionButtons options = hangar.infoPanel.shipOptions;
		PlayUntil(() => options.speedUpBtn.GetComponent<VALLARAButton>().isEnabled || options.editBtn.GetComponent<VALLARAButton>().isEnabled);
		Assert.Equal("02.03_click_speech_edit", funnel.GetWaittingForStep());
		GameRun.Click(options.speedUpBtn.gameObject);
		PlayUntil(() => options.editBtn.GetComponent<VALLARAButton>().isEnabled);
		GameRun.Click(options.editBtn);
		GameRun.Frames(1.5f);
		EditShipUI edit = hangar.editShipUI;
		GameRun.Drag(edit.roomInventory.GetRoomButtons().Single(b => b.gameObject.activeInHierarchy && b.currentViewMode == RoomButton.EButtonViewMode.EDIT_NORMAL).gameObject,
			edit.currentLoadedRoomsRoot.GetComponentsInChildren<RoomButton>().Single(b => b.currentViewMode == RoomButton.EButtonViewMode.EDIT_NORMAL).gameObject);
		GameRun.Click(Object.FindObjectOfType<PopupItemPresentation>().acceptButton);
		GameRun.Frames(0.5f);
		GameRun.Click(edit.acceptBtn);
		PlayUntil(() => UISceneController.Instance.TutorialArrowIsActive);
		GameRun.Click(hangar.backToCityBtn.gameObject);

		PlayUntilTutorial(FlowManager.ETutorialType.UpgradeShip);
		PlayUntil(() => options.upgradeBtn.GetComponent<VALLARAButton>().isEnabled);
		GameRun.Click(options.upgradeBtn);
		GameRun.Frames(0.5f);
		GameRun.Click(hangar.upgradePanel.startUpgradeBtn.gameObject);
		PlayUntil(() => options.speedUpBtn.GetComponent<VALLARAButton>().isEnabled);
		GameRun.Click(options.speedUpBtn.gameObject);
		Assert.Equal("02.04_click_edit", funnel.GetWaittingForStep());

		// Then the policy, the fleet, and the second mission's first leg, a battle: the funnel
		// still waits for the edit button's click, which the hangar notifies (E4's edit tutorial).
		PopupPolicy policy = null;
		PlayUntil(() => (policy = Object.FindObjectOfType<PopupPolicy>()) != null);
		GameRun.Click(policy.transform.Find("Accept").gameObject);
		PlayUntil(() => UISceneController.Instance.TutorialArrowIsActive);
		GameRun.Click(hangar.FleetManagementButtonGO);
		PlayUntil(() => flow.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.TeachFleet));
		GameRun.Click(hangar.backToCityBtn.gameObject);
		GameRun.Frames(2.5f);
		PlayUntil(() => !UISceneController.Instance.IsASpeechMissionBeingPlayed() && !UISceneController.Instance.IsThereFlowTasksPending());
		Sail("node_oasis");
		PlayUntilTutorial(FlowManager.ETutorialType.BattleSpecialRoom);
		Assert.Equal("mm_002", user.missionData.GetMainMission().Sku);
		Assert.Equal("02.04_click_edit", funnel.GetWaittingForStep());
	}

	[Fact]
	public void E4TheBattleAfterTheFirstTutorialTeachesTheSpecialRoomSavedWhenTheFightEnds()
	{
		GameRun.StartInCity();
		FlowManager flow = InstanceManager.FlowManager;
		long me = InstanceManager.RequestNetwork.i_uid;

		// A player taught to fight but not the special room: the next battle, the first mission's
		// boss, teaches it.
		InstanceManager.MyUserData.FlagsData.SetFlagAsBool("tutorial", "tutorial_BattleSpecialRoom", false);
		PlayUntil(() => !UISceneController.Instance.IsASpeechMissionBeingPlayed() && !UISceneController.Instance.IsThereFlowTasksPending());
		Sail("node_oasis");
		PlayUntil(() => Object.FindObjectOfType<TavernUI>() != null);
		GameRun.Frames(1);
		Sail("node_scavengers");
		PlayUntilTutorial(FlowManager.ETutorialType.BattleSpecialRoom);
		PvPFightManager fight = Object.FindObjectOfType<PvPFightManager>();

		// The special room stays off while the crew points at the laser and the player aims it at
		// the enemy's rooms; the energy it spends loads the special room, which the crew presents,
		// and using it is praised.
		Assert.True(GameRun.Until(() => UISceneController.Instance.TutorialArrowIsActive, 10));
		UICamera.Notify(Object.FindObjectsOfType<RoomButton>().Single(b => b.transform.parent.name == "Pos_0").gameObject, "OnClick", null);
		GameRun.Frames(0.5f);
		ContextHUD target = null;
		Assert.True(GameRun.Until(delegate()
		{
			if(target == null || target.room.model.currentHP <= 0)
			{
				target = Object.FindObjectsOfType<ContextHUD>().First(m => m.room != null && m.room.model.owner != me && m.room.model.currentHP > 0);
				UICamera.Notify(target.gameObject, "OnClick", null);
			}
			return FeedbackIs("The special room is loaded, captain. Use it!");
		}, 30));
		UICamera.Notify(Object.FindObjectOfType<RoomButtonSpecial>().gameObject, "OnClick", null);
		WaitForFeedback("Boom! That is the power of the special room.");

		// It is kept as played when the fight ends.
		Assert.True(GameRun.Until(() => fight.state == PvPFightManager.EFightState.END, 150));
		Assert.Equal(FlowManager.ETutorialType.None, flow.CurrentTutorialType);
		Assert.Equal("true", InstanceManager.MyUserData.FlagsData.GetFlagAsString("tutorial", "tutorial_BattleSpecialRoom"));
	}

	// ---- helpers ----

	/// <summary>Plays the speeches, first options, until the flow starts the tutorial.</summary>
	internal static void PlayUntilTutorial(FlowManager.ETutorialType _type)
	{
		PlayUntil(() => InstanceManager.FlowManager.CurrentTutorialType == _type);
	}

	internal static void PlayUntil(System.Func<bool> _done)
	{
		Assert.True(GameRun.Until(delegate()
		{
			if(_done())
			{
				return true;
			}
			GameRun.TapSpeech(false);
			GameRun.Frames(0.5f);
			return false;
		}, 30));
	}

	/// <summary>
	/// The shop tutorial from its arrow on the shop button: the shop, the room it points at, bought
	/// with PC.
	/// </summary>
	internal static void BuyTheShopTutorialsRoom()
	{
		GameRun.Click(Object.FindObjectOfType<TopUI>().shopBtn);
		Assert.True(GameRun.Until(() => UISceneController.Instance.TutorialArrowIsActive && Object.FindObjectOfType<RoomShopButton>() != null, 5));
		GameRun.Click(Object.FindObjectOfType<RoomShopButton>().gameObject);
		GameRun.Frames(1);
		GameRun.Click(Object.FindObjectOfType<PopInfoRoom>().sellButton.gameObject);
		Assert.True(GameRun.Until(() => InstanceManager.PopupManager.GetShopOpened() == null, 5));
		GameRun.Click(((PopupMessage)InstanceManager.PopupManager.GetLastPopup()).pcButton);
	}

	/// <summary>Opens the map from the city or the tavern and sets sail for the node.</summary>
	internal static void Sail(string _nodeSku)
	{
		CityUI city = Object.FindObjectOfType<CityUI>();
		UICamera.Notify(city != null ? city.mapButton.gameObject : Object.FindObjectOfType<TavernUI>().runningLogBtn.gameObject, "OnClick", null);
		GameRun.Frames(0.5f);
		WorldMapAndNavigationController map = Object.FindObjectOfType<WorldMapAndNavigationController>();
		Assert.True(UICamera.Notify(map.nodesRoot.Find(_nodeSku).gameObject, "OnClick", null));
		Assert.True(UICamera.Notify(map.sailBtn.gameObject, "OnClick", null));
	}

	/// <summary>Waits until the crew's battle feedback shows the line.</summary>
	internal static void WaitForFeedback(string _text)
	{
		Assert.True(GameRun.Until(() => FeedbackIs(_text), 20), "No feedback: " + _text);
	}

	internal static bool FeedbackIs(string _text)
	{
		SpeechView view = UISceneController.Instance.speechPlayerBattleFeedback.GetComponentInChildren<SpeechView>();
		return view != null && view.textLabel.text == _text;
	}
}
