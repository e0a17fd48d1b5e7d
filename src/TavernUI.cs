using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Bar ï¿½Tavernï¿½ de 0/4.
/// </summary>
public class TavernUI : UIMonoBehaviour {

	#region Variables
	public AudioClip music;
	
	public SSButtonScene exitBtn;
	public SSButtonScene runningLogBtn;
	public Transform logBtnAnchor;
	public Transform exitBtnAnchor;
	public UIRoot uiRoot;

	// Lï¿½gica de misiones ofrecidas.
	private List<Mission> candidateSideMissions;

	// Gestiï¿½n de zoom de misiones.
	private int candidateChosenId;
	/// <summary>
	/// Set to the tapped table when the zoom-in starts. It moves into candidateChosenId only once
	/// the zoom finishes, and -1 means there is nothing pending.
	/// </summary>
	private int candidateNextChosenId;
	private Mission candidateSideMissionBeingPresented;
	private WorldMapLightController mapLightController;

	public GameObject mapAndNavigationPrefab;
	private CityTavernLightController cityTavernLigthController;
	private PresentMissionTask presentMissionTask;
	public Transform[] tablePositions;

	// Candidatas.
	public GameObject tableButtonPrefab;
	/// <summary>
	/// Holds one flag per entry of Mission.difficultySkus, indexed by the EDifficulty integer
	/// value, and records whether that difficulty's cooldown has expired. It is only used when
	/// side-mission limits are on.
	/// </summary>
	private List<bool> tableNextSideMissionAvailableByDifficulty;

	public GameObject tableButtonsRoot;
	private TableButton[] tableButtons;

	private SpeechTask speechTask;
	private EventDelegate.Callback onSpeechDone;

	public GameObject hudTopPrefab;
	private TopUI topUI;
	public GameObject uiSceneControllerPrefab;

	public UICamera uiCamera;
	#endregion

	#region Setup
	protected override void ExtendedAwake() {
		// Clear runs before anything is created, so stale candidates, table buttons or speech
		// tasks from an earlier instance never survive into this scene.
		Clear();
		CreateMapLightController();
		// HudStart parents prefabs under uiCamera, so the UI root must be active before HudStart
		// runs.
		ForceUIRootActive(uiRoot);

		HudStart();
		SetupDefaultUserDataUI();
	}

	private void OnTapBackbround() {
	}

	protected override void ExtendedStart() {
		SetupFlowTask(FlowManager.EScene.Tavern);

		Camera camera = Camera.main;

		// Registrar un delegado para cuando termine la animación de zoom de la cámara, para empezar a lanzar el flow task.
		bool prepareFlowTasks = false;
		// If the main camera already has an enabled intro tween, flow tasks wait until
		// OnCameraAnimFinished. Otherwise they are enabled right away.
		UITweener zoomCameraTween = camera.GetComponent<UITweener>();
		if (zoomCameraTween != null && zoomCameraTween.enabled) {
			// The delegate is registered as one-shot, so it does not fire again on later tweens of
			// the same camera.
			EventDelegate.Add(zoomCameraTween.onFinished, OnCameraAnimFinished, true);
			prepareFlowTasks = true;
		}

		// Botones.
		if (uiCamera != null) {
			// Buttons follow 3D anchors through the UI camera when there is one, and fall back to
			// the main camera otherwise.
			camera = uiCamera.gameObject.GetComponent<Camera>();
		}
		if (exitBtn != null) {
			string nodeSku = Session.Instance.NodeSku;
			if (string.IsNullOrEmpty(nodeSku) || InstanceManager.WorldMapManager.IsATown(nodeSku)) {
				// Este botón sólo lo puede ver en ciudades. La primera vez se tendrá que activar para evitar molestar al jugador
				// con el tutorial, y no dejarle aburrido yendo a la taberna y no pudiendo salir, pero sí podrán ver los mapas de
				// Berserk por ejemplo, aunque no puedan acceder a ellos hasta que finalice el tutorial.
				exitBtn.SetIsVisible(false);
			}
			else {
				if (!InstanceManager.FlowManager.IsTavernCityButtonUnlocked()) {
					exitBtn.IsEnabled = false;
				}
				exitBtn.SetFollow3D(exitBtnAnchor, camera);
				exitBtn.SetOnClickDelegate(OnExitBtn);
			}
			RegisterButtonScene(EButtonSceneId.Exit, exitBtn);
		}
		if (runningLogBtn != null) {
			// The same button is registered under two ids, Map and RunningLogMissions, so it
			// responds to both tutorial and flow lookups.
			RegisterButtonScene(EButtonSceneId.Map, runningLogBtn);

			runningLogBtn.SetFollow3D(logBtnAnchor, camera);
			runningLogBtn.SetOnClickDelegate(OnLogBtn);
			RegisterButtonScene(EButtonSceneId.RunningLogMissions, runningLogBtn);

			if (!InstanceManager.FlowManager.IsButtonUnlocked(EButtonSceneId.Map)) {
				runningLogBtn.IsEnabled = false;
			}
		}

		if (prepareFlowTasks) {
			StartPresentation();
		} else {
			SetFlowTaskIsEnabled(true);
		}

		InstanceManager.AudioManager.MusicCrossFade(music);
	}

