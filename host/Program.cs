using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

/// <summary>
/// The start: installs the scene table, loads the first scene of BuildSettings.scenes and runs frames
/// in real time until the game quits or the given number of seconds (default 30) has passed; then the
/// game hears OnApplicationQuit and the process ends.
/// </summary>
public static class Program
{
	public const float FrameTime = 1f / 30f;

	public static int Main(string[] args)
	{
		double seconds = args.Length > 0 ? double.Parse(args[0], CultureInfo.InvariantCulture) : 30;

		Scenes.Install();
		Application.LoadLevel(BuildSettings.GetSceneByIndex(0));

		Stopwatch clock = Stopwatch.StartNew();
		int frames = 0;
		while(!Engine.QuitRequested && clock.Elapsed.TotalSeconds < seconds)
		{
			Engine.RunFrame(FrameTime);
			frames++;
			int wait = (int)(frames * FrameTime * 1000 - clock.ElapsedMilliseconds);
			if(wait > 0)
			{
				Thread.Sleep(wait);
			}
		}

		string end = Engine.QuitRequested ? "quit by the game" : "time is up";
		if(!Engine.QuitRequested)
		{
			Application.Quit();
		}
		Console.WriteLine("Host: " + frames + " frames, " + end + ", last scene " + Application.loadedLevelName);
		// As the player does on quit, the process ends with the game's threads in it.
		Environment.Exit(0);
		return 0;
	}
}
