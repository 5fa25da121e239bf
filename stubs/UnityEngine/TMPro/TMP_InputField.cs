// Stand-in for TextMesh Pro's TMP_InputField: an editable text. Setting text (cut to characterLimit
// when it is above 0) calls the onValueChanged listeners when it changes; onEndEdit is called when
// editing ends, which here only happens through its Invoke. Nothing is typed in.
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro {
    public class TMP_InputField : Selectable {
        public class OnChangeEvent : UnityEvent<string> { }
        public class SubmitEvent : UnityEvent<string> { }

        string _text = "";

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public int characterLimit { get; set; }

        public string text {
            get { return _text; }
            set {
                var v = value ?? "";
                if (characterLimit > 0 && v.Length > characterLimit) { v = v.Substring(0, characterLimit); }
                if (v == _text) { return; }
                _text = v;
                onValueChanged.Invoke(v);
            }
        }

        // Starts editing: there is no keyboard here, so nothing more happens.
        public void ActivateInputField() { }

        internal override void ResetState() {
            base.ResetState();
            onValueChanged = new OnChangeEvent();
            onEndEdit = new SubmitEvent();
        }
    }
}
