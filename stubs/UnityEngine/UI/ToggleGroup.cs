// Stand-in for UnityEngine.UI.ToggleGroup: of its active toggles at most one is on, and unless
// allowSwitchOff is set the one that is on can't be turned off by itself. When the group is enabled,
// only the first of its toggles that are on stays on (the first is turned on where none is and
// switching off isn't allowed).
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    public class ToggleGroup : UIBehaviour {
        List<Toggle> toggles = new List<Toggle>();

        public bool allowSwitchOff { get; set; }

        internal void RegisterToggle(Toggle toggle) {
            if (!toggles.Contains(toggle)) { toggles.Add(toggle); }
        }
        internal void UnregisterToggle(Toggle toggle) { toggles.Remove(toggle); }

        // The given toggle has been turned on: the others go off.
        internal void NotifyToggleOn(Toggle toggle, bool sendCallback = true) {
            foreach (var t in toggles.ToArray()) {
                if (t == toggle) { continue; }
                if (sendCallback) { t.isOn = false; }
                else { t.SetIsOnWithoutNotify(false); }
            }
        }

        public bool AnyTogglesOn() { return toggles.Any(t => t.isOn); }

        protected override void OnEnable() {
            base.OnEnable();
            if (!allowSwitchOff && !AnyTogglesOn() && toggles.Count != 0) { toggles[0].isOn = true; }
            foreach (var t in toggles.Where(t => t.isOn).Skip(1).ToArray()) { t.isOn = false; }
        }

        public void SetAllTogglesOff(bool sendCallback = true) {
            bool allowed = allowSwitchOff;
            allowSwitchOff = true;
            try {
                foreach (var t in toggles.ToArray()) {
                    if (sendCallback) { t.isOn = false; }
                    else { t.SetIsOnWithoutNotify(false); }
                }
            }
            finally {
                allowSwitchOff = allowed;
            }
        }

        internal override void ResetState() {
            base.ResetState();
            toggles = new List<Toggle>();
        }
    }
}
