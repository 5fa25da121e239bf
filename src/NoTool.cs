/// <summary>
/// The tool when no other is chosen: the object under the mouse is highlighted, a left click opens
/// its window and a right click picks it up (tanks excepted, as in the ledger).
/// </summary>
public class NoTool : MouseTool {
    public static readonly NoTool instance = new NoTool();

    public override void MouseOver(Coord c) {
        base.MouseOver(c);
        SetHighlighted(IsSelectable(objectUnderMouse) ? objectUnderMouse : null);
    }

    public override void MouseDownAt(Coord c) {
        base.MouseDownAt(c);
        ObjectData o = objectUnderMouse;
        if (!IsSelectable(o)) {
            return;
        }
        Backbone b = backbone;
        if (b != null && b.gameUI != null && b.gameUI.windowManager != null) {
            b.gameUI.windowManager.OpenWindow(o);
        }
    }

    public override void RightClickAt(Coord c) {
        ObjectData o = objectUnderMouse;
        if (!IsSelectable(o) || o.tank != null) {
            return;
        }
        ModelThread.Do(() => {
            if (o.isAlive && o.inGameWorld && o.model.playerData.handData.AttemptPickUp(o, instance)) {
                RenderThread.Do(HideHighlight);
            }
        });
    }

    /// <summary>Floor tiles, walls and unselectable objects (the entrance) are not picked out.</summary>
    internal static bool IsSelectable(ObjectData o) {
        return o != null && o.isAlive && o.floor == null && o.wall == null && !o.HasTag("unselectable");
    }
}
