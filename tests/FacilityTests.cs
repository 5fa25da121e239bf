/*
 * Starts sandboxes, places facility objects and hires staff, runs the game at fast forward, and
 * waits for guests and staff to act. A guest's need is raised by writing -1 into its moodlet on
 * the model thread. The outcomes are read from what a character holds, what hosts it, counters on
 * objects, and money and messages. All the waits go through Until, and many allow 3000 frames
 * because guests and staff take game time to walk and act.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// Guests, staff, feeders and the sandbox's events on the shipped facility objects and animals.
public class FacilityTests {
    // Starts a sandbox from the main menu with the given rows of the sandbox tab clicked first.
    static Backbone StartSandbox(params (string id, int value)[] settings) {
        var backbone = TestGame.StartToMainMenu();
        TestGame.Click(TestGame.Field<UIObject>(backbone.mainMenu, "newGameButton"));
        // The pauses of 30 frames let each menu click take effect before the next control is
        // looked up.
        Engine.RunUntil(() => false, 30);
        TestGame.Click(TestGame.Field<UIObject>(backbone.mainMenu, "sandbox"));
        Engine.RunUntil(() => false, 30);
        var sandbox = backbone.mainMenu.newGameTab.sandbox;
        foreach (var (id, value) in settings) {
            // A setting is matched to its row by the row's settingId field, and to the button
            // whose id is the value as text; ("startRank", 4) turns on the button with id "4" in
            // the startRank row. First throws if either one is missing.
            var row = TestGame.Field<List<ScenarioSetupRow>>(sandbox, "settingList").First(r => TestGame.Field<string>(r, "settingId") == id);
            TestGame.Field<List<FlatTextToggleButton>>(row, "buttons").First(b => b.id == value.ToString()).isOn = true;
        }
        TestGame.Click(TestGame.Field<UIObject>(sandbox, "startGameButton"));
        Assert.True(Until(() => backbone.gameUI != null && !backbone.initialisingNewGame, 2000), "the game did not start");
        Engine.RunUntil(() => false, 60);
        return backbone;
    }

    // Thirst and tiredness come from rank 3; with everything unlocked no research stops the clock.
    static Backbone StartAtRank4() {
        return StartSandbox(("startRank", 4), ("fishAvailability", 2), ("equipmentAvailability", 1));
    }

    static ObjectData Place(Backbone backbone, string id, int m, int n) {
        return TestGame.Place(backbone, id, new Coord(m, n));
    }

    // Runs frames until the condition holds; the model runs on its own thread, so a read that meets
    // a collection while the model changes it counts as not yet.
    static bool Until(System.Func<bool> condition, int frames) {
        return Engine.RunUntil(() => {
            // Only InvalidOperationException, which is what a collection changed during
            // enumeration throws, counts as "not yet"; any other exception still fails the test.
            try { return condition(); } catch (System.InvalidOperationException) { return false; }
        }, frames);
    }

    static void OpenAtFastForward(Backbone backbone) {
        // The clock is clicked to start the time before fast forward is turned on.
        TestGame.Click(backbone.gameUI.gameBar.dateAndTimeControls);
        backbone.gameUI.gameBar.fastForwardButton.isOn = true;
    }

    static ObjectData FirstGuest() {
        var model = ModelThread.model;
        ObjectData guest = null;
        // Only a guest already in the game world counts; the last value assigned inside the
        // condition is returned.
        Assert.True(Until(() => (guest = model.GetObjectsByHasSpec("guest").FirstOrDefault(g => g.inGameWorld)) != null, 2000), "no guest came in");
        return guest;
    }

    static ObjectData Held(ObjectData host, string id) {
        // Gives null when the host holds nothing with that spec id.
        return host.hosting.GetObjectsHostedOnMe().FirstOrDefault(o => o.specId == id);
    }

    static void MakeNeed(ObjectData guest, GuestData.Moodlet need) {
        // The write runs on the model thread through ModelThread.Do; the tests later take a value
        // above 0 as the need being met.
        ModelThread.Do(() => guest.guest.moodlets[need] = -1);
    }

    [Fact]
    public void ThirstyGuestBuysACanFromTheVendingMachineAndBinsIt() {
        var backbone = StartAtRank4();
        var model = ModelThread.model;
        Place(backbone, "colaMachine", 1, 3);
        Place(backbone, "bin", 3, 5);
        OpenAtFastForward(backbone);
        var guest = FirstGuest();
        MakeNeed(guest, GuestData.Moodlet.thirst);

        // The last entry of moneyHistoryByType is taken before the sale and then polled for
        // FoodAndDrinkSales.
        var sales = model.playerData.resources.moneyHistoryByType.Last();
        Assert.True(Until(() => Held(guest, "cola") != null && sales[ResourceData.MoneyType.FoodAndDrinkSales] > 0, 3000), "the guest bought no cola");
        // Binned once drunk: it goes before the time a guest with no bin in reach would drop it.
        var can = Held(guest, "cola");
        int drunk = 0;
        // While the can is alive its useTimer is copied on every check, so drunk ends as the last
        // value seen before the can was gone.
        Assert.True(Until(() => { if (can.isAlive) { drunk = can.item.useTimer; } return !can.isAlive; }, 3000), "the can was not thrown away");
        // The last timer must lie from consumptionTime up to consumptionTime + dropTime - 1; with
        // 100 and 50 that is 100 to 149, so the can was binned after it was drunk and before it
        // would have been dropped.
        Assert.InRange(drunk, can.GetSpec().item.consumptionTime, can.GetSpec().item.consumptionTime + can.GetSpec().item.dropTime - 1);
    }

    [Fact]
    public void GuestWithNoBinDropsRubbishThatAHiredCleanerSweepsWithABroom() {
        var backbone = StartAtRank4();
        var model = ModelThread.model;
        Place(backbone, "colaMachine", 1, 3);
        Place(backbone, "toolCupboard", 6, 3);
        OpenAtFastForward(backbone);
        FirstGuest();
        // Each finished can is dropped on the floor by chance, so guests keep buying until one is.
        ObjectData rubbish = null;
        // At most 100 rounds are run; each one makes every guest in the world who holds nothing
        // thirsty, then waits up to 60 frames for rubbish.
        for (int i = 0; i < 100 && rubbish == null; i++) {
            ModelThread.Do(() => {
                foreach (var g in model.GetObjectsByHasSpec("guest").Where(g => g.inGameWorld && !g.hosting.GetObjectsHostedOnMe().Any())) {
                    g.guest.moodlets[GuestData.Moodlet.thirst] = -1;
                }
            });
            Until(() => (rubbish = model.GetObjectsBySpecId("rubbish").FirstOrDefault()) != null, 60);
        }
        Assert.NotNull(rubbish);

        // The cleaner is hired only once rubbish exists; when the rubbish is gone, the cleaner
        // must hold the item with spec id 26_broom.
        var cleaner = TestGame.Hire(backbone, "cleaning");
        Assert.True(Until(() => !rubbish.isAlive, 3000), "the rubbish was not swept");
        Assert.NotNull(Held(cleaner, "26_broom"));
    }

    [Fact]
    public void TiredGuestSitsAtThePicnicTableAndAHiredCleanerWipesItWithASponge() {
        var backbone = StartAtRank4();
        Place(backbone, "toolCupboard", 6, 1);
        var table = Place(backbone, "picnicTable", 5, 4);
        // Here the cleaner is hired before time starts, unlike in the rubbish test.
        var cleaner = TestGame.Hire(backbone, "cleaning");
        OpenAtFastForward(backbone);
        var guest = FirstGuest();
        MakeNeed(guest, GuestData.Moodlet.energy);

        // Sitting down shows as the guest being hosted by the table.
        Assert.True(Until(() => guest.hosting.hostObject == table, 3000), "the guest did not sit down");
        Assert.True(Until(() => guest.guest.moodlets[GuestData.Moodlet.energy] > 0, 600), "sitting did not rest the guest");
        // viewCount above 0 marks the table as needing cleaning, and the cleaner must hold the
        // sponge at the same check.
        Assert.True(Until(() => table.needsCleaning.viewCount > 0 && Held(cleaner, "27_sponge") != null, 3000), "the cleaner fetched no sponge");
        // The count back at 0 means the table was wiped.
        Assert.True(Until(() => table.needsCleaning.viewCount == 0, 3000), "the table was not cleaned");
    }

    // The bladder need comes at rank 4; the toilet, bought from the facilities, relieves it and lets
    // the guest out again.
    [Fact]
    public void GuestInNeedWalksIntoTheToiletAndComesOutRelieved() {
        var backbone = StartAtRank4();
        // The toilet is bought through the build window, with BuildingTests.OpenBuildButton in the
        // layout category.
        TestGame.Click(BuildingTests.OpenBuildButton(backbone, "layoutButton", "toilet", "toilet"));
        TestGame.Use(PlaceTool.instance, new Coord(1, 3));
        ObjectData toilet = null;
        Assert.True(Until(() => (toilet = TestGame.Read(() => ModelThread.model.GetObjectsBySpecId("toilet").FirstOrDefault())) != null, 300), "no toilet was bought");
        OpenAtFastForward(backbone);
        var guest = FirstGuest();
        MakeNeed(guest, GuestData.Moodlet.bladder);

        Assert.True(Until(() => guest.hosting.hostObject == toilet, 3000), "the guest did not walk in");
        // Walking in and coming out show as the guest's host becoming the toilet and then becoming
        // something else.
        Assert.True(Until(() => guest.hosting.hostObject != toilet, 3000), "the guest did not come out");
        Assert.True(guest.guest.moodlets[GuestData.Moodlet.bladder] > 0);
    }

    [Fact]
    public void AutofeederFeedsTheFishInItsTank() {
        var backbone = TestGame.StartSandbox();
        var model = ModelThread.model;
        Place(backbone, "tank_2_2", 2, 2);
        // The fish goes at the tank's own coordinate (2, 2); it is not fed until a food is picked.
        var fish = Place(backbone, "clownfish", 2, 2);
        var feeder = Place(backbone, "autofeeder", 3, 3);
        Assert.False(fish.animal.fed);
        int money = model.playerData.resources.money;

        // The feeder's window offers the foods; picking one fills the feeder and feeds the tank.
        var window = backbone.gameUI.windowManager.OpenWindow(feeder);
        Engine.RunUntil(() => false, 60);
        // The dropdown is the foodSelector field of the window's one Autofeeder component; its
        // button opens the list, and the food is then clicked by its shown text.
        var food = TestGame.Field<DropdownWrapper>(window.GetComponentsInChildren<WindowComponents.Autofeeder>().Single(), "foodSelector");
        TestGame.Click(food.button);
        Engine.RunUntil(() => false, 10);
        // The entry is matched on the text from SS, the same text the list shows.
        TestGame.Click(food.GetComponentsInChildren<FlatTextButton>().First(b => b.textWrapper.text.text == SS.Get("orangePellet")));
        Assert.True(Until(() => fish.animal.fed, 300), "the feeder fed nothing");
        Assert.True(feeder.autofeeder.contents > 0);
        // The drop in money shows that the food was paid for.
        Assert.True(model.playerData.resources.money < money);
    }

    [Fact]
    public void LiveCultureFeedsATankAndAHiredAquaristFeedsTheCulture() {
        // No startRank is set here, only the fish and equipment availability.
        var backbone = StartSandbox(("fishAvailability", 2), ("equipmentAvailability", 1));
        Place(backbone, "tank_2_2", 1, 3);
        var seahorse = Place(backbone, "seahorse", 1, 3);
        var culture = Place(backbone, "brineShrimpCulture", 0, 1);
        Place(backbone, "foodBox", 7, 1);
        TestGame.Hire(backbone, "feeding");
        OpenAtFastForward(backbone);

        Assert.True(Until(() => seahorse.animal.fed, 3000), "the seahorse got no brine shrimp");
        // The culture feeds the seahorse, and the hired aquarist's feeding shows as fedAmount
        // above 0.
        Assert.True(Until(() => culture.liveCulture.fedAmount > 0, 3000), "the culture was not fed");
    }

    [Fact]
    public void SandboxPastRankTwoBringsAMerchantATradeAndASideObjective() {
        var backbone = TestGame.StartSandbox();
        var model = ModelThread.model;
        var messages = model.playerData.logManager.messages;
        TestGame.Click(backbone.gameUI.gameBar.dateAndTimeControls);
        // Raising basePrestige to 300 through a scenario action on the model thread takes the
        // sandbox past rank two; the clock was clicked first so that time runs.
        ModelThread.Do(() => model.playerData.scenario.Do(new ScenarioAction { basePrestige = 300 }, null));

        // Three messages are awaited, and then each kind is looked for among them: a merchant with
        // animals enclosed, a trade that wants something, and a message whose first button starts
        // a side objective.
        Assert.True(Until(() => messages.Count >= 3, 600), "the sandbox's events did not come");
        Assert.Contains(messages, m => m.id == "merchant" && m.enclosedCreateOne.Count > 0);
        Assert.Contains(messages, m => m.trade != null && m.trade.want.Count > 0);
        Assert.Contains(messages, m => m.buttons != null && m.buttons[0].doOnClick[0].sideObjectiveStart != null);
    }

    [Fact]
    public void MerchantOfferIsBoughtThroughItsReplyAndRefusedWithoutTheMoney() {
        var backbone = TestGame.StartSandbox();
        var model = ModelThread.model;
        var resources = model.playerData.resources;
        var messages = model.playerData.logManager.messages;
        ModelThread.Do(() => model.playerData.scenario.Do(new ScenarioAction { basePrestige = 200 }, null));
        Assert.True(Until(() => messages.Any(m => m.id == "merchant"), 300), "no merchant came");
        var offer = messages.First(m => m.id == "merchant");
        // The price is the fourth insert of the message, read as an int.
        int cost = int.Parse(offer.inserts[3]);

        TestGame.Click(backbone.gameUI.gameBar.messageButton);
        Engine.RunUntil(() => false, 60);
        // The row is found by its id, which is the offer's uid as text.
        TestGame.Click(backbone.gameUI.messageWindow.messageList.GetComponentsInChildren<LogRow>().First(r => r.id == offer.uid.ToString()));
        Engine.RunUntil(() => false, 30);
        var reply = backbone.gameUI.messageWindow.messageArea.GetComponentsInChildren<Reply>().Single().GetComponentsInChildren<FlatTextButton>().Single();

        // With one less than the cost, the reply is refused: yourReply stays 0 and money is not
        // touched.
        ModelThread.Do(() => resources.money = cost - 1);
        Engine.RunUntil(() => false, 10);
        TestGame.Click(reply);
        Engine.RunUntil(() => false, 30);
        Assert.Equal(0, offer.yourReply);
        Assert.Equal(cost - 1, resources.money);

        // With exactly the cost, the purchase goes through and leaves 0; a cost of 500 gives 500 -
        // 500 = 0.
        ModelThread.Do(() => resources.money = cost);
        Engine.RunUntil(() => false, 10);
        TestGame.Click(reply);
        Assert.True(Until(() => offer.yourReply == 1, 600), "the offer was not bought");
        Assert.Equal(0, resources.money);
        // The animals come later than the reply, so there is a separate wait for them.
        Assert.True(Until(() => offer.enclosed != null && offer.enclosed.Count > 0, 600), "no animals came with the offer");
    }
}
