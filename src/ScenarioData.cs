/*
 * Runs a scenario as a set of sections plus global triggers and carries out the actions they fire.
 * Init indexes the sections by id and loads the triggers. Update then starts the pending start
 * section, fires each global trigger once its condition is met, and updates the current sections
 * each frame. Every fired action goes through Do, which applies the first field the action has set
 * and then stops. For sandbox games, SetForSandbox fills globalTriggers with prestige-gated
 * merchants, trades and generated side objectives, adding the objectives to sections so Init can
 * index them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ScenarioData{

    public string campaign;
    public int campaignNumber;
    public string startSection;
    public List<string> currentSections;
    public List<ScenarioSection> sections;
    public List<Trigger> globalTriggers;
    public bool didHover;
    public bool didPan;
    public bool didOrbit;
    public bool didZoom;
    public bool didHome;
    public bool didMove;
    /// <summary>
    /// Not serialized; rebuilt from sections in Init, so any lookup by section id before Init (or
    /// for a section added after it) misses.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore] public Dictionary<string, ScenarioSection> sectionById = new Dictionary<string, ScenarioSection>();

    Model model;
    int counter;
    bool initialised;
    /// <summary>
    /// Runtime-only flag, excluded from JSON like sectionById.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore] public bool objectivesAnimating;

    private static Dictionary<int, float> offsetByDifferentTypes = new Dictionary<int, float>() { { 0, 0f }, { 1, 0f }, { 2, 0.5f }, { 3, 0.33f } };
    private static string[] objectiveMessageIds = new string[] { "observe", "observe_3", "wealthy_benefactor", "wealthy_benefactor_2", "sponsored_exhibit" };
    private static Dictionary<string, string> objectiveTitleByMessageId = new Dictionary<string, string>() { { "observe", "observe" }, { "observe_3", "observe" }, { "wealthy_benefactor", "wealthy_benefactor" }, { "wealthy_benefactor_2", "wealthy_benefactor" }, { "sponsored_exhibit", "sponsored_exhibit" } };
    private static Dictionary<string, string> objectiveInsertByMessageId = new Dictionary<string, string>() { { "observe", "objGroup" }, { "observe_3", "objGroup" }, { "wealthy_benefactor", "objPerson" }, { "wealthy_benefactor_2", "objPerson" }, { "sponsored_exhibit", "objGroup" } };

    /// <summary>
    /// Side-objective money amounts are rounded to the nearest multiple of this, and prestige to
    /// the nearest multiple of roundPrestigeTo.
    /// </summary>
    private const int roundMoneyTo = 100;
    private const int roundPrestigeTo = 5;

    /// <summary>
    /// Must run before Update or Do, since both resolve section ids through sectionById and Do
    /// needs model. A duplicate sectionId overwrites the earlier entry in the index, though both
    /// sections still receive Init.
    /// </summary>
    internal void Init(Model model){
        this.model = model;
        foreach(var s in sections){
            sectionById[s.sectionId] = s;
            s.Init(model, this);
        }
        if(globalTriggers != null){
            foreach(var t in globalTriggers){
                // Global triggers belong to no section, so they are loaded with a null section.
                t.Load(null);
            }
        }
    }

    /// <summary>
    /// Called repeatedly; the start section is launched once on the first call and the field is
    /// cleared so later calls skip it.
    /// </summary>
    internal void Update(){
        if(startSection != null){
            sectionById[startSection].Start();
            startSection = null;
        }

        if(globalTriggers != null){
            // Iterates over a copy so actions run by a trigger can change globalTriggers without
            // breaking the enumeration. A fired trigger is marked inactive and never fires again.
            foreach(var t in new List<Trigger>(globalTriggers)){
                if(!t.inactive && t.IsComplete(model)){
                    Do(t.doOnTrigger, null);
                    t.inactive = true;
                }
            }
        }

        // With no current sections there is nothing to update; global triggers above still ran.
        if(currentSections.Count == 0) return;

        // First trigger any section complete actions, before the sections id on their completed lists have been changed
        foreach(var id in new List<string>(currentSections)){
            var section = sectionById[id];
            section.Update();
        }

    }

    void StartSection(string sectionId){
        sectionById[sectionId].Start();
    }

    /// <summary>
    /// True as soon as any current section has openLock set.
    /// </summary>
    internal bool IsOpenLocked(){
        foreach(string s in currentSections) {
            if(sectionById[s].openLock){
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A null list is a no-op; actions run in array order, each with the same section context.
    /// </summary>
    public void Do(ScenarioAction[] doList, ScenarioSection section = null){
        if(doList != null){
            foreach(var a in doList){
                Do(a, section);
            }
        }
    }

    /// <summary>
    /// Checks the action's fields in a fixed order and performs only the first one set, then
    /// returns. An action with both message and money set therefore only logs the message.
    /// Section-scoped actions (openLock, trigger activation) log an error and do nothing when
    /// section is null, as happens for global triggers.
    /// </summary>
    public void Do(ScenarioAction e, ScenarioSection section){
        Debug.Log("e = " + e.ToString());

        if(e.popupMessage != null){
            model.playerData.logManager.LogMessage(new MessageData() { id = e.popupMessage, forcePause = true });
            return;
        }

        if(e.message != null){
            // Only messages that do not force a pause are flagged as new; pausing ones are left as
            // authored.
            if(!e.message.forcePause){
                e.message.isNew = true;
            }
            
            model.playerData.logManager.LogMessage(e.message);
            return;
        }

        if(e.moveOnToSection != null){
            // Section ids are looked up directly, so an unknown id throws KeyNotFoundException
            // rather than being skipped.
            sectionById[e.moveOnToSection].Start();
            return;
        }

        if(e.money != 0){
            model.playerData.resources.ChangeMoneyAtMouse(e.money, ResourceData.MoneyType.Gift, 0f);
            // Sound playback goes through RenderThread.Do, as do the other UI and menu calls in
            // this method.
            RenderThread.Do(()=>{SingletonPrefab<Backbone>.instance.PlaySound("rewardMoney");});
            return;
        }

        if(e.setOpenLock != null){
            if(section == null){
                Debug.LogError("Error: setOpenLock action done with no section supplied");
                return;
            }
            section.openLock = e.setOpenLock.value;
            return;
        }

        if(e.activateTrigger != null){
            if(section == null){
                Debug.LogError("Error: activateTrigger action done with no section supplied");
                return;
            }
            section.ActivateTrigger(e.activateTrigger, true);
            return;
        }

        if(e.deactivateTrigger != null){
            if(section == null){
                Debug.LogError("Error: deactivateTrigger action done with no section supplied");
                return;
            }
            section.ActivateTrigger(e.deactivateTrigger, false);
            return;
        }

        if(e.sideObjectiveAvailable != null){
            // Only announces the side objective with the section's generated message; starting it
            // is a separate sideObjectiveStart action, usually attached to that message's button.
            model.playerData.logManager.LogMessage(sectionById[e.sideObjectiveAvailable].GenerateMessage());
            return;
        }

        if(e.sideObjectiveStart != null){
            sectionById[e.sideObjectiveStart].Start();
            return;
        }

        // Zero means unset for numeric fields, so an action cannot set maxRank, money, prestige or
        // grant change to zero.
        if(e.maxRank != 0){
            model.gameParameters.maxRank = e.maxRank;
            return;
        }

        if(e.returnToCampaignScreen){
            RenderThread.Do(()=>{SingletonPrefab<Backbone>.instance.ExitGameAndReturnToMenu(campaign);});
            return;
        }

        if(e.unpause) {
            // Resumes by simulating a click on the date-and-time control, and only when the game
            // is paused, so an unpaused game is not toggled into pause.
            if(model.isPaused) {
                RenderThread.Do(() => { SingletonPrefab<Backbone>.instance.gameUI.gameBar.dateAndTimeControls.ButtonClicked(); });
            }
            return;
        }
        
        if(e.unlock != null){
            model.playerData.unlockableManager.SetUnlocked(e.unlock);
            return;
        }

        if(e.unlockMany != null){
            for(int i=0; i < e.unlockMany.Length; i++){
                model.playerData.unlockableManager.SetUnlocked(e.unlockMany[i]);
            }
            return;
        }

        if(e.basePrestige != 0){
            model.playerData.resources.AddBasePrestige(e.basePrestige);
            return;
        }

        if(e.grantChange != 0){
            model.gameParameters.dailyGrant += e.grantChange;
            return;
        }

        if(e.completeLevel){
            RenderThread.Do(()=>{
                GlobalSave.instance.UpdateCampaignProgress(campaign, campaignNumber);
                // Level, difficulty and total game days passed (this corresponds to the total number of game days passed + 1)
                GlobalSave.instance.SaveLevelStats(model.mapName, model.gameParameters.difficulty, model.dateAndTimeData.dayTick.dayNumber +1);
            });
            return;
        }

        if(e.merchant != null){
            model.playerData.logManager.LogMessage(GenerateMerchant(e.merchant));
            return;
        }

        if(e.newStaff != null){
            model.staffManager.GenerateSpecificStaffs(e.newStaff);
            return;
        }

        if(e.available != null){
            model.playerData.unlockableManager.SetAvailable(e.available);
            return;
        }

        if(e.makeAGuest != null) {
            // Puts the named moodlet on the object with spec id "guest" and sets its value to -1.
            model.GetObjectBySpecId("guest").guest.moodlets[GuestData.moodletByName[e.makeAGuest]] = -1;
            return;
        }

        if(e.enableMoodletAtRank != null) {
            model.gameParameters.SetMoodletAppearsAtRank(GuestData.moodletByName[e.enableMoodletAtRank.moodlet], e.enableMoodletAtRank.rank);
            return;
        }

        if(e.whaleSharkCutscene){
            SingletonPrefab<Backbone>.instance.worldCamera.DoWhaleSharkCutscene();
            return;
        }

        if(e.breedingEnabled){
            model.gameParameters.breedingDisabled = false;
            model.playerData.autoBreedingManager.PreInit(model);
            RenderThread.Do(()=>{SingletonPrefab<Backbone>.instance.gameUI.buildWindow.placeButtonGrid.RefreshPlaceButtons();});
            return;
        }

        if(e.removeEntranceLock){
            model.GetObjectByTag("entrance").entrance.lockedClosed = false;
            return;
        }

        if(e.ecology != 0){
            model.playerData.resources.ChangePointsAtMouse(PointType.Ecology, e.ecology, 0f);
            RenderThread.Do(()=>{SingletonPrefab<Backbone>.instance.PlaySound("rewardMoney");});
            return;
        }

        if(e.science != 0){
            model.playerData.resources.ChangePointsAtMouse(PointType.Science, e.science, 0f);
            RenderThread.Do(()=>{SingletonPrefab<Backbone>.instance.PlaySound("rewardMoney");});
            return;
        }

    }

    /// <summary>
    /// Builds a purchase offer: the single button is gated on having at least cost in money, and
    /// clicking it pays cost through a negative money action. Each id placed in enclosedCreateOne
    /// is one object delivered with the message.
    /// </summary>
    private MessageData GenerateMerchant(MerchantData merchant) {
        int cost = GetMerchantCost(merchant);
        
        MessageData message = new MessageData() {
            id = merchant.messageId == null ? "merchant" : merchant.messageId,
            enclosedCreateOne = new List<string>(),
            buttons = new List<MessageButton>() { new MessageButton() {
                    req = new Objective() { conditions = new Condition[] { new Condition() { haveMoney = new Condition.HaveMoney() { quantity = cost } } } },
                    doOnClick = new ScenarioAction[] { new ScenarioAction() { money = -cost } }
                }
            }
        };

        List<string> inserts;

        // Two forms: a list of ids (one object each, inserted as "animals" with the first id as
        // the named example), or one id repeated quantity times.
        if(merchant.ids != null) {
            for(int i=0; i < merchant.ids.Length; i++) {
                message.enclosedCreateOne.Add(merchant.ids[i]);
            }
            inserts = new List<string>() { "animals", "*" + merchant.ids[0], merchant.ids.Length.ToString(), cost.ToString() };
        } else {
            for(int i = 0; i < merchant.quantity; i++) {
                message.enclosedCreateOne.Add(merchant.id);
            }
            inserts = new List<string>() { merchant.id, "*" + merchant.id, merchant.quantity.ToString(), cost.ToString() };
        }

        message.isNew = true;
        message.inserts = inserts;

        return message;
    }

    /// <summary>
    /// With ids, each item's premium-adjusted cost is rounded separately and summed; with a single
    /// id, cost times quantity times premium is rounded once. Example: cost 150, quantity 3,
    /// premium 1.1 gives RoundToInt(495) = 495. Any exception from the cost lookup yields a free
    /// offer of 0 after logging.
    /// </summary>
    private int GetMerchantCost(MerchantData merchant) {
        try {
            if(merchant.ids != null) {
                int cost = 0;
                for(int i = 0; i < merchant.ids.Length; i++) {
                    cost += Mathf.RoundToInt(model.costData.GetCost(merchant.ids[i])  * model.gameParameters.GetMerchantPremium());
                }
                return cost;
            } else {
                return Mathf.RoundToInt(model.costData.GetCost(merchant.id) * merchant.quantity * model.gameParameters.GetMerchantPremium());
            }
        } catch(Exception) {
            Debug.LogException(new Exception("Error: Merchant id does not match an object " + merchant.id));
            return 0;
        }
        
    }

    internal void UIRecreated(){
        foreach(var section in sections){
            section.UIRecreated();
        }
    }

    /// <summary>
    /// Generates sandbox events in four passes: merchants at odd indices, trades, merchants at even
    /// indices, then side objectives. Each event is a global trigger that fires when prestige
    /// reaches a value rising with the index, so offers spread across the game. The HashSets carry
    /// which animals are already offered or requested between passes, steering later passes toward
    /// different animals.
    /// </summary>
    internal void SetForSandbox(ScenarioSetup setup, Model m) {

        // trades
        // merchants
        // optional objective ... with time probably.
        HashSet<ObjectSpec> hashTrade = new HashSet<ObjectSpec>();


        globalTriggers = new List<Trigger>();
        model = m;

        var totalAnimals = SingletonPrefab<Backbone>.instance.store.GetSpecsWithTag("animal")
            .Where(spec => m.playerData.unlockableManager.IsAvailableOrExcluded(spec)).Count();

        // Counts scale with how many animals are available or excluded. A setup value of -1 gives
        // a factor of 0 here, but the >= 0 checks below skip that pass entirely. Both counts are
        // raised to at least 10.
        int totalTrades = Mathf.RoundToInt(Parameters.values.numberOfTradesRatioToTotalAnimals * totalAnimals * (setup.trades + 1));
        int totalMerchants = Mathf.RoundToInt(Parameters.values.numberOfMerchantRatioToTotalAnimals * totalAnimals * (setup.merchants + 1));
        if(totalTrades < 10) {
            totalTrades = 10;
        }
        if(totalMerchants < 10) {
            totalMerchants = 10;
        }
        float gameFrequency = m.gameParameters.GetSandboxEventFrequencyConstant();

        if(setup.merchants >= 0) {
            // Odd indices only; the even ones are used by the second merchant pass after trades,
            // so merchants interleave in prestige with the same spacing. Example: totalMerchants
            // 10 gives i = 1,3,5,7,9 here and 2,4,6,8,10 later, at fractions 0.05, 0.25, ... of
            // gameFrequency.
            for(int i = 1; i <= totalMerchants; i += 2) {
                int prestige = GetPrestigeForEvent((i - 0.5f) * gameFrequency / totalMerchants);
                int rank = model.gameParameters.GetRank(prestige);

                ObjectSpec specHave;
                // fishAvailability 2 and 1 pick from available animals one rank above the event's
                // rank (differing only in includeUnlocked); other values pick an excluded animal
                // at the event's rank.
                if(setup.fishAvailability == 2) {
                    specHave = GetRandomAvailableAnimal(rank + 1, hashTrade, null, true);
                } else if(setup.fishAvailability == 1) {
                    specHave = GetRandomAvailableAnimal(rank + 1, hashTrade, null, false);
                } else {
                    specHave = GetRandomExcludedAnimal(rank, hashTrade);
                }

                if(specHave != null) {
                    hashTrade.Add(specHave);

                    Trigger tri = new Trigger();
                    tri.conditions = new Condition[] { new Condition { havePoints = new Condition.HavePoints { id = PointType.Prestige, quantity = prestige } } };
                    tri.doOnTrigger = new ScenarioAction[] {
                        new ScenarioAction() {
                            merchant = new MerchantData() {
                                id = specHave.id,
                                quantity = GetQuantityForAnimal(specHave, m, true)
                            }
                        }
                    };

                    globalTriggers.Add(tri);
                }

            }
        }

        // availOrGotSpecs holds animals already requested in trades; tradeAvailOrGotSpecs and
        // tradeHaveSpecs hold animals offered in trades. tradeHaveSpecs starts with the first-pass
        // merchant animals so trades do not offer those again.
        HashSet<ObjectSpec> availOrGotSpecs = new HashSet<ObjectSpec>();
        HashSet<ObjectSpec> tradeAvailOrGotSpecs = new HashSet<ObjectSpec>();
        HashSet<ObjectSpec> tradeHaveSpecs = new HashSet<ObjectSpec>(hashTrade);

        if(setup.trades >= 0) {
            for(int i = 1; i <= totalTrades; i++) {

                int prestige = GetPrestigeForEvent(i * gameFrequency / totalTrades);
                int rank = model.gameParameters.GetRank(prestige);

                ObjectSpec specHave;
                if(setup.fishAvailability == 2) {
                    specHave = GetRandomAvailableAnimal(rank + 1, tradeHaveSpecs, null, true);
                } else if(setup.fishAvailability == 1) {
                    specHave = GetRandomAvailableAnimal(rank + 1, tradeHaveSpecs, null, false);
                } else {
                    specHave = GetRandomExcludedAnimal(rank + 1, tradeHaveSpecs);
                }
                // For fishAvailability 0 or below, an empty pick at rank+1 retries with excluded
                // animals at the event's own rank.
                if(specHave == null && setup.fishAvailability <= 0) {
                    specHave = GetRandomExcludedAnimal(rank, tradeHaveSpecs);
                }

                if(specHave != null) {
                    // The requested animal must have more than one growth stage, since the trade
                    // wants it fully grown, and must differ from the offered one. Fallbacks widen
                    // the search: first letting it match an animal already offered in a trade,
                    // then searching one rank higher.
                    ObjectSpec specWant = GetRandomAvailableAnimal(rank, availOrGotSpecs, (ObjectSpec s) => {
                        return s.animal.stages.Count > 1 && s != specHave;
                    }, true, hashTrade);
                                        
                    if(specWant == null) {
                        specWant = GetRandomAvailableAnimal(rank, availOrGotSpecs, (ObjectSpec s) => {
                            return s.animal.stages.Count > 1;
                        }, true, tradeAvailOrGotSpecs);
                        if(specWant == null) {
                            specWant = GetRandomAvailableAnimal(rank + 1, availOrGotSpecs, (ObjectSpec s) => {
                                return s.animal.stages.Count > 1;
                            }, true, hashTrade);
                            if(specWant == null ) {
                                Debug.LogWarning("Could not find a good thing to request in trade for {0}. Rank {1}".Insert(specHave.id, rank));
                            }
                        }
                    }

                    // Sets are only updated for trades actually created, so a failed pick leaves
                    // the animal free for later events.
                    if(specWant != null && specHave != specWant) {
                        tradeHaveSpecs.Add(specHave);
                        availOrGotSpecs.Add(specWant);
                        tradeAvailOrGotSpecs.Add(specHave);

                        Trigger tri = new Trigger();
                        tri.conditions = new Condition[] { new Condition { havePoints = new Condition.HavePoints { id = PointType.Prestige, quantity = prestige } } };
                        tri.doOnTrigger = new ScenarioAction[] {
                            GenerateTrader(specHave, specWant, GetQuantityForAnimal(specHave, m, true, 0.7f))
                        };
                        

                        globalTriggers.Add(tri);
                    }

                }
            }
        }

        // Animals offered by trades join the merchant set, so the second merchant pass avoids them
        // and side objectives treat them as obtainable.
        hashTrade.UnionWithNoAlloc(tradeAvailOrGotSpecs);

        if(setup.merchants >= 0) {
            for(int i = 2; i <= totalMerchants; i += 2) {
                int prestige = GetPrestigeForEvent((i - 0.5f) * gameFrequency / totalMerchants);
                int rank = model.gameParameters.GetRank(prestige);
                ObjectSpec specHave;
                if(setup.fishAvailability == 2) {
                    specHave = GetRandomAvailableAnimal(rank + 1, hashTrade, null, true);
                } else if(setup.fishAvailability == 1) {
                    specHave = GetRandomAvailableAnimal(rank + 1, hashTrade, null, false);
                } else {
                    specHave = GetRandomExcludedAnimal(rank, hashTrade);
                }

                // Mirrors the trade fallback but in the other direction: after an empty pick at
                // the event's rank, excluded animals one rank higher are tried.
                if(specHave == null && setup.fishAvailability <= 0) {
                    specHave = GetRandomExcludedAnimal(rank + 1, hashTrade);
                }

                if(specHave != null) {
                    hashTrade.Add(specHave);

                    Trigger tri = new Trigger();
                    tri.conditions = new Condition[] { new Condition { havePoints = new Condition.HavePoints { id = PointType.Prestige, quantity = prestige } } };
                    tri.doOnTrigger = new ScenarioAction[] {
                        new ScenarioAction() {
                            merchant = new MerchantData() {
                                id = specHave.id,
                                quantity = GetQuantityForAnimal(specHave, m, true),
                                ids = null
                            }
                        }
                    };

                    globalTriggers.Add(tri);
                }
            }
        }

        // Same set object as availOrGotSpecs, not a copy; side-objective picks are added to it
        // too, so objectives avoid animals requested in trades and each other.
        HashSet<ObjectSpec> objectiveExceptSpecs = availOrGotSpecs;

        if(setup.sideObjectives >= 0) {
            // Ten objectives per setup level: sideObjectives 0 gives 10, 1 gives 20.
            int totalOptional = (setup.sideObjectives + 1) * 10;
            for(int i = 1; i <= totalOptional; i++) {
                int prestige = GetPrestigeForEvent(i * gameFrequency / totalOptional);
                int rank = model.gameParameters.GetRank((int)(prestige * 1f));
                // Base reward grows with rank: rank 2 gives 3000 before the size-based addition
                // below.
                var reward = rank * 1000 + 1000;

                
                var spec = GetRandomAvailableAnimal(rank, objectiveExceptSpecs, null, true, hashTrade);

                if(spec != null) {
                    objectiveExceptSpecs.Add(spec);
                    int quantity;
                    // Animals sold by merchants or trades get a multiplier that rounds the
                    // size-based maximum to 0, so the quantity is held to its computed minimum;
                    // others use 0.7.
                    if(hashTrade.Contains(spec)) {
                        quantity = GetQuantityForAnimal(spec, m, false, 0.00001f, true);
                    } else {
                        quantity = GetQuantityForAnimal(spec, m, false, 0.7f, true);
                    }

                    // Adds a bonus proportional to quantity times average size (scaled by
                    // 25/100*100) to the rank-based base.
                    reward += (quantity * spec.animal.GetAverageSize() * 25 / 100 * 100);

                    Trigger tri = new Trigger();
                    tri.conditions = new Condition[] { new Condition { havePoints = new Condition.HavePoints { id = PointType.Prestige, quantity = prestige } } };
                    tri.doOnTrigger = new ScenarioAction[] { GenerateSideObjective(setup, spec, quantity, reward) };

                    globalTriggers.Add(tri);

                }
            }
        }

        // Runs last, after all sandbox triggers have been generated.
        m.staffManager.SetModel(m);
    }

    /// <summary>
    /// Starting from index r, steps through staffNumbers with wraparound until it finds a staff
    /// whose skills include "cleaning". If it comes back to the start index it logs a warning and
    /// returns that index.
    /// </summary>
    private int GetStaffNumberWithCleaning(List<int> staffNumbers, int r) {
        int sR = r;
        while(!SingletonPrefab<Backbone>.instance.store.staffById["staff" + staffNumbers[r % staffNumbers.Count]].skills.ContainsKey("cleaning")) {
            r = (r + 1) % staffNumbers.Count;
            if(r == sR) {
                Debug.LogWarning("Gone right through, that means there are no staff with cleaning. Could be a mod?");
                return r;
            }

        }
        Debug.Log("This staff has cleaning.");
        return r;
    }


    /// <summary>
    /// Builds an optional section for keeping quantity of spec and adds it to sections. The
    /// returned action only posts an offer message whose button starts the section. Because
    /// sectionById is filled in Init, the sideObjectiveStart lookup only resolves once Init has
    /// indexed sections.
    /// </summary>
    private ScenarioAction GenerateSideObjective(ScenarioSetup setup, ObjectSpec spec, int quantity, int reward) {
        // One of the five message ids is chosen at random; its title and insert prefix come from
        // the lookup tables, and the prefix gets a random number suffix.
        string id = objectiveMessageIds[model.RandomRange(0, objectiveMessageIds.Length)];
        var s = new ScenarioSection() { 
            sectionId = "opt_" + spec.id, 
            titleId = objectiveTitleByMessageId[id],
            inserts = new List<string>() { objectiveInsertByMessageId[id] + model.RandomRange(1, 5), spec.id, spec.id }
        };

        // Three reward schemes: with unlimited money, prestige only on completion. Otherwise, at a
        // random chance of sandboxSideObjectivePrestigeRewardFrequency, a money advance on start
        // and prestige on completion. Failing that, a money advance on start and money on
        // completion. Example: reward 3000 with a money-advance modifier 0.25 gives 750, already a
        // multiple of 100.
        if(setup.unlimitedMoney == 1) {
            var prestige = Utility.RoundToNearest(reward * Parameters.values.sandboxSideObjectivePrestigeRewardModifier, roundPrestigeTo);
            
            s.reward = new Reward() { basePrestige = prestige };
            s.doOnComplete = new ScenarioAction[]{
                new ScenarioAction() { basePrestige = prestige }
            };
        } else if(model.RandomRange(0f, 1f) < Parameters.values.sandboxSideObjectivePrestigeRewardFrequency){
            var money = Utility.RoundToNearest(reward * Parameters.values.sandboxSideObjectiveMoneyAdvanceModifier, roundMoneyTo);
            var prestige = Utility.RoundToNearest(reward * Parameters.values.sandboxSideObjectivePrestigeRewardModifier, roundPrestigeTo);

            s.reward = new Reward() { basePrestige = prestige };
            s.doOnStart = new ScenarioAction[]{
                new ScenarioAction() { money = money }
            };
            s.doOnComplete = new ScenarioAction[]{
                new ScenarioAction() { basePrestige = prestige }
            };
        } else {
            var money = Utility.RoundToNearest(reward * Parameters.values.sandboxSideObjectiveMoneyAdvanceModifier, roundMoneyTo);
            var rewardMoney = Utility.RoundToNearest(reward * Parameters.values.sandboxSideObjectiveMoneyRewardModifier, roundMoneyTo);

            s.reward = new Reward() { money = rewardMoney };
            
            s.doOnStart = new ScenarioAction[]{
                new ScenarioAction() { money = money }
            };
            s.doOnComplete = new ScenarioAction[] {
                new ScenarioAction() { money = rewardMoney }
            };
        }

        // One shared host requirement is used both to reach the objective and, under the timer, to
        // keep it.
        var hostsMany = new Condition.Tank.HostData[] { new Condition.Tank.HostData { id = spec.id, quantity = quantity } };

        s.objectives = new List<Objective>() {
            new Objective { id = "tankWithParameters" },
            new Objective {
                id = "tankWithXAnimal",
                conditions = new Condition[] {
                    new Condition {
                        tank = new Condition.Tank {
                            hostsMany = hostsMany,
                            insert = true,
                        }
                    }
                }
            }, 
            new Objective {
                id = "timer",
                conditions = new Condition[] {
                    new Condition {
                        tank = new Condition.Tank {
                            hostsMany = hostsMany
                        }
                    },
                    new Condition {
                        timer = new Condition.Timer {
                            ticksRemaining = 3 * 60 * 60,
                            insert = true
                        }
                    }
                }
            }
        };

        sections.Add(s);

        return new ScenarioAction() {
            message = new MessageData() {
                id = id,
                inserts = s.inserts,
                buttons = new List<MessageButton>() {
                    new MessageButton() {
                        doOnClick = new ScenarioAction[]{
                            new ScenarioAction() { sideObjectiveStart = s.sectionId }
                        }
                    }
                }
            }
        };
    }

    /// <summary>
    /// Offers quantity copies of spec in exchange for one fully grown want; the message's inserts
    /// are the offered id, its starred form and the count.
    /// </summary>
    private ScenarioAction GenerateTrader(ObjectSpec spec, ObjectSpec want, int quantity) {

        var message = new MessageData() {
            id = "standard_trade",
            inserts = new List<string>() { spec.id, "*" + spec.id, quantity.ToString() },
            trade = new TradeData { want = new List<TradeWant> {
                new TradeWant { id = want.id, fullyGrown = true }, 
            } },
            enclosedCreateOne = new List<string>()
        };

        for(int i = 0; i < quantity; i++) {
            message.enclosedCreateOne.Add(spec.id);
        }

        return new ScenarioAction(){ message = message };

    }


    private ObjectSpec GetRandomExcludedAnimal(
        int rank, 
        HashSet<ObjectSpec> exceptList, System.Func<ObjectSpec, bool> Criteria = null
     ) {
        
        return model.playerData.unlockableManager.GetRandomExcludedAnimalFromRank(rank, exceptList, Criteria);
    }

    private ObjectSpec GetRandomAvailableAnimal(
        int rank, 
        HashSet<ObjectSpec> exceptList, System.Func<ObjectSpec, bool> Criteria = null, 
        bool includeUnlocked = false, HashSet<ObjectSpec> includeList = null
    ){

        return model.playerData.unlockableManager.GetRandomAvailableAnimal(rank, exceptList, Criteria, includeUnlocked, includeList);

    }


    /// <summary>
    /// The maximum starts at min(7, round(multiplier * 20 / sqrt(average size))): size 4 with
    /// multiplier 1 gives min(7, 10) = 7, size 25 gives 4. The minimum comes from shoaling needs,
    /// plus one when min2 is set, and outside objectives from breeding group needs when breeding is
    /// present. Animals that dislike their own kind are capped at 3, or 1 for objectives. For
    /// pairs-only animals outside objectives the maximum is halved before the draw and the result
    /// doubled, so the quantity is even. The maximum is finally raised to at least the minimum.
    /// </summary>
    private static int GetQuantityForAnimal(ObjectSpec spec, Model m, bool min2, float multiplier = 1f, bool forOptionalObjective = false)
    {
        int minQuantity = 1;
        int maxQuantity = Mathf.Min(7, Mathf.RoundToInt(multiplier * 20 / Mathf.Pow((float)spec.animal.GetAverageSize(), 0.5f)));

         var stats = spec.Get<AnimalStats>(EventsSpec.GetAnimalStats);
        if(stats.shoaler != null){
            minQuantity = stats.shoaler.req;
        }
        if(min2){
            minQuantity++;
        }
        if(!forOptionalObjective && m.IsBreedingPresent() && stats.breeder != null) {
            if(stats.breeder.groupSpawner != null) {
                minQuantity = Mathf.Max(minQuantity, stats.breeder.groupSpawner.req);
            } else {
                minQuantity = Mathf.Max(minQuantity, 2);
            }
        }
        if(stats.dislikesCongeners != null || stats.dislikesConspecifics != null) {
            if(forOptionalObjective) {
                 maxQuantity = 1;
            } else {
                maxQuantity = 3;
            }
        }
        if(!forOptionalObjective && stats.pairsOnly != null) {
            maxQuantity =  Mathf.Max(1, maxQuantity / 2);
        }
        maxQuantity = Mathf.Max(maxQuantity, minQuantity);
        var quantity = m.RandomRange(minQuantity, maxQuantity);
        if(!forOptionalObjective && stats.pairsOnly != null) {
            quantity *= 2;
        }
        return quantity;
    }

    /// <summary>
    /// Computes round((1 + i + offset) ^ power * linear) using the sandbox spacing parameters. With
    /// power above 1, later events are spaced further apart in prestige.
    /// </summary>
    private static int GetPrestigeForEvent(float i) {
        return Mathf.RoundToInt(Mathf.Pow(
             1f + i + Parameters.values.sandboxEventOffset,
            Parameters.values.sandboxPowerEventSpacer
        ) * Parameters.values.sandboxLinearEventSpacer);
    }

    /// <summary>
    /// True if any section trigger or global trigger has a merchant action containing a spec whose
    /// stats mark it as aquascaping of the given type. Non-merchant actions such as trades are not
    /// checked.
    /// </summary>
    internal bool IsAquascapingAvailableLater(string type) {
        foreach(var section in sections) {
            if(section.triggers != null) {
                foreach(var tri in section.triggers) {
                    if(tri.doOnTrigger.Any(d=>d.merchant != null && d.merchant.Contains(spec=> spec.CheckStats(stats => stats.IsStatsContainsIsAquascaping(type))))) {
                        return true;
                    }
                }
            }
        }

        if(globalTriggers != null) {
            foreach(var tri in globalTriggers) {
                if(tri.doOnTrigger.Any(d => d.merchant != null && d.merchant.Contains(spec => spec.CheckStats(stats => stats.IsStatsContainsIsAquascaping(type))))) {
                    return true;
                }
            }

        }

        return false;
    }
}
