using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What the tools that change the floor by rectangles share (CarveTool, WallTool): a left-button
/// drag marks a rectangle, ghosts show the cells of it that would change, and on release the edit
/// goes to the model thread. While the scene shows the game, the scene shows the edit happen and
/// gives it to the model at the end, then calls FinishedPlace; meanwhile the tool holds the lock
/// and takes no new edit.
/// </summary>
public abstract class AreaTool : MouseTool {
    protected bool busy;

    /// <summary>Render thread: the last edit has been shown and is in the model.</summary>
    public void FinishedPlace() {
        busy = false;
        ReleaseLock();
    }

    protected override void Reset() {
        base.Reset();
        busy = false;
    }

    public override void MouseOver(Coord c) {
        base.MouseOver(c);
        ShowPreview(dragStart ?? c, c);
    }

    public override void MouseDownAt(Coord c) {
        if (busy) {
            return;
        }
        base.MouseDownAt(c);
    }

    public override void MouseUpAt(Coord c) {
        Coord start = dragStart;
        base.MouseUpAt(c);
        if (start == null || busy) {
            return;
        }
        Edit(CoordsInRect(start, c));
        ShowPreview(c, c);
    }

    /// <summary>Makes the edit of the cells, on the model thread.</summary>
    protected void Edit(List<Coord> area) {
        busy = true;
        Lock();
        ModelThread.Do(() => {
            if (!EditModelThread(ModelThread.model, area)) {
                RenderThread.Do(FinishedPlace);
            }
        });
    }

    /// <summary>
    /// Model thread: makes the edit of the cells and hands it to ShowEdit. False when nothing
    /// changed.
    /// </summary>
    protected abstract bool EditModelThread(Model model, List<Coord> area);

    /// <summary>
    /// Model thread: the scene shows the edit (animate, which gives it to the model at the end) or,
    /// with no scene, the model gets it at once (apply).
    /// </summary>
    protected void ShowEdit(Model model, Action<GameScene> animate, Action apply) {
        Backbone b = backbone;
        if (model.assignedToScene && b != null && b.gameScene != null) {
            GameScene scene = b.gameScene;
            RenderThread.Do(() => {
                try {
                    animate(scene);
                }
                catch (Exception e) {
                    // Shown or not, the edit stands: the model gets it, and the tool is free again.
                    Debug.LogException(e);
                    ModelThread.Do(apply);
                    FinishedPlace();
                }
            });
        }
        else {
            apply();
            RenderThread.Do(FinishedPlace);
        }
    }

    /// <summary>The id of the spec whose ghosts show the edit.</summary>
    protected abstract string PreviewSpecId { get; }

    /// <summary>Whether the drag would change the cell (and a ghost shows on it).</summary>
    protected abstract bool WouldChange(Model model, Coord c);

    /// <summary>Ghosts over the cells that the drag would change.</summary>
    protected void ShowPreview(Coord from, Coord to) {
        if (!CanShowPreview() || from == null || to == null) {
            return;
        }
        Model model = ModelThread.model;
        ObjectSpec spec;
        if (!backbone.store.allObjectSpecs.TryGetValue(PreviewSpecId, out spec)) {
            return;
        }
        VOManager p = preview;
        Decorate(() => {
            foreach (Coord c in CoordsInRect(from, to)) {
                if (WouldChange(model, c)) {
                    p.PlaceVO(spec, c);
                }
            }
            p.Finish();
        });
    }
}
