/*
 * Runs a scripted demo as a FlowManager subclass by moving through a linear step enum, saved as
 * the "demo"/"step" flag so that LandUser can resume from it. The step advances in three ways:
 * DemoStepDone events dispatched by the task batches built in EFlowTaskToTask, the end of the
 * TeachMap, EditShip or TeachArena tutorials, and completed demo jumps in NotifyEndJump. Several
 * base queries, such as shop unlock, pending flow tasks and tutorial-played checks, are answered
 * from currentStep. CalculateJumpEvent sets isADemoJumpEvent, and NotifyEndJump reads and clears
 * it, so the two must run in that order for each jump.
 */
using UnityEngine;
using System.Collections.Generic;

public class DemoFlowManager : FlowManager
{
	/// <summary>
	/// Member order is load-bearing: each value's integer indexes stepSkus, and GetNextStep and
	/// comparisons such as "&lt; FirstJumpEvent" rely on this sequence.
	/// </summary>
	private enum EStep
	{
		None,
		Presentation,
		WaitingForPickingMission,
		TeachingMap,
		FirstJumpEvent,
		SecondJumpEvent,
		ThirdJumpEvent,
		PresentingMissionReward,
		TeachingEditShip,
		TeachingArena,
		Done
	}

	private Task task;
	private bool isADemoJumpEvent = false;
	private string MISSION_SKU = "mm_demo";
	private string SPEECH_PRESENTATION_SKU = "speech_demo_presentation";
	private string SPEECH_SECOND_JUMP_CONTEXT = "mm_demo_second_jump";
	private string SECOND_JUMP_OUTCOME = "pc:25";
	private EStep currentStep = EStep.Presentation;

	/// <summary>
	/// These strings are what the server flag stores, and index i must match EStep value i;
	/// renaming one makes saved flags resolve to None.
	/// </summary>
	private static List<string> stepSkus = new List<string> { "None", "Presentation", "WaitingForPickingSideMission"
		, "TeachingMap", "FirstJumpEvent", "SecondJumpEvent", "ThirdJumpEvent", "PresentingSideMissionReward"
		, "TeachingEditShip", "TeachingArena", "Done" };

	/// <summary>
	/// A string not in the list maps to None; for example, "TeachingMap" is found at index 3 and
	/// becomes EStep.TeachingMap.
	/// </summary>
	private static EStep SkuToEStep(string _value)
	{
		int found = stepSkus.IndexOf(_value);
		return found == -1 ? EStep.None : (EStep)found;
	}

	private static string EStepToSku(EStep _value)
	{
		int intValue = (int)_value;
		// Values outside the list fall back to the "None" string.
		return (intValue < 0 || intValue >= stepSkus.Count) ? EStepToSku(EStep.None) : stepSkus[intValue];
	}

	/// <summary>
	/// Side effects run even when _storeInServer is false, so resuming at WaitingForPickingMission
	/// or TeachingMap through LandUser restarts the mission or the map tutorial.
	/// </summary>
	private void SetStep(EStep _step, bool _storeInServer = true)
	{
		currentStep = _step;

		if(_storeInServer)
		{
			InstanceManager.MyUserData.FlagsData.SetFlag("demo", "step", EStepToSku(_step), true);
		}

		switch(_step)
		{
			case EStep.WaitingForPickingMission:
				MissionData missionData = InstanceManager.MyUserData.missionData;
				Mission mMission = missionData.GetMainMission();
				// The demo mission is forced only when a main mission exists and differs; with no
				// main mission, nothing is started.
				if(mMission != null && mMission.Sku != MISSION_SKU)
				{
					StartAtMission(MISSION_SKU, false);
				}
				break;

			case EStep.TeachingMap:
				Task taskTeachMap = InstanceManager.TaskManager.GetPlayTutorialTask(ETutorialType.TeachMap);
				SetTask(taskTeachMap);
				break;
		}
	}

	/// <summary>
	/// Done (10) maps to itself because 10 is not below Count - 1; TeachingMap (3) becomes
	/// FirstJumpEvent (4).
	/// </summary>
	private EStep GetNextStep(EStep _step)
	{
		EStep nextStep = _step;

		int intStep = (int)_step;
		if(intStep < stepSkus.Count - 1)
		{
			intStep++;
			nextStep = (EStep)intStep;
		}

		return nextStep;
	}

	public override void LandUser()
	{
		// Land in the correct location depending on the tutorial
		UserData userData = InstanceManager.MyUserData;
		string demoStepString = userData.FlagsData.GetFlagAsString("demo", "step");
		// An empty flag means a fresh start at Presentation; an unrecognised string resolves to
		// None. The value is not stored again because it came from the flag.
		EStep stepToReach = string.IsNullOrEmpty(demoStepString) ? EStep.Presentation : SkuToEStep(demoStepString);
		SetStep(stepToReach, false);

		// None through TeachingMap start in the tavern; every step from the first jump onward uses
		// the base landing.
		if((int)stepToReach < (int)EStep.FirstJumpEvent)
		{
			// Start from the Tavern at the ship's current node

			string shipNodeSku = InstanceManager.WorldMapManager.GetShipCurrentNodeSku();
			GoToTavern(shipNodeSku);
		}
		else
		{
			base.LandUser();
		}
	}

