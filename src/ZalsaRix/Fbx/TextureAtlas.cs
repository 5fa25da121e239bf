using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZalsaRix.Fbx
{
    /// <summary>
    /// One texture per texture type (diffuse, emissive...), all of the same square size, into which
    /// sets of same-sized textures are printed side by side in rows from the bottom left. Every
    /// type of a set goes to the same place, so the set shares one uv rectangle. An atlas of size
    /// 0 holds single whole textures and is never printed into.
    /// </summary>
    public class TextureAtlas
    {
        /// <summary>
        /// The set of texture types an atlas serves, compared as a set.
        /// </summary>
        public class Key
        {
            private HashSet<string> types;

            public Key(IEnumerable<string> types)
            {
                this.types = new HashSet<string>(types);
            }

            public override bool Equals(object obj)
            {
                Key key = obj as Key;
                return key != null && types.SetEquals(key.types);
            }

            /// <summary>
            /// Order-independent, so equal sets hash alike whatever their insertion order.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = 17;
                foreach (string type in types)
                {
                    hash ^= type.GetHashCode();
                }
                return hash;
            }

            public override string ToString()
            {
                return string.Join(", ", types.OrderBy(t => t));
            }
        }

        public Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();

        private int size;
        // Where the next set goes, and the height of the row being filled.
        private int printX, printY, rowHeight;
        // Where the set being added goes; MovePrintHeader moves past it.
        private bool placing;
        private int placedX, placedY, placedWidth, placedHeight;

        public TextureAtlas(int size)
        {
            this.size = size;
        }

        /// <summary>
        /// True when a texture of this size no longer fits, neither on the current row nor on a
        /// new one above it.
        /// </summary>
        public bool IsFull(Texture2D tex)
        {
            int x, y;
            return !GetPrintPosition(tex.width, tex.height, out x, out y);
        }

        /// <summary>
        /// Prints tex into this atlas's texture of the given type and sets data's rectangle.
        /// Every texture of one set must be added before MovePrintHeader.
        /// </summary>
        public void AddSubTexture(Texture2D tex, string type, TextureData data)
        {
            int x, y;
            if (!placing)
            {
                GetPrintPosition(tex.width, tex.height, out x, out y);
                placing = true;
                placedX = x;
                placedY = y;
                placedWidth = tex.width;
                placedHeight = tex.height;
            }

            Texture2D atlasTexture;
            if (!textures.TryGetValue(type, out atlasTexture) || atlasTexture == null)
            {
                atlasTexture = new Texture2D(size, size, TextureFormat.ARGB32, true);
                atlasTexture.name = "atlas_" + type + "_" + size;
                textures[type] = atlasTexture;
            }
            atlasTexture.SetPixels(placedX, placedY, placedWidth, placedHeight, tex.GetPixels());

            data.rect = new Rect((float)placedX / size, (float)placedY / size, (float)placedWidth / size, (float)placedHeight / size);
        }

        /// <summary>
        /// Moves on past the set just added; a set that went onto a new row starts that row.
        /// </summary>
        public void MovePrintHeader()
        {
            if (!placing)
            {
                return;
            }
            if (placedY != printY)
            {
                rowHeight = 0;
            }
            printX = placedX + placedWidth;
            printY = placedY;
            rowHeight = Mathf.Max(rowHeight, placedHeight);
            placing = false;
        }

        /// <summary>
        /// Uploads the printed textures once everything is in them. Missing single textures are
        /// skipped.
        /// </summary>
        public void Apply()
        {
            foreach (Texture2D texture in textures.Values)
            {
                if (texture != null)
                {
                    texture.Apply();
                }
            }
        }

        private bool GetPrintPosition(int width, int height, out int x, out int y)
        {
            x = printX;
            y = printY;
            if (x + width > size)
            {
                x = 0;
                y = printY + rowHeight;
            }
            return width > 0 && height > 0 && x + width <= size && y + height <= size;
        }

        public override string ToString()
        {
            return "TextureAtlas of size {0} with {1}, next print at ({2}, {3})".Insert(size, string.Join(", ", textures.Keys), printX, printY);
        }
    }
}
