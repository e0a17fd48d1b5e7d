using System;
using System.Collections.Generic;
using SimpleJSON;

/// <summary>
/// The player's missions, kept in the profile's pveData: the main mission (offered or running) in
/// the chain of "missions" definitions, the side missions running (taken in a tavern, up to a
/// limit) and the tavern's candidates. It moves them on as jumps are made, pays them when they end
/// and gives the danger level they add up to.
/// </summary>
public class MissionData
{
	private const string ATT_MAIN_MISSION = "mainMission";
	private const string ATT_LAST_MAIN_MISSION_COMPLETED = "lastMainMissionCompleted";
	private const string ATT_SIDE_MISSIONS = "sideMissions";
	private const string ATT_NEXT_SIDE_MISSION_SERVER_ID = "nextSideMissionServerId";
	private const string ATT_SIDE_MISSIONS_PICKED_AT = "sideMissionsPickedAt";
	private const string ATT_SKU = "sku";

	private UserData userData;
	private Mission mainMission;
	private string lastMainMissionCompletedSku;
	private List<Mission> sideMissions = new List<Mission>();
	private int nextSideMissionServerId = 1;
	private long nextMissionId = 1;
	// Server time (s) at which the last side mission of each difficulty was taken.
	private Dictionary<Mission.EDifficulty, double> sideMissionsPickedAt = new Dictionary<Mission.EDifficulty, double>();
	private MissionManager candidateSideMissions;

	public MissionData(UserData _userData)
	{
		userData = _userData;
	}

	// Save -----------------------------------------------------------------------------------

	/// <summary>
	/// Back to the start: the first main mission offered, no side mission, no candidate.
	/// </summary>
	public void Reset()
	{
		// Missions are dropped, not pooled: the tavern may still hold the ones it showed.
		if(candidateSideMissions != null)
		{
			candidateSideMissions.Clear(false);
			candidateSideMissions = null;
		}
		sideMissions.Clear();
		sideMissionsPickedAt.Clear();
		nextSideMissionServerId = 1;
		lastMainMissionCompletedSku = null;
		SetMainMission(GetMainMissionFromSku(RulesManager.Instance.GetFirstMainMissionSku()));
	}

	/// <summary>
	/// Reads pveData: mainMission {sku, state, steps, destination, presented},
	/// lastMainMissionCompleted, sideMissions [{sku, serverId, state, steps, destination, kills,
	/// baton, presented}], nextSideMissionServerId and sideMissionsPickedAt {difficulty: seconds}.
	/// </summary>
	public void LoadData(JSONNode _data)
	{
		Reset();
		if(_data == null)
		{
			return;
		}

		string lastCompleted = _data[ATT_LAST_MAIN_MISSION_COMPLETED];
		lastMainMissionCompletedSku = string.IsNullOrEmpty(lastCompleted) ? null : lastCompleted;

		JSONNode mainData = _data[ATT_MAIN_MISSION];
		Mission main = null;
		if(mainData != null && !string.IsNullOrEmpty((string)mainData[ATT_SKU]))
		{
			main = GetMainMissionFromSku(mainData[ATT_SKU]);
			if(main != null)
			{
				main.LoadData(mainData);
			}
		}
		else if(lastMainMissionCompletedSku != null)
		{
			main = GetMainMissionFromSku(GetNextMainMissionSku(lastMainMissionCompletedSku));
		}
		else
		{
			main = GetMainMissionFromSku(RulesManager.Instance.GetFirstMainMissionSku());
		}
		SetMainMission(main);

		if(_data[ATT_NEXT_SIDE_MISSION_SERVER_ID] != null)
		{
			nextSideMissionServerId = _data[ATT_NEXT_SIDE_MISSION_SERVER_ID].AsInt;
		}

		JSONArray sideData = _data[ATT_SIDE_MISSIONS].AsArray;
		if(sideData != null)
		{
			for(int i = 0; i < sideData.Count; i++)
			{
				Mission side = Mission.GetMission(sideData[i][ATT_SKU], Mission.EType.Side);
				if(side != null)
				{
					side.LoadData(sideData[i]);
					side.State = Mission.EState.Running;
					side.Id = nextMissionId++;
					if(side.ServerId < 0)
					{
						side.ServerId = nextSideMissionServerId++;
					}
					else if(side.ServerId >= nextSideMissionServerId)
					{
						nextSideMissionServerId = side.ServerId + 1;
					}
					sideMissions.Add(side);
				}
			}
		}

		JSONNode pickedAt = _data[ATT_SIDE_MISSIONS_PICKED_AT];
		if(pickedAt != null)
		{
			foreach(Mission.EDifficulty difficulty in Enum.GetValues(typeof(Mission.EDifficulty)))
			{
				JSONNode value = pickedAt[Mission.EDifficultyToSku(difficulty)];
				if(value != null)
				{
					sideMissionsPickedAt[difficulty] = value.AsDouble;
				}
			}
		}
	}

