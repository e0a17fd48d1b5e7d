/*
 * Tracks a player's progress through a fixed, ordered list of tutorial steps and reports each step
 * reached as a metric. The constructor builds the list, records where each tagged chapter starts,
 * and restores the saved position from PlayerPrefs. Init then reconciles that position with the
 * server flag and lets Notify run. Game code calls Notify, or one of its wrappers, with a step
 * kind. Only a kind equal to the one at the current position advances it; that step is then sent
 * with extra ship data, and the new position is saved locally and to the server.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using static Metrics.Parameters;

/*
	01
	01.01_tutorial_started
 	01.02_click_speech_battle1
 	01.03_waited_for_energy
 	01.04_select_room
 	01.05_select_target_1 
 	01.06_kill_target_1
 	01.07_select_target_2
 	01.08_win_battle1
 	01.09_click_plunder
 	02 
 	02.01_loading 
 	02.02_hangar 
 	02.03_click_speech_edit 
 	02.04_click_edit 
 	02.05_drag_room 
 	02.06_install_room 
 	02.07_city 
 	02.08_click_speech_map
 	02.09_map
 	02.10_click_node
 	02.11_click_go
 	03
	03.01_loading
	03.02_nav_mode
	03.03_click_speech_battle2
 	03.04_win_battle2
 	03.05_click_plunder 
 	04
 	04.01_loading
 	04.02_hangar
 	04.03_mm1_reward
 	04.04_city
 	04.05_mm2_accept
 	04.06_map 
 	05
 	05.01_click_speech_event1
 	05.02_click_speech_battle3
 	05.03_select_room
 	05.04_select_target
 	05.05_special_appears
 	05.06_win_battle3 
 	05.07_click_plunder 
 	06
 	06.01_loading
 	06.02_hangar
 	06.03_mm2_reward
 	06.04_map
 	06.05_mm3_accept
 	06.06_map 
 	07 
	07.01_click_speech_battle4 
	07.02_shield_tuto
 	07.03_select_room 
 	07.04_win_battle4 
 	07.05_plunder
 	07.06_click_speech_battle5
 	08 
 	08.01_loading
 	08.02_hangar 
 	08.03_mm3_reward 
 	08.04_city 
 	08.05_mm4_accept 
 	08.06_click_speech_upgrade 
 	08.07_hangar 
 	08.08_click_upgrade 
 	08.09_start_upgrade 
 	08.10_complete_upgrade 
 	08.11_city 
 	08.12_map 
 	09 
 	09.01_click_speech_battle6 #PresentJumpEvent
 	09.02_win_battle6 
 	09.03_plunder
 	10
 	10.01_loading 
 	10.02_hangar
 	10.03_mm4_reward
 	10.04_click_speech_shop 
 	10.05_open_shop 
 	10.06_click_info
 	10.07_buy_room 
 	10.08_city 
 	10.09_mm1_accept 
 	10.10_map 
	11 
 	11.01_navigation_s2 
 	11.02_loading
 	11.03_map 
 	12	
 	12.01_navigation
 	12.02_click_speech_battle7 
	12.03_win_battle7
	12.05_click_speech_plunder
 	12.06_extra_plunder 
 	13
	13.01_loading 
 */
public class TutorialFunnel {
	/// <summary>
	/// Step kinds reported by game code. Several entries share a kind, so one kind such as
	/// SelectTarget or WinBattle can advance the funnel more than once as the position moves along
	/// the list.
	/// </summary>
	public enum ESteps {
		None,

		TutorialStarted,

		WaitedForEnergy,

		Loading,
		LoadingDone,
		LoadingDestination,

		ClickSpeechOption,

		ClickSpeechReward,

		SelectRoom,
		SelectTarget,
		KillTarget,
		WinBattle,

		ClickPlunder,

		EnterHangar,

		ClickEdit,
		DragRoom,
		InstallRoom,

		EnterCity,
		EnterMap,
		ClickNodeToDest,
		ClickGoToDest,
		SpecialRoomAppears,

		ShieldTuto,

		ClickUpgrade,	//#TrackingUpgradeStart
		StartUpgrade,	//#TrackingUpgradeStart
		CompleteUpgrade,	//#TrackingUpgradeComplete

		OpenShop,
		ClickInfoBuyRoom,
		BuyRoom,

		Navigation,

