using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs C1-C5: the shop and the purchases, from the shop button and the popups, answered offline.
/// </summary>
public class ShopJobsTests
{
	[Fact]
	public void C1BrowseTheShopAndBuyARoomAShipAndAnSCPack()
	{
		GameRun.StartInQuietCity();
		UserData user = InstanceManager.MyUserData;
		List<string> sent = GameRun.RecordGameActions();

		ShopUI shop = OpenShop();
		Assert.Equal(5, shop.GetComponentsInChildren<UIToggle>().Length);

		// Currencies: SC for PC.
		OpenTab(shop, "TID_SHOP_CATEGORY_CURRENCY");
		Assert.Equal(new[] { "credits_pc_001", "credits_pc_002", "it_sc_pack_001" }, ShownItems(shop));
		UICamera.Notify(ItemBox(shop, "it_sc_pack_001"), "OnClick", null);
		Confirm();
		Assert.Equal(1500, user.softCurrency);
		Assert.Equal(40, user.premiumCurrency);

		// Attack rooms: the laser, bought through its info popup and the confirmation.
		OpenTab(shop, "TID_SHOP_CATEGORY_ATTACK");
		Assert.Equal(new[] { "it_laser_001" }, ShownItems(shop));
		UICamera.Notify(ItemBox(shop, "it_laser_001"), "OnClick", null);
		GameRun.Frames(1);
		PopInfoRoom info = Object.FindObjectOfType<PopInfoRoom>();
		UICamera.Notify(info.sellButton.gameObject, "OnClick", null);
		Confirm();
		Assert.Equal(1300, user.softCurrency);
		Assert.Equal(2, user.inventoryData.GetAmount(InventoryData.EItemType.ROOM, "laser_001"));

		// Ships: one of a type the player has not got, bought from its info popup.
		OpenTab(shop, "TID_SHOP_CATEGORY_SHIPS");
		Assert.Equal(new[] { "it_ship_dps_001", "it_ship_tank_001" }, ShownItems(shop));
		UICamera.Notify(ItemBox(shop, "it_ship_tank_001"), "OnClick", null);
		GameRun.Frames(1);
		UICamera.Notify(Object.FindObjectOfType<PopupInfoShip>().buyButton, "OnClick", null);
		Confirm();
		Assert.Equal(800, user.softCurrency);
		Assert.NotNull(user.GetAvailableShipByType("tank"));
		Assert.Equal(new[] { "purchase/softcurrency", "purchase/room", "purchase/ship" }, sent.Where(a => a.StartsWith("purchase/")));
	}

	[Fact]
	public void C2BuyAndOpenTheFreeRoomPack()
	{
		GameRun.StartInQuietCity();
		UserData user = InstanceManager.MyUserData;
		List<string> sent = GameRun.RecordGameActions();

		// The shop opens on the packs; the free pack is due, in place of the paid pack it replaces.
		ShopUI shop = OpenShop();
		Assert.Equal(new[] { "it_room_pack_001", "it_room_pack_free" }, ShownItems(shop));
		UICamera.Notify(ItemBox(shop, "it_room_pack_free"), "OnClick", null);
		Confirm();
		Assert.Equal(new[] { "purchase/roompack", "roompack/open" }, sent.ToArray());
		Assert.False(InstanceManager.ShopManager.IsFreePack());
		Assert.Equal(2, user.inventoryData.GetAmount(InventoryData.EItemType.ROOM, "laser_001"));
		Assert.Equal(2, user.inventoryData.GetAmount(InventoryData.EItemType.ROOM, "shield_001"));

		// Untouched, the box shows its swipe hint: a finger that moves down across it.
		PopupOpenPack pack = Object.FindObjectOfType<PopupOpenPack>();
		TweenPosition hint = null;
		Assert.True(GameRun.Until(() => (hint = pack.GetComponentInChildren<TweenPosition>()) != null, 4));
		float top = hint.transform.localPosition.y;
		GameRun.Frames(0.5f);
		Assert.True(hint.transform.localPosition.y < top);

		// Touched (back), the hint goes and the box plays its opening: its animation's events
		// burst it and show the pack's rooms.
		PressBack();
		Assert.False(hint.gameObject.activeSelf);
		Assert.True(GameRun.Until(() => Object.FindObjectOfType<PopupOpenPack>() == null, 2));
		GameRun.Frames(0.5f);
		PopupRewardsPack rewards = Object.FindObjectOfType<PopupRewardsPack>();
		Assert.Equal(2, rewards.GetComponentsInChildren<RoomButton>(true).Length);
		Assert.Equal("TID_ROOM_SHIELD_NAME", rewards.roomName.Tid);
		Assert.Equal("TID_UI_POPUP_ROOM_SUPPORT", rewards.roomType.Tid);
		GameRun.Frames(4);
		Assert.Equal("TID_ROOM_LASER_NAME", rewards.roomName.Tid);
		Assert.Equal("TID_UI_POPUP_ROOM_ATTACK", rewards.roomType.Tid);
		Assert.True(rewards.closeButton.activeSelf);
		Click(rewards.closeButton);
		Assert.Null(Object.FindObjectOfType<PopupRewardsPack>());

		// Until the free pack is due again, the paid pack is sold with the time left.
		Assert.Equal(new[] { "it_room_pack_001", "it_room_pack_2b" }, ShownItems(shop));
		Assert.Equal(1000, user.softCurrency);
	}

