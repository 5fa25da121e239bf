// Stand-in for UnityEngine.Screen, Resolution and FullScreenMode: a 1920x1080 display that
// remembers the resolution and mode the game sets.
namespace UnityEngine {
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public struct Resolution {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public static class Screen {
        static readonly Resolution[] available = {
            Make(1280, 720), Make(1366, 768), Make(1600, 900), Make(1680, 1050), Make(1920, 1080),
        };

        public static Resolution currentResolution { get { return Make(1920, 1080); } }
        public static Resolution[] resolutions { get { return (Resolution[])available.Clone(); } }
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        /// <summary>
        /// Unity applies a resolution change at the end of the frame; this stub sets width, height
        /// and mode at once.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }

        static Resolution Make(int w, int h) { return new Resolution { width = w, height = h, refreshRate = 60 }; }
    }
}
