using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Jobs E1-E5: sailing on the world map, the tavern's missions, the briefings, the map tutorial and
/// the danger level, answered offline.
/// </summary>
public class WorldJobsTests
{
	[Fact]
	public void E1SailingToALinkedNodePlaysItsEventPaysMovesTheMissionOnAndABattleEventStartsTheFight()
	{
		GameRun.StartInCity();
		UserData user = InstanceManager.MyUserData;
		WorldMapManager worldMap = InstanceManager.WorldMapManager;
		List<string> sent = GameRun.RecordGameActions();
		Choose("Set the course");
		Mission mission = user.missionData.GetMainMission();
		long sc = user.softCurrency;

		// Butchers' Haven to Dry Oasis: the first step of mm_001, an exploration paying sc:50; the
		// oasis is a town, so the ship lands in its tavern.
		Click(Object.FindObjectOfType<CityUI>().mapButton);
		Sail("node_oasis");
		Assert.True(PlayUntil(() => Application.loadedLevelName == "Tavern_scavenger" && Object.FindObjectOfType<TavernUI>() != null, 20));
		Assert.Equal(new[] { "worldmap/jump/start", "worldmap/jump/end" }, sent.Where(a => a.StartsWith("worldmap/")));
		Assert.Equal("node_oasis", worldMap.GetShipCurrentNodeSku());
		Assert.Equal(sc + 50, user.softCurrency);
		Assert.Equal(1, mission.StepsDone);
		Assert.Equal(UserData.EFlowSite.SETTLEMENT, user.GetFlowSite());

		// On to Scavengers' Port from the tavern's map: the mission's second step is its boss, in
		// the edge's sandstorm (hazards.xml), which shows and wears the rooms down.
		GameRun.Frames(1);
		List<SceneManager.HazardCommand> hazard = new List<SceneManager.HazardCommand>();
		EventManager.Instance.AddEventListener(EventManager.EventName.HazardEvent, new GameRun.Listener(e => hazard.Add(((HazardEvent)e).command)));
		Click(Object.FindObjectOfType<TavernUI>().runningLogBtn);

		// The map shows the sandstorm's sign halfway along that leg; a tap on it presents the hazard.
		Transform nodes = Object.FindObjectOfType<WorldMapAndNavigationController>().nodesRoot;
		WorldMapSignal sandstorm = nodes.GetComponentsInChildren<WorldMapSignal>().Single();
		Assert.True(sandstorm.transform.position == (nodes.Find("node_oasis").position + nodes.Find("node_scavengers").position) / 2f);
		Assert.True(GameRun.Click(sandstorm.gameObject));
		PopupItemPresentation presentation = Object.FindObjectOfType<PopupItemPresentation>();
		Assert.Equal("Hazard: Sandstorm", presentation.titleLabel.text);
		Assert.Equal("The sand wears down the rooms of both ships.", presentation.descriptionLabel.text);
		Assert.Equal("icon_hazard_sandstorm", presentation.itemAnchor.GetComponentInChildren<WorldMapSignal>().icon.spriteName);
		Assert.True(GameRun.Click(presentation.acceptButton));
		Sail("node_scavengers");
		PvPFightManager fight = null;
		Assert.True(PlayUntil(() => (fight = Object.FindObjectOfType<PvPFightManager>()) != null && fight.state == PvPFightManager.EFightState.FIGHT, 20));
		Assert.True(fight.isBoss);
		Assert.Equal("ship_dps_001", fight.GetEnemyShip(InstanceManager.RequestNetwork.i_uid).model.shipData.sku);
		Assert.Equal(UserData.EFlowSite.MAP, user.GetFlowSite());
		Assert.Equal("node_oasis", worldMap.GetShipCurrentNodeSku());
		Assert.Contains(Object.FindObjectsOfType<MainFeedbackText>(), t => t.messageLabel.text == "Sandstorm");
		Assert.True(GameRun.Until(() => hazard.Contains(SceneManager.HazardCommand.ACTIVITY), 11));

		// The boss fight lost (the player does nothing), the ship is back at its hangar; the first
		// leg, sailed again, brings its own exploration, not the boss, and is no new step.
		PopupBattleResult summary = null;
		Assert.True(GameRun.Until(() => (summary = Object.FindObjectOfType<PopupBattleResult>()) != null, 150));
		UICamera.Notify(summary.okBtn, "OnClick", null);
		Assert.True(PlayUntil(() => Application.loadedLevelName == GameRun.City && Object.FindObjectOfType<CityUI>() != null, 30));
		Assert.Equal("node_butchers", worldMap.GetShipCurrentNodeSku());
		sc = user.softCurrency;
		GameRun.Frames(3);
		Click(Object.FindObjectOfType<CityUI>().mapButton);
		Sail("node_oasis");
		Assert.True(PlayUntil(() => Application.loadedLevelName == "Tavern_scavenger" && Object.FindObjectOfType<TavernUI>() != null, 20));
		Assert.Equal(sc + 50, user.softCurrency);
		Assert.Equal(1, mission.StepsDone);
	}

