extern alias server;

using System.Collections.Generic;
using System.IO;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs F1-F6: rankings, leagues, daily missions, settings, profile and Facebook, local
/// notifications, through the city's buttons and the popups' prefab files; offline, but for the
/// rankings of the players the stand-in server knows and the league changes it tells.
/// </summary>
public class SocialJobsTests
{
	[Fact]
	public void RankingsListThePlayersTheServerKnowsAndTheFriendsWhoPlay()
	{
		GameRun.WithServer(delegate(server::GameServer gameServer)
		{
			// A friend of the Facebook test user (Resources/FacebookSettings) plays on another device.
			GameRun.StartInCity();
			long friend = InstanceManager.RequestNetwork.i_uid;
			gameServer.FindPlayer(friend).socialIds["facebook"] = "100000000000002";
			// Another player, who is no friend, has lost an arena battle.
			GameRun.StartInCity();
			long other = InstanceManager.RequestNetwork.i_uid;
			RetreatFromTheArena(ShownLeagues(OpenRankings()).fightButton.gameObject);

			GameRun.StartInCity();
			long me = InstanceManager.RequestNetwork.i_uid;
			RankingsPopup popup = OpenRankings();
			List<string> answered = RecordLeaderboardReplies();
			// The players tab opens on its global sub-tab, and asks for the global list.
			Click(popup.topPlayerTab);
			Assert.True(GameRun.Until(() => popup.leaderboardBody.rankValue.text == "2", 5));
			Assert.Contains(RequestNetwork.ACTION_LEADERBOARD_GLOBAL, answered);
			// Every row in the list's view shows, with its ship's icon; none has moved yet.
			Assert.Equal(new[] { friend, me, other }, Lines(popup).Select(l => l.uid).ToArray());
			Assert.Equal("1000", Lines(popup)[1].eloLabel.text);
			Assert.NotNull(Lines(popup)[1].shipIcon.mainTexture);
			Assert.DoesNotContain(Lines(popup), l => l.positionsDelta.gameObject.activeSelf);
			Click(SubTab(popup, "regionTab").gameObject);
			Assert.True(GameRun.Until(() => answered.Contains("/api/leaderboard/local"), 2));
			Assert.Equal(3, Lines(popup).Length);

			// Friends need the platform's sign-in: then the friends the server maps are asked for,
			// none yet, and the player's own line shows. With Facebook the friend who plays joins.
			Click(popup.friendsTab);
			FriendsBody friends = popup.friendsBody;
			Assert.True(GameRun.Until(() => friends.gameObject.activeSelf, 2));
			Assert.True(friends.gamecenterMessage.activeSelf);
			GameRun.Click(friends.gameCenterLoginBtn);
			Assert.True(GameRun.Until(() => answered.Contains("/api/leaderboard/friends"), 2));
			Assert.Equal(new[] { me }, Lines(popup).Select(l => l.uid).ToArray());
			// The signed-in list shows in place of the sign-in message.
			Assert.True(popup.roomsScrollPanelBack.activeSelf);
			Assert.False(friends.gamecenterMessage.activeSelf);
			GameRun.Click(friends.facebookLoginBtn);
			Assert.True(GameRun.Until(() => Lines(popup).Length == 2, 3));
			Assert.Equal(new[] { friend, me }, Lines(popup).Select(l => l.uid).ToArray());
			// The tab asked again, the friend who plays counts once.
			Click(popup.topPlayerTab);
			Click(popup.friendsTab);
			Assert.True(GameRun.Until(() => Lines(popup).Length == 2, 3));
			Assert.Equal(1, InstanceManager.FriendsManager.GetFriendsPlayingAmount());

			// The player loses an arena battle too and falls behind the other player: its row shows
			// the place it has lost since the board it was last shown.
			Click(popup.topPlayerTab);
			Assert.True(GameRun.Until(() => popup.leaderboardBody.gameObject.activeSelf, 2));
			popup = RetreatFromTheArena(popup.leaderboardBody.fightBtn.gameObject);
			Click(popup.topPlayerTab);
			Assert.True(GameRun.Until(() => popup.leaderboardBody.gameObject.activeSelf, 2));
			Assert.True(GameRun.Until(() => popup.leaderboardBody.rankValue.text == "3", 2));
			RankingLineWidget mine = Lines(popup).Single(l => l.uid == me);
			Assert.Equal("3.", mine.indexLabel.text);
			Assert.True(mine.positionsDelta.gameObject.activeSelf);
			Assert.Equal("-1", mine.positionsDelta.text);
		});
	}

