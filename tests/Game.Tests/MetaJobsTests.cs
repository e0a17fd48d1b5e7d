extern alias server;

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs F7-F12: happy moments and the rate prompt, ads, the battle video, analytics, achievements
/// and the merge of accounts, through their stand-ins. The stand-ins log what they are asked, so
/// the log is read here.
/// </summary>
public class MetaJobsTests : IDisposable
{
	private readonly LogCapture log = new LogCapture();

	public void Dispose()
	{
		log.Dispose();
	}

	[Fact]
	public void F7HappyMomentsRunTheirSequenceAndTheRatePromptKeepsItsAnswer()
	{
		GameRun.StartInCity();
		HappyMomentsManager happyMoments = InstanceManager.HappyMomentsManager;
		InstanceManager.MyUserData.FlagsData.SetFlagAsBool("tutorial", "tutorial_TeachShop", false);

		// Nothing before the shop has been taught; the sequence does not move.
		Assert.Null(happyMoments.LaunchHappyMoment());
		Assert.Equal(0, PlayerPrefs.GetInt("HappyMomentsSeqCounter", 0));

		// Settings: intro "R,N". The prompt waits 300 s from the start.
		InstanceManager.FlowManager.PersistFinishTutorial(FlowManager.ETutorialType.TeachShop);
		GameRun.Frames(300);
		SpeechTask rate = happyMoments.LaunchHappyMoment() as SpeechTask;
		bool done = false;
		rate.Perform(() => done = true);
		Assert.True(GameRun.Until(() => UnityEngine.Object.FindObjectsOfType<SpeechOption>().Length == 2, 10));
		SpeechOption later = Array.Find(UnityEngine.Object.FindObjectsOfType<SpeechOption>(), o => o.OptionId == 1);
		Assert.Equal("Later", later.label.text);
		UICamera.Notify(later.gameObject, "OnClick", null);
		Assert.True(GameRun.Until(() => done, 10));
		Assert.Equal(1, PlayerPrefs.GetInt("RATE_GAME_COUNT", 0));
		Assert.Equal(0, PlayerPrefs.GetInt("RATE_GAME_RATED", 0));

		// "N" registers the notifications again, with nothing to show; the answer holds the prompt
		// back for a day.
		Assert.Null(happyMoments.LaunchHappyMoment());
		Assert.Equal(2, PlayerPrefs.GetInt("HappyMomentsSeqCounter", 0));
		Assert.False(PopupRateManager.Instance.NeedsToShowPopup());

		// The main sequence "F,R,N,F" runs to its last entry, then starts over.
		for(int i = 0; i < 3; i++)
		{
			happyMoments.LaunchHappyMoment();
		}
		Assert.Equal(5, PlayerPrefs.GetInt("HappyMomentsSeqCounter", 0));
		happyMoments.LaunchHappyMoment();
		Assert.Equal(2, PlayerPrefs.GetInt("HappyMomentsSeqCounter", 0));
	}

	[Fact]
	public void F8NoAdIsAvailableForTheCityNorForTheRewardedVideo()
	{
		GameRun.StartInCity();
		AdsManager ads = InstanceManager.AdsManager;

		// The profile's config shows ads, and AdColony's rewarded videos. A won arena fight leaves an
		// ad for the city; Chartboost has none, and the city goes on.
		ads.RegisterEvent(AdsManager.AdEventReasons.PvPWin);
		Reload();
		Assert.True(GameRun.Until(() => log.Text.Contains("WarnTaskIntroCityHasFinished"), 10));
		string text = log.Text;
		Assert.True(text.IndexOf("showInterstitial") < text.IndexOf("intertitial failed to be loaded"));
		Assert.False(ads.NeedsToShowAd());

		// The rewarded video is not available: no reward is asked for.
		ads.PlayV4VCAd("ADCOLONY_ZONE_ID", true, true);
		Assert.Contains("V4VC FAILED!", log.Text);
	}

	[Fact]
	public void F9RecordingIsUnsupportedAndTheSharePopupPlaysNothing()
	{
		GameRun.StartInCity();
		RecordingManager recording = RecordingManager.Instance;
		Assert.False(recording.IsRecordingEnabled);

		// A fight starts and ends: nothing is recorded.
		EventManager.Instance.DispatchEvent(EventManager.EventName.StartFight);
		EventManager.Instance.DispatchEvent(EventManager.EventName.EndFight);
		GameRun.Frames(5);
		Assert.DoesNotContain("[Everyplay stand-in]", log.Text);

		// The share offer (as ExternalViewUI shows it): sharing shows nothing, closing tells the battle.
		Popup closed = null;
		PopupEveryplay popup = InstanceManager.PopupFactory.GetEveryplaySharePopup(null, "TID_UI_POPUP_EVERYPLAY_DESC_01", p => closed = p);
		InstanceManager.PopupManager.EnqueuePopup(popup);
		GameRun.Frames(1);
		Assert.Equal("An epic battle! Share the video.", popup.text.text);
		Click(popup.transform.Find("Share").gameObject);
		Assert.DoesNotContain("ShowSharingModal", log.Text);
		Click(popup.transform.Find("Close").gameObject);
		Assert.Same(popup, closed);
	}

