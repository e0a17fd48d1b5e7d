/*
 * Chooses and resolves the event that happens when the ship jumps between two world-map nodes.
 * WorldMapEventManager.CalculateJumpEvent reuses one WorldMapEvent and lets the flow manager fill
 * it. If the flow manager leaves no event type, it picks one from the edge data loaded into a
 * reused WorldMapEdgeInfo: the main-mission event first, then each side-mission event by a
 * server-supplied roll against its weight, then a weighted pick among map events.
 * WorldMapEvent.NotifyStartJumpToServer reports the start, and CompleteJump later records the
 * outcome, after which DoCompleteJump applies mission progress, rewards and the ship's position
 * and notifies the server. Event types go back through WorldMapEventType.ReturnWorldMapEventType
 * whenever these objects are cleared.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Candidate event types for one edge between two nodes, plus the last map-event roll and the
/// hazard type. Clear returns every held event type, so this object owns the lists handed to Setup.
/// </summary>
public class WorldMapEdgeInfo
{
	private WorldMapEventType mainMissionEvent;
	private List<WorldMapEventType> sideMissionsEvents;
	private List<WorldMapEventType> mapEvents;

	private string nodeFromSku;
	private string nodeToSku;

	// Variables for calculating proper reward and effect
	private int diceMapEvents;
	private string hazardType;

	/// <summary>
	/// Static two-slot buffer returned by GetMapEventTypeWeightInterval; every call on any instance
	/// overwrites it, so callers must read or copy the values before the next call.
	/// </summary>
	private static int[] weightInterval;
	
	public WorldMapEdgeInfo()
	{
	}

	public List<WorldMapEventType> MapEvents { get { return this.mapEvents; } }
	public WorldMapEventType MainMissionEvent { get { return this.mainMissionEvent; } }
	public List<WorldMapEventType> SideMissionsEvents { get { return this.sideMissionsEvents; } }
	public string NodeFromSku { get { return this.nodeFromSku; } }
	public string NodeToSku { get { return this.nodeToSku; } }
	public int DiceMapEvents { get { return this.diceMapEvents; } set { this.diceMapEvents = value; } }
	public string HazardType { get { return this.hazardType; } }

	/// <summary>
	/// Clear runs first so the previous edge's event types are returned before the new ones are
	/// taken; the lists are stored by reference.
	/// </summary>
	public void Setup(string _nodeFromSku, string _nodeToSku, List<WorldMapEventType> _mapEvents, WorldMapEventType _mainMissionEvent, List<WorldMapEventType> _sideMissionsEvents, string _hazardType)
	{
		Clear();
		{
			this.nodeFromSku = _nodeFromSku;
			this.nodeToSku = _nodeToSku;
			this.mapEvents = _mapEvents;
			this.mainMissionEvent = _mainMissionEvent;
			this.sideMissionsEvents = _sideMissionsEvents;
			this.hazardType = _hazardType;
		}
	}

	public void Clear()
	{
		this.nodeFromSku = null;
		this.nodeToSku = null;

		if (mainMissionEvent != null)
		{
			WorldMapEventType.ReturnWorldMapEventType(mainMissionEvent);
			this.mainMissionEvent = null;
		}

		if (sideMissionsEvents != null)
		{
			int len = sideMissionsEvents.Count;
			for (int i = 0; i < len; i++)
			{
				WorldMapEventType.ReturnWorldMapEventType(sideMissionsEvents[i]);
			}
			this.sideMissionsEvents = null;
		}

		if (mapEvents != null)
		{
			int len = mapEvents.Count;
			for (int i = 0; i < len; i++)
			{
				WorldMapEventType.ReturnWorldMapEventType(mapEvents[i]);
			}
			this.mapEvents = null;
		}
		this.diceMapEvents = -1;
	}

	/// <summary>
	/// Sum of all map-event weights; 0 when the list is null or empty, and this total is the upper
	/// bound of the roll in SetupJumpEvent.
	/// </summary>
	public int GetMapEventsTotalWeights()
	{
		int resp = 0;
		if (this.mapEvents != null)
		{
			int len = this.mapEvents.Count;
			for (int i = 0; i < len; i++)
			{
				WorldMapEventType evt = this.mapEvents[i];
				resp += evt.Weight;
			}
		}
		return resp;
	}

	/// <summary>
	/// Walks the running sum of weights and returns the first event whose sum reaches _weight. With
	/// weights 30, 50, 20: a roll of 30 gives the first event (30 is not &lt; 30), 31 gives the
	/// second (sum 80), 81 gives the third. Returns null when the list is null, empty or _weight
	/// exceeds the total.
	/// </summary>
	public WorldMapEventType GetMapEventTypeForWeight(int _weight)
	{
		WorldMapEventType resp = null;
		if (this.mapEvents != null)
		{
			int len = this.mapEvents.Count;
			int i = 0;
			int acum = 0;
			while (i < len && resp == null)
			{
				resp = this.mapEvents[i];
				acum += resp.Weight;
				if (acum < _weight)
				{
					i++;
					resp = null;
				}
			}
		}
		return resp;
	}

	/// <summary>
	/// Gives the inclusive roll range that GetMapEventTypeForWeight maps to this index. With
	/// weights 30, 50, 20 and index 1, the preceding sum is 30 and the end is 80, giving [31, 80].
	/// A null list or an out-of-range index yields [0, 0].
	/// </summary>
	public int[] GetMapEventTypeWeightInterval(int _mapEventTypeIndex)
	{
		if (weightInterval == null)
		{
			weightInterval = new int[2];
		}

		weightInterval[0] = 0;
		weightInterval[1] = 0;
		if (this.mapEvents != null)
		{
			if (_mapEventTypeIndex < 0 || _mapEventTypeIndex >= mapEvents.Count)
			{
				Debug.LogError("Index out of bounds");
				return weightInterval;
			}

			int i = 0;
			for (i = 0; i < _mapEventTypeIndex; i++)
			{
				WorldMapEventType evt = this.mapEvents[i];
				weightInterval[0] += evt.Weight;
			}

			weightInterval[1] = weightInterval[0] + this.mapEvents[_mapEventTypeIndex].Weight;
			// The start is incremented only after the end is computed, because the end must be
			// built from the unshifted preceding sum.
			weightInterval[0]++;
		}
		return weightInterval;
	}
}

/// <summary>
/// One jump's chosen event and its outcome. needsToCompleteJump is true after Clear and set false
/// by DoCompleteJump, so completion work runs at most once per setup.
/// </summary>
public class WorldMapEvent
{
	private string nodeFromSku;
	private string nodeToSku;
	private WorldMapEventType eventType;
	private WorldMapEdgeInfo edgeInfo;
	private string jumpNodeFromSku;
	private bool jumpEventAccepted;
	private bool jumpEventSuccess;
	private bool jumpEventCompleted;
	private MissionData missionData;
	private bool needsToCompleteJump;

	public WorldMapEvent()
	{
		Clear();
	}

	/// <summary>
	/// Clearing the edge info returns its event types as well, and it is the same WorldMapEdgeInfo
	/// instance the manager keeps, so the manager's edge lists are emptied too.
	/// </summary>
	public void Clear()
	{
		this.nodeFromSku = null;
		this.nodeToSku = null;
		if (this.eventType != null)
		{
			WorldMapEventType.ReturnWorldMapEventType(eventType);
			this.eventType = null;
		}
		if (this.edgeInfo != null)
		{
			this.edgeInfo.Clear();
			this.edgeInfo = null;
		}
		this.jumpNodeFromSku = null;
		this.jumpEventSuccess = false;
		this.jumpEventAccepted = false;
		this.jumpEventCompleted = false;
		this.missionData = null;
		this.needsToCompleteJump = true;
	}

	/// <summary>
	/// Node skus are set before SetEventType so the null-type error report can include them; null
	/// types are rejected by default here, unlike SetEventType's own default.
	/// </summary>
	public void Setup(string _nodeFromSku, string _nodeToSku, WorldMapEventType _eventType, MissionData _missionData, WorldMapEdgeInfo _edgeInfo, bool _nullIsAllowed = false)
	{
		Clear();
		this.nodeFromSku = _nodeFromSku;
		this.nodeToSku = _nodeToSku;
		this.SetEventType(_eventType, _nullIsAllowed);
		this.edgeInfo = _edgeInfo;
		this.missionData = _missionData;
	}

	public string NodeFromSku
	{ 
		get { return this.nodeFromSku; }
	}

	public string NodeToSku
	{ 
		get { return this.nodeToSku; }
	}

	/// <summary>
	/// Reads through eventType, so an event type must be set before this is used.
	/// </summary>
	public RulesManager.EPower Power
	{ 
		get { return this.eventType.Power; }
	}

	public WorldMapEdgeInfo EdgeInfo
	{ 
		get { return this.edgeInfo; }
	}

	/// <summary>
	/// Maps the edge's hazard type to the current hazard sku through the world map manager; null
	/// when there is no edge info.
	/// </summary>
	public string HazardSku
	{
		get 
		{
			string resp = null;
			if (this.edgeInfo != null)
			{
				string hazardType = this.edgeInfo.HazardType;
				resp = InstanceManager.WorldMapManager.GetCurrentHazardSkuByType(hazardType);
			}
			return resp;
		}
	}

	public bool NeedsToCompleteJump
	{ 
		get { return this.needsToCompleteJump; }
	}

	private long GetMissionId()
	{
		return this.eventType.MissionId;
	}

	/// <summary>
	/// False when the triggering mission is not among the unlocked missions.
	/// </summary>
	public bool WasGeneratedByMainMission()
	{
		bool resp = false;
		Mission mission = this.missionData.GetUnlockedMissionById(GetMissionId());
		if (mission != null)
		{
			resp = mission.Type == Mission.EType.Main;
		}
		return resp;
	}

	public WorldMapEventType GetEventType()
	{
		return this.eventType;
	}

	/// <summary>
	/// With a null value and nulls disallowed, the error notifier is told; if it reports the error
	/// can be corrected, a none event type from GetNoneEventType(100) replaces the null.
	/// </summary>
	public void SetEventType(WorldMapEventType _value, bool _nullIsAllowed = true)
	{
		this.eventType = _value;
		if (this.eventType == null && !_nullIsAllowed && InstanceManager.ErrorNotifier != null)
		{
			InstanceManager.ErrorNotifier.Pve_onJumpEventTypeIsNull(this.NodeFromSku, this.NodeToSku);
			if (InstanceManager.ErrorNotifier.CanAnErrorBeCorrected())
			{
				this.eventType = WorldMapEventType.GetNoneEventType(100);
			}
		}
	}

	public void NotifyStartJumpToServer()	//Must be called when a player accepts to execute/emit a new event.
	{
		string missionSku = null;
		int missionServerId = -1;
		// Main missions are sent by sku and side missions by server id; with no unlocked mission,
		// or another mission type, the sku stays null and the id stays -1.
		Mission missionTrigger = this.missionData.GetUnlockedMissionById(GetMissionId());
		if (missionTrigger != null)
		{ 
			switch(missionTrigger.Type)
			{
			case Mission.EType.Side:
				missionServerId = this.missionData.SideMissionToServerId(missionTrigger);
				break;
			case Mission.EType.Main:
				missionSku = missionTrigger.Sku;
				break;
			}
		}
		InstanceManager.RequestNetwork.WorldMapStartJump(this.nodeToSku, this.eventType.GetTypeSku(), true, missionSku, missionServerId);
	}

	/// <summary>
	/// The stored flags drive DoCompleteJump; calls after the first completion still overwrite the
	/// flags but change nothing else.
	/// </summary>
	public void CompleteJump(bool _accepted, bool _success, bool _completed, bool _hasRetreated, string _jumpNodeFromSku, string _jumpNodeToSku)
	{
		jumpEventAccepted = _accepted;
		jumpEventSuccess = _success;
		jumpEventCompleted = _completed;
		jumpNodeFromSku = _jumpNodeFromSku;	// Just in case the setup of the event could not be completed by EventType trigger (For JumpBack cases and so on)
		DoCompleteJump(_hasRetreated);
	}

	public bool NeedsToTurnAroundToStartingNode()
	{ 
		// True only for a BattleOrBack event the player declined.
		return (this.eventType.Type == WorldMapEventType.EType.BattleOrBack && !this.jumpEventAccepted);
	}

	/// <summary>
	/// Fixed order: work out the destination, mission step and raw reward; apply the turn-around
	/// override; complete the mission step; build the transaction; move the ship locally; collect
	/// the mission ids; handle battle results; perform the transaction; notify the server; report
	/// the feat.
	/// </summary>
	private void DoCompleteJump(bool _hasRetreated)
	{
		if (this.needsToCompleteJump)
		{
			WorldMapManager worldMapManager = InstanceManager.WorldMapManager;

			this.needsToCompleteJump = false;
			
			// Needed data
			long missionId = this.eventType.MissionId;
			// A jump that did not complete sends the ship to the latest hangar node instead of the
			// target.
			string nodeToCompleteJumpSku = this.jumpEventCompleted ? this.nodeToSku : worldMapManager.GetLatestHangarNodeSku();
			bool needsToMarkJumpStepAsCompleted = (this.jumpEventCompleted && missionId > -1 && this.missionData.NeedsToMarkJumpStepAsCompleted(missionId, this.nodeFromSku, this.nodeToSku));
			
			// A retreat yields no reward or cost transaction.
			string rawTransactionWhenDone = _hasRetreated ? null : this.eventType.GetRawTransactionWhenDone(this.jumpEventAccepted, this.jumpEventSuccess);
			bool needsToTurnAroundToStartingNode = this.NeedsToTurnAroundToStartingNode();
			// A declined BattleOrBack returns the ship to jumpNodeFromSku from CompleteJump, with
			// no mission progress and no transaction.
			if (needsToTurnAroundToStartingNode)
			{
				needsToMarkJumpStepAsCompleted = false;
				nodeToCompleteJumpSku = this.jumpNodeFromSku;
				rawTransactionWhenDone = null;
			}

			// Mission completed if needed
			if (needsToMarkJumpStepAsCompleted)
			{
				this.missionData.CompleteJumpStepMission(missionId, this.nodeFromSku, this.nodeToSku);
			}

			// Transaction if needed
			Transaction transactionRewardAndCost = null;
			if (rawTransactionWhenDone != null)
			{
				transactionRewardAndCost = Transaction.GetTransaction();
				transactionRewardAndCost.JoinRaw(rawTransactionWhenDone, false);

				if (this.eventType.Type == WorldMapEventType.EType.BattleAndReward ||
				    this.eventType.Type == WorldMapEventType.EType.Explore)
				{
					transactionRewardAndCost.Metrics_NotifyReward(MetricsManager.ERewardType.map_event);
					transactionRewardAndCost.Metrics_NotifyGainCurrency(MetricsManager.EGainCurrency.map_event);
				}
			}

			// Locally update position
			bool hangarExists = worldMapManager.HasHangar(nodeToCompleteJumpSku);
			worldMapManager.SetShipCurrentNodeSku(nodeToCompleteJumpSku);
			worldMapManager.SetShipCurrentSectorSku(worldMapManager.GetSectorSkuOfNode(nodeToCompleteJumpSku));

			// Obtain data for notifying to server
			Mission triggerMission = this.GetMissionTriggeringEvent();
			string missionSku = null;
			int missionServerId = -1;
			if (triggerMission != null)
			{
				switch(triggerMission.Type)
				{
				case Mission.EType.Side:
					missionServerId = missionData.SideMissionToServerId(triggerMission);
					break;
				case Mission.EType.Main:
					missionSku = triggerMission.Sku;
					break;
				}
			}

			int sideMissionToAccumulateKillServerId = -1;
			int enemyServerIdOrJumpBackSideMId = -1;
			int finalHp = -1;
			// Completed battles may add a kill to a matching side mission; uncompleted ones lose a
			// side mission and swap the transaction for the loss reward.
			if (this.eventType.IsABattleAction())
			{
				Mission sideMissionAccumKill = this.GetSideMissionToAccumKill();
				if (this.jumpEventCompleted)
				{
					if (this.jumpEventAccepted && sideMissionAccumKill != null)
					{
						sideMissionToAccumulateKillServerId = missionData.SideMissionToServerId(sideMissionAccumKill);

						// Locally update the side m to accum kill.
						DefinitionNode enemyDN = DefinitionsManager.Instance.GetDefinitionFromCategory("enemyShips", this.eventType.EnemyShipSkuUsed);
						if (enemyDN != null)
						{
							string labelsOfEnemy = RulesManager.Instance.GetEnemyShipLabels(enemyDN);
							MissionGoal missionGoal = sideMissionAccumKill.Goal;
							if (missionGoal != null &&
								sideMissionAccumKill.Goal.Type == MissionGoal.EType.AccumKill &&
								labelsOfEnemy.Contains(missionGoal.Label))
							{
								// A progress notification is shown only while the count is still
								// below its target.
								sideMissionAccumKill.AccumCurrentAmount ++;
								if (sideMissionAccumKill.AccumCurrentAmount < sideMissionAccumKill.AccumTargetAmount)
								{
									// Advertise mission increase its accumulator and show feat
									InstanceManager.FastNotificationsManager.Launch_MissionProgress(sideMissionAccumKill);
								}
							}
						}
					}
				}
				else
				{
					// The triggering side mission takes priority; for a main mission
					// missionServerId stays -1, so the accumulate-kill side mission is used
					// instead.
					if (missionServerId > -1)
					{
						enemyServerIdOrJumpBackSideMId = missionServerId;
					}
					else if (sideMissionAccumKill != null)
					{
						enemyServerIdOrJumpBackSideMId = missionData.SideMissionToServerId(sideMissionAccumKill);
					}

					if (enemyServerIdOrJumpBackSideMId> -1)
					{
						missionData.LooseRunningSideMissionByServerId(enemyServerIdOrJumpBackSideMId, true);
					}

					// Any reward built from the event's raw transaction is discarded here, and the
					// loss reward replaces it unless the player retreated.
					transactionRewardAndCost = null;
					if (!_hasRetreated)
					{
						transactionRewardAndCost = RulesManager.Instance.GetRewardBattlePvEAfterLoosing(this.Power);
					}
					if (transactionRewardAndCost != null)
					{
						transactionRewardAndCost.Metrics_NotifyReward(MetricsManager.ERewardType.battle_map);
						transactionRewardAndCost.Metrics_NotifyGainCurrency(MetricsManager.EGainCurrency.battle_reward);
					}
				}
				finalHp = InstanceManager.MyUserData.currentShip.currentHP;
				// Negative HP is clamped to 0 before it is reported.
				if (finalHp < 0)
				{
					finalHp = 0;
				}
				Debug.Log("HP AFTER BATTLE : " + finalHp);
			}

			// Let's throw the Transaction!
			if (transactionRewardAndCost != null)
			{
				transactionRewardAndCost.Perform(true);
			}

			// The enemy sku is sent only when the event was accepted and the player did not
			// retreat.
			string skuOfEnemyOrVillain = (this.jumpEventAccepted && !_hasRetreated && this.eventType != null) ? this.eventType.EnemyShipSkuUsed : null;

			// Tell to server the event completion
			InstanceManager.RequestNetwork.WorldMapEndJump(this.nodeToSku, WorldMapEventType.ETypeToSku(this.eventType.Type), this.jumpEventAccepted, this.jumpEventSuccess,
			                                               transactionRewardAndCost, nodeToCompleteJumpSku, hangarExists, missionSku, missionServerId, needsToMarkJumpStepAsCompleted,
			                                               sideMissionToAccumulateKillServerId, enemyServerIdOrJumpBackSideMId, missionData.PlayerMissionScore, finalHp, skuOfEnemyOrVillain);

			if (!_hasRetreated &&
				skuOfEnemyOrVillain != null)	// Battleship feat!!
			{
				DefinitionNode enemyDN = DefinitionsManager.Instance.GetDefinitionFromCategory("enemyShips", skuOfEnemyOrVillain);
				if (enemyDN != null)
				{
					InstanceManager.FeatManager.NotifyBattleEnd(true, this.jumpEventSuccess, InstanceManager.MyUserData.currentShip.sku, RulesManager.Instance.GetEnemyShipShipSku(enemyDN));
				}
			}
		}
	}

	/*
	 * PRIVATE SECTION
	 */

	private Mission GetMissionTriggeringEvent()
	{
		Mission mission = null;
		
		long missionId = this.GetMissionId();
		if (missionId > -1)
		{
			mission = this.missionData.GetUnlockedMissionById(missionId);
		}
		
		return mission;
	}

	/// <summary>
	/// Returns the first unlocked side mission with an AccumKill goal whose label occurs as a
	/// substring of the enemy's label string; null for non-battle events or unknown enemies.
	/// </summary>
	private Mission GetSideMissionToAccumKill()
	{
		Mission resp = null;
		if (this.eventType.IsABattleAction())
		{
			string enemySku = this.eventType.EnemyShipSkuUsed;
			if (enemySku != null)
			{
				DefinitionNode enemyDN = DefinitionsManager.Instance.GetDefinitionFromCategory("enemyShips", enemySku);
				if (enemyDN != null)
				{
					string labelsOfEnemy = RulesManager.Instance.GetEnemyShipLabels(enemyDN);
					if (!string.IsNullOrEmpty(labelsOfEnemy))
					{
						List<Mission> unlockedMissions = this.missionData.GetUnlockedMissions();
						if (unlockedMissions != null)
						{
							int len = unlockedMissions.Count;
							for (int i = 0; i < len && resp == null; i++)
							{
								Mission mission = unlockedMissions[i];
								if (mission.Type == Mission.EType.Side)
								{
									MissionGoal missionGoal = mission.Goal;
									if (missionGoal != null && missionGoal.Type == MissionGoal.EType.AccumKill &&
										labelsOfEnemy.Contains(missionGoal.Label))
									{
										resp = mission;
									}
								}
							}
						}
					}
				}
			}
		}
		return resp;
	}
}

