using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What the mouse does in the world. One instance of each tool exists; Control holds the current
/// one, calls OnDeselectTool / OnSelectTool when it changes and Update every frame.
///
/// Update turns the mouse into calls that a tool overrides: MouseOver when the coord (or the object)
/// under the mouse changes, MouseDownAt / MouseUpAt for the left button, RightClickAt for the right
/// one, and Rotate for the rotate keys.
///
/// Tools run on the render thread: what they change in the game goes to the model with
/// ModelThread.Do, and what the model reports back returns with RenderThread.Do.
/// </summary>
public abstract class MouseTool {
    private static readonly List<MouseTool> allTools = new List<MouseTool>();

    /// <summary>The coord under the mouse when the tool last looked, or null.</summary>
    protected Coord mouseCoord;

    /// <summary>
    /// The object that the last MouseOver found under the mouse: the one hit by the mouse's ray
    /// when there is one, otherwise the one standing on the coord.
    /// </summary>
    protected ObjectData objectUnderMouse;

    /// <summary>Where a left-button drag began, null while the button is up.</summary>
    protected Coord dragStart;

    /// <summary>The tool's ghosts: what a click or a drag would build.</summary>
    protected VOManager preview = new VOManager(true);

    private ObjectData rayObject;
    private ObjectData highlighted;
    private Vector3 lastMousePosition;
    private bool needsHover = true;
    private bool holdsLock;

    protected MouseTool() {
        lock (allTools) {
            allTools.Add(this);
        }
    }

    protected static Backbone backbone {
        get { return SingletonPrefab<Backbone>.instance; }
    }

    protected static Control control {
        get {
            Backbone b = backbone;
            return b == null ? null : b.control;
        }
    }

    /// <summary>
    /// Leaving a game: every tool forgets what it held (the objects, previews and locks of that
    /// game) and the current tool goes back to NoTool.
    /// </summary>
    public static void Clear() {
        List<MouseTool> tools;
        lock (allTools) {
            tools = new List<MouseTool>(allTools);
        }
        foreach (MouseTool tool in tools) {
            tool.ReleaseLock();
            tool.Reset();
        }
        Control c = control;
        if (c != null) {
            c.currentTool = NoTool.instance;
        }
    }

    #region Selection
    public virtual void OnSelectTool() {
        needsHover = true;
        mouseCoord = null;
        objectUnderMouse = null;
        dragStart = null;
    }

    public virtual void OnDeselectTool() {
        dragStart = null;
        HideHighlight();
        ClearPreview();
        ShowChangeHover(null, null, null);
    }

    /// <summary>
    /// Forgets everything tied to the game that is being left, without touching its scene or its
    /// model (both are on their way out).
    /// </summary>
    protected virtual void Reset() {
        mouseCoord = null;
        objectUnderMouse = null;
        rayObject = null;
        highlighted = null;
        dragStart = null;
        needsHover = true;
        preview = new VOManager(true);
    }

    /// <summary>
    /// Back to no tool: the build window's toggles go off (which deselects their tools), and this
    /// tool is replaced if it is still current.
    /// </summary>
    protected void ExitTool() {
        Control c = control;
        if (c == null) {
            return;
        }
        Backbone b = backbone;
        if (b.gameUI != null && b.gameUI.buildWindow != null && b.gameUI.buildWindow.toolGroup != null) {
            b.gameUI.buildWindow.DeselectAllTools();
        }
        if (c.currentTool == this) {
            c.currentTool = NoTool.instance;
        }
    }

    /// <summary>
    /// Gives way to the tool it was started from (NoTool when there is none, or it is this one),
    /// if this tool is still current.
    /// </summary>
    protected void ReturnToPreviousTool(MouseTool previous) {
        Control c = control;
        if (c == null) {
            return;
        }
        MouseTool next = previous ?? NoTool.instance;
        if (next == this) {
            next = NoTool.instance;
        }
        if (c.currentTool == this) {
            c.currentTool = next;
        }
    }

