/*
 * Holds per-game tuning values and builds the rest in Init from built-in tables. Init fills ranks,
 * moodlet ranks and unlock costs unless values were already supplied, and adds per-tag offsets
 * from Parameters.values for each of the model's dlcTags. It then resolves the difficulty preset
 * and picks death, eating, breakdown, prestige, fun and breeding values from static tables keyed
 * by the preset's settings. The getters return these values, and a few scale them by the guest
 * prestige multipliers. Init must run before any getter that reads a field it assigns.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameParameters {
	public float chillingMultiplier = 1f;
	public float heatingMultiplier = 1f;
    public bool staffLevelUpIsOff;
    public bool limit1PerSpecies;
    /// <summary>
    /// Keyed by the moodlet enum. Init mirrors it by int key into internalAppearsAtRank, and
    /// SetMoodletAppearsAtRank writes both so they stay equal.
    /// </summary>
    public Dictionary<GuestData.Moodlet, int> moodletAppearsAtRank;
    public HashSet<string> disabledSkills;
    public bool levelUpPops;
    public List<Rank> ranks;
    public int maxRank;
    public bool phDisabled;
    public bool ditherDisabled;
    public bool breedingDisabled;
    public bool disableColdwaterToggle;
    public bool noPrestigeGeneration;
    public bool noEntrancePrice;
    public int dailyGrant;
    public bool fixedFloorspace;
	public bool disableEntranceRateAddOn;
    public string difficulty;

	/// <summary>
	/// Init assigns the science table only when both override tables are present. Otherwise
	/// GetUnlockCost uses unlockCostByLevel for science as well.
	/// </summary>
	Dictionary<int, int> unlockCostByLevel;
	Dictionary<int, int> unlockCostByLevelScience;
	/// <summary>
	/// Both entrance lists have 13 entries, indices 0 to 12, which is one more than the default
	/// ranks.
	/// </summary>
	List<float> entranceRates;
	List<int> entrancePrices;
	float timeUntilBreakdownMultiplier;
	float guestPosPrestigeMultiplier;
	float guestNegPrestigeMultiplier;
	int funReset;
	float breedingSurvivalModifier;
	float basePrestigeLoss;
	float staffSpeedMultiplier;
	float eatChance;
	Dictionary<int, int> internalAppearsAtRank;
    
    /// <summary>
    /// Five days of ticks, 6720 * 5 = 33600. GetMaxBreakTicks scales this by the difficulty
    /// breakdown multiplier.
    /// </summary>
    int maxBreakTicks = DateAndTimeData.TicksInDay * 5;

	float brokenModifier = -0.5f;

	int ticksToFullBreak = 5760;
	int ticksBeforeBreakAffects = 600;
	float guestLitterThoughtChance = 0.2f;
    int guestTidyThoughtCount = 8000;
	float guestDropLitterChance = 0.33f;
	float tooDirtyMultiplier = 2f;
	float talkPower = 0.7f;
	float talkMultiplier = 0.08f;
	int guestsDislikeEquipmentRank = 4;
	int guestBreakEquipmentChance = 20;
	int guestIgnoreEquipmentChance = 60;
	float merchantPremium = 1f;
	public Dictionary<int, int> overrideUnlockCostByLevel;
    public Dictionary<int, int> overrideUnlockCostByLevelScience;
	float negPrestigeHealth = 0.8f;
	int negPrestigeHealthChance = 100;

	float deathChanceHealthCutoff = 0.41f;

	float globalDeathChance = 1f;

	/// <summary>
	/// The static tables are keyed by settings -1 to 2, and a setting without a key makes the
	/// Dictionary indexer in Init throw. animalFragility selects death, eating and breeding values,
	/// breakdowns selects the breakdown values, guestDifficulty selects prestige and fun, and costs
	/// selects the health cutoff.
	/// </summary>
	static Dictionary<int, float> GlobalDeathChance = new Dictionary<int, float> { {-1, 0.1f}, {0, 0.3f}, {1, 0.50f}, {2, 0.7f} };
	static Dictionary<int, float> DeathChanceHealthCutoff = new Dictionary<int, float> { { -1, 0.22f }, { 0, 0.33f }, { 1, 0.41f }, { 2, 0.41f } };
	static Dictionary<int, float> EatChance = new Dictionary<int, float> { {-1, 0.05f}, {0, 0.16f}, {1, 0.20f}, {2, 0.25f} };
	static Dictionary<int, float> Breakdowns = new Dictionary<int, float> { { -1, 2 }, { 0, 1 }, { 1, 0.8f }, { 2, 0.66f } };
	static Dictionary<int, float> MaxBreakModifier = new Dictionary<int, float> { { -1, -0.5f }, { 0, -0.75f }, { 1, -1f }, { 2, -1f } };
	static Dictionary<int, int> TicksToFullBreak = new Dictionary<int, int> { { -1, 8000 }, { 0, 5760 }, { 1, 5760 }, { 2, 4000 } };
	static Dictionary<int, int> TicksBeforeBreakAffects = new Dictionary<int, int> { { -1, 1200 }, { 0, 900 }, { 1, 600 }, { 2, 600 } };
    static Dictionary<int, float> GuestPosPrestigeMultiplier = new Dictionary<int, float> { { -1, 1.1f }, { 0, 1f }, { 1, 0.95f }, { 2, 0.95f } };
	static Dictionary<int, float> GuestNegPrestigeMultiplier = new Dictionary<int, float> { { -1, 0.33f }, { 0, 1f }, { 1, 1.33f }, { 2, 3f } };
	static Dictionary<int, int> FunReset = new Dictionary<int, int> { { -1, 6000 }, { 0, 4500 }, { 1, 4500 }, { 2, 4000 } };
	static Dictionary<int, float> BreedingSurvivalModifier = new Dictionary<int, float> { { -1, 0.02f }, { 0, 0f }, { 1, -0.02f }, { 2, -0.02f } };
	/// <summary>
	/// Init always replaces this with the MaxBreakModifier entry for the breakdowns setting.
	/// </summary>
	float maxBreakModifier = 1f;
	public void Init (Model m) {
		// The default ladder and its offsets apply only when ranks were not supplied, so a
		// supplied ladder stays exactly as given. For example, an offset of 20 for rank 3 moves
		// 220 to 240.
		if (ranks == null) {
			ranks = new List<Rank> {
				new Rank () { rankNumber = 1, nextRankAt = 10 },
				new Rank () { rankNumber = 2, nextRankAt = 100 },
				new Rank () { rankNumber = 3, nextRankAt = 220 },
				new Rank () { rankNumber = 4, nextRankAt = 390 },
				new Rank () { rankNumber = 5, nextRankAt = 630 },
				new Rank () { rankNumber = 6, nextRankAt = 1000 },
				new Rank () { rankNumber = 7, nextRankAt = 1500 },
				new Rank () { rankNumber = 8, nextRankAt = 2200 },
				new Rank () { rankNumber = 9, nextRankAt = 3200 },
				new Rank () { rankNumber = 10, nextRankAt = 4400 },
				new Rank () { rankNumber = 11, nextRankAt = 5800 },
				new Rank () { rankNumber = 12, nextRankAt = 99999 }
			};
			if (m.dlcTags != null && Parameters.values.dlcPrestigeAddOnByRank != null) {
				// Each matching tag adds its own offset, so offsets from several tags sum.
				foreach (var dlcTag in m.dlcTags) {
					if (Parameters.values.dlcPrestigeAddOnByRank.ContainsKey (dlcTag)) {
						foreach (var rank in ranks) {
							int value;
							if (Parameters.values.dlcPrestigeAddOnByRank [dlcTag].TryGetValue (rank.rankNumber, out value)) {
								rank.nextRankAt += value;
							}
						}
					}
				}
			}
		}

		if (moodletAppearsAtRank == null) {
			moodletAppearsAtRank = new Dictionary<GuestData.Moodlet, int> {
				{GuestData.Moodlet.fun, 1 },
				{GuestData.Moodlet.energy, 2 },
				{GuestData.Moodlet.thirst, 3 },
				{GuestData.Moodlet.bladder, 4 },
				{GuestData.Moodlet.hunger, 5 },
			};
		}

		// Rebuilt on every Init from moodletAppearsAtRank, keyed by the enum's int value.
		internalAppearsAtRank = new Dictionary<int, int> ();
		foreach (var pair in moodletAppearsAtRank) {
			internalAppearsAtRank [(int)pair.Key] = pair.Value;
		}

		// An override replaces the whole general table. The science table is assigned only inside
		// the override branch.
		if (overrideUnlockCostByLevel == null) {
            unlockCostByLevel = new Dictionary<int, int> {
                {1, 50 },
                {2, 100 },
                {3, 300 },
                {4, 800 },
                {5, 1600 },
                {6, 3200 },
                {7, 6400 },
                {8, 10000 },
                {9, 14000 },
                {10, 19000 },
                {11, 22000 },
                {12, 25000 },
            };
		} else {
            unlockCostByLevel = overrideUnlockCostByLevel;
            if (overrideUnlockCostByLevelScience != null) {
                unlockCostByLevelScience = overrideUnlockCostByLevelScience;
            }
		}

        entranceRates = new List<float> { 0.8f, 0.94f, 1.11f, 1.28f, 1.45f, 1.59f, 1.74f, 1.87f, 2.01f, 2.13f, 2.23f, 2.32f, 5.35f };

		// Entrance-rate offsets are keyed by list index rather than rankNumber, and they stack
		// across tags. disableEntranceRateAddOn skips them all.
		if (!disableEntranceRateAddOn) {
			if (m.dlcTags != null && Parameters.values.dlcEntranceRateAddOnByRank != null) {
				foreach (var dlcTag in m.dlcTags) {
					if (Parameters.values.dlcEntranceRateAddOnByRank.ContainsKey (dlcTag)) {
						for (int i = 0; i < entranceRates.Count; i++) {
							float value;
							if (Parameters.values.dlcEntranceRateAddOnByRank [dlcTag].TryGetValue (i, out value)) {
								entranceRates [i] += value;
							}
						}
					}
				}
			}
		}
		entrancePrices = new List<int>{ 35, 41, 49, 57, 68, 80, 95, 110, 130, 155, 183, 216, 255 };
		// difficulty must already hold an id this lookup knows, for example one stored through
		// SetDifficulty.
		var difficultySetting = SandBox.DifficultyById [difficulty];
		m.costData.SetDifficulty (difficultySetting);
		globalDeathChance = GlobalDeathChance [difficultySetting.animalFragility];
		deathChanceHealthCutoff = DeathChanceHealthCutoff [difficultySetting.costs];
		eatChance = EatChance [difficultySetting.animalFragility];
		timeUntilBreakdownMultiplier = Breakdowns [difficultySetting.breakdowns];
		maxBreakModifier = MaxBreakModifier [difficultySetting.breakdowns];
		ticksToFullBreak = TicksToFullBreak [difficultySetting.breakdowns];
		ticksBeforeBreakAffects = TicksBeforeBreakAffects [difficultySetting.breakdowns];
		guestPosPrestigeMultiplier = GuestPosPrestigeMultiplier [difficultySetting.guestDifficulty];
		guestNegPrestigeMultiplier = GuestNegPrestigeMultiplier [difficultySetting.guestDifficulty];
		funReset = FunReset [difficultySetting.guestDifficulty];
		breedingSurvivalModifier = BreedingSurvivalModifier [difficultySetting.animalFragility];
	}

	/// <summary>
	/// Returns the index of the first rank whose threshold is above the rating, or the last index
	/// if there is none. With the defaults, 9 gives 0, 10 gives 1 and 250 gives 3, and index 3 is
	/// rankNumber 4.
	/// </summary>
	internal int GetRank (int lastRating) {
		for (int i = 0; i < ranks.Count; i++) {
			if (lastRating < ranks [i].nextRankAt) {
				return i;
			}
		}
		return ranks.Count - 1;
	}


	/// <summary>
	/// A moodlet missing from the table makes the Dictionary indexer throw.
	/// </summary>
	internal int GetAppearsAtRank (GuestData.Moodlet m) {
		return internalAppearsAtRank [(int)m];
	}

	internal void SetMoodletAppearsAtRank (GuestData.Moodlet moodlet, int rank) {
		internalAppearsAtRank [(int)moodlet] = rank;
		moodletAppearsAtRank [moodlet] = rank;
	}

	/// <summary>
	/// Stores only the id. The derived values change on the next Init.
	/// </summary>
	internal void SetDifficulty (DifficultyPreset difficultySetting) {
		difficulty = difficultySetting.id;
	}

	internal float GetGlobalDeathChance () {
		return globalDeathChance;
	}

	internal float GetDeathHealthCutoff () {
		return deathChanceHealthCutoff;
	}

	/// <summary>
	/// For example, chance 30 at guest difficulty 2 (multiplier 3) gives 90, and at difficulty -1
	/// (0.33) gives 10.
	/// </summary>
	internal int GetPosPrestigeChance (int chance) {
		return Mathf.RoundToInt (guestPosPrestigeMultiplier * chance);
	}

	internal int GetNegPrestigeChance (int chance) {
		return Mathf.RoundToInt (guestNegPrestigeMultiplier * chance);
	}

	/// <summary>
	/// The base 0.2 is scaled by the negative multiplier, so guest difficulty 1 gives 0.2 * 1.33 =
	/// 0.266.
	/// </summary>
	internal float GetGuestLitterThoughtChance () {
		return guestLitterThoughtChance * guestNegPrestigeMultiplier;
	}

	internal float GetMerchantPremium () {
		return merchantPremium;
	}

	internal int GetGuestsDislikeEquipmentRank () {
		return guestsDislikeEquipmentRank;
	}

	/// <summary>
	/// The multiplier becomes a truncated percentage, so 1.33 gives 133 and 0.33 gives 33.
	/// </summary>
	internal int GetDontLikeSeeingEquipmentChance () {
		return (int)(guestNegPrestigeMultiplier * 100f);
	}

	internal int GetGuestTidyThoughtCount () {
		return guestTidyThoughtCount;
	}

	internal float GetTicksToFullBreak () {
		return ticksToFullBreak;
	}

	internal int GetTicksBeforeBreakAffects () {
		return ticksBeforeBreakAffects;
	}

	/// <summary>
	/// For example, breakdowns setting -1 gives 33600 * 2 = 67200, and setting 2 gives about 22176.
	/// </summary>
	internal float GetMaxBreakTicks () {
		return maxBreakTicks * timeUntilBreakdownMultiplier;
	}

	internal float GetMaxBreakModifier () {
		return maxBreakModifier;
	}

	internal float GetEatChance () {
		return eatChance;
	}

	/// <summary>
	/// A level absent from the chosen table makes the indexer throw. The default keys run from 1 to
	/// 12.
	/// </summary>
	internal int GetUnlockCost (int availableLevel, PointType type) {
        if (type == PointType.Science && unlockCostByLevelScience != null) {
            return unlockCostByLevelScience [availableLevel];
        }
        return unlockCostByLevel [availableLevel];
	}

	internal float GetBrokenModifier () {
		return brokenModifier;
	}

	internal int GetGuestBreakEquipmentChance () {
		return guestBreakEquipmentChance;
	}

	internal float GetTalkMultiplier () {
		return talkMultiplier;
	}

	internal float GetTalkPower () {
		return talkPower;
	}

	internal float GetNegPrestigeHealth () {
		return negPrestigeHealth;
	}

	internal float GetNegPrestigeHealthChance () {
		return negPrestigeHealthChance;
	}

	internal float GetTooDirtyMultiplier () {
		return tooDirtyMultiplier;
	}

	/// <summary>
	/// Reads the second-to-last rank's threshold (5800 with the defaults), so it needs at least two
	/// ranks. The result is ((threshold + continue-for) / linear spacer) raised to 1 / power
	/// spacer, minus 1, minus the offset.
	/// </summary>
	internal float GetSandboxEventFrequencyConstant () {
		return Mathf.Pow ((ranks [ranks.Count - 2].nextRankAt + Parameters.values.sandboxPrestigeEventsContinueForAtMaxRank) / Parameters.values.sandboxLinearEventSpacer, 1f / Parameters.values.sandboxPowerEventSpacer) - 1f - Parameters.values.sandboxEventOffset;
	}

	internal int GetGuestIgnoreEquipmentChance () {
		return guestIgnoreEquipmentChance;
	}

	internal float GetGuestDropLitterChance () {
		return guestDropLitterChance;
	}

	internal int GetFunReset () {
		return funReset;
	}

	internal int GetFirePeriod () {
		return 18000;
	}

	/// <summary>
	/// Out-of-range ranks clamp to the ends, so -1 gives 35 and 20 gives 255.
	/// </summary>
	public int GetEntrancePrice (int rankNumber) {
		rankNumber = Mathf.Clamp (rankNumber, 0, entrancePrices.Count - 1);
		return entrancePrices [rankNumber];
	}

	/// <summary>
	/// Interpolates between neighbouring entries by the fractional part. Without offsets, 2.5 gives
	/// halfway between 1.11 and 1.28, which is 1.195, and inputs of 12 or more stay at 5.35.
	/// </summary>
	public float GetEntranceRate (float fractionalRankNumber) {
		float low = entranceRates [Mathf.Clamp((int)fractionalRankNumber, 0, entranceRates.Count - 1)];
		float high = entranceRates [Mathf.Clamp ((int)fractionalRankNumber + 1, 0, entranceRates.Count - 1)];
		return Mathf.Lerp (low, high, fractionalRankNumber % 1f);
	}

    /// <summary>
    /// Compares difficulty to each argument with string equality. No arguments returns false.
    /// </summary>
    internal bool IsDifficultyOneOf(params string[] difs) {
        for (int i = 0; i < difs.Length; i++) {
            if (difficulty == difs[i]) {
                return true;
            }
        }
        return false;
    }

    internal float GetBreedingSurvivalModifier () {
		return breedingSurvivalModifier;
	}
}

/// <summary>
/// GetRank scans ranks in list order and stops at the first nextRankAt above the rating, so the
/// list order sets the rank boundaries.
/// </summary>
public class Rank {
	public int rankNumber;
	public int nextRankAt;
}
