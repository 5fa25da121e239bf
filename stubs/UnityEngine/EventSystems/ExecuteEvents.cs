// Stand-in for UnityEngine.EventSystems.ExecuteEvents: sends an event to the components of an object
// (or the first object up its parents) that implement the event's handler interface.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems {
    public static class ExecuteEvents {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        static T ValidateEventData<T>(BaseEventData data) where T : class {
            if (!(data is T)) { throw new ArgumentException("Invalid type: " + (data == null ? "null" : data.GetType().Name) + " passed to event expecting " + typeof(T).Name); }
            return (T)(object)data;
        }

        static readonly EventFunction<IPointerEnterHandler> s_pointerEnter = (h, d) => h.OnPointerEnter(ValidateEventData<PointerEventData>(d));
        static readonly EventFunction<IPointerExitHandler> s_pointerExit = (h, d) => h.OnPointerExit(ValidateEventData<PointerEventData>(d));
        static readonly EventFunction<IPointerDownHandler> s_pointerDown = (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d));
        static readonly EventFunction<IPointerUpHandler> s_pointerUp = (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d));
        static readonly EventFunction<IPointerClickHandler> s_pointerClick = (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));
        static readonly EventFunction<IBeginDragHandler> s_beginDrag = (h, d) => h.OnBeginDrag(ValidateEventData<PointerEventData>(d));
        static readonly EventFunction<IDragHandler> s_drag = (h, d) => h.OnDrag(ValidateEventData<PointerEventData>(d));
        static readonly EventFunction<IEndDragHandler> s_endDrag = (h, d) => h.OnEndDrag(ValidateEventData<PointerEventData>(d));

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get { return s_pointerEnter; } }
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get { return s_pointerExit; } }
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get { return s_pointerDown; } }
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get { return s_pointerUp; } }
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get { return s_pointerClick; } }
        public static EventFunction<IBeginDragHandler> beginDragHandler { get { return s_beginDrag; } }
        public static EventFunction<IDragHandler> dragHandler { get { return s_drag; } }
        public static EventFunction<IEndDragHandler> endDragHandler { get { return s_endDrag; } }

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
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler {
            var handlers = Handlers<T>(target);
            foreach (var h in handlers) {
                try {
                    functor(h, eventData);
                }
                catch (Exception e) {
                    Debug.LogException(e);
                }
            }
            return handlers.Count > 0;
        }

        // Sends the event to the root, or else to its nearest parent with a handler of T; returns
        // the object that handled it, or null.
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler {
            if (root == null) { return null; }
            for (var t = root.transform; t != null; t = t.parent) {
                if (Execute(t.gameObject, eventData, callbackFunction)) { return t.gameObject; }
            }
            return null;
        }
    }
}
