// Stand-in for UnityEngine.Renderer, MeshRenderer and MeshFilter: they hold the settings and the
// mesh the engine would draw with; nothing is drawn.
using UnityEngine.Rendering;

namespace UnityEngine {
    public class Renderer : Component {
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public Material[] sharedMaterials { get; set; } = new Material[0];
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component {
        public Mesh sharedMesh { get; set; }
    }
}