	public override bool IsTavernCityButtonUnlocked()
	{
		return currentStep == EStep.Done;
	}

	public override bool IsRetreatButtonEnabled()
	{
		// BattleEnergyAndShoot is not overridden below, so this depends on the base played state.
		return HasTutorialTypeBeenPlayed(ETutorialType.BattleEnergyAndShoot);
	}

	protected override void ExtendedOnCustomEvent(EventManager.EventName _type, CustomEvent _ev)
	{
		switch(_type)
		{
			case EventManager.EventName.DemoStepDone:
				bool storeInServer = true;

				// The step advances from whatever currentStep is when the event arrives; for
				// example, a completed mission at PresentingMissionReward leads to
				// TeachingEditShip.
				EStep nextStep = GetNextStep(currentStep);
				switch(currentStep)
				{
					case EStep.Presentation:
						// Leaving Presentation is not saved, so the flag keeps its earlier value
						// and a relaunch with an empty flag replays the presentation.
						storeInServer = false;
						break;
				}

				SetStep(nextStep, storeInServer);
				break;
		}
	}

	public override bool IsShopUnlocked()
	{
		return currentStep == EStep.Done;
	}

	protected override bool IsEFlowTaskPending(EFlowTask _task, EScene _scene)
	{
		// Only the cases below change the base answer; every other flow task keeps it.
		bool task_pending = base.IsEFlowTaskPending(_task, _scene);

		switch(_task)
		{
			case EFlowTask.CustomTask:
				switch(currentStep)
				{
					case EStep.Presentation:
						task_pending = true;
						break;
				}
				break;

			case EFlowTask.PresentMission:
				// Mission presentation is always suppressed in the demo.
				task_pending = false;
				break;

			case EFlowTask.TeachEditShip:
				// Outside hangar scenes, the base answer is kept.
				if(HasHangar(_scene))
				{
					task_pending = currentStep == EStep.TeachingEditShip;
				}
				break;

			case EFlowTask.TeachArena:
				if(_scene == EScene.City)
				{
					task_pending = currentStep == EStep.TeachingArena;
				}
				break;
		}

		return task_pending;
	}

	protected override Task EFlowTaskToTask(EFlowTask _flowTask, EScene _scene)
	{
		Task task = base.EFlowTaskToTask(_flowTask, _scene);
		TaskManager taskManager = InstanceManager.TaskManager;

		switch(_flowTask)
		{
			case EFlowTask.CustomTask:
				switch(currentStep)
				{
					case EStep.Presentation:
						// The listener is registered before the batch that dispatches DemoStepDone
						// after the presentation speech.
						EventManager.Instance.AddEventListener(EventManager.EventName.DemoStepDone, this, true);
						TasksBatch tpBatch = taskManager.GetTasksBatch();
						SpeechTask speechTask = taskManager.GetSpeechTaskOptionsSetFromContent(SPEECH_PRESENTATION_SKU, RulesManager.ESpeechPage.P1);
						tpBatch.EnqueueTask(speechTask);
						Task eventTask = taskManager.GetDispatchEventTask(EventManager.EventName.DemoStepDone);
						tpBatch.EnqueueTask(eventTask);
						task = tpBatch;
						break;
				}
				break;

			case EFlowTask.CompleteMission:
				// The base completion task is wrapped, so DemoStepDone fires only after it
				// finishes.
				EventManager.Instance.AddEventListener(EventManager.EventName.DemoStepDone, this, true);
				TasksBatch batch = taskManager.GetTasksBatch();
				batch.EnqueueTask(task);
				Task eventTask2 = taskManager.GetDispatchEventTask(EventManager.EventName.DemoStepDone);
				batch.EnqueueTask(eventTask2);
				task = batch;
				break;
		}

		return task;
	}

	private void SetTask(Task _value)
	{
		// The old task is handed back to TaskManager before it is replaced, so only one map task
		// is held at a time.
		if(task != null)
		{
			InstanceManager.TaskManager.ReturnTask(task);
		}

		task = _value;
		if(task != null)
		{
			// When the task finishes, OnTaskDone calls SetTask(null), which returns it.
			task.Perform(OnTaskDone);
		}
	}

	private void OnTaskDone()
	{
		SetTask(null);
	}

	public override List<Mission> GetCandidateMissionsInTavern()
	{
		Mission myMission = InstanceManager.MyUserData.missionData.GetMainMission();
		return new List<Mission> { myMission };
	}

	public override void NotifyMissionPickedInTavern(long _missionId)
	{
		// Any picked mission moves the demo to TeachingMap, and SetStep then starts the map
		// tutorial.
		SetStep(EStep.TeachingMap);
	}

