// Stand-in for UnityEngine.Time: the frame loop (Engine) advances it by a fixed step each frame.
namespace UnityEngine {
    public static class Time {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup { get { return Engine.realtime; } }
    }
}