    protected bool IsCurrent() {
        Control c = control;
        return c != null && c.currentTool == this;
    }
    #endregion

    #region Input
    /// <summary>
    /// Called by Control every frame while this is the current tool.
    /// </summary>
    public virtual void Update() {
        Control c = control;
        if (c != null) {
            if (c.IsKeyDown(Control.Key.ROTATE_CLOCKWISE)) {
                Rotate(90);
            }
            else if (c.IsKeyDown(Control.Key.ROTATE_ANTICLOCKWISE)) {
                Rotate(-90);
            }
        }

        Vector3 mousePosition = Input.mousePosition;
        if (needsHover || mousePosition != lastMousePosition) {
            lastMousePosition = mousePosition;
            Coord coord;
            if (TryGetCoordUnderMouse(mousePosition, out coord)) {
                needsHover = false;
                ObjectData hit = RayCastForObject(mousePosition);
                if (coord != mouseCoord || hit != rayObject) {
                    rayObject = hit;
                    SafeMouseOver(coord);
                }
            }
        }

        // A click may hand over to another tool; what follows in the frame is then not this one's.
        if (mouseCoord != null && Input.GetMouseButtonDown(0) && IsCurrent()) {
            MouseDownAt(mouseCoord);
        }
        if (mouseCoord != null && Input.GetMouseButtonUp(0) && IsCurrent()) {
            MouseUpAt(mouseCoord);
        }
        if (mouseCoord != null && Input.GetMouseButtonDown(1) && IsCurrent()) {
            RightClickAt(mouseCoord);
        }
    }

    /// <summary>
    /// The mouse is over the coord. The base keeps the coord and finds the object under the mouse.
    /// </summary>
    public virtual void MouseOver(Coord c) {
        mouseCoord = c;
        objectUnderMouse = rayObject != null && rayObject.isAlive ? rayObject : GetObjectAt(ModelThread.model, c);
    }

    public virtual void MouseDownAt(Coord c) {
        dragStart = c;
    }

    public virtual void MouseUpAt(Coord c) {
        dragStart = null;
    }

    /// <summary>Right click: by default, leaves the tool.</summary>
    public virtual void RightClickAt(Coord c) {
        ExitTool();
    }

    /// <summary>The rotate keys: by degrees, +90 clockwise.</summary>
    public virtual void Rotate(int degrees) {
    }

    /// <summary>
    /// MouseOver only reads the model (from the render thread, while the model thread may be
    /// changing it) and shows things: a failure is logged and doesn't stop the click that follows.
    /// </summary>
    protected void SafeMouseOver(Coord c) {
        try {
            MouseOver(c);
        }
        catch (Exception e) {
            mouseCoord = c;
            Debug.LogException(e);
        }
    }

    /// <summary>Looks again at the coord under the mouse (after the tool's state changed).</summary>
    protected void RefreshHover() {
        if (mouseCoord != null) {
            SafeMouseOver(mouseCoord);
        }
    }

    /// <summary>
    /// The floor coord under the mouse; false while there is no world camera to look through.
    /// </summary>
    private static bool TryGetCoordUnderMouse(Vector3 mousePosition, out Coord coord) {
        coord = null;
        Control c = control;
        if (c == null) {
            return false;
        }
        try {
            coord = new Coord(c.CalculateWorldPosition(mousePosition));
            return true;
        }
        catch (Exception) {
            // No world camera or canvas (the menu, or a scene built without them).
            return false;
        }
    }

    private static ObjectData RayCastForObject(Vector3 mousePosition) {
        Control c = control;
        if (c == null) {
            return null;
        }
        try {
            VisualObject vo = c.RayCastForVisualObject(mousePosition);
            return vo == null ? null : vo.GetAssignedObjectData();
        }
        catch (Exception) {
            return null;
        }
    }
    #endregion

