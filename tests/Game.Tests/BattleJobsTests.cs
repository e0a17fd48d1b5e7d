extern alias server;

using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Jobs D1-D4: a battle against the computer, the arena match offline and online, retreat and
/// results. The battles run in the navigation scene, where PvPFightManager sets them up.
/// </summary>
public class BattleJobsTests
{
	[Fact]
	public void D1ThePlayersLaserHitsTheEnemyAndTheFightEndsWithAWinner()
	{
		GameRun.StartInCity();
		InstanceManager.PvPFlowManager.StartFakeMatch();
		PvPFightManager fight = WaitForFight();
		long me = InstanceManager.RequestNetwork.i_uid;
		ShipController enemy = fight.GetEnemyShip(me);

		// The HUD: a marker per ship and per room (not the special one), a button per own room.
		ContextHUD[] markers = Object.FindObjectsOfType<ContextHUD>();
		Assert.Equal(6, markers.Length);
		RoomButton laser = Object.FindObjectsOfType<RoomButton>().Single(b => b.transform.parent.name == "Pos_0");
		Assert.Equal("laser_001", laser.room.roomData.sku);
		ContextHUD target = markers.Single(m => m.room != null && m.room.model.owner == enemy.GetOwner() && m.room.model.roomData.sku == "shield_001");

		// The player picks the laser, then the enemy's shield room: it fires once it has energy.
		UICamera.Notify(laser.gameObject, "OnClick", null);
		UICamera.Notify(target.gameObject, "OnClick", null);
		Assert.True(GameRun.Until(() => target.room.model.currentHP < 20, 6));
		GameRun.Frames(0.1f);
		Assert.True(target.healthBar.fillAmount < 1);

		EndFight end = WaitForEnd(120);
		Assert.Equal(0, end.reason);
		ShipModel loser = fight.GetEnemyShip(end.winner).model;
		Assert.True(loser.currentHP <= 0 || !loser.HasRoomsAlive());
		Assert.Equal(PvPFightManager.EFightState.END, fight.state);
	}

	[Fact]
	public void D2OfflineTheArenasFightButtonFindsTheComputerAndStartsTheFight()
	{
		GameRun.StartInCity();
		PassMissionSpeech();
		UICamera.Notify(Object.FindObjectOfType<CityUI>().arenaButton.gameObject, "OnClick", null);
		RankingsPopup rankings = WaitForPopup<RankingsPopup>(3);
		UICamera.Notify(rankings.topPlayerTab, "OnClick", null);
		Assert.True(GameRun.Until(() => rankings.leaderboardBody.gameObject.activeInHierarchy, 3));
		GameRun.Click(rankings.leaderboardBody.fightBtn.gameObject);
		GameRun.Frames(0.2f);

		ArenaVSPopup searching = Object.FindObjectOfType<ArenaVSPopup>();
		Assert.Equal(ArenaVSPopup.EMode.SEARCHING, searching.mode);
		Assert.True(InstanceManager.PvPFlowManager.IsFakePvP);
		Assert.True(GameRun.Until(() => Application.loadedLevelName == "PvPLoading", 10));
		GameRun.Frames(0.2f);
		ArenaVSPopup vs = Object.FindObjectOfType<PvPLoadingScene>().arenaPopup;
		Assert.Equal(ArenaVSPopup.EMode.LOADING, vs.mode);
		Assert.Equal("Rival", vs.player2.nameLabel.text);

		PvPFightManager fight = WaitForFight();
		Assert.Equal(UserData.EFlowSite.PVP, InstanceManager.MyUserData.GetFlowSite());
		ShipController enemy = fight.GetEnemyShip(InstanceManager.RequestNetwork.i_uid);
		Assert.Equal("ship_dps_001", enemy.model.shipData.sku);
		// The computer plays it.
		Assert.True(GameRun.Until(() => enemy.model.rooms.Any(r => r.IsActivated()), 10));
	}

