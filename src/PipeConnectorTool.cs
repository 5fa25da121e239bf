using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Connects an object (a pump, a connector, a pipe part) to what it works for: a line runs from it
/// to the mouse, what it may connect to in range is highlighted, and a left click on such an object
/// connects them (the object's own ConnectTo handlers do the linking: ConnectToData, PumpData,
/// HostingData, and SystemManager for the water). While it can take more, the tool stays for the
/// next; otherwise, and on right click or Escape, the tool it was started from comes back.
/// </summary>
public class PipeConnectorTool : MouseTool {
    public static readonly PipeConnectorTool instance = new PipeConnectorTool();

    /// <summary>The object being connected.</summary>
    public volatile ObjectData currentObject;

    private MouseTool returnTool;
    private Line line;
    private ObjectData lineObject;

    private static readonly Color ValidColor = new Color(0.3f, 0.9f, 0.4f, 1f);
    private static readonly Color InvalidColor = new Color(0.9f, 0.3f, 0.3f, 1f);

    /// <summary>
    /// Render thread: the object to connect, and the tool to go back to afterwards. The caller then
    /// makes this the current tool.
    /// </summary>
    public void SetStartObjectAndTool(ObjectData o, MouseTool returnTool) {
        if (returnTool != this) {
            this.returnTool = returnTool;
        }
        currentObject = o;
        RemoveLine();
        HideHighlight();
    }

    /// <summary>
    /// Render thread: the object left the world; its line goes, and if it was the one being
    /// connected, connecting it ends.
    /// </summary>
    public void RemoveLineAssociatedWith(ObjectData o) {
        if (o == null) {
            return;
        }
        if (o == lineObject) {
            RemoveLine();
        }
        if (o == currentObject) {
            currentObject = null;
            if (IsCurrent()) {
                ReturnToPreviousTool(returnTool);
            }
        }
    }

    public override void OnDeselectTool() {
        base.OnDeselectTool();
        RemoveLine();
    }

    protected override void Reset() {
        base.Reset();
        currentObject = null;
        returnTool = null;
        line = null;
        lineObject = null;
    }

    public override void Update() {
        ObjectData o = currentObject;
        if (o == null || !o.isAlive) {
            currentObject = null;
            ReturnToPreviousTool(returnTool);
            return;
        }
        base.Update();
    }

    public override void MouseOver(Coord c) {
        base.MouseOver(c);
        ObjectData start = currentObject;
        if (start == null) {
            return;
        }
        ObjectData target = GetTarget(start, objectUnderMouse);
        objectUnderMouse = target;
        bool valid = CanConnect(start, target);
        SetHighlighted(valid ? target : null);
        Vector3 end = target != null && valid ? target.Get<Vector3>(Events.GetPosition) : c.ToVector();
        ShowLine(start, end, valid);
    }

    public override void MouseDownAt(Coord c) {
        base.MouseDownAt(c);
        ObjectData start = currentObject;
        ObjectData target = objectUnderMouse;
        if (start == null || target == null || target == start) {
            return;
        }
        Connect(start, target);
    }

    public override void RightClickAt(Coord c) {
        ReturnToPreviousTool(returnTool);
    }

    /// <summary>Connects the two on the model thread, if they may be.</summary>
    public void Connect(ObjectData start, ObjectData target) {
        ModelThread.Do(() => {
            if (!start.isAlive || !target.isAlive) {
                return;
            }
            if (!CanConnect(start, target)) {
                NotifyKey(IsInRange(start, target) ? "cannotConnect" : "outOfRange");
                return;
            }
            start.Do<ObjectData>(Events.ConnectTo, target);
            bool canTakeMore = CanTakeMore(start);
            RenderThread.Do(() => {
                HideHighlight();
                if (!canTakeMore && currentObject == start) {
                    currentObject = null;
                    ReturnToPreviousTool(returnTool);
                }
            });
        });
    }

    /// <summary>
    /// What the mouse points at for the start: the object itself, or the first of its hosts that
    /// start accepts (the tank under a filter).
    /// </summary>
    private static ObjectData GetTarget(ObjectData start, ObjectData pointed) {
        for (ObjectData o = pointed; o != null; o = o.hosting == null ? null : o.hosting.hostObject) {
            if (CanConnect(start, o)) {
                return o;
            }
        }
        return pointed;
    }

    /// <summary>Whether start may connect to target now: it accepts it, and it is in range.</summary>
    public static bool CanConnect(ObjectData start, ObjectData target) {
        if (start == null || target == null || target == start || !target.isAlive || !target.inGameWorld) {
            return false;
        }
        return start.Get<ObjectData, bool>(Events.CanConnectTo, target) && IsInRange(start, target);
    }

    /// <summary>
    /// Within the start's range (GetPumpRange): some tile of the target is at most that many steps
    /// along each axis from some tile of the start.
    /// </summary>
    private static bool IsInRange(ObjectData start, ObjectData target) {
        int range = start.Get<int>(Events.GetPumpRange);
        List<Coord> from = GetTiles(start);
        List<Coord> to = GetTiles(target);
        foreach (Coord a in from) {
            foreach (Coord b in to) {
                if (Mathf.Abs(a.m - b.m) <= range && Mathf.Abs(a.n - b.n) <= range) {
                    return true;
                }
            }
        }
        return false;
    }

    private static List<Coord> GetTiles(ObjectData o) {
        List<Coord> tiles = new List<Coord>();
        if (o.map != null && o.GetSpec().map.mapCoords != null) {
            foreach (Coord c in o.map.CycleWorldCoords('x')) {
                tiles.Add(c);
            }
        }
        if (tiles.Count == 0) {
            Coord c = o.Get<Coord>(Events.GetPositionCoord);
            if (c != null) {
                tiles.Add(c);
            }
        }
        return tiles;
    }

    /// <summary>Whether the object has room for another connection after this one.</summary>
    private static bool CanTakeMore(ObjectData o) {
        int limit = o.Get<int>(Events.GetConnectLimit);
        if (limit <= 1) {
            return false;
        }
        List<ObjectData> connected = o.Get<List<ObjectData>>(Events.GetConnectedObjects);
        return connected != null && connected.Count < limit;
    }

    #region The line
    private void ShowLine(ObjectData start, Vector3 end, bool valid) {
        Decorate(() => {
            LineManager manager = GetLineManager();
            if (manager == null) {
                return;
            }
            Vector3 from = start.Get<Vector3>(Events.GetPosition);
            if (line == null || lineObject != start) {
                RemoveLine();
                line = manager.AddLine(from, end, valid ? ValidColor : InvalidColor);
                lineObject = start;
            }
            else {
                line.start = from;
                line.end = end;
                line.color = valid ? ValidColor : InvalidColor;
            }
        });
    }

    private void RemoveLine() {
        if (line != null) {
            line.Remove();
        }
        line = null;
        lineObject = null;
    }
    #endregion
}