	[Fact]
	public void E2TheTavernOffersMissionsOnItsTablesAndAcceptingOneRunsItWithinTheLimit()
	{
		GameRun.StartInCity();
		MissionData missions = InstanceManager.MyUserData.missionData;
		Choose("Set the course");
		TableButton[] tables = GoToTavern();
		Assert.Equal(new[] { "A Quick Errand", "Raider Hunt" }, tables.Select(t => t.nameLabel.text));

		// The errand goes to the settlement one jump away, named in its briefing.
		Click(tables[0].button);
		WaitForText("I need a parcel taken to Dry Oasis. Interested?");
		Choose("Set the course");
		Assert.True(GameRun.Until(() => !UISceneController.Instance.IsASpeechMissionBeingPlayed(), 5));
		Mission errand = missions.GetUnlockedMissions().Single(m => m.Type == Mission.EType.Side);
		Assert.Equal("sm_easy_reach_001", errand.Sku);
		Assert.Equal("node_oasis", errand.NodeDestinationSku);
		Assert.False(tables[0].ButtonIsEnabled);
		Assert.True(tables[0].timerPanel.activeSelf);

		// One side mission at a time (settings maxSideMissions): the other table only says so.
		GameRun.Frames(1.5f);
		Assert.True(tables[1].ButtonIsEnabled);
		Click(tables[1].button);
		WaitForText("You have enough on your plate, captain. Finish your jobs first.");
		Assert.True(PlayUntil(() => !UISceneController.Instance.IsASpeechMissionBeingPlayed(), 10));
		Assert.Equal(1, missions.GetSideMissionsRunningAmount());
	}

	[Fact]
	public void E3ABriefingPlaysItsLinesAndPagesAndItsAnswerReachesThePresentation()
	{
		GameRun.StartInCity();
		Mission mission = InstanceManager.MyUserData.missionData.GetMainMission();

		// mm_001 is presented as the city's first flow task: its lines, then its options with the
		// mission's reward.
		WaitForText("Captain, the scavengers are calling for help.");
		Assert.Equal("The Butcher", Object.FindObjectOfType<SpeechView>().nameLabel.text);
		Tap();
		WaitForText("Sail to Scavengers' Port and see what they want.");
		Assert.True(GameRun.Until(() => Options().Length == 3, 10));
		Assert.Equal(new[] { "Set the course", "Tell me more", "Not now" }, Options().Select(o => o.label.text));
		Assert.Equal("200", Object.FindObjectOfType<SpeechBodyView>().rewardSCLabel.text);

		// Info turns to the second page, whose Back brings the first one again.
		Choose("Tell me more");
		WaitForText("The way goes through the oasis. Raiders wait on the last stretch.");
		Choose("Back");
		WaitForText("Captain, the scavengers are calling for help.");

		// Popups opened over the speech sink below it, and come back up when the last one closes.
		Transform popups = UISceneController.Instance.popupsParent.transform;
		float depth = popups.localPosition.z;
		GameRun.Click(Object.FindObjectOfType<TopUI>().settingsBtn);
		GameRun.Frames(0.5f);
		GameRun.Click(InstanceManager.PopupManager.GetLastPopup().transform.Find("root/creditsButton").gameObject);
		GameRun.Frames(0.5f);
		Assert.Equal(2, InstanceManager.PopupManager.GetPopupsCount());
		Assert.True(popups.localPosition.z < depth);
		InstanceManager.PopupManager.GetLastPopup().Close();
		GameRun.Frames(0.5f);
		InstanceManager.PopupManager.GetLastPopup().Close();
		GameRun.Frames(0.5f);
		Assert.Equal(depth, popups.localPosition.z);

		// Not now: the mission stays offered and the city's flow goes on.
		Choose("Not now");
		Assert.True(GameRun.Until(() => !UISceneController.Instance.IsASpeechMissionBeingPlayed() && !UISceneController.Instance.IsThereFlowTasksPending(), 10));
		Assert.Equal(Mission.EState.Offered, mission.State);
		Assert.Null(Object.FindObjectOfType<SpeechView>());
	}

