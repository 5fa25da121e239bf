/*
 * Checks that a listener tied to a component still hears an event emitted after Object.Destroy in
 * the same frame, and hears nothing once the frame has ended.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class EventAggregatorTests {
    class Listener : MonoBehaviour { }

    [Fact]
    public void ListenerStopsHearingOnceItsObjectIsDestroyedAtTheEndOfTheFrame() {
        Engine.Reset();
        EventAggregator.ClearAllListeners();
        var listener = new GameObject("listener").AddComponent<Listener>();
        var heard = new List<int>();
        listener.Listen<int>("money", heard.Add);

        EventAggregator.Emit("money", 5);
        Object.Destroy(listener.gameObject);
        EventAggregator.Emit("money", 6);
        Engine.Frame();
        EventAggregator.Emit("money", 7);

        Assert.Equal(new[] { 5, 6 }, heard);
    }
}
