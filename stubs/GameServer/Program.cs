// Stand-in for the game's Player.IO server (and its game file system): a console program that the
// client stand-in in stubs/PlayerIOClient talks to.
//
//   dotnet run --project stubs/GameServer [-- [--port N] [--gamefs DIR]]
//
// TCP (sign-in and rooms, wire format in stubs/PlayerIOClient/Wire.cs) on 127.0.0.1:
//   --port N, else the port of the environment variable GAME_SERVER (host:port, as the client
//   reads it), else 8184.
// HTTP (the game's server files, GameFS.GetUrl) on 127.0.0.1 at the TCP port + 1 (8185 by default),
//   serving each file of the GameFS folder by name, e.g. http://127.0.0.1:8185/bgsettings.txt.
// GameFS folder: --gamefs DIR, else the environment variable GAMEFS_PATH, else src/GameFS under the
//   current directory (so run it from the checkout's root).
// Every connection, sign-in, room and message is logged to standard output. Ctrl+C stops it.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public const int DEFAULT_PORT = 8184;

		public static int Main(string[] args)
		{
			int port = PortFromEnvironment();
			string gameFs = Environment.GetEnvironmentVariable("GAMEFS_PATH");
			if (string.IsNullOrWhiteSpace(gameFs)) { gameFs = Path.Combine("src", "GameFS"); }

			for (int n = 0; n < args.Length; n++)
			{
				if (args[n] == "--port" && n + 1 < args.Length && int.TryParse(args[n + 1], out port)) { n++; }
				else if (args[n] == "--gamefs" && n + 1 < args.Length) { gameFs = args[++n]; }
				else
				{
					Console.Error.WriteLine("usage: GameServer [--port N] [--gamefs DIR]");
					return 2;
				}
			}
			gameFs = Path.GetFullPath(gameFs);
			if (!Directory.Exists(gameFs))
			{
				Log.Write("warning: GameFS folder " + gameFs + " does not exist; every file request will be 404");
			}

			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			HttpFiles http = new HttpFiles(port + 1, gameFs);
			http.Start();

			Log.Write("game server on 127.0.0.1:" + port + ", files on http://127.0.0.1:" + (port + 1) + "/ from " + gameFs);

			int nextId = 0;
			while (true)
			{
				TcpClient tcp = listener.AcceptTcpClient();
				int id = Interlocked.Increment(ref nextId);
				Thread thread = new Thread(() => new Session(tcp, id).Run());
				thread.IsBackground = true;
				thread.Start();
			}
		}

		private static int PortFromEnvironment()
		{
			string text = Environment.GetEnvironmentVariable("GAME_SERVER");
			int port;
			if (!string.IsNullOrWhiteSpace(text) && int.TryParse(text.Substring(text.LastIndexOf(':') + 1), out port))
			{
				return port;
			}
			return DEFAULT_PORT;
		}
	}

	public static class Log
	{
		public static void Write(string line)
		{
			Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + line);
		}
	}
}