	[Fact]
	public void E4TheMapTutorialStartsWithTheFirstMissionTeachesTheMapAndIsSavedWhenSailing()
	{
		GameRun.StartInCity();
		FlowManager flow = InstanceManager.FlowManager;
		UserData user = InstanceManager.MyUserData;
		TutorialFunnel funnel = InstanceManager.MetricsManager.tutorialFunnel;

		// A player not taught the map yet: it is locked until mm_001 is taken (tutorials.xml).
		user.FlagsData.SetFlagAsBool("tutorial", "tutorial_TeachMap", false);
		Assert.False(flow.IsButtonUnlocked(UIMonoBehaviour.EButtonSceneId.Map));
		Choose("Set the course");
		Assert.True(GameRun.Until(() => flow.CurrentTutorialType == FlowManager.ETutorialType.TeachMap, 5));
		WaitForText("The map shows the way to Scavengers' Port. Open it and set the course.");

		// The funnel's map steps, from "02.08_click_speech_map" (index 16).
		funnel.WaittingForStep = 16;
		Choose("Show me");
		Assert.True(GameRun.Until(() => UISceneController.Instance.TutorialArrowIsActive, 5));
		Assert.Equal("02.09_map", funnel.GetWaittingForStep());
		Click(Object.FindObjectOfType<CityUI>().mapButton);
		Assert.False(UISceneController.Instance.TutorialArrowIsActive);
		Assert.Equal("02.10_click_node", funnel.GetWaittingForStep());
		WorldMapAndNavigationController map = Object.FindObjectOfType<WorldMapAndNavigationController>();
		Assert.True(UICamera.Notify(map.nodesRoot.Find("node_oasis").gameObject, "OnClick", null));
		Assert.Equal("02.11_click_go", funnel.GetWaittingForStep());
		Assert.False(flow.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.TeachMap));

