using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Battle state of one room: its HP, activation (charging, then unloading), stun and burning
/// timers, and for the special room the loading it gathers from the energy its ship spends. Holds
/// the hit rules used by the authority. Clones come from the pool and go back through DisposeClone.
/// </summary>
public class RoomModel : BaseModel
{
	public enum ETargetType
	{
		UNDEFINED,
		DRONE,
		ROOM,
		SHIP
	}

	/// <summary>
	/// A critical hit deals this many times the damage.
	/// </summary>
	public const int CRITICAL_MULTIPLIER = 2;

	public static Pool<RoomModel> pool = new Pool<RoomModel>();

	public RoomData roomData;
	public int roomId;
	public float cost;
	public ShipModel parentShip;
	public bool activated;
	public bool firstShoot;
	public int numAlreadyShoot;
	public int targetId = -1;
	public ETargetType targetType = ETargetType.UNDEFINED;
	/// <summary>
	/// Seconds left before a weapon's first shot; counts down to 0 once activated.
	/// </summary>
	public float chargeTime;
	/// <summary>
	/// Seconds since charging ended; the activation ends when it reaches the unloading time.
	/// </summary>
	public float unloadTime;
	public float stunTime;
	public float burningTime;
	public int burningDPS;
	/// <summary>
	/// Special room only: energy spent by the ship since the special was last used, up to its cost.
	/// </summary>
	public float loadingEnergy;
	private float burningTick;
	private float repairTick;

	public RoomModel()
	{
	}

	public RoomModel(RoomData data)
	{
		SetNewRoomData(data);
		currentHP = GetMaxHP();
	}

	/// <summary>
	/// A special room put in place comes in whole; any other room keeps its HP up to the new max.
	/// </summary>
	public void SetNewRoomData(RoomData data)
	{
		roomData = data;
		cost = data != null ? data.cost : 0;
		if (data != null && data.IsSpecial())
		{
			currentHP = GetMaxHP();
		}
		else if (currentHP > GetMaxHP())
		{
			currentHP = GetMaxHP();
		}
	}

	#region Clone
	public RoomModel GetClone()
	{
		RoomModel clone = pool.GetFromPool();
		clone.roomData = roomData;
		clone.roomId = roomId;
		clone.cost = cost;
		clone.parentShip = parentShip;
		clone.currentHP = currentHP;
		clone.owner = owner;
		clone.workingMode = workingMode;
		clone.activated = activated;
		clone.firstShoot = firstShoot;
		clone.numAlreadyShoot = numAlreadyShoot;
		clone.targetId = targetId;
		clone.targetType = targetType;
		clone.chargeTime = chargeTime;
		clone.unloadTime = unloadTime;
		clone.stunTime = stunTime;
		clone.burningTime = burningTime;
		clone.burningDPS = burningDPS;
		clone.loadingEnergy = loadingEnergy;
		clone.burningTick = burningTick;
		clone.repairTick = repairTick;
		return clone;
	}

	public void DisposeClone()
	{
		parentShip = null;
		roomData = null;
		pool.ReturnToPool(this);
	}
	#endregion

	#region State
	public int GetMaxHP()
	{
		return roomData != null ? roomData.hp : 0;
	}

	public bool IsStunned()
	{
		return stunTime > 0;
	}

	public bool IsBurning()
	{
		return burningTime > 0;
	}

	public bool IsActivated()
	{
		return activated;
	}

	public bool IsCharging()
	{
		return activated && chargeTime > 0;
	}

	public bool IsSpecial()
	{
		return roomData != null && roomData.IsSpecial();
	}

	public bool IsReady()
	{
		return parentShip != null && parentShip.IsRoomReady(this);
	}

	/// <summary>
	/// Every room except those with no targeting waits for a target to be picked.
	/// </summary>
	public bool NeedsTarget()
	{
		return roomData != null && roomData.targeting != RoomData.ETargetingType.NONE;
	}

