// Stand-in for UnityEngine.EventSystems.ExecuteEvents: sends an event to the components of an object
// (or the first object up its parents) that implement the event's handler interface.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems {
    public static class ExecuteEvents {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown((PointerEventData)d);
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick((PointerEventData)d);

        // Behaviours get events only while active and enabled; other components always.
        static List<T> Handlers<T>(GameObject target) where T : IEventSystemHandler {
            var found = new List<T>();
            if (target == null || !target.activeInHierarchy) { return found; }
            foreach (var c in target.GetComponents<Component>()) {
                if (!(c is T)) { continue; }
                if (c is Behaviour b && !b.isActiveAndEnabled) { continue; }
                found.Add((T)(object)c);
            }
            return found;
        }

        // Calls every handler of T on the target; a handler that throws is logged and the rest still
        // run. Returns whether the target had any handler.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> send) where T : IEventSystemHandler {
            var handlers = Handlers<T>(target);
            foreach (var h in handlers) {
                try {
                    send(h, eventData);
                }
                catch (Exception e) {
                    Debug.LogException(e);
                }
            }
            return handlers.Count > 0;
        }

        // Sends the event to the root, or else to its nearest parent with a handler of T; returns
        // the object that handled it, or null.
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> send) where T : IEventSystemHandler {
            if (root == null) { return null; }
            for (var t = root.transform; t != null; t = t.parent) {
                if (Execute(t.gameObject, eventData, send)) { return t.gameObject; }
            }
            return null;
        }
    }
}
