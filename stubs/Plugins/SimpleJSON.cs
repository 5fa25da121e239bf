// Replacement for SimpleJSON (namespace SimpleJSON), read through Newtonsoft.Json's JToken. The game
// only imports the namespace and reads nothing through it, so this is the library's core alone:
// parse text and read nodes by key, by index and as a string.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON {
    public static class JSON {
        public static JSONNode Parse(string text) { return new JSONNode(JToken.Parse(text)); }
    }

    public class JSONNode {
        readonly JToken token;

        internal JSONNode(JToken token) { this.token = token; }

        public JSONNode this[string key] {
            get { return token is JObject o && o.TryGetValue(key, out var v) ? new JSONNode(v) : null; }
        }
        public JSONNode this[int index] {
            get { return token is JArray a && index >= 0 && index < a.Count ? new JSONNode(a[index]) : null; }
        }
        public int Count { get { return token is JContainer c ? c.Count : 0; } }
        public string Value {
            get { return token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None); }
        }
    }
}
