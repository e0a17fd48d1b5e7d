using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using Xunit;

/// <summary>
/// The rules the world-map jobs rest on: the map's paths and the nodes a ship can sail to, the
/// choice of a jump's event (in step with the server's rolls), and how missions move on.
/// </summary>
public class WorldRulesTests
{
	[Fact]
	public void PathsAvoidLockedEdgesAndSailingSkipsSpotsWithFewLinks()
	{
		GameRun.StartInCity();
		// A map of its own: a - b(spot) - c(town) - d(spot) - e(spot) - f(city), d - f, c - g (a link
		// of another sector), and a - f locked until mm_001 is completed.
		Define("sectors", "sector_t", "safeNode", "a");
		Define("sectors", "sector_u");
		Define("worldMapNodes", "a", "sector", "sector_t", "type", "city", "hangar", "true");
		Define("worldMapNodes", "b", "sector", "sector_t", "type", "spot");
		Define("worldMapNodes", "c", "sector", "sector_t", "type", "town");
		Define("worldMapNodes", "d", "sector", "sector_t", "type", "spot");
		Define("worldMapNodes", "e", "sector", "sector_t", "type", "spot");
		Define("worldMapNodes", "f", "sector", "sector_t", "type", "city");
		Define("worldMapNodes", "g", "sector", "sector_u", "type", "link");
		string[] edges = { "a-b", "b-c", "c-d", "d-e", "e-f", "d-f", "c-g", "a-f" };
		foreach(string edge in edges)
		{
			Define("worldMapEdges", "edge_" + edge, "from", edge.Split('-')[0], "to", edge.Split('-')[1], "requirement", edge == "a-f" ? "mission:mm_001" : null);
		}
		WorldMapManager map = new WorldMapManager();
		map.Build(InstanceManager.MyUserData.worldMapData, InstanceManager.MyUserData.missionData);
		Graph graph = map.GetGraphWholeMap();

		// A spot with two links is sailed through; with three it is a stop; a node of another
		// sector is a stop whatever it is.
		Assert.Equal(new[] { "c" }, Sorted(map.GetNavigableNodeSkusLinked("a", false)));
		Assert.Equal(new[] { "a", "d", "g" }, Sorted(map.GetNavigableNodeSkusLinked("c", false)));
		Assert.Equal(new[] { "c", "f" }, Sorted(map.GetNavigableNodeSkusLinked("d", false)));

		// The locked edge: left out of paths, unless locked edges are asked for.
		Assert.Equal(new[] { "a", "b", "c", "d", "f" }, graph.SearchPath("a", "f", false));
		Assert.Equal(new[] { "a", "f" }, graph.SearchPath("a", "f", true));
		Assert.Equal(new[] { "c", "f" }, Sorted(map.GetNavigableNodeSkusLinked("a", true)));
		Assert.Equal(new[] { "a", "e", "f" }, Sorted(graph.GetNodesAtSteps("c", 2)));
		Assert.Null(graph.SearchPath("a", "nowhere", true));

		// Completing its mission opens it.
		InstanceManager.MyUserData.missionData.LoadData(JSON.Parse("{\"lastMainMissionCompleted\":\"mm_001\"}"));
		Assert.Equal(1, graph.GetDistance("a", "f", false));
		Assert.Equal(new[] { "c", "f" }, Sorted(map.GetNavigableNodeSkusLinked("a", false)));
	}

