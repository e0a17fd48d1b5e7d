using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using SimpleJSON;

/// <summary>
/// One ship, the player's or an opponent's: its level definition, HP repaired over server time, the
/// upgrade timer, the rooms ([0] is the special slot, then the attack slots, then the defense slots),
/// the skin and the five parts.
/// </summary>
public class ShipData
{
	public enum EState
	{
		IDLE,
		REPAIRING,
		UPGRADING
	}

	public delegate void Callback(GameObject go, int callbackId);

	private const string CATEGORY_SHIPS = "ships";
	private const int NUM_PARTS = 5;

	// Keys of a ship entry in the profile (UserData "ships") and in a PvP shipConfig.
	private const string ATT_SID = "sid";
	private const string ATT_SKU = "sku";
	private const string ATT_HP = "hp";
	private const string ATT_REPAIR_TIME = "repairTime";
	private const string ATT_UPGRADE_SKU = "upgradeSku";
	private const string ATT_UPGRADE_START = "upgradeStart";
	private const string ATT_UPGRADE_END = "upgradeEnd";
	private const string ATT_ROOMS = "rooms";
	private const string ATT_SKIN = "skin";
	private const string ATT_PARTS = "parts";

	public int sid;
	public string sku;
	public string type;
	public int level;
	public DefinitionNode shipDefinition;
	/// <summary>
	/// The ship definition being upgraded to while UPGRADING, else null.
	/// </summary>
	public string upgradeSku;
	public int currentHP;
	public int maxHP;
	public int maxEnergy;
	public int maxAttackRooms;
	public int maxDefenseRooms;
	public int maxDrones;
	public float criticalShipChance;
	public List<RoomData> rooms = new List<RoomData>();
	/// <summary>
	/// While true the repair does not advance; the time paused does not count.
	/// </summary>
	public bool repairingPaused = false;

	private EState currentState = EState.IDLE;
	private List<RoomData> specials = new List<RoomData>();
	private string skin = string.Empty;
	private string[] parts = new string[NUM_PARTS];
	private bool hpIsFrozen = false;
	/// <summary>
	/// Server time (seconds) up to which the repair has been applied to currentHP.
	/// </summary>
	private double lastRepairTime;
	/// <summary>
	/// Repaired HP not yet whole.
	/// </summary>
	private double repairedFraction;
	private double upgradeStartTime;
	private double upgradeEndTime;
	private int latestPrice = -1;
	private DefinitionNode itemDefinition;
	private Dictionary<int, LoadConfig> loadings = new Dictionary<int, LoadConfig>();
	private static int nextLoadingId = 0;

	private struct LoadConfig
	{
		public long owner;
		public Callback callback;
		public int id;
	}

	public ShipData()
	{
		for(int i = 0; i < NUM_PARTS; i++)
		{
			parts[i] = string.Empty;
		}
	}

	public EState CurrentState
	{
		get
		{
			return currentState;
		}
	}

	/// <summary>
	/// The shop item that sells this ship (its type's item when this level has none of its own).
	/// </summary>
	public DefinitionNode ItemDefiniton
	{
		get
		{
			if(itemDefinition == null || itemDefinition.Get("useAction") != sku)
			{
				itemDefinition = FindItemDefinition();
			}
			return itemDefinition;
		}
	}

	#region Loading
	public static ShipData GetShipDataBySku(string _sku)
	{
		ShipData ship = new ShipData();
		ship.LoadDataFromSku(_sku, true);
		return (ship.shipDefinition != null) ? ship : null;
	}

	/// <summary>
	/// Loads the "ships" definition of that sku; with _loadDefaultRooms the rooms are the
	/// definition's defaultRooms, else the slots are left empty.
	/// </summary>
	public void LoadDataFromSku(string _sku, bool _loadDefaultRooms)
	{
		DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory(CATEGORY_SHIPS, _sku);
		if(def == null)
		{
			Debug.LogError("ShipData: cannot find ship " + _sku);
			return;
		}
		LoadDataFromDefinition(def, _loadDefaultRooms);
	}

