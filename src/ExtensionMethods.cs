using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Extension methods the game uses on strings, numbers, colours, vectors, collections, enums,
/// reflection types, engine objects and behaviours. Several are also called as plain static
/// methods, e.g. ExtensionMethods.Insert("{0}/{1}", a, b).
/// </summary>
public static class ExtensionMethods {
    private static readonly Regex RichTextTag = new Regex("<[^>]*>", RegexOptions.Compiled);

    #region Strings
    /// <summary>
    /// Fills in the numbered holes of a format string, as string.Format does: "{0}x{1}".Insert(1920,
    /// 1080) gives "1920x1080".
    /// </summary>
    public static string Insert(this string format, params object[] args) {
        return string.Format(format, args);
    }

    /// <summary>
    /// Wraps the text in a rich-text colour tag, e.g. &lt;color=#FF614CFF&gt;text&lt;/color&gt;.
    /// </summary>
    public static string ColoriseText(this string text, Color color) {
        return text.ColoriseText(color.ToHex());
    }

    /// <summary>
    /// The colour is a hex string, "RRGGBB" or "RRGGBBAA", with or without '#'.
    /// </summary>
    public static string ColoriseText(this string text, string hexColor) {
        return "<color=#" + hexColor.TrimStart('#') + ">" + text + "</color>";
    }

    public static string ColoriseText(this Color color, string text) {
        return text.ColoriseText(color);
    }

    /// <summary>
    /// The same colour tag as ColoriseText, for a hex colour.
    /// </summary>
    public static string SetColor(this string text, string hexColor) {
        return text.ColoriseText(hexColor);
    }

    /// <summary>
    /// Removes the last count characters, e.g. "model.fbx".TrimEnd(4) is "model". Removing as many
    /// characters as there are, or more, leaves an empty string.
    /// </summary>
    public static string TrimEnd(this string s, int count) {
        if (count <= 0) {
            return s;
        }
        return count >= s.Length ? string.Empty : s.Substring(0, s.Length - count);
    }

    /// <summary>
    /// The last count characters, e.g. "clownfish_egg".End(3) is "egg"; a shorter string is
    /// returned whole.
    /// </summary>
    public static string End(this string s, int count) {
        return count >= s.Length ? s : s.Substring(s.Length - count);
    }

    /// <summary>
    /// What follows the last slash of a path, e.g. "Mods/a/tank.fbx" gives "tank.fbx". Both slash
    /// directions count.
    /// </summary>
    public static string TrimBeforeFinalSlash(this string path) {
        int i = path.LastIndexOfAny(new char[] { '/', '\\' });
        return i < 0 ? path : path.Substring(i + 1);
    }

    /// <summary>
    /// Starts the text on a new line behind a bullet point, so several can be appended one after
    /// another as a list.
    /// </summary>
    public static string NewLineBulletPoint(this string s) {
        return "\n• " + s;
    }

    public static string CapitaliseFirst(this string s) {
        return s.UppercaseFirst();
    }

    /// <summary>
    /// "feeding" gives "Feeding"; the rest of the string is left as it is.
    /// </summary>
    public static string UppercaseFirst(this string s) {
        if (string.IsNullOrEmpty(s)) {
            return s;
        }
        return char.ToUpperInvariant(s[0]) + s.Substring(1);
    }

    /// <summary>
    /// Capitalises the first letter of every word: "big blue tank" gives "Big Blue Tank".
    /// </summary>
    public static string UppercaseAllFirsts(this string s) {
        if (string.IsNullOrEmpty(s)) {
            return s;
        }
        char[] chars = s.ToCharArray();
        bool wordStart = true;
        for (int i = 0; i < chars.Length; i++) {
            if (char.IsWhiteSpace(chars[i])) {
                wordStart = true;
            }
            else if (wordStart) {
                chars[i] = char.ToUpperInvariant(chars[i]);
                wordStart = false;
            }
        }
        return new string(chars);
    }

    /// <summary>
    /// Cuts a longer string down to maxLength characters, the last three of them "...".
    /// </summary>
    public static string Truncate(this string s, int maxLength) {
        if (s == null || s.Length <= maxLength) {
            return s;
        }
        if (maxLength <= 3) {
            return s.Substring(0, Math.Max(0, maxLength));
        }
        return s.Substring(0, maxLength - 3) + "...";
    }

