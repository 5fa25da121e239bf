/*
 * Holds the game's tuning values: UI sizes and scroll speeds, audio and reverb settings, movement,
 * staff generation, breeding, prestige, sandbox events and zone colours. A static accessor returns
 * the instance held in the Backbone store. A few helpers derive values from the loaded data:
 * resolution choices filtered for exclusive full screen, menu categories looked up from object
 * tags, and zone colours parsed once from hex strings.
 */
using UnityEngine;
using System.Collections.Generic;

public class Parameters
{
  /// <summary>
  /// Not a stored field: each read goes to the parameters held by the Backbone store, so it works
  /// only once the Backbone instance and its store exist.
  /// </summary>
  public static Parameters values { get { return SingletonPrefab<Backbone>.instance.store.parameters; } }
  public string version;
  public float bubbleHeight;
  public float bubbleSpacing;
  public float bubbleSize;
  public int bubblesToUpdatePerTick;
  public int minBarLevel;
  public int happyMoodCutoff;
  public int sadMoodCutoff;
  public int showMoodBubbleThreshold;
  public bool showDebugInfo;
  public bool cheats;
  public bool showEditor;
  public bool firstPersonMode;
  public bool showGuestMoodlets;
  public int maxBuildMenuScrollSpeed;
  public int maxLedgerScrollSpeed;
  public int maxSaveMenuScrollSpeed;
  public int maxModManagerScrollSpeed;
  public int nameMaxLength;
  public Dictionary<string, string[]> tagCategories;
  public List<DropdownData> GetResolutions()
  {
    var intToReturn = new List<DropdownData>();
    foreach (var resolution in resolutions)
    {
      // Outside exclusive full screen every listed resolution is offered. In exclusive full screen
      // only those the Backbone reports as matching the native aspect ratio are offered. Each
      // string is passed as both arguments of DropdownData.
      if (Screen.fullScreenMode != FullScreenMode.ExclusiveFullScreen || SingletonPrefab<Backbone>.instance.AspectRatioMatchesNative(resolution))
      {
        intToReturn.Add(new DropdownData(resolution, resolution));
      }
    }
    return intToReturn;
  }
  public int maxThreads;
  public int maxFloatBubbles;
  public int floatBubblesPerFrame;
  public int taskBubblesToAssignPerFrame;
  public bool reloadSoundsAtRuntime;
  public float worldSoundSpatialBlend;
  public float worldSoundDopplerLevel;
  public float defaultMinDistance;
  public float defaultMaxDistance;
  public float listenerMaxHoverHeight;
  public float spread;
  public float dryLevel;
  public float room;
  public float roomHF;
  public float roomLF;
  public float decayTime;
  public float decayHFRatio;
  public float reflectionsLevel;
  public float reflectionsDelay;
  public float reverbLevel;
  public float reverbDelay;
  public float hfReference;
  public float lfReference;
  public float diffusion;
  public float density;
  public float moveSpecStartWalkAngle;
  public float moveSpecTurnSpeed;
  public float fallAcceleration;
  public float minimumAngleForTurnAnimation;
  public int changeContainerChance;
  public Dictionary<int, int> difficultyByFeedSkill;
  public int minViewPeriod;
  public float viewPeriodPower;
  public float viewPeriodMultiplier;
  public int minAvailableStaff;
  public int staffGenerationFrequency;
  public int roughMaxAvailableStaff;
  public float staffSkillPower;
  public int staffMaxStartingSkillAddon;
  public int staffMinTalents;
  public int staffMaxTalents;
  public Dictionary<string, int> randomSkillWeights;
  public float staffSpeedIncreasePerFitness;
  public float staffSpeedBase;
  public StaffDescriptionFitter staffDescriptionFitter;
  public float identicalNewHueChance;
  public float samePatternNewHueChance;
  public float samePatternNewPatternChance;
  public float difPatternNewPatternChance;
  public float difHueAndPatternNewPatternChance;
  public float difHueAndPatternNewHueChance;
  public int ratioPlantDestroyChance;
  public int addPlantDestroyChance;
  public float lightsSpeedGrowthMultiplier;
  public float babyPredationConstant;
  public int maxPredationSize;
  public int equivalentSizeOfBabyForPrestigeChance;
  public Dictionary<string, float> aquascapingRareness;
  public float eachAdditionalLocationBreedingChance;
  public float occupiesLandPrestigePower;
  public float[] tankVolumeList;
  public int[] tankDepthList;
  public float pregnantLossMultiplier;
  public int sendHomePeriod;
  public float taskfinderHasItemTaskDistanceMultiplier;
  public float taskfinderHasItemTaskDistanceAddOn;
  /// <summary>
  /// These two start as empty dictionaries rather than null, so they can be enumerated or tested
  /// without a null check.
  /// </summary>
  public Dictionary<string, Dictionary<int, int>> dlcPrestigeAddOnByRank = new Dictionary<string, Dictionary<int, int>>();
  public Dictionary<string, Dictionary<int, float>> dlcEntranceRateAddOnByRank = new Dictionary<string, Dictionary<int, float>>();
  public int maxTicksBetweenPrestigeChange;
  public int prestigeChangeSpeedUp;
  public int prestigeChangeSpeedDown;
  public int howFarExtraWillGuestWalkToAttraction;
  public int maxStaffPathfindRange;
  /// <summary>
  /// Returns the first tag, in list order, that appears in any category's array, or null if none
  /// does. For example, with tags ["a", "b"], where only "b" is in any category, it returns "b". An
  /// empty list gives null.
  /// </summary>
  internal string GetMenuTagForTags(List<string> tags)
  {
    foreach (var tag in tags)
    {
      foreach (var values in tagCategories.Values)
      {
        if (values.Contains(tag))
        {
          return tag;
        }
      }
    }
    return null;
  }
  /// <summary>
  /// Same search as GetMenuTagForTags, but returns the category key that holds the tag instead of
  /// the tag. If a tag is listed under several keys, the first key met in the dictionary's
  /// enumeration wins.
  /// </summary>
  internal string GetMenuButtonForTags(List<string> tags)
  {
    foreach (var tag in tags)
    {
      foreach (string key in tagCategories.Keys)
      {
        if (tagCategories[key].Contains(tag))
        {
          return key;
        }
      }
    }
    return null;
  }
  public Dictionary<string, float> alphaCutoffByTexture;
  public float minStaffWorkSpeed;
  public int hideItemDelay;
  public int maxMeshThreadsToUse;
  public Bounds voCollectionBounds;
  public float disableHalfUpdateBelowFPS;
  public float firstPersonDrawDistance;
  public List<string> resolutions;
  public List<ScenarioSetup> sandboxPresets;
  public float sandboxSideObjectivePrestigeRewardFrequency;
  public float sandboxSideObjectivePrestigeRewardModifier;
  public float sandboxSideObjectiveMoneyRewardModifier;
  public float sandboxSideObjectiveMoneyAdvanceModifier;
  public float numberOfTradesRatioToTotalAnimals;
  public float numberOfMerchantRatioToTotalAnimals;
  public float sandboxEventOffset;
  public float sandboxPowerEventSpacer;
  public float sandboxLinearEventSpacer;
  public float sandboxPrestigeEventsContinueForAtMaxRank;
  public string[] zoneColors;
  /// <summary>
  /// Parsed form of zoneColors, filled on the first GetZoneColor call and never rebuilt, so later
  /// changes to zoneColors are not seen.
  /// </summary>
  private Color[] actualZoneColors;
  public float minZoomOutHideSize;
  public Color GetZoneColor(int n)
  {
    if (actualZoneColors == null)
    {
      actualZoneColors = new Color[zoneColors.Length];
      for (int i = 0; i < zoneColors.Length; i++)
      {
        actualZoneColors[i] = Utility.ColorFromHex(zoneColors[i]);
      }
    }
    // Zone numbers are 1-based and wrap: with four colours, n = 1 gives index 0, n = 4 gives 3 and
    // n = 5 gives 0 again. n must be at least 1, because the C# remainder keeps the sign and n = 0
    // gives index -1. zoneColors must be non-empty, or the modulo divides by zero.
    return actualZoneColors[((n - 1) % actualZoneColors.Length)];
  }
}
