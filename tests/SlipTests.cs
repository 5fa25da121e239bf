/*
 * Checks unrelated behaviours of a sandbox game and of the main menu, one per test. Drag replays
 * hover, press, hover and release on a tool in that order. Place puts an object on the running
 * game's Backbone and lets 60 frames pass before returning it. The tests set tools directly or run
 * work on the model thread through ModelThread.Do, then wait for the result with Engine.RunUntil.
 * Some cover moving and sand, zones under new walls, the first start's language, menu tabs after
 * returning, and repair by staff with the toolbox.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class SlipTests {
    /// <summary>
    /// Each tool sees the same order of events a real drag would give: the start cell is hovered
    /// before the press, and the end cell before the release.
    /// </summary>
    static void Drag(MouseTool tool, Coord from, Coord to) {
        tool.MouseOver(from);
        tool.MouseDownAt(from);
        tool.MouseOver(to);
        tool.MouseUpAt(to);
    }

    static ObjectData Place(string specId, Coord c) {
        var placed = TestGame.Place(Backbone.instance, specId, c);
        // The 60 frames after placing let the game take the new object in before the caller uses
        // it.
        Engine.RunUntil(() => false, 60);
        return placed;
    }

    [Fact]
    public void AMoveEndsOnTheMoveToolAndSandSetsTheTanksSand() {
        var backbone = TestGame.StartSandbox();
        var model = ModelThread.model;
        var tank = Place("tank_2_2", new Coord(2, 2));

        backbone.control.currentTool = MoveTool.instance;
        TestGame.Use(MoveTool.instance, new Coord(2, 2));
        // Using the move tool on the tank picks it up and switches the current tool to CarryTool.
        Assert.True(Engine.RunUntil(() => backbone.control.currentTool == CarryTool.instance, 300), "nothing was picked up");
        TestGame.Use(CarryTool.instance, new Coord(5, 3));
        Assert.True(Engine.RunUntil(() => tank.inGameWorld, 300), "the tank was not put down");
        Engine.RunUntil(() => false, 30);
        // After the put-down, the current tool goes back to the move tool and not to no tool.
        Assert.Same(MoveTool.instance, backbone.control.currentTool);

        // The sand takes itself away once in the tank, and leaves its sand there.
        PlaceTool.instance.SetSpec(backbone.store.allObjectSpecs["sand"]);
        TestGame.Use(PlaceTool.instance, new Coord(5, 3));
        Assert.True(Engine.RunUntil(() => tank.tank.sandTexture == "sand", 300), "the tank's sand was not set");
        Assert.True(Engine.RunUntil(() => TestGame.Read(() => model.GetObjectsBySpecId("sand").Count) == 0, 60), "the sand stayed");
        // The per-spec count of objects in the game world must also have dropped to 0.
        Assert.Equal(0, model.objectsInGameWorldCounts["sand"]);
    }

    [Fact]
    public void FillingInFloorTakesItsCellsOutOfZones() {
        var backbone = TestGame.StartSandbox();
        var model = ModelThread.model;
        Zone zone = null;
        // The zone is made on the model thread, so the test waits until the lambda has assigned
        // it.
        ModelThread.Do(() => zone = model.playerData.zoneManager.CreateZone());
        Assert.True(Engine.RunUntil(() => zone != null, 60));
        ZoneTool.instance.SetCurrentZone(zone);
        backbone.control.currentTool = ZoneTool.instance;
        // The drag covers (6,4), (6,5), (7,4) and (7,5), which gives the 4 coords checked next.
        Drag(ZoneTool.instance, new Coord(6, 4), new Coord(7, 5));
        Assert.True(Engine.RunUntil(() => zone.coords.Count == 4, 60), "the zone was not drawn");

        backbone.control.currentTool = WallTool.instance;
        // Walling (7,4) to (7,5) fills in two of those cells, leaving only (6,4) and (6,5) in the
        // zone.
        Drag(WallTool.instance, new Coord(7, 4), new Coord(7, 5));
        Assert.True(Engine.RunUntil(() => !model.IsFloor(new Coord(7, 5)), 300), "the floor was not filled in");
        Engine.RunUntil(() => false, 30);
        Assert.DoesNotContain(new Coord(7, 4), zone.coords);
        Assert.Equal(2, zone.coords.Count);
    }

    [Fact]
    public void AFirstStartShowsItsLanguage() {
        var log = new StringWriter();
        var error = Console.Error;
        // Console error output is captured during the start and restored in finally, even if the
        // start throws.
        Console.SetError(log);
        Backbone backbone;
        try {
            backbone = TestGame.StartToMainMenu();
        }
        finally {
            Console.SetError(error);
        }
        // A first start must not print any "String not found" error.
        Assert.DoesNotContain("String not found", log.ToString());
        var dropdown = TestGame.Field<DropdownWrapper>(TestGame.Field<OptionsTab>(backbone.mainMenu, "optionsTab").generalOptions, "languageDropdown");
        Assert.Equal("English", dropdown.label.text.text);
    }

    [Fact]
    public void MenuTabsShowOnePageAfterComingBack() {
        var backbone = TestGame.StartSandbox();
        var menu = backbone.mainMenu;

        // Leaving the game (Escape), then New game -> Sandbox: one click shows the sandbox tab.
        backbone.AutosaveThenGotoMenu(true);
        Engine.RunUntil(() => false, 120);
        TestGame.Click(TestGame.Field<UIObject>(menu, "newGameButton"));
        Engine.RunUntil(() => false, 60);
        TestGame.Click(TestGame.Field<UIObject>(menu, "sandbox"));
        Engine.RunUntil(() => false, 30);
        // Exactly the sandbox tab shows, and the campaign tab stays hidden.
        Assert.True(menu.newGameTab.sandbox.gameObject.activeSelf);
        Assert.False(menu.newGameTab.campaign.gameObject.activeSelf);

        // Options, left from Sound and opened again, shows the General page alone.
        TestGame.Click(TestGame.Field<UIObject>(menu, "returnButton"));
        Engine.RunUntil(() => false, 60);
        TestGame.Click(TestGame.Field<UIObject>(menu, "optionsButton"));
        Engine.RunUntil(() => false, 60);
        TestGame.Click(TestGame.Field<UIObject>(menu, "soundButton"));
        Engine.RunUntil(() => false, 30);
        TestGame.Click(TestGame.Field<UIObject>(menu, "returnButton"));
        Engine.RunUntil(() => false, 60);
        TestGame.Click(TestGame.Field<UIObject>(menu, "optionsButton"));
        Engine.RunUntil(() => false, 60);
        var options = TestGame.Field<OptionsTab>(menu, "optionsTab");
        Assert.True(options.generalOptions.gameObject.activeSelf);
        Assert.False(options.soundOptions.gameObject.activeSelf);
    }

    [Fact]
    public void StaffWithTheToolboxRepairAFilter() {
        var backbone = TestGame.StartSandbox();
        var model = ModelThread.model;
        Place("tank_2_2", new Coord(1, 3));
        var filter = Place("filter", new Coord(1, 3));
        var shelf = Place("toolShelf", new Coord(6, 3));
        // A new tool shelf holds one 15_toolbox item.
        Assert.Equal(1, shelf.itemBox.GetContents("15_toolbox"));

        TestGame.Hire(backbone, "fixing");
        TestGame.Click(backbone.gameUI.gameBar.dateAndTimeControls);
        TestGame.Click(backbone.gameUI.gameBar.fastForwardButton);
        // Setting the breakdown tick to one tick in the past makes the filter break down on the
        // next tick.
        ModelThread.Do(() => filter.chemistry.breakdownOnTick = model.tickNumber - 1);
        Assert.True(Engine.RunUntil(() => filter.chemistry.BrokenDown(), 300), "the filter did not break down");
        // Up to 6000 frames are allowed for a fixer to fetch the toolbox and repair the filter.
        Assert.True(Engine.RunUntil(() => !filter.chemistry.BrokenDown(), 6000), "the filter was not repaired");
    }
}
