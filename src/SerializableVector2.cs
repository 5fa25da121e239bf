/*
 * Plain struct with public x and y that converts implicitly to and from Unity's Vector2. ToString
 * goes through Vector2, so it prints the same as a Vector2 with the same values.
 */
using UnityEngine;

public struct SerializableVector2
{
    public float x, y;

    public SerializableVector2(float x, float y)
    {
        this.x = x;
        this.y = y;
    }

    public static implicit operator Vector2(SerializableVector2 rValue)
    {
        return new Vector2(rValue.x, rValue.y);
    }

    public static implicit operator SerializableVector2(Vector2 rValue)
    {
        return new SerializableVector2(rValue.x, rValue.y);
    }

    public override string ToString() => ((Vector2)this).ToString();
}
