// Stand-in for UnityEngine.UI.Button: a left click (sent through ExecuteEvents) calls its onClick listeners
// while it is active and interactable.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    public class Button : Selectable, IPointerClickHandler {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData) {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) { return; }
            if (!IsActive() || !IsInteractable()) { return; }
            onClick.Invoke();
        }

        // A copy made by Instantiate starts with no listeners added at run time.
        internal override void ResetState() {
            base.ResetState();
            onClick = new ButtonClickedEvent();
        }
    }
}
