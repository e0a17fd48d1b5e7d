// Stand-in for the game's server (HTTP side): answers, on 127.0.0.1, the JSON actions that
// RequestNetworkOnline sends (POST /<action> with the parameters plus uid and token), in the shapes
// RequestNetworkOffline answers them locally. It keeps one profile per player in memory and opens a
// real-time socket (MatchSession) for each arena match. It is not a rebuilt server.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

/// <summary>
/// The local game server: login, the players' profiles, the actions that change them, leaderboards,
/// daily missions, purchases, and the arena matches against a bot.
/// </summary>
public class GameServer
{
	public const int DEFAULT_PORT = 8090;
	public const string HOST = "127.0.0.1";
	public const long BOT_ID = 1;
	public const string BOT_NAME = "Bot";
	public const int BOT_ELO = 1000;
	public const int ELO_CHANGE = 20;

	private const long FIRST_UID = 100001;
	private const int DAILY_MISSIONS_AMOUNT = 3;
	private const string LOADING_STEP = "api/loading/step";
	private const string ASSETS_FOLDER = "assets/";

	private readonly object sync = new object();
	private int port;
	private string resourcesPath;
	private string assetsPath;
	private ServerRules rules;
	private string universeText;
	private HttpListener listener;
	private Thread thread;
	private Random random = new Random();
	private long nextUid = FIRST_UID;
	private List<Player> players = new List<Player>();
	private List<MatchSession> matches = new List<MatchSession>();

	/// <summary>
	/// _resourcesPath is the game's Resources folder; by default it is looked for from the program's
	/// folder and from the current folder upwards. _assetsPath holds the files the game may download,
	/// each as <version>/<path> (e.g. 2/rules/items.xml), whose rules the server reads too; none
	/// without it.
	/// </summary>
	public GameServer(int _port = DEFAULT_PORT, string _resourcesPath = null, string _assetsPath = null)
	{
		port = _port;
		resourcesPath = _resourcesPath ?? FindResources();
		assetsPath = _assetsPath;
		rules = new ServerRules(resourcesPath, assetsPath);
	}

	public int Port
	{
		get
		{
			return port;
		}
	}

	public string ResourcesPath
	{
		get
		{
			return resourcesPath;
		}
	}

	public void Start()
	{
		universeText = File.ReadAllText(Path.Combine(resourcesPath, "offline", "universe.json"));

		listener = new HttpListener();
		listener.Prefixes.Add("http://" + HOST + ":" + port + "/");
		listener.Start();

		thread = new Thread(Serve);
		thread.IsBackground = true;
		thread.Start();
	}

	public void Stop()
	{
		if(listener == null)
		{
			return;
		}
		listener.Close();
		listener = null;
		thread.Join(2000);

		List<MatchSession> open;
		lock(sync)
		{
			open = new List<MatchSession>(matches);
			matches.Clear();
		}
		foreach(MatchSession match in open)
		{
			match.Close();
		}
	}

	/// <summary>
	/// The player with this uid; null when the server does not know it.
	/// </summary>
	public Player FindPlayer(long _uid)
	{
		lock(sync)
		{
			return players.Find(p => p.uid == _uid);
		}
	}