	/// <summary>
	/// The pveData keys of the missions, as LoadData reads them.
	/// </summary>
	public JSONNode ToJSON()
	{
		JSONClass json = new JSONClass();
		if(mainMission != null)
		{
			json[ATT_MAIN_MISSION] = mainMission.ToJSON();
		}
		json[ATT_LAST_MAIN_MISSION_COMPLETED] = lastMainMissionCompletedSku ?? string.Empty;

		JSONArray sideData = new JSONArray();
		for(int i = 0; i < sideMissions.Count; i++)
		{
			sideData.Add(sideMissions[i].ToJSON());
		}
		json[ATT_SIDE_MISSIONS] = sideData;
		json[ATT_NEXT_SIDE_MISSION_SERVER_ID] = nextSideMissionServerId.ToString();

		JSONClass pickedAt = new JSONClass();
		foreach(KeyValuePair<Mission.EDifficulty, double> pair in sideMissionsPickedAt)
		{
			pickedAt[Mission.EDifficultyToSku(pair.Key)] = pair.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}
		json[ATT_SIDE_MISSIONS_PICKED_AT] = pickedAt;
		return json;
	}

	/// <summary>
	/// Ends the kill missions that reached their amount, and forgets cooldowns that are over.
	/// </summary>
	public void Update()
	{
		for(int i = sideMissions.Count - 1; i >= 0; i--)
		{
			if(i < sideMissions.Count && sideMissions[i].IsActive() && sideMissions[i].Goal.IsAccumDone())
			{
				CompleteMission(sideMissions[i]);
			}
		}

		if(sideMissionsPickedAt.Count > 0)
		{
			List<Mission.EDifficulty> over = null;
			foreach(Mission.EDifficulty difficulty in sideMissionsPickedAt.Keys)
			{
				if(GetTimeLeftForPickingNextMissionOfDifficulty(difficulty) <= 0)
				{
					if(over == null)
					{
						over = new List<Mission.EDifficulty>();
					}
					over.Add(difficulty);
				}
			}
			if(over != null)
			{
				for(int i = 0; i < over.Count; i++)
				{
					sideMissionsPickedAt.Remove(over[i]);
				}
			}
		}
	}

	// Main missions --------------------------------------------------------------------------

	/// <summary>
	/// The "missions" definitions in chain order ("order").
	/// </summary>
	private static List<string> GetMainMissionSkusSorted()
	{
		List<DefinitionNode> defs = new List<DefinitionNode>(DefinitionsManager.Instance.GetDefinitions(Mission.MAIN_CATEGORY).Values);
		List<string> result = new List<string>();
		// Insertion keeps definitions of equal order in file order.
		for(int i = 0; i < defs.Count; i++)
		{
			int order = defs[i].GetAsInt("order", 0);
			int index = result.Count;
			while(index > 0 && DefinitionsManager.Instance.GetDefinitionFromCategory(Mission.MAIN_CATEGORY, result[index - 1]).GetAsInt("order", 0) > order)
			{
				index--;
			}
			result.Insert(index, defs[i].sku);
		}
		return result;
	}

