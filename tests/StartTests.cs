using UnityEngine;
using Xunit;

public class StartTests {
    [Fact]
    public void GameReachesTheMainMenuAndQuitsThroughItsConfirmation() {
        var backbone = TestGame.StartToMainMenu();
        Assert.True(backbone.mainMenu.gameObject.activeSelf);

        TestGame.Click(TestGame.Field<FlatImageButton>(backbone.mainMenu, "exitButton"));
        Engine.RunUntil(() => false, 30);
        var dialog = Object.FindObjectOfType<ConfirmationDialog>();
        Assert.NotNull(dialog);
        TestGame.ClickButton(dialog, SS.Get("quit"));

        Assert.True(Engine.Run(600), "the frame loop did not end");
    }
}
