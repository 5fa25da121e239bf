// Stand-in for UnityEngine.QualitySettings: holds the shadow setting the game picks.
namespace UnityEngine {
    public enum ShadowQuality { Disable = 0, HardOnly = 1, All = 2 }

    public static class QualitySettings {
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
    }
}
