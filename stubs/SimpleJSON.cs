// Stand-in for the SimpleJSON library: JSON.Parse and JSONNode, handing the parsing to System.Text.Json.
// A missing key gives a node that compares == null yet still takes [...], Count (0) and (string) (null).
using System.Linq;
using System.Text.Json;

namespace SimpleJSON {
	public static class JSON {
		public static JSONNode Parse (string text) {
			return string.IsNullOrWhiteSpace (text) ? null : new JSONNode (JsonDocument.Parse (text).RootElement);
		}
	}

	/// <summary>
	/// A single concrete class in this stub, whereas SimpleJSON uses an abstract JSONNode with a
	/// subclass for each JSON kind.
	/// </summary>
	public class JSONNode {
		readonly JsonElement? value;

		public JSONNode (JsonElement? value) {
			this.value = value?.ValueKind == JsonValueKind.Null ? null : value;
		}

		JsonValueKind Kind { get { return value?.ValueKind ?? JsonValueKind.Undefined; } }

		/// <summary>
		/// Read-only in this stub, while SimpleJSON's indexers can also set a value.
		/// </summary>
		public JSONNode this[string key] {
			get { return new JSONNode (Kind == JsonValueKind.Object && value.Value.TryGetProperty (key, out JsonElement e) ? e : (JsonElement?)null); }
		}

		public JSONNode this[int index] {
			get { return new JSONNode (Kind == JsonValueKind.Array && index >= 0 && index < Count ? value.Value[index] : (JsonElement?)null); }
		}

		public int Count {
			get { return Kind == JsonValueKind.Array ? value.Value.GetArrayLength () : Kind == JsonValueKind.Object ? value.Value.EnumerateObject ().Count () : 0; }
		}

		public static implicit operator string (JSONNode node) {
			return node is null || node.value == null ? null : node.Kind == JsonValueKind.String ? node.value.Value.GetString () : node.value.Value.GetRawText ();
		}

		public override string ToString () { return value?.GetRawText () ?? ""; }

		public static bool operator == (JSONNode node, object other) {
			return other is null ? node is null || node.value == null : ReferenceEquals (node, other);
		}

		public static bool operator != (JSONNode node, object other) { return !(node == other); }
		public override bool Equals (object other) { return this == other; }
		public override int GetHashCode () { return 0; }
	}
}
