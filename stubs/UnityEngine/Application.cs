// Stand-in for UnityEngine.Application: dataPath is set by the host; Quit ends the frame loop.
namespace UnityEngine {
    public static class Application {
        public static string dataPath { get; set; } = System.AppContext.BaseDirectory;
        public static int targetFrameRate { get; set; } = -1;
        public static void Quit() { Engine.quitRequested = true; }
    }
}