    /// <summary>
    /// The length of the text as shown, without its rich-text tags.
    /// </summary>
    public static int GetLengthWithoutFormatting(this string s) {
        if (s == null) {
            return 0;
        }
        return RichTextTag.Replace(s, string.Empty).Length;
    }

    /// <summary>
    /// A number that sorts strings alphabetically, ignoring case: the first 18 characters as digits
    /// in base 37 (nothing, 0 to 9, a to z; anything else counts as nothing). It stays below 1e29.
    /// </summary>
    public static double ToOrderDouble(this string s) {
        double order = 0;
        for (int i = 0; i < 18; i++) {
            int digit = 0;
            if (s != null && i < s.Length) {
                char c = char.ToLowerInvariant(s[i]);
                if (c >= '0' && c <= '9') {
                    digit = 1 + (c - '0');
                }
                else if (c >= 'a' && c <= 'z') {
                    digit = 11 + (c - 'a');
                }
            }
            order = order * 37 + digit;
        }
        return order;
    }

    /// <summary>
    /// Looks up each string id in the current language.
    /// </summary>
    public static List<string> SSAll(this IEnumerable<string> ids) {
        var strings = new List<string>();
        foreach (string id in ids) {
            strings.Add(SS.Get(id));
        }
        return strings;
    }
    #endregion

    #region Numbers
    /// <summary>
    /// 0.25 gives "25%".
    /// </summary>
    public static string ToPercent(this float f) {
        return Mathf.RoundToInt(f * 100f) + "%";
    }

    /// <summary>
    /// 0.25 gives "+25%", -0.1 gives "-10%".
    /// </summary>
    public static string ToPercentWithSign(this float f) {
        return Mathf.RoundToInt(f * 100f).ToStringWithSign() + "%";
    }

    /// <summary>
    /// As ToPercentWithSign, coloured like the rest of the game's good (positive) and bad (negative)
    /// numbers.
    /// </summary>
    public static string ToPercentWithSignAndColor(this float f) {
        return f.ToPercentWithSign().ColoriseText(f < 0f ? AnimalStats.negColor : AnimalStats.posColor);
    }

    /// <summary>
    /// A plus in front of positive numbers: 5 gives "+5", -3 gives "-3", 0 gives "0".
    /// </summary>
    public static string ToStringWithSign(this int i) {
        return i > 0 ? "+" + i : i.ToString();
    }

    /// <summary>
    /// The amount as money, the same as Utility.GetMoneyString.
    /// </summary>
    public static string GetMoneyString(this int money, float spriteSize = 1f) {
        return Utility.GetMoneyString(money, spriteSize);
    }

    public static bool RoughlyEquals(this float a, float b, float tolerance) {
        return Math.Abs(a - b) <= tolerance;
    }

    /// <summary>
    /// Whether min &lt;= i &lt;= max, or min &lt; i &lt; max when not inclusive.
    /// </summary>
    public static bool IsBetween(this int i, int min, int max, bool inclusive = true) {
        return inclusive ? i >= min && i <= max : i > min && i < max;
    }

    public static bool IsOdd(this int i) {
        return (i & 1) != 0;
    }

    /// <summary>
    /// Whether the two numbers differ by x or less.
    /// </summary>
    public static bool IsWithinXOf(this int i, int x, int other) {
        return Math.Abs((long)i - other) <= x;
    }

    public static bool IsWithinXOf(this long i, long x, long other) {
        return Math.Abs(i - other) <= x;
    }

    /// <summary>
    /// A remainder that is never negative, e.g. (-1).Mod(2) is 1.
    /// </summary>
    public static int Mod(this int i, int n) {
        return Utility.Mod(i, n);
    }

    /// <summary>
    /// For sorting: the higher number comes first.
    /// </summary>
    public static int CompareToHighestFirst(this int a, int b) {
        return b.CompareTo(a);
    }

    /// <summary>
    /// For sorting: true comes before false.
    /// </summary>
    public static int CompareToTrueFirst(this bool a, bool b) {
        return b.CompareTo(a);
    }
    #endregion

    #region Colours
    /// <summary>
    /// "RRGGBBAA", upper case, e.g. opaque red is "FF0000FF".
    /// </summary>
    public static string ToHex(this Color c) {
        return ToByte(c.r).ToString("X2") + ToByte(c.g).ToString("X2") + ToByte(c.b).ToString("X2") + ToByte(c.a).ToString("X2");
    }

