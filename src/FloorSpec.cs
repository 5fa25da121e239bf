/*
 * Floor spec that attaches FloorData to new objects. When a visual object is edited at spec level,
 * it picks the checkerboard mesh variant from that object's position.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System;

[Serializable]
public class FloorSpec : AbstractObjectSpec
{
    ObjectSpec spec;
    public bool rotatable;

    public override void Load(ObjectSpec spec)
    {
        spec.RegisterDo<VisualObject>(this, EventsSpec.EditVisualObject, EditVisualObject);
        this.spec = spec;
    }

    public override void CreateData(ObjectData o)
    {
        if (o.floor == null) o.floor = new FloorData();
    }

    void EditVisualObject(VisualObject vo)
    {
        Coord coord = new Coord(vo.position);
        if (spec.fbx.selectMesh != null)
        {
            // Uses the same parity rule as FloorData, but without object data, so no pattern
            // override applies.
            spec.fbx.selectMesh.SelectMeshes(vo, new List<int>() { (coord.m + coord.n).Mod(2) }, new List<int>() { 0 });
        }
    }
}