    #region Looking at the model
    /// <summary>
    /// The object that the player points at on the coord: an immobile object standing on it, or
    /// rather the object it hosts on that coord (a filter on a tank), or a wall there.
    /// </summary>
    public static ObjectData GetObjectAt(Model model, Coord c) {
        if (model == null || c == null) {
            return null;
        }
        ObjectData o = model.GetImmobileObjectAtCoord(c);
        if (o == null) {
            return FindWallAt(model, c);
        }
        ObjectData child = GetHostedChildAt(o, c);
        return child ?? o;
    }

    /// <summary>The immobile object hosted on host whose tiles cover the coord, or null.</summary>
    protected static ObjectData GetHostedChildAt(ObjectData host, Coord c) {
        if (host.hosting == null) {
            return null;
        }
        foreach (ObjectData child in host.hosting.GetObjectsHostedOnMe()) {
            if (child.inGameWorld && child.immobile != null && child.map != null
                && child.GetSpec().map.mapCoords != null && child.map.IsCoordAnyOfTheseCodes(c, 'x')) {
                return child;
            }
        }
        return null;
    }

    /// <summary>
    /// The wall object at the coord. Walls only take the edges of their tile, so the model's tile
    /// index doesn't list them: they are found by position.
    /// </summary>
    public static ObjectData FindWallAt(Model model, Coord c) {
        ObjectData o = model.GetImmobileObjectAtCoord(c);
        if (o != null && o.wall != null) {
            return o;
        }
        foreach (ObjectData wall in model.CycleObjectsByHasSpec("wall")) {
            if (wall.inGameWorld && wall.Get<Coord>(Events.GetPositionCoord) == c) {
                return wall;
            }
        }
        return null;
    }

    /// <summary>The wall objects in the world, by coord.</summary>
    protected static Dictionary<Coord, ObjectData> GetWallsByCoord(Model model) {
        Dictionary<Coord, ObjectData> walls = new Dictionary<Coord, ObjectData>();
        foreach (ObjectData wall in model.CycleObjectsByHasSpec("wall")) {
            if (wall.inGameWorld) {
                Coord c = wall.Get<Coord>(Events.GetPositionCoord);
                if (c != null) {
                    walls[c] = wall;
                }
            }
        }
        return walls;
    }

    /// <summary>The coords of the rectangle with the two corners, row by row.</summary>
    protected static List<Coord> CoordsInRect(Coord a, Coord b) {
        List<Coord> coords = new List<Coord>();
        int minM = Mathf.Min(a.m, b.m), maxM = Mathf.Max(a.m, b.m);
        int minN = Mathf.Min(a.n, b.n), maxN = Mathf.Max(a.n, b.n);
        for (int n = minN; n <= maxN; n++) {
            for (int m = minM; m <= maxM; m++) {
                coords.Add(new Coord(m, n));
            }
        }
        return coords;
    }

    /// <summary>
    /// The straight line of coords from a towards b, along whichever axis b is further along.
    /// </summary>
    protected static List<Coord> CoordsInLine(Coord a, Coord b) {
        if (Mathf.Abs(b.m - a.m) >= Mathf.Abs(b.n - a.n)) {
            return CoordsInRect(a, new Coord(b.m, a.n));
        }
        return CoordsInRect(a, new Coord(a.m, b.n));
    }
    #endregion

    #region Render-side feedback
    /// <summary>
    /// Highlights the object (null: none), replacing the tool's previous highlight.
    /// </summary>
    protected void SetHighlighted(ObjectData o, int colour = 0) {
        if (o == highlighted) {
            return;
        }
        HighlightManager manager = GetHighlightManager();
        ObjectData previous = highlighted;
        highlighted = o;
        if (manager == null) {
            return;
        }
        Decorate(() => {
            if (previous != null) {
                manager.RemoveHighlight(previous);
            }
            if (o != null) {
                manager.AddHighlight(o, colour);
            }
        });
    }

