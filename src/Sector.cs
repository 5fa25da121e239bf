using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// A rectangle of the sector map, from (left, top) to (right, bottom) inclusive, top being the
/// lower n. Its uid is made from its corners, so the same rectangle gets the same uid every time
/// the map is rebuilt and saved visit counts keyed by it still apply. adjacents counts the links
/// to each neighbouring sector, and influencers lying in it add weight to the links that go their
/// way, so wanderers choosing by visit count minus link weight drift in that direction.
/// </summary>
public class Sector
{
    public enum ConnectionType
    {
        None,
        Open,
        StaffOnly
    }

    public enum Direction
    {
        PosHorizontal,
        NegHorizontal,
        PosVertical,
        NegVertical
    }

    /// <summary>
    /// The extra link weight an influencer gives to every neighbour in its direction.
    /// </summary>
    public const int InfluenceWeight = 10;

    public int left;
    public int top;
    public int right;
    public int bottom;

    public ConnectionType rightConnection;
    public ConnectionType bottomConnection;

    public bool nonExplorable;

    public string uid;

    public Dictionary<Sector, int> adjacents = new Dictionary<Sector, int>();
    public Dictionary<Sector, ConnectionType> connectionBySector = new Dictionary<Sector, ConnectionType>();

    Dictionary<Direction, List<Sector>> adjacentsByDirection = new Dictionary<Direction, List<Sector>>();
    HashSet<int> influenceDirections = new HashSet<int>();

    public Sector(int left, int top)
    {
        this.left = left;
        this.top = top;
        this.right = left;
        this.bottom = top;
    }

    /// <summary>
    /// Called once the rectangle is known: names the sector after its corners.
    /// </summary>
    public void Finish()
    {
        uid = MakeUID(top, left, bottom, right);
    }

    public static string MakeUID(int top, int left, int bottom, int right)
    {
        return top.ToString(CultureInfo.InvariantCulture) + "," + left.ToString(CultureInfo.InvariantCulture) + "," +
            bottom.ToString(CultureInfo.InvariantCulture) + "," + right.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The corners a uid was made from, in the order top, left, bottom, right.
    /// </summary>
    public static int[] GetTopLeftBottomRight(string uid)
    {
        string[] parts = uid.Split(',');
        if (parts.Length != 4)
        {
            throw new FormatException("Not a sector uid: " + uid);
        }
        int[] corners = new int[4];
        for (int i = 0; i < 4; i++)
        {
            corners[i] = int.Parse(parts[i], CultureInfo.InvariantCulture);
        }
        return corners;
    }

    /// <summary>
    /// Links a neighbour lying in the given direction. Linking the same sector again adds to the
    /// link's weight; an open link wins over a staff-only one.
    /// </summary>
    public void AddAdjacent(Direction direction, Sector other, ConnectionType connection)
    {
        int count;
        adjacents.TryGetValue(other, out count);
        adjacents[other] = count + 1;

        ConnectionType existing;
        if (!connectionBySector.TryGetValue(other, out existing) || existing != ConnectionType.Open)
        {
            connectionBySector[other] = connection;
        }

        List<Sector> list;
        if (!adjacentsByDirection.TryGetValue(direction, out list))
        {
            list = new List<Sector>();
            adjacentsByDirection[direction] = list;
        }
        if (!list.Contains(other))
        {
            list.Add(other);
        }
    }

    /// <summary>
    /// An influencer in this sector points towards a map angle (0 to +m, 90 to -n, 180 to -m, 270
    /// to +n). Each direction counts once however many of the influencer's cells lie here.
    /// </summary>
    public void AddInfluenceDirection(int angle)
    {
        if (!influenceDirections.Add(angle))
        {
            return;
        }
        List<Sector> list;
        if (adjacentsByDirection.TryGetValue(DirectionFromAngle(angle), out list))
        {
            foreach (Sector other in list)
            {
                adjacents[other] += InfluenceWeight;
            }
        }
    }

    static Direction DirectionFromAngle(int angle)
    {
        // Snapped to the nearest quarter turn.
        switch (Utility.Mod((int)Math.Round(angle / 90f) * 90, 360))
        {
            case 0: return Direction.PosHorizontal;
            case 90: return Direction.NegVertical;
            case 180: return Direction.NegHorizontal;
            default: return Direction.PosVertical;
        }
    }

    public bool Contains(Coord c)
    {
        return c.m >= left && c.m <= right && c.n >= top && c.n <= bottom;
    }

    /// <summary>
    /// A random cell of the sector that can be walked on, that no one has reserved as a target and,
    /// for a zone other than everywhere, that lies in the zone. Null when there is none.
    /// </summary>
    public Coord GetUnreservedRandomCoord(Model model, Zone zone)
    {
        bool useZone = zone != null && !zone.IsEverywhere();
        List<Coord> candidates = ListPool<Coord>.GetList();
        for (int i = left; i <= right; i++)
        {
            for (int j = top; j <= bottom; j++)
            {
                Coord c = new Coord(i, j);
                if (model.pathfinding.IsWalkable(c) && !model.pathfinding.IsTargetCoordTaken(c) && (!useZone || zone.coords.Contains(c)))
                {
                    candidates.Add(c);
                }
            }
        }
        Coord result = candidates.Count == 0 ? null : candidates[model.RandomRange(0, candidates.Count)];
        ListPool<Coord>.ReturnToListPool(candidates);
        return result;
    }

    public override string ToString()
    {
        return uid ?? MakeUID(top, left, bottom, right);
    }
}
