// Game-server stand-in: a room and the match protocol the game's client code implies
// (PlayerIoManager, HatSelectScreen, LobbyScreen, MainLogic, LocalController, RemoteController).
//   Init(hat, character, long clientTicks, version, name)
//       wrong version -> Reject(reason); otherwise InitAck(long serverTicks) (DateTime.UtcNow.Ticks,
//       as PlayerIoManager compares it with its own UtcNow ticks) and the player waits for an
//       opponent; the room pairs its players two by two in the order their Init arrived.
//   pairing -> Match(hat, character, isServer, levelCount, byte[] levels, name) to both, each
//       getting the OTHER player's hat, character and name; the first player is the "server"
//       (it mirrors the middle platform, MainLogic:260-264).
//   Ready from both -> Countdown(n, long serverTicks) to both for n = 3, 2, 1, 0, one second apart
//       (MainLogic:1024-1046 shows n; at 0 the match starts).
//   InitFire(angle, intensity) -> Fire(angle, intensity, true) to the thrower (its LocalController
//       throws), also once its opponent has left (the AI plays that side), and
//       Fire(angle, intensity, false) to the opponent while there is one (its RemoteController throws).
//   a player leaving -> PlayerLeft to the other (MainLogic hands the opponent to the AI).
//   anything else (Heartbeat, Score, Platform, LostFocus, ...) -> relayed unchanged to the opponent.
using System;
using System.Collections.Generic;
using System.Threading;

namespace GameServer
{
	public class Room
	{
		// The version the game sends in Init (HatSelectScreen:249).
		public const string SERVER_VERSION = "rc2";

		// Level indices go into ChallengeManager.LevelPrefabs, whose length is the game's data; the
		// server keeps to the first LEVEL_KINDS levels.
		public const int LEVEL_KINDS = 3;
		// Platforms per match: each ball sunk moves on to the next entry (MainLogic.PickNewLevel) and a
		// match (first to 5) has at most 9, so 24 leaves room to spare.
		public const int LEVEL_COUNT = 24;
		// Platform positions in the ranges MainLogic.GetLevelXYPosition draws for levels 0..7:
		// x in [-1.5, 1.5), y in [PLATFORM_OFFSET = -3, -3 + 1.5).
		public const float X_MIN = -1.5f, X_MAX = 1.5f, Y_MIN = -3.0f, Y_MAX = -1.5f;

		private readonly string m_name;
		private readonly object m_gate = new object();
		private readonly List<Session> m_members = new List<Session>();
		private readonly Dictionary<Session, Seat> m_seats = new Dictionary<Session, Seat>();
		private readonly Random m_random = new Random();
		private Session m_waiting;

		// What the room knows of a player from its Init, and its current match.
		private class Seat
		{
			public int Hat, Character;
			public string Name;
			public bool Ready;
			public Match Match;
		}

		private class Match
		{
			public Session First, Second;
			public bool CountingDown;

			public Session Other(Session player)
			{
				return player == First ? Second : First;
			}
		}

		public Room(string name)
		{
			m_name = name;
		}

		public void Enter(Session player)
		{
			lock (m_gate)
			{
				m_members.Add(player);
				m_seats[player] = new Seat { Name = player.UserId };
				Log.Write("room " + m_name + ": " + player + " joined (" + m_members.Count + " in the room)");
			}
		}

		public void Leave(Session player)
		{
			lock (m_gate)
			{
				Seat seat = m_seats[player];
				m_members.Remove(player);
				m_seats.Remove(player);
				if (m_waiting == player) { m_waiting = null; }
				Log.Write("room " + m_name + ": " + player + " left (" + m_members.Count + " in the room)");

				if (seat.Match != null)
				{
					Session other = seat.Match.Other(player);
					m_seats[other].Match = null;
					Send(other, "PlayerLeft");
				}
			}
		}

		public void Handle(Session player, string type, object[] values)
		{
			lock (m_gate)
			{
				Log.Write("room " + m_name + ": " + player + " -> " + Session.Describe(type, values));
				switch (type)
				{
					case "Init": Init(player, values); break;
					case "Ready": Ready(player); break;
					case "InitFire": InitFire(player, values); break;
					default: Relay(player, type, values); break;
				}
			}
		}

