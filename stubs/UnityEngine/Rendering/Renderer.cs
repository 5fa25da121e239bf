// Stand-in for UnityEngine.Renderer, MeshRenderer and MeshFilter: they hold the materials, shadow
// settings and mesh the engine would draw with; nothing is drawn.
using UnityEngine.Rendering;

namespace UnityEngine {
    public class Renderer : Component {
        Material[] _sharedMaterials = new Material[0];
        bool instanced;

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public Material sharedMaterial {
            get { return _sharedMaterials.Length > 0 ? _sharedMaterials[0] : null; }
            set { sharedMaterials = new[] { value }; }
        }
        public Material[] sharedMaterials {
            get { return (Material[])_sharedMaterials.Clone(); }
            set { _sharedMaterials = (Material[])(value ?? new Material[0]).Clone(); instanced = false; }
        }
        // As in the engine, the first read of material(s) gives this renderer its own copies.
        public Material material {
            get { return materials.Length > 0 ? _sharedMaterials[0] : null; }
            set { sharedMaterial = value; instanced = true; }
        }
        public Material[] materials {
            get {
                if (!instanced) {
                    for (int i = 0; i < _sharedMaterials.Length; i++) {
                        if (_sharedMaterials[i] != null) { _sharedMaterials[i] = new Material(_sharedMaterials[i]) { name = _sharedMaterials[i].name + " (Instance)" }; }
                    }
                    instanced = true;
                }
                return (Material[])_sharedMaterials.Clone();
            }
            set { sharedMaterials = value; instanced = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class MeshFilter : Component {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh {
            get { return sharedMesh ?? (sharedMesh = new Mesh()); }
            set { sharedMesh = value; }
        }
    }
}
