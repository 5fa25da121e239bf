using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The jobs of a sandbox game, played from the main menu: the aquarium opens and guests pay, a blocked
// entrance keeps them out, a hired aquarist feeds the fish, firing clears a waiting promotion, a
// day's money shows in the cashflow, points bring research and rank, and building costs money. Time
// runs at the game bar's fast forward.
public class SandboxJobTests {
    // Runs until the condition (read on the model thread) holds or the game's clock has gone on by
    // the ticks (three a frame at fast forward; at most one a frame if the model thread lags). When
    // new points stop the time to ask for research, the first research the window offers is
    // picked, or the window goes on past what was just researched; when prestige stops it for a
    // rank-up, the rank-up button and then the list of what is newly available are clicked.
    static bool RunUntil(Backbone backbone, Func<bool> condition, int ticks) {
        var model = ModelThread.model;
        long end = TestGame.Read(() => model.tickNumber) + ticks;
        for (int frames = 0; frames < ticks && TestGame.Read(() => model.tickNumber) < end; frames += 30) {
            if (TestGame.Read(condition)) {
                return true;
            }
            var pause = TestGame.Read(() => model.dateAndTimeData.IsForcedPaused() ? model.dateAndTimeData.forcedPauses[0] : null);
            if (pause != null && pause.statementCode == "rankUpPrestige") {
                Engine.RunUntil(() => false, 30);
                var rankUp = TestGame.Field<RankUp>(backbone.gameUI.prestigeWindow, "rankUp");
                TestGame.Click(TestGame.Field<FlatTextButton>(rankUp, "rankUpButton"));
                var letsGo = TestGame.Field<FlatTextButton>(rankUp, "letsGoButton");
                Engine.RunUntil(() => letsGo.gameObject.activeInHierarchy, 600);
                TestGame.Click(letsGo);
            }
            else if (pause != null && pause.statementCode == "chooseResearchForcedPause") {
                Engine.RunUntil(() => false, 30);
                var window = backbone.gameUI.researchWindowByPointType[pause.researchWindow];
                var next = TestGame.Field<FlatTextButton>(window, "pickNextResearch");
                TestGame.Click(next.gameObject.activeInHierarchy ? next : window.GetComponentsInChildren<ObjectInfoButton>().First());
            }
            Engine.RunUntil(() => false, 30);
        }
        return TestGame.Read(condition);
    }

    static void Drag(MouseTool tool, Coord from, Coord to) {
        tool.MouseOver(from);
        tool.MouseDownAt(from);
        tool.MouseOver(to);
        tool.MouseUpAt(to);
    }

    // A small tank at the coord with a filter, a heater and the given number of clownfish.
    static void StockTank(Backbone backbone, Coord at, int fish) {
        TestGame.Place(backbone, "tank_2_2", at);
        TestGame.Place(backbone, "filter", at);
        TestGame.Place(backbone, "heater", new Coord(at.m + 1, at.n + 1));
        for (int i = 0; i < fish; i++) {
            TestGame.Place(backbone, "clownfish", at);
        }
    }

    // The clock's first click opens the aquarium; then fast forward.
    static void OpenAtFastForward(Backbone backbone) {
        TestGame.Click(backbone.gameUI.gameBar.dateAndTimeControls);
        TestGame.Click(backbone.gameUI.gameBar.fastForwardButton);
        Assert.True(TestGame.Read(() => ModelThread.model.GetObjectByTag("entrance").entrance.open), "the aquarium did not open");
        Assert.Equal(GameBar.FastForwardSpeed, ModelThread.GetGameSpeed());
    }

    [Fact]
    public void ClockOpensTheAquariumAndGuestsComeInAndPayTickets() {
        var backbone = TestGame.StartSandbox();
        var model = ModelThread.model;
        var resources = model.playerData.resources;
        int money = resources.money;
        Engine.RunUntil(() => false, 300);
        Assert.Empty(TestGame.Read(() => model.GetObjectsByHasSpec("guest")));

        OpenAtFastForward(backbone);
        Assert.True(RunUntil(backbone, () => model.GetObjectsByHasSpec("guest").Count(g => g.inGameWorld) >= 2, 6000), "no guests came");
        int price = model.gameParameters.GetEntrancePrice(resources.rankNumber);
        Assert.True(price > 0);
        Assert.True(TestGame.Read(() => resources.moneyHistoryByType.Last()[ResourceData.MoneyType.EntranceTickets]) >= 2 * price);
        Assert.True(resources.money >= money + 2 * price);
    }

