// Game-server stand-in: one TCP connection. Its first frame says what it is for:
//   $auth(gameId, connectionId, key, value, ...)  -> $authok(token, userId), then the connection ends;
//   $join(token, roomId, roomType, key, value, ...) -> $joined(roomId), then the connection carries
//                                                      the room's messages until either side closes it.
// A refused request is answered with $error(code, message).
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using PlayerIOClient;

namespace GameServer
{
	public class Session
	{
		// Tokens handed out by $auth, and the user each one belongs to.
		private static readonly Dictionary<string, string> s_tokens = new Dictionary<string, string>();
		private static readonly Dictionary<string, Room> s_rooms = new Dictionary<string, Room>();
		private static readonly object s_gate = new object();

		private readonly TcpClient m_tcp;
		private readonly NetworkStream m_stream;
		private readonly object m_sendLock = new object();

		public readonly int Id;
		public string UserId { get; private set; }

		public Session(TcpClient tcp, int id)
		{
			m_tcp = tcp;
			m_stream = tcp.GetStream();
			Id = id;
			UserId = "?";
		}

		public override string ToString()
		{
			return "#" + Id + " " + UserId;
		}

		public void Run()
		{
			Log.Write("#" + Id + " connected from " + m_tcp.Client.RemoteEndPoint);
			Room room = null;
			try
			{
				string type;
				object[] values;
				if (!Wire.ReadFrame(m_stream, out type, out values))
				{
					Log.Write("#" + Id + " closed before saying anything");
					return;
				}

				if (type == "$auth") { Authenticate(values); }
				else if (type == "$join")
				{
					room = Join(values);
					if (room != null)
					{
						while (Wire.ReadFrame(m_stream, out type, out values))
						{
							room.Handle(this, type, values);
						}
					}
				}
				else { Refuse("GeneralError", "Expected $auth or $join, got " + type); }
			}
			catch (Exception e)
			{
				Log.Write(this + " connection error: " + e.Message);
			}
			finally
			{
				if (room != null) { room.Leave(this); }
				m_tcp.Close();
				Log.Write(this + " disconnected");
			}
		}

		// Sends a frame; a send to a closed connection is dropped (its own thread reports the close).
		public void Send(string type, params object[] values)
		{
			try
			{
				lock (m_sendLock)
				{
					Wire.WriteFrame(m_stream, type, values);
				}
			}
			catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException || e is SocketException)
			{
				Log.Write(this + " could not send " + type + ": " + e.Message);
			}
		}

		private void Authenticate(object[] values)
		{
			string gameId = Text(values, 0);
			string connectionId = Text(values, 1);
			Dictionary<string, string> arguments = Pairs(values, 2);

			if (gameId.Length == 0) { Refuse("UnknownGame", "No game id given"); return; }
			if (connectionId.Length == 0) { Refuse("UnknownConnection", "No connection id given"); return; }

			string userId;
			if (!arguments.TryGetValue("userId", out userId) || userId.Length == 0) { userId = "user" + Id; }
			UserId = userId;

			string token = Guid.NewGuid().ToString("N");
			lock (s_gate) { s_tokens[token] = userId; }

			Log.Write(this + " signed in (game " + gameId + ", connection " + connectionId + ")");
			Send("$authok", token, userId);
		}

		private Room Join(object[] values)
		{
			string token = Text(values, 0);
			string roomId = Text(values, 1);
			string roomType = Text(values, 2);

			Room room;
			lock (s_gate)
			{
				string userId;
				if (!s_tokens.TryGetValue(token, out userId))
				{
					Refuse("NotAuthenticated", "Sign in before joining a room");
					return null;
				}
				UserId = userId;

				string key = roomType + "/" + roomId;
				if (!s_rooms.TryGetValue(key, out room))
				{
					room = new Room(key);
					s_rooms[key] = room;
					Log.Write("room " + key + " created");
				}
			}

			Send("$joined", roomId);
			room.Enter(this);
			return room;
		}

		private void Refuse(string code, string message)
		{
			Log.Write(this + " refused: " + code + ": " + message);
			Send("$error", code, message);
		}

		private static string Text(object[] values, int index)
		{
			return index < values.Length ? values[index] as string ?? "" : "";
		}

		private static Dictionary<string, string> Pairs(object[] values, int start)
		{
			Dictionary<string, string> pairs = new Dictionary<string, string>();
			for (int n = start; n + 1 < values.Length; n += 2)
			{
				pairs[Text(values, n)] = Text(values, n + 1);
			}
			return pairs;
		}

		// "Fire(0.5, 0.8, true)", for the log.
		public static string Describe(string type, object[] values)
		{
			StringBuilder text = new StringBuilder(type).Append('(');
			for (int n = 0; n < values.Length; n++)
			{
				if (n > 0) { text.Append(", "); }
				object value = values[n];
				if (value is string) { text.Append('"').Append(value).Append('"'); }
				else if (value is byte[]) { text.Append("byte[").Append(((byte[])value).Length).Append(']'); }
				else { text.Append(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)); }
			}
			return text.Append(')').ToString();
		}
	}
}
