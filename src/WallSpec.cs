/*
 * Wall spec holding a carving-tool flag; CreateData gives an object a WallData only if it lacks
 * one.
 */
using UnityEngine;

public class WallSpec : AbstractObjectSpec
{
    public bool ignoresCarvingTools;
    public override void Load(ObjectSpec spec)
    {

    }

    public override void CreateData(ObjectData o)
    {
        if (o.wall == null)
            o.wall = new WallData();
    }
}