	[Fact]
	public void LeaguesAskForAnArenaBattleFirstThenRankThePlayerInTheLeagueOfItsScore()
	{
		GameRun.StartInCity();
		RankingsPopup popup = OpenRankings();
		PopupLeagues leagues = ShownLeagues(popup);
		// Before any arena battle: the leagues' info, with the time left of the season.
		Assert.True(leagues.infoPage.activeSelf);
		Assert.NotEqual(string.Empty, leagues.timeLeftLabel.text);

		// Its fight button: offline, a match against the computer, from which the player retreats.
		// Back in the city the arena opens again: the battle counts, the player joins the league of
		// its score.
		leagues = ShownLeagues(RetreatFromTheArena(leagues.fightButton.gameObject));
		Assert.True(leagues.joinPage.activeSelf);
		Assert.Equal("Bronze league", leagues.joinLeagueWidget.leagueName.text);
		Assert.Equal("1000", leagues.joinScoreLabel.text);
		Click(leagues.continueButton);
		GameRun.Frames(0.2f);
		Assert.True(leagues.rankingPage.activeSelf);
		Assert.Equal("50", leagues.rankingLeagueWidget.leagueBonusValue.text);
		Assert.Equal("icon_league_bronze", leagues.rankingLeagueWidget.leagueIconGO.GetComponent<UISprite>().spriteName);
		Assert.Equal("1", leagues.myPositionLabel.text);
		LeaguesLineWidget line = leagues.rankingGrid.GetComponentsInChildren<LeaguesLineWidget>().Single();
		Assert.Equal("Captain", line.nameLabel.text);
		Assert.Equal("0%", line.battleWinsRatioLabel.text);

		Click(leagues.infoButton);
		PopupInfoLeagues info = null;
		Assert.True(GameRun.Until(() => (info = Object.FindObjectOfType<PopupInfoLeagues>()) != null, 2));
		GameRun.Frames(0.1f);
		LeagueWidgetInfo[] infoLines = info.leaguesGrid.GetComponentsInChildren<LeagueWidgetInfo>();
		Assert.Equal(new[] { "Bronze league", "Silver league", "Gold league" }, infoLines.Select(l => l.leagueName.text).ToArray());
		Assert.Equal(new[] { "50", "100", "200" }, infoLines.Select(l => l.leagueBonusValue.text).ToArray());
		Assert.Equal(new[] { "icon_league_bronze", "icon_league_silver", "icon_league_gold" }, infoLines.Select(l => l.leagueIconGO.GetComponent<UISprite>().spriteName).ToArray());
	}

