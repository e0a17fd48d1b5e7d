using System.Collections.Generic;
using ProtoBuf;

/// <summary>
/// The messages of the real-time PvP socket: protobuf contracts, each sent as one Message with a
/// 4-byte big-endian length in front (RealTimeNetwork, MySerializer).
/// </summary>
public static class GameMessage
{
	public enum ActionResponseCode
	{
		RESP_OK						= 0,
		RESP_ERR_BODY_DESTROYED		= 1,
		RESP_ERR_INVALID_BODY		= 2,
		RESP_ERR_INVALID_TARGET		= 3,
		RESP_ERR_NO_ENERGY			= 4,
		RESP_ERR_STUNNED			= 5
	}

	/// <summary>
	/// The one message type on the socket; type says which of the optional parts is filled.
	/// </summary>
	[ProtoContract]
	public class Message
	{
		public enum MessageType
		{
			PING				= 1,
			SYNC				= 2,
			AUTH				= 3,
			SEARCHING			= 4,
			INFO				= 5,
			SCENE_READY			= 6,
			START_FIGHT			= 7,
			ACTIVATE_ROOM		= 8,
			ACTIVATE_ROOM_ON	= 9,
			DELAYED_ACTION		= 10,
			HAZARD				= 11,
			END_BATTLE			= 12,
			ERROR				= 13
		}

		[ProtoMember(1)]	public MessageType		type;
		[ProtoMember(2)]	public long				userId;
		[ProtoMember(3)]	public Auth				auth;
		[ProtoMember(4)]	public Action			action;
		[ProtoMember(5)]	public TargetedAction	targeted;
		[ProtoMember(6)]	public Delayed			delayed;
		[ProtoMember(7)]	public Hazard			hazard;
		[ProtoMember(8)]	public EndBattle		endBattle;
		[ProtoMember(9)]	public Error			error;
		[ProtoMember(10)]	public Sync				sync;
		[ProtoMember(11)]	public Vs				vs;
		[ProtoMember(12)]	public DeltaState		deltaState;
	}

	/// <summary>
	/// Sent by the client first, with the ticket that the "pvp/match" reply gave.
	/// </summary>
	[ProtoContract]
	public class Auth
	{
		[ProtoMember(1)]	public string	token;
		[ProtoMember(2)]	public string	ticket;
		[ProtoMember(3)]	public string	clientBuild;
		[ProtoMember(4)]	public string	version;
		[ProtoMember(5)]	public string	model;
		[ProtoMember(6)]	public string	platform;
	}

	/// <summary>
	/// ACTIVATE_ROOM: the room (or drone) index, and the server's verdict in the answer.
	/// </summary>
	[ProtoContract]
	public class Action
	{
		[ProtoMember(1)]	public int					subjectId;
		[ProtoMember(2)]	public ActionResponseCode	status;
	}

	/// <summary>
	/// ACTIVATE_ROOM_ON: a room used on a target of another user (targetId -1 is a drone shot).
	/// </summary>
	[ProtoContract]
	public class TargetedAction
	{
		[ProtoMember(1)]	public int					subjectId;
		[ProtoMember(2)]	public int					targetUserId;
		[ProtoMember(3)]	public int					targetId;
		[ProtoMember(4)]	public ActionResponseCode	status;
	}

	/// <summary>
	/// DELAYED_ACTION: a shot or bomb that the server resolves some time after its activation.
	/// </summary>
	[ProtoContract]
	public class Delayed
	{
		public enum DelayedOrigin
		{
			WEAPON_INIT		= 0,
			WEAPON_SHOOT	= 1,
			SPECIAL_BOMB	= 2
		}

		[ProtoMember(1)]	public int				subjectId;
		[ProtoMember(2)]	public int				targetUserId;
		[ProtoMember(3)]	public int				targetId;
		[ProtoMember(4)]	public DelayedOrigin	origin;
	}

	/// <summary>
	/// HAZARD: a hazard starting, acting (with a deltaState on the message) or ending.
	/// </summary>
	[ProtoContract]
	public class Hazard
	{
		public enum HazardActionType
		{
			START		= 0,
			ACTIVITY	= 1,
			END			= 2
		}

		[ProtoMember(1)]	public string			sku;
		[ProtoMember(2)]	public HazardActionType	actionType;
	}

	/// <summary>
	/// END_BATTLE: how the battle ended, who won and what it did to both players' rankings.
	/// </summary>
	[ProtoContract]
	public class EndBattle
	{
		/// <summary>
		/// The end reason the fight reads: 0 a normal end, 2 a retreat, 3 a lost connection, 12 an
		/// end consolidated by the server.
		/// </summary>
		public enum BattleStateType
		{
			SERVER			= 0,
			RETREAT			= 2,
			DISCONNECTED	= 3,
			END_BATTLE		= 12
		}

		[ProtoContract]
		public class RankingOutcome
		{
			[ProtoMember(1)]	public int		globalRank;
			[ProtoMember(2)]	public int		currentELO;
			[ProtoMember(3)]	public int		deltaELO;
			[ProtoMember(4)]	public int		currentLeaguePoints;
			[ProtoMember(5)]	public int		deltaLeaguePoints;
			[ProtoMember(6)]	public string	currentLeague;
			[ProtoMember(7)]	public int		leagueRank;
		}

		[ProtoMember(1)]	public BattleStateType	endBattleState;
		[ProtoMember(2)]	public long				winnerId;
		[ProtoMember(3)]	public RankingOutcome	winnerOutcome;
		[ProtoMember(4)]	public RankingOutcome	loserOutcome;
	}

	[ProtoContract]
	public class Error
	{
		[ProtoMember(1)]	public int	code;
	}

	/// <summary>
	/// SYNC: sent by the server and echoed back unchanged by the client.
	/// </summary>
	[ProtoContract]
	public class Sync
	{
		[ProtoMember(1)]	public int	ping;
	}

	/// <summary>
	/// INFO: the opponent found, with its ship as the JSON text of a ShipData.
	/// </summary>
	[ProtoContract]
	public class Vs
	{
		[ProtoMember(1)]	public string	name;
		[ProtoMember(2)]	public string	fbid;
		[ProtoMember(3)]	public string	shipConfig;
		[ProtoMember(4)]	public bool		bot;
	}

	/// <summary>
	/// The changes an action caused, one entry per user; DeltaState.FromMessage reads it.
	/// </summary>
	[ProtoContract]
	public class DeltaState
	{
		[ProtoMember(1)]	public List<UserDelta>	usersDelta = new List<UserDelta>();
	}

	/// <summary>
	/// One user's changes: ship HP, shield and flares, and the HP changes of rooms and drones.
	/// </summary>
	[ProtoContract]
	public class UserDelta
	{
		[ProtoMember(1)]	public long				userId;
		[ProtoMember(2)]	public int				shipHP;
		[ProtoMember(3)]	public int				shield;
		[ProtoMember(4)]	public int				flare;
		[ProtoMember(5)]	public List<BodyDelta>	roomsHP = new List<BodyDelta>();
		[ProtoMember(6)]	public List<BodyDelta>	dronesHP = new List<BodyDelta>();
	}

	/// <summary>
	/// The HP change of one room or drone, by its id.
	/// </summary>
	[ProtoContract]
	public class BodyDelta
	{
		[ProtoMember(1)]	public int	id;
		[ProtoMember(2)]	public int	hp;
	}
}
