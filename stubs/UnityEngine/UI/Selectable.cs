// Stand-in for UnityEngine.UI.Selectable, the base of the UI controls: whether it can be used (its own
// interactable and the CanvasGroups above it), its state colours and the graphic they tint.
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    public class Selectable : UIBehaviour {
        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public Graphic targetGraphic { get; set; }

        public virtual bool IsInteractable() { return interactable && CanvasGroup.AllowInteraction(gameObject); }
    }
}
