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
        Engine.RunUntil(() => false, 120);
        Assert.True(model.tickNumber > before);
    }
}
