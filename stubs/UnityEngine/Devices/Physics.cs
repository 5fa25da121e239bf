// Stand-in for UnityEngine.Physics, RaycastHit and the colliders: there is no physics world, so
// simulation settings are only held and a raycast never hits anything.
namespace UnityEngine {
    public static class Physics {
        public static bool autoSimulation { get; set; } = true;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) {
            hitInfo = default(RaycastHit);
            return false;
        }
    }

    public struct RaycastHit {
        public Collider collider { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public class Collider : Component {
        public bool enabled { get; set; } = true;
        // World-space box around the collider; empty when it is disabled, as in the engine.
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class BoxCollider : Collider {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds {
            get {
                if (!enabled || !gameObject.activeInHierarchy) { return new Bounds(Vector3.zero, Vector3.zero); }
                var half = size * 0.5f;
                var b = new Bounds(transform.TransformPoint(center), Vector3.zero);
                for (int i = 0; i < 8; i++) {
                    var corner = new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
                    b.Encapsulate(transform.TransformPoint(center + corner));
                }
                return b;
            }
        }
    }
}