		ExtraPlunderAppears,

		AcceptMainMission,
		CompleteMainMission,
		PresentJumpEvent
	}
	/// <summary>
	/// Chapter tags. Only the entry that opens a chapter carries one, and no entry is tagged Ch01,
	/// so Ch01 never gets an entry in chapterToStepIndex.
	/// </summary>
	public enum EChapter {
		None,
		Ch01,
		Ch02,
		Ch03,
		Ch04,
		Ch05,
		Ch06,
		Ch07,
		Ch08,
		Ch09,
		Ch10,
		Ch11,
		Ch12,
		Ch13
	}

	/// <summary>
	/// One funnel entry: key is the name sent with the metric, step is the kind Notify compares
	/// against, and chapter is set only on entries that open a chapter.
	/// </summary>
	public class Step {
		public string key;
		public ESteps step;
		public EChapter chapter;
		public Step(string key, ESteps step, EChapter chapter = EChapter.None) {
			this.key = key;
			this.step	= step;
			this.chapter = chapter;
		}
	}
		
	/// <summary>
	/// Index into list of the next expected step. It reaches list.Count once every step has been
	/// matched. The setter writes the field without saving it.
	/// </summary>
	private int waittingForStep;
	public int WaittingForStep
	{
		get { return waittingForStep; }
		set { 
			waittingForStep = value; 
		}
	}

	/// <summary>
	/// Master switch read by Init and Notify; when false, neither does anything.
	/// </summary>
	private bool enabled = true;
	/// <summary>
	/// While set, Init and Notify write their progress to the Unity console.
	/// </summary>
	private bool debug = true;
	/// <summary>
	/// Lets the delayed-chapter metric go out once. Notify clears it after sending and saves it as
	/// a server flag, and loadCurrentStepProgress restores it from that flag.
	/// </summary>
	private bool delayedMetricEnabled = true;
	/// <summary>
	/// Set by Mark_ShipJustRepaired and cleared on every step advance, so Ship_Repaired reports
	/// whether a repair happened since the last matched step.
	/// </summary>
	private bool shipJustRepaired;

	/// <summary>
	/// Notify ignores every call until Init has set this.
	/// </summary>
	private bool init;

	private List<Step> list;
	/// <summary>
	/// Maps each chapter tag to the index of the first entry carrying it. For example, Ch02 maps to
	/// 9 because chapter 1 has nine entries.
	/// </summary>
	private Dictionary<EChapter, int> chapterToStepIndex;

