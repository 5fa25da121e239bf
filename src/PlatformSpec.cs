/*
 * Holds the isStairs flag that PlatformData uses for height and connection checks.
 */
using System;

[Serializable]
public class PlatformSpec : AbstractObjectSpec
{
    public bool isStairs;
    public override void Load(ObjectSpec spec) {
        
    }

    public override void CreateData(ObjectData o) {
        if (o.platform == null)
            o.platform = new PlatformData();
    }
}
