using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// The game's flow: the start (login, universe, landing), the scene changes, the back button, the
/// flow tasks each scene performs, the tutorials and the buttons they unlock. DemoFlowManager
/// overrides it for the demo build.
/// </summary>
public class FlowManager : EventListener
{
	public enum EScene
	{
		None = 0,
		Loading,
		City,
		Tavern,
		WorldMapAndNavigation,
		PvPLoading,
		PvPBattle,
		OutOfSyncScene
	}

	/// <summary>
	/// What the empty scene is for; kept in Session while it is loaded.
	/// </summary>
	public enum EEmptySceneData
	{
		None = 0,
		Reload
	}

	public enum ETutorialType
	{
		None = 0,
		TeachMap,
		TeachShop,
		TeachArena,
		TeachTavern,
		EditShip,
		UpgradeShip,
		RepairShip,
		TeachFleet,
		TeachInstallFirstShield,
		TeachInstallSecondShield,
		TeachInstallFlare,
		TeachInstallRoomBought,
		ExtraPlunder,
		BattleEnergyAndShoot,
		BattleLaser,
		BattleSpecialRoom,
		BattlePiercing,
		BattleRandomSpecialRoom,
		BattleSpecialStrike
	}

	public enum ETutorialCategory
	{
		UI,
		Battle,
		Ship
	}

	public enum EFlowTask
	{
		CustomTask,
		ShowAds,
		CompleteMission,
		PresentMission,
		TeachMap,
		TeachShop,
		TeachArena,
		TeachTavern,
		TeachEditShip,
		TeachUpgradeShip,
		TeachRepairShip,
		TeachInstallFirstShield,
		TeachInstallSecondShield,
		TeachInstallFlare,
		TeachInstallRoomBought,
		WelcomePopups,
		TeaserPopup,
		HappyMoment
	}

	public enum EProcessBackButtonResult
	{
		PROCESS_CONTINUE,
		QUIT_APPLICATION,
		DO_NOTHING
	}

	public enum EGoToLatestHangarReason
	{
		Defeat,
		Retreat
	}

	private enum EState
	{
		None,
		WaitingForLogin,
		WaitingForUniverse,
		Running
	}

	// Scenes of BuildSettings.scenes. The world map rules name the scene of each node and sector;
	// these are used when they name none.
	public const string SCENE_LOADING = "LoadingScene";
	public const string SCENE_EMPTY = "Empty";
	public const string SCENE_PVP_LOADING = "PvPLoading";
	private const string SCENE_CITY_DEFAULT = "Butchers_01";
	private const string SCENE_TAVERN_DEFAULT = "Tavern_butcher";
	private const string SCENE_NAVIGATION_DEFAULT = "Suburbs_01";

	private const string TUTORIALS_CATEGORY = "tutorials";
	// The profile's plunder cursors: [{context, seqSku, cursor}], one per sequence context.
	private const string PROFILE_JUNKYARD = "junkyard";
	private const string TUTORIAL_SKU_PREFIX = "tutorial_";

	private static readonly EFlowTask[] CITY_FLOW_TASKS =
	{
		EFlowTask.CustomTask, EFlowTask.ShowAds, EFlowTask.CompleteMission, EFlowTask.PresentMission,
		EFlowTask.TeachMap, EFlowTask.TeachShop, EFlowTask.TeachArena, EFlowTask.TeachTavern,
		EFlowTask.TeachEditShip, EFlowTask.TeachUpgradeShip, EFlowTask.TeachRepairShip,
		EFlowTask.TeachInstallFirstShield, EFlowTask.TeachInstallSecondShield, EFlowTask.TeachInstallFlare,
		EFlowTask.TeachInstallRoomBought, EFlowTask.WelcomePopups, EFlowTask.TeaserPopup, EFlowTask.HappyMoment
	};

	private static readonly EFlowTask[] TAVERN_FLOW_TASKS =
	{
		EFlowTask.CustomTask, EFlowTask.CompleteMission, EFlowTask.PresentMission, EFlowTask.TeachMap,
		EFlowTask.WelcomePopups
	};

	private static readonly EFlowTask[] NAVIGATION_FLOW_TASKS =
	{
		EFlowTask.CustomTask, EFlowTask.CompleteMission
	};

	private static readonly EFlowTask[] OTHER_FLOW_TASKS =
	{
		EFlowTask.CustomTask
	};

	private static readonly ETutorialType[] BATTLE_TUTORIALS =
	{
		ETutorialType.BattleEnergyAndShoot, ETutorialType.BattleLaser, ETutorialType.BattleSpecialRoom,
		ETutorialType.BattlePiercing, ETutorialType.BattleRandomSpecialRoom, ETutorialType.BattleSpecialStrike
	};

	private EState state = EState.None;
	private EScene currentScene = EScene.None;
	private EScene previousScene = EScene.None;
	private string sceneNameLoading;
	private bool isInHangar;

	private ETutorialType currentTutorialType = ETutorialType.None;
	private Dictionary<ETutorialType, TutorialStep> tutorialSteps = new Dictionary<ETutorialType, TutorialStep>();

	private List<Mission> missionsCompletedToPresent = new List<Mission>();
	private List<string> missionsPresentedInScene = new List<string>();
	private bool happyMomentPending;

