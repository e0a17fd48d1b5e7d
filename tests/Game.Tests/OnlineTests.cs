extern alias server;

using System;
using UnityEngine;
using Xunit;

/// <summary>
/// The online path: with the stand-in server (stubs/GameServer) on the port of the game's "Server
/// Url" setting, the start logs in online and loads the universe from the server. Without it the
/// start falls back offline (StartTests).
/// </summary>
public class OnlineTests
{
	[Fact]
	public void StartLogsInOnlineAndLoadsTheUniverseFromTheServer()
	{
		server::GameServer gameServer = new server::GameServer(GetServerUrl().Port);
		gameServer.Start();
		GameRun.FrameSleepMs = 5;
		try
		{
			GameRun.StartInCity();

			RequestNetwork network = InstanceManager.RequestNetwork;
			Assert.True(network.IsOnline());
			Assert.NotNull(gameServer.FindPlayer(network.i_uid));

			UserData user = InstanceManager.MyUserData;
			Assert.Equal("Captain", user.userName);
			Assert.Equal("ship_dps_001", user.currentShip.sku);
		}
		finally
		{
			GameRun.FrameSleepMs = 0;
			gameServer.Stop();
		}
	}

	/// <summary>
	/// The "Server Url:" line of Resources/debug_config, as RequestNetworkOnline reads it.
	/// </summary>
	private static Uri GetServerUrl()
	{
		TextAsset settings = Resources.Load("debug_config", typeof(TextAsset)) as TextAsset;
		foreach(string line in settings.text.Split('\n'))
		{
			if(line.StartsWith("Server Url:"))
			{
				return new Uri(line.Substring("Server Url:".Length).Trim());
			}
		}
		throw new Exception("No Server Url in debug_config");
	}
}
