/*
 * Drives a fresh sandbox through the build window's buttons and tools and then checks the model:
 * an animal picked up to place, a wall built and painted, a paint made the default, stairs and a
 * platform that open a path to a tall tank, and a pump piped to two tanks. Each test acts as a
 * player would, through TestGame.Click and TestGame.Use, and then polls with Engine.RunUntil,
 * mostly for up to 300 frames, because the model does not change at once. OpenBuildButton is
 * shared with FacilityTests for reaching a spec's button.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class BuildingTests {
    // Opens a category of the build window, picks its tag and returns the button of the spec.
    internal static ObjectInfoButton OpenBuildButton(Backbone backbone, string category, string tag, string specId) {
        BuildWindow window = backbone.gameUI.buildWindow;
        // The category toggle is looked up by its field name as a string, so renaming that field
        // in BuildWindow fails here at run time and not at compile time.
        TestGame.Click(TestGame.Field<FlatImageToggleButton>(window, category));
        PlaceButtonGrid grid = window.placeButtonGrid;
        // The list is fetched once and then polled by reference, so the wait can only end if the
        // grid fills this same list object; a timeout names the missing tag and category.
        var tags = TestGame.Field<List<string>>(grid, "currentTags");
        Assert.True(Engine.RunUntil(() => tags.Contains(tag), 300), "no " + tag + " in " + category);
        // The toggle is picked by the tag's index, so currentToggles must line up one to one with
        // currentTags; a tag at index 2 of currentTags clicks the third toggle.
        TestGame.Click(TestGame.Field<List<FlatTextToggleButton>>(grid, "currentToggles")[tags.IndexOf(tag)]);
        var buttons = TestGame.Field<List<ObjectInfoButton>>(grid, "currentButtons");
        // The buttons appear only after the tag click has been handled, so there is a second wait;
        // without it, First would throw when the spec has no button yet.
        Assert.True(Engine.RunUntil(() => buttons.Any(b => b.spec.id == specId), 300), "no button for " + specId);
        return buttons.First(b => b.spec.id == specId);
    }

    // The livestock button lists the animals unlocked at the start; a click picks one up to place.
    [Fact]
    public void LivestockButtonListsTheAnimals() {
        var backbone = TestGame.StartSandbox();
        // The spec's button is clicked, and the next line checks PlaceTool's spec by its id, not
        // by reference.
        TestGame.Click(OpenBuildButton(backbone, "livestockButton", "fish", "clownfish"));
        Assert.Equal("clownfish", PlaceTool.instance.currentSpec.id);
    }

    // Builds a partition wall with the walls button and paints it with the build window's paint.
    [Fact]
    public void PaintToolPaintsAWall() {
        var backbone = TestGame.StartSandbox();
        var model = ModelThread.model;
        TestGame.Click(backbone.gameUI.buildWindow.wallTool);
        // Checking the tool before Use keeps a failed tool switch apart from a failed build.
        Assert.Same(PartitionTool.instance, backbone.control.currentTool);
        TestGame.Use(PartitionTool.instance, new Coord(6, 3));
        ObjectData wall = null;
        // The assignment inside the condition keeps the last wall that was read for the steps
        // below; SingleOrDefault throws if there is more than one partition. The wall must also be
        // in the world with theme_1, so the later change to theme_2 is a real change.
        Assert.True(Engine.RunUntil(() => (wall = TestGame.Read(() => model.GetObjectsBySpecId("partition").SingleOrDefault())) != null && wall.inGameWorld && wall.paintable.theme == "theme_1", 300), "no wall was built");

        // The paint is reached through the layout category's paint tag.
        TestGame.Click(OpenBuildButton(backbone, "layoutButton", "paint", "paint_theme_2"));
        Assert.Same(PaintTool.instance, backbone.control.currentTool);
        // Money is read after the tool switch and before Use, so the drop checked at the end can
        // only come from the painting.
        int money = model.playerData.resources.money;
        TestGame.Use(PaintTool.instance, new Coord(6, 3));
        Assert.True(Engine.RunUntil(() => wall.paintable.theme == "theme_2", 300), "the wall was not painted");
        Assert.True(model.playerData.resources.money < money);
    }

    // A right click on a paint's button makes its theme the default, and its button says so.
    [Fact]
    public void RightClickOnAPaintMakesItTheDefault() {
        var backbone = TestGame.StartSandbox();
        var model = ModelThread.model;
        var button = OpenBuildButton(backbone, "layoutButton", "paint", "paint_theme_2");
        // The event is built by hand with the Right button and sent straight to the button's click
        // handler through ExecuteEvents, because the right-click path is what is under test.
        var right = new PointerEventData(null) { button = PointerEventData.InputButton.Right };
        ExecuteEvents.Execute(button.gameObject, right, ExecuteEvents.pointerClickHandler);
        Assert.True(Engine.RunUntil(() => model.defaultTheme == "theme_2", 300), "the default paint did not change");
        // The right click changes the default without taking up PaintTool.
        Assert.NotSame(PaintTool.instance, backbone.control.currentTool);

        var buttons = TestGame.Field<List<ObjectInfoButton>>(backbone.gameUI.buildWindow.placeButtonGrid, "currentButtons");
        // Reads the text of the TextWrapper field named cost on the button with the given spec id;
        // First throws if no button has that id.
        string Cost(string id) => TestGame.Field<TextWrapper>(buttons.First(b => b.spec.id == id), "cost").text.text;
        // Any is checked before Cost, so && stops short and First cannot throw while the grid has
        // no such button.
        Assert.True(Engine.RunUntil(() => buttons.Any(b => b.spec.id == "paint_theme_2") && Cost("paint_theme_2") == SS.Get("defaultPaint"), 300), "the button does not show the default");
        // The cost field of the other paint is empty, so only the default carries the label.
        Assert.Equal(string.Empty, Cost("paint_theme_1"));
    }

    // A tall tank is reached only from a platform at its side, and the platform only by the end of
    // stairs, not by their side.
    [Fact]
    public void StairsAndAPlatformReachATallTank() {
        var backbone = TestGame.StartSandbox();
        var model = ModelThread.model;
        TestGame.Click(OpenBuildButton(backbone, "tankButton", "tank", "tankTall_2_2"));
        TestGame.Use(PlaceTool.instance, new Coord(2, 2));
        ObjectData tank = null;
        Assert.True(Engine.RunUntil(() => (tank = TestGame.Read(() => model.GetObjectsBySpecId("tankTall_2_2").SingleOrDefault())) != null && tank.inGameWorld, 300), "no tank was bought");
        // The arguments 'c' and true are passed as they stand; right after the tank is bought,
        // IsAccessibleCoord returns false for them.
        Assert.False(tank.map.IsAccessibleCoord('c', true));

        var platformSide = new Coord(1, 2);
        TestGame.Click(backbone.gameUI.buildWindow.platformTool);
        TestGame.Use(PlatformTool.instance, platformSide);
        // A height level of 2 at the platform's coordinate is the sign that the platform was
        // built.
        Assert.True(Engine.RunUntil(() => model.pathfinding.GetHeightLevel(platformSide) == 2, 300), "no platform was built");
        Assert.True(tank.map.IsAccessibleCoord('c', true));
        var floor = new Coord(0, 5);
        // The floor coordinate (0, 5) is used for this same path query again after each set of
        // stairs; with no stairs, no path is found within 200.
        Assert.Null(model.pathfinding.GetPathBetween(floor, platformSide, PathFinding.Parameters.None, 200));

        TestGame.Click(backbone.gameUI.buildWindow.stairsTool);
        // These stairs at (0, 2) lie next to the platform at (1, 2) in the first coordinate, and
        // the path stays null after them.
        TestGame.Use(StairsTool.instance, new Coord(0, 2));
        Assert.True(Engine.RunUntil(() => TestGame.Read(() => model.GetObjectsBySpecId("stairs").Count) == 1, 300), "no stairs were built");
        Assert.Null(model.pathfinding.GetPathBetween(floor, platformSide, PathFinding.Parameters.None, 200));
        // These stairs at (1, 1) lie one step from the platform at (1, 2) in the second
        // coordinate; the count of 2 shows they are a separate object, and only after them is a
        // path found.
        TestGame.Use(StairsTool.instance, new Coord(1, 1));
        Assert.True(Engine.RunUntil(() => TestGame.Read(() => model.GetObjectsBySpecId("stairs").Count) == 2, 300), "no stairs were built");
        Assert.NotNull(model.pathfinding.GetPathBetween(floor, platformSide, PathFinding.Parameters.None, 200));
    }

    // A pump bought in the build window takes up the pipe tool, which joins it to two tanks.
    [Fact]
    public void PumpConnectsTwoTanks() {
        var backbone = TestGame.StartSandbox();
        var model = ModelThread.model;
        // The tanks skip the build window: PlaceTool gets its spec straight from the store, and
        // only the pump goes through the buttons.
        PlaceTool.instance.SetSpec(backbone.store.allObjectSpecs["tank_2_2"]);
        TestGame.Use(PlaceTool.instance, new Coord(1, 2));
        TestGame.Use(PlaceTool.instance, new Coord(5, 2));
        // Only tanks in the game world are counted, so both must be placed and not merely created.
        Assert.True(Engine.RunUntil(() => TestGame.Read(() => model.GetObjectsBySpecId("tank_2_2").Count(t => t.inGameWorld)) == 2, 300), "no tanks were bought");

        TestGame.Click(OpenBuildButton(backbone, "equipmentButton", "pump", "pump"));
        TestGame.Use(PlaceTool.instance, new Coord(3, 5));
        // Placing the pump hands control to PipeConnectorTool with no further click, and this wait
        // checks that it does.
        Assert.True(Engine.RunUntil(() => backbone.control.currentTool == PipeConnectorTool.instance, 300), "the pipe tool did not take the pump");
        // Single fails unless exactly one pump exists.
        var pump = TestGame.Read(() => model.GetObjectsBySpecId("pump").Single());
        TestGame.Use(PipeConnectorTool.instance, new Coord(1, 2));
        // Each Use on a tank adds one uid to connectedToUID; the test waits after each Use so that
        // the second one does not race the first.
        Assert.True(Engine.RunUntil(() => pump.pump.connectedToUID.Count == 1, 300), "the first tank was not connected");
        TestGame.Use(PipeConnectorTool.instance, new Coord(5, 2));
        // After the second connection, the pipe tool also lets go of control.
        Assert.True(Engine.RunUntil(() => pump.pump.connectedToUID.Count == 2 && backbone.control.currentTool != PipeConnectorTool.instance, 300), "the second tank was not connected");

        var tanks = TestGame.Read(() => model.GetObjectsBySpecId("tank_2_2"));
        // The pool must be non-null first, because two nulls would pass Assert.Same.
        Assert.NotNull(model.systemManager.GetPoolByNodeObject(tanks[0]));
        Assert.Same(model.systemManager.GetPoolByNodeObject(tanks[0]), model.systemManager.GetPoolByNodeObject(tanks[1]));
    }
}
