// Stand-in for UnityEngine.Camera: keeps its projection settings and target and renders nothing;
// viewport points and rays are worked out from its transform, field of view or orthographic size.
using System;

namespace UnityEngine {
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour {
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }

        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        float aspect { get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; } }
        float tanHalfFov { get { return (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0); } }

        // Camera space looks down the camera's -z axis, as in the engine.
        public Matrix4x4 worldToCameraMatrix {
            get { return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
        }

        public void CopyFrom(Camera other) {
            orthographic = other.orthographic;
            orthographicSize = other.orthographicSize;
            fieldOfView = other.fieldOfView;
            nearClipPlane = other.nearClipPlane;
            farClipPlane = other.farClipPlane;
            clearFlags = other.clearFlags;
            backgroundColor = other.backgroundColor;
            cullingMask = other.cullingMask;
            targetTexture = other.targetTexture;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
        }

        /// <summary>
        /// The empty body renders nothing and ignores both arguments, while Unity's Camera renders
        /// its view once with the given replacement shader.
        /// </summary>
        public void RenderWithShader(Shader shader, string replacementTag) { }

        public Ray ViewportPointToRay(Vector3 pos) {
            float nx = pos.x * 2f - 1f, ny = pos.y * 2f - 1f;
            var rotation = transform.rotation;
            if (orthographic) {
                var local = new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, nearClipPlane);
                return new Ray(transform.position + rotation * local, rotation * Vector3.forward);
            }
            var dir = new Vector3(nx * tanHalfFov * aspect, ny * tanHalfFov, 1f);
            return new Ray(transform.position + rotation * (dir * nearClipPlane), rotation * dir);
        }

        public Vector3 WorldToViewportPoint(Vector3 position) {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            if (orthographic) {
                return new Vector3((local.x / (orthographicSize * aspect) + 1f) * 0.5f, (local.y / orthographicSize + 1f) * 0.5f, local.z);
            }
            float w = local.z * tanHalfFov;
            if (w == 0f) { return new Vector3(0.5f, 0.5f, 0f); }
            return new Vector3((local.x / (w * aspect) + 1f) * 0.5f, (local.y / w + 1f) * 0.5f, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
    }
}