	/// <summary>
	/// The main mission after _sku: its "next", else the following one in order; null at the end.
	/// </summary>
	private static string GetNextMainMissionSku(string _sku)
	{
		DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory(Mission.MAIN_CATEGORY, _sku);
		if(def != null && def.Has("next"))
		{
			string next = def.Get("next");
			return string.IsNullOrEmpty(next) ? null : next;
		}

		List<string> skus = GetMainMissionSkusSorted();
		int index = skus.IndexOf(_sku);
		return (index >= 0 && index + 1 < skus.Count) ? skus[index + 1] : null;
	}

	private Mission GetMainMissionFromSku(string _sku)
	{
		return string.IsNullOrEmpty(_sku) ? null : Mission.GetMission(_sku, Mission.EType.Main);
	}

	private void SetMainMission(Mission _mission)
	{
		mainMission = _mission;
		if(mainMission != null)
		{
			mainMission.Id = nextMissionId++;
		}
	}

	/// <summary>
	/// The main mission offered or running; null when the chain is over.
	/// </summary>
	public Mission GetMainMission()
	{
		return mainMission;
	}

	public string GetNextCurrentMainMissionSku()
	{
		return (mainMission == null) ? null : mainMission.Sku;
	}

	public string LastMainMissionCompletedSku
	{
		get { return lastMainMissionCompletedSku; }
	}

	public bool HasMainMissionBeenCompleted(string _sku)
	{
		if(string.IsNullOrEmpty(_sku) || lastMainMissionCompletedSku == null)
		{
			return false;
		}

		if(_sku == lastMainMissionCompletedSku)
		{
			return true;
		}

		// Walks the chain from the start; every mission before the last one completed is done.
		string sku = RulesManager.Instance.GetFirstMainMissionSku();
		HashSet<string> visited = new HashSet<string>();
		while(!string.IsNullOrEmpty(sku) && sku != lastMainMissionCompletedSku && visited.Add(sku))
		{
			if(sku == _sku)
			{
				return true;
			}
			sku = GetNextMainMissionSku(sku);
		}
		return false;
	}

	public bool AreAllMainMissionsCompleted()
	{
		return mainMission == null && lastMainMissionCompletedSku != null;
	}

	/// <summary>
	/// Every main mission of the chapter ("chapter" of "missions") has been completed.
	/// </summary>
	public bool IsChapterCompleted(string _chapterSku)
	{
		List<DefinitionNode> defs = DefinitionsManager.Instance.GetDefinitionsListByVariable(Mission.MAIN_CATEGORY, "chapter", _chapterSku);
		if(defs.Count == 0)
		{
			return false;
		}
		for(int i = 0; i < defs.Count; i++)
		{
			if(!HasMainMissionBeenCompleted(defs[i].sku))
			{
				return false;
			}
		}
		return true;
	}

	public bool NeedsMainMissionToBeOffered()
	{
		return mainMission != null && mainMission.State == Mission.EState.Offered;
	}

