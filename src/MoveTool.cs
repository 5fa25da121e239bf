/// <summary>
/// Picks up what the player clicks, to put it down elsewhere: the object goes into the hand and the
/// carry tool takes over, coming back here once the hand is empty.
/// </summary>
public class MoveTool : MouseTool {
    public static readonly MoveTool instance = new MoveTool();

    public override void MouseOver(Coord c) {
        base.MouseOver(c);
        SetHighlighted(NoTool.IsSelectable(objectUnderMouse) ? objectUnderMouse : null);
    }

    public override void MouseDownAt(Coord c) {
        base.MouseDownAt(c);
        ObjectData o = objectUnderMouse;
        if (!NoTool.IsSelectable(o)) {
            return;
        }
        PickUp(o);
    }

    /// <summary>Puts the object into the player's hand, on the model thread.</summary>
    public void PickUp(ObjectData o) {
        ModelThread.Do(() => {
            if (o.isAlive && o.model.playerData.handData.AttemptPickUp(o, instance)) {
                RenderThread.Do(HideHighlight);
            }
        });
    }
}
