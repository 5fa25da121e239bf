// Stand-in for UnityEngine.UI.Graphic and MaskableGraphic, the base of what the UI draws: they hold
// their colour and settings; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    public abstract class Graphic : UIBehaviour {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform { get { return EnsureRectTransform(); } }

        protected override void Awake() {
            base.Awake();
            EnsureRectTransform();
        }
    }

    public abstract class MaskableGraphic : Graphic {
        public bool maskable { get; set; } = true;
    }
}
