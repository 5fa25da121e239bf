/*
 * Keeps per-cell and per-edge sets of ObjectData listeners and delivers named events to them by
 * calling Do with zero, one or two arguments. Registration and emission share the grid and edge
 * maps, so a listener receives events only for the exact cell or edge key it registered under.
 * Edge events start from a move between two cells, which GetEdgeFromCoords turns into one edge key
 * plus a direction flag.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class Interaction
{
    /// <summary>
    /// Listener sets keyed by cell; a set can hold several objects, and adding the same object
    /// twice keeps one entry.
    /// </summary>
    private AutoDictionary<Coord, HashSet<ObjectData>> grid;
    private AutoDictionary<CoordAngle, HashSet<ObjectData>> edge;

    [JsonIgnore]
    public AutoDictionary<string, AutoPrimitiveDictionary<int, int>> link;

    public Interaction()
    {
        grid = new AutoDictionary<Coord, HashSet<ObjectData>>();
        edge = new AutoDictionary<CoordAngle, HashSet<ObjectData>>();
        link = new AutoDictionary<string, AutoPrimitiveDictionary<int, int>>();
    }

    public void RegisterListenerAtCoord(Coord c, ObjectData o)
    {
        grid[c].Add(o);
    }

    public void UnregisterListenerAtCoord(Coord c, ObjectData o)
    {
        grid[c].Remove(o);
    }

    public void RegisterListenerAtEdge(CoordAngle ca, ObjectData o)
    {
        edge[ca].Add(o);
    }

    public void UnregisterListenerAtEdge(CoordAngle ca, ObjectData o)
    {
        edge[ca].Remove(o);
    }

    public void EmitToAllListenersAtCoord(Coord c, string eventName)
    {
        // Listeners must not register or unregister at this cell from inside Do, since changing a
        // HashSet while it is being enumerated throws.
        foreach (ObjectData o in grid[c])
            o.Do(eventName);
    }

    public void EmitToAllListenersAtCoord<T>(Coord c, string eventName, T param)
    {
        foreach (ObjectData o in grid[c])
            o.Do(eventName, param);
    }

    public void EmitToAllListenersAtCoord<T, U>(Coord c, string eventName, T param1, U param2)
    {
        foreach (ObjectData o in grid[c])
            o.Do(eventName, param1, param2);
    }

    internal void EmitToAllListenersAtEdge<T>(Coord oldCoord, Coord currentCoord, string eventName, T param1)
    {
        bool forward;
        // A null result means the cells are not adjacent, and then no edge listener is notified.
        CoordAngle ca = GetEdgeFromCoords(oldCoord, currentCoord, out forward);
        if (ca != null)
            foreach (ObjectData o in edge[ca])
                o.Do(eventName, param1, forward);
    }

    public static CoordAngle GetEdgeFromCoords(Coord a, Coord b, out bool forward)
    {
        if ((b - a).magnitude != 1)
        {
            forward = true;
            return null;
        }
        else
        {
            // Each edge is stored as the lower or left cell plus 0 or 90, so both directions of a
            // crossing share one key: a move from a at angle 0 and a move into a at angle 180 both
            // give (a, 90), with forward true and false respectively.
            int angle = a.AngleByAdjacent(b);
            CoordAngle ret;
            if (angle == 0)
            {
                forward = true;
                ret = new CoordAngle(a, 90);
            }
            else if (angle == 90)
            {
                forward = false;
                ret = new CoordAngle(b, 0);
            }
            else if (angle == 180)
            {
                forward = false;
                ret = new CoordAngle(b, 90);
            }
            else
            {
                forward = true;
                ret = new CoordAngle(a, 0);
            }
            return ret;
        }
    }
}