	[Fact]
	public void TheJumpEventIsTheMainMissionsElseASideMissionsByChanceElseTheEdgesByWeight()
	{
		GameRun.StartInCity();
		MissionData missions = InstanceManager.MyUserData.missionData;
		WorldMapManager map = InstanceManager.WorldMapManager;
		// The rolls come from the generator seeded at login, as the server's do.
		System.Random server = new System.Random((int)(InstanceManager.RequestNetwork.i_uid % int.MaxValue));

		// No mission running: the edge's events, wme_none_001 (weight 30) then wme_explore_001 (70).
		for(int i = 0; i < 6; i++)
		{
			int roll = server.Next(1, 101);
			WorldMapEvent jump = map.CalculateJumpEvent("node_butchers", "node_oasis");
			Assert.Equal(roll, jump.EdgeInfo.DiceMapEvents);
			Assert.Equal(roll <= 30 ? "wme_none_001" : "wme_explore_001", jump.GetEventType().Sku);
		}

		// A side mission bound two jumps away: its event by its eventChance (50), rolled first.
		Mission side = TakeSideMission(missions, Mission.EDifficulty.Easy);
		side.NodeDestinationSku = "node_scavengers";
		for(int i = 0; i < 6; i++)
		{
			int roll = server.Next(1, 101);
			int mapRoll = (roll <= 50) ? -1 : server.Next(1, 101);
			WorldMapEvent jump = map.CalculateJumpEvent("node_butchers", "node_oasis");
			Assert.Equal(mapRoll, jump.EdgeInfo.DiceMapEvents);
			Assert.Equal(roll <= 50 ? "wme_sm_reach_001" : (mapRoll <= 30 ? "wme_none_001" : "wme_explore_001"), jump.GetEventType().Sku);
		}

		// Its last jump always brings it, still with a roll.
		server.Next(1, 101);
		WorldMapEvent last = map.CalculateJumpEvent("node_oasis", "node_scavengers");
		Assert.Equal("wme_sm_reach_001", last.GetEventType().Sku);
		Assert.Equal(side.Id, last.GetEventType().MissionId);

		// The main mission's step event wins without a roll: the next roll is the next jump's.
		missions.AcceptMainMission(missions.GetMainMission().Id, false);
		WorldMapEvent main = map.CalculateJumpEvent("node_butchers", "node_oasis");
		Assert.Equal("wme_mm_001_explore", main.GetEventType().Sku);
		Assert.True(main.WasGeneratedByMainMission());
		int nextRoll = server.Next(1, 101);
		Assert.Equal(nextRoll, map.CalculateJumpEvent("node_oasis", "node_butchers").EdgeInfo.DiceMapEvents);
	}