	private void OnCameraAnimFinished() {
		Camera camera = Camera.main;
		if (camera != null) {
			CameraAccelerometer cameraAccel = camera.GetComponent<CameraAccelerometer>();
			if (cameraAccel != null) {
				// The accelerometer pivot is taken from where the intro animation left the camera,
				// so tilting moves around the final pose.
				cameraAccel.pivotPosition = camera.transform.position;
				cameraAccel.pivotRotation = camera.transform.rotation;
				cameraAccel.ResetAccelerometer();
				cameraAccel.enabled = true;

				Debug.Log("Accelerator enabled");
			}
		}

		// EndPresentation also rewinds the camera TweenPosition to its start.
		EndPresentation();


		// El tutorial de la taberna se lanza una sola vez al final de la primera intro ya que hay que volverla a reproducir
		// aunque el usuario ya la haya hecho.
		if (InstanceManager.FlowManager.CurrentTutorialType == FlowManager.ETutorialType.TeachTavern) {
			SpeechTask speechTask = InstanceManager.TaskManager.GetSpeechTaskOptionsSetFromContent("speech_tutorial_tavern_desc", RulesManager.ESpeechPage.P1);
			PerformSpeechTask(speechTask, OnFinishTutorialTavern);
		} else {
			// Preparar el flow task para cuando la cámara llegue a su posición.
			SetFlowTaskIsEnabled(true);
		}
	}


	protected override void OnFlowTasksDone() {
		base.OnFlowTasksDone();
		// Candidates have to be fetched before StartCandidatesUi runs, because the number of
		// tables created is capped by the candidate count.
		StartCandidateSideMissions();
		StartCandidatesUi();
	}

	private void OnZoomInAnimFinished() {
		// This hands the selection to ExtendedUpdate, which presents the mission on the next
		// frame.
		candidateChosenId = candidateNextChosenId;
		candidateNextChosenId = -1;
	}

	private void OnZoomOutAnimFinished() {
		Camera camera = Camera.main;
		if (camera != null) {
			CameraAccelerometer cameraAccel = camera.GetComponent<CameraAccelerometer>();
			if (cameraAccel != null) {
				cameraAccel.enabled = true;
				Debug.Log("Accelerator enabled");
			}
		}
	}

	protected override void ExtendedSetAllButtonsSceneAreActive(bool _value) {
		SetCandidateUiIsActive(_value);
	}

	protected override void ExtendedSetAllButtonsSceneAreEnabled(bool _value) {
		if (_value) {
			// Re-enabling goes through RefreshCandidatesUi instead of a blanket enable, so
			// cooldowns, active missions and pick limits are still respected.
			RefreshCandidatesUi();
		} else {
			SetCandidateUiIsEnabled(false);
		}
	}
	#endregion

	#region Clear
	private void Clear() {
		ClearCandidateSideMissions();
		ClearCandidatesUi();
		ClearSpeechTask();
	}

