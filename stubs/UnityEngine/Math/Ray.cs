// Stand-in for UnityEngine.Ray: a half-line from an origin along a unit direction.
namespace UnityEngine {
    public struct Ray {
        Vector3 m_origin;
        Vector3 m_direction;

        public Ray(Vector3 origin, Vector3 direction) {
            m_origin = origin;
            m_direction = direction.normalized;
        }

        public Vector3 origin { get { return m_origin; } }
        public Vector3 direction { get { return m_direction; } }

        public Vector3 GetPoint(float distance) {
            return m_origin + m_direction * distance;
        }
    }
}
