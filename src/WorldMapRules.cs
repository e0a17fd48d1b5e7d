using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The world map as the definitions describe it: sectors ("sectors"), nodes
/// ("worldMapNodes") and the edges that join them ("worldMapEdges"), with the events and hazards of
/// each edge. Read once when built.
/// </summary>
public class WorldMapRules
{
	public const string SECTORS_CATEGORY = "sectors";
	public const string NODES_CATEGORY = "worldMapNodes";
	public const string EDGES_CATEGORY = "worldMapEdges";

	private Dictionary<string, DefinitionNode> sectors;
	private Dictionary<string, DefinitionNode> nodes;
	private List<DefinitionNode> edges;
	private Graph graph;
	// Sector graphs by sector and by whether the links to other sectors are in them.
	private Dictionary<string, Graph> sectorGraphs = new Dictionary<string, Graph>();
	private Dictionary<string, Graph> sectorGraphsWithLinks = new Dictionary<string, Graph>();

	public WorldMapRules()
	{
		DefinitionsManager dm = DefinitionsManager.Instance;
		sectors = dm.GetDefinitions(SECTORS_CATEGORY);
		nodes = dm.GetDefinitions(NODES_CATEGORY);
		edges = new List<DefinitionNode>(dm.GetDefinitions(EDGES_CATEGORY).Values);

		graph = new Graph();
		foreach(string nodeSku in nodes.Keys)
		{
			graph.AddNode(nodeSku);
		}
		for(int i = 0; i < edges.Count; i++)
		{
			DefinitionNode edge = edges[i];
			graph.AddEdge(edge.Get("from"), edge.Get("to"), edge.Get("requirement"));
		}
	}

	/// <summary>
	/// Every edge joins known nodes, every node is in a known sector, and every sector has a safe
	/// node with a hangar. Each fault is logged.
	/// </summary>
	public bool AreRulesConsistent()
	{
		bool consistent = true;
		for(int i = 0; i < edges.Count; i++)
		{
			DefinitionNode edge = edges[i];
			if(!nodes.ContainsKey(edge.Get("from") ?? string.Empty) || !nodes.ContainsKey(edge.Get("to") ?? string.Empty))
			{
				Debug.LogError("[WorldMapRules] Edge " + edge.sku + " joins unknown nodes.");
				consistent = false;
			}
		}

		foreach(KeyValuePair<string, DefinitionNode> pair in nodes)
		{
			if(!ContainsSector(pair.Value.Get("sector")))
			{
				Debug.LogError("[WorldMapRules] Node " + pair.Key + " is in no known sector.");
				consistent = false;
			}
		}

		foreach(string sectorSku in sectors.Keys)
		{
			string safeNodeSku = GetSafeNodeSkuInSector(sectorSku);
			if(string.IsNullOrEmpty(safeNodeSku) || !HasHangar(safeNodeSku))
			{
				Debug.LogError("[WorldMapRules] Sector " + sectorSku + " has no safe node with a hangar.");
				consistent = false;
			}
		}

		return consistent;
	}

	// Graphs ---------------------------------------------------------------------------------

	public Graph GetGraph()
	{
		return graph;
	}

	/// <summary>
	/// The nodes of the sector and the edges among them; with _includeLinks also the edges that
	/// leave the sector and the nodes they reach. Null for an unknown sector.
	/// </summary>
	public Graph GetGraphBySector(string _sectorSku, bool _includeLinks)
	{
		if(!ContainsSector(_sectorSku))
		{
			return null;
		}

		Dictionary<string, Graph> cache = _includeLinks ? sectorGraphsWithLinks : sectorGraphs;
		Graph sectorGraph;
		if(!cache.TryGetValue(_sectorSku, out sectorGraph))
		{
			sectorGraph = new Graph();
			foreach(KeyValuePair<string, DefinitionNode> pair in nodes)
			{
				if(pair.Value.Get("sector") == _sectorSku)
				{
					sectorGraph.AddNode(pair.Key);
				}
			}
			for(int i = 0; i < edges.Count; i++)
			{
				string from = edges[i].Get("from");
				string to = edges[i].Get("to");
				bool fromIn = BelongsNodeToSector(from, _sectorSku);
				bool toIn = BelongsNodeToSector(to, _sectorSku);
				if((fromIn && toIn) || (_includeLinks && (fromIn || toIn)))
				{
					sectorGraph.AddEdge(from, to, edges[i].Get("requirement"));
				}
			}
			cache.Add(_sectorSku, sectorGraph);
		}
		return sectorGraph;
	}

	// Sectors --------------------------------------------------------------------------------

	private DefinitionNode GetSector(string _sectorSku)
	{
		DefinitionNode def;
		return (_sectorSku != null && sectors.TryGetValue(_sectorSku, out def)) ? def : null;
	}

	public bool ContainsSector(string _sectorSku)
	{
		return GetSector(_sectorSku) != null;
	}

	public string GetSectorTidName(string _sectorSku)
	{
		DefinitionNode def = GetSector(_sectorSku);
		return (def == null) ? null : def.Get("tidName");
	}

	public string GetSectorAssetName(string _sectorSku)
	{
		DefinitionNode def = GetSector(_sectorSku);
		return (def == null) ? null : def.Get("assetName");
	}

	public string GetNavigationSceneNameForSector(string _sectorSku)
	{
		DefinitionNode def = GetSector(_sectorSku);
		return (def == null) ? null : def.Get("navigationScene");
	}

