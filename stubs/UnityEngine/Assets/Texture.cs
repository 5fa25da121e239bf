// Stand-in for the engine's textures: Texture and Texture2D hold a size and a name; LoadImage
// keeps the bytes and takes the size from a PNG or JPEG header.

namespace UnityEngine {
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object {
        public virtual int width { get; internal set; }
        public virtual int height { get; internal set; }
    }

    public class Texture2D : Texture {
        public TextureFormat format { get; private set; }
        internal byte[] imageBytes { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) {
            this.width = width;
            this.height = height;
            format = textureFormat;
        }

        public bool LoadImage(byte[] data) {
            if (data == null || !ImageSize.TryRead(data, out int w, out int h)) { return false; }
            imageBytes = data;
            width = w;
            height = h;
            return true;
        }

        public void Apply() { }

        // No pixels are decoded or kept, since nothing is drawn: reads give clear pixels and
        // writes are accepted.
        public Color[] GetPixels() { return new Color[width * height]; }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors) { }
        // Nothing is drawn, so a texture holds no pixels to encode beyond the image it was loaded from.
        public byte[] EncodeToPNG() { return imageBytes ?? new byte[0]; }

    }

    // Reads the size from a PNG or JPEG header.
    internal static class ImageSize {
        public static bool TryRead(byte[] d, out int width, out int height) {
            width = height = 0;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G') {
                width = BigEndian(d, 16);
                height = BigEndian(d, 20);
                return width > 0 && height > 0;
            }
            if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8) {
                int i = 2;
                while (i + 9 < d.Length) {
                    if (d[i] != 0xFF) { i++; continue; }
                    byte marker = d[i + 1];
                    if (marker == 0xFF) { i++; continue; }
                    if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { i += 2; continue; }
                    int length = (d[i + 2] << 8) | d[i + 3];
                    bool startOfFrame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                    if (startOfFrame) {
                        height = (d[i + 5] << 8) | d[i + 6];
                        width = (d[i + 7] << 8) | d[i + 8];
                        return width > 0 && height > 0;
                    }
                    i += 2 + length;
                }
            }
            return false;
        }

        static int BigEndian(byte[] d, int at) { return (d[at] << 24) | (d[at + 1] << 16) | (d[at + 2] << 8) | d[at + 3]; }
    }
}
