/*
 * Describes one FBX texture by file name and alpha flag, with regexes capturing its id, relative
 * file name and alpha source, plus its "OO" links to layered textures and "OP" links to materials
 * with a property name.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ZalsaRix.Fbx
{
    public class Texture
    {
        public const string REGEX = "}\n\tTexture: (\\d*), \"[^\"]*\", \"\" {\n[\\s\\S]*?RelativeFilename: \"([^\"]*)\"[\\s\\S]*?Texture_Alpha_Source: \"([^\"]*)\"";

        public const string TEXTURE_TO_LAYERED_TEXTURE_REGEX =
            ";Texture::.*\n.*C: \"OO\",(\\d*),(\\d*)";

        public const string TEXTURE_TO_MATERIAL_REGEX =
            ";Texture::.*\n.*C: \"OP\",(\\d*),(\\d*), \"(.*)\"";

        public string path;
        public bool hasAlpha;



        public Texture()
        {
        }

        public Texture(string path, bool hasAlpha)
        {
            this.path = path.TrimBeforeFinalSlash();
            this.hasAlpha = hasAlpha;
        }
    }
}