    [Fact]
    public void ABinOnTheEntranceTileKeepsGuestsOutUntilItIsSold() {
        var backbone = TestGame.StartSandbox();
        var model = ModelThread.model;
        var entrance = TestGame.Read(() => model.GetObjectByTag("entrance"));
        var tile = TestGame.Read(() => entrance.map.CycleWorldCoords('e').First());
        TestGame.Place(backbone, "bin", tile);

        OpenAtFastForward(backbone);
        Assert.False(RunUntil(backbone, () => model.GetObjectsByHasSpec("guest").Any(), 600), "a guest came in on the bin");

        backbone.control.currentTool = DeleteTool.instance;
        TestGame.Use(DeleteTool.instance, tile);
        Assert.True(RunUntil(backbone, () => model.GetObjectsByHasSpec("guest").Any(), 600), "no guest came once the tile was free");
    }

    [Fact]
    public void HiredAquaristFeedsTheFishOfTwoStockedTanks() {
        var backbone = TestGame.StartSandbox();
        var model = ModelThread.model;
        var log = new StringWriter();
        var console = Console.Error;
        Console.SetError(TextWriter.Synchronized(log));
        try {
            StockTank(backbone, new Coord(1, 3), 1);
            StockTank(backbone, new Coord(5, 3), 1);
            TestGame.Place(backbone, "foodBox", new Coord(1, 1));
            var aquarist = TestGame.Hire(backbone, "feeding");
            var fish = TestGame.Read(() => model.GetObjectsBySpecId("clownfish"));
            Assert.Equal(2, fish.Count);
            OpenAtFastForward(backbone);
            Assert.True(RunUntil(backbone, () => fish.All(f => f.animal.fed), 6000), "the fish were not fed");
            Assert.True(aquarist.inGameWorld);
        }
        finally {
            Console.SetError(console);
        }
        Assert.DoesNotContain("Exception", log.ToString());
    }

    // Firing takes the promotion message away and frees the staff member to be promoted again.
    [Fact]
    public void FiringAnAquaristWithAPromotionWaitingClearsIt() {
        var backbone = TestGame.StartSandbox();
        var log = ModelThread.model.playerData.logManager;
        var aquarist = TestGame.Hire(backbone, "feeding");
        OpenAtFastForward(backbone);
        ModelThread.Do(() => aquarist.staff.experience = 1);
        Assert.True(Engine.RunUntil(() => TestGame.Read(() => log.messages.Any(m => m.levelUp == aquarist.uid)), 300), "no promotion came");

        var window = backbone.gameUI.windowManager.OpenWindow(aquarist);
        Engine.RunUntil(() => false, 10);
        TestGame.ClickButton(window, SS.Get("fire"));
        Assert.True(Engine.RunUntil(() => backbone.gameUI.dialog != null, 60), "no confirmation");
        TestGame.ClickButton(backbone.gameUI.dialog, SS.Get("fire"));
        Assert.True(Engine.RunUntil(() => !aquarist.inGameWorld, 300), "the aquarist was not fired");
        Assert.False(TestGame.Read(() => log.messages.Any(m => m.levelUp == aquarist.uid)));
        Assert.DoesNotContain(aquarist.uid, TestGame.Read(() => TestGame.Field<HashSet<int>>(log, "levelUpMessages")));
    }

    [Fact]
    public void ADaysWagesAndTicketsShowInTheCashflow() {
        var backbone = TestGame.StartSandbox();
        var model = ModelThread.model;
        TestGame.Hire(backbone, "feeding");
        OpenAtFastForward(backbone);
        Assert.True(RunUntil(backbone, () => model.dateAndTimeData.dayTick.dayNumber == 1, 2 * DateAndTimeData.TicksInDay), "the day did not end");

        var windows = backbone.gameUI.windowManager;
        windows.OpenWindow(windows.cashflowWindow);
        Engine.RunUntil(() => false, 20);
        var day = TestGame.Read(() => new Dictionary<ResourceData.MoneyType, int>(model.playerData.resources.moneyHistoryByType[0]));
        Assert.True(day[ResourceData.MoneyType.EntranceTickets] > 0);
        Assert.True(day[ResourceData.MoneyType.StaffSalaries] < 0);
        var rows = TestGame.Field<List<TextWrapperPanel>>(TestGame.Field<CashflowContent>(windows.cashflowWindow, "cashflow"), "rows");
        Assert.Contains(Utility.GetMoneyString(day[ResourceData.MoneyType.EntranceTickets], 0.8f), rows[1].text.text);
        Assert.Contains(Utility.GetMoneyString(day[ResourceData.MoneyType.StaffSalaries], 0.8f), rows[5].text.text);
    }

