// Stand-in for the Player.IO client SDK: a message received from the room, a type and a list of
// typed values read by index.
using System;
using System.Text;

namespace PlayerIOClient
{
	public class Message
	{
		private readonly object[] m_values;

		/// <summary>
		/// Internal here, so game code can only read messages it receives; in Player.IO, game code
		/// can also build a Message and fill it with Add before sending it.
		/// </summary>
		internal Message(string type, object[] values)
		{
			Type = type;
			m_values = values;
		}

		public string Type { get; }

		public uint Count
		{
			get { return (uint)m_values.Length; }
		}

		public int GetInt(uint index)
		{
			return Get<int>(index);
		}

		public long GetLong(uint index)
		{
			// An int value widens to long, as in C#.
			object value = At(index);
			if (value is int) { return (int)value; }
			return Get<long>(index);
		}

		public float GetFloat(uint index)
		{
			return Get<float>(index);
		}

		public bool GetBoolean(uint index)
		{
			return Get<bool>(index);
		}

		public string GetString(uint index)
		{
			return Get<string>(index);
		}

		public byte[] GetByteArray(uint index)
		{
			return Get<byte[]>(index);
		}

		public override string ToString()
		{
			StringBuilder text = new StringBuilder(Type).Append('(');
			for (int n = 0; n < m_values.Length; n++)
			{
				if (n > 0) { text.Append(", "); }
				object value = m_values[n];
				text.Append(value is string ? "\"" + value + "\"" : value is byte[] ? "byte[" + ((byte[])value).Length + "]" : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
			}
			return text.Append(')').ToString();
		}

		private object At(uint index)
		{
			if (index >= m_values.Length)
			{
				throw new ArgumentOutOfRangeException(nameof(index), "Message " + Type + " has " + m_values.Length + " values, no value " + index);
			}
			return m_values[index];
		}

		private T Get<T>(uint index)
		{
			object value = At(index);
			if (!(value is T))
			{
				throw new InvalidCastException("Message " + Type + ": value " + index + " is " + value.GetType().Name + ", not " + typeof(T).Name);
			}
			return (T)value;
		}
	}
}
