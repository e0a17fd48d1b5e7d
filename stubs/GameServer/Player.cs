// Stand-in for the game server's player accounts: one player per device, with the profile (the
// `universe` payload, started from the game's Resources/offline/universe.json) kept in memory and
// brought up to date by the actions that change it.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Nodes;

/// <summary>
/// One player the server knows: login data, social ids, the profile and the transactions waiting
/// to be handed out (paid purchases).
/// </summary>
public class Player
{
	public long uid;
	public string token;
	public string deviceId;
	public string country;
	public JsonObject profile;
	/// <summary>
	/// When the player's game was made (GameServer.Now).
	/// </summary>
	public double created = GameServer.Now();
	public List<string> pendingTransactions = new List<string>();
	/// <summary>
	/// Social platform ("facebook", "googleplay", "gamecenter") → the player's id there.
	/// </summary>
	public Dictionary<string, string> socialIds = new Dictionary<string, string>();

	public Player(long _uid, string _deviceId, string _country, JsonObject _profile)
	{
		uid = _uid;
		token = Guid.NewGuid().ToString("N");
		deviceId = _deviceId;
		country = _country;
		profile = _profile;
		profile["userId"] = _uid.ToString(CultureInfo.InvariantCulture);
	}

	public string Name
	{
		get
		{
			return GetText(profile, "name");
		}
	}

	public long Elo
	{
		get
		{
			return GetLong("elo");
		}
	}

	public long GetLong(string _key)
	{
		return ToLong(profile[_key]);
	}

	public void SetLong(string _key, long _value)
	{
		profile[_key] = _value.ToString(CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// The ship entry with this sid; null when the player has none.
	/// </summary>
	public JsonObject GetShip(int _sid)
	{
		JsonArray ships = profile["ships"] as JsonArray;
		if(ships == null)
		{
			return null;
		}
		foreach(JsonNode ship in ships)
		{
			if(ship is JsonObject && ToLong(ship["sid"]) == _sid)
			{
				return (JsonObject)ship;
			}
		}
		return null;
	}

	/// <summary>
	/// The selected ship, or the first one when the selected sid is not found.
	/// </summary>
	public JsonObject GetCurrentShip()
	{
		JsonObject ship = GetShip((int)GetLong("selectedShip"));
		JsonArray ships = profile["ships"] as JsonArray;
		if(ship == null && ships != null && ships.Count > 0)
		{
			ship = ships[0] as JsonObject;
		}
		return ship;
	}

	/// <summary>
	/// Adds an amount of a sku to an inventory group ("room", "item"); an amount that drops to 0
	/// removes the sku.
	/// </summary>
	public void AddToInventory(string _group, string _sku, long _amount)
	{
		if(string.IsNullOrEmpty(_sku))
		{
			return;
		}
		JsonObject inventory = GetOrAddObject(profile, "inventory");
		JsonObject group = GetOrAddObject(inventory, _group);
		long amount = ToLong(group[_sku]) + _amount;
		if(amount > 0)
		{
			group[_sku] = amount.ToString(CultureInfo.InvariantCulture);
		}
		else
		{
			group.Remove(_sku);
		}
	}

	/// <summary>
	/// Applies a raw transaction ("sc:-100,pc:5,R1:2,room:laser_001:1,item_sku:1") to the profile:
	/// currencies, rooms and items. Reputation, feat coins and batons belong to data the server does
	/// not keep.
	/// </summary>
	public void ApplyRawTransaction(string _raw)
	{
		if(string.IsNullOrEmpty(_raw))
		{
			return;
		}
		foreach(string entry in _raw.Split(','))
		{
			string[] parts = entry.Trim().Split(':');
			long amount;
			if(parts.Length == 2 && long.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out amount))
			{
				AddCurrency(parts[0], amount);
			}
			else if(parts.Length == 3 && parts[0] == "room" && long.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out amount))
			{
				AddToInventory("room", parts[1], amount);
			}
		}
	}

	/// <summary>
	/// Applies a transaction as Transaction.ToJSON writes it: {sc, pc, R1, R2, R3} amounts.
	/// </summary>
	public void ApplyTransactionJson(JsonNode _transaction)
	{
		JsonObject amounts = _transaction as JsonObject;
		if(amounts == null)
		{
			return;
		}
		foreach(KeyValuePair<string, JsonNode> pair in amounts)
		{
			AddCurrency(pair.Key, ToLong(pair.Value));
		}
	}

