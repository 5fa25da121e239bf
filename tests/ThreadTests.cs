/*
 * Hands five callbacks to ModelThread.Do, then checks that they ran in order on a thread other
 * than the test's, and that RenderThread.Do called from the last one ran back on the test's
 * thread.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Xunit;

public class ThreadTests {
    [Fact]
    public void WorkHandedToTheModelThreadRunsThereInOrderAndComesBackToTheMainThread() {
        TestGame.StartSandbox();
        int main = Thread.CurrentThread.ManagedThreadId;
        var order = new List<int>();
        int modelThread = 0, backOn = 0;
        for (int i = 0; i < 5; i++) {
            // Copied so each callback records its own index rather than the shared loop counter.
            int n = i;
            ModelThread.Do(() => {
                order.Add(n);
                modelThread = Thread.CurrentThread.ManagedThreadId;
                if (n == 4) { RenderThread.Do(() => backOn = Thread.CurrentThread.ManagedThreadId); }
            });
        }
        Assert.True(Engine.RunUntil(() => backOn != 0, 300));

        Assert.Equal(new[] { 0, 1, 2, 3, 4 }, order);
        Assert.NotEqual(main, modelThread);
        Assert.Equal(main, backOn);
    }
}
