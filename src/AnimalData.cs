/*
 * Holds the per-animal state of a game object: feeding, growth stage, cached health, the current
 * eat target and breeding counters. RegisterCallbacks wires its handlers and value providers into
 * the object's event system and caches the animal spec that almost every property reads. Size,
 * food requirement and stats all flow from the current stage, which is picked by stageNumber. Each
 * day NewDay clears the one-day flags, PreDaySummary may kill the animal, counts unfed days and
 * advances growth, and PreDaySummary2 hands off to the stage's stats. Eating runs from EatObject
 * through optional movement to EatComplete, or is dropped by EatCancel or removal from the world.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;


public class AnimalData : ObjectDataChild {
    // Physical health stats.
    public int fedAmount;
    public int daysWithoutBeingFed;
    public int daysUntilNextFeed; // Negative means ready.
    public bool newToday; // Whether it's new today so it doesn't die instantly.
    public int growth; // Counting up to increase stage.
    /// <summary>
    /// Index into spec.stages; the stage property clamps it to the last stage, and colony animals
    /// show stageNumber + 1 colonies.
    /// </summary>
    public int stageNumber = 0;

    public int daysUntilNextSupplement;
    public int eatTarget; // Stores the uid of the targeted object.
    public bool cannotDie; // Insta-winning related

    public BreedingData breedingData; // Tracks the status of breeding for automatically started tanks (this objects properties are just placeholders).
    /// <summary>
    /// Cached 0 to 100 value read by GetPercentageHealth; it only changes inside UpdateHealth, so
    /// callers see stale health until Init, HostUpdated, SetFed or the unfed-day count refreshes
    /// it.
    /// </summary>
    int health;
    [JsonIgnore]
    public bool grewToday; // Whether it's grown today, so it doesn't grow twice.

    // Variables for reducing memory load.
    AnimalSpec spec;

    // Constants
    const float RandomGrowOffset = 0.3f;

    public override void RegisterCallbacks() {
        o.RegisterDo(this, Events.Init, Init);
        o.RegisterDo(this, Events.Create, Create);
        o.RegisterDo(this, Events.OnScenarioCreate, OnScenarioCreate);

        o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);

        o.RegisterDo(this, Events.NewDay, NewDay);
        o.RegisterDo(this, Events.PreDaySummary, PreDaySummary);
        o.RegisterDo(this, Events.PreDaySummary2, PreDaySummary2);

        o.RegisterDo<VisualObject>(this, Events.EditVisualObject, EditVisualObject);

        o.RegisterGet<AnimalStats>(this, Events.GetAnimalStats, GetAnimalStats);
        o.RegisterGet<bool>(this, Events.IsAllRequirementsMet, IsAllRequirementsMet);

        o.RegisterGet<List<StickerData>>(this, Events.GetStickers, GetStickers);

        o.RegisterGet<bool>(this, Events.AffectsSystemChemistry, AffectsSystemChemistry);

        o.RegisterDo<ObjectData>(this, Events.EatObject, EatObject);
        o.RegisterDo(this, Events.EatComplete, EatComplete);
        o.RegisterDo(this, Events.EatCancel, EatCancel);
        o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);

        o.RegisterGet<int>(this, Events.GetBarValue, GetBarValue);
        o.RegisterGet<float>(this, Events.GetGlobalPointModifier, GetGlobalPointModifier);
        o.RegisterDo(this, Events.HostUpdated, HostUpdated);

        o.RegisterGet<int>(this, Events.PrestigeEnjoyChance, PrestigeEnjoyChance);
        o.RegisterGet<int>(this, Events.PrestigeDislikeChance, PrestigeDislikeChance);

        o.RegisterGet<string>(this, Events.GetSpecDisplayName, GetSpecDisplayName);
        o.RegisterDo(this, Events.Remove, Remove);
        o.RegisterGet<bool>(this, Events.IsAllowedOnLand, IsAllowedOnLand);

        // Cached last because stage, foodReq and the size properties all dereference spec, so none
        // of them work before RegisterCallbacks has run.
        spec = o.GetSpec().animal;
    }

    [JsonIgnore]
    public int size {
        get { return stage.size; }
    }

    [JsonIgnore]
    public int sizeForCapacity {
        // Land-occupying animals scale their capacity size and round up; a multiplier of 1.5 would
        // turn size 5 into 7.5, giving 8.
        get { return Mathf.CeilToInt(stage.size * ((IsOccupiesLand()) ? AnimalStats.OccupiesLand.SizeMultiplier : 1)); }
    }

    // Used by prestige, which doesn't update between babies and grown
    [JsonIgnore]
    public int sizeForPrestigeBaseChance {
        get {
            // Grown stages report their real size; any baby stage reports a flat 5 regardless of
            // its actual size.
            if (stage.stats.baby == null) {
                return sizeOrFoodAmount;
            } else {
                return 5; // Babies count as if they were a 5cm grown to preserve the intended prestige.
            }
        }
    }

    [JsonIgnore]
    public int sizeOrFoodAmount {
        get { return stage.GetSizeOrFoodAmount(); }
    }

    [JsonIgnore]
    public int foodReq {
        // Greedy animals need more food; with size 5 and a multiplier of 1.5 this gives 7.5, which
        // RoundToInt turns into 8.
        get { return Mathf.RoundToInt((float)sizeOrFoodAmount * ((IsGreedy()) ? AnimalStats.Greedy.Multiplier : 1)); }
    }

    [JsonIgnore]
    public Stage stage {
        // Clamped so an overflowing stageNumber reuses the last stage: with 3 stages and
        // stageNumber 5 the index is Min(5, 2) = 2.
        get { return spec.stages[Mathf.Min(stageNumber, spec.stages.Count - 1)]; }
    }

    [JsonIgnore]
    public bool fed {
        // Because foodReq depends on the current stage, growing into a larger stage can turn a fed
        // animal back into an unfed one without fedAmount changing.
        get { return fedAmount >= foodReq; }
    }

    [JsonIgnore]
    public BreedingData autoBreedingData {
        // Lazily creates the record so this property never returns null, while the raw
        // breedingData field can still be null; Grow tests the raw field to avoid creating one as
        // a side effect.
        get {
            if (breedingData == null) {
                breedingData = new BreedingData();
            }
            return breedingData;
        }
    }

    void Init() {
        UpdateHealth();
    }

    void HostUpdated() {
        UpdateHealth();
    }

    void OnScenarioCreate() {
        if (o.GetSpec().nameSelf) {
            NameSelf();
        }
    }

    // This is created on purchase, so you can still have babies in the container browser.
    void Create() {
        // newToday stops the first PreDaySummary from counting an unfed day before the animal had
        // any chance to eat.
        SetUnfed();
        newToday = true;
        GetAnimalStats().OnCreate(o);

        if (o.GetSpec().nameSelf) {
            NameSelf();
        }
    }

    void EditVisualObject(VisualObject vo) {
        Breeding.ParentData pd;
        bool didHybridiseVisuals = false;
        // Hybrid colouring needs breeding to be present, a hybridiser on the stats and parent data
        // for this uid; any of these missing leaves the spec's own visuals.
        if (ModelThread.model.IsBreedingPresent() && GetAnimalStats().hybridiser != null && 
				ModelThread.model.playerData.autoBreedingManager.TryGetParentData(o.uid, out pd)) {
            AnimalStats.Hybridiser h = GetAnimalStats().hybridiser;
            // Indices wrap with modulo, so hue 7 with 5 hues selects index 2; a missing
            // desaturation array means 0.
            vo.SetDynamicProperties(h.hues[pd.hue % h.hues.Length], null, 
                h.patterns[pd.pattern % h.patterns.Length], h.desaturation == null ? 0 : h.desaturation[pd.hue % h.desaturation.Length]);
            didHybridiseVisuals = true;
        }

        // The flag tells the spec's edit whether hybrid colours were already applied above.
        spec.EditVisualObjectInternal(vo, true, didHybridiseVisuals);

        // Override with colony properties if present.
        // We must do colonies after doing the spec overrides to avoid the colony properties being overwritten.
        if (spec.colonies != null) {
            SetNumberOfColonies(stageNumber, vo);
        }
    }

    internal int GetFoodAmount() {
        // Remaining food still needed; it goes negative when SetFed has added more than foodReq.
        return foodReq - fedAmount;
    }

    // Used both for calculating tank capacity and also by filters. 0 if no bioload should register with capacity / has a special filter that deals with it.
    public int GetBioload() {
        if (GetAnimalStats().scavenger != null) {
            return 0;  //Scavengers have a high bioload in the database but appear to be more like a liter before capacity balance is checked.
        }
        return foodReq;
    }

    void PostAssignToGameScene() {
        // Colony animals are not scaled; their look comes from duplicated colony meshes instead.
        if (spec.colonies == null) {
            // Update graphical size.
            UpdateGraphicalSize();
        }

        // Handles eating cancelling and continuation after moving out of a tank.
        if (eatTarget != 0) {
            ObjectData targetData = o.model.GetObjectByUID(eatTarget);
            // A pending meal finishes only if the prey still exists and shares this animal's host;
            // after moving to another tank the target is simply dropped.
            if (!(targetData == null) && !(targetData.hosting.hostObject == null) && targetData.hosting.hostObject == o.hosting.hostObject) {
                EatComplete();
            } else {
                eatTarget = 0;
            }
        }

    }

    void PreDaySummary() {
        if (o.inGameWorld) {
            // Death is only rolled in the game world, below the health cutoff, for non-baby stages
            // and when cannotDie is false.
            if (GetPercentageHealth() < o.model.gameParameters.GetDeathHealthCutoff() && GetAnimalStats().baby == null && !cannotDie) {
                // How far below the cutoff the animal is, as a fraction: cutoff 0.5 and health 0.2
                // give 0.6, and a global chance of 0.1 makes a 0.06 chance of dying today.
                float criticalFactor = (o.model.gameParameters.GetDeathHealthCutoff() - GetPercentageHealth()) / o.model.gameParameters.GetDeathHealthCutoff();
                float deathChanceToday = criticalFactor * o.model.gameParameters.GetGlobalDeathChance();
                if (o.model.RandomRange(0, 1f) < deathChanceToday) {
                    //Log this first because it depends on it still being alive
                    o.model.playerData.logManager.LogDeath(o, GetWorstProblem());
                    o.model.RemoveObject(o);
                    // Returns at once so a removed animal is not counted as unfed or grown.
                    return;
                }
            }

            // Only animals that eat or scavenge can go hungry; fed or new animals skip the count,
            // and health is refreshed so the cache reflects the new count.
            if ((GetAnimalStats().eats != null || GetAnimalStats().scavenger != null) && !fed && !newToday) {
                daysWithoutBeingFed += 1;
                o.model.playerData.logManager.LogNotFedEvent(o);
                UpdateHealth();
            }

            // A growth time of 0 means this stage does not grow.
            int growthTime = stage.GetGrowthTime(o);
            if (growthTime != 0) {
                if (IsAllRequirementsMet() || stage.alwaysGrowEvenWithImperfectHealth) {
                    // Growth is capped at growthTime, so a stalled animal stays ready instead of
                    // piling up progress; with growthTime 3, growth goes 2 to 3, and on growing
                    // drops back to 0.
                    growth = Mathf.Min(growth + 1, growthTime);
                }

                if (growth >= growthTime) {
                    // Without room the growth counter stays full, so the attempt and its log entry
                    // repeat each day until space appears.
                    if (!InsufficientSpaceToGrow()) {
                        growth -= growthTime;
                        Grow();
                        grewToday = true;
                    } else {
                        if (stage.growsIntoSpec != null) {
                            o.model.playerData.logManager.LogBabyCantGrow(o, SingletonPrefab<Backbone>.instance.store.allObjectSpecs[stage.growsIntoSpec]);
                        } else {
                            o.model.playerData.logManager.LogAnimalCantGrow(o);
                        }
                    }
                }
            }
        }

    }

    void PreDaySummary2() {
        if (o.inGameWorld) {
            GetAnimalStats().PreDaySummary(this.o);
        }
    }

    public string GetWorstProblem() {
        return GetAnimalStats().WorstModifierString(o);
    }

    internal int GetDifficulty() {
        int skillValue = GetSkillNumber();
        return Parameters.values.difficultyByFeedSkill[skillValue];
    }

    internal int GetSkillNumber() {
        AnimalStats stats = GetAnimalStats();
        return stats.needsFeedingSkill == null ? 0 : stats.needsFeedingSkill.value;
    }

    // Performs the growth action.
    public void Grow() {
        // Two outcomes: a stage that grows into another spec replaces this object with one or more
        // new objects, otherwise the animal just moves to its next stage.
        if (stage.growsIntoSpec != null) {
            int number = 1;
            if (o.model.IsBreedingPresent() && breedingData != null && breedingData.numberRemaining > 0) {
                // Survivors are rerolled from current health; if none remain the death is logged
                // and no children are made, but this object is still removed below.
                autoBreedingData.numberRemaining = AnimalStats.Baby.GetSurvivingNumber(o.animal.autoBreedingData.numberRemaining,
                    o.animal.GetPercentageHealth(), o.model.RandomRange);
                if (o.animal.autoBreedingData.numberRemaining <= 0) {
                    o.model.playerData.logManager.LogDeath(o, GetWorstProblem());
                    number = 0;  //No children!
                } else if (stage.growsIntoNumberRemaining) {
                    // Stages that grow into the remaining number produce one new object per
                    // survivor; others produce exactly one.
                    number = autoBreedingData.numberRemaining;
                }
            }

            ObjectSpec newSpec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs[stage.growsIntoSpec];
            AnimalStats newStats = newSpec.Get<AnimalStats>(EventsSpec.GetAnimalStats);

            for (int i = 0; i < number; ++i) {
                ObjectData newAnimal = o.model.CreatePlaceableOnHostDirect(o.hosting.hostObject, newSpec, true);

                if (o.model.IsBreedingPresent()) {
                    newAnimal.animal.autoBreedingData.appearedOnTick = o.model.tickNumber;
                }

                // Limit births if the tank was necessary for these.
                bool quitEarly = false;
                // Checked after each creation, so the loop keeps the animal it just made but stops
                // before adding another to a full tank.
                if (!o.hosting.hostObject.tank.HasSpaceForAdditionalGrowth(newSpec.animal.startingSizeForCapacity)) {
                    quitEarly = true;
                }

                // The last new animal, or the one where the loop stops early, takes over this
                // object's breeding identity, redirect and hatch or fry log entry.
                if (i == number - 1 || quitEarly) {
                    ModelThread.model.playerData.unlockableManager.UnlockTags(newSpec);

                    // If we're on the summary it's important that certain things happen with the last animal:
                    if (o.model.IsBreedingPresent()) {
                        // Swap out the breeding manager
                        o.model.playerData.autoBreedingManager.SwapChildUID(o.uid, newAnimal.uid);
                        o.redirect = newAnimal.uid;

                        // Add to log
                        if (o.GetModifiedId().End(3) == "egg") {
                            o.model.playerData.logManager.LogEggHatch(o, newSpec, number);
                        } else if (o.GetModifiedId().End(3) == "fry") {
                            o.model.playerData.logManager.LogFryGrowth(o, newSpec, number);
                        }
                    }
                } else if (o.model.IsBreedingPresent()) {
                    // Earlier siblings get copies of the breeding relationships instead of the
                    // swap.
                    o.model.playerData.autoBreedingManager.CopyRelationships(o.uid, newAnimal.uid);
                }

                if (newStats.hybridiser != null && o.model.IsBreedingPresent()) {
                    // Add this creature to the hybrid info
                    o.model.playerData.autoBreedingManager.AddHybridInfo(newAnimal, newSpec);
                    if (newSpec.nameSelf) {
                        newAnimal.animal.NameSelf();
                        o.model.playerData.DecrementNameCount(newAnimal.GetModifiedId());
                    }

                    // Update Visuals
                    RenderThread.Do(() => {
                        newAnimal.RefreshEditVisualObject();
                    });
                }

                // A one-to-one growth carries over the name, remaining breeding count, supplement
                // timer and unfed days, then redirects this object to the new one.
                if (!stage.growsIntoNumberRemaining) {
                    newAnimal.SetName(o.name);
                    o.model.playerData.DecrementNameCount(newAnimal.GetNameId());
                    if (o.model.IsBreedingPresent()) {
                        // Swap out the breeding manager
                        o.model.playerData.autoBreedingManager.SwapChildUID(o.uid, newAnimal.uid);
                        // Assign breeding - fix to copy remaining number if required.
                        if (this.breedingData != null) {
                            newAnimal.animal.autoBreedingData.numberRemaining = this.breedingData.numberRemaining;
                        }
                    }

                    // Copy missing data from the child that wasn't necessary for ID.
                    newAnimal.animal.daysUntilNextSupplement = daysUntilNextSupplement;
                    newAnimal.animal.daysWithoutBeingFed = daysWithoutBeingFed;

                    o.redirect = newAnimal.uid;
                }

                // New animals inherit bounds and position, with a random yaw so several young do
                // not all face the same way.
                if (newAnimal.contained != null && o.contained != null) {
                    newAnimal.contained.myBoundsNumber = o.contained.myBoundsNumber;
                    newAnimal.Do(Events.BoundsNumberUpdated);

                    newAnimal.contained.offset[0] = o.contained.offset[0];
                    // This random factor might be pretty twee but it looks better than bunched babies with the same rotation.
                    newAnimal.contained.rotation[0] = Quaternion.Euler(0, o.model.RandomRange(0, 360), 0) * o.contained.rotation[0];

                    if (newAnimal.contained.stay != null && o.contained.stay != null) {  //Only on placement, not purchase.
                        newAnimal.contained.stay.m = o.contained.stay.m;
                        newAnimal.contained.stay.n = o.contained.stay.n;
                    }
                    else if (newAnimal.contained.stay == null) {  // Ground dweller
                        newAnimal.contained.offset[0] += new Vector3(o.model.RandomRange(-RandomGrowOffset, RandomGrowOffset), 0, o.model.RandomRange(-RandomGrowOffset, RandomGrowOffset));
                        newAnimal.contained.JumpJustInsideBoundsIfOutside();
                    }
                    newAnimal.contained.ManuallyUpdateViewPosition();
                }

                if (quitEarly) {
                    break;
                }
            }
            // The original is removed only after every new object is placed, including when no
            // children survived.
            o.model.RemoveObject(o);
        } else {
            stageNumber += 1;
            ReflectCurrentStageGraphically();
            o.model.playerData.logManager.LogGrowthEvent(o, stageNumber);
        }

        // The host's system node is refreshed because the animals on it have changed.
        if (o.hosting.hostObject != null) {
            o.model.systemManager.UpdateSystemNode(o.hosting.hostObject);
        }
    }

    internal float GetLinearSizeFactor() {
        // Size as a fraction of the largest stage: 5 of a maximum 20 gives 0.25, and a size of 0
        // gives 1.
        return sizeOrFoodAmount == 0 ? 1 : (sizeOrFoodAmount / (float)spec.GetMaxSizeOrFoodAmount());
    }

    internal float GetVolumeSizeFactor() {
        // Softens the linear factor for visuals and bounds checks: 0.25 to the power 0.6 is about
        // 0.435.
        return Mathf.Pow(GetLinearSizeFactor(), 0.6f);
    }

    internal float GetPercentGrown() {
        Stage firstStage = spec.stages[0];
        int minStageSize = firstStage.GetSizeOrFoodAmount();
        int maxStageSize = spec.GetMaxSizeOrFoodAmount();
        int currentStageSize = sizeOrFoodAmount;
        // Position between the first and largest stage sizes: first stage 2, maximum 10, current 6
        // gives 0.5.
        return (currentStageSize - minStageSize) / (float)(maxStageSize - minStageSize);
    }

    void NewDay() {
        newToday = false;
        grewToday = false;
    }

    public void SetUnfed() {
        fedAmount = 0;
    }

    internal void SetFed(int howMuch) {
        // Feeding accumulates, so several partial feeds can reach foodReq; it also resets the
        // unfed count and newToday.
        fedAmount += howMuch;
        daysWithoutBeingFed = 0;
        newToday = false;

        UpdateHealth();
    }

    internal void SetFedSupplement() {
        // Health is only recomputed when the supplement was overdue, that is when the counter had
        // gone below zero.
        bool needUpdatedHealth = o.animal.daysUntilNextSupplement < 0;
        daysUntilNextSupplement = GetAnimalStats().reqSupplement.GetDays();
        if (needUpdatedHealth) {
            UpdateHealth();
        }
    }

    public bool IsGroupFed() {
        return spec.IsGroupFed();
    }

    public string GetFoodType() {
        if (GetAnimalStats().eats != null) {
            return GetAnimalStats().eats.item;
        }
        return null;
    }

    public string GetFoodTask() {
        return GetFoodTask(GetFoodType());
    }

    public static string GetFoodTask(string foodType) {
        // Supplements use their food type as the task name; every other food becomes a feed_ task.
        if (foodType == "supplement") return foodType;
        return "feed_" + foodType;
    }

    // Will REFLECT currently stage in VISUAL and OBJECT level SIZES. Does NOT update health or check growth requirements!
    public void ReflectCurrentStageGraphically() {
        if (spec.colonies == null) {
            UpdateGraphicalSize();
        } else {
            // Colony meshes are duplicated on the render thread, and the animation is forced to
            // static.
            RenderThread.Do(() => {
                SetNumberOfColonies(stageNumber, o.GetVisualObject());
            });
            o.Do<AnimationData>(Events.SetAnimation, AnimationData.Create("static")); // It's just static coral!
        }
    }

    private void UpdateGraphicalSize() {
        float size = GetVolumeSizeFactor();
        // Every instance of the object gets the same size; objects without an instance count are
        // treated as a single instance.
        for (int i = 0; i < o.GetWithDefault<int>(Events.GetNumberOfInstances, 1); ++i) {
            o.Do<float, int>(Events.SetSizeByIndex, size, i);
        }
    }

    public int GetRequiredWaterQuality() {
        AnimalStats.WaterQuality quality = GetAnimalStats().waterQuality;
        return quality == null ? 0 : quality.value;
    }

    public List<StickerData> GetStickers() {
        return spec.GetStickersObject(o);
    }

    internal StickerData GetGrowthSticker() {
        return stage.GetGrowthSticker(o, o.GetSpec());
    }

    public AnimalStats GetAnimalStats() {
        return stage.stats;
    }

    bool IsGreedy() {
        return GetAnimalStats().greedy != null;
    }

    bool IsOccupiesLand() {
        return GetAnimalStats().occupiesLand != null;
    }

    // Used by BiotaSystemManager.
    internal void RemoveCoralColony() {
        // Dropping one stage removes one duplicated colony, because the colony count follows
        // stageNumber + 1.
        stageNumber -= 1;
        ReflectCurrentStageGraphically();
    }

    internal bool IsTropical() {
        return GetAnimalStats().isTropical != null;
    }

    internal bool IsColdwater() {
        return GetAnimalStats().isColdwater != null;
    }

    bool AffectsSystemChemistry() {
        return true;
    }

    internal bool IsAllRequirementsMet() {
        return GetAnimalStats().IsAllRequirementsMet(o);
    }

    void SetNumberOfColonies(int stageNumber, VisualObject vo) {
        vo.DuplicateMeshes(spec.colonies.meshNames, spec.colonies.positions, stageNumber + 1, o.GetSpec().fbx.countFirstForDuplicates);
    }

    public int GetSizeForEating() {
        // Armored animals report an adjusted size to predators; all others use their stage size.
        return GetAnimalStats().armored == null ? size : GetAnimalStats().armored.GetSizeForEating(size);
    }

    void EatObject(ObjectData eaten) {
        // Ignored if a meal is already under way or the prey is in a different host.
        if (eatTarget == 0 && eaten.hosting.hostObject == o.hosting.hostObject) {
            eatTarget = eaten.uid;
            // With both objects on the scene the animal moves to its prey and the prey is brought
            // into this animal's bounds or to the centre; EatComplete then arrives later as an
            // event. Otherwise the meal completes at once.
            if (o.assignedToScene && eaten.assignedToScene && eaten.contained != null && o.contained != null) {
                o.Do<ObjectData>(Events.EatObjectMovement, eaten);

                if (eaten.contained.GetBounds() != o.contained.GetBounds()) {
                    eaten.contained.MoveToBounds(o.contained.myBoundsNumber);
                } else {
                    eaten.Do(Events.MoveToCenter);
                }
            } else {
                EatComplete();
            }
        }
    }

    void EatComplete() {
        if (eatTarget != 0) {
            ObjectData eaten = o.model.GetObjectByUID(eatTarget);
            if (eaten != null) {
                o.model.playerData.logManager.LogEatenBy(eaten, o);
                o.model.RemoveObject(eaten);
                eatTarget = 0;

                // Mark the animal as fed.
                fedAmount = foodReq;
                o.hosting.hostObject.tank.TryRemoveFeedingTask(GetFoodTask());
            } else {
                Debug.LogException(new System.Exception("Tried to eat object with uid " + eatTarget + " but it doesn't exist!"));
                eatTarget = 0;
            }
        }
    }

    void EatCancel() {
        if (eatTarget != 0) {
            eatTarget = 0;
        }
    }

    void RemovedFromGameWorld() {
        eatTarget = 0;
    }

    internal bool IsFullyGrown() {
        return stage.growthTime == 0;
    }

    public int GetBarValue() {
        // Maps health onto the bar above a floor: with minBarLevel 20 and half health this gives
        // 20 + 40 = 60.
        return Parameters.values.minBarLevel + Mathf.RoundToInt(GetPercentageHealth() * (100 - Parameters.values.minBarLevel));
    }

    float GetGlobalPointModifier() {
        // Ranges from 0.5 at zero health to 1 at full health unless the spec opts out.
        return spec.healthDoesNotAffectsPoints ? 1 : (GetPercentageHealth() * 0.5f) + 0.5f;
    }

    public float GetPercentageHealth() {
        return health / 100f;
    }

    public int GetIntHealth() {
        return health;
    }

    // Called by AnimalManager in advance of things that use health.
    public void UpdateHealth() {
        // Quiet return if there is no tank
        if (o.hosting.hostObject == null) {
            // An animal without a host counts as fully healthy.
            health = 100;
        } else {
            health = Mathf.Clamp(GetAnimalStats().GetHealth(o), 0, 100);
        }
    }

    internal float GetStressSpeedFactor() {
        return 2f - GetPercentageHealth(); // At 0 health you're twice as stressed out as at 100
    }

    public int PrestigeEnjoyChance() {
        int numberSpecies = 0;
        int size = sizeOrFoodAmount;
        if (o.hosting.hostObject == null) {
            // Counts every animal in the tank sharing this modified id, this one included.
            numberSpecies = 1; //This is for purchase, we don't have a tank yet.
        } else {
            foreach (ObjectData other in o.hosting.hostObject.hosting.GetObjectsHostedOnMe()) {
                if (other.GetModifiedId() == o.GetModifiedId()) {
                    numberSpecies++;
                    size = Mathf.Max(size, other.animal.sizeOrFoodAmount);
                }
            }
        }

        AnimalStats stats = GetAnimalStats();
        // Either dislike of conspecifics or of congeners is passed as a single flag.
        return PrestigeCalculator.GetPrestigeChance(sizeForPrestigeBaseChance, numberSpecies, stats.dislikesConspecifics != null || stats.dislikesCongeners != null, 1f);
    }

    int PrestigeDislikeChance() {
        return PrestigeCalculator.GetNegativePrestigeChance(o);
    }

    // Used to disable the GUI for one-shot animals.
    public bool RequiresSupplement() {
        return GetAnimalStats().reqSupplement != null;
    }

    bool IsAllowedOnLand() {
        return GetAnimalStats().occupiesLand != null;
    }

    public void NameSelf() {
        o.SetName(o.model.playerData.GetPerSpecName(GetNameId(), GetSpecDisplayName()));
    }

    string GetSpecDisplayName() {
        Breeding.ParentData pd;
        // Hybrids take their display name from the parent hue and pattern; everything else uses
        // SS.Get on the modified id.
        if (GetAnimalStats().hybridiser != null && o.model.playerData.autoBreedingManager.TryGetParentData(o.uid, out pd)) {
            return GetAnimalStats().hybridiser.GetDisplayName(pd.hue, pd.pattern);
        }
        return SS.Get(o.GetModifiedId());
    }

    // This is used for counting all animals with the same ID
    public string GetNameId() {
        // Hybrids are grouped under the hybridiser's display id instead of the modified id.
        if (GetAnimalStats().hybridiser != null) {
            return GetAnimalStats().hybridiser.GetDisplayId(o);
        }
        return o.GetModifiedId();
    }

	// If an object cannot grow due to the tank being too full, it will grow when a new tank is created.
	internal bool InsufficientSpaceToGrow() {
        // A stage that does not grow never lacks space; otherwise both tank capacity and land for
        // the size change to the next stage must be available.
        if (stage.growthTime == 0) return false;
        return !o.hosting.hostObject.tank.HasSpaceForAdditionalGrowth(spec.SizeForCapacityChangeBetweenStages(stageNumber, stageNumber + 1))
                   || !o.hosting.hostObject.tank.HasLandForAdditionalGrowth(spec.LandChangeBetweenStages(stageNumber, stageNumber + 1));
	}
	
	// Used to restrict the placement of new animals in a tank that do not grow when animals are there that want to grow.
	internal bool WantsToGrowButCant() {
        if (stage.growthTime == 0) return false;
        // True from one step before the threshold: with growthTime 4, growth of 3 or more combined
        // with lack of space.
        return growth >= (stage.growthTime - 1) && InsufficientSpaceToGrow();
	}

    void Remove() {
        if (o.model.IsBreedingPresent()) {
            // Lets the breeding manager drop any records tied to this object.
            o.model.playerData.autoBreedingManager.OnObjectRemoved(o);
        }
    }
}