	/// <summary>
	/// A shield or flare room is useful while its ship is below that cap, a repair room while
	/// something is damaged, a drone room while fewer drones fly than the ship allows. Any other
	/// room is always useful.
	/// </summary>
	public bool IsUseful()
	{
		if (parentShip == null || roomData == null)
		{
			return true;
		}
		switch (roomData.type)
		{
			case RoomData.ERoomType.SUPPORT:
			{
				RoomData.SupportData s = roomData.support;
				if (s == null)
				{
					return true;
				}
				bool anyEffect = false;
				bool useful = false;
				if (s.shield > 0)
				{
					anyEffect = true;
					useful |= parentShip.currentShield < parentShip.GetMaxShield();
				}
				if (s.flares > 0)
				{
					anyEffect = true;
					useful |= parentShip.currentFlares < parentShip.GetMaxFlares();
				}
				if (s.repair > 0)
				{
					anyEffect = true;
					useful |= parentShip.IsSomethingToRepair() || parentShip.currentHP < parentShip.maxHP;
				}
				return !anyEffect || useful;
			}
			case RoomData.ERoomType.DRONE:
			{
				int maxDrones = parentShip.shipData != null ? parentShip.shipData.maxDrones : 1;
				if (maxDrones <= 0)
				{
					maxDrones = 1;
				}
				int alive = 0;
				for (int i = 0, c = parentShip.drones.Count; i < c; i++)
				{
					if (parentShip.drones[i].currentHP > 0)
					{
						alive++;
					}
				}
				return alive < maxDrones;
			}
		}
		return true;
	}

	/// <summary>
	/// The special room's share of its loading cost gathered so far (1 or more means ready); for
	/// other rooms, the share of the cost the ship's energy covers.
	/// </summary>
	public float GetLoading()
	{
		if (IsSpecial())
		{
			return cost > 0 ? loadingEnergy / cost : 1.0f;
		}
		if (parentShip == null)
		{
			return 0;
		}
		return cost > 0 ? parentShip.currentEnergy / cost : 1.0f;
	}

	/// <summary>
	/// GetLoading kept between 0 and 1.
	/// </summary>
	public float GetDeltaCost()
	{
		return Mathf.Clamp01(GetLoading());
	}

	/// <summary>
	/// How many of the random shots are due by now. They spread evenly over the unloading time,
	/// so all of them are due when it ends; only weapons aimed at rooms or drones have them.
	/// </summary>
	public int GetCurrentNumShoots()
	{
		RoomData.WeaponData weapon = roomData != null ? roomData.weapon : null;
		if (weapon == null || weapon.numberRandomShot <= 0)
		{
			return 0;
		}
		if (roomData.targeting != RoomData.ETargetingType.OPPONENT_ALL && roomData.targeting != RoomData.ETargetingType.OPPONENT_GROUP)
		{
			return 0;
		}
		if (!activated || IsCharging())
		{
			return numAlreadyShoot;
		}
		int total = weapon.numberRandomShot;
		if (roomData.unloading <= 0)
		{
			return total;
		}
		int due = Mathf.FloorToInt(unloadTime * total / roomData.unloading);
		return Mathf.Clamp(due, 0, total);
	}

	public bool IsUnloadingFinished()
	{
		if (!activated || IsCharging())
		{
			return false;
		}
		return roomData == null || unloadTime >= roomData.unloading;
	}
	#endregion

	#region Activation
	/// <summary>
	/// Starts an activation: a weapon charges for its charging time, then fires at the target.
	/// </summary>
	public void Activate(int _targetId, ETargetType _targetType)
	{
		activated = true;
		numAlreadyShoot = 0;
		unloadTime = 0;
		repairTick = 0;
		targetId = _targetId;
		targetType = _targetType;
		bool isWeapon = roomData.type == RoomData.ERoomType.WEAPON && roomData.weapon != null;
		firstShoot = isWeapon;
		chargeTime = isWeapon ? Mathf.Max(0, roomData.weapon.charge) : 0;
	}

	public void Deactivate()
	{
		activated = false;
		firstShoot = false;
		numAlreadyShoot = 0;
		chargeTime = 0;
		unloadTime = 0;
		repairTick = 0;
	}

	/// <summary>
	/// Takes the price of an activation from the ship: the special room spends its loading, any
	/// other room spends energy, which also loads the ship's special room (rooms[0]).
	/// </summary>
	public void PayActivation()
	{
		if (parentShip == null)
		{
			return;
		}
		if (IsSpecial())
		{
			loadingEnergy = 0;
			return;
		}
		parentShip.currentEnergy -= cost;
		RoomModel special = GetShipSpecial(parentShip);
		if (special != null && special != this && !special.IsActivated())
		{
			special.loadingEnergy = Mathf.Min(special.cost, special.loadingEnergy + cost);
		}
	}

	/// <summary>
	/// Gives back what PayActivation took.
	/// </summary>
	public void RefundActivation()
	{
		if (parentShip == null)
		{
			return;
		}
		if (IsSpecial())
		{
			loadingEnergy = cost;
			return;
		}
		parentShip.AddEnergy(cost);
		RoomModel special = GetShipSpecial(parentShip);
		if (special != null && special != this)
		{
			special.loadingEnergy = Mathf.Max(0, special.loadingEnergy - cost);
		}
	}