	public FlowManager()
	{
		EventManager eventManager = EventManager.Instance;
		if(eventManager != null)
		{
			eventManager.AddEventListener(EventManager.EventName.TutorialEvent, this);
			eventManager.AddEventListener(EventManager.EventName.MissionCompleted, this);
		}

		RequestNetwork requestNetwork = InstanceManager.RequestNetwork;
		if(requestNetwork != null)
		{
			requestNetwork.onGameResponse += OnGameResponse;
		}
	}

	public void Destroy()
	{
		if(EventManager.IsValid())
		{
			EventManager.Instance.RemoveEventListeners(this);
		}

		RequestNetwork requestNetwork = InstanceManager.RequestNetwork;
		if(requestNetwork != null)
		{
			requestNetwork.onGameResponse -= OnGameResponse;
		}
	}

	//------------------------------------------------------------------------------------
	// Start: login, universe and landing
	//------------------------------------------------------------------------------------

	/// <summary>
	/// In the loading scene, once the network has logged in, the data files newer on the server
	/// are downloaded (ResourceLoader; the definitions read them from the next start) and the
	/// universe is asked for; it lands the player when it arrives. The empty scene reloads the game.
	/// </summary>
	public void Update()
	{
		switch(state)
		{
			case EState.None:
				if(Application.loadedLevelName == SCENE_LOADING)
				{
					state = EState.WaitingForLogin;
					currentScene = EScene.Loading;
				}
				break;

			case EState.WaitingForLogin:
				RequestNetwork requestNetwork = InstanceManager.RequestNetwork;
				if(requestNetwork != null && requestNetwork.IsLogged())
				{
					state = EState.WaitingForUniverse;
					ResourceLoader.UpdateData();
					requestNetwork.RequestUniverse();
				}
				break;

			case EState.Running:
				if(currentScene == EScene.OutOfSyncScene && !IsLoadingScene()
					&& Session.Instance.EmptySceneData == EEmptySceneData.Reload)
				{
					Session.Instance.EmptySceneData = EEmptySceneData.None;
					GoToLoading();
				}
				break;
		}
	}

	private void OnGameResponse(string _action, JSONNode _response)
	{
		switch(_action)
		{
			case "universe":
				// Only the universe asked for while loading lands the player; a repeated answer is
				// ignored.
				if(state == EState.WaitingForLogin || state == EState.WaitingForUniverse)
				{
					OnRequestUniverseResponse(_response, false);
				}
				break;
		}
	}

	/// <summary>
	/// Loads the profile and the managers that read it, then lands the player in its scene. A test
	/// scene only loads the data and stays where it is.
	/// </summary>
	public void OnRequestUniverseResponse(JSONNode _response, bool _isTestScene)
	{
		state = EState.Running;

		UserData userData = InstanceManager.MyUserData;
		userData.LoadData(_response);
		InstanceManager.ShopManager.LoadData(_response);
		InstanceManager.PlunderManager.Init(_response[PROFILE_JUNKYARD]);
		InstanceManager.StoreManager.RequestProducData();
		InstanceManager.WorldMapManager.Build(userData.worldMapData, userData.missionData);
		// The platform's score and achievements follow the profile (they wait there until the
		// player is signed in to the platform).
		userData.ReportScoresAndAchievements();
		// Metrics and ads start once the player is known and the server's config has come.
		InstanceManager.MetricsManager.Init();
		InstanceManager.MetricsManager.Start();
		InstanceManager.MetricsManager.tutorialFunnel.Init();
		InstanceManager.AdsManager.Init();
		InstanceManager.DailyMissionsController.OnLogin();

		tutorialSteps.Clear();
		EventManager.Instance.DispatchEvent(EventManager.EventName.OnUniverseLoaded);

		if(!_isTestScene)
		{
			// The loading ends here: its funnel's last step, and from now on a pause closes the
			// metrics session.
			InstanceManager.MetricsManager.LoadingFunnel(MetricsManager.ELoadingFunnelStep.END);
			InstanceManager.firstLoadingbarCompleted = true;
			LandUser();
		}
	}

	/// <summary>
	/// Lands the player where the profile left them: the world map while sailing, otherwise the
	/// settlement at the ship's node (coming back from PvP included: the city reopens the arena).
	/// </summary>
	public virtual void LandUser()
	{
		if(InstanceManager.MyUserData.GetFlowSite() == UserData.EFlowSite.MAP)
		{
			GoToWorldMapAndNavigation();
		}
		else
		{
			GoToCurrentSettlement();
		}
	}

	//------------------------------------------------------------------------------------
	// Scenes
	//------------------------------------------------------------------------------------

	public EScene GetCurrentScene()
	{
		return currentScene;
	}

	public EScene GetPreviousScene()
	{
		return previousScene;
	}

	public bool IsInHangar
	{
		get { return isInHangar; }
		set { isInHangar = value; }
	}

	/// <summary>
	/// Called by the scene's UISceneController once the scene is loaded.
	/// </summary>
	public void OnLevelWasLoaded()
	{
		Session.Instance.loadingLevel = null;
	}