	[Fact]
	public void ALeagueChangeShowsOnceAndAnAlmostOverLeagueWarnsInsteadOfFighting()
	{
		// The server's leagues: silver from 970, so the ELO after a first lost arena battle (980) is
		// silver's, after a second (960) bronze's.
		GameRun.WithServer(delegate(server::GameServer gameServer)
		{
			GameRun.StartInCity();
			PopupLeagues leagues = ShownLeagues(OpenRankings());
			leagues = ShownLeagues(RetreatFromTheArena(leagues.fightButton.gameObject));
			Assert.True(leagues.joinPage.activeSelf);
			Assert.Equal("Silver league", leagues.joinLeagueWidget.leagueName.text);
			Click(leagues.continueButton);
			GameRun.Frames(0.2f);
			Assert.True(leagues.rankingPage.activeSelf);

			// The second battle takes the player down to bronze: the demotion shows, once.
			leagues = ShownLeagues(RetreatFromTheArena(leagues.fightButton.gameObject));
			Assert.True(leagues.promotionPage.activeSelf);
			Assert.Equal("Demoted", leagues.promotionTitleLabel.text);
			Assert.Equal("Bronze league", leagues.promotionLeagueWidget.leagueName.text);
			Click(leagues.continueButton);
			GameRun.Frames(0.2f);
			Assert.True(leagues.rankingPage.activeSelf);
			Assert.Equal("Bronze league", leagues.rankingLeagueWidget.leagueName.text);
		}, ServedRules("leagues", "<definition sku=\"league_bronze\" tidName=\"TID_PVP_LEAGUE_BRONZE\" minScore=\"0\"/>" +
			"<definition sku=\"league_silver\" tidName=\"TID_PVP_LEAGUE_SILVER\" minScore=\"970\"/>"));

		// A season of four minutes is always almost over: the fight button warns instead.
		GameRun.WithServer(delegate(server::GameServer gameServer)
		{
			GameRun.StartInCity();
			Click(ShownLeagues(OpenRankings()).fightButton.gameObject);
			PopupMessage warning = Opened<PopupMessage>();
			Assert.Equal("The season is almost over", warning.title.text);
			Assert.Null(Object.FindObjectOfType<ArenaVSPopup>());
		}, ServedRules("seasons", "<definition sku=\"season_001\" tidName=\"TID_PVP_SEASON_001\" duration=\"240\"/>"));
	}

	[Fact]
	public void DailyMissionsProgressByPvPAreCollectedThenExpireAndRenew()
	{
		GameRun.StartInCity();
		RankingsPopup popup = OpenRankings();
		Click(popup.dailyMissionsTab);
		DailyMissionsBody body = popup.dailyMissionsBody;
		Assert.True(GameRun.Until(() => Widgets(body).Length == 2, 2));
		DailyMissionWidget finish = Widgets(body)[0];
		DailyMissionWidget win = Widgets(body)[1];
		Assert.Equal("Finish 3 arena battles", finish.title.text);
		Assert.Equal("0/3", finish.progressAmount.text);
		Assert.Equal("Win 2 arena battles", win.title.text);
		Assert.False(body.renewButton.activeSelf);

		// Two won arena battles, as CityUI.GoToArena and PvPFightManager report them, each followed
		// by the return to the city (PvPFlowManager.BackInCity), which syncs the progress.
		DailyMissionsController controller = InstanceManager.DailyMissionsController;
		for(int i = 0; i < 2; i++)
		{
			controller.Notify_PvPMatchStarted();
			controller.Notify_PvPBattleDone(true);
			controller.SyncWithServer();
		}
		GameRun.Frames(0.2f);
		Assert.Equal("2/3", finish.progressAmount.text);
		Assert.True(win.collectBtn.activeSelf);
		Assert.False(finish.GetComponent<VALLARAButton>().isEnabled);

		long premium = InstanceManager.MyUserData.premiumCurrency;
		Click(win.gameObject);
		Assert.Equal(premium + 5, InstanceManager.MyUserData.premiumCurrency);
		Assert.True(win.tick.activeSelf);
		Assert.Equal(DailyMission.EState.rewarded, controller.GetDailyMissions().Find(m => m.sku == "dm_pvp_win_001").state);
		// Collected, its button takes no tap: a second one pays nothing.
		Assert.False(GameRun.Click(win.gameObject));

		// The server's board of yesterday: past its 24 hours, so the controller reports the
		// expiry and the board offers a renewal.
		long yesterday = (long)((InstanceManager.RequestNetwork.GetServerTime() - 90000) * 1000);
		controller.OnDailyMissionsReceived(JSON.Parse("{\"status\":\"RUNNING\",\"startingTime\":\"" + yesterday + "\",\"missions\":[" +
			"{\"sku\":\"dm_pvp_finish_001\",\"status\":\"RUNNING\",\"progress\":\"2\"}]}"));
		GameRun.Frames(0.2f);
		Assert.Equal(DailyMissionsEngine.EStatus.expired, controller.GetStatus());
		Assert.True(body.renewButton.activeSelf);
		Assert.Equal("Expired", Widgets(body)[0].stateText.text);

		Click(body.renewButton);
		Assert.True(GameRun.Until(() => controller.GetStatus() == DailyMissionsEngine.EStatus.running && Widgets(body).Length == 2, 2));
		Assert.Equal("0/3", Widgets(body)[0].progressAmount.text);
		Assert.False(body.renewButton.activeSelf);
	}

