using System;
using System.Collections.Generic;
using CyneNex;
using UnityEngine;

/// <summary>
/// The walkable map and the routes across it (model.pathfinding). The Model passes on what stands
/// where (SetCoordToFloor, SetFloorOccupied, SetEdgeOccupied/Unoccupied, SetHeight) and it is
/// kept in grid: a cell is walkable (EMPTY) when it has floor and nothing blocking on it, walls
/// sit on the edges between cells, and where a staff-only cell meets another the edge is
/// staff-blocked. Routes are found by the A* search in CyneNex.Pathfinder over the eight
/// neighbours of a cell, never cutting a corner, so objects standing in the way are walked round.
/// The sector map is rebuilt when the map changed; Update then tells every object. Reserved
/// targets keep two walkers from heading for the same cell. Nothing here is saved: the objects
/// mark the map again when they load.
/// </summary>
public class PathFinding
{
    [Flags]
    public enum Parameters
    {
        None = 0,
        /// <summary>Take the first reachable access coord, within the attraction's range.</summary>
        FirstWithinRange = 1 << 0,
        /// <summary>Skip access coords that another walker has reserved.</summary>
        RespectReservedCoords = 1 << 1,
        /// <summary>The walker may be called away at every step.</summary>
        Interruptable = 1 << 2,
        /// <summary>Never step into a cell only staff may enter.</summary>
        AvoidStaffAreas = 1 << 3,
        /// <summary>The target may be a cell that can't be stood on; the last step may go into it.</summary>
        ApproachViewSquare = 1 << 4,
        /// <summary>The route ends one step short of the target.</summary>
        StopAt1StepOrLessToTarget = 1 << 5
    }

    static readonly float Diagonal = (float)Math.Sqrt(2.0);

    public MappingGrid grid = new MappingGrid();

    /// <summary>
    /// The cell each walker is heading for, so that two don't pick the same one.
    /// </summary>
    public Dictionary<Coord, ObjectData> reservedTargetCoords = new Dictionary<Coord, ObjectData>();

    private Model model;
    private Pathfinder<Coord, Parameters> pathfinder;
    private Coord searchDestination;

    private SectorMap builtSectorMap;
    private bool sectorMapDirty = true;
    private bool gridUpdatePending;

    public PathFinding(Model model)
    {
        this.model = model;
        pathfinder = new Pathfinder<Coord, Parameters>(StepCost, Estimate, IsPathable);
        grid.connects = (a, b) => StairsConnect(a, b) && StairsConnect(b, a);
    }

    /// <summary>
    /// Stairs are walked onto and off only at their two ends; any other cell connects to all sides.
    /// </summary>
    bool StairsConnect(Coord stairs, Coord other)
    {
        ObjectData o = model.GetImmobileObjectAtCoord(stairs);
        return o == null || o.platform == null || o.platform.CanConnect(other);
    }

    /// <summary>
    /// The rectangles wanderers choose between, rebuilt first if the map changed since.
    /// </summary>
    public SectorMap sectorMap
    {
        get
        {
            if (sectorMapDirty)
            {
                RebuildSectorMap();
            }
            return builtSectorMap;
        }
    }

    #region Map state (set by the Model)
    public void SetCoordToFloor(Coord c, bool isFloor = true)
    {
        ushort before = grid.GetFlags(c.m, c.n);
        grid.SetFlag(c.m, c.n, Grid.FLOOR, isFloor);
        RefreshCell(c.m, c.n, before);
    }

    public bool IsFloor(Coord c)
    {
        return c != null && grid.ContainsFlag(c.m, c.n, Grid.FLOOR);
    }