	protected override void ExtendedOnDestroy() {
		Clear();
		if (mapLightController != null) {
			mapLightController.OnDestroy();
			mapLightController = null;
		}
		if (cityTavernLigthController != null) {
			cityTavernLigthController.OnDestroy();
			cityTavernLigthController = null;
		}
		topUI = null;
	}
	#endregion

	/// <summary>
	/// Update.
	/// </summary>
	protected override void ExtendedUpdate() {

		// Ha llegado la llamada async de seleccionar una misión.
		if (candidateChosenId > -1) {
			// The id is reset right after handling, so each selection is presented only once.
			OnSideMissionSelected(candidateChosenId);
			candidateChosenId = -1;
		}

		if (presentMissionTask != null) {
			presentMissionTask.Update();
		}

		if (HasHangar()) {
			InstanceManager.MyUserData.currentShip.Update();
		}

		if (mapLightController != null) {
			mapLightController.Update();
		}

		// Para los nuevos candidatos con círconstas tendremos disponible una de cada tipo de forma indefinida.
		MissionData missionData = GetMissionData();
		// Polls every frame for a difficulty whose cooldown has flipped between available and
		// unavailable, and refreshes the tables only when a flip happens.
		if (missionData != null && InstanceManager.Config.UseLimitSideMissions()) {
			List<string> difficultySkus = Mission.difficultySkus;
			if (difficultySkus != null) {
				int count = difficultySkus.Count;
				bool refresh = false;
				// If the flags don't exist yet, a refresh is forced. RefreshCandidatesUi creates
				// them, but only when at least one table button exists.
				if (tableNextSideMissionAvailableByDifficulty == null) {
					refresh = true;
				}
				if (!refresh) {
					for (int index = 0; index < count && !refresh; ++index) {
						Mission.EDifficulty difficulty = Mission.SkuToEDifficulty(difficultySkus[index]);
						double timeLeftForPickingNextMission = missionData.GetTimeLeftForPickingNextMissionOfDifficulty(difficulty);
						bool candidateNextMissionIsAvailable = timeLeftForPickingNextMission <= 0;
						// The loop stops at the first difficulty whose state differs from the
						// cached flag.
						refresh = candidateNextMissionIsAvailable != tableNextSideMissionAvailableByDifficulty[index];
					}
				}
				if (refresh) {
					RefreshCandidatesUi();
				}
			}
		}
	}

	#region ButtonsScene
	public void OnExitBtn(GameObject _from) {
		UISceneController.Instance.FlowStartGoingToCity(false);

		NotifyButtonSceneClicked(exitBtn);
	}
	#endregion

	#region CandidateMissions
	private MissionData GetMissionData() {
		return InstanceManager.MyUserData.missionData;
	}

	/// <summary>
	/// Pide las candidatas.
	/// </summary>
	private void StartCandidateSideMissions() {
		candidateChosenId = -1;
		// Editor mode only accumulates missions and skips constraint checks. Normal play does the
		// opposite.
		bool onlyAccumMissions = IsEditorModeEnabled();
		bool checkConstraints = !IsEditorModeEnabled();
		string nodeSku = Session.Instance.NodeSku;
		if (string.IsNullOrEmpty(nodeSku)) {
			// Esto es para saber que queremos las de los røegulamentos de la faction actual, no las q hemos programado si uasmos preview mode y estamos por un sitio que no estaba previsto.
			nodeSku = InstanceManager.WorldMapManager.GetShipCurrentNodeSku();
		}
		candidateSideMissions = InstanceManager.TavernController.GetCandidateSideMissions(nodeSku, onlyAccumMissions, checkConstraints);
		RefreshCandidatesUi();
	}

	private int GetSideMissionsAmountAllowedToBePicked() {
		MissionData missionData = GetMissionData();
		int runningSideMissionsAmount = missionData.GetSideMissionsRunningAmount();
		int sideMissionsAllowedToPickAmount = missionData.GetMaxSideMissionsAmount() - runningSideMissionsAmount;
		// The value is clamped at zero so that a running count above the maximum never yields a
		// negative capacity.
		if (sideMissionsAllowedToPickAmount < 0) {
			sideMissionsAllowedToPickAmount = 0;
		}

		return sideMissionsAllowedToPickAmount;
	}

