/// <summary>
/// Paints objects with a theme: SetSpec takes a paint spec (its theme), then a left click, or a
/// drag across objects, paints each paintable object that doesn't have the theme yet, at the paint
/// spec's price. Right click leaves the tool.
/// </summary>
public class PaintTool : MouseTool {
    public static readonly PaintTool instance = new PaintTool();

    /// <summary>The paint spec being applied.</summary>
    public ObjectSpec currentSpec;

    /// <summary>Chooses the paint and makes this the current tool.</summary>
    public void SetSpec(ObjectSpec spec) {
        currentSpec = spec;
        Control c = control;
        if (c != null && c.currentTool != this) {
            c.currentTool = this;
        }
    }

    protected override void Reset() {
        base.Reset();
        currentSpec = null;
    }

    public override void MouseOver(Coord c) {
        base.MouseOver(c);
        ObjectData o = objectUnderMouse;
        bool paintable = IsPaintable(o);
        SetHighlighted(paintable ? o : null);
        // Dragging paints everything the mouse passes over.
        if (dragStart != null && paintable) {
            Paint(o);
        }
    }

    public override void MouseDownAt(Coord c) {
        base.MouseDownAt(c);
        ObjectData o = objectUnderMouse;
        if (IsPaintable(o)) {
            Paint(o);
        }
    }

    private static bool IsPaintable(ObjectData o) {
        return o != null && o.isAlive && o.paintable != null;
    }

    /// <summary>Paints the object with the current theme, on the model thread.</summary>
    public void Paint(ObjectData o) {
        ObjectSpec spec = currentSpec;
        if (spec == null || spec.paint == null || o == null) {
            return;
        }
        string theme = spec.paint.theme;
        ModelThread.Do(() => {
            if (!o.isAlive || o.paintable == null || o.paintable.IsPainted(theme)) {
                return;
            }
            Model model = o.model;
            int cost = model.costData.GetCost(spec, o);
            if (cost > 0 && !model.playerData.resources.HasMoney(cost)) {
                NotifyKey("notEnoughMoney");
                return;
            }
            o.paintable.Paint(theme);
            model.playerData.resources.ChangeMoneyAt(-cost, o.Get<UnityEngine.Vector3>(Events.GetPosition), model.costData.GetMoneyType(spec));
        });
    }
}
