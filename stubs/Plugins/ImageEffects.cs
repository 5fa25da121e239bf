// Stand-in for UnityStandardAssets.ImageEffects: the camera's blur and colour-correction effects.
// They are components that keep their enabled state and draw nothing.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects {
    public class BlurOptimized : MonoBehaviour {
        public bool IsSupported() { return true; }
    }

    public class ColorCorrectionCurves : MonoBehaviour { }
}