	/// <summary>
	/// Selecciona una candidata.
	/// </summary>
	private void PickCandidateSideMission(Mission _mission) {
		if (candidateSideMissions == null) {
			Debug.LogError("Assert: No candidate side mission can be picked as there's no candidate side missions at all.");
			return;
		}

		if (_mission == null) {
			Debug.LogError("Assert: A null candidate side mission can't be picked.");
			return;
		}

		// Añadirla a las Sidemissions que tenemos disponibles para el jugador.
		switch (_mission.Type) {
			// Main missions taken in the tavern go through a different accept path than side
			// missions.
			case Mission.EType.Main:
				// El último true indica que esta misión no pasará por las pantallas intermedias donde se "teaseaba" que existía
				// la misión, ya que esto es lo que está pasando ahora mismo directamente en la taberna.
				GetMissionData().AcceptMainMission(_mission.Id, true);
				break;

			case Mission.EType.Side:
				GetMissionData().AcceptSideMission(_mission.Id);
				break;
		}
		// Tables are refreshed before the flow manager is notified, so the accepted mission's
		// button is already disabled.
		RefreshCandidatesUi();

		InstanceManager.FlowManager.NotifyMissionPickedInTavern(_mission.Id);
	}

	/// <summary>
	/// Limpia la lista de candidatas.
	/// </summary>
	private void ClearCandidateSideMissions() {
		candidateChosenId = -1;

		candidateSideMissionBeingPresented = null;
		if (candidateSideMissions != null) {
			candidateSideMissions = null;
		}
	}

	/// <summary>
	/// Muestra la presentacion de la candidata _missionIndex,
	/// para luego que se el usuario, la acepte, vaya al log.
	/// </summary>
	private void PresentCandidateSideMissionPresentation(int _missionIndex, RulesManager.ESpeechPage _page) {
		// Lanzar presentación de la misión.
		if (candidateSideMissions != null && _missionIndex >= 0 && _missionIndex < candidateSideMissions.Count) {

			// The index is already bounds-checked, and the lookup returns null for anything
			// outside the list.
			candidateSideMissionBeingPresented = GetCandidateSideMissionsById(_missionIndex);

			if (candidateSideMissionBeingPresented != null) {
				StartPresentation();
				ClearPresentMission();
				presentMissionTask = InstanceManager.TaskManager.GetPresentMissionTask(candidateSideMissionBeingPresented, true);
				// The answer is read when the task completes, in
				// OnPresentCandidateSideMissionDone.
				presentMissionTask.Perform(OnPresentCandidateSideMissionDone);

				UISceneController.Instance.topUI.StartDangerLevelBlink(candidateSideMissionBeingPresented.Difficulty);
			}
		} else {
			Debug.LogError("Index " + _missionIndex + " invalid for candidate side missions.");
		}
	}

	private Mission GetCandidateSideMissionsById(int _candidateId) {
		Mission mission = null;

		if (candidateSideMissions != null && _candidateId > -1 && _candidateId < candidateSideMissions.Count) {
			mission = candidateSideMissions[_candidateId];
		}

		return mission;
	}

	/// <summary>
	/// Me deja en la candidata para q la acepte.
	/// </summary>
	private void OnPresentCandidateSideMissionDone() {
		// Ha llamado a SET THE COURSE en la candidata.
		if (presentMissionTask != null) {
			SpeechTask.EAnswer speechPageAnswer = presentMissionTask.SpeechPageAnswer;
			if (speechPageAnswer == SpeechTask.EAnswer.Yes) {
				// Only a Yes answer accepts the mission. Every other answer just closes the
				// presentation.
				PickCandidateSideMission(presentMissionTask.MissionToPresent);
			}
			ClearPresentMission();
		}

		EndPresentation();
	}

