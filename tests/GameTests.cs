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
        Assert.Equal(before, model.tickNumber);

        // The map starts paused; the clock's first click opens the aquarium and starts the time.
        TestGame.Click(backbone.gameUI.gameBar.dateAndTimeControls);
        Engine.RunUntil(() => false, 120);
        Assert.True(model.tickNumber > before);
        Assert.True(model.GetObjectByTag("entrance").entrance.open);
    }
}