	/// <summary>
	/// Takes the stats, specials, default skin and parts of a level definition. HP starts full and
	/// the ship idle.
	/// </summary>
	public void LoadDataFromDefinition(DefinitionNode _def, bool _loadDefaultRooms)
	{
		ApplyDefinition(_def);

		currentHP = maxHP;
		currentState = EState.IDLE;
		upgradeSku = null;
		repairedFraction = 0;

		skin = _def.Get("defaultSkin") ?? string.Empty;
		for(int i = 0; i < NUM_PARTS; i++)
		{
			parts[i] = string.Empty;
		}
		string defaultParts = _def.Get("defaultParts");
		if(!string.IsNullOrEmpty(defaultParts))
		{
			string[] partSkus = defaultParts.Split(',');
			for(int i = 0; i < partSkus.Length && i < NUM_PARTS; i++)
			{
				parts[i] = partSkus[i].Trim();
			}
		}

		rooms.Clear();
		if(_loadDefaultRooms)
		{
			if(!LoadDistribution(_def.Get("defaultRooms")))
			{
				Debug.LogError("ShipData: wrong defaultRooms in ship " + sku);
			}
		}
		else
		{
			PlaceRooms(null, null);
		}
	}

	/// <summary>
	/// Fills the slots from a comma-separated list of room skus, attack and defense rooms in order;
	/// a special room in the list takes slot 0. False when a sku is unknown or a category has more
	/// rooms than slots (those rooms are left out).
	/// </summary>
	public bool LoadDistribution(string _distribution)
	{
		bool valid = true;
		List<RoomData> list = new List<RoomData>();
		RoomData special = null;
		if(!string.IsNullOrEmpty(_distribution))
		{
			string[] skus = _distribution.Split(',');
			for(int i = 0; i < skus.Length; i++)
			{
				RoomData room = CreateRoom(skus[i].Trim());
				if(room == null)
				{
					valid = false;
				}
				else if(room.IsSpecial())
				{
					special = room;
				}
				else
				{
					list.Add(room);
				}
			}
		}
		return PlaceRooms(special, list) && valid;
	}

	/// <summary>
	/// Reads a ship entry: {sid, sku, hp, repairTime, upgradeSku, upgradeStart, upgradeEnd, rooms[],
	/// skin, parts[]}; only sku is required.
	/// </summary>
	public void LoadData(JSONNode _data)
	{
		if(_data == null)
		{
			return;
		}

		sid = _data[ATT_SID].AsInt;
		string shipSku = _data[ATT_SKU].Value;
		DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory(CATEGORY_SHIPS, shipSku);
		if(def == null)
		{
			Debug.LogError("ShipData: cannot find ship " + shipSku);
			return;
		}
		LoadDataFromDefinition(def, _data[ATT_ROOMS] == null);

		if(_data[ATT_ROOMS] != null)
		{
			JSONArray roomsData = _data[ATT_ROOMS].AsArray;
			List<RoomData> list = new List<RoomData>();
			RoomData special = null;
			for(int i = 0; roomsData != null && i < roomsData.Count; i++)
			{
				RoomData room = CreateRoom(roomsData[i].Value);
				if(room != null)
				{
					if(room.IsSpecial())
					{
						special = room;
					}
					else
					{
						list.Add(room);
					}
				}
			}
			if(!PlaceRooms(special, list))
			{
				Debug.LogWarning("ShipData: ship " + sid + " has more rooms than slots");
			}
		}

		if(_data[ATT_SKIN] != null)
		{
			skin = _data[ATT_SKIN].Value;
		}
		if(_data[ATT_PARTS] != null)
		{
			JSONArray partsData = _data[ATT_PARTS].AsArray;
			for(int i = 0; partsData != null && i < partsData.Count && i < NUM_PARTS; i++)
			{
				parts[i] = partsData[i].Value;
			}
		}

		double now = GetServerTime();
		currentHP = maxHP;
		if(_data[ATT_HP] != null)
		{
			currentHP = Mathf.Clamp(_data[ATT_HP].AsInt, 0, maxHP);
		}
		lastRepairTime = (_data[ATT_REPAIR_TIME] != null) ? _data[ATT_REPAIR_TIME].AsDouble : now;

		string upgradingTo = (_data[ATT_UPGRADE_SKU] != null) ? _data[ATT_UPGRADE_SKU].Value : null;
		if(!string.IsNullOrEmpty(upgradingTo))
		{
			upgradeSku = upgradingTo;
			upgradeStartTime = (_data[ATT_UPGRADE_START] != null) ? _data[ATT_UPGRADE_START].AsDouble : now;
			upgradeEndTime = (_data[ATT_UPGRADE_END] != null) ? _data[ATT_UPGRADE_END].AsDouble : now;
			currentState = EState.UPGRADING;
		}
		else if(currentHP < maxHP)
		{
			currentState = EState.REPAIRING;
		}
		else
		{
			currentState = EState.IDLE;
		}
	}

