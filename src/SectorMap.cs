using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Splits the Open tiles of a grid into rectangles bounded by walls, staff-only barriers, height
/// steps and shot edge lines, then links rectangles that touch on their right or bottom side. The
/// grid reference is dropped once construction ends, so every query after that goes through
/// sectorsByCoord.
/// </summary>
public class SectorMap {
    public enum Flag {
        Open = 1,
        WallX = 1 << 1,
        WallZ = 1 << 2,
        StaffOnlyX = 1 << 3,
        StaffOnlyZ = 1 << 4,
        SectorEdgeX = 1 << 5,
        SectorEdgeZ = 1 << 6,
        Done = 1 << 7,
        NonExplorable = 1 << 8,
        NotUsedA = 1 << 9,
        NotUsedB = 1 << 10,
        NotUsedC = 1 << 11,
        Height1 = 1 << 12,
        Height2 = 1 << 13,
        Height3 = 1 << 14,
        Height4 = 1 << 15
    }

    /// <summary>
    /// Height is stored in the top four bits, so (flags &amp; HeightBitMask) &gt;&gt;
    /// HeightBitShift gives a value from 0 to 15.
    /// </summary>
    public const int HeightBitShift = 12;

    public const ushort HeightBitMask = 15<<12;
    public const ushort Open = 1 << 0;
    public const ushort WallX = 1 << 1;
    public const ushort WallZ = 1 << 2;
    public const ushort StaffOnlyX = 1 << 3;
    public const ushort StaffOnlyZ = 1 << 4;
    public const ushort SectorEdgeX = 1 << 5;
    public const ushort SectorEdgeZ = 1 << 6;
    public const ushort Done = 1 << 7;
    public const ushort NonExplorable = 1 << 8;

    public List<Sector> sectors;
    Dictionary<Coord, Sector> sectorsByCoord;
    public Grid grid;
    int cornerCount;
    int sectorCount;

    public int minM, minN;
    public int maxM, maxN;

    public SectorMap(Grid grid) {
        Debug.Log("grid.minCoord = " + grid.minCoord);
        this.grid = grid;
        sectors = new List<Sector>();
        sectorsByCoord = new Dictionary<Coord, Sector>();

        minM = grid.minCoord.m;
        minN = grid.minCoord.n;

        // maxM and maxN are exclusive bounds. With minCoord.m = 2 and an M length of 10, i runs
        // from 2 to 11.
        maxM = grid.minCoord.m + grid.GetMLength();
        maxN = grid.minCoord.n + grid.GetNLength();

        // Edge lines have to be marked before sectors are grown, because CreateSectorStartingAt
        // stops its expansion at SectorEdgeX and SectorEdgeZ.
        IdentifyExternalCorners();

        CreateSectors();
        // This needs every sector in sectorsByCoord first, since neighbours are found there by
        // coordinate.
        CalculateAdjancency();

        Debug.Log("cornerCount = " + cornerCount);
        Debug.Log("sectorCount = " + sectorCount);
        // Released after construction, so IsXBlock, IsZBlock and the other grid queries can't be
        // called on a finished map.
        this.grid = null;
    }

    void IdentifyExternalCorners() {
        //We detect an external corner if we have one block to our right and below,
        //but no blocks adjacent to both. We then shoot "rays" in each direction
        //along the edge of the map, stopping after a corner
        for (int j = minN; j < maxN; j += 1) {
            for (int i = minM; i < maxM; i += 1) {
                DetectCornerAndShootRays(i, j);
            }
        }
    }

    /// <summary>
    /// Each of the four checks finds a point where a run of blocked horizontal links ends, with
    /// open links on the other side, and shoots one line along each axis from it. cornerCount only
    /// counts how many were found.
    /// </summary>
    void DetectCornerAndShootRays(int i, int j) {
        //Get the appropriate stretch of wall to shoot along
        //Dashed lines on the diagram, but the starting point is at the top or right of the edge being shot
        if(IsXBlock(i, j) && IsNotXBlock(i, j + 1)) {
            if(IsNotZBlock(i, j)) {
                //Top,left
                Shoot(SectorEdgeZ, 0, i, j, -1, 0);
                Shoot(SectorEdgeX, 90, i, j+1, 0, 1);

                cornerCount += 1;
            }

            if(IsNotZBlock(i+1, j)) {
                //Top,right
                Shoot(SectorEdgeZ, 0, i + 1, j, 1, 0);
                Shoot(SectorEdgeX, 90, i, j + 1, 0, 1);

                cornerCount += 1;
            }
        }

        if(IsXBlock(i, j) && IsNotXBlock(i, j - 1)) {
            if (IsNotZBlock(i, j - 1)) {
                //Bottom,left
                Shoot(SectorEdgeZ, 0, i, j - 1, -1, 0);
                Shoot(SectorEdgeX, 90, i, j - 1, 0, -1);

                cornerCount += 1;
            }

            if(IsNotZBlock(i+1, j - 1)) {
                //Bottom,right
                Shoot(SectorEdgeZ, 0, i + 1, j - 1, 1, 0);
                Shoot(SectorEdgeX, 90, i, j - 1, 0, -1);

                cornerCount += 1;
            }
        }

        //Vertical (a different, parallel wall)
        if (IsZBlock(i, j) && IsNotZBlock(i + 1, j)) {
            if (IsNotXBlock(i, j)) {
                //Right,top
                Shoot(SectorEdgeX, 90, i, j, 0, -1);
                Shoot(SectorEdgeZ, 0, i + 1, j, 1, 0);

                cornerCount += 1;
            }

            if(IsNotXBlock(i, j+1)) {
                //Right,bottom
                Shoot(SectorEdgeX, 90, i, j + 1, 0, 1);
                Shoot(SectorEdgeZ, 0, i + 1, j, 1, 0);

                cornerCount += 1;
            }
        }

        if (IsZBlock(i, j) && IsNotZBlock(i - 1, j)) {
            if (IsNotXBlock(i - 1, j)) {
                //Left,top
                Shoot(SectorEdgeX, 90, i - 1, j, 0, -1);
                Shoot(SectorEdgeZ, 0, i - 1, j, -1, 0);

                cornerCount += 1;
            }

            if(IsNotXBlock(i-1, j+1)) {
                //Left,bottom
                Shoot(SectorEdgeX, 90, i - 1, j + 1, 0, 1);
                Shoot(SectorEdgeZ, 0, i - 1, j, -1, 0);

                cornerCount += 1;
            }
        }
    }