	/// <summary>
	/// Effects every copy of the model applies by itself when an activation is granted: the
	/// special energy boost.
	/// </summary>
	public void ApplyActivationEffects()
	{
		if (IsSpecial() && roomData.special != null && roomData.special.specialEnergyBoost > 0 && parentShip != null)
		{
			parentShip.AddEnergy(roomData.special.specialEnergyBoost);
		}
	}

	/// <summary>
	/// Authority side of a granted activation: pays, starts the activation and applies what it does
	/// at once (shield, flares, repair, a new drone with id newDroneId, special strike and hull
	/// penalty), recording the changes in ds. Weapon shots follow later from ShipModel.AdvanceTime.
	/// </summary>
	public DroneModel ExecuteActivation(ShipModel enemy, ETargetType _targetType, int _targetId, int newDroneId, DeltaState ds)
	{
		ShipModel ship = parentShip;
		DroneModel launched = null;
		PayActivation();
		Activate(_targetId, _targetType);
		ApplyActivationEffects();

		if (ds != null)
		{
			ds.owner = owner;
			ds.subjectId = roomId;
			ds.targetId = _targetType == ETargetType.SHIP ? -1 : _targetId;
			bool ownTarget = roomData.targeting == RoomData.ETargetingType.PLAYER_ROOM || roomData.targeting == RoomData.ETargetingType.PLAYER_SHIP;
			ds.targetUserId = (ownTarget || enemy == null) ? owner : enemy.owner;
		}

		switch (roomData.type)
		{
			case RoomData.ERoomType.SUPPORT:
			{
				RoomData.SupportData s = roomData.support;
				if (s == null)
				{
					break;
				}
				if (s.shield > 0)
				{
					ship.AddShield(s.shield, ds);
				}
				if (s.flares > 0)
				{
					ship.AddFlares(s.flares, ds);
				}
				if (s.repair > 0)
				{
					if (_targetType == ETargetType.SHIP)
					{
						int missing = ship.maxHP - ship.currentHP;
						if (missing > 0)
						{
							ship.OnChangeHealth(Mathf.Min(missing, s.repair), ds);
						}
					}
					else
					{
						RoomModel target = ship.GetRoomById(_targetId);
						if (target == null || target.roomData.IsEmpty() || target.IsSpecial())
						{
							target = GetMostDamagedRoom(ship, false);
						}
						if (target != null)
						{
							target.Repair(s.repair, ds);
						}
					}
				}
				break;
			}
			case RoomData.ERoomType.DRONE:
			{
				if (roomData.drone != null)
				{
					launched = new DroneModel(this, newDroneId);
					ship.drones.Add(launched);
					if (ds != null)
					{
						ds.AddUser(owner);
						ds.usersDelta[owner].AddDroneHP(launched.droneId, launched.currentHP);
					}
				}
				break;
			}
		}

		if (IsSpecial() && roomData.special != null)
		{
			RoomData.SpecialData special = roomData.special;
			if (special.specialStrikeDamage > 0 && enemy != null)
			{
				enemy.DamageShip(special.specialStrikeDamage, null, ds);
			}
			if (special.specialHullHPPenalty > 0)
			{
				ship.OnChangeHealth(-special.specialHullHPPenalty, ds);
			}
		}
		return launched;
	}
	#endregion

	#region Time
	/// <summary>
	/// Runs the stun, burning, charging and unloading timers; an active special with a repair
	/// rate heals its ship's living rooms once a second.
	/// </summary>
	public void UpdateTime(float time, List<DeltaState> deltas)
	{
		if (stunTime > 0)
		{
			stunTime -= time;
			if (stunTime < 0)
			{
				stunTime = 0;
			}
		}

		if (burningTime > 0)
		{
			float step = Mathf.Min(time, burningTime);
			burningTime -= time;
			burningTick += step;
			while (burningTick >= 1.0f)
			{
				burningTick -= 1.0f;
				if (currentHP > 0)
				{
					Damage(burningDPS, null);
				}
			}
			if (burningTime <= 0)
			{
				burningTime = 0;
				burningTick = 0;
			}
		}

		if (activated)
		{
			if (chargeTime > 0)
			{
				chargeTime -= time;
				if (chargeTime < 0)
				{
					unloadTime += -chargeTime;
					chargeTime = 0;
				}
			}
			else
			{
				unloadTime += time;
			}

			if (IsSpecial() && roomData.special != null && roomData.special.specialRepairRate > 0 && parentShip != null)
			{
				repairTick += time;
				while (repairTick >= 1.0f)
				{
					repairTick -= 1.0f;
					for (int i = 0, c = parentShip.rooms.Count; i < c; i++)
					{
						RoomModel room = parentShip.rooms[i];
						if (!room.roomData.IsEmpty() && !room.IsSpecial() && room.currentHP > 0)
						{
							room.Repair(roomData.special.specialRepairRate, null);
						}
					}
				}
			}
		}
	}
	#endregion

