// Stand-in for the SimpleJSON plugin's reader: JSON.Parse and the JSONNode members the game reads,
// handing the parsing on to System.Text.Json.
using System.Text.Json;

namespace SimpleJSON {
	public static class JSON {
		public static JSONNode Parse(string aJSON) {
			return new JSONNode(JsonDocument.Parse(aJSON).RootElement);
		}
	}

	public class JSONNode {
		private JsonElement element;

		internal JSONNode(JsonElement element) {
			this.element = element;
		}

		public JSONNode this[string aKey] {
			get {
				JsonElement child;
				return element.ValueKind == JsonValueKind.Object && element.TryGetProperty(aKey, out child) ? new JSONNode(child) : new JSONNode(default(JsonElement));
			}
		}

		public string Value {
			get { return element.ValueKind == JsonValueKind.String ? element.GetString() : element.ValueKind == JsonValueKind.Undefined ? "" : element.GetRawText(); }
		}

		public int AsInt {
			get {
				int v;
				return int.TryParse(Value, out v) ? v : 0;
			}
		}
	}
}