	[Fact]
	public void C3BuyPremiumCurrencyAndTheStarterPackThroughTheStore()
	{
		GameRun.StartInQuietCity();
		UserData user = InstanceManager.MyUserData;
		ShopUI shop = OpenShop();
		OpenTab(shop, "TID_SHOP_CATEGORY_CURRENCY");

		// The store answers unpaid: the game says so and credits nothing.
		UICamera.Notify(ItemBox(shop, "credits_pc_001"), "OnClick", null);
		GameRun.Frames(1);
		PopupMessage failure = (PopupMessage)InstanceManager.PopupManager.GetLastPopup();
		Assert.Equal(Localization.Get("TID_SHOP_UNABLE_TO_PC_PURCHASE"), failure.text.text);
		Assert.Equal(50, user.premiumCurrency);
		Click(failure.closeButton);

		// Paid (a test's own mark): the server verifies it, then hands the PC over as pending.
		Prime31.GoogleIAB.TestMarkNextPurchasePaid();
		UICamera.Notify(ItemBox(shop, "credits_pc_001"), "OnClick", null);
		GameRun.Frames(1);
		Assert.Equal(150, user.premiumCurrency);
		Assert.Same(shop, InstanceManager.PopupManager.GetLastPopup());
		UICamera.Notify(shop.closeButton, "OnClick", null);
		GameRun.Frames(1);

		// The starter pack, which the profile's config offers: its HUD button opens the offers.
		StarterPackButton button = Object.FindObjectOfType<StarterPackButton>();
		Click(button.gameObject);
		PopupStarterPack offers = Object.FindObjectOfType<PopupStarterPack>();
		Prime31.GoogleIAB.TestMarkNextPurchasePaid();
		Click(offers.m_LeftOffer);
		GameRun.Frames(1);
		Assert.Equal(250, user.premiumCurrency);
		Assert.Equal(3000, user.softCurrency);
	}

	[Fact]
	public void C4PayWithMissingResources()
	{
		GameRun.StartInQuietCity();
		UserData user = InstanceManager.MyUserData;
		ShopUI shop = OpenShop();

		// 400 SC short for the ship: PopupBuySC covers them with 4 PC, and the ship is bought.
		user.softCurrency = 100;
		OpenTab(shop, "TID_SHOP_CATEGORY_SHIPS");
		UICamera.Notify(ItemBox(shop, "it_ship_tank_001"), "OnClick", null);
		GameRun.Frames(1);
		UICamera.Notify(Object.FindObjectOfType<PopupInfoShip>().buyButton, "OnClick", null);
		GameRun.Frames(1);
		PopupBuySC buySC = Object.FindObjectOfType<PopupBuySC>();
		Assert.Equal("4", buySC.m_buyButtonLabel.text);
		Assert.Equal("400", buySC.m_packSCAmount.text);
		// The hidden resource groups leave the coins' group in the middle of the row.
		Assert.False(buySC.m_packR1Group.activeSelf);
		Assert.Equal(0f, buySC.m_packSCGroup.transform.localPosition.x, 1f);
		Click(buySC.transform.FindChild("Buy").gameObject);
		Confirm();
		Assert.NotNull(user.GetAvailableShipByType("tank"));
		Assert.Equal(0, user.softCurrency);
		Assert.Equal(46, user.premiumCurrency);

		// 5 PC short for the SC pack: PopupBuyPC offers the smallest PC pack that covers them;
		// once it is paid, the SC pack can be bought.
		user.premiumCurrency = 5;
		OpenTab(shop, "TID_SHOP_CATEGORY_CURRENCY");
		UICamera.Notify(ItemBox(shop, "it_sc_pack_001"), "OnClick", null);
		GameRun.Frames(1);
		PopupBuyPC buyPC = Object.FindObjectOfType<PopupBuyPC>();
		Assert.Equal("x100", buyPC.m_packPCAmount.text);
		Prime31.GoogleIAB.TestMarkNextPurchasePaid();
		Click(buyPC.transform.FindChild("Buy").gameObject);
		GameRun.Frames(1);
		Assert.Equal(105, user.premiumCurrency);
		UICamera.Notify(ItemBox(shop, "it_sc_pack_001"), "OnClick", null);
		Confirm();
		Assert.Equal(95, user.premiumCurrency);
		Assert.Equal(500, user.softCurrency);
	}

