/*
 * Starts the game and checks both ways out through the quit confirmation dialog. StartTests
 * reaches the main menu, presses exit, and quits through the dialog. BrokenSettingsTests writes
 * malformed JSON as settings.json into a temporary home's Saves folder, and expects a dialog
 * before the main menu is ever reached; its quit button must then end the frame loop within 600
 * frames.
 */
using UnityEngine;
using Xunit;

public class StartTests {
    [Fact]
    public void GameReachesTheMainMenuAndQuitsThroughItsConfirmation() {
        var backbone = TestGame.StartToMainMenu();
        Assert.True(backbone.mainMenu.gameObject.activeSelf);

        TestGame.Click(TestGame.Field<FlatImageButton>(backbone.mainMenu, "exitButton"));
        Engine.RunUntil(() => false, 30);
        // FindObjectOfType returns any active ConfirmationDialog in the scene, or null if there is
        // none.
        var dialog = Object.FindObjectOfType<ConfirmationDialog>();
        Assert.NotNull(dialog);
        TestGame.ClickButton(dialog, SS.Get("quit"));

        Assert.True(Engine.Run(600), "the frame loop did not end");
    }
}

public class BrokenSettingsTests {
    [Fact]
    public void UnreadableSettingsStopTheStartWithAWarningThatQuits() {
        var home = System.IO.Directory.CreateTempSubdirectory("home").FullName;
        var saves = System.IO.Path.Combine(home, "Documents", "My Games", Backbone.GAME_NAME, "Saves");
        System.IO.Directory.CreateDirectory(saves);
        System.IO.File.WriteAllText(System.IO.Path.Combine(saves, "settings.json"), "{ not json");

        var backbone = TestGame.Start(home);
        // The wait's result is not checked here; the NotNull assertion below reports a missing
        // dialog.
        Engine.RunUntil(() => Object.FindObjectOfType<ConfirmationDialog>() != null, 600);
        var dialog = Object.FindObjectOfType<ConfirmationDialog>();

        Assert.NotNull(dialog);
        // The bad settings must stop the start before the main menu is reached.
        Assert.False(backbone.reachedMainMenu);
        TestGame.ClickButton(dialog, SS.Get("quit"));
        Assert.True(Engine.Run(600), "the frame loop did not end");
    }
}