    /// <summary>
    /// What an object standing on a cell does to walking: not passable blocks everyone; passable
    /// but staffOnly lets only staff through; passable and not staffOnly (also used to clear a
    /// cell) blocks no one. An object that occupies only the edge of its cell leaves the cell
    /// walkable: its edges block, through SetEdgeOccupied.
    /// </summary>
    public void SetFloorOccupied(Coord c, bool passable, bool staffOnly, bool occupiesEdgeOnly)
    {
        if (occupiesEdgeOnly)
        {
            return;
        }
        ushort before = grid.GetFlags(c.m, c.n);
        grid.SetFlag(c.m, c.n, Grid.BLOCKED, !passable);
        grid.SetFlag(c.m, c.n, Grid.STAFF_ONLY, passable && staffOnly);
        RefreshCell(c.m, c.n, before);
    }

    /// <summary>
    /// Puts a wall on an edge: flag is Grid.NORTH_BLOCK (4) for an edge at angle 0 and
    /// Grid.WEST_BLOCK (2) for one at 90, on the edge's cell.
    /// </summary>
    public void SetEdgeOccupied(CoordAngle edge, ushort flag)
    {
        SetEdgeFlag(edge, flag, true);
    }

    public void SetEdgeUnoccupied(CoordAngle edge, ushort flag)
    {
        SetEdgeFlag(edge, flag, false);
    }

    void SetEdgeFlag(CoordAngle edge, ushort flag, bool on)
    {
        Coord c = edge.coord;
        if (grid.ContainsFlag(c.m, c.n, flag) == on)
        {
            return;
        }
        grid.SetFlag(c.m, c.n, flag, on);
        MarkChanged();
    }

    /// <summary>
    /// The walking height level of a cell, 0 to 15 (odd levels are slopes).
    /// </summary>
    public void SetHeight(Coord c, int level)
    {
        if (grid.GetHeight(c.m, c.n) == Mathf.Clamp(level, 0, Grid.MAX_HEIGHT))
        {
            return;
        }
        grid.SetHeight(c.m, c.n, level);
        MarkChanged();
    }

    public int GetHeightLevel(Coord c)
    {
        return grid.GetHeight(c.m, c.n);
    }

    /// <summary>
    /// Works out EMPTY (walkable) and the staff-blocked edges on the cell's four sides again.
    /// </summary>
    void RefreshCell(int m, int n, ushort before)
    {
        ushort flags = grid.GetFlags(m, n);
        bool walkable = (flags & Grid.FLOOR) != 0 && (flags & Grid.BLOCKED) == 0;
        grid.SetFlag(m, n, Grid.EMPTY, walkable);
        RefreshStaffEdge(m, n, m + 1, n, Grid.WEST_STAFF_BLOCKED);
        RefreshStaffEdge(m - 1, n, m, n, Grid.WEST_STAFF_BLOCKED);
        RefreshStaffEdge(m, n, m, n + 1, Grid.NORTH_STAFF_BLOCKED);
        RefreshStaffEdge(m, n - 1, m, n, Grid.NORTH_STAFF_BLOCKED);
        if (grid.GetFlags(m, n) != before)
        {
            MarkChanged();
        }
    }

    /// <summary>
    /// An edge is staff-blocked where a staff-only cell meets one that isn't.
    /// </summary>
    void RefreshStaffEdge(int m1, int n1, int m2, int n2, ushort flag)
    {
        bool differ = grid.ContainsFlag(m1, n1, Grid.STAFF_ONLY) != grid.ContainsFlag(m2, n2, Grid.STAFF_ONLY);
        grid.SetFlag(m1, n1, flag, differ);
    }

    void MarkChanged()
    {
        sectorMapDirty = true;
        gridUpdatePending = true;
    }

    /// <summary>
    /// Once a tick, from the Model. After the map changed: the sector map is rebuilt, every object
    /// hears PreFloorGridUpdated, FloorGridUpdated and SectorMapUpdated, and tasks recheck
    /// whether they can be reached.
    /// </summary>
    public void Update()
    {
        if (!gridUpdatePending)
        {
            return;
        }
        gridUpdatePending = false;
        // Copied, so a handler adding or removing objects doesn't break the loops.
        var objects = new List<ObjectData>(model.CycleObjects());
        foreach (ObjectData o in objects)
        {
            o.Do(Events.PreFloorGridUpdated);
        }
        if (sectorMapDirty)
        {
            RebuildSectorMap();
        }
        foreach (ObjectData o in objects)
        {
            o.Do(Events.FloorGridUpdated);
        }
        foreach (ObjectData o in objects)
        {
            o.Do(Events.SectorMapUpdated);
        }
        if (model.tasking != null)
        {
            model.tasking.UpdateTaskAccessibility();
        }
    }

