// Stand-in for UnityEngine.GL, the engine's immediate-mode drawing: every call is accepted and
// nothing is drawn.
namespace UnityEngine {
    public static class GL {
        public const int LINES = 1;

        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadIdentity() { }
        public static void MultMatrix(Matrix4x4 m) { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void Vertex(Vector3 v) { }
    }
}
