// Stand-in for UnityEngine.EventSystems.UIBehaviour, the base of the UI components: the engine's
// messages as overridable methods.
namespace UnityEngine.EventSystems {
    public abstract class UIBehaviour : MonoBehaviour {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnRectTransformDimensionsChange() { }

        public virtual bool IsActive() { return isActiveAndEnabled; }

        // UI components sit on a RectTransform; adding one to a plain object gives it one, as the engine does.
        internal RectTransform EnsureRectTransform() {
            if (!(transform is RectTransform)) { gameObject.AddComponent<RectTransform>(); }
            return (RectTransform)transform;
        }
    }
}
