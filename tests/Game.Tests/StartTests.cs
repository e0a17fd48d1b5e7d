using Xunit;

/// <summary>
/// Job A1: the start reaches the city with the offline profile loaded.
/// </summary>
public class StartTests
{
	[Fact]
	public void StartLoadsTheOfflineProfileAndTheCity()
	{
		GameRun.StartInCity();

		UserData user = InstanceManager.MyUserData;
		Assert.Equal("Captain", user.userName);
		Assert.Equal(1000, user.softCurrency);
		Assert.Equal(50, user.premiumCurrency);
		Assert.Equal("ship_dps_001", user.currentShip.sku);
		Assert.False(InstanceManager.RequestNetwork.IsOnline());
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<CityUI>());
	}
}
