using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The world map and the navigation between its nodes. Opened over a settlement (through
/// WorldMapLightController) it shows the map and starts a jump to a linked node; in the navigation
/// scene it sails the jump, plays its event (an exploration, a battle through NavigationController
/// and PvPFightManager, or nothing), completes it and lands the ship in a settlement or shows the
/// map again. It also starts the arena fight when the scene is loaded for PvP.
/// </summary>
public class WorldMapAndNavigationController : MonoBehaviour, EventListener
{
	/// <summary>
	/// Whether the running missions log is shown when the map opens.
	/// </summary>
	public enum EMissionLogMode
	{
		Default = 0,
		Open
	}

	private enum EState
	{
		None,
		Map,
		Sailing,
		Event,
		Battle,
		BattleResults,
		Leaving
	}

	private const string SPEECHES_CATEGORY = "speeches";
	private const string ENEMY_SHIPS_CATEGORY = "enemyShips";
	private const string END_BATTLE_STEP_RESULTS = "results";
	private const string END_BATTLE_STEP_REWARD_COLLECTED = "rewardCollected";

	public Transform nodesRoot;
	public UILabel sectorLabel;
	public UILabel selectedNodeLabel;
	public SSButtonScene sailBtn;
	public SSButtonScene enterBtn;
	public SSButtonScene closeBtn;
	public SSButtonScene logBtn;
	public Transform missionLogRoot;
	/// <summary>
	/// Seconds the ship sails before the jump's event, and the encounter takes to come.
	/// </summary>
	public float navigationTime = 3f;
	public float encounterTime = 1f;

	private EState state = EState.None;
	private bool isMapOverlay;
	private EMissionLogMode missionLogMode = EMissionLogMode.Default;
	private WorldMapLightController.CheckIfShipIsReadyToSail checkIfShipIsReadyToSail;
	private EventDelegate.Callback onMapClosed;

	private string selectedNodeSku;
	private List<string> navigableNodeSkus = new List<string>();
	private Dictionary<string, GameObject> nodeObjects = new Dictionary<string, GameObject>();
	private List<GameObject> missionLogEntries = new List<GameObject>();

	private WorldMapEvent jumpEvent;
	private bool hasNavigated;
	private bool jumpCompleted;
	private bool jumpCompletedSuccessfully;
	private bool battleWon;
	private bool battleRetreated;
	private string enemyShipSku;
	private SpeechTask speechTask;
	// The scene's, found when first needed.
	private NavigationController navigationController;

	//------------------------------------------------------------------------------------
	// Unity
	//------------------------------------------------------------------------------------
	void Start()
	{
		EventManager eventManager = EventManager.Instance;
		eventManager.AddEventListener(EventManager.EventName.WorldMapClickOnNode, this);
		eventManager.AddEventListener(EventManager.EventName.WorldMapDoubleClickOnNode, this);
		eventManager.AddEventListener(EventManager.EventName.MissionCancel, this);
		eventManager.AddEventListener(EventManager.EventName.MissionInLogClicked, this);

		SetupButtons();

		if(isMapOverlay)
		{
			ShowMap();
			return;
		}

		// The navigation scene is also where the arena fights.
		if(InstanceManager.MyUserData.GetFlowSite() == UserData.EFlowSite.PVP)
		{
			SetMapIsVisible(false);
			StartPvPBattle();
			return;
		}

		InstanceManager.MetricsManager.GameStageChanged(MetricsManager.EGameState.navigation);
		Session session = Session.Instance;
		WorldMapEvent pendingEvent = session.jumpEvent;
		if(pendingEvent != null && pendingEvent.NeedsToCompleteJump && pendingEvent.GetEventType() != null
			&& !string.IsNullOrEmpty(session.NodeSkuToJump) && pendingEvent.NodeToSku == session.NodeSkuToJump)
		{
			StartJump(pendingEvent);
		}
		else
		{
			// A jump left halfway (the game was closed) is dropped: the ship stays where it was.
			WorldMapManager wmm = InstanceManager.WorldMapManager;
			if(!string.IsNullOrEmpty(InstanceManager.MyUserData.worldMapData.GetJumpNodeToSku()))
			{
				wmm.ResetJump(true);
			}
			wmm.EndBattle_Reset();
			session.ResetJump();
			ShowMap();
			StartFlowTasks();
		}
	}

	void Update()
	{
		if(speechTask != null)
		{
			speechTask.Update();
		}
	}

	void OnDestroy()
	{
		if(EventManager.IsValid())
		{
			EventManager.Instance.RemoveEventListeners(this);
		}
		ReturnSpeechTask();
		if(navigationController != null && navigationController.onStepDone != null)
		{
			navigationController.onStepDone = null;
		}
		checkIfShipIsReadyToSail = null;
		onMapClosed = null;
	}

	public void OnCustomEvent(EventManager.EventName _type, CustomEvent _ev)
	{
		switch(_type)
		{
			case EventManager.EventName.WorldMapClickOnNode:
			{
				WorldMapClickOnNode click = _ev as WorldMapClickOnNode;
				if(click != null && state == EState.Map)
				{
					SelectNode(click.nodeSku);
				}
			}
			break;

			case EventManager.EventName.WorldMapDoubleClickOnNode:
			{
				WorldMapDoubleClickOnNode click = _ev as WorldMapDoubleClickOnNode;
				if(click != null && state == EState.Map)
				{
					SelectNode(click.nodeSku);
					OnSailBtn(null);
				}
			}
			break;

			case EventManager.EventName.MissionCancel:
			{
				MissionCancel cancel = _ev as MissionCancel;
				if(cancel != null)
				{
					MissionData missionData = InstanceManager.MyUserData.missionData;
					Mission mission = missionData.GetUnlockedMissionById(cancel.id);
					if(mission != null && mission.Type == Mission.EType.Side)
					{
						missionData.CancelSideMissionByServerId(missionData.SideMissionToServerId(mission));
						RefreshMap();
					}
				}
			}
			break;

			case EventManager.EventName.MissionInLogClicked:
			{
				MissionInLogClicked click = _ev as MissionInLogClicked;
				if(click != null && state == EState.Map)
				{
					Mission mission = InstanceManager.MyUserData.missionData.GetUnlockedMissionById(click.id);
					if(mission != null && !string.IsNullOrEmpty(mission.NodeDestinationSku))
					{
						// Heads for the mission: the first node the ship can jump to on the way.
						List<string> path = InstanceManager.WorldMapManager.GetGraphWholeMap().SearchPath(GetShipNodeSku(), mission.NodeDestinationSku, false);
						for(int i = 1; path != null && i < path.Count; i++)
						{
							if(navigableNodeSkus.Contains(path[i]))
							{
								SelectNode(path[i]);
								break;
							}
						}
					}
				}
			}
			break;
		}
	}

	//------------------------------------------------------------------------------------
	// The map
	//------------------------------------------------------------------------------------

	/// <summary>
	/// Makes this the map shown over a settlement: a jump is started from there and the navigation
	/// scene sails it. _check runs before leaving; _onClosed is called when the map closes.
	/// </summary>
	public void SetupAsMap(EMissionLogMode _missionLogMode, WorldMapLightController.CheckIfShipIsReadyToSail _check, EventDelegate.Callback _onClosed)
	{
		isMapOverlay = true;
		missionLogMode = _missionLogMode;
		checkIfShipIsReadyToSail = _check;
		onMapClosed = _onClosed;
	}

	/// <summary>
	/// Closes the map shown over a settlement.
	/// </summary>
	public void CloseMap()
	{
		if(!isMapOverlay)
		{
			SetMapIsVisible(false);
			return;
		}

		state = EState.None;
		EventDelegate.Callback callback = onMapClosed;
		onMapClosed = null;
		Destroy(gameObject);
		if(callback != null)
		{
			callback();
		}
	}

	private void SetupButtons()
	{
		sailBtn = GetButton(sailBtn, "SailBtn", OnSailBtn);
		enterBtn = GetButton(enterBtn, "EnterBtn", OnEnterBtn);
		closeBtn = GetButton(closeBtn, "CloseBtn", OnCloseBtn);
		logBtn = GetButton(logBtn, "LogBtn", OnLogBtn);
		closeBtn.SetIsVisible(isMapOverlay);

		if(nodesRoot == null)
		{
			nodesRoot = MakeChild("Nodes").transform;
		}
		if(missionLogRoot == null)
		{
			missionLogRoot = MakeChild("MissionLog").transform;
		}
		missionLogRoot.gameObject.SetActive(missionLogMode == EMissionLogMode.Open);
	}

	private SSButtonScene GetButton(SSButtonScene _button, string _name, SSButtonScene.OnClickDelegate _onClick)
	{
		if(_button == null)
		{
			_button = MakeChild(_name).AddComponent<SSButtonScene>();
		}
		_button.SetOnClickDelegate(_onClick);
		return _button;
	}

	private GameObject MakeChild(string _name)
	{
		GameObject go = new GameObject(_name);
		NGUITools.SetParentToChild(gameObject, go);
		return go;
	}

	private void SetMapIsVisible(bool _visible)
	{
		if(nodesRoot != null)
		{
			nodesRoot.gameObject.SetActive(_visible);
		}
		if(sailBtn != null)
		{
			sailBtn.IsActive = _visible;
		}
		if(enterBtn != null)
		{
			enterBtn.IsActive = _visible;
		}
		if(logBtn != null)
		{
			logBtn.IsActive = _visible;
		}
		if(missionLogRoot != null && !_visible)
		{
			missionLogRoot.gameObject.SetActive(false);
		}
	}

	private string GetShipNodeSku()
	{
		return InstanceManager.WorldMapManager.GetShipCurrentNodeSku();
	}

	/// <summary>
	/// Shows the map of the ship's sector, with the nodes the ship can jump to.
	/// </summary>
	private void ShowMap()
	{
		state = EState.Map;
		selectedNodeSku = null;
		SetMapIsVisible(true);
		BuildNodes();

		// Opening the map shows where the running missions go.
		WorldMapManager wmm = InstanceManager.WorldMapManager;
		foreach(string nodeSku in nodeObjects.Keys)
		{
			if(wmm.NeedsNodeDestinationToBePresented(nodeSku))
			{
				wmm.MarkNodeDestinationAsPresented(nodeSku);
			}
		}

		RefreshMap();
	}

	private void BuildNodes()
	{
		WorldMapManager wmm = InstanceManager.WorldMapManager;
		string sectorSku = wmm.GetShipCurrentSectorSku();
		if(sectorLabel != null)
		{
			sectorLabel.Tid = wmm.GetSectorTidName(sectorSku);
		}

		foreach(GameObject go in nodeObjects.Values)
		{
			Destroy(go);
		}
		nodeObjects.Clear();

		Graph graph = wmm.GetGraphBySector(sectorSku);
		if(graph == null)
		{
			return;
		}

		List<string> nodeSkus = graph.GetNodeSkus();
		for(int i = 0; i < nodeSkus.Count; i++)
		{
			string nodeSku = nodeSkus[i];
			DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory(WorldMapRules.NODES_CATEGORY, nodeSku);
			GameObject go = new GameObject(nodeSku);
			NGUITools.SetParentToChild(nodesRoot.gameObject, go);
			if(def != null)
			{
				go.transform.localPosition = new Vector3(def.GetAsFloat("posX", 0f), def.GetAsFloat("posY", 0f), 0f);
			}
			go.AddComponent<UISprite>();
			UILabel label = go.AddComponent<UILabel>();
			label.Tid = wmm.GetNodeTidName(nodeSku);
			GameObject goal = new GameObject("Goal");
			NGUITools.SetParentToChild(go, goal);
			UIEventListener.Get(go).onClick = OnNodeObjectClicked;
			nodeObjects.Add(nodeSku, go);

			// A hazardous leg to a node already made shows its hazard's sign halfway; a tap presents the hazard.
			List<string> linked = graph.GetNodeSkusDirectlyLinked(nodeSku, true);
			for(int j = 0; j < linked.Count; j++)
			{
				string hazardSku = nodeObjects.ContainsKey(linked[j]) ? wmm.GetEdgeHazardSku(nodeSku, linked[j]) : null;
				GameObject signal = (hazardSku == null) ? null : InstanceManager.ResourcesCatalog.CreateWorldMapHazardSignal(hazardSku, true, false, delegate(WorldMapSignal _signal)
				{
					InstanceManager.PopupManager.EnqueuePopup(InstanceManager.PopupFactory.GetPopupHazardPresentation(hazardSku));
				});
				if(signal != null)
				{
					NGUITools.SetParentToChild(go, signal);
					signal.transform.localPosition = (nodeObjects[linked[j]].transform.localPosition - go.transform.localPosition) / 2f;
				}
			}
		}
	}

	private void OnNodeObjectClicked(GameObject _go)
	{
		WorldMapClickOnNode click = new WorldMapClickOnNode();
		click.nodeSku = _go.name;
		EventManager.Instance.DispatchEvent(click);
	}

	/// <summary>
	/// Marks each node (where the ship is, where it can go, the one chosen, mission goals), the
	/// buttons and the missions log.
	/// </summary>
	private void RefreshMap()
	{
		WorldMapManager wmm = InstanceManager.WorldMapManager;
		string shipNodeSku = GetShipNodeSku();
		List<string> linked = wmm.GetNavigableNodeSkusLinked(shipNodeSku, false);
		navigableNodeSkus = (linked != null) ? linked : new List<string>();

		foreach(KeyValuePair<string, GameObject> pair in nodeObjects)
		{
			WorldMapManager.ENodeAccess access = WorldMapManager.ENodeAccess.Inaccessible;
			if(pair.Key == selectedNodeSku)
			{
				access = WorldMapManager.ENodeAccess.Selected;
			}
			else if(navigableNodeSkus.Contains(pair.Key))
			{
				access = WorldMapManager.ENodeAccess.Accessible;
			}

			UISprite sprite = pair.Value.GetComponent<UISprite>();
			if(sprite != null)
			{
				sprite.spriteName = (pair.Key == shipNodeSku) ? "node_ship" : "node_" + access.ToString().ToLowerInvariant();
			}
			Transform goal = pair.Value.transform.Find("Goal");
			if(goal != null)
			{
				goal.gameObject.SetActive(wmm.GetNodeLabel(pair.Key) == WorldMapManager.ENodeLabel.Goal);
			}
		}

		if(selectedNodeLabel != null)
		{
			string tid = wmm.GetNodeTidName(selectedNodeSku ?? shipNodeSku);
			if(string.IsNullOrEmpty(tid))
			{
				selectedNodeLabel.text = string.Empty;
			}
			else
			{
				selectedNodeLabel.Tid = tid;
			}
		}

		sailBtn.IsEnabled = selectedNodeSku != null && navigableNodeSkus.Contains(selectedNodeSku);
		// Landing is done from the navigation scene; over a settlement the ship is already in.
		enterBtn.SetIsVisible(!isMapOverlay && wmm.CanEnterInNode(shipNodeSku));
		logBtn.IsEnabled = InstanceManager.FlowManager.IsButtonUnlocked(UIMonoBehaviour.EButtonSceneId.RunningLogMissions);

		RefreshMissionLog();
	}

	/// <summary>
	/// One entry per running mission (name and progress), with a cancel button for side missions.
	/// </summary>
	private void RefreshMissionLog()
	{
		for(int i = 0; i < missionLogEntries.Count; i++)
		{
			Destroy(missionLogEntries[i]);
		}
		missionLogEntries.Clear();

		List<Mission> missions = InstanceManager.MyUserData.missionData.GetUnlockedMissions();
		for(int i = 0; i < missions.Count; i++)
		{
			Mission mission = missions[i];
			GameObject entry = new GameObject("Mission_" + mission.Id);
			NGUITools.SetParentToChild(missionLogRoot.gameObject, entry);
			entry.transform.localPosition = new Vector3(0f, -40f * i, 0f);

			UILabel label = entry.AddComponent<UILabel>();
			DefinitionNode def = DefinitionsManager.Instance.GetDefinition(mission.Sku);
			string name = (def == null) ? mission.Sku : Localization.Get(def.Get("tidName"));
			string progress = (mission.Goal.Type == MissionGoal.EType.AccumKill) ? mission.AccumCurrentAmount + "/" + mission.AccumTargetAmount : Localization.Get(InstanceManager.WorldMapManager.GetNodeTidName(mission.NodeDestinationSku));
			label.text = name + " " + progress;

			long missionId = mission.Id;
			UIEventListener.Get(entry).onClick = delegate(GameObject _go)
			{
				MissionInLogClicked click = new MissionInLogClicked();
				click.Setup(missionId);
				EventManager.Instance.DispatchEvent(click);
			};

			if(mission.Type == Mission.EType.Side)
			{
				GameObject cancel = new GameObject("CancelBtn");
				NGUITools.SetParentToChild(entry, cancel);
				UIEventListener.Get(cancel).onClick = delegate(GameObject _go)
				{
					MissionCancel missionCancel = new MissionCancel();
					missionCancel.Setup(missionId);
					EventManager.Instance.DispatchEvent(missionCancel);
				};
			}
			missionLogEntries.Add(entry);
		}
	}

	/// <summary>
	/// Chooses a node: one the ship can jump to becomes the destination.
	/// </summary>
	private void SelectNode(string _nodeSku)
	{
		if(string.IsNullOrEmpty(_nodeSku) || !nodeObjects.ContainsKey(_nodeSku))
		{
			return;
		}

		selectedNodeSku = navigableNodeSkus.Contains(_nodeSku) ? _nodeSku : null;
		if(selectedNodeSku != null)
		{
			InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.ClickNodeToDest);
		}
		RefreshMap();
	}

	private void OnSailBtn(GameObject _go)
	{
		if(state != EState.Map || selectedNodeSku == null || !navigableNodeSkus.Contains(selectedNodeSku))
		{
			return;
		}

		InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.ClickGoToDest);
		if(checkIfShipIsReadyToSail != null)
		{
			checkIfShipIsReadyToSail(SetSail);
		}
		else
		{
			SetSail();
		}
	}

	private void OnEnterBtn(GameObject _go)
	{
		if(state == EState.Map && !isMapOverlay && InstanceManager.WorldMapManager.CanEnterInNode(GetShipNodeSku()))
		{
			Land();
		}
	}

	private void OnCloseBtn(GameObject _go)
	{
		if(isMapOverlay)
		{
			CloseMap();
		}
	}

	private void OnLogBtn(GameObject _go)
	{
		missionLogRoot.gameObject.SetActive(!missionLogRoot.gameObject.activeSelf);
	}

	//------------------------------------------------------------------------------------
	// The jump
	//------------------------------------------------------------------------------------

	/// <summary>
	/// Leaves for the chosen node: its event is decided now (in step with the server) and the
	/// server is told; the navigation scene sails it.
	/// </summary>
	private void SetSail()
	{
		if(state != EState.Map || selectedNodeSku == null)
		{
			return;
		}

		// Setting sail is what the map tutorial teaches: it ends here, before the flow may choose
		// the event of the jump that follows it.
		FlowManager flowManager = InstanceManager.FlowManager;
		if(flowManager.CurrentTutorialType == FlowManager.ETutorialType.TeachMap)
		{
			flowManager.FinishTutorial(FlowManager.ETutorialType.TeachMap);
		}

		WorldMapManager wmm = InstanceManager.WorldMapManager;
		string nodeFromSku = GetShipNodeSku();
		string nodeToSku = selectedNodeSku;
		WorldMapEvent worldMapEvent = wmm.CalculateJumpEvent(nodeFromSku, nodeToSku);

		Session session = Session.Instance;
		session.jumpEvent = worldMapEvent;
		session.SetupJump(nodeFromSku, nodeToSku);
		UserData userData = InstanceManager.MyUserData;
		userData.worldMapData.SetJumpNodeToSku(nodeToSku);
		worldMapEvent.NotifyStartJumpToServer();
		userData.SetFlowSite(UserData.EFlowSite.MAP);

		if(isMapOverlay)
		{
			state = EState.Leaving;
			GoToScene(FlowManager.EScene.WorldMapAndNavigation);
		}
		else
		{
			StartJump(worldMapEvent);
		}
	}

	private void StartJump(WorldMapEvent _worldMapEvent)
	{
		jumpEvent = _worldMapEvent;
		jumpCompleted = false;
		jumpCompletedSuccessfully = false;
		battleWon = false;
		battleRetreated = false;
		enemyShipSku = null;
		state = EState.Sailing;
		SetMapIsVisible(false);

		InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.Navigation);
		NavigationController navigation = GetNavigationController();
		navigation.onStepDone = OnSailingDone;
		navigation.Navigate(navigationTime, !hasNavigated);
		hasNavigated = true;
	}

	private NavigationController GetNavigationController()
	{
		if(navigationController == null)
		{
			navigationController = FindObjectOfType(typeof(NavigationController)) as NavigationController;
		}
		if(navigationController == null)
		{
			navigationController = gameObject.AddComponent<NavigationController>();
		}
		return navigationController;
	}

	private void OnSailingDone()
	{
		GetNavigationController().onStepDone = null;
		PlayJumpEvent();
	}

	/// <summary>
	/// What the jump brings once sailed: nothing, an exploration with its reward, a battle the
	/// player may turn back from, or a battle.
	/// </summary>
	private void PlayJumpEvent()
	{
		state = EState.Event;
		WorldMapEventType eventType = jumpEvent.GetEventType();
		InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.PresentJumpEvent);

		string speechSku = GetEventSpeechSku(eventType);
		TaskManager taskManager = InstanceManager.TaskManager;
		SpeechTask task = null;
		switch(eventType.Type)
		{
			case WorldMapEventType.EType.Explore:
				if(speechSku != null)
				{
					Transaction reward = null;
					string raw = eventType.GetRawTransactionWhenDone(true, true);
					if(raw != null)
					{
						reward = Transaction.GetTransaction();
						reward.JoinRaw(raw, false);
					}
					task = taskManager.GetSpeechTaskEventRewardFromContent(SpeechStep.EBody.ShowMissionStepReward, speechSku, RulesManager.ESpeechPage.P1, reward, false, null, false, null);
				}
				PerformEventSpeech(task, OnExploreSpeechDone);
				break;

			case WorldMapEventType.EType.BattleOrBack:
			case WorldMapEventType.EType.BattleAndReward:
				if(speechSku != null)
				{
					task = taskManager.GetSpeechTaskOptionsSetFromContent(speechSku, RulesManager.ESpeechPage.P1);
				}
				PerformEventSpeech(task, OnBattleSpeechDone);
				break;

			default:
				FinishJump(true, true, true, false);
				break;
		}
	}

	/// <summary>
	/// The "speeches" definition whose context is the event's speechContext, or null.
	/// </summary>
	private static string GetEventSpeechSku(WorldMapEventType _eventType)
	{
		string context = _eventType.SpeechContext;
		if(string.IsNullOrEmpty(context))
		{
			return null;
		}
		DefinitionNode def = DefinitionsManager.Instance.GetDefinitionByVariable(SPEECHES_CATEGORY, "context", context);
		return (def == null) ? null : def.sku;
	}

	private void PerformEventSpeech(SpeechTask _task, EventDelegate.Callback _onDone)
	{
		ReturnSpeechTask();
		if(_task == null)
		{
			_onDone();
			return;
		}

		Mission mission = InstanceManager.MyUserData.missionData.GetUnlockedMissionById(jumpEvent.GetEventType().MissionId);
		if(mission != null)
		{
			mission.ProcessTags(_task);
		}
		speechTask = _task;
		speechTask.Perform(_onDone);
	}

	private SpeechTask.EAnswer GetSpeechAnswer()
	{
		return (speechTask == null) ? SpeechTask.EAnswer.None : speechTask.Answer;
	}

	private void ReturnSpeechTask()
	{
		if(speechTask != null)
		{
			if(InstanceManager.TaskManager != null)
			{
				InstanceManager.TaskManager.ReturnTask(speechTask);
			}
			speechTask = null;
		}
	}

	private void OnExploreSpeechDone()
	{
		ReturnSpeechTask();
		FinishJump(true, true, true, false);
	}

	/// <summary>
	/// Answering No to a battle the player may avoid turns the ship back; any other answer fights.
	/// </summary>
	private void OnBattleSpeechDone()
	{
		SpeechTask.EAnswer answer = GetSpeechAnswer();
		ReturnSpeechTask();
		if(jumpEvent.GetEventType().Type == WorldMapEventType.EType.BattleOrBack && (answer == SpeechTask.EAnswer.No || answer == SpeechTask.EAnswer.Back))
		{
			FinishJump(false, false, true, false);
		}
		else
		{
			StartEncounter();
		}
	}

	/// <summary>
	/// The enemy of the event: its own, else one whose rating fits the mission that made the event
	/// or the event's power.
	/// </summary>
	private string ChooseEnemyShipSku(WorldMapEventType _eventType)
	{
		if(!string.IsNullOrEmpty(_eventType.EnemyShipSku))
		{
			return _eventType.EnemyShipSku;
		}

		WorldMapManager wmm = InstanceManager.WorldMapManager;
		Mission mission = InstanceManager.MyUserData.missionData.GetUnlockedMissionById(_eventType.MissionId);
		if(mission != null)
		{
			int rating = wmm.GetEnemyShipRatingByMission(mission.Sku);
			return wmm.GetEnemyShipSkuForRating(rating, RulesManager.EPurpose.Missions, _eventType.EnemyLabel, true);
		}
		return wmm.GetEnemyShipSkuForRatingRefAndPower(_eventType.Power, _eventType.EnemyLabel, true);
	}

	private PvPFightManager GetFightManager()
	{
		PvPFightManager fightManager = InstanceManager.CurrentSceneManager as PvPFightManager;
		if(fightManager == null)
		{
			fightManager = FindObjectOfType(typeof(PvPFightManager)) as PvPFightManager;
		}
		return fightManager;
	}

	/// <summary>
	/// Brings the enemy ("enemyShips": its shipSku flown by its aiSku) with the edge's hazard, then
	/// starts the battle.
	/// </summary>
	private void StartEncounter()
	{
		WorldMapEventType eventType = jumpEvent.GetEventType();
		enemyShipSku = ChooseEnemyShipSku(eventType);
		eventType.EnemyShipSkuUsed = enemyShipSku;

		DefinitionNode enemyDef = DefinitionsManager.Instance.GetDefinitionFromCategory(ENEMY_SHIPS_CATEGORY, enemyShipSku);
		RulesManager rm = RulesManager.Instance;
		string shipSku = rm.GetEnemyShipShipSku(enemyDef);
		PvPFightManager fightManager = GetFightManager();
		if(shipSku == null || fightManager == null)
		{
			// With no enemy to fight, the way is free.
			Debug.LogError("[WorldMapAndNavigationController] No battle possible (enemy " + enemyShipSku + ", fight manager " + (fightManager != null) + "); the jump goes on.");
			eventType.EnemyShipSkuUsed = null;
			FinishJump(true, true, true, false);
			return;
		}

		state = EState.Battle;
		fightManager.isBoss = eventType.IsBoss;
		string aiSku = rm.GetEnemyShipAISku(enemyShipSku);
		string hazardSku = jumpEvent.HazardSku;
		NavigationController navigation = GetNavigationController();
		navigation.onStepDone = OnEncounterReady;
		navigation.PrepareToEncounter(true, shipSku, aiSku, encounterTime, true, hazardSku ?? string.Empty);
	}

	/// <summary>
	/// The battle starts the battle tutorial pending for it, at the main mission's step of this leg
	/// when the main mission brought it.
	/// </summary>
	private void OnEncounterReady()
	{
		NavigationController navigation = GetNavigationController();
		navigation.onStepDone = null;
		Mission mission = jumpEvent.WasGeneratedByMainMission() ? InstanceManager.MyUserData.missionData.GetMainMission() : null;
		navigation.StartBattle(true, true, false, InstanceManager.FlowManager.IsRetreatButtonEnabled(), true, (mission == null) ? Mission.EStep.None : mission.GetStepForEdge(jumpEvent.NodeToSku));
	}

	//------------------------------------------------------------------------------------
	// Battle (called by PvPFightManager and ExternalViewUI)
	//------------------------------------------------------------------------------------

	/// <summary>
	/// The battle of the jump is over; its end is kept in case the game stops before it is shown.
	/// </summary>
	public void Battle_NotifyIsOver(bool _win, bool _hasRetreated)
	{
		if(state != EState.Battle)
		{
			return;
		}

		state = EState.BattleResults;
		battleWon = _win;
		battleRetreated = _hasRetreated;

		WorldMapEventType eventType = jumpEvent.GetEventType();
		ShipData ship = InstanceManager.MyUserData.currentShip;
		InstanceManager.WorldMapManager.EndBattle_Setup(END_BATTLE_STEP_RESULTS, enemyShipSku, eventType.GetTypeSku(),
			eventType.GetRawTransactionWhenDone(true, _win), eventType.SpeechContext, (ship == null) ? 0 : ship.currentHP);
	}

	/// <summary>
	/// Completes the jump with the battle's result and shows it: plunder after a victory, the
	/// defeat summary otherwise.
	/// </summary>
	public void Battle_ShowResults()
	{
		CompleteJumpAfterBattle();

		PvPFightManager fightManager = GetFightManager();
		ExternalViewUI hud = (fightManager != null) ? fightManager.GetHud() : null;
		if(hud == null)
		{
			hud = FindObjectOfType(typeof(ExternalViewUI)) as ExternalViewUI;
		}
		if(hud == null)
		{
			Battle_NotifyResultsIsOver();
			return;
		}

		int enemyLevel = 0;
		DefinitionNode enemyDef = DefinitionsManager.Instance.GetDefinitionFromCategory(ENEMY_SHIPS_CATEGORY, enemyShipSku);
		ShipData enemyShip = ShipData.GetShipDataBySku(RulesManager.Instance.GetEnemyShipShipSku(enemyDef));
		if(enemyShip != null)
		{
			enemyLevel = enemyShip.level;
		}
		hud.ShowPvEResults(battleWon, enemyLevel, true, false, false);
	}

	public void Battle_NotifyRewardCollected()
	{
		InstanceManager.WorldMapManager.EndBattleStepSku = END_BATTLE_STEP_REWARD_COLLECTED;
	}

	/// <summary>
	/// The results are closed: the battle's end is forgotten and the ship goes on.
	/// </summary>
	public void Battle_NotifyResultsIsOver()
	{
		if(state != EState.BattleResults)
		{
			return;
		}

		CompleteJumpAfterBattle();
		InstanceManager.WorldMapManager.EndBattle_Reset();
		AfterJump();
	}

	private void CompleteJumpAfterBattle()
	{
		if(!jumpCompleted)
		{
			CompleteJump(true, battleWon, battleWon, battleRetreated);
		}
	}

	//------------------------------------------------------------------------------------
	// End of the jump
	//------------------------------------------------------------------------------------

	private void FinishJump(bool _accepted, bool _success, bool _completed, bool _hasRetreated)
	{
		CompleteJump(_accepted, _success, _completed, _hasRetreated);
		AfterJump();
	}

	/// <summary>
	/// Moves the ship, pays, moves the missions on and tells the server (WorldMapEvent does it);
	/// the tavern will offer new missions at the new node.
	/// </summary>
	private void CompleteJump(bool _accepted, bool _success, bool _completed, bool _hasRetreated)
	{
		jumpCompleted = true;
		jumpCompletedSuccessfully = _completed;

		Session session = Session.Instance;
		jumpEvent.CompleteJump(_accepted, _success, _completed, _hasRetreated, session.NodeSkuFromJump, session.NodeSkuToJump);
		InstanceManager.FlowManager.NotifyEndJump(_accepted, _success, _completed, _hasRetreated);

		InstanceManager.WorldMapManager.ResetJump(false);
		session.ResetJump();
		InstanceManager.TavernController.ClearCandidateSideMissions();
	}

	/// <summary>
	/// After a lost battle the ship is back at its latest hangar and lands there; otherwise it lands
	/// where it arrived if that is a settlement, or the map is shown to go on.
	/// </summary>
	private void AfterJump()
	{
		if(!jumpCompletedSuccessfully)
		{
			FlowManager.EGoToLatestHangarReason reason = battleRetreated ? FlowManager.EGoToLatestHangarReason.Retreat : FlowManager.EGoToLatestHangarReason.Defeat;
			state = EState.Event;
			PerformEventSpeech(InstanceManager.TaskManager.GetSpeechGoToLatestHangarTask(reason), OnGoToLatestHangarSpeechDone);
			return;
		}

		if(InstanceManager.WorldMapManager.CanEnterInNode(GetShipNodeSku()))
		{
			Land();
		}
		else
		{
			ShowMap();
			StartFlowTasks();
		}
	}

	private void OnGoToLatestHangarSpeechDone()
	{
		ReturnSpeechTask();
		Land();
	}

	/// <summary>
	/// Enters the settlement the ship is at: its city, or the tavern of a town.
	/// </summary>
	private void Land()
	{
		state = EState.Leaving;
		string nodeSku = GetShipNodeSku();
		InstanceManager.MyUserData.SetFlowSite(UserData.EFlowSite.SETTLEMENT);
		Session.Instance.NodeSku = nodeSku;
		InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.LoadingDestination);
		GoToScene(InstanceManager.WorldMapManager.IsATown(nodeSku) ? FlowManager.EScene.Tavern : FlowManager.EScene.City);
	}

	/// <summary>
	/// Leaves through the scene's fade, or at once when the scene has none.
	/// </summary>
	private void GoToScene(FlowManager.EScene _scene)
	{
		UISceneController uiSceneController = UISceneController.Instance;
		if(uiSceneController != null && uiSceneController.fadeController != null)
		{
			if(_scene == FlowManager.EScene.City)
			{
				uiSceneController.FlowStartGoingToCity(false);
			}
			else
			{
				uiSceneController.FlowStartGoingToScene(_scene);
			}
			return;
		}

		FlowManager flowManager = InstanceManager.FlowManager;
		switch(_scene)
		{
			case FlowManager.EScene.WorldMapAndNavigation:
				flowManager.GoToWorldMapAndNavigation();
				break;
			case FlowManager.EScene.Tavern:
				flowManager.GoToCurrentTavern();
				break;
			default:
				flowManager.GoToCurrentCity(false);
				break;
		}
	}

	/// <summary>
	/// The flow tasks of the navigation scene (a mission completed is presented) run while the map
	/// is shown.
	/// </summary>
	private void StartFlowTasks()
	{
		UISceneController uiSceneController = UISceneController.Instance;
		if(uiSceneController != null)
		{
			uiSceneController.SetupFlowTask(FlowManager.EScene.WorldMapAndNavigation, RefreshMap);
			uiSceneController.SetFlowTaskIsEnabled(true);
		}
	}

	//------------------------------------------------------------------------------------
	// Arena
	//------------------------------------------------------------------------------------

	/// <summary>
	/// Starts the arena fight the scene was loaded for, unless it is set up already: against the
	/// computer (Session's ship and AI) for a fake match, else through the real-time server against
	/// the opponent it found.
	/// </summary>
	private void StartPvPBattle()
	{
		PvPFightManager fightManager = GetFightManager();
		if(fightManager == null || fightManager.state != PvPFightManager.EFightState.NONE)
		{
			return;
		}

		if(InstanceManager.PvPFlowManager.IsFakePvP)
		{
			NavigationController navigation = GetNavigationController();
			navigation.onStepDone = OnPvPEncounterReady;
			navigation.PrepareToEncounter(true, Session.Instance.shipSku, Session.Instance.aiSku, encounterTime, true, string.Empty);
		}
		else
		{
			// The opponent is the one the server's INFO named; a bot is played here by the
			// computer with the AI of its ship.
			PvPFlowManager.EnemyPlayerConfig enemy = InstanceManager.PvPFlowManager.enemyPlayerConfig;
			fightManager.ConfigOnlineBattle(fightManager.LoadPlayer(InstanceManager.RequestNetwork.i_uid, InstanceManager.MyUserData.currentShip));
			fightManager.SetupOnlinePlayer(enemy.id, enemy.ship, enemy.isBot, RulesManager.Instance.GetEnemyShipAISku(enemy.ship.sku));
			fightManager.StartOnlineFight();
		}
	}

	/// <summary>
	/// The fake match starts the battle tutorial pending, as the real-time one does.
	/// </summary>
	private void OnPvPEncounterReady()
	{
		NavigationController navigation = GetNavigationController();
		navigation.onStepDone = null;
		navigation.StartBattle(true, true, false, true, true);
	}
}