    /// <summary>
    /// angle 0 walks a line marked SectorEdgeZ along i, and any other angle walks a SectorEdgeX
    /// line along j. The walk stops at the first tile that is not Open, or already carries a wall,
    /// staff barrier or edge on its own axis. After the first step it also stops at a crossing wall
    /// behind it or a height step that can't be walked.
    /// </summary>
    void Shoot(ushort flag, int angle, int startI, int startJ, int directionI, int directionJ) {
        int i = startI;
        int j = startJ;
        bool first = true;

        ushort edgeFlag;
        ushort lastWallFlag;

        Func<int, int, bool> checkHeightFunc;
        if (angle == 0) {
            //We start one block in, so we need to check for stuff that separates this position from the edge
            edgeFlag = SectorMap.SectorEdgeZ | SectorMap.WallZ | SectorMap.StaffOnlyZ;
            lastWallFlag = SectorMap.WallX | SectorMap.StaffOnlyX;
            checkHeightFunc = (x, y) => HeightBetweenWalkable(x, y, x - directionI, y);
        } else {
            edgeFlag = SectorMap.SectorEdgeX | SectorMap.WallX | SectorMap.StaffOnlyX;
            lastWallFlag = SectorMap.WallZ | SectorMap.StaffOnlyZ;
            checkHeightFunc = (x, y) => HeightBetweenWalkable(x, y, x, y - directionJ);
        }

        //We assume the start point is the corner
        while(grid.ContainsFlag(i, j, Open) &&
            grid.ContainsFlag(i + Mathf.Max(0, directionJ), j + Mathf.Max(0, directionI), Open) &&
                    !grid.ContainsFlag(i, j, edgeFlag) &&
                    (first || !grid.ContainsFlag(i - Mathf.Max(0, directionI), j - Mathf.Max(0, directionJ), lastWallFlag) && checkHeightFunc(i, j))) {

            grid.SetFlag(i, j, flag);

            i += directionI;
            j += directionJ;

            first = false;
        }
    }


    void CreateSectors() {
        for (int j = minN; j < maxN; j += 1) {
            for (int i = minM; i < maxM; i += 1) {
                if(grid.ContainsFlag(i, j, Open) &&
                    !grid.ContainsFlag(i, j, Done)) {
                    // i and j are passed by ref but set back to the start row before returning, so
                    // the scan carries on from the next column. Tiles that are already Done are
                    // skipped.
                    CreateSectorStartingAt(ref i, ref j);
                }
            }
        }
    }

    /// <summary>
    /// The sector grows right along the top row until a barrier, then down along the rightmost
    /// column only. The interior is never checked, so the rectangle shape depends on the edge lines
    /// shot earlier. A connection stays None when the stop comes from a wall or height block, and
    /// then no adjacency is created on that side.
    /// </summary>
    void CreateSectorStartingAt(ref int i, ref int j) {
        Sector sector = new Sector(i, j);
        int originalI = i;
        int originalJ = j;

        //Start by expanding right so we can get the width
        while(true) {
            if(grid.ContainsFlag(i, j, StaffOnlyX)) {
                sector.rightConnection = Sector.ConnectionType.StaffOnly;
                break;
            }

            if(IsXBlock(i, j)) {
                break;
            }

            if(grid.ContainsFlag(i, j, SectorEdgeX)) {
                sector.rightConnection = Sector.ConnectionType.Open;
                break;
            }

            i += 1;
        }

        // These save the right edge on the top row, which the caller expects back through ref i.
        // Both values get overwritten again when the method returns.
        originalI = i;
        originalJ = j;

        //Now expand down until we are bounded
        while(true) {
            if(grid.ContainsFlag(i, j, StaffOnlyZ)) {
                sector.bottomConnection = Sector.ConnectionType.StaffOnly;
                break;
            }

            if(IsZBlock(i, j)) {
                break;
            }

            if(grid.ContainsFlag(i, j, SectorEdgeZ)) {
                sector.bottomConnection = Sector.ConnectionType.Open;
                break;
            }

            j += 1;
        }

        sector.right = i;
        sector.bottom = j;

        //Mark all the tiles in this sector as done
        for (int si = sector.left; si <= sector.right; si += 1) {
            for (int sj = sector.top; sj <= sector.bottom; sj += 1) {
                grid.SetFlag(si, sj, Done);
                // Each tile maps to exactly one sector. A later sector writing the same coordinate
                // would replace the entry.
                sectorsByCoord[new Coord(si, sj)] = sector;

                if(grid.ContainsFlag(si, sj, NonExplorable)) {
                    sector.nonExplorable = true;
                }
            }
        }
        sector.Finish();
   
        sectors.Add(sector);
        sectorCount += 1;

        i = originalI;
        j = originalJ;
    }

