/*
 * Answers world-map questions by combining content rules (the node and sector graph and node
 * properties) with the player's saved world-map and mission state. Build must run first: it loads
 * rules if needed, binds the data objects and recreates the jump event manager. It also replaces
 * saved skus that the rules do not define (latest hangar, current node, pending jump, side-mission
 * destinations) and reports each replacement to the server. Most node and sector queries forward
 * to the rules object, while ship position and end-of-battle state read and write the data object
 * and are mirrored through the network layer. Enemy ship selection scans the rules manager's
 * rating-sorted sku list, filters by requirements, purpose and label, and picks a random candidate
 * inside a rating interval.
 */
using System.Collections.Generic;
using UnityEngine;

public class WorldMapManager
{
    public enum ENodeAccess
    {
        None = 0,
        Accessible = 1,
        Inaccessible = 2,
        Selected = 3,
    }

    /// <summary>
    /// Bit-flag values; GetNodeLabel returns Goal when the node is the destination of any mission
    /// and None otherwise.
    /// </summary>
    public enum ENodeLabel
    {
        None = 0,
        Goal = 1 << 0,
    }

    /// <summary>
    /// Values are positional: each member's integer equals the index of its sku in nodeTypeSkus,
    /// which both conversion methods rely on.
    /// </summary>
    public enum ENodeType
    {
        None = 0,
        Spot,
        Town,
        City,
        Link,
    }

    /// <summary>
    /// Order must match ENodeType, because a sku's list index is cast straight to the enum.
    /// </summary>
    private static List<string> nodeTypeSkus = new List<string>() { "none", "spot", "town", "city", "link" };

    /// <summary>
    /// Unknown skus map to None: "city" has index 3 and becomes City, while "harbor" gives -1 and
    /// becomes None. The lookup is an exact, case-sensitive string match.
    /// </summary>
    public static ENodeType SkuToENodeType(string _value)
    {
        int index = nodeTypeSkus.IndexOf(_value);
        return (ENodeType)((index == -1) ? (int)ENodeType.None : index);
    }

    /// <summary>
    /// Out-of-range values fall back to None's sku by recursing once with None, whose index 0 is
    /// within the list.
    /// </summary>
    public static string ENodeTypeToSku(ENodeType _value)
    {
        int index = (int)_value;
        return (index < 0 || index >= nodeTypeSkus.Count) ? ENodeTypeToSku(ENodeType.None) : nodeTypeSkus[index];
    }

    /// <summary>
    /// Content definitions for the graph, nodes and sectors; created by LoadRules when null and set
    /// back to null by Clear.
    /// </summary>
    private WorldMapRules rules;
    /// <summary>
    /// Player world-map state; if Build receives null, every correction step is skipped but the
    /// manager is still marked built.
    /// </summary>
    private WorldMapData data;
    private MissionData missionData;
    /// <summary>
    /// Set at the end of every Build, even when data is null; cleared only by Clear.
    /// </summary>
    private bool isBuilt;
    /// <summary>
    /// Replaced on construction and on every Build, so any jump event state it held is discarded
    /// each time.
    /// </summary>
    private WorldMapEventManager wmEventManager;
    /// <summary>
    /// Scratch list reused by GetEnemyShipSkuForRatingInterval; allocated on first use and cleared
    /// on each later call.
    /// </summary>
    private List<string> enemyShipSkusCandidates;

    public WorldMapManager()
    {
        // Clear runs before wmEventStart, so its ClearJumpEvent call finds no event manager and
        // does nothing.
        Clear();
        wmEventStart();
        enemyShipSkusCandidates = null;
    }

    // Internal Methods ----------------------------------------------------------------------
    private void Clear()
    {
        // missionData, the event manager and the candidate list are left as they are; only rules,
        // data and the built flag are reset.
        rules = null;
        data = null;
        isBuilt = false;
        ClearJumpEvent();
    }

    public bool AreRulesConsistent()
    {
        // Dereferences rules, so LoadRules or Build must have run first.
        return rules.AreRulesConsistent();
    }

    public bool NeedsToLoadRules()
    {
        return rules == null;
    }

