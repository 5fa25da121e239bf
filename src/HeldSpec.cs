/*
 * Configures held objects: a base offset, a walk-inside offset and whether they bob.
 */
using UnityEngine;

public class HeldSpec : AbstractObjectSpec {

    public Vector3 offset;
    public Vector3 walkInsideOffset;
    public bool doBob;

    override public void CreateData(ObjectData o) {
        if (o.contained.held==null) { o.contained.held = new HeldData(); }
    }

}