    void RebuildSectorMap()
    {
        // The sector map marks its gateways and finished cells on the grid it is built over.
        grid.ClearSectorMarks();
        builtSectorMap = new SectorMap(grid);
        sectorMapDirty = false;
    }
    #endregion

    #region Queries
    public bool IsWalkable(Coord c)
    {
        return c != null && grid.ContainsFlag(c.m, c.n, Grid.EMPTY);
    }

    public bool IsWalkable(CoordAngle ca)
    {
        return ca != null && IsWalkable(ca.coord);
    }

    public bool IsWalkable(Vector3 position)
    {
        return IsWalkable(new Coord(position));
    }

    /// <summary>
    /// Whether someone can walk in a straight line from a to b: every cell the line passes through
    /// can be walked on and no wall or height step lies across it. The cell a stands in may itself
    /// be blocked, so a walker can always step off it.
    /// </summary>
    public bool IsWalkableBetweenCoords(Coord a, Coord b)
    {
        if (a == null || b == null)
        {
            return false;
        }
        int dm = b.m - a.m;
        int dn = b.n - a.n;
        int steps = Math.Max(Math.Abs(dm), Math.Abs(dn));
        if (steps == 0)
        {
            return IsWalkable(b);
        }
        Coord previous = a;
        for (int i = 1; i <= steps; i++)
        {
            Coord next = new Coord(a.m + RoundHalfUp(dm * i / (float)steps), a.n + RoundHalfUp(dn * i / (float)steps));
            if (!CanStep(previous, next, false))
            {
                return false;
            }
            previous = next;
        }
        return true;
    }

    static int RoundHalfUp(float f)
    {
        return (int)Math.Floor(f + 0.5f);
    }

    /// <summary>
    /// The route from one cell to another, at most maxLength long (a diagonal step counts as about
    /// 1.41), or null when there is none. A maxLength of 0 or less means no limit.
    /// </summary>
    public CoordPath GetPathBetween(Coord from, Coord to, Parameters parameters, int maxLength)
    {
        if (from == null || to == null)
        {
            return null;
        }
        bool approach = parameters.IsFlag(Parameters.ApproachViewSquare);
        if (!approach && (!IsWalkable(to) || (parameters.IsFlag(Parameters.AvoidStaffAreas) && grid.ContainsFlag(to.m, to.n, Grid.STAFF_ONLY))))
        {
            return null;
        }
        if (maxLength <= 0)
        {
            maxLength = int.MaxValue;
        }
        Stack<Coord> found;
        lock (pathfinder)
        {
            searchDestination = to;
            try
            {
                found = pathfinder.FindPath(from, to, parameters, maxLength);
            }
            finally
            {
                searchDestination = null;
            }
        }
        if (found == null)
        {
            return null;
        }
        // The stack holds the start on top, then each step to the target.
        found.Pop();
        List<Coord> steps = new List<Coord>(found);
        if (parameters.IsFlag(Parameters.StopAt1StepOrLessToTarget) && steps.Count > 0)
        {
            steps.RemoveAt(steps.Count - 1);
        }
        return new CoordPath(from, steps);
    }

    public Sector GetSectorForCoord(Coord c)
    {
        SectorMap map = sectorMap;
        if (map == null || c == null)
        {
            return null;
        }
        return map.GetSectorForCoord(c);
    }
    #endregion

    #region Reserved targets
    public void ReserveTargetCoord(Coord c, ObjectData o)
    {
        if (c != null)
        {
            reservedTargetCoords[c] = o;
        }
    }

