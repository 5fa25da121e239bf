// Stand-in for UnityEngine.RenderTexture: a target texture of a given size and format that
// nothing renders into.
namespace UnityEngine {
    public enum RenderTextureFormat { ARGB32 = 0 }

    public class RenderTexture : Texture {
        public int depth { get; private set; }
        public RenderTextureFormat format { get; private set; }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public void Release() { }
    }
}
