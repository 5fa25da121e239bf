using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// One map cell: m runs along world x and n along world z. Compared and hashed by value, so it
/// can key dictionaries and sets. Saved as {"m":..,"n":..}; as a dictionary key it is written
/// "m,n".
/// Angles follow the map's convention: 0 points to +m, 90 to -n, 180 to -m and 270 to +n, so a
/// rotation by 90 turns +n into +m, as an object turned by 90 degrees in the world does.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
[TypeConverter(typeof(Coord.KeyConverter))]
public class Coord : IEquatable<Coord>, IHasNeighbours<Coord>
{
    [JsonProperty]
    public readonly int m;
    [JsonProperty]
    public readonly int n;

    [JsonConstructor]
    public Coord(int m, int n)
    {
        this.m = m;
        this.n = n;
    }

    /// <summary>
    /// The cell a world position stands in: x and z rounded to the nearest whole number.
    /// </summary>
    public Coord(Vector3 position)
    {
        m = Mathf.RoundToInt(position.x);
        n = Mathf.RoundToInt(position.z);
    }

    public float magnitude
    {
        get { return (float)Math.Sqrt(m * m + n * n); }
    }

    public Vector3 ToVector()
    {
        return new Vector3(m, 0f, n);
    }

    /// <summary>
    /// Rotated about the origin by angle degrees in the map's convention: 90 takes (m, n) to
    /// (n, -m). Angles that are not multiples of 90 are rounded to the nearest cell.
    /// </summary>
    public Coord Rotate(int angle)
    {
        switch (Utility.Mod(angle, 360))
        {
            case 0:
                return this;
            case 90:
                return new Coord(n, -m);
            case 180:
                return new Coord(-m, -n);
            case 270:
                return new Coord(-n, m);
            default:
                double rad = angle * Math.PI / 180.0;
                double cos = Math.Cos(rad);
                double sin = Math.Sin(rad);
                return new Coord((int)Math.Round(m * cos + n * sin), (int)Math.Round(n * cos - m * sin));
        }
    }

    /// <summary>
    /// The one-step offset for a map angle: 0 gives (1,0), 90 (0,-1), 180 (-1,0), 270 (0,1).
    /// </summary>
    public static Coord FromAngle(int angle)
    {
        switch (Utility.Mod(angle, 360))
        {
            case 0: return Right;
            case 90: return Down;
            case 180: return Left;
            case 270: return Up;
            default:
                throw new ArgumentException("Not a multiple of 90: " + angle);
        }
    }

    /// <summary>
    /// The map angle of the step from this cell to an adjacent one, e.g. 0 when other is one
    /// further along m. A cell that isn't one step away gives the nearest of the four angles.
    /// </summary>
    public int AngleByAdjacent(Coord other)
    {
        int dm = other.m - m;
        int dn = other.n - n;
        if (Math.Abs(dm) >= Math.Abs(dn))
        {
            return dm >= 0 ? 0 : 180;
        }
        return dn < 0 ? 90 : 270;
    }

    /// <summary>
    /// The neighbour at the given map angle, as an access coord facing back at this cell: its
    /// angle is the opposite one, so standing there looks at this cell.
    /// </summary>
    public CoordAngle AdjacentByAngle(int angle)
    {
        return new CoordAngle(this + FromAngle(angle), Utility.Mod(angle + 180, 360));
    }

    /// <summary>
    /// The four cells sharing a side with this one.
    /// </summary>
    public IEnumerable<Coord> NonDiagonalAdjacents()
    {
        yield return new Coord(m + 1, n);
        yield return new Coord(m, n - 1);
        yield return new Coord(m - 1, n);
        yield return new Coord(m, n + 1);
    }

    /// <summary>
    /// The eight surrounding cells, sides first; the pathfinder steps to these.
    /// </summary>
    public IEnumerable<Coord> neighbours
    {
        get
        {
            yield return new Coord(m + 1, n);
            yield return new Coord(m, n - 1);
            yield return new Coord(m - 1, n);
            yield return new Coord(m, n + 1);
            yield return new Coord(m + 1, n + 1);
            yield return new Coord(m + 1, n - 1);
            yield return new Coord(m - 1, n - 1);
            yield return new Coord(m - 1, n + 1);
        }
    }

    #region Static helpers
    static readonly Coord Right = new Coord(1, 0);
    static readonly Coord Down = new Coord(0, -1);
    static readonly Coord Left = new Coord(-1, 0);
    static readonly Coord Up = new Coord(0, 1);

    public static Coord Min(Coord a, Coord b)
    {
        return new Coord(Math.Min(a.m, b.m), Math.Min(a.n, b.n));
    }

    public static Coord Max(Coord a, Coord b)
    {
        return new Coord(Math.Max(a.m, b.m), Math.Max(a.n, b.n));
    }

    /// <summary>
    /// Each axis clamped on its own between min and max.
    /// </summary>
    public static Coord Clamp(Coord c, Coord min, Coord max)
    {
        return new Coord(Mathf.Clamp(c.m, min.m, max.m), Mathf.Clamp(c.n, min.n, max.n));
    }

