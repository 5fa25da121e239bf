/*
 * Describes one climbable spot for a contained creature: a base position, a climb vector, the
 * height the climb starts from, and optional per-step offsets that grow the position when the
 * container is resized.
 */
using Newtonsoft.Json;
using UnityEngine;

public class ClimbPoint {
    public SerializableVector3 position;
    public SerializableVector3 climb;
    public float climbStartHeight;
    public SerializableVector3[] multisize;

    [JsonIgnore]
    public Vector3 climbFromPosition { get { return ((Vector3)position).SetY(climbStartHeight); } }
    [JsonIgnore]
    public Vector3 topOfClimb { get { return climbFromPosition + climb; } }

    /// <summary>
    /// Each x step adds multisize[i].x and each z step adds multisize[i].z, so the array needs at
    /// least max(changeX, changeZ) entries. multisize is then cleared, so a second call leaves
    /// position unchanged.
    /// </summary>
    public void SetMax(int changeX, int changeZ) {
        if (multisize != null) {
            for (int i = 0; i < changeX; i++) {
                position = position + new Vector3(multisize[i].x, 0, 0);
            }
            for (int i = 0; i < changeZ; i++) {
                position = position + new Vector3(0, 0, multisize[i].z);
            }
        }
        multisize = null;
    }

    public ClimbPoint GetRotatedClimbPoint(int a) {
        // The rotated copy carries no multisize.
        return new ClimbPoint() { position = ((Vector3)position).Rotate(a), climb = ((Vector3)climb).Rotate(a), climbStartHeight = climbStartHeight };
    }
}
