// Stand-in for UnityEngine.Rect: an axis-aligned 2D rectangle given by its corner (x, y), width and height.
using System;
using System.Globalization;

namespace UnityEngine {
    public struct Rect : IEquatable<Rect> {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height) {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public float xMin { get { return Math.Min(x, x + width); } }
        public float yMin { get { return Math.Min(y, y + height); } }
        public Vector2 size { get { return new Vector2(width, height); } }

        // True when the two rectangles share some area (touching edges do not count).
        public bool Overlaps(Rect other) {
            return Math.Max(other.x, other.x + other.width) > xMin && other.xMin < Math.Max(x, x + width)
                && Math.Max(other.y, other.y + other.height) > yMin && other.yMin < Math.Max(y, y + height);
        }

        public bool Equals(Rect other) { return x.Equals(other.x) && y.Equals(other.y) && width.Equals(other.width) && height.Equals(other.height); }
        public override bool Equals(object other) { return other is Rect r && Equals(r); }
        public override int GetHashCode() { return HashCode.Combine(x, y, width, height); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height); }
    }
}