		private void Init(Session player, object[] values)
		{
			string version = values.Length > 3 ? values[3] as string : null;
			if (version != SERVER_VERSION || !(values[0] is int) || !(values[1] is int))
			{
				Send(player, "Reject", "Please update the game to play online (server " + SERVER_VERSION + ", game " + (version ?? "unknown") + ").");
				return;
			}

			Seat seat = m_seats[player];
			seat.Hat = (int)values[0];
			seat.Character = (int)values[1];
			if (values.Length > 4 && values[4] is string && ((string)values[4]).Length > 0) { seat.Name = (string)values[4]; }
			Send(player, "InitAck", DateTime.UtcNow.Ticks);

			if (seat.Match != null || m_waiting == player) { return; }
			if (m_waiting == null)
			{
				m_waiting = player;
				Log.Write("room " + m_name + ": " + player + " waits for an opponent");
				return;
			}

			Match match = new Match { First = m_waiting, Second = player };
			m_waiting = null;
			Seat first = m_seats[match.First];
			first.Match = seat.Match = match;
			first.Ready = seat.Ready = false;

			byte[] levels = MakeLevels();
			Log.Write("room " + m_name + ": match " + match.First + " vs " + match.Second);
			Send(match.First, "Match", seat.Hat, seat.Character, true, LEVEL_COUNT, levels, seat.Name);
			Send(match.Second, "Match", first.Hat, first.Character, false, LEVEL_COUNT, levels, first.Name);
		}

		// LEVEL_COUNT int32 level indices, then LEVEL_COUNT float x, then LEVEL_COUNT float y, as
		// MainLogic.SetPlatformData copies them out.
		private byte[] MakeLevels()
		{
			int[] indices = new int[LEVEL_COUNT];
			float[] xs = new float[LEVEL_COUNT];
			float[] ys = new float[LEVEL_COUNT];
			for (int n = 0; n < LEVEL_COUNT; n++)
			{
				indices[n] = m_random.Next(LEVEL_KINDS);
				xs[n] = X_MIN + (float)m_random.NextDouble() * (X_MAX - X_MIN);
				ys[n] = Y_MIN + (float)m_random.NextDouble() * (Y_MAX - Y_MIN);
			}

			byte[] data = new byte[LEVEL_COUNT * 4 * 3];
			Buffer.BlockCopy(indices, 0, data, 0, LEVEL_COUNT * 4);
			Buffer.BlockCopy(xs, 0, data, LEVEL_COUNT * 4, LEVEL_COUNT * 4);
			Buffer.BlockCopy(ys, 0, data, LEVEL_COUNT * 8, LEVEL_COUNT * 4);
			return data;
		}

		private void Ready(Session player)
		{
			Seat seat = m_seats[player];
			if (seat.Match == null)
			{
				Log.Write("room " + m_name + ": " + player + " is ready but has no match");
				return;
			}
			seat.Ready = true;

			Match match = seat.Match;
			if (match.CountingDown || !m_seats[match.Other(player)].Ready) { return; }

			match.CountingDown = true;
			Thread thread = new Thread(() => Countdown(match));
			thread.IsBackground = true;
			thread.Start();
		}

		private void Countdown(Match match)
		{
			for (int count = 3; count >= 0; count--)
			{
				lock (m_gate)
				{
					if (!m_seats.ContainsKey(match.First) || m_seats[match.First].Match != match)
					{
						Log.Write("room " + m_name + ": countdown stopped, the match is over");
						return;
					}
					long now = DateTime.UtcNow.Ticks;
					Send(match.First, "Countdown", count, now);
					Send(match.Second, "Countdown", count, now);
				}
				if (count > 0) { Thread.Sleep(1000); }
			}
		}

		private void InitFire(Session player, object[] values)
		{
			Match match = m_seats[player].Match;
			if (values.Length < 2 || !(values[0] is float) || !(values[1] is float))
			{
				Log.Write("room " + m_name + ": InitFire from " + player + " ignored (not two floats)");
				return;
			}
			Send(player, "Fire", values[0], values[1], true);
			if (match != null) { Send(match.Other(player), "Fire", values[0], values[1], false); }
		}

		private void Relay(Session player, string type, object[] values)
		{
			Match match = m_seats[player].Match;
			if (match == null)
			{
				Log.Write("room " + m_name + ": " + type + " from " + player + " dropped, no opponent");
				return;
			}
			// Relayed as received; the line logged on arrival covers it.
			match.Other(player).Send(type, values);
		}

		private void Send(Session player, string type, params object[] values)
		{
			Log.Write("room " + m_name + ": " + player + " <- " + Session.Describe(type, values));
			player.Send(type, values);
		}
	}
}