	/// <summary>
	/// The node the player is at: the ship's current node, else the one kept in Session.
	/// </summary>
	private string GetCurrentNodeSku()
	{
		string nodeSku = null;
		WorldMapManager worldMapManager = InstanceManager.WorldMapManager;
		if(worldMapManager != null && worldMapManager.IsBuilt())
		{
			nodeSku = worldMapManager.GetShipCurrentNodeSku();
		}

		if(string.IsNullOrEmpty(nodeSku))
		{
			nodeSku = Session.Instance.NodeSku;
		}

		return nodeSku;
	}

	public void GoToCurrentSettlement()
	{
		string nodeSku = GetCurrentNodeSku();
		if(!string.IsNullOrEmpty(nodeSku) && InstanceManager.WorldMapManager.IsATown(nodeSku))
		{
			GoToTavern(nodeSku);
		}
		else
		{
			GoToCurrentCity(false);
		}
	}

	public void GoToCurrentCity(bool _inHangar)
	{
		string nodeSku = GetCurrentNodeSku();
		Session.Instance.NodeSku = (nodeSku != null) ? nodeSku : string.Empty;

		string sceneName = null;
		if(!string.IsNullOrEmpty(nodeSku))
		{
			sceneName = InstanceManager.WorldMapManager.GetNodeSceneName(nodeSku);
		}

		// An arena fight that was won leaves a happy moment for the city.
		happyMomentPending = currentScene == EScene.PvPBattle && InstanceManager.PvPFlowManager.WasLastBattleAVictory();

		IsInHangar = _inHangar;
		LoadScene(EScene.City, string.IsNullOrEmpty(sceneName) ? SCENE_CITY_DEFAULT : sceneName, false);
	}

	protected void GoToTavern(string _nodeSku)
	{
		Session.Instance.NodeSku = (_nodeSku != null) ? _nodeSku : string.Empty;
		LoadTavernScene(_nodeSku);
	}

	public void GoToCurrentTavern()
	{
		string nodeSku = GetCurrentNodeSku();
		Session.Instance.NodeSku = (nodeSku != null) ? nodeSku : string.Empty;
		LoadTavernScene(nodeSku);
	}

	private void LoadTavernScene(string _nodeSku)
	{
		string sceneName = null;
		if(!string.IsNullOrEmpty(_nodeSku))
		{
			sceneName = InstanceManager.WorldMapManager.GetTavernSceneName(_nodeSku);
		}

		IsInHangar = false;
		LoadScene(EScene.Tavern, string.IsNullOrEmpty(sceneName) ? SCENE_TAVERN_DEFAULT : sceneName, false);
	}

	public void GoToWorldMapAndNavigation()
	{
		IsInHangar = false;
		LoadScene(EScene.WorldMapAndNavigation, GetNavigationSceneName(), false);
	}

	public void GoToPvPLoading()
	{
		IsInHangar = false;
		LoadScene(EScene.PvPLoading, SCENE_PVP_LOADING, false);
	}

	/// <summary>
	/// The arena fight runs in the navigation scene of the ship's sector. With Unity Pro the load
	/// is asynchronous, so the PvP loading scene can hold its activation.
	/// </summary>
	public void GoToPvPBattle()
	{
		IsInHangar = false;
		LoadScene(EScene.PvPBattle, GetNavigationSceneName(), InstanceManager.Config.IsUnityProEnabled());
	}

	/// <summary>
	/// Unloads everything through the empty scene, which then reloads the game.
	/// </summary>
	public void GoToOutOfSyncScene()
	{
		IsInHangar = false;
		Session.Instance.EmptySceneData = EEmptySceneData.Reload;
		LoadScene(EScene.OutOfSyncScene, SCENE_EMPTY, false);
	}

	/// <summary>
	/// Reloads the game: back to the loading scene, which logs in and asks for the universe again.
	/// </summary>
	public void GoToLoading()
	{
		IsInHangar = false;
		currentTutorialType = ETutorialType.None;
		missionsCompletedToPresent.Clear();
		happyMomentPending = false;
		state = EState.WaitingForLogin;
		LoadScene(EScene.Loading, SCENE_LOADING, false);
	}

	private string GetNavigationSceneName()
	{
		string sceneName = null;
		WorldMapManager worldMapManager = InstanceManager.WorldMapManager;
		if(worldMapManager != null && worldMapManager.IsBuilt())
		{
			string sectorSku = worldMapManager.GetShipCurrentSectorSku();
			if(!string.IsNullOrEmpty(sectorSku))
			{
				sceneName = worldMapManager.GetNavigationSceneNameForSector(sectorSku);
			}
		}

		return string.IsNullOrEmpty(sceneName) ? SCENE_NAVIGATION_DEFAULT : sceneName;
	}

	private void LoadScene(EScene _scene, string _sceneName, bool _async)
	{
		previousScene = currentScene;
		currentScene = _scene;
		sceneNameLoading = _sceneName;
		missionsPresentedInScene.Clear();
		InstanceManager.MetricsManager.tutorialFunnel.Notify(TutorialFunnel.ESteps.Loading);

		if(_async)
		{
			Session.Instance.loadingLevel = Application.LoadLevelAsync(_sceneName);
		}
		else
		{
			Session.Instance.loadingLevel = null;
			Application.LoadLevel(_sceneName);
		}
	}

