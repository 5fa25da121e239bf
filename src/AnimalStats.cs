/*
 * Holds one animal spec's care requirements and point values and turns them into health,
 * difficulty, points, search tags and info stickers. Each public field is an optional
 * CareRequirement or AnimalPoint subclass. Load finds the non-null ones by reflection, sums their
 * GetDifficulty to size the ecology and science points and derive prestige, then caches the basic
 * point set. For a placed object, GetHealth adds each requirement's scaled GetBonus and tankmates'
 * GetBonusOnOther to 100, PreDaySummary advances daily state such as feeding, eating, breeding and
 * baby survival, and GetStickers gathers tooltip stickers. Load must run first, because these read
 * the lists it builds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Per-spec rule set. A requirement field left null switches that rule off for the animal. The
/// non-serialized lists below are only valid after Load, and every per-object method iterates them.
/// </summary>
public class AnimalStats {
  /// <summary>
  /// Set to true by Load when any present requirement overrides GetBonusOnOther. GetHealth and
  /// WorstModifierString filter tankmates on this flag to find animals whose requirements can
  /// change this animal's health. Load only ever sets it to true, never back to false.
  /// </summary>
  public bool canAffectHealthOfOthers;
  [NonSerialized]
  List<CareRequirement> requirements;
  [NonSerialized]
  List<AnimalPoint> points;
  [NonSerialized]
  PointValueSet basicPoints;
  [NonSerialized]
  private float sensitivity = 0;

  /// <summary>
  /// Load and AddBaseStats discover these fields by reflection over public fields. A new
  /// requirement or point type therefore takes part only once it is declared here as a public field
  /// of a CareRequirement or AnimalPoint subclass.
  /// </summary>
  public EcologyValue ecology;
  public ScienceValue science;
  public PrestigeValue prestige;
  public IsTropical isTropical;
  public IsColdwater isColdwater;
  public OccupiesLand occupiesLand;
  public WaterQuality waterQuality;
  public Eats eats;
  public Scavenger scavenger;
  public ReqSupplement reqSupplement;
  public NeedsKreisel needsKreisel;
  public NeedsRounded needsRounded;
  public Light light;
  public DeepTankOnly deepTankOnly;
  public LikesPlants likesPlants;
  public LikesCave likesCave;
  public LikesRocks likesRocks;
  public LikesBogwood likesBogwood;
  public LikesFloatingCover likesFloatingCover;
  public LikesFluffyFoliage likesFluffyFoliage;
  public LikesVerticalSurface likesVerticalSurface;
  public LikesFlatSurface likesFlatSurface;
  public Explorer explorer;
  public OpenSpace openSpace;
  public IsPlant isPlant;
  public Shoaler shoaler;
  public IsCave isCave;
  public IsCrustacean isCrustacean;
  public IsFish isFish;
  public DislikesLights dislikesLights;
  public DislikesConspecifics dislikesConspecifics;
  public Greedy greedy;
  public Wimp wimp;
  public Bully bully;
  public DislikesCongeners dislikesCongeners;
  public IsStonyCoral isStonyCoral;
  public IsSoftCoral isSoftCoral;
  public ActiveSwimmer activeSwimmer;
  public DislikesFoodCompetitors dislikesFoodCompetitors;
  public IsRock isRock;
  public Communal communal;
  public Armored armored;
  public IsGorgonian isGorgonian;
  public CongenersOnly congenersOnly;
  public StickFed stickFed;
  public NeedsFeedingSkill needsFeedingSkill;
  public IncreaseCoralGrowth increaseCoralGrowth;
  public LikesFishWhoEat likesFishWhoEat;
  public IsAnemone isAnemone;
  public Eater eater;
  public IsClam isClam;
  public IsStarfish isStarfish;
  public PrestigeTalk prestigeTalk;
  public Ph ph;
  public IsBogwood isBogwood;
  public IsFloatingCover isFloatingCover;
  public IsFluffyFoliage isFluffyFoliage;
  public IsFlatSurface isFlatSurface;
  public IsVerticalSurface isVerticalSurface;
  public Biter biter;
  public PlantDestroyer plantDestroyer;
  public Territorial territorial;
  public Nibbleable nibbleable;
  public Nibbler nibbler;
  public PairsOnly pairsOnly;
  public DislikesRocks dislikesRocks;
  public Expensive expensive;
  public Breeder breeder;
  public Baby baby;
  public NumberOfBabies numberOfBabies;
  public Hybridiser hybridiser;
  public NeedsParent needsParent;
  public Predation predation;

  /// <summary>
  /// Base for the point values an animal earns. Subclasses only name their PointType and sticker
  /// order, and AnimalStats.Load writes value for the non-prestige types.
  /// </summary>
  public abstract class AnimalPoint {
    abstract public PointType GetPointType();
    abstract public int GetOrder();

    public int value;

    /// <summary>
    /// Builds the point sticker. Prestige ignores bonus and describes enjoy and dislike chances.
    /// Every other type scales value by bonus, the global point modifier from GetStickers, and
    /// colours the number by whether bonus is above or below 1.
    /// </summary>
    public StickerData GetSticker(float bonus, ObjectData o, ObjectSpec spec) {
      if (GetPointType() == PointType.Prestige) {
        if (o == null) {
          // For a spec (o null) the enjoy chance comes from the spec, no dislike line is shown,
          // and the add-more hint appears only when the spec's hostedOn contains "tank".
          return new StickerData("prestige", value.ToString("0"), SS.Get("prestigePointSticker", value, spec.Get<int>(EventsSpec.PrestigeEnjoyChance), string.Empty, spec.hosting.hostedOn.Contains("tank") ? SS.Get("addMoreOfSameTypeToIncrease") : string.Empty), GetOrder());
        } else {
          // A dislike chance of 0 drops the negative line from the text. On a placed object, the
          // add-more hint is shown only while it sits on a host.
          int dislikeChance = o.Get<int>(Events.PrestigeDislikeChance);
          return new StickerData("prestige", value.ToString("0"), SS.Get("prestigePointSticker", value, o.Get<int>(Events.PrestigeEnjoyChance), dislikeChance == 0 ? string.Empty : SS.Get("prestigePointStickerNegative", dislikeChance), o.hosting.hostObject != null ? SS.Get("addMoreOfSameTypeToIncrease") : string.Empty), GetOrder());
        }
      }
      string type = GetPointType().ToString().ToLowerInvariant();
      // Example: value 10 with bonus 1.5 shows 15 in the positive colour, because Col gets 0.5.
      // Bonus 1 shows the plain value in white.
      int stickerValue = Mathf.RoundToInt(value * bonus);
      return new StickerData(type, Col(bonus - 1).ColoriseText(stickerValue.ToString("0")), SS.Get("pointSticker", SS.Get(type), type), GetOrder());
    }

    /// <summary>
    /// The unscaled point used by UpdateBasicPoints; scaling happens later in AddAdjustedPoints.
    /// </summary>
    virtual public PointValue GetBasicPointValue() {
      return new PointValue(GetPointType(), value);
    }
  }

  public class EcologyValue : AnimalPoint {
    /// <summary>
    /// Sticker order puts prestige (0) first, then ecology (1) and science (2).
    /// </summary>
    public override int GetOrder() { return 1; }
    public override PointType GetPointType() {
      return PointType.Ecology;
    }
  }

  public class ScienceValue : AnimalPoint {
    public override int GetOrder() { return 2; }
    public override PointType GetPointType() {
      return PointType.Science;
    }
  }

  public class PrestigeValue : AnimalPoint {
    public override int GetOrder() { return 0; }
    public override PointType GetPointType() {
      return PointType.Prestige;
    }

    public override PointValue GetBasicPointValue() {
      return new PointValue(GetPointType(), value);
    }
  }

  /// <summary>
  /// Base for every care rule. Each default means "always met, no health effect, difficulty 1, no
  /// sticker", so a subclass overrides only the hooks it uses. AnimalStats calls Load and
  /// GetDifficulty once per spec, and GetBonus, IsFullyMet, GetSticker and PreDaySummary per placed
  /// object.
  /// </summary>
  public abstract class CareRequirement {

    /// <summary>
    /// Called once from AnimalStats.Load, before that requirement's GetDifficulty. Overrides use it
    /// to validate data or derive cached fields from the spec.
    /// </summary>
    public virtual void Load(ObjectSpec spec) {
      ;
    }

    public virtual void UpdateSearchTags(ObjectSpec spec) {
      ;
    }

    /// <summary>
    /// A subclass that keeps this default adds 1 to the spec's difficulty, which raises its ecology
    /// and science points.
    /// </summary>
    public virtual int GetDifficulty() {
      return 1;
    }

    /// <summary>
    /// Returning null hides the requirement from the info bubble, because GetStickers skips nulls.
    /// </summary>
    public virtual StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return null;
    }

    /// <summary>
    /// IsAllRequirementsMet ANDs this over every requirement. Most subclasses define it as GetBonus
    /// returning 0.
    /// </summary>
    public virtual bool IsFullyMet(ObjectData o) {
      return true;
    }

    /// <summary>
    /// A fraction of full health, usually negative. GetHealth turns it into points as bonus × 100 /
    /// sensitivity, so -0.2 at sensitivity 1 costs 20 health.
    /// </summary>
    public virtual float GetBonus(ObjectData o) {
      return 0;
    }

    /// <summary>
    /// Effect that animal o has on another tankmate. Overriding it makes Load set
    /// canAffectHealthOfOthers, which is the only way GetHealth looks for it.
    /// </summary>
    public virtual float GetBonusOnOther(ObjectData o, ObjectData other) {
      return 0;
    }

    /// <summary>
    /// Key used by GetBonusString for the "not met" explanation; null means there is none.
    /// </summary>
    virtual public string notMetCode {
      get { return null; }
    }

    virtual public string customNameCode {
      get { return null; }
    }

    /// <summary>
    /// Daily hook, called for every requirement through AnimalStats.PreDaySummary.
    /// </summary>
    public virtual void PreDaySummary(ObjectData o) {
      ;
    }

    public virtual void OnCreate(ObjectData o) {
      ;
    }

    /// <summary>
    /// True excludes the requirement from WorstModifierString, so it is never reported as the cause
    /// of death.
    /// </summary>
    virtual public bool cannotBeCauseOfDeath {
      get { return false; }
    }

    /// <summary>
    /// Requirements that can cost health override this. The default logs a warning and returns
    /// null.
    /// </summary>
    public virtual string GetCauseOfDeath() {
      Debug.LogWarning(this.GetType().ToString() + " has no cause of death");
      return null;
    }

    /// <summary>
    /// Returns null when the requirement is met (or has no notMetCode) and gives no positive bonus.
    /// Otherwise it returns the notMetCode text. Baby's tooltip prints this text beside the bonus
    /// and folds the null cases into an unlabelled total.
    /// </summary>
    public virtual string GetBonusString(ObjectData o) {
      if (IsFullyMet(o) || notMetCode == null) {
        if (GetBonus(o) <= 0) {
          return null;
        }
      }
      return SS.Get(notMetCode);
    }
  }
  /// <summary>
  /// Food requirement. Health drops per day without being fed, and PreDaySummary decides when a
  /// feeding runs out.
  /// </summary>
  public class Eats : CareRequirement {
    public string item;
    /// <summary>
    /// 0 means a feeding lasts one summary. Each extra day adds one, which is why the sticker shows
    /// daysBetweenFeed + 1.
    /// </summary>
    public int daysBetweenFeed = 0;
    static float BonusPerNotFedDay = -0.2f; // Keep in-sync with OrangePellet

    public override string notMetCode { get { return "foodTypeStickerHungry"; } }

    /// <summary>
    /// Clamped to 0..20 unfed days, so the penalty runs from 0 down to -4. Example: 3 unfed days
    /// gives 3 × -0.2 = -0.6.
    /// </summary>
    public override float GetBonus(ObjectData o) {
      return Mathf.Clamp(o.animal.daysWithoutBeingFed, 0, 20) * BonusPerNotFedDay;
    }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      // Colour comes from the food item's spec. GetDifficulty, run during Load, has already
      // swapped an unknown item for orangePellet, so this lookup succeeds once Load has run.
      Color c = Utility.ColorFromHex(Backbone.instance.store.allObjectSpecs[this.item].item.color);
      string days = string.Empty;
      if (daysBetweenFeed > 0) {
        days = SS.Get("daysBetweenFeed", daysBetweenFeed + 1);
      }
      // Hungry object: shows the unfed duration in the negative colour plus the hungry line.
      if (o != null && !IsFullyMet(o)) {
        return StickerData.Model(DayTick.ToDays(o.animal.daysWithoutBeingFed).ColoriseText(negColor), SS.Get("foodTypeSticker", Utility.ColoriseText(c, SS.Get(item)), days) + "\n" + SS.Get("foodTypeStickerHungry").ColoriseText(negColor), item, 8, true);
      }
      // Spec view: food name and interval only, with no counter.
      if (o == null) {
        return StickerData.Model(null, SS.Get("foodTypeSticker", Utility.ColoriseText(c, SS.Get(item)), days), item, 8, false);
      }
      // Fed object: shows fedAmount/foodReq, white until the requirement is reached and positive
      // after.
      return StickerData.Model(((o.animal.fedAmount) + "/" + o.animal.foodReq).ColoriseText(o.animal.fedAmount < o.animal.foodReq ? Color.white : posColor), SS.Get("foodTypeSticker", Utility.ColoriseText(c, SS.Get(item)), days), item, 8, false);
    }

    public override bool IsFullyMet(ObjectData o) {
      return GetBonus(o) == 0;
    }

    /// <summary>
    /// Trace with daysBetweenFeed 2. The summary after a feeding resets the counter to 2. The next
    /// two summaries count it down to 1 and then 0, and at 0 the animal is set unfed. One feeding
    /// therefore covers three summaries. With 0, the counter stays 0 and the animal is unfed in the
    /// same summary.
    /// </summary>
    public override void PreDaySummary(ObjectData o) {
      if (o.animal.fed && o.animal.daysUntilNextFeed <= 0) {
        o.animal.daysUntilNextFeed = daysBetweenFeed;
      } else if (o.animal.daysUntilNextFeed > 0) {
        o.animal.daysUntilNextFeed--;
      }
      if (o.animal.fed && o.animal.daysUntilNextFeed == 0) {
        o.animal.SetUnfed();
      }
    }

    public override int GetDifficulty() {
      // An unknown food id is logged and replaced with orangePellet in place. The replacement
      // persists for every later use of item.
      if (!Backbone.instance.store.allObjectSpecs.ContainsKey(item)) {
        Debug.LogError(("Error: \"animal.eats.item\" ({0}) does not exist. IE An animal has been assigned a food that does not exist. Reverting to Orange Pellets.").Insert(item));
        item = "orangePellet";
      }
      // Example: food difficulty 4 with daysBetweenFeed 1 gives 4 - 2 = 2. A longer interval
      // between feeds lowers the difficulty.
      return Backbone.instance.store.allObjectSpecs[item].item.animalDifficulty - (daysBetweenFeed + 1);
    }

    public override string GetCauseOfDeath() {
      return SS.Get("hungerDeath");
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get(item));
    }
  }

  /// <summary>
  /// Hunger rule without a named food: the same per-day penalty as Eats, but capped after 4 unfed
  /// days.
  /// </summary>
  public class Scavenger : CareRequirement {
    static float BonusPerNotFedDay = -0.2f; // Keep in-sync with OrangePellet

    public override string notMetCode { get { return "scavengerStickerHungry"; } }

    public override float GetBonus(ObjectData o) {
      // Clamp at 4 days limits the penalty to -0.8. Example: 2 days gives -0.4.
      return Mathf.Clamp(o.animal.daysWithoutBeingFed, 0, 4) * BonusPerNotFedDay;
    }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      // Only a hungry object gets the day count and the hungry line; spec and fed views show the
      // plain text.
      if (o != null && !IsFullyMet(o)) {
        string days = DayTick.ToDays(o.animal.daysWithoutBeingFed);
        return new StickerData("scavenger", days.ColoriseText(negColor), SS.Get("scavengerSticker") + "\n" + SS.Get("scavengerStickerHungry").ColoriseText(negColor), 8);
      }
      return new StickerData("scavenger", null, SS.Get("scavengerSticker"), 8);
    }

    public override bool IsFullyMet(ObjectData o) {
      return GetBonus(o) == 0;
    }

    /// <summary>
    /// Fixed difficulty 1.
    /// </summary>
    public override int GetDifficulty() {
      return 1;
    }

    public override string GetCauseOfDeath() {
      return SS.Get("hungerDeath");
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("scavenger"));
    }
  }

  /// <summary>
  /// Minimum water quality percentage for the tank holding the animal. Its value also drives
  /// GetSensitivity for the whole AnimalStats.
  /// </summary>
  public class WaterQuality : CareRequirement {
    /// <summary>
    /// Required water quality in percent. GetDifficulty and GetSensitivity both read it.
    /// </summary>
    public int value;
    /// <summary>
    /// When true, quality above value raises health and shortfall uses a gentler slope.
    /// </summary>
    public bool aboveIncreasesHealth;
    [JsonIgnore]
    static public Color WaterQualityColor = Utility.ColorFromHex(0x65c0ffff);

    public override string notMetCode { get { return "waterQualityStickerNotMet"; } }

    public override float GetBonus(ObjectData o) {
      // An unhosted animal takes no penalty.
      if (o.hosting.hostObject == null) {
        return 0;
      }
      int actualWQ = o.model.systemManager.GetWaterQualityOfTank(o.hosting.hostObject);
      if (aboveIncreasesHealth) {
        // Slope 0.003 per point either way, clamped to ±1. Example: value 70 in a tank at 90 gives
        // +0.06, and a tank at 60 gives -0.03.
        return Mathf.Clamp((actualWQ - value) * (0.015f / 5), -1, 1);
      }
      // Slope 0.01 per point, penalty only. Example: value 70 in a tank at 60 gives -0.1, and any
      // tank at or above 70 gives 0.
      return Mathf.Clamp((actualWQ - value) * (0.05f / 5), -1, 0);
    }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      if (o != null) {
        // The object sticker shows actual/required percent, coloured by IsFullyMet.
        int actualWQ = o.model.systemManager.GetWaterQualityOfTank(o.hosting.hostObject);
        if (IsFullyMet(o)) {
          // The extra health line appears only with aboveIncreasesHealth and a tank strictly above
          // value.
          return new StickerData("water", (actualWQ + "/" + value + "%").ColoriseText(posColor), SS.Get("waterQualitySticker", Utility.ColoriseText(WaterQualityColor, value + "%")) + (aboveIncreasesHealth && actualWQ > value ? "\n" + SS.Get("waterQualityAboveIncreasesHealthExtra").ColoriseText(posColor) : string.Empty), 7, true);
        } else {
          return new StickerData("water", (actualWQ + "/" + value + "%").ColoriseText(negColor), SS.Get("waterQualitySticker", Utility.ColoriseText(WaterQualityColor, value + "%")) + "\n" + SS.Get("waterQualityStickerNotMet").ColoriseText(negColor), 7, true);
        }
      }
      return new StickerData("water", value + "%", SS.Get("waterQualitySticker", Utility.ColoriseText(WaterQualityColor, value + "%")), 7);
    }

    /// <summary>
    /// Met when the bonus is not negative, so both branches of GetBonus count as met at or above
    /// value.
    /// </summary>
    public override bool IsFullyMet(ObjectData o) {
      return GetBonus(o) >= 0;
    }

    public override int GetDifficulty() {
      // Each 5 points above 50 adds 1, integer-divided. Example: value 80 gives 6, 54 gives 0, and
      // anything at or below 50 gives 0.
      return Mathf.Max(0, (value - 50) / 5);
    }

    public override string GetCauseOfDeath() {
      return SS.Get("waterDeath");
    }

    /// <summary>
    /// Unmet gives the not-met line, a positive bonus gives the increase-health line, and exactly
    /// meeting value gives null.
    /// </summary>
    public override string GetBonusString(ObjectData o) {
      if (!IsFullyMet(o)) {
        return SS.Get(notMetCode);
      } else {
        if (GetBonus(o) > 0) {
          return SS.Get("waterQualityAboveIncreasesHealth");
        }
      }
      return null;
    }

  }

  /// <summary>
  /// Needs enough plant aquascaping in its tank. The tank decides satisfaction by weighing every
  /// animal's plant liking against the plant units hosted there.
  /// </summary>
  public class LikesPlants : CareRequirement {
    /// <summary>
    /// How much plant this animal wants. It reaches GetBonus only through TankData.CountLikesPlant,
    /// which the tank uses for its tank-wide check.
    /// </summary>
    public int value = 1;
    static float Bonus = -0.2f; // Keep in-sync with Anacharis

    public override float GetBonus(ObjectData o) {
      // Passes the count functions for "likes" and "supplies" so the tank can compare the totals.
      // Unhosted animals always take the penalty.
      if (o.hosting.hostObject != null && o.hosting.hostObject.tank.IsAquascapingSatisfied(TankData.CountLikesPlant, TankData.CountHowManyPlant)) {
        return 0;
      }
      return Bonus;
    }

    /// <summary>
    /// The two overloads exist so they can be passed as the ObjectData and ObjectSpec delegates
    /// that AquascapingSticker expects; both return value.
    /// </summary>
    public int CalculateReq(ObjectData o) {
      return value;
    }

    public int CalculateReq(ObjectSpec spec) {
      return value;
    }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return AquascapingSticker("plant", spec, o, CalculateReq, CalculateReq, IsFullyMet, 14);
    }

    public override bool IsFullyMet(ObjectData o) {
      return GetBonus(o) == 0;
    }

    public override string GetCauseOfDeath() {
      return SS.Get("lackOfPlantDeath");
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("searchPlantLover"));
    }

    /// <summary>
    /// (value + 1) / 1.5 floored. Example: value 1 gives 1, value 2 gives 2, value 4 gives 3.
    /// </summary>
    public override int GetDifficulty() {
      return Mathf.FloorToInt((value + 1) / 1.5f);
    }

    /// <summary>
    /// Names the aquascaping type when unmet; a met requirement has no bonus text.
    /// </summary>
    public override string GetBonusString(ObjectData o) {
      if (!IsFullyMet(o)) {
        return SS.Get("aquascapingNotMet","plant");
      } else {
        return null;
      }
    }

  }

  /// <summary>
  /// Marks the object as plant aquascaping. value is the number of plant units it supplies, which
  /// PlantDestroyer sums.
  /// </summary>
  public class IsPlant : CareRequirement {
    public int value = 1;
    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return new StickerData("plant", "+" + value, SS.Get("isAquascapingSticker", value, SS.Get("aquaplant"), "plant"), 14);
    }

    /// <summary>
    /// Suppliers add nothing to difficulty.
    /// </summary>
    public override int GetDifficulty() {
      return 0;
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("aquaplant"));
    }
  }

  /// <summary>
  /// Needs a group of its own species in the tank. or1 and or2 also allow living alone or as an
  /// exact pair.
  /// </summary>
  public class Shoaler : CareRequirement {
    public int req = 4;
    static float Bonus = -0.3f; // Keep in-sync with Zebrafish

    /// <summary>
    /// Example with req 4 and or2 set: 2 of the species gives 0, 3 gives -0.3, and 4 or more gives
    /// 0.
    /// </summary>
    public override float GetBonus(ObjectData o) {
      int howMany = GetHowMany(o);
      if (howMany < req) {
        if (!or1 || howMany != 1) {
          if (!or2 || howMany != 2) {
            return Bonus;
          }
        }
      }
      return 0;
    }

    public int GetHowMany(ObjectData o) {
      // Counts every hosted object with the same spec id, with no exclusion of o, so o counts
      // itself when listed on its host.
      return CountTankmatesThatSatisfy(o, (ObjectData other) => other.GetSpec().id == o.GetSpec().id);
    }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      // Species name for the tooltip. orString adds the alone and pair wording when allowed.
      string s = SS.Get(spec.GetModifiedId());
      string orString = (or1 ? SS.Get("shoalerStickerOr1") : string.Empty) + (or2 ? SS.Get("shoalerStickerOr2") : string.Empty);
      if (o != null) {
        int howMany = GetHowMany(o);
        // Each allowed case shows its own target in the positive colour. Only a count below req
        // that is not an allowed exception gets the negative colour and the not-met line.
        if (or1 && howMany == 1) {
          return new StickerData("shoaler", (howMany + "/1").ColoriseText(posColor), SS.Get("shoalerSticker", req, s, orString), 24);
        } else if (or2 && howMany == 2) {
          return new StickerData("shoaler", (howMany + "/2").ColoriseText(posColor), SS.Get("shoalerSticker", req, s, orString), 24);
        } else if (howMany >= req) {
          return new StickerData("shoaler", (howMany + "/" + req).ColoriseText(posColor), SS.Get("shoalerSticker", req, s, orString), 24);
        } else {
          return new StickerData("shoaler", (howMany + "/" + req).ColoriseText(negColor), SS.Get("shoalerSticker", req, s, orString) + "\n" + SS.Get("shoalerStickerNotMet", SS.Get(spec.GetModifiedId())).ColoriseText(negColor), 24);
        }
      }
      // Spec view, for example "1-2,4+" when both or flags are set and req is 4.
      return new StickerData("shoaler", GetOr() + req + "+", SS.Get("shoalerSticker", req, s, orString), 24);
    }

    /// <summary>
    /// Prefix listing the allowed small group sizes before the main requirement.
    /// </summary>
    string GetOr() {
      if (or1 && or2) {
        return "1-2,";
      } else if (or1) {
        return "1,";
      } else if (or2) {
        return "2,";
      } else {
        return string.Empty;
      }
    }

    public override bool IsFullyMet(ObjectData o) {
      return GetBonus(o) == 0;
    }

    public override string GetCauseOfDeath() {
      return SS.Get("shoalerDeath");
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("shoaler"));
    }

    /// <summary>
    /// Allow exactly one (or1) or exactly two (or2) as an exception to req.
    /// </summary>
    public bool or1;
    public bool or2;
  }

  /// <summary>
  /// Cave counterpart of LikesPlants; the tank weighs cave liking against cave supply.
  /// </summary>
  public class LikesCave : CareRequirement {
    public int value = 1;
    static float Bonus = -0.2f; // Keep in-sync with SpongeCoral

    public override float GetBonus(ObjectData o) {
      if (o.hosting.hostObject != null && o.hosting.hostObject.tank.IsAquascapingSatisfied(TankData.CountLikesCave, TankData.CountHowManyCave)) {
        return 0;
      }
      return Bonus;
    }

    public int CalculateReq(ObjectData o) {
      return value;
    }

    public int CalculateReq(ObjectSpec spec) {
      return value;
    }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return AquascapingSticker("cave", spec, o, CalculateReq, CalculateReq, IsFullyMet, 15);
    }

    public override bool IsFullyMet(ObjectData o) {
      return GetBonus(o) == 0;
    }

    public override string GetCauseOfDeath() {
      return SS.Get("lackOfCaveDeath");
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("searchCaveLover"));
    }

    /// <summary>
    /// Same (value + 1) / 1.5 floored curve as the other aquascaping likes.
    /// </summary>
    public override int GetDifficulty() {
      return Mathf.FloorToInt((value + 1) / 1.5f);
    }

    public override string GetBonusString(ObjectData o) {
      if (!IsFullyMet(o)) {
        return SS.Get("aquascapingNotMet", "cave");
      } else {
        return null;
      }
    }

  }

  /// <summary>
  /// Marks the object as cave aquascaping; value is what it supplies.
  /// </summary>
  public class IsCave : CareRequirement {
    public int value;
    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return new StickerData("cave", value, SS.Get("isAquascapingSticker", value, SS.Get("aquacave"), "cave"), 15);
    }

    public override int GetDifficulty() {
      return 0;
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("aquacave"));
    }
  }

  /// <summary>
  /// One kind of prey for Eater. It is not an AnimalStats field, so its hooks run only through
  /// Eater's eaterTypes.
  /// </summary>
  public class CrustaceanEater : CareRequirement, EaterReq {
    /// <summary>
    /// Prey must be no larger than the eater's size times this ratio.
    /// </summary>
    float sizeRatio = 0.4f; // Keep in-sync with DwarfShrimp
    /// <summary>
    /// Minimum prey size compared in PreDaySummary. 0 shows as 1 in the tooltip.
    /// </summary>
    public int min;

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return null;
    }

    public string GetTooltip(ObjectData o, ObjectSpec spec, bool fullyGrown) {
      // Tooltip shows the prey size range, either now or fully grown.
      return GetStickerEater(o, spec, "crustacean", sizeRatio, fullyGrown, min == 0 ? 1 : min);
    }

    /// <summary>
    /// An eater that grew today does not eat.
    /// </summary>
    public override void PreDaySummary(ObjectData o) {
      if (o.animal != null && o.animal.grewToday) {
        return;
      }
      // Candidates are tankmates of another spec that did not grow today, have a size for eating
      // within MaxEatSize, are at least min in size, and have isCrustacean.
      foreach (var otherObj in GetTankmatesThatSatisfy(o, (ObjectData otherObj) => otherObj.specId != o.specId && otherObj.animal != null && !otherObj.animal.grewToday && otherObj.animal.GetSizeForEating() <= MaxEatSize(o, sizeRatio) && otherObj.animal.size >= min && CheckSatisfies(otherObj, stat => stat.isCrustacean != null))) {
        // Each candidate gets its own eat-chance roll in host order. The first success eats it and
        // stops, so at most one prey per day.
        if (o.model.RandomRange(0f, 1f) < o.model.gameParameters.GetEatChance()) {
          o.Do(Events.EatObject, otherObj);
          break;
        }
      }
    }

    /// <summary>
    /// Summed by Eater.GetDifficulty and rounded there.
    /// </summary>
    public float GetFloatDifficulty() {
      return 1f;
    }

    /// <summary>
    /// True makes Eater add a second "fully grown" tooltip line, since the prey range grows with
    /// the eater.
    /// </summary>
    public bool ChangesWithSize() {
      return true;
    }
  }

  /// <summary>
  /// Marks prey for CrustaceanEater and adds crustacean and invertebrate search tags.
  /// </summary>
  public class IsCrustacean : CareRequirement {
    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return new StickerData("crustacean", null, SS.Get("crustaceanSticker"), 25);
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("crustacean"));
      spec.AddSearchTag(SS.Get("invertebrate"));
    }
  }

  /// <summary>
  /// Fish prey for Eater, with the same candidate rules as CrustaceanEater. It also excludes
  /// babies.
  /// </summary>
  public class FishEater : CareRequirement, EaterReq {
    static float sizeRatio = 0.4f; // Keep in-sync with RedHookBlockgoby, RedSpotRainbowfish, AmericanEel
    public bool cannibal;
    public int min;

    /// <summary>
    /// Exposes the shared ratio to callers inside the assembly.
    /// </summary>
    internal static float GetSizeRatio() {
      return sizeRatio;
    }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return null;
    }

    public string GetTooltip(ObjectData o, ObjectSpec spec, bool fullyGrown) {
      return GetStickerEater(o, spec, "fish", sizeRatio, fullyGrown, min == 0 ? 1 : min);
    }

    public override void PreDaySummary(ObjectData o) {
      if (o.animal != null && o.animal.grewToday) {
        return;
      }
      // Unlike the crustacean case, only non-baby fish (baby == null) qualify as prey.
      foreach (var otherObj in GetTankmatesThatSatisfy(o, (ObjectData otherObj) => otherObj.specId != o.specId && otherObj.animal != null && !otherObj.animal.grewToday && otherObj.animal.GetSizeForEating() <= MaxEatSize(o, sizeRatio) && otherObj.animal.size >= min && CheckSatisfies(otherObj, stat => stat.isFish != null && stat.baby == null))) {
        if (o.model.RandomRange(0f, 1f) < o.model.gameParameters.GetEatChance()) {
          o.Do(Events.EatObject, otherObj);
          break;
        }
      }
    }

    /// <summary>
    /// The largest single eater weight in Eater.GetDifficulty.
    /// </summary>
    public float GetFloatDifficulty() {
      return 2f;
    }

    public bool ChangesWithSize() {
      return true;
    }
  }

  /// <summary>
  /// Marker read by FishEater and LonePair; it has no sticker and no difficulty.
  /// </summary>
  public class IsFish : CareRequirement {
    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return null;
    }

    public override int GetDifficulty() {
      return 0;
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("fish"));
    }
  }

  /// <summary>
  /// Any tank lighting above 0 costs a flat -0.5, no matter how strong it is.
  /// </summary>
  public class DislikesLights : CareRequirement {
    static float Bonus = -0.5f; // Keep in-sync with SeaSqurirt

    public override string customNameCode { get { return "dislikesLightsName"; } }

    public override float GetBonus(ObjectData o) {
      if (o.hosting.hostObject == null) {
        return 0;
      }
      // Lighting level from the tank; 0 or below is the only level that meets the need.
      int lighting = o.hosting.hostObject.tank.GetLighting();
      if (lighting <= 0) {
        return 0;
      } else {
        return Bonus;
      }
    }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      // Shows the lighting level and the not-met line only while the penalty applies.
      return GetStickerShowOnly(o, "dislikesLights", Show, ShowIf, "dislikesLightsSticker", 25);
    }

    string Show(ObjectData o) {
      return o.hosting.hostObject.tank.GetLighting().ToString().ColoriseText(negColor);
    }

    public override bool IsFullyMet(ObjectData o) {
      return GetBonus(o) == 0;
    }

    public bool ShowIf(ObjectData o) {
      return GetBonus(o) == Bonus;
    }

    public override int GetDifficulty() {
      return 0;
    }

    public override string GetCauseOfDeath() {
      return SS.Get("tooMuchLightDeath");
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("dislikesLights"));
    }
  }

  /// <summary>
  /// Fights with its own species. Because the count includes o, Req 2 triggers as soon as one other
  /// animal of the same spec shares the tank.
  /// </summary>
  public class DislikesConspecifics : CareRequirement {
    static float Bonus = -0.4f; // Keep in-sync with Pearlfish, MozambiqueTilapia, RedDevil
    static int Req = 2;

    public override string customNameCode { get { return "dislikesConspecificsName"; } }

    public override float GetBonus(ObjectData o) {
      if (GetHowMany(o) < Req) {
        return 0;
      }
      return Bonus;
    }

    public int GetHowMany(ObjectData o) {
      // Matches on specId, including o itself.
      return CountTankmatesThatSatisfy(o, (ObjectData other) => other.specId == o.specId);
    }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return GetStickerShowOnly(o, "dislikesConspecifics", Show, ShowIf, "dislikesConspecificsSticker", SS.Get(spec.id), 26);
    }

    string Show(ObjectData o) {
      // The sticker value is a bare "!"; no count is shown.
      return "!".ColoriseText(negColor);
    }

    public override bool IsFullyMet(ObjectData o) {
      return GetBonus(o) == 0;
    }

    public bool ShowIf(ObjectData o) {
      return GetBonus(o) == Bonus;
    }

    public override string GetCauseOfDeath() {
      return SS.Get("fightingConspecificsDeath");
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("dislikesConspecifics"));
    }
  }

  /// <summary>
  /// Adds difficulty 2 and shows the percentMore sticker. It has no health effect.
  /// </summary>
  public class Greedy : CareRequirement {
    static public float Multiplier = 1.33f;

    public override string customNameCode { get { return "greedyName"; } }

    int percentMore = 33;

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return new StickerData("greedy", null, SS.Get("greedySticker", percentMore), 27);
    }

    public override int GetDifficulty() {
      return 2;
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("greedy"));
    }
  }

  /// <summary>
  /// Penalised by the presence of any bully. Req 1 means one bully tankmate is enough for -0.4.
  /// </summary>
  public class Wimp : CareRequirement {
    static float Bonus = -0.4f; // Keep in-sync with Other Bubble Eye
    static int Req = 1;

    public override float GetBonus(ObjectData o) {
      if (GetHowMany(o) < Req) {
        return 0;
      }
      return Bonus;
    }

    public int GetHowMany(ObjectData o) {
      // Uses the AnimalStats predicate, so objects without stats are never counted.
      return CountTankmatesThatSatisfy(o, (AnimalStats stat) => stat.bully != null);
    }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return GetStickerShowOnly(o, "wimp", Show, ShowIf, "wimpSticker", 28);
    }

    string Show(ObjectData o) {
      return GetHowMany(o).ToString().ColoriseText(negColor);
    }

    public override bool IsFullyMet(ObjectData o) {
      return GetBonus(o) == 0;
    }

    public bool ShowIf(ObjectData o) {
      return GetBonus(o) == Bonus;
    }

    public override string GetCauseOfDeath() {
      return SS.Get("bulliedDeath");
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("wimp"));
    }
  }

  /// <summary>
  /// Marker counted by Wimp.
  /// </summary>
  public class Bully : CareRequirement {
    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return new StickerData("bully", null, SS.Get("bullySticker"), 28);
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("bully"));
    }
  }

  /// <summary>
  /// Fights with animals sharing its second tag. Both specs need at least two tags for a tankmate
  /// to match.
  /// </summary>
  public class DislikesCongeners : CareRequirement {
    static float Bonus = -0.4f; // Keep in-sync with Platys
    static int Req = 2;

    public override string customNameCode { get { return "dislikesCongenersName"; } }

    public override float GetBonus(ObjectData o) {
      if (GetHowMany(o) < Req) {
        return 0;
      }
      return Bonus;
    }

    public int GetHowMany(ObjectData o) {
      // Includes o itself, so Req 2 means one other congener.
      return CountTankmatesThatSatisfy(o, (ObjectData other) => other.GetSpec().tags.Count > 1 && other.GetSpec().tags[1] == o.GetSpec().tags[1]);
    }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return GetStickerShowOnly(o, "dislikesCongeners", Show, ShowIf, "dislikesCongenersSticker", SS.Get(spec.tags[1]), 29);
    }

    string Show(ObjectData o) {
      // Subtracts 1 so the sticker shows only the others, not o.
      return (GetHowMany(o) - 1).ToString().ColoriseText(negColor);
    }

    public override bool IsFullyMet(ObjectData o) {
      return GetBonus(o) == 0;
    }

    public bool ShowIf(ObjectData o) {
      return GetBonus(o) == Bonus;
    }

    public override int GetDifficulty() {
      return 2;
    }

    public override string GetCauseOfDeath() {
      return SS.Get("fightingCongenersDeath");
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("dislikesCongeners"));
    }
  }

  /// <summary>
  /// Eats any stony coral on the host, with no size limit and no grew-today check.
  /// </summary>
  public class StonyCoralEater : CareRequirement, EaterReq {
    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return null;
    }

    public string GetTooltip(ObjectData o, ObjectSpec spec, bool fullyGrown) {
      return SS.Get("stonyCoralEaterSticker");
    }

    public override void PreDaySummary(ObjectData o) {
      // Same one-prey-per-day roll as the other eaters.
      foreach (var otherObj in GetTankmatesThatSatisfy(o, (ObjectData otherObj) => otherObj.animal != null && CheckSatisfies(otherObj, stat => stat.isStonyCoral != null))) {
        if (o.model.RandomRange(0f, 1f) < o.model.gameParameters.GetEatChance()) {
          o.Do(Events.EatObject, otherObj);
          break;
        }
      }
    }

    /// <summary>
    /// 0.51 rounds to 1 when it is the only eater type in Eater.GetDifficulty.
    /// </summary>
    public float GetFloatDifficulty() {
      return 0.51f;
    }

    public bool ChangesWithSize() {
      return false;
    }
  }

  /// <summary>
  /// Marker eaten by StonyCoralEater; value only appears in its sticker.
  /// </summary>
  public class IsStonyCoral : CareRequirement {
    public int value = 5;

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return new StickerData("stonyCoral", null, SS.Get("stonyCoralSticker", value), 25);
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("stonyCoral"));
      spec.AddSearchTag(SS.Get("invertebrate"));
    }
  }

  /// <summary>
  /// Soft coral counterpart of StonyCoralEater.
  /// </summary>
  public class SoftCoralEater : CareRequirement, EaterReq {
    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return null;
    }

    public string GetTooltip(ObjectData o, ObjectSpec spec, bool fullyGrown) {
      return SS.Get("softCoralEaterSticker");
    }

    public override void PreDaySummary(ObjectData o) {
      foreach (var otherObj in GetTankmatesThatSatisfy(o, (ObjectData otherObj) => otherObj.animal != null && CheckSatisfies(otherObj, stat => stat.isSoftCoral != null))) {
        if (o.model.RandomRange(0f, 1f) < o.model.gameParameters.GetEatChance()) {
          o.Do(Events.EatObject, otherObj);
          break;
        }
      }
    }

    public float GetFloatDifficulty() {
      return 0.51f;
    }

    public bool ChangesWithSize() {
      return false;
    }
  }

  /// <summary>
  /// Marker eaten by SoftCoralEater; value only appears in its sticker.
  /// </summary>
  public class IsSoftCoral : CareRequirement {
    public int value = 3;

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return new StickerData("softCoral", null, SS.Get("softCoralSticker", value), 25);
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("softCoral"));
      spec.AddSearchTag(SS.Get("invertebrate"));
    }

  }

  /// <summary>
  /// Needs tank volume of at least size × 6, so the need grows with the animal.
  /// </summary>
  public class ActiveSwimmer : CareRequirement {
    static int Multiplier = 6;
    static float Bonus = -0.4f; // Keep in-sync with GiantDanio

    public override float GetBonus(ObjectData o) {
      if (o.hosting.hostObject == null) {
        return 0;
      }
      // Example: size 10 needs volume 60, and a 50-volume tank gives -0.4.
      if (o.hosting.hostObject.tank.GetVolume() < o.animal.size * Multiplier) {
        return Bonus;
      }
      return 0;
    }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      if (o == null) {
        // Spec view uses starting size. A spec with several stages also states the size-based need
        // at its maximum size.
        int startingRequirement = spec.animal.startingSize * Multiplier;
        if (spec.animal.stages.Count > 1) {
          int req = (int)(spec.animal.GetMaxSize() * Multiplier);
          return new StickerData("activeSwimmer", startingRequirement, SS.Get("activeSwimmerStickerGrower", startingRequirement, req), 31);
        }
        return new StickerData("activeSwimmer", startingRequirement, SS.Get("activeSwimmerSticker", startingRequirement), 31);
      }
      // Fully grown animals show one figure; growers also see the maximum they will need.
      if (o.animal.IsFullyGrown()) {
        return GetStickerShowNegOnly(o, "activeSwimmer", Show, ShowIf, "activeSwimmerSticker", (o.animal.size * Multiplier).ToString(), 31);
      } else {
        return GetStickerShowNegOnlySpecifyNotMet(o, "activeSwimmer", Show, ShowIf, "activeSwimmerStickerGrower", "activeSwimmerStickerNotMet", (o.animal.size * Multiplier).ToString(), (o.GetSpec().animal.GetMaxSize() * Multiplier).ToString(), 31);
      }
    }

    /// <summary>
    /// Shows "volume/need" in the negative colour when short, otherwise the need in the positive
    /// colour.
    /// </summary>
    string Show(ObjectData o) {
      if (o == null) {
        return string.Empty;
      }
      if (o.hosting.hostObject == null) {
        return string.Empty;
      }
      int volume = o.hosting.hostObject.tank.GetVolume();
      int size = o.animal.size * Multiplier;
      if (volume < size) {
        return "{0}/{1}".Insert(volume, size).ColoriseText(negColor);
      }
      return size.ToString().ColoriseText(posColor);
    }

    public override bool IsFullyMet(ObjectData o) {
      return GetBonus(o) == 0;
    }

    public bool ShowIf(ObjectData o) {
      return GetBonus(o) == Bonus;
    }

    public override string GetCauseOfDeath() {
      return SS.Get("noRoomToSwimDeath");
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("activeSwimmer"));
    }
  }

  /// <summary>
  /// Needs heating. The penalty shrinks linearly with the tank's heating percentage.
  /// </summary>
  public class IsTropical : CareRequirement {
    public override string notMetCode { get { return "tropicalStickerNotMet"; } }

    static float Bonus = -1f;

    public override float GetBonus(ObjectData o) {
      if (o.hosting.hostObject == null) {
        return 0;
      }
      float heating = o.hosting.hostObject.tank.GetHeatingPercentage();
      // Clamp01 keeps over-heating from turning into a bonus. Example: heating 0.25 gives -0.75,
      // and 1 or more gives 0.
      return (1 - Mathf.Clamp01(heating)) * Bonus;
    }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return GetStickerShowOnly(o, "heating", Show, ShowIf, "tropicalSticker", 5);
    }

    string Show(ObjectData o) {
      if (o == null) {
        return string.Empty;
      }
      ObjectData host = o.hosting.hostObject;
      if (host == null) {
        return string.Empty;
      }
      return host.tank.GetHeatingXofY().ColoriseText(negColor);
    }

    public override bool IsFullyMet(ObjectData o) {
      return GetBonus(o) == 0;
    }

    public bool ShowIf(ObjectData o) {
      // Checks below 0 rather than equality, because a partial shortfall gives any value between 0
      // and -1.
      return GetBonus(o) < 0;
    }

    public override int GetDifficulty() {
      return 0;
    }

    public override string GetCauseOfDeath() {
      return SS.Get("waterTooColdDeath");
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("tropical"));
    }
  }

  /// <summary>
  /// Mirror of IsTropical, using the tank's chilling percentage.
  /// </summary>
  public class IsColdwater : CareRequirement {
    public override string notMetCode { get { return "coldwaterStickerNotMet"; } }

    static float Bonus = -1f;

    public override float GetBonus(ObjectData o) {
      if (o.hosting.hostObject == null) {
        return 0;
      }
      float chilling = o.hosting.hostObject.tank.GetChillingPercentage();
      // Example: chilling 0.5 gives -0.5.
      return (1 - Mathf.Clamp01(chilling)) * Bonus;
    }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return GetStickerShowOnly(o, "chilling", Show, ShowIf, "coldwaterSticker", 5);
    }

    string Show(ObjectData o) {
      if (o == null) {
        return string.Empty;
      }
      ObjectData host = o.hosting.hostObject;
      if (host == null) {
        return string.Empty;
      }
      return host.tank.GetChillingXofY().ColoriseText(negColor);
    }

    public override bool IsFullyMet(ObjectData o) {
      return GetBonus(o) == 0;
    }

    public bool ShowIf(ObjectData o) {
      return GetBonus(o) < 0;
    }

    public override int GetDifficulty() {
      return 0;
    }

    public override string GetCauseOfDeath() {
      return SS.Get("waterTooHotDeath");
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("coldwater"));
    }
  }

  /// <summary>
  /// Dislikes other species eating the same food item. Any one competitor gives -0.2.
  /// </summary>
  public class DislikesFoodCompetitors : CareRequirement {
    static float Bonus = -0.2f; // Keep in-sync with AFishSpec-vampyrella

    public override string customNameCode { get { return "dislikesFoodCompetitorsName"; } }

    public override float GetBonus(ObjectData o) {
      if (GetHowMany(o) == 0) {
        return 0;
      }
      return Bonus;
    }

    public int GetHowMany(ObjectData o) {
      // Compares against o's current food type; only tankmates of another spec whose eats.item
      // equals it count.
      string eats = o.animal.GetFoodType();
      return CountTankmatesThatSatisfy(o, (ObjectData other) => other.specId != o.specId && CheckSatisfies(other, stat => stat.eats != null && stat.eats.item == eats));
    }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      // The tooltip names the spec's eats.item, so this requirement assumes the spec also has
      // Eats.
      return GetStickerShowOnly(o, "dislikesFoodCompetitors", Show, ShowIf, "dislikesFoodCompetitors", SS.Get(spec.animal.stats.eats.item), 34);
    }

    string Show(ObjectData o) {
      return GetHowMany(o).ToString().ColoriseText(negColor);
    }

    public override bool IsFullyMet(ObjectData o) {
      // Always met, so the penalty lowers health but never fails IsAllRequirementsMet.
      return true;
    }

    public bool ShowIf(ObjectData o) {
      return GetBonus(o) == Bonus;
    }

    public override string GetCauseOfDeath() {
      return SS.Get("foodCompetitionDeath");
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("dislikesFoodCompetitorsSearch"));
    }
  }

  /// <summary>
  /// Rock counterpart of LikesPlants.
  /// </summary>
  public class LikesRocks : CareRequirement {
    public int value = 1;
    static float Bonus = -0.2f; // Keep in-sync with Anubioas

    public override float GetBonus(ObjectData o) {
      if (o.hosting.hostObject != null && o.hosting.hostObject.tank.IsAquascapingSatisfied(TankData.CountLikesRock, TankData.CountHowManyRock)) {
        return 0;
      }
      return Bonus;
    }

    public int CalculateReq(ObjectData o) {
      return value;
    }

    public int CalculateReq(ObjectSpec spec) {
      return value;
    }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return AquascapingSticker("rock", spec, o, CalculateReq, CalculateReq, IsFullyMet, 16);
    }

    public override bool IsFullyMet(ObjectData o) {
      return GetBonus(o) == 0;
    }

    public override string GetCauseOfDeath() {
      return SS.Get("lackOfRockDeath");
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("searchRockLover"));
    }

    public override int GetDifficulty() {
      return Mathf.FloorToInt((value + 1) / 1.5f);
    }

    public override string GetBonusString(ObjectData o) {
      if (!IsFullyMet(o)) {
        return SS.Get("aquascapingNotMet", "rock");
      } else {
        return null;
      }
    }
  }

  /// <summary>
  /// Marks rock aquascaping. DislikesRocks sums value as the number of rocks.
  /// </summary>
  public class IsRock : CareRequirement {
    public int value = 1;
    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return new StickerData("rock", value, SS.Get("isAquascapingSticker", value, SS.Get("aquarock"), "rock"), 16);
    }

    public override int GetDifficulty() {
      return 0;
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("aquarock"));
    }
  }

  /// <summary>
  /// Needs at least value other species of mobile animal in the tank.
  /// </summary>
  public class Communal : CareRequirement {
    static float Bonus = -0.2f;
    public int value;

    public override float GetBonus(ObjectData o) {
      if (GetHowMany(o) >= value) {
        return 0;
      }
      return Bonus;
    }

    /// <summary>
    /// The set starts with o's spec, so its own species is never counted. Each other species counts
    /// once, and immobile animals are skipped. Example: two tetras and a snail give 2.
    /// </summary>
    public int GetHowMany(ObjectData o) {
      HashSet<ObjectSpec> species = new HashSet<ObjectSpec>();
      species.Add(o.GetSpec());
      return CountTankmatesThatSatisfy(o, (ObjectData other) => {
        if (!species.Contains(other.GetSpec()) && other.animal != null && other.immobile == null) {//Composite objects should always be filtered out
          species.Add(other.GetSpec());
          return true;
        }
        return false;
      });
    }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      // value doubles as the requirement and the tooltip insert.
      return GetStickerReqXofYNew(o, "communal", GetHowMany, value, "communalSticker", value.ToString(), 38);
    }

    public override bool IsFullyMet(ObjectData o) {
      return GetBonus(o) == 0;
    }

    public override int GetDifficulty() {
      // Integer half. Example: value 5 gives 2.
      return value / 2;
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("communalSearch"));
    }
  }

  /// <summary>
  /// Needs tank lighting of at least value. Bonus is positive here and is multiplied by the
  /// negative shortfall.
  /// </summary>
  public class Light : CareRequirement {
    static float Bonus = 0.07f; // Keep in-sync with Hydrilla, Cryptocoryne, Didiplis, Persicaria
    public int value;

    public override float GetBonus(ObjectData o) {
      if (o.hosting.hostObject == null) {
        return 0;
      }
      // Example: value 5 with lighting 3 gives 0.07 × -2 = -0.14.
      int amountLeft = GetHowMany(o) - value;
      if (amountLeft < 0) {
        return Bonus * amountLeft;
      } else {
        return 0;
      }
    }

    /// <summary>
    /// Lighting level of the host tank, or 0 when unhosted.
    /// </summary>
    private int GetHowMany(ObjectData o) {
      if (o.hosting.hostObject != null) {
        return o.hosting.hostObject.tank.GetLighting();
      }
      return 0;
    }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return GetStickerReqXofYNew(o, "light", GetHowMany, value, "lightSticker", string.Empty, 12);
    }

    public override bool IsFullyMet(ObjectData o) {
      return GetBonus(o) == 0;
    }

    public override int GetDifficulty() {
      // Example: value 12 gives 12 / 5 + 1 = 3.
      return (value / 5) + 1;
    }

    public override string GetCauseOfDeath() {
      return SS.Get("lackOfLightDeath");
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag("needsLights");
    }

  }

  /// <summary>
  /// Needs at least value distinct kinds of scenery in the tank.
  /// </summary>
  public class Explorer : CareRequirement {
    public int value = 4;//Keep in-sync with Acanthophis
    static float Bonus = -0.3f; // Explorer

    public override float GetBonus(ObjectData o) {
      if (GetHowMany(o) < value) {
        return Bonus;
      }
      return 0;
    }

    /// <summary>
    /// Counts distinct specs of aquascaping hosted inside the tank (not externally hosted) or of
    /// immobile animals. Repeats of one spec count once.
    /// </summary>
    public int GetHowMany(ObjectData o) {
      HashSet<ObjectSpec> species = new HashSet<ObjectSpec>();
      return CountTankmatesThatSatisfy(o, (ObjectData other) => {
        if (((other.aquascaping != null && other.hosting != null && !other.hosting.IsExternallyHosted()) || (other.animal != null && other.immobile != null))) {
          if (!species.Contains(other.GetSpec())) {
            species.Add(other.GetSpec());
            return true;
          }
        }
        return false;
      });
    }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return GetStickerReqXofYNew(o, "explorer", GetHowMany, value, "explorerSticker", value.ToString(), 22);
    }

    public override bool IsFullyMet(ObjectData o) {
      return GetBonus(o) == 0;
    }

    public override int GetDifficulty() {
      // Example: value 4 gives 1, and 6 gives 2.
      return Mathf.CeilToInt(value / 5f);
    }

    public override string GetCauseOfDeath() {
      return SS.Get("explorerDeath");
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("explorerSearch"));
    }
  }

  /// <summary>
  /// Depth limit shown as a sticker. It has no health bonus and exposes IsQualifyingDepth for
  /// checks.
  /// </summary>
  public class DeepTankOnly : CareRequirement {
    // Min >= 1 and Max = null: At least X deep
    // Min = null and Max >= 1: At most X deep
    public int min;
    /// <summary>
    /// 0 means no upper limit; a positive value switches to the "at most" rule.
    /// </summary>
    public int max;

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return new StickerData("midwater", GetDepthString(), SS.Get("deepTankOnlySticker", GetDepthString()), 13);
    }

    /// <summary>
    /// Raises min from 0 to 1 as a side effect, so min is 1 only after a sticker has been built.
    /// </summary>
    string GetDepthString() {
      if (min == 0) {
        min = 1;
      }
      if (max == 0) {
        return SS.Get("deepTankInsertGreaterOrEqual", min);
      } else { return SS.Get("deepTankInsertRange", max); }
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("needsDeepTank"));
    }

    /// <summary>
    /// With max 0 the rule is depth &gt;= min; otherwise only depth &lt;= max is checked.
    /// </summary>
    internal bool IsQualifyingDepth(int depth) {
      if (max == 0) {
        return depth >= min;
      }
      return depth <= max;
    }
  }

  /// <summary>
  /// Armour against eaters. Heavy armour changes the sticker, the search tags and the eating size.
  /// </summary>
  public class Armored : CareRequirement {
    public bool heavy;
    public override string customNameCode { get { return "armoredName"; } }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      // The plain armour sticker states the armoured eating size, read from the object when
      // present and from the spec otherwise.
      return new StickerData(heavy ? "heavyArmored" : "armored", null, heavy ? SS.Get("heavyArmoredSticker") : SS.Get("armoredSticker", (o == null ? spec.animal.GetSizeForEating() : o.animal.GetSizeForEating())), 41);
    }

    public override int GetDifficulty() {
      // Negative, so armour makes the spec easier and lowers its points.
      return -1;
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("armored"));
      if (heavy) {
        spec.AddSearchTag(SS.Get("heavyArmoredSearch"));
      }
    }

    /// <summary>
    /// Example: size 6 gives 12. Heavy armour returns int.MaxValue / 2 whatever the size.
    /// </summary>
    internal int GetSizeForEating(int size) {
      if (!heavy) {
        return size * 2;
      }
      return int.MaxValue / 2;
    }
  }

  /// <summary>
  /// Gorgonian counterpart of StonyCoralEater.
  /// </summary>
  public class GorgonianEater : CareRequirement, EaterReq {
    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return null;
    }

    public string GetTooltip(ObjectData o, ObjectSpec spec, bool fullyGrown) {
      return SS.Get("gorgonianEaterSticker");
    }

    public override void PreDaySummary(ObjectData o) {
      foreach (var otherObj in GetTankmatesThatSatisfy(o, (ObjectData otherObj) => otherObj.animal != null && CheckSatisfies(otherObj, stat => stat.isGorgonian != null))) {
        if (o.model.RandomRange(0f, 1f) < o.model.gameParameters.GetEatChance()) {
          o.Do(Events.EatObject, otherObj);
          break;
        }
      }
    }

    public float GetFloatDifficulty() {
      return 0.51f;
    }

    public bool ChangesWithSize() {
      return false;
    }
  }

  /// <summary>
  /// Marker eaten by GorgonianEater.
  /// </summary>
  public class IsGorgonian : CareRequirement {
    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return new StickerData("gorgonian", null, SS.Get("gorgonianSticker"), 25);
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("gorgonian"));
      spec.AddSearchTag(SS.Get("invertebrate"));
    }
  }

  /// <summary>
  /// Needs a supplement every days days. A negative counter means overdue.
  /// </summary>
  public class ReqSupplement : CareRequirement {
    static float BonusPerNotFedDay = 0.25f;
    /// <summary>
    /// Shown in the sticker and exposed by GetDays.
    /// </summary>
    int days = 3;
    public override string notMetCode { get { return "foodTypeStickerHungry"; } }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      Color c = Utility.ColorFromHex(Backbone.instance.store.allObjectSpecs["supplement"].item.color);
      if (o != null && !IsFullyMet(o)) {
        // Negates the counter so overdue days read as a positive duration.
        return StickerData.Model(DayTick.ToDays(-o.animal.daysUntilNextSupplement).ColoriseText(negColor), SS.Get("reqSupplementSticker", Utility.ColoriseText(c, SS.Get("supplement")), days) + "\n" + SS.Get("reqSupplementStickerHungry").ColoriseText(negColor), "supplement", 9, false);
      }
      return StickerData.Model(null, SS.Get("reqSupplementSticker", Utility.ColoriseText(c, SS.Get("supplement")), days), "supplement", 9, false);
    }

    public override float GetBonus(ObjectData o) {
      // Counter clamped to -4..0. Example: -2 gives -0.5, and -4 or lower gives -1.
      return Mathf.Clamp(o.animal.daysUntilNextSupplement, -4, 0) * BonusPerNotFedDay;
    }

    public override bool IsFullyMet(ObjectData o) {
      return GetBonus(o) == 0;
    }

    /// <summary>
    /// Counts the supplement timer down once per summary. A new animal at or below 0 is left alone
    /// on its first day.
    /// </summary>
    public override void PreDaySummary(ObjectData o) {
      if (!o.animal.newToday || o.animal.daysUntilNextSupplement > 0) {
        o.animal.daysUntilNextSupplement--;
      }
      // Refreshes health when the animal becomes overdue.
      if (o.animal.daysUntilNextSupplement < 0) {
        o.animal.UpdateHealth();
      }
    }

    internal int GetDays() {
      return days;
    }

    public override string GetCauseOfDeath() {
      return SS.Get("lackOfSupplementDeath");
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("supplement"));
    }
  }

  /// <summary>
  /// Flat -0.66 when the host tank is not a kreisel; unhosted animals are exempt.
  /// </summary>
  public class NeedsKreisel : CareRequirement {
    static float Bonus = -0.66f; // Keep in-sync with Snake Poachers
    public override string customNameCode { get { return "needsKreiselName"; } }

    public override float GetBonus(ObjectData o) {
      if (o.hosting.hostObject == null) {
        return 0;
      }
      if (!o.hosting.hostObject.tank.IsKreisel()) {
        return Bonus;
      }
      return 0;
    }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return GetStickerShowOnly(o, "needsKreisel", Show, ShowIf, "needsKreiselSticker", 10);
    }

    public override bool IsFullyMet(ObjectData o) {
      return GetBonus(o) == 0;
    }

    public string Show(ObjectData o) {
      return "x".ColoriseText(negColor);
    }

    public bool ShowIf(ObjectData o) {
      return GetBonus(o) == Bonus;
    }

    public override int GetDifficulty() {
      return 1;
    }

    public override string GetCauseOfDeath() {
      return SS.Get("lackOfKreiselDeath");
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("needsKreisel"));
    }
  }

  /// <summary>
  /// Penalised by any animal of a different second tag. Tankmates with fewer than two tags are
  /// ignored.
  /// </summary>
  public class CongenersOnly : CareRequirement {
    static float Bonus = -0.4f;

    public override string customNameCode { get { return "congenersOnlyName"; } }

    public override float GetBonus(ObjectData o) {
      if (GetHowManyOthers(o) <= 0) {
        return 0;
      }
      return Bonus;
    }

    public int GetHowManyOthers(ObjectData o) {
      // Counts only animals; o itself never matches because its own tag is equal.
      return CountTankmatesThatSatisfy(o, (ObjectData other) => other.animal != null && other.GetSpec().tags.Count > 1 && other.GetSpec().tags[1] != o.GetSpec().tags[1]);
    }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return GetStickerShowOnly(o, "congenersOnly", Show, ShowIf, "congenersOnlySticker", SS.Get(spec.tags[1]), 48);
    }

    public string Show(ObjectData o) {
      return GetHowManyOthers(o).ToString().ColoriseText(negColor);
    }

    public override bool IsFullyMet(ObjectData o) {
      return GetBonus(o) == 0;
    }

    public bool ShowIf(ObjectData o) {
      return GetBonus(o) == Bonus;
    }

    public override int GetDifficulty() {
      return 2;
    }

    public override string GetCauseOfDeath() {
      return SS.Get("stressOfOtherSpeciesDeath");
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("congenersOnly"));
    }
  }

  /// <summary>
  /// Flat -0.4 when the host tank is not rounded.
  /// </summary>
  public class NeedsRounded : CareRequirement {
    static float Bonus = -0.4f; // Keep in-sync with Apple Snail
    public override string customNameCode { get { return "needsRoundedName"; } }

    public override float GetBonus(ObjectData o) {
      if (o.hosting.hostObject == null) {
        return 0;
      }
      if (!o.hosting.hostObject.tank.IsRounded()) {
        return Bonus;
      }
      return 0;
    }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return GetStickerShowOnly(o, "needsRounded", Show, ShowIf, "needsRoundedSticker", 11);
    }

    public string Show(ObjectData o) {
      return "x".ColoriseText(negColor);
    }

    public override bool IsFullyMet(ObjectData o) {
      return GetBonus(o) == 0;
    }

    public bool ShowIf(ObjectData o) {
      return GetBonus(o) == Bonus;
    }

    public override int GetDifficulty() {
      return 2;
    }

    public override string GetCauseOfDeath() {
      return SS.Get("lackOfRoundedDeath");
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("needsRounded"));
    }
  }

  //For Kingdom of Coral
  public class StickFed : CareRequirement {
    /// <summary>
    /// Marker with no sticker and difficulty 0.
    /// </summary>
    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return null;
    }

    public override int GetDifficulty() {
      return 0;
    }
  }

  /// <summary>
  /// Needs an empty value × value square somewhere in the tank.
  /// </summary>
  public class OpenSpace : CareRequirement {
    public int value; // X x Xcm
    static float Bonus = -0.3f; // Keep in-sync with Bettsi

    public override float GetBonus(ObjectData o) {
      if (o.hosting.hostObject == null) {
        return 0;
      }
      // Unhosted animals return early, so IsOpenSpace always gets a host.
      if (!IsOpenSpace(o, value)) {
        return Bonus;
      }
      return 0;
    }

    static bool IsOpenSpace(ObjectData o, int value) {
      return IsOpenSpaceHost(o.hosting.hostObject, value);
    }

    /// <summary>
    /// Public so callers can test a host directly without an animal.
    /// </summary>
    public static bool IsOpenSpaceHost(ObjectData host, int value) {
      // Tries every coordinate from CycleCoords('w') as the first corner of the square and stops
      // at the first empty block.
      foreach (var c in host.map.CycleCoords('w')) {
        if (CheckBlock(host, c, value)) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Example: size 3 checks the 9 cells from (m, n) to (m+2, n+2), failing on the first occupied
    /// one.
    /// </summary>
    static bool CheckBlock(ObjectData host, Coord c, int size) {
      for (int i = 0; i < size; i++) {
        for (int j = 0; j < size; j++) {
          if (!Check(host, i + c.m, j + c.n)) {
            return false;
          }
        }
      }
      return true;
    }

    static bool Check(ObjectData host, int m, int n) {
      return !host.hosting.IsOccupiedLocal(new Coord(m, n), true);
    }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      if (o == null) {
        return new StickerData("openSpace", XbyY(), SS.Get("openSpaceSticker", value), 23);//Note: Keep sticker > the one for Cold Water and Tropical
      }
      return GetStickerShowNegOnly(o, "openSpace", Show, ShowIf, "openSpaceSticker", value.ToString(), 23);//Note: Keep sticker > the one for Cold Water and Tropical
    }

    string Show(ObjectData o) {
      return XbyY().ColoriseText(ShowIf(o) ? negColor : posColor);
    }

    /// <summary>
    /// Example: value 3 gives "3x3".
    /// </summary>
    string XbyY() {
      return "{0}x{1}".Insert(value, value);
    }

    public override bool IsFullyMet(ObjectData o) {
      return GetBonus(o) == 0;
    }

    public bool ShowIf(ObjectData o) {
      return GetBonus(o) == Bonus;
    }

    public override string GetCauseOfDeath() {
      return SS.Get("openSpaceDeath");
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("openSpaceSearch"));
    }

    public override int GetDifficulty() {
      // Difficulty equals the side length, so larger open spaces are harder.
      return value;
    }
  }

  /// <summary>
  /// Needs a feeding skill level. Load also tags the spec with the skill.
  /// </summary>
  public class NeedsFeedingSkill : CareRequirement {
    public int value;
    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      string skill = "skill_" + value;
      // Icon and text key both come from "skill_" plus the level.
      return new StickerData(skill, null, SS.Get(skill + "Sticker", SS.Get("feedingSkill")), 58);
    }

    public override int GetDifficulty() {
      // Example: value 2 gives 5.
      return (value * 2) + 1;
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("skillRequired"));
    }

    /// <summary>
    /// Appends to the spec's tags on every Load call.
    /// </summary>
    public override void Load(ObjectSpec spec) {
      spec.tags.Add("skill_" + value);
    }
  }

  /// <summary>
  /// Sticker only; it keeps the default difficulty 1.
  /// </summary>
  public class IncreaseCoralGrowth : CareRequirement {
    public int value;
    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return new StickerData("stonyCoral", null, SS.Get("increaseCoralGrowthSticker", value), 59);
    }
  }

  ///Compositables (uid = 23)

  ///Engager
  public class LikesFishWhoEat : CareRequirement {
    /// <summary>
    /// Has no sticker and difficulty 0.
    /// </summary>
    public string value;
    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return null;
    }

    public override int GetDifficulty() {
      return 0;
    }
  }

  ///Anemone

  public class IsAnemone : CareRequirement {
    /// <summary>
    /// Marker shown as an anemone sticker.
    /// </summary>
    public int value = 4;
    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return new StickerData("anemone", string.Empty, SS.Get("anemoneSticker"), 25);
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("anemone"));
      spec.AddSearchTag(SS.Get("invertebrate"));
    }
  }

  /// <summary>
  /// Groups the prey-specific eaters. Only Eater sits in the requirements list, so it forwards
  /// sticker, difficulty and daily eating to each eater type that is present.
  /// </summary>
  public class Eater : CareRequirement {
    public FishEater fishEater;
    public CrustaceanEater crustaceanEater;
    public StarfishEater starfishEater;
    public StonyCoralEater stonyCoralEater;
    public SoftCoralEater softCoralEater;
    public ClamEater clamEater;
    public GorgonianEater gorgonianEater;
    /// <summary>
    /// Filled by Load; empty until then.
    /// </summary>
    private HashSet<EaterReq> eaterTypes;

    /// <summary>
    /// Reflection picks up every non-null field implementing EaterReq, so a new eater type only
    /// needs a field here.
    /// </summary>
    public override void Load(ObjectSpec spec) {
      eaterTypes = new HashSet<EaterReq>();
      foreach (FieldInfo fi in this.GetType().GetFields()) {
        if (fi.GetValue(this) is EaterReq a) {
          eaterTypes.Add(a);
        }
      }
    }

    /// <summary>
    /// Lists each eater's current tooltip, skipping nulls from eaters whose min is above the
    /// current maximum prey size.
    /// </summary>
    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      string s = SS.Get("dangerToSticker");

      foreach (var eater in eaterTypes) {
        string t = eater.GetTooltip(o, spec, false);
        if (t != null) {
          s += "\n" + t;
        }
      }
      // Second wave
      if (o == null && spec.animal.stages.Count > 1 || o != null && !o.animal.IsFullyGrown()) {
        bool first = true;
        foreach (var eater in eaterTypes) {
          if (eater.ChangesWithSize()) {
            if (first) {
              s += "\n\n" + SS.Get("dangerToStickerFullyGrown");
              first = false;
            }
            s += "\n" + eater.GetTooltip(o, spec, true);
          }
        }
      }
      return new StickerData("dangerto", null, s, 99);
    }

    /// <summary>
    /// Each eater type rolls independently, so an animal can eat one prey of each kind per day.
    /// </summary>
    public override void PreDaySummary(ObjectData o) {
      foreach (var eater in eaterTypes) {
        eater.PreDaySummary(o);
      }
    }

    /// <summary>
    /// Example: fish 2 + crustacean 1 + stony coral 0.51 = 3.51, which rounds to 4.
    /// </summary>
    public override int GetDifficulty() {
      float v = 0f;
      foreach (var eater in eaterTypes) {
        v += eater.GetFloatDifficulty();
      }
      return Mathf.RoundToInt(v);
    }

    /// <summary>
    /// Checks only the fish, crustacean and starfish eaters.
    /// </summary>
    internal bool EatsSomething() {
      return fishEater != null || crustaceanEater != null || starfishEater != null;
    }

  }

  /// <summary>
  /// Clam counterpart of StonyCoralEater.
  /// </summary>
  public class ClamEater : CareRequirement, EaterReq {
    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return null;
    }

    public string GetTooltip(ObjectData o, ObjectSpec spec, bool fullyGrown) {
      return SS.Get("clamEaterSticker");
    }

    public override void PreDaySummary(ObjectData o) {
      foreach (var otherObj in GetTankmatesThatSatisfy(o, (ObjectData otherObj) => otherObj.animal != null && CheckSatisfies(otherObj, stat => stat.isClam != null))) {
        if (o.model.RandomRange(0f, 1f) < o.model.gameParameters.GetEatChance()) {
          o.Do(Events.EatObject, otherObj);
          break;
        }
      }
    }

    public float GetFloatDifficulty() {
      return 0.51f;
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("clam"));
    }

    public bool ChangesWithSize() {
      return false;
    }
  }

  /// <summary>
  /// Marker eaten by ClamEater.
  /// </summary>
  public class IsClam : CareRequirement {
    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return new StickerData("clam", null, SS.Get("clamSticker"), 25);
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("clam"));
      spec.AddSearchTag(SS.Get("invertebrate"));
    }
  }

  /// <summary>
  /// Size-limited starfish eater. Unlike the fish and crustacean eaters, it has no grew-today or
  /// same-spec check.
  /// </summary>
  public class StarfishEater : CareRequirement, EaterReq {
    float sizeRatio = 0.4f; // Keep in-sync with RedHookBlockgoby
    public int min;
    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return null;
    }

    public string GetTooltip(ObjectData o, ObjectSpec spec, bool fullyGrown) {
      return GetStickerEater(o, spec, "starfish", sizeRatio, fullyGrown, min == 0 ? 1 : min);
    }

    public override void PreDaySummary(ObjectData o) {
      // Prey must be an animal with isStarfish, within MaxEatSize and at least min in size.
      foreach (var otherObj in GetTankmatesThatSatisfy(o, (ObjectData otherObj) => otherObj.animal != null && otherObj.animal.GetSizeForEating() <= MaxEatSize(o, sizeRatio) && otherObj.animal.size >= min && CheckSatisfies(otherObj, stat => stat.isStarfish != null))) {
        if (o.model.RandomRange(0f, 1f) < o.model.gameParameters.GetEatChance()) {
          o.Do(Events.EatObject, otherObj);
          break;
        }
      }
    }

    public float GetFloatDifficulty() {
      return 0.51f;
    }

    public bool ChangesWithSize() {
      return true;
    }
  }

  /// <summary>
  /// Marker eaten by StarfishEater.
  /// </summary>
  public class IsStarfish : CareRequirement {
    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return new StickerData("starfish", null, SS.Get("starfishSticker"), 25);
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("starfish"));
      spec.AddSearchTag(SS.Get("invertebrate"));
    }
  }

  /// <summary>
  /// No sticker; keeps default difficulty 1.
  /// </summary>
  public class PrestigeTalk : CareRequirement {

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return null;
    }
  }

  ////
  ////FreshwaterFrenzy related stuff
  ////

  public class Ph : CareRequirement {
    /// <summary>
    /// pH tolerance. The penalty applies only when the model has pH, and it scales with how far the
    /// tank's pH is outside canLiveIn.
    /// </summary>
    static float FixedBonus = -0.2f;
    static float VariableBonus = -3;

    /// <summary>
    /// The three tags canLiveIn may hold; they are also joined into sticker and death keys.
    /// </summary>
    public static string Acidic = "acidic";
    public static string Neutral = "neutral";
    public static string Alkaline = "alkaline";

    /// <summary>
    /// Sorted in Load so joined keys have one order.
    /// </summary>
    public List<string> canLiveIn;

    public override void Load(ObjectSpec spec) {
      canLiveIn.Sort();
    }

    /// <summary>
    /// Example: a difference of 0.5 gives 0.5 × -3 - 0.2 = -1.7. Any non-zero difference costs at
    /// least -0.2.
    /// </summary>
    public override float GetBonus(ObjectData o) {
      var model = o.model;
      if (!model.IsPhPresent()) {
        return 0;
      }
      if (o.hosting.hostObject == null) {
        return 0;
      }
      float change = model.systemManager.GetPhDifferencePercentage(o.hosting.hostObject, canLiveIn);
      if (change == 0) {
        return 0;
      }
      return Mathf.Clamp01(change) * VariableBonus + FixedBonus;
    }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      // Uses the global model because o is null in the spec view.
      Model model = ModelThread.model;
      if (!model.IsPhPresent()) {
        return null;
      }
      string canLiveInHandle = GetConcatenatedCanLiveIn(canLiveIn);
      string extraExplanation = string.Empty;
      // Each explanation is added only when its DLC tag is present.
      if (model.IsDLCPresent(ModInfo.DLCTagFreshwaterFrenzy)) {
        extraExplanation += "\n\n" + SS.Get("acidicExplanation");
      }
      if (model.IsDLCPresent(ModInfo.DLCTagAlkaline)) {
        extraExplanation += "\n\n" + SS.Get("alkalineExplanation");
      }
      // IsFullyMet returns true for a null o, so the spec view always takes this branch.
      if (IsFullyMet(o)) {
        return new StickerData(canLiveInHandle, null, SS.Get("req" + canLiveInHandle + "Sticker") + extraExplanation, 44);
      } else {
        if (o.hosting.hostObject == null) {
          return null;
        }
        SystemNode node = o.model.systemManager.GetNode(o.hosting.hostObject);
        if (node == null) {
          return null;
        }
        SystemPool sp = node.systemPool;
        if (sp == null) {
          return null;
        }
        // Neutral shows the absolute pH power against volume and names the excess side.
        if (canLiveIn.Contains(Neutral)) {
          return new StickerData(canLiveInHandle, "{0}/{1}".Insert(Mathf.Max((Mathf.Sign(sp.phPower) * sp.phPower), 0f), sp.volume).ColoriseText(negColor), SS.Get("req" + canLiveInHandle + "Sticker") + extraExplanation + "\n\n" + (sp.phPower < 0 ? SS.Get("tooMuchAcid") : SS.Get("tooMuchAlkaline")).ColoriseText(negColor), 44);
        }
        // Acidic shows the missing acid as -phPower floored at 0.
        if (canLiveIn.Contains(Acidic)) {
          return new StickerData(canLiveInHandle, "{0}/{1}".Insert(Mathf.Max(-sp.phPower, 0), sp.volume).ColoriseText(negColor), SS.Get("req" + canLiveInHandle + "Sticker") + extraExplanation + "\n\n" + SS.Get("insufficientAcid").ColoriseText(negColor), 44);
        }
        if (canLiveIn.Contains(Alkaline)) {
          return new StickerData(canLiveInHandle, "{0}/{1}".Insert(Mathf.Max(sp.phPower, 0), sp.volume).ColoriseText(negColor), SS.Get("req" + canLiveInHandle + "Sticker") + extraExplanation + "\n\n" + SS.Get("insufficientAlkaline").ColoriseText(negColor), 44);
        }
      }
      return null;
    }

    /// <summary>
    /// Keeps neutral always and keeps acidic or alkaline only when their DLC tag is present.
    /// Example: ["acidic", "neutral"] gives "acidicneutral" with the tag and "neutral" without it.
    /// </summary>
    public static string GetConcatenatedCanLiveIn(List<string> canLiveIn) {
      // Ensure order independence
      string s = string.Empty;
      foreach (var item in canLiveIn) {
        if ((item == Acidic && ModelThread.model.IsDLCPresent(ModInfo.DLCTagFreshwaterFrenzy)) || (item == Alkaline && ModelThread.model.IsDLCPresent(ModInfo.DLCTagAlkaline)) || item == Neutral) {
          s += item;
        }
      }
      return s;
    }

    public override bool IsFullyMet(ObjectData o) {
      Model model = ModelThread.model;
      if (!model.IsPhPresent()) {
        return true;
      }
      if (o == null) {
        return true;
      }
      return GetBonus(o) == 0;
    }

    public override int GetDifficulty() {
      // Example: one tolerated type gives 2, all three give 0.
      return 3 - canLiveIn.Count; // More valid pH types is easier
    }

    public override string GetCauseOfDeath() {
      return SS.Get(GetConcatenatedCanLiveIn(canLiveIn) + "Death");
    }

    /// <summary>
    /// Tags depend on installed DLC tags rather than on what the model currently has, and neutral
    /// is added once per installed tag.
    /// </summary>
    public override void UpdateSearchTags(ObjectSpec spec) {
      if (ModInfo.IsDLCInstalled(ModInfo.DLCTagFreshwaterFrenzy)) {
        if (canLiveIn.Contains(Acidic)) {
          spec.AddSearchTag(SS.Get("search" + Acidic));
        }
        if (canLiveIn.Contains(Neutral)) {
          spec.AddSearchTag(SS.Get("search" + Neutral));
        }
      }
      if (ModInfo.IsDLCInstalled(ModInfo.DLCTagAlkaline)) {
        if (canLiveIn.Contains(Alkaline)) {
          spec.AddSearchTag(SS.Get("search" + Alkaline));
        }
        if (canLiveIn.Contains(Neutral)) {
          spec.AddSearchTag(SS.Get("search" + Neutral));
        }
      }
    }

    /// <summary>
    /// Names the side to correct for an unmet requirement; returns null when met or when there is
    /// no pool to read.
    /// </summary>
    public override string GetBonusString(ObjectData o) {
      if (!IsFullyMet(o)) {
        if (o.hosting.hostObject == null) {
          return null;
        }
        SystemNode node = o.model.systemManager.GetNode(o.hosting.hostObject);
        if (node == null) {
          return null;
        }
        SystemPool sp = node.systemPool;
        if (sp == null) {
          return null;
        }
        if (canLiveIn.Contains(Neutral)) {
          if (sp.phPower >= 0) {
            return SS.Get("tooMuchAlkaline");
          }
          return SS.Get("tooMuchAcid");
        }
        if (canLiveIn.Contains(Acidic)) {
          return SS.Get("insufficientAcid");
        }
        if (canLiveIn.Contains(Alkaline)) {
          return SS.Get("insufficientAlkaline");
        }
      } else {
        return null;
      }
      return null;
    }
  }

  /// <summary>
  /// Base for aquascaping supplies that only exist with a DLC tag. Subclasses give type, sticker
  /// order and tag.
  /// </summary>
  public abstract class IsAquascaping : CareRequirement {

    public int value = 1;
    protected abstract string type { get; }
    protected abstract int order { get; }
    protected abstract string dlc { get; }

    /// <summary>
    /// Used by IsStatsContainsIsAquascaping to ask whether this animal supplies a given type.
    /// </summary>
    internal bool IsType(string t) { return type == t; }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      // Hidden entirely when the DLC tag is not present in the model.
      if (!ModelThread.model.IsDLCPresent(dlc)) {
        return null;
      }
      return new StickerData(type, "+" + value, SS.Get("isAquascapingSticker", value, SS.Get("aqua" + type), type), order);
    }

    public override int GetDifficulty() {
      return 0;
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      if (ModInfo.IsDLCInstalled(dlc)) {
        spec.AddSearchTag(SS.Get("aqua" + type));
      }
    }
  }

  /// <summary>
  /// Base for DLC aquascaping likes. Subclasses supply the two counters the tank uses to weigh
  /// liking against supply.
  /// </summary>
  public abstract class LikesAquascaping : CareRequirement {
    public int value = 1;
    protected abstract string type { get; }
    protected abstract int order { get; }
    protected abstract string dlc { get; }
    protected abstract float bonus { get; }

    /// <summary>
    /// Per-type counters handed to TankData.IsAquascapingSatisfied.
    /// </summary>
    public abstract int CountLikesAquascaping(AnimalStats stats, ObjectData o);
    public abstract int CountHowManyAquascaping(AnimalStats stats, ObjectData o);

    public override float GetBonus(ObjectData o) {
      // Without the DLC tag the requirement never costs health.
      if (!o.model.IsDLCPresent(dlc)) {
        return 0;
      }
      if (o.hosting.hostObject != null && o.hosting.hostObject.tank.IsAquascapingSatisfied(CountLikesAquascaping, CountHowManyAquascaping)) {
        return 0;
      }
      return bonus;
    }

    public int CalculateReq(ObjectData o) {
      return value;
    }

    public int CalculateReq(ObjectSpec spec) {
      return value;
    }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      if (!ModelThread.model.IsDLCPresent(dlc)) {
        return null;
      }
      return AquascapingSticker(type, spec, o, CalculateReq, CalculateReq, IsFullyMet, order);
    }

    public override bool IsFullyMet(ObjectData o) {
      return GetBonus(o) == 0;
    }

    public override string GetCauseOfDeath() {
      // Death key is "lackOfDeath" plus the type name.
      return SS.Get("lackOfDeath" + type);
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      if (ModInfo.IsDLCInstalled(dlc)) {
        spec.AddSearchTag(SS.Get("searchLikes" + type));
      }
    }

    /// <summary>
    /// Same (value + 1) / 1.5 floored curve as the base-game likes.
    /// </summary>
    public override int GetDifficulty() {
      return Mathf.FloorToInt((value + 1) / 1.5f);
    }

    public override string GetBonusString(ObjectData o) {
      if (!IsFullyMet(o)) {
        return SS.Get("aquascapingNotMet", type);
      } else {
        return null;
      }
    }
  }

  /// <summary>
  /// Supplies bogwood; Type is the shared key for likes, stickers and search.
  /// </summary>
  public class IsBogwood : IsAquascaping {
    public static string Type = "bogwood";
    public static string Dlc = ModInfo.DLCTagFreshwaterFrenzy;
    protected override string type { get { return Type; } }
    protected override int order { get { return 45; } }
    protected override string dlc { get { return Dlc; } }
  }

  /// <summary>
  /// Bogwood liking; its counters read isBogwood and likesBogwood values.
  /// </summary>
  public class LikesBogwood : LikesAquascaping {
    protected override string type { get { return IsBogwood.Type; } }
    protected override int order { get { return 17; } }
    protected override string dlc { get { return ModInfo.DLCTagFreshwaterFrenzy; } }
    protected override float bonus { get { return -0.2f; } }

    public override int CountHowManyAquascaping(AnimalStats stats, ObjectData o) {
      return CountHowManyBogwood(stats, o);
    }

    public override int CountLikesAquascaping(AnimalStats stats, ObjectData o) {
      return CountLikesBogwood(stats, o);
    }

    /// <summary>
    /// Static so they can also be used without an instance. A missing stats object or flag counts
    /// 0.
    /// </summary>
    public static int CountHowManyBogwood(AnimalStats stats, ObjectData o) {
      if (stats != null && stats.isBogwood != null) {
        return stats.isBogwood.value;
      }
      return 0;
    }

    public static int CountLikesBogwood(AnimalStats stats, ObjectData o) {
      if (stats != null && stats.likesBogwood != null) {
        return stats.likesBogwood.value;
      }
      return 0;
    }

  }

  /// <summary>
  /// Supplies floating cover.
  /// </summary>
  public class IsFloatingCover : IsAquascaping {
    public static string Type = "floatingCover";
    public static string Dlc = ModInfo.DLCTagFreshwaterFrenzy;
    protected override string type { get { return Type; } }
    protected override int order { get { return 47; } }
    protected override string dlc { get { return ModInfo.DLCTagFreshwaterFrenzy; } }
  }

  /// <summary>
  /// Floating-cover liking counterpart of LikesBogwood.
  /// </summary>
  public class LikesFloatingCover : LikesAquascaping {
    protected override string type { get { return IsFloatingCover.Type; } }
    protected override int order { get { return 18; } }
    protected override string dlc { get { return ModInfo.DLCTagFreshwaterFrenzy; } }
    protected override float bonus { get { return -0.2f; } }

    public override int CountHowManyAquascaping(AnimalStats stats, ObjectData o) {
      return CountHowMany(stats, o);
    }

    public override int CountLikesAquascaping(AnimalStats stats, ObjectData o) {
      return CountLikes(stats, o);
    }

    public static int CountHowMany(AnimalStats stats, ObjectData o) {
      if (stats != null && stats.isFloatingCover != null) {
        return stats.isFloatingCover.value;
      }
      return 0;
    }

    public static int CountLikes(AnimalStats stats, ObjectData o) {
      if (stats != null && stats.likesFloatingCover != null) {
        return stats.likesFloatingCover.value;
      }
      return 0;
    }
  }

  /// <summary>
  /// Supplies fluffy foliage.
  /// </summary>
  public class IsFluffyFoliage : IsAquascaping {
    public static string Type = "fluffyFoliage";
    public static string Dlc = ModInfo.DLCTagFreshwaterFrenzy;
    protected override string type { get { return Type; } }
    protected override int order { get { return 49; } }
    protected override string dlc { get { return ModInfo.DLCTagFreshwaterFrenzy; } }
  }

  /// <summary>
  /// Fluffy-foliage liking counterpart of LikesBogwood.
  /// </summary>
  public class LikesFluffyFoliage : LikesAquascaping {
    protected override string type { get { return IsFluffyFoliage.Type; } }
    protected override int order { get { return 19; } }
    protected override string dlc { get { return ModInfo.DLCTagFreshwaterFrenzy; } }
    protected override float bonus { get { return -0.2f; } }

    public override int CountHowManyAquascaping(AnimalStats stats, ObjectData o) {
      return CountHowMany(stats, o);
    }

    public override int CountLikesAquascaping(AnimalStats stats, ObjectData o) {
      return CountLikes(stats, o);
    }

    public static int CountHowMany(AnimalStats stats, ObjectData o) {
      if (stats != null && stats.isFluffyFoliage != null) {
        return stats.isFluffyFoliage.value;
      }
      return 0;
    }

    public static int CountLikes(AnimalStats stats, ObjectData o) {
      if (stats != null && stats.likesFluffyFoliage != null) {
        return stats.likesFluffyFoliage.value;
      }
      return 0;
    }
  }

  /// <summary>
  /// Supplies flat surface.
  /// </summary>
  public class IsFlatSurface : IsAquascaping {
    public static string Type = "flatSurface";
    public static string Dlc = ModInfo.DLCTagFreshwaterFrenzy;
    protected override string type { get { return Type; } }
    protected override int order { get { return 51; } }
    protected override string dlc { get { return ModInfo.DLCTagFreshwaterFrenzy; } }
  }

  /// <summary>
  /// Flat-surface liking counterpart of LikesBogwood.
  /// </summary>
  public class LikesFlatSurface : LikesAquascaping {
    protected override string type { get { return IsFlatSurface.Type; } }
    protected override int order { get { return 20; } }
    protected override string dlc { get { return ModInfo.DLCTagFreshwaterFrenzy; } }
    protected override float bonus { get { return -0.2f; } }

    public override int CountHowManyAquascaping(AnimalStats stats, ObjectData o) {
      return CountHowMany(stats, o);
    }

    public override int CountLikesAquascaping(AnimalStats stats, ObjectData o) {
      return CountLikes(stats, o);
    }

    public static int CountHowMany(AnimalStats stats, ObjectData o) {
      if (stats != null && stats.isFlatSurface != null) {
        return stats.isFlatSurface.value;
      }
      return 0;
    }

    public static int CountLikes(AnimalStats stats, ObjectData o) {
      if (stats != null && stats.likesFlatSurface != null) {
        return stats.likesFlatSurface.value;
      }
      return 0;
    }
  }

  /// <summary>
  /// Supplies vertical surface.
  /// </summary>
  public class IsVerticalSurface : IsAquascaping {
    public static string Type = "verticalSurface";
    public static string Dlc = ModInfo.DLCTagFreshwaterFrenzy;
    protected override string type { get { return Type; } }
    protected override int order { get { return 53; } }
    protected override string dlc { get { return ModInfo.DLCTagFreshwaterFrenzy; } }
  }

  /// <summary>
  /// Vertical-surface liking counterpart of LikesBogwood.
  /// </summary>
  public class LikesVerticalSurface : LikesAquascaping {
    protected override string type { get { return IsVerticalSurface.Type; } }
    protected override int order { get { return 21; } }
    protected override string dlc { get { return ModInfo.DLCTagFreshwaterFrenzy; } }
    protected override float bonus { get { return -0.2f; } }

    public override int CountHowManyAquascaping(AnimalStats stats, ObjectData o) {
      return CountHowMany(stats, o);
    }

    public override int CountLikesAquascaping(AnimalStats stats, ObjectData o) {
      return CountLikes(stats, o);
    }

    public static int CountHowMany(AnimalStats stats, ObjectData o) {
      if (stats != null && stats.isVerticalSurface != null) {
        return stats.isVerticalSurface.value;
      }
      return 0;
    }

    public static int CountLikes(AnimalStats stats, ObjectData o) {
      if (stats != null && stats.likesVerticalSurface != null) {
        return stats.likesVerticalSurface.value;
      }
      return 0;
    }
  }

  ////
  //// Land stuff
  ////

  public class OccupiesLand : CareRequirement {
    /// <summary>
    /// Land area the animal takes up; it shows a sticker only when land is present in the model.
    /// </summary>
    static public float SizeMultiplier = 0.5f;
    public int value;

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      if (!ModelThread.model.IsLandPresent()) {
        return null;
      }
      return new StickerData("land", value, SS.Get("occupiesLandSticker", value) + SS.Get("landHalfWaterSize"), 6);
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      if (ModInfo.IsLandDLCInstalled()) {
        spec.AddSearchTag(SS.Get("searchLand"));
      }
    }

    public override int GetDifficulty() {
      // Grows faster than linear when the power parameter is above 1. Example with power 1: value
      // 3 gives 6.
      return Mathf.RoundToInt(Mathf.Pow(value, Parameters.values.occupiesLandPrestigePower) * 2);
    }
  }

  ////
  //// Breeder stuff
  ////

  public class Biter : CareRequirement {
    /// <summary>
    /// Harms other tankmates through GetBonusOnOther rather than suffering a penalty itself.
    /// </summary>
    static float Bonus = -0.08f; // Keep in-sync with Apple Snail

    public int minSize;


    /// <summary>
    /// Each bitten tankmate loses 0.08 when it is at least minSize, of a different spec, and not
    /// heavily armoured. Plain armour gives no protection.
    /// </summary>
    public override float GetBonusOnOther(ObjectData o, ObjectData other) {
      AnimalStats otherStats = other.Get<AnimalStats>(Events.GetAnimalStats);
      if (other.animal.size >= minSize && other.specId != o.specId && otherStats != null) {
        if (otherStats.armored == null || !otherStats.armored.heavy) {
          return Bonus;
        }
      }
      return 0;
    }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      // The min-size clause is added only when minSize is non-zero.
      return new StickerData("biter", null, SS.Get("biterSticker", (minSize == 0 ? string.Empty : SS.Get("biterStickerMinSize", minSize))), 53);
    }

    public override int GetDifficulty() {
      return 2;
    }

    public override string GetCauseOfDeath() {
      return SS.Get("biterDeath");
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("biterSearch"));
    }
  }

  /// <summary>
  /// Destroys plants each day with a chance set by the ratio of destroyer weight to plant units on
  /// the host.
  /// </summary>
  public class PlantDestroyer : CareRequirement {
    public int value = 1;

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      if (o == null) {
        // Spec view shows the heavy weight only when value is above 1.
        return new StickerData("plantDestroyer", value > 1 ? value.ToString() : null, SS.Get("plantDestroyerSticker") + (value > 1 ? SS.Get("plantDestroyerHeavy", value) : string.Empty), 54);
      }
      int plantDestroyers = GetNumberOfPlantDestroyers(GetOtherHostedObjects(o));
      int plants = GetNumberOfPlants(GetOtherHostedObjects(o));
      int percentDeathChance = CalculatePlantDeathChance(plantDestroyers, plants);
      // A live death chance takes priority on the sticker; otherwise it shows the heavy weight or
      // nothing.
      string drops = percentDeathChance > 0 ? (percentDeathChance + "%").ColoriseText(negColor) : value > 1 ? value.ToString() : null;
      return new StickerData("plantDestroyer", drops, SS.Get("plantDestroyerSticker") + (value > 1 ? SS.Get("plantDestroyerHeavy", value) : string.Empty) + SS.Get("plantDestroyerStickerObject", plantDestroyers, plants, CalculatePlantDeathChance(plantDestroyers, plants)), 54);
    }

    /// <summary>
    /// Host-level version, used without an animal in hand.
    /// </summary>
    static public int CalculatePlantDeathChanceHost(ObjectData host) {
      int plantDestroyers = GetNumberOfPlantDestroyers(host.hosting.GetObjectsHostedOnMe());
      int plants = GetNumberOfPlants(host.hosting.GetObjectsHostedOnMe());
      return CalculatePlantDeathChance(plantDestroyers, plants);
    }

    /// <summary>
    /// No plants gives 0. Otherwise the chance is ceil(ratio × destroyers / plants + add), clamped
    /// to 0..100. Example with ratio 20 and add 5: 2 destroyers and 4 plant units give 15.
    /// </summary>
    static int CalculatePlantDeathChance(int plantDestroyers, int plants) {
      if (plants == 0) {
        return 0;
      }
      return Mathf.Clamp(Mathf.CeilToInt((Parameters.values.ratioPlantDestroyChance * plantDestroyers) / plants + Parameters.values.addPlantDestroyChance), 0, 100);
    }

    /// <summary>
    /// Integer half rounded up. Example: value 1 gives 1, value 3 gives 2.
    /// </summary>
    public override int GetDifficulty() { return (value + 1) / 2; }

    /// <summary>
    /// Sums plantDestroyer.value over all hosted objects, including o.
    /// </summary>
    static int GetNumberOfPlantDestroyers(IEnumerable<ObjectData> others) {
      return others.Sum(otherObj => CheckSatisfiesReturn<int>(otherObj, stat => stat.plantDestroyer != null ? stat.plantDestroyer.value : 0));
    }

    static int GetNumberOfPlants(IEnumerable<ObjectData> others) {
      return others.Sum(otherObj => CheckSatisfiesReturn<int>(otherObj, stat => stat.isPlant != null ? stat.isPlant.value : 0));
    }

    public override void PreDaySummary(ObjectData o) {
      int plantDestroyers = GetNumberOfPlantDestroyers(GetOtherHostedObjects(o));
      int plants = 0;
      int plantCount = 0;
      // plants sums plant units for the chance, while plantCount counts plant objects for the
      // pick.
      foreach (var otherObj in GetOtherHostedObjects(o)) {
        AnimalStats otherStats = otherObj.Get<AnimalStats>(Events.GetAnimalStats);
        if (otherStats != null && otherStats.isPlant != null) {
          ++plantCount;
          plants += otherStats.isPlant.value;
        }
      }
      if (o.model.RandomRange(0, 100) < CalculatePlantDeathChance(plantDestroyers, plants)) {
        // Picks a random plant object by index among hosted plants and removes it with a log
        // entry.
        int i = o.model.RandomRange(0, plantCount);
        ObjectData plant = GetOtherHostedObjects(o).Where(otherObj => CheckSatisfies(otherObj, stat => stat.isPlant != null)).ElementAt(i);
        o.model.playerData.logManager.LogDestruction(plant, SS.Get("eatenDeath", o.name));
        o.model.RemoveObject(plant);
      }
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("plantDestroyerSearch"));
    }
  }

  /// <summary>
  /// Penalised when its own species fills more than half the tank volume.
  /// </summary>
  public class Territorial : CareRequirement {
    static float Bonus = -0.4f; // Keep in-sync w/GiantGourami
    static int Limit = 50;

    public override float GetBonus(ObjectData o) {
      if (o.hosting.hostObject == null) {
        return 0;
      }
      if (GetPercentage(o) > Limit) {
        return Bonus;
      }
      return 0;
    }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      if (o == null) {
        return new StickerData("territorial", null, SS.Get("territorialSticker", SS.Get(spec.GetModifiedId())), 55);
      }
      return GetStickerShowNegOnly(o, "territorial", Show, ShowIf, "territorialSticker", SS.Get(o.GetModifiedId()), 55);
    }

    int GetPercentage(ObjectData o) {
      // Example: same-spec sizes 30 + 40 in volume 120 give 7000 / 120 = 58 percent, above 50, so
      // -0.4.
      return 100 * GetTankmatesThatSatisfy(o, (ObjectData other) => other.animal != null && other.specId == o.specId).Sum(other => other.animal.size) / o.hosting.hostObject.tank.GetVolume();
    }

    string Show(ObjectData o) {
      int p = GetPercentage(o);
      // Positive colour up to 50 percent, negative above.
      return (p + "%").ColoriseText(p <= Limit ? posColor : negColor);
    }

    public override bool IsFullyMet(ObjectData o) {
      return GetBonus(o) == 0;
    }

    public bool ShowIf(ObjectData o) {
      return GetBonus(o) == Bonus;
    }

    public override string GetCauseOfDeath() {
      return SS.Get("territorialDeath");
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("territorialSearch"));
    }
  }

  /// <summary>
  /// Loses 0.2 per nibbler tankmate, so the penalty has no floor here.
  /// </summary>
  public class Nibbleable : CareRequirement {
    static float Bonus = -0.2f; // Keep in-sync with Western Needlefish

    public override float GetBonus(ObjectData o) {
      // Example: 3 nibblers give -0.6.
      return GetHowMany(o) * Bonus;
    }

    public int GetHowMany(ObjectData o) {
      return CountTankmatesThatSatisfy(o, (AnimalStats stat) => stat.nibbler != null);
    }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return GetStickerShowOnly(o, "nibbleable", Show, ShowIf, "nibbleableSticker", 58);
    }

    string Show(ObjectData o) {
      return GetHowMany(o).ToString().ColoriseText(negColor);
    }

    public override bool IsFullyMet(ObjectData o) {
      return GetBonus(o) == 0;
    }

    public bool ShowIf(ObjectData o) {
      // Any non-zero bonus shows, because the penalty is not a single fixed value.
      return GetBonus(o) != 0;
    }

    public override string GetCauseOfDeath() {
      return SS.Get("nibbleableDeath");
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("nibbleableSearch"));
    }
  }

  /// <summary>
  /// Marker counted by Nibbleable.
  /// </summary>
  public class Nibbler : CareRequirement {

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return new StickerData("nibbler", null, SS.Get("nibblerSticker"), 59);
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("nibbler"));
    }
  }

  /// <summary>
  /// Needs an even number of its own spec. The count includes o, so a lone animal or a trio gets
  /// -0.2.
  /// </summary>
  public class PairsOnly : CareRequirement {
    static float Bonus = -0.2f; // Keep in-sync with Whitetail Shark

    public override float GetBonus(ObjectData o) {
      if (GetHowMany(o) % 2 != 1) {
        return 0;
      }
      return Bonus;
    }

    public int GetHowMany(ObjectData o) {
      return CountTankmatesThatSatisfy(o, (ObjectData other) => other.specId == o.specId);
    }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return GetStickerShowOnly(o, "pairsOnly", Show, ShowIf, "pairsOnlySticker", 60);
    }

    string Show(ObjectData o) {
      return GetHowMany(o).ToString().ColoriseText(negColor);
    }

    public override bool IsFullyMet(ObjectData o) {
      return GetBonus(o) == 0;
    }

    public bool ShowIf(ObjectData o) {
      return GetBonus(o) == Bonus;
    }

    public override string GetCauseOfDeath() {
      return SS.Get("pairsOnlyDeath");
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("pairsOnlySearch"));
    }
  }

  /// <summary>
  /// Loses 0.1 per rock unit on the host.
  /// </summary>
  public class DislikesRocks : CareRequirement {
    static float Bonus = -0.1f; // Keep in-sync with Paracheirodon

    public override float GetBonus(ObjectData o) {
      return GetHowMany(o) * Bonus;
    }

    public int GetHowMany(ObjectData o) {
      // Sums isRock.value, so a rock worth 2 counts twice. Example: 3 units give -0.3.
      return GetOtherHostedObjects(o).Sum(otherObj => CheckSatisfiesReturn<int>(otherObj, stat => stat.isRock != null ? stat.isRock.value : 0));
    }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      return GetStickerShowOnly(o, "dislikesRocks", Show, ShowIf, "dislikesRocksSticker", 61);
    }

    string Show(ObjectData o) {
      return GetHowMany(o).ToString().ColoriseText(negColor);
    }

    public override bool IsFullyMet(ObjectData o) {
      return GetBonus(o) == 0;
    }

    public bool ShowIf(ObjectData o) {
      return GetBonus(o) != 0;
    }

    public override string GetCauseOfDeath() {
      return SS.Get("dislikesRocksDeath");
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      spec.AddSearchTag(SS.Get("dislikesRocksSearch"));
    }
  }

  /// <summary>
  /// Adds value straight to difficulty, raising the spec's points.
  /// </summary>
  public class Expensive : CareRequirement {
    public int value;

    public override int GetDifficulty() {
      return value;
    }
  }

  /// <summary>
  /// Automatic breeding. PreDaySummary walks a fixed chain of optional conditions, each a nested
  /// class, then rolls a chance and spawns babySpec. GetTooltip and IsProblem walk the same chain
  /// for the UI.
  /// </summary>
  public class Breeder : CareRequirement {
    public string babySpec;
    public FindMate findMate;
    public FindLocation findLocation;
    public GroupSpawner groupSpawner;
    public NeedsLights light;
    public Overheat overheat;
    public NeedsWQ wq;
    public LonePair lonePair;
    public LiveBearer liveBearer;

    /// <summary>
    /// Base daily chance when there is no FindLocation. GroupSpawner scales it.
    /// </summary>
    public float mainBreedChance;
    /// <summary>
    /// Cooldown set on parents after a spawn or a birth.
    /// </summary>
    public int daysUntilCanBreedAgain;

    ///For the sticker
    string fryEat;
    /// <summary>
    /// fryEat and fryAqua are filled once in Load for the spec tooltip; null hides their lines.
    /// </summary>
    string fryAqua;

    public override void Load(ObjectSpec spec) {
      // An unknown baby spec is logged and cleared, which turns Spawn into a no-op.
      if (!Backbone.instance.store.allObjectSpecs.ContainsKey(babySpec)) {
        babySpec = null;
        Debug.LogError("Error: 'babySpec' in 'breeder' on {0} is not a valid spec.".Insert(spec.id));
      }
      if (findLocation != null) {
        findLocation.Load(spec);
      }

      // Sticker: Get Fry Eat
      try {
        // Any exception here, for example from a null babySpec key, leaves fryEat unset.
        ObjectSpec babySpecImpl = Backbone.instance.store.allObjectSpecs[babySpec];
        // Only specs whose modified id ends in "fry" give the fry food. The first growth stage's
        // target is checked too and overrides it.
        if (babySpecImpl.GetModifiedId().End(3) == "fry") {
          fryEat = babySpecImpl.animal.stats.eats.item;
        }
        if (babySpecImpl.animal.stages[0].growsIntoSpec != null) {
          var growsInto = Backbone.instance.store.allObjectSpecs[babySpecImpl.animal.stages[0].growsIntoSpec];
          if (growsInto != null && growsInto.GetModifiedId().End(3) == "fry") {
            fryEat = growsInto.animal.stats.eats.item;
          }
        }
      } catch (Exception) { }

      // Sticker: Get Fry Aqua
      try {
        ObjectSpec babySpecImpl = Backbone.instance.store.allObjectSpecs[babySpec];
        if (babySpecImpl.GetModifiedId().End(3) == "fry") {
          // The last aquascaping set with a positive requirement wins.
          foreach (var set in InfoBubbleComponents.Type.aquascapingDataSets) {
            if (set.GetReq(babySpecImpl.animal.stats, null) > 0) {
              fryAqua = set.type;
            }
          }
        }
        if (babySpecImpl.animal.stages[0].growsIntoSpec != null) {
          var growsInto = Backbone.instance.store.allObjectSpecs[babySpecImpl.animal.stages[0].growsIntoSpec];
          if (growsInto.GetModifiedId().End(3) == "fry") {
            foreach (var set in InfoBubbleComponents.Type.aquascapingDataSets) {
              if (set.GetReq(growsInto.animal.stats, null) > 0) {
                fryAqua = set.type;
              }
            }
          }
        }
      } catch (Exception) { }
    }

    public override void UpdateSearchTags(ObjectSpec spec) {
      if (ModInfo.IsBreederDLCInstalled()) {
        spec.AddSearchTag(SS.Get("searchBreeder"));
      }
    }

    public override int GetDifficulty() {
      return 0;
    }

    /// <summary>
    /// The icon number comes from the tooltip walk. Example: "breeder1" is blocked, "breeder6" is
    /// waiting on the chance roll.
    /// </summary>
    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      Model model = ModelThread.model;
      if (!model.IsBreedingPresent()) {
        return null;
      }
      // Growers skip the chain and get icon 7.
      if (o != null && !o.animal.IsFullyGrown()) {
        return new StickerData("breeder7", null, SS.Get("breedingStickerSpecNotFullyGrown"), 99);
      }
      int daysUntilNextBaby;
      string s = GetTooltip(o, spec, out daysUntilNextBaby);
      return new StickerData(o == null ? "breeder5" : "breeder" + daysUntilNextBaby, null, s, 99);
    }

    /// <summary>
    /// Appends one bullet per condition in the same order PreDaySummary tests them and stops at the
    /// first blocking one. number reports the stage: 1 blocked, 2 mate, 3 location, 4 pregnant, 5
    /// waiting, 6 rolling.
    /// </summary>
    string GetTooltip(ObjectData o, ObjectSpec spec, out int number) {
      StringBuilder s = new StringBuilder();
      if (o != null) {
        s.Append(SS.Get("breedingStickerObject"));
        // A pregnant animal shows only its pregnancy.
        if (liveBearer != null && liveBearer.IsPregnant(o)) {
          s.Append(liveBearer.GetTooltip(o));
          number = 4;
          return s.ToString();
        }
        // Only full health lets the chain continue, matching the health gate in PreDaySummary.
        if (o.animal.GetPercentageHealth() == 1) {
          s.Append(SS.Get("breedingCareRequirements").ColoriseText(posColor).NewLineBulletPoint());
        } else {
          s.Append(SS.Get("breedingCareRequirementsNotMet").ColoriseText(negColor).NewLineBulletPoint());
          number = 1;
          return s.ToString();
        }
      } else {
        s.Append(SS.Get("breedingStickerSpec"));
      }

      if (light != null) {
        s.Append(light.GetTooltip(o));
        if (light.EndHere(o)) {
          number = 1;
          return s.ToString();
        }
      }
      if (overheat != null) {
        s.Append(overheat.GetTooltip(o));
        if (overheat.EndHere(o)) {
          number = 1;
          return s.ToString();
        }
      }
      if (wq != null) {
        s.Append(wq.GetTooltip(o));
        if (wq.EndHere(o)) {
          number = 1;
          return s.ToString();
        }
      }
      // FindMate sets number itself; group spawning is only considered when there is no FindMate.
      if (findMate != null) {
        s.Append(findMate.GetTooltip(o, out number));
        if (findMate.EndHere(o)) {
          return s.ToString();
        }
      } else if (groupSpawner != null) {
        s.Append(groupSpawner.GetTooltip(o));
        if (groupSpawner.EndHere(o)) {
          number = 1;
          return s.ToString();
        }
      }
      if (lonePair != null) {
        s.Append(lonePair.GetTooltip(o));
        if (lonePair.EndHere(o)) {
          number = 1;
          return s.ToString();
        }
      }
      if (findLocation != null) {
        s.Append(findLocation.GetTooltip(o, out number));
      } else {
        s.Append(GetWaitToBreedTooltip(o, out number));
      }
      // Live bearing is described in the spec view only; objects reach it through the early
      // pregnant branch.
      if (liveBearer != null && o == null) {
        s.Append(liveBearer.GetTooltip(o));
      }
      // Fry
      if (o == null) {
        // Fry lines are spec-only and use the values cached by Load.
        if (fryEat != null) {
          ObjectSpec fryEatSpec = Backbone.instance.store.allObjectSpecs[fryEat];
          s.Append(SS.Get("breedingFryEatSpec", SS.Get(fryEat).ColoriseText(fryEatSpec.item.color)).NewLineBulletPoint());
        }
        if (fryAqua != null) {
          s.Append(SS.Get("breedingFryNeedsAquaSpec", SS.Get("aqua" + fryAqua), fryAqua).NewLineBulletPoint());
        }
      }
      // End fry

      return s.ToString();
    }

    /// <summary>
    /// Final stage without FindLocation. The spec view and cooldown give 5; a ready object gives 6
    /// with the daily chance.
    /// </summary>
    public string GetWaitToBreedTooltip(ObjectData o, out int number) {
      if (o == null) {
        number = 5;
        return SS.Get("breedingWaitSpec", groupSpawner != null ? SS.Get("breedingWaitGroupSpawnerAddOn") : string.Empty).NewLineBulletPoint();
      } else if (o.animal.autoBreedingData.daysUntilCanBreed > 0) {
        number = 5;
        return SS.Get("breedingFinished", o.animal.autoBreedingData.daysUntilCanBreed).NewLineBulletPoint();
      }
      number = 6;
      return SS.Get("breedingWaitNotMet", groupSpawner != null ? SS.Get("breedingWaitGroupSpawnerAddOn") : string.Empty, GetMainBreedChance(o).ToPercent()).NewLineBulletPoint();
    }

    /// <summary>
    /// Each group member above req adds 10 percent. Example: chance 0.2, req 3, count 5 gives 0.2 ×
    /// 1.2 = 0.24.
    /// </summary>
    private float GetMainBreedChance(ObjectData o) {
      if (groupSpawner != null) {
        return mainBreedChance * (1 + (0.1f * (groupSpawner.GetCount(o) - groupSpawner.req)));
      }

      return mainBreedChance;
    }

    /// <summary>
    /// Gate order matters: growth, breeding presence and arrival tick first, then a one-tick skip
    /// flag, then pregnancy, cooldown, health, conditions and the mate or group, and only then the
    /// roll.
    /// </summary>
    public override void PreDaySummary(ObjectData o) {
      if (!o.animal.IsFullyGrown() || !ModelThread.model.IsBreedingPresent() || o.animal.autoBreedingData.appearedOnTick == o.model.tickNumber) {
        return;
      }
      // Partners and group members set this so that a pair or group rolls once per day; it is
      // consumed here.
      if (o.animal.autoBreedingData.skipNextTick) {
        o.animal.autoBreedingData.skipNextTick = false;
        return;
      }
      // A pregnant live bearer only advances gestation and gives birth when WaitPregnant reports
      // done.
      if (liveBearer != null && liveBearer.IsPregnant(o)) {
        if (liveBearer.WaitPregnant(o)) {
          Spawn(o);
          liveBearer.SetNotPregnant(o);
          o.animal.autoBreedingData.daysUntilCanBreed = daysUntilCanBreedAgain;
        }
        return;
      }
      // Cooldown ticks down one per summary and blocks everything below.
      if (o.animal.autoBreedingData.daysUntilCanBreed > 0) {
        --o.animal.autoBreedingData.daysUntilCanBreed;
        return;
      }
      if (o.animal.GetPercentageHealth() < 1) {
        return;
      }
      if (light != null && !light.IsReady(o)) {
        return;
      }
      if (overheat != null && !overheat.IsReady(o)) {
        return;
      }
      if (wq != null && !wq.IsReady(o)) {
        return;
      }
      // Try returns true when it used this tick to search or pair, so breeding proceeds only with
      // a mate still present.
      if (findMate != null) {
        if (findMate.Try(o)) {
          return;
        }
      } else if (groupSpawner != null && !groupSpawner.IsReady(o)) {
        return;
      }
      if (lonePair != null && !lonePair.IsReady(o)) {
        return;
      }
      // Location breeders use the location chance instead of mainBreedChance.
      if (findLocation != null) {
        TryBreed(o, findLocation.GetChance(o));
      } else {
        TryBreed(o, GetMainBreedChance(o));
      }
    }

    /// <summary>
    /// On success a live bearer becomes pregnant, a group spawns in pairs, and a mated pair spawns
    /// once. On failure, the partners are told to skip their own roll.
    /// </summary>
    public void TryBreed(ObjectData o, float chance) {
      if (o.model.RandomRange(0f, 1f) < chance) {
        // The mate's mateUID is cleared, so only o carries the pregnancy.
        if (liveBearer != null) {
          liveBearer.SetPregnant(o);
          if (findMate != null) {
            try {
              var mo = o.model.GetObjectByUID(o.animal.autoBreedingData.mateUID);
              mo.animal.autoBreedingData.mateUID = 0;
              mo.animal.autoBreedingData.skipNextTick = true;//No double pregnancies
            } catch (Exception) {
              Debug.LogError("Error: {0}. Could not reset partner's mateUID. Either it didn't exist or wasn't an animal.".Insert(o));
            }
          }
        } else {
          if (groupSpawner != null) {
            bool spawnPhase = false;
            ObjectData spawnWith = null;
            bool foundLocationSpace = false;
            // The criteria do not exclude o, so o is among the members. Consecutive members pair
            // up and each pair spawns one baby, so 5 members give 2 babies. Spawning stops once
            // FindLocation reports no more space, but every member still gets the cooldown.
            foreach (ObjectData child in o.hosting.hostObject.hosting.GetObjectsHostedOnMe().Where(GroupSpawner.OthersCriteria(o)).ToList()) {
              if (!foundLocationSpace) {
                if (spawnPhase) {
                  Spawn(child, spawnWith.uid);
                  spawnPhase = false;
                  if (findLocation != null && !findLocation.IsSpaceForAnotherBaby(o)) {
                    foundLocationSpace = true;
                  }
                } else {
                  spawnPhase = true;
                  spawnWith = child;
                }
              }
              child.animal.autoBreedingData.daysUntilCanBreed = daysUntilCanBreedAgain;
              child.animal.autoBreedingData.skipNextTick = true;
            }
            o.animal.autoBreedingData.skipNextTick = false;// Otherwise this one would get skipped
          } else if (findMate != null) {
            Spawn(o);
            // By default only the laying animal spawns, then gets old.
            o.animal.autoBreedingData.daysUntilCanBreed = daysUntilCanBreedAgain;
            try {
              // Wrapped in try because the mate uid may no longer resolve to an animal.
              o.model.GetObjectByUID(o.animal.autoBreedingData.mateUID).animal.autoBreedingData.daysUntilCanBreed = daysUntilCanBreedAgain + 1;// Plus one to counter sequential resetting at the start of the next day
            } catch (Exception) {
              Debug.LogError("Error: {0}. Could not reset partner's daysUntilCanBreed. Either it didn't exist or wasn't an animal.".Insert(o));
            }
          }
        }
      } else {
        // After a failed group roll, ready members skip their own roll so the group rolls once per
        // day.
        if (groupSpawner != null) {
          foreach (ObjectData child in o.hosting.hostObject.hosting.GetObjectsHostedOnMe().Where(child => child.specId == o.specId && child != o && child.animal.autoBreedingData.daysUntilCanBreed == 0)) {
            child.animal.autoBreedingData.skipNextTick = true;
          }
        } else if (findMate != null) {
          try {
            var mo = o.model.GetObjectByUID(o.animal.autoBreedingData.mateUID);
            mo.animal.autoBreedingData.skipNextTick = true;//No double-chance for laying
          } catch (Exception) {
            Debug.LogError("Error: {0}. Could not make partner skip it's breed check. Either it didn't exist or wasn't an animal.".Insert(o));
          }
        }
      }
    }

    /// <summary>
    /// Uses the stored mate as the second parent.
    /// </summary>
    void Spawn(ObjectData o) {
      Spawn(o, o.animal.autoBreedingData.mateUID);
    }

    /// <summary>
    /// Registers both parents and the baby with the breeding manager, creates the baby on o's host,
    /// and records the relationship, unlocks and log. A null babySpec does nothing.
    /// </summary>
    void Spawn(ObjectData o, int f) {
      if (babySpec != null) {
        var aData = o.model.playerData.autoBreedingManager.AddParent(o);
        var bData = o.model.playerData.autoBreedingManager.AddParent(f);
        ObjectSpec os = Backbone.instance.store.allObjectSpecs[babySpec];
        ObjectData baby = o.model.CreatePlaceableOnHostDirect(o.hosting.hostObject, os, true);
        var cData = o.model.playerData.autoBreedingManager.AddParent(baby);
        if (os.nameSelf) {
          baby.animal.NameSelf();
        }
        o.model.playerData.autoBreedingManager.RegisterRelationships(cData, aData, bData);
        ModelThread.model.playerData.unlockableManager.UnlockTags(os);
        o.model.playerData.logManager.LogSpawn(o, bData.autoName, baby);
      }
    }

    /// <summary>
    /// True when a grown animal is blocked by a condition the player can change. Mate and group
    /// blocks defer to their own IsProblem.
    /// </summary>
    internal bool IsProblem(ObjectData o) {
      if (!o.animal.IsFullyGrown()) {
        return false;
      }
      if (!ModelThread.model.IsBreedingPresent()) {
        return false;
      }
      if (light != null && light.EndHere(o)) {
        return true;
      }
      if (overheat != null && overheat.EndHere(o)) {
        return true;
      }
      if (wq != null && wq.EndHere(o)) {
        return true;
      }
      if (findMate != null) {
        if (findMate.EndHere(o)) {
          return findMate.IsProblem(o);
        }
      } else if (groupSpawner != null && groupSpawner.EndHere(o)) {
        return groupSpawner.IsProblem(o);
      }
      if (lonePair != null && lonePair.EndHere(o)) {
        return true;
      }
      if (findLocation != null && findLocation.IsProblem(o)) {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Pair breeding. Each day an unpaired animal may pick a random eligible partner, with a chance
    /// that rises with the number of candidates.
    /// </summary>
    public class FindMate {
      public float baseChance;
      public float eachAdditionalChance = 0.1f;

      /// <summary>
      /// Returns false only when o already has a mate still on the host, which lets the caller roll
      /// to breed. Every other path returns true so the caller stops for this tick.
      /// </summary>
      public bool Try(ObjectData o) {
        BreedingData oData = o.animal.autoBreedingData;
        if (oData.mateUID != 0 && CheckStillAround(o)) {
          return false;
        }
        oData.mateUID = 0;
        // Candidate count from OthersCriteria; none means nothing to do this tick.
        int count = o.hosting.hostObject.hosting.GetObjectsHostedOnMe().Count(OthersCriteria(o));
        if (count < 1) {
          return true;
        }
        // Example: base 0.1, each 0.1, 3 candidates give 0.1 × 1.1² = 0.121.
        float chance = baseChance * Mathf.Pow(eachAdditionalChance + 1, count - 1);
        if (chance < 0) {
          Debug.LogError("Error: {0}. FindMate.Try() chance was less than 0.".Insert(o));
          return true;
        }
        if (o.model.RandomRange(0f, 1f) < chance) {
          // Pairs both ways so the partner sees the same mate.
          int i = o.model.RandomRange(0, count);
          ObjectData theOther = o.hosting.hostObject.hosting.GetObjectsHostedOnMe().Where(OthersCriteria(o)).ElementAt(i);
          oData.mateUID = theOther.uid;
          BreedingData theOtherData = theOther.animal.autoBreedingData;
          theOtherData.mateUID = o.uid;
          theOtherData.skipNextTick = true;//Other one does not need to go through their chance for laying since we've already calculated it.
        }
        return true;
      }

      /// <summary>
      /// Always reports stage 2 unless no candidate exists, which gives 1. On cooldown it adds
      /// nothing.
      /// </summary>
      public string GetTooltip(ObjectData o, out int number) {
        number = 2;
        if (o == null) {
          return SS.Get("breedingFindMateSpec").NewLineBulletPoint();
        }
        if (o.animal.autoBreedingData.mateUID != 0 && CheckStillAround(o)) {
          return SS.Get("breedingFindMate", o.model.GetObjectByUID(o.animal.autoBreedingData.mateUID).name).ColoriseText(posColor).NewLineBulletPoint();
        }
        if (o.animal.autoBreedingData.daysUntilCanBreed > 0) {
          return string.Empty;
        }
        int count = o.hosting.hostObject.hosting.GetObjectsHostedOnMe().Count(OthersCriteria(o));
        if (count >= 1) {
          float chance = Mathf.Clamp01(baseChance * Mathf.Pow(eachAdditionalChance + 1, count - 1));
          return SS.Get("breedingFindMateNotMet", count, chance.ToPercent()).NewLineBulletPoint();
        }
        number = 1;
        return SS.Get("breedingFindMateImpossible").ColoriseText(negColor).NewLineBulletPoint();
      }

      internal bool EndHere(ObjectData o) {
        return o != null && o.animal.autoBreedingData.daysUntilCanBreed == 0 && (o.animal.breedingData.mateUID == 0 || !CheckStillAround(o));
      }

      /// <summary>
      /// A mate counts only while hosted on the same host as o.
      /// </summary>
      static bool CheckStillAround(ObjectData o) {
        if (o.hosting.hostObject.hosting.GetObjectsHostedOnMe().FirstOrDefault(child => { return child.uid == o.animal.autoBreedingData.mateUID; }) == null) {
          return false;
        }
        return true;
      }

      /// <summary>
      /// Eligible partners share o's spec, are not o, are fully grown, are unpaired or have a mate
      /// that left, are off cooldown, and did not appear this tick.
      /// </summary>
      static Func<ObjectData, bool> OthersCriteria(ObjectData o) {

        return child => {
          if (child.specId == o.specId && child != o && child.animal.IsFullyGrown()) {
            var cdata = child.animal.autoBreedingData;
            if (cdata.mateUID == 0 || !CheckStillAround(child)) {
              if (cdata.daysUntilCanBreed == 0) {
                return cdata.appearedOnTick != o.model.tickNumber;
              }
            }
          }
          return false;
        };
      }

      /// <summary>
      /// A problem only when no eligible partner exists at all.
      /// </summary>
      public bool IsProblem(ObjectData o) {
        return o.hosting.hostObject.hosting.GetObjectsHostedOnMe().Count(OthersCriteria(o)) == 0;
      }
    }

    /// <summary>
    /// Breeding needs free aquascaping of type. Free means the tank's supply minus what likers
    /// already claim.
    /// </summary>
    public class FindLocation {
      public string type;
      public float baseChance;
      public float eachAdditionalChance;

      /// <summary>
      /// When eachAdditionalChance is 0 it is derived as round(baseChance / 0.05 × rareness ×
      /// parameter) / 100. Example: 0.1 with rareness 2 and parameter 3 gives 0.12.
      /// </summary>
      public void Load(ObjectSpec spec) {
        if (eachAdditionalChance == 0) {
          eachAdditionalChance = Mathf.RoundToInt(baseChance / 0.05f * Parameters.values.aquascapingRareness[type] * Parameters.values.eachAdditionalLocationBreedingChance) / 100f;
        }
      }

      public float GetChance(ObjectData o) {
        // Example: supply 4, occupied 1, base 0.3, each 0.05 give 3 free and a chance of 0.3 + 2 ×
        // 0.05 = 0.4.
        int occupied = GetOccupiedCount(o);
        int count = Mathf.Max(GetCount(o) - occupied, 0);
        if (count < 1) {
          return 0;
        }
        float chance = Mathf.Clamp01(baseChance + (count - 1) * eachAdditionalChance);
        if (chance < 0) {
          Debug.LogError("Error: {0}. FindLocation.Try() chance was less than 0.".Insert(o));
          return 0;
        }
        return chance;
      }

      /// <summary>
      /// Supply: each hosted object's GetHowMany for the matching aquascaping set. An unknown type
      /// logs and gives 0.
      /// </summary>
      private int GetCount(ObjectData o) {
        foreach (var set in InfoBubbleComponents.Type.aquascapingDataSets) {
          if (this.type == set.type) {
            return o.hosting.hostObject.hosting.GetObjectsHostedOnMe().Sum(child => set.GetHowMany(child.Get<AnimalStats>(Events.GetAnimalStats), child));
          }
        }
        Debug.LogError("Error: {0}. GetCount() 'type' was not recognised.".Insert(o));
        return 0;
      }

      /// <summary>
      /// Demand: each hosted object's GetReq for the same set, so likers occupy the supply.
      /// </summary>
      private int GetOccupiedCount(ObjectData o) {
        foreach (var set in InfoBubbleComponents.Type.aquascapingDataSets) {
          if (this.type == set.type) {
            return o.hosting.hostObject.hosting.GetObjectsHostedOnMe().Sum(child => set.GetReq(child.Get<AnimalStats>(Events.GetAnimalStats), child));
          }
        }
        Debug.LogError("Error: {0}. GetCount() 'type' was not recognised.".Insert(o));
        return 0;
      }

      public string GetTooltip(ObjectData o, out int number) {
        if (o == null) {
          number = 5;
          return SS.Get("breedingFindLocationSpec", SS.Get("aqua" + type), type, GetAvailabilityInsert(type)).NewLineBulletPoint();
        }
        if (o.animal.autoBreedingData.daysUntilCanBreed > 0) {
          number = 5;
          return SS.Get("breedingFinished", o.animal.autoBreedingData.daysUntilCanBreed).NewLineBulletPoint();
        }
        number = 3;
        int occupied = GetOccupiedCount(o);
        int count = GetCount(o);
        // Occupied is clamped to supply before computing free spots, so the shown figures never go
        // negative.
        occupied = Mathf.Min(occupied, count);
        count = Mathf.Max(GetCount(o) - occupied, 0);
        if (count >= 1) {
          float chance = Mathf.Clamp01(baseChance + (count - 1) * eachAdditionalChance);
          return SS.Get("breedingFindLocationNotMet", SS.Get("aqua" + type), type, count, occupied > 0 ? SS.Get("breedingFindLocationOccupied", occupied, type) : string.Empty, chance.ToPercent()).NewLineBulletPoint();
        }
        // Stage 3 "waiting" when all supply is taken; stage 1 only when there is none at all.
        if (occupied > 0) {
          return SS.Get("breedingFindLocationWaiting", SS.Get("aqua" + type), type, occupied > 0 ? SS.Get("breedingFindLocationOccupied", occupied, type) : string.Empty).ColoriseText(negColor).NewLineBulletPoint();
        }
        number = 1;
        return SS.Get("breedingFindLocationImpossible", SS.Get("aqua" + type), type, GetAvailabilityInsert(type)).ColoriseText(negColor).NewLineBulletPoint();
      }

      /// <summary>
      /// rank 0 means not available, -1 means merchant or trade only. Otherwise the hint is empty
      /// once rankNumber + 1 reaches rank.
      /// </summary>
      string GetAvailabilityInsert(string type) {
        if (ModelThread.model.unlockedAtRankByAquascaping.TryGetValue(type, out int rank)) {
          if (rank == 0) {
            return SS.Get("breedingFindLocationNotAvailableInThisScenario");
          }
          if (rank == -1) {
            return SS.Get("breedingFindLocationAvailableViaMerchantOrTradeInThisScenario");
          }
          if (ModelThread.model.playerData.resources.rankNumber + 1 >= rank) {
            return string.Empty;
          }
          return SS.Get("breedingFindLocationAvailableAtRank", rank);
        }
        return string.Empty;
      }

      /// <summary>
      /// Used by group spawning to stop once free supply runs out.
      /// </summary>
      internal bool IsSpaceForAnotherBaby(ObjectData o) {
        return GetOccupiedCount(o) < GetCount(o);
      }

      public bool IsProblem(ObjectData o) {
        return GetCount(o) == 0;
      }
    }

    /// <summary>
    /// Group breeding. Needs at least req ready members of the species, counting o itself.
    /// </summary>
    public class GroupSpawner {
      public int req;

      public bool IsReady(ObjectData o) {
        return GetCount(o) >= req;
      }

      public int GetCount(ObjectData o) {
        return o.hosting.hostObject.hosting.GetObjectsHostedOnMe().Count(OthersCriteria(o));
      }

      /// <summary>
      /// No child != o test, so o counts toward req. Example: req 3 means o and two others.
      /// </summary>
      public static Func<ObjectData, bool> OthersCriteria(ObjectData o) {
        return child => (child.specId == o.specId)
          && child.animal.IsFullyGrown()
          && child.animal.autoBreedingData.daysUntilCanBreed == 0
          && child.animal.autoBreedingData.appearedOnTick != o.model.tickNumber;
      }

      public string GetTooltip(ObjectData o) {
        if (o == null) {
          return SS.Get("breedingGroupSpawnerSpec", req).NewLineBulletPoint();
        }
        if (o.animal.autoBreedingData.daysUntilCanBreed > 0) {
          return string.Empty;
        }
        int count = GetCount(o);
        if (count >= req) {
          return SS.Get("breedingGroupSpawner", count, req).ColoriseText(posColor).NewLineBulletPoint();
        }
        return SS.Get("breedingGroupSpawnerNotMet", count, req).ColoriseText(negColor).NewLineBulletPoint();
      }

      internal bool EndHere(ObjectData o) {
        return o != null && o.animal.autoBreedingData.daysUntilCanBreed == 0 && !IsReady(o);
      }

      public bool IsProblem(ObjectData o) {
        return !IsReady(o);
      }
    }

    /// <summary>
    /// Breeding needs host lighting of at least value.
    /// </summary>
    public class NeedsLights {
      public int value;

      public bool IsReady(ObjectData o) {
        return GetCount(o) >= value;
      }

      public int GetCount(ObjectData o) {
        return o.hosting.hostObject.tank.GetLighting();
      }

      public string GetTooltip(ObjectData o) {
        if (o == null) {
          return SS.Get("breedingNeedsLightsSpec", value).NewLineBulletPoint();
        }
        if (o.animal.autoBreedingData.daysUntilCanBreed > 0) {
          return string.Empty;
        }
        int count = GetCount(o);
        if (count >= value) {
          return SS.Get("breedingNeedsLights", count, value).ColoriseText(posColor).NewLineBulletPoint();
        }
        return SS.Get("breedingNeedsLightsNotMet", count, value).ColoriseText(negColor).NewLineBulletPoint();
      }

      internal bool EndHere(ObjectData o) {
        return o != null && o.animal.autoBreedingData.daysUntilCanBreed == 0 && !IsReady(o);
      }
    }

    /// <summary>
    /// Breeding needs heating beyond the pool volume by value.
    /// </summary>
    public class Overheat {
      public float value;

      public bool IsReady(ObjectData o) {
        GetCount(o, out int heatChill, out int req);
        return heatChill >= req;
      }

      /// <summary>
      /// Example: volume 100 with value 0.2 needs heatChill 120; negative heatChill counts as 0.
      /// </summary>
      public void GetCount(ObjectData o, out int heatChill, out int req) {
        var sp = o.model.systemManager.GetNode(o.hosting.hostObject).systemPool;
        heatChill = Mathf.Max(0, sp.heatChill);
        req = Mathf.RoundToInt(sp.volume * (1 + value));
      }

      public string GetTooltip(ObjectData o) {
        if (o == null) {
          return SS.Get("breedingOverheatSpec", value.ToPercent()).NewLineBulletPoint();
        }
        if (o.animal.autoBreedingData.daysUntilCanBreed > 0) {
          return string.Empty;
        }
        GetCount(o, out int heatChill, out int req);
        if (heatChill >= req) {
          return SS.Get("breedingOverheat", value.ToPercent(), heatChill, req).ColoriseText(posColor).NewLineBulletPoint();
        }
        return SS.Get("breedingOverheatNotMet", value.ToPercent(), heatChill, req).ColoriseText(negColor).NewLineBulletPoint();
      }

      internal bool EndHere(ObjectData o) {
        return o != null && o.animal.autoBreedingData.daysUntilCanBreed == 0 && !IsReady(o);
      }
    }

    /// <summary>
    /// Breeding needs water quality of at least value percent.
    /// </summary>
    public class NeedsWQ {
      public int value;

      public bool IsReady(ObjectData o) {
        return GetCount(o) >= value;
      }

      public int GetCount(ObjectData o) {
        return o.model.systemManager.GetWaterQualityOfTank(o.hosting.hostObject);
      }

      public string GetTooltip(ObjectData o) {
        if (o == null) {
          return SS.Get("breedingWQSpec", (value + "%").ColoriseText(WaterQuality.WaterQualityColor)).NewLineBulletPoint();
        }
        if (o.animal.autoBreedingData.daysUntilCanBreed > 0) {
          return string.Empty;
        }
        int count = GetCount(o);
        if (count >= value) {
          return SS.Get("breedingWQ", count, value + "%").ColoriseText(posColor).NewLineBulletPoint();
        }
        return SS.Get("breedingWQNotMet", count, value + "%").ColoriseText(negColor).NewLineBulletPoint();
      }

      internal bool EndHere(ObjectData o) {
        return o != null && o.animal.autoBreedingData.daysUntilCanBreed == 0 && !IsReady(o);
      }
    }

    /// <summary>
    /// Breeding needs no other fish on the host besides o and its mate.
    /// </summary>
    public class LonePair {


      public bool IsReady(ObjectData o) {
        // Any animal with isFish that is neither o nor its mate blocks breeding.
        return GetOtherHostedObjects(o).FirstOrDefault(other => other.animal != null && other != o && other.uid != o.animal.autoBreedingData.mateUID && CheckSatisfies(other, stats => stats.isFish != null)) == null;
      }

      public string GetTooltip(ObjectData o) {
        if (o == null) {
          return SS.Get("breedingLonePairSpec").NewLineBulletPoint();
        }
        if (o.animal.autoBreedingData.daysUntilCanBreed > 0) {
          return string.Empty;
        }
        if (IsReady(o)) {
          return SS.Get("breedingLonePair").ColoriseText(posColor).NewLineBulletPoint();
        }
        return SS.Get("breedingLonePairNotMet").ColoriseText(negColor).NewLineBulletPoint();
      }

      internal bool EndHere(ObjectData o) {
        return o != null && o.animal.autoBreedingData.daysUntilCanBreed == 0 && !IsReady(o);
      }
    }

    /// <summary>
    /// Gestation countdown stored in autoBreedingData.pregnant; 0 means not pregnant.
    /// </summary>
    public class LiveBearer {
      public int gestationDays;

      /// <summary>
      /// Returns true when the counter is at 1. Example: gestationDays 3 gives birth on the third
      /// summary after conception. Each earlier day risks loss unless the animal is a quest item or
      /// cannot die.
      /// </summary>
      public bool WaitPregnant(ObjectData o) {
        if (o.animal.autoBreedingData.pregnant == 0) {
          Debug.LogError("Error: {0}. GiveBirth() called but wasn't pregnant.".Insert(o));
          return false;
        }
        if (o.animal.autoBreedingData.pregnant > 1) {
          --o.animal.autoBreedingData.pregnant;
          float chances = GetPregnantLossChance(o);
          if (o.model.RandomRange(0f, 1f) < chances) {
            if (!o.questItem && !o.animal.cannotDie) {
              o.animal.autoBreedingData.pregnant = 0;
              o.model.playerData.logManager.LogPregnancyLoss(o, o.animal.GetWorstProblem());
            }
          }
          return false;
        }
        return true;
      }

      /// <summary>
      /// Healthy mothers never lose the pregnancy. Example: health 0.8 with global death chance 0.1
      /// gives 0.2 × 0.3 × the multiplier.
      /// </summary>
      private float GetPregnantLossChance(ObjectData o) {
        return Mathf.Clamp01((1 - o.animal.GetPercentageHealth()) * (o.model.gameParameters.GetGlobalDeathChance() + 0.2f) * Parameters.values.pregnantLossMultiplier);
      }

      public bool IsPregnant(ObjectData o) {
        return o.animal.autoBreedingData.pregnant >= 1;
      }

      /// <summary>
      /// Records the mate as a parent at conception, so the birth can refer to it.
      /// </summary>
      public void SetPregnant(ObjectData o) {
        o.animal.autoBreedingData.pregnant = gestationDays;
        o.model.playerData.autoBreedingManager.AddParent(o.animal.autoBreedingData.mateUID);
        o.model.playerData.logManager.LogAnimalPregnant(o);
      }

      public void SetNotPregnant(ObjectData o) {
        o.animal.autoBreedingData.mateUID = 0;
        o.animal.autoBreedingData.pregnant = 0;
      }

      /// <summary>
      /// Loss chance is coloured from positive at 0 through mid to negative at 30 percent.
      /// </summary>
      public string GetTooltip(ObjectData o) {
        if (o == null) {
          return SS.Get("breedingPregnantSpec", gestationDays).NewLineBulletPoint();
        }
        int percent = Mathf.RoundToInt(GetPregnantLossChance(o) * 100);
        return SS.Get("breedingPregnant", o.animal.autoBreedingData.pregnant, o.model.playerData.autoBreedingManager.GetParentData(o.animal.autoBreedingData.mateUID)?.autoName, SS.Get(o.GetSpec().animal.stats.breeder.babySpec)).ColoriseText(posColor).NewLineBulletPoint() + SS.Get("breedingPregnant2", percent, ExtensionMethods.GetColorFromRange(percent, negColor, 30, midColor, 0, posColor, true).ToHex()).NewLineBulletPoint();
      }
    }
  }

  /// <summary>
  /// Colour and pattern variants for bred animals. Indices stored per animal by the breeding
  /// manager map to hue and pattern codes.
  /// </summary>
  public class Hybridiser : CareRequirement {
    public string[] patterns;
    public float[] hues;
    public float[] desaturation;
    public string[] hueCodes;
    public string[] patternCodes;
    public int extraVersionPrestige;

    /// <summary>
    /// Set only in UpdateSearchTags when the breeder DLC is installed, and used for display names
    /// and ids.
    /// </summary>
    string specId;

    public override void UpdateSearchTags(ObjectSpec spec) {
      if (ModInfo.IsBreederDLCInstalled()) {
        spec.AddSearchTag(SS.Get("searchHybridiser"));
        this.specId = spec.id;
      }
    }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      Model model = ModelThread.model;
      if (!model.IsBreedingPresent()) {
        return null;
      }
      return new StickerData("hybrid", null, GetHybridTooltip(o), 98);
    }

    /// <summary>
    /// Adds the object's own variant when it has parent data, then notes which mutations the spec
    /// allows.
    /// </summary>
    private string GetHybridTooltip(ObjectData o) {
      StringBuilder s = new StringBuilder(SS.Get("hybridSticker", SS.Get(GetColorPatternCode())));
      // Object
      if (o != null) {
        if (o.model.playerData.autoBreedingManager.TryGetParentData(o.uid, out Breeding.ParentData p)) {
          s.Append(SS.Get("hybridStickerObject", GetDisplayName(p.hue, p.pattern)));
        }
      }
      // Spec
      s.Append(SS.Get("hybridStickerNotesTitle"));
      if (hues.Length > 1) {
        s.Append(SS.Get("hybridStickerColorMutation"));
        if (patterns.Length > 1) {
          s.Append(SS.Get("hybridStickerColorAndPatternMutation"));
        }
      } else {
        if (patterns.Length > 1) {
          s.Append(SS.Get("hybridStickerPatternOnlyMutation"));
        }
      }

      return s.ToString();
    }

    /// <summary>
    /// One hue means pattern only, one pattern means colour only; one of each reads as pattern
    /// only.
    /// </summary>
    private string GetColorPatternCode() {
      if (this.hues.Length == 1) {
        return "hybridStickerPatternOnly";
      }
      if (this.patterns.Length == 1) {
        return "hybridStickerColorOnly";
      }
      return "hybridStickerColorAndPattern";
    }

    public override int GetDifficulty() {
      return 0;
    }

    /// <summary>
    /// Indices wrap by modulo. Example: index 4 with 3 hue codes uses code 1.
    /// </summary>
    internal string GetDisplayName(int hueIndex, int patternIndex) {
      string hueId = hueCodes[hueIndex % hueCodes.Length];
      string patternId = patternCodes[patternIndex % patternCodes.Length];
      return SS.Get("hybridCode", SS.Get(this.specId), hueId != null ? SS.Get(hueId) : string.Empty, patternId != null ? SS.Get(patternId) : string.Empty);
    }

    /// <summary>
    /// Only non-default variants get the "spec,hueH,patternP" id; others keep the modified id.
    /// </summary>
    internal string GetDisplayId(ObjectData o) {
      if (o.model.playerData.autoBreedingManager.TryGetParentData(o.uid, out Breeding.ParentData parentData)) {
        if (parentData.hue != 0 || parentData.pattern != 0) {
          return "{0},hue{1},pattern{2}".Insert(specId, parentData.hue, parentData.pattern);
        }
      }
      return o.GetModifiedId();
    }
  }

  /// <summary>
  /// A brood of babies whose numberRemaining shrinks each day by survival rolls based on health.
  /// </summary>
  public class Baby : CareRequirement {
    public float dailySurvivalRate;
    /// <summary>
    /// Copied from the owning AnimalStats in Load, so this requirement's bonus scales like the
    /// others.
    /// </summary>
    float sensitivity;

    public override bool cannotBeCauseOfDeath { get { return true; } }

    /// <summary>
    /// Reads sensitivity through the spec's stats, so GetSensitivity caches it on first use.
    /// </summary>
    public override void Load(ObjectSpec spec) {
      if (spec.animal == null) {
        Debug.LogError("Error: Cannot give a 'baby' stat to a non-animal.");
      }
      sensitivity = spec.Get<AnimalStats>(EventsSpec.GetAnimalStats).GetSensitivity();
    }

    /// <summary>
    /// Example: rate 0.9 with modifier 0 gives -0.1 × sensitivity. The returned 1 for a non-animal
    /// is only reached after logging.
    /// </summary>
    public override float GetBonus(ObjectData o) {
      if (!ModelThread.model.IsBreedingPresent()) {
        return 0;
      }
      if (o.animal == null) {
        Debug.LogError("Error: Non-animal {0} should not have a 'baby' stat.".Insert(o.specId));
        return 1;
      }
      return (GetDailySurvivalRate() - 1) * sensitivity;
    }

    public override void PreDaySummary(ObjectData o) {
      if (!ModelThread.model.IsBreedingPresent()) {
        return;
      }
      if (o.animal == null) {
        Debug.LogError("Error: Non-animal {0} should not have a 'baby' stat.".Insert(o.specId));
        return;
      }
      // New babies skip their first summary.
      if (o.animal.newToday) {
        return;
      }
      // When no baby survives, the brood logs its worst problem and removes itself.
      o.animal.autoBreedingData.numberRemaining = RemainingAfterSurvival(o);
      if (o.animal.autoBreedingData.numberRemaining <= 0) {
        o.model.playerData.logManager.LogDeath(o, GetWorstProblem(o));
        o.model.RemoveObject(o);
      }
    }

    public float GetDailySurvivalRate() {
      return dailySurvivalRate + ModelThread.model.gameParameters.GetBreedingSurvivalModifier();
    }

    int RemainingAfterSurvival(ObjectData o) {
      return GetSurvivingNumber(o.animal.autoBreedingData.numberRemaining, GetSurvivalRate(o), o.model.RandomRange);
    }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      if (!ModelThread.model.IsBreedingPresent()) {
        return null;
      }
      if (spec.animal == null) {
        Debug.LogError("Error: Non-animal {0} should not have a 'baby' stat.".Insert(spec.id));
        return null;
      }
      return o == null ? new StickerData("survival", GetDailySurvivalRate().ToPercent(), GetTooltip(o, spec), 100) : new StickerData("survival", GetSurvivalRate(o).ToPercent(), GetTooltip(o, spec), 100);
    }

    public override int GetDifficulty() {
      return 4;
    }

    float GetSurvivalRate(ObjectData o) {
      return o.animal.GetPercentageHealth();
    }

    string GetWorstProblem(ObjectData o) {
      return o.animal.GetWorstProblem();
    }

    /// <summary>
    /// Lists each other requirement's effect as a percent, with GetBonusString lines labelled and
    /// the rest summed into one negative and one positive line.
    /// </summary>
    string GetTooltip(ObjectData o, ObjectSpec spec) {
      if (o == null) {
        return SS.Get("breedingBabyTooltipSpec", GetDailySurvivalRate().ToPercent());
      }
      StringBuilder s = new StringBuilder(SS.Get("breedingBabyTooltipObject", GetDailySurvivalRate().ToPercent()));
      s.Append("\n");
      bool some = false;
      float pos = 0;
      float neg = 0;
      foreach (CareRequirement stat in o.animal.GetAnimalStats().GetEnumerableCareRequirements()) {
        if (stat.GetType() == typeof(Baby) || stat.GetType() == typeof(NumberOfBabies)) {
          continue;
        }
        // Undoes sensitivity and rounds to whole percent. Example: -0.3 at sensitivity 0.5 shows
        // -60%.
        float bonus = Mathf.Clamp(Mathf.RoundToInt(stat.GetBonus(o) * 100 / sensitivity) / 100f, -1, 1);
        if (bonus != 0) {
          string bonusString = stat.GetBonusString(o);
          if (bonusString != null) {
            s.Append(("\n" + bonus.ToPercentWithSign() + "<indent=13em>:</indent><indent=15em>" + bonusString + "</indent>").ColoriseText(bonus < 0 ? negColor : posColor));
          } else {
            if (bonus < 0) {
              neg += bonus;
            } else {
              pos += bonus;
            }
          }
          some = true;
        }
      }
      if (neg < 0) {
        s.Append(("\n" + neg.ToPercentWithSign() + "<indent=13em>:</indent><indent=15em>" + SS.Get("breedingOtherCareRequirementsNotMet") + "</indent>").ColoriseText(negColor));
      }
      if (pos > 0) {
        s.Append(("\n" + pos.ToPercentWithSign() + "<indent=13em>:</indent><indent=15em>" + SS.Get("breedingOtherCareRequirements") + "</indent>").ColoriseText(posColor));
      }
      if (!some) {
        s.Append("\n");
        s.Append(SS.Get("noneBreeding"));
      }
      s.Append("\n\n");
      s.Append(SS.Get("finalSurvivalRate", GetSurvivalRate(o).ToPercent()));
      return s.ToString();
    }

    /// <summary>
    /// Keeps floor(count × health), then adds one more with a chance equal to the leftover
    /// fraction. Example: 10 at 0.75 keeps 7; carry is 0.1 and the step is 0.05, so an 8th survives
    /// half the time.
    /// </summary>
    internal static int GetSurvivingNumber(int originalNumberRemaining, float percentageHealth, Func<float, float, float> randomRange) {
      int number = (int)(originalNumberRemaining * percentageHealth);
      float stepSizeForCalc = (float)number / originalNumberRemaining;
      float percentageHealthStepSizeForCalc = percentageHealth - stepSizeForCalc;
      float caryOverForCalc = (number + 1f) / originalNumberRemaining - stepSizeForCalc;
      if (randomRange(0, caryOverForCalc) < percentageHealthStepSizeForCalc) {
        ++number;
      }
      return number;
    }
  }

  /// <summary>
  /// Sets brood size on creation and shows it.
  /// </summary>
  public class NumberOfBabies : CareRequirement {
    public int min;
    public int max;

    public override void OnCreate(ObjectData o) {
      if (!ModelThread.model.IsBreedingPresent()) {
        return;
      }
      // Leaves the count unchanged unless min and max are both set and ordered; max + 1 is passed
      // as the upper bound.
      if (min != 0 && max != 0 && max >= min) {
        o.animal.autoBreedingData.numberRemaining = o.model.RandomRange(min, max + 1);
      }
    }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      if (!ModelThread.model.IsBreedingPresent()) {
        return null;
      }
      if (o != null) {
        var parentData = o.model.playerData.autoBreedingManager.GetParentData(o.uid);
        // The object view adds the parents' names when the breeding manager knows them.
        return new StickerData("baby", o.animal.autoBreedingData.numberRemaining, SS.Get("breedingNumberOfBabiesTooltipObject", o.animal.autoBreedingData.numberRemaining) + (parentData != null ? SS.Get("breedingNumberOfBabiesTooltipParents", parentData.GetParentNameA(), parentData.GetParentNameB()) : string.Empty), 100);
      }
      return new StickerData("baby", "{0}-{1}".Insert(min, max), SS.Get("breedingNumberOfBabiesTooltipSpec", min, max), 100);
    }

    public override int GetDifficulty() {
      return 0;
    }
  }

  /// <summary>
  /// A data-named penalty applied while neither parent shares the host.
  /// </summary>
  public class NeedsParent : CareRequirement {

    public string code;
    public float effect;
    string sticker;
    string stickerNotMet;

    public override string notMetCode { get { return stickerNotMet; } }

    /// <summary>
    /// Builds the sticker keys from code; notMetCode reads them, so it is null until Load.
    /// </summary>
    public override void Load(ObjectSpec spec) {
      sticker = code + "Sticker";
      stickerNotMet = sticker + "NotMet";
    }

    /// <summary>
    /// effect is applied as is, so a positive effect would also count as met.
    /// </summary>
    public override float GetBonus(ObjectData o) {
      if (IsWithParents(o)) {
        return 0;
      }
      return effect;
    }

    /// <summary>
    /// Objects without parent data, such as non-bred animals, always count as with parents.
    /// </summary>
    public bool IsWithParents(ObjectData o) {
      var genepool = o.model.playerData.autoBreedingManager.GetParentData(o.uid);
      if (genepool == null) {
        // Not a baby, factories, composites, etc.
        return true;
      }
      int pA = genepool.parentA;
      int pB = genepool.parentB;
      return GetOtherHostedObjects(o).FirstOrDefault(other => other.uid == pA || other.uid == pB) != null;
    }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      if (!ModelThread.model.IsBreedingPresent()) {
        return null;
      }
      return GetStickerShowOnly(o, code, Show, ShowIf, sticker, 56, negColor);
    }

    string Show(ObjectData o) {
      if (!IsWithParents(o)) {
        return "x".ColoriseText(negColor);
      }
      return null;
    }

    public override bool IsFullyMet(ObjectData o) {
      return GetBonus(o) >= 0;
    }

    public bool ShowIf(ObjectData o) {
      return GetBonus(o) != 0;
    }

    public override string GetCauseOfDeath() {
      return SS.Get(code + "Death");
    }
  }

  /// <summary>
  /// Babies lose health to predators on the host, offset by parentProtection while a parent is
  /// present.
  /// </summary>
  public class Predation : CareRequirement {
    public float parentProtection;
    public bool eatsOwnYoung;
    public bool landOnlyPredators;
    [JsonIgnore]
    float sensitivity;

    [JsonIgnore]
    public override string notMetCode { get { return "predationStickerNotMet"; } }

    /// <summary>
    /// Same sensitivity copy as Baby.
    /// </summary>
    public override void Load(ObjectSpec spec) {
      if (spec.animal == null) {
        Debug.LogError("Error: Cannot give a 'Predation' stat to a non-animal.");
      }
      sensitivity = spec.Get<AnimalStats>(EventsSpec.GetAnimalStats).GetSensitivity();
    }

    public override float GetBonus(ObjectData o) {
      return GetPredation(GetPredatorCount(o), IsWithParents(o)) * sensitivity;
    }

    public bool IsWithParents(ObjectData o) {
      int pA, pB;
      GetParents(o, out pA, out pB);
      return GetOtherHostedObjects(o).FirstOrDefault(other => other.uid == pA || other.uid == pB) != null;
    }

    void GetParents(ObjectData o, out int pA, out int pB) {
      var genepool = o.model.playerData.autoBreedingManager.GetParentData(o.uid);
      if (genepool == null) {
        // Not a baby, factories, composites, etc.
        pA = 0;
        pB = 0;
        return;
      }
      pA = genepool.parentA;
      pB = genepool.parentB;
    }

    /// <summary>
    /// Clamped to -1..0, so protection can cancel predation but never becomes a bonus. Example with
    /// constant -0.1: 3 predators and 0.2 protection give -0.1.
    /// </summary>
    float GetPredation(int predatorCount, bool includeParentProtection) {
      return Mathf.Clamp(Parameters.values.babyPredationConstant * predatorCount + (includeParentProtection ? parentProtection : 0), -1, 0);
    }

    /// <summary>
    /// A candidate counts when it is an animal, is a land animal under landOnlyPredators or sized 1
    /// to maxPredationSize, is not a parent unless eatsOwnYoung, and did not appear this tick.
    /// </summary>
    int GetPredatorCount(ObjectData o) {
      int pA, pB;
      GetParents(o, out pA, out pB);
      return GetOtherHostedObjects(o).Where(child => {
        if (child.animal != null) {
          if ((landOnlyPredators && CheckSatisfies(child, stats => stats.occupiesLand != null)) || (child.animal.size >= 1 && child.animal.size <= Parameters.values.maxPredationSize)) {
            if (eatsOwnYoung || (child.uid != pA && child.uid != pB)) {
              return child.animal.breedingData == null || child.animal.breedingData.appearedOnTick != o.model.tickNumber;
            }
          }
        }
        return false;
      }).Count();
    }

    public override StickerData GetSticker(ObjectData o, ObjectSpec spec, PointValueSet basicPoints) {
      if (!ModelThread.model.IsBreedingPresent()) {
        return null;
      }
      if (o == null) {
        return new StickerData("predation", null, SS.Get(landOnlyPredators ? "predationStickerLandOnly" : "predationSticker", Parameters.values.maxPredationSize), 57);
      }
      int predatorCount = GetPredatorCount(o);
      // Multiplying and dividing by sensitivity cancel, leaving predation rounded to whole
      // percent.
      float predationBonus = Mathf.RoundToInt(GetPredation(predatorCount, false) * sensitivity * 100 / sensitivity) / 100f;
      float parentBonus = IsWithParents(o) ? parentProtection : 0;
      float total = Mathf.Clamp(predationBonus + parentBonus, -1, 0);

      // Lines are added only when they apply: protection, own-young eating, predator count, and
      // whether a present parent reduces the total.
      return new StickerData("predation", total != 0 ? total.ToPercentWithSignAndColor() : null, SS.Get(landOnlyPredators ? "predationStickerLandOnly" : "predationSticker", Parameters.values.maxPredationSize) + (parentProtection > 0 ? SS.Get("predationStickerParentProtects", parentProtection.ToPercent().ColoriseText(posColor)) : string.Empty) + (eatsOwnYoung ? SS.Get("predationStickerEatsOwnYoung") : string.Empty) + (predatorCount > 0 ? SS.Get("predationStickerPredation", predatorCount, (-predationBonus).ToPercent()).ColoriseText(negColor) : string.Empty) + (predatorCount > 0 && parentProtection > 0 ? (parentBonus > 0 ? SS.Get("predationStickerPredationParentProtects", total.ToPercent()).ColoriseText(midColor) : SS.Get("predationStickerPredationNoParentProtects")).ColoriseText(negColor) : string.Empty), 57);
    }

    string Show(ObjectData o) {
      if (!IsWithParents(o)) {
        return "x".ColoriseText(negColor);
      }
      return null;
    }

    public override bool IsFullyMet(ObjectData o) {
      return GetBonus(o) >= 0;
    }

    public bool ShowIf(ObjectData o) {
      return GetBonus(o) != 0;
    }

    public override string GetCauseOfDeath() {
      return SS.Get("predationDeath");
    }
  }

  /// <summary>
  /// Contract for Eater's prey types. Implementations must also be CareRequirement subclasses for
  /// their PreDaySummary override to match this signature.
  /// </summary>
  public interface EaterReq {
    void PreDaySummary(ObjectData o);

    string GetTooltip(ObjectData o, ObjectSpec spec, bool fullyGrown);

    float GetFloatDifficulty();

    bool ChangesWithSize();
  }

  /// <summary>
  /// Shared positive, negative and mid colours for sticker text.
  /// </summary>
  [JsonIgnore]
  static public Color posColor = Utility.ColorFromHex(0x8fd67cff);

  [JsonIgnore]
  static public Color negColor = Utility.ColorFromHex(0xd3644eff);

  [JsonIgnore]
  static public Color midColor = Utility.ColorFromHex(0xe28f00ff);

  /// <summary>
  /// Colour per skill level; GetColorBySkillNumber falls back for any level not listed.
  /// </summary>
  [JsonIgnore]
  static public Dictionary<int, Color> colorBySkillNumber = new Dictionary<int, Color> {
    { 0, Utility.ColorFromHex(0xffffffff) },
    { 1, Utility.ColorFromHex(0xd8ff00ff) },
    { 2, Utility.ColorFromHex(0xffb400ff) },
    { 3, Utility.ColorFromHex(0xff4200ff) }
  };

  /// <summary>
  /// A missing key throws KeyNotFoundException, caught here to return the fallback colour.
  /// </summary>
  internal static Color GetColorBySkillNumber(int skillNumberInt) {
    try {
      return colorBySkillNumber[skillNumberInt];
    } catch (Exception) {
      return Utility.ColorFromHex(0xcececeff);
    }
  }

  // Add-on for dynamic porperty of ObjectSpec hydro's shallow clone of prefabs (only applies to animal and constrainer functionality for now)
  internal void AddBaseStats(AnimalStats baseStats) {
    // Requirement instances are shared with baseStats. Point fields get fresh default instances of
    // the same type, so later Load writes to value do not touch the base's points.
    foreach (FieldInfo field in baseStats.GetType().GetFields()) {
      if (field.GetValue(baseStats) is CareRequirement) {
        field.SetValue(this, field.GetValue(baseStats));
      }
      if (field.GetValue(baseStats) is AnimalPoint) {
        field.SetValue(this, Activator.CreateInstance(((AnimalPoint)field.GetValue(baseStats)).GetType()));
      }
    }
  }

  // This does not serialize requirements
  // Requirements may require initialisation in a closure to be serialisable properly
  public void Load(ObjectSpec spec, int size) {
    // Builds both lists from scratch, so calling Load again replaces earlier results.
    requirements = new List<CareRequirement>();
    points = new List<AnimalPoint>();
    int difficulty = 2;// Starts at 2 because Initiate Guide
    // Example: size 9 gives floor(10 / 5) = 2.
    int prestigePossibility = Mathf.FloorToInt((size + 1) / 5f);
    // Every requirement's Load runs before its GetDifficulty, and difficulty accumulates across
    // all of them.
    foreach (FieldInfo fi in this.GetType().GetFields()) {
      if (fi.GetValue(this) is CareRequirement c) {
        requirements.Add(c);
        c.Load(spec);
        difficulty += c.GetDifficulty();
        // Only an actual override of GetBonusOnOther marks the animal as affecting others.
        if (c.GetType().GetMethod("GetBonusOnOther").IsOverride()) {
          canAffectHealthOfOthers = true;
        }
      }
    }
    // Runs after the first loop, so values use the final difficulty. The +0.01 stops Mathf's
    // round-half-to-even rounding down at .5. Example: difficulty 13 and size 1 give 6.5 + 0.01,
    // which rounds to 7.
    foreach (FieldInfo fi in this.GetType().GetFields()) {
      if (fi.GetValue(this) is AnimalPoint c) {
        if (c.GetPointType() != PointType.Prestige) {
          // 100% Bonus = 2 * size points
          c.value = Mathf.RoundToInt(((difficulty) * size) / 2f + 0.01f);
          points.Add(c);
        }
      }
    }

    // Without a prestige field, prestige is floor((difficulty + prestigePossibility) / 2).
    // Example: 6 and 2 give 4. A zero value is left out of points.
    if (prestige == null) {
      prestige = new PrestigeValue();
      prestige.value = Mathf.FloorToInt((difficulty + prestigePossibility) / 2.0f);
    }
    if (prestige.value > 0) {
      points.Add(prestige);
    }
    UpdateBasicPoints();
  }

  /// <summary>
  /// Requirement tags come first, then one tag per point type.
  /// </summary>
  internal void UpdateSearchTags(ObjectSpec spec) {
    foreach (CareRequirement req in requirements) {
      req.UpdateSearchTags(spec);
    }

    foreach (AnimalPoint ap in points) {
      spec.AddSearchTag(SS.Get(ap.GetPointType().ToString().ToLowerInvariant()));
    }
  }

  // For InfoBubble
  public List<StickerData> GetStickers(ObjectData o, ObjectSpec spec) {
    // Requirement stickers first, then point stickers scaled by the object's global modifier, or 1
    // in the spec view.
    List<StickerData> stickers = new List<StickerData>();
    foreach (CareRequirement req in requirements) {
      StickerData stick = req.GetSticker(o, spec, basicPoints);
      if (stick != null) {
        stickers.Add(stick);
      }
    }
    float globalPointModifier = 1;
    if (o != null) {
      globalPointModifier = o.Get<float>(Events.GetGlobalPointModifier);
    }
    foreach (AnimalPoint ap in points) {
      stickers.Add(ap.GetSticker(globalPointModifier, o, spec));
    }
    return stickers;
  }

  /// <summary>
  /// Any requirement whose IsFullyMet is false fails the whole check.
  /// </summary>
  public bool IsAllRequirementsMet(ObjectData o) {
    foreach (CareRequirement req in requirements) {
      if (!req.IsFullyMet(o)) {
        return false;
      }
    }
    return true;
  }

  /// <summary>
  /// Collects each point's unscaled value; nulls are skipped.
  /// </summary>
  public void UpdateBasicPoints() {
    PointValueSet basic = new PointValueSet();
    foreach (AnimalPoint a in points) {
      PointValue p = a.GetBasicPointValue();
      if (p != null) {
        basic.Add(p);
      }
    }
    basicPoints = basic;
  }

  /// <summary>
  /// A modifier of 1 is used when the object supplies none.
  /// </summary>
  public void AddAdjustedPoints(PointValueSet pvs, ObjectData o) {
    pvs.AddWithFactor(basicPoints, o.GetWithDefault(Events.GetGlobalPointModifier, 1f));
  }

  /// <summary>
  /// Starts at 100 and adds each bonus as bonus × 100 / sensitivity, rounded. Unhosted animals stay
  /// at 100, and the result is not clamped. Example: -0.2 and -0.3 at sensitivity 0.5 give 0.
  /// </summary>
  public int GetHealth(ObjectData o) {
    int health = 100;
    if (o.hosting.hostObject != null) {
      foreach (CareRequirement c in requirements) {
        health += Mathf.RoundToInt((c.GetBonus(o) * 100) / GetSensitivity());
      }
      // Also adds effects from tankmates flagged canAffectHealthOfOthers, calling each of their
      // requirements' GetBonusOnOther with this object as the target.
      foreach (var other in GetTankmatesThatSatisfy(o, (AnimalStats other) => other.canAffectHealthOfOthers)) {
        var otherStats = other.Get<AnimalStats>(Events.GetAnimalStats);
        if (otherStats != null) {
          foreach (CareRequirement affect in otherStats.GetEnumerableCareRequirements()) {
            health += Mathf.RoundToInt((affect.GetBonusOnOther(other, o) * 100) / GetSensitivity());
          }
        }
      }
    }
    return health;
  }

  /// <summary>
  /// Lower sensitivity magnifies every bonus in GetHealth. Example: water quality 50 gives 1, and
  /// 85 gives 0.5; no water quality rule gives 1.
  /// </summary>
  public float GetSensitivity() {
    if (sensitivity == 0) {
      if (waterQuality != null) {
        sensitivity = (120 - waterQuality.value) / 70f;//70 = 20-90
      } else {
        sensitivity = 1;
      }
    }
    return sensitivity;
  }

  /// <summary>
  /// Forwards the daily tick to every requirement in list order.
  /// </summary>
  internal void PreDaySummary(ObjectData o) {
    foreach (CareRequirement c in requirements) {
      c.PreDaySummary(o);
    }
  }

  /// <summary>
  /// Forwards object creation to every requirement, for example to roll the brood size.
  /// </summary>
  internal void OnCreate(ObjectData o) {
    foreach (CareRequirement c in requirements) {
      c.OnCreate(o);
    }
  }

  /// <summary>
  /// Returns the cause of death of the most negative modifier, or null when it is 0. The first
  /// candidate seeds the search and ties keep the earlier one.
  /// </summary>
  internal string WorstModifierString(ObjectData o) {
    float answer = 0;
    CareRequirement crAnswer = null;
    if (o.hosting.hostObject != null) {
      foreach (CareRequirement c in requirements) {
        if (c.cannotBeCauseOfDeath) {
          continue;
        }
        float cb = c.GetBonus(o);
        // Requirements flagged cannotBeCauseOfDeath are skipped.
        if (crAnswer == null || cb < answer) {
          answer = cb;
          crAnswer = c;
        }
      }
    }
    // Effects from other animals compete on the same scale, so a biter can be named as the cause.
    foreach (var other in GetTankmatesThatSatisfy(o, (AnimalStats other) => other.canAffectHealthOfOthers)) {
      var otherStats = other.Get<AnimalStats>(Events.GetAnimalStats);
      if (otherStats != null) {
        foreach (CareRequirement affect in otherStats.GetEnumerableCareRequirements()) {
          float ab = affect.GetBonusOnOther(other, o);
          if (crAnswer == null || ab < answer) {
            answer = ab;
            crAnswer = affect;
          }
        }
      }
    }
    if (answer == 0) {
      return null;
    }
    return crAnswer.GetCauseOfDeath();
  }

  public IEnumerable<CareRequirement> GetEnumerableCareRequirements() {
    return requirements;
  }

  /// <summary>
  /// True when any requirement is an IsAquascaping of the given type.
  /// </summary>
  internal bool IsStatsContainsIsAquascaping(string type) {
    return requirements.OfType<IsAquascaping>().Any(r => r.IsType(type));
  }

  internal PointValueSet GetBasicPoints() {
    return basicPoints;
  }

  /// <summary>
  /// Keeps only hosted objects that have AnimalStats and pass the predicate.
  /// </summary>
  private static IEnumerable<ObjectData> GetTankmatesThatSatisfy(ObjectData o, Func<AnimalStats, bool> satisfies) {
    foreach (var other in GetOtherHostedObjects(o)) {
      if (CheckSatisfies(other, satisfies)) {
        yield return other;
      }
    }
  }

  /// <summary>
  /// Yields nothing for an unhosted object, so every count built on it is 0. It does not exclude o;
  /// callers that must skip o test for it themselves.
  /// </summary>
  private static IEnumerable<ObjectData> GetOtherHostedObjects(ObjectData o) {
    if (o.hosting.hostObject == null) {
      yield break;
    }
    foreach (var un in o.hosting.hostObject.hosting.GetObjectsHostedOnMe()) {
      yield return un;
    }
  }

  /// <summary>
  /// Raw predicate over hosted objects, including ones without AnimalStats.
  /// </summary>
  private static IEnumerable<ObjectData> GetTankmatesThatSatisfy(ObjectData o, Func<ObjectData, bool> satisfies) {
    foreach (var other in GetOtherHostedObjects(o)) {
      if (satisfies(other)) {
        yield return other;
      }
    }
  }

  static int CountTankmatesThatSatisfy(ObjectData o, Func<AnimalStats, bool> satisfies) {
    return GetTankmatesThatSatisfy(o, satisfies).Count();
  }

  static int CountTankmatesThatSatisfy(ObjectData o, Func<ObjectData, bool> satisfies) {
    return GetTankmatesThatSatisfy(o, satisfies).Count();
  }

  /// <summary>
  /// Objects without AnimalStats never satisfy the predicate.
  /// </summary>
  static bool CheckSatisfies(ObjectData o, Func<AnimalStats, bool> satisfies) {
    AnimalStats stat = o.Get<AnimalStats>(Events.GetAnimalStats);
    if (stat != null && satisfies(stat)) {
      return true;
    }
    return false;
  }

  /// <summary>
  /// Objects without AnimalStats give default(T), so sums over them add 0.
  /// </summary>
  static T CheckSatisfiesReturn<T>(ObjectData o, Func<AnimalStats, T> satisfies) {
    AnimalStats stat = o.Get<AnimalStats>(Events.GetAnimalStats);
    if (stat != null) {
      return satisfies(stat);
    }
    return default(T);
  }

  static StickerData GetStickerReqXofY(ObjectData o, PointValueSet basicPoints, string icon, Func<ObjectData, PointValueSet, PointValueSet> GetPoints, Func<PointValueSet, PointValueSet> GetPointsNoObj, Func<ObjectData, int> GetHowMany, int req, string tooltip, int order) {
    if (o != null) {
      int howMany = GetHowMany(o);
      if (howMany >= req) {
        PointValueSet pvs = GetPoints(o, basicPoints);
        return new StickerData(icon, pvs.ToString(), SS.Get(tooltip, GetPointsNoObj(basicPoints), req), order);
      } else {
        return new StickerData(icon, "{0}/{1}".Insert(howMany, req), SS.Get(tooltip, GetPointsNoObj(basicPoints), req), order);
      }
    }
    return new StickerData(icon, null, SS.Get(tooltip, GetPointsNoObj(basicPoints), req), order);
  }

  static StickerData GetStickerReqXofY(ObjectData o, PointValueSet basicPoints, string icon, Func<ObjectData, PointValueSet, PointValueSet> GetPoints, Func<PointValueSet, PointValueSet> GetPointsNoObj, Func<ObjectData, int> GetHowMany, int req, string tooltip, string insert, int order) {
    if (o != null) {
      int howMany = GetHowMany(o);
      if (howMany >= req) {
        PointValueSet pvs = GetPoints(o, basicPoints);
        return new StickerData(icon, pvs.ToString(), SS.Get(tooltip, GetPointsNoObj(basicPoints), req, insert), order);
      } else {
        return new StickerData(icon, "{0}/{1}".Insert(howMany, req), SS.Get(tooltip, GetPointsNoObj(basicPoints), req, insert), order);
      }
    }
    return new StickerData(icon, null, SS.Get(tooltip, GetPointsNoObj(basicPoints), req, insert), order);
  }

  /// <summary>
  /// The object view shows "howMany/req", coloured by whether it is reached, and adds the NotMet
  /// line when short. The spec view shows only req.
  /// </summary>
  static StickerData GetStickerReqXofYNew(ObjectData o, string icon, Func<ObjectData, int> GetHowMany, int req, string tooltip, string insert, int order) {
    if (o != null) {
      int howMany = GetHowMany(o);
      if (howMany >= req) {
        return new StickerData(icon, "{0}/{1}".Insert(howMany, req).ColoriseText(posColor), SS.Get(tooltip, req, insert), order);
      } else {
        return new StickerData(icon, "{0}/{1}".Insert(howMany, req).ColoriseText(negColor), SS.Get(tooltip, req, insert) + "\n" + SS.Get(tooltip + "NotMet", insert).ColoriseText(negColor), order);
      }
    }
    return new StickerData(icon, req, SS.Get(tooltip, req, insert), order);
  }

  static StickerData GetStickerShowBonusOnly(ObjectData o, PointValueSet basicPoints, string icon, Func<ObjectData, PointValueSet, PointValueSet> GetPoints, Func<PointValueSet, PointValueSet> GetPointsNoObj, Func<ObjectData, bool> IsFullyMet, string tooltip, int number, int order) {
    if (o != null && IsFullyMet(o)) {
      PointValueSet pvs = GetPoints(o, basicPoints);
      return new StickerData(icon, pvs.ToString(), SS.Get(tooltip, GetPointsNoObj(basicPoints), number), order);
    }
    return new StickerData(icon, null, SS.Get(tooltip, GetPointsNoObj(basicPoints), number), order);
  }

  static StickerData GetStickerShowBonusOnly(ObjectData o, PointValueSet basicPoints, string icon, Func<ObjectData, PointValueSet, PointValueSet> GetPoints, Func<PointValueSet, PointValueSet> GetPointsNoObj, Func<ObjectData, bool> IsFullyMet, string tooltip, int order) {
    if (o != null && IsFullyMet(o)) {
      PointValueSet pvs = GetPoints(o, basicPoints);
      return new StickerData(icon, pvs.ToString(), SS.Get(tooltip, GetPointsNoObj(basicPoints)), order);
    }
    return new StickerData(icon, null, SS.Get(tooltip, GetPointsNoObj(basicPoints)), order);
  }

  static StickerData GetStickerShowBonusOnly(ObjectData o, PointValueSet basicPoints, string icon, Func<ObjectData, PointValueSet, PointValueSet> GetPoints, Func<PointValueSet, PointValueSet> GetPointsNoObj, Func<ObjectData, bool> IsFullyMet, string tooltip, string insert, int order) {
    if (o != null && IsFullyMet(o)) {
      PointValueSet pvs = GetPoints(o, basicPoints);
      return new StickerData(icon, pvs.ToString(), SS.Get(tooltip, GetPointsNoObj(basicPoints), insert), order);
    }
    return new StickerData(icon, null, SS.Get(tooltip, GetPointsNoObj(basicPoints), insert), order);
  }

  /// <summary>
  /// The value and NotMet line appear only on an object where ShowIf is true; otherwise it is the
  /// plain tooltip.
  /// </summary>
  static StickerData GetStickerShowOnly(ObjectData o, string icon, Func<ObjectData, string> Show, Func<ObjectData, bool> ShowIf, string tooltip, string insert, int order) {
    if (o != null && ShowIf(o)) {
      return new StickerData(icon, Show(o), SS.Get(tooltip, insert) + "\n" + SS.Get(tooltip + "NotMet", insert).ColoriseText(negColor), order);
    } else {
      return new StickerData(icon, null, SS.Get(tooltip, insert), order);
    }
  }

  static StickerData GetStickerShowOnly(ObjectData o, string icon, Func<ObjectData, string> Show, Func<ObjectData, bool> ShowIf, string tooltip, string insert, string insertb, int order) {
    if (o != null && ShowIf(o)) {
      return new StickerData(icon, Show(o), SS.Get(tooltip, insert, insertb) + "\n" + SS.Get(tooltip + "NotMet", insert, insertb).ColoriseText(negColor), order);
    } else {
      return new StickerData(icon, null, SS.Get(tooltip, insert, insertb), order);
    }
  }

  static StickerData GetStickerShowOnlySpecifyNotMet(ObjectData o, string icon, Func<ObjectData, string> Show, Func<ObjectData, bool> ShowIf, string tooltip, string notMetTooltip, string insert, string insertb, int order) {
    if (o != null && ShowIf(o)) {
      return new StickerData(icon, Show(o), SS.Get(tooltip, insert, insertb) + "\n" + SS.Get(notMetTooltip, insert).ColoriseText(negColor), order);
    } else {
      return new StickerData(icon, null, SS.Get(tooltip, insert, insertb), order);
    }
  }

  static StickerData GetStickerShowOnly(ObjectData o, string icon, Func<ObjectData, string> Show, Func<ObjectData, bool> ShowIf, string tooltip, int order) {
    if (o != null && ShowIf(o)) {
      return new StickerData(icon, Show(o), SS.Get(tooltip) + "\n" + SS.Get(tooltip + "NotMet").ColoriseText(negColor), order);
    } else {
      return new StickerData(icon, null, SS.Get(tooltip), order);
    }
  }

  /// <summary>
  /// Same as the plain form, but the NotMet line uses the given colour.
  /// </summary>
  static StickerData GetStickerShowOnly(ObjectData o, string icon, Func<ObjectData, string> Show, Func<ObjectData, bool> ShowIf, string tooltip, int order, Color manualColor) {
    if (o != null && ShowIf(o)) {
      return new StickerData(icon, Show(o), SS.Get(tooltip) + "\n" + SS.Get(tooltip + "NotMet").ColoriseText(manualColor), order);
    } else {
      return new StickerData(icon, null, SS.Get(tooltip), order);
    }
  }

  /// <summary>
  /// An object always shows Show(o); the given not-met key is appended only while ShowIf holds.
  /// </summary>
  static StickerData GetStickerShowNegOnlySpecifyNotMet(ObjectData o, string icon, Func<ObjectData, string> Show, Func<ObjectData, bool> ShowIf, string tooltip, string notMetTooltip, string insert, string insertb, int order) {
    if (o != null) {
      return new StickerData(icon, Show(o), SS.Get(tooltip, insert, insertb) + (!ShowIf(o) ? string.Empty : "\n" + SS.Get(notMetTooltip, insert).ColoriseText(negColor)), order);
    } else {
      return new StickerData(icon, null, SS.Get(tooltip, insert, insertb), order);
    }
  }

  /// <summary>
  /// An object always shows Show(o); the NotMet line is added only while ShowIf holds.
  /// </summary>
  static StickerData GetStickerShowNegOnly(ObjectData o, string icon, Func<ObjectData, string> Show, Func<ObjectData, bool> ShowIf, string tooltip, string insert, int order) {
    if (o != null) {
      return new StickerData(icon, Show(o), SS.Get(tooltip, insert) + (!ShowIf(o) ? string.Empty : "\n" + SS.Get(tooltip + "NotMet", insert).ColoriseText(negColor)), order);
    } else {
      return new StickerData(icon, null, SS.Get(tooltip, insert), order);
    }
  }

  /// <summary>
  /// The fully grown line uses the last stage's size. Otherwise it uses the current object or the
  /// spec's first stage, and returns null when min is above that limit.
  /// </summary>
  static string GetStickerEater(ObjectData o, ObjectSpec spec, string name, float sizeRatio, bool fullyGrown, int min) {
    if (fullyGrown) {
      return SS.Get(name + "EaterSticker", min, MaxEatSizeFullyGrown(spec, sizeRatio));
    } else {
      int maxEatSize;
      if (o == null) {
        maxEatSize = MaxEatSize(spec, sizeRatio);
      } else {
        maxEatSize = MaxEatSize(o, sizeRatio);
      }
      if (min > maxEatSize) {
        return null;
      }
      return SS.Get(name + "EaterSticker", min, maxEatSize);
    }
  }

  /// <summary>
  /// The spec view shows req in white as met. The object view colours req by FullyMet and adds the
  /// not-met line when short.
  /// </summary>
  static StickerData AquascapingSticker(string type, ObjectSpec spec, ObjectData o, Func<ObjectSpec, int> CalculateReq, Func<ObjectData, int> CalculateReqObject, Func<ObjectData, bool> FullyMet, int order) {
    int req;
    Color c = Color.white;
    bool fullyMet = true;
    if (o == null) {
      req = CalculateReq(spec);
    } else {
      req = CalculateReqObject(o);
      fullyMet = FullyMet(o);
      c = fullyMet ? posColor : negColor;
    }
    return new StickerData(type, req.ToString().ColoriseText(c), SS.Get("likesAquascapingSticker", req, SS.Get(GetXLoverCode(type)), type) + (fullyMet ? string.Empty : "\n" + SS.Get("aquascapingNotMet", type).ColoriseText(negColor)), order);
  }

  /// <summary>
  /// Plant and rock map to their own keys; other types get "likes" plus type passed through
  /// CapitaliseFirst.
  /// </summary>
  static string GetXLoverCode(string type) {
    if (type == "plant") {
      return "likesPlants";
    } else if (type == "rock") {
      return "likesRocks";
    } else {
      return string.Intern("likes" + type.CapitaliseFirst());
    }
  }

  /// <summary>
  /// Example: sizeOrFoodAmount 12 at ratio 0.4 gives 4.8, floored to 4.
  /// </summary>
  public static int MaxEatSize(ObjectData o, float sizeRatio) {
    return Mathf.FloorToInt(o.animal.sizeOrFoodAmount * sizeRatio);
  }

  /// <summary>
  /// Spec view uses the first stage, the animal's starting size.
  /// </summary>
  static int MaxEatSize(ObjectSpec spec, float sizeRatio) {
    return Mathf.FloorToInt(spec.animal.stages[0].GetSizeOrFoodAmount() * sizeRatio);
  }

  /// <summary>
  /// Uses the last stage for the fully grown limit.
  /// </summary>
  static int MaxEatSizeFullyGrown(ObjectSpec spec, float sizeRatio) {
    return Mathf.FloorToInt(spec.animal.stages[spec.animal.stages.Count - 1].GetSizeOrFoodAmount() * sizeRatio);
  }

  /// <summary>
  /// 0 gives white, so an unmodified point value reads as neutral.
  /// </summary>
  static Color Col(float value) {
    if (value < 0) {
      return negColor;
    }
    if (value > 0) {
      return posColor;
    }
    return Color.white;
  }
}
