/*
 * Routes CustomEvent payloads to listeners by EventName through a single lazily created
 * EventManager that survives scene loads. Listeners register per name in listenersMap. A one-shot
 * registration is also recorded in oneShotListenersMap, and all one-shot listeners for a name are
 * unregistered right after that name's next dispatch. After OnApplicationQuit sets the shutdown
 * flag, Instance stops creating a new manager, so callers can get null and should check IsValid
 * first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EventManager : MonoBehaviour
{
	#region EVENT MANAGEMENT

	/// <summary>
	/// Set once in OnApplicationQuit and never cleared, so from then on no instance is recreated.
	/// </summary>
	private static bool isShuttingDown = false;

	/// <summary>
	/// Compares enum values directly and hashes them by their integer value.
	/// </summary>
	private class EventNameEqualityComparer : IEqualityComparer<EventName>
	{
		public bool Equals(EventName b1, EventName b2)
		{
			return (b1 == b2);
		}

		public int GetHashCode(EventName bx)
		{
			return (int)bx;
		}
	}

	private Dictionary<EventName, List<EventListener>> listenersMap = new Dictionary<EventName, List<EventListener>>(new EventNameEqualityComparer());
	/// <summary>
	/// Holds the listeners registered with oneShot, which are also in listenersMap; entries here
	/// only say which ones to unregister after the next dispatch.
	/// </summary>
	private Dictionary<EventName, List<EventListener>> oneShotListenersMap = new Dictionary<EventName, List<EventListener>>(new EventNameEqualityComparer());

	public enum EventName
	{
		// Debug commands
		None = 0,
		DebugCommand,
		
		// Context Events
		GameObjectDestroyed,
		NetError,
		PvPBattleDisabled,
		PvPCannotConnect,
		RealTimeNetFailure,
		ObjectRequested,
		
		// Battle scene
		StartFight,
		EndFight,
		HazardEvent,
		TravelerMovesBack,
		ReadyForAFight,
		HangarMode,
		SlotSelected,
		RoomButtonSelected,
		BattleSavedCommand,
		ShipBehaviourStart,
		SlotStart,
		ShipStart,
		ShipRepaired,
		PauseFight,
		ResumeFight,
		PauseAI,
		ResumeAI,
		RetreatFight,
		FirstNavigate,
		
		// Exploration
		PrepareEncounter,
		PrepareWreck,
		DismissWreck,
		PlunderFinished,
		
		// Room events
		RoomPreActivated,
		RoomActivated,
		RoomDestroyed,
		ShieldEvent,
		FlaresEvent,
		ShowTarget,
		MissileCommand,
		DroneCommand,
		RepairSpecial,
		RepairRoom,
		ShipDamageImpact,
		DroneTeslaImpact,
		DroneDamageImpact,
		ShipCrash,
		ShipsCollision,
		SpecialReplaced,
		CountdownFinished,
		FocusCamera,
		
		// Hangar
		ShipSlotSelected,
		ShipSlotLoaded,
		ShipEditing,
		RoomsInventoryCategory,
		DoneEditingShip,
		HangarShowUpgrade,
		HangarCustomize,
		HangarRefreshRoomsInventory,
		HangarRefreshShips,
		HangarShipBought,
		HangarUpgradeShip,
		HangarBackFromUpgrade,
		HangarStart,
		HangarEnd,
		HangarSellShip,
		HangarShipTouched,
		HangarBackFromEdit,
		HangarBackFromTuning,
		HangarShipMoveEnd,
		HangarLeadUserToCity,
		
		// World Map
		WorldMapClickOnNode,
		WorldMapDoubleClickOnNode,
		WorldMapShipEndMove,
		WorldMapPerformJumpEvent,
		WorldMapGoToBattle,
		WorldMapClickOnEnterCity,
		WorldMapGoToNode,
		
		//Speech manager
		SpeechMissionStarted,
		SpeechAdvanceStep,
		SpeechExitSequence,
		SpeechExitSequenceDone,
		SpeechClickOnOption,
		
		//PopUps
		PopupOpen,
		PopupClosed,
		PopupPlunderClosed,
			
		//UI
		UIShowBlurFrom3DCurtain,
		UIHideBlurFrom3DCurtain,
		UIShowBlurFadeCurtain,
		UIHideBlurFadeCurtain,
		UIFadeEvent,
		UIButtonSceneEvent,
		UIHideTop,
		UIShowTop,
		UIUpdateTop,
		UIEnableTop,
		UIDisableTop,
		UIHideShopButton,
		UIShowShopButton,
		UIHideProfileButton,
		UIShowProfileButton,
		UINoButton,
		UIEnableAllInput,
		UIDisableAllInput,
		UIMinimumModeOn,
		UIMinimumModeOff,
		UIRegisterCamera,
		UIUnregisterCamera,

		//CityUI
		CityUIGoToHangar,
		CityUIGoToArena,
	
		//Tutorial
		TutorialSkip,
		TutorialEvent,

		//Social/missions
		MissionInLogClicked,
		MissionCancel,
		MissionCompleted,
		ChapterProgress,
		
		//Currencies and danger level
		UpdateCurrencies,
		UpdateDangerLevel,
		OnMergeSuccesful,
		OnUniverseLoaded,
		
		//Social
		UserNameChanged,
		DailyMissionsReseted,
		SocialStatusUpdated,
		
		//Achievements
		CheckShipAchievements,
		
		CheckMinimumQuality,
		
		//Fleet explore
		FleetExplorationStart, 
		FleetExplorationCancelled,
		FleetExplorationCompleted,
		
		//Demo Events
		DemoStepDone,
	}
	
	/// <summary>
	/// Shared payload for DispatchEvent(EventName); every such call changes its type and sends the
	/// same object, so listeners should not hold on to it.
	/// </summary>
	private CustomEvent genericEvent = new CustomEvent();

	private static EventManager instance = null;
	public static EventManager Instance
	{
		get
		{
			// Creates the manager only while playing and before shutdown; otherwise this returns
			// the current instance, which may be null.
			if (instance == null && isShuttingDown == false && Application.isPlaying)
			{
				GameObject singletonGameObject = new GameObject("Singleton - EventManager");
				// Keeps the manager and its listener maps alive across scene loads.
				DontDestroyOnLoad(singletonGameObject);
				instance = singletonGameObject.AddComponent<EventManager>();
			}

			return instance;
		}
	}
	
	public static bool IsShuttingDown()
	{
		return isShuttingDown;
	}

	/// <summary>
	/// Checks for a live instance without creating one, unlike Instance.
	/// </summary>
	public static bool IsValid()
	{
		return (isShuttingDown == false) && (instance != null);
	}

	void Awake()
	{
	}
	
	void OnApplicationQuit()
	{
		// Destroys the singleton and sets the shutdown flag, so later Instance calls during
		// teardown do not create a new GameObject.
		if ( instance != null )
		{
			Destroy( instance.gameObject );
			instance = null;
			isShuttingDown = true;
		}
	}
	
	/// <summary>
	/// A listener already registered for the name is not added again. If oneShot is true the
	/// listener is also recorded as one-shot, so registering it normally and then as one-shot makes
	/// it one-shot for that name.
	/// </summary>
	public void AddEventListener(EventName type, EventListener listener, bool oneShot = false)
	{
		if (listenersMap.ContainsKey(type) == false)
		{
			listenersMap.Add(type, new List<EventListener>());
		}
		
		List<EventListener> list = listenersMap[type];
		if (list.Contains(listener) == false)
		{
			list.Add(listener);
		}
		
		if (oneShot)
		{
			if (oneShotListenersMap.ContainsKey(type) == false)
			{
				oneShotListenersMap.Add(type, new List<EventListener>());
			}
			
			list = oneShotListenersMap[type];
			if (list.Contains(listener) == false)
			{
				list.Add(listener);
			}
		}
	}
	
	/// <summary>
	/// Removes only from listenersMap. A one-shot record stays until the next dispatch of that
	/// name, so the listener is removed again then, even if it was re-added normally in the
	/// meantime.
	/// </summary>
	public void RemoveEventListener(EventName type, EventListener listener)
	{
		if (listenersMap.ContainsKey(type))
		{
			List<EventListener> list = listenersMap[type];
			list.Remove(listener);
		}
	}

	/// <summary>
	/// Unregisters the listener from every event name in listenersMap; one-shot records are left in
	/// place.
	/// </summary>
	public void RemoveEventListeners(EventListener listener)
	{
		foreach (KeyValuePair<EventName, List<EventListener>> kvp in listenersMap)
		{
			kvp.Value.Remove(listener);
		}
	}
	
	/// <summary>
	/// The listeners are copied before the loop, so listeners added during dispatch are not called
	/// this time, and a listener removed during dispatch is not called once it is removed.
	/// </summary>
	public void DispatchEvent(CustomEvent ev)
	{
		EventName evType = ev.type;
		// With no listener list for the name, the event is dropped and the one-shot records are
		// not touched.
		if (listenersMap.ContainsKey(evType))
		{
			int len = 0;
			List<EventListener> registered = listenersMap[evType];
			List<EventListener> listeners = new List<EventListener>(registered);
			len = listeners.Count;
			for (int i = 0; i < len; i++)
			{
				if (registered.Contains(listeners[i]))
					listeners[i].OnCustomEvent(evType, ev);
			}
			
			// One-shot cleanup runs after every listener has been called. A listener added as
			// one-shot during this dispatch is in the copied list's absence never called, yet it
			// is still unregistered here.
			if (oneShotListenersMap.ContainsKey(evType))
			{
				listeners = oneShotListenersMap[evType];
				len = listeners.Count;
				for (int i = 0; i < len; i++)
				{
					// RemoveEventListener changes only listenersMap, so this loop can safely walk
					// the one-shot list, which is then dropped as a whole.
					RemoveEventListener(evType, listeners[i]);
				}
				oneShotListenersMap.Remove(evType);
			}
		}		
	}

	/// <summary>
	/// For events with no data: reuses genericEvent with only its type changed.
	/// </summary>
	public void DispatchEvent(EventName type)
	{
		genericEvent.type = type;
		DispatchEvent(genericEvent);
	}

	#endregion
}
