// Stand-in for UnityEngine.Renderer and MeshRenderer: they hold the settings the engine would
// draw with; nothing is drawn.
using UnityEngine.Rendering;

namespace UnityEngine {
    public class Renderer : Component {
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
    }

    public class MeshRenderer : Renderer { }
}
