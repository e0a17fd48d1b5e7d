using SimpleJSON;

/// <summary>
/// The player's place on the world map, kept in the profile's pveData: the ship's sector and node,
/// the latest node with a hangar, the node of a jump under way and a battle whose end has to be
/// resumed.
/// </summary>
public class WorldMapData
{
	private const string ATT_SECTOR = "sector";
	private const string ATT_NODE = "node";
	private const string ATT_HANGAR_NODE = "hangarNode";
	private const string ATT_JUMP_NODE_TO = "jumpNodeTo";
	private const string ATT_END_BATTLE = "endBattle";
	private const string ATT_END_BATTLE_STEP = "step";
	private const string ATT_END_BATTLE_ENEMY = "enemy";
	private const string ATT_END_BATTLE_EVENT_TYPE = "eventType";
	private const string ATT_END_BATTLE_REWARD = "reward";
	private const string ATT_END_BATTLE_SPEECH = "speech";
	private const string ATT_END_BATTLE_HP = "hp";

	private string shipCurrentSectorSku;
	private string shipCurrentNodeSku;
	private string latestHangarNodeSku;
	private string jumpNodeToSku;

	private string endBattleStepSku;
	private string endBattleEnemySku;
	private string endBattleEventTypeSku;
	private string endBattleReward;
	private string endBattleSpeechContext;
	private int endBattleHp;

	public WorldMapData()
	{
		Reset();
	}

	/// <summary>
	/// Back to the start: the ship at the first node of the first sector, nothing under way.
	/// </summary>
	public void Reset()
	{
		RulesManager rm = RulesManager.Instance;
		shipCurrentSectorSku = rm.GetWorldMapFirstSectorSku();
		shipCurrentNodeSku = rm.GetWorldMapFirstNodeSku();
		latestHangarNodeSku = shipCurrentNodeSku;
		ResetJump();
		EndBattle_Reset();
	}

	/// <summary>
	/// Reads pveData; a missing value takes the start's. WorldMapManager.Build corrects skus the
	/// rules do not know.
	/// </summary>
	public void LoadData(JSONNode _data)
	{
		Reset();
		if(_data == null)
		{
			return;
		}

		shipCurrentSectorSku = ReadString(_data[ATT_SECTOR], shipCurrentSectorSku);
		shipCurrentNodeSku = ReadString(_data[ATT_NODE], shipCurrentNodeSku);
		latestHangarNodeSku = ReadString(_data[ATT_HANGAR_NODE], latestHangarNodeSku);
		jumpNodeToSku = ReadString(_data[ATT_JUMP_NODE_TO], null);

		JSONNode endBattle = _data[ATT_END_BATTLE];
		if(endBattle != null)
		{
			endBattleStepSku = ReadString(endBattle[ATT_END_BATTLE_STEP], null);
			endBattleEnemySku = ReadString(endBattle[ATT_END_BATTLE_ENEMY], null);
			endBattleEventTypeSku = ReadString(endBattle[ATT_END_BATTLE_EVENT_TYPE], null);
			endBattleReward = ReadString(endBattle[ATT_END_BATTLE_REWARD], null);
			endBattleSpeechContext = ReadString(endBattle[ATT_END_BATTLE_SPEECH], null);
			endBattleHp = endBattle[ATT_END_BATTLE_HP].AsInt;
		}
	}

	private static string ReadString(JSONNode _node, string _default)
	{
		string value = _node;
		return string.IsNullOrEmpty(value) ? _default : value;
	}

	/// <summary>
	/// The pveData keys of the world map, as strings.
	/// </summary>
	public JSONNode ToJSON()
	{
		JSONClass json = new JSONClass();
		json[ATT_SECTOR] = shipCurrentSectorSku ?? string.Empty;
		json[ATT_NODE] = shipCurrentNodeSku ?? string.Empty;
		json[ATT_HANGAR_NODE] = latestHangarNodeSku ?? string.Empty;
		json[ATT_JUMP_NODE_TO] = jumpNodeToSku ?? string.Empty;

		JSONClass endBattle = new JSONClass();
		endBattle[ATT_END_BATTLE_STEP] = endBattleStepSku ?? string.Empty;
		endBattle[ATT_END_BATTLE_ENEMY] = endBattleEnemySku ?? string.Empty;
		endBattle[ATT_END_BATTLE_EVENT_TYPE] = endBattleEventTypeSku ?? string.Empty;
		endBattle[ATT_END_BATTLE_REWARD] = endBattleReward ?? string.Empty;
		endBattle[ATT_END_BATTLE_SPEECH] = endBattleSpeechContext ?? string.Empty;
		endBattle[ATT_END_BATTLE_HP] = endBattleHp.ToString();
		json[ATT_END_BATTLE] = endBattle;
		return json;
	}

	// Ship -----------------------------------------------------------------------------------

	public string GetShipCurrentSectorSku()
	{
		return shipCurrentSectorSku;
	}

	public void SetShipCurrentSectorSku(string _sectorSku)
	{
		shipCurrentSectorSku = _sectorSku;
	}

	public string GetShipCurrentNodeSku()
	{
		return shipCurrentNodeSku;
	}

	public void SetShipCurrentNodeSku(string _nodeSku)
	{
		shipCurrentNodeSku = _nodeSku;
	}

	public string GetLatestHangarNodeSku()
	{
		return latestHangarNodeSku;
	}

	public void SetLatestHangarNodeSku(string _nodeSku)
	{
		latestHangarNodeSku = _nodeSku;
	}

	// Jump -----------------------------------------------------------------------------------

	/// <summary>
	/// The node a jump under way goes to; null when the ship is not jumping.
	/// </summary>
	public string GetJumpNodeToSku()
	{
		return jumpNodeToSku;
	}

	public void SetJumpNodeToSku(string _nodeSku)
	{
		jumpNodeToSku = _nodeSku;
	}

	public void ResetJump()
	{
		jumpNodeToSku = null;
	}

	// End of battle --------------------------------------------------------------------------

	public void EndBattle_Setup(string _step, string _enemySku, string _eventType, string _reward, string _speech, int _hp)
	{
		endBattleStepSku = _step;
		endBattleEnemySku = _enemySku;
		endBattleEventTypeSku = _eventType;
		endBattleReward = _reward;
		endBattleSpeechContext = _speech;
		endBattleHp = _hp;
	}

	public void EndBattle_Reset()
	{
		EndBattle_Setup(null, null, null, null, null, 0);
	}

	/// <summary>
	/// The step the end of the battle is at; null when no battle end is pending.
	/// </summary>
	public string EndBattleStepSku
	{
		get { return endBattleStepSku; }
		set { endBattleStepSku = value; }
	}

	public string EndBattleEnemySku { get { return endBattleEnemySku; } }
	public string EndBattleEventTypeSku { get { return endBattleEventTypeSku; } }
	public string EndBattleReward { get { return endBattleReward; } }
	public string EndBattleSpeechContext { get { return endBattleSpeechContext; } }
	public int EndBattleHp { get { return endBattleHp; } }
}
