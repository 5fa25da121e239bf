using UnityEngine;

/// <summary>
/// The "Listener" child of the world camera, where the world's sounds are heard from. Seen from
/// above it sits as far in front of the camera's pivot as the zoom value, so zooming out moves it
/// away from the scene and sounds get quieter; in first person it sits on the camera itself.
/// </summary>
public class CameraListener : MonoBehaviour
{
    /// <summary>
    /// Distance from the pivot per unit of zoom.
    /// </summary>
    const float DistancePerZoom = 1f;

    /// <summary>
    /// Only an orthographic (top-down) camera's zoom places the listener; in perspective the zoom
    /// is a field of view and the listener keeps its first-person place.
    /// </summary>
    public void UpdateZoomLevel(float zoom)
    {
        Camera camera = GetComponentInParent<Camera>();
        if (camera != null && !camera.orthographic)
        {
            return;
        }
        transform.localPosition = new Vector3(0f, 0f, CameraControl.CameraDepth - zoom * DistancePerZoom);
    }

    public void SetFirstPerson()
    {
        transform.localPosition = Vector3.zero;
    }
}
