// Stand-in for UnityEngine.UI.LayoutRebuilder: asks for a layout pass, which never runs here.
namespace UnityEngine.UI {
    public class LayoutRebuilder {
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
}
