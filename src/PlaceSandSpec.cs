/*
 * Holds the sand texture name that PlaceSandData applies to its host tank on removal.
 */
using System;

[Serializable]
public class PlaceSandSpec : AbstractObjectSpec
{
    public string setSandTexture;
    public override void Load(ObjectSpec spec) {
        
    }

    public override void CreateData(ObjectData o) {
        if (o.placeSand == null)
            o.placeSand = new PlaceSandData();
    }
}
