using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the shop jobs rest on: Transaction (raw text, covering shortfalls with PC, Perform),
/// the ship purchase rules, and the free pack and starter pack timers.
/// </summary>
public class ShopRulesTests
{
	[Fact]
	public void TransactionRawTextIsReadAndWrittenBack()
	{
		Transaction t = new Transaction();
		t.JoinRaw("sc:100,pc:-5,rp:faction_a:10,R1:3,room:laser_001:2,it_key:1,rp:faction_a:5,sc:-20");
		Assert.Equal(80, t.GetOriginalSoftCurrency());
		Assert.Equal(-5, t.GetOriginalPremiumCurrency());
		Assert.Equal(15, t.GetRepPoints("faction_a"));
		Assert.Equal(2, t.inventoryData.GetAmount(InventoryData.EItemType.ROOM, "laser_001"));
		Assert.Equal(1, t.inventoryData.GetAmount(InventoryData.EItemType.ITEM, "it_key"));
		Assert.Equal("sc:80,pc:-5,rp:faction_a:15,R1:3,it_key:1,room:laser_001:2", t.GetOriginalRaw());

		// A malformed entry is skipped, the rest applies; the reversed sign turns a reward into a cost.
		Transaction cost = new Transaction();
		cost.JoinRaw("sc,pc:7,room:laser_001", true);
		Assert.Equal("pc:-7", cost.GetOriginalRaw());
	}

	[Fact]
	public void MissingCurrenciesAreCoveredWithPC()
	{
		GameRun.StartInCity();
		UserData user = InstanceManager.MyUserData;
		user.softCurrency = 100;
		user.premiumCurrency = 3;
		user.R1 = 0;

		// Enough SC: nothing to convert.
		Transaction affordable = Transaction.GetSoftCurrencyTransaction(-100);
		Assert.False(affordable.NeedsToConvertPCIntoResources());
		Assert.True(affordable.HasEnoughResources());

		// 150 SC short at 100 SC per PC costs 2 PC (rounded up); 3 R1 short at 10 per PC, 1 more.
		Transaction shortfall = Transaction.GetSoftCurrencyTransaction(-250);
		shortfall.JoinRaw("R1:-3");
		Assert.True(shortfall.NeedsToConvertPCIntoResources());
		Assert.Equal(150, shortfall.GetConversionSoftCurrency());
		Assert.Equal(-100, shortfall.GetFinalSoftCurrency());
		Assert.Equal(-3, shortfall.GetConversionPremiumCurrency());
		Assert.Equal(-3, shortfall.GetFinalPremiumCurrency());
		Assert.True(shortfall.HasEnoughResources());

		// The conversion follows the balance: with 2 PC it cannot be paid.
		user.premiumCurrency = 2;
		Assert.False(shortfall.HasEnoughResources());

		// PC itself is never converted: a PC shortfall is just not enough.
		Transaction pc = Transaction.GetPremiumCurrencyTransaction(-5);
		Assert.False(pc.NeedsToConvertPCIntoResources());
		Assert.False(pc.HasEnoughResources());
	}

	[Fact]
	public void PerformGivesThePlayerTheFinalAmounts()
	{
		GameRun.StartInCity();
		UserData user = InstanceManager.MyUserData;
		user.softCurrency = 100;
		user.premiumCurrency = 10;
		EventCounter currencyUpdates = new EventCounter();
		EventManager.Instance.AddEventListener(EventManager.EventName.UpdateCurrencies, currencyUpdates);

		// 50 SC short: the SC goes to 0 and 1 PC pays the rest; the rooms reach the inventory.
		Transaction t = Transaction.GetSoftCurrencyTransaction(-150);
		t.JoinRaw("room:laser_001:1,room:shield_001:2");
		t.Perform();
		Assert.Equal(0, user.softCurrency);
		Assert.Equal(9, user.premiumCurrency);
		Assert.Equal(2, user.inventoryData.GetAmount(InventoryData.EItemType.ROOM, "laser_001"));
		Assert.Equal(3, user.inventoryData.GetAmount(InventoryData.EItemType.ROOM, "shield_001"));
		Assert.True(t.HasBeenPerformed());
		Assert.Equal(1, currencyUpdates.count);

		// A reward performed without the currency update (as the plunder does) still pays.
		Transaction reward = Transaction.GetTransaction();
		reward.JoinRaw("sc:40,pc:2");
		reward.Perform(false);
		Assert.Equal(40, user.softCurrency);
		Assert.Equal(11, user.premiumCurrency);
		Assert.Equal(1, currencyUpdates.count);
	}

