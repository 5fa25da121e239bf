/*
 * Holds a Geometry with its offset, scale and rotation. The copy constructor copies all four
 * fields, and setting angle replaces rotation with a turn about the y axis.
 */
using ZalsaRix.Fbx;
using UnityEngine;

public class GeometryGroup
{
    public Geometry g;
    public Vector3 offset;
    public Vector3 scale = Vector3.one;
    public Quaternion rotation = Utility.quaternionIdentidy;

    public GeometryGroup() { }

    public GeometryGroup(GeometryGroup gGroup)
    {
        g = gGroup.g;
        offset = gGroup.offset;
        scale = gGroup.scale;
        rotation = gGroup.rotation;
    }

    public float angle
    {
        set { rotation = Quaternion.Euler(0, value, 0); }
    }
}