    public void LoadRules()
    {
        if (NeedsToLoadRules())
        {
            rules = new WorldMapRules();
        }
    }
    /// <summary>
    /// Can run more than once (Reset does so). Each call recreates the event manager and repeats
    /// all corrections against the current data.
    /// </summary>
    public void Build(WorldMapData _data, MissionData _missionData)
    {
        if (NeedsToLoadRules())
        {
            LoadRules();
        }

        missionData = _missionData;
        wmEventStart();
        data = _data;
        // With null data nothing is validated, but isBuilt still becomes true below.
        if (data != null)
        {
            Graph graph = rules.GetGraph();
            if (graph != null)
            {
                string currentNodeSku = data.GetShipCurrentNodeSku();
                string currentSectorSku = data.GetShipCurrentSectorSku();
                string hangarSku = data.GetLatestHangarNodeSku();
                // Computed up front because it is the fallback for an unknown hangar and, through
                // hangarSku, for an unknown current node.
                string sectorHangarSku = GetSafeNodeSkuInSector(currentSectorSku);
                bool resetJump = false;
                // Check latest hangar and correct it if it is not defined in rules
                if (!graph.ContainsNode(hangarSku) || !HasHangar(hangarSku))
                {
                    // Keeps the server's value so the correction request can send both the old and
                    // the new sku.
                    string serverHangarSku = hangarSku;
                    hangarSku = sectorHangarSku;
                    data.SetLatestHangarNodeSku(hangarSku);
                    InstanceManager.RequestNetwork.WorldMapCorrectLatestHangarNodeSku(serverHangarSku, hangarSku);
                    Debug.LogWarning("Sku of the latest hangar <" + serverHangarSku + "> is not defined in content. <" + hangarSku + "> will be used instead.");
                }
                // Check current node and correct it if it is not defined in rules
                if (!rules.BelongsNodeToSector(currentNodeSku, currentSectorSku) || !graph.ContainsNode(currentNodeSku))
                {
                    // Falls back to the hangar, which may already have been corrected above. An
                    // unknown node and an unknown hangar both end at the sector's safe node.
                    string serverNodeSku = currentNodeSku;
                    currentNodeSku = hangarSku;
                    data.SetShipCurrentNodeSku(currentNodeSku);
                    InstanceManager.RequestNetwork.WorldMapCorrectShipCurrentNodeSku(serverNodeSku, currentNodeSku);
                    Debug.LogWarning("Sku of the current node <" + serverNodeSku + "> is not defined in content. <" + currentNodeSku + "> will be used instead.");
                    // Moving the ship invalidates any pending jump, so the jump is reset below
                    // without further checks.
                    resetJump = true;
                }
                // Only a pending jump, meaning a non-empty target sku, can need resetting.
                if (!string.IsNullOrEmpty(data.GetJumpNodeToSku()))
                {
                    // if the next node to jump is not known or the same as the current one, reset the jump properly
                    if (!resetJump)
                    {
                        // When the node was not corrected, the jump is still reset if its target
                        // is not in the graph or equals the current node.
                        resetJump = !graph.ContainsNode(data.GetJumpNodeToSku()) || data.GetJumpNodeToSku() == currentNodeSku;
                    }
                    if (resetJump)
                    {
                        // Passing true also tells the server that the jump was reset.
                        ResetJump(true);
                    }
                }
            }

            // Side missions: correct previous node if it is not defined in rules
            List<int> serverIds = missionData.GetSideMissionServerIds();
            if (serverIds != null)
            {
                int i, count = serverIds.Count;
                for (i = 0; i < count; i++)
                {
                    int serverMissionId = serverIds[i];
                    Mission mission = missionData.GetSideMissionByServerId(serverMissionId);
                    // Only missions that must be completed in a node have a destination to
                    // validate.
                    if (mission.NeedsToBeCompletedInNode())
                    {
                        string destinationSku = mission.NodeDestinationSku;
                        // A destination is kept only if the graph contains it and the rules treat
                        // it as a settlement.
                        if (!graph.ContainsNode(destinationSku) || !IsASettlement(destinationSku))
                        {
                            // The search starts at the mission's remaining steps and lowers the
                            // distance by one each time no settlement is found. For example, with
                            // 3 steps it tries nodes 3 steps away, then 2, then 1, and stops at 0.
                            int stepsToGo = missionData.GetStepsToGo(serverMissionId);
                            string serverDestinationSku = destinationSku;
                            destinationSku = null;
                            while (destinationSku == null && stepsToGo > 0)
                            {
                                // Distances are measured from the ship's current node, which may
                                // already have been corrected above.
                                List<string> settlements = graph.GetNodesAtSteps(data.GetShipCurrentNodeSku(), stepsToGo);
                                if (settlements.Count > 0)
                                {
                                    // Removes non-settlements in place; k advances only when an
                                    // element is kept, because a removal shifts the next element
                                    // into slot k.
                                    int k = 0;
                                    while (k < settlements.Count)
                                    {
                                        if (IsASettlement(settlements[k]))
                                        {
                                            k++;
                                        }
                                        else
                                        {
                                            settlements.RemoveRange(k, 1);
                                        }
                                    }
                                }
                                if (settlements.Count > 0)
                                {
                                    // Unity's integer Random.Range excludes its upper bound, so
                                    // any kept settlement can be chosen.
                                    destinationSku = settlements[UnityEngine.Random.Range(0, settlements.Count)];
                                }
                                else
                                {
                                    stepsToGo--;
                                }
                            }
                            // If no settlement exists at any distance, the mission keeps its
                            // undefined destination and no request is sent.
                            if (destinationSku != null)
                            {
                                mission.NodeDestinationSku = destinationSku;
                                InstanceManager.RequestNetwork.WorldMapCorrectSideMissionNodeDestinationSku(serverMissionId, serverDestinationSku, destinationSku);
                                Debug.LogWarning("Sku of the current node <" + serverDestinationSku + "> is not defined in content. <" + destinationSku + "> will be used instead.");
                            }
                        }
                    }
                }
            }


        }
        isBuilt = true;
    }

