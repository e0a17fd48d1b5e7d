/*
 * Holds one ship's battle state (HP, energy, shield, flares, rooms, drones), built from a ShipData
 * and advanced in time steps. Simulation copies come from GetClone via a static pool and go back
 * through DisposeClone. Clones copy the seeds of both ServerRandom fields, so they replay the same
 * critical and flare rolls. AdvanceTime regenerates energy, updates rooms, fires activated weapons
 * at the enemy ship and runs drones, recording changes into optional DeltaState entries. Most
 * clamps apply only when workingMode is MasterServer.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ShipModel : BaseModel
{
	#region Constructors
	public ShipModel()
	{		
		// Seeds both generators from the clock's tick count; GetClone later overwrites these seeds
		// with the source ship's.
		criticalChangeRandom.setSeed(DateTime.Now.Ticks);
		flaresRandom.setSeed(DateTime.Now.Ticks);
	}

	/// <summary>
	/// Does not chain to the parameterless constructor, so setSeed is not called on this path.
	/// </summary>
	public ShipModel(ShipData data)
	{
		shipData = data;
		RestoreFromData();
	}
	#endregion

	#region Data
	/// <summary>
	/// GetClone copies this reference, so every clone shares one ShipData and writes through
	/// SaveShipData or ReplaceWithNextSpecial reach it.
	/// </summary>
	public ShipData				shipData;
	public int					maxHP;
	public float				currentEnergy;
	public float				maxEnergy;
	public float				energyRenegerationRate;
	public int					currentShield;
	public int					currentFlares;
	/// <summary>
	/// Fraction of incoming damage sent against the shield in CheckShield; 1.0 sends all of it.
	/// calculateDamagesForShieldAndFlaresPercent can replace it.
	/// </summary>
	public float				damageForShieldPercent = 1.0f;
	public float				damageForFlaresPercent = 1.0f;
	public List<RoomModel>		rooms = new List<RoomModel>();
	public List<DroneModel>		drones = new List<DroneModel>();
	public ServerRandom 		criticalChangeRandom = new ServerRandom();
	public ServerRandom			flaresRandom = new ServerRandom();
	public string				nextSpecialEffect = string.Empty;
	public static Pool<ShipModel>	pool = new Pool<ShipModel>();
	/// <summary>
	/// These static generators are not carried into clones, unlike the two ServerRandom fields.
	/// </summary>
	public static System.Random weaponTargetRandom = new System.Random();
	public static System.Random specialRandom = new System.Random();
	#endregion

	#region Restore & Save Data
	/// <summary>
	/// Only HP and maxima come from data; energy, shield and flares always start at zero.
	/// "energyGenRate" is read with 1 passed as the fallback argument.
	/// </summary>
	void RestoreFromData()
	{
		// Save MaxHP
		maxHP = shipData.maxHP;

		// Save Energy
		maxEnergy = shipData.maxEnergy;
		currentHP = shipData.currentHP;
		currentEnergy = 0;

		// Energy renegeration rate.
		energyRenegerationRate = shipData.shipDefinition.GetAsFloat ("energyGenRate", 1);

		// Shield + initial shield
		currentShield = 0;

		// Flares
		currentFlares = 0;
	}
	
	/// <summary>
	/// Only HP is written back; energy, shield and flares exist only for the battle.
	/// </summary>
	public void SaveShipData()
	{
		shipData.SetHP(currentHP);
	}
	#endregion

	#region Clone
	/// <summary>
	/// Copies scalar state and deep-clones rooms and drones, pointing each clone's parentShip at
	/// the new ship. The lists are cleared first so a reused pooled ship keeps nothing from earlier
	/// use. Copying the current seeds makes the clone's next random rolls match this ship's.
	/// </summary>
	public ShipModel GetClone()
	{
		// CloneShip
		ShipModel newShip = pool.GetFromPool();
		newShip.shipData = this.shipData;
		newShip.currentHP = currentHP;
		newShip.maxHP = maxHP;
		newShip.currentEnergy = currentEnergy;
		newShip.maxEnergy = maxEnergy;
		newShip.currentShield = currentShield;
		newShip.currentFlares = currentFlares;
		newShip.energyRenegerationRate = energyRenegerationRate;
		newShip.owner = owner;
		newShip.workingMode = workingMode;
		newShip.damageForFlaresPercent = damageForFlaresPercent;
		newShip.damageForShieldPercent = damageForShieldPercent;
		newShip.nextSpecialEffect = nextSpecialEffect;

		int numRooms = 0;
		// Clone Rooms
		numRooms = rooms.Count;
		newShip.rooms.Clear();
		for(int i=0; i<numRooms; i++)
		{
			RoomModel roomClone = rooms[i].GetClone();
			roomClone.parentShip = newShip;
			newShip.rooms.Add(roomClone);
		}

		// Clone drones
		numRooms = drones.Count;
		newShip.drones.Clear();
		for(int i=0; i<numRooms; i++)
		{
			DroneModel droneClone = drones[i].GetClone();
			droneClone.parentShip = newShip;
			newShip.drones.Add(droneClone);
		}

		// Set current random seed
		newShip.criticalChangeRandom.setSeed (criticalChangeRandom.getCurrentSeed ());
		newShip.flaresRandom.setSeed(flaresRandom.getCurrentSeed());
	
		return newShip;
	}

	/// <summary>
	/// Returns every room and drone clone, then this ship, to their pools. Use this only on ships
	/// from GetClone, and do not touch the ship afterwards.
	/// </summary>
	public void DisposeClone()
	{
		int numRooms = this.rooms.Count;
		for(int i=0; i<numRooms; i++) rooms[i].DisposeClone();
		this.rooms.Clear();
		numRooms = this.drones.Count;
		for(int i=0; i<numRooms; i++) drones[i].DisposeClone();
		this.drones.Clear();
		ShipModel.pool.ReturnToPool(this);
	}
	#endregion

	#region States Update
	/// <summary>
	/// Example: rate 2 over 0.5 seconds adds 1 energy, capped at maxEnergy by AddEnergy. Nothing
	/// floors the result, so a negative input can push energy below zero.
	/// </summary>
	public void AdvanceEnergy(float time)
	{
		AddEnergy (time * energyRenegerationRate);
	}

	public void AddEnergy(float energy)
	{
		currentEnergy += energy;
		if(currentEnergy > maxEnergy) currentEnergy = maxEnergy;
	}

	/// <summary>
	/// The cap applies only on MasterServer. The delta records the real change after clamping, e.g.
	/// shield 8, max 10, amount 5 ends at 10 with a delta of +2.
	/// </summary>
	public void AddShield(int ammount, DeltaState ds = null)
	{
			int previousShield = currentShield;
			currentShield += ammount;
			if(workingMode == ModelMode.MasterServer && currentShield > GetMaxShield())
				currentShield = GetMaxShield();
			if(previousShield != currentShield && ds != null)
			{
				ds.AddUser(owner);
				ds.usersDelta[owner].shield += currentShield - previousShield;
			}
	}

	/// <summary>
	/// Same pattern as AddShield, capped by GetMaxFlares.
	/// </summary>
	public void AddFlares(int ammount, DeltaState ds = null)
	{
			int lastFlares = currentFlares;
			currentFlares += ammount;
			if(workingMode == ModelMode.MasterServer && currentFlares > GetMaxFlares())
				currentFlares = GetMaxFlares();
			if(lastFlares != currentFlares && ds != null)
			{
				ds.AddUser(owner);
				ds.usersDelta[owner].flare += currentFlares - lastFlares;
			}
	}

	// Return Booleans
	public bool IsRoomEnergyReady(RoomModel r)
	{
		bool res = false;
		if(r != null)
			res = currentEnergy >= r.cost;
		return res;
	}

	/// <summary>
	/// A room must be alive, not stunned and not already active. Special rooms need loading of at
	/// least 1.0 instead of energy. Others need energy at least equal to their cost. Drone and
	/// support rooms must also report IsUseful. No energy is spent here.
	/// </summary>
	public bool IsRoomReady(RoomModel r)
	{
		bool res = false;
		if(r != null && r.currentHP > 0 && !r.IsStunned() && !r.IsActivated())
		{
			// Special case, don't check cost or resources
			if(r.roomData.IsSpecial())
				res = r.GetLoading() >= 1.0f;
			// Otherwise check energy
			else
				res = currentEnergy >= r.cost;
			// Check special energy reqs
			if(res)
			{
				switch(r.roomData.type)
				{
					// Drone, max number of alive drones
					case RoomData.ERoomType.DRONE:
						res = r.IsUseful();
						break;
					// Support, not at max shield or flares
					case RoomData.ERoomType.SUPPORT :
						res = r.IsUseful();
						break;
				}
			}
		}
		return res;
	}

	/// <summary>
	/// Returns at the first ready room of the requested type; ANY matches every room.
	/// </summary>
	public bool IsAnyRoomReady(RoomData.ERoomType _type)
	{
		bool res = false;
		if(rooms != null)
		{
			int numRooms = rooms.Count;
			for(int i=0; i<numRooms && !res; i++)
			{			
				// If we're asking for ANY, check it
				if(_type == RoomData.ERoomType.ANY || rooms[i].roomData.type == _type)
				{
					res = IsRoomReady(rooms[i]);
					if(res)
					{
						Debug.Log(rooms[i].roomData.sku);
					}
				}
			}
		}
		return res;
	}

	public bool IsSomethingToRepair()
	{
		for(int i=0, c = rooms.Count; i < c; i++)
		{
			RoomModel room = rooms[i];
			if(room.currentHP < room.GetMaxHP())
			{
				return true;
			}
		}
		return false;
	}

	public DroneModel GetDroneById(int dronId)
	{
		for(int i=0, c = drones.Count; i<c; i++)
		{
			if(drones[i].droneId == dronId)
				return drones[i];
		}
		return null;
	}

	public RoomModel GetRoomById(int roomId)
	{
		for(int i=0, c = rooms.Count; i < c; i++)
		{
			if(rooms[i].roomId == roomId)
				return rooms[i];
		}
		return null;
	}

	/// <summary>
	/// Returns the damage that reaches the hull. On MasterServer, damage times
	/// damageForShieldPercent (truncated) goes against the shield, the remainder bypasses it, and
	/// any shield overflow joins it. Example: damage 10, percent 0.6, shield 4 gives damageToShip 6
	/// and damageToShield 4, removes 4 from the shield with 2 overflowing, returns 4 + 2 = 6 and
	/// leaves the shield at 0.
	/// </summary>
	public int CheckShield(int  damage, DeltaState ds = null)
	{
		if(currentShield <= 0)
			return damage;
		if(workingMode == ModelMode.MasterServer)
		{
			// Calculate delta damages
			int damageToShip = (int)(damage * damageForShieldPercent);
			int damageToShield = damage - damageToShip;
			// Take from shield
			int removedFromShield = Mathf.Min(currentShield, damageToShip);
			// Rest of damage to ship
			int offShieldToShip = Mathf.Max(0, (damageToShip - currentShield));
			// Remove from shield (won't go below 0 due to the Min above)
			currentShield -= removedFromShield;	
			// Deltastate update
			if(removedFromShield > 0 && ds != null)
			{
				ds.AddUser(owner);
				ds.usersDelta[owner].shield = - removedFromShield;
			}
			// damage in ship is weapon damage not tanked by shield, plus the rest off the shield
			return (damageToShield + offShieldToShip);
		}
		else
		{
			// Safe old damage
			int oldDamage = damage;

			// Get damage for ship
			damage -= currentShield;
			if(damage < 0) damage = 0;
			
			// Remove shield
			currentShield = currentShield - oldDamage;
			return damage;
		}
	}

	/// <summary>
	/// health is a signed change, negative for damage. HP floors at 0 only on MasterServer. When a
	/// DeltaState is given it always receives the real change, even zero.
	/// </summary>
	public void OnChangeHealth( int health, DeltaState ds = null)
	{
		int lastHealth = currentHP;
		currentHP += health;
		if(workingMode == ModelMode.MasterServer && currentHP < 0)
			currentHP = 0;
		if(ds != null)
		{
			ds.AddUser(owner);
			ds.usersDelta[owner].shipHP += currentHP - lastHealth;
		}
	}

	/// <summary>
	/// Zero or negative discharges are ignored; the floor at 0 applies only on MasterServer.
	/// </summary>
	public void DischargeEnergy(float energyDischarge)
	{
		if(energyDischarge > 0)
		{
			currentEnergy -= energyDischarge;
			if(workingMode == ModelMode.MasterServer && currentEnergy < 0)
				currentEnergy = 0;
		}
	}
	
	/// <summary>
	/// Sums the shield capacity of support rooms. With checkRoomHasHP set, destroyed rooms add
	/// nothing, e.g. rooms giving 5 and 3 with the second destroyed yield 5.
	/// </summary>
	public int GetMaxShield(bool checkRoomHasHP = true)
	{
		int maxShield = 0;
		for (int i = 0, c = rooms.Count; i < c; i++) 
		{
			RoomModel room = rooms[i];
			if (room.roomData.support != null && room.roomData.support.shield > 0)
			{
				if (!checkRoomHasHP || room.currentHP > 0)
				{
					maxShield += room.roomData.support.shield;
				}
			}
		}
		return maxShield;
	}
	
	/// <summary>
	/// Pulls the shield down to the current cap, for example after a shield room dies, and records
	/// the drop.
	/// </summary>
	public void CheckShieldLimit(DeltaState ds = null)
	{
		int lastShield = currentShield;
		if(workingMode == ModelMode.MasterServer && currentShield > GetMaxShield())
			currentShield = GetMaxShield();
		if(lastShield != currentShield && ds != null)
		{
			ds.AddUser(owner);
			ds.usersDelta[owner].shield += currentShield - lastShield;
		}
	}

	
	/// <summary>
	/// ANY category, ANY type and a null or empty name each act as wildcards; only rooms with HP
	/// above 0 match.
	/// </summary>
	public bool IsRoomAlive(RoomData.ERoomCategory _category, RoomData.ERoomType _type, string _name)
	{
		for(int i=0, c = rooms.Count; i < c; i++) 
		{
			RoomModel room = rooms[i];
			if(room.roomData.category == _category || _category == RoomData.ERoomCategory.ANY)
			{
				if(room.roomData.type == _type || _type == RoomData.ERoomType.ANY)
				{
					if(room.currentHP > 0)
					{
						if(room.roomData.name == _name || string.IsNullOrEmpty(_name)) // Specific room type
						{
							return true;
						}
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Same rule as GetMaxShield, applied to flare capacity.
	/// </summary>
	public int GetMaxFlares(bool checkRoomHasHP = true)
	{
		int maxFlares = 0;
		for (int i = 0, c = rooms.Count; i < c; i++) 
		{
			RoomModel room = rooms[i];
			if (room.roomData.support != null && room.roomData.support.flares > 0)
			{
				if (!checkRoomHasHP || room.currentHP > 0)
				{
					maxFlares += room.roomData.support.flares;
				}
			}
		}
		return maxFlares;
	}
	
	/// <summary>
	/// Unlike CheckShieldLimit, this clamps in every working mode.
	/// </summary>
	public void CheckFlaresLimit(DeltaState ds = null)
	{
		int lastFlares = currentFlares;
		if(currentFlares > GetMaxFlares())
			currentFlares = GetMaxFlares();
		if(lastFlares != currentFlares && ds != null)
		{
			ds.AddUser(owner);
			ds.usersDelta[owner].flare = currentFlares - lastFlares;
		}
	}

	public bool HasRoomsAlive()
	{
		int numRooms = rooms.Count;
		// Loop starts at 1 to skip 1st empty room
		for(int i=1; i<numRooms; i++)
		{
			if(!rooms[i].roomData.IsEmpty() && rooms[i].currentHP > 0)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Built from GetValidTargetRooms, so special rooms are never included.
	/// </summary>
	public List<RoomModel> GetRoomsAlive()
	{
		List<RoomModel> res = new List<RoomModel>();
		foreach(RoomModel room in GetValidTargetRooms())
		{
			if(!room.roomData.IsEmpty() && room.currentHP > 0)
			{
				res.Add(room);
			}
		}
		return res;
	}

	public bool HasSpecialRoom()
	{
		bool res = false;
		for(int i = 0, c = rooms.Count; i < c && !res; i++)
			res = rooms[i].IsSpecial();
		return res;
	}
	#endregion

	#region Time Advancing
	/// <summary>
	/// While the ship data is REPAIRING, HP is reread from it on each call.
	/// </summary>
	public void UpdateTime(float time)
	{
			if(shipData.CurrentState == ShipData.EState.REPAIRING)
				currentHP = shipData.currentHP;
	}

	/// <summary>
	/// Order matters: energy regenerates first, then each room updates its timers before weapon
	/// logic runs, then drones act. When deltas is non-null, each shot or bomb appends its own
	/// pooled DeltaState tagged with an origin.
	/// </summary>
	public void AdvanceTime(float time, ShipModel enemyShip, List<DeltaState> deltas = null)
	{
		// Run timers on energy
		this.currentEnergy += this.energyRenegerationRate * time;
		if(this.currentEnergy > this.maxEnergy) this.currentEnergy = this.maxEnergy;
		
		// Rooms
		for (int i = 0; i < rooms.Count; i++)
		{
			RoomModel actualRoom = rooms[i];
			actualRoom.UpdateTime(time, deltas);
			// Subroom updates
			switch(actualRoom.roomData.type)
			{
				case RoomData.ERoomType.WEAPON:
				{
					if(actualRoom.activated)
					{
						if(actualRoom.currentHP > 0)
						{
							if(!actualRoom.IsCharging())
							{
								// First shoot?
								if(actualRoom.firstShoot)
								{
									DeltaState firstShootDelta = null;
									if(deltas != null)
									{
										firstShootDelta = DeltaState.pool.GetFromPool();
										firstShootDelta.origin = GameMessage.Delayed.DelayedOrigin.WEAPON_INIT;
										deltas.Add(firstShootDelta);
									}
									// Execute first shoot
									actualRoom.ExecuteShoot(enemyShip, false, firstShootDelta);
									actualRoom.firstShoot = false;
								}
								
								// numAlreadyShoot counts shots already fired, so only newly due
								// ones run, e.g. 1 fired and 3 due fires two, then stores 3.
								int numShoots = actualRoom.GetCurrentNumShoots();
								for(int t = actualRoom.numAlreadyShoot; t < numShoots; t++)
								{
									// Find any valid target
									int targetIndex = -1;
									// Target indices cover the valid enemy rooms first, then the
									// enemy drones after them. OPPONENT_ALL picks over both;
									// OPPONENT_GROUP stays on rooms while targetId is below the
									// room count, otherwise drones. Example: 4 valid rooms and 2
									// drones, index 5 selects drones[1].
									List<RoomModel> validTargets = enemyShip.GetValidTargetRooms();
									if(actualRoom.roomData.targeting == RoomData.ETargetingType.OPPONENT_ALL)
									{
										targetIndex = weaponTargetRandom.Next(0, validTargets.Count + enemyShip.drones.Count);
									}
									else if(actualRoom.roomData.targeting == RoomData.ETargetingType.OPPONENT_GROUP)
									{
										// If targetting rooms, pick room from rooms (minus the first empty room)
										if(actualRoom.targetId < enemyShip.rooms.Count)
										{
											targetIndex = weaponTargetRandom.Next(0, validTargets.Count);
										}
										// Otherwise pick drone from drones
										else
										{
											targetIndex = weaponTargetRandom.Next(0, enemyShip.drones.Count) + validTargets.Count;
										}
	
									}
									if(targetIndex < validTargets.Count)
									{
										// Room target
										actualRoom.targetId = validTargets[targetIndex].roomId;
										actualRoom.targetType = RoomModel.ETargetType.ROOM;
									}
									else
									{
										// Drone target
										actualRoom.targetId = enemyShip.drones[targetIndex - validTargets.Count].droneId;
										actualRoom.targetType = RoomModel.ETargetType.DRONE;
									}
									// Shoot previous target (or create delta)
									DeltaState subsequentShootDelta = null;
									if(deltas != null)
									{
										subsequentShootDelta = DeltaState.pool.GetFromPool();
										subsequentShootDelta.origin = GameMessage.Delayed.DelayedOrigin.WEAPON_SHOOT;
										deltas.Add(subsequentShootDelta);
									}
									// Execute sub shoots
									actualRoom.ExecuteShoot(enemyShip, true, subsequentShootDelta);
								}
								actualRoom.numAlreadyShoot = numShoots;
								
								// If loading is finished, deactivate (stops unloading)
								if(actualRoom.IsUnloadingFinished())
								{
									actualRoom.Deactivate();
								}
							}
						}
						// If destroyed, stop shooting
						else if (actualRoom.activated)
						{
							actualRoom.Deactivate();
						}
					}
					break;
				}
				default:
				{
					// Non-weapon rooms are only deactivated once unloading finishes.
					if(actualRoom.IsUnloadingFinished())
					{
						actualRoom.Deactivate();
					}
					break;
				}
			}
		}

		// Go backwards to allow deleting without checking
		int droneIndex = drones.Count - 1;
		// Reads rooms[0], so the list must be non-empty. While room 0 is an activated kamikaze
		// special, every drone takes the destroy branch and each first deals kamikazeDroneDamage
		// to the enemy ship.
		bool ship_sucecumbs_due_to_kamikaze = rooms[0].IsActivated() && rooms[0].roomData.special.IsKamikaze();
		int kamikazeShipDroneDamage = rooms[0].roomData.special.kamikazeDroneDamage;
		for(int i = droneIndex; i >= 0; i--)
		{
			DroneModel drone = drones[i];
			drone.UpdateTime(time, deltas);
			if(drone.currentHP > 0 && !ship_sucecumbs_due_to_kamikaze)
			{
				// Attack update
				if(drone.droneData.isAttack)
					drone.AdvanceAttackDrone(enemyShip, deltas);
				
				// Repair update
				if(drone.droneData.isRepair)
					drone.RepairRoom(deltas);
			}
			// Destroy if no life
			else
			{
				// Deal bomb damage to ship
				if(ship_sucecumbs_due_to_kamikaze)
				{
					DeltaState bombDelta = null;
					if(deltas != null)
					{
						bombDelta = DeltaState.pool.GetFromPool();
						bombDelta.origin = GameMessage.Delayed.DelayedOrigin.SPECIAL_BOMB;
						bombDelta.owner = drone.owner;
						bombDelta.subjectId = drone.droneId;
						bombDelta.AddUser(drone.owner);
						// Records the drone losing all its remaining HP.
						bombDelta.usersDelta[drone.owner].dronesHP[drone.droneId] = -drone.currentHP; 
						deltas.Add(bombDelta);
					}
					enemyShip.DamageShip(kamikazeShipDroneDamage, null, bombDelta);
				}
				// Destroy
				drones.Remove(drone);
				drone.DisposeClone();
			}
		}
	}

	// Received command from another ship
	public void DamageShip(int baseDamage, RoomData.WeaponData weapon, DeltaState ds = null)
	{
		// Execute everything on health and deltastate
		OnChangeHealth(- baseDamage, ds);
		if(weapon != null)
		{
			// If damaging, apply enemy shot hitting effects (rare)
			DischargeEnergy(weapon.energyDischarge);
		}
	}
	#endregion

	#region Workflow Handlers
	// Set the working mode (client/server) to operate in
	public void SetWorkingMode(ModelMode mode)
	{
		workingMode = mode;
		for(int i=0; i<rooms.Count; i++)
		{
			rooms[i].workingMode = mode;
		}
		for(int i=0; i<drones.Count; i++)
		{
			drones[i].workingMode = mode;
		}
	}
	
	// Utils for damaging steps
	public bool IsCritical()
	{
		return criticalChangeRandom.random() <= shipData.criticalShipChance;
	}
	#endregion
	
	#region Rooms
	// Make "fake" empty rooms
	public void FillRoomsWithEmpties ()
	{
		if(rooms.Count < shipData.maxDefenseRooms + shipData.maxAttackRooms)
		{
			int i = 1; // Skip 1st empty
			// Add room holes on [i] keeping the index of attack rooms (0-maxCount)
			for(; i < shipData.maxAttackRooms + 1; i++)
			{
				if(rooms.Count <= i)
				{
					// Attack room
					var room = new RoomModel(RoomData.CreateRoomData("empty_001"));
					rooms.Add (room);
				}
				else
				{
					if(rooms[i].roomData.category == RoomData.ERoomCategory.DEFENSE)
					{
						// Attack room
						var room = new RoomModel(RoomData.CreateRoomData("empty_001"));
						rooms.Insert (i, room);
					}
				}
			}
			for(; i < shipData.maxAttackRooms + shipData.maxDefenseRooms + 1; i++)
			{
				// Add room holes on [i] keeping the index of defense rooms (0-maxCount)
				if(rooms.Count <= i)
				{
					var room = new RoomModel(RoomData.CreateRoomData("empty_002"));
					rooms.Add (room);
				}
			}
			// Assign identifier
			for(int i2 = 0; i2 < rooms.Count; i2++)
			{
				rooms[i2].roomId = i2;
			}
		}
	}
	
	public bool isRoomRepairingByDrone(int roomId)
	{
		foreach(DroneModel drone in drones)
		{
			if(drone.assignedRoom == roomId)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Skips empty and special rooms and builds a new list on each call, including once per shot in
	/// AdvanceTime.
	/// </summary>
	public List<RoomModel> GetValidTargetRooms()
	{
		List<RoomModel> res = new List<RoomModel>();
		// Skip empty and special rooms
		for(int i = 0; i < rooms.Count; i++)
		{
			if(!rooms[i].roomData.IsEmpty())
			{
				if(!rooms[i].roomData.IsSpecial())
					res.Add(rooms[i]);
			}
		}
		return res;
	}

	/// <summary>
	/// Each percent becomes the highest value among support rooms providing that resource; with
	/// none, the previous value (default 1.0) stays.
	/// </summary>
	public void calculateDamagesForShieldAndFlaresPercent()
	{
		float shield = 0.0f;
		float flares = 0.0f;
		foreach(RoomModel room in rooms)
		{
			if(room.roomData.support != null)
			{
				if(room.roomData.support.shield > 0)
					shield = Mathf.Max(shield, room.roomData.support.damageForShieldPercent);
				if(room.roomData.support.flares > 0)
					flares = Mathf.Max(flares, room.roomData.support.damageForFlaresPercent);
			}
		}

		if(shield > 0)
			damageForShieldPercent = shield;
		if(flares > 0)
			damageForFlaresPercent = flares;
	}
	#endregion

	#region Special Things
	/// <summary>
	/// Feeds a uniform draw in [0, 1) to RandomSpecial. A null result clears the pending special.
	/// </summary>
	public void PrepareNextSpecial()
	{
		var special = shipData.RandomSpecial((float)specialRandom.NextDouble());
		if(special != null)
		{
			nextSpecialEffect = special.sku;
		}
		else
		{
			nextSpecialEffect = string.Empty;
		}
	}

	/// <summary>
	/// Resolves the pending sku from the ship's own specials first, otherwise by creating room
	/// data. Room 0 and shipData.rooms[0] are both updated so saved data matches; an empty sku with
	/// no match leaves room 0 unchanged.
	/// </summary>
	public void ReplaceWithNextSpecial()
	{
		var special = shipData.GetSpecial(nextSpecialEffect);
		if(special == null && !string.IsNullOrEmpty(nextSpecialEffect))
		{
			special = RoomData.CreateRoomData(nextSpecialEffect);
		}
		if(special != null)
		{
			rooms[0].SetNewRoomData(special);
			shipData.rooms[0] = rooms[0].roomData;
		}
	}
	#endregion
}
