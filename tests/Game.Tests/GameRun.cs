using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Starts the game the way the host does (its scene table, the first scene of BuildSettings.scenes)
/// on a clean engine and a fresh data folder, and runs frames.
/// </summary>
public static class GameRun
{
	public const string City = "Butchers_01";

	/// <summary>Starts the game and runs it until the city scene is up; fails after a minute of game time.</summary>
	public static void StartInCity()
	{
		InstanceManager.testSceneIsAllowed = true;
		Engine.Reset();
		Engine.DataPath = Path.Combine(Path.GetTempPath(), "GameTests", Guid.NewGuid().ToString("N"));
		Scenes.Install();
		Application.LoadLevel(BuildSettings.GetSceneByIndex(0));
		if(!Until(() => Application.loadedLevelName == City && InstanceManager.MyUserData != null && UISceneController.Instance != null, 60))
		{
			throw new Exception("The game did not reach the city; it is in " + Application.loadedLevelName);
		}
		Frames(1);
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
		}
		return done();
	}

	public static void Frames(float seconds)
	{
		Until(() => false, seconds);
	}
}
