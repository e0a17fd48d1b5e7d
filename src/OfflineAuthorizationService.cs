using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Decides a fight locally, as the game server does online: it keeps its own authority copy of
/// each ship (ModelMode.MasterServer), answers activation requests one frame later (checking
/// subject, stun, energy or loading and target), runs the ships' time once the countdown has
/// finished, reports every shot through DelayedAction, plays the hazard and ends the fight when a
/// ship has no hull or no room left.
/// </summary>
public class OfflineAuthorizationService : AuthorizationService, EventListener
{
	private class Request
	{
		public long owner;
		public int index;
		public bool targeted;
		public long otherOwner;
		public int otherIndex;
	}

	private Dictionary<long, ShipModel> ships = new Dictionary<long, ShipModel>();
	private List<long> owners = new List<long>();
	private Dictionary<long, int> nextDroneId = new Dictionary<long, int>();
	private Dictionary<long, bool> specialWasActive = new Dictionary<long, bool>();
	private List<Request> pending = new List<Request>();
	private List<DeltaState> deltas = new List<DeltaState>();

	private bool running = false;
	private bool fighting = false;
	private bool ended = false;

	private string hazardSku = string.Empty;
	private DefinitionNode hazard = null;
	private bool hazardStarted = false;
	private float hazardTimer = 0;

	/// <summary>
	/// The hazard of this fight ("hazards" definition); empty for none. It starts when the
	/// countdown finishes and, every activityPeriod seconds, hits one living room of each ship for
	/// roomDamage.
	/// </summary>
	public void SetupHazard(string sku)
	{
		hazardSku = sku != null ? sku : string.Empty;
		hazard = null;
		if (hazardSku.Length > 0)
		{
			hazard = DefinitionsManager.Instance.GetDefinitionFromCategory("hazards", hazardSku);
		}
	}

	#region Service
	public override void StartService()
	{
		running = true;
		fighting = false;
		ended = false;
		hazardStarted = false;
		hazardTimer = 0;
		EventManager.Instance.AddEventListener(EventManager.EventName.CountdownFinished, this);
	}

