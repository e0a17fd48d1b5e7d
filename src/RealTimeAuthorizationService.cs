/*
 * Bridges the real-time network and the battle scene. Send methods fill one shared message object
 * and pass it to RealTimeNetwork, and received messages become calls on sceneManager. StartService
 * must run before any send or Update, since it takes the network instance and subscribes the
 * receive handler; StopService unsubscribes it. Update treats a socket that is ready but not
 * connected as a failure and raises RealTimeNetFailure, which PvPFlowManager handles according to
 * its state.
 */
using UnityEngine;
using System;

public class RealTimeAuthorizationService : AuthorizationService
{
	private RealTimeNetwork realTimeNet;

	/// <summary>
	/// One message instance is reused by every send; a field set by one call stays on it unless
	/// that call clears it, as is done for action and targeted.
	/// </summary>
	private GameMessage.Message msg = new GameMessage.Message();

	public RealTimeAuthorizationService() {}
	~RealTimeAuthorizationService(){}

	public override void StartService()
	{
		// Unsubscribes first, so calling it twice does not register the handler twice.
		StopService();

		realTimeNet = RealTimeNetwork.Instance;
		realTimeNet.onRecieveMessage += onRecieveMessage;
	}
	
	public override void StopService()
	{
		if (realTimeNet != null)
		{
			realTimeNet.onRecieveMessage -= onRecieveMessage;
		}
	}
	
	// Send messages ---
	public override void SceneReady()
	{
		this.msg.type = GameMessage.Message.MessageType.SCENE_READY;
		realTimeNet.Send(this.msg, true);
	}

	public override void ActivateRoom(long owner, int index)
	{
		this.msg.type = GameMessage.Message.MessageType.ACTIVATE_ROOM;
		this.msg.action = new GameMessage.Action();
		this.msg.action.subjectId = index;
		this.msg.userId = owner;

		realTimeNet.Send(this.msg, false);
        // Cleared after sending so the next message does not carry this action.
        this.msg.action = null;
    }

	public override void ActivateRoomOn(long owner, int index, long otherOwner, int otherIndex)
	{
		this.msg.type = GameMessage.Message.MessageType.ACTIVATE_ROOM_ON;
		this.msg.targeted = new GameMessage.TargetedAction();
		this.msg.targeted.subjectId = index;
		// The target user id is cast to int for the message.
		this.msg.targeted.targetUserId = (int)otherOwner;
		this.msg.targeted.targetId = otherIndex;
		this.msg.userId = owner;

		realTimeNet.Send(this.msg, false);
		this.msg.targeted = null;
	}

	public override void AuthEndGame(long winner)
	{
		this.msg.type = GameMessage.Message.MessageType.END_BATTLE;
		this.msg.endBattle = new GameMessage.EndBattle();
		this.msg.endBattle.endBattleState = GameMessage.EndBattle.BattleStateType.SERVER;
		this.msg.endBattle.winnerId = winner;

		realTimeNet.Send(this.msg, true);
		this.msg.targeted = null;
	}

	public override void Retreat(long owner)
	{
		// Retreat reuses END_BATTLE with the RETREAT state, putting the retreating owner in both
		// winnerId and userId.
		this.msg.type = GameMessage.Message.MessageType.END_BATTLE;
		this.msg.endBattle = new GameMessage.EndBattle();
		this.msg.endBattle.endBattleState = GameMessage.EndBattle.BattleStateType.RETREAT;
		this.msg.endBattle.winnerId = owner;
		this.msg.userId = owner;

		realTimeNet.Send(this.msg, false);
		this.msg.targeted = null;
	}

	public override void SendError(long owner)
	{
		this.msg.type = GameMessage.Message.MessageType.ERROR;
		this.msg.error = new GameMessage.Error();
		this.msg.error.code = 999;
		this.msg.userId = owner;

		realTimeNet.Send(this.msg, false);
	}

	public override void Update(float deltaTime)
	{
		// A socket marked ready but not connected counts as a dropped link: it is disconnected,
		// tracked as SOCKED_CLOSED, and the failure event is raised.
		if (realTimeNet.socketReady && !realTimeNet.IsConnected())
		{
			realTimeNet.Disconnect();

			PvPFlowManager.DebugAction_TrackError(PvPFlowManager.PvPNetError.SOCKED_CLOSED);
			EventManager.Instance.DispatchEvent(EventManager.EventName.RealTimeNetFailure);
		}
	}
	// ------