	/// <summary>
	/// Crea mapLightController
	/// </summary>
	private void CreateMapLightController() {
		if (mapLightController == null) {
			WorldMapLightController.CheckIfShipIsReadyToSail checkIfShipIsReadyToSail = null;
			string nodeSku = Session.Instance.NodeSku;
			if (!string.IsNullOrEmpty(nodeSku) && InstanceManager.WorldMapManager.HasHangar(nodeSku)) {
				// Only nodes with a hangar pass a ready-to-sail check to the map. On other nodes
				// the check stays null.
				checkIfShipIsReadyToSail = GetCityTavernLightController().PvE_CheckIfShipIsReadyToFight;
			}

			mapLightController = new WorldMapLightController();
			mapLightController.Setup(transform, mapAndNavigationPrefab, checkIfShipIsReadyToSail, WorldMapAndNavigationController.EMissionLogMode.Open);
		}
	}

	/// <summary>
	/// Abre el mapa.
	/// </summary>
	private void OpenMap() {
		SetAllButtonsSceneAreActive(false);
		mapLightController.OpenMap(OnCloseMap);
	}

	/// <summary>
	/// Vuelve de cerrar el mapa
	/// </summary>
	private void OnCloseMap() {
		SetAllButtonsSceneAreActive(true);
		RefreshCandidatesUi();	// Por si ha cambiado el número de misiones en curso y vamos a poder tomar más o ya no... ...mucho curro.
	}

	/// <summary>
	/// Te dice sin en esta tavern tienes añxell donde atracar el barco.
	/// </summary>
	private bool HasHangar() {
		string nodeSku = Session.Instance.NodeSku;
		return !string.IsNullOrEmpty(nodeSku) && InstanceManager.WorldMapManager.HasHangar(nodeSku);
	}

	/// <summary>
	/// Abre el log para dejar cancelar mision
	/// </summary>
	private void OnLogBtn(GameObject _from = null) {
		OpenMap();
		NotifyButtonSceneClicked(runningLogBtn);
	}

	private int GetRunningMissionsAmount() {
		MissionData missionData = GetMissionData();
		List<int> sideMissionServerIds = missionData.GetSideMissionServerIds();
		return sideMissionServerIds == null ? 0 : sideMissionServerIds.Count;
	}

	/// <summary>
	/// Aborta la misiï¿½n.
	/// </summary>
	private void CancelRunningSideMission(int _missionIndex) {
		MissionData missionData = GetMissionData();
		List<int> sideMissionServerIds = missionData.GetSideMissionServerIds();
		if (sideMissionServerIds == null) {
			Debug.LogError("Assert: No side missions are currently running, so we can't cancel any side mission.");
			return;
		}

		if (_missionIndex < 0 || _missionIndex >= sideMissionServerIds.Count) {
			Debug.LogError("Assert: No side missions found for index " + _missionIndex);
			return;
		}

		int missionServerId = sideMissionServerIds[_missionIndex];
		Mission missionToCancel = missionData.GetSideMissionByServerId(missionServerId);
		// The UI is refreshed only when the server id resolves to a mission that actually gets
		// cancelled.
		if (missionToCancel != null) {
			missionData.CancelSideMissionByServerId(missionServerId);
			RefreshCandidatesUi();
		}
	}
	#endregion

	#region MyShip
	/// <summary>
	/// Consigue la manera de atraque del barco.
	/// </summary>
	private CityTavernLightController GetCityTavernLightController() {
		if (cityTavernLigthController == null) {
			cityTavernLigthController = new CityTavernLightController();
			cityTavernLigthController.Setup(OnGoToHangar);

		}
		return cityTavernLigthController;
	}

	private void OnGoToHangar() {
		// Preparar el flow task para cuando este de vuelta.
		UISceneController.Instance.FlowStartGoingToCity(true);
	}
	#endregion

	#region CameraAndPresentation
	/// <summary>
	/// Impide el la seleccipon de candidatas.
	/// </summary>
	private void StartPresentation() {
		SetAllButtonsSceneAreActive(false);
	}

