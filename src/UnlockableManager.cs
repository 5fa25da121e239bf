/*
 * Tracks which object specs the player has unlocked, which are excluded, and which one research
 * item per point type is in progress. Unlocks are driven by rank, which admits specs whose 1-based
 * availableLevel is at most rank + 1, and by research points accumulated through PointEarned. They
 * are also driven by sandbox scenario settings, which pre-exclude and pre-unlock animals,
 * equipment and science. The unlockedSpecs set holds both spec ids and unlock tags, so a tag
 * granted by one spec can satisfy another spec's unlockedBy check. UI updates are queued onto the
 * render thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

public class UnlockableManager {

    private Model model;
    public Dictionary<PointType, string> currentResearch = new Dictionary<PointType, string>();
    /// <summary>
    /// Holds spec ids and the tag strings added by UnlockTags; IsUnlocked matches unlockedBy and
    /// unlockedByMany against this same set.
    /// </summary>
    public HashSet<string> unlockedSpecs = new HashSet<string>();
    /// <summary>
    /// Ids removed from play, mostly by sandbox setup; an id that is also in unlockedSpecs still
    /// counts as not excluded (see IsNotExcluded).
    /// </summary>
    public HashSet<string> excludedSpecs = new HashSet<string>();
    /// <summary>
    /// Per point type, the non-auto specs available up to rank + 1 that are not yet unlocked; an
    /// empty set makes EverythingUnlocked return true for that type.
    /// </summary>
    private AutoDictionary<PointType, HashSet<ObjectSpec>> unlockableSpecs = new AutoDictionary<PointType, HashSet<ObjectSpec>>();
    /// <summary>
    /// When set, IsUnlocked returns true for every spec and PointEarned does nothing.
    /// </summary>
    [JsonIgnore]
    public bool everythingUnlocked;

    public void SetModel(Model m) {
        this.model = m;
    }

    internal void OnCreate(Model m) {
        model = m;
        AutoUnlockStuff(true);
    }

    public void UnlockTags(ObjectSpec spec) {

        if (spec.unlockable != null && spec.unlockable.unlockTags != null) {
            foreach (string tag in spec.unlockable.unlockTags) {
                unlockedSpecs.Add(tag);
            }
        }
    }

    /// <summary>
    /// Unlocks all auto-unlock specs available up to rank + 1, then re-applies any non-auto specs
    /// already recorded as unlocked so their tags are added too. During a load in a scenario, it
    /// also applies the scenario's equipment and fish rules.
    /// </summary>
    public void AutoUnlockStuff (bool isDuringLoad = false) {

        List<ObjectSpec> availableAuto = GetUnlockedOrAvailableAtRank(model.playerData.resources.rankNumber, true, true);
        foreach (ObjectSpec spec in availableAuto) {
            UnlockSingleSpecInternal(spec, isDuringLoad);
        }

        List<ObjectSpec> availableNotAuto = GetUnlockedOrAvailableAtRank(model.playerData.resources.rankNumber, false, true);
        foreach (ObjectSpec spec in availableNotAuto) {
            if(unlockedSpecs.Contains(spec.GetModifiedId())) {
                UnlockSingleSpecInternal(spec, isDuringLoad);
            }
        }
        // Iterates over a copy because UnlockTags adds to unlockedSpecs, and a HashSet cannot be
        // modified while it is being enumerated.
        foreach (string unlockedSpecId in new HashSet<string>(unlockedSpecs)) {

            if (SingletonPrefab<Backbone>.instance.store.allObjectSpecs.ContainsKey(unlockedSpecId)) {
                ObjectSpec objectSpec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs[unlockedSpecId];
                UnlockTags(objectSpec);
            }
        }

        // Sandbox setup in unlocked scenario
        if(isDuringLoad && model.scenarioSetup != null) {
            // Equipment setting 1 unlocks auto-unlock specs that have a nonzero level, plus every
            // non-auto Science spec, matching the tail of SetForSandbox.
            if (model.scenarioSetup.equipmentAvailability == 1) {
                foreach (ObjectSpec os in SingletonPrefab<Backbone>.instance.store.allObjectSpecs.Values) {
                    if (IsNotExcluded(os)) {
                        if ((os.unlockable.autoUnlock && os.unlockable.availableLevel != 0) ||
                            (!os.unlockable.autoUnlock && os.unlockable.type == PointType.Science)) {
                            SetUnlocked(os, isDuringLoad);
                        }
                    }
                }
            }
            // Fish setting 2 unlocks every non-excluded animal.
            if (model.scenarioSetup.fishAvailability == 2) {
                foreach (ObjectSpec os in SingletonPrefab<Backbone>.instance.store.GetSpecsWithTag("animal")) {
                    if (IsNotExcluded(os)) {
                        SetUnlocked(os, isDuringLoad);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Filters the whole store. The spec must not be excluded, must have a level above 0, and its
    /// autoUnlock flag must equal auto, which is what !(auto ^ x) tests. Example: rank 2 with
    /// orBelow keeps levels 1 to 3, while without orBelow it keeps only level 3. The
    /// excludeAlreadyUnlocked flag drops ids already in unlockedSpecs.
    /// </summary>
    internal List<ObjectSpec> GetUnlockedOrAvailableAtRank(int rankNumber, bool auto, bool orBelow, bool excludeAlreadyUnlocked = false) {

        List<ObjectSpec> list = new List<ObjectSpec>();

        foreach (ObjectSpec spec in SingletonPrefab<Backbone>.instance.store.allObjectSpecs.Values) {
            if (IsNotExcluded(spec) && spec.unlockable.availableLevel > 0 && !(auto ^ spec.unlockable.autoUnlock)) {
                if (!excludeAlreadyUnlocked || unlockedSpecs.Contains(spec.id) == false) {
                    if (orBelow ? spec.unlockable.availableLevel <= rankNumber + 1 : spec.unlockable.availableLevel == rankNumber + 1) {
                        list.Add(spec);
                    }
                }
            }
        }

        return list;
    }

    public void Init(Model m) {
        model = m;
        UpdateUnlockableSpecs();
    }

    /// <summary>
    /// Only adds to the sets and never clears them, so calling it again after a rank change or
    /// SetAvailable brings in the newly reachable specs.
    /// </summary>
    public void UpdateUnlockableSpecs() {
        foreach (ObjectSpec spec in GetUnlockedOrAvailableAtRank(model.playerData.resources.rankNumber, false, true)) {
            if (!unlockedSpecs.Contains(spec.id)) {
                unlockableSpecs[spec.unlockable.type].Add(spec);
            }
        }
    }

    /// <summary>
    /// Also drops the spec from unlockableSpecs so that EverythingUnlocked and
    /// EverythingUnlockedAtRank stop counting it.
    /// </summary>
    public void SetUnlocked(ObjectSpec spec, bool isDuringLoad = false) {
        UnlockSingleSpecInternal(spec, isDuringLoad);
        unlockableSpecs[spec.unlockable.type].Remove(spec);
    }
    public void SetUnlocked(string specId) {
        SetUnlocked(SingletonPrefab<Backbone>.instance.store.allObjectSpecs[specId]);
    }

    private void UnlockSingleSpecInternal(ObjectSpec spec, bool isDuringLoad = false) {
        unlockedSpecs.Add(spec.id);
        UnlockTags(spec);

        // just in case the thing we just unlocked was selected (because this can be called in the end of a prestige)
        if (!isDuringLoad && SingletonPrefab<Backbone>.instance.gameUI != null && SingletonPrefab<Backbone>.instance.gameUI.buildWindow != null) {
            RenderThread.Do(() => {
                SingletonPrefab<Backbone>.instance.gameUI.buildWindow.lastSelectedButton = null;
            });
        }
    }

    /// <summary>
    /// Unlocked if the spec's own id is in the set, or if its unlockedBy id or tag is, or if any of
    /// its unlockedByMany entries are.
    /// </summary>
    public bool IsUnlocked(ObjectSpec spec) {
        return everythingUnlocked || (IsNotExcluded(spec) && (unlockedSpecs.Contains(spec.id) || unlockedSpecs.Contains(spec.unlockable.unlockedBy) ||
            unlockedSpecs.ContainsOneOf(spec.unlockable.unlockedByMany)));
    }

    internal bool IsAvailable(ObjectSpec spec) {
        return IsNotExcluded(spec) && spec.unlockable.availableLevel > 0 && !spec.unlockable.autoUnlock;
    }

    /// <summary>
    /// Requires the spec's DLC tag, if any, to be present and the spec to have an unlockable. Being
    /// unlocked overrides exclusion.
    /// </summary>
    internal bool IsNotExcluded (ObjectSpec spec) {
        return IsReqDLCPresent(spec) && spec.unlockable != null && (!excludedSpecs.Contains(spec.id) || unlockedSpecs.Contains(spec.id));
    }

    public bool IsAvailableOrExcluded(ObjectSpec spec) {
        return IsReqDLCPresent(spec) && spec.unlockable != null;
    }

    private bool IsReqDLCPresent(ObjectSpec spec) {
        // A spec with no dlcTag always passes; one with a tag needs a non-null model.dlcTags that
        // contains it.
        return spec.dlcTag == null || (model.dlcTags != null && model.dlcTags.Contains(spec.dlcTag));
    }

    internal int GetNumberUnlocked(string tag) {
        int ret = 0;
        foreach (string specId in unlockedSpecs) {
            ObjectSpec spec;
            if (SingletonPrefab<Backbone>.instance.store.allObjectSpecs.TryGetValue(specId, out spec) && spec.HasTag(tag)) ret++;
        }
        return ret;
    }

    /// <summary>
    /// Marks that points of this type were earned, using a key like "scienceEarned" for
    /// PointType.Science. With no research chosen, it prompts for one and returns. Otherwise it
    /// refreshes the progress bar, and once points reach the cost it unlocks the spec and prompts
    /// for the next.
    /// </summary>
    internal void PointEarned(PointType type) {
        if (everythingUnlocked) return;

        model.playerData.values[type.ToString().ToLowerInvariant() + "Earned"] = 1;

        // Nothing is left to research for this type, so no prompt is raised.
        if (EverythingUnlocked(type)) return;

        if (!currentResearch.ContainsKey(type)) {
            ChooseNewResearch(type);
            return;
        }

        ObjectSpec spec = GetCurrentResearch(type);

        RenderThread.Do(() => { SingletonPrefab<Backbone>.instance.gameUI.gameBar.barByPoint[type].SetProgress(GetCurrentProgress(type)); });

        if (FinishedCurrent(type)) {
            SetUnlocked(spec);
            ChooseNewResearch(type);
        }
    }

    /// <summary>
    /// Removing the id from excludedSpecs lets the next UpdateUnlockableSpecs pass pick up the
    /// spec.
    /// </summary>
    internal void SetAvailable(string available) {
        excludedSpecs.Remove(available);
        UpdateUnlockableSpecs();
    }

    private void ChooseNewResearch(PointType type) {
        // The IsResearchForcePausedAlready check keeps repeated calls from stacking duplicate
        // pauses, and nothing is raised while the model is not attached to the game UI.
        if (model.assignedToGameUI && !model.dateAndTimeData.IsResearchForcePausedAlready(type))
            model.dateAndTimeData.AddForcedPausedState(new ForcedPause() { statementCode = "chooseResearchForcedPause", image = type.ToString().ToLowerInvariant(),
                ignoreColorBlock = true, researchWindow = type });
    }

    /// <summary>
    /// Unlike GetUnlockedOrAvailableAtRank, this ignores exclusion and DLC, returning every
    /// non-auto spec of this type at exactly level rank + 1.
    /// </summary>
    internal List<ObjectSpec> GetUnlockablesAtRank(int rankNumber, PointType pointType) {

        List<ObjectSpec> list = new List<ObjectSpec>();

        foreach (ObjectSpec spec in SingletonPrefab<Backbone>.instance.store.allObjectSpecs.Values) {
            if (spec.unlockable != null && spec.unlockable.type == pointType && spec.unlockable.availableLevel == rankNumber + 1 && !spec.unlockable.autoUnlock) {
                list.Add(spec);
            }
        }

        return list;
    }

    internal void SetCurrentResearch(ObjectSpec spec) {
        PointType pointType = spec.unlockable.type;

        ObjectSpec oldSpec = GetCurrentResearch(pointType);

        // Starting fresh, or moving on from a finished item, sets points to 1. Switching away from
        // an unfinished item halves the accumulated points, so 40 points become 20.
        if (oldSpec == null || IsUnlocked(oldSpec)) {
            model.playerData.resources.points[pointType] = 1;
        }
        else {
            model.playerData.resources.points[pointType] /= 2;
        }

        currentResearch[pointType] = spec.id;

        RenderThread.Do(() => {
            SingletonPrefab<Backbone>.instance.gameUI.gameBar.barByPoint[spec.unlockable.type].SetModel(spec);
            SingletonPrefab<Backbone>.instance.gameUI.gameBar.barByPoint[spec.unlockable.type].SetProgress(GetCurrentProgress(spec.unlockable.type));
        });
    }

    internal void SetResearchingNothing(PointType pointType) {
        currentResearch.Remove(pointType);
        model.playerData.resources.points[pointType] = 0;
        RenderThread.Do(() => { SingletonPrefab<Backbone>.instance.gameUI.gameBar.barByPoint[pointType].NothingResearching(); });
    }

    public ObjectSpec GetCurrentResearch(PointType type) {
        string specId;
        // A stored id that no longer exists in the store is dropped, so callers get null and the
        // type counts as having no research.
        if (currentResearch.TryGetValue(type, out specId)) {
            ObjectSpec ret;
            if (SingletonPrefab<Backbone>.instance.store.allObjectSpecs.TryGetValue(specId, out ret)) return ret;
            currentResearch.Remove(type);
        }
        return null;
    }

    internal float GetCurrentProgress(PointType pointType) {
        ObjectSpec spec = GetCurrentResearch(pointType);
        if (spec == null) return 0;
        // Points divided by the spec's cost, so 30 points against a cost of 120 gives 0.25.
        return (float)model.playerData.resources.GetPoints(pointType) / (float)spec.unlockable.GetCost(model);
    }

    internal bool FinishedCurrent(PointType pointType) {
        ObjectSpec spec = GetCurrentResearch(pointType);
        if (spec == null) return false;
        return model.playerData.resources.GetPoints(pointType) >= spec.unlockable.GetCost(model);
    }

    public bool EverythingUnlocked(PointType type) {
        return unlockableSpecs[type].Count == 0;
    }

    internal bool EverythingUnlockedAtRank(int rankNumber, PointType type) {
        // Levels are 1-based, so rank 0 looks for remaining specs at level 1.
        foreach (ObjectSpec unlockableSpec in unlockableSpecs[type]) {
            if (unlockableSpec.unlockable.availableLevel - 1 == rankNumber) return false;
        }
        return true;
    }

    /// <summary>
    /// Returns at most one spec, since ids in a set are unique; an empty list means the id is not
    /// unlocked.
    /// </summary>
    public List<ObjectSpec> GetUnlockedSpecsById(string id) {
        List<ObjectSpec> ret = new List<ObjectSpec>();
        foreach (string specId in unlockedSpecs) {
            if (specId == id) {
                ret.Add(SingletonPrefab<Backbone>.instance.store.allObjectSpecs[specId]);
                return ret;
            }
        }
        return ret;
    }

    public List<ObjectSpec> GetUnlockedSpecsByTag(string tag) {
        List<ObjectSpec> ret = new List<ObjectSpec>();
        foreach (string specId in unlockedSpecs) {
            ObjectSpec spec;
            if (SingletonPrefab<Backbone>.instance.store.allObjectSpecs.TryGetValue(specId, out spec) && spec.HasTag(tag)) ret.Add(spec);
        }
        return ret;
    }

    /// <summary>
    /// Applies sandbox scenario settings in order: exclude animals, unlock animals, unlock
    /// equipment, unlock science. Exclusion comes first so that excluded animals fail IsNotExcluded
    /// in the unlock passes.
    /// </summary>
    internal void SetForSandbox(ScenarioSetup setup) {
        Debug.Log("setup.fishAvailability = " + setup.fishAvailability);

        AutoDictionary<int, List<ObjectSpec>> animalsByLevelDict = null;
        // Groups the eligible animals by 0-based level, so availableLevel 1 goes in bucket 0. The
        // random exclude and unlock passes both draw from this shared pool.
        if (setup.randomise == 1) {
            animalsByLevelDict = new AutoDictionary<int, List<ObjectSpec>>();
            foreach (ObjectSpec spec in SingletonPrefab<Backbone>.instance.store.GetSpecsWithTag("animal")) {
                if (IsNotExcluded(spec)) {
                    animalsByLevelDict[spec.unlockable.availableLevel - 1].Add(spec);
                }
            }
        }
        // Fish settings below 1 remove animals from play.
        if (setup.fishAvailability < 1) {
            int totalExcluded = 0;
            if (setup.randomise == 1) {
                for (int i = 0; i < 12; i++) {
                    // Example: setting 0, level 1, with 25 animals gives round(0.12 × 25) = 3
                    // exclusions.
                    int excludeThisLevel = Mathf.RoundToInt(GetExcludePercentage(i, setup.fishAvailability) * animalsByLevelDict[i].Count);
                    Debug.Log("Level = " + i + ", exclude = " + excludeThisLevel);
                    for (int j = 0; j < excludeThisLevel && animalsByLevelDict[i].Count > 0; j++) {
                        ObjectSpec specToExclude = animalsByLevelDict[i][model.RandomRange(0, animalsByLevelDict[i].Count)];
                        Debug.Log("excluding specToExclude.id = " + specToExclude.id);
                        excludedSpecs.Add(specToExclude.id);
                        // Removing the spec from the pool also keeps it out of the random unlock
                        // pass below.
                        animalsByLevelDict[i].Remove(specToExclude);
                        totalExcluded++;
                    }
                }
                Debug.Log("totalExcluded = " + totalExcluded);
            }
            else { // if not random exclude more rare stuff
                foreach (ObjectSpec spec in SingletonPrefab<Backbone>.instance.store.GetSpecsWithTag("animal")) {
                    if(IsNotExcluded(spec)) {
                        // Example: with setting 0, an animal is excluded when howRare - 1 > 0,
                        // that is when howRare is 2 or more.
                        if (spec.unlockable.howRare - 1 > setup.fishAvailability) {
                            excludedSpecs.Add(spec.id);
                        }
                    }
                }
            }
        }

        if (setup.fishAvailability == 2) {
            foreach (ObjectSpec spec in SingletonPrefab<Backbone>.instance.store.GetSpecsWithTag("animal")) {
                if (IsNotExcluded(spec)) {
                    SetUnlocked(spec, true);
                }
            }
        }
        else if (setup.randomise == 1) {

            // At rank 0, a single random level-0 animal is unlocked.
            if (model.playerData.resources.rankNumber == 0) {
                for (int j = 0; j < 1 && animalsByLevelDict[0].Count > 0; j++) {
                    ObjectSpec specToUnlock = animalsByLevelDict[0][model.RandomRange(0, animalsByLevelDict[0].Count)];
                    SetUnlocked(specToUnlock, true);
                    animalsByLevelDict[0].Remove(specToUnlock);
                }
            }
            else {
                // Each level below the current rank unlocks GetUnlockPerLevel animals at random,
                // or fewer if that level's pool runs out.
                for (int i = 0; i < model.playerData.resources.rankNumber; i++) {
                    int unlockPerLevel = GetUnlockPerLevel(i, setup.fishAvailability);
                    Debug.Log("Level = " + i + ", unlock = " + unlockPerLevel);
                    for (int j = 0; j < unlockPerLevel && animalsByLevelDict[i].Count > 0; j++) {
                        ObjectSpec specToUnlock = animalsByLevelDict[i][model.RandomRange(0, animalsByLevelDict[i].Count)];
                        SetUnlocked(specToUnlock, true);
                        animalsByLevelDict[i].Remove(specToUnlock);
                    }
                }
            }

        }
        else {

            // At rank 0 only level-1 animals flagged unlockedAtStartOfRank are given; at higher
            // ranks all common animals (howRare 0) below rank + 1 are given.
            if (model.playerData.resources.rankNumber == 0) {
                foreach (ObjectSpec spec in SingletonPrefab<Backbone>.instance.store.GetSpecsWithTag("animal")) {
                    if (IsNotExcluded(spec) && spec.unlockable.availableLevel == 1) {
                        if (spec.unlockable.unlockedAtStartOfRank) {
                            SetUnlocked(spec, true);
                        }
                    }
                }
            }
            else {
                foreach (ObjectSpec spec in SingletonPrefab<Backbone>.instance.store.GetSpecsWithTag("animal")) {
                    if (IsNotExcluded(spec) && spec.unlockable.availableLevel - 1 < model.playerData.resources.rankNumber) {
                        if (spec.unlockable.howRare == 0) { // only the standard ones will be unlocked
                            SetUnlocked(spec, true);
                        }
                    }
                }
            }
        }

        if (setup.equipmentAvailability == 1) {
            foreach (ObjectSpec spec in SingletonPrefab<Backbone>.instance.store.allObjectSpecs.Values) {
                if (IsNotExcluded(spec) && spec.unlockable.autoUnlock && spec.unlockable.availableLevel != 0) {
                    SetUnlocked(spec, true);
                }
            }
        }
        else {
            // Without full equipment, normal rank-based auto-unlocking applies.
            AutoUnlockStuff(true);
        }

        foreach (ObjectSpec spec in SingletonPrefab<Backbone>.instance.store.allObjectSpecs.Values) {
            if (IsNotExcluded(spec) && !spec.unlockable.autoUnlock && spec.unlockable.type == PointType.Science) {
                // Science is fully unlocked with equipment setting 1; otherwise only levels below
                // rank + 1 are unlocked.
                if (setup.equipmentAvailability == 1 || spec.unlockable.availableLevel - 1 < model.playerData.resources.rankNumber) {
                    SetUnlocked(spec, true);
                }
            }
        }
    }

    /// <summary>
    /// Setting 0 gives 3, 4 or 5 unlocks per level; any other setting gives 2, 3 or 4.
    /// </summary>
    private int GetUnlockPerLevel(int level, int availability) {
        if (availability == 0) {
            switch (level) {
                case 0:
                    return 3;
                case 1:
                    return 3;
                case 2:
                    return 3;
                case 7:
                    return 5;
                case 9:
                    return 5;
                case 10:
                    return 5;
                default:
                    return 4;
            }
        }
        else {
            switch (level) {
                case 0:
                    return 2;
                case 1:
                    return 2;
                case 2:
                    return 2;
                case 6:
                    return 4;
                case 7:
                    return 4;
                case 9:
                    return 4;
                case 10:
                    return 4;
                default:
                    return 3;
            }
        }
    }

    /// <summary>
    /// Fraction of a level's animal pool to exclude. Setting 0 uses 0.08 to 0.22; any other setting
    /// uses 0.16 to 0.56.
    /// </summary>
    private float GetExcludePercentage(int level, int availability) {
        if(availability == 0) {
            switch (level) {
                case 0:
                    return .08f;
                case 1:
                    return .12f;
                case 4:
                    return .18f;
                case 8:
                    return .22f;
                default:
                    return .2f;
            }
        }
        else {
            switch (level) {
                case 0:
                    return .16f;
                case 1:
                    return .35f;
                case 2:
                    return .4f;
                case 3:
                    return .44f;
                case 8:
                    return .56f;
                default:
                    return .51f;
            }
        }
    }

    /// <summary>
    /// Picks uniformly among excluded specs that have an animal component and sit at level rank +
    /// 1, after clamping rank to 1..12. Returns null when no candidate passes exceptList and
    /// Criteria.
    /// </summary>
    internal ObjectSpec GetRandomExcludedAnimalFromRank(int rank, HashSet<ObjectSpec> exceptList, Func<ObjectSpec,bool> Criteria) {
        rank = Mathf.Clamp(rank, 1, 12);
        List<ObjectSpec> animalsToChooseFrom = new List<ObjectSpec>();
        foreach (string specId in excludedSpecs) {
            ObjectSpec spec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs[specId];
            if(spec.animal != null && spec.unlockable.availableLevel == rank + 1) {
                if(exceptList == null || !exceptList.Contains(spec)) {
                    if(Criteria == null || Criteria(spec)) {
                        animalsToChooseFrom.Add(spec);
                    }
                }
            }
        }
        if (animalsToChooseFrom.Count == 0) return null;
        return animalsToChooseFrom[model.RandomRange(0, animalsToChooseFrom.Count)];
    }

    /// <summary>
    /// Checks DLC and unlockable directly instead of calling IsNotExcluded. Excluded animals are
    /// skipped unless they appear in includeList, and unlocked ones are skipped unless
    /// includeUnlocked is set. Returns null when nothing qualifies.
    /// </summary>
    internal ObjectSpec GetRandomAvailableAnimal(int rank, HashSet<ObjectSpec> exceptList, Func<ObjectSpec, bool> Criteria, bool includeUnlocked, HashSet<ObjectSpec> includeList) {
        rank = Mathf.Clamp(rank, 1, 12);
        List<ObjectSpec> animalsToChooseFrom = new List<ObjectSpec>();
        foreach (ObjectSpec spec in SingletonPrefab<Backbone>.instance.store.GetSpecsWithTag("animal")) {
            if(IsReqDLCPresent(spec) && spec.unlockable != null && spec.unlockable.availableLevel == rank + 1) {
                if ((!excludedSpecs.Contains(spec.id) || (includeList != null && includeList.Contains(spec)))
                    && (includeUnlocked || !unlockedSpecs.Contains(spec.id))) {
                    if (exceptList == null || !exceptList.Contains(spec)) {
                        if (Criteria == null || Criteria(spec)) {
                            animalsToChooseFrom.Add(spec);
                        }
                    }
                }
            }
        }
        if (animalsToChooseFrom.Count == 0) return null;

        return animalsToChooseFrom[model.RandomRange(0, animalsToChooseFrom.Count)];
    }
}