    public bool IsBuilt()
    {
        return isBuilt;
    }

    /// <summary>
    /// Resets the saved data and then the mission data, then rebuilds with the same objects so
    /// every correction runs again on the reset values.
    /// </summary>
    public void Reset()
    {
        if (data != null)
        {
            data.Reset();
        }
        missionData.Reset();
        Build(data, missionData);
    }

    public MissionData GetMissionData()
    {
        return missionData;
    }

    public ENodeType GetNodeType(string _nodeSku)
    {
        // The rules' type sku goes through SkuToENodeType, so an unknown type comes back as None.
        return SkuToENodeType(rules.GetNodeTypeSku(_nodeSku));
    }

    public string GetFirstSectorSku()
    {
        return RulesManager.Instance.GetWorldMapFirstSectorSku();
    }

    public string GetFirstHangarNodeSku()
    {
        // Uses the first sector's safe node, the same fallback Build uses for an undefined hangar.
        return GetSafeNodeSkuInSector(GetFirstSectorSku());
    }

    public string GetFirstNodeSku()
    {
        return RulesManager.Instance.GetWorldMapFirstNodeSku();
    }

    /// <summary>
    /// Returns the sku of the last definition in the unbroken run of met requirements counted from
    /// the start of the list. It returns null when hazards are disabled in config, no definitions
    /// exist for the type, or the first definition already fails.
    /// </summary>
    public string GetCurrentHazardSkuByType(string _hazardType)
    {
        DefinitionNode def = null;
        RulesManager rm = RulesManager.Instance;
        if (InstanceManager.Config.UseHazards())
        {
            List<DefinitionNode> defs = rm.GetHazardDefinitionsByType(_hazardType);
            if (defs != null)
            {
                int i, count = defs.Count;
                UserData ud = InstanceManager.MyUserData;
                for (i = 0; i < count; i++)
                {
                    if (!ud.MeetsRequirement("hazards", rm.GetSku(defs[i])))
                    {
                        break;
                    }
                }
                // Worked example: requirements met for definitions 0 and 1 but not 2 break the
                // loop at i = 2, so definition 1 is used. If definition 0 fails, i stays 0 and
                // nothing is chosen.
                if (i > 0)
                {
                    def = defs[i - 1];
                }
            }
        }
        return def == null ? null : rm.GetSku(def);
    }

    /// <summary>
    /// Uses the same selection as the hazard lookup: the last map-settings definition before the
    /// first unmet requirement, or null if the first is already unmet or there are no definitions.
    /// </summary>
    public DefinitionNode GetCurrentMapSettingsDefinition()
    {
        DefinitionNode def = null;
        RulesManager rm = RulesManager.Instance;
        List<DefinitionNode> defs = rm.GetMapSettingsDefinitions();
        if (defs != null)
        {
            UserData ud = InstanceManager.MyUserData;
            int i, count = defs.Count;
            for (i = 0; i < count; i++)
            {
                if (!ud.MeetsRequirement("mapSettings", rm.GetSku(defs[i])))
                {
                    break;
                }
            }
            if (i > 0)
            {
                def = defs[i - 1];
            }
        }

        return def;
    }

