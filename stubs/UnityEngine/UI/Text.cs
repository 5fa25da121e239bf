// Stand-in for UnityEngine.UI.Text, the built-in UI text: it keeps its string and settings.
namespace UnityEngine.UI {
    public class Text : MaskableGraphic {
        public virtual string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
    }
}
