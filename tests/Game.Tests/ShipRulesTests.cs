using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The ship and room rules the hangar jobs rest on: repair and upgrade timing and prices, room slots
/// by type, room upgrade and unbolt costs.
/// </summary>
public class ShipRulesTests
{
	[Fact]
	public void RepairAndUpgradeFollowTheShipDefinitionsOverServerTime()
	{
		GameRun.StartInCity();
		double now = InstanceManager.RequestNetwork.GetServerTime();
		ShipData ship = ShipData.GetShipDataBySku("ship_dps_001");

		// repairTime 600 s for a whole hull of 100 HP; repairPrice 50 SC for a whole hull, rounded up.
		ship.SetHP(39);
		Assert.Equal(ShipData.EState.REPAIRING, ship.CurrentState);
		Assert.Equal(31, ship.GetRepairPrice());
		Assert.InRange(ship.GetTimeToChageState(), 365, 366);
		ship.SetStartRepairingTime(now - 300);
		ship.Update();
		Assert.Equal(89, ship.currentHP);
		Assert.Equal(6, ship.GetRepairPrice());
		ship.SetStartRepairingTime(now - 100);
		ship.Update();
		Assert.Equal(100, ship.currentHP);
		Assert.Equal(ShipData.EState.IDLE, ship.CurrentState);
		Assert.Equal(0, ship.GetRepairPrice());

		// Upgrading: the seconds left in PC (timeToPCRate 60, rounded up); damage does not stop it;
		// at its end the new level's stats and slots, with the rooms kept and full HP.
		ship.StartUpgrade("ship_dps_002", 1800);
		Assert.Equal(30, ship.GetUpgradePrice());
		ship.SetHP(50);
		Assert.Equal(ShipData.EState.UPGRADING, ship.CurrentState);
		ship.EndUpgrade();
		Assert.Equal(2, ship.level);
		Assert.Equal(140, ship.currentHP);
		Assert.Equal(ShipData.EState.IDLE, ship.CurrentState);
		Assert.Equal(new[] { "special_kamikaze_001", "laser_001", "empty_001", "empty_001", "shield_001", "empty_002" }, ship.rooms.Select(r => r.sku));
	}

	[Fact]
	public void RoomsGoToTheSlotsOfTheirTypeUpToTheShipsSlots()
	{
		GameRun.StartInCity();
		ShipData ship = ShipData.GetShipDataBySku("ship_dps_001");

		// Two attack slots and one defense slot, the special first: rooms past a type's slots are
		// left out, whatever their order.
		Assert.False(ship.LoadDistribution("shield_001,laser_001,shield_001,laser_001,laser_001"));
		Assert.Equal(new[] { "special_kamikaze_001", "laser_001", "laser_001", "shield_001" }, ship.rooms.Select(r => r.sku));

		// Free slots are filled with the empty room of their type; an unknown room is refused.
		Assert.False(ship.LoadDistribution("laser_001,no_such_room"));
		Assert.Equal(new[] { "special_kamikaze_001", "laser_001", "empty_001", "empty_002" }, ship.rooms.Select(r => r.sku));

		// A bigger level keeps the rooms of a smaller one in the same types.
		ShipData bigger = ShipData.GetShipDataBySku("ship_dps_003");
		bigger.ApplyRoomDistribution(ship);
		Assert.Equal(new[] { "special_kamikaze_001", "laser_001", "empty_001", "empty_001", "empty_002", "empty_002" }, bigger.rooms.Select(r => r.sku));
	}

	[Fact]
	public void RoomUpgradesAndUnboltsCostWhatTheRoomDefinitionsSay()
	{
		GameRun.StartInCity();
		UserData user = InstanceManager.MyUserData;

		// The upgrade is the room of the same name and tier with the next roomOrder; none past it.
		Assert.Equal("laser_002", PopInfoRoom.FindNextRoomSkuUpgrade("laser_001"));
		Assert.Null(PopInfoRoom.FindNextRoomSkuUpgrade("laser_002"));
		Assert.Null(PopInfoRoom.FindNextRoomSkuUpgrade("shield_001"));

		// Its price, 100 SC and 2 R1: without R1 the missing R1 is paid in PC (r1ToPCRate 10).
		Transaction upgrade = Transaction.GetSoftCurrencyTransaction(-100);
		upgrade.SetOriginalR1Currency(-2);
		Assert.True(upgrade.NeedsToConvertPCIntoResources());
		Assert.Equal(2, upgrade.GetConversionR1Currency());
		Assert.Equal(-1, upgrade.GetConversionPremiumCurrency());

		// Unbolting gives the room's unboltR1-R3; with that R1 the upgrade needs no PC.
		DefinitionNode shield = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", "shield_001");
		Transaction unbolt = Transaction.GetR1CurrencyTransaction(shield.GetAsInt("unboltR1", 0));
		unbolt.JoinRaw(Transaction.GetR2CurrencyRawTransaction(shield.GetAsInt("unboltR2", 0)));
		unbolt.JoinRaw(Transaction.GetR3CurrencyRawTransaction(shield.GetAsInt("unboltR3", 0)));
		unbolt.Perform();
		Assert.Equal(2, user.R1);
		Assert.False(upgrade.NeedsToConvertPCIntoResources());
		upgrade.Perform();
		Assert.Equal(0, user.R1);
		Assert.Equal(900, user.softCurrency);
		Assert.Equal(50, user.premiumCurrency);
	}
}
