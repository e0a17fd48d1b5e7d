/*
 * SetShipInfo binds one ShipModel taken from a ShipView, and Update does nothing until it has run.
 * The CountdownFinished and EndFight events gate energy gain. Each frame, energy, room timers and
 * drone actions advance, and drones with no HP are removed. The static ApplyDelta finds each
 * reported player's controller through the current SceneManager's GetShipById and passes its part
 * to ApplyUserDelta. ApplyUserDelta changes HP, shield, flares, rooms and drones, dispatches the
 * matching events, and spawns a drone for an id the ship does not know yet. droneViews links drone
 * ids to the objects spawned here.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Runs the scene's copy of one ship in battle (ModelMode.Client): energy comes back over time,
/// room and drone timers run, the price of activations is paid and refunded here, and the changes
/// the authority reports are applied, including new and destroyed drones.
/// </summary>
public class ShipController : MonoBehaviour, EventListener
{
	/// <summary>
	/// When false the local player's energy stays where it is (battle tutorial).
	/// </summary>
	public static bool loadManaPlayer = true;

	[HideInInspector]
	public ShipModel model;
	[HideInInspector]
	public ShipView view;

	private long owner = 0;
	private bool fighting = false;
	private Dictionary<int, DroneView> droneViews = new Dictionary<int, DroneView>();
	private List<DroneModel> deadDrones = new List<DroneModel>();

	void Awake()
	{
		// Registration happens in Awake. OnDestroy removes both listeners again when the event
		// manager still exists.
		EventManager.Instance.AddEventListener(EventManager.EventName.CountdownFinished, this);
		EventManager.Instance.AddEventListener(EventManager.EventName.EndFight, this);
		EventManager.Instance.DispatchEvent(new ShipControllerStart());
	}

	void OnDestroy()
	{
		if (EventManager.IsValid())
		{
			EventManager.Instance.RemoveEventListener(EventManager.EventName.CountdownFinished, this);
			EventManager.Instance.RemoveEventListener(EventManager.EventName.EndFight, this);
		}
		model = null;
		view = null;
		droneViews.Clear();
	}

	public void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
	{
		switch (type)
		{
			case EventManager.EventName.CountdownFinished:
				fighting = true;
				break;
			case EventManager.EventName.EndFight:
				fighting = false;
				break;
		}
	}

	/// <summary>
	/// Takes the ship shown by the view as this side's copy of the fight.
	/// </summary>
	public void SetShipInfo(ShipView _view)
	{
		view = _view;
		view.EnsureBuilt();
		model = view.model;
		// The static flag is reset on every setup, so a tutorial that cleared it does not carry
		// over to the next ship. Energy waits for CountdownFinished.
		loadManaPlayer = true;
		fighting = false;
		model.SetWorkingMode(ModelMode.Client);
		model.calculateDamagesForShieldAndFlaresPercent();
		OfflineAuthorizationService.EnsureSpecialData(model);
		SetOwner(model.owner);
	}

	public void SetOwner(long _owner)
	{
		owner = _owner;
		// With a view, the owner goes through the view. Only a controller without a view writes
		// the model's owner directly.
		if (view != null)
		{
			view.SetOwner(owner);
		}
		else if (model != null)
		{
			model.owner = owner;
		}
	}

	public long GetOwner()
	{
		return owner;
	}

	public bool IsRoomReady(RoomView room)
	{
		return room != null && room.model != null && model != null && model.IsRoomReady(room.model);
	}

	/// <summary>
	/// Pays an activation: energy, or the special room's loading.
	/// </summary>
	public void ConsumeEnergy(RoomView room)
	{
		if (room != null && room.model != null)
		{
			room.model.PayActivation();
		}
	}

	/// <summary>
	/// Gives back a refused activation's price; the room can be used again at once.
	/// </summary>
	public void ReturnEnergy(RoomView room)
	{
		if (room != null && room.model != null)
		{
			// Cancelling the preactivation after the refund lets the room be triggered again.
			// SceneManager.ActivateSomethingError calls this for the local player's refused
			// activations.
			room.model.RefundActivation();
			room.CancelPreactivation();
		}
	}

	public DroneView GetDroneById(int droneId)
	{
		DroneView drone = null;
		droneViews.TryGetValue(droneId, out drone);
		return drone;
	}

	void Update()
	{
		if (model == null)
		{
			return;
		}
		float dt = Time.deltaTime;
		// Energy only grows between CountdownFinished and EndFight. With loadManaPlayer off, only
		// ships whose owner is not the local player's id gain energy.
		if (fighting && (loadManaPlayer || owner != InstanceManager.RequestNetwork.i_uid))
		{
			model.AdvanceEnergy(dt);
		}

		for (int i = 0; i < model.rooms.Count; i++)
		{
			RoomModel room = model.rooms[i];
			// Room and drone timers tick every frame, even outside the fight. A room whose
			// unloading has finished is deactivated here.
			room.UpdateTime(dt, null);
			if (room.IsUnloadingFinished())
			{
				room.Deactivate();
			}
		}

		for (int i = 0; i < model.drones.Count; i++)
		{
			DroneModel drone = model.drones[i];
			drone.UpdateTime(dt, null);
			if (drone.currentHP > 0)
			{
				drone.AdvanceAttackDrone(null, null);
				drone.RepairRoom(null);
			}
			else
			{
				// Dead drones are collected and removed after the loop, because RemoveDrone takes
				// them out of model.drones, the list this loop indexes.
				deadDrones.Add(drone);
			}
		}
		for (int i = 0; i < deadDrones.Count; i++)
		{
			RemoveDrone(deadDrones[i]);
		}
		deadDrones.Clear();
	}

	#region Reported changes
	/// <summary>
	/// Applies each player's part of a reported change to that player's ship.
	/// </summary>
	public static void ApplyDelta(DeltaState ds)
	{
		SceneManager scene = InstanceManager.CurrentSceneManager;
		if (scene == null || ds == null)
		{
			return;
		}
		foreach (KeyValuePair<long, UserDelta> pair in ds.usersDelta)
		{
			// Players with no ship in the scene, or whose controller has no model, are skipped.
			ShipController ship = scene.GetShipById(pair.Key);
			if (ship != null && ship.model != null)
			{
				ship.ApplyUserDelta(pair.Value, ds);
			}
		}
	}

	public void ApplyUserDelta(UserDelta delta, DeltaState ds)
	{
		if (delta.shipHP != 0)
		{
			model.OnChangeHealth(delta.shipHP);
		}
		if (delta.shield != 0)
		{
			// Shield and flares are floored at 0, but the event carries the full reported change.
			// A shield of 3 hit by -5 ends at 0, and the event reports -5.
			model.currentShield = Mathf.Max(0, model.currentShield + delta.shield);
			ShieldEvent shieldEvent = new ShieldEvent();
			shieldEvent.ship = view;
			shieldEvent.ammount = delta.shield;
			EventManager.Instance.DispatchEvent(shieldEvent);
		}
		if (delta.flare != 0)
		{
			model.currentFlares = Mathf.Max(0, model.currentFlares + delta.flare);
			FlaresEvent flaresEvent = new FlaresEvent();
			flaresEvent.ship = view;
			flaresEvent.ammount = delta.flare;
			EventManager.Instance.DispatchEvent(flaresEvent);
		}
		foreach (KeyValuePair<int, int> room in delta.roomsHP)
		{
			// A room with a slot view takes the change through the slot, which also receives the
			// critical flag. A room without one only changes its model.
			SlotView slot = view != null ? view.GetSlotFromRoomId(room.Key) : null;
			if (slot != null)
			{
				slot.ApplyRoomDelta(room.Value, ds.critical);
			}
			else
			{
				RoomModel roomModel = model.GetRoomById(room.Key);
				if (roomModel != null)
				{
					roomModel.ApplyHP(room.Value);
				}
			}
		}
		foreach (KeyValuePair<int, int> drone in delta.dronesHP)
		{
			DroneModel droneModel = model.GetDroneById(drone.Key);
			if (droneModel != null)
			{
				// Only a loss on a drone that has a view dispatches DroneDamageImpact. A gain just
				// raises the HP.
				droneModel.currentHP = Mathf.Max(0, droneModel.currentHP + drone.Value);
				DroneView droneView = GetDroneById(drone.Key);
				if (drone.Value < 0 && droneView != null)
				{
					DroneDamageImpact impact = new DroneDamageImpact();
					impact.to = droneView;
					impact.isCritical = ds.critical;
					EventManager.Instance.DispatchEvent(impact);
				}
			}
			else if (drone.Value > 0)
			{
				// An unknown id with a positive value is a new drone, and the value is its
				// starting HP. The launcher is the delta's subject room when this ship owns the
				// action and that room carries drone data, otherwise the first room with drone
				// data. Without a launcher, or with a value of 0 or less, nothing is spawned.
				RoomModel launcher = null;
				if (ds.owner == owner)
				{
					launcher = model.GetRoomById(ds.subjectId);
				}
				if (launcher == null || launcher.roomData.drone == null)
				{
					launcher = FindDroneRoom();
				}
				if (launcher != null)
				{
					SpawnDrone(launcher, drone.Key, drone.Value);
				}
			}
		}
	}

	private RoomModel FindDroneRoom()
	{
		for (int i = 0; i < model.rooms.Count; i++)
		{
			if (model.rooms[i].roomData.drone != null)
			{
				return model.rooms[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Adds a drone launched by the room: its model on this ship and a drone object next to the
	/// room, announced with DroneCommand "start".
	/// </summary>
	private DroneView SpawnDrone(RoomModel launcher, int droneId, int hp)
	{
		DroneModel droneModel = new DroneModel(launcher, droneId);
		droneModel.currentHP = hp;
		// The drone model runs in Client mode like the ship, so the authority's deltas, not local
		// simulation, decide its HP.
		droneModel.workingMode = ModelMode.Client;
		model.drones.Add(droneModel);

		GameObject go = new GameObject("Drone_" + droneId);
		SceneManager scene = InstanceManager.CurrentSceneManager;
		GameObject root = scene != null ? scene.GetTempObjectsRoot() : null;
		if (root != null)
		{
			go.transform.parent = root.transform;
		}
		SlotView slot = view != null ? view.GetSlotFromRoomId(launcher.roomId) : null;
		Vector3 position = slot != null ? slot.transform.position : transform.position;
		DroneView droneView = go.AddComponent<DroneView>();
		droneView.model = droneModel;
		droneView.ship = view;
		// The drone appears at its launcher slot's position plus the view's offset, or at the
		// ship's position when that slot has no view.
		go.transform.position = position + droneView.offset;
		// Assigning through the indexer replaces any earlier view under the same id instead of
		// throwing.
		droneViews[droneId] = droneView;

		DroneCommand command = new DroneCommand();
		command.drone = droneView;
		command.command = "start";
		EventManager.Instance.DispatchEvent(command);
		return droneView;
	}

	private void RemoveDrone(DroneModel drone)
	{
		model.drones.Remove(drone);
		DroneView droneView = GetDroneById(drone.droneId);
		droneViews.Remove(drone.droneId);
		if (droneView != null)
		{
			// "destroy" is dispatched before the object is destroyed, so listeners still receive a
			// live view.
			DroneCommand command = new DroneCommand();
			command.drone = droneView;
			command.command = "destroy";
			EventManager.Instance.DispatchEvent(command);
			Destroy(droneView.gameObject);
		}
	}
	#endregion
}