	// Server events ---
	void onRecieveMessage(GameMessage.Message message)
	{
		// Messages are dropped while no sceneManager is set.
		if (sceneManager == null)
			return;
		
		Debug.Log("onRecieveMessage "+message.type+" :: "+ message.deltaState);

		switch(message.type)
		{
			case GameMessage.Message.MessageType.PING:
			{
				break;
			}
			case GameMessage.Message.MessageType.START_FIGHT:
			{
				InstanceManager.RequestNetwork.DebugAction("pvp_startFight");
				sceneManager.StartEvent();
				break;
			}
			case GameMessage.Message.MessageType.ACTIVATE_ROOM_ON:
			{
				// Pooled delta states are filled, passed to the scene, then reset and returned
				// right away, so the same object may serve a later message.
				DeltaState deltaState = DeltaState.pool.GetFromPool();
				GameMessage.TargetedAction targeted = message.targeted;
				
				// The owner is set to the target user before the status check, so the error path
				// gets it too.
				deltaState.owner = targeted.targetUserId;
				// A non-OK status is mapped to a scene error code and reported without reading the
				// message's delta.
				if(targeted.status == GameMessage.ActionResponseCode.RESP_OK)
				{
					deltaState.FromMessage(message.deltaState);
					sceneManager.ActivateSomethingOn(message.userId, targeted.subjectId, targeted.targetUserId, targeted.targetId, deltaState);
				}
				else
				{
					SceneManager.ErrorCode errorCode = TransformErrorCode(targeted.status);
					sceneManager.ActivateSomethingOnError(message.userId, targeted.subjectId, targeted.targetUserId, targeted.targetId, deltaState, errorCode);
				}
				
				deltaState.Reset();
				DeltaState.pool.ReturnToPool(deltaState);
				
				break;
			}
			case GameMessage.Message.MessageType.ACTIVATE_ROOM:
			{
				DeltaState deltaState = DeltaState.pool.GetFromPool();
				GameMessage.Action activateRoom = message.action;
				
				if(activateRoom.status == GameMessage.ActionResponseCode.RESP_OK)
				{
					deltaState.FromMessage(message.deltaState);
					sceneManager.ActivateSomething(message.userId, activateRoom.subjectId, deltaState);
				}
				else
				{
					SceneManager.ErrorCode errorCode = TransformErrorCode(activateRoom.status);
					sceneManager.ActivateSomethingError(message.userId, activateRoom.subjectId, deltaState, errorCode);
				}

				deltaState.Reset();
				DeltaState.pool.ReturnToPool(deltaState);
				
				break;
			}
			case GameMessage.Message.MessageType.DELAYED_ACTION:
			{
				DeltaState deltaState = DeltaState.pool.GetFromPool();
				deltaState.FromMessage(message.deltaState);
				
				GameMessage.Delayed delayed = message.delayed;
				// Delayed actions copy the subject and target ids into the delta as well as
				// passing them separately.
				deltaState.owner = message.userId;
				deltaState.subjectId = delayed.subjectId;
				deltaState.targetUserId = delayed.targetUserId;
				deltaState.targetId = delayed.targetId;
				
				sceneManager.DelayedAction(message.userId, delayed.subjectId, delayed.targetUserId, delayed.targetId, deltaState, delayed.origin);
				
				deltaState.Reset();
				DeltaState.pool.ReturnToPool(deltaState);
				break;
			}
			case GameMessage.Message.MessageType.HAZARD:
			{
				GameMessage.Hazard hazardRes = message.hazard;
				DeltaState deltaState = null;
				SceneManager.HazardCommand cmd = SceneManager.HazardCommand.UNKNOWN;
				
				// Only ACTIVITY carries a delta state; START, END and unknown types pass null, and
				// unknown types send UNKNOWN.
				switch(hazardRes.actionType)
				{
				case GameMessage.Hazard.HazardActionType.START: cmd = SceneManager.HazardCommand.START; break;
				case GameMessage.Hazard.HazardActionType.ACTIVITY:
					cmd = SceneManager.HazardCommand.ACTIVITY;
					deltaState = DeltaState.pool.GetFromPool();
					deltaState.FromMessage(message.deltaState);
					break;
				case GameMessage.Hazard.HazardActionType.END: cmd = SceneManager.HazardCommand.END; break;
				default: break;
				}
				
				sceneManager.HazardAction(hazardRes.sku, cmd, deltaState);
				break;
			}
			case GameMessage.Message.MessageType.END_BATTLE:
			{
				Debug.Log("End Battle Message");
				GameMessage.EndBattle.RankingOutcome me, opponent;
				// The local player's outcome is chosen by comparing the winner id with the local
				// uid; the other outcome is the opponent's.
				if((int)message.endBattle.winnerId == InstanceManager.RequestNetwork.i_uid)
				{
					me = message.endBattle.winnerOutcome;
					opponent = message.endBattle.loserOutcome;
				}
				else
				{
					me = message.endBattle.loserOutcome;
					opponent = message.endBattle.winnerOutcome;
				}

				SceneManager.PvPPlayerInfo meInfo = new SceneManager.PvPPlayerInfo();
				meInfo.Setup(me.globalRank, me.currentELO, me.deltaELO, me.currentLeaguePoints, me.deltaLeaguePoints, me.currentLeague, me.leagueRank);

				SceneManager.PvPPlayerInfo opponentInfo = new SceneManager.PvPPlayerInfo();
				opponentInfo.Setup(opponent.globalRank, opponent.currentELO, opponent.deltaELO, opponent.currentLeaguePoints, opponent.deltaLeaguePoints, opponent.currentLeague, opponent.leagueRank);

				// endBattleState is passed as its integer value as the end reason.
				sceneManager.EndFight(message.endBattle.winnerId, (int)message.endBattle.endBattleState, meInfo, opponentInfo);
				break;
			}
		}
	}
	// -------

	public static SceneManager.ErrorCode TransformErrorCode(GameMessage.ActionResponseCode code)
	{
		// Maps action response codes to scene errors; any unlisted code becomes NO_ENERGY.
		switch (code)
		{
			case GameMessage.ActionResponseCode.RESP_ERR_BODY_DESTROYED: return SceneManager.ErrorCode.DESTROYED;
			case GameMessage.ActionResponseCode.RESP_ERR_INVALID_BODY: return SceneManager.ErrorCode.INVALID_SUBJECT;
			case GameMessage.ActionResponseCode.RESP_ERR_INVALID_TARGET: return SceneManager.ErrorCode.INVALID_TARGET;
			case GameMessage.ActionResponseCode.RESP_ERR_NO_ENERGY: return SceneManager.ErrorCode.NO_ENERGY;
			case GameMessage.ActionResponseCode.RESP_ERR_STUNNED: return SceneManager.ErrorCode.STUNNED;
			default: return SceneManager.ErrorCode.NO_ENERGY;
		}
	}
}