	/// <summary>
	/// Permite la selecciï¿½n de candidatas.
	/// </summary>
	private void EndPresentation() {
		SetAllButtonsSceneAreActive(true);
		Camera camera = Camera.main;
		if (camera != null) {
			TweenPosition cameraTween = camera.GetComponent<TweenPosition>();
			if (cameraTween != null) {
				// The tween is rewound so the next zoom-in starts from the resting camera
				// position.
				cameraTween.ResetToBeginning();
			}
		}

		UISceneController.Instance.topUI.StopDangerLevelBlink();
	}

	private bool IsPresentingMission() {
		return presentMissionTask != null;
	}

	private void ClearPresentMission() {
		if (presentMissionTask != null) {
			InstanceManager.TaskManager.ReturnTask(presentMissionTask);
			presentMissionTask = null;
		}
	}
	#endregion

	#region Tables
	private void StartCandidatesUi() {
		StartTables();
		RefreshCandidatesUi();
	}

	private void ClearCandidatesUi() {
		tableButtons = null;
	}

	private void SetCandidateUiIsEnabled(bool _value) {
		if (candidateSideMissions != null) {
			int count = candidateSideMissions.Count;
			for (int index = 0; index < count; ++index) {
				int tableId = CandidateSideMissionIdToTableId(index);
				TableButton tableButton = GetTableButton(tableId);

				if (tableButton != null) {
					tableButton.ButtonIsEnabled = _value;
				}
			}
		}
	}

	private void SetCandidateUiIsActive(bool _value) {
		if (candidateSideMissions != null) {
			int count = candidateSideMissions.Count;
			for (int index = 0; index < count; ++index) {
				int tableId = CandidateSideMissionIdToTableId(index);
				TableButton tableButton = GetTableButton(tableId);

				if (tableButton != null) {
					tableButton.IsActive = _value;
				}
			}
		}
	}

	private void RefreshCandidatesUi() {
		if (candidateSideMissions != null) {
			int count = candidateSideMissions.Count;
			// This limit only affects visibility in the non-limit mode. With limits on, only
			// per-difficulty cooldowns and the mission's active state matter here.
			bool sideMissionsAreAllowedToBePicked = GetSideMissionsAmountAllowedToBePicked() > 0;
			MissionData missionData = GetMissionData();
			for (int index = 0; index < count; ++index) {
				int tableId = CandidateSideMissionIdToTableId(index);
				Mission candidateMission = candidateSideMissions[index];
				TableButton tableButton = GetTableButton(tableId);

				if (tableButton != null) {
					if (InstanceManager.Config.UseLimitSideMissions()) {
						if (tableNextSideMissionAvailableByDifficulty == null) {
							tableNextSideMissionAvailableByDifficulty = new List<bool>();
							for (int i = 0; i < Mission.difficultySkus.Count; ++i) {
								tableNextSideMissionAvailableByDifficulty.Add(true);
							}
						}

						Mission.EDifficulty missionDifficulty = candidateMission.Difficulty;
						double timeLeftForPickingNextMission = missionData.GetTimeLeftForPickingNextMissionOfDifficulty(missionDifficulty);
						int missionDifficultyInt = (int)missionDifficulty;
						// The difficulty's integer value is used as the list index, so EDifficulty
						// values must match positions in difficultySkus. Tables that share a
						// difficulty write to the same flag.
						tableNextSideMissionAvailableByDifficulty[missionDifficultyInt] = timeLeftForPickingNextMission <= 0;
						if (tableNextSideMissionAvailableByDifficulty[missionDifficultyInt]) {
							tableButton.HideTimerPanel();
							// Once the cooldown has passed, a mission that is already active still
							// stays disabled.
							tableButton.ButtonIsEnabled = !candidateMission.IsActive();
						} else {
							tableButton.ShowTimerPanel(timeLeftForPickingNextMission);
							tableButton.ButtonIsEnabled = false;
						}
					} else {
						tableButton.ButtonIsEnabled = !candidateMission.IsActive();
						tableButton.ButtonIsVisible = sideMissionsAreAllowedToBePicked && !candidateMission.IsActive();
					}
				}
			}
		}
	}