	/// <summary>
	/// Entries are added in funnel order, and that order matters: progress is stored as a plain
	/// index, so inserting or removing an entry shifts the meaning of indices already saved.
	/// </summary>
	public TutorialFunnel() {
		//Preparar las listas
		list = new List<Step> ();

		//Damos de alta los pasos del TUTORIAL-FUNNEL
		//Fase 1
		list.Add ( new Step ( "01.01_tutorial_started", 			ESteps.TutorialStarted 			) );
		// The speech-battle entries expect PresentJumpEvent rather than ClickSpeechOption, so only
		// that notification advances past them.
		list.Add ( new Step ( "01.02_click_speech_battle1", 		ESteps.PresentJumpEvent 		) );
		list.Add ( new Step ( "01.03_waited_for_energy",			ESteps.WaitedForEnergy 			) );
		list.Add ( new Step ( "01.04_select_room", 					ESteps.SelectRoom 				) );
		list.Add ( new Step ( "01.05_select_target_1", 				ESteps.SelectTarget 			) );
		list.Add ( new Step ( "01.06_kill_target_1",				ESteps.KillTarget 				) );
		list.Add ( new Step ( "01.07_select_target_2",				ESteps.SelectTarget				) );
		list.Add ( new Step ( "01.08_win_battle1",					ESteps.WinBattle				) );
		list.Add ( new Step ( "01.09_click_plunder",				ESteps.ClickPlunder				) );

		//Fase 2
		list.Add ( new Step ( "02.01_loading",						ESteps.Loading, 				EChapter.Ch02					) );
		list.Add ( new Step ( "02.02_hangar",						ESteps.EnterHangar 				) );
		list.Add ( new Step ( "02.03_click_speech_edit",			ESteps.ClickSpeechOption 		) );
		list.Add ( new Step ( "02.04_click_edit",					ESteps.ClickEdit 				) );
		list.Add ( new Step ( "02.05_drag_room",					ESteps.DragRoom 				) );
		list.Add ( new Step ( "02.06_install_room",					ESteps.InstallRoom 				) );
		list.Add ( new Step ( "02.07_city",							ESteps.EnterCity				) );
		list.Add ( new Step ( "02.08_click_speech_map",				ESteps.ClickSpeechOption 		) );
		list.Add ( new Step ( "02.09_map",							ESteps.EnterMap 				) );
		list.Add ( new Step ( "02.10_click_node",					ESteps.ClickNodeToDest 			) );
		list.Add ( new Step ( "02.11_click_go",						ESteps.ClickGoToDest 			) );

		//Fase 3
		list.Add ( new Step ( "03.01_loading",						ESteps.Loading,					EChapter.Ch03 					) );
		list.Add ( new Step ( "03.02_nav_mode",						ESteps.Navigation 				) );
		list.Add ( new Step ( "03.03_click_speech_battle2",			ESteps.PresentJumpEvent 		) );
		list.Add ( new Step ( "03.04_win_battle2",					ESteps.WinBattle 				) );
		list.Add ( new Step ( "03.05_click_plunder",				ESteps.ClickPlunder 			) );

		//Fase 4
		list.Add ( new Step ( "04.01_loading",						ESteps.LoadingDestination,		EChapter.Ch04					) );
		list.Add ( new Step ( "04.02_hangar",						ESteps.EnterHangar 				) );
		list.Add ( new Step ( "04.03_mm1_reward",					ESteps.CompleteMainMission 		) );
		list.Add ( new Step ( "04.04_city",							ESteps.EnterCity 				) );
		list.Add ( new Step ( "04.05_mm2_accept",					ESteps.AcceptMainMission 		) );
		list.Add ( new Step ( "04.06_map",							ESteps.EnterMap 				) );

		//Fase 5
		list.Add ( new Step ( "05.01_click_speech_event1",			ESteps.PresentJumpEvent,		EChapter.Ch05					) );
		list.Add ( new Step ( "05.02_click_speech_battle3",			ESteps.PresentJumpEvent 		) );
		list.Add ( new Step ( "05.03_select_room",					ESteps.SelectRoom 				) );
		list.Add ( new Step ( "05.04_select_target",				ESteps.SelectTarget 			) );
		list.Add ( new Step ( "05.05_special_appears",				ESteps.SpecialRoomAppears 		) );
		list.Add ( new Step ( "05.06_win_battle3",					ESteps.WinBattle 				) );
		list.Add ( new Step ( "05.07_click_plunder",				ESteps.ClickPlunder 			) );

		//Fase 6
		list.Add ( new Step ( "06.01_loading",						ESteps.LoadingDestination, 		EChapter.Ch06					) );
		list.Add ( new Step ( "06.02_hangar",						ESteps.EnterHangar 				) );
		list.Add ( new Step ( "06.03_mm2_reward",					ESteps.CompleteMainMission 		) );
		list.Add ( new Step ( "06.04_city",							ESteps.EnterCity 				) );
		list.Add ( new Step ( "06.05_mm3_accept",					ESteps.AcceptMainMission 		) );
		list.Add ( new Step ( "06.06_map",							ESteps.EnterMap 				) );

		//Fase 7
		list.Add ( new Step ( "07.01_click_speech_battle4",			ESteps.PresentJumpEvent,		EChapter.Ch07					) );
		list.Add ( new Step ( "07.02_shield_tuto",					ESteps.ShieldTuto 				) );
		list.Add ( new Step ( "07.03_select_room",					ESteps.SelectRoom 				) );
		list.Add ( new Step ( "07.04_win_battle4",					ESteps.WinBattle 				) );
		list.Add ( new Step ( "07.05_plunder",						ESteps.ClickPlunder 			) );
		list.Add ( new Step ( "07.06_click_speech_battle5",			ESteps.PresentJumpEvent 		) );

		//Fase 8
		list.Add ( new Step ( "08.01_loading",						ESteps.LoadingDestination,		EChapter.Ch08					) );
		list.Add ( new Step ( "08.02_hangar",						ESteps.EnterHangar 				) );
		list.Add ( new Step ( "08.03_mm3_reward",					ESteps.CompleteMainMission 		) );
		list.Add ( new Step ( "08.04_city",							ESteps.EnterCity 				) );
		list.Add ( new Step ( "08.05_mm4_accept",					ESteps.AcceptMainMission 		) );
		list.Add ( new Step ( "08.06_click_speech_upgrade",			ESteps.ClickSpeechOption 		) );
		list.Add ( new Step ( "08.07_hangar",						ESteps.EnterHangar 				) );
		list.Add ( new Step ( "08.08_click_upgrade",				ESteps.ClickUpgrade 			) );
		list.Add ( new Step ( "08.09_start_upgrade",				ESteps.StartUpgrade 			) );
		list.Add ( new Step ( "08.10_complete_upgrade",				ESteps.CompleteUpgrade 			) );
		list.Add ( new Step ( "08.11_city",							ESteps.EnterCity 				) );
		list.Add ( new Step ( "08.12_map",							ESteps.EnterMap 				) );

		//Fase 9
		list.Add ( new Step ( "09.01_click_speech_battle6",			ESteps.PresentJumpEvent, 		EChapter.Ch09					) );
		list.Add ( new Step ( "09.02_win_battle6",					ESteps.WinBattle 				) );
		list.Add ( new Step ( "09.03_plunder",						ESteps.ClickPlunder 			) );
		
		//Fase 10
		list.Add ( new Step ( "10.01_loading",						ESteps.LoadingDestination, 		EChapter.Ch10					) );
		list.Add ( new Step ( "10.02_hangar",						ESteps.EnterHangar 				) );
		list.Add ( new Step ( "10.03_mm4_reward",					ESteps.CompleteMainMission 		) );
		list.Add ( new Step ( "10.04_click_speech_shop",			ESteps.ClickSpeechOption 		) );
		list.Add ( new Step ( "10.05_open_shop",					ESteps.OpenShop 				) );
		list.Add ( new Step ( "10.06_click_info",					ESteps.ClickInfoBuyRoom 		) );
		list.Add ( new Step ( "10.07_buy_room",						ESteps.BuyRoom 					) );
		list.Add ( new Step ( "10.08_city",							ESteps.EnterCity 				) );
		list.Add ( new Step ( "10.09_mm1_accept",					ESteps.AcceptMainMission 		) );
		list.Add ( new Step ( "10.10_map",							ESteps.EnterMap 				) );

		//Fase 11
		list.Add ( new Step ( "11.01_navigation_s2",				ESteps.Navigation, 				EChapter.Ch11					) );
		list.Add ( new Step ( "11.02_loading",						ESteps.Loading					) );
		list.Add ( new Step ( "11.03_map",							ESteps.EnterMap 				) );

		//Fase 12
		list.Add ( new Step ( "12.01_navigation",					ESteps.Navigation 				) );
		// 12.01 carries no tag; the Ch12 tag sits on 12.02, so a Ch12 notification is compared
		// against this later index.
		list.Add ( new Step ( "12.02_click_speech_battle7",			ESteps.PresentJumpEvent, 		EChapter.Ch12					) );
		list.Add ( new Step ( "12.03_win_battle7",					ESteps.WinBattle				) );
		list.Add ( new Step ( "12.05_click_speech_plunder",			ESteps.ClickSpeechOption		) );
		list.Add ( new Step ( "12.06_extra_plunder",				ESteps.ExtraPlunderAppears 		) );

		//Fase 13
		list.Add ( new Step ( "13.01_loading",						ESteps.LoadingDestination, 		EChapter.Ch13					) );

		
		//Create dictionary from chapter type to step index.
		int n=list.Count;
		// If a chapter is tagged twice, the duplicate is logged as an error and only its first
		// index is kept.
		chapterToStepIndex = new Dictionary<EChapter, int>();
		for(int i=0; i<n; ++i) {
			EChapter chapter = list[i].chapter;
			if(chapter==EChapter.None) {
				continue;
			}
			if(chapterToStepIndex.ContainsKey(chapter)) {
				Debug.LogError("Chapter " + chapter + " can't be repeteated in the list of steps.");
			} else {
				chapterToStepIndex.Add(chapter, i);
			}
		}

		//cargamos la info del estado con el que lo dejó el jugador la última vez
		if(!PlayerPrefs.HasKey("TutorialFunnel.StepIndex")) {
			//save default step (to indicate that the funnel process is in progress)
			PlayerPrefs.SetInt("TutorialFunnel.StepIndex", waittingForStep);
		}else{
			//recuperar el progreso guardado.
			waittingForStep = PlayerPrefs.GetInt("TutorialFunnel.StepIndex");
		}
	}

