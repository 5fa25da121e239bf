using System;

/// <summary>
/// A rectangle of map cells holding 16 bits of flags each, from minCoord for GetMLength by
/// GetNLength cells. The low bits are laid out as SectorMap reads them: EMPTY is its Open (the
/// cell can be walked on), the blocks are its walls and staff-only edges. Bits 9 to 11 hold the
/// floor and occupancy that EMPTY is worked out from, and the top four bits the height level.
/// An edge flag sits on the cell at the low side of its edge: a WEST flag on (m, n) is the edge
/// between (m, n) and (m + 1, n) (an edge at angle 90), a NORTH flag the edge between (m, n) and
/// (m, n + 1) (an edge at angle 0). Cells outside the rectangle read as 0; setting a flag on one
/// grows the rectangle.
/// </summary>
public class Grid
{
    public const ushort EMPTY = SectorMap.Open;
    public const ushort WEST_BLOCK = SectorMap.WallX;
    public const ushort NORTH_BLOCK = SectorMap.WallZ;
    public const ushort WEST_STAFF_BLOCKED = SectorMap.StaffOnlyX;
    public const ushort NORTH_STAFF_BLOCKED = SectorMap.StaffOnlyZ;
    public const ushort DONE = SectorMap.Done;
    public const ushort FLOOR = 1 << 9;
    public const ushort STAFF_ONLY = 1 << 10;
    public const ushort BLOCKED = 1 << 11;
    public const int MAX_HEIGHT = 15;

    /// <summary>
    /// Cells are added this many at a time beyond the one asked for, so a map filled in cell by
    /// cell isn't copied on every cell.
    /// </summary>
    const int GrowMargin = 16;

    public Coord minCoord { get; private set; }

    protected ushort[,] cells;

    /// <summary>
    /// Asked besides the heights for a step between two side by side cells (PathFinding refuses
    /// entering stairs from their side); a copy made by Clone lets every step by.
    /// </summary>
    public Func<Coord, Coord, bool> connects;

    public Grid()
    {
        minCoord = new Coord(0, 0);
        cells = new ushort[0, 0];
    }

    protected Grid(Grid other)
    {
        minCoord = other.minCoord;
        cells = (ushort[,])other.cells.Clone();
    }

    public int GetMLength()
    {
        return cells.GetLength(0);
    }

    public int GetNLength()
    {
        return cells.GetLength(1);
    }

    /// <summary>
    /// The cells themselves, indexed from minCoord: [m - minCoord.m, n - minCoord.n].
    /// </summary>
    public ushort[,] GetBitArray()
    {
        return cells;
    }

    public virtual Grid Clone()
    {
        return new Grid(this);
    }

    public bool IsInside(int m, int n)
    {
        int i = m - minCoord.m;
        int j = n - minCoord.n;
        return i >= 0 && j >= 0 && i < cells.GetLength(0) && j < cells.GetLength(1);
    }

    public ushort GetFlags(int m, int n)
    {
        return IsInside(m, n) ? cells[m - minCoord.m, n - minCoord.n] : (ushort)0;
    }

    /// <summary>
    /// True when the cell has any of the given flags.
    /// </summary>
    public bool ContainsFlag(int m, int n, ushort flags)
    {
        return (GetFlags(m, n) & flags) != 0;
    }

    public void SetFlag(int m, int n, ushort flags)
    {
        EnsureInside(m, n);
        cells[m - minCoord.m, n - minCoord.n] |= flags;
    }

    public void ClearFlag(int m, int n, ushort flags)
    {
        if (IsInside(m, n))
        {
            cells[m - minCoord.m, n - minCoord.n] &= (ushort)~flags;
        }
    }

    public void SetFlag(int m, int n, ushort flags, bool on)
    {
        if (on)
        {
            SetFlag(m, n, flags);
        }
        else
        {
            ClearFlag(m, n, flags);
        }
    }

    /// <summary>
    /// Clears the given flags on every cell.
    /// </summary>
    public void ClearFlagEverywhere(ushort flags)
    {
        ushort keep = (ushort)~flags;
        int lm = cells.GetLength(0);
        int ln = cells.GetLength(1);
        for (int i = 0; i < lm; i++)
        {
            for (int j = 0; j < ln; j++)
            {
                cells[i, j] &= keep;
            }
        }
    }

    /// <summary>
    /// The height level, 0 to 15; odd levels are slopes between two even ones.
    /// </summary>
    public int GetHeight(int m, int n)
    {
        return (GetFlags(m, n) & SectorMap.HeightBitMask) >> SectorMap.HeightBitShift;
    }

    public void SetHeight(int m, int n, int height)
    {
        height = Math.Max(0, Math.Min(MAX_HEIGHT, height));
        if (height == 0 && !IsInside(m, n))
        {
            return;
        }
        EnsureInside(m, n);
        int i = m - minCoord.m;
        int j = n - minCoord.n;
        cells[i, j] = (ushort)((cells[i, j] & ~SectorMap.HeightBitMask) | (height << SectorMap.HeightBitShift));
    }

    /// <summary>
    /// Whether someone can walk between two cells as far as their heights go.
    /// </summary>
    public bool HeightBetweenWalkable(int m1, int n1, int m2, int n2)
    {
        return SectorMap.IsHeightsAdjacent(GetHeight(m1, n1), GetHeight(m2, n2)) && CanConnect(m1, n1, m2, n2);
    }

    public bool CanConnect(int m1, int n1, int m2, int n2)
    {
        return connects == null || connects(new Coord(m1, n1), new Coord(m2, n2));
    }

    /// <summary>
    /// Grows the rectangle, keeping every cell, so that (m, n) is inside it.
    /// </summary>
    protected void EnsureInside(int m, int n)
    {
        if (IsInside(m, n))
        {
            return;
        }
        int oldLM = cells.GetLength(0);
        int oldLN = cells.GetLength(1);
        int newMinM, newMinN, newMaxM, newMaxN;
        if (oldLM == 0 || oldLN == 0)
        {
            newMinM = m - GrowMargin;
            newMinN = n - GrowMargin;
            newMaxM = m + GrowMargin;
            newMaxN = n + GrowMargin;
        }
        else
        {
            int maxM = minCoord.m + oldLM - 1;
            int maxN = minCoord.n + oldLN - 1;
            newMinM = m < minCoord.m ? m - GrowMargin : minCoord.m;
            newMinN = n < minCoord.n ? n - GrowMargin : minCoord.n;
            newMaxM = m > maxM ? m + GrowMargin : maxM;
            newMaxN = n > maxN ? n + GrowMargin : maxN;
        }
        var grown = new ushort[newMaxM - newMinM + 1, newMaxN - newMinN + 1];
        int offM = minCoord.m - newMinM;
        int offN = minCoord.n - newMinN;
        for (int i = 0; i < oldLM; i++)
        {
            for (int j = 0; j < oldLN; j++)
            {
                grown[i + offM, j + offN] = cells[i, j];
            }
        }
        cells = grown;
        minCoord = new Coord(newMinM, newMinN);
    }
}
