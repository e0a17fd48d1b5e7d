extern alias server;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Jobs A2-A8: scene changes, the back button, the top HUD, server-driven settings, data updates,
/// the demo flow and the debug scenes; answered offline, but for the server's settings and files
/// (A5, A6), which the stand-in server answers.
/// </summary>
public class FlowJobsTests
{
	[Fact]
	public void A2SceneChangesLoadTheirScenesFromTheSceneTable()
	{
		GameRun.StartInQuietCity();
		FlowManager flow = InstanceManager.FlowManager;

		Assert.True(UICamera.Notify(Object.FindObjectOfType<CityUI>().tavernButton.gameObject, "OnClick", null));
		Assert.Equal(GameRun.City, Application.loadedLevelName);
		Assert.True(GameRun.Until(() => Application.loadedLevelName == "Tavern_butcher", 3));
		GameRun.Frames(0.5f);
		Assert.Equal(FlowManager.EScene.Tavern, flow.GetCurrentScene());
		Assert.NotNull(UISceneController.Instance);
		Assert.NotNull(Object.FindObjectOfType<TopUI>());

		Assert.True(UICamera.Notify(Object.FindObjectOfType<TavernUI>().exitBtn.gameObject, "OnClick", null));
		Assert.True(GameRun.Until(() => Application.loadedLevelName == GameRun.City && Object.FindObjectOfType<CityUI>() != null, 3));
		Assert.Equal(FlowManager.EScene.Tavern, flow.GetPreviousScene());

		GameRun.Frames(1);

		UISceneController.Instance.FlowStartGoingToScene(FlowManager.EScene.WorldMapAndNavigation);
		Assert.True(GameRun.Until(() => Application.loadedLevelName == "Suburbs_01" && Object.FindObjectOfType<WorldMapAndNavigationController>() != null, 3));
		GameRun.Frames(1);
		UISceneController.Instance.FlowStartGoingToCity(false);
		Assert.True(GameRun.Until(() => Application.loadedLevelName == GameRun.City && Object.FindObjectOfType<CityUI>() != null, 3));
		GameRun.Frames(1);

		InstanceManager.PvPFlowManager.StartFakeMatch();
		Assert.True(GameRun.Until(() => Application.loadedLevelName == "PvPLoading", 10));
		GameRun.Frames(0.2f);
		Assert.Equal(ArenaVSPopup.EMode.LOADING, Object.FindObjectOfType<PvPLoadingScene>().arenaPopup.mode);
		Assert.True(GameRun.Until(() => Application.loadedLevelName == "Suburbs_01" && Object.FindObjectOfType<PvPFightManager>() != null, 5));
		Assert.Equal(FlowManager.EScene.PvPBattle, flow.GetCurrentScene());
	}

	[Fact]
	public void A3EscapeAsksToQuitAndYesQuits()
	{
		GameRun.StartInQuietCity();

		Input.SetKeyDown(KeyCode.Escape);
		GameRun.Frames(0.5f);
		PopupMessage exit = InstanceManager.PopupManager.GetLastPopup() as PopupMessage;
		Assert.Equal("Exit", exit.title.text);
		Assert.Equal(0f, Time.timeScale);

		GameRun.Click(exit.yesButton);
		Assert.True(Engine.QuitRequested);
	}

	[Fact]
	public void A3BackClosesTheOpenPopupFirstAndNoResumesTheGame()
	{
		GameRun.StartInQuietCity();
		TopUI top = Object.FindObjectOfType<TopUI>();

		// An open popup takes the back button: it closes, and no exit confirmation comes.
		GameRun.Click(top.settingsBtn);
		GameRun.Frames(0.5f);
		Input.SetKeyDown(KeyCode.Escape);
		GameRun.Frames(0.5f);
		Assert.Equal(0, InstanceManager.PopupManager.GetPopupsCount());

		Input.SetKeyDown(KeyCode.Escape);
		GameRun.Frames(0.5f);
		PopupMessage exit = InstanceManager.PopupManager.GetLastPopup() as PopupMessage;
		Assert.Equal(0f, Time.timeScale);
		// A second back while the confirmation shows closes it, as "no" does.
		Input.SetKeyDown(KeyCode.Escape);
		GameRun.Frames(0.5f);
		Assert.True(exit.IsClosed());
		Assert.Equal(1f, Time.timeScale);
		Assert.False(Engine.QuitRequested);
	}