    /// <summary>
    /// Every cell within range steps along each axis of a footprint cell, the footprint being
    /// offset by position. The set comes from HashSetPool; the caller hands it back.
    /// </summary>
    public static HashSet<Coord> GetCoordsWithinRange(HashSet<Coord> coords, Coord position, int range)
    {
        var result = HashSetPool<Coord>.GetHashSet();
        foreach (Coord c in coords)
        {
            int cm = c.m + position.m;
            int cn = c.n + position.n;
            for (int i = -range; i <= range; i++)
            {
                for (int j = -range; j <= range; j++)
                {
                    result.Add(new Coord(cm + i, cn + j));
                }
            }
        }
        return result;
    }

    /// <summary>
    /// The walkable cells reachable from the seeds in at most range side steps, walking as the
    /// pathfinder does (no walls, no height steps, no blocked cells). Walkable seeds are included.
    /// The result is a new set, so the seeds may be pooled again straight away.
    /// </summary>
    public static IEnumerable<Coord> GetCoordsWithinRangeFlood(Model m, HashSet<Coord> seeds, int range)
    {
        var start = new List<Coord>();
        foreach (Coord c in seeds)
        {
            if (m.pathfinding.IsWalkable(c))
            {
                start.Add(c);
            }
        }
        return Flood(m.pathfinding, start, null, range);
    }

    /// <summary>
    /// The cells around an object that it reaches out to: the flood starts at its usable edge
    /// cells (walkable, with the side towards the object not taken by another object than self)
    /// and spreads range side steps, never into the object's own cover cells.
    /// </summary>
    public static IEnumerable<Coord> GetCoordsWithinRangeFlood(Model m, HashSet<Coord> cover, HashSet<CoordAngle> edge, int range, ObjectData self)
    {
        var start = new List<Coord>();
        foreach (CoordAngle ca in edge)
        {
            if (cover.Contains(ca.coord) || !m.pathfinding.IsWalkable(ca.coord))
            {
                continue;
            }
            ObjectData occupier = m.GetImmobileObjectAtEdge(Utility.GetEdgeCoordAngleFromAccessCoordAngle(ca));
            if (occupier != null && occupier != self)
            {
                continue;
            }
            start.Add(ca.coord);
        }
        return Flood(m.pathfinding, start, cover, range);
    }

    static HashSet<Coord> Flood(PathFinding pathfinding, List<Coord> start, HashSet<Coord> excluded, int range)
    {
        var reached = new HashSet<Coord>();
        var frontier = new List<Coord>();
        foreach (Coord c in start)
        {
            if (reached.Add(c))
            {
                frontier.Add(c);
            }
        }
        var next = new List<Coord>();
        for (int step = 0; step < range && frontier.Count > 0; step++)
        {
            next.Clear();
            foreach (Coord c in frontier)
            {
                foreach (Coord adj in c.NonDiagonalAdjacents())
                {
                    if (reached.Contains(adj) || (excluded != null && excluded.Contains(adj)))
                    {
                        continue;
                    }
                    if (pathfinding.CanStep(c, adj, false))
                    {
                        reached.Add(adj);
                        next.Add(adj);
                    }
                }
            }
            var swap = frontier;
            frontier = next;
            next = swap;
        }
        return reached;
    }
    #endregion

    #region Operators and equality
    public static Coord operator +(Coord a, Coord b)
    {
        return new Coord(a.m + b.m, a.n + b.n);
    }

    public static Coord operator -(Coord a, Coord b)
    {
        return new Coord(a.m - b.m, a.n - b.n);
    }

    public static Coord operator -(Coord a)
    {
        return new Coord(-a.m, -a.n);
    }

    public static Coord operator *(Coord a, int k)
    {
        return new Coord(a.m * k, a.n * k);
    }

    public static bool operator ==(Coord a, Coord b)
    {
        if (ReferenceEquals(a, b))
        {
            return true;
        }
        if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
        {
            return false;
        }
        return a.m == b.m && a.n == b.n;
    }

    public static bool operator !=(Coord a, Coord b)
    {
        return !(a == b);
    }

    public bool Equals(Coord other)
    {
        return !ReferenceEquals(other, null) && m == other.m && n == other.n;
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as Coord);
    }

    public override int GetHashCode()
    {
        return (m * 73856093) ^ (n * 19349663);
    }

    public override string ToString()
    {
        return "(" + m.ToString(CultureInfo.InvariantCulture) + "," + n.ToString(CultureInfo.InvariantCulture) + ")";
    }
    #endregion

    /// <summary>
    /// Lets Newtonsoft.Json write a Coord dictionary key as "m,n" and read it back.
    /// </summary>
    public class KeyConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string s = value as string;
            if (s == null)
            {
                return base.ConvertFrom(context, culture, value);
            }
            return Parse(s);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            Coord c = value as Coord;
            if (destinationType == typeof(string) && c != null)
            {
                return c.m.ToString(CultureInfo.InvariantCulture) + "," + c.n.ToString(CultureInfo.InvariantCulture);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Reads "m,n", with or without brackets and spaces.
        /// </summary>
        public static Coord Parse(string s)
        {
            string[] parts = s.Trim().TrimStart('(').TrimEnd(')').Split(',');
            if (parts.Length != 2)
            {
                throw new FormatException("Not a coord: " + s);
            }
            return new Coord(int.Parse(parts[0].Trim(), CultureInfo.InvariantCulture), int.Parse(parts[1].Trim(), CultureInfo.InvariantCulture));
        }
    }
}
