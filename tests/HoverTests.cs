/*
 * Checks the hover feedback that tools give in a running sandbox, by calling tool mouse methods
 * directly and then reading UI objects. The first test places a tank, arms PlaceTool or CarryTool
 * with a clownfish, and uses Hover to wait until the change hover's active state matches what is
 * expected. StatChange reads the visible stat text for one icon. The second test opens the zone UI
 * for a hired staff member, makes zones with the create toggle, and uses LinesOf to count the line
 * manager's drawn lines of a given colour.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class HoverTests {
    static string StatChange(ChangeHover hover, string icon = "size") {
        // Only columns whose text is active in the hierarchy count. The result is the first text
        // containing the icon name, or null if none does, so a shown hover with no size text yet
        // does not count as shown.
        return hover.GetComponentsInChildren<StatColumn>().Where(c => c.text.gameObject.activeInHierarchy).Select(c => c.text.text).FirstOrDefault(t => t.Contains(icon));
    }

    // The mouse held over the coord (the still mouse of the stand-in points elsewhere) until the
    // change hover shows or hides.
    static bool Hover(MouseTool tool, Coord c, ChangeHover hover, bool shown) {
        return Engine.RunUntil(() => {
            // MouseOver is called again on every check, so the coord is reasserted each frame
            // until the condition holds or 300 frames pass.
            tool.MouseOver(c);
            // When waiting for it to hide, only the active flag matters; when waiting for it to
            // show, a size text must also be present.
            return hover.gameObject.activeSelf == shown && (!shown || StatChange(hover) != null);
        }, 300);
    }

    [Fact]
    public void AnAnimalHeldOverATankShowsTheChangeHoverAndMovingOffHidesIt() {
        var backbone = TestGame.StartSandbox();
        var tank = new Coord(2, 2);
        TestGame.Place(backbone, "tank_2_2", tank);

        // A clownfish from the build menu: the tank would grow by its size.
        var hover = backbone.gameUI.changeHover;
        PlaceTool.instance.SetSpec(backbone.store.allObjectSpecs["clownfish"]);
        Assert.True(Hover(PlaceTool.instance, tank, hover, true), "the change hover did not show");
        // The size column must end in exactly "+ 2". Ecology and prestige only need a gain of some
        // non-zero leading digit.
        Assert.EndsWith("+ 2", StatChange(hover));
        Assert.Matches(@"\+ [1-9]", StatChange(hover, "ecology"));
        Assert.Matches(@"\+ [1-9]", StatChange(hover, "prestige"));
        Assert.True(Hover(PlaceTool.instance, new Coord(6, 6), hover, false), "the change hover stayed");

        // The same clownfish, bought and picked up again, carried over its tank.
        MoveTool.instance.PickUp(TestGame.Place(backbone, "clownfish", tank));
        // The pick-up switches the current tool to CarryTool over later frames, so the hover is
        // tried only after that switch is seen.
        Assert.True(Engine.RunUntil(() => backbone.control.currentTool == CarryTool.instance, 300), "the clownfish was not picked up");
        Assert.True(Hover(CarryTool.instance, tank, hover, true), "the change hover did not show for the carried clownfish");
        Assert.Matches(@"\+ [1-9]", StatChange(hover, "ecology"));
        Assert.True(Hover(CarryTool.instance, new Coord(6, 6), hover, false), "the change hover stayed");
    }

    static int LinesOf(Backbone backbone, Color colour) {
        // The private "lines" set is read through TestGame.Field and matched by exact colour. A
        // copy with a different alpha counts under its own colour.
        return TestGame.Field<HashSet<Line>>(backbone.worldCamera.lineManager, "lines").Count(l => l.color == colour);
    }

    [Fact]
    public void ZoneToolShowsTheStaffZoneAndHighlightsAHoveredZone() {
        var backbone = TestGame.StartSandbox();
        backbone.gameUI.OpenZoneUI(TestGame.Hire(backbone, "feeding"));
        Assert.True(Engine.RunUntil(() => backbone.control.currentTool == ZoneTool.instance, 300), "the zone tool was not chosen");
        // A condition that never holds just lets 30 frames pass.
        Engine.RunUntil(() => false, 30);

        var create = TestGame.Field<ZoneToggle>(backbone.gameUI.zoneUI, "createNewZoneButton");
        var toggle = TestGame.Field<FlatTextToggleInputButton>(create, "zoneToggle");
        var tool = ZoneTool.instance;
        TestGame.Click(toggle.GetComponentInChildren<UnityEngine.UI.Toggle>());
        // The new zone must be a real one and not the zone that covers everywhere.
        Assert.True(Engine.RunUntil(() => tool.currentZone != null && !tool.currentZone.IsEverywhere(), 300), "no zone was made");
        var first = tool.currentZone;
        // Dragging from (0,0) to (1,1) assigns that square of cells to the new zone, and the check
        // below expects 16 lines in its colour.
        tool.MouseOver(new Coord(0, 0));
        tool.MouseDownAt(new Coord(0, 0));
        tool.MouseOver(new Coord(1, 1));
        tool.MouseUpAt(new Coord(1, 1));
        Assert.True(Engine.RunUntil(() => LinesOf(backbone, first.GetColor()) == 16, 300), "the zone's cells were not shown");

        // A second zone: the first one's cells still show, fainter, until its toggle is hovered.
        TestGame.Click(toggle.GetComponentInChildren<UnityEngine.UI.Toggle>());
        Assert.True(Engine.RunUntil(() => tool.currentZone != first && !tool.currentZone.IsEverywhere(), 300), "no second zone was made");
        // Once a second zone is current, the first zone's full-colour lines drop to 0 and the same
        // 16 appear at alpha 0.4.
        Assert.True(Engine.RunUntil(() => LinesOf(backbone, first.GetColor()) == 0 && LinesOf(backbone, first.GetColor().SetAlpha(0.4f)) == 16, 300), "the other zone was not shown faint");
        // The toggle is found by its private zoneId equalling the zone's uid. Single fails if
        // there is not exactly one.
        var firstToggle = TestGame.Field<List<ZoneToggle>>(backbone.gameUI.zoneUI, "currentZoneButtons").Single(z => TestGame.Field<int>(z, "zoneId") == first.uid);
        var firstButton = TestGame.Field<FlatTextToggleInputButton>(firstToggle, "zoneToggle");
        // The pointer handlers are called directly, with an event that has no event system.
        firstButton.OnPointerEnter(new PointerEventData(null));
        Assert.True(Engine.RunUntil(() => LinesOf(backbone, first.GetColor()) == 16, 300), "the hovered zone was not highlighted");
        firstButton.OnPointerExit(new PointerEventData(null));
        // On pointer exit the full-colour lines go back to 0.
        Assert.True(Engine.RunUntil(() => LinesOf(backbone, first.GetColor()) == 0, 300), "the zone stayed highlighted");
    }
}
