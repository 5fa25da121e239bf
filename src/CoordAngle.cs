using System;
using Newtonsoft.Json;

/// <summary>
/// A cell with a map angle (see Coord): an access or view cell with the direction of what it
/// faces, or one edge of a cell (angle 0 for the side towards +n, 90 for the side towards +m).
/// Compared and hashed by value; usable wherever a plain Coord is wanted.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class CoordAngle : IEquatable<CoordAngle>
{
    [JsonProperty]
    public readonly Coord coord;
    [JsonProperty]
    public readonly int angle;

    [JsonConstructor]
    public CoordAngle(Coord coord, int angle)
    {
        this.coord = coord;
        this.angle = angle;
    }

    /// <summary>
    /// The same angle at the cell moved by offset.
    /// </summary>
    public CoordAngle Offset(Coord offset)
    {
        return new CoordAngle(coord + offset, angle);
    }

    public static implicit operator Coord(CoordAngle ca)
    {
        return ReferenceEquals(ca, null) ? null : ca.coord;
    }

    public static bool operator ==(CoordAngle a, CoordAngle b)
    {
        if (ReferenceEquals(a, b))
        {
            return true;
        }
        if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
        {
            return false;
        }
        return a.angle == b.angle && a.coord == b.coord;
    }

    public static bool operator !=(CoordAngle a, CoordAngle b)
    {
        return !(a == b);
    }

    public bool Equals(CoordAngle other)
    {
        return this == other;
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as CoordAngle);
    }

    public override int GetHashCode()
    {
        return (coord == null ? 0 : coord.GetHashCode()) * 31 + angle;
    }

    public override string ToString()
    {
        return coord + "@" + angle;
    }
}