	/// <summary>
	/// A scene change asked for is still on its way until that scene is the loaded one.
	/// </summary>
	private bool IsLoadingScene()
	{
		if(sceneNameLoading != null && Application.loadedLevelName == sceneNameLoading)
		{
			sceneNameLoading = null;
		}

		return sceneNameLoading != null;
	}

	protected bool HasHangar(EScene _scene)
	{
		bool hasHangar = false;
		if(_scene == EScene.City)
		{
			string nodeSku = Session.Instance.NodeSku;
			hasHangar = string.IsNullOrEmpty(nodeSku) || InstanceManager.WorldMapManager.HasHangar(nodeSku);
		}

		return hasHangar;
	}

	/// <summary>
	/// Restarts the player on a main mission: it becomes the main mission, offered, or running
	/// when _accepted. The side missions and the missions completed stay as they are.
	/// </summary>
	protected void StartAtMission(string _missionSku, bool _accepted)
	{
		MissionData missionData = InstanceManager.MyUserData.missionData;
		JSONNode pveData = missionData.ToJSON();
		JSONClass mainMission = new JSONClass();
		mainMission["sku"] = _missionSku;
		pveData["mainMission"] = mainMission;
		missionData.LoadData(pveData);

		Mission mission = missionData.GetMainMission();
		if(_accepted && mission != null)
		{
			missionData.AcceptMainMission(mission.Id, false);
		}
	}

	//------------------------------------------------------------------------------------
	// Back button and errors
	//------------------------------------------------------------------------------------

	/// <summary>
	/// Back does nothing while the game loads, while a scene loads, in the PvP loading scene and
	/// while a tutorial runs. In the hangar with nothing over it, back is a tap on the hangar's back
	/// button when that takes taps. Otherwise the scene handles it.
	/// </summary>
	public EProcessBackButtonResult ProcessBackButtonResult()
	{
		EProcessBackButtonResult result = EProcessBackButtonResult.PROCESS_CONTINUE;

		if(state == EState.WaitingForLogin
			|| state == EState.WaitingForUniverse
			|| IsLoadingScene()
			|| currentScene == EScene.Loading
			|| currentScene == EScene.PvPLoading
			|| currentScene == EScene.OutOfSyncScene
			|| UISceneController.Instance == null
			|| IsATutorialRunning())
		{
			result = EProcessBackButtonResult.DO_NOTHING;
		}
		else if(IsInHangar && !UISceneController.Instance.NeedsToProcessBack())
		{
			NewHangarUI hangarUI = UnityEngine.Object.FindObjectOfType<NewHangarUI>();
			if(hangarUI != null && UICamera.Notify(hangarUI.backToCityBtn.gameObject, "OnClick", null))
			{
				result = EProcessBackButtonResult.DO_NOTHING;
			}
		}

		return result;
	}

	/// <summary>
	/// Shows the network error popup, which reloads the game when closed.
	/// </summary>
	public void NotifyCriticalError(bool _isOutOfSync)
	{
		NetError netError = new NetError();
		netError.error_msg = "Critical error";
		netError.isOutOfSync = _isOutOfSync;
		netError.response_code = -1;
		EventManager.Instance.DispatchEvent(netError);
	}

	//------------------------------------------------------------------------------------
	// Events
	//------------------------------------------------------------------------------------

	public void OnCustomEvent(EventManager.EventName _type, CustomEvent _ev)
	{
		switch(_type)
		{
			case EventManager.EventName.TutorialEvent:
			{
				// Tutorials started or finished elsewhere (the hangar fleet, the shop) are kept
				// here too. Those started or finished here are already kept.
				TutorialEvent tutorialEvent = _ev as TutorialEvent;
				if(tutorialEvent != null)
				{
					switch(tutorialEvent.action)
					{
						case TutorialEvent.EAction.Start:
							if(currentTutorialType == ETutorialType.None)
							{
								currentTutorialType = tutorialEvent.tutorialType;
							}
							break;

						case TutorialEvent.EAction.Finish:
							if(tutorialEvent.tutorialType != ETutorialType.None && tutorialEvent.tutorialType == currentTutorialType)
							{
								FinishCurrentTutorial(false);
							}
							break;
					}
				}
			}
			break;

			case EventManager.EventName.MissionCompleted:
			{
				MissionEvent missionEvent = _ev as MissionEvent;
				if(missionEvent != null && missionEvent.mission != null)
				{
					missionsCompletedToPresent.Add(missionEvent.mission);
				}
			}
			break;
		}

		ExtendedOnCustomEvent(_type, _ev);
	}

	protected virtual void ExtendedOnCustomEvent(EventManager.EventName _type, CustomEvent _ev)
	{
	}

	//------------------------------------------------------------------------------------
	// Flow tasks
	//------------------------------------------------------------------------------------

	/// <summary>
	/// The first pending task of the scene's flow, in order, or null when none is pending.
	/// </summary>
	public Task GetCurrentFlowTask(EScene _scene)
	{
		Task task = null;
		EFlowTask[] flowTasks = GetFlowTasks(_scene);
		for(int i = 0; i < flowTasks.Length && task == null; i++)
		{
			if(IsEFlowTaskPending(flowTasks[i], _scene))
			{
				task = EFlowTaskToTask(flowTasks[i], _scene);
			}
		}

		return task;
	}