	protected override TutorialStep CreateTutorialStep(ETutorialType _type)
	{
		string sku = ETutorialTypeToSku(_type);
		TutorialStep step = null;

		switch(_type)
		{
		case ETutorialType.TeachMap:
			step = new TutorialStep();
			// TeachMap, TeachArena and EditShip unlock through the demo mission, and the battle
			// tutorial unlocks on that mission's first jump.
			step.SetupUnlockByMission(_type, sku, ETutorialCategory.UI, MISSION_SKU
			                  , TutorialStep.EUnlockWhen.MissionAcceptedOrRunning
			                  , true, TutorialStep.EBattleMode.PvE);
			break;
		
		case ETutorialType.BattleEnergyAndShoot:
			step = new TutorialStep();
			step.SetupUnlockByMissionStep(_type, sku, ETutorialCategory.Battle, MISSION_SKU, Mission.EStep.FirstJump, false, TutorialStep.EBattleMode.PvE);
			break;
			
		case ETutorialType.TeachArena:
			step = new TutorialStep();
			step.SetupUnlockByMission(_type, sku, ETutorialCategory.UI, MISSION_SKU
			                          , TutorialStep.EUnlockWhen.MissionCompleted
			                          , true, TutorialStep.EBattleMode.PvE);
			break;

		case ETutorialType.EditShip:
			step = new TutorialStep();
			step.SetupUnlockByMission(_type, sku, ETutorialCategory.Ship, MISSION_SKU
			                          , TutorialStep.EUnlockWhen.MissionCompleted
			                          , true, TutorialStep.EBattleMode.PvE);
			break;

		default:
			step = base.CreateTutorialStep(_type);
			break;
		}
		
		return step;
	}

	public override bool HasTutorialTypeBeenPlayed(ETutorialType _tutorialType)
	{
		bool played = base.HasTutorialTypeBeenPlayed(_tutorialType);
		
		switch(_tutorialType)
		{
			case ETutorialType.ExtraPlunder:
				// ExtraPlunder counts as played from PresentingMissionReward onward.
				played = (int)currentStep >= (int)EStep.PresentingMissionReward;
				break;

			case ETutorialType.TeachTavern:
				played = false;		// In demo there are no missions in tavern
				break;

			case ETutorialType.TeachMap:
				// True only at FirstJumpEvent through ThirdJumpEvent (4 to 6): it is false at
				// TeachingMap (3) and false again from PresentingMissionReward (7).
				played = (int)currentStep > (int)EStep.TeachingMap
					&& (int)currentStep < (int)EStep.PresentingMissionReward;
				break;
		}
		
		return played;
	}
	
	protected override void ExtendedFinishCurrentTutorial()
	{
		switch(CurrentTutorialType)
		{
			case ETutorialType.TeachMap:
			case ETutorialType.EditShip:
			case ETutorialType.TeachArena:
				// The step moves on by one whichever of these tutorials ended; finishing at
				// TeachingArena reaches Done, which unlocks the shop and the tavern city button.
				SetStep(GetNextStep(currentStep));
				break;
		}
	}

	public override bool NeedsBattleTutorialTypeToEnterInSettlement(ETutorialType _battleTutorialType)
	{
		return false;
	}

	public override void CalculateJumpEvent(WorldMapEvent _wmEvent, string _nodeFromSku, string _nodeToSku)
	{
		MissionData missionData = InstanceManager.MyUserData.missionData;
		Mission mission = missionData.GetMainMission();
		
		WorldMapEventType wmEventType = null;
		switch(currentStep)
		{
			// The first and third jumps use the mission's event for this edge, and the second uses
			// a fixed Mid-power explore event. At other steps, no event is set up here.
			case EStep.FirstJumpEvent:
			case EStep.ThirdJumpEvent:
				wmEventType = mission.GetWorldMapEventTypeForEdge(_nodeFromSku, _nodeToSku);
				break;
			
			case EStep.SecondJumpEvent:
				wmEventType = WorldMapEventType.GetExploreEventType(RulesManager.EPower.Mid, 100, SECOND_JUMP_OUTCOME, SPEECH_SECOND_JUMP_CONTEXT);
				break;
		}
		
		isADemoJumpEvent = wmEventType != null;
		if(isADemoJumpEvent)
		{
			_wmEvent.Setup(_nodeFromSku, _nodeToSku, wmEventType, missionData, null);
		}
	}
	
	public override void NotifyEndJump(bool _accepted, bool _success, bool _completed, bool _hasRetreated)
	{
		if(isADemoJumpEvent)
		{
			// The flag is cleared before any check, so a jump that is not completed leaves the
			// step unchanged and the next jump needs a fresh CalculateJumpEvent.
			isADemoJumpEvent = false;
			switch(currentStep)
			{
				case EStep.FirstJumpEvent:
					if(_completed)
					{
						SetStep(EStep.SecondJumpEvent);
					}
					break;
				
				case EStep.SecondJumpEvent:
					if(_completed)
					{
						SetStep(EStep.ThirdJumpEvent);
					}
					break;
				
				case EStep.ThirdJumpEvent:
					if(_completed)
					{
						SetStep(EStep.PresentingMissionReward);
					}
					break;
			}
		}
	}
}