    /// <summary>
    /// Collects the nodes reachable for navigation from _nodeSku. Kept neighbours are towns,
    /// cities, nodes in another sector (treated as links) and spots with at least 3 direct links.
    /// Any other neighbour is passed through by recursing into it, so chains of minor nodes are
    /// skipped. Returns null when the sector graph or the neighbour list is missing.
    /// </summary>
    public List<string> GetNavigableNodeSkusLinked(string _nodeSku, bool _useLockedEdges = true, List<string> _nodesStored = null)
    {
        List<string> result = null;
        string nodeSectorSku = GetSectorSkuOfNode(_nodeSku);
        // The graph is that of the start node's sector, and the recursion reuses this method, so
        // each level looks up the sector of the node it starts from.
        Graph graph = GetGraphBySector(nodeSectorSku);
        if (graph != null)
        {
            List<string> dll = graph.GetNodeSkusDirectlyLinked(_nodeSku, _useLockedEdges);
            if (dll != null)
            {
                result = new List<string>();

                int i, count = dll.Count;
                string nodeSku;
                bool add = false;
                for (i = 0; i < count; i++)
                {
                    nodeSku = dll[i];
                    // Skips duplicates and nodes already passed through anywhere in this
                    // traversal, which also ends cycles between minor nodes.
                    if (result.Contains(nodeSku) || (_nodesStored != null && _nodesStored.Contains(nodeSku)))
                    {
                        continue;
                    }
                    ENodeType type = GetNodeType(nodeSku);
                    // A neighbour in another sector counts as a link whatever its own type, so it
                    // is added and never recursed into.
                    if (GetSectorSkuOfNode(nodeSku) != nodeSectorSku)
                    {
                        type = ENodeType.Link;
                    }

                    switch (type)
                    {
                        case ENodeType.Spot:
                            // a spot must be treated as a direct link only if 3 or more nodes are direct linked to it.
                            add = graph.GetNodeSkusDirectlyLinked(nodeSku, _useLockedEdges).Count >= 3;
                            break;
                        case ENodeType.City:
                        case ENodeType.Town:
                        case ENodeType.Link:
                            add = true;
                            break;
                        default:
                            add = false;
                            break;
                    }

                    if (add)
                    {
                        result.Add(nodeSku);
                    }
                    else
                    {
                        // Created when first needed and handed down, so all deeper calls share and
                        // append to one visited list, including a list supplied by the caller.
                        if (_nodesStored == null)
                        {
                            _nodesStored = new List<string>();
                        }
                        _nodesStored.Add(nodeSku);
                        List<string> nl = GetNavigableNodeSkusLinked(nodeSku, _useLockedEdges, _nodesStored);
                        if (nl != null)
                        {
                            int j, countJ = nl.Count;
                            for (j = 0; j < countJ; j++)
                            {
                                // The start node can reappear as a neighbour of a node it passed
                                // through; it is excluded so a node never lists itself.
                                if (nl[j] != _nodeSku && !result.Contains(nl[j]))
                                {
                                    result.Add(nl[j]);
                                }
                            }
                        }
                    }
                }
            }
        }

        return result;
    }

    public string GetNodeSceneName(string _nodeSku)
    {
        return rules.GetNodeSceneName(_nodeSku);
    }

    public string GetNodeTidName(string _nodeSku)
    {
        return rules.GetNodeTidName(_nodeSku);
    }

    public string GetTavernSceneName(string _nodeSku)
    {
        return rules.GetTavernSceneName(_nodeSku);
    }

    public string GetSectorAssetName(string _sectorSku)
    {
        return rules.GetSectorAssetName(_sectorSku);
    }

    public bool IsATown(string _nodeSku)
    {
        return rules.IsATown(_nodeSku);
    }

    public bool IsACity(string _nodeSku)
    {
        return rules.IsACity(_nodeSku);
    }

    public bool IsASettlement(string _nodeSku)
    {
        return rules.IsASettlement(_nodeSku);
    }

    public bool HasHangar(string _nodeSku)
    {
        return rules.HasHangar(_nodeSku);
    }

    public bool HasTavern(string _nodeSku)
    {
        return rules.HasTavern(_nodeSku);
    }

    public bool CanEnterInNode(string _nodeSku)
    {
        return rules.CanEnterInNode(_nodeSku);
    }

    public virtual bool ContainsSector(string _sku)
    {
        return rules.ContainsSector(_sku);
    }

    public string GetSafeNodeSkuInSector(string _sectorSku)
    {
        return rules.GetSafeNodeSkuInSector(_sectorSku);
    }

    /// <summary>
    /// The whole-map graph spans every sector; GetNodeSkuInSectorTowardsNodeSku uses it for paths
    /// that leave a sector.
    /// </summary>
    public Graph GetGraphWholeMap()
    {
        return rules.GetGraph();
    }

    public Graph GetGraphBySector(string _sectorSku)
    {
        return rules.GetGraphBySector(_sectorSku, true);
    }

    public string GetSectorSkuOfNode(string _nodeSku)
    {
        return rules.GetSectorSkuOfNode(_nodeSku);
    }

    public string GetNavigationSceneNameForSector(string _sectorSku)
    {
        return rules.GetNavigationSceneNameForSector(_sectorSku);
    }

