// Stand-in for UnityEngine.Events.UnityEvent: a list of listeners called in the order they were added.
using System.Collections.Generic;

namespace UnityEngine.Events {
    public abstract class UnityEventBase {
        public abstract void RemoveAllListeners();
    }

    public class UnityEvent : UnityEventBase {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveListener(UnityAction call) { listeners.RemoveAll(l => l.Equals(call)); }
        public override void RemoveAllListeners() { listeners.Clear(); }

        // A listener added or removed during the call takes effect from the next call.
        public void Invoke() {
            foreach (var l in listeners.ToArray()) { l(); }
        }
    }

    public class UnityEvent<T0> : UnityEventBase {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { listeners.RemoveAll(l => l.Equals(call)); }
        public override void RemoveAllListeners() { listeners.Clear(); }

        public void Invoke(T0 arg0) {
            foreach (var l in listeners.ToArray()) { l(arg0); }
        }
    }
}
