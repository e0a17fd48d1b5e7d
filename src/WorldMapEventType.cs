using System;
using System.Collections.Generic;

/// <summary>
/// What a jump between two world-map nodes brings: its type (explore, battle...), power, weight in
/// the roll, the mission that made it and the reward when done. Instances are pooled.
/// </summary>
public class WorldMapEventType
{
	public enum EType
	{
		None = 0,
		Explore,
		BattleAndReward,
		BattleOrBack
	}

	public const string CATEGORY = "worldMapEvents";

	// A sku's index equals its enum value, so both lists keep the same order.
	private static List<string> typeSkus = new List<string>() { "none", "explore", "battleAndReward", "battleOrBack" };

	private static Stack<WorldMapEventType> pool = new Stack<WorldMapEventType>();

	private string sku;
	private EType type;
	private RulesManager.EPower power;
	private int weight;
	private long missionId;
	private string rawReward;
	private string speechContext;
	private string enemyLabel;
	private string enemyShipSku;
	private string enemyShipSkuUsed;
	private bool isBoss;
	private bool isInPool;

	private WorldMapEventType()
	{
		Clear();
	}

	private void Clear()
	{
		sku = null;
		type = EType.None;
		power = RulesManager.EPower.None;
		weight = 0;
		missionId = -1;
		rawReward = null;
		speechContext = null;
		enemyLabel = null;
		enemyShipSku = null;
		enemyShipSkuUsed = null;
		isBoss = false;
	}

	// Pool -----------------------------------------------------------------------------------

	private static WorldMapEventType GetWorldMapEventType()
	{
		WorldMapEventType eventType = (pool.Count > 0) ? pool.Pop() : new WorldMapEventType();
		eventType.isInPool = false;
		eventType.Clear();
		return eventType;
	}

	/// <summary>
	/// Gives an event type back to the pool. The same instance can be handed back by the jump event
	/// and by its edge info; only the first return counts.
	/// </summary>
	public static void ReturnWorldMapEventType(WorldMapEventType _value)
	{
		if(_value != null && !_value.isInPool)
		{
			_value.Clear();
			_value.isInPool = true;
			pool.Push(_value);
		}
	}

	/// <summary>
	/// An event where nothing happens.
	/// </summary>
	public static WorldMapEventType GetNoneEventType(int _weight)
	{
		WorldMapEventType eventType = GetWorldMapEventType();
		eventType.type = EType.None;
		eventType.weight = _weight;
		return eventType;
	}

	/// <summary>
	/// An exploration that gives _rawOutcome; its speech is the "speeches" one of that context.
	/// </summary>
	public static WorldMapEventType GetExploreEventType(RulesManager.EPower _power, int _weight, string _rawOutcome, string _speechContext)
	{
		WorldMapEventType eventType = GetWorldMapEventType();
		eventType.type = EType.Explore;
		eventType.power = _power;
		eventType.weight = _weight;
		eventType.rawReward = _rawOutcome;
		eventType.speechContext = _speechContext;
		return eventType;
	}

	/// <summary>
	/// An event from its "worldMapEvents" definition: type, power, weight, reward (a raw transaction),
	/// speechContext, enemyLabel, enemyShip (a fixed "enemyShips" sku) and boss. Null for no definition.
	/// </summary>
	private static WorldMapEventType GetEventTypeFromDefinition(DefinitionNode _def, long _missionId)
	{
		if(_def == null)
		{
			return null;
		}

		WorldMapEventType eventType = GetWorldMapEventType();
		eventType.sku = _def.sku;
		eventType.type = SkuToEType(_def.Get("type"));
		eventType.power = SkuToEPower(_def.Get("power"));
		eventType.weight = _def.GetAsInt("weight", 100);
		eventType.rawReward = _def.Get("reward");
		eventType.speechContext = _def.Get("speechContext");
		eventType.enemyLabel = _def.Get("enemyLabel");
		eventType.enemyShipSku = _def.Get("enemyShip");
		eventType.isBoss = _def.GetAsBool("boss", false);
		eventType.missionId = _missionId;
		return eventType;
	}

	public static WorldMapEventType GetEventTypeFromSku(string _sku, long _missionId)
	{
		return GetEventTypeFromDefinition(DefinitionsManager.Instance.GetDefinitionFromCategory(CATEGORY, _sku), _missionId);
	}

	// Skus -----------------------------------------------------------------------------------

	private static EType SkuToEType(string _value)
	{
		int index = typeSkus.IndexOf(_value);
		return (index == -1) ? EType.None : (EType)index;
	}

	public static string ETypeToSku(EType _value)
	{
		int index = (int)_value;
		return (index < 0 || index >= typeSkus.Count) ? typeSkus[0] : typeSkus[index];
	}

	/// <summary>
	/// "low", "mid" or "high" (any case); anything else is None.
	/// </summary>
	private static RulesManager.EPower SkuToEPower(string _value)
	{
		RulesManager.EPower result;
		if(string.IsNullOrEmpty(_value) || !Enum.TryParse<RulesManager.EPower>(_value.Trim(), true, out result))
		{
			result = RulesManager.EPower.None;
		}
		return result;
	}

	// Properties -----------------------------------------------------------------------------

	public string Sku { get { return sku; } }
	public EType Type { get { return type; } }
	public RulesManager.EPower Power { get { return power; } }

	/// <summary>
	/// Chance in the map events roll; for a side mission's event, a percent.
	/// </summary>
	public int Weight { get { return weight; } set { weight = value; } }

	/// <summary>
	/// The roll this event got; nothing reads it back, so it is not kept.
	/// </summary>
	public int Dice { set { } }

	/// <summary>
	/// Id of the mission that made the event; -1 for a map event.
	/// </summary>
	public long MissionId { get { return missionId; } set { missionId = value; } }

	public string SpeechContext { get { return speechContext; } }
	public string EnemyLabel { get { return enemyLabel; } }

	/// <summary>
	/// The "enemyShips" sku the event always fights, or null to pick one by rating.
	/// </summary>
	public string EnemyShipSku { get { return enemyShipSku; } }

	/// <summary>
	/// The "enemyShips" sku actually fought, once the battle is prepared.
	/// </summary>
	public string EnemyShipSkuUsed { get { return enemyShipSkuUsed; } set { enemyShipSkuUsed = value; } }

	public bool IsBoss { get { return isBoss; } }

	public string GetTypeSku()
	{
		return ETypeToSku(type);
	}

	public bool IsABattleAction()
	{
		return type == EType.BattleAndReward || type == EType.BattleOrBack;
	}

	/// <summary>
	/// The raw reward when the event is over: an exploration pays when accepted, a battle when won
	/// (BattleOrBack also needs to have been accepted). Null when nothing is paid.
	/// </summary>
	public string GetRawTransactionWhenDone(bool _accepted, bool _success)
	{
		bool pays = false;
		switch(type)
		{
			case EType.Explore:
				pays = _accepted;
				break;
			case EType.BattleAndReward:
				pays = _success;
				break;
			case EType.BattleOrBack:
				pays = _accepted && _success;
				break;
		}
		return (pays && !string.IsNullOrEmpty(rawReward)) ? rawReward : null;
	}
}
