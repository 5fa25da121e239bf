// Stand-in for UnityEngine.Plane: the points p with Dot(normal, p) + distance == 0.
using System;

namespace UnityEngine {
    public struct Plane {
        Vector3 m_normal;
        float m_distance;

        public Plane(Vector3 inNormal, Vector3 inPoint) {
            m_normal = inNormal.normalized;
            m_distance = -Dot(m_normal, inPoint);
        }

        // True when the ray meets the plane in front of its origin; enter is the distance along the ray
        // (0 when parallel, negative when the plane is behind).
        public bool Raycast(Ray ray, out float enter) {
            float vdot = Dot(ray.direction, m_normal);
            float ndot = -Dot(ray.origin, m_normal) - m_distance;
            if (Math.Abs(vdot) < 1e-6f) {
                enter = 0f;
                return false;
            }
            enter = ndot / vdot;
            return enter > 0f;
        }

        static float Dot(Vector3 a, Vector3 b) {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }
    }
}
