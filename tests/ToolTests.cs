using System.Linq;
using UnityEngine;
using Xunit;

public class ToolTests {
    [Fact]
    public void PlaceToolBuysATankAndDeleteToolSellsItBack() {
        var backbone = TestGame.StartSandbox();
        var model = ModelThread.model;
        int money = model.playerData.resources.money;

        PlaceTool.instance.SetSpec(backbone.store.allObjectSpecs["tank_2_2"]);
        TestGame.Use(PlaceTool.instance, new Coord(2, 2));
        Assert.True(Engine.RunUntil(() => model.GetObjectsBySpecId("tank_2_2").Count == 1 && model.playerData.resources.money < money, 300), "no tank was bought");
        var tank = model.GetObjectsBySpecId("tank_2_2").Single();
        Assert.True(tank.inGameWorld);
        int afterBuying = model.playerData.resources.money;

        // A second tank where the first stands is refused and costs nothing.
        TestGame.Use(PlaceTool.instance, new Coord(2, 2));
        Engine.RunUntil(() => false, 60);
        Assert.Single(model.GetObjectsBySpecId("tank_2_2"));
        Assert.Equal(afterBuying, model.playerData.resources.money);

        backbone.control.currentTool = DeleteTool.instance;
        TestGame.Use(DeleteTool.instance, new Coord(2, 2));
        Assert.True(Engine.RunUntil(() => !tank.isAlive && model.playerData.resources.money > afterBuying, 300), "the tank was not sold");
        Assert.Empty(model.GetObjectsBySpecId("tank_2_2"));
    }
}