	private void OnSideMissionSelected(int _candidateId) {

		ResetDelayBeforeSpeech();
		// The pick limit is checked when a table is opened, not only when the mission is accepted.
		if (GetSideMissionsAmountAllowedToBePicked() > 0) {
			PresentCandidateSideMissionPresentation(_candidateId, RulesManager.ESpeechPage.P1);
		} else {
			// Ya no hay más slots disponibles (1/5 etc...)
			SpeechTask speechTask = InstanceManager.TaskManager.GetSpeechTaskOptionsSetFromContent("speech_sm_limit",RulesManager.ESpeechPage.P1);
			PerformSpeechTask(speechTask);
		}
	}

	/// <summary>
	/// Crea las mesas de la taberna.
	/// </summary>
	private void StartTables() {
		if (tablePositions != null && tableButtons == null) {
			Camera camera = null;
			if (uiCamera != null) {
				camera = uiCamera.gameObject.GetComponent<Camera>();
			}
			int index;
			int tablesCount = tablePositions.Length;
			tableButtons = new TableButton[tablesCount];
			int candidatesCount = candidateSideMissions == null ? 0 : candidateSideMissions.Count;
			// Only as many tables are built as there are candidates. The remaining slots in the
			// tableButtons array stay null, and GetTableButton returns that null.
			if (candidatesCount < tablesCount) {
				tablesCount = candidatesCount;
			}
			for (index = 0; index < tablesCount; index++) {

				Transform tablePosition = tablePositions[index];
				// The timer anchor is looked up by child name on each table transform.
				Transform timerPanelAnchor = tablePosition.FindChild("TimerPanelAnchor");

				// Botón.
				GameObject button;
				button = NGUITools.AddChild(tableButtonsRoot, tableButtonPrefab);
				button.name = "BtnFaction_" + index;
				TableButton tableButton = button.GetComponent<TableButton>();
				if (tableButton != null) {
					tableButton.Setup(tablePosition, camera, timerPanelAnchor, GetCandidateSideMissionsById(index));
					tableButton.SetButtonOnClick(OnTableBtn);
				}
				tableButtons[index] = tableButton;
			}
		}
	}

	private int CandidateSideMissionIdToTableId(int _candidateSideMissionId) {
		// En principio son uno a uno.
		return _candidateSideMissionId;
	}

	private TableButton GetTableButton(int _tableId) {
		// This expects a table id inside the array bounds. A candidate index beyond the number of
		// table positions would throw.
		return tableButtons != null ? tableButtons[_tableId] : null;
	}

	private void OnTableBtn(GameObject _from) {
		if (tableButtons != null) {
			int tableButtonsCount = tableButtons.Length;
			int index = 0;
			// The loop walks tableButtons until it finds the one whose button object sent the
			// click. An index equal to the count means the sender wasn't found.
			for (; index < tableButtonsCount && tableButtons[index].button.gameObject != _from; index++) {
			}
			if (index < tableButtonsCount) {
				candidateNextChosenId = index;
				Debug.Log("OnTableBtn " + index);

				Camera camera = Camera.main;
				// The accelerometer is switched off during the zoom so it does not fight the
				// position tween. It is turned back on after the zoom-out.
				CameraAccelerometer cameraAccel = camera.GetComponent<CameraAccelerometer>();
				if (cameraAccel != null) {
					cameraAccel.enabled = false;
				}
				TweenPosition cameraTween = camera.GetComponent<TweenPosition>();
				if (cameraTween != null) {
					StartPresentation();
					cameraTween.enabled = false;
					cameraTween.from = camera.transform.position;
					// The target offset is worked out from the button's world position. For
					// example, with the camera at (0,0,0) and the button at (2,10,z), the target
					// is (1,-0.1,0.5).
					cameraTween.to = new Vector3(camera.transform.position.x + tableButtons[index].button.transform.position.x * 0.5f, camera.transform.position.y - tableButtons[index].button.transform.position.y * 0.01f, camera.transform.position.z + 0.5f);
					cameraTween.duration = 1;
					EventDelegate.Add(cameraTween.onFinished, OnZoomInAnimFinished, true);
					cameraTween.method = UITweener.Method.EaseIn;
					cameraTween.enabled = true;
					cameraTween.PlayForward();
				}
			}
		}
	}

