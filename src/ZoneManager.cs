/*
 * Owns the player's zones, keyed by uid. It includes one non-editable default zone named
 * "everywhere", to which staff fall back when their zone is removed. It keeps a running total of
 * zone squares, and AddCoordsToZone caps that total at MaxZonesSquares. It also computes
 * coordinate differences between the other zones and a given zone for highlighting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ZoneManager {
    public Dictionary<int, Zone> zones = new Dictionary<int, Zone>();
    public int defaultZoneUID;
    public int zoneNumber;
    /// <summary>
    /// Running total adjusted by add and remove calls. At Init it sums only editable zones, whereas
    /// GetTotalSquares recounts every zone.
    /// </summary>
    private int totalZoneSquares;
    private const int MaxZonesSquares = 16383;

    private Model model;

    /// <summary>
    /// With no zones it creates the default zone; otherwise it refreshes that zone's localized name
    /// and seeds the square total. Zones with zone number 0 then get the next number, and every
    /// zone's color is recalculated.
    /// </summary>
    public void Init(Model m) {
        model = m;
        if (zones.Count == 0) {
            defaultZoneUID = model.GetNextUID();
            Zone defaultZone = new Zone(defaultZoneUID);
            zones[defaultZone.uid] = defaultZone;
            defaultZone.name = SS.Get("everywhere");
            defaultZone.isEditable = false;
        }
        else {
            foreach (Zone zone in zones.Values) {
                if (!zone.isEditable) {
                    zone.name = SS.Get("everywhere");
                }
                else {
                    totalZoneSquares += zone.coords.Count;
                }
            }
        }
        foreach (Zone zone in zones.Values) {
            if (zone.zoneNumber == 0) {
                zone.zoneNumber = ++zoneNumber;
            }
            zone.CalculateColor();
        }
    }

    public Zone CreateZone() {
        Zone zone = new Zone(model.GetNextUID());
        zone.name = model.playerData.GetNewName("zone");
        zone.zoneNumber = ++zoneNumber;
        zone.CalculateColor();
        zones[zone.uid] = zone;
        return zone;
    }

    public List<Zone> GetZones() {
        List<Zone> zonesToReturn = new List<Zone>();
        foreach (Zone zone in zones.Values.OrderBy(z => z.uid)) {
            zonesToReturn.Add(zone);
        }
        return zonesToReturn;
    }

    /// <summary>
    /// Returns null for an unknown uid instead of throwing.
    /// </summary>
    public Zone GetZone(int currentZoneUID) {
        try {
            return zones[currentZoneUID];
        }
        catch (Exception) {
            return null;
        }
    }

    public Zone GetDefaultZone() {
        return zones[defaultZoneUID];
    }

    internal ICollection<Coord> GetAllZoneCoordsExcept(Zone currentZone) {
        HashSet<Coord> otherZonesHighlightCoords = new HashSet<Coord>();
        foreach (Zone zone in zones.Values) {
            if (zone != currentZone) {
                otherZonesHighlightCoords.UnionWithNoAlloc(zone.coords);
            }
        }
        return otherZonesHighlightCoords;
    }

    internal void RemoveZone(int zoneId) {
        // Staff in the zone are moved to the default zone before it is deleted.
        foreach (ObjectData staffMember in model.GetObjectsByHasSpec("staff")) {
            if(staffMember.staff.currentZone == zoneId) staffMember.staff.SetZoneToDefault();
        }

        Zone zone = zones[zoneId];
        totalZoneSquares -= zone.coords.Count;

        zones.Remove(zoneId);
    }

    internal Dictionary<int, Zone> GetAllZonesExcept(Zone currentZone) {
        Dictionary<int, Zone> allOtherZones = zones.CloneDictionary();
        allOtherZones.Remove(currentZone.uid);

        return allOtherZones;
    }

    internal List<ObjectData> GetStaffAssignedToZone(int zoneId) {
        List<ObjectData> staffList = new List<ObjectData>();

        foreach (ObjectData staff in model.playerData.staffManager.GetStaffCopy()) {
            if (staff.staff.currentZone == zoneId) {
                staffList.Add(staff);
            }
        }
        
        return staffList;
    }

    /// <summary>
    /// Coordinates now held by other zones that were absent from the earlier snapshot passed in.
    /// </summary>
    internal HashSet<Coord> GetNewCoordsExcept(ICollection<Coord> otherZoneHighlightCoords, Zone currentZone) {
        var newCoords = new HashSet<Coord>();
        foreach (Coord coords in GetAllZoneCoordsExcept(currentZone)) {
            if (!otherZoneHighlightCoords.Contains(coords)) {
                newCoords.Add(coords);
            }
        }
        return newCoords;
    }

    /// <summary>
    /// Coordinates in the earlier snapshot that the other zones no longer hold.
    /// </summary>
    internal HashSet<Coord> GetRemovedCoordsExcept(ICollection<Coord> otherZoneHighlightCoords, Zone currentZone) {
        var removedCoords = new HashSet<Coord>();
        var currentZoneCoords = GetAllZoneCoordsExcept(currentZone);
        foreach (Coord coords in otherZoneHighlightCoords) {
            if (!currentZoneCoords.Contains(coords)) {
                removedCoords.Add(coords);
            }
        }

        return removedCoords;
    }

    internal void RemoveCoordsFromAllZones(ICollection<Coord> removeCoords) {
        foreach (Zone zone in zones.Values) {
            // RemoveCoords returns how many squares each zone actually lost, which keeps the total
            // accurate.
            totalZoneSquares -= zone.RemoveCoords(removeCoords);
        }
    }

    internal int GetNumbersOfZones() {
        return zones.Count;
    }

    internal int GetTotalSquares() {
        int totalSquares = 0;
        foreach (Zone zone in zones.Values) {
            totalSquares += zone.coords.Count;
        }
        return totalSquares;
    }

    internal string[] GetZoneNames() {
        return zones.Values.OrderBy(z => z.uid).Select(z => z.name).ToArray();
    }

    internal void AddCoordsToZone(Zone currentZone, ICollection<Coord> addCoords) {
        // Remaining capacity: with 16,000 squares used, at most 383 more can be added. AddCoords
        // returns the number actually added.
        int numSquaresToAdd = MaxZonesSquares - totalZoneSquares;
        totalZoneSquares += currentZone.AddCoords(addCoords, numSquaresToAdd);
    }

    internal void RemoveCoordsFromZone(Zone currentZone, ICollection<Coord> removeCoords) {
        totalZoneSquares -= currentZone.RemoveCoords(removeCoords);
    }
}
