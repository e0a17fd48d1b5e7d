/*
 * Holds the static description of one ship room, read by sku from the rooms definitions and the
 * matching item definition, and builds its game object. LoadSkuData fills the common fields, then
 * a nested data block chosen by room type (WeaponData, SupportData or DroneData), plus SpecialData
 * for special rooms; blocks that do not apply stay null. The string converters map definition text
 * to the enums. Prefabs are instantiated either directly or through the asset loader, with pending
 * asynchronous loads tracked in a dictionary so they can be cancelled; either way the RoomView
 * gets a RoomModel wrapping this data.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

public class RoomData
{
	public string sku;
	public string itemSku;
	public string prefabName = string.Empty;
	public DefinitionNode definition;
	public DefinitionNode itemDefinition;
	public ERoomCategory category = ERoomCategory.NONE;
	public ERoomType type = ERoomType.NONE;
	public bool isSpecial = false;
	public string name;
	public string modelName;
	public string modelDescription;
	public ETargetingType targeting;
	public int hp = 2;
	public float cost;
	public int unloading;
	public WeaponData weapon = null;
	public DroneData drone = null;
	public SupportData support = null;
	public SpecialData special = null;
	public int tierReq = 1;
	public string shipTypeRequirement = string.Empty;
	/// <summary>
	/// Definition keys for shield and flare values, also used by LoadSkuData, GetRoomPower and
	/// GetTypeIcon.
	/// </summary>
	public const string ROOM_NAME_SHIELD = "shield";
	public const string ROOM_NAME_FLARE = "flare";
	public const string ROOM_NAME_LASER = "laser";

	public enum ERarity
	{
		COMMON,
		RARE,
		EPIC
	}
	
	public enum ERoomCategory
	{
		NONE,
		ATTACK,
		DEFENSE,
		EMPTY,
		ANY
	}
	
	public enum ERoomType
	{
		NONE,
		EMPTY,
		WEAPON,
		DRONE,
		SUPPORT,
		ANY
	}
	
	public enum ETargetingType
	{
		OPPONENT_ROOM,
		OPPONENT_SHIP,
		PLAYER_SHIP,
		OPPONENT_ALL,
		OPPONENT_GROUP,
		OPPONENT_HULL,
		NONE,
		PLAYER_ROOM
	}
	
	/// <summary>
	/// Order must match ERoomCategory, because both converters use a position in this list as the
	/// enum value: "defense" is at index 2, which casts to DEFENSE.
	/// </summary>
	private static List<string> roomCategorySkus = new List<string>(){"none", "attack", "defense", "empty", "any"};
	/// <summary>
	/// Pending asynchronous loads keyed by the asset loader's callback id; each entry holds the
	/// caller's callback and the id CreatePrefabAsync returned to it.
	/// </summary>
	private Dictionary<int, LoadConfig> loadings = new Dictionary<int, LoadConfig>();
	public static string EmptyRoomSKUAttack = "empty_001";
	public static string EmptyRoomSKUDefense = "empty_002";
	/// <summary>
	/// Static, so async load ids are unique across every RoomData instance rather than per room.
	/// </summary>
	private static int nextCoroutineId = 0;

	public class WeaponData
	{
		public int damage = 0;
		public int numberRandomShot = 0;
		public int damageRandomShot = 0;
		public bool damageToHull = false;
		public bool damageToRoom = false;
		public bool piercing = false;
		public bool blockable = false;
		public float stunDuration;
		public float burningDuration;
		public int burningDPS;
		public int energyDischarge;
		public float charge;
		public bool tesla = false;
	}
	
	public class DroneData
	{
		public int droneHP;
		public ERoomCategory launchedFromRoomCategory;
		public bool isAttack = false;
		public bool isDefense = false;
		public bool isRepair = false;
		public string roomName = string.Empty;
		public float droneDamage;
		public float droneFireRate;
		public float droneAttackDelayDuration;
		public float repairStepDelay;
		public float lifeTime;
		public int repairRate;
		public float changingRoomTime;
		public float droneHighlightTime;
	}

	public class SupportData
	{
		public int repair;
		public int shield;
		public int flares;
		public float damageForShieldPercent = 1;
		public float damageForFlaresPercent = 1;

		/// <summary>
		/// True only for a room with positive repair and no positive shield; flares are not
		/// considered.
		/// </summary>
		public bool IsOnlyRepair()
		{
			if(repair > 0 && shield <= 0)
			{
				return true;
			}
			return false;
		}
	}

	public class SpecialData
	{
		/// <summary>
		/// Every field starts at -1 and LoadSpecialData also uses -1 as the fallback, so the checks
		/// below treat only values above zero as present.
		/// </summary>
		public int specialRepairRate = -1;
		public int specialDamageIncrement = -1;
		public int kamikazeDroneDamage = -1;
		public int specialEnergyBoost = -1;
		public int specialStrikeDamage = -1;
		public int specialHullHPPenalty = -1;

		public bool NeedsDeltaToUnload()
		{
			return specialEnergyBoost > 0 || specialRepairRate > 0;
		}

		public bool IsKamikaze()
		{
			return kamikazeDroneDamage > 0;
		}

		public bool IsStrike()
		{
			return specialStrikeDamage > 0;
		}
	}

	public static ERoomCategory GetCategoryFromString(string _value)
	{
		ERoomCategory returnedType = ERoomCategory.NONE;
		// Unknown text gives index -1, which is logged and leaves NONE.
		int index = roomCategorySkus.IndexOf(_value);
		if(index == -1)
		{
			Debug.LogWarning("I don't understand category: "+_value);
		}else
		{
			returnedType = (ERoomCategory)index;
		}
		
		return returnedType;
	}
	
	public static string GetStringFromCategory(ERoomCategory _value)
	{
		int index = (int)_value;
		// Out-of-range casts such as (ERoomCategory)9 fall back to the text for NONE, "none".
		if(index < 0 || index >= roomCategorySkus.Count)
		{
			return GetStringFromCategory(ERoomCategory.NONE);
		}else
		{
			return roomCategorySkus[index];
		}
	}

	public virtual void LoadData(JSONNode data)
	{
		// The node is passed where a string is expected, relying on SimpleJSON's implicit
		// conversion of a node to its string value.
		LoadSkuData(data);
	}

	public virtual void LoadSkuData(string _sku)
	{
		sku = _sku;
		definition = DefinitionsManager.Instance.GetDefinitionFromCategory("rooms", sku);
		if(definition == null)
		{
			Debug.LogError("Cannot find room:"+_sku);
		}
		// A room may have no matching item; then itemDefinition stays null and the model name and
		// description stay empty.
		itemSku = RulesManager.Instance.GetItemSkuFromRoomSku(sku);
		if(itemSku != null)
		{
			itemDefinition = DefinitionsManager.Instance.GetDefinitionFromCategory("items", itemSku);
		}

		category = GetCategoryFromString(definition.Get ("category"));
		type = GetTypeFromString(definition.Get ("type"));
		name = definition.Get("name");
		isSpecial = definition.GetAsBool("special", false);
		targeting = GetTargetingFromString (definition.Get ("targeting"));
		prefabName = definition.Get ("assetName");
		tierReq = definition.GetAsInt("tierRequirement", 0);
		shipTypeRequirement = definition.Get ("shipTypeRequirement");

		modelName = string.Empty;
		modelDescription = string.Empty;
		if(itemDefinition != null)
		{
			modelName = itemDefinition.Get ("tidName");
			modelDescription = itemDefinition.Get ("tidDesc");
		}
		
		hp = definition.GetAsInt ("HP", 0);
		// Special rooms are priced by costLoading, all others by costEnergy; both default to 1
		// when the key is missing.
		if(IsSpecial())
		{
			cost = definition.GetAsFloat ("costLoading", 1);
		}else
		{
			cost = definition.GetAsFloat ("costEnergy", 1);
		}

		unloading = definition.GetAsInt ("unloading", 1);

		switch (type)
		{
		case ERoomType.WEAPON:
			weapon = LoadWeaponData (definition);
			break;
		case ERoomType.SUPPORT:
			SupportData s = new SupportData ();
			s.repair = definition.GetAsInt("repair", -1);
			s.shield = definition.GetAsInt (ROOM_NAME_SHIELD, -1);
			s.flares = definition.GetAsInt (ROOM_NAME_FLARE, -1);
			s.damageForShieldPercent = definition.GetAsFloat("shieldPercentage", 1);
			s.damageForFlaresPercent = definition.GetAsFloat("flarePercentage", 1);
			support = s;

			if(DebugConsole.debugShieldByFour)
			{
				if(s.shield > 0)
				{
					// With the debug flag on, shield rooms cost a quarter, never below 1: cost 6
					// becomes 1.5, cost 2 becomes 0.5 and is raised to 1.
					cost = Mathf.Max(1, cost /= 4);
				}
			}
			break;
		case ERoomType.DRONE:
			DroneData d = new DroneData();
			d.droneHP = definition.GetAsInt ("droneHP", -1);
			d.launchedFromRoomCategory = category;
			d.roomName = definition.Get("name");
			d.droneDamage = definition.GetAsFloat ("droneDamage", -1);
			d.droneFireRate = definition.GetAsFloat ("droneFireRate", -1);
			d.droneAttackDelayDuration = definition.GetAsFloat ("droneAttackDelayDuration", -1);
			// Repair step delay is fixed at 1 rather than read from the definition.
			d.repairStepDelay = 1;
			d.lifeTime = definition.GetAsFloat ("droneLifeTime", -1);
			d.repairRate = definition.GetAsInt ("repairRate", -1);
			d.changingRoomTime = definition.GetAsFloat ("changingRepairRoomTime", -1);
			d.droneHighlightTime = definition.GetAsFloat ("droneHighlightTime", -1);
			// Attack and repair roles follow from a positive fire rate and a positive repair rate,
			// so a drone can have both, either or neither.
			d.isAttack = d.droneFireRate > 0;
			d.isRepair = d.repairRate > 0;
			drone = d;
			
			// Only firing drones get WeaponData; others leave weapon null.
			if(drone.droneFireRate > 0)
			{
				weapon = LoadWeaponData(definition);
			}
			break;
		}
		
		// Runs after the type switch, so a special room of any type also gets SpecialData.
		if(IsSpecial())
		{
			special = LoadSpecialData(definition);
		}
	}

	public static WeaponData LoadWeaponData(DefinitionNode def)
	{
		WeaponData w = new WeaponData();
		w.damage = def.GetAsInt ("damageAccurateShot", -1);
		w.numberRandomShot = def.GetAsInt ("numberRandomShot", -1);
		w.damageRandomShot = def.GetAsInt ("damageRandomShot", -1);
		w.damageToHull = def.GetAsBool ("damageToHull", false);
		w.damageToRoom = def.GetAsBool ("damageToRoom", false);
		w.piercing = def.GetAsBool ("piercing", false);
		w.blockable = def.GetAsBool ("blockable", false);
		w.stunDuration = def.GetAsFloat ("stunDuration", -1);
		w.burningDuration = def.GetAsInt("burningDuration", -1);
		w.burningDPS = def.GetAsInt("burningDPS", -1);
		w.energyDischarge = def.GetAsInt("energyDischarge", -1);
		w.charge = def.GetAsFloat ("chargingTime", -1);
		w.tesla = def.GetAsBool ("teslaDamage", false);
		return w;
	}

	public static SpecialData LoadSpecialData(DefinitionNode def)
	{
		SpecialData s = new SpecialData();
		s.specialRepairRate = def.GetAsInt ("specialRepairRate", -1);
		s.specialDamageIncrement = def.GetAsInt ("specialDamageIncrement", -1);
		s.kamikazeDroneDamage = def.GetAsInt ("kamikazeDroneDamage", -1);
		s.specialEnergyBoost = def.GetAsInt ("specialEnergyBoost", -1);
		s.specialStrikeDamage = def.GetAsInt ("specialStrikeDamage", -1);
		s.specialHullHPPenalty = def.GetAsInt ("specialHullHpPenalty", -1);
		return s;
	}

	public delegate void Callback(GameObject go, int callbackId);

	public static ERoomType GetTypeFromString(string type)
	{
		ERoomType returnedType = ERoomType.NONE;
		
		switch(type)
		{
		case "empty": returnedType = ERoomType.EMPTY; break;
		// Both "empty" and "emptyType_001" map to EMPTY; unknown text is logged and gives NONE.
		case "emptyType_001": returnedType = ERoomType.EMPTY; break;
		case "weapon": returnedType = ERoomType.WEAPON; break;
		case "drone": returnedType = ERoomType.DRONE; break;
		case "support": returnedType = ERoomType.SUPPORT; break;
		case "any": returnedType = ERoomType.ANY; break;
		default: Debug.LogWarning("I don't understant type: "+type); break;
		}
		
		return returnedType;
	}

	public static ETargetingType GetTargetingFromString(string targetingStr)
	{
		ETargetingType returnedType = ETargetingType.NONE;
		
		// Aliases map to the same values: "opponent_room" gives OPPONENT_GROUP and "opponent_ship"
		// gives OPPONENT_HULL, so OPPONENT_ROOM, OPPONENT_SHIP and PLAYER_SHIP are never produced
		// here; unmatched text gives NONE without a warning.
		switch(targetingStr)
		{
		case "opponent_room": returnedType = ETargetingType.OPPONENT_GROUP; break;
		case "opponent_ship": returnedType = ETargetingType.OPPONENT_HULL; break;
		case "opponent_all": returnedType = ETargetingType.OPPONENT_ALL; break;
		case "opponent_group": returnedType = ETargetingType.OPPONENT_GROUP; break;
		case "opponent_hull": returnedType = ETargetingType.OPPONENT_HULL; break;
		case "none": returnedType = ETargetingType.NONE; break;
		case "player_room": returnedType = ETargetingType.PLAYER_ROOM; break;
		}
		
		return returnedType;
	}
	
	public static ERarity GetRarityFromString(string rarity)
	{
		ERarity returnedType = ERarity.COMMON;
		
		// Anything but "rare" or "epic" yields COMMON.
		switch(rarity)
		{
		case "rare": returnedType = ERarity.RARE; break;
		case "epic": returnedType = ERarity.EPIC; break;
		default : returnedType = ERarity.COMMON; break;
		}
		
		return returnedType;
	}

	public virtual GameObject CreatePrefab()
	{
		// Synchronous path: loads the prefab by prefabName, instantiates a copy and wires its
		// RoomView before returning it.
		GameObject pbObj = InstanceManager.AssetLoader.Load(prefabName) as GameObject;
		GameObject go = (GameObject)MonoBehaviour.Instantiate(pbObj);
		SetupGameObject(go);
		return go;
	}

	public virtual int CreatePrefabAsync(Callback _callback)
	{
		// The id is used for this load before the shared counter moves on, so the first call
		// returns 0, the next 1 and so on.
		AssetLoading(_callback, nextCoroutineId);
		
		nextCoroutineId++;

		return nextCoroutineId-1;
	}

	private void AssetLoading(Callback _callback, int _loadingId)
	{
		// The asset loader's own callback id, not the returned load id, is the dictionary key,
		// because RoomLoadCallback receives only that id.
		int assetCallbackId = InstanceManager.AssetLoader.LoadAsync(prefabName, RoomLoadCallback);
		
		LoadConfig l;
		l = new LoadConfig();
		l.id = _loadingId;
		l.callback = _callback;
		
		loadings.Add(assetCallbackId, l);
	}

	private struct LoadConfig
	{
		public long owner;
		public Callback callback;
		public int id;
	}

	private void RoomLoadCallback(UnityEngine.Object go, int assetCallbackId)
	{
		// A missing entry means StopCreatePrefab cancelled this load, so the asset is neither
		// instantiated nor passed to the caller.
		if(loadings.ContainsKey(assetCallbackId))
		{
			LoadConfig loadingConfig = loadings[assetCallbackId];
			loadings.Remove(assetCallbackId);

			GameObject returnedGo = MonoBehaviour.Instantiate(go) as GameObject;
			SetupGameObject(returnedGo);

			if(loadingConfig.callback != null)
			{
				loadingConfig.callback.Invoke(returnedGo, loadingConfig.id);
			}
		}
	}

	/// <summary>
	/// Cancels by the id CreatePrefabAsync returned: searches the pending entries for it and drops
	/// the first match, so RoomLoadCallback later ignores the loaded asset; the loader's request
	/// itself is not touched. Nothing happens when InstanceManager.Instance is null or the id is
	/// not pending.
	/// </summary>
	public void StopCreatePrefab(int loadProcessId)
	{
		if(InstanceManager.Instance != null)
		{
			bool foundIt = false;
			int assetCallbackId = -1;
			foreach(KeyValuePair<int, LoadConfig> pair in loadings)
			{
				if(pair.Value.id == loadProcessId)
				{
					assetCallbackId = pair.Key;
					foundIt = true;
					break;
				}
			}
			
			if(foundIt)
			{
				loadings.Remove (assetCallbackId);
			}
		}
	}

	private void SetupGameObject(GameObject go)
	{
		// Objects without a RoomView are left unchanged; otherwise each instance gets its own
		// RoomModel built from this data.
		RoomView rv = go.GetComponent<RoomView>();
		if(rv)
		{
			rv.model = new RoomModel(this);
		}
	}

	public static RoomData CreateRoomData(string sku)
	{
		RoomData rd = new RoomData();
		rd.LoadSkuData(sku);
		return rd;
	}

	public JSONNode ToJSON ()
	{
		// Serializes only the sku; CreateRoomData(sku) rebuilds the rest from definitions.
		return new JSONData(sku);
	}

	public bool IsEmpty()
	{
		if(type == ERoomType.EMPTY)
		{
			return true;
		}
		return false;
	}

	public bool IsSpecial()
	{
		return isSpecial;
	}

	public float GetRoomPower()
	{
		// Attack rooms report damage: drone rooms use droneDPS when it is positive, otherwise the
		// RulesManager damage figure. Defense rooms report the first key present in the order
		// shield, flare, stunDuration, repairRate; anything else gives 0.
		if(category == ERoomCategory.ATTACK)
		{
			if(type == ERoomType.DRONE)
			{
				float droneRoomDamage = definition.GetAsFloat ("droneDPS", -1);
				if(droneRoomDamage > 0)
				{
					return droneRoomDamage;
				}
			}

			return RulesManager.Instance.Rooms_GetDamage(definition);
		}
		
		if(category == ERoomCategory.DEFENSE)
		{
			if(definition.Has(ROOM_NAME_SHIELD))
			{
				return definition.GetAsFloat(ROOM_NAME_SHIELD, 1);
			}
			
			if(definition.Has(ROOM_NAME_FLARE))
			{
				return definition.GetAsFloat(ROOM_NAME_FLARE, 1);
			}
			
			if(definition.Has("stunDuration"))
			{
				return definition.GetAsFloat("stunDuration", 1);
			}
			
			if(definition.Has("repairRate"))
			{
				return definition.GetAsFloat("repairRate", 1);
			}
		}

		return 0;
	}

	public int GetRoomRating()
	{
		return definition.GetAsInt ("roomRating", 0);
	}

	public string GetTypeIcon()
	{
		// Order decides the icon: a non-attack room with both flare and repairRate gets
		// icon_flare, and shield rooms with none of the checked keys fall through to icon_defense.
		if(category == ERoomCategory.ATTACK)
		{
			return "icon_attack";
		}
		
		if(definition.Has(ROOM_NAME_FLARE))
		{
			return  "icon_flare";
		}
		
		if(definition.Has("stunDuration"))
		{
			return "icon_stun";
		}

		if(definition.Has("repairRate"))
		{
			return "icon_repair";
		}

		return "icon_defense";
	}

	public string GetSellingPriceSC()
	{
		// Price stays as the definition's text; "0" when the room has no item definition.
		string returnValue = "0";
		if(itemDefinition != null)
		{
			returnValue = itemDefinition.Get ("sellingPriceSC");
		}
		return returnValue;
	}

	public bool MeetsRequierements(ShipData referenceShip)
	{
		return MeetsLevel(referenceShip) && MeetsShipType(referenceShip);
	}

	public bool MeetsLevel(ShipData referenceShip)
	{
		return referenceShip.level >= tierReq;
	}

	public bool MeetsShipType(ShipData referenceShip)
	{
		// An empty or missing requirement accepts any ship type; otherwise the type text must
		// match exactly.
		if(string.IsNullOrEmpty(shipTypeRequirement) == false)
		{
			return shipTypeRequirement == referenceShip.type;
		}
		else
		{
			return true;
		}
	}
}
