// Stand-in for UnityEngine.Shader: a named shader that compiles nothing; property names get
// stable ids, and global values are held for whoever asks.
using System.Collections.Generic;

namespace UnityEngine {
    public class Shader : Object {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> byName = new Dictionary<string, Shader>();
        static readonly Dictionary<int, float> globalFloats = new Dictionary<int, float>();

        internal Shader() { }

        public static Shader Find(string name) {
            lock (byName) {
                if (!byName.TryGetValue(name, out var shader)) { byName[name] = shader = new Shader { name = name }; }
                return shader;
            }
        }

        public static int PropertyToID(string name) {
            lock (ids) {
                if (!ids.TryGetValue(name, out int id)) { ids[name] = id = ids.Count + 1; }
                return id;
            }
        }

        public static void SetGlobalFloat(int nameID, float value) {
            lock (globalFloats) { globalFloats[nameID] = value; }
        }
    }
}
