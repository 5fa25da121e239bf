// Stand-in for UnityEngine.Random: one shared System.Random behind a lock, so any thread may draw.
namespace UnityEngine {
    public static class Random {
        static readonly System.Random rng = new System.Random();
        static readonly object gate = new object();

        // min inclusive, max exclusive; min when they are equal.
        public static int Range(int min, int max) {
            lock (gate) {
                if (min < max) {
                    return rng.Next(min, max);
                }
                if (min == max) {
                    return min;
                }
                return min - rng.Next(0, min - max);
            }
        }

        // Both ends inclusive.
        public static float Range(float min, float max) {
            double t;
            lock (gate) {
                t = rng.Next(0, int.MaxValue) / (double)(int.MaxValue - 1);
            }
            return (float)(min + (max - min) * t);
        }
    }
}