    /// <summary>
    /// Only the walker holding the reservation gives it up; one taken over since is kept.
    /// </summary>
    public void UnreserveTargetCoord(Coord c, ObjectData o)
    {
        ObjectData holder;
        if (c != null && reservedTargetCoords.TryGetValue(c, out holder) && (holder == o || holder == null))
        {
            reservedTargetCoords.Remove(c);
        }
    }

    public bool IsTargetCoordTaken(Coord c)
    {
        return c != null && reservedTargetCoords.ContainsKey(c);
    }
    #endregion

    #region Steps
    /// <summary>
    /// Whether one step from a cell to a neighbouring one (sides or corners) is allowed. A corner
    /// step needs both ways round it to be open.
    /// </summary>
    internal bool CanStep(Coord from, Coord to, bool avoidStaffAreas, bool intoTargetAnyway = false)
    {
        int dm = to.m - from.m;
        int dn = to.n - from.n;
        if (dm == 0 && dn == 0)
        {
            return intoTargetAnyway || IsWalkable(to);
        }
        if (Math.Abs(dm) > 1 || Math.Abs(dn) > 1)
        {
            return false;
        }
        if (dm != 0 && dn != 0)
        {
            Coord viaM = new Coord(from.m + dm, from.n);
            Coord viaN = new Coord(from.m, from.n + dn);
            return SideStep(from, viaM, avoidStaffAreas, false) && SideStep(viaM, to, avoidStaffAreas, intoTargetAnyway) &&
                SideStep(from, viaN, avoidStaffAreas, false) && SideStep(viaN, to, avoidStaffAreas, intoTargetAnyway);
        }
        return SideStep(from, to, avoidStaffAreas, intoTargetAnyway);
    }

    bool SideStep(Coord from, Coord to, bool avoidStaffAreas, bool intoTargetAnyway)
    {
        bool alongM = to.m != from.m;
        int em = alongM ? Math.Min(from.m, to.m) : from.m;
        int en = alongM ? from.n : Math.Min(from.n, to.n);
        if (grid.ContainsFlag(em, en, alongM ? Grid.WEST_BLOCK : Grid.NORTH_BLOCK))
        {
            return false;
        }
        if (!intoTargetAnyway)
        {
            // Only stepping into a staff-only cell is refused, so someone caught on one can leave.
            ushort flags = grid.GetFlags(to.m, to.n);
            if ((flags & Grid.EMPTY) == 0 || (avoidStaffAreas && (flags & Grid.STAFF_ONLY) != 0))
            {
                return false;
            }
        }
        return grid.HeightBetweenWalkable(from.m, from.n, to.m, to.n);
    }

    /// <summary>
    /// The length of one step: 1 to a side, about 1.41 to a corner.
    /// </summary>
    public static float StepCost(Coord from, Coord to)
    {
        int dm = Math.Abs(to.m - from.m);
        int dn = Math.Abs(to.n - from.n);
        if (dm <= 1 && dn <= 1)
        {
            return dm + dn == 2 ? Diagonal : dm + dn;
        }
        return (float)Math.Sqrt(dm * dm + dn * dn);
    }

    float StepCost(Coord previous, Coord current, Coord next)
    {
        return StepCost(current, next);
    }

    /// <summary>
    /// The shortest length possible on an open map, so the search never overestimates.
    /// </summary>
    float Estimate(Coord current, Coord destination)
    {
        int dm = Math.Abs(destination.m - current.m);
        int dn = Math.Abs(destination.n - current.n);
        return Math.Max(dm, dn) + (Diagonal - 1f) * Math.Min(dm, dn);
    }

    bool IsPathable(Coord from, Coord to, Parameters parameters)
    {
        bool intoTarget = parameters.IsFlag(Parameters.ApproachViewSquare) && to.Equals(searchDestination);
        return CanStep(from, to, parameters.IsFlag(Parameters.AvoidStaffAreas), intoTarget);
    }
    #endregion
}