	[Fact]
	public void ShipPurchaseRules()
	{
		GameRun.StartInCity();
		UserData user = InstanceManager.MyUserData;
		List<string> sent = new List<string>();
		InstanceManager.RequestNetwork.onGameResponse += (action, response) => sent.Add(action);

		// One ship per type: the player has the dps ship.
		InstanceManager.ShopManager.BuyShip("it_ship_dps_001", "ship_dps_001");
		GameRun.Frames(1);
		PopupMessage warning = (PopupMessage)InstanceManager.PopupManager.GetLastPopup();
		Assert.Equal(Localization.Get("TID_POPUP_WARNING_SHIP_OWNED_DESC"), warning.text.text);

		// A new type needs a free hangar slot.
		user.hangarSlots = user.availableShips.Count;
		InstanceManager.ShopManager.BuyShip("it_ship_tank_001", "ship_tank_001");
		GameRun.Frames(1);
		PopupMessage noSlot = (PopupMessage)InstanceManager.PopupManager.GetLastPopup();
		Assert.Equal("No Hangar SLOT", noSlot.text.text);

		Assert.Null(user.GetAvailableShipByType("tank"));
		Assert.Equal(1000, user.softCurrency);
		Assert.DoesNotContain("purchase/ship", sent);
	}

	[Fact]
	public void FreePackFollowsItsTimer()
	{
		GameRun.StartInCity();
		ShopManager shopManager = InstanceManager.ShopManager;
		double now = InstanceManager.RequestNetwork.GetServerTime();
		int wait = RulesManager.Instance.GetFreeRoomPackTime();

		// The profile keeps the last free pack in milliseconds.
		shopManager.LoadData(JSON.Parse("{\"lastFreeRoomPack\":\"" + (long)((now - wait - 1) * 1000) + "\"}"));
		Assert.True(shopManager.IsFreePack());
		shopManager.LastFreeRoomPackBoughtAtTimeStamp = now - wait + 2;
		Assert.False(shopManager.IsFreePack());

		// Meanwhile the shop sells the paid pack and counts down; then the free pack takes its place.
		ShopUI shop = InstanceManager.PopupManager.OpenShop(ShopUI.CATEGORY_PACKS);
		GameRun.Frames(0.5f);
		PackShopButton box = FindPack(shop, "room_pack_2b");
		Assert.True(box.timerContainer.activeSelf);
		Assert.Contains(box.timer.text, new[] { "1s", "2s" });
		GameRun.Frames(2);
		Assert.Equal("it_room_pack_free", box.Definition.Get("sku"));
		Assert.False(box.timerContainer.activeSelf);
		Assert.Equal("TID_GENERAL_FREE", box.currencyValue.Tid);
	}

	[Fact]
	public void StarterPackFollowsItsTimer()
	{
		GameRun.StartInCity();
		UserData user = InstanceManager.MyUserData;
		long duration = RulesManager.Instance.GetStarterPackDuration();

		// The first look starts the offer's time.
		Assert.True(user.ShouldSeeStarterPack());
		long now = (long)InstanceManager.RequestNetwork.GetServerTime();
		Assert.InRange(user.timeSinceStartPack, now - 1, now);

		// The HUD button shows the time left of GetStarterPackDuration.
		user.timeSinceStartPack = now - (duration - 3630);
		GameRun.Frames(0.5f);
		StarterPackButton button = Object.FindObjectOfType<StarterPackButton>();
		Assert.Contains(button.timerLabel.text, new[] { "1h 30s", "1h 29s" });

		// Once the time is over the offer and its button go.
		user.timeSinceStartPack = now - duration - 1;
		Assert.False(user.ShouldSeeStarterPack());
		GameRun.Frames(0.5f);
		Assert.Null(Object.FindObjectOfType<StarterPackButton>());

		// A bought pack is not offered again.
		user.timeSinceStartPack = now;
		user.starterPackBought = true;
		Assert.False(user.ShouldSeeStarterPack());
	}

	private static PackShopButton FindPack(ShopUI shop, string context)
	{
		foreach(PackShopButton box in shop.GetComponentsInChildren<PackShopButton>())
		{
			if(box.Definition.Get("sequenceContext") == context)
			{
				return box;
			}
		}
		return null;
	}

	private class EventCounter : EventListener
	{
		public int count;

		public void OnCustomEvent(EventManager.EventName eventName, CustomEvent customEvent)
		{
			count++;
		}
	}
}