	#region Damage
	/// <summary>
	/// Takes HP (never below 0), records the change in ds and re-applies the ship's shield and
	/// flare caps, which drop when a support room dies.
	/// </summary>
	public void Damage(int amount, DeltaState ds)
	{
		if (amount <= 0 || roomData == null)
		{
			return;
		}
		int last = currentHP;
		currentHP -= amount;
		if (currentHP < 0)
		{
			currentHP = 0;
		}
		if (ds != null && currentHP != last)
		{
			ds.AddUser(owner);
			ds.usersDelta[owner].AddRoomHP(roomId, currentHP - last);
		}
		CheckShipCaps(ds);
	}

	/// <summary>
	/// Adds HP up to the room's max and records the change in ds.
	/// </summary>
	public void Repair(int amount, DeltaState ds)
	{
		if (amount <= 0 || roomData == null)
		{
			return;
		}
		int last = currentHP;
		currentHP = Mathf.Min(GetMaxHP(), currentHP + amount);
		if (ds != null && currentHP != last)
		{
			ds.AddUser(owner);
			ds.usersDelta[owner].AddRoomHP(roomId, currentHP - last);
		}
	}

	/// <summary>
	/// Applies an HP change reported by the authority as it is (kept within 0 and max).
	/// </summary>
	public void ApplyHP(int change)
	{
		currentHP = Mathf.Clamp(currentHP + change, 0, GetMaxHP());
	}

	public void Stun(float duration)
	{
		if (duration > 0)
		{
			stunTime = Mathf.Max(stunTime, duration);
		}
	}

	public void Burn(float duration, int dps)
	{
		if (duration > 0 && dps > 0)
		{
			burningTime = Mathf.Max(burningTime, duration);
			burningDPS = dps;
		}
	}

	/// <summary>
	/// Stun and burning that a weapon hit leaves on this room.
	/// </summary>
	public void ApplyWeaponEffects(RoomData.WeaponData weapon)
	{
		if (weapon != null)
		{
			Stun(weapon.stunDuration);
			Burn(weapon.burningDuration, weapon.burningDPS);
		}
	}

	/// <summary>
	/// The authority re-applies the caps through the ship (recording them); a client copy only
	/// caps its own local damage, the authority's reports carry the rest.
	/// </summary>
	private void CheckShipCaps(DeltaState ds)
	{
		if (parentShip == null || roomData.support == null)
		{
			return;
		}
		if (workingMode == ModelMode.MasterServer)
		{
			parentShip.CheckShieldLimit(ds);
			parentShip.CheckFlaresLimit(ds);
		}
		else
		{
			int maxShield = parentShip.GetMaxShield();
			if (parentShip.currentShield > maxShield)
			{
				parentShip.currentShield = maxShield;
			}
			int maxFlares = parentShip.GetMaxFlares();
			if (parentShip.currentFlares > maxFlares)
			{
				parentShip.currentFlares = maxFlares;
			}
		}
	}
	#endregion

	#region Shooting
	/// <summary>
	/// Fires one shot at the current target: the accurate shot (damageAccurateShot) or, when
	/// randomShot is set, one of the random shots (damageRandomShot). The shot is recorded in ds.
	/// </summary>
	public void ExecuteShoot(ShipModel enemy, bool randomShot, DeltaState ds)
	{
		RoomData.WeaponData weapon = roomData != null ? roomData.weapon : null;
		if (weapon == null || enemy == null)
		{
			return;
		}
		int damage = randomShot ? weapon.damageRandomShot : weapon.damage;
		damage = GetBoostedDamage(parentShip, damage);

		if (targetType == ETargetType.UNDEFINED)
		{
			if (roomData.targeting == RoomData.ETargetingType.OPPONENT_HULL)
			{
				targetType = ETargetType.SHIP;
			}
			else
			{
				List<RoomModel> alive = enemy.GetRoomsAlive();
				if (alive.Count > 0)
				{
					targetType = ETargetType.ROOM;
					targetId = alive[ShipModel.weaponTargetRandom.Next(0, alive.Count)].roomId;
				}
				else
				{
					targetType = ETargetType.SHIP;
				}
			}
		}

		if (ds != null)
		{
			ds.owner = owner;
			ds.subjectId = roomId;
			ds.targetUserId = enemy.owner;
			ds.targetId = targetType == ETargetType.SHIP ? -1 : targetId;
		}
		ResolveHit(parentShip, weapon, damage, enemy, targetType, targetId, ds);
	}

