extern alias server;

using System.Text.RegularExpressions;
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
		GameRun.WithServer(delegate(server::GameServer gameServer)
		{
			using(LogCapture log = new LogCapture())
			{
				GameRun.StartInCity();

				RequestNetwork network = InstanceManager.RequestNetwork;
				Assert.True(network.IsOnline());
				server::Player player = gameServer.FindPlayer(network.i_uid);
				Assert.NotNull(player);

				UserData user = InstanceManager.MyUserData;
				Assert.Equal("Captain", user.userName);
				Assert.Equal("ship_dps_001", user.currentShip.sku);
				// The login's config is the player's, as offline: Facebook (its app id) is on.
				InstanceManager.FacebookManager.Login();
				Assert.True(GameRun.Until(() => InstanceManager.FacebookManager.IsLoggedIn(), 2));
				// The loading's seven funnel steps, login included, reach the server.
				Assert.True(GameRun.Until(() => Regex.Matches(log.Text, "GameServer\\] api/loading/step 200").Count == 7, 2));

				// The language the player picks is kept with the player's data.
				try
				{
					InstanceManager.SettingsManager.SetCurrentLanguage("lang_spanish");
					InstanceManager.SettingsManager.NotifyCurrentLanguageToServer();
					Assert.True(GameRun.Until(() => server::Player.GetText(player.profile, "language") == "es", 2));
				}
				finally
				{
					InstanceManager.SettingsManager.SetCurrentLanguage("lang_english");
				}
			}
		});
	}
}
