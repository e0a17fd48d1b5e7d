using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The game rules read from the definitions: general settings (settings/generalSettings_001),
/// currency conversions, rooms, seasons, hazards, enemy ships, missions, reputation and the shop.
/// LoadRules reads them again after the definitions change.
/// </summary>
public class RulesManager
{
	public enum EPower
	{
		None = 0,
		Low,
		Mid,
		High
	}

	public enum EPurpose
	{
		Map,
		Missions
	}

	public enum ESeasonConditionType
	{
		None,
		RoomName
	}

	public enum ESpeechPage
	{
		P1,
		P2,
		P3,
		CompletedSuccess,
		CompletedFailure
	}

	public enum EShopTutorialType
	{
		Rooms,
		RoomsPackages
	}

	/// <summary>
	/// A rating interval [Min, Max]; invalid when no interval was found.
	/// </summary>
	public struct EDynamicInterval
	{
		public int Min;
		public int Max;
		private bool valid;

		public EDynamicInterval(int _min, int _max)
		{
			Min = _min;
			Max = _max;
			valid = true;
		}

		public bool IsValid()
		{
			return valid;
		}
	}

	private const string SETTINGS_CATEGORY = "settings";
	private const string SETTINGS_SKU = "generalSettings_001";
	private const string ATT_SKU = "sku";
	private const string ATT_ORDER = "order";

	private static RulesManager instance = null;

	/// <summary>
	/// Absolute enemy rating interval per power: [power, 0] is the minimum and [power, 1] the
	/// maximum, from the settings ratingRef&lt;Power&gt;Min/Max.
	/// </summary>
	public static int[,] RatingRefAbsolutePerPower = new int[Enum.GetValues(typeof(EPower)).Length, 2];

	public DefinitionNode settings;
	// Fractions of the ship's max HP: at or below minHP it cannot fight, at or below askForRepair
	// the player is asked to repair first.
	public float minHP;
	public float askForRepair;

	private List<string> enemyShipSkusSortedByRating = new List<string>();

	public static RulesManager Instance
	{
		get
		{
			if(instance == null)
			{
				instance = new RulesManager();
				instance.LoadRules();
			}
			return instance;
		}
	}

	private RulesManager()
	{
	}

	public static void LogError(string _message)
	{
		Debug.LogError("[RulesManager] " + _message);
	}

	/// <summary>
	/// Reads the settings and the derived tables from the current definitions.
	/// </summary>
	public void LoadRules()
	{
		DefinitionsManager dm = DefinitionsManager.Instance;
		settings = dm.GetDefinitionFromCategory(SETTINGS_CATEGORY, SETTINGS_SKU);
		if(settings == null)
		{
			LogError("No " + SETTINGS_SKU + " in " + SETTINGS_CATEGORY);
			settings = new DefinitionNode(new Dictionary<string, string>());
		}

		minHP = settings.GetAsFloat("minHP", 0f);
		askForRepair = settings.GetAsFloat("askForRepair", 0f);

		foreach(EPower power in Enum.GetValues(typeof(EPower)))
		{
			RatingRefAbsolutePerPower[(int)power, 0] = settings.GetAsInt("ratingRef" + power + "Min", 0);
			RatingRefAbsolutePerPower[(int)power, 1] = settings.GetAsInt("ratingRef" + power + "Max", 0);
		}

		List<DefinitionNode> enemyShips = new List<DefinitionNode>(dm.GetDefinitions("enemyShips").Values);
		// A stable sort, so ships of equal rating keep their file order.
		List<DefinitionNode> sorted = SortedBy(enemyShips, "rating");
		enemyShipSkusSortedByRating = new List<string>();
		for(int i = 0; i < sorted.Count; i++)
		{
			enemyShipSkusSortedByRating.Add(GetSku(sorted[i]));
		}
	}

	// Helpers ----------------------------------------------------------------------------------