	//Comprobar que el funnel se ha completado entero, lo que significa que los procesos del básico deberían estar terminados también
	public bool HasBeenCompleted() {
		// Complete once the index has moved past the last entry. A stored index at or beyond the
		// end, loaded by the constructor or Init, also counts as complete.
		return ( waittingForStep >= list.Count );
	}
	
	//Ponerse en marcha
	public void Init() {
		if (!enabled)
			return;

		// Must run before Notify does anything. It reconciles the locally stored index with the
		// server flag, reading InstanceManager.MyUserData.FlagsData, so that data must be
		// reachable here.
		loadCurrentStepProgress();
		
		init = true;

		if (debug)
			Debug.Log ("[TutorialFunnel] *** Init done. " + (list.Count>waittingForStep? "Waitting for step... " + list[waittingForStep].step + " : " + list[waittingForStep].key : "All steps DONE!"));
		// Matches only while the position is still 0, since TutorialStarted is the kind of the
		// first entry alone. In later sessions it only logs a mismatch.
		Notify(ESteps.TutorialStarted);
	}

	//recuperar el paso que estamos esperando en este momento.
	public string GetWaittingForStep() {
		// Returns the key of the expected step, or an empty string when the index is negative or
		// past the end.
		if (waittingForStep>-1 && waittingForStep < list.Count) {
			return list[waittingForStep].key;
		} else {
			return string.Empty;
		}
	}