    public void HideHighlight() {
        SetHighlighted(null);
    }

    private static HighlightManager GetHighlightManager() {
        Backbone b = backbone;
        return b == null || b.gameUI == null ? null : b.gameUI.highlightManager;
    }

    /// <summary>The ghost of the spec at the coord, shown while it may stand there.</summary>
    protected void ShowGhost(ObjectSpec spec, Coord c, int a, bool valid) {
        VOManager p = preview;
        Decorate(() => {
            if (valid) {
                p.PlaceVO(spec, c, a);
            }
            p.Finish();
        });
    }

    /// <summary>
    /// The change hover shows how the tank would change with what is in hand (the object, else the
    /// spec) while host is a tank that takes it; otherwise it hides.
    /// </summary>
    protected static void ShowChangeHover(ObjectData host, ObjectData objectInHand, ObjectSpec specInHand) {
        Backbone b = backbone;
        ChangeHover hover = b == null || b.gameUI == null ? null : b.gameUI.changeHover;
        if (hover == null) {
            return;
        }
        if (host == null || host.tank == null) {
            hover.HideChangeHover();
            hover.UpdateValues();
        }
        else if (objectInHand != null) {
            hover.ShowChangeHover(host, objectInHand);
        }
        else {
            hover.ShowChangeHover(host, specInHand);
        }
    }

    /// <summary>What draws lines over the game's scene, null while there is no scene.</summary>
    protected static LineManager GetLineManager() {
        Backbone b = backbone;
        if (b == null || b.gameScene == null) {
            return null;
        }
        return b.worldCamera.lineManager;
    }

    protected void ClearPreview() {
        Decorate(preview.Clear);
    }

    /// <summary>
    /// Whether ghosts can be shown: the game's scene shows the model.
    /// </summary>
    protected static bool CanShowPreview() {
        Backbone b = backbone;
        Model model = ModelThread.model;
        return b != null && b.gameScene != null && model != null && model.assignedToScene;
    }

    /// <summary>
    /// Runs what only decorates (previews, highlights, lines): a failure there is logged and never
    /// stops what the tool does to the game.
    /// </summary>
    protected static void Decorate(Action action) {
        try {
            action();
        }
        catch (Exception e) {
            Debug.LogException(e);
        }
    }

    /// <summary>The translated string; the id itself while no strings are loaded.</summary>
    protected static string Translate(string stringId) {
        try {
            return SS.Get(stringId);
        }
        catch (Exception) {
            return stringId;
        }
    }

    /// <summary>Any thread: shows the text in the notification box.</summary>
    protected static void Notify(string text) {
        if (string.IsNullOrEmpty(text)) {
            return;
        }
        RenderThread.Do(() => {
            Backbone b = backbone;
            if (b != null && b.gameUI != null && b.gameUI.notificationBox != null) {
                b.gameUI.notificationBox.SetNotification(text);
            }
        });
    }

    /// <summary>Any thread: shows the translated string in the notification box.</summary>
    protected static void NotifyKey(string stringId) {
        RenderThread.Do(() => {
            Backbone b = backbone;
            if (b != null && b.gameUI != null && b.gameUI.notificationBox != null) {
                b.gameUI.notificationBox.SetNotification(SS.Get(stringId));
            }
        });
    }
    #endregion

    #region Locking
    /// <summary>
    /// While an edit animates, other tools get no updates (see Control.SetToolLocked).
    /// </summary>
    protected void Lock() {
        Control c = control;
        if (c != null) {
            c.SetToolLocked(this, true);
            holdsLock = true;
        }
    }

    protected void ReleaseLock() {
        if (!holdsLock) {
            return;
        }
        holdsLock = false;
        Control c = control;
        if (c != null) {
            c.SetToolLocked(this, false);
        }
    }
    #endregion

    public override string ToString() {
        return GetType().Name;
    }
}