	/// <summary>
	/// The entry LoadData reads; numbers are written as strings, times in server seconds.
	/// </summary>
	public JSONNode ToJSON()
	{
		JSONClass json = new JSONClass();
		json[ATT_SID] = sid.ToString();
		json[ATT_SKU] = sku;
		json[ATT_HP] = currentHP.ToString();
		json[ATT_REPAIR_TIME] = lastRepairTime.ToString("R", CultureInfo.InvariantCulture);
		if(currentState == EState.UPGRADING && !string.IsNullOrEmpty(upgradeSku))
		{
			json[ATT_UPGRADE_SKU] = upgradeSku;
			json[ATT_UPGRADE_START] = upgradeStartTime.ToString("R", CultureInfo.InvariantCulture);
			json[ATT_UPGRADE_END] = upgradeEndTime.ToString("R", CultureInfo.InvariantCulture);
		}

		JSONArray roomsData = new JSONArray();
		for(int i = 0; i < rooms.Count; i++)
		{
			if(rooms[i] != null)
			{
				roomsData.Add(rooms[i].ToJSON());
			}
		}
		json[ATT_ROOMS] = roomsData;

		json[ATT_SKIN] = skin ?? string.Empty;
		JSONArray partsData = new JSONArray();
		for(int i = 0; i < NUM_PARTS; i++)
		{
			partsData.Add(new JSONData(parts[i] ?? string.Empty));
		}
		json[ATT_PARTS] = partsData;

		return json;
	}

	/// <summary>
	/// Puts another ship's rooms into this ship's slots (an upgrade preview keeps the player's
	/// rooms). Its special stays when this level offers it.
	/// </summary>
	public void ApplyRoomDistribution(ShipData _from)
	{
		if(_from == null)
		{
			return;
		}
		RoomData special = null;
		List<RoomData> list = new List<RoomData>();
		for(int i = 0; i < _from.rooms.Count; i++)
		{
			RoomData room = _from.rooms[i];
			if(room == null)
			{
				continue;
			}
			if(i == 0 || room.IsSpecial())
			{
				if(GetSpecial(room.sku) != null)
				{
					special = room;
				}
			}
			else
			{
				list.Add(room);
			}
		}
		PlaceRooms(special, list);
	}

	/// <summary>
	/// Fills every empty slot with the first room of its category that this ship can fit, so the
	/// ship shows a full set of rooms.
	/// </summary>
	public void FillTest()
	{
		for(int i = 1; i < rooms.Count; i++)
		{
			if(rooms[i] != null && !rooms[i].IsEmpty())
			{
				continue;
			}
			bool isAttack = (i <= maxAttackRooms);
			List<DefinitionNode> candidates = DefinitionsManager.Instance.GetDefinitionsListByVariable("rooms", "category", isAttack ? "attack" : "defense");
			for(int c = 0; c < candidates.Count; c++)
			{
				if(candidates[c].GetAsBool("special", false) || RoomData.GetTypeFromString(candidates[c].Get("type")) == RoomData.ERoomType.EMPTY)
				{
					continue;
				}
				RoomData room = RoomData.CreateRoomData(candidates[c].Get("sku"));
				if(room.MeetsRequierements(this))
				{
					rooms[i] = room;
					break;
				}
			}
		}
	}
	#endregion

