/*
 * Creates DoorData for an object whose spec has a door section.
 */
using SimpleJSON;
using UnityEngine;

public class DoorSpec : AbstractObjectSpec {
    public override void CreateData(ObjectData o) {
        if (o.door == null) o.door = new DoorData();
    }
}