	/// <summary>
	/// The definitions ordered by an integer attribute (missing counts as 0), ties in given order.
	/// </summary>
	private static List<DefinitionNode> SortedBy(IEnumerable<DefinitionNode> _nodes, string _attribute)
	{
		List<DefinitionNode> list = new List<DefinitionNode>(_nodes);
		List<KeyValuePair<int, DefinitionNode>> indexed = new List<KeyValuePair<int, DefinitionNode>>();
		for(int i = 0; i < list.Count; i++)
		{
			indexed.Add(new KeyValuePair<int, DefinitionNode>(i, list[i]));
		}
		indexed.Sort(delegate(KeyValuePair<int, DefinitionNode> a, KeyValuePair<int, DefinitionNode> b)
		{
			int cmp = a.Value.GetAsInt(_attribute, 0).CompareTo(b.Value.GetAsInt(_attribute, 0));
			return (cmp != 0) ? cmp : a.Key.CompareTo(b.Key);
		});
		List<DefinitionNode> result = new List<DefinitionNode>();
		for(int i = 0; i < indexed.Count; i++)
		{
			result.Add(indexed[i].Value);
		}
		return result;
	}

	private static bool TryParseEnum<T>(string _value, out T _result) where T : struct
	{
		_result = default(T);
		return !string.IsNullOrEmpty(_value) && Enum.TryParse<T>(_value.Trim(), true, out _result) && Enum.IsDefined(typeof(T), _result);
	}

	/// <summary>
	/// Premium currency worth an amount at a rate of units per 1 PC, rounded up; 0 for nothing.
	/// </summary>
	private int ToPC(long _amount, string _rateAttribute)
	{
		if(_amount <= 0)
		{
			return 0;
		}
		float rate = settings.GetAsFloat(_rateAttribute, 1f);
		if(rate <= 0f)
		{
			rate = 1f;
		}
		return Mathf.CeilToInt(_amount / rate);
	}

	// Common -----------------------------------------------------------------------------------

	public string GetSku(DefinitionNode _def)
	{
		return (_def == null) ? null : _def.Get(ATT_SKU);
	}

	public int GetPriceSC(DefinitionNode _def)
	{
		return (_def == null) ? 0 : _def.GetAsInt("priceSC", 0);
	}

	public int GetPricePC(DefinitionNode _def)
	{
		return (_def == null) ? 0 : _def.GetAsInt("pricePC", 0);
	}

	/// <summary>
	/// The unlock requirement, e.g. "mission:area00_mission00"; null when there is none.
	/// </summary>
	public string GetRequirement(DefinitionNode _def)
	{
		return (_def == null) ? null : _def.Get("requirement");
	}

	public int GetRandomRangeNotInSync(int _min, int _max)
	{
		// Both ends included.
		return UnityEngine.Random.Range(_min, _max + 1);
	}

	// Currency conversions ---------------------------------------------------------------------

	public int SoftToPC(int _softCurrency)
	{
		return ToPC(_softCurrency, "softToPCRate");
	}

	public int TimeToPC(long _seconds)
	{
		return ToPC(_seconds, "timeToPCRate");
	}

	public int R1ToPC(int _amount)
	{
		return ToPC(_amount, "r1ToPCRate");
	}

	public int R2ToPC(int _amount)
	{
		return ToPC(_amount, "r2ToPCRate");
	}

	public int R3ToPC(int _amount)
	{
		return ToPC(_amount, "r3ToPCRate");
	}

	// Settings ---------------------------------------------------------------------------------

	public int GetPolicyVersion()
	{
		return settings.GetAsInt("policyVersion", 0);
	}

	public long GetStarterPackDuration()
	{
		return settings.GetAsLong("starterPackDuration", 0);
	}

	public int GetFreeRoomPackTime()
	{
		return settings.GetAsInt("freeRoomPackTime", 0);
	}

	public DefinitionNode GetFreePack()
	{
		return DefinitionsManager.Instance.GetDefinitionFromCategory("items", settings.Get("freeRoomPackSku"));
	}

	public string GetSettingsArenaTutorialEnemySku()
	{
		return settings.Get("arenaTutorialEnemySku");
	}

	public int GetSettingsDailyMissionsAlmostExpireNotifWhen()
	{
		return settings.GetAsInt("dailyMissionsAlmostExpireNotifWhen", 0);
	}

	public string GetSettingsNewsfeedUrl()
	{
		return settings.Get("newsfeedUrl");
	}

	public int GetSettingsRefundPercentage()
	{
		return settings.GetAsInt("refundPercentage", 0);
	}

	public string GetSettingsShopTutorialItemSku()
	{
		return settings.Get("shopTutorialItemSku");
	}

	public string GetSettingsShopTutorialRoomSku()
	{
		return settings.Get("shopTutorialRoomSku");
	}