	#region Prefab
	/// <summary>
	/// The ship's object (a root holding the definition's asset with its ShipView), built from this
	/// data and owned by _owner.
	/// </summary>
	public GameObject CreatePrefab(long _owner = 0)
	{
		return ShipView.CreateShipObject(this, _owner);
	}

	/// <summary>
	/// Loads the asset in the background, then builds the object; the callback gets it and the id
	/// returned here.
	/// </summary>
	public int CreatePrefabAsync(long _owner, Callback _callback)
	{
		int loadingId = nextLoadingId;
		nextLoadingId++;

		LoadConfig config = new LoadConfig();
		config.owner = _owner;
		config.callback = _callback;
		config.id = loadingId;

		string prefabName = (shipDefinition != null) ? shipDefinition.Get("assetName") : string.Empty;
		int assetCallbackId = InstanceManager.AssetLoader.LoadAsync(prefabName, OnPrefabLoaded);
		loadings[assetCallbackId] = config;

		return loadingId;
	}

	private void OnPrefabLoaded(UnityEngine.Object _asset, int _assetCallbackId)
	{
		LoadConfig config;
		if(!loadings.TryGetValue(_assetCallbackId, out config))
		{
			return;
		}
		loadings.Remove(_assetCallbackId);

		GameObject go = ShipView.CreateShipObject(this, config.owner);
		if(config.callback != null)
		{
			config.callback(go, config.id);
		}
	}
	#endregion

	#region State
	/// <summary>
	/// Brings the ship up to the server time: an upgrade that is due ends, a repair advances.
	/// </summary>
	public void Update()
	{
		if(currentState == EState.UPGRADING)
		{
			if(GetServerTime() >= upgradeEndTime)
			{
				EndUpgrade();
			}
		}
		else
		{
			UpdateRepair();
		}
	}

	/// <summary>
	/// Adds the HP repaired since the last update; a full ship becomes idle.
	/// </summary>
	public void UpdateRepair()
	{
		double now = GetServerTime();
		if(currentState == EState.REPAIRING && !repairingPaused && !hpIsFrozen)
		{
			double elapsed = now - lastRepairTime;
			if(elapsed > 0)
			{
				double rate = GetRepairRate();
				if(rate <= 0)
				{
					currentHP = maxHP;
				}
				else
				{
					repairedFraction += elapsed * rate;
					int whole = (int)Math.Min(repairedFraction, (double)maxHP);
					currentHP = Math.Min(maxHP, currentHP + whole);
					repairedFraction -= whole;
				}
			}
			if(currentHP >= maxHP)
			{
				SetRepaired();
			}
		}
		lastRepairTime = now;
	}

	/// <summary>
	/// The ship is whole: idle, and its repair notification goes.
	/// </summary>
	private void SetRepaired()
	{
		currentHP = maxHP;
		repairedFraction = 0;
		currentState = EState.IDLE;
		if(IsOwned())
		{
			NotificationsManager.Instance.ClearNotification(NotificationsManager.NOTIFICATION_TYPE_SHIP_REPAIR, sku);
		}
	}

	public void SetHP(int _hp)
	{
		SetHP(_hp, false);
	}

	/// <summary>
	/// Sets the HP and re-evaluates the state: a full ship is idle, a damaged idle ship starts
	/// repairing. A repairing ship keeps its repair time (so the time since the last update counts)
	/// unless _restartRepairTime is set or the HP went down.
	/// </summary>
	public void SetHP(int _hp, bool _restartRepairTime)
	{
		int previousHP = currentHP;
		currentHP = Mathf.Clamp(_hp, 0, maxHP);

		if(currentState == EState.UPGRADING)
		{
			return;
		}

		if(currentHP >= maxHP)
		{
			// Whole before the repair's time too (a speed-up).
			SetRepaired();
			lastRepairTime = GetServerTime();
		}
		else if(currentState == EState.IDLE)
		{
			StartRepair();
		}
		else if(_restartRepairTime || currentHP < previousHP)
		{
			StartRepair();
		}
		else
		{
			UpdateRepair();
		}
	}