	[Fact]
	public void C5PlunderAfterAWonBattle()
	{
		GameRun.StartInQuietCity();
		UserData user = InstanceManager.MyUserData;
		List<string> sent = GameRun.RecordGameActions();

		// After a won battle the plunder opens as ExternalViewUI opens it, with the extra boxes.
		PopupPlunder plunder = null;
		InstanceManager.PlunderManager.ResetPlundersUsed();
		InstanceManager.PopupFactory.GetPopupPlunderAsync(delegate(Popup popup)
		{
			plunder = (PopupPlunder)popup;
			plunder.SetCreationMode(Popup.ECreationMode.Instantiated);
			plunder.SetupPlunder(true, false, "1", true, false);
			InstanceManager.PopupManager.EnqueuePopup(plunder);
		});
		GameRun.Frames(1);
		PlunderBox[] boxes = plunder.GetComponentsInChildren<PlunderBox>();
		Assert.Equal(3, boxes.Length);

		// The SC box (100 SC) gives the free box and its own: the first elements of their
		// sequences, 50 SC and a common room; the PC box is rolled but missed.
		UICamera.Notify(boxes[1].gameObject, "OnClick", null);
		GameRun.Frames(4);
		Assert.Equal(new[] { "purchase/junkyard" }, sent.ToArray());
		Assert.All(boxes, box => Assert.True(box.isCompleted));
		Assert.Equal(950, user.softCurrency);
		Assert.Equal(3, user.inventoryData.GetAmount(InventoryData.EItemType.ROOM, "laser_001") + user.inventoryData.GetAmount(InventoryData.EItemType.ROOM, "shield_001"));
		PlunderManager.RewardData missed = InstanceManager.PlunderManager.rewardData[2];
		Assert.False(missed.given);
		Assert.Equal("pc", missed.type);
		Assert.Equal(50, user.premiumCurrency);
	}

	// ---- helpers ----

	private static ShopUI OpenShop()
	{
		TopUI top = Object.FindObjectOfType<TopUI>();
		UICamera.Notify(top.shopBtn, "OnClick", null);
		GameRun.Frames(1);
		return InstanceManager.PopupManager.GetShopOpened();
	}

	/// <summary>Clicks the tab of that name.</summary>
	private static void OpenTab(ShopUI shop, string tidName)
	{
		UIToggle tab = shop.GetComponentsInChildren<UIToggle>().First(t => t.GetComponentInChildren<UILocalize>().Key == tidName);
		UICamera.Notify(tab.gameObject, "OnClick", null);
		GameRun.Frames(0.5f);
	}

	private static string[] ShownItems(ShopUI shop)
	{
		List<string> skus = new List<string>();
		foreach(RoomShopButton box in shop.GetComponentsInChildren<RoomShopButton>())
		{
			skus.Add(box.Definition.Get("sku"));
		}
		foreach(PackShopButton box in shop.GetComponentsInChildren<PackShopButton>())
		{
			skus.Add(box.Definition.Get("sku"));
		}
		return skus.ToArray();
	}

	private static GameObject ItemBox(ShopUI shop, string sku)
	{
		foreach(RoomShopButton box in shop.GetComponentsInChildren<RoomShopButton>())
		{
			if(box.Definition.Get("sku") == sku)
			{
				return box.gameObject;
			}
		}
		foreach(PackShopButton box in shop.GetComponentsInChildren<PackShopButton>())
		{
			if(box.Definition.Get("sku") == sku)
			{
				return box.gameObject;
			}
		}
		return null;
	}

	/// <summary>Presses the pay button of the open confirmation.</summary>
	private static void Confirm()
	{
		GameRun.Frames(0.5f);
		PopupMessage popup = (PopupMessage)InstanceManager.PopupManager.GetLastPopup();
		Click(popup.pcButton);
	}

	private static void PressBack()
	{
		Input.SetKeyDown(KeyCode.Escape);
		GameRun.Frames(1);
	}

	/// <summary>Clicks a button of the popup.</summary>
	private static void Click(GameObject button)
	{
		Assert.True(GameRun.Click(button));
		GameRun.Frames(0.5f);
	}
}