	[Fact]
	public void SettingsToggleMusicSoundAndAutofireAndTheLanguageReachesTheServer()
	{
		GameRun.StartInCity();
		PassMissionSpeech();
		Click(Object.FindObjectOfType<TopUI>().settingsBtn);
		SettingsUI settings = Opened<SettingsUI>();
		SettingsManager manager = InstanceManager.SettingsManager;
		Assert.True(settings.musicSwitch.value && settings.soundSwitch.value && settings.autofireSwitch.value);

		Click(settings.musicSwitch.gameObject);
		Click(settings.soundSwitch.gameObject);
		Click(settings.autofireSwitch.gameObject);
		Assert.False(manager.IsMusicEnabled());
		Assert.False(manager.IsSoundEnabled());
		Assert.False(manager.IsAutofireEnabled());
		Assert.False(InstanceManager.AudioManager.GetComponent<AudioSource>().isPlaying);
		Click(settings.musicSwitch.gameObject);
		Assert.True(manager.IsMusicEnabled());
		Assert.True(InstanceManager.AudioManager.GetComponent<AudioSource>().isPlaying);

		List<string> sent = new List<string>();
		InstanceManager.RequestNetwork.onGameResponse += (action, response) => sent.Add(action);
		Assert.Equal("English", settings.languageLabel.text);
		Click(settings.transform.Find("root/languageButton").gameObject);
		LanguagesUI languages = Opened<LanguagesUI>();
		UIEventTrigger[] flags = languages.languagesTable.GetComponentsInChildren<UIEventTrigger>();
		Assert.Equal(new[] { "English", "Español" }, flags.Select(f => f.GetComponentInChildren<UILabel>().text).ToArray());
		try
		{
			Click(flags[1].gameObject);
			Assert.Equal("lang_spanish", manager.GetCurrentLanguage());
			Assert.Equal("Sí", Localization.Get("TID_GEN_YES"));
			Assert.DoesNotContain(RequestNetwork.ACTION_LANGUAGE, sent);
			Click(languages.transform.Find("Close").gameObject);
			Assert.True(GameRun.Until(() => sent.Contains(RequestNetwork.ACTION_LANGUAGE), 2));
			Assert.True(GameRun.Until(() => settings.languageLabel.text == "Español", 2));
		}
		finally
		{
			manager.SetCurrentLanguage("lang_english");
		}
	}