	public void SetStartRepairingTime(double _serverTime)
	{
		lastRepairTime = _serverTime;
		repairedFraction = 0;
	}

	public void SetHpIsFrozen(bool _value)
	{
		hpIsFrozen = _value;
		if(!_value)
		{
			// Frozen time does not count towards the repair.
			lastRepairTime = GetServerTime();
		}
	}

	public bool IsRepairing()
	{
		return currentState == EState.REPAIRING;
	}

	public void Debug_RepairEnd(string _reason)
	{
		Debug.Log("[ShipData] repair of " + sku + " (sid " + sid + ") ended: " + _reason);
	}

	public int GetMaxHP()
	{
		return maxHP;
	}

	public void StartUpgrade(string _upgradeSku, float _seconds)
	{
		double now = GetServerTime();
		upgradeSku = _upgradeSku;
		upgradeStartTime = now;
		upgradeEndTime = now + _seconds;
		currentState = EState.UPGRADING;
		latestPrice = -1;

		if(IsOwned())
		{
			NotificationsManager.Instance.ClearNotification(NotificationsManager.NOTIFICATION_TYPE_SHIP_UPGRADE, sku);
			NotificationsManager.Instance.SetShipUpgradeNotification(sku, _seconds);
		}
	}

	/// <summary>
	/// The ship becomes the upgraded level: new stats and slots, the same rooms, skin and parts, and
	/// full HP. HangarUpgradeShip is dispatched.
	/// </summary>
	public void EndUpgrade()
	{
		if(currentState != EState.UPGRADING || string.IsNullOrEmpty(upgradeSku))
		{
			return;
		}

		DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory(CATEGORY_SHIPS, upgradeSku);
		if(def == null)
		{
			Debug.LogError("ShipData: cannot find the upgrade " + upgradeSku);
			CancelUpgrade();
			return;
		}

		string oldSku = sku;
		ShipData old = new ShipData();
		old.rooms = new List<RoomData>(rooms);
		string oldSkin = skin;
		string[] oldParts = (string[])parts.Clone();

		ApplyDefinition(def);
		ApplyRoomDistribution(old);
		skin = oldSkin;
		parts = oldParts;

		upgradeSku = null;
		currentHP = maxHP;
		repairedFraction = 0;
		currentState = EState.IDLE;
		lastRepairTime = GetServerTime();
		latestPrice = -1;

		if(IsOwned())
		{
			NotificationsManager.Instance.ClearNotification(NotificationsManager.NOTIFICATION_TYPE_SHIP_UPGRADE, oldSku);
		}

		HangarUpgradeShip ev = new HangarUpgradeShip();
		ev.upgrade = this;
		EventManager.Instance.DispatchEvent(ev);
	}

	/// <summary>
	/// Stops the upgrade; the ship stays at its level and goes on repairing if it is damaged.
	/// </summary>
	public void CancelUpgrade()
	{
		if(currentState != EState.UPGRADING)
		{
			return;
		}
		if(IsOwned())
		{
			NotificationsManager.Instance.ClearNotification(NotificationsManager.NOTIFICATION_TYPE_SHIP_UPGRADE, sku);
		}
		upgradeSku = null;
		latestPrice = -1;
		currentState = (currentHP < maxHP) ? EState.REPAIRING : EState.IDLE;
		repairedFraction = 0;
		lastRepairTime = GetServerTime();
	}

	/// <summary>
	/// Seconds until the repair or the upgrade ends; 0 when idle.
	/// </summary>
	public double GetTimeToChageState()
	{
		double now = GetServerTime();
		double result = 0;
		switch(currentState)
		{
		case EState.REPAIRING:
			double rate = GetRepairRate();
			if(rate > 0)
			{
				result = (maxHP - currentHP - repairedFraction) / rate;
				if(!repairingPaused && !hpIsFrozen)
				{
					result -= now - lastRepairTime;
				}
			}
			break;
		case EState.UPGRADING:
			result = upgradeEndTime - now;
			break;
		}
		return Math.Max(0, result);
	}