    public string GetSectorTidName(string _sectorSku)
    {
        return rules.GetSectorTidName(_sectorSku);
    }

    public string GetShipCurrentSectorSku()
    {
        return data.GetShipCurrentSectorSku();
    }

    public void SetShipCurrentSectorSku(string _nodeSku)
    {
        data.SetShipCurrentSectorSku(_nodeSku);
        // Also records the sector in metrics as the last one played.
        InstanceManager.MetricsManager.parameters.SetLastSectorPlayerPlayed(_nodeSku);
    }

    public string GetShipCurrentNodeSku()
    {
        return data.GetShipCurrentNodeSku();
    }

    /// <summary>
    /// Moving onto a node with a hangar also makes it the latest hangar; otherwise the latest
    /// hangar stays unchanged. Unlike Build's corrections, nothing here is sent to the server.
    /// </summary>
    public void SetShipCurrentNodeSku(string _nodeSku)
    {
        data.SetShipCurrentNodeSku(_nodeSku);
        if (HasHangar(_nodeSku))
        {
            data.SetLatestHangarNodeSku(_nodeSku);
        }
        InstanceManager.MetricsManager.parameters.SetLastSpotPlayerVisit(_nodeSku);
    }

    public void ResetJump(bool _notifyServer)
    {
        data.ResetJump();
        // With false, only the local data is reset.
        if (_notifyServer)
        {
            InstanceManager.RequestNetwork.SaveWorldMapJumpReseted();
        }
    }

    public string GetLatestHangarNodeSku()
    {
        return data.GetLatestHangarNodeSku();
    }

    /// <summary>
    /// Unlike the update in SetShipCurrentNodeSku, a node without a hangar is rejected with an
    /// error log and the previous latest hangar stays.
    /// </summary>
    private void SetLatestHangarNodeSku(string _nodeSku)
    {
        if (HasHangar(_nodeSku))
        {
            data.SetLatestHangarNodeSku(_nodeSku);
        }
        else
        {
            Debug.LogError("Node " + _nodeSku + " can't be set as latest hangar because it's not defined as a node with hangar.");
        }
    }

    /// <summary>
    /// Order matters: the current node is set last, so if it has a hangar it replaces
    /// _latestHangarNodeSku as the latest hangar.
    /// </summary>
    public void SetShip(string _sectorSku, string _currentNodeSku, string _latestHangarNodeSku)
    {
        SetShipCurrentSectorSku(_sectorSku);
        SetLatestHangarNodeSku(_latestHangarNodeSku);
        SetShipCurrentNodeSku(_currentNodeSku);
    }

    // WorldMapEvent -------------------------------------------------------------------------
    
    private void wmEventStart()
    {
        wmEventManager = new WorldMapEventManager(this);
    }

    public WorldMapEvent CalculateJumpEvent(string _nodeFromSku, string _nodeToSku, bool _nullIsAllowed = false)
    {
        return wmEventManager.CalculateJumpEvent(_nodeFromSku, _nodeToSku, _nullIsAllowed);
    }

    public bool IsThereAJumpEvent()
    {
        return wmEventManager.IsThereAJumpEvent();
    }

    public WorldMapEvent GetWorldMapEvent()
    {
        return wmEventManager.GetWorldMapEvent();
    }

    private void ClearJumpEvent()
    {
        // Null-checked because Clear runs in the constructor before the event manager exists.
        if (wmEventManager != null)
        {
            wmEventManager.ClearJumpEvent();
        }
    }

    public string GetJumpToResumeNodeFrom()
    {
        return wmEventManager.GetJumpToResumeNodeFrom();
    }

    public string GetJumpToResumeNodeTo()
    {
        return wmEventManager.GetJumpToResumeNodeTo();
    }

    // Missions ------------------------------------------------------------------------------

    public ENodeLabel GetNodeLabel(string _nodeSku)
    {
        // Only the Goal flag is ever produced here; it is set when any mission has this node as
        // its destination.
        return (ENodeLabel)(missionData.IsThisNodeDestinationOfAnyMission(_nodeSku) ? (int)ENodeLabel.Goal : (int)ENodeLabel.None);
    }

    public bool NeedsNodeDestinationToBePresented(string _nodeSku)
    {
        return missionData.NeedsNodeDestinationToBePresented(_nodeSku);
    }

    public void MarkNodeDestinationAsPresented(string _nodeSku)
    {
        missionData.MarkNodeDestinationAsPresented(_nodeSku);
    }

    public bool IsThisNodeDestinationForABossMission(string _nodeSku)
    {
        return missionData.IsThisNodeDestinationForABossMission(_nodeSku);
    }