	[Fact]
	public void D3OnlineTheServerPlaysTheFightAgainstItsBotToTheEnd()
	{
		GameRun.WithServer(delegate(server::GameServer gameServer)
		{
			GameRun.StartInCity();
			Assert.True(InstanceManager.RequestNetwork.IsOnline());
			PassMissionSpeech();
			GameRun.ClickArenaFight();
			// The server's clock runs the fight: from here frames run in real time, as the host
			// runs them.
			GameRun.FrameSleepMs = 33;
			PvPFightManager fight = WaitForFight();
			long me = InstanceManager.RequestNetwork.i_uid;
			Assert.False(InstanceManager.PvPFlowManager.IsFakePvP);
			Assert.Equal(server::GameServer.BOT_ID, fight.GetEnemyShip(me).GetOwner());
			// Connected where the match reply said: the server's loopback listener.
			Assert.True(RealTimeNetwork.Instance.IsConnected());
			Assert.Equal("127.0.0.1", RealTimeNetwork.Instance.Host);

			// The player fires the laser at the bot's rooms until a ship is down: the server's master
			// copies decide who, and the ELO follows.
			EndFight end = FightToTheEnd();
			Assert.Equal(0, end.reason);
			ShipModel loser = fight.GetEnemyShip(end.winner).model;
			Assert.True(loser.currentHP <= 0 || !loser.HasRoomsAlive());
			int elo = end.winner == me ? 1020 : 980;
			Assert.Equal(elo, gameServer.FindPlayer(me).Elo);
			Assert.Equal(elo, InstanceManager.MyUserData.elo);

			PopupPvPBattleResults results = WaitForPopup<PopupPvPBattleResults>(10);
			Assert.Equal(end.winner == me, results.IsVictory);
			Assert.Equal(elo.ToString(), results.player1.score.text);
		});
	}

	[Fact]
	public void D4OnlineThePlayerWhoRetreatsLosesTheMatch()
	{
		GameRun.WithServer(delegate(server::GameServer gameServer)
		{
			GameRun.StartInCity();
			PassMissionSpeech();
			GameRun.ClickArenaFight();
			PvPFightManager fight = WaitForFight();

			// The retreat button, then the confirmation.
			ExternalViewUI hud = fight.GetHud();
			Assert.True(hud.retreatBtn.activeInHierarchy);
			GameRun.Click(hud.retreatBtn);
			GameRun.Frames(0.5f);
			PopupMessage confirm = InstanceManager.PopupManager.GetLastPopup() as PopupMessage;
			GameRun.Click(confirm.yesButton);
			EndFight end = WaitForEnd(10);
			Assert.Equal(2, end.reason);
			Assert.Equal(server::GameServer.BOT_ID, end.winner);
			Assert.Equal(980, gameServer.FindPlayer(InstanceManager.RequestNetwork.i_uid).Elo);
			Assert.Equal(980, InstanceManager.MyUserData.elo);

			PopupPvPBattleResults results = WaitForPopup<PopupPvPBattleResults>(10);
			Assert.False(results.IsVictory);
			Assert.Equal("980", results.player1.score.text);
			Assert.Equal("Surrendered", results.player1.stampLabel.text);
		});
	}

	[Fact]
	public void D4AWonLeagueFightGivesTheLeagueChestOnTheFirstTap()
	{
		GameRun.WithServer(delegate(server::GameServer gameServer)
		{
			GameRun.StartInCity();
			UserData user = InstanceManager.MyUserData;
			PassMissionSpeech();
			long me = InstanceManager.RequestNetwork.i_uid;

			// The player's Raven is made level 2 at once (PC): it outclasses the bot's stock Raven.
			GameRun.Click(Object.FindObjectOfType<CityUI>().hangarButton.gameObject);
			GameRun.Frames(2.5f);
			NewHangarUI hangar = Object.FindObjectOfType<NewHangarUI>();
			GameRun.Click(hangar.infoPanel.shipOptions.upgradeBtn);
			GameRun.Frames(1);
			GameRun.Click(hangar.upgradePanel.instantUpgradeBtn.gameObject);
			GameRun.Frames(0.5f);
			GameRun.Click(hangar.upgradePanel.backBtn.gameObject);
			GameRun.Frames(1);
			GameRun.Click(hangar.backToCityBtn.gameObject);
			GameRun.Frames(2.5f);
			Assert.Equal("ship_dps_002", server::Player.GetText(gameServer.FindPlayer(me).GetCurrentShip(), "sku"));

			// A first arena battle, left by retreat, puts the player in a league: back in the city
			// the arena shows the bronze league's ranking, and its fight button starts a match.
			GameRun.ClickArenaFight();
			RankingsPopup rankings = RetreatFromTheFight();
			PopupLeagues leagues = null;
			Assert.True(GameRun.Until(() => (leagues = rankings.leaguesBody.GetComponentInChildren<PopupLeagues>()) != null && leagues.rankingLeagueWidget.leagueName.text == "Bronze league", 10));
			UICamera.Notify(leagues.fightButton.gameObject, "OnClick", null);
			WaitForFight();

			// The league's match, won against the bot's ship on the server's clock.
			GameRun.FrameSleepMs = 33;
			EndFight end = FightToTheEnd();
			GameRun.FrameSleepMs = 5;
			Assert.Equal(me, end.winner);
			Assert.Equal(0, end.reason);
			Assert.Equal(1000, user.elo);

			PopupPvPBattleResults results = WaitForPopup<PopupPvPBattleResults>(10);
			Assert.True(results.IsVictory);
			Assert.Equal("Victory", results.title.text);
			Assert.Equal("50", results.bonusRewardAmount.text);
			long sc = user.softCurrency;
			GameObject background = results.transform.Find("Background").gameObject;
			Assert.True(GameRun.Until(delegate()
			{
				GameRun.Click(background);
				return user.softCurrency != sc;
			}, 10));
			Assert.Equal(sc + 50, user.softCurrency);
			Assert.True(GameRun.Until(() => results.IsClosed(), 3));
			WaitForPopup<PopupPlunder>(3);
		});
	}