	public string GetTimeStrToChangeState()
	{
		return MyUtils.formatTime((float)GetTimeToChageState(), 3, true);
	}

	/// <summary>
	/// How full the hull is, 0 to 1.
	/// </summary>
	public double GetRepairDelta()
	{
		return (maxHP > 0) ? Mathf.Clamp01((float)currentHP / (float)maxHP) : 1.0;
	}

	/// <summary>
	/// How much of the upgrade time has passed, 0 to 1.
	/// </summary>
	public double GetUpgradeDelta()
	{
		double duration = upgradeEndTime - upgradeStartTime;
		if(duration <= 0)
		{
			return 1.0;
		}
		return Math.Min(1.0, Math.Max(0.0, (GetServerTime() - upgradeStartTime) / duration));
	}
	#endregion

	#region Prices
	/// <summary>
	/// Soft currency to repair the missing HP at once: the definition's repairPrice is the price of
	/// a whole hull, rounded up.
	/// </summary>
	public int GetRepairPrice()
	{
		latestPrice = CalculateRepairPrice();
		return latestPrice;
	}

	/// <summary>
	/// Premium currency to finish the upgrade at once, from the seconds left.
	/// </summary>
	public int GetUpgradePrice()
	{
		latestPrice = CalculateUpgradePrice();
		return latestPrice;
	}

	/// <summary>
	/// True when the price for the current state differs from the one last asked for.
	/// </summary>
	public bool NeedsToUpdateLatestPrice()
	{
		int price = latestPrice;
		switch(currentState)
		{
		case EState.REPAIRING:
			price = CalculateRepairPrice();
			break;
		case EState.UPGRADING:
			price = CalculateUpgradePrice();
			break;
		}
		return price != latestPrice;
	}

	public void ResetLatestPrice()
	{
		latestPrice = -1;
	}

	private int CalculateRepairPrice()
	{
		int missing = maxHP - currentHP;
		if(missing <= 0 || maxHP <= 0 || shipDefinition == null)
		{
			return 0;
		}
		float fullPrice = shipDefinition.GetAsFloat("repairPrice", 0f);
		return (int)Math.Ceiling(fullPrice * missing / maxHP);
	}

	private int CalculateUpgradePrice()
	{
		return RulesManager.Instance.TimeToPC((long)GetTimeToChageState());
	}
	#endregion

	#region Queries
	public bool IsOwned()
	{
		UserData userData = InstanceManager.MyUserData;
		return userData != null && userData.availableShips.Contains(this);
	}

	/// <summary>
	/// Owned ships are unlocked; the others when their shop item's requirement is met.
	/// </summary>
	public bool IsUnlocked()
	{
		if(IsOwned())
		{
			return true;
		}
		DefinitionNode item = ItemDefiniton;
		UserData userData = InstanceManager.MyUserData;
		return item != null && userData != null && userData.IsItemUnlocked(item.Get("sku"));
	}

	/// <summary>
	/// The highest levelId of this ship's type.
	/// </summary>
	public int GetMaxLevel()
	{
		int max = level;
		List<DefinitionNode> defs = DefinitionsManager.Instance.GetDefinitionsWithType(CATEGORY_SHIPS, type);
		for(int i = 0; i < defs.Count; i++)
		{
			max = Mathf.Max(max, defs[i].GetAsInt("levelId", 0));
		}
		return max;
	}

	/// <summary>
	/// The definition's shipRating plus the roomRating of every room fitted.
	/// </summary>
	public int GetShipPower()
	{
		int power = (shipDefinition != null) ? shipDefinition.GetAsInt("shipRating", 0) : 0;
		for(int i = 0; i < rooms.Count; i++)
		{
			if(rooms[i] != null && rooms[i].definition != null && !rooms[i].IsEmpty())
			{
				power += rooms[i].GetRoomRating();
			}
		}
		return power;
	}

