// Stand-in for UnityEngine.Object, the engine's base of every scene and asset object: names, ids,
// destruction at the end of the frame and the engine's "destroyed equals null" comparison.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public class Object {
        static int nextId;
        readonly int instanceId = System.Threading.Interlocked.Increment(ref nextId);
        string _name = "";
        internal bool destroyed;

        public virtual string name { get { return _name; } set { _name = value; } }

        public int GetInstanceID() { return instanceId; }

        public override int GetHashCode() { return instanceId; }
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b) {
            if (IsNull(a) || IsNull(b)) { return IsNull(a) && IsNull(b); }
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) {
            if (IsNull(obj)) { return; }
            Engine.ScheduleDestroy(obj, Time.time + t);
        }
        internal virtual void DestroyNow() { destroyed = true; }

        /// <summary>
        /// An empty body in this stub, whereas Unity moves the object out of the current scene so
        /// that loading a new scene does not destroy it.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original) where T : Object {
            if (original is GameObject go) { return go.Clone(null) as T; }
            if (original is Component c) { return c.gameObject.Clone(null).GetComponent(c.GetType()) as T; }
            // Anything that is neither a GameObject nor a Component comes back as the same
            // instance, whereas Unity returns a new copy of the object.
            return original;
        }
        public static T Instantiate<T>(T original, Transform parent) where T : Object {
            if (original is GameObject go) { return go.Clone(parent) as T; }
            if (original is Component c) { return c.gameObject.Clone(parent).GetComponent(c.GetType()) as T; }
            return original;
        }

        public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object {
            var found = new List<T>();
            foreach (var root in Engine.roots.ToArray()) {
                if (root.activeInHierarchy) {
                    if (typeof(GameObject) == typeof(T)) { found.AddRange(root.transform.SelfAndDescendants().Where(t => t.gameObject.activeInHierarchy).Select(t => t.gameObject as T)); }
                    else { found.AddRange(root.GetComponentsInChildren(typeof(T), false).Cast<T>()); }
                }
            }
            return found.ToArray();
        }
    }
}