	/// <summary>
	/// settings shopTutorialType: "rooms" or "roomsPackages"; anything else is Rooms.
	/// </summary>
	public EShopTutorialType Shop_GetTutorialType()
	{
		EShopTutorialType result;
		if(!TryParseEnum<EShopTutorialType>(settings.Get("shopTutorialType"), out result))
		{
			result = EShopTutorialType.Rooms;
		}
		return result;
	}

	public string GetWorldMapFirstSectorSku()
	{
		return settings.Get("worldMapFirstSectorSku");
	}

	public string GetWorldMapFirstNodeSku()
	{
		return settings.Get("worldMapFirstNodeSku");
	}

	public string GetShipIconTexturePath(DefinitionNode _shipDef)
	{
		return "Textures/ShipIcons/" + ((_shipDef == null) ? string.Empty : _shipDef.Get("iconName"));
	}

	// Items and shop ---------------------------------------------------------------------------

	/// <summary>
	/// The sku of the "room" item that sells this room, or null.
	/// </summary>
	public string GetItemSkuFromRoomSku(string _roomSku)
	{
		foreach(DefinitionNode item in DefinitionsManager.Instance.GetDefinitions("items").Values)
		{
			if(item.Get("type") == "room" && item.Get("useAction") == _roomSku)
			{
				return GetSku(item);
			}
		}
		return null;
	}

	public string GetSkuFromItemUseAction(string _itemSku)
	{
		DefinitionNode item = DefinitionsManager.Instance.GetDefinitionFromCategory("items", _itemSku);
		return (item == null) ? null : item.Get("useAction");
	}

	/// <summary>
	/// The "junkyard" items (plunder boxes), in definition order.
	/// </summary>
	public List<DefinitionNode> GetJunkyardDefinitions()
	{
		return DefinitionsManager.Instance.GetDefinitionsWithType("items", "junkyard");
	}

	public string GetSequenceContext(DefinitionNode _itemDef)
	{
		return (_itemDef == null) ? null : _itemDef.Get("sequenceContext");
	}

	/// <summary>
	/// Skus of the "sequences" of a context. Sequences marked initial (the first one a player gets)
	/// are left out unless _includeInitial.
	/// </summary>
	public List<string> GetSequenceSkusOfContext(string _context, bool _includeInitial)
	{
		List<string> result = new List<string>();
		foreach(DefinitionNode sequence in DefinitionsManager.Instance.GetDefinitions("sequences").Values)
		{
			if(sequence.Get("context") == _context && (_includeInitial || !sequence.GetAsBool("initial", false)))
			{
				result.Add(GetSku(sequence));
			}
		}
		return result;
	}

	/// <summary>
	/// The description of a feat price: the "feats" definition of its currency, tidDesc, with the
	/// amount as %U0.
	/// </summary>
	public SSString Feats_GetDescription(FeatManager.PriceFC _price)
	{
		SSString result = SSString.GetSSString();
		DefinitionNode feat = DefinitionsManager.Instance.GetDefinitionFromCategory("feats", _price.currencySku);
		result.Tid = (feat == null) ? _price.currencySku : feat.Get("tidDesc");
		result.SetUParamText(0, _price.amount.ToString());
		return result;
	}

	// Rooms ------------------------------------------------------------------------------------

	public RoomData.ERoomCategory Rooms_GetCategory(DefinitionNode _roomDef)
	{
		return RoomData.GetCategoryFromString(_roomDef.Get("category"));
	}

	public RoomData.ERoomType Rooms_GetType(DefinitionNode _roomDef)
	{
		return RoomData.GetTypeFromString(_roomDef.Get("type"));
	}

	public string Rooms_GetName(DefinitionNode _roomDef)
	{
		return (_roomDef == null) ? null : _roomDef.Get("name");
	}

	/// <summary>
	/// Damage of one full shot: the accurate shot, plus every random shot, plus the whole burn.
	/// </summary>
	public float Rooms_GetDamage(DefinitionNode _roomDef)
	{
		if(_roomDef == null)
		{
			return 0f;
		}
		float damage = Mathf.Max(0, _roomDef.GetAsInt("damageAccurateShot", 0));
		int randomShots = _roomDef.GetAsInt("numberRandomShot", 0);
		int randomDamage = _roomDef.GetAsInt("damageRandomShot", 0);
		if(randomShots > 0 && randomDamage > 0)
		{
			damage += randomShots * randomDamage;
		}
		int burningDPS = _roomDef.GetAsInt("burningDPS", 0);
		int burningDuration = _roomDef.GetAsInt("burningDuration", 0);
		if(burningDPS > 0 && burningDuration > 0)
		{
			damage += burningDPS * burningDuration;
		}
		return damage;
	}

