using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws staff zones: with a zone chosen (SetCurrentZone, from the zone panel), a left-button drag
/// marks a rectangle whose floor cells join the zone on release; a drag that starts inside the zone
/// takes the rectangle's cells out of it instead. The everywhere zone is not drawn. The zone panel
/// points at zones with HighlightCurrentZone / UnhighlightCurrentZone. While the tool is on, the
/// cells of the current zone (as the drag would leave it) and of the zones pointed at are outlined
/// in their colours, the other zones' cells fainter in theirs.
/// </summary>
public class ZoneTool : MouseTool {
    public static readonly ZoneTool instance = new ZoneTool();

    /// <summary>How strongly the cells of zones neither current nor pointed at show.</summary>
    private const float OtherZoneAlpha = 0.4f;

    /// <summary>How far above the floor the outlines are drawn.</summary>
    private const float LineHeight = 0.05f;

    public Zone currentZone;

    private readonly HashSet<int> highlightedZones = new HashSet<int>();

    // Render thread: the outlines of the current and pointed-at zones' cells, drawn afresh each
    // time, and those of the other zones' cells, by cell, changed by the cells they gain and lose.
    private readonly List<Line> zoneLines = new List<Line>();
    private readonly Dictionary<Coord, Line[]> otherZoneLines = new Dictionary<Coord, Line[]>();

    public void SetCurrentZone(Zone zone) {
        currentZone = zone;
        ShowZones();
    }

    public void HighlightCurrentZone(Zone zone) {
        if (zone != null) {
            highlightedZones.Add(zone.uid);
            ShowZones();
        }
    }

    public void UnhighlightCurrentZone(Zone zone) {
        if (zone != null) {
            highlightedZones.Remove(zone.uid);
            ShowZones();
        }
    }

    /// <summary>Whether the zone panel points at the zone now.</summary>
    public bool IsHighlighted(Zone zone) {
        return zone != null && highlightedZones.Contains(zone.uid);
    }

    public override void OnSelectTool() {
        base.OnSelectTool();
        ShowZones();
    }

    public override void OnDeselectTool() {
        base.OnDeselectTool();
        HideZones();
    }

    protected override void Reset() {
        base.Reset();
        currentZone = null;
        highlightedZones.Clear();
        HideZones();
    }

    public override void MouseOver(Coord c) {
        base.MouseOver(c);
        ShowZones();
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
        // Queued after the edit, so it shows the zone as edited.
        ShowZones();
    }

    /// <summary>
    /// Render thread: outlines the zones as the model has them (read on the model thread), while
    /// the tool is current.
    /// </summary>
    private void ShowZones() {
        Zone zone = currentZone;
        Coord start = dragStart;
        Coord end = mouseCoord;
        if (!IsCurrent() || zone == null || GetLineManager() == null) {
            return;
        }
        HashSet<Coord> shown = new HashSet<Coord>(otherZoneLines.Keys);
        List<int> pointedAt = new List<int>(highlightedZones);
        ModelThread.Do(() => {
            Model model = ModelThread.model;
            if (model == null) {
                return;
            }
            ZoneManager zones = model.playerData.zoneManager;
            HashSet<Coord> removed = zones.GetRemovedCoordsExcept(shown, zone);
            HashSet<Coord> gained = zones.GetNewCoordsExcept(shown, zone);
            Dictionary<Coord, Color> added = new Dictionary<Coord, Color>();
            foreach (Zone other in zones.GetZones()) {
                foreach (Coord c in other.coords) {
                    if (other != zone && gained.Contains(c)) {
                        added[c] = other.GetColor().SetAlpha(OtherZoneAlpha);
                    }
                }
            }
            HashSet<Coord> mine = new HashSet<Coord>(zone.coords);
            if (start != null && end != null && !zone.IsEverywhere()) {
                bool removing = zone.coords.Contains(start);
                foreach (Coord c in CoordsInRect(start, end)) {
                    if (removing) {
                        mine.Remove(c);
                    }
                    else if (model.IsFloor(c)) {
                        mine.Add(c);
                    }
                }
            }
            Dictionary<Coord, Color> cells = new Dictionary<Coord, Color>();
            foreach (Coord c in mine) {
                cells[c] = zone.GetColor();
            }
            foreach (int uid in pointedAt) {
                Zone z = zones.GetZone(uid);
                if (z != null) {
                    foreach (Coord c in z.coords) {
                        cells[c] = z.GetColor();
                    }
                }
            }
            RenderThread.Do(() => DrawZones(removed, added, cells));
        });
    }

    private void DrawZones(HashSet<Coord> removed, Dictionary<Coord, Color> added, Dictionary<Coord, Color> cells) {
        LineManager lines = GetLineManager();
        if (!IsCurrent() || lines == null) {
            return;
        }
        Line[] outline;
        foreach (Coord c in removed) {
            if (otherZoneLines.TryGetValue(c, out outline)) {
                RemoveLines(outline);
                otherZoneLines.Remove(c);
            }
        }
        foreach (KeyValuePair<Coord, Color> cell in added) {
            if (!otherZoneLines.ContainsKey(cell.Key)) {
                otherZoneLines[cell.Key] = AddOutline(lines, cell.Key, cell.Value);
            }
        }
        RemoveLines(zoneLines);
        zoneLines.Clear();
        foreach (KeyValuePair<Coord, Color> cell in cells) {
            zoneLines.AddRange(AddOutline(lines, cell.Key, cell.Value));
        }
    }

    private void HideZones() {
        RemoveLines(zoneLines);
        zoneLines.Clear();
        foreach (Line[] outline in otherZoneLines.Values) {
            RemoveLines(outline);
        }
        otherZoneLines.Clear();
    }

    private static void RemoveLines(IEnumerable<Line> lines) {
        foreach (Line line in lines) {
            line.Remove();
        }
    }

    /// <summary>The four sides of the cell, just above the floor.</summary>
    private static Line[] AddOutline(LineManager lines, Coord c, Color colour) {
        Vector3 centre = c.ToVector() + Vector3.up * LineHeight;
        Vector3 a = centre + new Vector3(-0.5f, 0f, -0.5f);
        Vector3 b = centre + new Vector3(0.5f, 0f, -0.5f);
        Vector3 d = centre + new Vector3(0.5f, 0f, 0.5f);
        Vector3 e = centre + new Vector3(-0.5f, 0f, 0.5f);
        return new[] { lines.AddLine(a, b, colour), lines.AddLine(b, d, colour), lines.AddLine(d, e, colour), lines.AddLine(e, a, colour) };
    }
}