	public override void StopService()
	{
		running = false;
		fighting = false;
		if (EventManager.IsValid())
		{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.CountdownFinished, this);
		}
		pending.Clear();
		ReturnDeltas();
		foreach (KeyValuePair<long, ShipModel> pair in ships)
		{
			pair.Value.DisposeClone();
		}
		ships.Clear();
		owners.Clear();
		nextDroneId.Clear();
		specialWasActive.Clear();
	}

	/// <summary>
	/// Keeps an authority copy of the ship; a second call for the same owner replaces it.
	/// </summary>
	public override void ComunicateConfiguration(long owner, ShipModel ship)
	{
		ShipModel old;
		if (ships.TryGetValue(owner, out old))
		{
			old.DisposeClone();
		}
		else
		{
			owners.Add(owner);
		}
		EnsureSpecialData(ship);

		ShipModel master = ship.GetClone();
		master.owner = owner;
		for (int i = 0; i < master.rooms.Count; i++)
		{
			master.rooms[i].owner = owner;
		}
		for (int i = 0; i < master.drones.Count; i++)
		{
			master.drones[i].owner = owner;
		}
		master.SetWorkingMode(ModelMode.MasterServer);
		master.calculateDamagesForShieldAndFlaresPercent();
		master.criticalChangeRandom.setSeed(DateTime.Now.Ticks + owner);
		master.flaresRandom.setSeed(DateTime.Now.Ticks - owner);
		ships[owner] = master;

		int nextId = master.rooms.Count;
		for (int i = 0; i < master.drones.Count; i++)
		{
			nextId = Mathf.Max(nextId, master.drones[i].droneId + 1);
		}
		nextDroneId[owner] = nextId;
		specialWasActive[owner] = false;
	}

	public override void SceneReady()
	{
		if (sceneManager != null)
		{
			sceneManager.StartEvent();
		}
	}

	public override void ActivateRoom(long owner, int index)
	{
		Request r = new Request();
		r.owner = owner;
		r.index = index;
		r.targeted = false;
		pending.Add(r);
	}

	public override void ActivateRoomOn(long owner, int index, long otherOwner, int otherIndex)
	{
		Request r = new Request();
		r.owner = owner;
		r.index = index;
		r.targeted = true;
		r.otherOwner = otherOwner;
		r.otherIndex = otherIndex;
		pending.Add(r);
	}

	public override void AuthEndGame(long winner)
	{
		End(winner, 0);
	}

	/// <summary>
	/// The retreating player loses; the reason is 2.
	/// </summary>
	public override void Retreat(long owner)
	{
		End(GetEnemyOwner(owner), 2);
	}

	/// <summary>
	/// A player that reports an error loses, as on a cut connection (reason 3).
	/// </summary>
	public override void SendError(long owner)
	{
		End(GetEnemyOwner(owner), 3);
	}

	public override void CheatWin(long owner)
	{
		End(owner, 0);
	}

	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
	{
		if (type == EventManager.EventName.CountdownFinished && running && !ended)
		{
			fighting = true;
			if (hazard != null && !hazardStarted && sceneManager != null)
			{
				hazardStarted = true;
				hazardTimer = 0;
				sceneManager.HazardAction(hazardSku, SceneManager.HazardCommand.START, null);
			}
		}
	}
	#endregion

	#region Update
	public override void Update(float deltaTime)
	{
		if (!running || sceneManager == null)
		{
			return;
		}

		if (pending.Count > 0)
		{
			Request[] requests = pending.ToArray();
			pending.Clear();
			for (int i = 0; i < requests.Length; i++)
			{
				Process(requests[i]);
				if (ended || sceneManager == null)
				{
					return;
				}
			}
		}

		if (!fighting || ended)
		{
			return;
		}

		long localId = sceneManager.GetCurrentPlayerId();
		long[] order = owners.ToArray();
		for (int i = 0; i < order.Length; i++)
		{
			long owner = order[i];
			ShipModel ship = GetShip(owner);
			ShipModel enemy = GetShip(GetEnemyOwner(owner));
			if (ship == null || enemy == null)
			{
				continue;
			}
			float energyBefore = ship.currentEnergy;
			ship.AdvanceTime(deltaTime, enemy, deltas);
			// The tutorial can hold the local player's energy; both copies keep it still.
			if (owner == localId && !ShipController.loadManaPlayer)
			{
				ship.currentEnergy = energyBefore;
			}
			ForwardDeltas(enemy);
			if (sceneManager == null)
			{
				return;
			}
			CheckSpecialReplaced(owner, ship);
		}

		UpdateHazard(deltaTime);
		CheckEnd();
	}

	/// <summary>
	/// Sends every shot of the last tick to the scene, then returns the states to the pool.
	/// </summary>
	private void ForwardDeltas(ShipModel enemy)
	{
		for (int i = 0; i < deltas.Count; i++)
		{
			DeltaState ds = deltas[i];
			if (ds.origin == GameMessage.Delayed.DelayedOrigin.SPECIAL_BOMB)
			{
				ds.targetUserId = enemy.owner;
				ds.targetId = -1;
			}
			if (sceneManager != null && ships.ContainsKey(ds.owner))
			{
				sceneManager.DelayedAction(ds.owner, ds.subjectId, ds.targetUserId, ds.targetId, ds, ds.origin);
			}
		}
		ReturnDeltas();
	}

	private void ReturnDeltas()
	{
		for (int i = 0; i < deltas.Count; i++)
		{
			deltas[i].Reset();
			DeltaState.pool.ReturnToPool(deltas[i]);
		}
		deltas.Clear();
	}

	/// <summary>
	/// When a used special room finishes, a ship with several specials draws the next one; the
	/// scene's copy gets the same room and a SpecialReplaced event.
	/// </summary>
	private void CheckSpecialReplaced(long owner, ShipModel ship)
	{
		RoomModel special = RoomModel.GetShipSpecial(ship);
		bool active = special != null && special.IsActivated();
		bool wasActive = false;
		specialWasActive.TryGetValue(owner, out wasActive);
		specialWasActive[owner] = active;
		if (!wasActive || active || special == null || ship.shipData == null)
		{
			return;
		}

		ship.PrepareNextSpecial();
		if (string.IsNullOrEmpty(ship.nextSpecialEffect))
		{
			return;
		}
		ship.ReplaceWithNextSpecial();
		EnsureSpecialData(ship);
		ship.rooms[0].loadingEnergy = 0;

		ShipController client = sceneManager.GetShipById(owner);
		if (client != null && client.model != null && client.model.rooms.Count > 0)
		{
			RoomModel clientSpecial = client.model.rooms[0];
			clientSpecial.SetNewRoomData(ship.rooms[0].roomData);
			clientSpecial.Deactivate();
			clientSpecial.loadingEnergy = 0;
			SpecialReplaced ev = new SpecialReplaced();
			ev.room = clientSpecial;
			EventManager.Instance.DispatchEvent(ev);
		}
	}

	private void UpdateHazard(float deltaTime)
	{
		if (hazard == null || !hazardStarted || sceneManager == null)
		{
			return;
		}
		float period = hazard.GetAsFloat("activityPeriod", 10);
		int damage = hazard.GetAsInt("roomDamage", 0);
		if (period <= 0 || damage <= 0)
		{
			return;
		}
		hazardTimer += deltaTime;
		if (hazardTimer < period)
		{
			return;
		}
		hazardTimer -= period;

		DeltaState ds = DeltaState.pool.GetFromPool();
		for (int i = 0; i < owners.Count; i++)
		{
			List<RoomModel> alive = ships[owners[i]].GetRoomsAlive();
			if (alive.Count > 0)
			{
				alive[ShipModel.weaponTargetRandom.Next(0, alive.Count)].Damage(damage, ds);
			}
		}
		if (ds.usersDelta.Count > 0)
		{
			sceneManager.HazardAction(hazardSku, SceneManager.HazardCommand.ACTIVITY, ds);
		}
		ds.Reset();
		DeltaState.pool.ReturnToPool(ds);
	}

	/// <summary>
	/// A ship with no hull left, or with no living room, loses (reason 0).
	/// </summary>
	private void CheckEnd()
	{
		if (ended)
		{
			return;
		}
		for (int i = 0; i < owners.Count; i++)
		{
			ShipModel ship = ships[owners[i]];
			if (ship.currentHP <= 0 || !ship.HasRoomsAlive())
			{
				End(GetEnemyOwner(owners[i]), 0);
				return;
			}
		}
	}

	private void End(long winner, int reason)
	{
		if (ended || !running)
		{
			return;
		}
		ended = true;
		fighting = false;
		SceneManager scene = sceneManager;
		if (scene == null)
		{
			return;
		}
		if (hazardStarted)
		{
			hazardStarted = false;
			scene.HazardAction(hazardSku, SceneManager.HazardCommand.END, null);
		}
		scene.EndFight(winner, reason, null, null);
	}
	#endregion

	#region Activations
	private void Process(Request r)
	{
		ShipModel ship = GetShip(r.owner);
		// Drones fire on their own here, so a drone asking to shoot gets no answer.
		if (ship != null && r.index >= ship.rooms.Count)
		{
			return;
		}

		ShipModel enemy = GetShip(GetEnemyOwner(r.owner));
		RoomModel room;
		SceneManager.ErrorCode error;
		RoomModel.ETargetType targetType;
		int targetId;
		bool failed = !CheckActivation(ship, enemy, r.index, fighting && !ended, r.targeted, r.otherOwner, r.otherIndex, out room, out error, out targetType, out targetId);

		DeltaState ds = DeltaState.pool.GetFromPool();
		if (failed)
		{
			if (r.targeted)
			{
				sceneManager.ActivateSomethingOnError(r.owner, r.index, r.otherOwner, r.otherIndex, ds, error);
			}
			else
			{
				sceneManager.ActivateSomethingError(r.owner, r.index, ds, error);
			}
		}
		else
		{
			int droneId = nextDroneId[r.owner];
			if (room.ExecuteActivation(enemy, targetType, targetId, droneId, ds) != null)
			{
				nextDroneId[r.owner] = droneId + 1;
			}
			if (r.targeted)
			{
				sceneManager.ActivateSomethingOn(r.owner, r.index, r.otherOwner, r.otherIndex, ds);
			}
			else
			{
				sceneManager.ActivateSomething(r.owner, r.index, ds);
			}
		}
		ds.Reset();
		DeltaState.pool.ReturnToPool(ds);

		if (!failed && sceneManager != null)
		{
			CheckEnd();
		}
	}

	/// <summary>
	/// Whether the room at index of the ship may run now: it must be there, alive, not stunned and
	/// ready (energy, or the special's loading) while the fight runs, and the target must suit it;
	/// otherwise the error. The stand-in server's master copies decide by it too.
	/// </summary>
	public static bool CheckActivation(ShipModel ship, ShipModel enemy, int index, bool fighting, bool targeted, long otherOwner, int otherIndex, out RoomModel room, out SceneManager.ErrorCode error, out RoomModel.ETargetType type, out int id)
	{
		room = (ship == null || index < 0) ? null : ship.GetRoomById(index);
		error = SceneManager.ErrorCode.INVALID_SUBJECT;
		type = RoomModel.ETargetType.UNDEFINED;
		id = -1;
		if (room == null || room.roomData.IsEmpty())
		{
			return false;
		}
		if (room.currentHP <= 0)
		{
			error = SceneManager.ErrorCode.DESTROYED;
			return false;
		}
		if (room.IsStunned())
		{
			error = SceneManager.ErrorCode.STUNNED;
			return false;
		}
		if (!fighting || !ship.IsRoomReady(room))
		{
			error = SceneManager.ErrorCode.NO_ENERGY;
			return false;
		}
		error = SceneManager.ErrorCode.INVALID_TARGET;
		return ResolveTarget(room, ship, enemy, targeted, otherOwner, otherIndex, out type, out id);
	}

	/// <summary>
	/// Works out what the activation aims at from the room's targeting. Rooms aimed at the enemy
	/// take a living, non-special enemy room or a living drone (a random living room when none was
	/// given); a repair room takes one of its own rooms (the most damaged when none was given);
	/// hull rooms take a ship.
	/// </summary>
	private static bool ResolveTarget(RoomModel room, ShipModel ship, ShipModel enemy, bool targeted, long otherOwner, int otherIndex, out RoomModel.ETargetType type, out int id)
	{
		type = RoomModel.ETargetType.UNDEFINED;
		id = -1;
		switch (room.roomData.targeting)
		{
			case RoomData.ETargetingType.OPPONENT_HULL:
			case RoomData.ETargetingType.OPPONENT_SHIP:
			case RoomData.ETargetingType.PLAYER_SHIP:
				type = RoomModel.ETargetType.SHIP;
				return true;

			case RoomData.ETargetingType.PLAYER_ROOM:
			{
				RoomModel target = null;
				if (targeted)
				{
					if (otherOwner != ship.owner)
					{
						return false;
					}
					target = ship.GetRoomById(otherIndex);
					if (target == null || target.roomData.IsEmpty() || target.IsSpecial())
					{
						return false;
					}
				}
				else
				{
					target = RoomModel.GetMostDamagedRoom(ship, false);
				}
				type = RoomModel.ETargetType.ROOM;
				id = target != null ? target.roomId : -1;
				return true;
			}

			case RoomData.ETargetingType.OPPONENT_ALL:
			case RoomData.ETargetingType.OPPONENT_GROUP:
			case RoomData.ETargetingType.OPPONENT_ROOM:
			{
				if (enemy == null)
				{
					return false;
				}
				if (!targeted)
				{
					List<RoomModel> alive = enemy.GetRoomsAlive();
					if (alive.Count > 0)
					{
						type = RoomModel.ETargetType.ROOM;
						id = alive[ShipModel.weaponTargetRandom.Next(0, alive.Count)].roomId;
					}
					else
					{
						type = RoomModel.ETargetType.SHIP;
					}
					return true;
				}
				if (otherOwner == ship.owner || otherOwner != enemy.owner)
				{
					return false;
				}
				if (otherIndex >= 0 && otherIndex < enemy.rooms.Count)
				{
					RoomModel target = enemy.rooms[otherIndex];
					if (target.roomData.IsEmpty() || target.IsSpecial() || target.currentHP <= 0)
					{
						return false;
					}
					type = RoomModel.ETargetType.ROOM;
					id = target.roomId;
					return true;
				}
				DroneModel drone = enemy.GetDroneById(otherIndex);
				if (drone == null || drone.currentHP <= 0)
				{
					return false;
				}
				type = RoomModel.ETargetType.DRONE;
				id = drone.droneId;
				return true;
			}
		}
		return true;
	}
	#endregion

	#region Helpers
	private ShipModel GetShip(long owner)
	{
		ShipModel ship = null;
		ships.TryGetValue(owner, out ship);
		return ship;
	}

	private long GetEnemyOwner(long owner)
	{
		for (int i = 0; i < owners.Count; i++)
		{
			if (owners[i] != owner)
			{
				return owners[i];
			}
		}
		return owner;
	}

	/// <summary>
	/// ShipModel.AdvanceTime reads the special data of rooms[0]; a ship without a special room
	/// gets empty special data there.
	/// </summary>
	public static void EnsureSpecialData(ShipModel ship)
	{
		if (ship != null && ship.rooms.Count > 0 && ship.rooms[0].roomData != null && ship.rooms[0].roomData.special == null)
		{
			ship.rooms[0].roomData.special = new RoomData.SpecialData();
		}
	}
	#endregion
}
