// Stand-in for UnityEngine.UI.Scrollbar: a position from 0 to 1; a change of value calls the
// onValueChanged listeners.
using UnityEngine.Events;

namespace UnityEngine.UI {
    public class Scrollbar : Selectable {
        public class ScrollEvent : UnityEvent<float> { }

        float _value;

        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();

        public float value {
            get { return _value; }
            set {
                float v = Mathf.Clamp01(value);
                if (v == _value) { return; }
                _value = v;
                onValueChanged.Invoke(v);
            }
        }

        internal override void ResetState() {
            base.ResetState();
            onValueChanged = new ScrollEvent();
        }
    }
}
