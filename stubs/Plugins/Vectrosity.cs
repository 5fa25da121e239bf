// Stand-in for Vectrosity (namespace Vectrosity), the line-drawing library: it keeps the end caps
// that the game registers and draws nothing.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity {
    public enum EndCap { None, Both }

    public class VectorLine {
        // A named end cap style: which ends get caps, the offset and the line, front and back textures.
        internal class EndCapSettings {
            public EndCap type;
            public float offset;
            public Texture2D lineTexture, frontTexture, backTexture;
        }

        internal static readonly Dictionary<string, EndCapSettings> endCaps = new Dictionary<string, EndCapSettings>();

        public static void SetEndCap(string name, EndCap capType, float offset, Texture2D lineTexture, Texture2D frontTexture, Texture2D backTexture) {
            endCaps[name] = new EndCapSettings { type = capType, offset = offset, lineTexture = lineTexture, frontTexture = frontTexture, backTexture = backTexture };
        }
    }
}
