// Stand-in for UnityEngine.UI.LayoutElement: the sizes an object asks of its layout group (-1 for
// none); it holds them.
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    public class LayoutElement : UIBehaviour {
        public float minHeight { get; set; } = -1f;
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
        public float flexibleWidth { get; set; } = -1f;
        public float flexibleHeight { get; set; } = -1f;
    }
}