	[Fact]
	public void D4BALostBattleOnTheMapShowsItsSummaryAfterTheCrewsAdviceAndTheShipGoesBack()
	{
		GameRun.StartInCity();
		// The player has had the special room's tutorial (GameRun): the battle reminds of it.
		SailTo("node_oasis");
		Assert.True(GameRun.Until(() => PassSpeeches() && Object.FindObjectOfType<TavernUI>() != null, 30));
		SailTo("node_scavengers");
		PvPFightManager fight = null;
		Assert.True(GameRun.Until(() => PassSpeeches() && (fight = Object.FindObjectOfType<PvPFightManager>()) != null && fight.state == PvPFightManager.EFightState.FIGHT, 30));

		// The player keeps the shield up; the energy it spends loads the special room, and a
		// special room left unused gets the crew's advice.
		ShipControl control = Object.FindObjectOfType<ShipControl>();
		RoomButton shield = Object.FindObjectsOfType<RoomButton>().Single(b => b.room != null && b.room.roomData.sku == "shield_001");
		// The advice is read as soon as it shows whole: a tap of the player's may end it at once.
		Assert.True(GameRun.Until(delegate()
		{
			if(control.savedRoom == null)
			{
				UICamera.Notify(shield.gameObject, "OnClick", null);
			}
			return TutorialTests.FeedbackIs("The special room is loaded, captain. Use it!");
		}, 90), "No advice");

		// Then the player does nothing and loses.
		EndFight end = WaitForEnd(120);
		Assert.NotEqual(InstanceManager.RequestNetwork.i_uid, end.winner);
		PopupBattleResult summary = WaitForPopup<PopupBattleResult>(10);
		Assert.Equal("Defeat", summary.title.text);
		Assert.Equal("10", summary.softLabel.text);
		// Both sides' most used rooms show their icons: the rooms' own, and the specials' textures.
		Assert.NotEmpty(summary.mostUsedRoot.GetComponentsInChildren<UISprite>());
		Assert.NotEmpty(summary.enemyMostUsedRoot.GetComponentsInChildren<UISprite>());
		Assert.All(summary.enemyMostUsedRoot.GetComponentsInChildren<UITexture>(), t => Assert.NotNull(t.mainTexture));
		UICamera.Notify(summary.okBtn, "OnClick", null);
		Assert.True(GameRun.Until(() => PassSpeeches() && Application.loadedLevelName == GameRun.City && Object.FindObjectOfType<CityUI>() != null, 30));
	}

	// ---- helpers ----

	/// <summary>
	/// Fires the player's laser at the enemy's rooms, its laser first, until the fight ends.
	/// </summary>
	internal static EndFight FightToTheEnd()
	{
		EndFight end = null;
		EventManager.Instance.AddEventListener(EventManager.EventName.EndFight, new GameRun.Listener(e => end = e as EndFight));
		long me = InstanceManager.RequestNetwork.i_uid;
		RoomButton laser = Object.FindObjectsOfType<RoomButton>().Single(b => b.transform.parent.name == "Pos_0");
		Assert.True(GameRun.Until(delegate()
		{
			ContextHUD target = Object.FindObjectsOfType<ContextHUD>().Where(m => m.room != null && m.room.model.owner != me && m.room.model.currentHP > 0)
				.OrderBy(m => m.room.model.roomData.sku != "laser_001").FirstOrDefault();
			if(ShipControl.savedTarget == null && target != null)
			{
				UICamera.Notify(laser.gameObject, "OnClick", null);
				UICamera.Notify(target.gameObject, "OnClick", null);
			}
			return end != null;
		}, 120), "The fight did not end");
		return end;
	}

