// Stand-in for the game's server process: starts GameServer on 127.0.0.1 (port 8090, the one in the
// game's Resources/debug_config.txt, or the port given as the first argument; the second argument
// is the folder of files the game may download) and runs until Ctrl+C.

using System;
using System.Threading;

/// <summary>
/// `dotnet run --project stubs/GameServer [port] [assets folder]`.
/// </summary>
public static class Program
{
	public static int Main(string[] _args)
	{
		int port = GameServer.DEFAULT_PORT;
		if(_args.Length > 0 && (!int.TryParse(_args[0], out port) || port <= 0 || port > 65535))
		{
			Console.Error.WriteLine("Usage: GameServer [port] [assets folder]");
			return 1;
		}

		GameServer server = new GameServer(port, null, _args.Length > 1 ? _args[1] : null);
		server.Start();
		Console.WriteLine("[GameServer] Listening on http://" + GameServer.HOST + ":" + port + " (data from " + server.ResourcesPath + "); Ctrl+C stops it");

		ManualResetEvent stop = new ManualResetEvent(false);
		Console.CancelKeyPress += (sender, e) =>
		{
			e.Cancel = true;
			stop.Set();
		};
		stop.WaitOne();

		server.Stop();
		return 0;
	}
}
