using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class BuildingTests {
    static void Click(MouseTool tool, Coord c) {
        tool.MouseOver(c);
        tool.MouseDownAt(c);
        tool.MouseUpAt(c);
    }

    // Opens a category of the build window, picks its tag and returns the button of the spec.
    static ObjectInfoButton OpenBuildButton(Backbone backbone, string category, string tag, string specId) {
        BuildWindow window = backbone.gameUI.buildWindow;
        TestGame.Click(TestGame.Field<FlatImageToggleButton>(window, category));
        PlaceButtonGrid grid = window.placeButtonGrid;
        var tags = TestGame.Field<List<string>>(grid, "currentTags");
        Assert.True(Engine.RunUntil(() => tags.Contains(tag), 300), "no " + tag + " in " + category);
        TestGame.Click(TestGame.Field<List<FlatTextToggleButton>>(grid, "currentToggles")[tags.IndexOf(tag)]);
        var buttons = TestGame.Field<List<ObjectInfoButton>>(grid, "currentButtons");
        Assert.True(Engine.RunUntil(() => buttons.Any(b => b.spec.id == specId), 300), "no button for " + specId);
        return buttons.First(b => b.spec.id == specId);
    }

    // Builds a partition wall with the walls button and paints it with the build window's paint.
    [Fact]
    public void PaintToolPaintsAWall() {
        var backbone = TestGame.StartSandbox();
        var model = ModelThread.model;
        TestGame.Click(backbone.gameUI.buildWindow.wallTool);
        Assert.Same(PartitionTool.instance, backbone.control.currentTool);
        Click(PartitionTool.instance, new Coord(6, 3));
        ObjectData wall = null;
        Assert.True(Engine.RunUntil(() => (wall = model.GetObjectsBySpecId("partition").SingleOrDefault()) != null && wall.inGameWorld && wall.paintable.theme == "theme_1", 300), "no wall was built");

        TestGame.Click(OpenBuildButton(backbone, "layoutButton", "paint", "paint_theme_2"));
        Assert.Same(PaintTool.instance, backbone.control.currentTool);
        int money = model.playerData.resources.money;
        Click(PaintTool.instance, new Coord(6, 3));
        Assert.True(Engine.RunUntil(() => wall.paintable.theme == "theme_2", 300), "the wall was not painted");
        Assert.True(model.playerData.resources.money < money);
    }

    // A right click on a paint's button makes its theme the default, and its button says so.
    [Fact]
    public void RightClickOnAPaintMakesItTheDefault() {
        var backbone = TestGame.StartSandbox();
        var model = ModelThread.model;
        var button = OpenBuildButton(backbone, "layoutButton", "paint", "paint_theme_2");
        var right = new PointerEventData(null) { button = PointerEventData.InputButton.Right };
        ExecuteEvents.Execute(button.gameObject, right, ExecuteEvents.pointerClickHandler);
        Assert.True(Engine.RunUntil(() => model.defaultTheme == "theme_2", 300), "the default paint did not change");
        Assert.NotSame(PaintTool.instance, backbone.control.currentTool);

        var buttons = TestGame.Field<List<ObjectInfoButton>>(backbone.gameUI.buildWindow.placeButtonGrid, "currentButtons");
        string Cost(string id) => TestGame.Field<TextWrapper>(buttons.First(b => b.spec.id == id), "cost").text.text;
        Assert.True(Engine.RunUntil(() => buttons.Any(b => b.spec.id == "paint_theme_2") && Cost("paint_theme_2") == SS.Get("defaultPaint"), 300), "the button does not show the default");
        Assert.Equal(string.Empty, Cost("paint_theme_1"));
    }
}
