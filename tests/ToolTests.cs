/*
 * Buys a tank with the place tool in a sandbox game and checks the money drops. A second placement
 * on the same cell must be refused at no cost. The delete tool then sells the tank, so money rises
 * and no tank of that spec is left.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ToolTests {
    [Fact]
    public void PlaceToolBuysATankAndDeleteToolSellsItBack() {
        var backbone = TestGame.StartSandbox();
        var model = ModelThread.model;
        int money = model.playerData.resources.money;

        var tank = TestGame.Place(backbone, "tank_2_2", new Coord(2, 2));
        Assert.True(Engine.RunUntil(() => tank.inGameWorld && model.playerData.resources.money < money, 300), "no tank was bought");
        int afterBuying = model.playerData.resources.money;

        // A second tank where the first stands is refused and costs nothing.
        TestGame.Use(PlaceTool.instance, new Coord(2, 2));
        // A refused placement changes nothing that can be waited for, so this runs a fixed 60
        // frames before checking.
        Engine.RunUntil(() => false, 60);
        Assert.Single(TestGame.Read(() => model.GetObjectsBySpecId("tank_2_2")));
        Assert.Equal(afterBuying, model.playerData.resources.money);

        backbone.control.currentTool = DeleteTool.instance;
        TestGame.Use(DeleteTool.instance, new Coord(2, 2));
        Assert.True(Engine.RunUntil(() => !tank.isAlive && model.playerData.resources.money > afterBuying, 300), "the tank was not sold");
        Assert.Empty(TestGame.Read(() => model.GetObjectsBySpecId("tank_2_2")));
    }
}
