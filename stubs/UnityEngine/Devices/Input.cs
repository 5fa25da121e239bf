// Stand-in for UnityEngine.Input: there is no keyboard or mouse, so no key or button is ever
// down, the mouse stays at (0, 0) and every axis reads 0.
namespace UnityEngine {
    public static class Input {
        public static Vector3 mousePosition { get { return Vector3.zero; } }
        public static Vector2 mouseScrollDelta { get { return Vector2.zero; } }

        public static bool GetKey(KeyCode key) { return false; }
        public static bool GetKeyDown(KeyCode key) { return false; }
        public static bool GetKeyUp(KeyCode key) { return false; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
        public static float GetAxisRaw(string axisName) { return 0f; }
    }
}
