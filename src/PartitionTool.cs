using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds partition walls on the floor (the build window's walls button): a left-button drag marks
/// a straight line, and on release a wall goes on every free floor cell of it, at a wall's price
/// each. A drag that starts on a wall takes the walls of the line down instead, for their sell
/// value. The spec is the store's "partition" wall, or its "wall".
/// </summary>
public class PartitionTool : MouseTool {
    public static readonly PartitionTool instance = new PartitionTool();

    private ObjectSpec spec;

    /// <summary>The wall spec this tool builds.</summary>
    public ObjectSpec GetSpec() {
        if (spec == null) {
            Backbone b = backbone;
            if (b == null || b.store == null) {
                return null;
            }
            ObjectSpec s;
            if ((b.store.allObjectSpecs.TryGetValue("partition", out s) || b.store.allObjectSpecs.TryGetValue("wall", out s))
                && s.wall != null) {
                spec = s;
            }
        }
        return spec;
    }

    protected override void Reset() {
        base.Reset();
        spec = null;
    }

    public override void MouseOver(Coord c) {
        base.MouseOver(c);
        ShowPreview(dragStart ?? c, c);
    }

    public override void MouseUpAt(Coord c) {
        Coord start = dragStart;
        base.MouseUpAt(c);
        ObjectSpec s = GetSpec();
        if (start == null || s == null) {
            return;
        }
        List<Coord> line = CoordsInLine(start, c);
        int angle = Mathf.Abs(c.m - start.m) >= Mathf.Abs(c.n - start.n) ? 0 : 90;
        ModelThread.Do(() => {
            Model model = ModelThread.model;
            if (model == null) {
                return;
            }
            ObjectData first = FindWallAt(model, start);
            if (first != null && model.IsFloor(start)) {
                TakeDown(model, line);
            }
            else {
                Build(model, s, line, angle);
            }
        });
        ShowPreview(c, c);
    }

    /// <summary>Model thread: a wall on each free floor cell of the line, while the money lasts.</summary>
    private static void Build(Model model, ObjectSpec s, List<Coord> line, int angle) {
        int cost = model.costData.GetCost(s, null);
        int spent = 0;
        foreach (Coord c in line) {
            ObjectData host;
            if (PlaceTool.CanPlace(model, s, c, angle, null, out host) != null || host != null) {
                continue;
            }
            if (cost > 0 && !model.playerData.resources.HasMoney(spent + cost)) {
                NotifyKey("notEnoughMoney");
                break;
            }
            ObjectData wall = model.CreateObjectDataOnly(s);
            PlaceTool.PutInWorld(model, wall, c, angle);
            spent += cost;
        }
        if (spent > 0) {
            model.playerData.resources.ChangeMoneyAtMouse(-spent, model.costData.GetMoneyType(s));
        }
    }

    /// <summary>Model thread: takes the walls standing on the floor of the line down.</summary>
    private static void TakeDown(Model model, List<Coord> line) {
        int refund = 0;
        foreach (Coord c in line) {
            ObjectData wall = model.IsFloor(c) ? FindWallAt(model, c) : null;
            if (wall == null || wall.wall.IgnoresCarvingTools() || wall.CanBeDeleted() != null) {
                continue;
            }
            refund += model.costData.GetSellValue(wall);
            model.RemoveObject(wall);
        }
        if (refund > 0) {
            model.playerData.resources.ChangeMoneyAtMouse(refund, ResourceData.MoneyType.Building);
        }
    }

    /// <summary>Ghost walls along the line being dragged.</summary>
    private void ShowPreview(Coord from, Coord to) {
        ObjectSpec s = GetSpec();
        if (s == null || !CanShowPreview() || from == null || to == null) {
            return;
        }
        Model model = ModelThread.model;
        int angle = Mathf.Abs(to.m - from.m) >= Mathf.Abs(to.n - from.n) ? 0 : 90;
        VOManager p = preview;
        Decorate(() => {
            foreach (Coord c in CoordsInLine(from, to)) {
                ObjectData host;
                if (PlaceTool.CanPlace(model, s, c, angle, null, out host) == null && host == null) {
                    p.PlaceVO(s, c, angle);
                }
            }
            p.Finish();
        });
    }
}
