extern alias server;

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;

/// <summary>
/// Starts the game the way the host does (its scene table, the first scene of BuildSettings.scenes)
/// on a clean engine and a fresh data folder, and runs frames.
/// </summary>
public static class GameRun
{
	public const string City = "Butchers_01";

	/// <summary>
	/// Real milliseconds each frame of Until waits (0: none). Tests that talk to the stand-in server
	/// set it, so the answers, which come on other threads, arrive between frames as in the host.
	/// </summary>
	public static int FrameSleepMs = 0;

	/// <summary>
	/// Starts the game and runs it until the city scene is up; fails after a minute of game time and
	/// of real time (Until). The profile is a new player's: unless _newPlayer, each time it is loaded,
	/// before the city's flow reads it, the player is made one past the start (PassTheStart). A new
	/// device unless _sameDevice: then the last run's data folder (the device id) is kept.
	/// </summary>
	public static void StartInCity(bool _newPlayer = false, bool _sameDevice = false)
	{
		EndPreviousRun();
		if(!_sameDevice)
		{
			Engine.DataPath = Path.Combine(Path.GetTempPath(), "GameTests", Guid.NewGuid().ToString("N"));
		}
		Scenes.Install();
		if(!_newPlayer)
		{
			EventManager.Instance.AddEventListener(EventManager.EventName.OnUniverseLoaded, new Listener(e => PassTheStart()));
		}
		Application.LoadLevel(BuildSettings.GetSceneByIndex(0));
		if(!Until(() => Application.loadedLevelName == City && InstanceManager.MyUserData != null && UISceneController.Instance != null, 60))
		{
			throw new Exception("The game did not reach the city; it is in " + Application.loadedLevelName);
		}
		Frames(1);
	}

	/// <summary>
	/// The tutorials played (those of the content, and the hangar's fleet one, which it teaches
	/// though the content does not define it) and the policy accepted.
	/// </summary>
	private static void PassTheStart()
	{
		List<string> tutorials = new List<string>(DefinitionsManager.Instance.GetDefinitions("tutorials").Keys) { "tutorial_TeachFleet" };
		foreach(string sku in tutorials)
		{
			InstanceManager.MyUserData.FlagsData.SetFlagAsBool(UserData.TUTORIAL_CATEGORY, sku, true);
		}
		InstanceManager.SettingsManager.PolicyAccepted(RulesManager.Instance.GetPolicyVersion());
	}

	/// <summary>
	/// Starts in the city, then plays through the speeches and flow tasks the city opens with (the
	/// first mission's briefing), answering each with its first option, so the city's buttons are
	/// free.
	/// </summary>
	public static void StartInQuietCity(bool _sameDevice = false)
	{
		StartInCity(_sameDevice: _sameDevice);
		Frames(3);
		PlaySpeeches();
	}

	/// <summary>Taps through the speeches being played, taking each speech's first option.</summary>
	public static void PlaySpeeches()
	{
		for(int i = 0; i < 100 && (UISceneController.Instance.IsASpeechMissionBeingPlayed() || UISceneController.Instance.IsThereFlowTasksPending()); i++)
		{
			TapSpeech(false);
			Frames(0.5f);
		}
	}

	/// <summary>
	/// One tap on the speech being played: its first (or last) option when options show, otherwise
	/// the speech itself, to move to its next line.
	/// </summary>
	public static void TapSpeech(bool lastOption)
	{
		SpeechOption[] options = UnityEngine.Object.FindObjectsOfType<SpeechOption>();
		if(options.Length > 0)
		{
			UICamera.Notify(options[lastOption ? options.Length - 1 : 0].gameObject, "OnClick", null);
		}
		else
		{
			TapSpeechPlayer();
		}
	}

	/// <summary>A tap on the mission speech playing: its tap collider, or the reward it shows.</summary>
	public static void TapSpeechPlayer()
	{
		SpeechPlayerMission player = UnityEngine.Object.FindObjectOfType<SpeechPlayerMission>();
		if(player != null && !Click(player.tapCollider))
		{
			foreach(SpeechBodyView body in UnityEngine.Object.FindObjectsOfType<SpeechBodyView>())
			{
				Transform tap = body.transform.Find("Tap");
				if(tap != null)
				{
					Click(tap.gameObject);
				}
			}
		}
	}

	/// <summary>A tap on the object: it runs what its prefab or scene wires; false when the tap is refused.</summary>
	public static bool Click(GameObject button)
	{
		return UICamera.Notify(button, "OnClick", null);
	}

