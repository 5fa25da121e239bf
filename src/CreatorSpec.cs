/*
 * Holds what to create, its two-value period range and how many, and creates CreatorData.
 */
using SimpleJSON;
using UnityEngine;

public class CreatorSpec : AbstractObjectSpec {
    public string creates;
    public int[] period;
    public int count;

    public override void CreateData(ObjectData o) {
        if (o.creator == null) o.creator = new CreatorData();
    }

}