    private static int ToByte(float f) {
        return (int)Math.Round(Math.Max(0f, Math.Min(1f, f)) * 255f);
    }

    public static Color SetAlpha(this Color c, float alpha) {
        return new Color(c.r, c.g, c.b, alpha);
    }

    /// <summary>
    /// Shifts hue, saturation and value, each on a 0 to 1 scale. The hue wraps round; saturation
    /// and value stay within 0 and 1. Alpha is kept.
    /// </summary>
    public static Color AddHSV(this Color c, float h, float s, float v) {
        float max = Math.Max(c.r, Math.Max(c.g, c.b));
        float min = Math.Min(c.r, Math.Min(c.g, c.b));
        float delta = max - min;
        float hue = 0f;
        if (delta > 0f) {
            if (max == c.r) {
                hue = (c.g - c.b) / delta;
            }
            else if (max == c.g) {
                hue = 2f + (c.b - c.r) / delta;
            }
            else {
                hue = 4f + (c.r - c.g) / delta;
            }
            hue /= 6f;
        }
        float saturation = max > 0f ? delta / max : 0f;
        float value = max;

        hue = Utility.Mod(hue + h, 1f);
        saturation = Math.Max(0f, Math.Min(1f, saturation + s));
        value = Math.Max(0f, Math.Min(1f, value + v));

        float sector = hue * 6f;
        int i = (int)Math.Floor(sector) % 6;
        float fraction = sector - (float)Math.Floor(sector);
        float p = value * (1f - saturation);
        float q = value * (1f - saturation * fraction);
        float t = value * (1f - saturation * (1f - fraction));
        switch (i) {
            case 0: return new Color(value, t, p, c.a);
            case 1: return new Color(q, value, p, c.a);
            case 2: return new Color(p, value, t, c.a);
            case 3: return new Color(p, q, value, c.a);
            case 4: return new Color(t, p, value, c.a);
            default: return new Color(value, p, q, c.a);
        }
    }

    /// <summary>
    /// Picks a colour for a value on a scale with two marks: at or beyond aAt it is a; at bAt or on
    /// the far side of it, c. In between it is b, or with blend, b turning into a on the way to aAt.
    /// The marks may run either way, e.g. (percent, red, 30, amber, 0, green, true) is green at 0,
    /// amber just above it, turning red towards 30.
    /// </summary>
    public static Color GetColorFromRange(float value, Color a, float aAt, Color b, float bAt, Color c, bool blend) {
        float t = aAt == bAt ? (value >= aAt ? 1f : 0f) : (value - bAt) / (aAt - bAt);
        if (t >= 1f) {
            return a;
        }
        if (t <= 0f) {
            return c;
        }
        return blend ? Color.LerpUnclamped(b, a, t) : b;
    }
    #endregion

    #region Vectors
    public static Vector3 SetX(this Vector3 v, float x) {
        return new Vector3(x, v.y, v.z);
    }

    public static Vector3 SetY(this Vector3 v, float y) {
        return new Vector3(v.x, y, v.z);
    }

    public static Vector3 SetZ(this Vector3 v, float z) {
        return new Vector3(v.x, v.y, z);
    }

    public static Vector3 WithY(this Vector3 v, float y) {
        return new Vector3(v.x, y, v.z);
    }

    /// <summary>
    /// Turns the vector about the vertical axis by the given degrees, as objects are turned by their
    /// angle.
    /// </summary>
    public static Vector3 Rotate(this Vector3 v, int degrees) {
        return Quaternion.Euler(0f, degrees, 0f) * v;
    }

    /// <summary>
    /// Whether two normals point nearly the same way: within about 25 degrees of each other.
    /// </summary>
    public static bool NormalsRoughlyEqual(this Vector3 a, Vector3 b) {
        float lengths = (float)Math.Sqrt((a.x * a.x + a.y * a.y + a.z * a.z) * (b.x * b.x + b.y * b.y + b.z * b.z));
        if (lengths <= 0f) {
            return false;
        }
        return (a.x * b.x + a.y * b.y + a.z * b.z) / lengths >= 0.9f;
    }

    // Each component rounded to the nearest whole number.
    public static Vector2 Round(this Vector2 v) {
        return new Vector2(Mathf.Round(v.x), Mathf.Round(v.y));
    }
    #endregion

