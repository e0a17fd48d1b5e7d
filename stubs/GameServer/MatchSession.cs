// Stand-in for the game server's real-time PvP socket (the one RealTimeNetwork talks to): a TCP
// socket on 127.0.0.1 where every message is a protobuf GameMessage.Message (the game's own contract
// file, compiled in) behind a 4-byte big-endian length. The server plays the opponent as a bot whose
// rooms the game's own AI fires; the server grants every activation and does not play the fight out.

using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ProtoBuf;

/// <summary>
/// One arena match: its own listener on a free port, one client (the player who asked for the
/// match, identified by the ticket), and the bot opponent.
/// </summary>
public class MatchSession
{
	private const int ACCEPT_TIMEOUT_SECONDS = 60;
	private const int CLOSE_TIMEOUT_SECONDS = 30;

	private GameServer server;
	private Player player;
	private string botShip;
	private string ticket = Guid.NewGuid().ToString("N");
	private TcpListener listener;
	private TcpClient client;
	private NetworkStream stream;
	private Thread thread;
	private readonly object sendLock = new object();
	private bool started = false;
	private bool ended = false;

	/// <summary>
	/// _botShip is the bot's ship entry as ShipData.LoadData reads it (JSON text).
	/// </summary>
	public MatchSession(GameServer _server, Player _player, string _botShip)
	{
		server = _server;
		player = _player;
		botShip = _botShip;
	}

	public Player Player
	{
		get
		{
			return player;
		}
	}

	public string Ticket
	{
		get
		{
			return ticket;
		}
	}

	public int Port
	{
		get
		{
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}
	}

	public void Start()
	{
		listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();

		thread = new Thread(Run);
		thread.IsBackground = true;
		thread.Start();
	}

	public void Close()
	{
		listener.Stop();
		if(client != null)
		{
			client.Close();
		}
	}

	/// <summary>
	/// Waits for the player's connection, then answers its messages until it disconnects. A player
	/// who leaves a started fight without an end loses it.
	/// </summary>
	private void Run()
	{
		try
		{
			Task<TcpClient> accepting = listener.AcceptTcpClientAsync();
			if(!accepting.Wait(TimeSpan.FromSeconds(ACCEPT_TIMEOUT_SECONDS)))
			{
				Console.WriteLine("[GameServer] Match of " + player.uid + ": nobody connected");
				return;
			}
			client = accepting.Result;
			listener.Stop();
			stream = client.GetStream();

			while(true)
			{
				if(ended)
				{
					client.ReceiveTimeout = CLOSE_TIMEOUT_SECONDS * 1000;
				}
				GameMessage.Message message = Serializer.DeserializeWithLengthPrefix<GameMessage.Message>(stream, PrefixStyle.Fixed32BigEndian);
				if(message == null)
				{
					break;
				}
				Answer(message);
			}
		}
		catch(Exception e)
		{
			if(!(e is IOException || e is ObjectDisposedException || e is SocketException || e is AggregateException))
			{
				Console.WriteLine("[GameServer] Match of " + player.uid + ": " + e);
			}
		}
		finally
		{
			if(started && !ended)
			{
				// The player left the fight.
				ended = true;
				GameMessage.EndBattle.RankingOutcome playerOutcome, botOutcome;
				server.FinishMatch(this, false, out playerOutcome, out botOutcome);
			}
			Close();
			server.ForgetMatch(this);
		}
	}