	//Recibir el mensaje de que el paso se ha cumplido
	public void Notify(ESteps step, Dictionary<Param,string> map=null, EChapter chapter=EChapter.None) {
		// Calls made before Init, or while the funnel is disabled, are dropped without advancing
		// or logging.
		if (!enabled || !init)
			return;

		// Once every step is matched, further notifications only produce a debug log.
		if(list.Count>waittingForStep) {
			//Revisar si es el step que estábamos esperando
			bool match = list[waittingForStep].step == step;
			string sectionJumpedText = string.Empty;
			// This check is independent of match. It fires when the caller reports a chapter whose
			// first entry lies beyond the current position, for example position 5 with Ch03,
			// whose first entry is index 20.
			if(chapter!=EChapter.None 
				&& chapterToStepIndex!=null && chapterToStepIndex.ContainsKey(chapter)) {
				int chapterStepIndex = chapterToStepIndex[chapter];
				if(waittingForStep<chapterStepIndex) {
					sectionJumpedText = " STEP DELAYED. Funnel step = "+waittingForStep
						+" flow step = "+chapterStepIndex
						+" chapter = "+chapter;
					// Sent at most once per user, because the flag is cleared and saved to the
					// server straight after sending.
					if(delayedMetricEnabled) {
						sectionJumpedText+= " METRIC DELAYED sent";
						InstanceManager.MetricsManager.DebugTutorialFunnelDelayed(list[waittingForStep], chapter.ToString());
						delayedMetricEnabled = false;
						InstanceManager.MyUserData.FlagsData.SetFlagAsBool("default", "tutorialFunnelDelayedMetricEnabled", delayedMetricEnabled, saveToServer:true);
					}
				}
			}
			//Avisamos en la consola
			if (debug) {
				// Chooses which entry the log names: the current one on a mismatch, otherwise the
				// next one.
				Step se = list[waittingForStep];
				string textStepAhead = "All steps done, tutorial funnel finished!";
				// On a match, the log shows the entry after the current one. If the current entry
				// is the last, it shows the finished text instead.
				if (match) { //show the following step
					se = null;
					if (waittingForStep+1<list.Count) {
						se = list[waittingForStep+1];
					}
				}
				if (se != null) {
					textStepAhead = "waitting for: " + se.step.ToString() + " [" + se.key + "]";	
				}
				string textmatch = (match) ? "MATCH!!!  now " : "NOT MATCH, still ";
				Debug.Log ("[TutorialFunnel] NotifiedStep: " + step.ToString() + " => "+textmatch+textStepAhead+" "+sectionJumpedText);
			}
			//Si es el que estávamos esperando, avanzar al siguiente paso
			if (match) {
				//Send metrics
				Dictionary<Param,string> mapToSend;
				// A map passed in by the caller is reused and receives the extra keys.
				// Dictionary.Add throws on a duplicate key, so the caller's map must not already
				// hold a key this switch adds for that step.
				if(map != null) { //Add data to last step
					mapToSend = map;
				} else {
					mapToSend = new Dictionary<Param,string>();
				}
				// Adds ship data according to the step kind. Kinds with no case, or an empty case,
				// are sent with only the caller's data.
				switch(step) {
					case ESteps.WinBattle:
						mapToSend.Add(Param.Hp_Percentage, Calculate_HPPercent());
					break;
					case ESteps.ClickGoToDest:
						mapToSend.Add(Param.Hp_Percentage, Calculate_HPPercent());
						mapToSend.Add(Param.Ship_Config, Calculate_ShipConfig());
					break;
					case ESteps.ClickEdit:
						mapToSend.Add(Param.Ship_Repaired, Calculate_ShipRepaired());
					break;
					case ESteps.EnterCity:
						mapToSend.Add(Param.Ship_Repaired, Calculate_ShipRepaired());
						mapToSend.Add(Param.Ship_Config, Calculate_ShipConfig());
					break;
					case ESteps.EnterMap:
						mapToSend.Add(Param.Ship_Repaired, Calculate_ShipRepaired());
						mapToSend.Add(Param.Ship_Config, Calculate_ShipConfig());
					break;
					case ESteps.ClickUpgrade:
						mapToSend.Add(Param.Ship_Config, Calculate_ShipConfig());
					break;
					case ESteps.OpenShop:
						mapToSend.Add(Param.Ship_Repaired, Calculate_ShipRepaired());
						mapToSend.Add(Param.Ship_Config, Calculate_ShipConfig());
					break;
					case ESteps.ClickPlunder:
					break;
					case ESteps.EnterHangar:
					break;
					
				}
				// Reports the entry being left, before the index moves on.
				InstanceManager.MetricsManager.TutorialStepCompleted(list[waittingForStep], mapToSend);
				//switch al siguiente paso
				++waittingForStep;
				// Clearing the marker here ties Ship_Repaired to the interval between matched
				// steps. The new index is then saved locally and to the server, so a restart
				// resumes from it.
				shipJustRepaired = false;
				saveCurrentStepProgress();
			}
		} else if (debug) {
			//Avisamos en la consola
			Debug.Log ("[TutorialFunnel] ALL events Completed, but a new step notified: " + step.ToString());
		}
	}

