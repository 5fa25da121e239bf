// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: components live on a GameObject;
// behaviours get the engine's messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable,
// OnDestroy, OnApplicationQuit) from the frame loop, and MonoBehaviours run coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }

        // Called on a copy made by Instantiate, before it gets its messages.
        internal virtual void ResetState() { destroyed = false; }

        internal virtual void DestroyComponent() {
            gameObject.components.Remove(this);
            destroyed = true;
        }

        internal override void DestroyNow() {
            // Unity refuses to destroy a Transform and logs an error; this stub destroys the whole
            // GameObject instead.
            if (this is Transform) { gameObject.DestroyNow(); return; }
            if (this is Behaviour b && gameObject.activeInHierarchy) { b.Deactivated(); }
            DestroyComponent();
        }
    }

    public class Behaviour : Component {
        bool _enabled = true;
        internal bool awoken, started, onEnabledCalled;

        public bool enabled {
            get { return _enabled; }
            set {
                if (value == _enabled) { return; }
                _enabled = value;
                if (gameObject != null && gameObject.activeInHierarchy && awoken) {
                    if (value) { CallEnable(); }
                    else { CallDisable(); }
                }
            }
        }
        public bool isActiveAndEnabled { get { return _enabled && !destroyed && gameObject.activeInHierarchy; } }

        internal override void ResetState() {
            base.ResetState();
            awoken = started = onEnabledCalled = false;
        }

        // The object has become active in the hierarchy (or the behaviour was added to an active one).
        internal void Activated() {
            if (!awoken) {
                awoken = true;
                Engine.behaviours.Add(this);
                Message("Awake");
                if (destroyed || !gameObject.activeInHierarchy) { return; }
            }
            if (_enabled) { CallEnable(); }
        }

        internal void Deactivated() {
            if (_enabled) { CallDisable(); }
        }

        void CallEnable() {
            if (onEnabledCalled) { return; }
            onEnabledCalled = true;
            OnEnabledByEngine();
            Message("OnEnable");
        }

        void CallDisable() {
            if (!onEnabledCalled) { return; }
            onEnabledCalled = false;
            OnDisabledByEngine();
            Message("OnDisable");
        }

        internal virtual void OnEnabledByEngine() { }
        internal virtual void OnDisabledByEngine() { }

        internal override void DestroyComponent() {
            if (awoken) { Message("OnDestroy"); }
            Engine.behaviours.Remove(this);
            base.DestroyComponent();
        }

        internal object Message(string method, params object[] args) {
            var m = FindMessage(GetType(), method);
            if (m == null) { return null; }
            try {
                return m.Invoke(this, m.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e) {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal bool HasMessage(string method) { return FindMessage(GetType(), method) != null; }

        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal static MethodInfo FindMessage(Type type, string method) {
            lock (messages) {
                if (!messages.TryGetValue((type, method), out var found)) {
                    for (var t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType) {
                        found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                            .FirstOrDefault(m => m.Name == method && m.GetParameters().Length <= 1 && !m.IsGenericMethod);
                    }
                    messages[(type, method)] = found;
                }
                return found;
            }
        }
    }

    public class MonoBehaviour : Behaviour {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine) {
            var c = new Coroutine(this, routine);
            coroutines.Add(c);
            c.Step();
            return c;
        }

        // Starts the named IEnumerator method of this behaviour; StopCoroutine(string) stops it.
        public Coroutine StartCoroutine(string methodName) {
            var c = StartCoroutine((IEnumerator)FindMessage(GetType(), methodName).Invoke(this, null));
            c.methodName = methodName;
            return c;
        }

        public void StopCoroutine(Coroutine routine) {
            if (routine != null) { routine.Stop(); }
        }
        public void StopCoroutine(IEnumerator routine) {
            foreach (var c in coroutines.ToArray()) {
                if (c.Runs(routine)) { c.Stop(); }
            }
        }
        public void StopCoroutine(string methodName) {
            foreach (var c in coroutines.ToArray()) {
                if (c.methodName == methodName) { c.Stop(); }
            }
        }
        public void StopAllCoroutines() {
            foreach (var c in coroutines.ToArray()) { c.Stop(); }
        }

        internal override void OnDisabledByEngine() {
            // The engine stops a behaviour's coroutines when its object is deactivated or destroyed.
            if (!gameObject.activeInHierarchy || destroyed) { StopAllCoroutines(); }
        }

        internal override void DestroyComponent() {
            StopAllCoroutines();
            base.DestroyComponent();
        }
    }
}
