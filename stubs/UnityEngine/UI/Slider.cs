// Stand-in for UnityEngine.UI.Slider: a value kept within minValue..maxValue (whole if wholeNumbers);
// a change through value calls the onValueChanged listeners.
using UnityEngine.Events;

namespace UnityEngine.UI {
    public class Slider : Selectable {
        public class SliderEvent : UnityEvent<float> { }

        float _value, _minValue, _maxValue = 1f;
        bool _wholeNumbers;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        // Changing the range or wholeNumbers brings the value back within it.
        public float minValue { get { return _minValue; } set { _minValue = value; Set(_value, true); } }
        public float maxValue { get { return _maxValue; } set { _maxValue = value; Set(_value, true); } }
        public bool wholeNumbers { get { return _wholeNumbers; } set { _wholeNumbers = value; Set(_value, true); } }

        public float value { get { return _value; } set { Set(value, true); } }
        public void SetValueWithoutNotify(float input) { Set(input, false); }

        void Set(float input, bool sendCallback) {
            float v = Mathf.Clamp(input, _minValue, _maxValue);
            if (_wholeNumbers) { v = Mathf.Round(v); }
            if (v == _value) { return; }
            _value = v;
            if (sendCallback) { onValueChanged.Invoke(v); }
        }

        internal override void ResetState() {
            base.ResetState();
            onValueChanged = new SliderEvent();
        }
    }
}
