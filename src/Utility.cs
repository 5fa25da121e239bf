using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Small helpers shared across the game: colours, maths, rich-text snippets for the UI, coroutines
/// that wait before acting, resolutions and rotations.
/// </summary>
public static class Utility {
    /// <summary>
    /// Cached so hot loops can compare against it without building a new value each time.
    /// </summary>
    public static readonly Vector3 vector3One = new Vector3(1f, 1f, 1f);
    public static readonly Quaternion quaternionIdentidy = new Quaternion(0f, 0f, 0f, 1f);

    /// <summary>
    /// The order in which QuaternionAnyOrder composes its three axis rotations, read left to right
    /// as a product: zyx is Z * Y * X, so X is applied first.
    /// </summary>
    public enum RotSeq {
        zyx
    }

    #region Colours and text
    /// <summary>
    /// Reads 0xRRGGBBAA, e.g. 0x00000077 is black at 47% alpha.
    /// </summary>
    public static Color ColorFromHex(long hex) {
        uint v = (uint)hex;
        return new Color(((v >> 24) & 0xFF) / 255f, ((v >> 16) & 0xFF) / 255f, ((v >> 8) & 0xFF) / 255f, (v & 0xFF) / 255f);
    }

    /// <summary>
    /// Reads "RRGGBB" or "RRGGBBAA", with or without a leading '#'; six digits are fully opaque.
    /// Anything unreadable gives white.
    /// </summary>
    public static Color ColorFromHex(string hex) {
        if (string.IsNullOrEmpty(hex)) {
            return Color.white;
        }
        string s = hex.Trim().TrimStart('#');
        if (s.Length == 6) {
            s += "FF";
        }
        uint v;
        if (s.Length != 8 || !uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v)) {
            Debug.LogWarning("Could not read colour from hex string: " + hex);
            return Color.white;
        }
        return ColorFromHex((long)v);
    }

    public static string ColoriseText(Color color, string text) {
        return text.ColoriseText(color);
    }

    /// <summary>
    /// A TextMeshPro sprite tag for the named icon. A size other than 1 wraps it in a size tag, e.g.
    /// 0.9 gives &lt;size=90%&gt;; tint draws the icon in the colour of the text around it.
    /// </summary>
    public static string TextSprite(string name, float size = 1f, bool tint = false) {
        string sprite = "<sprite name=\"" + name + "\"" + (tint ? " tint=1" : string.Empty) + ">";
        if (Math.Abs(size - 1f) > 0.0001f) {
            sprite = "<size=" + Mathf.RoundToInt(size * 100f) + "%>" + sprite + "</size>";
        }
        return sprite;
    }

    /// <summary>
    /// The icon of a point type, under the name the resource data gives it.
    /// </summary>
    public static string PointSprite(PointType type) {
        string name;
        if (!ResourceData.nameByPointType.TryGetValue(type, out name)) {
            name = type.ToString().ToLowerInvariant();
        }
        return TextSprite(name);
    }

    /// <summary>
    /// The money icon and the amount with thousands separators; a negative amount puts its minus
    /// sign before the icon, e.g. -1500 gives "-" + icon + "1,500".
    /// </summary>
    public static string GetMoneyString(int money, float spriteSize = 1f) {
        return (money < 0 ? "-" : string.Empty) + TextSprite("money", spriteSize) + Math.Abs((long)money).ToString("#,0", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The signed amount followed by the prestige icon, e.g. "+5" and the icon.
    /// </summary>
    public static string GetPrestigeString(int prestige) {
        return prestige.ToStringWithSign() + PointSprite(PointType.Prestige);
    }
    #endregion

    #region Maths
    /// <summary>
    /// A remainder that is never negative, e.g. Mod(-90, 360) is 270.
    /// </summary>
    public static int Mod(int a, int n) {
        int r = a % n;
        return r < 0 ? r + n : r;
    }

    public static float Mod(float a, float n) {
        float r = a % n;
        return r < 0f ? r + n : r;
    }

    public static int Sign(int value) {
        return Math.Sign(value);
    }

    /// <summary>
    /// Rounds to the nearest multiple, e.g. RoundToNearest(1234f, 100) is 1200.
    /// </summary>
    public static int RoundToNearest(float value, int nearest) {
        return Mathf.RoundToInt(value / nearest) * nearest;
    }

    public static Vector2 Round(Vector2 v) {
        return new Vector2((float)Math.Round(v.x), (float)Math.Round(v.y));
    }

    public static Vector3 MinVector3(Vector3 a, Vector3 b) {
        return new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
    }

    public static Vector3 MaxVector3(Vector3 a, Vector3 b) {
        return new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
    }

    /// <summary>
    /// A weight that rises from 0 to 1 over the first quarter of the period, holds at 1, and falls
    /// back to 0 over the last quarter. Outside the period, or with no period, it is 0.
    /// </summary>
    public static float BlendInOutQuarter(float time, float period) {
        if (period <= 0f || time <= 0f || time >= period) {
            return 0f;
        }
        float t = time / period;
        if (t < 0.25f) {
            return t * 4f;
        }
        if (t > 0.75f) {
            return (1f - t) * 4f;
        }
        return 1f;
    }

    /// <summary>
    /// Shuffles in place. random(min, max) must return an int from min up to but not including max.
    /// </summary>
    public static void KnuthShuffle<T>(IList<T> list, Func<int, int, int> random) {
        for (int i = list.Count - 1; i > 0; i--) {
            int j = random(0, i + 1);
            T temp = list[i];
            list[i] = list[j];
            list[j] = temp;
        }
    }

    /// <summary>
    /// True when any of the items is in the collection. A null collection or item list contains
    /// nothing.
    /// </summary>
    public static bool ContainsOneOf<T>(ICollection<T> collection, IEnumerable<T> items) {
        return collection.ContainsOneOf(items);
    }
    #endregion

    #region Coroutines
    /// <summary>
    /// For StartCoroutine: waits the given seconds of game time, then runs the action.
    /// </summary>
    public static IEnumerator DoWithDelay(float delay, Action action) {
        yield return new WaitForSeconds(delay);
        action();
    }

    /// <summary>
    /// For StartCoroutine: runs the action on the next frame.
    /// </summary>
    public static IEnumerator DoInOneFrame(Action action) {
        yield return null;
        action();
    }

    /// <summary>
    /// For StartCoroutine: loads an image file and hands the texture to onLoaded. Nothing is handed
    /// on when the file can't be read.
    /// </summary>
    public static IEnumerator GetTextureFromDisc(string path, Action<Texture2D> onLoaded) {
        using (UnityWebRequest webRequest = UnityWebRequestTexture.GetTexture("file:///" + path.Replace("\\", "/"))) {
            yield return webRequest.SendWebRequest();
            if (webRequest.isNetworkError) {
                Debug.LogException(new Exception("Error loading texture from " + path));
                yield break;
            }
            onLoaded(DownloadHandlerTexture.GetContent(webRequest));
        }
    }
    #endregion

    #region Resolutions
    /// <summary>
    /// "1920x1080" gives { 1920, 1080 }; null when the id isn't of that form.
    /// </summary>
    public static int[] GetResolutionFromId(string id) {
        if (id == null) {
            return null;
        }
        string[] parts = id.Split('x');
        int width, height;
        if (parts.Length != 2 ||
            !int.TryParse(parts[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out width) ||
            !int.TryParse(parts[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out height)) {
            return null;
        }
        return new int[] { width, height };
    }

    public static string GetIdFromResolution(Resolution resolution) {
        return GetResolutionIdFromValues(resolution.width, resolution.height);
    }

    public static string GetResolutionIdFromValues(int width, int height) {
        return width.ToString(CultureInfo.InvariantCulture) + "x" + height.ToString(CultureInfo.InvariantCulture);
    }
    #endregion

    #region Map
    /// <summary>
    /// An access coord is the tile someone stands on, with the angle towards the object they use
    /// (they face angle + 90). This gives the edge between that tile and the next one in that
    /// direction, keyed the way edges are stored: angle 0 or 90 on one of the two tiles.
    /// </summary>
    public static CoordAngle GetEdgeCoordAngleFromAccessCoordAngle(CoordAngle access) {
        switch (Mod(access.angle, 360)) {
            case 0:
                return new CoordAngle(access.coord, 90);
            case 90:
                return new CoordAngle(access.coord + new Coord(0, -1), 0);
            case 180:
                return new CoordAngle(access.coord + new Coord(-1, 0), 90);
            default:
                return new CoordAngle(access.coord, 0);
        }
    }
    #endregion

    #region Rotations
    /// <summary>
    /// The rotation part of a 16-element transform matrix as stored in model files: four columns of
    /// four, the translation in elements 12 to 14. Each axis is normalised so scale drops out.
    /// </summary>
    public static float[,] CreateRotationMatrix(float[] m) {
        var r = new float[3, 3];
        for (int column = 0; column < 3; column++) {
            float x = m[column * 4], y = m[column * 4 + 1], z = m[column * 4 + 2];
            float length = (float)Math.Sqrt(x * x + y * y + z * z);
            if (length < 1e-8f) {
                length = 1f;
            }
            r[0, column] = x / length;
            r[1, column] = y / length;
            r[2, column] = z / length;
        }
        return r;
    }

    /// <summary>
    /// The quaternion of a 3x3 rotation matrix (row, column).
    /// </summary>
    public static Quaternion QuaternionFromMatrix(float[,] r) {
        float trace = r[0, 0] + r[1, 1] + r[2, 2];
        float x, y, z, w;
        if (trace > 0f) {
            float s = (float)Math.Sqrt(trace + 1f) * 2f;
            w = 0.25f * s;
            x = (r[2, 1] - r[1, 2]) / s;
            y = (r[0, 2] - r[2, 0]) / s;
            z = (r[1, 0] - r[0, 1]) / s;
        }
        else if (r[0, 0] > r[1, 1] && r[0, 0] > r[2, 2]) {
            float s = (float)Math.Sqrt(1f + r[0, 0] - r[1, 1] - r[2, 2]) * 2f;
            w = (r[2, 1] - r[1, 2]) / s;
            x = 0.25f * s;
            y = (r[0, 1] + r[1, 0]) / s;
            z = (r[0, 2] + r[2, 0]) / s;
        }
        else if (r[1, 1] > r[2, 2]) {
            float s = (float)Math.Sqrt(1f + r[1, 1] - r[0, 0] - r[2, 2]) * 2f;
            w = (r[0, 2] - r[2, 0]) / s;
            x = (r[0, 1] + r[1, 0]) / s;
            y = 0.25f * s;
            z = (r[1, 2] + r[2, 1]) / s;
        }
        else {
            float s = (float)Math.Sqrt(1f + r[2, 2] - r[0, 0] - r[1, 1]) * 2f;
            w = (r[1, 0] - r[0, 1]) / s;
            x = (r[0, 2] + r[2, 0]) / s;
            y = (r[1, 2] + r[2, 1]) / s;
            z = 0.25f * s;
        }
        float n = (float)Math.Sqrt(x * x + y * y + z * z + w * w);
        return new Quaternion(x / n, y / n, z / n, w / n);
    }

    /// <summary>
    /// Euler angles in degrees composed in the given order, e.g. zyx is the product of the Z, Y and
    /// X rotations, so the X rotation is applied first.
    /// </summary>
    public static Quaternion QuaternionAnyOrder(Vector3 eulerDegrees, RotSeq order) {
        Quaternion q = quaternionIdentidy;
        foreach (char axis in order.ToString()) {
            switch (axis) {
                case 'x':
                    q = q * AxisRotation(eulerDegrees.x, 1f, 0f, 0f);
                    break;
                case 'y':
                    q = q * AxisRotation(eulerDegrees.y, 0f, 1f, 0f);
                    break;
                case 'z':
                    q = q * AxisRotation(eulerDegrees.z, 0f, 0f, 1f);
                    break;
            }
        }
        return q;
    }

    private static Quaternion AxisRotation(float degrees, float x, float y, float z) {
        double half = degrees * Math.PI / 360.0;
        float s = (float)Math.Sin(half);
        return new Quaternion(x * s, y * s, z * s, (float)Math.Cos(half));
    }
    #endregion
}
