// Stand-in for UnityEngine.LayerMask: the engine's built-in layer names keep their numbers, and
// each other name the game asks for gets the next free user layer (8 to 31), the same one every time.
using System.Collections.Generic;

namespace UnityEngine {
    public struct LayerMask {
        static readonly Dictionary<string, int> layers = new Dictionary<string, int> {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 },
        };
        static int nextUserLayer = 8;

        public static int NameToLayer(string layerName) {
            if (string.IsNullOrEmpty(layerName)) { return -1; }
            lock (layers) {
                if (!layers.TryGetValue(layerName, out int layer)) {
                    if (nextUserLayer > 31) { return -1; }
                    layers[layerName] = layer = nextUserLayer++;
                }
                return layer;
            }
        }
    }
}
