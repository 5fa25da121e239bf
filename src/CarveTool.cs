using System.Collections.Generic;

/// <summary>
/// Expands the floor: a left-button drag marks a rectangle, and on release every cell of it that
/// isn't floor yet (and isn't a wall that carving leaves alone) becomes a floor tile, at a tile's
/// price each. New floor must touch the old. Walls on the new tiles go, and new walls close the
/// new floor in. While the scene shows the game, GameScene.AnimateInTiles shows it happen and
/// gives the model its new tiles and walls at the end (see AreaTool).
/// </summary>
public class CarveTool : AreaTool {
    public static readonly CarveTool instance = new CarveTool();

    private const string TileSpecId = "tile";

    public override void MouseDownAt(Coord c) {
        base.MouseDownAt(c);
        if (!busy) {
            ShowPreview(c, c);
        }
    }

    /// <summary>
    /// Model thread: works out the tiles and walls, pays, and hands the edit to the scene (or, with
    /// no scene, to the model at once). False when nothing was carved.
    /// </summary>
    protected override bool EditModelThread(Model model, List<Coord> area) {
        if (model == null) {
            return false;
        }
        Dictionary<Coord, ObjectData> walls = GetWallsByCoord(model);
        List<Coord> newTiles = GetNewTiles(model, area, walls);
        if (newTiles.Count == 0) {
            return false;
        }
        if (!TouchesFloor(model, newTiles)) {
            NotifyKey("mustExpandFromFloor");
            return false;
        }
        int cost = newTiles.Count * model.costData.GetCost(TileSpecId);
        if (cost > 0 && !model.playerData.resources.HasMoney(cost)) {
            NotifyKey("notEnoughMoney");
            return false;
        }

        HashSet<Coord> newTileSet = new HashSet<Coord>(newTiles);
        List<Coord> removeWalls = new List<Coord>();
        List<VisualObject> removeWallsVOs = new List<VisualObject>();
        // Where there was no wall, one is shown and shrunk away, as if the rock were cut out.
        List<Coord> addRemoveWalls = new List<Coord>();
        foreach (Coord c in newTiles) {
            ObjectData wall;
            if (walls.TryGetValue(c, out wall)) {
                removeWalls.Add(c);
                VisualObject vo = wall.GetVisualObject();
                if (vo != null) {
                    removeWallsVOs.Add(vo);
                }
            }
            else {
                addRemoveWalls.Add(c);
            }
        }
        List<Coord> newWalls = new List<Coord>();
        HashSet<Coord> seen = new HashSet<Coord>();
        foreach (Coord c in newTiles) {
            foreach (Coord n in c.neighbours) {
                if (!newTileSet.Contains(n) && !model.IsFloor(n) && !walls.ContainsKey(n) && seen.Add(n)) {
                    newWalls.Add(n);
                }
            }
        }

        model.playerData.resources.ChangeMoneyAtMouse(-cost, ResourceData.MoneyType.Building);

        ShowEdit(model, scene => {
            scene.AnimateInTiles(newTiles, newWalls, addRemoveWalls, removeWalls, removeWallsVOs);
        }, () => {
            model.CreateNewTilesAndWallsAssignVisuals(newTiles, newWalls, removeWalls, new List<VisualObject>(), new List<VisualObject>());
        });
        return true;
    }

    /// <summary>The cells of the area that can become floor.</summary>
    private static List<Coord> GetNewTiles(Model model, List<Coord> area, Dictionary<Coord, ObjectData> walls) {
        List<Coord> newTiles = new List<Coord>();
        foreach (Coord c in area) {
            if (model.IsFloor(c) || model.GetImmobileObjectAtCoord(c) != null) {
                continue;
            }
            ObjectData wall;
            if (walls.TryGetValue(c, out wall) && wall.wall.IgnoresCarvingTools()) {
                continue;
            }
            newTiles.Add(c);
        }
        return newTiles;
    }

    /// <summary>Whether some new tile shares a side with the floor there is.</summary>
    private static bool TouchesFloor(Model model, List<Coord> newTiles) {
        foreach (Coord c in newTiles) {
            foreach (Coord n in c.NonDiagonalAdjacents()) {
                if (model.IsFloor(n)) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>Ghost tiles show the cells that the drag would carve.</summary>
    protected override string PreviewSpecId {
        get { return TileSpecId; }
    }

    protected override bool WouldChange(Model model, Coord c) {
        return !model.IsFloor(c) && model.GetImmobileObjectAtCoord(c) == null;
    }
}
