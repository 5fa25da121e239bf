// Stand-in for UnityEngine.UI.Toggle: an on/off control. Setting isOn calls the onValueChanged
// listeners when the value changes; a left click flips it while it is active and interactable. In an
// active ToggleGroup, turning it on turns the others off, and turning the last one off is refused
// unless the group allows switching off.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    public class Toggle : Selectable, IPointerClickHandler {
        public class ToggleEvent : UnityEvent<bool> { }

        bool _isOn;
        ToggleGroup _group;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public bool isOn { get { return _isOn; } set { Set(value, true); } }
        public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

        public ToggleGroup group {
            get { return _group; }
            set {
                if (_group != null) { _group.UnregisterToggle(this); }
                _group = value;
                JoinGroup();
            }
        }

        // Only an active toggle is a member of its group; an active one that is on turns the others off.
        void JoinGroup() {
            if (_group == null || !IsActive()) { return; }
            _group.RegisterToggle(this);
            if (_isOn) { _group.NotifyToggleOn(this); }
        }

        void Set(bool value, bool sendCallback) {
            if (_isOn == value) { return; }
            _isOn = value;
            if (_group != null && _group.IsActive() && IsActive()) {
                if (_isOn || (!_group.AnyTogglesOn() && !_group.allowSwitchOff)) {
                    _isOn = true;
                    _group.NotifyToggleOn(this, sendCallback);
                }
            }
            if (sendCallback && _isOn == value) { onValueChanged.Invoke(_isOn); }
        }

        public virtual void OnPointerClick(PointerEventData eventData) {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) { return; }
            if (!IsActive() || !IsInteractable()) { return; }
            isOn = !isOn;
        }

        protected override void OnEnable() {
            base.OnEnable();
            JoinGroup();
        }

        protected override void OnDisable() {
            if (_group != null) { _group.UnregisterToggle(this); }
            base.OnDisable();
        }

        internal override void ResetState() {
            base.ResetState();
            onValueChanged = new ToggleEvent();
        }
    }
}