	[Fact]
	public void F10MetricsEventsGoToTheAnalyticsAndTheLoadingFunnelIsEncrypted()
	{
		GameRun.StartInCity();
		// The profile's config gives the keys: the start starts the SDKs and a session.
		string text = log.Text;
		Assert.Contains("[NetworkManager] POST http://127.0.0.1:" + GameRun.ServerPort() + "/api/loading/step", text);
		Assert.Contains("[Flurry stand-in] StartSession", text);
		Assert.Contains("[Flurry stand-in] LogEvent 01_START_SESSION", text);
		Assert.Contains("Session_nb=1", text);
		Assert.Contains("[Omniata stand-in] TrackOm 01_START_SESSION", text);
		Assert.Contains("[MAT stand-in] MeasureSession", text);

		using(HttpListener server = new HttpListener())
		{
			server.Prefixes.Add("http://127.0.0.1:" + GameRun.ServerPort() + "/api/loading/");
			server.Start();
			IAsyncResult funnel = server.BeginGetContext(null, null);
			Reload();

			// The loading's end reaches the server encrypted (salt, IV and AES blocks, in base64).
			Assert.True(funnel.AsyncWaitHandle.WaitOne(5000));
			HttpListenerContext context = server.EndGetContext(funnel);
			HttpListenerRequest request = context.Request;
			string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
			context.Response.Close();
			Assert.Equal("POST", request.HttpMethod);
			Assert.Equal("Stand-in", request.Headers["X-Brand"]);
			Assert.DoesNotContain("LOADING", body);
			byte[] sealedBody = Convert.FromBase64String(body);
			Assert.True(sealedBody.Length >= 48 && sealedBody.Length % 16 == 0);
		}
	}

	[Fact]
	public void F11AchievementsReportTheirProgress()
	{
		GameRun.StartInCity();

		// At the start the profile is reported: the dps ship is level 1 of 2; there is no tank.
		Dictionary<string, double> reported = ReportedProgress();
		Assert.Equal(50, reported["ach_dps_level_2"]);
		Assert.False(reported.ContainsKey("ach_tank_level_2"));

		// An upgrade to level 2 (as the hangar's instant upgrade does) completes it.
		ShipData ship = InstanceManager.MyUserData.currentShip;
		ship.StartUpgrade("ship_dps_002", 1f);
		ship.EndUpgrade();
		Assert.Equal(100, reported["ach_dps_level_2"]);

		// Chapters report their percentage.
		ChapterProgress progress = new ChapterProgress();
		progress.Setup("chapter_001", 40);
		EventManager.Instance.DispatchEvent(progress);
		Assert.Equal(40, reported["ach_chapter_001"], 3);
	}

	[Fact]
	public void F12TheMergePopupKeepsTheLocalOrTheCloudGame()
	{
		GameRun.WithServer(delegate(server::GameServer gameServer)
		{
			// A first device signs in on the platform (Google Play): the account holds its game.
			GameRun.StartInCity();
			SignInOnThePlatform();
			Assert.True(GameRun.Until(() => LoginManager.Instance.hasMergedWithExternal(), 2));

			// A second device signs in with the same account: the server refuses, the player picks.
			GameRun.StartInCity();
			SignInOnThePlatform();
			PopupMergingAccounts popup = MergePopup();
			Assert.Equal("Raven", popup.cloudHighestTierShipName.text);
			Assert.Equal("1", popup.cloudHighestTierShipValue.text);
			Assert.Equal("1", popup.localHighestTierShipValue.text);
			Assert.Equal("Load the Google Play game", popup.cloudButtonLabel.text);
			// Keep local: the account is linked to this game in place of the other.
			Click(popup.transform.Find("KeepLocal").gameObject);
			Assert.True(GameRun.Until(() => LoginManager.Instance.hasMergedWithExternal(), 2));
			string secondDevice = LoginManager.Instance.DeviceId;
			long secondGame = InstanceManager.RequestNetwork.i_uid;

			// A third device keeps the cloud game: it plays the second device's game, loaded again.
			GameRun.StartInCity();
			SignInOnThePlatform();
			popup = MergePopup();
			UISceneController city = UISceneController.Instance;
			Click(popup.transform.Find("KeepCloud").gameObject);
			Assert.Equal(secondDevice, LoginManager.Instance.DeviceId);
			Assert.Equal(secondDevice, PlayerPrefs.GetString("LoginManager.DeviceId"));
			WaitForANewCity(city);
			Assert.Equal(secondGame, InstanceManager.RequestNetwork.i_uid);
		});
	}

	/// <summary>The settings' platform button, as the player taps it.</summary>
	private static void SignInOnThePlatform()
	{
		Click(UnityEngine.Object.FindObjectOfType<TopUI>().settingsBtn);
		GameRun.Frames(0.5f);
		Click(InstanceManager.PopupManager.GetLastPopup().transform.Find("root/gameCenterContainer/gameCenterButton").gameObject);
	}

	private static PopupMergingAccounts MergePopup()
	{
		PopupMergingAccounts popup = null;
		Assert.True(GameRun.Until(() => (popup = InstanceManager.PopupManager.GetLastPopup() as PopupMergingAccounts) != null, 5));
		GameRun.Frames(0.5f);
		return popup;
	}

	/// <summary>Loads the game again, as its reload does, back to the city.</summary>
	private static void Reload()
	{
		UISceneController before = UISceneController.Instance;
		InstanceManager.FlowManager.GoToLoading();
		WaitForANewCity(before);
	}

	private static void WaitForANewCity(UISceneController before)
	{
		Assert.True(GameRun.Until(() => UISceneController.Instance != null && UISceneController.Instance != before && Application.loadedLevelName == GameRun.City, 30));
	}

	/// <summary>Progress (0-100) per achievement that PlatformScoreManager keeps to report.</summary>
	private static Dictionary<string, double> ReportedProgress()
	{
		FieldInfo field = typeof(PlatformScoreManager).GetField("reportedProgress", BindingFlags.Instance | BindingFlags.NonPublic);
		return (Dictionary<string, double>)field.GetValue(InstanceManager.ScoreManager);
	}

	/// <summary>Clicks a button of the popup.</summary>
	private static void Click(GameObject button)
	{
		Assert.True(GameRun.Click(button));
		GameRun.Frames(0.5f);
	}
}
