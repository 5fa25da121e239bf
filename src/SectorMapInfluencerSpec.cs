/*
 * Configures an influencer's direction and range and computes the coords it affects. It takes the
 * spec map's '.' cells at the given angle and position and floods outward from them by range. The
 * same computation is registered as the spec's highlight-coords getter.
 */
using System.Collections.Generic;
using UnityEngine;

public class SectorMapInfluencerSpec : AbstractObjectSpec
{
    ObjectSpec spec;
    public int direction;
    public int range;

    public override void Load(ObjectSpec spec)
    {
        spec.RegisterGet<Coord, int, Model, IEnumerable<Coord>>(this, Events.GetHighlightCoords, GetInfluenceCoords);
        this.spec = spec;
    }

    public override void CreateData(ObjectData o)
    {
        // Creates the data child only when the object has none, so existing data is kept.
        if(o.sectorMapInfluencer == null)
        {
            o.sectorMapInfluencer = new SectorMapInfluencerData();
        }
    }

    public IEnumerable<Coord> GetInfluenceCoords(Coord pos, int angle, Model m)
    {
        // The map's coord set is handed back to its pool once the flood has produced the separate
        // result that is returned.
        HashSet<Coord> coords = spec.map.GetCoords(angle, '.', pos);
        var something = Coord.GetCoordsWithinRangeFlood(m, coords, range);
        coords.ReturnToHashSetPool();
        return something;
    }
}