	private EFlowTask[] GetFlowTasks(EScene _scene)
	{
		switch(_scene)
		{
			case EScene.City:
				return CITY_FLOW_TASKS;
			case EScene.Tavern:
				return TAVERN_FLOW_TASKS;
			case EScene.WorldMapAndNavigation:
				return NAVIGATION_FLOW_TASKS;
			default:
				return OTHER_FLOW_TASKS;
		}
	}

	protected virtual bool IsEFlowTaskPending(EFlowTask _task, EScene _scene)
	{
		bool pending = false;

		switch(_task)
		{
			case EFlowTask.CustomTask:
				break;

			case EFlowTask.ShowAds:
				pending = InstanceManager.AdsManager.NeedsToShowAd();
				break;

			case EFlowTask.CompleteMission:
				pending = missionsCompletedToPresent.Count > 0;
				break;

			case EFlowTask.PresentMission:
			{
				MissionData missionData = InstanceManager.MyUserData.missionData;
				if(missionData != null && missionData.NeedsMainMissionToBeOffered())
				{
					Mission mainMission = missionData.GetMainMission();
					pending = mainMission != null && !missionsPresentedInScene.Contains(mainMission.Sku);
				}
			}
			break;

			case EFlowTask.WelcomePopups:
				pending = InstanceManager.WelcomePopupsManager.HasWelcomePopupsPending() || InstanceManager.SettingsManager.HasToShowNewPolicy();
				break;

			case EFlowTask.TeaserPopup:
				pending = InstanceManager.Config.UseTeaserPopup() && InstanceManager.TeaserPopupManager.NeedsToShowPopup();
				break;

			case EFlowTask.HappyMoment:
				pending = happyMomentPending && InstanceManager.Config.UseHappyMoments();
				break;

			default:
			{
				ETutorialType tutorialType = EFlowTaskToETutorialType(_task);
				pending = IsTutorialTypePending(tutorialType, _scene);
			}
			break;
		}

		return pending;
	}

	protected virtual Task EFlowTaskToTask(EFlowTask _flowTask, EScene _scene)
	{
		Task task = null;
		TaskManager taskManager = InstanceManager.TaskManager;

		switch(_flowTask)
		{
			case EFlowTask.CustomTask:
				break;

			case EFlowTask.ShowAds:
				task = InstanceManager.AdsManager.GetAdsTask();
				break;

			case EFlowTask.CompleteMission:
				if(missionsCompletedToPresent.Count > 0)
				{
					Mission mission = missionsCompletedToPresent[0];
					missionsCompletedToPresent.RemoveAt(0);
					task = GetCompleteMissionTask(mission);
				}
				break;

			case EFlowTask.PresentMission:
			{
				Mission mainMission = InstanceManager.MyUserData.missionData.GetMainMission();
				if(mainMission != null)
				{
					missionsPresentedInScene.Add(mainMission.Sku);
					task = taskManager.GetPresentMissionTask(mainMission, false);
				}
			}
			break;

			case EFlowTask.WelcomePopups:
				// A policy due comes first; accepting it closes it.
				task = InstanceManager.SettingsManager.HasToShowNewPolicy() ? taskManager.GetOpenPopupTask(InstanceManager.PopupFactory.GetPolicyPopup()) : InstanceManager.WelcomePopupsManager.GetWelcomePopupTask();
				break;

			case EFlowTask.TeaserPopup:
				task = InstanceManager.TeaserPopupManager.GetTeaserPopupTask();
				break;

			case EFlowTask.HappyMoment:
				happyMomentPending = false;
				task = InstanceManager.HappyMomentsManager.LaunchHappyMoment();
				break;

			default:
				task = taskManager.GetPlayTutorialTask(EFlowTaskToETutorialType(_flowTask));
				break;
		}

		return task;
	}

	/// <summary>
	/// The mission's completion speech with its success reward, or null when it has none.
	/// </summary>
	private Task GetCompleteMissionTask(Mission _mission)
	{
		DefinitionNode missionDef = DefinitionsManager.Instance.GetDefinition(_mission.Sku);
		string context = RulesManager.Instance.GetMissionSpeechContext(missionDef);
		string speechSku = RulesManager.Instance.GetMissionSpeechSku(_mission.Type, context);
		if(string.IsNullOrEmpty(speechSku))
		{
			return null;
		}

		Transaction transaction = Transaction.GetTransaction();
		string reward = RulesManager.Instance.GetMissionSuccessReward(missionDef);
		if(!string.IsNullOrEmpty(reward))
		{
			transaction.JoinRaw(reward, false);
		}

		return InstanceManager.TaskManager.GetSpeechTaskEventRewardFromContent(SpeechStep.EBody.ShowMissionReward, speechSku, RulesManager.ESpeechPage.CompletedSuccess, transaction, true, null, false, null);
	}

