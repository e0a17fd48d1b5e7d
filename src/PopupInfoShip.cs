/*
 * Shows a ship's stats and its shop item once SetShipInfo is called, and buys that item through
 * ShopManager. SetShipInfo stores the ship and the item sku; a null ship or definition returns
 * before any label, the sku or the buy button is set. The buy handler closes the popup before
 * starting the purchase.
 */
using UnityEngine;

/// <summary>
/// Shop information about a ship: name, level, power, hull, energy and slots, its description and
/// price, with a button that buys it.
/// </summary>
public class PopupInfoShip : Popup
{
	public UILabel nameLabel;
	public UILabel levelLabel;
	public UILabel powerLabel;
	public UILabel hpLabel;
	public UILabel energyLabel;
	public UILabel attackRoomsLabel;
	public UILabel defenseRoomsLabel;
	public UILabel dronesLabel;
	public UILabel descriptionLabel;
	public UILabel priceLabel;
	public UITexture shipTexture;
	public GameObject buyButton;
	public GameObject closeButton;

	private ShipData ship;
	private string itemSku;

	protected override void Start()
	{
		base.Start();
		UIEventListener.Get(buyButton).onClick += OnBuyButton;
		UIEventListener.Get(closeButton).onClick += OnCloseButton;
	}

	public void SetShipInfo(ShipData _ship)
	{
		ship = _ship;
		if(ship == null || ship.shipDefinition == null)
		{
			return;
		}

		nameLabel.Tid = ship.shipDefinition.Get("tidName");
		levelLabel.Tid = "TID_HANGAR_SHIP_LEVEL";
		// The level goes into parameter 0 of the level text.
		levelLabel.SetUParamText(0, ship.level.ToString());
		powerLabel.text = ship.GetShipPower().ToString();
		hpLabel.text = ship.maxHP.ToString();
		energyLabel.text = ship.maxEnergy.ToString();
		attackRoomsLabel.text = ship.maxAttackRooms.ToString();
		defenseRoomsLabel.text = ship.maxDefenseRooms.ToString();
		dronesLabel.text = ship.maxDrones.ToString();
		MyUtils.LoadTexture(RulesManager.Instance.GetShipIconTexturePath(ship.shipDefinition), shipTexture);

		DefinitionNode item = ship.ItemDefiniton;
		// A null sku keeps the buy button hidden and makes the buy handler do nothing.
		itemSku = (item != null) ? item.Get("sku") : null;
		descriptionLabel.Tid = (item != null) ? item.Get("tidDesc") : string.Empty;
		// Soft currency wins: an item with both priceSC and pricePC shows priceSC. With neither,
		// or with no item, the label shows the free text.
		if(item != null && item.Has("priceSC"))
		{
			priceLabel.text = item.Get("priceSC");
		}
		else if(item != null && item.Has("pricePC"))
		{
			priceLabel.text = item.Get("pricePC");
		}
		else
		{
			priceLabel.Tid = "TID_GENERAL_FREE";
		}
		// A ship already owned, or locked, cannot be bought here.
		buyButton.SetActive(itemSku != null && InstanceManager.MyUserData.GetAvailableShipByType(ship.type) == null && ship.IsUnlocked());
	}

	private void OnBuyButton(GameObject _go)
	{
		if(itemSku != null)
		{
			Close();
			InstanceManager.ShopManager.BuyItem(itemSku, true);
		}
	}

	private void OnCloseButton(GameObject _go)
	{
		Close();
	}
}