    #region Collections
    public static void ReturnToListPool<T>(this List<T> list) {
        ListPool<T>.ReturnToListPool(list);
    }

    public static void ReturnToHashSetPool<T>(this HashSet<T> set) {
        HashSetPool<T>.ReturnToHashSetPool(set);
    }

    public static void ReturnToQueuePool<T>(this Queue<T> queue) {
        QueuePool<T>.ReturnToQueuePool(queue);
    }

    /// <summary>
    /// UnionWith without the boxed enumerator that HashSet.UnionWith takes through IEnumerable.
    /// </summary>
    public static void UnionWithNoAlloc<T>(this HashSet<T> set, HashSet<T> other) {
        foreach (T item in other) {
            set.Add(item);
        }
    }

    /// <summary>
    /// True when any of the items is in the collection. A null collection or item list contains
    /// nothing.
    /// </summary>
    public static bool ContainsOneOf<T>(this ICollection<T> collection, IEnumerable<T> items) {
        if (collection == null || items == null) {
            return false;
        }
        foreach (T item in items) {
            if (collection.Contains(item)) {
                return true;
            }
        }
        return false;
    }

    public static bool Contains<T>(this T[] array, T item) {
        return Array.IndexOf(array, item) >= 0;
    }

    /// <summary>
    /// Sets every element back to its default (null, 0...); the length stays.
    /// </summary>
    public static void Clear<T>(this T[] array) {
        Array.Clear(array, 0, array.Length);
    }

    /// <summary>
    /// Shuffles in place. random(min, max) must return an int from min up to but not including max.
    /// </summary>
    public static void Shuffle<T>(this IList<T> list, Func<int, int, int> random) {
        Utility.KnuthShuffle(list, random);
    }

    /// <summary>
    /// Appends count copies of value.
    /// </summary>
    public static void AddMany<T>(this List<T> list, T value, int count) {
        if (list.Capacity < list.Count + count) {
            list.Capacity = Math.Max(list.Count + count, list.Capacity * 2);
        }
        for (int i = 0; i < count; i++) {
            list.Add(value);
        }
    }