	private static ETutorialType EFlowTaskToETutorialType(EFlowTask _task)
	{
		switch(_task)
		{
			case EFlowTask.TeachMap:					return ETutorialType.TeachMap;
			case EFlowTask.TeachShop:					return ETutorialType.TeachShop;
			case EFlowTask.TeachArena:					return ETutorialType.TeachArena;
			case EFlowTask.TeachTavern:					return ETutorialType.TeachTavern;
			case EFlowTask.TeachEditShip:				return ETutorialType.EditShip;
			case EFlowTask.TeachUpgradeShip:			return ETutorialType.UpgradeShip;
			case EFlowTask.TeachRepairShip:				return ETutorialType.RepairShip;
			case EFlowTask.TeachInstallFirstShield:		return ETutorialType.TeachInstallFirstShield;
			case EFlowTask.TeachInstallSecondShield:	return ETutorialType.TeachInstallSecondShield;
			case EFlowTask.TeachInstallFlare:			return ETutorialType.TeachInstallFlare;
			case EFlowTask.TeachInstallRoomBought:		return ETutorialType.TeachInstallRoomBought;
			default:									return ETutorialType.None;
		}
	}

	/// <summary>
	/// A tutorial is offered when none runs, it has not been played and it is unlocked; hangar
	/// tutorials need a scene with a hangar.
	/// </summary>
	private bool IsTutorialTypePending(ETutorialType _tutorialType, EScene _scene)
	{
		if(_tutorialType == ETutorialType.None || IsATutorialRunning() || HasTutorialTypeBeenPlayed(_tutorialType))
		{
			return false;
		}

		TutorialStep step = GetTutorialStep(_tutorialType);
		if(step == null || step.Category == ETutorialCategory.Battle || !step.IsUnlocked())
		{
			return false;
		}

		return step.Category != ETutorialCategory.Ship || HasHangar(_scene);
	}

	//------------------------------------------------------------------------------------
	// Tutorials
	//------------------------------------------------------------------------------------

	public ETutorialType CurrentTutorialType
	{
		get { return currentTutorialType; }
	}

	public bool IsATutorialRunning()
	{
		return currentTutorialType != ETutorialType.None;
	}

	protected string ETutorialTypeToSku(ETutorialType _type)
	{
		return TUTORIAL_SKU_PREFIX + _type.ToString();
	}

	private TutorialStep GetTutorialStep(ETutorialType _type)
	{
		TutorialStep step;
		if(!tutorialSteps.TryGetValue(_type, out step))
		{
			step = CreateTutorialStep(_type);
			tutorialSteps[_type] = step;
		}

		return step;
	}

	/// <summary>
	/// The tutorial as the "tutorials" definitions describe it (sku "tutorial_&lt;type&gt;"): a
	/// category, an optional mission sku with unlockWhen (MissionAcceptedOrRunning,
	/// MissionCompleted) or missionStep, suggestion and battleMode. Null when the content has none.
	/// </summary>
	protected virtual TutorialStep CreateTutorialStep(ETutorialType _type)
	{
		string sku = ETutorialTypeToSku(_type);
		DefinitionNode def = DefinitionsManager.Instance.GetDefinitionFromCategory(TUTORIALS_CATEGORY, sku);
		if(def == null)
		{
			return null;
		}

		ETutorialCategory category;
		if(!Enum.TryParse<ETutorialCategory>(def.Get("category"), out category))
		{
			category = GetDefaultTutorialCategory(_type);
		}

		TutorialStep.EBattleMode battleMode;
		if(!Enum.TryParse<TutorialStep.EBattleMode>(def.Get("battleMode"), out battleMode))
		{
			battleMode = TutorialStep.EBattleMode.Any;
		}

		bool isASuggestion = def.GetAsBool("suggestion", false);
		string missionSku = def.Get("missionSku");

		TutorialStep step = new TutorialStep();
		Mission.EStep missionStep;
		TutorialStep.EUnlockWhen unlockWhen;
		if(string.IsNullOrEmpty(missionSku))
		{
			step.SetupAlwaysUnlocked(_type, sku, category, isASuggestion, battleMode);
		}
		else if(Enum.TryParse<Mission.EStep>(def.Get("missionStep"), out missionStep))
		{
			step.SetupUnlockByMissionStep(_type, sku, category, missionSku, missionStep, isASuggestion, battleMode);
		}
		else
		{
			if(!Enum.TryParse<TutorialStep.EUnlockWhen>(def.Get("unlockWhen"), out unlockWhen))
			{
				unlockWhen = TutorialStep.EUnlockWhen.MissionCompleted;
			}
			step.SetupUnlockByMission(_type, sku, category, missionSku, unlockWhen, isASuggestion, battleMode);
		}

		return step;
	}

	private static ETutorialCategory GetDefaultTutorialCategory(ETutorialType _type)
	{
		switch(_type)
		{
			case ETutorialType.EditShip:
			case ETutorialType.UpgradeShip:
			case ETutorialType.RepairShip:
			case ETutorialType.TeachFleet:
			case ETutorialType.TeachInstallFirstShield:
			case ETutorialType.TeachInstallSecondShield:
			case ETutorialType.TeachInstallFlare:
			case ETutorialType.TeachInstallRoomBought:
				return ETutorialCategory.Ship;

			case ETutorialType.ExtraPlunder:
			case ETutorialType.BattleEnergyAndShoot:
			case ETutorialType.BattleLaser:
			case ETutorialType.BattleSpecialRoom:
			case ETutorialType.BattlePiercing:
			case ETutorialType.BattleRandomSpecialRoom:
			case ETutorialType.BattleSpecialStrike:
				return ETutorialCategory.Battle;

			default:
				return ETutorialCategory.UI;
		}
	}