	/// <summary>
	/// Starts the main mission offered. _alreadyPresented (taken in the tavern) skips showing its
	/// destination on the map.
	/// </summary>
	public void AcceptMainMission(long _missionId, bool _alreadyPresented)
	{
		if(mainMission == null || mainMission.Id != _missionId || mainMission.State != Mission.EState.Offered)
		{
			UnityEngine.Debug.LogError("[MissionData] No main mission with id " + _missionId + " to accept.");
			return;
		}

		mainMission.State = Mission.EState.Running;
		mainMission.StepsDone = 0;
		mainMission.DestinationPresented = _alreadyPresented;
		InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.AcceptMainMission);
	}

	// Side missions --------------------------------------------------------------------------

	/// <summary>
	/// settings maxSideMissions, 3 when not set.
	/// </summary>
	public int GetMaxSideMissionsAmount()
	{
		return RulesManager.Instance.settings.GetAsInt("maxSideMissions", 3);
	}

	public int GetSideMissionsRunningAmount()
	{
		return sideMissions.Count;
	}

	/// <summary>
	/// settings tavernMissions&lt;Difficulty&gt;, 1 when not set.
	/// </summary>
	public int GetAmountOfMissionsWithDifficultyToOffer(Mission.EDifficulty _difficulty)
	{
		return RulesManager.Instance.settings.GetAsInt("tavernMissions" + _difficulty, 1);
	}

	/// <summary>
	/// Seconds left before another side mission of that difficulty can be taken
	/// (settings sideMissionCooldown&lt;Difficulty&gt;); 0 or less when one can.
	/// </summary>
	public double GetTimeLeftForPickingNextMissionOfDifficulty(Mission.EDifficulty _difficulty)
	{
		double pickedAt;
		if(!sideMissionsPickedAt.TryGetValue(_difficulty, out pickedAt))
		{
			return 0;
		}
		double cooldown = RulesManager.Instance.settings.GetAsLong("sideMissionCooldown" + _difficulty, 0);
		return cooldown - (InstanceManager.RequestNetwork.GetServerTime() - pickedAt);
	}

	/// <summary>
	/// A side mission of a difficulty still cooling down is due to be offered again later.
	/// </summary>
	public bool IsAnySideMissionNotificationScheduled()
	{
		if(!InstanceManager.Config.UseLimitSideMissions())
		{
			return false;
		}
		foreach(Mission.EDifficulty difficulty in sideMissionsPickedAt.Keys)
		{
			if(GetTimeLeftForPickingNextMissionOfDifficulty(difficulty) > 0)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The tavern's candidates: the ones made before, else new ones of each difficulty.
	/// </summary>
	public MissionManager GetCandidateSideMissionsByDifficulties(int _easyAmount, int _midAmount, int _hardAmount, bool _onlyAccumMissions, bool _checkConstraints)
	{
		if(candidateSideMissions == null)
		{
			candidateSideMissions = new MissionManager();
			List<Mission> missions = new List<Mission>();
			AccumSideMissionsByEDifficulty(_easyAmount, Mission.EDifficulty.Easy, _onlyAccumMissions, _checkConstraints, missions);
			AccumSideMissionsByEDifficulty(_midAmount, Mission.EDifficulty.Mid, _onlyAccumMissions, _checkConstraints, missions);
			AccumSideMissionsByEDifficulty(_hardAmount, Mission.EDifficulty.Hard, _onlyAccumMissions, _checkConstraints, missions);
			for(int i = 0; i < missions.Count; i++)
			{
				candidateSideMissions.RegisterMission(missions[i]);
			}
		}
		return candidateSideMissions;
	}

	/// <summary>
	/// Adds to _missionsToFill up to _amount new side missions of the difficulty, from "sideMissions"
	/// picked at random; a mission with a destination gets a settlement "steps" jumps away from the
	/// ship. _onlyAccumMissions keeps kill missions only; _checkConstraints skips missions whose
	/// requirement is not met or that are running or offered already.
	/// </summary>
	public void AccumSideMissionsByEDifficulty(int _amount, Mission.EDifficulty _difficulty, bool _onlyAccumMissions, bool _checkConstraints, List<Mission> _missionsToFill)
	{
		if(_amount <= 0 || _missionsToFill == null)
		{
			return;
		}

		RulesManager rm = RulesManager.Instance;
		List<DefinitionNode> defs = new List<DefinitionNode>();
		foreach(DefinitionNode def in DefinitionsManager.Instance.GetDefinitions(Mission.SIDE_CATEGORY).Values)
		{
			if(rm.GetMissionDifficulty(def) != _difficulty)
			{
				continue;
			}
			if(_onlyAccumMissions && MissionGoal.SkuToEType(def.Get("goal")) != MissionGoal.EType.AccumKill)
			{
				continue;
			}
			if(_checkConstraints && (!userData.MeetsRequirement(rm.GetRequirement(def)) || IsSideMissionSkuTaken(def.sku, _missionsToFill)))
			{
				continue;
			}
			defs.Add(def);
		}

		int added = 0;
		while(added < _amount && defs.Count > 0)
		{
			int index = rm.GetRandomRangeNotInSync(0, defs.Count - 1);
			DefinitionNode def = defs[index];
			defs.RemoveAt(index);

			Mission mission = Mission.GetMission(def.sku, Mission.EType.Side);
			if(mission.Goal.NeedsDestination())
			{
				mission.NodeDestinationSku = FindSettlementAtSteps(mission.StepsTotal);
				if(mission.NodeDestinationSku == null)
				{
					Mission.ReturnMission(mission);
					continue;
				}
			}
			_missionsToFill.Add(mission);
			added++;
		}
	}

	private bool IsSideMissionSkuTaken(string _sku, List<Mission> _missions)
	{
		for(int i = 0; i < sideMissions.Count; i++)
		{
			if(sideMissions[i].Sku == _sku)
			{
				return true;
			}
		}
		for(int i = 0; i < _missions.Count; i++)
		{
			if(_missions[i].Sku == _sku)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A settlement _steps jumps from the ship (fewer when there is none that far); null if none.
	/// </summary>
	private string FindSettlementAtSteps(int _steps)
	{
		WorldMapManager wmm = InstanceManager.WorldMapManager;
		Graph graph = wmm.GetGraphWholeMap();
		string shipNodeSku = wmm.GetShipCurrentNodeSku();
		if(graph == null || !graph.ContainsNode(shipNodeSku))
		{
			return null;
		}

		for(int steps = _steps; steps > 0; steps--)
		{
			List<string> nodes = graph.GetNodesAtSteps(shipNodeSku, steps);
			for(int i = nodes.Count - 1; i >= 0; i--)
			{
				if(!wmm.IsASettlement(nodes[i]))
				{
					nodes.RemoveAt(i);
				}
			}
			if(nodes.Count > 0)
			{
				return nodes[RulesManager.Instance.GetRandomRangeNotInSync(0, nodes.Count - 1)];
			}
		}
		return null;
	}

	/// <summary>
	/// Drops the candidates; the next tavern makes new ones.
	/// </summary>
	public void ClearCandidateSideMissions()
	{
		if(candidateSideMissions != null)
		{
			candidateSideMissions.Clear(true);
			candidateSideMissions = null;
		}
	}

	/// <summary>
	/// Starts the candidate with that id, when there is room for one more side mission.
	/// </summary>
	public void AcceptSideMission(long _candidateId)
	{
		Mission mission = (candidateSideMissions == null) ? null : candidateSideMissions.GetMissionById(_candidateId);
		if(mission == null || mission.State != Mission.EState.Offered)
		{
			UnityEngine.Debug.LogError("[MissionData] No side mission candidate with id " + _candidateId + " to accept.");
			return;
		}
		if(GetSideMissionsRunningAmount() >= GetMaxSideMissionsAmount())
		{
			UnityEngine.Debug.LogError("[MissionData] No room for another side mission.");
			return;
		}

		// It leaves the candidates, so clearing them does not give it back to the pool.
		candidateSideMissions.UnregisterMission(mission);
		mission.Id = nextMissionId++;
		mission.ServerId = nextSideMissionServerId++;
		mission.State = Mission.EState.Running;
		mission.StepsDone = 0;
		sideMissions.Add(mission);
		sideMissionsPickedAt[mission.Difficulty] = InstanceManager.RequestNetwork.GetServerTime();

		InstanceManager.MetricsManager.SideMissionStart(mission.Sku, mission.Difficulty);
		EventManager.Instance.DispatchEvent(EventManager.EventName.UpdateDangerLevel);
	}

	public List<int> GetSideMissionServerIds()
	{
		List<int> result = new List<int>();
		for(int i = 0; i < sideMissions.Count; i++)
		{
			result.Add(sideMissions[i].ServerId);
		}
		return result;
	}

	public Mission GetSideMissionByServerId(int _serverId)
	{
		for(int i = 0; i < sideMissions.Count; i++)
		{
			if(sideMissions[i].ServerId == _serverId)
			{
				return sideMissions[i];
			}
		}
		return null;
	}

	public int SideMissionToServerId(Mission _mission)
	{
		return (_mission == null) ? -1 : _mission.ServerId;
	}

	/// <summary>
	/// Jumps still to make to the side mission's destination, from what it was given when taken.
	/// </summary>
	public int GetStepsToGo(int _serverId)
	{
		Mission mission = GetSideMissionByServerId(_serverId);
		if(mission == null)
		{
			return 0;
		}
		int steps = mission.StepsTotal - mission.StepsDone;
		return (steps < 1) ? 1 : steps;
	}

	/// <summary>
	/// The player gives the side mission up.
	/// </summary>
	public void CancelSideMissionByServerId(int _serverId)
	{
		RemoveSideMission(_serverId, true);
	}

	/// <summary>
	/// The side mission is lost (a battle of it was lost); _notify sends the metric.
	/// </summary>
	public void LooseRunningSideMissionByServerId(int _serverId, bool _notify)
	{
		RemoveSideMission(_serverId, _notify);
	}

	/// <summary>
	/// The mission stops running; while the tavern's candidates are kept it is offered there again,
	/// from the start.
	/// </summary>
	private void RemoveSideMission(int _serverId, bool _sendMetric)
	{
		Mission mission = GetSideMissionByServerId(_serverId);
		if(mission != null)
		{
			sideMissions.Remove(mission);
			if(_sendMetric)
			{
				InstanceManager.MetricsManager.SideMissionOver(mission.Sku, false);
			}

			mission.State = Mission.EState.Offered;
			mission.StepsDone = 0;
			mission.AccumCurrentAmount = 0;
			mission.Goal.HasBaton = false;
			mission.DestinationPresented = false;
			mission.ServerId = -1;
			if(candidateSideMissions != null)
			{
				candidateSideMissions.RegisterMission(mission);
			}
			EventManager.Instance.DispatchEvent(EventManager.EventName.UpdateDangerLevel);
		}
	}

	// All missions ---------------------------------------------------------------------------

	/// <summary>
	/// The missions running: the main one once accepted, then the side ones.
	/// </summary>
	public List<Mission> GetUnlockedMissions()
	{
		List<Mission> result = new List<Mission>();
		if(mainMission != null && mainMission.IsActive())
		{
			result.Add(mainMission);
		}
		for(int i = 0; i < sideMissions.Count; i++)
		{
			if(sideMissions[i].IsActive())
			{
				result.Add(sideMissions[i]);
			}
		}
		return result;
	}

	public Mission GetUnlockedMissionById(long _missionId)
	{
		if(_missionId < 0)
		{
			return null;
		}
		List<Mission> missions = GetUnlockedMissions();
		for(int i = 0; i < missions.Count; i++)
		{
			if(missions[i].Id == _missionId)
			{
				return missions[i];
			}
		}
		return null;
	}

	/// <summary>
	/// A score of the player's strength, from the current ship's power.
	/// </summary>
	public int PlayerMissionScore
	{
		get
		{
			ShipData ship = (userData == null) ? null : userData.currentShip;
			return (ship == null) ? 0 : ship.GetShipPower();
		}
	}

	// World map ------------------------------------------------------------------------------

	/// <summary>
	/// A new pooled event the main mission brings on that jump, or null.
	/// </summary>
	public WorldMapEventType GetMainMissionWorldMapEdgeEvent(string _nodeFromSku, string _nodeToSku)
	{
		return (mainMission == null) ? null : mainMission.GetWorldMapEventTypeForEdge(_nodeFromSku, _nodeToSku);
	}

	/// <summary>
	/// New pooled events the side missions bring on that jump, in the order they were taken; null
	/// when there are none.
	/// </summary>
	public List<WorldMapEventType> GetSideMissionsWorldMapEdgeEvents(string _nodeFromSku, string _nodeToSku)
	{
		List<WorldMapEventType> result = null;
		for(int i = 0; i < sideMissions.Count; i++)
		{
			WorldMapEventType eventType = sideMissions[i].GetWorldMapEventTypeForEdge(_nodeFromSku, _nodeToSku);
			if(eventType != null)
			{
				if(result == null)
				{
					result = new List<WorldMapEventType>();
				}
				result.Add(eventType);
			}
		}
		return result;
	}

	public bool NeedsToMarkJumpStepAsCompleted(long _missionId, string _nodeFromSku, string _nodeToSku)
	{
		Mission mission = GetUnlockedMissionById(_missionId);
		return mission != null && mission.IsEdgeTowardsDestination(_nodeFromSku, _nodeToSku);
	}

	/// <summary>
	/// The mission made one more jump towards its destination; reaching it ends the mission (a
	/// Deliver mission only with its baton). Other running missions that end at the same node end
	/// with it, since only one event is played per jump.
	/// </summary>
	public void CompleteJumpStepMission(long _missionId, string _nodeFromSku, string _nodeToSku)
	{
		Mission mission = GetUnlockedMissionById(_missionId);
		if(mission == null)
		{
			return;
		}

		List<Mission> arriving = new List<Mission>();
		arriving.Add(mission);
		List<Mission> missions = GetUnlockedMissions();
		for(int i = 0; i < missions.Count; i++)
		{
			if(missions[i] != mission && missions[i].NodeDestinationSku == _nodeToSku && missions[i].IsEdgeTowardsDestination(_nodeFromSku, _nodeToSku))
			{
				arriving.Add(missions[i]);
			}
		}

		// The legs of the way done, up to this leg's end (a main mission's way is that of its step events,
		// a side mission's its steps): a leg sailed again after a lost fight is no new one.
		int legsDone = (mission.Type == Mission.EType.Main) ? (int)mission.GetStepForEdge(_nodeToSku) : mission.StepsTotal - InstanceManager.WorldMapManager.GetGraphWholeMap().GetDistance(_nodeToSku, mission.NodeDestinationSku, true);
		mission.StepsDone = Math.Max(mission.StepsDone, legsDone);
		for(int i = 0; i < arriving.Count; i++)
		{
			Mission arrived = arriving[i];
			if(_nodeToSku == arrived.NodeDestinationSku && (arrived.Goal.Type != MissionGoal.EType.Deliver || arrived.Goal.HasBaton))
			{
				CompleteMission(arrived);
			}
		}
	}

	/// <summary>
	/// Pays the mission's successReward and tells who waits for it (the flow presents it). A main
	/// mission is followed by the next one, offered.
	/// </summary>
	private void CompleteMission(Mission _mission)
	{
		_mission.State = Mission.EState.Completed;

		DefinitionNode def = DefinitionsManager.Instance.GetDefinition(_mission.Sku);
		string reward = RulesManager.Instance.GetMissionSuccessReward(def);
		bool isMain = _mission.Type == Mission.EType.Main;
		if(!string.IsNullOrEmpty(reward))
		{
			Transaction transaction = Transaction.GetTransaction();
			transaction.JoinRaw(reward, false);
			transaction.Metrics_NotifyReward(isMain ? MetricsManager.ERewardType.main_mission : MetricsManager.ERewardType.side_mission);
			transaction.Metrics_NotifyGainCurrency(isMain ? MetricsManager.EGainCurrency.mm_reward : MetricsManager.EGainCurrency.sm_reward);
			transaction.Perform(true);
		}

		if(isMain)
		{
			lastMainMissionCompletedSku = _mission.Sku;
			SetMainMission(GetMainMissionFromSku(GetNextMainMissionSku(_mission.Sku)));
			InstanceManager.MetricsManager.MainMissionOver(_mission.Sku);
			InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.CompleteMainMission);
		}
		else
		{
			sideMissions.Remove(_mission);
			InstanceManager.MetricsManager.SideMissionOver(_mission.Sku, true);
			EventManager.Instance.DispatchEvent(EventManager.EventName.UpdateDangerLevel);
		}

		// The completed mission is not pooled: the flow keeps it until it is presented.
		MissionEvent missionEvent = new MissionEvent();
		missionEvent.Setup(EventManager.EventName.MissionCompleted, _mission, true);
		EventManager.Instance.DispatchEvent(missionEvent);
	}

	public bool IsThisNodeDestinationOfAnyMission(string _nodeSku)
	{
		return GetMissionWithDestination(_nodeSku, false) != null;
	}

	public bool IsThisNodeDestinationForABossMission(string _nodeSku)
	{
		List<Mission> missions = GetUnlockedMissions();
		for(int i = 0; i < missions.Count; i++)
		{
			if(missions[i].NodeDestinationSku == _nodeSku && missions[i].IsBossMission())
			{
				return true;
			}
		}
		return false;
	}

	private Mission GetMissionWithDestination(string _nodeSku, bool _onlyNotPresented)
	{
		if(string.IsNullOrEmpty(_nodeSku))
		{
			return null;
		}
		List<Mission> missions = GetUnlockedMissions();
		for(int i = 0; i < missions.Count; i++)
		{
			if(missions[i].NeedsToBeCompletedInNode() && missions[i].NodeDestinationSku == _nodeSku && (!_onlyNotPresented || !missions[i].DestinationPresented))
			{
				return missions[i];
			}
		}
		return null;
	}

	/// <summary>
	/// A running mission ends there and the map has not shown it yet.
	/// </summary>
	public bool NeedsNodeDestinationToBePresented(string _nodeSku)
	{
		return GetMissionWithDestination(_nodeSku, true) != null;
	}

	public void MarkNodeDestinationAsPresented(string _nodeSku)
	{
		List<Mission> missions = GetUnlockedMissions();
		for(int i = 0; i < missions.Count; i++)
		{
			if(missions[i].NodeDestinationSku == _nodeSku)
			{
				missions[i].DestinationPresented = true;
			}
		}
	}

	/// <summary>
	/// Some running mission's destination has not been shown on the map yet.
	/// </summary>
	public bool NeedsAnyMissionToBePresented()
	{
		List<Mission> missions = GetUnlockedMissions();
		for(int i = 0; i < missions.Count; i++)
		{
			if(missions[i].NeedsToBeCompletedInNode() && !missions[i].DestinationPresented)
			{
				return true;
			}
		}
		return false;
	}

	// Danger level ---------------------------------------------------------------------------

	/// <summary>
	/// The danger the running side missions add up to (settings dangerScore&lt;Difficulty&gt;).
	/// </summary>
	public int GetDangerLevelScore()
	{
		int score = 0;
		for(int i = 0; i < sideMissions.Count; i++)
		{
			score += RulesManager.Instance.DangerLevels_DifficultyToScore(sideMissions[i].Difficulty);
		}
		return score;
	}

	private static int GetIconAmountForScore(int _score)
	{
		RulesManager rm = RulesManager.Instance;
		DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory("dangerLevelDefinitions", rm.DangerLevels_ScoreToSku(_score));
		return rm.DangerLevels_GetIconAmount(def);
	}

	public int DangerLevels_GetIconAmountTotally()
	{
		return GetIconAmountForScore(GetDangerLevelScore());
	}

	/// <summary>
	/// The icons the danger level would have with one more side mission of that difficulty.
	/// </summary>
	public int DangerLevels_GetIconAmountByMissionDifficulty(Mission.EDifficulty _difficulty)
	{
		return GetIconAmountForScore(GetDangerLevelScore() + RulesManager.Instance.DangerLevels_DifficultyToScore(_difficulty));
	}
}
