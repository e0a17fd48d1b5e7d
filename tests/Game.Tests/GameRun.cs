using System;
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

	/// <summary>Starts the game and runs it until the city scene is up; fails after a minute of game time.</summary>
	public static void StartInCity()
	{
		EndPreviousRun();
		Engine.DataPath = Path.Combine(Path.GetTempPath(), "GameTests", Guid.NewGuid().ToString("N"));
		Scenes.Install();
		Application.LoadLevel(BuildSettings.GetSceneByIndex(0));
		if(!Until(() => Application.loadedLevelName == City && InstanceManager.MyUserData != null && UISceneController.Instance != null, 60))
		{
			throw new Exception("The game did not reach the city; it is in " + Application.loadedLevelName);
		}
		Frames(1);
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

	/// <summary>Runs frames of 1/30 s until the condition holds; false when the seconds run out first.</summary>
	public static bool Until(Func<bool> done, float seconds)
	{
		for(float t = 0; t < seconds; t += Program.FrameTime)
		{
			if(done())
			{
				return true;
			}
			Engine.RunFrame(Program.FrameTime);
			if(FrameSleepMs > 0)
			{
				Thread.Sleep(FrameSleepMs);
			}
		}
		return done();
	}

	public static void Frames(float seconds)
	{
		Until(() => false, seconds);
	}
}
