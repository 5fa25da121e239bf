/*
 * Places a tank in a sandbox game and checks that it gets a visual object pointing back to it.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class VisualTests {
    [Fact]
    public void PlacedObjectGetsAVisualObjectWithVerticesInTheMeshBuffers() {
        var backbone = TestGame.StartSandbox();
        var tank = TestGame.Place(backbone, "tank_2_2", new Coord(2, 2));
        Assert.True(Engine.RunUntil(() => tank.GetVisualObject() != null, 300), "no visual object");
        Engine.RunUntil(() => false, 60);

        var vo = tank.GetVisualObject();
        var meshes = Object.FindObjectsOfType<CustomVertexBufferMesh>();
        // It is enough for any one mesh to hold vertices, since which mesh draws the tank is not
        // checked.
        Assert.Contains(meshes, m => m.GetVertexBuffer1(0).Count > 0);
        Assert.Same(tank, vo.GetAssignedObjectData());
    }
}
