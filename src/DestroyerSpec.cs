/*
 * Holds the zone character and the spec id to destroy, and creates DestroyerData.
 */
using SimpleJSON;
using UnityEngine;

public class DestroyerSpec : AbstractObjectSpec {
    public char destroyZone;
    public string destroys;

    public override void CreateData(ObjectData o) {
        if (o.destroyer == null) o.destroyer = new DestroyerData();
    }
}
