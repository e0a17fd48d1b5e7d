extern alias server;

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
		server::GameServer gameServer = new server::GameServer(GameRun.ServerPort());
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
}
