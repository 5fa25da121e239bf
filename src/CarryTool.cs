/// <summary>
/// Puts down what the player carries. HandData hands it the object on top of the hand; its ghost
/// follows the mouse, the rotate keys turn it and a left click puts it down where it may stand (it
/// is the player's already: nothing is paid). Once the hand is empty the tool it was picked up with
/// (returnTool) comes back. Leaving the tool any other way (right click, Escape) puts everything in
/// the hand back where it came from.
/// </summary>
public class CarryTool : MouseTool {
    public static readonly CarryTool instance = new CarryTool();

    /// <summary>The object on top of the hand, null when the hand is empty.</summary>
    public volatile ObjectData currentObject;

    /// <summary>The tool to go back to once the hand is empty.</summary>
    public MouseTool returnTool;

    public int angle;

    /// <summary>
    /// Model thread (HandData): the object now on top of the hand, or null when it is empty. With
    /// a returnTool, that is the tool to go back to afterwards; without, the one given before stays.
    /// </summary>
    public void SetCurrentObjectModelThread(ObjectData o, MouseTool returnTool = null) {
        if (returnTool != null && returnTool != this) {
            this.returnTool = returnTool;
        }
        if (o != null && o.immobile != null) {
            angle = o.Get<int>(Events.GetAngle);
        }
        currentObject = o;
        RenderThread.Do(() => {
            Control c = control;
            if (c == null) {
                return;
            }
            if (currentObject != null) {
                if (c.currentTool != this) {
                    c.currentTool = this;
                }
                else {
                    RefreshHover();
                }
            }
            else if (c.currentTool == this) {
                ReturnToPreviousTool(this.returnTool);
            }
        });
    }

    /// <summary>
    /// Render thread: the hand was emptied from elsewhere (everything went back at home time);
    /// the tool gives way to the one it came from.
    /// </summary>
    public void DeselectToolExternal() {
        currentObject = null;
        if (IsCurrent()) {
            ReturnToPreviousTool(returnTool);
        }
    }

    public bool CurrentSpecHasSpec(string specName) {
        ObjectData o = currentObject;
        return o != null && o.HasSpec(specName);
    }

    public override void Update() {
        // Emptied while the tool was being chosen (another tool took the object first).
        if (currentObject == null) {
            ReturnToPreviousTool(returnTool);
            return;
        }
        base.Update();
    }

    public override void OnDeselectTool() {
        base.OnDeselectTool();
        // Leaving with something in the hand cancels the move.
        Model model = ModelThread.model;
        if (currentObject != null && model != null && model.playerData.handData.hand.Count > 0) {
            currentObject = null;
            model.playerData.handData.ReturnAll();
        }
    }

    protected override void Reset() {
        base.Reset();
        currentObject = null;
        returnTool = null;
        angle = 0;
    }

    public override void MouseOver(Coord c) {
        base.MouseOver(c);
        ObjectData o = currentObject;
        if (o == null || !CanShowPreview()) {
            return;
        }
        ObjectData host;
        bool valid = PlaceTool.CanPlace(ModelThread.model, o.GetSpec(), c, angle, o, out host) == null;
        ShowGhost(o.GetSpec(), c, angle, valid);
        ShowChangeHover(valid ? host : null, o, null);
    }

    public override void MouseDownAt(Coord c) {
        base.MouseDownAt(c);
        PutDown(currentObject, c, angle);
    }

    public override void RightClickAt(Coord c) {
        ReturnToPreviousTool(returnTool);
    }

    public override void Rotate(int degrees) {
        ObjectData o = currentObject;
        if (o == null) {
            return;
        }
        angle = PlaceTool.NextAngle(o.GetSpec(), angle, degrees);
        RefreshHover();
    }

    /// <summary>Puts the carried object down at the coord, on the model thread.</summary>
    public void PutDown(ObjectData o, Coord c, int a) {
        if (o == null || c == null) {
            return;
        }
        ModelThread.Do(() => {
            PutDownModelThread(o, c, a);
        });
    }

    /// <summary>
    /// Model thread: the object leaves the hand (the next one comes up) and goes into the world at
    /// the coord, if it may stand there.
    /// </summary>
    private void PutDownModelThread(ObjectData o, Coord c, int a) {
        Model model = o.model;
        HandData hand = model.playerData.handData;
        if (!o.isAlive || hand.GetFirstObject() != o) {
            return;
        }
        ObjectData host;
        string reason = PlaceTool.CanPlace(model, o.GetSpec(), c, a, o, out host);
        if (reason != null) {
            Notify(reason);
            return;
        }
        // Off the hand first, so that whatever placing starts (the pipe connector) finds the hand
        // already moved on.
        hand.ItemPlacedFromHand();
        o.isFromMessage = false;
        if (host != null) {
            o.Do(Events.AttachToHost, host);
        }
        PlaceTool.PutInWorld(model, o, c, a);
    }
}