	/// <summary>
	/// Icon path of the first special room the definition lists.
	/// </summary>
	public string GetPrimarySpecialIcon()
	{
		string specialSku = GetSpecialSkus()[0];
		DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", specialSku);
		return "Textures/RoomIcons/" + ((def != null) ? def.Get("iconName") : string.Empty);
	}

	/// <summary>
	/// Icon path of a ship type (its lowest level's icon); empty for an unknown type.
	/// </summary>
	public static string GetIconForShipType(string _type)
	{
		List<DefinitionNode> defs = DefinitionsManager.Instance.GetDefinitionsWithType(CATEGORY_SHIPS, _type);
		DefinitionNode lowest = null;
		for(int i = 0; i < defs.Count; i++)
		{
			if(lowest == null || defs[i].GetAsInt("levelId", 0) < lowest.GetAsInt("levelId", 0))
			{
				lowest = defs[i];
			}
		}
		return (lowest != null) ? RulesManager.Instance.GetShipIconTexturePath(lowest) : string.Empty;
	}

	/// <summary>
	/// One of the specials this ship can carry, or null.
	/// </summary>
	public RoomData GetSpecial(string _sku)
	{
		for(int i = 0; i < specials.Count; i++)
		{
			if(specials[i].sku == _sku)
			{
				return specials[i];
			}
		}
		return null;
	}

	/// <summary>
	/// A special picked by a random value in [0, 1): the specials share the range evenly.
	/// </summary>
	public RoomData RandomSpecial(float _random)
	{
		if(specials.Count == 0)
		{
			return null;
		}
		int index = Mathf.Clamp((int)(_random * specials.Count), 0, specials.Count - 1);
		return specials[index];
	}
	#endregion

	#region Looks
	public string GetSkin()
	{
		return skin;
	}

	public void SetSkin(string _sku)
	{
		skin = _sku ?? string.Empty;
	}

	/// <summary>
	/// Part 0..4: front, engine, lateral, cabin, back wing.
	/// </summary>
	public string GetPartSku(int _index)
	{
		return (_index >= 0 && _index < NUM_PARTS) ? parts[_index] : string.Empty;
	}

	public void SetPartSku(int _index, string _sku)
	{
		if(_index >= 0 && _index < NUM_PARTS)
		{
			parts[_index] = _sku ?? string.Empty;
		}
	}
	#endregion

	#region Internals
	private static double GetServerTime()
	{
		RequestNetwork network = InstanceManager.RequestNetwork;
		return (network != null) ? network.GetServerTime() : 0;
	}

	/// <summary>
	/// HP per second: the definition's repairTime is the seconds a whole hull takes. 0 repairs at
	/// once.
	/// </summary>
	private double GetRepairRate()
	{
		float repairTime = (shipDefinition != null) ? shipDefinition.GetAsFloat("repairTime", 0f) : 0f;
		return (repairTime > 0) ? maxHP / (double)repairTime : 0;
	}

	private void StartRepair()
	{
		currentState = EState.REPAIRING;
		repairedFraction = 0;
		lastRepairTime = GetServerTime();
		latestPrice = -1;

		if(IsOwned())
		{
			NotificationsManager.Instance.ClearNotification(NotificationsManager.NOTIFICATION_TYPE_SHIP_REPAIR, sku);
			NotificationsManager.Instance.SetShipRepairNotification(sku, GetTimeToChageState());
		}
	}

