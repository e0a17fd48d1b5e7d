/*
 * Once loaded and resumed, Update counts a random delay down each frame and then lets Decide
 * activate at most one ready room of the AI's ship. Decide collects the ready rooms, Choose ranks
 * them by style, and Use, with PickEnemyRoom, picks the target from the room's targeting. The
 * request goes through the scene manager, and the room's preactivation view is started. The
 * PauseAI, ResumeAI and EndFight events only toggle the paused flag that gates Update. LoadAI must
 * run before anything happens, and Clear stops the AI until it is loaded again.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plays a ship for the computer, through the same requests as the player's controls. Its profile
/// ("aiProfiles" definition) sets how long it waits between decisions (reactionTimeMin/Max, in
/// seconds), which rooms it prefers (style "aggressive": weapons first; "defensive": shield,
/// flares and repair first when useful; otherwise at random) and which enemy room it aims at
/// (targeting "weakest": the lowest HP; otherwise at random). It waits while the fight is paused.
/// </summary>
public class PVPAI : MonoBehaviour, EventListener
{
	private const string STYLE_AGGRESSIVE = "aggressive";
	private const string STYLE_DEFENSIVE = "defensive";
	private const string TARGETING_WEAKEST = "weakest";

	private long owner = 0;
	private bool loaded = false;
	/// <summary>
	/// Starts true so the AI does nothing until a ResumeAI event arrives.
	/// </summary>
	private bool paused = true;
	private float reactionTimeMin = 1.0f;
	private float reactionTimeMax = 2.0f;
	private string style = STYLE_AGGRESSIVE;
	private string targeting = TARGETING_WEAKEST;
	private bool useSpecial = true;
	/// <summary>
	/// Seconds left before the next decision; Update subtracts the frame time from it.
	/// </summary>
	private float nextDecision = 0;
	private System.Random random = new System.Random();

	void Awake()
	{
		EventManager.Instance.AddEventListener(EventManager.EventName.PauseAI, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.ResumeAI, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.EndFight, this);
	}

	void OnDestroy()
	{
		if (EventManager.IsValid())
		{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.PauseAI, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.ResumeAI, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.EndFight, this);
		}
	}

	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
	{
		switch (type)
		{
			case EventManager.EventName.PauseAI:
			case EventManager.EventName.EndFight:
				paused = true;
				break;
			case EventManager.EventName.ResumeAI:
				paused = false;
				// The first decision after a resume waits a fresh full delay rather than whatever
				// was left before the pause.
				nextDecision = NextDelay();
				break;
		}
	}

	/// <summary>
	/// Takes the profile and the ship (by owner id) this AI plays. It starts paused until the
	/// fight resumes it.
	/// </summary>
	public void LoadAI(string aiSku, long _owner)
	{
		owner = _owner;
		loaded = true;
		paused = true;
		DefinitionNode def = string.IsNullOrEmpty(aiSku) ? null : DefinitionsManager.Instance.GetDefinitionFromCategory("aiProfiles", aiSku);
		if (def != null)
		{
			reactionTimeMin = def.GetAsFloat("reactionTimeMin", reactionTimeMin);
			// Raised to at least the minimum so the delay range is never inverted; a profile with
			// min 3 and max 2 gives a fixed 3-second delay.
			reactionTimeMax = Mathf.Max(reactionTimeMin, def.GetAsFloat("reactionTimeMax", reactionTimeMax));
			style = def.Has("style") ? def.Get("style") : style;
			targeting = def.Has("targeting") ? def.Get("targeting") : targeting;
			useSpecial = def.GetAsBool("useSpecial", useSpecial);
		}
		else if (!string.IsNullOrEmpty(aiSku))
		{
			Debug.LogWarning("[PVPAI] No AI profile " + aiSku + ", using the default one");
		}
		nextDecision = NextDelay();
	}

	public void Clear()
	{
		loaded = false;
		paused = true;
		owner = 0;
		nextDecision = 0;
	}

	void Update()
	{
		if (!enabled || !loaded || paused)
		{
			return;
		}
		// Any overshoot below zero is dropped, because the next delay is drawn fresh instead of
		// being shortened by it.
		nextDecision -= Time.deltaTime;
		if (nextDecision > 0)
		{
			return;
		}
		nextDecision = NextDelay();
		Decide();
	}

	private float NextDelay()
	{
		// Uniform between min and max; with 1 and 2, a NextDouble of 0.25 gives 1.25 seconds.
		return reactionTimeMin + (float)random.NextDouble() * (reactionTimeMax - reactionTimeMin);
	}

	/// <summary>
	/// Uses at most one room per decision: the special room when ready, then the preferred rooms.
	/// </summary>
	private void Decide()
	{
		SceneManager scene = InstanceManager.CurrentSceneManager;
		if (scene == null)
		{
			return;
		}
		ShipController me = scene.GetShipById(owner);
		ShipController enemy = scene.GetEnemyShip(owner);
		if (me == null || me.view == null || me.model == null || enemy == null || enemy.view == null || enemy == me)
		{
			return;
		}

		List<RoomView> ready = new List<RoomView>();
		RoomView special = null;
		for (int i = 0; i < me.view.slots.Count; i++)
		{
			RoomView room = me.view.slots[i].roomView;
			// Skips empty slots, rooms already active and rooms the controller says are not ready,
			// so every candidate can be activated now.
			if (room == null || room.model == null || room.model.roomData.IsEmpty() || room.IsActive() || !me.IsRoomReady(room))
			{
				continue;
			}
			if (room.model.IsSpecial())
			{
				// With several ready special rooms, the last one in slot order is kept.
				special = room;
			}
			else
			{
				ready.Add(room);
			}
		}

		RoomView chosen = null;
		// The special room takes precedence; with useSpecial off it is never used, since it was
		// kept out of the ready list too.
		if (special != null && useSpecial)
		{
			chosen = special;
		}
		else if (ready.Count > 0)
		{
			chosen = Choose(ready);
		}
		if (chosen != null)
		{
			Use(scene, me, enemy, chosen);
		}
	}

	private RoomView Choose(List<RoomView> ready)
	{
		if (style == STYLE_AGGRESSIVE || style == STYLE_DEFENSIVE)
		{
			// Aggressive tries WEAPON, then DRONE, then SUPPORT rooms; defensive tries SUPPORT,
			// then DRONE, then WEAPON.
			RoomData.ERoomType first = style == STYLE_AGGRESSIVE ? RoomData.ERoomType.WEAPON : RoomData.ERoomType.SUPPORT;
			RoomData.ERoomType last = style == STYLE_AGGRESSIVE ? RoomData.ERoomType.SUPPORT : RoomData.ERoomType.WEAPON;
			RoomData.ERoomType[] order = { first, RoomData.ERoomType.DRONE, last };
			for (int o = 0; o < order.Length; o++)
			{
				RoomView best = null;
				for (int i = 0; i < ready.Count; i++)
				{
					// Within a type the costliest room wins; the strict comparison keeps the
					// earliest slot on ties.
					if (ready[i].model.roomData.type == order[o] && (best == null || ready[i].model.cost > best.model.cost))
					{
						best = ready[i];
					}
				}
				if (best != null)
				{
					return best;
				}
			}
		}
		// Reached for any other style, or when no ready room has one of the three listed types.
		return ready[random.Next(0, ready.Count)];
	}

	private void Use(SceneManager scene, ShipController me, ShipController enemy, RoomView room)
	{
		switch (room.model.roomData.targeting)
		{
			case RoomData.ETargetingType.OPPONENT_ALL:
			case RoomData.ETargetingType.OPPONENT_GROUP:
			case RoomData.ETargetingType.OPPONENT_ROOM:
			{
				// With no living enemy room nothing is sent, and the room waits for a later
				// decision.
				RoomView target = PickEnemyRoom(enemy);
				if (target != null)
				{
					scene.AuthActivateRoomOn(room, target);
					room.PreactivationOn(target.gameObject);
				}
				break;
			}
			case RoomData.ETargetingType.OPPONENT_HULL:
			case RoomData.ETargetingType.OPPONENT_SHIP:
				scene.AuthActivateRoomOn(room, enemy.view);
				room.PreactivationOn(enemy.view.gameObject);
				break;
			case RoomData.ETargetingType.PLAYER_SHIP:
				scene.AuthActivateRoomOn(room, me.view);
				room.PreactivationOn(me.view.gameObject);
				break;
			case RoomData.ETargetingType.PLAYER_ROOM:
			{
				RoomModel damaged = RoomModel.GetMostDamagedRoom(me.model, false);
				// Nothing is sent when no damaged room is found or its slot has no view.
				SlotView slot = damaged != null ? me.view.GetSlotFromRoomId(damaged.roomId) : null;
				if (slot != null && slot.roomView != null)
				{
					scene.AuthActivateRoomOn(room, slot.roomView);
					room.PreactivationOn(slot.roomView.gameObject);
				}
				break;
			}
			default:
				// Untargeted rooms are requested without a target.
				scene.AuthActivateRoom(room);
				room.Preactivation();
				break;
		}
	}

	private RoomView PickEnemyRoom(ShipController enemy)
	{
		List<RoomView> alive = new List<RoomView>();
		for (int i = 0; i < enemy.view.slots.Count; i++)
		{
			RoomView room = enemy.view.slots[i].roomView;
			// Empty, special and destroyed rooms are left out, the same rooms the offline
			// authority refuses as targets.
			if (room != null && room.model != null && !room.model.roomData.IsEmpty() && !room.model.IsSpecial() && room.model.currentHP > 0)
			{
				alive.Add(room);
			}
		}
		if (alive.Count == 0)
		{
			return null;
		}
		if (targeting == TARGETING_WEAKEST)
		{
			// The strict comparison below keeps the earliest slot when several rooms share the
			// lowest HP.
			RoomView weakest = alive[0];
			for (int i = 1; i < alive.Count; i++)
			{
				if (alive[i].model.currentHP < weakest.model.currentHP)
				{
					weakest = alive[i];
				}
			}
			return weakest;
		}
		return alive[random.Next(0, alive.Count)];
	}
}