	[Fact]
	public void MissionsMoveOnTowardsTheirDestinationAndByKillsAndEndWhereTheyArrive()
	{
		GameRun.StartInCity();
		UserData user = InstanceManager.MyUserData;
		MissionData missions = user.missionData;
		WorldMapManager map = InstanceManager.WorldMapManager;
		List<Mission> completed = new List<Mission>();
		EventManager.Instance.AddEventListener(EventManager.EventName.MissionCompleted, new Listener(e => completed.Add(((MissionEvent)e).mission)));

		// Only a jump towards the destination is a step; each leg brings its own step's event,
		// whatever the steps done (back at the start after a lost boss fight, the first leg's).
		Mission main = missions.GetMainMission();
		missions.AcceptMainMission(main.Id, false);
		Assert.False(missions.NeedsToMarkJumpStepAsCompleted(main.Id, "node_oasis", "node_butchers"));
		Assert.True(missions.NeedsToMarkJumpStepAsCompleted(main.Id, "node_butchers", "node_oasis"));
		missions.CompleteJumpStepMission(main.Id, "node_butchers", "node_oasis");
		Assert.Equal(1, main.StepsDone);
		Assert.Equal("wme_mm_001_battle", main.GetWorldMapEventTypeForEdge("node_oasis", "node_scavengers").Sku);
		Assert.Equal("wme_mm_001_explore", main.GetWorldMapEventTypeForEdge("node_butchers", "node_oasis").Sku);
		Assert.True(missions.IsThisNodeDestinationForABossMission("node_scavengers"));

		// Arriving ends every mission bound there and pays them; the next main mission is offered.
		Mission errand = TakeSideMission(missions, Mission.EDifficulty.Easy);
		errand.NodeDestinationSku = "node_scavengers";
		long sc = user.softCurrency;
		long pc = user.premiumCurrency;
		missions.CompleteJumpStepMission(main.Id, "node_oasis", "node_scavengers");
		Assert.Equal(new[] { "mm_001", "sm_easy_reach_001" }, completed.Select(m => m.Sku));
		Assert.Equal(sc + 200 + 80, user.softCurrency);
		Assert.Equal(pc + 5, user.premiumCurrency);
		Assert.True(missions.HasMainMissionBeenCompleted("mm_001"));
		Assert.Equal("mm_002", missions.GetMainMission().Sku);
		Assert.True(missions.NeedsMainMissionToBeOffered());
		Assert.Equal(0, missions.GetSideMissionsRunningAmount());

		// A kill mission counts the won battles against its label, and ends the frame it has enough.
		Mission hunt = TakeSideMission(missions, Mission.EDifficulty.Mid);
		Assert.Null(TakeSideMission(missions, Mission.EDifficulty.Easy));
		Battle(map, true);
		Assert.Equal(1, hunt.AccumCurrentAmount);
		Assert.Equal("node_scavengers", map.GetShipCurrentNodeSku());
		GameRun.Frames(0.1f);
		Assert.Equal(Mission.EState.Running, hunt.State);
		sc = user.softCurrency;
		Battle(map, true);
		GameRun.Frames(0.1f);
		Assert.Equal(Mission.EState.Completed, hunt.State);
		Assert.Equal(sc + 60 + 150, user.softCurrency);

		// A battle lost loses the kill mission and takes the ship to its latest hangar, with the
		// consolation of the event's power.
		hunt = TakeSideMission(missions, Mission.EDifficulty.Mid);
		map.SetShipCurrentNodeSku("node_oasis");
		sc = user.softCurrency;
		Battle(map, false);
		Assert.Equal(0, missions.GetSideMissionsRunningAmount());
		Assert.Equal("node_scavengers", map.GetShipCurrentNodeSku());
		Assert.Equal(sc + 10, user.softCurrency);
	}

	/// <summary>The oasis - port edge's battle (wme_battle_001, a raider), won or lost.</summary>
	private static void Battle(WorldMapManager _map, bool _won)
	{
		WorldMapEvent jump = _map.CalculateJumpEvent("node_oasis", "node_scavengers");
		Assert.Equal("wme_battle_001", jump.GetEventType().Sku);
		jump.GetEventType().EnemyShipSkuUsed = "enm_raider_001";
		jump.CompleteJump(true, _won, _won, false, "node_oasis", "node_scavengers");
	}

	/// <summary>Takes the tavern's candidate of that difficulty; null when there is no room for it.</summary>
	private static Mission TakeSideMission(MissionData _missions, Mission.EDifficulty _difficulty)
	{
		_missions.ClearCandidateSideMissions();
		Mission candidate = _missions.GetCandidateSideMissionsByDifficulties(1, 1, 0, false, true).GetMissionsByDifficulty(_difficulty)[0];
		_missions.AcceptSideMission(candidate.Id);
		return candidate.IsActive() ? candidate : null;
	}

	private static void Define(string _category, string _sku, params string[] _attributes)
	{
		Dictionary<string, string> values = new Dictionary<string, string>();
		values["sku"] = _sku;
		for(int i = 0; i + 1 < _attributes.Length; i += 2)
		{
			if(_attributes[i + 1] != null)
			{
				values[_attributes[i]] = _attributes[i + 1];
			}
		}
		DefinitionsManager.Instance.GetDefinitions(_category)[_sku] = new DefinitionNode(values);
	}

	private static string[] Sorted(List<string> _skus)
	{
		return _skus.OrderBy(s => s).ToArray();
	}

	class Listener : EventListener
	{
		readonly System.Action<CustomEvent> onEvent;
		public Listener(System.Action<CustomEvent> _onEvent) { onEvent = _onEvent; }
		public void OnCustomEvent(EventManager.EventName _type, CustomEvent _ev) { onEvent(_ev); }
	}
}
