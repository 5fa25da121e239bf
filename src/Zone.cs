using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// A named set of map cells that staff can be kept to. The one zone that isn't editable is the
/// everywhere zone: it holds no cells and contains everything. Saved with the player's data; the
/// colour is worked out again from zoneNumber.
/// </summary>
public class Zone
{
    public int uid;
    public string name;
    public bool isEditable = true;
    public int zoneNumber;
    /// <summary>
    /// The order number given to the staff member assigned here last.
    /// </summary>
    public int lastZoneOrder;
    public HashSet<Coord> coords = new HashSet<Coord>();

    [JsonIgnore]
    private Color color = Color.white;

    [JsonConstructor]
    private Zone()
    {
    }

    public Zone(int uid)
    {
        this.uid = uid;
    }

    public bool IsEverywhere()
    {
        return !isEditable;
    }

    public void CalculateColor()
    {
        if (zoneNumber > 0)
        {
            color = Parameters.values.GetZoneColor(zoneNumber);
        }
    }

    public Color GetColor()
    {
        return color;
    }

    /// <summary>
    /// Adds the cells not already here, at most maxToAdd of them; returns how many were added.
    /// </summary>
    public int AddCoords(ICollection<Coord> addCoords, int maxToAdd)
    {
        int added = 0;
        foreach (Coord c in addCoords)
        {
            if (added >= maxToAdd)
            {
                break;
            }
            if (coords.Add(c))
            {
                added++;
            }
        }
        return added;
    }

    /// <summary>
    /// Returns how many of the cells were here and have been removed.
    /// </summary>
    public int RemoveCoords(ICollection<Coord> removeCoords)
    {
        int removed = 0;
        foreach (Coord c in removeCoords)
        {
            if (coords.Remove(c))
            {
                removed++;
            }
        }
        return removed;
    }

    /// <summary>
    /// Whether staff kept to this zone may work on the object: its own cell, or a footprint or
    /// access cell of the object it stands on (the outermost host), is in the zone.
    /// </summary>
    public bool Contains(ObjectData o)
    {
        if (IsEverywhere())
        {
            return true;
        }
        if (o == null || coords.Count == 0)
        {
            return false;
        }
        Coord position = o.GetWithDefault<Coord>(Events.GetPositionCoord, null);
        if (position != null && coords.Contains(position))
        {
            return true;
        }
        ObjectData outermost = o;
        while (outermost.hosting != null && outermost.hosting.hostObject != null)
        {
            outermost = outermost.hosting.hostObject;
        }
        if (outermost.map != null)
        {
            foreach (Coord c in outermost.map.CycleWorldCoords('x', 'c'))
            {
                if (coords.Contains(c))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// A random walkable cell of the zone, preferring one no one has reserved as a target; null
    /// when none of its cells can be walked on.
    /// </summary>
    public Coord GetWalkableCoord(Model m)
    {
        List<Coord> free = ListPool<Coord>.GetList();
        List<Coord> taken = ListPool<Coord>.GetList();
        foreach (Coord c in coords)
        {
            if (m.pathfinding.IsWalkable(c))
            {
                if (m.pathfinding.IsTargetCoordTaken(c))
                {
                    taken.Add(c);
                }
                else
                {
                    free.Add(c);
                }
            }
        }
        List<Coord> from = free.Count > 0 ? free : taken;
        Coord result = from.Count == 0 ? null : from[m.RandomRange(0, from.Count)];
        ListPool<Coord>.ReturnToListPool(free);
        ListPool<Coord>.ReturnToListPool(taken);
        return result;
    }
}
