// Stand-in for UnityEngine.RectTransform: a UI node placed by anchors, pivot, anchored position and
// size delta within its parent's rectangle; rect, offsets and localPosition follow from them.
namespace UnityEngine {
    public sealed class RectTransform : Transform {
        public enum Axis { Horizontal, Vertical }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector3 anchoredPosition3D { get; set; }
        public Vector2 anchoredPosition {
            get { return anchoredPosition3D; }
            set { anchoredPosition3D = new Vector3(value.x, value.y, anchoredPosition3D.z); }
        }

        Rect parentRect { get { return parent is RectTransform p ? p.rect : new Rect(0, 0, 0, 0); } }

        public Rect rect {
            get {
                var pr = parentRect;
                float w = pr.width * (anchorMax.x - anchorMin.x) + sizeDelta.x;
                float h = pr.height * (anchorMax.y - anchorMin.y) + sizeDelta.y;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        // The point in the parent's space that anchoredPosition is measured from.
        Vector2 anchorReference {
            get {
                var pr = parentRect;
                float ax = anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x;
                float ay = anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y;
                return new Vector2(pr.x + pr.width * ax, pr.y + pr.height * ay);
            }
        }

        public override Vector3 localPosition {
            get { var r = anchorReference; return new Vector3(r.x + anchoredPosition3D.x, r.y + anchoredPosition3D.y, anchoredPosition3D.z); }
            set { var r = anchorReference; anchoredPosition3D = new Vector3(value.x - r.x, value.y - r.y, value.z); }
        }

        public Vector2 offsetMin {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set {
                var change = value - offsetMin;
                sizeDelta -= change;
                anchoredPosition += Vector2.Scale(change, Vector2.one - pivot);
            }
        }
        public Vector2 offsetMax {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set {
                var change = value - offsetMax;
                sizeDelta += change;
                anchoredPosition += Vector2.Scale(change, pivot);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size) {
            var pr = parentRect;
            var d = sizeDelta;
            if (axis == Axis.Horizontal) { d.x = size - pr.width * (anchorMax.x - anchorMin.x); }
            else { d.y = size - pr.height * (anchorMax.y - anchorMin.y); }
            sizeDelta = d;
        }

        /// <summary>
        /// Not a member of Unity's RectTransform: after the base copies local position, rotation
        /// and scale, it copies the anchors, pivot, size delta and anchored position from another
        /// RectTransform.
        /// </summary>
        internal override void CopyFrom(Transform other) {
            base.CopyFrom(other);
            if (other is RectTransform r) {
                anchorMin = r.anchorMin;
                anchorMax = r.anchorMax;
                pivot = r.pivot;
                sizeDelta = r.sizeDelta;
                anchoredPosition3D = r.anchoredPosition3D;
            }
        }
    }
}
