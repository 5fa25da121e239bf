// Stand-in for the event data of UnityEngine.EventSystems: what a handler is told about the event.
namespace UnityEngine.EventSystems {
    public abstract class AbstractEventData {
        bool _used;
        public virtual bool used { get { return _used; } }
        public virtual void Use() { _used = true; }
        public virtual void Reset() { _used = false; }
    }

    // The event system is the one that sends the event; events made by hand pass null.
    public class BaseEventData : AbstractEventData {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData {
        public enum InputButton { Left, Right, Middle }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        // The mouse button of a click; Left unless set.
        public InputButton button { get; set; }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public int clickCount { get; set; }
    }
}
