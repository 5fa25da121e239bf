/*
 * Computes object prices from spec components and caches them per spec. Init calls RecordCost for
 * every stored spec and the given dynamic specs. RecordCost stores both a current-stage cost and a
 * fully-grown cost. The GetCost overloads read those caches, applying a host multiplier or growth
 * interpolation. SetDifficulty changes the capital and running multipliers that CalculateCost
 * folds in, so the cached costs only reflect a preset recorded after it. The class also derives
 * staff salaries and sell values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CostData
{
	public void Init(IEnumerable<ObjectSpec> dynamicSpecs)
	{
		foreach (ObjectSpec spec in SingletonPrefab<Backbone>.instance.store.allObjectSpecs.Values)
		{
			this.RecordCost(spec);
		}
		foreach (ObjectSpec spec2 in dynamicSpecs)
		{
			this.RecordCost(spec2);
		}
	}

	public void RecordCost(ObjectSpec spec)
	{
		// Both variants are computed with the current difficulty multipliers baked in.
		this.costBySpec[spec] = this.CalculateCost(spec, false);
		this.costBySpecFullyGrown[spec] = this.CalculateCost(spec, true);
	}

	public int GetCost(ObjectSpec spec, ObjectData hostObject = null)
	{
		// The indexer throws for a spec never recorded. The host multiplier defaults to 1 when no
		// handler supplies one.
		return Mathf.RoundToInt(this.costBySpec[spec] * spec.GetWithDefault<ObjectData, float>(global::EventsSpec.GetCostMultiplierByHost, hostObject, 1f));
	}

	public int GetCost(string specId)
	{
		ObjectSpec ob = SingletonPrefab<Backbone>.instance.store.allObjectSpecs[specId];
		// Lookup by id skips the host multiplier and rounds the cached cost directly.
		return Mathf.RoundToInt(this.costBySpec[ob]);
	}

	public float GetFractionalCost(ObjectSpec spec)
	{
		return this.costBySpec[spec];
	}

	public int GetCost(ObjectData o)
	{
		// A growing animal interpolates between its cached costs by percent grown, for example 100
		// and 300 at 0.5 give 200. Mathf.Lerp clamps the fraction to 0..1.
		if (o.animal != null && o.animal.stageNumber > 0)
		{
			return Mathf.RoundToInt(Mathf.Lerp(this.costBySpec[o.GetSpec()], this.costBySpecFullyGrown[o.GetSpec()], o.animal.GetPercentGrown()));
		}
		return this.GetCost(o.GetSpec(), (o.hosting != null) ? o.hosting.hostObject : null);
	}

	public float CalculateCost(ObjectSpec spec, bool fullyGrown = false)
	{
		float num;
		try
		{
			num = 0f;
			// Fixed surcharges keyed on spec id add to whatever the other components contribute.
			if (spec.id == "Staff Door")
			{
				num += this.staffDoorCost;
			}
			if (spec.id == "oneway")
			{
				num += this.oneway;
			}
			if (spec.id == "podium")
			{
				num += this.podiumCost;
			}
			if (spec.tank != null)
			{
				// Tile volume is rounded up before pricing, for example 3 × 1.5 = 4.5 becomes 5,
				// costing 12.5.
				num += this.perTankVolume * (float)Mathf.CeilToInt(spec.tank.volume * spec.tank.volumePerTile);
				if (ModInfo.IsLandDLCInstalled())
				{
					num += this.perLandCapacity * spec.tank.landCapacity;
				}
			}
			if (spec.chemistry != null)
			{
				float num2 = 1f;
				if (spec.map != null)
				{
					// The discount is looked up by map.Count('x'). A count outside 1 to 9 throws,
					// and the catch below rethrows it with the spec id.
					num2 = this.perTileDiscount[spec.map.Count('x')];
				}
				float num3 = 0f;
				int num4 = 0;
				if (spec.chemistry.heating > 0)
				{
					num3 += this.perHeating * (float)spec.chemistry.heating;
					num4++;
				}
				if (spec.chemistry.chilling > 0)
				{
					num3 += this.perChilling * (float)spec.chemistry.chilling;
					num4++;
				}
				if (spec.chemistry.mechanical > 0)
				{
					num3 += this.perMechanical * (float)spec.chemistry.mechanical;
					num4++;
				}
				if (spec.chemistry.skimming > 0)
				{
					num3 += this.perSkimming * (float)spec.chemistry.skimming;
					num4++;
				}
				if (spec.chemistry.nitrateReacting > 0)
				{
					num3 += this.perNitrate * (float)spec.chemistry.nitrateReacting;
					num4++;
				}
				if (spec.chemistry.uvSterilising > 0)
				{
					num3 += this.perUV * (float)spec.chemistry.uvSterilising;
					num4++;
				}
				if (spec.chemistry.light > 0)
				{
					num3 += this.perLight * (float)spec.chemistry.light;
					num4++;
				}
				if (spec.chemistry.GetAcid(null) > 0)
				{
					num3 += this.perAcid * (float)spec.chemistry.GetAcid(null);
					num4++;
				}
				// Each extra chemistry type compounds by 1.6. For example, heating 5 (3) plus
				// chilling 2 (1.8) gives 4.8 × 1.6 = 7.68 before the 1.3 power. With no types the
				// sum stays 0.
				num3 *= Mathf.Pow(this.DifferentChemTypeMultiplier, (float)(num4 - 1));
				num += Mathf.Pow(num3, this.chemPowerUp);
				// The reliability factor, tile discount and linear factor scale the whole running
				// total. That includes the id surcharges and tank cost added above, not just
				// chemistry.
				if (spec.chemistry.reliability.IsBetween(0, 100, false))
				{
					num *= Mathf.Pow(ChemistryData.GetReliabilityFactor(spec.chemistry.reliability), this.reliabilityPower);
				}
				num *= num2;
				num *= this.linearChemistryCost;
			}
			if (spec.seat != null)
			{
				// Bench cost grows with the square of one plus prestige, for example prestige 2
				// gives 10 × 9 = 90.
				num += this.benchBaseCost * Mathf.Pow((float)(1 + spec.seat.prestige), 2f);
			}
			if (spec.pump != null)
			{
				num += Mathf.Pow(spec.pump.range * this.perPumpRange, this.chemPowerUp);
			}
			if (spec.vendingMachine != null)
			{
				// The vending branch prices by the item box's value alone, ignoring capacity, and
				// requires spec.itemBox to be set.
				num += this.vendingMachineFactor * spec.itemBox.GetItemValue();
			}
			else if (spec.itemBox != null)
			{
				num += this.itemBoxCost * spec.itemBox.GetItemValue() * (float)spec.itemBox.capacity;
			}
			if (spec.walkInside != null)
			{
				num += this.toiletCost * (float)(1 + spec.walkInside.prestige);
			}
			// Fully-grown stats feed the main value and current stats the partly-grown value. The
			// aquascaping block below dereferences the fully-grown stats without a null check.
			AnimalStats animalStats = spec.Get<AnimalStats>(global::EventsSpec.GetAnimalStatsFullyGrown);
			AnimalStats animalStats2 = spec.Get<AnimalStats>(global::EventsSpec.GetAnimalStats);
			if (spec.aquascaping != null)
			{
				if (animalStats.isPlant != null)
				{
					num += Mathf.Pow((float)animalStats.isPlant.value, this.plantPower) * this.plantMultiplier;
				}
				if (animalStats.isRock != null)
				{
					num += Mathf.Pow((float)animalStats.isRock.value, this.rockPower) * this.rockMultiplier;
				}
				if (animalStats.isCave != null)
				{
					num += Mathf.Pow((float)animalStats.isCave.value, this.cavePower) * this.caveMultiplier;
				}
			}
			float f = 0f;
			float num5 = 0f;
			// Each point type is weighted by perPointValue, so one prestige point counts as much
			// as 24 ecology points.
			if (animalStats != null)
			{
				PointValueSet basicPoints = animalStats.GetBasicPoints();
				foreach (PointType pointType in basicPoints.Keys)
				{
					f += this.perPointValue[pointType] * basicPoints[pointType];
				}
				PointValueSet basicPoints2 = animalStats2.GetBasicPoints();
				foreach (PointType pointType2 in basicPoints2.Keys)
				{
					num5 += this.perPointValue[pointType2] * basicPoints2[pointType2];
				}
			}
			if (spec.animal != null)
			{
				f = Mathf.Pow(f, this.animalPower);
				num5 = Mathf.Pow(num5, this.animalPower);
				f *= this.animalLinear;
				num5 *= this.animalLinear;
				if (spec.animal.stages.Count > 1 && !fullyGrown)
				{
					// An unfinished multi-stage animal is priced halfway between fully grown and
					// current, for example 100 and 40 give 70.
					f = (f + num5) / 2f;
				}
				if (animalStats != null && animalStats.expensive != null)
				{
					f *= Mathf.Pow(this.expensivePower, (float)animalStats.expensive.value);
				}
				num += f;
			}
			if (spec.aquascaping != null)
			{
				// Decoration reuses the point value f, which is only powered and scaled when the
				// spec is also an animal.
				num += Mathf.Pow(f, this.decorationPower) * this.decorationLinear;
				if (animalStats.increaseCoralGrowth != null)
				{
					num += Mathf.Pow((float)animalStats.increaseCoralGrowth.value, this.coralGrowthPower) * this.coralGrowthMultiplier;
				}
			}
			if (spec.item != null)
			{
				if (spec.item.dontScaleCost)
				{
					// Dividing by the capital multiplier cancels the final multiply, so these
					// items track running costs instead. For example, value 100 with capital 1.5
					// and running 1.7 gives 100 unscaled or 170 scaled.
					num += spec.item.itemValue / this.capitalCostMultiplier;
				}
				else
				{
					num += spec.item.itemValue / this.capitalCostMultiplier * this.runningCostMultiplier;
				}
			}
			if (spec.sectorMapInfluencer != null)
			{
				num += this.floorArrow;
			}
			if (spec.bin != null)
			{
				num += this.binCost;
			}
			if (spec.platform != null)
			{
				num += this.platformCost;
			}
			if (spec.autofeeder != null)
			{
				num += this.autofeederCost * Mathf.Pow(spec.autofeeder.capacityMultiplier, 1.322f);
			}
			if (spec.map != null)
			{
				num += spec.map.GetCost();
			}
			if (spec.overrideCost != -1)
			{
				// An override discards everything accumulated above, but modifyCost and the global
				// multipliers still apply after it.
				num = (float)spec.overrideCost;
			}
			if (spec.modifyCost != 0)
			{
				num += (float)spec.modifyCost;
			}
			num *= this.globalCostFactor * this.capitalCostMultiplier;
		}
		catch (Exception innerException)
		{
			throw new Exception("Error calculating cost of " + spec.id, innerException);
		}
		return num;
	}

	/// <summary>
	/// Salary is a talent sum times a powered skill score. The skill score weights each skill
	/// level, adds the highest level once, then raises the total to 0.75. With no talents the
	/// salary is 0, and an unknown talent key throws.
	/// </summary>
	internal int CalculateRealSalary(Dictionary<string, int> skills, Dictionary<string, int> talents)
	{
		int num = 0;
		foreach (string key in talents.Keys)
		{
			// Each talent term is rounded separately before summing.
			num += Mathf.RoundToInt(this.talentValue[key] * (float)talents[key]);
		}
		float num2 = 0f;
		Dictionary<string, int> dictionary = new Dictionary<string, int>();
		int num3 = 0;
		foreach (string key2 in this.skillValue.Keys)
		{
			// Skill levels come from StaffDesign and may depend on talents as well as trained
			// skills.
			int skillLevel = StaffDesign.GetSkillLevel(key2, skills, talents);
			dictionary[key2] = skillLevel;
			num2 += (float)dictionary[key2] * this.skillValue[key2];
			num3 = Mathf.Max(num3, skillLevel);
		}
		num2 += (float)num3 * 1f;
		num2 = Mathf.Pow(num2, this.staffSkillPower);
		return Mathf.RoundToInt(num2 * (float)num * this.globalStaffCostMultiplier * this.runningCostMultiplier);
	}

	internal int GetSellValue(ObjectData currentObject)
	{
		// Sell value scales the object's current cost, including growth interpolation, by its sell
		// factor (default 1).
		return Mathf.RoundToInt((float)this.GetCost(currentObject) * currentObject.GetWithDefault<float>(global::Events.GetSellFactor, 1f));
	}

	internal ResourceData.MoneyType GetMoneyType(ObjectSpec spec)
	{
		// Only animals count as livestock. Every other spec, aquascaping included, is building
		// money.
		if (spec.animal != null)
		{
			return ResourceData.MoneyType.Livestock;
		}
		return ResourceData.MoneyType.Building;
	}

	public void SetDifficulty(DifficultyPreset preset)
	{
		// preset.costs must be one of -1 to 2, the keys of both tables.
		this.capitalCostMultiplier = CostData.CapitalCosts[preset.costs];
		this.runningCostMultiplier = CostData.RunningCosts[preset.costs];
	}

	private float globalCostFactor = 1f;

	private float perTankVolume = 2.5f;

	private float perLandCapacity = 60f;

	private float perMechanical = 1f;

	private float perSkimming = 2f;

	private float perNitrate = 3f;

	private float perUV = 4f;

	private float perHeating = 0.6f;

	private float perChilling = 0.9f;

	private float perLight = 7f;

	private float perAcid = 2.5f;

	private float chemPowerUp = 1.3f;

	private float DifferentChemTypeMultiplier = 1.6f;

	private float reliabilityPower = 0.7f;

	private float linearChemistryCost = 0.6f;

	/// <summary>
	/// Maps tile count to a chemistry cost multiplier, falling from 1 for one tile to 0.5 for nine.
	/// </summary>
	private Dictionary<int, float> perTileDiscount = new Dictionary<int, float>
	{
		{
			1,
			1f
		},
		{
			2,
			0.8f
		},
		{
			3,
			0.75f
		},
		{
			4,
			0.7f
		},
		{
			5,
			0.6f
		},
		{
			6,
			0.6f
		},
		{
			7,
			0.57f
		},
		{
			8,
			0.53f
		},
		{
			9,
			0.5f
		}
	};

	private float perPumpRange = 4f;

	/// <summary>
	/// Point types missing here make the point loops throw.
	/// </summary>
	private Dictionary<PointType, float> perPointValue = new Dictionary<PointType, float>
	{
		{
			PointType.Ecology,
			1f
		},
		{
			PointType.Science,
			1.2f
		},
		{
			PointType.Prestige,
			24f
		}
	};

	private float animalPower = 1.2f;

	private float animalLinear = 0.35f;

	private float decorationPower = 2.37f;

	private float decorationLinear = 0.0047f;

	private float expensivePower = 1.1f;

	private float benchBaseCost = 10f;

	private float toiletCost = 100f;

	private float floorArrow = 25f;

	private float binCost = 25f;

	private float platformCost = 5f;

	private float autofeederCost = 1000f;

	private float staffDoorCost = 25f;

	private float oneway = 50f;

	private float podiumCost = 250f;

	private float coralGrowthPower = 1.5f;

	private float coralGrowthMultiplier = 2.5f;

	/// <summary>
	/// Skills valued in salaries. Only these keys are read when scoring skills.
	/// </summary>
	private Dictionary<string, float> skillValue = new Dictionary<string, float>
	{
		{
			"feeding",
			2f
		},
		{
			"fixing",
			2f
		},
		{
			"talking",
			2f
		},
		{
			"cleaning",
			1f
		},
		{
			"giftShop",
			1f
		}
	};

	private Dictionary<string, float> talentValue = new Dictionary<string, float>
	{
		{
			"fitness",
			2f
		},
		{
			"precision",
			1f
		},
		{
			"empathy",
			1f
		},
		{
			"memory",
			1.7f
		},
		{
			"charisma",
			1f
		}
	};

	private float staffSkillPower = 0.75f;

	private float globalStaffCostMultiplier = 0.029f;

	private float itemBoxCost = 3f;

	private float vendingMachineFactor = 20f;

	private float plantPower = 1.5f;

	private float plantMultiplier = 5f;

	private float rockPower = 1.5f;

	private float rockMultiplier = 3f;

	private float cavePower = 1.5f;

	private float caveMultiplier = 8f;

	private float capitalCostMultiplier = 1f;

	private float runningCostMultiplier = 1f;

	private Dictionary<ObjectSpec, float> costBySpec = new Dictionary<ObjectSpec, float>();

	/// <summary>
	/// Costs computed with fullyGrown set, used as the upper end of growth interpolation.
	/// </summary>
	private Dictionary<ObjectSpec, float> costBySpecFullyGrown = new Dictionary<ObjectSpec, float>();

	/// <summary>
	/// Capital multipliers indexed by difficulty cost level, from 0.5 at -1 to 2 at 2.
	/// </summary>
	private static Dictionary<int, float> CapitalCosts = new Dictionary<int, float>
	{
		{
			-1,
			0.5f
		},
		{
			0,
			1f
		},
		{
			1,
			1.5f
		},
		{
			2,
			2f
		}
	};

	private static Dictionary<int, float> RunningCosts = new Dictionary<int, float>
	{
		{
			-1,
			0.66f
		},
		{
			0,
			1f
		},
		{
			1,
			1.7f
		},
		{
			2,
			2.5f
		}
	};
}
