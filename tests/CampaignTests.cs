/*
 * Plays the campaign from the main menu's new game tab: level two is listed as locked and a click
 * on it starts nothing, building one tank finishes level one and unlocks level two, and the unlock
 * is still there after a second start with the same home directory. StartToCampaign starts the
 * game and clicks the new game button, and Rows and Labels then read the campaign tab's row
 * buttons by field name, so they must come after it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class CampaignTests {
    // The campaign tab's rows, once its maps are read.
    static List<FlatTextButton> Rows(Backbone backbone) {
        var rows = TestGame.Field<List<FlatTextButton>>(backbone.mainMenu.newGameTab.campaign, "currentRows");
        // The result of the wait is ignored; if the two rows never come, the test fails later on
        // the labels.
        Engine.RunUntil(() => rows.Count == 2, 300);
        return rows;
    }

    static string[] Labels(Backbone backbone) {
        return Rows(backbone).Select(r => r.textWrapper.text.text).ToArray();
    }

    static Backbone StartToCampaign(string home) {
        var backbone = TestGame.Start(home);
        Assert.True(Engine.RunUntil(() => backbone.reachedMainMenu, 2000), "the main menu was not reached");
        // With a condition that never holds, RunUntil serves as a plain wait of 60 frames.
        Engine.RunUntil(() => false, 60);
        TestGame.Click(TestGame.Field<UIObject>(backbone.mainMenu, "newGameButton"));
        return backbone;
    }

    [Fact]
    public void CompletingLevelOneOpensLevelTwoForGood() {
        // A new temporary directory is the home for both starts, so the progress begins empty and
        // the second start reads what the first one saved.
        string home = Directory.CreateTempSubdirectory("home").FullName;
        var backbone = StartToCampaign(home);
        // The locked level's label is its name, a space and the lockedLevel string from SS.
        Assert.Equal(new[] { "1. First tank", "2. First fish " + SS.Get("lockedLevel") }, Labels(backbone));

        TestGame.Click(Rows(backbone)[1]);
        Engine.RunUntil(() => false, 60);
        // If initialisingNewGame is still false after 60 frames, the click on the locked row was
        // refused.
        Assert.False(backbone.initialisingNewGame, "a locked level started");

        TestGame.Click(Rows(backbone)[0]);
        Assert.True(Engine.RunUntil(() => backbone.gameUI != null && !backbone.initialisingNewGame, 2000), "level 1 did not start");
        var window = backbone.gameUI.windowManager.objectivesWindow;
        // shown joins the texts of the objective rows with "|", and gives null while the window is
        // hidden.
        System.Func<string> shown = () => window.gameObject.activeSelf
            ? string.Join("|", window.GetComponentsInChildren<ObjectiveRow>().Select(r => TestGame.Field<TextWrapper>(r, "text").text.text)) : null;
        Engine.RunUntil(() => shown() == "Build a small tank (0/1)", 300);
        Assert.Equal("Build a small tank (0/1)", shown());

        PlaceTool.instance.SetSpec(backbone.store.allObjectSpecs["tank_2_2"]);
        TestGame.Use(PlaceTool.instance, new Coord(2, 2));
        // Placing one tank meets the single objective; the level has ended once the model is gone
        // and the main menu is showing again.
        Assert.True(Engine.RunUntil(() => backbone.mainMenu.gameObject.activeSelf && ModelThread.model == null, 2000), "the level did not end");
        Assert.Equal(new[] { "1. First tank", "2. First fish" }, Labels(backbone));

        // The progress outlives the game.
        backbone = StartToCampaign(home);
        Assert.Equal(new[] { "1. First tank", "2. First fish" }, Labels(backbone));
    }
}