    /// <summary>
    /// A StaffOnlyX link counts as blocked here, but IsNotXBlock doesn't check it. So a staff link
    /// can be both "block" and "not block", and corner detection relies on that.
    /// </summary>
    public bool IsXBlock(int i, int j) {
        //These are all the things that mean we can't have a horizontal connection
        return grid.ContainsFlag(i, j, WallX | StaffOnlyX) ||
            !grid.ContainsFlag(i, j, Open) ||
            !grid.ContainsFlag(i + 1, j, Open) ||
            !HeightBetweenWalkable(i, j, i + 1, j);
    }

    public bool IsNotXBlock(int i, int j) {
        return !grid.ContainsFlag(i, j, WallX) &&
            grid.ContainsFlag(i, j, Open) &&
            grid.ContainsFlag(i + 1, j, Open) &&
            HeightBetweenWalkable(i, j, i + 1, j);
    }

    public bool IsZBlock(int i, int j) {
        //These are all the things that mean we can't have a vertical connection
        return grid.ContainsFlag(i, j, WallZ | StaffOnlyZ) ||
            !grid.ContainsFlag(i, j, Open) ||
            !grid.ContainsFlag(i, j + 1, Open) ||
            !HeightBetweenWalkable(i, j, i, j + 1);
    }

    public bool IsNotZBlock(int i, int j) {
        return !grid.ContainsFlag(i, j, WallZ) &&
            grid.ContainsFlag(i, j, Open) &&
            grid.ContainsFlag(i, j + 1, Open) &&
            HeightBetweenWalkable(i, j, i, j + 1);
    }

    void CalculateAdjancency() {
        //Now that we have all the sectors, go back and connect them
        //Since we assume coming down or to the right, we only need to consider two directions
        try {
            foreach (Sector sector in sectors) {
                Sector other;
                //Right
                if(sector.rightConnection != Sector.ConnectionType.None) {
                    // Only the neighbour at the top row is linked, using right + 1, the first tile
                    // past the border.
                    if(sectorsByCoord.TryGetValue(new Coord(sector.right + 1, sector.top), out other)) {
                        //Adjacency is on the border so need to be careful with right
                        sector.AddAdjacent(Sector.Direction.PosHorizontal, other, sector.rightConnection);
                        other.AddAdjacent(Sector.Direction.NegHorizontal, sector, sector.rightConnection);
                    }
                }

                //Bottom
                if (sector.bottomConnection != Sector.ConnectionType.None) {
                    if(sectorsByCoord.TryGetValue(new Coord(sector.left, sector.bottom + 1), out other)) {
                        sector.AddAdjacent(Sector.Direction.PosVertical, other, sector.bottomConnection);
                        other.AddAdjacent(Sector.Direction.NegVertical, sector, sector.bottomConnection);
                    }
                }
            }
        } catch (Exception e) {
            Debug.LogException(e);
        }
    }

    bool HeightBetweenWalkable(int i1, int j1, int i2, int j2) {
        int h1 = grid.GetHeight(i1, j1);
        int h2 = grid.GetHeight(i2, j2);
        bool slope = IsHeightsAdjacent(h1, h2) && grid.CanConnect(i1, j1, i2, j2);

        return slope;
    }

    /// <summary>
    /// Odd heights are slopes between two levels, so they reach up to 2 away. Even heights reach
    /// only 1. Because only h1's parity is used, the result can depend on which tile comes first.
    /// </summary>
    public static bool IsHeightsAdjacent(int h1, int h2) {
        if (h1.IsOdd()) {
            //Note: 2 since it's between the two levels
            return h1.IsWithinXOf(2, h2);
        } else {
            return h1.IsWithinXOf(1, h2);
        }
    }

    /// <summary>
    /// Returns the sector for the cell containing point x,y (in cell coordinates)
    /// </summary>
    public Sector GetSectorForCoord(Coord c) {
        if(sectorsByCoord.TryGetValue(c, out var sector)) {
            return sector;
        } else {
            return null;
        }
    }
}