	public int Rooms_GetDamageAsInt(DefinitionNode _roomDef)
	{
		return Mathf.RoundToInt(Rooms_GetDamage(_roomDef));
	}

	// Seasons ----------------------------------------------------------------------------------

	public ESeasonConditionType Seasons_GetConditionType(DefinitionNode _seasonDef)
	{
		ESeasonConditionType result;
		if(!TryParseEnum<ESeasonConditionType>(_seasonDef.Get("conditionType"), out result))
		{
			result = ESeasonConditionType.None;
		}
		return result;
	}

	public string Seasons_GetConditionTarget(DefinitionNode _seasonDef)
	{
		return _seasonDef.Get("conditionTarget");
	}

	public string Seasons_GetConditionVariable(DefinitionNode _seasonDef)
	{
		return _seasonDef.Get("conditionVariable");
	}

	public float Seasons_GetConditionPercentage(DefinitionNode _seasonDef)
	{
		return _seasonDef.GetAsFloat("conditionPercentage", 1f);
	}

	// Hazards and map settings -----------------------------------------------------------------

	/// <summary>
	/// The hazards of a type, in unlock order ("order").
	/// </summary>
	public List<DefinitionNode> GetHazardDefinitionsByType(string _hazardType)
	{
		return SortedBy(DefinitionsManager.Instance.GetDefinitionsWithType("hazards", _hazardType), ATT_ORDER);
	}

	public string GetHazardTidName(DefinitionNode _hazardDef)
	{
		return (_hazardDef == null) ? null : _hazardDef.Get("tidName");
	}

	public string GetHazardTidDesc(DefinitionNode _hazardDef)
	{
		return (_hazardDef == null) ? null : _hazardDef.Get("tidDesc");
	}

	public string GetHazardIconName(DefinitionNode _hazardDef)
	{
		return (_hazardDef == null) ? null : _hazardDef.Get("iconName");
	}

	/// <summary>
	/// The "mapSettings" definitions in unlock order ("order").
	/// </summary>
	public List<DefinitionNode> GetMapSettingsDefinitions()
	{
		return SortedBy(DefinitionsManager.Instance.GetDefinitions("mapSettings").Values, ATT_ORDER);
	}

	/// <summary>
	/// The map settings' rating&lt;Power&gt;Min/Max interval; invalid when either is missing.
	/// </summary>
	public EDynamicInterval GetPowerToDynamicIntervalRating(DefinitionNode _mapSettingsDef, EPower _power)
	{
		string minKey = "rating" + _power + "Min";
		string maxKey = "rating" + _power + "Max";
		if(_mapSettingsDef != null && _mapSettingsDef.Has(minKey) && _mapSettingsDef.Has(maxKey))
		{
			return new EDynamicInterval(_mapSettingsDef.GetAsInt(minKey, 0), _mapSettingsDef.GetAsInt(maxKey, 0));
		}
		return new EDynamicInterval();
	}

	// Enemy ships ------------------------------------------------------------------------------

	/// <summary>
	/// The "enemyShips" skus, lowest rating first.
	/// </summary>
	public List<string> EnemyShipSkusSortedByRating
	{
		get
		{
			return enemyShipSkusSortedByRating;
		}
	}

	public int GetEnemyShipRating(DefinitionNode _enemyDef)
	{
		return (_enemyDef == null) ? 0 : _enemyDef.GetAsInt("rating", 0);
	}

	/// <summary>
	/// Comma-separated labels, e.g. "pirate,boss"; empty when there are none.
	/// </summary>
	public string GetEnemyShipLabels(DefinitionNode _enemyDef)
	{
		string labels = (_enemyDef == null) ? null : _enemyDef.Get("labels");
		return labels ?? string.Empty;
	}

	public string GetEnemyShipShipSku(DefinitionNode _enemyDef)
	{
		return (_enemyDef == null) ? null : _enemyDef.Get("shipSku");
	}

	public bool CanEnemyShipBeUsedInMap(DefinitionNode _enemyDef)
	{
		return _enemyDef != null && _enemyDef.GetAsBool("useInMap", true);
	}

