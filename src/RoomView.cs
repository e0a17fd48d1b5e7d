using UnityEngine;

/// <summary>
/// A room on a ship in battle. It pays for an activation when the player (or the AI) asks for
/// one, and shows what the authority reports: the activation itself and each shot, applying the
/// reported changes to the scene's models and raising the battle events.
/// </summary>
public class RoomView : MonoBehaviour
{
	/// <summary>
	/// Seconds an activation waits for the authority's answer before the room can be used again.
	/// </summary>
	private const float PREACTIVATION_TIMEOUT = 2.0f;
	private const float MISSILE_TRAVEL_TIME = 0.5f;

	public RoomModel model;
	[HideInInspector]
	public SlotView parentSlot;
	[HideInInspector]
	public GameObject lastTarget;
	[HideInInspector]
	public float lastTargetTime;

	private bool preactivated = false;
	private float preactivationTime = 0;

	/// <summary>
	/// Active while the room works, and while an activation waits for the authority.
	/// </summary>
	public bool IsActive()
	{
		if (preactivated && Time.time - preactivationTime > PREACTIVATION_TIMEOUT)
		{
			preactivated = false;
		}
		return preactivated || (model != null && model.IsActivated());
	}

	public bool NeedsTarget()
	{
		return model != null && model.NeedsTarget();
	}

	/// <summary>
	/// Whether an object of that owner and kind can be this room's target: enemy rooms and drones
	/// for rooms aimed at the opponent, the enemy ship for hull rooms, own rooms or the own ship
	/// for rooms aimed at the player.
	/// </summary>
	public bool IsValidTarget(long targetOwner, RoomModel.ETargetType targetType)
	{
		if (model == null)
		{
			return false;
		}
		bool own = targetOwner == model.owner;
		switch (model.roomData.targeting)
		{
			case RoomData.ETargetingType.OPPONENT_ALL:
			case RoomData.ETargetingType.OPPONENT_GROUP:
				return !own && (targetType == RoomModel.ETargetType.ROOM || targetType == RoomModel.ETargetType.DRONE);
			case RoomData.ETargetingType.OPPONENT_ROOM:
				return !own && targetType == RoomModel.ETargetType.ROOM;
			case RoomData.ETargetingType.OPPONENT_HULL:
			case RoomData.ETargetingType.OPPONENT_SHIP:
				return !own && targetType == RoomModel.ETargetType.SHIP;
			case RoomData.ETargetingType.PLAYER_ROOM:
				return own && targetType == RoomModel.ETargetType.ROOM;
			case RoomData.ETargetingType.PLAYER_SHIP:
				return own && targetType == RoomModel.ETargetType.SHIP;
		}
		return false;
	}

	#region Local side
	/// <summary>
	/// Called right after the activation was sent: the room's price is paid on this side.
	/// </summary>
	public void Preactivation()
	{
		ShipController ship = GetShipController();
		if (ship != null)
		{
			ship.ConsumeEnergy(this);
		}
		preactivated = true;
		preactivationTime = Time.time;

		RoomPreActivated ev = new RoomPreActivated();
		ev.room = this;
		EventManager.Instance.DispatchEvent(ev);
	}

	public void PreactivationOn(GameObject target)
	{
		lastTarget = target;
		lastTargetTime = Time.time;
		Preactivation();
	}

	public void CancelPreactivation()
	{
		preactivated = false;
	}
	#endregion

	#region Authority reports
	/// <summary>
	/// The authority granted an activation without target.
	/// </summary>
	public void Activate(DeltaState deltaState)
	{
		GameObject target = null;
		RoomModel.ETargetType type = RoomModel.ETargetType.UNDEFINED;
		if (model.roomData.targeting == RoomData.ETargetingType.OPPONENT_HULL || model.roomData.targeting == RoomData.ETargetingType.OPPONENT_SHIP)
		{
			type = RoomModel.ETargetType.SHIP;
			ShipController enemy = InstanceManager.CurrentSceneManager.GetEnemyShip(model.owner);
			if (enemy != null && enemy.view != null)
			{
				target = enemy.view.gameObject;
			}
		}
		else if (model.roomData.targeting == RoomData.ETargetingType.PLAYER_SHIP)
		{
			type = RoomModel.ETargetType.SHIP;
			if (parentSlot != null && parentSlot.parentShip != null)
			{
				target = parentSlot.parentShip.gameObject;
			}
		}
		StartActivation(target, type, -1, deltaState);
	}

