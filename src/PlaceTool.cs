using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Buys and places objects of one spec: SetSpec chooses what (the build menu's buttons), a ghost
/// of it follows the mouse, the rotate keys turn it and each left click places one where it may
/// stand, paid for at the price CostData gives. Right click leaves the tool.
///
/// The static helpers (CanPlace, PutInWorld) are the placing rules that the tools which put
/// objects down share (carrying, platforms, partitions).
/// </summary>
public class PlaceTool : MouseTool {
    public static readonly PlaceTool instance = new PlaceTool();

    /// <summary>What is being placed; set while the tool is current.</summary>
    public ObjectSpec currentSpec;

    public int angle;

    /// <summary>
    /// Chooses the spec to place and makes this the current tool. A paint spec is applied with
    /// the paint tool instead.
    /// </summary>
    public void SetSpec(ObjectSpec spec) {
        if (spec != null && spec.paint != null) {
            PaintTool.instance.SetSpec(spec);
            return;
        }
        if (spec != currentSpec) {
            angle = 0;
        }
        currentSpec = spec;
        Control c = control;
        if (c != null && c.currentTool != this) {
            c.currentTool = this;
        }
        else {
            RefreshHover();
        }
    }

    public bool CurrentSpecHasSpec(string specName) {
        return currentSpec != null && currentSpec.HasSpec(specName);
    }

    protected override void Reset() {
        base.Reset();
        currentSpec = null;
        angle = 0;
    }

    public override void MouseOver(Coord c) {
        base.MouseOver(c);
        ObjectSpec spec = currentSpec;
        if (spec == null) {
            return;
        }
        ObjectData host;
        bool valid = CanPlace(ModelThread.model, spec, c, angle, null, out host) == null;
        if (CanShowPreview()) {
            ShowGhost(spec, c, angle, valid);
        }
        ShowChangeHover(valid ? host : null, null, spec);
    }

    public override void MouseDownAt(Coord c) {
        base.MouseDownAt(c);
        Place(c);
    }

    public override void Rotate(int degrees) {
        angle = NextAngle(currentSpec, angle, degrees);
        RefreshHover();
    }

    /// <summary>Buys an object of the current spec at the coord, on the model thread.</summary>
    public void Place(Coord c) {
        ObjectSpec spec = currentSpec;
        int a = angle;
        if (spec == null || c == null) {
            return;
        }
        ModelThread.Do(() => {
            PlaceModelThread(ModelThread.model, spec, c, a);
        });
    }

    /// <summary>
    /// Model thread: checks the place and the money, creates the object, puts it in the world and
    /// pays for it. The new object, or null when it could not be placed (the player is told why).
    /// </summary>
    public ObjectData PlaceModelThread(Model model, ObjectSpec spec, Coord c, int a) {
        if (model == null || spec == null) {
            return null;
        }
        ObjectData host;
        string reason = CanPlace(model, spec, c, a, null, out host);
        if (reason != null) {
            Notify(reason);
            return null;
        }
        int cost = model.costData.GetCost(spec, host);
        if (cost > 0 && !model.playerData.resources.HasMoney(cost)) {
            NotifyKey("notEnoughMoney");
            return null;
        }

        ObjectData o;
        if (host != null) {
            o = model.CreatePlaceableOnHostDirect(host, spec, false);
        }
        else {
            o = model.CreateObjectDataOnly(spec);
        }
        PutInWorld(model, o, c, a);

        model.playerData.resources.ChangeMoneyAt(-cost, c.ToVector(), model.costData.GetMoneyType(spec));
        return o;
    }

    #region Placing rules
    /// <summary>
    /// Model thread (the render thread reads it for the ghost). Null when an object of the spec may
    /// stand at the coord with the angle, otherwise the reason it may not. host is what it would be
    /// placed on, null for the floor. placing is the object itself when it exists already (carried),
    /// so that it is never in its own way.
    /// </summary>
    public static string CanPlace(Model model, ObjectSpec spec, Coord c, int a, ObjectData placing, out ObjectData host) {
        host = null;
        if (model == null || spec == null || c == null) {
            return Translate("cannotPlaceHere");
        }
        HostingSpec hosting = spec.hosting;

        // On an object: the one hosted on the coord first (a platform's top), then the one under it.
        string hostReason = null;
        if (hosting != null && hosting.hostedOn != null) {
            ObjectData under = model.GetImmobileObjectAtCoord(c);
            if (under != null) {
                ObjectData child = GetHostedChildAt(under, c);
                foreach (ObjectData candidate in new[] { child, under }) {
                    if (candidate == null || candidate == placing || candidate.hosting == null
                        || !hosting.CanBeHostedOnAtAll(candidate)) {
                        continue;
                    }
                    string why = CanPlaceOnHost(model, spec, c, a, placing, candidate);
                    if (why == null) {
                        host = candidate;
                        return null;
                    }
                    if (hostReason == null) {
                        hostReason = why;
                    }
                }
            }
        }

        bool floorAllowed = hosting == null || hosting.hostedOn == null || hosting.hostedOn.Contains("floor");
        if (!floorAllowed) {
            return hostReason ?? Translate("cannotPlaceHere");
        }
        string floorReason = CanPlaceOnFloor(model, spec, c, a, placing);
        if (floorReason != null && hostReason != null) {
            return hostReason;
        }
        return floorReason;
    }

    private static string CanPlaceOnHost(Model model, ObjectSpec spec, Coord c, int a, ObjectData placing, ObjectData host) {
        HostingSpec hosting = spec.hosting;
        if (hosting.limitPerHost > 0) {
            int count = 0;
            foreach (ObjectData other in host.hosting.GetObjectsHostedOnMe()) {
                if (other != placing && other.specId == spec.id) {
                    count++;
                }
            }
            if (count >= hosting.limitPerHost) {
                return Translate("limitPerHostReached");
            }
        }

        string why = null;
        if (spec.immobile == null || !HasTiles(spec)) {
            // What moves about inside its host (an animal in a tank) takes no tile of it.
            return hosting.CanBeHostedOn(host, placing, null, ref why) ? null : (why ?? Translate("cannotPlaceHere"));
        }
        foreach (Coord x in spec.map.CycleCoords(a, 'x', c)) {
            if (model.GetImmobileObjectAtCoord(x) != host) {
                return Translate("cannotPlaceHere");
            }
            if (!hosting.CanBeHostedOn(host, placing, x, ref why)) {
                return why ?? Translate("cannotPlaceHere");
            }
        }
        return null;
    }

    private static string CanPlaceOnFloor(Model model, ObjectSpec spec, Coord c, int a, ObjectData placing) {
        if (spec.immobile == null || !HasTiles(spec)) {
            return model.IsFloor(c) ? null : Translate("cannotPlaceHere");
        }
        Dictionary<Coord, ObjectData> walls = GetWallsByCoord(model);
        foreach (Coord x in spec.map.CycleCoords(a, new[] { 'x', '.' }, c)) {
            if (!model.IsFloor(x)) {
                return Translate("cannotPlaceHere");
            }
            ObjectData occupier = model.GetImmobileObjectAtCoord(x);
            if (occupier != null && occupier != placing) {
                return Translate("cannotPlaceHere");
            }
            ObjectData wall;
            if (walls.TryGetValue(x, out wall) && wall != placing) {
                return Translate("cannotPlaceHere");
            }
        }
        return null;
    }

    private static bool HasTiles(ObjectSpec spec) {
        return spec.map != null && spec.map.mapCoords != null && spec.map.Count('x') > 0;
    }

    /// <summary>
    /// Model thread: the object, already on its host if it has one, goes to the coord and into the
    /// world. While the scene shows the game, its visual stretches in (GameScene.AnimateInPlaceable
    /// gives it the visual at the end); otherwise it gets its visuals at once.
    /// </summary>
    public static void PutInWorld(Model model, ObjectData o, Coord c, int a) {
        if (o.inGameWorld) {
            o.Do(Events.PlaceAtCoordWithAngle, c, a);
            return;
        }
        ObjectSpec spec = o.GetSpec();
        Backbone b = backbone;
        bool animate = model.assignedToScene && b != null && b.gameScene != null && o.immobile != null
            && spec.hosting != null && spec.hosting.hostedOn != null;
        if (!animate) {
            model.PlaceObjectAtCoordWithAngle(o, c, a);
            return;
        }
        o.Do(Events.PlaceAtCoordWithAngle, c, a);
        o.AddToGameWorld(false);
        Model.PlaceInfo info = new Model.PlaceInfo();
        info.heightOffset = o.Get<Vector3>(Events.GetPosition).y;
        GameScene scene = b.gameScene;
        RenderThread.Do(() => {
            scene.AnimateInPlaceable(c, o, a, info);
        });
    }

    /// <summary>
    /// The angle after turning by degrees, for a spec that turns (its immobile part says how far:
    /// the wrap angle).
    /// </summary>
    public static int NextAngle(ObjectSpec spec, int current, int degrees) {
        if (spec == null || !spec.GetWithDefault<bool>(EventsSpec.IsRotatable, false)) {
            return current;
        }
        int wrap = spec.GetWithDefault<int>(EventsSpec.GetWrapAngle, 360);
        if (wrap <= 0) {
            wrap = 360;
        }
        return Utility.Mod(current + degrees, wrap);
    }
    #endregion
}
