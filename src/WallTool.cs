using System.Collections.Generic;

/// <summary>
/// Fills floor back in (the build window's fill-in button): a left-button drag marks a rectangle,
/// and on release every floor tile of it that nothing stands on goes. Where the removed floor
/// borders the floor that stays, a wall closes it off; walls left with no floor beside them go;
/// the rest is shown as a wall fading away. While the scene shows the game, GameScene.AnimateInWalls
/// shows the new walls and gives them to the model (see AreaTool).
/// </summary>
public class WallTool : AreaTool {
    public static readonly WallTool instance = new WallTool();

    /// <summary>
    /// Model thread: takes the tiles out of the model, removes the walls left alone and hands the
    /// new walls to the scene (or, with no scene, to the model at once). False when nothing changed.
    /// </summary>
    protected override bool EditModelThread(Model model, List<Coord> area) {
        if (model == null) {
            return false;
        }
        HashSet<Coord> removeSet = GetRemovableTiles(model, area);
        if (removeSet.Count == 0) {
            return false;
        }
        if (removeSet.Count >= model.floorObjectByCoord.Count) {
            NotifyKey("cannotRemoveAllFloor");
            return false;
        }

        foreach (Coord c in removeSet) {
            ObjectData tile;
            if (model.floorObjectByCoord.TryGetValue(c, out tile)) {
                model.RemoveObject(tile);
            }
        }
        foreach (Coord c in removeSet) {
            // Floor objects don't give their cells back when removed.
            model.floorObjectByCoord.Remove(c);
            model.pathfinding.SetCoordToFloor(c, false);
        }
        model.playerData.zoneManager.RemoveCoordsFromAllZones(removeSet);

        Dictionary<Coord, ObjectData> walls = GetWallsByCoord(model);
        HashSet<CoordVisualObject> addWalls = new HashSet<CoordVisualObject>();
        HashSet<Coord> addRemoveWalls = new HashSet<Coord>();
        HashSet<Coord> wallsToCheck = new HashSet<Coord>();
        foreach (Coord c in removeSet) {
            if (!walls.ContainsKey(c) && BordersFloor(model, c)) {
                addWalls.Add(new CoordVisualObject(c));
            }
            else {
                addRemoveWalls.Add(c);
            }
            foreach (Coord n in c.neighbours) {
                if (walls.ContainsKey(n)) {
                    wallsToCheck.Add(n);
                }
            }
        }
        foreach (Coord c in wallsToCheck) {
            ObjectData wall = walls[c];
            if (!BordersFloor(model, c) && !wall.wall.IgnoresCarvingTools()) {
                model.RemoveObject(wall);
            }
        }

        ShowEdit(model, scene => {
            scene.AnimateInWalls(addWalls, addRemoveWalls, new HashSet<VisualObject>());
        }, () => {
            model.AssignVisualObjectsToWalls(addWalls);
        });
        return true;
    }

    /// <summary>
    /// The floor cells of the area that can go: nothing stands on them, no one walks there, and the
    /// floor object there lies wholly inside the area.
    /// </summary>
    private static HashSet<Coord> GetRemovableTiles(Model model, List<Coord> area) {
        HashSet<Coord> areaSet = new HashSet<Coord>(area);
        HashSet<Coord> occupiedByFree = new HashSet<Coord>();
        foreach (ObjectData free in model.CycleObjectsByHasSpec("free")) {
            if (free.inGameWorld) {
                Coord c = free.Get<Coord>(Events.GetPositionCoord);
                if (c != null) {
                    occupiedByFree.Add(c);
                }
            }
        }
        HashSet<Coord> removable = new HashSet<Coord>();
        foreach (Coord c in area) {
            ObjectData tile;
            if (!model.floorObjectByCoord.TryGetValue(c, out tile) || model.GetImmobileObjectAtCoord(c) != null
                || occupiedByFree.Contains(c)) {
                continue;
            }
            bool whole = true;
            if (tile.map != null) {
                foreach (Coord x in tile.map.CycleWorldCoords('x')) {
                    if (!areaSet.Contains(x)) {
                        whole = false;
                        break;
                    }
                }
            }
            if (whole) {
                removable.Add(c);
            }
        }
        return removable;
    }

    private static bool BordersFloor(Model model, Coord c) {
        foreach (Coord n in c.neighbours) {
            if (model.IsFloor(n)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>Ghost walls show the floor that the drag would fill in.</summary>
    protected override string PreviewSpecId {
        get { return "wall"; }
    }

    protected override bool WouldChange(Model model, Coord c) {
        return model.IsFloor(c) && model.GetImmobileObjectAtCoord(c) == null;
    }
}
