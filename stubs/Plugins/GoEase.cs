// Replacement for the tweening library's easing (GoKit-style GoEaseType and the GoEase* classes):
// the curves that tweens and game code use, as functions of (time, begin, change, duration).
using System;

/// <summary>
/// GoKit's GoEaseType also has sine, quartic, elastic, bounce and more; only these six exist here.
/// </summary>
public enum GoEaseType { Linear, QuadIn, QuadOut, QuadInOut, CubicOut, CubicInOut }

public static class GoEaseLinear {
    internal static float EaseNone(float t, float b, float c, float d) { return c * t / d + b; }
}

public static class GoEaseQuadratic {
    internal static float EaseIn(float t, float b, float c, float d) {
        t /= d;
        return c * t * t + b;
    }
    internal static float EaseOut(float t, float b, float c, float d) {
        t /= d;
        return -c * t * (t - 2f) + b;
    }
    public static float EaseInOut(float t, float b, float c, float d) {
        t /= d / 2f;
        if (t < 1f) { return c / 2f * t * t + b; }
        t -= 1f;
        return -c / 2f * (t * (t - 2f) - 1f) + b;
    }
    // Progress 0..1 in, eased progress 0..1 out.
    public static float EaseInOut(float t) { return EaseInOut(t, 0f, 1f, 1f); }
}

public static class GoEaseCubic {
    internal static float EaseOut(float t, float b, float c, float d) {
        t = t / d - 1f;
        return c * (t * t * t + 1f) + b;
    }
    public static float EaseInOut(float t, float b, float c, float d) {
        t /= d / 2f;
        if (t < 1f) { return c / 2f * t * t * t + b; }
        t -= 2f;
        return c / 2f * (t * t * t + 2f) + b;
    }
}

static class GoEase {
    internal static Func<float, float, float, float, float> For(GoEaseType type) {
        switch (type) {
            case GoEaseType.QuadIn: return GoEaseQuadratic.EaseIn;
            case GoEaseType.QuadOut: return GoEaseQuadratic.EaseOut;
            case GoEaseType.QuadInOut: return GoEaseQuadratic.EaseInOut;
            case GoEaseType.CubicOut: return GoEaseCubic.EaseOut;
            case GoEaseType.CubicInOut: return GoEaseCubic.EaseInOut;
            default: return GoEaseLinear.EaseNone;
        }
    }
}
