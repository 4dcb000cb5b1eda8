// Replacement for the SimpleJSON library: the members the scripts call, written from their use.
// Parsing and writing are handed on to System.Text.Json.
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SimpleJSON
{
	public static class JSON
	{
		public static JSONNode Parse(string text) { return JSONNode.Parse(text); }
	}

	public class JSONNode
	{
		static readonly JsonSerializerOptions writing = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		public virtual JSONNode this[string key] { get { return new JSONMissing(null, key); } set { } }
		public virtual JSONNode this[int index] { get { return new JSONMissing(null, null); } }
		public virtual int Count { get { return 0; } }
		public virtual string Value { get { return ""; } set { } }
		public virtual JSONArray AsArray { get { return this as JSONArray ?? new JSONArray(); } }

		public virtual int AsInt {
			get { int number; return int.TryParse(Value, out number) ? number : 0; }
			set { Value = value.ToString(); }
		}

		public static JSONNode Parse(string text)
		{
			// Text that System.Text.Json rejects, such as a bare unquoted word or a trailing
			// comma, throws a JsonException here, while SimpleJSON's own hand-written parser
			// accepts it.
			using (JsonDocument document = JsonDocument.Parse(text)) {
				return From(document.RootElement);
			}
		}

		static JSONNode From(JsonElement element)
		{
			switch (element.ValueKind) {
			case JsonValueKind.Object:
				JSONClass obj = new JSONClass();
				foreach (JsonProperty property in element.EnumerateObject()) obj[property.Name] = From(property.Value);
				return obj;
			case JsonValueKind.Array:
				JSONArray array = new JSONArray();
				foreach (JsonElement item in element.EnumerateArray()) array.Add(From(item));
				return array;
			case JsonValueKind.String:
				return new JSONData(element.GetString());
			case JsonValueKind.Null:
				return new JSONData("") { literal = "null" };
			default:
				return new JSONData(element.GetRawText()) { literal = element.GetRawText() };
			}
		}

		internal static string Quote(string text) { return JsonSerializer.Serialize(text, writing); }

		// A missing member equals null, as in the library.
		public static bool operator ==(JSONNode a, object b)
		{
			if (b == null) return (object)a == null || a is JSONMissing;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(JSONNode a, object b) { return !(a == b); }
		public override bool Equals(object obj) { return this == obj; }
		public override int GetHashCode() { return base.GetHashCode(); }

		public static implicit operator JSONNode(string text) { return new JSONData(text); }
		public static implicit operator string(JSONNode node) { return node == null ? null : node.Value; }
	}

	public class JSONData : JSONNode
	{
		string value;
		// The raw text of a number, true, false or null; a string has none.
		internal string literal;

		public JSONData(string value) { this.value = value; }

		public override string Value { get { return value; } set { this.value = value; literal = null; } }

		public override int AsInt {
			get { return base.AsInt; }
			set { this.value = literal = value.ToString(); }
		}

		public override string ToString() { return literal ?? Quote(value); }
	}

	public class JSONClass : JSONNode
	{
		readonly Dictionary<string, JSONNode> members = new Dictionary<string, JSONNode>();

		public override JSONNode this[string key] {
			get { JSONNode node; return members.TryGetValue(key, out node) ? node : new JSONMissing(this, key); }
			set { members[key] = value ?? new JSONData(null); }
		}

		public override string ToString()
		{
			return "{" + string.Join(",", members.Select(m => Quote(m.Key) + ":" + m.Value.ToString())) + "}";
		}
	}

	public class JSONArray : JSONNode
	{
		readonly List<JSONNode> items = new List<JSONNode>();

		public override JSONNode this[int index] {
			get { return index >= 0 && index < items.Count ? items[index] : new JSONMissing(null, null); }
		}

		public override int Count { get { return items.Count; } }
		public void Add(JSONNode item) { items.Add(item); }
		public override string ToString() { return "[" + string.Join(",", items) + "]"; }
	}

	// What a missing member reads as: null, "" and 0. Once assigned, it adds itself to its parent.
	class JSONMissing : JSONNode
	{
		readonly JSONClass parent;
		readonly string key;

		public JSONMissing(JSONClass parent, string key) { this.parent = parent; this.key = key; }

		public override string Value {
			get { return ""; }
			set { if (parent != null) parent[key] = new JSONData(value); }
		}

		public override int AsInt {
			get { return 0; }
			set { if (parent != null) parent[key] = new JSONData(null) { AsInt = value }; }
		}

		public override string ToString() { return "null"; }
	}
}