    public Transaction GetRewardBattlePvEAfterLoosing()
	{
        return wmEventManager.GetRewardBattlePvEAfterLoosing();
	}

    // ---------------------------------------------------------------------------------------
    
    public void SetupWorldMapEdgeInfo(WorldMapEdgeInfo _edgeInfo, string _nodeFrom, string _nodeTo)
    {
        // A null info object is ignored and no rules or mission lookups are made.
        if (_edgeInfo != null)
        {
            _edgeInfo.Setup(
                _nodeFrom,
                _nodeTo,
                rules.GetEdgeEventTypes(_nodeFrom, _nodeTo),
                missionData.GetMainMissionWorldMapEdgeEvent(_nodeFrom, _nodeTo),
                missionData.GetSideMissionsWorldMapEdgeEvents(_nodeFrom, _nodeTo),
                rules.GetEdgeHazardType(_nodeFrom, _nodeTo));
        }
    }

    public string GetEdgeHazardType(string _nodeFrom, string _nodeTo)
    {
        return rules.GetEdgeHazardType(_nodeFrom, _nodeTo);
    }

    public string GetEdgeHazardSku(string _nodeFrom, string _nodeTo)
    {
        // Returns null when hazards are off or the player meets no hazard requirement for the
        // edge's hazard type.
        return GetCurrentHazardSkuByType(GetEdgeHazardType(_nodeFrom, _nodeTo));
    }

    /// <summary>
    /// Gives the node inside the start node's sector to head for on the way to _nodeToSku. This is
    /// the target itself if the sector graph contains it, otherwise the last node on the whole-map
    /// path that is still in the sector. With _returnSectorSkuForLink, the sector of the path node
    /// right after that one is returned instead. Returns null for empty inputs, a node with no
    /// sector, or no path.
    /// </summary>
    public string GetNodeSkuInSectorTowardsNodeSku(string _nodeFromSku, string _nodeToSku, bool _returnSectorSkuForLink = false)
    {
        string result = null;
        if (!string.IsNullOrEmpty(_nodeFromSku) && !string.IsNullOrEmpty(_nodeToSku))
        {
            string sectorSku = GetSectorSkuOfNode(_nodeFromSku);
            if (!string.IsNullOrEmpty(sectorSku))
            {
                Graph graphSector = GetGraphBySector(sectorSku);
                if (graphSector.ContainsNode(_nodeToSku))
                {
                    result = _nodeToSku;
                }
                else
                {
                    Graph graphWholeMap = GetGraphWholeMap();
                    List<string> path = graphWholeMap.SearchPath(_nodeFromSku, _nodeToSku, true);
                    if (path != null && path.Count > 0)
                    {
                        int i, count = path.Count;
                        // Scans backwards to find the last in-sector node on the path. For path
                        // [A, B, X, Y] with A and B in the sector, the scan stops at i = 1 and
                        // yields B, or X's sector when the flag is set.
                        for (i = count - 1; i > -1; i--)
                        {
                            if (graphSector.ContainsNode(path[i]))
                            {
                                break;
                            }
                        }
                        // i ends at -1 when no path node is in the sector, and the result stays
                        // null.
                        if (i >= 0 && i < count)
                        {
                            if (_returnSectorSkuForLink)
                            {
                                result = GetSectorSkuOfNode(path[i + 1]);
                            }
                            else
                            {
                                result = path[i];
                            }
                        }
                    }
                }
            }
        }
        return result;
    }

    public bool EndBattle_NeedsToBeResumed()
    {
        // A pending end-of-battle flow is marked by a non-empty step sku.
        return !string.IsNullOrEmpty(EndBattleStepSku);
    }

    public void EndBattle_Reset()
    {
        // Resets and notifies the server only while a flow is pending.
        if (EndBattle_NeedsToBeResumed())
        {
            data.EndBattle_Reset();
            InstanceManager.RequestNetwork.SaveWorldMapEndBattleReseted();
        }
    }

    public void EndBattle_Setup(string _step, string _enemySku, string _eventType, string _reward, string _speech, int _hp)
    {
        // Stores the state locally and sends the same values to the server, with hp converted to a
        // string.
        data.EndBattle_Setup(_step, _enemySku, _eventType, _reward, _speech, _hp);
        InstanceManager.RequestNetwork.SaveWorldMapEndBattleStarted(_step, _enemySku, _eventType, _reward, _speech, "" + _hp);
    }

