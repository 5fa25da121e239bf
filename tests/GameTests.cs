/*
 * Two whole-game checks: a sandbox does not tick until the clock is clicked, and finishing
 * campaign level two with fish and returning to the menu writes no exception to the error stream.
 * The second test unlocks level two directly through GlobalSave. It then redirects Console.Error
 * to a StringWriter and restores it in a finally block, so a failed assert cannot leave the output
 * redirected.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class GameTests {
    [Fact]
    public void SandboxGameStartsAndTicks() {
        var backbone = TestGame.StartSandbox();
        var model = ModelThread.model;
        Assert.NotNull(model);
        long before = model.tickNumber;
        Engine.RunUntil(() => false, 60);
        // Sixty frames with the clock untouched leave tickNumber where it was.
        Assert.Equal(before, model.tickNumber);

        // The map starts paused; the clock's first click opens the aquarium and starts the time.
        TestGame.Click(backbone.gameUI.gameBar.dateAndTimeControls);
        Engine.RunUntil(() => false, 120);
        Assert.True(model.tickNumber > before);
        // The entrance is looked up by its tag.
        Assert.True(model.GetObjectByTag("entrance").entrance.open);
    }

    [Fact]
    public void LeavingACompletedLevelWithFishLogsNoException() {
        var backbone = TestGame.StartToMainMenu();
        // As completing the first level does.
        GlobalSave.instance.UpdateCampaignProgress("campaign", 1);
        TestGame.Click(TestGame.Field<UIObject>(backbone.mainMenu, "newGameButton"));
        var rows = TestGame.Field<System.Collections.Generic.List<FlatTextButton>>(backbone.mainMenu.newGameTab.campaign, "currentRows");
        Assert.True(Engine.RunUntil(() => rows.Count == 2, 1000), "the levels were not listed");
        TestGame.Click(rows[1]);
        Assert.True(Engine.RunUntil(() => backbone.gameUI != null && !backbone.initialisingNewGame, 2000), "level 2 did not start");

        var log = new StringWriter();
        var stderr = Console.Error;
        Console.SetError(log);
        try {
            // The level is done with two clownfish in a tank, and the game goes back to the menu.
            foreach (var specId in new[] { "tank_2_2", "clownfish", "clownfish" }) {
                PlaceTool.instance.SetSpec(backbone.store.allObjectSpecs[specId]);
                TestGame.Use(PlaceTool.instance, new Coord(2, 2));
                Engine.RunUntil(() => false, 30);
            }
            Assert.True(Engine.RunUntil(() => ModelThread.model == null && backbone.mainMenu.gameObject.activeSelf, 2000), "the level did not end");
            Engine.RunUntil(() => false, 30);
        }
        finally {
            Console.SetError(stderr);
        }
        // The test fails if "Exception:" appears anywhere in the captured error output.
        Assert.DoesNotContain("Exception:", log.ToString());
    }
}
