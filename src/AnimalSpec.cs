/*
 * Loads an animal's data: Load registers handlers and getters on the owning ObjectSpec, derives
 * totals from the ordered stage list and checks each stage's growth chain. It also fills in
 * default fish sounds and unlock tags. Stage holds per-stage size, growth time and stats, and
 * builds the size and growth stickers, including the coral growth speed-up from hosting. Most
 * members read the spec field, and cached sizes and stages, that Load sets, so they need Load to
 * have run first.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class AnimalSpec : AbstractObjectSpec
{
    /// <summary>
    /// Size of the last stage, cached by Load; stays 0 until then.
    /// </summary>
    private int maxSize;
    /// <summary>
    /// Food amount of the last stage, cached by Load; 0 means the animal is sized rather than fed
    /// by amount.
    /// </summary>
    private int maxFoodReq;
    public int startingSize; // size in tanks, land
    /// <summary>
    /// The owning spec, stored by Load and read by the sticker, visual and point helpers.
    /// </summary>
    private ObjectSpec spec;
    /// <summary>
    /// Sum of every stage's base growthTime, filled in by Load.
    /// </summary>
    public int totalGrowth;
    public List<Stage> stages;
    public AnimalStats stats;
    public Colonies colonies;
    public bool healthDoesNotAffectsPoints;


    public override void PreLoad(ObjectSpec spec)
    {
        AddSaltwaterIfReq (spec);
        // A shadow level already set to non-zero is kept; only an unset level gets a default, with
        // 2 for animals whose maxSize is over 25 and 1 otherwise.
        if (spec.fbx != null && spec.fbx.shadowDetailLevel == 0)
        {
            if(maxSize == 0)
                spec.fbx.shadowDetailLevel = 1;
            else if (maxSize > 25)
                spec.fbx.shadowDetailLevel = 2;
            else
                spec.fbx.shadowDetailLevel = 1;
        }
    }

    public override void Load(ObjectSpec spec)
    {
        spec.RegisterDo<VisualObject>(this, EventsSpec.EditVisualObject, EditVisualObject);

        spec.RegisterGet(this, EventsSpec.GetStickers, (Func<Model, List<StickerData>>) GetStickers);
        spec.RegisterGet(this, EventsSpec.GetAnimalStats, (Func<AnimalStats>)GetAnimalStats);
        spec.RegisterGet(this, EventsSpec.GetAnimalStatsFullyGrown, (Func<AnimalStats>)GetAnimalStatsFullyGrown);

        spec.RegisterGet(this, EventsSpec.PrestigeEnjoyChance, (Func<int>)PrestigeEnjoyChance);
        spec.RegisterGet(this, EventsSpec.GetExtraVersionPrestigeValue, (Func<int>)GetExtraVersionPrestigeValue);
        spec.RegisterGet(this, EventsSpec.GetExtraVersionThoughtCode, (Func<string>)GetExtraVersionThoughtCode);
        spec.RegisterGet(this, EventsSpec.IsNeedsInfoButtonUpdateOnRankUp, (Func<bool>)IsNeedsInfoButtonUpdateOnRankUp);
            
        int stageCounter;

        // Adds onto whatever totalGrowth already holds; GetGrowthTime(null) returns the unmodified
        // growthTime, so no coral adjustment is counted.
        for (int i = 0; i < stages.Count; i++)
            totalGrowth += stages[i].GetGrowthTime(null);

        // The stage list must be non-empty, since both the first and last entries are indexed
        // here.
        maxSize = stages[stages.Count - 1].size;
        maxFoodReq = stages [stages.Count - 1].foodAmount;

        startingSize = stages [0].size;
        this.spec = spec;

        stageCounter = 0;
        foreach (Stage stage in stages)
        {
            if (stage.stats == null)
                stage.stats = new AnimalStats ();
            // Animal-wide stats are merged into each stage's own stats before that stage's stats
            // are loaded, and a stage without stats gets an empty set first.
            stage.stats.AddBaseStats (stats);
        	stage.stats.Load(spec, stage.GetSizeForPrestigeBaseChance());

            stageCounter++;
            // Every stage but the last must have a growth time; with three stages, stages 1 and 2
            // are checked here and stage 3 is not.
            if (stages.Count > stageCounter && stage.growthTime == 0)
            {
                Debug.LogError("Error: stage {0} of {1} does not have growthTime".Insert(stageCounter.ToString(), spec.id));
            }
            if (stage.growsIntoSpec != null)
            {
                ObjectSpec containerSpec;
                // A growsIntoSpec must name a known spec that has both an animal part and a
                // contained part; otherwise it is cleared so later lookups by that id do not fail.
                if (Backbone.instance.store.allObjectSpecs.TryGetValue(stage.growsIntoSpec, out containerSpec))
                {
                    if (containerSpec.animal == null || containerSpec.contained == null)
                    {
                        stage.growsIntoSpec = null;
                        Debug.LogError("Error: stage {0} of {1}, growsIntoSpec is not an animal or is not 'contained'.".Insert(stageCounter.ToString(), spec.id));
                    }
                }
                else
                {
                    stage.growsIntoSpec = null;
                    Debug.LogError("Error: stage {0} of {1}, growsIntoSpec is not a valid spec.".Insert(stageCounter.ToString(), spec.id));
                }
            }

            // A last stage that would grow but has nowhere to grow into gets growthTime set to 0,
            // so it is treated as fully grown.
            if (stages.Count == stageCounter && stage.growthTime != 0 && stage.growsIntoSpec == null)
            {
                Debug.LogError("Error: stage {0} (last stage) of {1} has a growthTime, but no/invalid growsIntoSpec. Either remove the growthTime or add a valid growsIntoSpec".Insert(stageCounter.ToString(), spec.id));
                stage.growthTime = 0;
            }
        }
        // Unlocking this animal also unlocks what any stage eats, as the eaten item name plus
        // "Tag", and supplements when any stage needs one.
        if (spec.unlockable != null)
        {
            foreach (Stage stage in stages)
            {
                if (stage.stats.eats != null)
                    spec.unlockable.AddUnlockTag(stage.stats.eats.item + "Tag");
                if (stage.stats.reqSupplement != null)
                    spec.unlockable.AddUnlockTag("supplementTag");
            }
        }
        if (spec.sound != null)
        {
            // Fish with no place sound get a sized sound set: max size over 30 is large, over 10
            // medium, else small, so a max size of 20 gives "medium_fish_place".
            if (spec.sound.placeSound == null && stats.isFish != null)
            {
                string sizePrefix;
                if (spec.animal.GetMaxSize() > 30)
                    sizePrefix = "large";
                else if (spec.animal.GetMaxSize() > 10)
                    sizePrefix = "medium";
                else
                    sizePrefix = "small";

                spec.sound.placeSound = sizePrefix + "_fish_place";
                spec.sound.moveSound = sizePrefix + "_fish_move";
                spec.sound.turnLeftSound = sizePrefix + "_fish_turn";
                spec.sound.turnRightSound = sizePrefix + "_fish_turn";
            }

            // Small-fish turn sounds mark sounds that are switched off, so move and turn sounds
            // are dropped; any other sound set gets a hearing distance of 4.
            if (spec.sound.turnLeftSound == "small_fish_turn")
            {
                spec.sound.moveSound = null;
                spec.sound.turnLeftSound = null;
                spec.sound.turnRightSound = null;
            }
            else
            {
                spec.sound.maxDistance = 4;                
            }

        }
        if (spec.fbx != null)
        {
            spec.fbx.canBeHidden = true;
            spec.fbx.canBeHidden1stPerson = true;
        }


        // Animals with the baby stat have their health kept out of their points.
        if (stats.baby != null)
            this.healthDoesNotAffectsPoints = true;
    }


    /// <summary>
    /// Base prestige chance uses the first stage's size and whether the animal dislikes its own
    /// species or genus.
    /// </summary>
    private int PrestigeEnjoyChance()
    {
        AnimalStats stats = GetAnimalStats();
        return PrestigeCalculator.GetPrestigeChance(stages[0].GetSizeForPrestigeBaseChance(), 1, 
            stats.dislikesConspecifics != null || stats.dislikesCongeners != null, 1);
    }

    public override void UpdateSearchTags(ObjectSpec spec)
    {
        GetAnimalStats().UpdateSearchTags(spec);
    }

    /// <summary>
    /// The first stage's stats stand for the animal as placed.
    /// </summary>
    private AnimalStats GetAnimalStats()
    {
        return stages[0].stats;
    }

    private AnimalStats GetAnimalStatsFullyGrown()
    {
        return stages[stages.Count - 1].stats;
    }

    public override void CreateData(ObjectData o)
    {
        if (o.animal == null)
            o.animal = new AnimalData ();
    }

    /// <summary>
    /// Derived from startingSize, so it is left out of JSON.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public int startingSizeForCapacity
    {
        get
        {
            return CalculateSizeForCapacity(startingSize);
        }
    }
    /// <summary>
    /// Land-occupying animals scale their size and round up; if the multiplier were 1.5, a size of
    /// 5 would count as 8.
    /// </summary>
    int CalculateSizeForCapacity(int size)
    {
        return Mathf.CeilToInt(size * (stats.occupiesLand != null ? AnimalStats.OccupiesLand.SizeMultiplier : 1));
    }

    /// <summary>
    /// Difference in ecology and science base values, the later stage minus the earlier one.
    /// </summary>
    internal PointValueSet PointChangeBetweenStages(int firstStageNumber, int secondStageNumber)
    {
        return stages[secondStageNumber].GetBasePointValues(spec) - stages[firstStageNumber].GetBasePointValues(spec);
    }
    /// <summary>
    /// When the earlier stage grows into another spec, secondStageNumber is not used and the change
    /// is that spec's starting capacity size minus this stage's.
    /// </summary>
    internal int SizeForCapacityChangeBetweenStages(int firstStageNumber, int secondStageNumber)
    {
        var stage = stages[firstStageNumber];
        if(stage.growsIntoSpec != null)
            return Backbone.instance.store.allObjectSpecs[stage.growsIntoSpec].animal.startingSizeForCapacity
             - CalculateSizeForCapacity(stage.size);

        return CalculateSizeForCapacity(stages[secondStageNumber].size)
            - CalculateSizeForCapacity(stage.size);
    }
    /// <summary>
    /// Land values follow the same rule as capacity: an animal that grows into another spec
    /// compares against that spec's stats, and a missing occupiesLand counts as 0.
    /// </summary>
    internal int LandChangeBetweenStages(int firstStageNumber, int secondStageNumber)
    {
        var stage = stages[firstStageNumber];
        if(stage.growsIntoSpec != null)
            return Backbone.instance.store.allObjectSpecs[stage.growsIntoSpec].GetFromStats(stats => stats.occupiesLand != null ? stats.occupiesLand.value : 0)
                 - (stage.stats.occupiesLand != null ? stage.stats.occupiesLand.value : 0);

        return (stages[secondStageNumber].stats.occupiesLand != null ? stages[secondStageNumber].stats.occupiesLand.value : 0)
            - (stage.stats.occupiesLand != null ? stage.stats.occupiesLand.value : 0);
    }

    public int GetMaxSize()
    {
        return maxSize;
    }

    /// <summary>
    /// A non-zero food amount takes precedence over size.
    /// </summary>
    public int GetMaxSizeOrFoodAmount()
    {
       if(maxFoodReq != 0)
        {
            return maxFoodReq;
        }
        return maxSize;
    }
    public bool IsGroupFed()
    {
        return true;
    }

    public void EditVisualObject(VisualObject vo)
    {
        EditVisualObjectInternal(vo, false, false);
    }
    /// <summary>
    /// fromObject stops colony meshes from being duplicated, and dynamicPropertiesAlreadySet skips
    /// the hue and pattern step. Hybrids use only the first entry of their hue, pattern and
    /// desaturation arrays, and properties are applied only when there is a hue shift or a pattern.
    /// </summary>
    public void EditVisualObjectInternal(VisualObject vo, bool fromObject, bool dynamicPropertiesAlreadySet)
    {
        if(!dynamicPropertiesAlreadySet)
        {
            if (GetAnimalStats ().hybridiser != null)
            {
                AnimalStats.Hybridiser hybridiser = GetAnimalStats ().hybridiser;
                float hueShift = hybridiser.hues [0];
                string patternTexture = hybridiser.patterns [0];
                float desaturation = hybridiser.desaturation == null ? 0 : hybridiser.desaturation[0];

                if (hueShift != 0 || patternTexture != null)
                    vo.SetDynamicProperties (hueShift, null, patternTexture, desaturation);
            }
            else if (spec.fbx.hueShift != 0 || spec.fbx.patternTexture != null)
                vo.SetDynamicProperties(spec.fbx.hueShift, null, spec.fbx.patternTexture, 0);
        }

        if (spec.fbx.scaleTransform != null)
        {
            vo.SetSize (1, spec.fbx.scaleTheseMeshes, spec.fbx.scaleTransform);
        }

        if (!fromObject && colonies != null && colonies.doColoniesForSpecModel)
        {
            vo.DuplicateMeshes (colonies.meshNames, colonies.positions, 1, spec.fbx.countFirstForDuplicates);
        }
    }

    public List<StickerData> GetStickers(Model m)
    {
        return GetStickersObject (null);
    }

    /// <summary>
    /// With no object, the first stage's stickers are shown for the spec itself; otherwise the
    /// object's current stageNumber picks the stage.
    /// </summary>
    public List<StickerData> GetStickersObject(ObjectData o)
    {
        if(o == null)
        {
            return stages[0].GetStickers(null, spec);
        }
        else
        {
            return stages[o.animal.stageNumber].GetStickers(o, spec);
        }
    }

    /// <summary>
    /// Armored animals may count as a different size when eaten; others use startingSize.
    /// </summary>
    internal int GetSizeForEating()
    {
        if (GetAnimalStats().armored == null)
            return startingSize;
        return GetAnimalStats().armored.GetSizeForEating(startingSize);
    }

    /// <summary>
    /// Integer mean of the first and last stage's size or food amount, truncated; 3 and 8 give 5.
    /// </summary>
    public int GetAverageSize()
    {
        return (stages[0].GetSizeOrFoodAmount() + stages [stages.Count-1].GetSizeOrFoodAmount())/2;
    }

    /// <summary>
    /// Specs with no salinity default to allowing saltwater; an existing salinity setting is left
    /// unchanged.
    /// </summary>
    internal void AddSaltwaterIfReq(ObjectSpec spec)
    {
        if (spec.salinity == null)
        {
            spec.salinity = new SalinitySpec ();
            spec.salinity.canGoInSaltwater = true;
        }
    }

    /// <summary>
    /// Non-hybrids count an extra version as worth 1.
    /// </summary>
    private int GetExtraVersionPrestigeValue()
    {
        if (GetAnimalStats().hybridiser != null)
        {
            return GetAnimalStats().hybridiser.extraVersionPrestige;
        }
        else
        {
            return 1;
        }
    }
    private string GetExtraVersionThoughtCode()
    {
        return "extraVersionHybridThought";
    }

    /// <summary>
    /// The info button needs refreshing on rank up only for breeders that have a findLocation.
    /// </summary>
    private bool IsNeedsInfoButtonUpdateOnRankUp()
    {
        return stats.breeder != null && stats.breeder.findLocation != null;
    }

    public enum GrowthDay
    {
        normal,
        statUp,
        sizeUp
    }
}

/// <summary>
/// One growth step of an animal; stages are ordered from youngest to fully grown.
/// </summary>
public class Stage
{
    public string stageName;
    public int size;
    public int growthTime;

    public AnimalStats stats;

    public int foodAmount;

    public string growsIntoSpec;
    public bool growsIntoNumberRemaining;
    /// <summary>
    /// Lets the growth sticker treat requirements as met even when the object's requirements are
    /// not all met.
    /// </summary>
    public bool alwaysGrowEvenWithImperfectHealth;

    /// <summary>
    /// Ecology and science values of this stage's stats, with 0 for a missing stat and 0 as the
    /// third component.
    /// </summary>
    internal PointValueSet GetBasePointValues(ObjectSpec spec)
    {
        return new PointValueSet(stats.ecology != null ? stats.ecology.value : 0, 
            stats.science != null ? stats.science.value : 0,
            0);
    }

    internal List<StickerData> GetStickers(ObjectData o, ObjectSpec spec)
    {
        var stickers = stats.GetStickers(o, spec);
        if (size > 0)
        {
            // The land suffix appears only when the current model has land and this stage occupies
            // land.
            string landString = ModelThread.model != null && ModelThread.model.IsLandPresent() && stats.occupiesLand != null ? SS.Get("landHalfWaterSize") : string.Empty;
            if(spec.animal.stages.Count > 1)
            {
                // For a multi-stage spec with no object, the size shows as a range up to the max
                // size, such as "2-10"; an object shows only its current size.
                stickers.Add(new StickerData("size", o != null ? size.ToString() : size + "-" + spec.animal.GetMaxSize(), 
                    SS.Get("sizeSticker") + landString, 4));
            }
            else
            {
                stickers.Add(new StickerData("size", size, SS.Get("sizeSticker") + landString, 4));
            }
        }
        var growthSticker = GetGrowthSticker(o, spec);
        if(growthSticker != null)
        {
            stickers.Add(growthSticker);
        }
        return stickers;
    }

    public int GetSizeOrFoodAmount()
    {
        if(foodAmount != 0)
        {
            return foodAmount;
        }
        return size;
    }

    /// <summary>
    /// With no object, or a growth time of 0, the base time is returned unchanged.
    /// </summary>
    public int GetGrowthTime(ObjectData o)
    {
        if (o == null)
        {
            return growthTime;
        }
        if(growthTime == 0)
        {
            return 0;
        }

        AnimalStats stats = o.Get<AnimalStats>(Events.GetAnimalStats);
        // A soft, stony or gorgonian coral that is hosted is sped up by the first other object on
        // the same host that has increaseCoralGrowth and is not broken by chemistry; 30 days with
        // a value of 50 gives floor(30 * 0.5) = 15.
        if (stats != null && (stats.isSoftCoral != null || stats.isStonyCoral != null || stats.isGorgonian != null)
            && o.hosting.hostObject != null)
        {
            var hostedOnRFungira = o.hosting.hostObject.hosting.GetObjectsHostedOnMe();
            foreach (ObjectData hostedByMeOnRemoteFungira in hostedOnRFungira)
            {
                AnimalStats parentStats = hostedByMeOnRemoteFungira.Get<AnimalStats>(Events.GetAnimalStats);
                if (parentStats == null || parentStats.increaseCoralGrowth == null) { continue; }
                if (hostedByMeOnRemoteFungira.chemistry != null && hostedByMeOnRemoteFungira.chemistry.BrokenAndAffected()) { continue; }
                //it is alive (unbroken), so we increase the growth!
                return Mathf.FloorToInt(growthTime * (1 - (parentStats.increaseCoralGrowth.value * 0.01f)));
            }
        }

        return growthTime;
    }

    /// <summary>
    /// Babies use a fixed equivalent size from Parameters instead of their real size.
    /// </summary>
    internal int GetSizeForPrestigeBaseChance()
    {
        if(stats.baby != null)
        {
            return Parameters.values.equivalentSizeOfBabyForPrestigeChance;
        }
        else
        {
            return GetSizeOrFoodAmount();
        }
    }

    internal StickerData GetGrowthSticker(ObjectData o, ObjectSpec spec)
    {
        int growthTime = GetGrowthTime(o);
        if(growthTime == 0)
        {
            return null;
        }

        // A spec preview, with no object, always counts as meeting the growth requirements.
        bool isRequirementsMetForGrowth = o == null || o.animal.IsAllRequirementsMet() || alwaysGrowEvenWithImperfectHealth;
        ObjectSpec objectSpecContainingMe = null;
        if (growsIntoSpec != null)
        {
            objectSpecContainingMe = Backbone.instance.store.allObjectSpecs[growsIntoSpec];
        }
        // For an object, time left is at least 1; a growth time of 10 with growth 4 leaves 6.
        int timeRemaining = o == null ? growthTime : Mathf.Max(1, growthTime - o.animal.growth);

        bool isNotEnoughSpaceForNextContainer = false;
        // Lack of space for the next container is checked only when growth is one day or less
        // away.
        if(timeRemaining <= 1 && o != null && o.animal.InsufficientSpaceToGrow())
        {
            isNotEnoughSpaceForNextContainer = true;
        }

        string coloriseText = DayTick.ToDays(timeRemaining);
        string toolTipMessage;
        if (objectSpecContainingMe == null)
        {
            // The next stage is index 1 for a spec preview or the object's stage plus one, clamped
            // to the last stage.
            toolTipMessage = SS.Get("growthTimeSticker",
                                    coloriseText,
                                    spec.animal.stages[Mathf.Min(spec.animal.stages.Count - 1, o == null ? 1 : o.animal.stageNumber + 1)].GetSizeOrFoodAmount());

            // Each later stage adds the previous stage's growth time to a running total; 6 days
            // left plus a next-stage growthTime of 5 lists the stage after at 11 days.
            for (int i = o == null ? 2 : o.animal.stageNumber + 2; i < spec.animal.stages.Count; i++)
            {
                timeRemaining += spec.animal.stages[i - 1].growthTime;
                toolTipMessage += SS.Get("growthTimeStickerEachStage", DayTick.ToDays(timeRemaining), spec.animal.stages[i].GetSizeOrFoodAmount());
            }
        }
        else
        {
            // Animals that grow into another spec show that spec's name instead of the per-stage
            // list.
            toolTipMessage = SS.Get("growthTimeStickerGrowsInto", timeRemaining, SS.Get(objectSpecContainingMe.id));
        }

        if (!isRequirementsMetForGrowth)
        {
            toolTipMessage += "\n\n" + SS.Get("growthTimeStickerNotMet").ColoriseText(AnimalStats.negColor);
        }
        else if (isNotEnoughSpaceForNextContainer)
        {
            toolTipMessage += "\n" + SS.Get("growthTimeStickerNotEnoughSpace").ColoriseText(AnimalStats.negColor);
        }

        // Only an object's time is coloured: positive when its requirements are met and there is
        // space, negative otherwise.
        return new StickerData("growth",
            o == null ? coloriseText : coloriseText.ColoriseText(isRequirementsMetForGrowth && !isNotEnoughSpaceForNextContainer ? AnimalStats.posColor : AnimalStats.negColor),
            toolTipMessage, 99);
    }
}

/// <summary>
/// Mesh names and positions to duplicate on the spec's display model when doColoniesForSpecModel is
/// set.
/// </summary>
public class Colonies
{
    public string[] meshNames;
    public float[][] positions;
    public bool doColoniesForSpecModel;
}

public class BreedingData
{
    /// <summary>
    /// Fields marked JsonIgnore are not saved, so they return to their defaults after loading.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public bool skipNextTick;
    [Newtonsoft.Json.JsonIgnore]
    public int appearedOnTick;
    public int numberRemaining;
    public int mateUID;
    public int daysUntilCanBreed;
    public int pregnant;
}
