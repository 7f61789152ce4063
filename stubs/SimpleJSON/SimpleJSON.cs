// Stand-in for the SimpleJSON library: JSON.Parse reads text (through System.Text.Json) into
// JSONNode values that the game reads by key, as text, as int or as an array.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SimpleJSON
{
	public static class JSON
	{
		// The parsed value, or null for empty or malformed text and for a JSON null.
		public static JSONNode Parse(string text)
		{
			if (string.IsNullOrWhiteSpace(text)) { return null; }
			try
			{
				return JSONNode.Wrap(JsonNode.Parse(text));
			}
			catch (JsonException)
			{
				return null;
			}
		}
	}

	public class JSONNode
	{
		private readonly JsonNode m_node;

		internal JSONNode(JsonNode node)
		{
			m_node = node;
		}

		internal static JSONNode Wrap(JsonNode node)
		{
			if (node == null) { return null; }
			if (node is JsonArray) { return new JSONArray((JsonArray)node); }
			return new JSONNode(node);
		}

		// The member with that key; null when this is not an object or has no such member.
		public JSONNode this[string key]
		{
			get
			{
				JsonObject obj = m_node as JsonObject;
				JsonNode member;
				if (obj == null || !obj.TryGetPropertyValue(key, out member)) { return null; }
				return Wrap(member);
			}
		}

		// A string as it is; any other value as its JSON text.
		public string Value
		{
			get
			{
				if (m_node is JsonValue && m_node.GetValueKind() == JsonValueKind.String) { return m_node.GetValue<string>(); }
				return m_node.ToJsonString();
			}
		}

		// A number (truncated) or a string holding an integer; 0 otherwise.
		public int AsInt
		{
			get
			{
				if (!(m_node is JsonValue)) { return 0; }
				JsonValueKind kind = m_node.GetValueKind();
				if (kind == JsonValueKind.Number) { return (int)m_node.GetValue<double>(); }
				int number;
				if (kind == JsonValueKind.String && int.TryParse(m_node.GetValue<string>(), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
				{
					return number;
				}
				return 0;
			}
		}

		// This value as an array, or null when it is not one.
		public JSONArray AsArray
		{
			get { return this as JSONArray; }
		}
	}

	public class JSONArray : JSONNode, IEnumerable<JSONNode>
	{
		private readonly JsonArray m_array;

		internal JSONArray(JsonArray array) : base(array)
		{
			m_array = array;
		}

		public int Count
		{
			get { return m_array.Count; }
		}

		public IEnumerator<JSONNode> GetEnumerator()
		{
			foreach (JsonNode item in m_array)
			{
				yield return Wrap(item);
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