	/// <summary>
	/// Wraps a WinBattle notification with the special-use count as text. Hp_Percentage is added on
	/// top when it matches.
	/// </summary>
	public void Notify_WinBattle(int Special_Used) {
		Dictionary<Param,string> mapToAdd = new Dictionary<Param, string>();
		mapToAdd.Add(Param.Special_Used, ""+Special_Used);
		Notify(ESteps.WinBattle, mapToAdd);
	}

	/// <summary>
	/// Wraps a CompleteUpgrade notification with whether the upgrade was sped up, sent as True or
	/// False text.
	/// </summary>
	public void Notify_CompleteUpgrade(bool Speed_up) {
		Dictionary<Param,string> mapToAdd = new Dictionary<Param, string>();
		mapToAdd.Add(Param.Speed_up, ""+Speed_up);
		Notify(ESteps.CompleteUpgrade, mapToAdd);
	}
	
	/// <summary>
	/// Called when the ship has been repaired because was destroyed. Not called when the ship is entering to city, or have a lot of HP.
	/// </summary>
	public void Mark_ShipJustRepaired() {
		this.shipJustRepaired = true;
	}
	
	//----------------------------------------------
	private string Calculate_HPPercent() {
		// Gives HP as a fraction, not a percent: 50 out of a maximum of 200 produces "0.25".
		return ""+((float)InstanceManager.MyUserData.currentShip.currentHP/(float)InstanceManager.MyUserData.currentShip.GetMaxHP());
	}

	/// <summary>
	/// Gives the repair marker as True or False text.
	/// </summary>
	private string Calculate_ShipRepaired() {
		return ""+(shipJustRepaired);
	}