	private ETutorialCategory GetTutorialCategory(ETutorialType _type)
	{
		TutorialStep step = GetTutorialStep(_type);
		return (step != null) ? step.Category : GetDefaultTutorialCategory(_type);
	}

	public bool IsTutorialTypeRelatedToHangar(ETutorialType _type)
	{
		return _type != ETutorialType.None && GetTutorialCategory(_type) == ETutorialCategory.Ship;
	}

	public bool IsTutorialTypeRelatedToMainView(ETutorialType _type)
	{
		return _type != ETutorialType.None && GetTutorialCategory(_type) == ETutorialCategory.UI;
	}

	public bool IsTutorialTypeASuggestion(ETutorialType _type)
	{
		TutorialStep step = GetTutorialStep(_type);
		return step != null && step.IsASuggestion;
	}

	/// <summary>
	/// Played tutorials are kept in the profile's flags, group "tutorial", one flag per sku.
	/// </summary>
	public virtual bool HasTutorialTypeBeenPlayed(ETutorialType _tutorialType)
	{
		if(_tutorialType == ETutorialType.None)
		{
			return true;
		}

		return InstanceManager.MyUserData.FlagsData.GetFlagAsBool(UserData.TUTORIAL_CATEGORY, ETutorialTypeToSku(_tutorialType));
	}

	public void PersistFinishTutorial(ETutorialType _tutorialType)
	{
		if(_tutorialType != ETutorialType.None)
		{
			InstanceManager.MyUserData.FlagsData.SetFlagAsBool(UserData.TUTORIAL_CATEGORY, ETutorialTypeToSku(_tutorialType), true, true);
		}
	}

	/// <summary>
	/// Makes the tutorial the current one and tells the scene, which plays it.
	/// </summary>
	public void StartTutorial(ETutorialType _tutorialType)
	{
		if(_tutorialType != ETutorialType.None)
		{
			currentTutorialType = _tutorialType;

			TutorialEvent tutorialEvent = UISceneController.GetTutorialEvent();
			tutorialEvent.Setup(TutorialEvent.EAction.Start, _tutorialType);
			EventManager.Instance.DispatchEvent(tutorialEvent);
		}
	}

	/// <summary>
	/// Keeps the tutorial as played and, when it is the current one, ends it and tells the scene.
	/// </summary>
	public void FinishTutorial(ETutorialType _tutorialType)
	{
		if(_tutorialType != ETutorialType.None)
		{
			if(_tutorialType == currentTutorialType)
			{
				FinishCurrentTutorial(true);
			}
			else
			{
				PersistFinishTutorial(_tutorialType);
			}
		}
	}

	private void FinishCurrentTutorial(bool _dispatchEvent)
	{
		ETutorialType tutorialType = currentTutorialType;
		PersistFinishTutorial(tutorialType);
		ExtendedFinishCurrentTutorial();
		currentTutorialType = ETutorialType.None;

		if(_dispatchEvent)
		{
			TutorialEvent tutorialEvent = UISceneController.GetTutorialEvent();
			tutorialEvent.Setup(TutorialEvent.EAction.Finish, tutorialType);
			EventManager.Instance.DispatchEvent(tutorialEvent);
		}
	}

	protected virtual void ExtendedFinishCurrentTutorial()
	{
	}

	/// <summary>
	/// Puts the current tutorial aside while another (a battle one) plays; ResumeTutorial brings
	/// it back.
	/// </summary>
	public void PauseTutorial()
	{
		currentTutorialType = ETutorialType.None;
	}

	public void ResumeTutorial(ETutorialType _tutorialType)
	{
		currentTutorialType = _tutorialType;
	}

	/// <summary>
	/// The first battle tutorial that needs to start now, in the order they are taught, or None.
	/// </summary>
	public ETutorialType GetBattleTutorialTypeToStart(bool _isPvE, Mission.EStep _missionStep, bool _atBattleStart)
	{
		for(int i = 0; i < BATTLE_TUTORIALS.Length; i++)
		{
			if(NeedsBattleTutorialTypeToStart(BATTLE_TUTORIALS[i], _isPvE, _missionStep, _atBattleStart))
			{
				return BATTLE_TUTORIALS[i];
			}
		}

		return ETutorialType.None;
	}

	/// <summary>
	/// A battle tutorial not played yet, unlocked, allowed in this kind of battle and taught at
	/// this moment: the special strike one in the middle of the fight, the others at its start.
	/// </summary>
	public bool NeedsBattleTutorialTypeToStart(ETutorialType _type, bool _isPvE, Mission.EStep _missionStep, bool _atBattleStart)
	{
		if(_type == currentTutorialType || HasTutorialTypeBeenPlayed(_type))
		{
			return false;
		}

		if((_type == ETutorialType.BattleSpecialStrike) == _atBattleStart)
		{
			return false;
		}

		TutorialStep step = GetTutorialStep(_type);
		return step != null && step.IsBattleModeAllowed(_isPvE) && step.IsUnlocked(_missionStep);
	}