	/// <summary>
	/// The authority granted an activation on the target object (a room, drone or ship).
	/// </summary>
	public void ActivateOn(GameObject target, DeltaState deltaState)
	{
		RoomModel.ETargetType type = RoomModel.ETargetType.UNDEFINED;
		int id = -1;
		if (target != null)
		{
			RoomView room = target.GetComponent<RoomView>();
			DroneView drone = target.GetComponent<DroneView>();
			if (room != null && room.model != null)
			{
				type = RoomModel.ETargetType.ROOM;
				id = room.model.roomId;
			}
			else if (drone != null && drone.model != null)
			{
				type = RoomModel.ETargetType.DRONE;
				id = drone.model.droneId;
			}
			else if (target.GetComponent<ShipView>() != null)
			{
				type = RoomModel.ETargetType.SHIP;
			}
		}
		StartActivation(target, type, id, deltaState);
	}

	private void StartActivation(GameObject target, RoomModel.ETargetType type, int id, DeltaState deltaState)
	{
		preactivated = false;
		model.Activate(id, type);
		model.ApplyActivationEffects();
		if (target != null)
		{
			lastTarget = target;
			lastTargetTime = Time.time;
		}
		if (deltaState != null)
		{
			ShipController.ApplyDelta(deltaState);
		}

		RoomActivated ev = new RoomActivated();
		ev.room = this;
		ev.target = target;
		EventManager.Instance.DispatchEvent(ev);
	}

	/// <summary>
	/// A shot of this room landed (WEAPON_INIT for the aimed shot, WEAPON_SHOOT for the others):
	/// the changes are applied, a hit room gets the weapon's stun and burning, and a missile is
	/// shown flying to the target.
	/// </summary>
	public void DelayedAction(GameMessage.Delayed.DelayedOrigin origin, DeltaState deltaState, GameObject target)
	{
		if (origin == GameMessage.Delayed.DelayedOrigin.WEAPON_INIT)
		{
			model.firstShoot = false;
		}
		ShowShot(model.roomData.weapon, model.owner, transform, target, deltaState);
	}

	/// <summary>
	/// Applies a reported shot from the shooter at target and shows it. Used by rooms and drones.
	/// </summary>
	public static void ShowShot(RoomData.WeaponData weapon, long shooterOwner, Transform from, GameObject target, DeltaState deltaState)
	{
		SceneManager scene = InstanceManager.CurrentSceneManager;
		if (target == null && scene != null)
		{
			ShipController enemy = scene.GetEnemyShip(shooterOwner);
			if (enemy != null && enemy.view != null)
			{
				target = enemy.view.gameObject;
			}
		}

		UserDelta targetDelta = deltaState != null ? deltaState.GetUser(deltaState.targetUserId) : null;
		bool intercepted = targetDelta != null && targetDelta.flare < 0;
		bool blocked = !intercepted && targetDelta != null && targetDelta.shield < 0 && targetDelta.shipHP == 0 && targetDelta.roomsHP.Count == 0 && targetDelta.dronesHP.Count == 0;

		if (deltaState != null)
		{
			ShipController.ApplyDelta(deltaState);
		}

		if (!intercepted && weapon != null && target != null)
		{
			RoomView room = target.GetComponent<RoomView>();
			if (room != null && room.model != null && room.model.currentHP > 0)
			{
				room.model.ApplyWeaponEffects(weapon);
			}
			if (weapon.energyDischarge > 0 && scene != null)
			{
				ShipController targetShip = scene.GetShipById(deltaState != null ? deltaState.targetUserId : 0);
				if (targetShip != null && targetShip.model != null)
				{
					targetShip.model.currentEnergy = Mathf.Max(0, targetShip.model.currentEnergy - weapon.energyDischarge);
				}
			}
		}

		if (from != null && target != null)
		{
			MissileCommand.ECommand end = MissileCommand.ECommand.DESTROY;
			if (intercepted)
			{
				end = MissileCommand.ECommand.INTERCEPTED;
			}
			else if (blocked)
			{
				end = MissileCommand.ECommand.BLOCKED;
			}
			Missile.Launch(from.position, target.transform, MISSILE_TRAVEL_TIME, end, scene != null ? scene.GetTempObjectsRoot() : null);
		}
	}
	#endregion

	private ShipController GetShipController()
	{
		if (parentSlot != null && parentSlot.parentShip != null)
		{
			ShipController ship = parentSlot.parentShip.GetComponent<ShipController>();
			if (ship != null)
			{
				return ship;
			}
		}
		SceneManager scene = InstanceManager.CurrentSceneManager;
		return (scene != null && model != null) ? scene.GetShipById(model.owner) : null;
	}
}
