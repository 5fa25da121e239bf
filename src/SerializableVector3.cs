/*
 * Plain struct with public x, y and z that converts implicitly to and from Unity's Vector3, with
 * ToString formatted the same way as Vector3.
 */
using UnityEngine;

public struct SerializableVector3
{
    public float x, y, z;
    /// <summary>
    /// Returns a new Vector3 through the implicit conversion. Changing that value does not change
    /// this struct.
    /// </summary>
    public Vector3 Vector3 { get { return this; } }

    public SerializableVector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public static implicit operator Vector3(SerializableVector3 rValue)
    {
        return new Vector3(rValue.x, rValue.y, rValue.z);
    }

    public static implicit operator SerializableVector3(Vector3 rValue)
    {
        return new SerializableVector3(rValue.x, rValue.y, rValue.z);
    }

    public override string ToString() => ((Vector3)this).ToString();
}
