using UnityEngine;

namespace ZalsaRix.Fbx
{
    /// <summary>
    /// Where one set of textures sits in its atlas: rect is in uv space (0..1), so a uv maps to
    /// uv * rect.size + rect.position.
    /// </summary>
    public class TextureData
    {
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        public TextureAtlas textureAtlas;
    }
}