	public static double Now()
	{
		return (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds;
	}

	////////////
	// HTTP //
	////////////

	private void Serve()
	{
		while(true)
		{
			HttpListenerContext context;
			try
			{
				context = listener.GetContext();
			}
			catch(Exception)
			{
				// Stop closed the listener.
				return;
			}
			Handle(context);
		}
	}

	private void Handle(HttpListenerContext _context)
	{
		string action = _context.Request.Url.AbsolutePath.Trim('/');
		if(_context.Request.HttpMethod == "GET" && action.StartsWith(ASSETS_FOLDER))
		{
			ServeAsset(_context, action.Substring(ASSETS_FOLDER.Length));
			return;
		}
		int status = 200;
		JsonNode reply;
		try
		{
			string text;
			using(StreamReader reader = new StreamReader(_context.Request.InputStream, Encoding.UTF8))
			{
				text = reader.ReadToEnd();
			}
			if(action == LOADING_STEP)
			{
				// The loading funnel metric (RTAnalyticsAgent): its body is encrypted, and the
				// server keeps no metrics, so it is only acknowledged.
				reply = new JsonObject();
			}
			else
			{
				JsonObject data = string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonNode.Parse(text) as JsonObject;
				if(data == null)
				{
					status = 400;
					reply = NewError(400, "The body is not a JSON object");
				}
				else
				{
					lock(sync)
					{
						reply = Answer(action, data, ref status);
					}
				}
			}
		}
		catch(Exception e)
		{
			status = 500;
			reply = NewError(500, e.Message);
		}

		Console.WriteLine("[GameServer] " + action + " " + status);

		byte[] body = Encoding.UTF8.GetBytes(reply != null ? reply.ToJsonString() : "{}");
		try
		{
			_context.Response.StatusCode = status;
			_context.Response.ContentType = "application/json";
			_context.Response.ContentLength64 = body.Length;
			_context.Response.OutputStream.Write(body, 0, body.Length);
			_context.Response.Close();
		}
		catch(Exception e)
		{
			Console.WriteLine("[GameServer] Could not answer " + action + ": " + e.Message);
		}
	}

	/// <summary>
	/// Every action but auth needs the uid and token the login gave.
	/// </summary>
	private JsonNode Answer(string _action, JsonObject _data, ref int _status)
	{
		if(_action == "auth")
		{
			return Login(_data);
		}

		long uid;
		long.TryParse(Player.GetText(_data, "uid"), NumberStyles.Integer, CultureInfo.InvariantCulture, out uid);
		Player player = players.Find(p => p.uid == uid);
		if(player == null || player.token != Player.GetText(_data, "token"))
		{
			_status = 401;
			return NewError(401, "Not logged in");
		}

		// A transaction sent with the action (its raw text) changes the player's currencies.
		player.ApplyRawTransaction(Player.GetText(_data, "raw"));

		switch(_action)
		{
			case "universe":
				return player.profile.DeepClone();

			case "pvp/match":
				return OpenMatch(player, _data);

			case "dailymissions/get":
			case "dailymissions/renew":
			case "dailymissions/sync":
			case "dailymissions/rewarded":
			case "dailymissions/expired":
				return ApplyDailyMissionsAction(player, _action, _data);

			case "settings/device":
				return player.profile["deviceSettings"] != null ? player.profile["deviceSettings"].DeepClone() : new JsonObject();

			case "settings/language":
				player.profile["language"] = Player.GetText(_data, "language");
				return new JsonObject();

			case "purchase/verify":
				return VerifyPurchase(player, _data, ref _status);

			case "purchase/pending":
				return HandOutPendingTransactions(player);

			case "purchase/roompack":
				ServerRules.Definition pack = rules.GetDefinition("items", Player.GetText(_data, "item"));
				if(pack != null && !pack.Has("pricePC") && !pack.Has("priceSC"))
				{
					player.SetLong("lastFreeRoomPack", (long)(Now() * 1000));
				}
				return new JsonObject();

			case "roompack/open":
				return OpenPack(player, _data, ref _status);

			case "purchase/junkyard":
				JsonArray rewards = _data["rewards"] as JsonArray;
				if(rewards != null)
				{
					foreach(JsonNode reward in rewards)
					{
						player.ApplyTransactionJson(reward);
					}
				}
				return new JsonObject();

			case "assets/lut":
				return GetAssetsLut();

			case "api/leaderboard/global":
			case "api/leaderboard/local":
			case "api/leaderboard/friends":
				return GetLeaderboard(player, _action, _data);

			case "api/league/info":
				return GetLeagueInfo(player);

			case "api/social/mappings":
				return GetSocialMappings(_data);

			case "api/social/add":
				return AddSocialId(player, _data, ref _status);

			default:
				player.ApplyAction(_action, _data, rules, Now());
				return new JsonObject();
		}
	}

	/// <summary>
	/// {uid, token, isNewUser, serverTime, randomSeed, country, config, customizer}: the profile's
	/// Config parameters and customizer, if any; a device seen before logs in as the same player.
	/// </summary>
	private JsonNode Login(JsonObject _data)
	{
		string deviceId = Player.GetText(_data, "deviceId");
		string country = Player.GetText(_data, "country");

		Player player = players.Find(p => p.deviceId == deviceId);
		bool isNewUser = player == null;
		if(isNewUser)
		{
			player = new Player(nextUid++, deviceId, country, JsonNode.Parse(universeText) as JsonObject);
			players.Add(player);
		}
		else
		{
			player.token = Guid.NewGuid().ToString("N");
		}
		if(!string.IsNullOrEmpty(country))
		{
			player.country = country;
		}

		JsonObject reply = new JsonObject();
		reply["uid"] = player.uid.ToString(CultureInfo.InvariantCulture);
		reply["token"] = player.token;
		reply["isNewUser"] = isNewUser;
		reply["serverTime"] = Now();
		reply["randomSeed"] = (player.uid % int.MaxValue).ToString(CultureInfo.InvariantCulture);
		reply["country"] = player.country;
		reply["config"] = player.profile["config"] != null ? player.profile["config"].DeepClone() : new JsonObject();
		if(player.profile["customizer"] != null)
		{
			reply["customizer"] = player.profile["customizer"].DeepClone();
		}
		return reply;
	}

	///////////
	// PVP //
	///////////

	/// <summary>
	/// Opens the real-time socket of a match against the bot, which flies the stock ship of the
	/// player's ship type (its first level, with its default rooms) at full hull; the player's ship
	/// fights with the hull the game sends (hp): {battlesDisabled, host, port, ticket}.
	/// </summary>
	private JsonNode OpenMatch(Player _player, JsonObject _data)
	{
		foreach(MatchSession old in matches.FindAll(m => m.Player == _player))
		{
			old.Close();
			matches.Remove(old);
		}

		JsonObject ship = _player.GetShip((int)Player.ToLong(_data["sid"])) ?? _player.GetCurrentShip();
		string type = rules.GetDefinition("ships", Player.GetText(ship, "sku")).Get("type");
		JsonObject botShip = new JsonObject();
		botShip["sid"] = "1";
		botShip["sku"] = rules.FindAll("ships", "type", type).Find(d => d.Get("levelId") == "1").Sku;

		JsonObject playerShip = (JsonObject)ship.DeepClone();
		if(_data["hp"] != null)
		{
			playerShip["hp"] = Player.GetText(_data, "hp");
		}
		MatchSession match = new MatchSession(this, _player, playerShip, botShip);
		match.Start();
		matches.Add(match);

		JsonObject reply = new JsonObject();
		reply["battlesDisabled"] = false;
		reply["host"] = HOST;
		reply["port"] = match.Port;
		reply["ticket"] = match.Ticket;
		return reply;
	}

	/// <summary>
	/// Records a match's result in the player's profile (ELO, wins, losses) and gives both sides'
	/// ranking outcomes. The bot's ELO stays at BOT_ELO between matches.
	/// </summary>
	public void FinishMatch(MatchSession _match, bool _playerWon, out GameMessage.EndBattle.RankingOutcome _playerOutcome, out GameMessage.EndBattle.RankingOutcome _botOutcome)
	{
		lock(sync)
		{
			Player player = _match.Player;
			long delta = _playerWon ? ELO_CHANGE : -Math.Min(ELO_CHANGE, player.Elo);
			player.SetLong("elo", player.Elo + delta);
			string total = _playerWon ? "totalWins" : "totalLosses";
			player.SetLong(total, player.GetLong(total) + 1);

			_playerOutcome = new GameMessage.EndBattle.RankingOutcome();
			_playerOutcome.globalRank = GetSortedPlayers().IndexOf(player) + 1;
			_playerOutcome.currentELO = (int)player.Elo;
			_playerOutcome.deltaELO = (int)delta;
			_playerOutcome.currentLeague = string.Empty;

			_botOutcome = new GameMessage.EndBattle.RankingOutcome();
			_botOutcome.currentELO = BOT_ELO - (int)delta;
			_botOutcome.deltaELO = -(int)delta;
			_botOutcome.currentLeague = string.Empty;
		}
	}

	public void ForgetMatch(MatchSession _match)
	{
		lock(sync)
		{
			matches.Remove(_match);
		}
	}

	////////////////////
	// DAILY MISSIONS //
	////////////////////

	/// <summary>
	/// Applies a daily missions action to the player's missions state ({status, startingTime,
	/// missions}) and returns that state; a collected mission's reward reaches the profile.
	/// </summary>
	private JsonNode ApplyDailyMissionsAction(Player _player, string _action, JsonObject _data)
	{
		JsonObject state = _player.profile["dailyMissions"] as JsonObject;
		if(state == null || _action == "dailymissions/renew")
		{
			state = CreateDailyMissions();
			_player.profile["dailyMissions"] = state;
		}

		switch(_action)
		{
			case "dailymissions/sync":
				JsonObject synced = _data["state"] as JsonObject;
				if(synced != null && synced["missions"] != null)
				{
					state["missions"] = synced["missions"].DeepClone();
				}
				break;

			case "dailymissions/rewarded":
				JsonArray missions = state["missions"] as JsonArray;
				if(missions != null)
				{
					foreach(JsonNode mission in missions)
					{
						if(Player.GetText(mission, "sku") == Player.GetText(_data, "sku"))
						{
							mission["status"] = "COLLECTED";
						}
					}
				}
				_player.ApplyRawTransaction(Player.GetText(_data, "reward"));
				break;

			case "dailymissions/expired":
				state["status"] = "EXPIRED";
				break;
		}
		return state.DeepClone();
	}

	/// <summary>
	/// New missions starting now, drawn from the daily mission definitions; EMPTY when there are none.
	/// </summary>
	private JsonObject CreateDailyMissions()
	{
		List<ServerRules.Definition> definitions = new List<ServerRules.Definition>(rules.GetDefinitions("dailyMissionDefinitions"));
		JsonArray missions = new JsonArray();
		while(definitions.Count > 0 && missions.Count < DAILY_MISSIONS_AMOUNT)
		{
			int index = random.Next(definitions.Count);
			JsonObject mission = new JsonObject();
			mission["sku"] = definitions[index].Sku;
			mission["status"] = "RUNNING";
			mission["progress"] = "0";
			missions.Add(mission);
			definitions.RemoveAt(index);
		}

		JsonObject state = new JsonObject();
		state["status"] = missions.Count > 0 ? "RUNNING" : "EMPTY";
		state["startingTime"] = ((long)(Now() * 1000)).ToString(CultureInfo.InvariantCulture);
		state["missions"] = missions;
		return state;
	}

	///////////////
	// PURCHASES //
	///////////////

	/// <summary>
	/// A store purchase of premium currency (a "credits" definition whose googleID is the product)
	/// is paid: its amount waits as a pending transaction, which the game asks for next.
	/// </summary>
	private JsonNode VerifyPurchase(Player _player, JsonObject _data, ref int _status)
	{
		JsonNode purchase = null;
		try
		{
			purchase = JsonNode.Parse(Player.GetText(_data, "purchase"));
		}
		catch(Exception)
		{
		}
		string productId = Player.GetText(purchase, "productId");
		ServerRules.Definition credits = rules.Find("credits", "googleID", productId);
		if(credits == null)
		{
			_status = 404;
			return NewError(404, "Unknown product " + productId);
		}

		_player.pendingTransactions.Add("pc:" + credits.GetInt("useAction", 0));

		JsonObject reply = new JsonObject();
		reply["status"] = "PAID";
		reply["orderId"] = Player.GetText(purchase, "orderId");
		reply["productId"] = productId;
		reply["noTrack"] = "true";
		return reply;
	}

	/// <summary>
	/// {transactions: [{id, raw}]}: the pending transactions, now given to the player.
	/// </summary>
	private JsonNode HandOutPendingTransactions(Player _player)
	{
		JsonArray transactions = new JsonArray();
		foreach(string raw in _player.pendingTransactions)
		{
			_player.ApplyRawTransaction(raw);
			JsonObject transaction = new JsonObject();
			transaction["id"] = Guid.NewGuid().ToString("N");
			transaction["raw"] = raw;
			transactions.Add(transaction);
		}
		_player.pendingTransactions.Clear();

		JsonObject reply = new JsonObject();
		reply["transactions"] = transactions;
		return reply;
	}

	/// <summary>
	/// {rooms: "sku1,sku2,..."}: one room for each element of the pack's sequence context
	/// (roomPackElementDefinitions with context = the item's sequenceContext), added to the
	/// player's inventory.
	/// </summary>
	private JsonNode OpenPack(Player _player, JsonObject _data, ref int _status)
	{
		string itemSku = Player.GetText(_data, "item");
		ServerRules.Definition pack = rules.GetDefinition("items", itemSku);
		List<string> rooms = new List<string>();
		if(pack != null)
		{
			foreach(ServerRules.Definition element in rules.FindAll("roomPackElementDefinitions", "context", pack.Get("sequenceContext")))
			{
				string room = DrawPackRoom(element);
				if(!string.IsNullOrEmpty(room))
				{
					rooms.Add(room);
				}
			}
		}

		if(rooms.Count == 0)
		{
			_status = 404;
			return NewError(404, "No rooms for the pack " + itemSku);
		}

		foreach(string room in rooms)
		{
			_player.AddToInventory("room", room, 1);
		}
		JsonObject reply = new JsonObject();
		reply["rooms"] = string.Join(",", rooms);
		return reply;
	}

	/// <summary>
	/// elementType "room_sku": the room of item itemSku. Otherwise a random room item ("items" of
	/// type room) with the element's rarity and a group from minRoomGroup to maxRoomGroup.
	/// </summary>
	private string DrawPackRoom(ServerRules.Definition _element)
	{
		if(_element.Get("elementType") == "room_sku" || (_element.Has("itemSku") && !_element.Has("elementType")))
		{
			ServerRules.Definition item = rules.GetDefinition("items", _element.Get("itemSku"));
			return item != null ? item.Get("useAction") : null;
		}

		string rarity = _element.Get("rarity");
		int minGroup = _element.GetInt("minRoomGroup", 0);
		int maxGroup = _element.GetInt("maxRoomGroup", int.MaxValue);
		List<string> candidates = new List<string>();
		foreach(ServerRules.Definition item in rules.FindAll("items", "type", "room"))
		{
			int group = item.GetInt("group", 0);
			ServerRules.Definition room = rules.GetDefinition("rooms", item.Get("useAction"));
			if(room != null && group >= minGroup && group <= maxGroup && (rarity.Length == 0 || room.Get("rarity") == rarity))
			{
				candidates.Add(item.Get("useAction"));
			}
		}
		return candidates.Count > 0 ? candidates[random.Next(candidates.Count)] : null;
	}

	////////////
	// ASSETS //
	////////////

	/// <summary>
	/// {"http://127.0.0.1:port/assets/": {path: version}}: the files the server serves, each at the
	/// highest version the assets folder holds it.
	/// </summary>
	private JsonNode GetAssetsLut()
	{
		JsonObject files = new JsonObject();
		foreach(KeyValuePair<int, string> folder in ServerRules.GetServedFolders(assetsPath))
		{
			foreach(string file in Directory.GetFiles(folder.Value, "*", SearchOption.AllDirectories))
			{
				files[Path.GetRelativePath(folder.Value, file).Replace('\\', '/')] = folder.Key;
			}
		}
		JsonObject lut = new JsonObject();
		lut["http://" + HOST + ":" + port + "/" + ASSETS_FOLDER] = files;
		return lut;
	}

	/// <summary>
	/// GET assets/<version>/<path>: the file of the assets folder, gzipped when <path>.gz is asked
	/// for (as ResourceLoader first does); 404 when there is none.
	/// </summary>
	private void ServeAsset(HttpListenerContext _context, string _file)
	{
		bool gzip = _file.EndsWith(".gz");
		string path = assetsPath != null ? Path.Combine(assetsPath, gzip ? _file.Substring(0, _file.Length - 3) : _file) : null;
		byte[] body = path != null && File.Exists(path) ? File.ReadAllBytes(path) : null;
		if(body != null && gzip)
		{
			MemoryStream zipped = new MemoryStream();
			using(GZipStream zip = new GZipStream(zipped, CompressionMode.Compress))
			{
				zip.Write(body, 0, body.Length);
			}
			body = zipped.ToArray();
		}

		Console.WriteLine("[GameServer] GET " + ASSETS_FOLDER + _file + " " + (body != null ? 200 : 404));
		try
		{
			_context.Response.StatusCode = body != null ? 200 : 404;
			if(body != null)
			{
				_context.Response.OutputStream.Write(body, 0, body.Length);
			}
			_context.Response.Close();
		}
		catch(Exception e)
		{
			Console.WriteLine("[GameServer] Could not answer " + _file + ": " + e.Message);
		}
	}

	/////////////////////////////
	// LEADERBOARDS AND SOCIAL //
	/////////////////////////////

	/// <summary>
	/// {current, starting, rank}: the players the server knows, best ELO first; all of them
	/// (global), those of a country (local) or the player and the given uids (friends). starting is
	/// the board the player was last shown (the profile keeps it, shownLeaderboards), at first
	/// current.
	/// </summary>
	private JsonNode GetLeaderboard(Player _player, string _action, JsonObject _data)
	{
		string region = Player.GetText(_data, "region");
		List<string> friends = new List<string>();
		JsonArray uids = _data["uids"] as JsonArray;
		if(uids != null)
		{
			foreach(JsonNode friendUid in uids)
			{
				friends.Add(Player.Text(friendUid));
			}
		}

		JsonArray current = new JsonArray();
		string rank = "--";
		foreach(Player listed in GetSortedPlayers())
		{
			bool shown = _action == "api/leaderboard/global"
				|| (_action == "api/leaderboard/local" && listed.country == region)
				|| (_action == "api/leaderboard/friends" && (listed == _player || friends.Contains(listed.uid.ToString(CultureInfo.InvariantCulture))));
			if(shown)
			{
				current.Add(GetLeaderboardEntry(listed));
				if(listed == _player)
				{
					rank = current.Count.ToString(CultureInfo.InvariantCulture);
				}
			}
		}

		JsonObject reply = new JsonObject();
		JsonObject shownBoards = Player.GetOrAddObject(_player.profile, "shownLeaderboards");
		reply["current"] = current;
		reply["starting"] = (shownBoards[_action] ?? current).DeepClone();
		reply["rank"] = rank;
		shownBoards[_action] = current.DeepClone();
		return reply;
	}

	/// <summary>
	/// {uid, name, score, mostUsedShip, shipPower, totalWin, totalLoss, countryCode, fbid}; the ship
	/// is the selected one, its power the ship's rating plus its rooms' ratings.
	/// </summary>
	private JsonObject GetLeaderboardEntry(Player _player)
	{
		JsonObject ship = _player.GetCurrentShip();
		ServerRules.Definition shipDefinition = rules.GetDefinition("ships", Player.GetText(ship, "sku"));
		int shipPower = 0;
		if(shipDefinition != null)
		{
			shipPower = shipDefinition.GetInt("shipRating", 0);
			List<string> rooms = new List<string>();
			JsonArray roomsData = ship["rooms"] as JsonArray;
			if(roomsData != null)
			{
				foreach(JsonNode room in roomsData)
				{
					rooms.Add(Player.Text(room));
				}
			}
			else
			{
				rooms.AddRange(shipDefinition.Get("defaultRooms").Split(','));
			}
			foreach(string room in rooms)
			{
				ServerRules.Definition roomDefinition = rules.GetDefinition("rooms", room);
				if(roomDefinition != null && roomDefinition.Get("type") != "empty")
				{
					shipPower += roomDefinition.GetInt("roomRating", 0);
				}
			}
		}

		string fbid;
		_player.socialIds.TryGetValue("facebook", out fbid);

		JsonObject entry = new JsonObject();
		entry["uid"] = _player.uid.ToString(CultureInfo.InvariantCulture);
		entry["name"] = _player.Name;
		entry["score"] = _player.Elo.ToString(CultureInfo.InvariantCulture);
		entry["mostUsedShip"] = shipDefinition != null ? shipDefinition.Get("type") : string.Empty;
		entry["shipPower"] = shipPower.ToString(CultureInfo.InvariantCulture);
		entry["totalWin"] = _player.GetLong("totalWins").ToString(CultureInfo.InvariantCulture);
		entry["totalLoss"] = _player.GetLong("totalLosses").ToString(CultureInfo.InvariantCulture);
		entry["countryCode"] = _player.country;
		entry["fbid"] = fbid ?? string.Empty;
		return entry;
	}

	/// <summary>
	/// {state, seasonSku, timeOver, leagueSku, score, position, change, ranking}: the season running
	/// now and the player's league in it, none before the first arena battle (YOU_NEED_TO_FIGHT_PVP);
	/// change is PROMOTED or DEVOTED when that league is not the one last reported to the player,
	/// which the profile keeps (reportedLeague); the ranking lists the players of that league, best
	/// ELO first. Without seasons, MAINTENANCE.
	/// </summary>
	private JsonNode GetLeagueInfo(Player _player)
	{
		JsonObject reply = new JsonObject();
		double timeOver;
		ServerRules.Definition season = GetCurrentSeason(out timeOver);
		if(season == null)
		{
			reply["state"] = "MAINTENANCE";
			return reply;
		}
		reply["seasonSku"] = season.Sku;
		reply["timeOver"] = ((long)timeOver).ToString(CultureInfo.InvariantCulture);

		ServerRules.Definition league = GetLeague(_player);
		if(league == null)
		{
			reply["state"] = "YOU_NEED_TO_FIGHT_PVP";
			return reply;
		}

		JsonArray ranking = new JsonArray();
		foreach(Player listed in GetSortedPlayers())
		{
			if(GetLeague(listed) == league)
			{
				JsonObject entry = GetLeaderboardEntry(listed);
				entry["position"] = (ranking.Count + 1).ToString(CultureInfo.InvariantCulture);
				ranking.Add(entry);
				if(listed == _player)
				{
					reply["position"] = Player.GetText(entry, "position");
				}
			}
		}
		ServerRules.Definition reported = rules.GetDefinition("leagues", Player.GetText(_player.profile, "reportedLeague"));
		if(reported != null && reported != league)
		{
			reply["change"] = reported.GetInt("minScore", 0) < league.GetInt("minScore", 0) ? "PROMOTED" : "DEVOTED";
		}
		_player.profile["reportedLeague"] = league.Sku;
		reply["state"] = "FIGHTING_IN_A_LEAGUE";
		reply["leagueSku"] = league.Sku;
		reply["score"] = _player.Elo.ToString(CultureInfo.InvariantCulture);
		reply["ranking"] = ranking;
		return reply;
	}

	/// <summary>
	/// The "seasons" definitions follow one another in file order, as the game's offline answers
	/// count them (RequestNetworkOffline.GetSeasonIndex); _timeOver is the time the current one ends.
	/// </summary>
	private ServerRules.Definition GetCurrentSeason(out double _timeOver)
	{
		List<ServerRules.Definition> seasons = rules.GetDefinitions("seasons");
		int index = RequestNetworkOffline.GetSeasonIndex(seasons.ConvertAll(season => (long)season.GetInt("duration", 0)), Now(), out _timeOver);
		return index >= 0 ? seasons[index] : null;
	}

	/// <summary>
	/// The highest league whose minScore the player's ELO reaches (RequestNetworkOffline.GetLeagueIndex);
	/// null before any arena battle.
	/// </summary>
	private ServerRules.Definition GetLeague(Player _player)
	{
		List<ServerRules.Definition> leagues = rules.GetDefinitions("leagues");
		int index = (_player.GetLong("totalWins") + _player.GetLong("totalLosses") > 0) ? RequestNetworkOffline.GetLeagueIndex(leagues.ConvertAll(definition => definition.GetInt("minScore", 0)), _player.Elo) : -1;
		return index >= 0 ? leagues[index] : null;
	}

	/// <summary>
	/// {platforms: {platform: [ids]}} in, {gamecenter, facebook, googleplay: [uids]} back: the
	/// players who linked those platform ids (api/social/add). The game names its own platform's
	/// friends by its login platform ("ios", "android"), whose key is gamecenter or googleplay.
	/// </summary>
	private JsonNode GetSocialMappings(JsonObject _data)
	{
		JsonObject reply = new JsonObject();
		foreach(string platform in new string[] { "gamecenter", "facebook", "googleplay" })
		{
			reply[platform] = new JsonArray();
		}
		JsonObject platforms = _data["platforms"] as JsonObject;
		if(platforms == null)
		{
			return reply;
		}
		foreach(KeyValuePair<string, JsonNode> pair in platforms)
		{
			string platform = pair.Key == "ios" ? "gamecenter" : pair.Key == "android" ? "googleplay" : pair.Key;
			JsonArray uids = reply[platform] as JsonArray;
			JsonArray ids = pair.Value as JsonArray;
			if(uids == null || ids == null)
			{
				continue;
			}
			foreach(JsonNode id in ids)
			{
				Player linked = FindLinked(platform, Player.Text(id));
				if(linked != null)
				{
					uids.Add(linked.uid.ToString(CultureInfo.InvariantCulture));
				}
			}
		}
		return reply;
	}

	/// <summary>
	/// Links a platform id (userId) to the player. An id already linked to another player's game is
	/// refused, 409 with that game as "cloud": {deviceId, playtime (seconds since it was made), ship
	/// (its highest level ship)}, unless the link is to be overwritten: then it moves here.
	/// </summary>
	private JsonNode AddSocialId(Player _player, JsonObject _data, ref int _status)
	{
		string platform = Player.GetText(_data, "platform");
		Player linked = FindLinked(platform, Player.GetText(_data, "userId"));
		if(linked != null && linked != _player)
		{
			if(Player.GetText(_data, "overwrite") != "true")
			{
				_status = 409;
				JsonObject cloud = new JsonObject();
				cloud["deviceId"] = linked.deviceId;
				cloud["playtime"] = ((long)(Now() - linked.created)).ToString(CultureInfo.InvariantCulture);
				cloud["ship"] = GetBestShipSku(linked);
				JsonObject refusal = NewError(409, "The account holds another game");
				refusal["cloud"] = cloud;
				return refusal;
			}
			linked.socialIds.Remove(platform);
		}
		_player.socialIds[platform] = Player.GetText(_data, "userId");
		return new JsonObject();
	}

	private Player FindLinked(string _platform, string _socialId)
	{
		string linked;
		return players.Find(p => p.socialIds.TryGetValue(_platform, out linked) && linked == _socialId);
	}

	private string GetBestShipSku(Player _player)
	{
		string best = string.Empty;
		int bestLevel = -1;
		JsonArray ships = _player.profile["ships"] as JsonArray;
		if(ships != null)
		{
			foreach(JsonNode ship in ships)
			{
				ServerRules.Definition definition = rules.GetDefinition("ships", Player.GetText(ship, "sku"));
				if(definition != null && definition.GetInt("levelId", 0) > bestLevel)
				{
					bestLevel = definition.GetInt("levelId", 0);
					best = definition.Sku;
				}
			}
		}
		return best;
	}

	private List<Player> GetSortedPlayers()
	{
		List<Player> sorted = new List<Player>(players);
		sorted.Sort((a, b) => a.Elo != b.Elo ? b.Elo.CompareTo(a.Elo) : a.uid.CompareTo(b.uid));
		return sorted;
	}

	private static JsonObject NewError(int _errorCode, string _errorDesc)
	{
		JsonObject error = new JsonObject();
		error["errorCode"] = _errorCode.ToString(CultureInfo.InvariantCulture);
		error["errorDesc"] = _errorDesc ?? string.Empty;
		return error;
	}

	/// <summary>
	/// The game's Resources folder (the one holding offline/universe.json), from the program's
	/// folder or the current folder upwards.
	/// </summary>
	private static string FindResources()
	{
		foreach(string start in new string[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
		{
			for(DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
			{
				string candidate = Path.Combine(dir.FullName, "Resources");
				if(File.Exists(Path.Combine(candidate, "offline", "universe.json")))
				{
					return candidate;
				}
			}
		}
		throw new DirectoryNotFoundException("The game's Resources folder (with offline/universe.json) was not found");
	}
}
