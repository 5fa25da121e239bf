/*
 * Tests that start the game through TestGame and check the model: game data loading, objects built
 * from specs, pathfinding, point chains, prestige on death, and a save that loads back. The model
 * is touched only inside ModelThread.Do or TestGame.Read, and Engine.RunUntil advances frames
 * until its condition holds or its frame cap runs out, returning whether the condition was met.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class ModelTests {
    [Fact]
    public void StoreLoadsTheGameDataObjectsAndStrings() {
        var backbone = TestGame.StartToMainMenu();
        Assert.Contains("tank_2_2", backbone.store.allObjectSpecs.Keys);
        Assert.NotNull(backbone.store.allObjectSpecs["tank_2_2"].tank);
        Assert.Equal("Quit", SS.Get("quit"));
    }

    [Fact]
    public void ObjectMadeFromASpecGetsItsChildrenAndAnswersThroughThem() {
        TestGame.StartSandbox();
        var model = ModelThread.model;
        ObjectData tank = null;
        // The object is made on the model thread, so the test waits for the assignment rather than
        // reading tank straight away.
        ModelThread.Do(() => tank = model.CreateObjectDataOnly("tank_2_2"));
        Assert.True(Engine.RunUntil(() => tank != null, 300));

        Assert.NotNull(tank.tank);
        Assert.NotNull(tank.hosting);
        Assert.Null(tank.animal);
        // The answer to the event must match what the tank child reports directly.
        Assert.Equal(tank.tank.GetVolume(), tank.Get<int>(Events.GetVolume));
        Assert.True(tank.Get<int>(Events.GetVolume) > 0);
    }

    [Fact]
    public void PathGoesAroundAnObjectInTheWay() {
        var backbone = TestGame.StartSandbox();
        var model = ModelThread.model;
        var tank = TestGame.Place(backbone, "tank_2_2", new Coord(2, 2));
        // The condition is never true, so this runs exactly 30 frames for the placement to settle.
        Engine.RunUntil(() => false, 30);
        var blocked = TestGame.Read(() => {
            var cells = new HashSet<Coord>();
            // Scans a 12 by 12 area around the placement at (2, 2) for every cell whose immobile
            // occupant is the tank.
            for (int m = -2; m < 10; m++) {
                for (int n = -2; n < 10; n++) {
                    if (model.GetImmobileObjectAtCoord(new Coord(m, n)) == tank) { cells.Add(new Coord(m, n)); }
                }
            }
            return cells;
        });
        Assert.NotEmpty(blocked);
        int row = blocked.First().n;
        // Starts one cell left of the tank's leftmost cell on that row and ends one right of its
        // rightmost, so the straight route is blocked; if the tank spans m 2 to 3, the path runs
        // from m 1 to m 4.
        var from = new Coord(blocked.Min(c => c.m) - 1, row);
        var to = new Coord(blocked.Max(c => c.m) + 1, row);

        var path = TestGame.Read(() => model.pathfinding.GetPathBetween(from, to, PathFinding.Parameters.None, 0));

        Assert.NotNull(path);
        Assert.Equal(to, path.Last());
        Assert.DoesNotContain(path, c => blocked.Contains(c));
    }

    // A node first reached by a dear route keeps the cheaper one found later, also under a limit.
    [Fact]
    public void PathfinderKeepsTheCheapestRouteToEachNode() {
        Node s = new Node(), a = new Node(), b = new Node(), c = new Node(), t = new Node();
        s.next = new[] { a, b };
        a.next = new[] { c };
        b.next = new[] { c };
        c.next = new[] { t };
        var pathfinder = new CyneNex.Pathfinder<Node, PathFinding.Parameters>(
            (previous, from, to) => from == a && to == c ? 10 : from == s && to == b ? 2 : 1, (n, destination) => 0, (from, to, p) => true);

        Assert.Equal(new[] { s, b, c, t }, pathfinder.FindPath(s, t, PathFinding.Parameters.None, 100));
        // The cheaper route totals 4, under the lower limit of 5.
        Assert.NotNull(pathfinder.FindPath(s, t, PathFinding.Parameters.None, 5));
    }

    class Node : IHasNeighbours<Node> {
        public Node[] next = new Node[0];
        public IEnumerable<Node> neighbours { get { return next; } }
    }

    [Fact]
    public void APointChainAwardsItsTotalAndNoMore() {
        var chain = new ResourceData.PointChain(new PointValueSet(0, 0, 5), Vector3.zero, 0, 0);
        int awarded = 0;
        // Each tick that Update reports true adds one bubble; ticks stop when nothing remains, so
        // the sum must equal the 5 given.
        for (int tick = 0; chain.remainingPoints > 0; tick++) {
            if (chain.Update(tick)) { awarded += chain.pointsPerBubble; }
        }
        Assert.Equal(5, awarded);
    }

    // Turning the autopsy message off hides the message, not the prestige a dead adult takes.
    [Fact]
    public void AnAdultsDeathTakesItsPrestigeWithTheMessageOff() {
        var backbone = TestGame.StartSandbox();
        var model = ModelThread.model;
        TestGame.Place(backbone, "tank_2_2", new Coord(2, 2));
        var fish = TestGame.Place(backbone, "clownfish", new Coord(2, 2));
        OptionsTab.OnSelectOnOffSetting("autopsyMessageSetting", new DropdownData(-1, ""));
        // Prestige is read before the death so the expected loss is known.
        int prestige = TestGame.Read(() => fish.Get<AnimalStats>(Events.GetAnimalStats).prestige.value);
        int before = model.playerData.resources.basePrestige;

        // As a death in the day's summary logs it.
        var logDeath = typeof(LogManager).GetMethod("LogDeath", BindingFlags.Instance | BindingFlags.NonPublic);
        // The private LogDeath is called by reflection on the model thread, with null as its
        // second argument.
        TestGame.Read(() => logDeath.Invoke(model.playerData.logManager, new object[] { fish, null }));

        Assert.True(prestige > 0);
        Assert.Equal(before - prestige, model.playerData.resources.basePrestige);
    }

    [Fact]
    public void SavedGameLoadsBackWithTheSameObjects() {
        var backbone = TestGame.StartSandbox();
        var model = ModelThread.model;
        TestGame.Place(backbone, "tank_2_2", new Coord(2, 2));
        // Sorted uid and spec pairs, so the comparison ignores object order.
        var before = TestGame.Read(() => model.objects.Select(o => o.uid + " " + o.specId).OrderBy(s => s).ToList());
        bool saved = false;
        model.SaveFromRenderThread("test", null, () => saved = true);
        Assert.True(Engine.RunUntil(() => saved, 1200), "not saved");

        backbone.Load("test");
        // Loading is done once a new model instance exists and the backbone has finished
        // initialising.
        Assert.True(Engine.RunUntil(() => ModelThread.model != null && ModelThread.model != model && !backbone.initialisingNewGame, 2000), "not loaded");

        var after = TestGame.Read(() => ModelThread.model.objects.Select(o => o.uid + " " + o.specId).OrderBy(s => s).ToList());
        Assert.Equal(before, after);
    }
}