    public string EndBattleStepSku
    {
        get { return data.EndBattleStepSku; }
        // Only works while a flow is pending: with an empty step sku nothing is stored or sent, so
        // EndBattle_Setup must start the flow first.
        set
        {
            if (EndBattle_NeedsToBeResumed())
            {
                data.EndBattleStepSku = value;
                InstanceManager.RequestNetwork.SaveWorldMapEndBattleStep(value);
            }
        }
    }
    public string EndBattleEnemySku { get { return data.EndBattleEnemySku; } }
    public string EndBattleEventTypeSku { get { return data.EndBattleEventTypeSku; } }
    public string EndBattleReward { get { return data.EndBattleReward; } }
    public string EndBattleSpeechContext { get { return data.EndBattleSpeechContext; } }
    public int EndBattleHp { get { return data.EndBattleHp; } }

    // Ships

    // delegates
    public delegate void OnJumpDoneDelegate(bool _turnAround);

    // calculate enemy sku according to your rating
    private bool IsEnemyShipSkuACandidateForBattle(string _sku, RulesManager.EPurpose _purpose, string _label, bool _checkRequirements)
    {
        // Null or empty skus are never candidates.
        bool result = false;
        if (!string.IsNullOrEmpty(_sku))
        {
            // matches requirements
            DefinitionNode definition = DefinitionsManager.Instance.GetDefinitionFromCategory("enemyShips", _sku);

            // Passing false for _checkRequirements skips the player requirement check. For Map or
            // Missions the purpose check then decides the result; any other purpose keeps the
            // result of the requirement check.
            result = !_checkRequirements || InstanceManager.MyUserData.MeetsRequirement("enemyShips", _sku);
            RulesManager rm = RulesManager.Instance;
            if (result)
            {
                switch (_purpose)
                {
                    case RulesManager.EPurpose.Map:
                        result = rm.CanEnemyShipBeUsedInMap(definition);
                        break;
                    case RulesManager.EPurpose.Missions:
                        result = rm.CanEnemyShipBeUsedInMissions(definition);
                        break;
                }
            }

            // matches label
            if (result && !string.IsNullOrEmpty(_label))
            {
                // A non-empty label must be one of the ship's labels; a null or empty label
                // matches every ship.
                result = rm.GetEnemyShipLabels(definition).Contains(_label);
            }
        }
        return result;
    }

    private string GetEnemyShipSkuForRatingInterval(int _minRating, int _maxRating, RulesManager.EPurpose _purpose, string _label, bool _checkRequirements)
    {
        // Collects every candidate whose rating lies in [_minRating, _maxRating] and returns one
        // chosen at random. The bounds are first widened so the interval reaches the rating range
        // of the sorted list.
        string result = null;

        RulesManager rm = RulesManager.Instance;
        List<string> skus = rm.EnemyShipSkusSortedByRating;

        if (enemyShipSkusCandidates == null)
        {
            enemyShipSkusCandidates = new List<string>();
        }
        else
        {
            enemyShipSkusCandidates.Clear();
        }

        int i, count = skus.Count;
        if (count > 0)
        {
            DefinitionsManager dm = DefinitionsManager.Instance;
            // check whether the maximum fails
            string sku = skus[0];
            DefinitionNode def = dm.GetDefinition(sku);
            int rating = rm.GetEnemyShipRating(def);
            // If even the lowest-rated ship is above the interval, the max is raised to its
            // rating. For example, an interval of 10–20 with a lowest rating of 25 becomes 10–25.
            if (rating > _maxRating)
            {
                _maxRating = rating;
            }

            // check whether the minimum fails
            sku = skus[count - 1];
            def = dm.GetDefinition(sku);
            rating = rm.GetEnemyShipRating(def);
            // If even the highest-rated ship is below the interval, the min is lowered to its
            // rating. For example, an interval of 50–60 with a highest rating of 40 becomes 40–60.
            if (_minRating > rating)
            {
                _minRating = rating;
            }

            // gather all ships in the gap
            for (i = 0; i < count; i++)
            {
                sku = skus[i];
                def = dm.GetDefinition(sku);
                if (IsEnemyShipSkuACandidateForBattle(sku, _purpose, _label, _checkRequirements))
                {
                    rating = rm.GetEnemyShipRating(def);
                    if (rating > _maxRating)
                    {
                        // The break assumes the list ascends by rating: once one candidate exceeds
                        // the max, every later one would too.
                        break;
                    }
                    else if (rating >= _minRating)
                    {
                        enemyShipSkusCandidates.Add(sku);
                    }
                }
            }

            // Returns null when no candidate falls inside the interval.
            if (enemyShipSkusCandidates.Count > 0)
            {
                int index = rm.GetRandomRangeNotInSync(0, enemyShipSkusCandidates.Count - 1);
                result = enemyShipSkusCandidates[index];
            }
        }
        return result;
    }

