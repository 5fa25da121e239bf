/*
 * Computes the coordinates an object's attraction covers, flooding by range from its map's 'x'
 * cells with 'v' cells as angled edges. Load must run first, since it stores the spec that every
 * lookup reads.
 */
using System.Collections.Generic;

public class AttractionSpec : AbstractObjectSpec {
    ObjectSpec spec;
    public int range = 1;
    public bool limit1Visit; // true if an actor may only visit once
    public bool manualReservation; 

    public override void Load(ObjectSpec spec) {
        spec.RegisterGet<Coord, int, Model, IEnumerable<Coord>>(this, Events.GetHighlightCoords, GetHighlightCoords);
        this.spec = spec;
    }

    public override void CreateData(ObjectData o) {
        // Existing attraction data is kept, so repeat calls do not reset it.
        if (o.attraction == null) o.attraction = new AttractionData();
    }

    internal IEnumerable<Coord> GetAttractionCoordsInternal(Coord pos, int angle, Model m, ObjectData self = null) {
        HashSet<Coord> cover = spec.map.GetCoords(angle, 'x', pos);
        HashSet<CoordAngle> edge = spec.map.GetCoordsWithAngle(angle, 'v', pos);
        IEnumerable<Coord> result = Coord.GetCoordsWithinRangeFlood(m, cover, edge, range, self);
        // The pooled sets are released only after the flood has used them.
        ExtensionMethods.ReturnToHashSetPool(cover);
        ExtensionMethods.ReturnToHashSetPool(edge);
        return result;
    }

    IEnumerable<Coord> GetHighlightCoords(Coord pos, int angle, Model m) {
        // Objects with uglyEquipment get null, not an empty sequence.
        if (spec.uglyEquipment != null) return null;
        return GetAttractionCoordsInternal(pos, angle, m);
    }
}
