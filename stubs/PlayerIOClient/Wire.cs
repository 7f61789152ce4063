// Stand-in for the Player.IO client SDK: the wire format between the client stand-in and the
// game-server stand-in (stubs/GameServer compiles this same file).
//
// A frame is an int32 length (little-endian) followed by that many payload bytes. The payload is
// the message type (a BinaryWriter string: 7-bit length, then UTF-8), an int32 value count, and
// per value one tag byte and the value: 'i' int32, 'l' int64, 'f' float32, 'b' bool (one byte),
// 's' string (as the type), 'y' byte[] (int32 length, then the bytes).
// Types starting with '$' belong to the handshake ($auth, $authok, $join, $joined, $error); game
// messages never start with '$'.
using System;
using System.IO;

namespace PlayerIOClient
{
	internal static class Wire
	{
		private const int MAX_FRAME = 1 << 20;

		public static void WriteFrame(Stream stream, string type, object[] values)
		{
			MemoryStream payload = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(payload);
			writer.Write(type);
			writer.Write(values.Length);
			foreach (object value in values)
			{
				switch (value)
				{
					case int i: writer.Write((byte)'i'); writer.Write(i); break;
					case long l: writer.Write((byte)'l'); writer.Write(l); break;
					case float f: writer.Write((byte)'f'); writer.Write(f); break;
					case bool b: writer.Write((byte)'b'); writer.Write(b); break;
					case string s: writer.Write((byte)'s'); writer.Write(s); break;
					case byte[] y: writer.Write((byte)'y'); writer.Write(y.Length); writer.Write(y); break;
					default:
						throw new ArgumentException("Message " + type + ": values of type " +
							(value == null ? "null" : value.GetType().Name) + " cannot be sent (int, long, float, bool, string, byte[] only)");
				}
			}
			writer.Flush();

			byte[] frame = new byte[4 + payload.Length];
			BitConverter.TryWriteBytes(new Span<byte>(frame, 0, 4), (int)payload.Length);
			payload.Position = 0;
			payload.ReadExactly(frame, 4, (int)payload.Length);
			stream.Write(frame, 0, frame.Length);
			stream.Flush();
		}

		// Returns false when the stream ends cleanly before a frame starts.
		public static bool ReadFrame(Stream stream, out string type, out object[] values)
		{
			type = null;
			values = null;

			byte[] header = new byte[4];
			int got = stream.ReadAtLeast(header, 4, false);
			if (got == 0) { return false; }
			if (got < 4) { throw new EndOfStreamException("connection closed inside a frame"); }

			int length = BitConverter.ToInt32(header, 0);
			if (length < 0 || length > MAX_FRAME) { throw new InvalidDataException("bad frame length " + length); }

			byte[] payload = new byte[length];
			stream.ReadExactly(payload, 0, length);

			BinaryReader reader = new BinaryReader(new MemoryStream(payload));
			type = reader.ReadString();
			int count = reader.ReadInt32();
			if (count < 0 || count > length) { throw new InvalidDataException("bad value count " + count); }

			values = new object[count];
			for (int n = 0; n < count; n++)
			{
				char tag = (char)reader.ReadByte();
				switch (tag)
				{
					case 'i': values[n] = reader.ReadInt32(); break;
					case 'l': values[n] = reader.ReadInt64(); break;
					case 'f': values[n] = reader.ReadSingle(); break;
					case 'b': values[n] = reader.ReadBoolean(); break;
					case 's': values[n] = reader.ReadString(); break;
					case 'y':
						int size = reader.ReadInt32();
						byte[] bytes = reader.ReadBytes(Math.Max(size, 0));
						if (bytes.Length != size) { throw new InvalidDataException("bad byte array length " + size); }
						values[n] = bytes;
						break;
					default: throw new InvalidDataException("bad value tag " + (int)tag);
				}
			}
			return true;
		}
	}
}
