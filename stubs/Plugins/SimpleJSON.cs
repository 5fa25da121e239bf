// Replacement for SimpleJSON (namespace SimpleJSON), read through Newtonsoft.Json's JToken. The game
// only imports the namespace and reads nothing through it, so this is the library's core alone:
// parse text and read nodes by key, by index and as a string.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON {
    public static class JSON {
        public static JSONNode Parse(string aJSON) { return new JSONNode(JToken.Parse(aJSON)); }
    }

    public class JSONNode {
        readonly JToken token;

        internal JSONNode(JToken token) { this.token = token; }

        public JSONNode this[string aKey] {
            get { return token is JObject o && o.TryGetValue(aKey, out var v) ? new JSONNode(v) : null; }
        }
        public JSONNode this[int aIndex] {
            get { return token is JArray a && aIndex >= 0 && aIndex < a.Count ? new JSONNode(a[aIndex]) : null; }
        }
        public int Count { get { return token is JContainer c ? c.Count : 0; } }
        public string Value {
            get { return token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None); }
        }
    }
}