	/// <summary>
	/// Where a ship of the sector is safe: the sector's safeNode, else its first node with a hangar.
	/// </summary>
	public string GetSafeNodeSkuInSector(string _sectorSku)
	{
		DefinitionNode def = GetSector(_sectorSku);
		if(def == null)
		{
			return null;
		}

		string safeNodeSku = def.Get("safeNode");
		if(string.IsNullOrEmpty(safeNodeSku) || !nodes.ContainsKey(safeNodeSku))
		{
			safeNodeSku = null;
			foreach(KeyValuePair<string, DefinitionNode> pair in nodes)
			{
				if(pair.Value.Get("sector") == _sectorSku && HasHangar(pair.Key))
				{
					safeNodeSku = pair.Key;
					break;
				}
			}
		}
		return safeNodeSku;
	}

	// Nodes ----------------------------------------------------------------------------------

	private DefinitionNode GetNode(string _nodeSku)
	{
		DefinitionNode def;
		return (_nodeSku != null && nodes.TryGetValue(_nodeSku, out def)) ? def : null;
	}

	public string GetSectorSkuOfNode(string _nodeSku)
	{
		DefinitionNode def = GetNode(_nodeSku);
		return (def == null) ? null : def.Get("sector");
	}

	public bool BelongsNodeToSector(string _nodeSku, string _sectorSku)
	{
		string sectorSku = GetSectorSkuOfNode(_nodeSku);
		return sectorSku != null && sectorSku == _sectorSku;
	}

	/// <summary>
	/// "spot", "town", "city" or "link" (WorldMapManager.ENodeType); null for an unknown node.
	/// </summary>
	public string GetNodeTypeSku(string _nodeSku)
	{
		DefinitionNode def = GetNode(_nodeSku);
		return (def == null) ? null : def.Get("type");
	}

	public string GetNodeTidName(string _nodeSku)
	{
		DefinitionNode def = GetNode(_nodeSku);
		return (def == null) ? null : def.Get("tidName");
	}

	/// <summary>
	/// The city scene of the node.
	/// </summary>
	public string GetNodeSceneName(string _nodeSku)
	{
		DefinitionNode def = GetNode(_nodeSku);
		return (def == null) ? null : def.Get("scene");
	}

	public string GetTavernSceneName(string _nodeSku)
	{
		DefinitionNode def = GetNode(_nodeSku);
		return (def == null) ? null : def.Get("tavernScene");
	}

	public bool HasHangar(string _nodeSku)
	{
		DefinitionNode def = GetNode(_nodeSku);
		return def != null && def.GetAsBool("hangar", false);
	}

	public bool HasTavern(string _nodeSku)
	{
		DefinitionNode def = GetNode(_nodeSku);
		return def != null && def.GetAsBool("tavern", false);
	}

	public bool IsACity(string _nodeSku)
	{
		return GetNodeTypeSku(_nodeSku) == WorldMapManager.ENodeTypeToSku(WorldMapManager.ENodeType.City);
	}

	public bool IsATown(string _nodeSku)
	{
		return GetNodeTypeSku(_nodeSku) == WorldMapManager.ENodeTypeToSku(WorldMapManager.ENodeType.Town);
	}

	public bool IsASettlement(string _nodeSku)
	{
		return IsACity(_nodeSku) || IsATown(_nodeSku);
	}

	/// <summary>
	/// A ship can land in a settlement whose requirement the player meets.
	/// </summary>
	public bool CanEnterInNode(string _nodeSku)
	{
		if(!IsASettlement(_nodeSku))
		{
			return false;
		}

		string requirement = GetNode(_nodeSku).Get("requirement");
		UserData userData = InstanceManager.MyUserData;
		return string.IsNullOrEmpty(requirement) || userData == null || userData.MeetsRequirement(requirement);
	}

	// Edges ----------------------------------------------------------------------------------

	/// <summary>
	/// The edge between both nodes, in either direction; null when they are not joined.
	/// </summary>
	private DefinitionNode GetEdge(string _nodeFromSku, string _nodeToSku)
	{
		for(int i = 0; i < edges.Count; i++)
		{
			string from = edges[i].Get("from");
			string to = edges[i].Get("to");
			if((from == _nodeFromSku && to == _nodeToSku) || (from == _nodeToSku && to == _nodeFromSku))
			{
				return edges[i];
			}
		}
		return null;
	}

	/// <summary>
	/// New pooled event types for the jump: the edge's "events" ("worldMapEvents" skus, comma
	/// separated), else those of the destination's sector. Null when there are none.
	/// </summary>
	public List<WorldMapEventType> GetEdgeEventTypes(string _nodeFromSku, string _nodeToSku)
	{
		DefinitionNode edge = GetEdge(_nodeFromSku, _nodeToSku);
		string eventSkus = (edge == null) ? null : edge.Get("events");
		if(string.IsNullOrEmpty(eventSkus))
		{
			DefinitionNode sector = GetSector(GetSectorSkuOfNode(_nodeToSku));
			eventSkus = (sector == null) ? null : sector.Get("events");
		}

		List<WorldMapEventType> result = null;
		if(!string.IsNullOrEmpty(eventSkus))
		{
			string[] skus = eventSkus.Split(',');
			for(int i = 0; i < skus.Length; i++)
			{
				WorldMapEventType eventType = WorldMapEventType.GetEventTypeFromSku(skus[i].Trim(), -1);
				if(eventType != null)
				{
					if(result == null)
					{
						result = new List<WorldMapEventType>();
					}
					result.Add(eventType);
				}
			}
		}
		return result;
	}

	/// <summary>
	/// The edge's hazardType (see "hazards"), or null.
	/// </summary>
	public string GetEdgeHazardType(string _nodeFromSku, string _nodeToSku)
	{
		DefinitionNode edge = GetEdge(_nodeFromSku, _nodeToSku);
		return (edge == null) ? null : edge.Get("hazardType");
	}
}