	private void Answer(GameMessage.Message _message)
	{
		switch(_message.type)
		{
			case GameMessage.Message.MessageType.AUTH:
				if(_message.auth == null || _message.auth.ticket != ticket)
				{
					GameMessage.Message refused = new GameMessage.Message();
					refused.type = GameMessage.Message.MessageType.ERROR;
					refused.error = new GameMessage.Error();
					refused.error.code = 401;
					Send(refused);
					break;
				}
				// The opponent is found at once: the bot.
				GameMessage.Message info = new GameMessage.Message();
				info.type = GameMessage.Message.MessageType.INFO;
				info.userId = GameServer.BOT_ID;
				info.vs = new GameMessage.Vs();
				info.vs.name = GameServer.BOT_NAME;
				info.vs.fbid = string.Empty;
				info.vs.shipConfig = botShip;
				info.vs.bot = true;
				Send(info);
				break;

			case GameMessage.Message.MessageType.SCENE_READY:
				// The game may report it twice (fight manager and flow manager); the fight starts once.
				if(!started)
				{
					started = true;
					GameMessage.Message start = new GameMessage.Message();
					start.type = GameMessage.Message.MessageType.START_FIGHT;
					start.userId = player.uid;
					Send(start);
				}
				break;

			case GameMessage.Message.MessageType.ACTIVATE_ROOM:
			case GameMessage.Message.MessageType.ACTIVATE_ROOM_ON:
				Send(Grant(_message));
				break;

			case GameMessage.Message.MessageType.END_BATTLE:
				// A retreat: the one who sent it (userId) loses. Otherwise the game names the winner.
				if(_message.endBattle != null && _message.endBattle.endBattleState == GameMessage.EndBattle.BattleStateType.RETREAT)
				{
					End(_message.userId == player.uid ? GameServer.BOT_ID : player.uid, GameMessage.EndBattle.BattleStateType.RETREAT);
				}
				else if(_message.endBattle != null)
				{
					End(_message.endBattle.winnerId, _message.endBattle.endBattleState);
				}
				break;

			case GameMessage.Message.MessageType.ERROR:
				// The side that reports an error loses, as on a lost connection.
				End(_message.userId == player.uid ? GameServer.BOT_ID : player.uid, GameMessage.EndBattle.BattleStateType.DISCONNECTED);
				break;

			case GameMessage.Message.MessageType.PING:
			case GameMessage.Message.MessageType.SYNC:
				// The game echoes every PING and SYNC it gets. The server's echo goes back with userId
				// 0, so the game's echo of it (userId kept) is not answered again.
				if(_message.userId != 0)
				{
					_message.userId = 0;
					Send(_message);
				}
				break;
		}
	}

	/// <summary>
	/// The answer to an activation: the same type, subject and target with RESP_OK while the fight
	/// runs (RESP_ERR_NO_ENERGY before it starts or after it ends, so the game refunds the energy),
	/// for the same owner (the player or the bot), with an empty deltaState: the server works out no
	/// effects.
	/// </summary>
	private GameMessage.Message Grant(GameMessage.Message _request)
	{
		GameMessage.ActionResponseCode status = (started && !ended) ? GameMessage.ActionResponseCode.RESP_OK : GameMessage.ActionResponseCode.RESP_ERR_NO_ENERGY;

		GameMessage.Message reply = new GameMessage.Message();
		reply.type = _request.type;
		reply.userId = _request.userId;
		if(_request.type == GameMessage.Message.MessageType.ACTIVATE_ROOM)
		{
			reply.action = new GameMessage.Action();
			reply.action.subjectId = _request.action != null ? _request.action.subjectId : 0;
			reply.action.status = status;
		}
		else
		{
			reply.targeted = new GameMessage.TargetedAction();
			if(_request.targeted != null)
			{
				reply.targeted.subjectId = _request.targeted.subjectId;
				reply.targeted.targetUserId = _request.targeted.targetUserId;
				reply.targeted.targetId = _request.targeted.targetId;
			}
			reply.targeted.status = status;
		}
		if(status == GameMessage.ActionResponseCode.RESP_OK)
		{
			reply.deltaState = new GameMessage.DeltaState();
		}
		return reply;
	}

	/// <summary>
	/// Ends the match once: the result goes to the player's profile and END_BATTLE to the game,
	/// which then disconnects.
	/// </summary>
	private void End(long _winnerId, GameMessage.EndBattle.BattleStateType _state)
	{
		if(ended)
		{
			return;
		}
		ended = true;

		bool playerWon = _winnerId == player.uid;
		GameMessage.EndBattle.RankingOutcome playerOutcome, botOutcome;
		server.FinishMatch(this, playerWon, out playerOutcome, out botOutcome);

		GameMessage.Message end = new GameMessage.Message();
		end.type = GameMessage.Message.MessageType.END_BATTLE;
		end.userId = player.uid;
		end.endBattle = new GameMessage.EndBattle();
		end.endBattle.endBattleState = _state;
		end.endBattle.winnerId = playerWon ? player.uid : GameServer.BOT_ID;
		end.endBattle.winnerOutcome = playerWon ? playerOutcome : botOutcome;
		end.endBattle.loserOutcome = playerWon ? botOutcome : playerOutcome;
		Send(end);
	}

	private void Send(GameMessage.Message _message)
	{
		lock(sendLock)
		{
			Serializer.SerializeWithLengthPrefix(stream, _message, PrefixStyle.Fixed32BigEndian);
			stream.Flush();
		}
	}
}