	/// <summary>
	/// While the attacker's special with a damage increment is active, damage grows by that
	/// percent: 20 turns 10 into 12.
	/// </summary>
	public static int GetBoostedDamage(ShipModel attacker, int damage)
	{
		if (damage < 0)
		{
			damage = 0;
		}
		RoomModel special = attacker != null ? GetShipSpecial(attacker) : null;
		if (special != null && special.IsActivated() && special.roomData.special != null && special.roomData.special.specialDamageIncrement > 0)
		{
			damage += damage * special.roomData.special.specialDamageIncrement / 100;
		}
		return damage;
	}

	/// <summary>
	/// The hit rules. A blockable shot is stopped by one of the enemy's flares with chance
	/// damageForFlaresPercent. Otherwise the attacker may roll a critical, and the shield takes
	/// its share unless the shot is piercing. A living room takes the rest when the weapon damages
	/// rooms (or names neither rooms nor hull) and gets its stun and burning; the hull takes it
	/// when the weapon damages the hull, when the room is already destroyed, or for hull shots.
	/// Drones take the whole damage. A hit that gets through drains energyDischarge.
	/// </summary>
	public static void ResolveHit(ShipModel attacker, RoomData.WeaponData weapon, int damage, ShipModel enemy, ETargetType type, int id, DeltaState ds)
	{
		if (damage < 0)
		{
			damage = 0;
		}
		if (weapon.blockable && enemy.currentFlares > 0 && enemy.flaresRandom.random() <= enemy.damageForFlaresPercent)
		{
			enemy.AddFlares(-1, ds);
			return;
		}
		bool critical = attacker != null && attacker.shipData != null && attacker.IsCritical();
		if (critical)
		{
			damage *= CRITICAL_MULTIPLIER;
		}
		if (ds != null)
		{
			ds.critical = critical;
		}

		switch (type)
		{
			case ETargetType.DRONE:
			{
				DroneModel drone = enemy.GetDroneById(id);
				if (drone != null && drone.currentHP > 0)
				{
					drone.Damage(damage, ds);
				}
				break;
			}
			case ETargetType.ROOM:
			{
				RoomModel room = enemy.GetRoomById(id);
				int passed = weapon.piercing ? damage : enemy.CheckShield(damage, ds);
				if (room != null && !room.roomData.IsEmpty() && room.currentHP > 0)
				{
					if (weapon.damageToRoom || !weapon.damageToHull)
					{
						room.Damage(passed, ds);
					}
					if (weapon.damageToHull)
					{
						enemy.DamageShip(passed, null, ds);
					}
					room.ApplyWeaponEffects(weapon);
				}
				else
				{
					enemy.DamageShip(passed, null, ds);
				}
				break;
			}
			default:
			{
				int passed = weapon.piercing ? damage : enemy.CheckShield(damage, ds);
				enemy.DamageShip(passed, null, ds);
				break;
			}
		}

		if (weapon.energyDischarge > 0)
		{
			enemy.DischargeEnergy(weapon.energyDischarge);
		}
	}
	#endregion

	#region Helpers
	/// <summary>
	/// The ship's special room, which sits at rooms[0], or null.
	/// </summary>
	public static RoomModel GetShipSpecial(ShipModel ship)
	{
		if (ship != null && ship.rooms.Count > 0 && ship.rooms[0].IsSpecial())
		{
			return ship.rooms[0];
		}
		return null;
	}

	/// <summary>
	/// The non-empty, non-special room missing the largest share of its HP (lowest id on ties),
	/// or null when all are whole. aliveOnly skips destroyed rooms.
	/// </summary>
	public static RoomModel GetMostDamagedRoom(ShipModel ship, bool aliveOnly)
	{
		RoomModel best = null;
		float bestRatio = 1.0f;
		for (int i = 0, c = ship.rooms.Count; i < c; i++)
		{
			RoomModel room = ship.rooms[i];
			int max = room.GetMaxHP();
			if (room.roomData.IsEmpty() || room.IsSpecial() || max <= 0 || room.currentHP >= max)
			{
				continue;
			}
			if (aliveOnly && room.currentHP <= 0)
			{
				continue;
			}
			float ratio = (float)room.currentHP / max;
			if (best == null || ratio < bestRatio)
			{
				best = room;
				bestRatio = ratio;
			}
		}
		return best;
	}
	#endregion
}