	public bool CanEnemyShipBeUsedInMissions(DefinitionNode _enemyDef)
	{
		return _enemyDef != null && _enemyDef.GetAsBool("useInMissions", true);
	}

	/// <summary>
	/// The AI profile of an enemy: found by its "enemyShips" sku, or else by the ship sku it flies.
	/// </summary>
	public string GetEnemyShipAISku(string _sku)
	{
		DefinitionsManager dm = DefinitionsManager.Instance;
		DefinitionNode enemy = dm.GetDefinitionFromCategory("enemyShips", _sku);
		if(enemy == null)
		{
			enemy = dm.GetDefinitionByVariable("enemyShips", "shipSku", _sku);
		}
		return (enemy == null) ? null : enemy.Get("aiSku");
	}

	// Rewards ----------------------------------------------------------------------------------

	/// <summary>
	/// The consolation reward after a lost PvE battle of this power (settings
	/// pveLostReward&lt;Power&gt;, a raw transaction); null when there is none.
	/// </summary>
	public Transaction GetRewardBattlePvEAfterLoosing(EPower _power)
	{
		string raw = settings.Get("pveLostReward" + _power);
		if(string.IsNullOrEmpty(raw))
		{
			return null;
		}
		Transaction transaction = Transaction.GetTransaction();
		transaction.JoinRaw(raw, false);
		return transaction;
	}

	/// <summary>
	/// The "rewards" definition for the latest main mission completed (its "mainMission"; an empty
	/// sku matches a reward with no mainMission), or null.
	/// </summary>
	public DefinitionNode GetRewardSkuByMainMission(string _mainMissionSku)
	{
		foreach(DefinitionNode reward in DefinitionsManager.Instance.GetDefinitions("rewards").Values)
		{
			if((reward.Get("mainMission") ?? string.Empty) == (_mainMissionSku ?? string.Empty))
			{
				return reward;
			}
		}
		return null;
	}

	// Danger levels ----------------------------------------------------------------------------

	/// <summary>
	/// The danger level reached by a score: the one with the highest minScore not above it, or the
	/// lowest level when the score is below all of them.
	/// </summary>
	public string DangerLevels_ScoreToSku(int _score)
	{
		List<DefinitionNode> levels = SortedBy(DefinitionsManager.Instance.GetDefinitions("dangerLevelDefinitions").Values, "minScore");
		DefinitionNode result = (levels.Count > 0) ? levels[0] : null;
		for(int i = 0; i < levels.Count; i++)
		{
			if(levels[i].GetAsInt("minScore", 0) <= _score)
			{
				result = levels[i];
			}
		}
		return GetSku(result);
	}

	public int DangerLevels_DifficultyToScore(Mission.EDifficulty _difficulty)
	{
		return settings.GetAsInt("dangerScore" + _difficulty, 0);
	}

	public int DangerLevels_GetIconAmount(DefinitionNode _levelDef)
	{
		return (_levelDef == null) ? 0 : _levelDef.GetAsInt("iconAmount", 0);
	}

	/// <summary>
	/// Hex colour, e.g. "ff0000".
	/// </summary>
	public string DangerLevels_GetIconColor(DefinitionNode _levelDef)
	{
		return (_levelDef == null) ? null : _levelDef.Get("iconColor");
	}

	// Missions ---------------------------------------------------------------------------------

	public string GetFirstMainMissionSku()
	{
		return settings.Get("firstMainMissionSku");
	}

	/// <summary>
	/// The "chapters" skus in order.
	/// </summary>
	public List<string> GetChapterSkusSorted()
	{
		List<string> result = new List<string>();
		List<DefinitionNode> chapters = SortedBy(DefinitionsManager.Instance.GetDefinitions("chapters").Values, ATT_ORDER);
		for(int i = 0; i < chapters.Count; i++)
		{
			result.Add(GetSku(chapters[i]));
		}
		return result;
	}

	public Mission.EDifficulty GetMissionDifficulty(DefinitionNode _missionDef)
	{
		Mission.EDifficulty result;
		TryParseEnum<Mission.EDifficulty>((_missionDef == null) ? null : _missionDef.Get("difficulty"), out result);
		return result;
	}

	/// <summary>
	/// settings difficultyFactor&lt;Difficulty&gt;, 1 when not set.
	/// </summary>
	public float GetDifficultyFactor(Mission.EDifficulty _difficulty)
	{
		return settings.GetAsFloat("difficultyFactor" + _difficulty, 1f);
	}