		// Setting sail ends it, saved as played in the profile.
		Click(map.sailBtn);
		Assert.Equal(FlowManager.ETutorialType.None, flow.CurrentTutorialType);
		Assert.True(flow.HasTutorialTypeBeenPlayed(FlowManager.ETutorialType.TeachMap));
		Assert.Equal("03.01_loading", funnel.GetWaittingForStep());
		Assert.Equal("true", user.FlagsData.GetFlagAsString("tutorial", "tutorial_TeachMap"));
	}

	[Fact]
	public void E5TheDangerLevelFollowsTheSideMissionsTakenAndDropped()
	{
		GameRun.StartInCity();
		MissionData missions = InstanceManager.MyUserData.missionData;
		Choose("Set the course");
		TableButton[] tables = GoToTavern();
		DangerLevelController danger = Object.FindObjectOfType<DangerLevelController>();
		Assert.Equal(1, ColouredIcons(danger));

		// Presenting the mid mission blinks the level it would bring: score 2, two icons.
		Click(tables[1].button);
		WaitForText("Raiders are plaguing the routes. Sink 2 of them.");
		Assert.True(GameRun.Until(() => ColouredIcons(danger) == 2, 2));
		Assert.True(GameRun.Until(() => ColouredIcons(danger) == 1, 2));

		// Taken, it stays there.
		Choose("Set the course");
		Assert.True(GameRun.Until(() => !UISceneController.Instance.IsASpeechMissionBeingPlayed(), 5));
		GameRun.Frames(1.5f);
		Assert.Equal(2, missions.GetDangerLevelScore());
		Assert.Equal(2, ColouredIcons(danger));

		// Dropped from the map's log, the level goes back down.
		Click(Object.FindObjectOfType<TavernUI>().runningLogBtn);
		Mission hunt = missions.GetUnlockedMissions().Single(m => m.Type == Mission.EType.Side);
		WorldMapAndNavigationController map = Object.FindObjectOfType<WorldMapAndNavigationController>();
		Assert.True(UICamera.Notify(map.missionLogRoot.Find("Mission_" + hunt.Id + "/CancelBtn").gameObject, "OnClick", null));
		Assert.Equal(0, missions.GetDangerLevelScore());
		Assert.Equal(1, ColouredIcons(danger));
	}

	private static void Click(SSButtonScene _button)
	{
		Assert.True(UICamera.Notify(_button.gameObject, "OnClick", null));
		GameRun.Frames(0.1f);
	}

	/// <summary>From the map open over a settlement: picks the node and sets sail.</summary>
	private static void Sail(string _nodeSku)
	{
		WorldMapAndNavigationController map = Object.FindObjectOfType<WorldMapAndNavigationController>();
		Assert.True(UICamera.Notify(map.nodesRoot.Find(_nodeSku).gameObject, "OnClick", null));
		Click(map.sailBtn);
	}

	private static TableButton[] GoToTavern()
	{
		Click(Object.FindObjectOfType<CityUI>().tavernButton);
		Assert.True(GameRun.Until(() => Application.loadedLevelName == "Tavern_butcher" && Object.FindObjectsOfType<TableButton>().Length > 0, 5));
		GameRun.Frames(0.5f);
		return Object.FindObjectsOfType<TableButton>().OrderBy(t => t.name).ToArray();
	}

	private static SpeechOption[] Options()
	{
		return Object.FindObjectsOfType<SpeechOption>().Where(o => o.gameObject.activeInHierarchy).OrderBy(o => o.OptionId).ToArray();
	}

	private static void Tap()
	{
		GameRun.TapSpeechPlayer();
	}

	/// <summary>Waits until the speech shows the whole line.</summary>
	internal static void WaitForText(string _text)
	{
		Assert.True(GameRun.Until(() => Object.FindObjectsOfType<SpeechView>().Any(v => v.textLabel.text == _text), 10), "No speech line: " + _text);
	}

	/// <summary>Taps the speech on until the option shows, then picks it.</summary>
	private static void Choose(string _option)
	{
		SpeechOption option = null;
		Assert.True(GameRun.Until(delegate()
		{
			option = Options().FirstOrDefault(o => o.label.text == _option);
			if(option == null)
			{
				Tap();
			}
			return option != null;
		}, 20), "No option " + _option);
		UICamera.Notify(option.gameObject, "OnClick", null);
		GameRun.Frames(0.5f);
	}

	/// <summary>Runs frames, tapping speeches through, until the condition holds.</summary>
	private static bool PlayUntil(Func<bool> _done, float _seconds)
	{
		float tapEvery = 0.5f;
		float sinceTap = 0f;
		return GameRun.Until(delegate()
		{
			sinceTap += Program.FrameTime;
			if(sinceTap >= tapEvery)
			{
				sinceTap = 0f;
				Tap();
			}
			return _done();
		}, _seconds);
	}

	private static int ColouredIcons(DangerLevelController _danger)
	{
		return _danger.itemsDanger.Count(icon => icon.color != _danger.unactiveColor);
	}
}
