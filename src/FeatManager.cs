using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;

/// <summary>
/// Feats: the player's counted deeds (battles, room upgrades, pack purchases) kept in a FeatLogData
/// tree, and the feat currencies (FC) read from it, which unlock the tuning items priced in FC.
/// </summary>
public class FeatManager
{
	/// <summary>
	/// A feat price: so much of one feat currency.
	/// </summary>
	public class PriceFC
	{
		public string currencySku;
		public long amount;
	}

	public delegate void OnCatalogChecked();

	/// <summary>
	/// The "feats" definition of a feat currency holds its query: a comma-separated path in the log,
	/// "any" matching every branch.
	/// </summary>
	private const string FEATS_CATEGORY = "feats";

	private const string LOG_BATTLE = "battle";
	private const string LOG_PVE = "pve";
	private const string LOG_PVP = "pvp";
	private const string LOG_WON = "won";
	private const string LOG_LOST = "lost";
	private const string LOG_ROOM_UPGRADE = "roomUpgrade";
	private const string LOG_ROOM_PACK = "roomPack";

	private static readonly string[] TUNING_CATEGORIES = { "ship_skins", "ship_parts" };

	private FeatLogData featLog = new FeatLogData();
	/// <summary>
	/// Set when a feat is counted; Update then looks for tuning items that became affordable.
	/// </summary>
	private bool catalogDirty = false;

	public FeatManager()
	{
		featLog.LoadData(null);
	}

	/// <summary>
	/// Loads the profile's "featStats" tree.
	/// </summary>
	public void LoadData(JSONNode _data)
	{
		featLog.LoadData(_data);
		catalogDirty = true;
	}

	public void Destroy()
	{
		featLog.Clear();
		catalogDirty = false;
	}

	/// <summary>
	/// Marks as new the tuning items whose feat price has just been reached.
	/// </summary>
	public void Update()
	{
		if(!catalogDirty || !DefinitionsManager.Instance.IsReady())
		{
			return;
		}
		catalogDirty = false;

		List<DefinitionNode> reached = GetReachedCatalogItems();
		for(int i = 0; i < reached.Count; i++)
		{
			AddTuningExclamation(reached[i]);
		}
	}

	#region Notifications
	/// <summary>
	/// Counts a finished battle: battle/pve|pvp/won|lost/ship sku/enemy sku.
	/// </summary>
	public void NotifyBattleEnd(bool _isPvE, bool _won, string _shipSku, string _enemySku)
	{
		AddOne(new string[] { LOG_BATTLE, _isPvE ? LOG_PVE : LOG_PVP, _won ? LOG_WON : LOG_LOST, KeyOf(_shipSku), KeyOf(_enemySku) });
	}

	/// <summary>
	/// Counts a room upgrade: roomUpgrade/new room sku.
	/// </summary>
	public void NotifyUpgradeRoom(string _roomSku)
	{
		AddOne(new string[] { LOG_ROOM_UPGRADE, KeyOf(_roomSku) });
	}

	public void NotifyPurchaseRoomPack()
	{
		AddOne(new string[] { LOG_ROOM_PACK });
	}
	#endregion

	#region Feat currencies
	/// <summary>
	/// "sku:amount" to a PriceFC.
	/// </summary>
	public PriceFC RawPriceFCToPriceFC(string _rawPriceFC)
	{
		PriceFC price = new PriceFC();
		price.currencySku = string.Empty;
		if(!string.IsNullOrEmpty(_rawPriceFC))
		{
			string[] fields = _rawPriceFC.Split(':');
			price.currencySku = fields[0].Trim();
			if(fields.Length > 1)
			{
				long.TryParse(fields[1].Trim(), out price.amount);
			}
		}
		return price;
	}

	/// <summary>
	/// How much of a feat currency the player has earned: the log total under its query.
	/// </summary>
	public long GetCurrentFC(string _currencySku)
	{
		return featLog.GetAmount(GetQuery(_currencySku));
	}

	public bool CanRawPriceFCBePaid(string _rawPriceFC)
	{
		PriceFC price = RawPriceFCToPriceFC(_rawPriceFC);
		return GetCurrentFC(price.currencySku) >= price.amount;
	}

	/// <summary>
	/// Gives the player every skin and part whose feat price is reached and not owned yet (sent to
	/// the server as a tuning purchase paid in FC), then calls back.
	/// </summary>
	public void CheckCatalog(OnCatalogChecked _onDone)
	{
		List<DefinitionNode> reached = GetReachedCatalogItems();
		InventoryData inventory = InstanceManager.MyUserData.inventoryData;
		for(int i = 0; i < reached.Count; i++)
		{
			DefinitionNode def = reached[i];
			string itemSku = def.Get("sku");
			Transaction tr = Transaction.GetPriceFCTransaction(def.Get("priceFC"));
			InstanceManager.RequestNetwork.BuyTuningItem(itemSku, tr);
			inventory.AddAmount(InventoryData.EItemType.TUNING, itemSku, 1, true);
			AddTuningExclamation(def);
		}

		if(_onDone != null)
		{
			_onDone();
		}
	}
	#endregion

	#region Internals
	private void AddOne(string[] _path)
	{
		featLog.SetAmount(_path, featLog.GetAmount(_path) + 1);
		catalogDirty = true;
	}

	private static string KeyOf(string _sku)
	{
		return string.IsNullOrEmpty(_sku) ? "none" : _sku;
	}

	private string[] GetQuery(string _currencySku)
	{
		DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory(FEATS_CATEGORY, _currencySku);
		string query = (def != null) ? def.Get("query") : null;
		if(string.IsNullOrEmpty(query))
		{
			query = _currencySku;
		}
		string[] path = query.Split(',');
		for(int i = 0; i < path.Length; i++)
		{
			path[i] = path[i].Trim();
		}
		return path;
	}

	/// <summary>
	/// Skins and parts priced in FC, not owned, whose price is reached.
	/// </summary>
	private List<DefinitionNode> GetReachedCatalogItems()
	{
		List<DefinitionNode> result = new List<DefinitionNode>();
		UserData userData = InstanceManager.MyUserData;
		if(userData == null)
		{
			return result;
		}
		for(int c = 0; c < TUNING_CATEGORIES.Length; c++)
		{
			foreach(DefinitionNode def in DefinitionsManager.Instance.GetDefinitions(TUNING_CATEGORIES[c]).Values)
			{
				if(def.Has("priceFC")
				   && userData.inventoryData.GetAmount(InventoryData.EItemType.TUNING, def.Get("sku")) <= 0
				   && CanRawPriceFCBePaid(def.Get("priceFC")))
				{
					result.Add(def);
				}
			}
		}
		return result;
	}

	private void AddTuningExclamation(DefinitionNode _def)
	{
		TuningManager tuning = InstanceManager.TuningManager;
		if(tuning == null)
		{
			return;
		}
		if(_def.Has("partType"))
		{
			tuning.AddPartExclamation(_def);
		}
		else
		{
			tuning.AddSkinExclamation(_def.Get("sku"));
		}
	}
	#endregion
}