	/// <summary>
	/// Whether the player must play this battle tutorial before entering a settlement.
	/// </summary>
	public virtual bool NeedsBattleTutorialTypeToEnterInSettlement(ETutorialType _battleTutorialType)
	{
		TutorialStep step = GetTutorialStep(_battleTutorialType);
		return step != null && !HasTutorialTypeBeenPlayed(_battleTutorialType) && step.IsUnlocked();
	}

	public PvPFightManager.ETutorialType FlowBattleTutorialTypeToPvPTutorialType(ETutorialType _type)
	{
		switch(_type)
		{
			case ETutorialType.BattleEnergyAndShoot:	return PvPFightManager.ETutorialType.EnergyAndShoot;
			case ETutorialType.BattleLaser:				return PvPFightManager.ETutorialType.Laser;
			case ETutorialType.BattleSpecialRoom:		return PvPFightManager.ETutorialType.SpecialRoom;
			case ETutorialType.BattlePiercing:			return PvPFightManager.ETutorialType.Piercing;
			case ETutorialType.BattleRandomSpecialRoom:	return PvPFightManager.ETutorialType.RandomSpecialRoom;
			case ETutorialType.BattleSpecialStrike:		return PvPFightManager.ETutorialType.SpecialStrike;
			default:									return PvPFightManager.ETutorialType.None;
		}
	}

	//------------------------------------------------------------------------------------
	// Unlocks
	//------------------------------------------------------------------------------------

	/// <summary>
	/// A feature taught by a tutorial opens once the tutorial has been played or while it is
	/// being played; with no such tutorial in the content it is always open.
	/// </summary>
	private bool IsUnlockedByTutorial(ETutorialType _tutorialType)
	{
		return currentTutorialType == _tutorialType
			|| HasTutorialTypeBeenPlayed(_tutorialType)
			|| GetTutorialStep(_tutorialType) == null;
	}

	public bool IsButtonUnlocked(UIMonoBehaviour.EButtonSceneId _buttonId)
	{
		switch(_buttonId)
		{
			case UIMonoBehaviour.EButtonSceneId.Map:
			case UIMonoBehaviour.EButtonSceneId.RunningLogMissions:
				return IsUnlockedByTutorial(ETutorialType.TeachMap);

			case UIMonoBehaviour.EButtonSceneId.Tavern:
				return IsUnlockedByTutorial(ETutorialType.TeachTavern);

			case UIMonoBehaviour.EButtonSceneId.Arena:
				return IsUnlockedByTutorial(ETutorialType.TeachArena);

			default:
				return true;
		}
	}

	public virtual bool IsShopUnlocked()
	{
		return IsUnlockedByTutorial(ETutorialType.TeachShop);
	}

	/// <summary>
	/// The fleet opens when its tutorial unlocks (it is then taught in the hangar).
	/// </summary>
	public bool IsFleetUnlocked()
	{
		TutorialStep step = GetTutorialStep(ETutorialType.TeachFleet);
		return step == null || HasTutorialTypeBeenPlayed(ETutorialType.TeachFleet) || step.IsUnlocked();
	}

	public bool IsStarterPackUnlocked()
	{
		return HasTutorialTypeBeenPlayed(ETutorialType.TeachShop) || GetTutorialStep(ETutorialType.TeachShop) == null;
	}

	/// <summary>
	/// Sharing a battle video is offered once the first battle tutorial has been played.
	/// </summary>
	public bool IsShowEveryPlayUnlocked()
	{
		return HasTutorialTypeBeenPlayed(ETutorialType.BattleEnergyAndShoot) || GetTutorialStep(ETutorialType.BattleEnergyAndShoot) == null;
	}

	/// <summary>
	/// Retreat is not offered during a battle tutorial.
	/// </summary>
	public virtual bool IsRetreatButtonEnabled()
	{
		return !IsATutorialRunning() || GetTutorialCategory(currentTutorialType) != ETutorialCategory.Battle;
	}

	/// <summary>
	/// The tavern's way back to the city stays closed while the tavern is being taught.
	/// </summary>
	public virtual bool IsTavernCityButtonUnlocked()
	{
		return currentTutorialType != ETutorialType.TeachTavern;
	}

	//------------------------------------------------------------------------------------
	// Missions and the world map
	//------------------------------------------------------------------------------------

	/// <summary>
	/// Missions the flow wants the tavern to offer; null lets the tavern generate its own.
	/// </summary>
	public virtual List<Mission> GetCandidateMissionsInTavern()
	{
		return null;
	}

	public virtual void NotifyMissionPickedInTavern(long _missionId)
	{
	}

	/// <summary>
	/// Lets the flow choose a jump's event; leaving the event untouched lets the map roll it.
	/// </summary>
	public virtual void CalculateJumpEvent(WorldMapEvent _wmEvent, string _nodeFromSku, string _nodeToSku)
	{
	}

	public virtual void NotifyEndJump(bool _accepted, bool _success, bool _completed, bool _hasRetreated)
	{
	}
}
