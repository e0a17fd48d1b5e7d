using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Battle state of one drone launched by a drone room: an attack drone fires at the enemy's rooms
/// at its fire rate after its attack delay, a repair drone heals the most damaged room of its ship
/// step by step. A drone with a lifetime falls to 0 HP when it runs out.
/// </summary>
public class DroneModel : BaseModel
{
	public static Pool<DroneModel> pool = new Pool<DroneModel>();

	public int droneId;
	/// <summary>
	/// Room id a repair drone is working on, -1 for none.
	/// </summary>
	public int assignedRoom = -1;
	public int launchedFromRoom = -1;
	public RoomData.DroneData droneData;
	public RoomData.WeaponData weapon;
	public DefinitionNode definition;
	public ShipModel parentShip;
	/// <summary>
	/// Seconds of life left; negative means no limit.
	/// </summary>
	public float lifeLeft = -1;
	public float attackDelay;
	private float fireTimer;
	private float repairTimer;
	private float changeTimer;

	public DroneModel()
	{
	}

	/// <summary>
	/// A new drone from the given drone room, with full HP (at least 1) and the given id.
	/// </summary>
	public DroneModel(RoomModel room, int id)
	{
		droneData = room.roomData.drone;
		weapon = room.roomData.weapon;
		definition = room.roomData.definition;
		parentShip = room.parentShip;
		owner = room.owner;
		workingMode = room.workingMode;
		droneId = id;
		launchedFromRoom = room.roomId;
		currentHP = droneData.droneHP > 0 ? droneData.droneHP : 1;
		lifeLeft = droneData.lifeTime > 0 ? droneData.lifeTime : -1;
		attackDelay = Mathf.Max(0, droneData.droneAttackDelayDuration);
	}

	#region Clone
	public DroneModel GetClone()
	{
		DroneModel clone = pool.GetFromPool();
		clone.droneId = droneId;
		clone.assignedRoom = assignedRoom;
		clone.launchedFromRoom = launchedFromRoom;
		clone.droneData = droneData;
		clone.weapon = weapon;
		clone.definition = definition;
		clone.parentShip = parentShip;
		clone.currentHP = currentHP;
		clone.owner = owner;
		clone.workingMode = workingMode;
		clone.lifeLeft = lifeLeft;
		clone.attackDelay = attackDelay;
		clone.fireTimer = fireTimer;
		clone.repairTimer = repairTimer;
		clone.changeTimer = changeTimer;
		return clone;
	}

	public void DisposeClone()
	{
		parentShip = null;
		droneData = null;
		weapon = null;
		definition = null;
		pool.ReturnToPool(this);
	}
	#endregion

	#region Time
	public void UpdateTime(float time, List<DeltaState> deltas)
	{
		if (currentHP <= 0)
		{
			return;
		}
		if (lifeLeft >= 0)
		{
			lifeLeft -= time;
			if (lifeLeft <= 0)
			{
				lifeLeft = 0;
				currentHP = 0;
				return;
			}
		}
		if (attackDelay > 0)
		{
			attackDelay -= time;
		}
		else
		{
			fireTimer += time;
		}
		repairTimer += time;
		changeTimer += time;
	}

	/// <summary>
	/// Fires every shot due at the fire rate (shots per second) at a random living enemy room, or
	/// at the hull when none is left. Only the authority fires; each shot gets a pooled DeltaState
	/// in deltas.
	/// </summary>
	public void AdvanceAttackDrone(ShipModel enemyShip, List<DeltaState> deltas)
	{
		if (droneData == null || droneData.droneFireRate <= 0 || attackDelay > 0)
		{
			return;
		}
		float interval = 1.0f / droneData.droneFireRate;
		if (workingMode != ModelMode.MasterServer)
		{
			while (fireTimer >= interval)
			{
				fireTimer -= interval;
			}
			return;
		}
		while (fireTimer >= interval && currentHP > 0)
		{
			fireTimer -= interval;
			Shoot(enemyShip, deltas);
		}
	}

	private void Shoot(ShipModel enemyShip, List<DeltaState> deltas)
	{
		if (weapon == null)
		{
			return;
		}
		RoomModel.ETargetType type = RoomModel.ETargetType.SHIP;
		int target = -1;
		List<RoomModel> alive = enemyShip.GetRoomsAlive();
		if (alive.Count > 0)
		{
			type = RoomModel.ETargetType.ROOM;
			target = alive[ShipModel.weaponTargetRandom.Next(0, alive.Count)].roomId;
		}
		DeltaState ds = null;
		if (deltas != null)
		{
			ds = DeltaState.pool.GetFromPool();
			ds.origin = GameMessage.Delayed.DelayedOrigin.WEAPON_SHOOT;
			ds.owner = owner;
			ds.subjectId = droneId;
			ds.targetUserId = enemyShip.owner;
			ds.targetId = target;
			deltas.Add(ds);
		}
		int damage = RoomModel.GetBoostedDamage(parentShip, Mathf.RoundToInt(droneData.droneDamage));
		RoomModel.ResolveHit(parentShip, weapon, damage, enemyShip, type, target, ds);
	}

	/// <summary>
	/// A repair drone keeps to its room until that room is whole or destroyed or the room change
	/// time passes, then moves to the most damaged living room; every repair step it adds its
	/// repair rate. Both the authority and the client copies work it out the same way.
	/// </summary>
	public void RepairRoom(List<DeltaState> deltas)
	{
		if (droneData == null || droneData.repairRate <= 0 || parentShip == null || currentHP <= 0)
		{
			return;
		}
		RoomModel room = assignedRoom >= 0 ? parentShip.GetRoomById(assignedRoom) : null;
		bool changeDue = droneData.changingRoomTime > 0 && changeTimer >= droneData.changingRoomTime;
		if (room == null || room.currentHP <= 0 || room.currentHP >= room.GetMaxHP() || changeDue)
		{
			RoomModel next = RoomModel.GetMostDamagedRoom(parentShip, true);
			assignedRoom = next != null ? next.roomId : -1;
			changeTimer = 0;
			room = next;
		}
		if (room == null)
		{
			repairTimer = 0;
			return;
		}
		float step = droneData.repairStepDelay > 0 ? droneData.repairStepDelay : 1.0f;
		while (repairTimer >= step)
		{
			repairTimer -= step;
			room.Repair(droneData.repairRate, null);
		}
	}
	#endregion

	public void Damage(int amount, DeltaState ds)
	{
		if (amount <= 0)
		{
			return;
		}
		int last = currentHP;
		currentHP = Mathf.Max(0, currentHP - amount);
		if (ds != null && currentHP != last)
		{
			ds.AddUser(owner);
			ds.usersDelta[owner].AddDroneHP(droneId, currentHP - last);
		}
	}
}
