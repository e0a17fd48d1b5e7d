using UnityEngine;

/// <summary>
/// Base of a battle scene's controller: it sends the player's room activations to the authority
/// service (authorizationService) and receives the authority's answers and reports (activations,
/// delayed shots, hazards, the end of the fight) through the virtual methods below.
/// </summary>
public class SceneManager : MonoBehaviour, EventListener
{
	public enum ErrorCode
	{
		DESTROYED,
		INVALID_SUBJECT,
		INVALID_TARGET,
		NO_ENERGY,
		STUNNED
	}

	public enum HazardCommand
	{
		UNKNOWN,
		START,
		ACTIVITY,
		END
	}

	/// <summary>
	/// Kinds of data sent to the debug console.
	/// </summary>
	public enum SendType
	{
		PLAYER_INFO_UPDATE
	}

	/// <summary>
	/// A player's ranking after a PvP fight, as the server reports it.
	/// </summary>
	public class PvPPlayerInfo
	{
		public long globalRank;
		public int currentELO;
		public int deltaELO;
		public int currentLeaguePoints;
		public int deltaLeaguePoints;
		public string currentLeague;
		public int leagueRank;

		public void Setup(long _globalRank, int _currentELO, int _deltaELO, int _currentLeaguePoints, int _deltaLeaguePoints, string _currentLeague, int _leagueRank)
		{
			globalRank = _globalRank;
			currentELO = _currentELO;
			deltaELO = _deltaELO;
			currentLeaguePoints = _currentLeaguePoints;
			deltaLeaguePoints = _deltaLeaguePoints;
			currentLeague = _currentLeague;
			leagueRank = _leagueRank;
		}

		public long GetRank()
		{
			return globalRank;
		}

		public int GetCurrentScore()
		{
			return currentELO;
		}

		public int GetDeltaScore()
		{
			return deltaELO;
		}

		/// <summary>
		/// The score went up with this fight.
		/// </summary>
		public bool HasPromoted()
		{
			return deltaELO > 0;
		}

		public bool HasDemoted()
		{
			return deltaELO < 0;
		}
	}

	/// <summary>
	/// When the current fight started; Reset clears it for a new fight.
	/// </summary>
	public class BattleState
	{
		public bool started;
		public float startTime;

		public void Reset()
		{
			started = false;
			startTime = 0;
		}
	}

	public AuthorizationService authorizationService;
	public BattleState battleState = new BattleState();

	/// <summary>
	/// The local player's id, which owns player 1's ship.
	/// </summary>
	public long GetCurrentPlayerId()
	{
		return InstanceManager.RequestNetwork.i_uid;
	}

	public virtual void OnCustomEvent(EventManager.EventName type, CustomEvent ev)
	{
	}

	protected virtual void OnDestroy()
	{
		if (InstanceManager.Instance != null && InstanceManager.CurrentSceneManager == this)
		{
			InstanceManager.CurrentSceneManager = null;
		}
	}

	#region Requests to the authority
	public virtual void AuthActivateRoom(RoomView room)
	{
		if (authorizationService != null)
		{
			authorizationService.ActivateRoom(room.model.owner, room.model.roomId);
		}
	}

	public virtual void AuthActivateRoomOn(RoomView room, ShipView ship)
	{
		if (authorizationService != null)
		{
			authorizationService.ActivateRoom(room.model.owner, room.model.roomId);
		}
	}

	public virtual void AuthActivateRoomOn(RoomView room, RoomView otherRoom)
	{
		if (authorizationService != null)
		{
			authorizationService.ActivateRoomOn(room.model.owner, room.model.roomId, otherRoom.model.owner, otherRoom.model.roomId);
		}
	}

	public virtual void AuthActivateRoomOn(RoomView room, DroneView otherDrone)
	{
		if (authorizationService != null)
		{
			authorizationService.ActivateRoomOn(room.model.owner, room.model.roomId, otherDrone.model.owner, otherDrone.model.droneId);
		}
	}

	public virtual void AuthDroneShoot(DroneModel drone)
	{
	}
	#endregion

	#region Reports from the authority
	/// <summary>
	/// The authority started the fight.
	/// </summary>
	public virtual void StartEvent()
	{
		battleState.started = true;
		battleState.startTime = Time.time;
	}

	public virtual void SetupOnlinePlayer(long who, ShipData shipData, bool isBot = false, string aiProfile = "")
	{
	}

	public virtual void ActivateSomething(long who, int index, DeltaState _deltaState)
	{
	}

	/// <summary>
	/// A refused activation without target: the local player gets back what the room cost.
	/// </summary>
	public virtual void ActivateSomethingError(long who, int index, DeltaState _deltaState, ErrorCode error)
	{
		ShipController attacker = GetShipById(who);
		if (who == GetCurrentPlayerId() && attacker != null && index >= 0 && index < attacker.model.rooms.Count)
		{
			SlotView slot = attacker.view.GetSlotFromRoomId(index);
			if (slot != null && slot.roomView != null)
			{
				attacker.ReturnEnergy(slot.roomView);
			}
		}
	}

	public virtual void ActivateSomethingOn(long who, int index, long otherWho, int otherIndex, DeltaState _deltaState)
	{
	}

	public virtual void ActivateSomethingOnError(long who, int what, long otherWho, int otherWhat, DeltaState _deltaState, ErrorCode error)
	{
	}

	public virtual void DelayedAction(long who, int what, long otherWho, int otherWhat, DeltaState _deltaState, GameMessage.Delayed.DelayedOrigin origin)
	{
	}

	public virtual void HazardAction(string hazard_sku, HazardCommand command, DeltaState _deltaState = null)
	{
	}

	public virtual void EndFight(long winnerID, int reason, PvPPlayerInfo pvpUserInfo = null, PvPPlayerInfo pvpRivalInfo = null)
	{
	}

	public virtual void NetFailure()
	{
	}
	#endregion

	#region Lookups
	public virtual ShipController GetShipById(long id)
	{
		return null;
	}

	public virtual ShipController GetEnemyShip(long me)
	{
		return null;
	}

	public virtual GameObject GetRandomTarget(long me)
	{
		return null;
	}

	public virtual string GetInfoPackage()
	{
		return string.Empty;
	}

	public virtual GameObject GetTempObjectsRoot()
	{
		return null;
	}
	#endregion
}
