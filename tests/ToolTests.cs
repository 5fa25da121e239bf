using System.Linq;
using UnityEngine;
using Xunit;

public class ToolTests {
    static void Click(MouseTool tool, Coord c) {
        tool.MouseOver(c);
        tool.MouseDownAt(c);
        tool.MouseUpAt(c);
    }

    [Fact]
    public void PlaceToolBuysATankAndDeleteToolSellsItBack() {
        var backbone = TestGame.StartSandbox();
        var model = ModelThread.model;
        int money = model.playerData.resources.money;

        PlaceTool.instance.SetSpec(backbone.store.allObjectSpecs["tank_2_2"]);
        Click(PlaceTool.instance, new Coord(2, 2));
        Assert.True(Engine.RunUntil(() => model.GetObjectsBySpecId("tank_2_2").Count == 1 && model.playerData.resources.money < money, 300), "no tank was bought");
        var tank = model.GetObjectsBySpecId("tank_2_2").Single();
        Assert.True(tank.inGameWorld);
        int afterBuying = model.playerData.resources.money;

        // A second tank where the first stands is refused and costs nothing.
        Click(PlaceTool.instance, new Coord(2, 2));
        Engine.RunUntil(() => false, 60);
        Assert.Single(model.GetObjectsBySpecId("tank_2_2"));
        Assert.Equal(afterBuying, model.playerData.resources.money);

        backbone.control.currentTool = DeleteTool.instance;
        Click(DeleteTool.instance, new Coord(2, 2));
        Assert.True(Engine.RunUntil(() => !tank.isAlive && model.playerData.resources.money > afterBuying, 300), "the tank was not sold");
        Assert.Empty(model.GetObjectsBySpecId("tank_2_2"));
    }
}