	/// <summary>
	/// The changes a plain game action makes to the profile, taken from its parameters (the game
	/// has already applied them to its own copy).
	/// </summary>
	public void ApplyAction(string _action, JsonObject _data, ServerRules _rules, double _now)
	{
		int sid = (int)ToLong(_data["sid"]);
		JsonObject ship = GetShip(sid);

		switch(_action)
		{
			case "ship/edit":
			case "ship/tuning":
				JsonObject edited = _data["ship"] as JsonObject;
				if(ship != null && edited != null)
				{
					ReplaceShip(ship, (JsonObject)edited.DeepClone());
				}
				break;

			case "ship/select":
				if(ship != null)
				{
					SetLong("selectedShip", sid);
				}
				break;

			case "ship/repair":
			case "pvp/finish":
				if(ship != null)
				{
					ship["hp"] = GetText(_data, "hp");
				}
				break;

			case "ship/upgrade/start":
				if(ship != null)
				{
					string upgradeSku = GetText(_data, "ship");
					ServerRules.Definition upgrade = _rules.GetDefinition("ships", upgradeSku);
					ship["upgradeSku"] = upgradeSku;
					ship["upgradeStart"] = _now.ToString("R", CultureInfo.InvariantCulture);
					ship["upgradeEnd"] = (_now + (upgrade != null ? upgrade.GetInt("timeToUpgrade", 0) : 0)).ToString("R", CultureInfo.InvariantCulture);
				}
				break;

			case "ship/upgrade/instant":
				if(ship != null)
				{
					ship["sku"] = GetText(_data, "ship");
					EndUpgrade(ship);
				}
				break;

			case "ship/upgrade/speedup":
				if(ship != null && !string.IsNullOrEmpty(GetText(ship, "upgradeSku")))
				{
					ship["sku"] = GetText(ship, "upgradeSku");
					EndUpgrade(ship);
				}
				break;

			case "ship/upgrade/cancel":
				if(ship != null)
				{
					EndUpgrade(ship);
				}
				break;

			case "purchase/ship":
				AddShip(GetText(_data, "ship"));
				break;

			case "purchase/room":
				AddToInventory("room", GetText(_data, "room"), 1);
				break;

			case "room/sell":
				AddToInventory("room", GetText(_data, "room"), -1);
				break;

			case "user/flag":
				JsonObject flags = GetOrAddObject(profile, "flags");
				GetOrAddObject(flags, GetText(_data, "group"))[GetText(_data, "key")] = GetText(_data, "value");
				break;

			case "customizer/reward":
				// The profile's customizer no longer holds the popup whose reward was taken.
				JsonObject customizer = profile["customizer"] as JsonObject;
				List<JsonNode> customizations = new List<JsonNode>();
				if(customizer != null)
				{
					customizations.Add(customizer["experiment"]);
					if(customizer["customizations"] is JsonArray)
					{
						customizations.AddRange((JsonArray)customizer["customizations"]);
					}
				}
				foreach(JsonNode customization in customizations)
				{
					JsonObject content = customization is JsonObject ? customization["content"] as JsonObject : null;
					if(content != null && content["popups"] is JsonObject && ToLong(customization["code"]) == ToLong(_data["code"]))
					{
						((JsonObject)content["popups"]).Remove(GetText(_data, "type"));
					}
				}
				break;

			case "user/starterpack":
				profile["starterPackTime"] = GetText(_data, "time");
				break;

			case "cheat/currency":
				long amount = ToLong(_data["amount"]);
				string type = GetText(_data, "type");
				if(type == "room" || type == "item")
				{
					AddToInventory(type, GetText(_data, "sku"), amount);
				}
				else
				{
					AddCurrency(type, amount);
				}
				break;
		}
	}

	private void AddCurrency(string _type, long _amount)
	{
		switch(_type)
		{
			case "sc":
			case "pc":
				SetLong(_type, GetLong(_type) + _amount);
				break;
			case "R1":
			case "R2":
			case "R3":
				string key = _type.ToLowerInvariant();
				SetLong(key, GetLong(key) + _amount);
				break;
			default:
				AddToInventory("item", _type, _amount);
				break;
		}
	}

	/// <summary>
	/// A bought ship gets the next sid (the highest + 1, as UserData.AddShip gives it) and its
	/// definition's default rooms (no "rooms" entry).
	/// </summary>
	private void AddShip(string _sku)
	{
		if(string.IsNullOrEmpty(_sku))
		{
			return;
		}
		JsonArray ships = profile["ships"] as JsonArray;
		if(ships == null)
		{
			ships = new JsonArray();
			profile["ships"] = ships;
		}
		long sid = 0;
		foreach(JsonNode entry in ships)
		{
			sid = Math.Max(sid, ToLong(entry["sid"]));
		}
		JsonObject ship = new JsonObject();
		ship["sid"] = (sid + 1).ToString(CultureInfo.InvariantCulture);
		ship["sku"] = _sku;
		ships.Add(ship);
	}

	private void ReplaceShip(JsonObject _ship, JsonObject _edited)
	{
		JsonArray ships = (JsonArray)_ship.Parent;
		int index = ships.IndexOf(_ship);
		ships[index] = _edited;
	}

	private static void EndUpgrade(JsonObject _ship)
	{
		_ship.Remove("upgradeSku");
		_ship.Remove("upgradeStart");
		_ship.Remove("upgradeEnd");
	}

	public static JsonObject GetOrAddObject(JsonObject _parent, string _key)
	{
		JsonObject child = _parent[_key] as JsonObject;
		if(child == null)
		{
			child = new JsonObject();
			_parent[_key] = child;
		}
		return child;
	}

	/// <summary>
	/// A member's value as text (see Text); "" when missing.
	/// </summary>
	public static string GetText(JsonNode _parent, string _key)
	{
		JsonObject parent = _parent as JsonObject;
		return Text(parent != null ? parent[_key] : null);
	}

	/// <summary>
	/// A value as text: strings as they are, numbers and booleans written out; "" for null.
	/// </summary>
	public static string Text(JsonNode _value)
	{
		if(_value == null)
		{
			return string.Empty;
		}
		JsonValue plain = _value as JsonValue;
		string text;
		if(plain != null && plain.TryGetValue<string>(out text))
		{
			return text;
		}
		return _value.ToJsonString();
	}

	/// <summary>
	/// A number given as text or as a JSON number; 0 when missing or not a number.
	/// </summary>
	public static long ToLong(JsonNode _value)
	{
		if(_value == null || !(_value is JsonValue))
		{
			return 0;
		}
		string text;
		double number;
		if(_value.AsValue().TryGetValue<string>(out text))
		{
			double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
			return (long)number;
		}
		if(_value.AsValue().TryGetValue<double>(out number))
		{
			return (long)number;
		}
		return 0;
	}
}
