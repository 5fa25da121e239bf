/*
 * Holds the Texture linked to one layered texture node, with regexes that find the node's id and
 * its "OP" connection to a material; ToString returns that texture's path.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ZalsaRix.Fbx
{
    public class LayeredTexture
    {
        public const string REGEX = "LayeredTexture: (\\d*)[\\s\\S]*?}";

        public const string LAYERED_TEXTURE_TO_MATERIAL_REGEX =
            ";LayeredTexture::.*\n.*C: \"OP\",(\\d*),(\\d*), \"(.*)\"";

        public Texture texture;

        internal void SetTexture(Texture texture)
        {
            this.texture = texture;
        }

        public override string ToString()
        {
            return texture.path;
        }
    }
}