	[Fact]
	public void SettingsOpenNotificationsCreditsCommunityLinkDevicesAndThePolicy()
	{
		GameRun.StartInCity();
		// The policy accepted is older than the rules' one: the city shows it with its start
		// popups, after the briefing.
		InstanceManager.SettingsManager.PolicyAccepted(0);
		PassMissionSpeech();
		Click(Opened<PopupPolicy>().transform.Find("Accept").gameObject);
		Assert.False(InstanceManager.SettingsManager.HasToShowNewPolicy());
		Click(Object.FindObjectOfType<TopUI>().settingsBtn);
		SettingsUI settings = Opened<SettingsUI>();

		Click(settings.transform.Find("root/notificationsButton").gameObject);
		NotificationsUI notifications = Opened<NotificationsUI>();
		Assert.Equal(new[] { "Ship repaired", "Ship upgraded" }, notifications.notificationsGrid.GetComponentsInChildren<NotificationItem>().Select(i => i.GetComponentInChildren<UILabel>().text).ToArray());
		Click(notifications.transform.Find("root/Close").gameObject);

		Click(settings.transform.Find("root/creditsButton").gameObject);
		PopupCredits credits = Opened<PopupCredits>();
		Assert.True(GameRun.Until(() => credits.labelsParent.GetComponentsInChildren<UILabel>().Length > 0, 2));
		Click(credits.closeButton);

		Click(settings.transform.Find("root/communityButton").gameObject);
		Click(Opened<PopupCommunity>().closeButton);

		Click(settings.transform.Find("root/linkDevicesButton").gameObject);
		Click(Opened<LinkDevicesUI>().transform.Find("root/Close").gameObject);
		Assert.True(GameRun.Until(() => settings == null, 2));
	}

	[Fact]
	public void ProfileFacebookLoginReachesTheServerThenFriendsSyncAndShareAndInviteRun()
	{
		GameRun.StartInCity();
		PassMissionSpeech();
		Click(Object.FindObjectOfType<TopUI>().profileButton);
		PopupProfile profile = Opened<PopupProfile>();
		Assert.Equal("Captain", profile.playerName.text);
		Assert.Equal("Raven", profile.ridingShipName.text);
		Assert.Equal("Level 1", profile.ridingShipLevel.text);

		List<string> social = new List<string>();
		InstanceManager.RequestNetwork.onSocialResponse += (action, response) => social.Add(action);
		int friendsUpdates = 0;
		InstanceManager.FriendsManager.onFriendsUpdated += () => friendsUpdates++;
		FacebookManager facebook = InstanceManager.FacebookManager;
		Click(profile.playerFace.gameObject);
		Assert.True(GameRun.Until(() => facebook.IsLoggedIn(), 2));
		Assert.Equal(Facebook.Unity.FB.LOCAL_USER_NAME, facebook.userName);
		Assert.True(GameRun.Until(() => friendsUpdates > 0, 2));
		Assert.Equal(new[] { RequestNetwork.ACTION_SOCIAL_ADD, RequestNetwork.ACTION_SOCIAL_MAPPINGS }, social.ToArray());
		Assert.Equal(0, InstanceManager.FriendsManager.GetFriendsPlayingAmount());
		Click(profile.transform.Find("Close").gameObject);

		using(LogCapture log = new LogCapture())
		{
			InstanceManager.PopupManager.OpenInviteFriendsPopup();
			Click(Opened<PopupFriends>().inviteButton);
			GameRun.Frames(0.2f);
			Assert.Contains("AppRequest \"Invite your friends\": \"Join me in the sandstorm!\"", log.Text);
			Assert.Null(Object.FindObjectsOfType<PopupFriends>().FirstOrDefault(p => !p.IsClosed()));

			// After a won arena fight the plunder's Facebook button shares the victory, with the
			// ship's name and the enemy's level. Recording is unsupported: no video is offered (F9).
			PopupPlunder plunder = WinArenaFight();
			Assert.False(GameRun.Click(plunder.everyplayButton));
			Click(plunder.facebookButton);
			Assert.Contains("ShareLink https://www.example.com/news \"Victory over a level 1 enemy!\" \"My Raven won the battle.\"", log.Text);
			Assert.Contains("[Toast] Posted Successfully", log.Text);
		}
	}