	/// <summary>
	/// Stats of a level definition; HP, state and rooms are left to the caller.
	/// </summary>
	private void ApplyDefinition(DefinitionNode _def)
	{
		shipDefinition = _def;
		sku = _def.Get("sku");
		type = _def.Get("type");
		level = _def.GetAsInt("levelId", 1);
		maxHP = _def.GetAsInt("maxHP", 1);
		maxEnergy = _def.GetAsInt("maxEnergy", 0);
		maxAttackRooms = _def.GetAsInt("maxAttackRooms", 0);
		maxDefenseRooms = _def.GetAsInt("maxDefenseRooms", 0);
		maxDrones = _def.GetAsInt("maxDrones", 0);
		criticalShipChance = _def.GetAsFloat("criticalShipChance", 0f);

		specials.Clear();
		List<string> specialSkus = GetSpecialSkus();
		for(int i = 0; i < specialSkus.Count; i++)
		{
			RoomData special = CreateRoom(specialSkus[i]);
			if(special != null)
			{
				specials.Add(special);
			}
		}
	}

	/// <summary>
	/// The definition's specialRoomSku list; never empty (an empty sku when there is none).
	/// </summary>
	private List<string> GetSpecialSkus()
	{
		List<string> result = new List<string>();
		string list = (shipDefinition != null) ? shipDefinition.Get("specialRoomSku") : null;
		if(!string.IsNullOrEmpty(list))
		{
			string[] skus = list.Split(',');
			for(int i = 0; i < skus.Length; i++)
			{
				if(skus[i].Trim().Length > 0)
				{
					result.Add(skus[i].Trim());
				}
			}
		}
		if(result.Count == 0)
		{
			result.Add(string.Empty);
		}
		return result;
	}

	private static RoomData CreateRoom(string _roomSku)
	{
		if(string.IsNullOrEmpty(_roomSku) || DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", _roomSku) == null)
		{
			Debug.LogError("ShipData: cannot find room " + _roomSku);
			return null;
		}
		return RoomData.CreateRoomData(_roomSku);
	}

	/// <summary>
	/// Rebuilds the room list: the special (or the first listed one), then maxAttackRooms attack
	/// slots and maxDefenseRooms defense slots, in the given order, padded with empty rooms. False
	/// when rooms had to be left out.
	/// </summary>
	private bool PlaceRooms(RoomData _special, List<RoomData> _rooms)
	{
		bool allPlaced = true;
		List<RoomData> attack = new List<RoomData>();
		List<RoomData> defense = new List<RoomData>();

		if(_rooms != null)
		{
			for(int i = 0; i < _rooms.Count; i++)
			{
				RoomData room = _rooms[i];
				bool isDefense = (room.category == RoomData.ERoomCategory.DEFENSE)
					|| (room.IsEmpty() && room.category != RoomData.ERoomCategory.ATTACK && room.sku == RoomData.EmptyRoomSKUDefense);
				List<RoomData> target = isDefense ? defense : attack;
				int max = isDefense ? maxDefenseRooms : maxAttackRooms;
				if(target.Count < max)
				{
					target.Add(room);
				}
				else if(!room.IsEmpty())
				{
					allPlaced = false;
				}
			}
		}

		while(attack.Count < maxAttackRooms)
		{
			attack.Add(RoomData.CreateRoomData(RoomData.EmptyRoomSKUAttack));
		}
		while(defense.Count < maxDefenseRooms)
		{
			defense.Add(RoomData.CreateRoomData(RoomData.EmptyRoomSKUDefense));
		}

		RoomData special = _special;
		if(special == null)
		{
			special = (specials.Count > 0) ? specials[0] : null;
		}

		rooms.Clear();
		rooms.Add(special);
		rooms.AddRange(attack);
		rooms.AddRange(defense);
		return allPlaced;
	}

	private DefinitionNode FindItemDefinition()
	{
		List<DefinitionNode> items = DefinitionsManager.Instance.GetDefinitionsWithType("items", "ship");
		DefinitionNode sameType = null;
		for(int i = 0; i < items.Count; i++)
		{
			string shipSku = items[i].Get("useAction");
			if(shipSku == sku)
			{
				return items[i];
			}
			if(sameType == null)
			{
				DefinitionNode shipDef = DefinitionsManager.Instance.GetDefinitionFromCategory(CATEGORY_SHIPS, shipSku);
				if(shipDef != null && shipDef.Get("type") == type)
				{
					sameType = items[i];
				}
			}
		}
		return sameType;
	}
	#endregion
}
