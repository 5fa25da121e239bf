using System.Linq;
using UnityEngine;
using Xunit;

public class VisualTests {
    [Fact]
    public void PlacedObjectGetsAVisualObjectWithVerticesInTheMeshBuffers() {
        var backbone = TestGame.StartSandbox();
        var model = ModelThread.model;
        PlaceTool.instance.SetSpec(backbone.store.allObjectSpecs["tank_2_2"]);
        PlaceTool.instance.MouseOver(new Coord(2, 2));
        PlaceTool.instance.MouseDownAt(new Coord(2, 2));
        PlaceTool.instance.MouseUpAt(new Coord(2, 2));
        Assert.True(Engine.RunUntil(() => model.GetObjectsBySpecId("tank_2_2").Count == 1, 300));
        var tank = model.GetObjectsBySpecId("tank_2_2").Single();
        Assert.True(Engine.RunUntil(() => tank.GetVisualObject() != null, 300), "no visual object");
        Engine.RunUntil(() => false, 60);

        var vo = tank.GetVisualObject();
        var meshes = Object.FindObjectsOfType<CustomVertexBufferMesh>();
        Assert.Contains(meshes, m => m.GetVertexBuffer1(0).Count > 0);
        Assert.Same(tank, vo.GetAssignedObjectData());
    }
}
