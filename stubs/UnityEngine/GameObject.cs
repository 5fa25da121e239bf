// Stand-in for UnityEngine.GameObject: a named node of the scene holding components, with its own
// and its parents' active state; roots are kept by the frame loop (Engine) for Find and updates.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public sealed class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        Transform _transform;
        bool _activeSelf = true;

        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public GameObject gameObject { get { return this; } }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components) {
            this.name = name;
            bool rect = components.Contains(typeof(RectTransform));
            _transform = rect ? new RectTransform() : new Transform();
            _transform.gameObject = this;
            this.components.Add(_transform);
            Engine.roots.Add(this);
            foreach (var t in components) {
                if (t != typeof(RectTransform) && t != typeof(Transform)) { AddComponent(t); }
            }
        }

        public Transform transform { get { return _transform; } }

        public bool activeSelf { get { return _activeSelf; } }
        // Any change of active state, parent or destruction anywhere in the scene moves the version
        // on; until then an object keeps the answer it last worked out (version and answer in one
        // value, so that a read on another thread never pairs an answer with the wrong version).
        internal static int hierarchyVersion;
        int activeCache = -1;
        public bool activeInHierarchy {
            get {
                int version = hierarchyVersion & 0x3FFFFFFF;
                int cache = activeCache;
                if (cache >> 1 == version) { return (cache & 1) != 0; }
                bool active = !destroyed && _activeSelf && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy);
                activeCache = version << 1 | (active ? 1 : 0);
                return active;
            }
        }

        public void SetActive(bool value) {
            if (value == _activeSelf) { return; }
            var affected = _transform.SelfAndDescendants().Select(t => t.gameObject).ToList();
            var wasActive = affected.Select(g => g.activeInHierarchy).ToList();
            _activeSelf = value;
            hierarchyVersion++;
            for (int i = 0; i < affected.Count; i++) {
                bool now = affected[i].activeInHierarchy;
                if (now != wasActive[i]) { affected[i].ActiveChanged(now); }
            }
        }

        internal void ActiveChanged(bool active) {
            foreach (var c in components.ToArray()) {
                if (c is Behaviour b) {
                    if (active) { b.Activated(); }
                    else { b.Deactivated(); }
                }
            }
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type) {
            if (typeof(Transform).IsAssignableFrom(type)) {
                if (type == typeof(RectTransform) && !(_transform is RectTransform)) {
                    var rt = new RectTransform();
                    rt.gameObject = this;
                    rt.TakeOver(_transform);
                    components[components.IndexOf(_transform)] = rt;
                    _transform = rt;
                    hierarchyVersion++;
                }
                return _transform;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (c is Behaviour b && activeInHierarchy) { b.Activated(); }
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) {
            foreach (var c in components) {
                if (!c.destroyed && type.IsInstanceOfType(c)) { return c; }
            }
            return null;
        }
        public T[] GetComponents<T>() { return components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray(); }

        public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
            return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        }
        internal Component[] GetComponentsInChildren(Type type, bool includeInactive) {
            return _transform.SelfAndDescendants()
                .Where(t => includeInactive || t.gameObject.activeInHierarchy)
                .SelectMany(t => t.gameObject.components.Where(c => !c.destroyed && type.IsInstanceOfType(c)))
                .ToArray();
        }
        /// <summary>
        /// Inactive objects are searched too and there is no includeInactive argument, unlike
        /// Unity, where this call by default returns only components on active objects.
        /// </summary>
        public T GetComponentInParent<T>() {
            for (var t = _transform; t != null; t = t.parent) {
                var c = t.gameObject.GetComponent(typeof(T));
                if (c != null) { return (T)(object)c; }
            }
            return default(T);
        }

        // Finds an active object by name, or by a path of names separated by '/'.
        public static GameObject Find(string name) {
            var parts = name.Trim('/').Split('/');
            foreach (var root in Engine.roots.ToArray()) {
                if (!root.activeInHierarchy) { continue; }
                IEnumerable<Transform> candidates = parts.Length == 1 ? root.transform.SelfAndDescendants() : new[] { root.transform };
                foreach (var t in candidates) {
                    var found = parts.Length == 1 ? (t.name == name ? t : null) : (t.name == parts[0] ? t.Find(string.Join("/", parts.Skip(1))) : null);
                    if (found != null && found.gameObject.activeInHierarchy) { return found.gameObject; }
                }
            }
            return null;
        }

        internal GameObject Clone(Transform parent) {
            var copy = new GameObject(name, _transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            copy.layer = layer;
            copy.tag = tag;
            copy._activeSelf = _activeSelf;
            copy._transform.CopyFrom(_transform);
            if (parent != null) { copy._transform.SetParent(parent, false); }
            foreach (var c in components) {
                if (c is Transform || c.destroyed) { continue; }
                // Every instance field, private and non-serialized ones included, is copied by
                // reflection onto an object made without running its constructor or field
                // initializers, and references are copied as they are, so the copy's fields still
                // point at the original's objects; Unity copies only serialized fields and
                // redirects references that point inside the copied hierarchy.
                var cc = (Component)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(c.GetType());
                foreach (var f in AllFields(c.GetType())) { f.SetValue(cc, f.GetValue(c)); }
                cc.gameObject = copy;
                cc.ResetState();
                copy.components.Add(cc);
                if (cc is Behaviour b && copy.activeInHierarchy) { b.Activated(); }
            }
            for (int i = 0; i < _transform.childCount; i++) { _transform.GetChild(i).gameObject.Clone(copy._transform); }
            return copy;
        }

        static IEnumerable<System.Reflection.FieldInfo> AllFields(Type t) {
            for (; t != null && t != typeof(Object); t = t.BaseType) {
                foreach (var f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly)) {
                    yield return f;
                }
            }
        }

        internal override void DestroyNow() {
            if (destroyed) { return; }
            bool wasActive = activeInHierarchy;
            for (int i = _transform.childCount - 1; i >= 0; i--) { _transform.GetChild(i).gameObject.DestroyNow(); }
            foreach (var c in components.ToArray()) {
                if (c is Behaviour b && wasActive) { b.Deactivated(); }
            }
            foreach (var c in components.ToArray()) { c.DestroyComponent(); }
            _transform.SetParent(null, false);
            Engine.roots.Remove(this);
            destroyed = true;
            hierarchyVersion++;
        }
    }
}
