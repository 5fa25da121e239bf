/*
 * Wall behaviour for an object: registers a pick-up check that always returns the key
 * cannotPickUpWalls, and exposes the spec's carving-tool flag.
 */
using UnityEngine;

public class WallData : ObjectDataChild
{
    private WallSpec spec;

    public override void RegisterCallbacks()
    {
        o.PickUpChecks += PickUpCheck;
        spec = o.GetSpec().wall;
    }

    private string PickUpCheck()
    {
        return "cannotPickUpWalls";
    }

    public bool IgnoresCarvingTools()
    {
        return spec.ignoresCarvingTools ;
    }
}