/// <summary>
/// Keeps one reusable WorldMapEvent and one WorldMapEdgeInfo, so each calculation overwrites the
/// previous one.
/// </summary>
public class WorldMapEventManager
{
	protected WorldMapManager manager;
	private WorldMapEdgeInfo edgeInfo;
	private WorldMapEvent worldMapEvent;
	
	public WorldMapEventManager(WorldMapManager _manager)
	{
		this.manager = _manager;
	}

	/// <summary>
	/// The manager reference is dropped, so no jump event can be calculated after Clear.
	/// </summary>
	public virtual void Clear()
	{
		this.manager = null;
		if (this.edgeInfo != null)
		{
			this.edgeInfo.Clear();
		}
		this.edgeInfo = null;
		if (this.worldMapEvent != null)
		{
			this.worldMapEvent.Clear();
			this.worldMapEvent = null;
		}
	}

	/*
	 * PRIVATE SECTION
	 */

	private void SetupJumpEvent(WorldMapEvent _event, string _nodeFrom, string _nodeTo, bool _nullIsAllowed = false)
	{
		if (_event != null)
		{
			_event.Clear();
		}

		WorldMapEventType mapEventType = null;
		if (edgeInfo == null)
		{
			edgeInfo = new WorldMapEdgeInfo();
		}
		// The world map manager loads this edge's events into the shared edgeInfo before any
		// selection.
		this.manager.SetupWorldMapEdgeInfo(edgeInfo, _nodeFrom, _nodeTo);
		int dice = 0;
		if (edgeInfo.MainMissionEvent != null)
		{
			mapEventType = edgeInfo.MainMissionEvent;
		}

		if (mapEventType == null)
		{
			List<WorldMapEventType> missionList = edgeInfo.SideMissionsEvents;
			if (missionList != null)
			{
				int len = missionList.Count;
				for (int i = 0; i < len && mapEventType == null; i++)
				{
					mapEventType = missionList[i];
					// Each side mission gets its own roll from 1 to 100 and passes when the roll
					// is at most its Weight: with weight 25, a roll of 25 passes and 26 fails. The
					// roll is stored on the type either way.
					dice = GetRandomRangeInSync(1, 100);
					mapEventType.Dice = dice;
					if (dice > mapEventType.Weight)
					{
						mapEventType = null;
					}
				}
			}
		}

		if (mapEventType == null)
		{
			List<WorldMapEventType> eventList = edgeInfo.MapEvents;
			if (eventList != null)
			{
				// With weights 30, 50, 20 the roll is between 1 and 100; a roll of 45 selects the
				// second event, and the roll is kept on the edge info.
				int totalWeights = edgeInfo.GetMapEventsTotalWeights();
				dice = GetRandomRangeInSync(1, totalWeights);
				mapEventType = edgeInfo.GetMapEventTypeForWeight(dice);
				edgeInfo.DiceMapEvents = dice;
			}
		}

		_event.Setup(_nodeFrom, _nodeTo, mapEventType, this.manager.GetMissionData(), this.edgeInfo, _nullIsAllowed);
	}