	public float GetMissionComponentsFactor(DefinitionNode _missionDef)
	{
		return (_missionDef == null) ? 1f : _missionDef.GetAsFloat("componentsFactor", 1f);
	}

	/// <summary>
	/// The raw transaction given when the mission succeeds.
	/// </summary>
	public string GetMissionSuccessReward(DefinitionNode _missionDef)
	{
		return (_missionDef == null) ? null : _missionDef.Get("successReward");
	}

	public string GetMissionSpeechContext(DefinitionNode _missionDef)
	{
		return (_missionDef == null) ? null : _missionDef.Get("speechContext");
	}

	/// <summary>
	/// The "speeches" definition for a mission type ("missionType", e.g. main) and context, or null.
	/// </summary>
	public string GetMissionSpeechSku(Mission.EType _type, string _context)
	{
		string typeSku = _type.ToString().ToLowerInvariant();
		foreach(DefinitionNode speech in DefinitionsManager.Instance.GetDefinitions("speeches").Values)
		{
			string missionType = speech.Get("missionType");
			if(missionType != null && missionType.ToLowerInvariant() == typeSku && speech.Get("context") == _context)
			{
				return GetSku(speech);
			}
		}
		return null;
	}

	public string GetCharacterContext(DefinitionNode _characterDef)
	{
		return (_characterDef == null) ? null : _characterDef.Get("context");
	}

	/// <summary>
	/// The difficulty of a "missionCombinations" definition.
	/// </summary>
	public Mission.EDifficulty MissionCombinationToEDifficulty(string _missionCombinationSku)
	{
		DefinitionNode combination = DefinitionsManager.Instance.GetDefinitionFromCategory("missionCombinations", _missionCombinationSku);
		Mission.EDifficulty result;
		if(!TryParseEnum<Mission.EDifficulty>((combination == null) ? null : combination.Get("difficulty"), out result))
		{
			LogError("Unknown mission combination " + _missionCombinationSku);
		}
		return result;
	}

	// Reputation -------------------------------------------------------------------------------

	private List<DefinitionNode> GetRepRankingsSorted()
	{
		return SortedBy(DefinitionsManager.Instance.GetDefinitions("reputationRankings").Values, "minRP");
	}

	public int GetAllRepRankingMaxRP()
	{
		List<DefinitionNode> rankings = GetRepRankingsSorted();
		int max = 0;
		for(int i = 0; i < rankings.Count; i++)
		{
			max = (i == 0) ? rankings[i].GetAsInt("maxRP", 0) : Mathf.Max(max, rankings[i].GetAsInt("maxRP", 0));
		}
		return max;
	}

	public int GetAllRepRankingMinRP()
	{
		List<DefinitionNode> rankings = GetRepRankingsSorted();
		int min = 0;
		for(int i = 0; i < rankings.Count; i++)
		{
			min = (i == 0) ? rankings[i].GetAsInt("minRP", 0) : Mathf.Min(min, rankings[i].GetAsInt("minRP", 0));
		}
		return min;
	}

	/// <summary>
	/// The ranking whose [minRP, maxRP] holds the points. On a boundary shared by two rankings,
	/// _upper picks the higher one. Points outside every ranking give the nearest end.
	/// </summary>
	public string GetRepRankingSkuForRepPoints(int _repPoints, bool _upper)
	{
		List<DefinitionNode> rankings = GetRepRankingsSorted();
		if(rankings.Count == 0)
		{
			return null;
		}
		DefinitionNode result = null;
		for(int i = 0; i < rankings.Count; i++)
		{
			DefinitionNode ranking = rankings[i];
			if(ranking.GetAsInt("minRP", 0) <= _repPoints && _repPoints <= ranking.GetAsInt("maxRP", 0))
			{
				result = ranking;
				if(!_upper)
				{
					break;
				}
			}
		}
		if(result == null)
		{
			result = (_repPoints < rankings[0].GetAsInt("minRP", 0)) ? rankings[0] : rankings[rankings.Count - 1];
		}
		return GetSku(result);
	}

	/// <summary>
	/// Comma-separated "missionCombinations" skus the ranking allows.
	/// </summary>
	public string GetAllowedMissionCombinationsByRepRanking(DefinitionNode _rankingDef)
	{
		return (_rankingDef == null) ? null : _rankingDef.Get("allowedMissions");
	}
}