	private void SetAllTableButtonsActive(bool _value) {
	}
	#endregion

	#region Speeches
	protected override void OnSpeechOn() {
		SetAllButtonsSceneAreActive(false);
	}
	
	protected override void OnSpeechOff() {
		SetAllButtonsSceneAreActive(true);

		Camera camera = Camera.main;
		TweenPosition cameraTween = camera.GetComponent<TweenPosition>();
		if (cameraTween != null) {
			EventDelegate.Add(cameraTween.onFinished, OnZoomOutAnimFinished, true);
			cameraTween.enabled = true;
			cameraTween.duration = 1;
			cameraTween.method = UITweener.Method.EaseIn;
			// When the speech closes, the camera tween plays in reverse to zoom back out, and the
			// accelerometer is turned back on when that finishes.
			cameraTween.PlayReverse();
		}

		Debug.Log("OnTableBtn Exit ");
	}

	private void ClearSpeechTask() {
		if (speechTask != null && InstanceManager.TaskManager != null) {
			InstanceManager.TaskManager.ReturnTask(speechTask);
			speechTask = null;
		}
		onSpeechDone = null;
	}

	private void PerformSpeechTask(SpeechTask _task, EventDelegate.Callback _onSpeechDone = null) {
		// Any previous speech task is returned first, along with its callback, so only one speech
		// is ever pending.
		ClearSpeechTask();
		onSpeechDone = _onSpeechDone;
		speechTask = _task;
		if (speechTask != null) {
			speechTask.Perform(OnSpeechTaskDone);
		}
	}

	private void OnSpeechTaskDone() {
		if (onSpeechDone != null) {
			// The callback runs before the task is cleared. A callback that starts another speech
			// therefore has its task cleared right after.
			onSpeechDone();
		}
		ClearSpeechTask();
	}
	#endregion

	private void HudStart() {
		GameObject hudTopGo;

		// UISceneController, se lánzan en paralelo.
		GameObject uiRootContainer = uiCamera.gameObject;
		if (uiSceneControllerPrefab != null) {
			hudTopGo = NGUITools.AddChild(uiRootContainer, uiSceneControllerPrefab);
			Vector3 localPosAux = hudTopGo.transform.localPosition;
			// The scene controller goes to z -20 and the top HUD to z 10, which keeps their
			// relative depth under the UI camera.
			hudTopGo.transform.localPosition = new Vector3(localPosAux.x, localPosAux.y, -20);
		}
	
		if (hudTopPrefab != null) {
			// TopUI.
			hudTopGo = NGUITools.AddChild(uiRootContainer, hudTopPrefab);
			Vector3 localPosAux = hudTopGo.transform.localPosition;
			hudTopGo.transform.localPosition = new Vector3(localPosAux.x, localPosAux.y, 10);
			topUI = hudTopGo.GetComponent<TopUI>();
			if (topUI != null) {
				topUI.SetShopIsVisible(false);
				topUI.SetProfileIsVisible(false);
				topUI.SetDangerLevelIsVisible(true);
			}
		}
	}

	protected override void OnTutorialStarted(FlowManager.ETutorialType _tutorialType) {
		switch (_tutorialType) {
			case FlowManager.ETutorialType.TeachTavern:
				break;
			case FlowManager.ETutorialType.TeachMap:
				TeachButton(EButtonSceneId.Map, OnTutorialStepDone);
				break;
		}
	}

	private void OnTutorialStepDone() {}

	private void OnFinishTutorialTavern() {
		// Indicamos que ya hemos pasado el tutorial.
		InstanceManager.FlowManager.FinishTutorial(FlowManager.ETutorialType.TeachTavern);

		// Preparar el flow task para que continue la secuencia del currar.
		SetFlowTaskIsEnabled(true);
	}
}
