/*
 * Pushes an object's influence onto the pathfinding sector map. After load, and whenever the
 * sector map is updated, every coord the spec reports around the object's position and angle
 * receives the spec's direction rotated by that angle.
 */
using UnityEngine;

public class SectorMapInfluencerData : ObjectDataChild
{
    SectorMapInfluencerSpec spec;

    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.SectorMapUpdated, SectorMapUpdated);
        o.RegisterDo(this, Events.PostLoad, PostLoad);

        // The spec is cached here, and the registered handlers read it when they run later.
        spec = o.GetSpec().sectorMapInfluencer;
    }

    private void PostLoad()
    {
        SectorMapUpdated();
    }

    private void SectorMapUpdated()
    {
        Coord centre = o.Get<Coord>(Events.GetPositionCoord);
        int angle = o.Get<int>(Events.GetAngle);
        foreach (Coord coord in spec.GetInfluenceCoords(centre, angle, o.model))
        {
            try
            {
                // The direction is rotated by the object's angle and reduced mod 360. For example,
                // direction 270 at angle 180 gives 450 mod 360 = 90. A coord whose sector lookup
                // throws is logged and skipped.
                o.model.pathfinding.sectorMap.GetSectorForCoord(coord).AddInfluenceDirection(Utility.Mod(spec.direction + angle, 360));
            }
            catch (System.Exception)
            {
                Debug.LogError("Could not find sector for coord for SectoMap Influencer.");
                continue;
            }
        }
    }
}