	//
	// Generate a String that includes ordered rooms for current ship
	// including not allocated ones as Empty
	// i.e machinegun,shield,empty,empty,empty,empty,empty,empty
	//
	string[] roomsOrder = new string[]{"machinegun"
		, "laser"
		, "shield"
		, "rockets"
		, "flare"
		, "blaster"
		, "repair"};
		     
	/// <summary>
	/// Lists room names in the fixed roomsOrder sequence rather than ship order, reading rooms from
	/// index 1 onward, then pads with empty up to maxAttackRooms plus maxDefenseRooms. For example,
	/// rooms[1] as shield and rooms[2] as machinegun, with 4 plus 4 slots, give machinegun,shield
	/// followed by six empty entries. A room whose Name is not in roomsOrder is left out and its
	/// slot is filled with empty. If matched rooms already reach the slot total, no padding is
	/// added.
	/// </summary>
	private string Calculate_ShipConfig() {
		int theoreticalRoomsAllocated = 0;
		string roomsConfiguration = string.Empty;
		
		// Select rooms to submit
		for (int i = 0; i < roomsOrder.Length; ++i) {
			// Every matching room appends its name, so two rooms of the same type produce two
			// entries.
			for (int j = 1; j < InstanceManager.MyUserData.currentShip.rooms.Count; ++j) {
				RoomData myRoom = InstanceManager.MyUserData.currentShip.rooms[j];
				if (roomsOrder[i].Equals(myRoom.definition.Get("Name"))) {
					if (roomsConfiguration.Length > 0)
						roomsConfiguration += ",";
					roomsConfiguration += roomsOrder[i];
					theoreticalRoomsAllocated++;
				}
			}
		}
		
		// Allocate empty
		for (/*continue*/; theoreticalRoomsAllocated < InstanceManager.MyUserData.currentShip.maxAttackRooms + InstanceManager.MyUserData.currentShip.maxDefenseRooms; ++theoreticalRoomsAllocated) {
			// The comma check stops the string from starting with a comma when no room matched.
			if (roomsConfiguration.Length > 0)
				roomsConfiguration += ",";
			roomsConfiguration += "empty";
		}
		
		return roomsConfiguration;
	}

	/// <summary>
	/// Writes the index to both PlayerPrefs and the server flag; loadCurrentStepProgress later
	/// keeps the larger of the two.
	/// </summary>
	public void saveCurrentStepProgress() {
		PlayerPrefs.SetInt("TutorialFunnel.StepIndex", waittingForStep);
		InstanceManager.MyUserData.FlagsData.SetFlag("default", "tutorialFunnelCurrentStep", ""+waittingForStep, saveToServer:true);
	}

	private void loadCurrentStepProgress () {
		FlagsData flagsData = InstanceManager.MyUserData.FlagsData;

		int waittingForStepServer = flagsData.GetFlagAsInt("default", "tutorialFunnelCurrentStep");
		// On a mismatch, the larger index wins, so progress never moves backwards, and both stores
		// are rewritten with it.
		if(waittingForStep!=waittingForStepServer) { // If there is some mismatch, log an error
			// The error metric is skipped when either side is 0, so a side that is still at the
			// start is not reported.
			if(waittingForStep>0 && waittingForStepServer>0) {// if not is the first time a user open the tutorial funnel.
				Dictionary<string, string> errorDictionary = new Dictionary<string, string> ();
				errorDictionary ["waittingForStepClient"] = ""+waittingForStep; // For now not important, it depends by flow
				errorDictionary ["waittingForStepServer"] = ""+waittingForStepServer; // For now very important, is only way to pass tutorial funnel
				InstanceManager.MetricsManager.DebugNotifyError("tutorialFunnelStepMismatch", errorDictionary);
			}
			// Unpretty, but only server will track very well the steps of tutorial funnel, for now.
			waittingForStep = Mathf.Max(waittingForStep, waittingForStepServer);
			saveCurrentStepProgress();
		}

		// Defaults to enabled and is overridden only when the server flag exists, which keeps the
		// delayed metric one-time across sessions.
		delayedMetricEnabled = true;//default value
		string flagKey = "tutorialFunnelDelayedMetricEnabled";
		if(flagsData.ContainsFlag("default", flagKey)) {
			delayedMetricEnabled = flagsData.GetFlagAsBool("default", flagKey);

		}
	}
	
}