	[Fact]
	public void A4TopHudFollowsTransactionsAndOpensTheSettingsAndTheProfile()
	{
		GameRun.StartInQuietCity();
		TopUI top = Object.FindObjectOfType<TopUI>();
		Assert.Equal("1000", top.softCurrencyLabel.text);

		Transaction.GetSoftCurrencyTransaction(250).Perform();
		Transaction.GetPremiumCurrencyTransaction(-5).Perform();
		Assert.Equal("1250", top.softCurrencyLabel.text);
		Assert.Equal("45", top.premiumCurrencyLabel.text);

		// (Its pause button shows in fights only: BattleRulesTests pauses a fight.)
		Assert.False(top.pauseBtn.activeInHierarchy);

		GameRun.Click(top.settingsBtn);
		GameRun.Frames(0.5f);
		Assert.False(((SettingsUI)InstanceManager.PopupManager.GetLastPopup()).isPauseMenu);
		InstanceManager.PopupManager.GetLastPopup().Close();
		GameRun.Frames(0.5f);

		GameRun.Click(top.profileButton);
		GameRun.Frames(0.5f);
		Assert.IsType<PopupProfile>(InstanceManager.PopupManager.GetLastPopup());
	}

	[Fact]
	public void A5DeviceSettingsConfigAndCustomizerChangeTheGame()
	{
		GameRun.WithServer(delegate(server::GameServer gameServer)
		{
			GameRun.StartInCity();
			// What the server holds for the player from now on: the settings of its device, a Config
			// parameter and a customizer, which its answers carry when the player comes back.
			JsonObject profile = gameServer.FindPlayer(InstanceManager.RequestNetwork.i_uid).profile;
			profile["deviceSettings"] = JsonNode.Parse("{\"FPS\":\"60\",\"antiAliasing\":\"4x\",\"sharing\":\"false\",\"screenResolutionFactor\":\"0.5\"}");
			profile["config"]["showProfileButton"] = "false";
			profile["customizer"] = JsonNode.Parse(
				"{\"experiment\":{\"code\":\"7\",\"content\":{" +
				"\"rules\":{\"ships\":{\"ship_dps_001\":{\"tidName\":\"TID_SHIP_CUSTOMIZED\"}}}," +
				"\"popups\":{\"default\":{\"texts\":{\"title\":\"Welcome back\",\"message\":\"A gift\",\"button\":\"Take it\"}," +
				"\"buttons\":{\"button\":{\"action\":\"reward\",\"param\":\"gift\"}},\"params\":{\"gift\":\"pc:10\"}}}}}}");
			// On a device whose language writes decimals with a comma.
			CultureInfo culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("es-ES");
			try
			{
				GameRun.StartInCity(false, true);
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
			Assert.Equal(60, Application.targetFrameRate);
			Assert.Equal(640, Screen.width);
			Assert.Equal(4, InstanceManager.CustomSettings.AntialiasingFactor);
			Assert.False(InstanceManager.CustomSettings.SharingEnabled);
			Assert.False(Object.FindObjectOfType<TopUI>().profileButton.activeSelf);
			Assert.Equal("TID_SHIP_CUSTOMIZED", DefinitionsManager.Instance.GetDefinitionFromCategory("ships", "ship_dps_001").Get("tidName"));

			// After the mission's briefing the city's flow shows the customizer's welcome popup; its
			// button gives the reward.
			Assert.True(GameRun.Until(delegate()
			{
				GameRun.TapSpeech(false);
				return InstanceManager.PopupManager.GetLastPopup() is PopupWelcomeUI;
			}, 30));
			PopupWelcomeUI welcome = (PopupWelcomeUI)InstanceManager.PopupManager.GetLastPopup();
			Assert.Equal("Welcome back", welcome.titleLabel.text);
			Assert.Equal("Take it", welcome.acceptLabel.text);
			GameRun.Click(welcome.acceptLabel.transform.parent.gameObject);
			GameRun.Frames(0.5f);
			Assert.Equal(60, InstanceManager.MyUserData.premiumCurrency);

			// The reward reached the server: the next start keeps it and offers the popup no more.
			GameRun.StartInCity(_sameDevice: true);
			Assert.Equal(60, InstanceManager.MyUserData.premiumCurrency);
			Assert.False(InstanceManager.WelcomePopupsManager.HasWelcomePopupsPending());
		});
	}

	[Fact]
	public void A6TheStartComparesTheLutAndDownloadsTheNewerFiles()
	{
		GameRun.StartInQuietCity();
		// Offline the LUT answered is the built-in one: nothing is newer, the LUT is kept.
		Assert.True(File.Exists(ResourceLoader.GetVersionsFilePath()));
		Assert.False(Directory.Exists(Path.Combine(Application.persistentDataPath, "rules")));

		// The server serves newer files: version 2 of the items' rules and of the dps ship's icon
		// (a 2x3 image), which the next start downloads.
		string assets = SocialJobsTests.ServedRules("items", "<definition sku=\"it_new\"/>");
		string items = "<definitions><definition sku=\"it_new\"/></definitions>";
		string icon = ShipData.GetIconForShipType("dps");
		Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(assets, "2", "Android", icon)));
		File.WriteAllBytes(Path.Combine(assets, "2", "Android", icon + ".png"), new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A,
			0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 0, 2, 0, 0, 0, 3 });
		GameRun.WithServer(delegate(server::GameServer gameServer)
		{
			GameRun.StartInCity();
			string data = Application.persistentDataPath;
			Assert.True(GameRun.Until(() => File.Exists(Path.Combine(data, "Android", icon + ".png")), 5));
			Assert.Equal(items, File.ReadAllText(Path.Combine(data, "rules", "items.xml")));
			// Its address is the server's, the one the Server Url setting names.
			string prefix = "http://127.0.0.1:" + GameRun.ServerPort() + "/assets/";
			Assert.Equal(prefix + "2/rules/items.xml", ResourceLoader.ObtainAssetURL("rules/items.xml"));
			Assert.True(GameRun.Until(() => File.ReadAllText(ResourceLoader.GetVersionsFilePath()).Contains(prefix), 5));

			// The asset loader takes the downloaded icon before the one in Resources.
			Texture2D loaded = InstanceManager.AssetLoader.Load(icon) as Texture2D;
			Assert.Equal(2, loaded.width);
			Object asyncLoaded = null;
			InstanceManager.AssetLoader.LoadAsync("Prefabs/UI/TopUI", (asset, loadId) => asyncLoaded = asset);
			GameRun.Frames(0.1f);
			Assert.IsType<GameObject>(asyncLoaded);
		}, assets);
	}

	[Fact]
	public void A7TheDemoFlowPresentsRestartsOnItsMissionTeachesTheMapAndPlaysItsThreeJumps()
	{
		// A new player, not taught to fight.
		GameRun.StartInCity(true);

		// A demo build: InstanceManager makes a DemoFlowManager, and the game loads again with it.
		FieldInfo field = typeof(InstanceManager).GetField("flowManager", BindingFlags.Instance | BindingFlags.NonPublic);
		InstanceManager.FlowManager.Destroy();
		field.SetValue(InstanceManager.Instance, new DemoFlowManager());
		FlowManager demo = InstanceManager.FlowManager;
		demo.GoToLoading();
		Assert.True(GameRun.Until(() => Application.loadedLevelName == "Tavern_butcher" && UISceneController.Instance != null && UISceneController.Instance.IsASpeechMissionBeingPlayed(), 10));
		Assert.False(demo.IsShopUnlocked());
		Assert.False(Object.FindObjectOfType<TavernUI>().exitBtn.IsEnabled);

		// The presentation; then the player is restarted on the demo mission, offered in the tavern.
		GameRun.PlaySpeeches();
		Mission mission = InstanceManager.MyUserData.missionData.GetMainMission();
		Assert.Equal("mm_demo", mission.Sku);
		Assert.Equal(Mission.EState.Offered, mission.State);

		// (a new player accepts the policy first)
		GameRun.Click(Object.FindObjectOfType<PopupPolicy>().transform.Find("Accept").gameObject);
		GameRun.Frames(1);
		TableButton table = Object.FindObjectOfType<TableButton>();
		Assert.True(UICamera.Notify(table.button.gameObject, "OnClick", null));
		Assert.True(GameRun.Until(() => Object.FindObjectOfType<SpeechOption>() != null, 5));
		GameRun.PlaySpeeches();
		Assert.Equal(Mission.EState.Running, mission.State);
		Assert.Equal("TeachingMap", InstanceManager.MyUserData.FlagsData.GetFlagAsString("demo", "step"));
		Assert.Equal(FlowManager.ETutorialType.TeachMap, demo.CurrentTutorialType);

		// The first jump is the mission's battle, which teaches energy and shooting; once it is
		// played the retreat button may show.
		TutorialTests.Sail("node_oasis");
		TutorialTests.PlayUntilTutorial(FlowManager.ETutorialType.BattleEnergyAndShoot);
		PvPFightManager fight = Object.FindObjectOfType<PvPFightManager>();
		TutorialTests.WaitForFeedback("We have energy. Pick a weapon room.");
		UICamera.Notify(Object.FindObjectsOfType<RoomButton>().Single(b => b.transform.parent.name == "Pos_0").gameObject, "OnClick", null);
		long me = InstanceManager.RequestNetwork.i_uid;
		Assert.True(GameRun.Until(delegate()
		{
			if(TutorialTests.FeedbackIs("Now pick a room of the enemy to aim at.") || TutorialTests.FeedbackIs("Pick another room of the enemy."))
			{
				UICamera.Notify(Object.FindObjectsOfType<ContextHUD>().First(m => m.room != null && m.room.model.owner != me && m.room.model.currentHP > 0).gameObject, "OnClick", null);
			}
			return fight.state == PvPFightManager.EFightState.END;
		}, 120));
		UserData user = InstanceManager.MyUserData;
		Assert.Equal("true", user.FlagsData.GetFlagAsString("tutorial", "tutorial_BattleEnergyAndShoot"));
		Assert.True(demo.IsRetreatButtonEnabled());

		// The plunder taken, the ship lands in the oasis; the second jump is the demo's explore,
		// with its speech and its power cells.
		PopupPlunder plunder = null;
		Assert.True(GameRun.Until(() => (plunder = Object.FindObjectOfType<PopupPlunder>()) != null, 10));
		GameRun.Click(plunder.GetComponentsInChildren<PlunderBox>()[0].gameObject);
		Assert.True(GameRun.Until(() => plunder.tapToContinue.activeSelf, 10));
		GameRun.Click(plunder.gameObject);
		TutorialTests.PlayUntil(() => Object.FindObjectOfType<TavernUI>() != null);
		GameRun.Frames(1);
		long pc = user.premiumCurrency;
		TutorialTests.Sail("node_scavengers");
		WorldJobsTests.WaitForText("A lost crate of power cells, captain! They are ours now.");

		// In the port's city a new player is taught the shop; then the third jump, the mission's
		// last leg, ends it with its reward.
		TutorialTests.PlayUntil(() => UISceneController.Instance.TutorialArrowIsActive && demo.CurrentTutorialType == FlowManager.ETutorialType.TeachShop);
		Assert.Equal(pc + 25, user.premiumCurrency);
		TutorialTests.BuyTheShopTutorialsRoom();
		GameRun.Frames(1);
		long sc = user.softCurrency;
		TutorialTests.Sail("node_refinery");
		WorldJobsTests.WaitForText("Good work, captain.");
		Assert.Equal(Mission.EState.Completed, mission.State);
		Assert.Equal(sc + 200, user.softCurrency);
		TutorialTests.PlayUntil(() => user.FlagsData.GetFlagAsString("demo", "step") == "TeachingEditShip");
	}

	[Fact]
	public void A8TheDebugScenesAndTheProfilerRun()
	{
		GameRun.StartInQuietCity();
		using(LogCapture log = new LogCapture())
		{
			LoadDebugScene("RoomsTest");
			Assert.Equal("laser_001", Object.FindObjectOfType<RoomView>().model.roomData.sku);
			Input.SetKeyDown(KeyCode.A);
			GameRun.Frames(0.1f);

			LoadDebugScene("PopupSceneTest");
			PopupSceneTest popupTest = Object.FindObjectOfType<PopupSceneTest>();
			popupTest.playTest = true;
			GameRun.Frames(0.5f);
			Assert.Equal("TITLE", popupTest.popup.title.text);
			Assert.Same(popupTest.popup, InstanceManager.PopupManager.GetLastPopup());
			popupTest.popup.Close();
			GameRun.Frames(0.5f);
			Assert.Contains("OnClosed", log.Text);

			LoadDebugScene("SpeechMissionSceneTest");
			Object.FindObjectOfType<SpeechMissionSceneTest>().playTest = true;
			GameRun.Frames(0.5f);
			Assert.True(UISceneController.Instance.IsASpeechMissionBeingPlayed());
			GameRun.PlaySpeeches();
			Assert.False(UISceneController.Instance.IsASpeechMissionBeingPlayed());

			LoadDebugScene("SpeechBattleFeedbackSceneTest");
			Object.FindObjectOfType<SpeechBattleFeedbackSceneTest>().playTest = true;
			Assert.True(GameRun.Until(() => log.Text.Contains("Sequence is Done"), 10));

			Heard heard = new Heard();
			EventManager.Instance.AddEventListener(EventManager.EventName.PrepareEncounter, heard);
			LoadDebugScene("NavigationControllerTest");
			PvPFightManager fight = Object.FindObjectOfType<PvPFightManager>();
			Assert.True(GameRun.Until(() => fight.state == PvPFightManager.EFightState.FIGHT, 20));
			Assert.Equal(new List<EventManager.EventName> { EventManager.EventName.PrepareEncounter }, heard.names);
			EventManager.Instance.RemoveEventListeners(heard);

			LoadDebugScene("MapControl");
			Transform ship = Object.FindObjectOfType<MapControl>().ship;
			Input.SetMousePosition(new Vector3(Screen.width * 0.75f, Screen.height * 0.5f, 0));
			Input.SetMouseButtonDown(0);
			GameRun.Frames(0.1f);
			GameRun.Frames(1);
			Assert.True(ship.position.x > 1f);
			Assert.Equal(0f, ship.position.y, 3);

			LoadDebugScene("HUD");
			HUD hud = Object.FindObjectOfType<HUD>();
			Vector3 corner = hud.hudCamera.ScreenToWorldPoint(new Vector3(0, 0, hud.hudCamera.nearClipPlane + 1));
			Assert.Equal(corner, hud.panels[0].panel.transform.position);
			// Taps on the panel's tab: the first slides it in (where it is), the second out.
			Input.SetMousePosition(Vector3.zero);
			Input.SetMouseButtonDown(0);
			GameRun.Frames(0.1f);
			Assert.True(hud.panels[0].isIn);
			Input.SetMouseButtonDown(0);
			GameRun.Frames(0.5f);
			Assert.Equal(corner + hud.panels[0].outMove, hud.panels[0].panel.transform.position);

			Assert.DoesNotContain("Exception: ", log.Text);

			// The profiler tours the build's scenes, one a frame, and comes back to its own (PvPLoading,
			// with no match set up, fails there as it would in the editor).
			LoadDebugScene("Profiler");
			Object.FindObjectOfType<ProfilerScene>().build = true;
			List<string> toured = new List<string>();
			Assert.True(GameRun.Until(delegate()
			{
				if(toured.Count == 0 || toured[toured.Count - 1] != Application.loadedLevelName)
				{
					toured.Add(Application.loadedLevelName);
				}
				return toured.Count > 2 && Application.loadedLevelName == "Profiler";
			}, 5));
			Assert.Equal(BuildSettings.scenes.Select(BuildSettings.GetSceneNameFromFullPath).Where(n => n != "Profiler").Prepend("Profiler").Append("Profiler"), toured);
		}

		// The profiler's catalogue (Resources/profiler) against the definitions, and its report.
		SSProfiler profiler = InstanceManager.SSProfiler;
		Assert.Contains(profiler.GetResourcesPrefabs(), p => p.FullPrefabName == "Prefabs/UI/TopUI");
		Assert.True(profiler.IsResourcesFileGenerated);
		Assert.Contains(profiler.GetResourcesMissingPrefabs(), p => p.FullPrefabName == "Prefabs/Ships/ship_dps");
		List<string> sent = new List<string>();
		InstanceManager.RequestNetwork.onGameResponse += (action, response) => sent.Add(action);
		profiler.SendReport();
		Assert.True(GameRun.Until(() => sent.Contains(RequestNetwork.ACTION_DEBUG_MEMORY), 5));
	}

	/// <summary>Notes the events it hears.</summary>
	private class Heard : EventListener
	{
		public List<EventManager.EventName> names = new List<EventManager.EventName>();

		public void OnCustomEvent(EventManager.EventName _type, CustomEvent _ev)
		{
			names.Add(_type);
		}
	}

	private static void LoadDebugScene(string _name)
	{
		Application.LoadLevel(_name);
		GameRun.Frames(0.1f);
		Assert.Equal(_name, Application.loadedLevelName);
	}
}