    /// <summary>
    /// Returns a sku of an enemy ship whose rating is the closest to the one passed by parameter
    /// </summary>
    public string GetEnemyShipSkuForRating(int _rating, RulesManager.EPurpose _purpose, string _label, bool _checkRequirements)
    {
        // First finds the candidate rating closest to _rating, then picks at random among all
        // candidates with exactly that rating by calling the interval method with min equal to
        // max.
        string result = null;
        RulesManager rm = RulesManager.Instance;
        List<string> skus = rm.EnemyShipSkusSortedByRating;
        if (skus != null)
        {
            int i, count = skus.Count;
            string sku;
            DefinitionNode def;
            DefinitionsManager dm = DefinitionsManager.Instance;
            int rating;
            int diff;
            int diffMin = int.MaxValue;
            int ratingResult = _rating;
            for (i = 0; i < count; i++)
            {
                sku = skus[i];
                if (IsEnemyShipSkuACandidateForBattle(sku, _purpose, _label, _checkRequirements))
                {
                    def = dm.GetDefinition(sku);
                    if (def != null)
                    {
                        rating = rm.GetEnemyShipRating(def);
                        diff = UnityEngine.Mathf.Abs(rating - _rating);
                        // Because of <=, equal distances move the choice forward, so a tie goes to
                        // the higher rating. For example, a target of 15 with ratings 10 and 20
                        // gives distances 5 and 5, so 20 wins.
                        if (diff <= diffMin)
                        {
                            ratingResult = rating;
                            diffMin = diff;
                        }
                        else // skus are sorted by rating. As soon as the diff is greater than the min, there's no need to keep searching.
                        {
                            break;
                        }
                    }
                }
            }

            // If no candidate was found, ratingResult is still _rating, and the interval method
            // widens that single-value interval toward the list's range when it lies outside it.
            result = GetEnemyShipSkuForRatingInterval(ratingResult, ratingResult, _purpose, _label, _checkRequirements);
        }
        return result;
    }

    /// <summary>
    /// Returns a sku of an enemy ship whose rating is within the interval of the power passed by parameter
    /// </summary>
    public string GetEnemyShipSkuForRatingRefAndPower(RulesManager.EPower _power, string _label, bool _checkRequirements)
    {
        // With dynamic events, the interval comes from the current map settings. An invalid
        // interval logs an error and leaves 0–0, which the interval method widens if the lowest
        // rating is above 0. Otherwise the static table row at the power's integer value supplies
        // the min and max. The purpose is always Map.
        int minRating = 0;
        int maxRating = 0;
        int power = (int)_power;
        if (InstanceManager.Config.UseDynamicMapEvents())
        {
            RulesManager.EDynamicInterval dynamicInterval = RulesManager.Instance.GetPowerToDynamicIntervalRating(GetCurrentMapSettingsDefinition(), _power);
            if (dynamicInterval.IsValid())
            {
                minRating = dynamicInterval.Min;
                maxRating = dynamicInterval.Max;
            }
            else
            {
                RulesManager.LogError("No dynamic rating interval found for power " + _power);
            }
        }
        else
        {
            minRating = RulesManager.RatingRefAbsolutePerPower[power, 0];
            maxRating = RulesManager.RatingRefAbsolutePerPower[power, 1];
        }
        return GetEnemyShipSkuForRatingInterval(minRating, maxRating, RulesManager.EPurpose.Map, _label, _checkRequirements);
    }

    /// <summary>
    /// Rating is the player mission score multiplied by the difficulty factor and the components
    /// factor, rounded to an int. For example, 100 × 1.5 × 0.8 gives 120. Returns 0 for an empty
    /// sku or an unknown definition.
    /// </summary>
    public int GetEnemyShipRatingByMission(string _missionSku)
    {
        int rating = 0;
        if (!string.IsNullOrEmpty(_missionSku))
        {
            DefinitionNode missionDefinition = DefinitionsManager.Instance.GetDefinition(_missionSku);
            if (missionDefinition != null)
            {
                // Reads the score from the user's own mission data, not from the missionData field
                // bound in Build.
                MissionData md = InstanceManager.MyUserData.missionData;
                float difficultyFactor = RulesManager.Instance.GetDifficultyFactor(RulesManager.Instance.GetMissionDifficulty(missionDefinition));
                float componentsFactor = RulesManager.Instance.GetMissionComponentsFactor(missionDefinition);
                float ratingFloat = md.PlayerMissionScore * difficultyFactor * componentsFactor;
                rating = UnityEngine.Mathf.RoundToInt(ratingFloat);
            }
        }
        return rating;
    }
}
