// Stand-in for the Player.IO client SDK: sign-in. The client talks over TCP (see Wire.cs) to the
// game-server stand-in (stubs/GameServer) at the address in the environment variable GAME_SERVER
// ("host:port", default 127.0.0.1:8184). Callbacks reach the game on its main thread, queued with
// UnityEngine.Player.Enqueue and run in the next frame.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace PlayerIOClient
{
	public delegate void Callback<T>(T value);

	public static class PlayerIO
	{
		// Authenticates with the server; the reply carries the token that CreateJoinRoom shows.
		// playerInsightSegments is not used by this server.
		public static void Authenticate(string gameId, string connectionId, Dictionary<string, string> authenticationArguments,
			string[] playerInsightSegments, Callback<Client> successCallback, Callback<PlayerIOError> errorCallback)
		{
			ServerAddress address = ServerAddress.FromEnvironment();

			List<object> values = new List<object> { gameId ?? "", connectionId ?? "" };
			if (authenticationArguments != null)
			{
				foreach (KeyValuePair<string, string> pair in authenticationArguments)
				{
					values.Add(pair.Key);
					values.Add(pair.Value ?? "");
				}
			}

			Task.Run(() =>
			{
				try
				{
					using (TcpClient tcp = Handshake.Open(address))
					{
						Wire.WriteFrame(tcp.GetStream(), "$auth", values.ToArray());
						object[] reply = Handshake.Expect(tcp.GetStream(), "$authok", address);
						Client client = new Client(address, (string)reply[0]);
						Handshake.Deliver(successCallback, client);
					}
				}
				catch (Exception e)
				{
					Handshake.Deliver(errorCallback, Handshake.AsError(e, address));
				}
			});
		}
	}

	public class PlayerIOError : Exception
	{
		private readonly string m_code;

		internal PlayerIOError(string code, string message) : base(message)
		{
			m_code = code;
		}

		public override string ToString()
		{
			return "PlayerIOError[" + m_code + "]: " + Message;
		}
	}

	// Where the game server is: GAME_SERVER=host:port; the HTTP side (GameFS) is on port + 1.
	internal class ServerAddress
	{
		public const string DEFAULT = "127.0.0.1:8184";

		public readonly string Host;
		public readonly int Port;

		private ServerAddress(string host, int port)
		{
			Host = host;
			Port = port;
		}

		public static ServerAddress FromEnvironment()
		{
			string text = Environment.GetEnvironmentVariable("GAME_SERVER");
			if (string.IsNullOrWhiteSpace(text)) { text = DEFAULT; }

			int colon = text.LastIndexOf(':');
			int port;
			if (colon <= 0 || !int.TryParse(text.Substring(colon + 1), out port) || port <= 0 || port >= 65535)
			{
				Console.WriteLine("PlayerIO: GAME_SERVER=\"" + text + "\" is not host:port, using " + DEFAULT);
				text = DEFAULT;
				colon = text.LastIndexOf(':');
				port = int.Parse(text.Substring(colon + 1));
			}
			return new ServerAddress(text.Substring(0, colon).Trim(), port);
		}

		public override string ToString()
		{
			return Host + ":" + Port;
		}
	}

	// The parts shared by sign-in and room joining: connect, read the server's answer, hand the
	// result to the game's main thread.
	internal static class Handshake
	{
		private const int CONNECT_TIMEOUT_MS = 5000;
		private const int ANSWER_TIMEOUT_MS = 10000;

		public static TcpClient Open(ServerAddress address)
		{
			TcpClient tcp = new TcpClient();
			try
			{
				if (!tcp.ConnectAsync(address.Host, address.Port).Wait(CONNECT_TIMEOUT_MS))
				{
					throw new PlayerIOError("ConnectionFailed", "No answer from the game server at " + address + " within " + CONNECT_TIMEOUT_MS + " ms");
				}
				tcp.NoDelay = true;
				// Only for the handshake; a room connection waits for messages as long as it lasts.
				tcp.ReceiveTimeout = ANSWER_TIMEOUT_MS;
				return tcp;
			}
			catch
			{
				tcp.Dispose();
				throw;
			}
		}

		// Reads one frame; returns its values when it is of the expected type, throws the server's
		// error otherwise.
		public static object[] Expect(System.IO.Stream stream, string expectedType, ServerAddress address)
		{
			string type;
			object[] values;
			if (!Wire.ReadFrame(stream, out type, out values))
			{
				throw new PlayerIOError("ConnectionFailed", "The game server at " + address + " closed the connection without answering");
			}
			if (type == "$error")
			{
				throw new PlayerIOError((string)values[0], (string)values[1]);
			}
			if (type != expectedType)
			{
				throw new PlayerIOError("GeneralError", "Unexpected answer " + type + " from the game server at " + address);
			}
			return values;
		}

		public static PlayerIOError AsError(Exception e, ServerAddress address)
		{
			AggregateException aggregate = e as AggregateException;
			if (aggregate != null && aggregate.InnerException != null) { e = aggregate.InnerException; }

			PlayerIOError error = e as PlayerIOError;
			if (error != null) { return error; }
			return new PlayerIOError("ConnectionFailed", "Could not talk to the game server at " + address + ": " + e.Message);
		}

		public static void Deliver<T>(Callback<T> callback, T value)
		{
			if (callback != null)
			{
				UnityEngine.Player.Enqueue(() => callback(value));
			}
		}
	}
}