	[Fact]
	public void NotificationsAreScheduledOnPauseClearedOnResumeAndFollowTheirSwitches()
	{
		GameRun.StartInCity();
		PassMissionSpeech();
		NotificationsManager notifications = NotificationsManager.Instance;
		Pause(true);
		Assert.Equal(new[] { "0.16", "0.50", "1", "2", "3", "7", "14", "30", "60", "90" }, Scheduled(NotificationsManager.NOTIFICATION_TYPE_INACTIVITY));
		Pause(false);
		Assert.Empty(Scheduled(NotificationsManager.NOTIFICATION_TYPE_INACTIVITY));
		// A notification that is not configurable stays as its rule says.
		notifications.SetNotificationEnabled(NotificationsManager.NOTIFICATION_TYPE_INACTIVITY, false);
		Assert.True(notifications.IsNotificationEnabled(NotificationsManager.NOTIFICATION_TYPE_INACTIVITY));

		Click(Object.FindObjectOfType<TopUI>().settingsBtn);
		Click(Opened<SettingsUI>().transform.Find("root/notificationsButton").gameObject);
		NotificationItem repair = Opened<NotificationsUI>().notificationsGrid.GetComponentsInChildren<NotificationItem>()
			.Single(i => i.notificationKey == NotificationsManager.NOTIFICATION_TYPE_SHIP_REPAIR);
		Click(repair.notificationSwitch.gameObject);
		Assert.False(notifications.IsNotificationEnabled(NotificationsManager.NOTIFICATION_TYPE_SHIP_REPAIR));
		ShipData ship = InstanceManager.MyUserData.currentShip;
		ship.SetHP(50);
		Assert.Empty(Scheduled(NotificationsManager.NOTIFICATION_TYPE_SHIP_REPAIR));
		Click(repair.notificationSwitch.gameObject);
		ship.SetHP(40);
		Assert.Equal(new[] { ship.sku }, Scheduled(NotificationsManager.NOTIFICATION_TYPE_SHIP_REPAIR));

		// The repair sped up in the hangar, the ship is whole before its time: no notification is
		// left for it, after a pause either.
		Click(Opened<NotificationsUI>().transform.Find("root/Close").gameObject);
		Click(Opened<SettingsUI>().closeButton);
		GameRun.Frames(1);
		Click(Object.FindObjectOfType<CityUI>().hangarButton.gameObject);
		GameRun.Frames(2.5f);
		Click(Object.FindObjectOfType<NewHangarUI>().infoPanel.shipOptions.speedUpBtn.gameObject);
		Assert.Equal(ShipData.EState.IDLE, ship.CurrentState);
		Pause(true);
		Pause(false);
		Assert.Empty(Scheduled(NotificationsManager.NOTIFICATION_TYPE_SHIP_REPAIR));
	}

	// ---- helpers ----

