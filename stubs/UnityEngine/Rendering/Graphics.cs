// Stand-in for UnityEngine.Graphics: blits are accepted and draw nothing.
namespace UnityEngine {
    public static class Graphics {
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }
}