    [Fact]
    public void PointsBringAResearchUnlockAndPrestigeARankUp() {
        var backbone = TestGame.StartSandbox();
        var model = ModelThread.model;
        var chromis = backbone.store.allObjectSpecs["chromis"];
        var tanks = new[] { new Coord(1, 2), new Coord(1, 4), new Coord(5, 2), new Coord(5, 4) };
        foreach (var at in tanks) {
            StockTank(backbone, at, 4);
        }
        TestGame.Place(backbone, "foodBox", new Coord(1, 0));
        TestGame.Hire(backbone, "feeding");
        // A fixer with the toolbox repairs the filters and heaters as they break down, so the fish
        // stay healthy and the guests keep enjoying them until prestige reaches its target.
        TestGame.Place(backbone, "toolShelf", new Coord(6, 0));
        TestGame.Hire(backbone, "fixing");
        OpenAtFastForward(backbone);

        // Guests who view the fish earn ecology points, which research the chromis.
        Assert.True(RunUntil(backbone, () => model.playerData.unlockableManager.IsUnlocked(chromis), 20000), "nothing was researched");

        // The new fish please the guests, and prestige reaching the rank's target stops the time
        // for a rank-up.
        foreach (var at in tanks) {
            TestGame.Place(backbone, "chromis", at);
            TestGame.Place(backbone, "chromis", at);
        }
        Assert.True(RunUntil(backbone, () => model.playerData.resources.rankNumber == 1, 60000), "no rank-up");
    }

    [Fact]
    public void WallsAndNewFloorCostMoneyAndAreRefusedWithoutIt() {
        var backbone = TestGame.StartSandbox();
        var model = ModelThread.model;
        var build = backbone.gameUI.buildWindow;
        var resources = model.playerData.resources;
        // The walls button builds the partition tool's wall.
        string wallId = PartitionTool.instance.GetSpec().id;
        int wall = model.costData.GetCost(wallId), tile = model.costData.GetCost("tile");
        Assert.True(wall > 0 && tile > 0);
        Func<string, int> count = id => TestGame.Read(() => model.GetObjectsBySpecId(id).Count);
        int walls = count(wallId), tiles = count("tile");
        int money = resources.money;

        TestGame.Click(build.wallTool);
        Drag(backbone.control.currentTool, new Coord(0, 5), new Coord(2, 5));
        Assert.Equal(walls + 3, count(wallId));
        Assert.Equal(money - 3 * wall, resources.money);

        money = resources.money;
        TestGame.Click(build.expandTool);
        Drag(backbone.control.currentTool, new Coord(8, 0), new Coord(9, 2));
        Assert.True(Engine.RunUntil(() => !TestGame.Field<bool>(CarveTool.instance, "busy"), 600), "the floor was not expanded");
        Assert.Equal(tiles + 6, count("tile"));
        Assert.Equal(money - 6 * tile, resources.money);
        walls = count(wallId);

        // With less money than a tile costs, the floor stays as it is, and so does a wall's line.
        TestGame.Read(() => resources.money = tile - 1);
        Drag(backbone.control.currentTool, new Coord(10, 0), new Coord(10, 2));
        Assert.True(Engine.RunUntil(() => !TestGame.Field<bool>(CarveTool.instance, "busy"), 600));
        TestGame.Click(build.wallTool);
        Drag(backbone.control.currentTool, new Coord(0, 4), new Coord(2, 4));
        Engine.RunUntil(() => false, 30);
        Assert.Equal(tiles + 6, count("tile"));
        Assert.Equal(walls, count(wallId));
        Assert.Equal(tile - 1, resources.money);
        Assert.Equal(SS.Get("notEnoughMoney"), TestGame.Field<TextWrapper>(backbone.gameUI.notificationBox, "textWrapper").text.text);
    }
}