	/// <summary>
	/// The app goes to the background (true) or comes back: every script hears it, as in Unity.
	/// </summary>
	private static void Pause(bool _paused)
	{
		foreach(GameObject go in Object.FindObjectsOfType<MonoBehaviour>().Select(m => m.gameObject).Distinct().ToArray())
		{
			go.SendMessage("OnApplicationPause", _paused, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// The skus of the local notifications of the type that the device keeps scheduled.
	/// </summary>
	private static string[] Scheduled(string _type)
	{
		return org.valdemex.localnotifications.UbiNotification.GetScheduledLocalNotifications(_type).ToArray();
	}

	/// <summary>
	/// The popup of the type once it is open (its open animation over).
	/// </summary>
	private static T Opened<T>() where T : Popup
	{
		T popup = null;
		Assert.True(GameRun.Until(() => (popup = Object.FindObjectsOfType<T>().FirstOrDefault(p => !p.IsClosed())) != null && popup.transform.localScale == Vector3.one, 3), typeof(T).Name + " did not open");
		return popup;
	}

	private static DailyMissionWidget[] Widgets(DailyMissionsBody _body)
	{
		return _body.missionsGrid.GetComponentsInChildren<DailyMissionWidget>();
	}

	private static PopupLeagues ShownLeagues(RankingsPopup _popup)
	{
		PopupLeagues leagues = null;
		Assert.True(GameRun.Until(() => (leagues = _popup.leaguesBody.GetComponentInChildren<PopupLeagues>()) != null && !_popup.IsLoadingOn(), 2));
		GameRun.Frames(0.1f);
		return leagues;
	}

	/// <summary>
	/// The city first presents the main mission in a speech, which hides the city's buttons: the
	/// player taps through it and answers "Not now".
	/// </summary>
	private static CityUI PassMissionSpeech()
	{
		CityUI city = Object.FindObjectOfType<CityUI>();
		Assert.True(GameRun.Until(delegate()
		{
			GameRun.TapSpeech(true);
			return city.arenaButton.gameObject.activeInHierarchy;
		}, 10));
		return city;
	}

	/// <summary>
	/// From the fight button, an arena battle that the player leaves by retreat; after its results
	/// the city opens the arena again.
	/// </summary>
	private static RankingsPopup RetreatFromTheArena(GameObject _fightButton)
	{
		Click(_fightButton);
		return BattleJobsTests.RetreatFromTheFight();
	}

	/// <summary>
	/// A folder for the stand-in server to serve, with version 2 of a category's rules.
	/// </summary>
	internal static string ServedRules(string _category, string _definitions)
	{
		string assets = Path.Combine(Path.GetTempPath(), "GameTests", System.Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(assets, "2", "rules"));
		File.WriteAllText(Path.Combine(assets, "2", "rules", _category + ".xml"), "<definitions>" + _definitions + "</definitions>");
		return assets;
	}

	/// <summary>
	/// From the city, arena fights against the computer, fought with the laser (BattleJobsTests)
	/// until one is won (the critical shots fall at random), then the results and the plunder's
	/// free box: the plunder, its share buttons shown.
	/// </summary>
	private static PopupPlunder WinArenaFight()
	{
		bool won = false;
		for(int i = 0; i < 5 && !won; i++)
		{
			GameRun.ClickArenaFight();
			BattleJobsTests.WaitForFight();
			won = BattleJobsTests.FightToTheEnd().winner == InstanceManager.RequestNetwork.i_uid;
			BattleJobsTests.TapThroughTheResults();
			// Lost, the player is back in the city, where the arena opens again.
			Assert.True(won || GameRun.Until(() => Application.loadedLevelName == GameRun.City && Object.FindObjectOfType<RankingsPopup>() != null, 30));
		}
		PopupPlunder plunder = Opened<PopupPlunder>();
		Click(plunder.GetComponentInChildren<PlunderBox>().gameObject);
		Assert.True(GameRun.Until(() => plunder.shareButtons.activeInHierarchy, 5));
		return plunder;
	}

	private static RankingsPopup OpenRankings()
	{
		CityUI city = PassMissionSpeech();
		Click(city.arenaButton.gameObject);
		RankingsPopup popup = null;
		Assert.True(GameRun.Until(() => (popup = Object.FindObjectOfType<RankingsPopup>()) != null && popup.transform.localScale == Vector3.one, 3));
		return popup;
	}

	private static UIToggle SubTab(RankingsPopup _popup, string _name)
	{
		return _popup.leaderboardBody.topPlayerOptions.transform.Find(_name).GetComponent<UIToggle>();
	}

	private static RankingLineWidget[] Lines(RankingsPopup _popup)
	{
		return _popup.playersGrid.GetComponentsInChildren<RankingLineWidget>();
	}

	private static List<string> RecordLeaderboardReplies()
	{
		List<string> actions = new List<string>();
		InstanceManager.RequestNetwork.onLeaderboardResponse += (action, response) => actions.Add(action);
		return actions;
	}

	private static void Click(GameObject _go)
	{
		Assert.True(UICamera.Notify(_go, "OnClick", null), _go.name + " cannot be clicked");
		GameRun.Frames(0.1f);
	}
}
