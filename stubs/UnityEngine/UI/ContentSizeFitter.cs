// Stand-in for UnityEngine.UI.ContentSizeFitter: how an object's size follows its content on each axis;
// it holds the settings.
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    public class ContentSizeFitter : UIBehaviour {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }
}