	/// <summary>From the city, the arena's fight: its button, the players tab, then the tab's fight button.</summary>
	public static void ClickArenaFight()
	{
		RankingsPopup rankings = null;
		Click(UnityEngine.Object.FindObjectOfType<CityUI>().arenaButton.gameObject);
		Until(() => (rankings = UnityEngine.Object.FindObjectOfType<RankingsPopup>()) != null, 3);
		Click(rankings.topPlayerTab);
		Until(() => rankings.leaderboardBody.gameObject.activeInHierarchy, 3);
		Click(rankings.leaderboardBody.fightBtn.gameObject);
	}

	/// <summary>Drags a button (of the room inventory) and drops it over another button.</summary>
	public static void Drag(GameObject _from, GameObject _over)
	{
		Camera uiCamera = NGUITools.FindCameraForLayer(_from.layer);
		Input.SetMousePosition(uiCamera.WorldToViewportPoint(_over.transform.position));
		UICamera.Notify(_from, "OnPress", true);
		UICamera.Notify(_from, "OnDrag", new Vector2(0f, 10f));
		Frames(0.2f);
		UICamera.Notify(_from, "OnPress", false);
		Frames(0.5f);
	}

	/// <summary>The game actions the network answers from now on, in order.</summary>
	public static List<string> RecordGameActions()
	{
		List<string> actions = new List<string>();
		InstanceManager.RequestNetwork.onGameResponse += (action, response) => actions.Add(action);
		return actions;
	}

	/// <summary>
	/// Runs the body against the stand-in server on the Server Url port (serving the assets folder,
	/// if given), with frames a few real milliseconds apart so its answers, which come on other
	/// threads, arrive between them; then stops it.
	/// </summary>
	public static void WithServer(Action<server::GameServer> _body, string _assets = null)
	{
		server::GameServer gameServer = new server::GameServer(ServerPort(), null, _assets);
		gameServer.Start();
		FrameSleepMs = 5;
		try
		{
			_body(gameServer);
		}
		finally
		{
			FrameSleepMs = 0;
			gameServer.Stop();
		}
	}

	/// <summary>The port of the game's server setting (the "Server Url" line of debug_config).</summary>
	public static int ServerPort()
	{
		TextAsset settings = Resources.Load("debug_config", typeof(TextAsset)) as TextAsset;
		foreach(string line in settings.text.Split('\n'))
		{
			if(line.StartsWith("Server Url:"))
			{
				return new Uri(line.Substring("Server Url:".Length).Trim()).Port;
			}
		}
		throw new Exception("No Server Url in debug_config");
	}

	/// <summary>
	/// Ends the last test's game as the app would quit (OnApplicationQuit tears the services down),
	/// clears the engine, and then, as a new process would, drops the singletons and the shutdown
	/// flags that statics keep.
	/// </summary>
	static void EndPreviousRun()
	{
		Application.Quit();
		Engine.Reset();
		foreach(Type type in typeof(InstanceManager).Assembly.GetTypes())
		{
			foreach(FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if(field.IsLiteral || field.IsInitOnly || type.ContainsGenericParameters)
				{
					continue;
				}
				if(field.FieldType == type)
				{
					field.SetValue(null, null);
				}
				else if(field.Name == "isShuttingDown")
				{
					field.SetValue(null, false);
				}
			}
		}
		InstanceManager.testSceneIsAllowed = true;
	}

	/// <summary>
	/// Runs frames of 1/30 s until the condition holds; false when the seconds run out first. An answer
	/// from another thread (a request's, the server's) can come late on a busy machine, so when the game's
	/// seconds are out, frames go on at the host's pace until as many real seconds have passed.
	/// </summary>
	public static bool Until(Func<bool> done, float seconds)
	{
		System.Diagnostics.Stopwatch real = System.Diagnostics.Stopwatch.StartNew();
		for(float t = 0; t < seconds || real.Elapsed.TotalSeconds < seconds; t += Program.FrameTime)
		{
			if(done())
			{
				return true;
			}
			Frame(t < seconds ? FrameSleepMs : (int)(Program.FrameTime * 1000));
		}
		return done();
	}

	public static void Frames(float seconds)
	{
		for(float t = 0; t < seconds; t += Program.FrameTime)
		{
			Frame(FrameSleepMs);
		}
	}

	private static void Frame(int _sleepMs)
	{
		Engine.RunFrame(Program.FrameTime);
		if(_sleepMs > 0)
		{
			Thread.Sleep(_sleepMs);
		}
	}

	/// <summary>An event listener that hands each event to a callback.</summary>
	public sealed class Listener : EventListener
	{
		private readonly Action<CustomEvent> action;

		public Listener(Action<CustomEvent> _action)
		{
			action = _action;
		}

		public void OnCustomEvent(EventManager.EventName _type, CustomEvent _ev)
		{
			action(_ev);
		}
	}
}
