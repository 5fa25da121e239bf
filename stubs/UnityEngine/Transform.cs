// Stand-in for UnityEngine.Transform: position, rotation and scale relative to a parent, the
// world values composed through the parents, and the ordered children (siblings) of each node.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class Transform : Component, IEnumerable {
        Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 _localPosition;
        Quaternion _localRotation = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;
        public virtual Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
        public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; } }
        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

        public Transform parent { get { return _parent; } set { SetParent(value); } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        /// <summary>
        /// Enumerates a copy of the child list, so children added or removed during a foreach don't
        /// change that loop, unlike Unity, whose enumerator reads the live children by index.
        /// </summary>
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        public Vector3 position {
            get { return _parent == null ? localPosition : _parent.TransformPoint(localPosition); }
            set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }
        public Quaternion rotation {
            get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
            set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        Vector3 lossyScale { get { return _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale); } }

        public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
        public Vector3 InverseTransformPoint(Vector3 p) {
            var s = lossyScale;
            var local = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x == 0 ? 0 : local.x / s.x, s.y == 0 ? 0 : local.y / s.y, s.z == 0 ? 0 : local.z / s.z);
        }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }

        // Moves in the object's own space.
        public void Translate(Vector3 translation) { position += rotation * translation; }
        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }

        public void RotateAround(Vector3 point, Vector3 axis, float angle) {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void SetParent(Transform parent) { SetParent(parent, true); }
        public void SetParent(Transform parent, bool worldPositionStays) {
            if (parent == _parent) { return; }
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            Siblings().Remove(Me());
            _parent = parent;
            GameObject.hierarchyVersion++;
            Siblings().Add(Me());
            if (worldPositionStays) {
                position = pos;
                rotation = rot;
                var ps = _parent == null ? Vector3.one : _parent.lossyScale;
                localScale = new Vector3(ps.x == 0 ? 0 : scale.x / ps.x, ps.y == 0 ? 0 : scale.y / ps.y, ps.z == 0 ? 0 : scale.z / ps.z);
            }
            bool isActive = gameObject.activeInHierarchy;
            if (wasActive != isActive) {
                foreach (var t in SelfAndDescendants()) {
                    if (t.gameObject.activeSelf) { t.gameObject.ActiveChanged(isActive); }
                }
            }
        }

        IList Siblings() {
            return _parent == null ? (IList)Engine.roots : _parent.children;
        }

        object Me() { return _parent == null ? (object)gameObject : this; }

        public int GetSiblingIndex() { return Siblings().IndexOf(Me()); }
        public void SetSiblingIndex(int index) {
            var list = Siblings();
            list.Remove(Me());
            list.Insert(Mathf.Clamp(index, 0, list.Count), Me());
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        // Finds a child by name, or a descendant by a path of names separated by '/'.
        public Transform Find(string n) {
            var t = this;
            foreach (var part in n.Split('/')) {
                Transform next = null;
                foreach (var c in t.children) {
                    if (c.name == part) { next = c; break; }
                }
                if (next == null) { return null; }
                t = next;
            }
            return t;
        }

        internal IEnumerable<Transform> SelfAndDescendants() {
            yield return this;
            foreach (var c in children.ToArray()) {
                foreach (var d in c.SelfAndDescendants()) { yield return d; }
            }
        }

        // A RectTransform that replaces this Transform on its object takes its place in the tree.
        internal void TakeOver(Transform old) {
            CopyFrom(old);
            _parent = old._parent;
            if (_parent != null) { _parent.children[_parent.children.IndexOf(old)] = this; }
            children.AddRange(old.children);
            foreach (var c in children) { c._parent = this; }
            old.children.Clear();
            old._parent = null;
            old.destroyed = true;
        }

        /// <summary>
        /// Not a member of Unity's Transform: copies the local position, rotation and scale, and
        /// RectTransform's override adds its layout values.
        /// </summary>
        internal virtual void CopyFrom(Transform other) {
            _localPosition = other._localPosition;
            _localRotation = other._localRotation;
            localScale = other.localScale;
        }
    }
}