	internal static PvPFightManager WaitForFight()
	{
		PvPFightManager fight = null;
		Assert.True(GameRun.Until(() => (fight = Object.FindObjectOfType<PvPFightManager>()) != null && fight.state == PvPFightManager.EFightState.FIGHT, 20), "The fight did not start");
		return fight;
	}

	private static EndFight WaitForEnd(float _seconds)
	{
		EndFight end = null;
		GameRun.Listener listener = new GameRun.Listener(e => end = e as EndFight);
		EventManager.Instance.AddEventListener(EventManager.EventName.EndFight, listener);
		Assert.True(GameRun.Until(() => end != null, _seconds), "The fight did not end");
		return end;
	}

	/// <summary>
	/// From an arena fight starting: the player retreats and confirms; after its results the city
	/// opens the arena again.
	/// </summary>
	internal static RankingsPopup RetreatFromTheFight()
	{
		GameRun.Click(WaitForFight().GetHud().retreatBtn);
		GameRun.Frames(0.5f);
		GameRun.Click(((PopupMessage)InstanceManager.PopupManager.GetLastPopup()).yesButton);
		TapThroughTheResults();
		RankingsPopup rankings = null;
		Assert.True(GameRun.Until(() => (rankings = Object.FindObjectOfType<RankingsPopup>()) != null && Application.loadedLevelName == GameRun.City, 30));
		return rankings;
	}

	/// <summary>The arena fight's results, tapped through until they close.</summary>
	internal static void TapThroughTheResults()
	{
		PopupPvPBattleResults results = WaitForPopup<PopupPvPBattleResults>(10);
		GameObject background = results.transform.Find("Background").gameObject;
		Assert.True(GameRun.Until(() => results.IsClosed() || (GameRun.Click(background) && false), 10));
	}

	internal static T WaitForPopup<T>(float _seconds) where T : Popup
	{
		T popup = null;
		Assert.True(GameRun.Until(() => (popup = Object.FindObjectsOfType<T>().FirstOrDefault(p => !p.IsClosed())) != null, _seconds), typeof(T).Name + " did not open");
		return popup;
	}

	/// <summary>The city presents the main mission first; the player answers "Not now".</summary>
	private static void PassMissionSpeech()
	{
		Assert.True(GameRun.Until(delegate()
		{
			GameRun.TapSpeech(true);
			return !UISceneController.Instance.IsASpeechMissionBeingPlayed() && !UISceneController.Instance.IsThereFlowTasksPending();
		}, 30));
	}

	/// <summary>
	/// Once the speeches of the place are passed, opens the map (the city's map button, or the
	/// tavern's) and sails to the node.
	/// </summary>
	private static void SailTo(string _node)
	{
		GameRun.Frames(3);
		Assert.True(GameRun.Until(() => PassSpeeches(), 30));
		CityUI city = Object.FindObjectOfType<CityUI>();
		UICamera.Notify(city != null ? city.mapButton.gameObject : Object.FindObjectOfType<TavernUI>().runningLogBtn.gameObject, "OnClick", null);
		GameRun.Frames(1);
		WorldMapAndNavigationController map = Object.FindObjectOfType<WorldMapAndNavigationController>();
		UICamera.Notify(map.GetComponentsInChildren<UILabel>().First(l => l.gameObject.name == _node).gameObject, "OnClick", null);
		UICamera.Notify(map.sailBtn.gameObject, "OnClick", null);
	}

	/// <summary>Taps through a speech playing (its first option); true when none plays.</summary>
	private static bool PassSpeeches()
	{
		UISceneController scene = UISceneController.Instance;
		if(scene == null || (!scene.IsASpeechMissionBeingPlayed() && !scene.IsThereFlowTasksPending()))
		{
			return true;
		}
		GameRun.TapSpeech(false);
		return false;
	}
}
