// Stand-in for UnityEngine.ScreenCapture: there is no screen to capture, so the request is only
// logged and no file is written.
namespace UnityEngine {
    public static class ScreenCapture {
        public static void CaptureScreenshot(string filename) { Debug.Log("ScreenCapture.CaptureScreenshot(\"" + filename + "\"): no screen, nothing written."); }
    }
}
