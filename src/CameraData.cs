/*
 * Saved camera position, pan and zoom; the rotation is derived so the camera looks from its
 * position toward the origin.
 */
using Newtonsoft.Json;
using UnityEngine;

public class CameraData {
    [JsonIgnore]
    public SerializableVector3 localRotation {
        get {
            Quaternion rot = Quaternion.LookRotation(-(Vector3)localPosition);
            return rot.eulerAngles;
        }
    }
    public SerializableVector3 localPosition;
    public SerializableVector3 pan;

    public float zoomLevel;

    /// <summary>
    /// Valid only at a distance from the origin strictly between 95 and 105.
    /// </summary>
    internal bool IsValid() {
        float mag = ((Vector3)localPosition).magnitude;
        return mag > 95 && mag < 105;
    }
}
