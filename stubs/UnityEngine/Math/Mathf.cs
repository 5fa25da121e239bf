// Stand-in for UnityEngine.Mathf: float maths helpers with the engine's conventions (angles in degrees where named so).
using System;

namespace UnityEngine {
    public static class Mathf {
        public const float PI = (float)Math.PI;
        /// <summary>
        /// Internal in this stub, so code outside its assembly cannot use it, while Unity's
        /// Mathf.Deg2Rad is public.
        /// </summary>
        internal const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;

        public static float Sin(float f) { return (float)Math.Sin(f); }
        public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
        public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
        public static float Abs(float f) { return Math.Abs(f); }
        public static int Abs(int value) { return Math.Abs(value); }

        public static float Min(float a, float b) { return a < b ? a : b; }
        public static int Min(int a, int b) { return a < b ? a : b; }
        public static float Min(params float[] values) {
            if (values.Length == 0) {
                return 0f;
            }
            float m = values[0];
            for (int i = 1; i < values.Length; i++) {
                if (values[i] < m) {
                    m = values[i];
                }
            }
            return m;
        }

        public static float Max(float a, float b) { return a > b ? a : b; }
        public static int Max(int a, int b) { return a > b ? a : b; }

        // Sign of zero is 1.
        public static float Sign(float f) { return f >= 0f ? 1f : -1f; }

        // Rounding halves to even, as Math.Round does.
        public static float Round(float f) { return (float)Math.Round(f); }
        public static int RoundToInt(float f) { return (int)Math.Round(f); }
        public static float Floor(float f) { return (float)Math.Floor(f); }
        public static int FloorToInt(float f) { return (int)Math.Floor(f); }
        public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }

        public static float Clamp(float value, float min, float max) {
            return value < min ? min : value > max ? max : value;
        }

        public static int Clamp(int value, int min, int max) {
            return value < min ? min : value > max ? max : value;
        }

        public static float Clamp01(float value) {
            return value < 0f ? 0f : value > 1f ? 1f : value;
        }

        public static float Lerp(float a, float b, float t) {
            return a + (b - a) * Clamp01(t);
        }

        // Interpolates along the shorter way round the circle.
        public static float LerpAngle(float a, float b, float t) {
            return a + DeltaAngle(a, b) * Clamp01(t);
        }

        // Wraps t into [0, length].
        static float Repeat(float t, float length) {
            // Repeat is private in this stub, while Unity's Mathf.Repeat is public.
            return Clamp(t - (float)Math.Floor(t / length) * length, 0f, length);
        }

        // The shortest signed difference between two angles, in (-180, 180].
        public static float DeltaAngle(float current, float target) {
            float d = Repeat(target - current, 360f);
            return d > 180f ? d - 360f : d;
        }
    }
}
