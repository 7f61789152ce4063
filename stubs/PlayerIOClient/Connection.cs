// Stand-in for the Player.IO client SDK: a connection to a room on the game-server stand-in.
// A background thread reads the server's messages; each one, and the final disconnect, is
// queued with UnityEngine.Player.Enqueue so the game gets them on its main thread.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace PlayerIOClient
{
	public class Connection
	{
		private readonly TcpClient m_tcp;
		private readonly NetworkStream m_stream;
		private readonly object m_sendLock = new object();
		private volatile bool m_connected = true;
		private volatile bool m_closedByClient;

		public event Action<object, Message> OnMessage;
		public event Action<object, string> OnDisconnect;

		internal Connection(TcpClient tcp)
		{
			m_tcp = tcp;
			m_tcp.ReceiveTimeout = 0;
			m_stream = tcp.GetStream();
		}

		public bool Connected
		{
			get { return m_connected; }
		}

		// Sends a message to the room. Values may be int, long, float, bool, string or byte[].
		// Once disconnected, messages are dropped.
		public void Send(string type, params object[] args)
		{
			if (!m_connected) { return; }
			try
			{
				lock (m_sendLock)
				{
					Wire.WriteFrame(m_stream, type, args ?? new object[0]);
				}
			}
			catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
			{
				// The reading thread notices the closed socket and reports the disconnect.
				m_tcp.Close();
			}
		}

		// Leaves the room. OnDisconnect still follows (in the next frame); messages not yet handed
		// to the game are dropped.
		public void Disconnect()
		{
			if (!m_connected) { return; }
			m_closedByClient = true;
			m_connected = false;
			m_tcp.Close();
		}

		internal void StartReading()
		{
			Thread thread = new Thread(ReadLoop);
			thread.IsBackground = true;
			thread.Name = "PlayerIO connection";
			thread.Start();
		}

		private void ReadLoop()
		{
			string reason = "The server closed the connection";
			try
			{
				string type;
				object[] values;
				while (Wire.ReadFrame(m_stream, out type, out values))
				{
					Message message = new Message(type, values);
					UnityEngine.Player.Enqueue(() =>
					{
						if (!m_closedByClient && OnMessage != null) { OnMessage(this, message); }
					});
				}
			}
			catch (Exception e)
			{
				reason = "The connection was lost: " + e.Message;
			}

			if (m_closedByClient) { reason = "Disconnected by the client"; }
			m_connected = false;
			m_tcp.Close();
			UnityEngine.Player.Enqueue(() =>
			{
				if (OnDisconnect != null) { OnDisconnect(this, reason); }
			});
		}
	}
}