	/// <summary>
	/// Rolls come from the request network rather than UnityEngine.Random.
	/// </summary>
	private int GetRandomRangeInSync(int _min, int _max)
	{
		return InstanceManager.RequestNetwork.GetWorldMapRandomInRange(_min,_max);
	}

	/*
	 * REQUESTS INTERFACE
	 */
	public WorldMapEvent CalculateJumpEvent(string _nodeFromSku, string _nodeToSku, bool _nullIsAllowed = false)
	{
		// The single instance is reused; Clear returns the previous event's types.
		if (worldMapEvent == null)
		{
			worldMapEvent = new WorldMapEvent();
		}
		else
		{
			worldMapEvent.Clear();
		}

		// The flow manager gets the first chance to fill the event; the edge-based selection runs
		// only if it leaves the type null.
		InstanceManager.FlowManager.CalculateJumpEvent(worldMapEvent, _nodeFromSku, _nodeToSku);
		if (worldMapEvent.GetEventType() == null)
		{
			SetupJumpEvent(worldMapEvent, _nodeFromSku, _nodeToSku, _nullIsAllowed);
		}

		return worldMapEvent;
	}

	/// <summary>
	/// Stays true after ClearJumpEvent, which clears the event but keeps the instance.
	/// </summary>
	public bool IsThereAJumpEvent()
	{
		return (this.worldMapEvent != null);
	}

	public void ClearJumpEvent()
	{
		if (this.worldMapEvent != null)
		{
			this.worldMapEvent.Clear();
		}
	}

	/// <summary>
	/// Requires a prior CalculateJumpEvent; after ClearJumpEvent this returns null.
	/// </summary>
	public string GetJumpToResumeNodeFrom()
	{
		return this.worldMapEvent.NodeFromSku;
	}

	public string GetJumpToResumeNodeTo()
	{
		return this.worldMapEvent.NodeToSku;
	}

	public WorldMapEvent GetWorldMapEvent()
	{
		return this.worldMapEvent;
	}

	/*
	 * GLOBAL METHODS
	 */
	public Transaction GetRewardBattlePvEAfterLoosing()
	{
		// Null when no event was calculated; otherwise it reads Power, which needs an event type.
		Transaction resp = null;
		if (IsThereAJumpEvent())
		{
			resp = RulesManager.Instance.GetRewardBattlePvEAfterLoosing(this.worldMapEvent.Power);
		}
		return resp;
	}
}
