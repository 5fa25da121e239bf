using System.Collections.Generic;

/// <summary>
/// Draws staff zones: with a zone chosen (SetCurrentZone, from the zone panel), a left-button drag
/// marks a rectangle whose floor cells join the zone on release; a drag that starts inside the zone
/// takes the rectangle's cells out of it instead. The everywhere zone is not drawn. The zone panel
/// points at zones with HighlightCurrentZone / UnhighlightCurrentZone; the tool keeps which zones
/// are pointed at.
/// </summary>
public class ZoneTool : MouseTool {
    public static readonly ZoneTool instance = new ZoneTool();

    public Zone currentZone;

    private readonly HashSet<int> highlightedZones = new HashSet<int>();

    public void SetCurrentZone(Zone zone) {
        currentZone = zone;
    }

    public void HighlightCurrentZone(Zone zone) {
        if (zone != null) {
            highlightedZones.Add(zone.uid);
        }
    }

    public void UnhighlightCurrentZone(Zone zone) {
        if (zone != null) {
            highlightedZones.Remove(zone.uid);
        }
    }

    /// <summary>Whether the zone panel points at the zone now.</summary>
    public bool IsHighlighted(Zone zone) {
        return zone != null && highlightedZones.Contains(zone.uid);
    }

    protected override void Reset() {
        base.Reset();
        currentZone = null;
        highlightedZones.Clear();
    }

    public override void MouseUpAt(Coord c) {
        Coord start = dragStart;
        base.MouseUpAt(c);
        Zone zone = currentZone;
        if (start == null || zone == null || zone.IsEverywhere()) {
            return;
        }
        List<Coord> area = CoordsInRect(start, c);
        bool removing = zone.coords.Contains(start);
        ModelThread.Do(() => {
            Model model = ModelThread.model;
            if (model == null) {
                return;
            }
            ZoneManager zones = model.playerData.zoneManager;
            if (removing) {
                zones.RemoveCoordsFromZone(zone, area);
                return;
            }
            List<Coord> floor = new List<Coord>();
            foreach (Coord x in area) {
                if (model.IsFloor(x)) {
                    floor.Add(x);
                }
            }
            zones.AddCoordsToZone(zone, floor);
        });
    }
}
