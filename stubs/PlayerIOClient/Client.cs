// Stand-in for the Player.IO client SDK: a signed-in client, its game file system (served over
// HTTP by the game-server stand-in on the game server's port + 1) and its rooms.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace PlayerIOClient
{
	public class Client
	{
		public GameFS GameFS { get; }
		public Multiplayer Multiplayer { get; }

		internal Client(ServerAddress address, string token)
		{
			GameFS = new GameFS(address);
			Multiplayer = new Multiplayer(address, token);
		}
	}

	public class GameFS
	{
		private readonly ServerAddress m_address;

		internal GameFS(ServerAddress address)
		{
			m_address = address;
		}

		// "/bgsettings.txt" -> "http://127.0.0.1:8185/bgsettings.txt"
		public string GetUrl(string path)
		{
			return "http://" + m_address.Host + ":" + (m_address.Port + 1) + "/" + path.TrimStart('/');
		}
	}

	public class Multiplayer
	{
		private readonly ServerAddress m_address;
		private readonly string m_token;

		internal Multiplayer(ServerAddress address, string token)
		{
			m_address = address;
			m_token = token;
		}

		// Opens a connection of its own to the server and joins (or creates) the room. A null
		// roomId picks a new random room. This server keeps no lobby list, so visible and roomData
		// are not sent.
		public void CreateJoinRoom(string roomId, string roomType, bool visible, Dictionary<string, string> roomData,
			Dictionary<string, string> joinData, Callback<Connection> successCallback, Callback<PlayerIOError> errorCallback)
		{
			if (roomId == null) { roomId = Guid.NewGuid().ToString("N"); }

			List<object> values = new List<object> { m_token, roomId, roomType ?? "" };
			if (joinData != null)
			{
				foreach (KeyValuePair<string, string> pair in joinData)
				{
					values.Add(pair.Key);
					values.Add(pair.Value ?? "");
				}
			}

			Task.Run(() =>
			{
				TcpClient tcp = null;
				try
				{
					tcp = Handshake.Open(m_address);
					Wire.WriteFrame(tcp.GetStream(), "$join", values.ToArray());
					Handshake.Expect(tcp.GetStream(), "$joined", m_address);

					Connection connection = new Connection(tcp);
					// The join callback is queued before any message of the room, so the game can
					// attach its handlers first.
					Handshake.Deliver(successCallback, connection);
					connection.StartReading();
				}
				catch (Exception e)
				{
					if (tcp != null) { tcp.Dispose(); }
					Handshake.Deliver(errorCallback, Handshake.AsError(e, m_address));
				}
			});
		}
	}
}
