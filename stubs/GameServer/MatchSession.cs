// Stand-in for the game server's real-time PvP socket (the one RealTimeNetwork talks to): a TCP
// socket on 127.0.0.1 where every message is a protobuf GameMessage.Message (the game's own contract
// file, compiled in) behind a 4-byte big-endian length. The server plays the opponent as a bot whose
// rooms the game's own AI fires. It keeps the master copies of both ships with the game's own
// ShipModel (ModelMode.MasterServer), as OfflineAuthorizationService does in an offline fight: it
// grants or refuses each activation, sends what it changed and the shots that follow, and ends the
// fight when a ship is down.

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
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
	private const int TICK_MS = 50;

	/// <summary>
	/// The game's models share static pools and randoms: one match at a time works on them.
	/// </summary>
	private static readonly object models = new object();

	private GameServer server;
	private Player player;
	private JsonObject playerShip;
	private JsonObject botShip;
	private string ticket = Guid.NewGuid().ToString("N");
	private TcpListener listener;
	private TcpClient client;
	private NetworkStream stream;
	private Thread thread;
	private readonly object sendLock = new object();
	private bool started = false;
	private bool fighting = false;
	private bool ended = false;
	private Dictionary<long, ShipModel> ships = new Dictionary<long, ShipModel>();
	private Dictionary<long, int> nextDroneId = new Dictionary<long, int>();
	private List<DeltaState> deltas = new List<DeltaState>();

	/// <summary>
	/// The ships are profile ship entries ({sku, hp, rooms}): the player's, with the hull it brings,
	/// and the bot's.
	/// </summary>
	public MatchSession(GameServer _server, Player _player, JsonObject _playerShip, JsonObject _botShip)
	{
		server = _server;
		player = _player;
		playerShip = _playerShip;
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
			lock(models)
			{
				UnityEngine.Engine.ResourcesPath = server.ResourcesPath;
				AddShip(player.uid, playerShip);
				AddShip(GameServer.BOT_ID, botShip);
			}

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
				lock(models)
				{
					Answer(message);
				}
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
			lock(models)
			{
				if(started && !ended)
				{
					// The player left the fight.
					ended = true;
					GameMessage.EndBattle.RankingOutcome playerOutcome, botOutcome;
					server.FinishMatch(this, false, out playerOutcome, out botOutcome);
				}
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
				info.vs.shipConfig = botShip.ToJsonString();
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

					Thread fight = new Thread(Fight);
					fight.IsBackground = true;
					fight.Start(RulesManager.Instance.settings.GetAsFloat("inicialCountdown", 1));
				}
				break;

			case GameMessage.Message.MessageType.ACTIVATE_ROOM:
			case GameMessage.Message.MessageType.ACTIVATE_ROOM_ON:
				Activate(_message);
				break;

			case GameMessage.Message.MessageType.END_BATTLE:
				// A retreat: the one who sent it (userId) loses. Who wins a fight is the server's to say.
				if(_message.endBattle != null && _message.endBattle.endBattleState == GameMessage.EndBattle.BattleStateType.RETREAT)
				{
					End(_message.userId == player.uid ? GameServer.BOT_ID : player.uid, GameMessage.EndBattle.BattleStateType.RETREAT);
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
	/// The ship's master copy, as OfflineAuthorizationService keeps it: the ship entry read with the
	/// game's ShipData (by sku and room list; ShipData.LoadData would ask the game's network for the
	/// time), its rooms laid out as the game's ShipView lays them out (ids by slot).
	/// </summary>
	private void AddShip(long _owner, JsonObject _entry)
	{
		JsonArray rooms = _entry["rooms"] as JsonArray;
		ShipData data = new ShipData();
		data.LoadDataFromSku(Player.GetText(_entry, "sku"), rooms == null);
		if(rooms != null)
		{
			List<string> skus = new List<string>();
			foreach(JsonNode room in rooms)
			{
				skus.Add(Player.Text(room));
			}
			data.LoadDistribution(string.Join(",", skus));
		}
		if(_entry["hp"] != null)
		{
			data.currentHP = Math.Clamp((int)Player.ToLong(_entry["hp"]), 0, data.maxHP);
		}

		ShipModel ship = new ShipModel(data);
		for(int i = 0; i < data.rooms.Count; i++)
		{
			ship.rooms.Add(new RoomModel(data.rooms[i] != null ? data.rooms[i] : RoomData.CreateRoomData(RoomData.EmptyRoomSKUAttack)));
		}
		ship.FillRoomsWithEmpties();
		for(int i = 0; i < ship.rooms.Count; i++)
		{
			ship.rooms[i].roomId = i;
			ship.rooms[i].parentShip = ship;
			ship.rooms[i].owner = _owner;
		}
		ship.owner = _owner;
		ship.SetWorkingMode(ModelMode.MasterServer);
		ship.calculateDamagesForShieldAndFlaresPercent();
		OfflineAuthorizationService.EnsureSpecialData(ship);
		ship.criticalChangeRandom.setSeed(DateTime.Now.Ticks + _owner);
		ship.flaresRandom.setSeed(DateTime.Now.Ticks - _owner);
		ships[_owner] = ship;
		nextDroneId[_owner] = ship.rooms.Count;
	}

	private long GetEnemy(long _owner)
	{
		return _owner == player.uid ? GameServer.BOT_ID : player.uid;
	}

	/// <summary>
	/// After the countdown, runs the ships' time on the server's clock until the match ends.
	/// </summary>
	private void Fight(object _countdown)
	{
		try
		{
			Thread.Sleep(TimeSpan.FromSeconds((float)_countdown));
			Stopwatch clock = Stopwatch.StartNew();
			while(true)
			{
				lock(models)
				{
					if(ended)
					{
						return;
					}
					fighting = true;
					float seconds = (float)clock.Elapsed.TotalSeconds;
					clock.Restart();
					Advance(seconds);
				}
				Thread.Sleep(TICK_MS);
			}
		}
		catch(Exception e)
		{
			if(!(e is IOException || e is ObjectDisposedException))
			{
				Console.WriteLine("[GameServer] Match of " + player.uid + ": " + e);
			}
		}
	}

	/// <summary>
	/// Each ship's energy, rooms and drones move on; every shot goes to the game as DELAYED_ACTION
	/// (a special's bomb aimed at the enemy hull), then a ship that is down loses.
	/// </summary>
	private void Advance(float _seconds)
	{
		foreach(KeyValuePair<long, ShipModel> pair in ships)
		{
			ShipModel enemy = ships[GetEnemy(pair.Key)];
			pair.Value.AdvanceTime(_seconds, enemy, deltas);
			foreach(DeltaState ds in deltas)
			{
				if(ds.origin == GameMessage.Delayed.DelayedOrigin.SPECIAL_BOMB)
				{
					ds.targetUserId = enemy.owner;
					ds.targetId = -1;
				}
				if(ships.ContainsKey(ds.owner))
				{
					GameMessage.Message shot = new GameMessage.Message();
					shot.type = GameMessage.Message.MessageType.DELAYED_ACTION;
					shot.userId = ds.owner;
					shot.delayed = new GameMessage.Delayed();
					shot.delayed.subjectId = ds.subjectId;
					shot.delayed.targetUserId = (int)ds.targetUserId;
					shot.delayed.targetId = ds.targetId;
					shot.delayed.origin = ds.origin;
					shot.deltaState = ToMessage(ds);
					Send(shot);
				}
				ds.Reset();
				DeltaState.pool.ReturnToPool(ds);
			}
			deltas.Clear();
		}
		CheckEnd();
	}

	/// <summary>
	/// A ship with no hull or no living room left loses.
	/// </summary>
	private void CheckEnd()
	{
		foreach(KeyValuePair<long, ShipModel> pair in ships)
		{
			if(pair.Value.currentHP <= 0 || !pair.Value.HasRoomsAlive())
			{
				End(GetEnemy(pair.Key), GameMessage.EndBattle.BattleStateType.SERVER);
				return;
			}
		}
	}

	/// <summary>
	/// Answers an activation of the player or the bot with the same type, subject and target, as
	/// OfflineAuthorizationService.CheckActivation decides it. A granted activation runs on the
	/// master copy and its changes go back in deltaState. A drone asking to shoot gets no answer:
	/// drones fire on their own.
	/// </summary>
	private void Activate(GameMessage.Message _request)
	{
		bool targeted = _request.type == GameMessage.Message.MessageType.ACTIVATE_ROOM_ON;
		GameMessage.TargetedAction target = _request.targeted ?? new GameMessage.TargetedAction();
		int index = targeted ? target.subjectId : (_request.action != null ? _request.action.subjectId : 0);
		ShipModel ship;
		ships.TryGetValue(_request.userId, out ship);
		if(ship != null && index >= ship.rooms.Count)
		{
			return;
		}

		ShipModel enemy = ship != null ? ships[GetEnemy(ship.owner)] : null;
		RoomModel room;
		SceneManager.ErrorCode error;
		RoomModel.ETargetType targetType;
		int targetId;
		GameMessage.ActionResponseCode status = GameMessage.ActionResponseCode.RESP_OK;
		if(!OfflineAuthorizationService.CheckActivation(ship, enemy, index, fighting && !ended, targeted, target.targetUserId, target.targetId, out room, out error, out targetType, out targetId))
		{
			status = ToResponseCode(error);
		}

		GameMessage.Message reply = new GameMessage.Message();
		reply.type = _request.type;
		reply.userId = _request.userId;
		if(targeted)
		{
			reply.targeted = new GameMessage.TargetedAction();
			reply.targeted.subjectId = index;
			reply.targeted.targetUserId = target.targetUserId;
			reply.targeted.targetId = target.targetId;
			reply.targeted.status = status;
		}
		else
		{
			reply.action = new GameMessage.Action();
			reply.action.subjectId = index;
			reply.action.status = status;
		}
		if(status == GameMessage.ActionResponseCode.RESP_OK)
		{
			DeltaState ds = DeltaState.pool.GetFromPool();
			int droneId = nextDroneId[ship.owner];
			if(room.ExecuteActivation(enemy, targetType, targetId, droneId, ds) != null)
			{
				nextDroneId[ship.owner] = droneId + 1;
			}
			reply.deltaState = ToMessage(ds);
			ds.Reset();
			DeltaState.pool.ReturnToPool(ds);
		}
		Send(reply);

		if(status == GameMessage.ActionResponseCode.RESP_OK)
		{
			CheckEnd();
		}
	}

	private static GameMessage.ActionResponseCode ToResponseCode(SceneManager.ErrorCode _error)
	{
		switch(_error)
		{
			case SceneManager.ErrorCode.DESTROYED: return GameMessage.ActionResponseCode.RESP_ERR_BODY_DESTROYED;
			case SceneManager.ErrorCode.INVALID_SUBJECT: return GameMessage.ActionResponseCode.RESP_ERR_INVALID_BODY;
			case SceneManager.ErrorCode.INVALID_TARGET: return GameMessage.ActionResponseCode.RESP_ERR_INVALID_TARGET;
			case SceneManager.ErrorCode.STUNNED: return GameMessage.ActionResponseCode.RESP_ERR_STUNNED;
			default: return GameMessage.ActionResponseCode.RESP_ERR_NO_ENERGY;
		}
	}

	/// <summary>
	/// A change of the game's models as the socket carries it: per user, the ship's hull, shield and
	/// flares, and the HP of rooms and drones by id.
	/// </summary>
	private static GameMessage.DeltaState ToMessage(DeltaState _ds)
	{
		GameMessage.DeltaState message = new GameMessage.DeltaState();
		foreach(KeyValuePair<long, UserDelta> pair in _ds.usersDelta)
		{
			GameMessage.UserDelta user = new GameMessage.UserDelta();
			user.userId = pair.Key;
			user.shipHP = pair.Value.shipHP;
			user.shield = pair.Value.shield;
			user.flare = pair.Value.flare;
			foreach(KeyValuePair<int, int> body in pair.Value.roomsHP)
			{
				user.roomsHP.Add(new GameMessage.BodyDelta { id = body.Key, hp = body.Value });
			}
			foreach(KeyValuePair<int, int> body in pair.Value.dronesHP)
			{
				user.dronesHP.Add(new GameMessage.BodyDelta { id = body.Key, hp = body.Value });
			}
			message.usersDelta.Add(user);
		}
		return message;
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
		fighting = false;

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
