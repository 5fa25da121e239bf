/*
 * Loads an aquascaping spec, registers its spec-level queries and seeds the AnimalStats with a
 * score built from size, unlock level and decoration bonus. CreateData attaches AquascapingData,
 * which later reads this same stats instance.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Newtonsoft.Json;

public class AquascapingSpec : AbstractObjectSpec
{
	public AnimalStats stats;
	public SerializableVector3 interactionPosition;
	public int interactionAngle;
    public int decorationBonus;
    public string uniqueThoughtCode;

    ObjectSpec spec;

	public override void Load(ObjectSpec spec)
	{
		this.spec = spec;
		spec.RegisterGet(this, EventsSpec.GetStickers, (Model m) => GetStickers(m));
        spec.RegisterGet(this, EventsSpec.GetAnimalStats, () => GetAnimalStats());
        spec.RegisterGet(this, EventsSpec.GetAnimalStatsFullyGrown, () => GetAnimalStats());
        spec.RegisterGet(this, EventsSpec.PrestigeEnjoyChance, () => PrestigeEnjoyChance());
		// The unique thought query exists only when a code is configured.
		if (uniqueThoughtCode != null)
        {
            spec.RegisterGet(this, EventsSpec.GetUniqueThoughtCode, (Model m) => GetUniqueThoughtCode());
		}

        if (stats == null)
		{
			stats = new AnimalStats();
		}
		// Score: equivalent size, plus the unlock level (0 if not unlockable), plus three per
		// bonus point; size 3, level 2 and bonus 1 give 8.
		stats.Load(spec, GetEquivalentSize() + (spec.unlockable != null ? spec.unlockable.availableLevel : 0) + decorationBonus * 3);
	}

	public override void UpdateSearchTags(ObjectSpec spec)
	{
		GetAnimalStats().UpdateSearchTags(spec);
	}

	public override void CreateData(ObjectData o)
	{
		if (o.aquascaping == null)
		{
			o.aquascaping = new AquascapingData();
		}
	}

	List<StickerData> GetStickers(Model m)
	{
		return stats.GetStickers(null, spec);
	}

	AnimalStats GetAnimalStats()
	{
		return stats;
	}

    public int PrestigeEnjoyChance()
    {
        var stats = GetAnimalStats();
        // Uses a count of 1, since a spec has no host.
        return PrestigeCalculator.GetPrestigeChance(GetEquivalentSize(), 1);
    }

    public int GetEquivalentSize()
    {
        // Counts the 'x' entries in the map, raises the count to 1.58 and rounds, so 4 entries
        // give round(8.94) = 9; deep-tank-only stats add 3.
        return Mathf.RoundToInt(Mathf.Pow(spec.map.Count('x'), 1.58f)) + (stats != null && stats.deepTankOnly != null ? 3 : 0);
    }

    string GetUniqueThoughtCode()
    {
        return uniqueThoughtCode;
    }
}
