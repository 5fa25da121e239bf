// Stand-in for UnityEngine.Cursor and CursorLockMode: holds the lock state and visibility the game
// sets on a mouse cursor that does not exist.
namespace UnityEngine {
    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static class Cursor {
        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
        public static bool visible { get; set; } = true;
    }
}