    /// <summary>
    /// Same length and equal items in the same order. A null other list is never equal.
    /// </summary>
    public static bool ContentEquals<T>(this List<T> list, List<T> other) {
        if (other == null || list.Count != other.Count) {
            return false;
        }
        var comparer = EqualityComparer<T>.Default;
        for (int i = 0; i < list.Count; i++) {
            if (!comparer.Equals(list[i], other[i])) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// SequenceEqual that also takes nulls: two nulls are equal, a null and a sequence are not.
    /// </summary>
    public static bool SequenceEqualWithNullCheck<T>(this IEnumerable<T> first, IEnumerable<T> second) {
        if (first == null || second == null) {
            return first == null && second == null;
        }
        return System.Linq.Enumerable.SequenceEqual(first, second);
    }

    /// <summary>
    /// A shallow copy with the same key comparer.
    /// </summary>
    public static Dictionary<TKey, TValue> CloneDictionary<TKey, TValue>(this Dictionary<TKey, TValue> dictionary) {
        return new Dictionary<TKey, TValue>(dictionary, dictionary.Comparer);
    }

    /// <summary>
    /// The items in square brackets, separated by commas, for logs, e.g. "[1, 2, 3]".
    /// </summary>
    public static string PrintArray<T>(this IEnumerable<T> items, Func<T, string> toString = null) {
        if (items == null) {
            return "null";
        }
        var s = new StringBuilder("[");
        bool first = true;
        foreach (T item in items) {
            if (!first) {
                s.Append(", ");
            }
            first = false;
            s.Append(toString != null ? toString(item) : (item == null ? "null" : item.ToString()));
        }
        return s.Append("]").ToString();
    }
    #endregion

    #region Enums
    /// <summary>
    /// Whether the two sets of flags share any flag.
    /// </summary>
    public static bool ContainsFlag<T>(this T value, T flags) where T : struct, Enum {
        return (ToLong(value) & ToLong(flags)) != 0;
    }

    /// <summary>
    /// Whether every flag of flag is set in value.
    /// </summary>
    public static bool IsFlag<T>(this T value, T flag) where T : struct, Enum {
        long f = ToLong(flag);
        return (ToLong(value) & f) == f;
    }

    private static long ToLong<T>(T value) where T : struct, Enum {
        switch (Unsafe.SizeOf<T>()) {
            case 1: return Unsafe.As<T, byte>(ref value);
            case 2: return Unsafe.As<T, ushort>(ref value);
            case 4: return Unsafe.As<T, uint>(ref value);
            default: return Unsafe.As<T, long>(ref value);
        }
    }
    #endregion

    #region Reflection
    /// <summary>
    /// default(T) for a type known only at run time: null for reference types.
    /// </summary>
    public static object GetDefault(this Type type) {
        return type.IsValueType ? Activator.CreateInstance(type) : null;
    }

    /// <summary>
    /// Whether the value is its type's default: null, or a value type equal to its zero value.
    /// </summary>
    public static bool IsDefault(this object value) {
        if (value == null) {
            return true;
        }
        Type type = value.GetType();
        return type.IsValueType && value.Equals(Activator.CreateInstance(type));
    }

    /// <summary>
    /// Whether the method overrides one declared in a base class.
    /// </summary>
    public static bool IsOverride(this MethodInfo method) {
        return method != null && method.GetBaseDefinition().DeclaringType != method.DeclaringType;
    }
    #endregion

    #region Engine objects
    public static void SetLayerRecursively(this GameObject gameObject, int layer) {
        gameObject.layer = layer;
        Transform t = gameObject.transform;
        for (int i = 0; i < t.childCount; i++) {
            t.GetChild(i).gameObject.SetLayerRecursively(layer);
        }
    }

    /// <summary>
    /// The rectangle in its parent's space: its local position plus its own rect about the pivot.
    /// </summary>
    public static Rect GetRectFromParent(this RectTransform rectTransform) {
        Rect r = rectTransform.rect;
        Vector3 p = rectTransform.localPosition;
        return new Rect(p.x + r.x, p.y + r.y, r.width, r.height);
    }

    /// <summary>
    /// The pivot's position in screen pixels, seen through the camera; with no camera (an overlay
    /// canvas) world positions already are screen positions.
    /// </summary>
    public static Vector2 GetPositionInScreenSpace(this RectTransform rectTransform, Camera camera) {
        if (camera == null) {
            return rectTransform.position;
        }
        return camera.WorldToScreenPoint(rectTransform.position);
    }

    /// <summary>
    /// Whether the point is in view, allowing margin (in viewport units) past each screen edge.
    /// </summary>
    public static bool IsOnScreen(this Camera camera, Vector3 position, float margin) {
        Vector3 v = camera.WorldToViewportPoint(position);
        return v.x >= -margin && v.x <= 1f + margin && v.y >= -margin && v.y <= 1f + margin;
    }

    /// <summary>
    /// Whether the point's height in view lies from minY to 1 + overTop, in viewport units; left
    /// and right are not checked.
    /// </summary>
    public static bool IsOnScreenVerticalOnly(this Camera camera, Vector3 position, float minY, float overTop) {
        float y = camera.WorldToViewportPoint(position).y;
        return y >= minY && y <= 1f + overTop;
    }
    #endregion

    #region Coroutines
    /// <summary>
    /// Runs coroutines one after another on the behaviour: this.Cochain(A).Then(B).ThenAction(c)
    /// runs A, then B once A has finished, then c. The first starts at once.
    /// </summary>
    public static CoroutineChain Cochain(this MonoBehaviour owner, Func<IEnumerator> first) {
        return new CoroutineChain(owner).Then(first);
    }

    public class CoroutineChain {
        private readonly MonoBehaviour owner;
        private readonly Queue<object> steps = new Queue<object>();
        private bool running;

        internal CoroutineChain(MonoBehaviour owner) {
            this.owner = owner;
        }

        public CoroutineChain Then(Func<IEnumerator> next) {
            steps.Enqueue(next);
            Run();
            return this;
        }

        public CoroutineChain ThenAction(Action action) {
            steps.Enqueue(action);
            Run();
            return this;
        }

        // Steps added while the chain runs are picked up by the running coroutine; one added after
        // it has finished starts it again.
        private void Run() {
            if (!running) {
                running = true;
                owner.StartCoroutine(RunSteps());
            }
        }

        private IEnumerator RunSteps() {
            while (steps.Count > 0) {
                object step = steps.Dequeue();
                var coroutine = step as Func<IEnumerator>;
                if (coroutine != null) {
                    yield return coroutine();
                }
                else {
                    ((Action)step)();
                }
            }
            running = false;
        }
    }
    #endregion
}
