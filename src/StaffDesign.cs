/*
 * Describes a staff member's design and holds the static formulas that turn its scores into
 * effective skill levels, speeds and tooltip text. The design itself is an id, an appearance
 * model, walk and learn speeds, and talent and skill scores. A skill's level is its raw value
 * times ten plus a boost from the talents weighted for it in skillBoosts. The Dictionary and Func
 * overloads compute the same sum from different talent sources. The two tooltip builders repeat
 * that sum one talent at a time so each part can be shown, then let objects hosted on the staff
 * object add text and adjustments through events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
public class StaffDesign : ISpec
{

	public static int MaxStaff = 42;

	/// <summary>
	/// Appearance choices stored as plain integers; nothing in this class checks their ranges.
	/// </summary>
	public class Model
	{
		public int gender;

		public int skin;

		public int cap;

		public int hair;

		public int hairTex;

		public int head;

		public int upper;

		public int lower;

		public int glasses;

		public int glassesTex;
	}

	[JsonIgnore]
	public const string Fitness = "fitness";

	private const string Precision = "precision";
	private const string Empathy = "empathy";
	[JsonIgnore]
	public const string Memory = "memory";
	private const string Charisma = "charisma";

	/// <summary>
	/// Positions fix the order returned by TalentsInOrder; the same constants key skillBoosts, so a
	/// talent renamed here must be renamed there too.
	/// </summary>
	public static Dictionary<string, int> OrderOfTalents = new Dictionary<string, int> { { Fitness, 0 }, { Precision, 1 }, { Empathy, 2 }, { Memory, 3 }, { Charisma, 4 } };

	public static Dictionary<string, int> OrderOfSkills = new Dictionary<string, int> { { "feeding", 0 }, { "fixing", 1 }, { "talking", 2 }, { "cleaning", 3 }, { "giftShop", 4 } };
	private static List<string> _SkillsInOrder;
	private static List<string> _TalentsInOrder;

	public static List<string> SkillsInOrder
	{
		get
		{
			// Built once on first read and cached, so later edits to OrderOfSkills are not
			// reflected in the list.
			if (_SkillsInOrder == null)
			{
				_SkillsInOrder = OrderOfSkills.Keys.OrderBy(s => OrderOfSkills[s]).ToList();
			}
			return _SkillsInOrder;
		}
	}

	public static List<string> TalentsInOrder
	{
		get
		{
			// Cached on first read like SkillsInOrder, so later edits to OrderOfTalents are not
			// picked up.
			if (_TalentsInOrder == null)
			{
				_TalentsInOrder = OrderOfTalents.Keys.OrderBy(t => OrderOfTalents[t]).ToList();
			}
			return _TalentsInOrder;
		}
	}

	public string id;

	public Model model;

	public int walkSpeed;

	public int learnSpeed;

	public Dictionary<string, int> talents = new Dictionary<string, int>();

	public Dictionary<string, int> skills = new Dictionary<string, int>();

	private const float BoostMultiplier = 0.125f;

	private const float TotalBoost = 1.6f;

	private const float BigBoost = 1f;

	private const float SlightBoost = 0.6f;

	/// <summary>
	/// Per skill, how strongly each talent moves it. Every skill's weights add up to 1.6
	/// (TotalBoost), split as 1 plus 0.6 (BigBoost and SlightBoost), or all on fitness for
	/// cleaning.
	/// </summary>
	private static Dictionary<string, Dictionary<string, float>> skillBoosts = new Dictionary<string, Dictionary<string, float>>
	{
		{
		"feeding",
		new Dictionary<string, float>
		{
			{ Empathy, 1f },
			{ Precision, 0.6f }
		}
	},
		{
		"fixing",
		new Dictionary<string, float>
		{
			{ Precision, 1f },
			{ Memory, 0.6f }
		}
	},
		{
		"talking",
		new Dictionary<string, float>
		{
			{ Charisma, 1f },
			{ Memory, 0.6f }
		}
	},
		{
		"cleaning",
		new Dictionary<string, float>
		{
			{ Fitness, 1.6f }
		}
	},
		{
		"giftShop",
		new Dictionary<string, float>
		{
			{ Fitness, 1f },
			{ Empathy, 0.6f }
		}
	}
	};

	public string GetId()
	{
		return this.id;
	}

	public void Load()
	{
	}

	internal const float MaxSkill = 10f;
	internal const int SkillBlock = 10;
	public static float MaxSkillLevel = 240f;
	public const float TalentCap = 10f;
	public const int MaxSkillsTotal = 15;

	/// <summary>
	/// A talent of 3 is neutral; each point above or below adds or removes weight * 0.125 *
	/// skillValue * 10, rounded per talent. Example: feeding at 4 with empathy 5 and precision 3
	/// gives 1*2*0.125*4*10 = 10 from empathy and 0 from precision, so 10. Tags with no entry in
	/// skillBoosts get 0; talents must hold every talent weighted for the tag or the lookup throws.
	/// </summary>
	internal static int GetBoostFromTalents(string taskfinderTag, Dictionary<string, int> talents, int skillValue)
	{
		int num = 0;
		if (StaffDesign.skillBoosts.ContainsKey(taskfinderTag))
		{
			foreach (string text in StaffDesign.skillBoosts[taskfinderTag].Keys)
			{
				num += Mathf.RoundToInt(StaffDesign.skillBoosts[taskfinderTag][text] * (float)(talents[text] - 3) * BoostMultiplier * (float)skillValue * 10f);
			}
		}
		return num;
	}

	/// <summary>
	/// Same sum as the overload above, but reads each talent through getTalent, so the caller
	/// decides how missing talents or bonuses are resolved.
	/// </summary>
	internal static int GetBoostFromTalents(string taskfinderTag, Func<string, int> getTalent, int skillValue)
	{
		int num = 0;
		if (StaffDesign.skillBoosts.ContainsKey(taskfinderTag))
		{
			foreach (string text in StaffDesign.skillBoosts[taskfinderTag].Keys)
			{
				num += Mathf.RoundToInt(StaffDesign.skillBoosts[taskfinderTag][text] * (float)(getTalent(text) - 3) * BoostMultiplier * (float)skillValue * 10f);
			}
		}
		return num;
	}

	/// <summary>
	/// Raw skill value times ten plus the talent boost; continuing the feeding example, 40 + 10 =
	/// 50. A skill missing from skills yields 0 with no boost, however high the talents are.
	/// </summary>
	public static int GetSkillLevel(string taskfinderTag, Dictionary<string, int> skills, Dictionary<string, int> talents)
	{
		int num = 0;
		if (skills.TryGetValue(taskfinderTag, out num))
		{
			return Mathf.RoundToInt((float)(num * 10)) + StaffDesign.GetBoostFromTalents(taskfinderTag, talents, num);
		}
		return 0;
	}

	public static int GetSkillLevel(string taskfinderTag, Dictionary<string, int> skills, Func<string, int> getTalent)
	{
		int num = 0;
		if (skills.TryGetValue(taskfinderTag, out num))
		{
			return Mathf.RoundToInt((float)(num * 10)) + StaffDesign.GetBoostFromTalents(taskfinderTag, getTalent, num);
		}
		return 0;
	}

	/// <summary>
	/// Boost from one talent only, with any bonus from talentBonuses added to the talent before the
	/// neutral 3 is subtracted; a null map or absent entry counts as 0. Unlike the sums above, an
	/// unknown tag or a talent not weighted for it throws instead of giving 0.
	/// </summary>
	internal static int GetBoostFromTalent(string taskfinderTag, string talent, Dictionary<string, int> talents, Dictionary<string, int> talentBonuses, int skillValue)
	{
		int num = 0;
		if (talentBonuses != null)
		{
			talentBonuses.TryGetValue(talent, out num);
		}
		return Mathf.RoundToInt(StaffDesign.skillBoosts[taskfinderTag][talent] * (float)(talents[talent] + num - 3) * BoostMultiplier * (float)skillValue * 10f);
	}

	internal static float CalculateFitnessSpeed(int fitness)
	{
		// Speed grows geometrically: each fitness point multiplies the base speed by
		// staffSpeedIncreasePerFitness once more.
		return Mathf.Pow(Parameters.values.staffSpeedIncreasePerFitness, (float)fitness) * Parameters.values.staffSpeedBase;
	}

	internal static float GetLearnSpeedFromMemory(int memory)
	{
		// Memory 3.76 gives exactly 1 and memory 3 about 0.87; the exponent below 1 makes each
		// extra point of memory add a little less.
		return Mathf.Pow(((float)memory + 1.24f) / 5f, 0.855f);
	}

	public const float ProgressionSpeed = 1.4349E-05f;
	private static float SkillLearnSpeedFromCountAddOn = 5f;

	internal static float GetSpeedFromSkillCount(int skillCount)
	{
		// One skill gives 1 and more skills slow learning: 7 skills give 6/12 = 0.5, while zero
		// skills give 1.2.
		return (1f + StaffDesign.SkillLearnSpeedFromCountAddOn) / ((float)skillCount + StaffDesign.SkillLearnSpeedFromCountAddOn);
	}

	internal static string GetSkillTooltip(string skillName, Dictionary<string, int> skillValues, Dictionary<string, int> talentValues, Dictionary<string, int> talentBonuses = null, ObjectData staffObject = null)
	{
		// Starts from the raw skill alone; talent boosts are added below so each can get its own
		// coloured line. skillValues must contain skillName and skillBoosts must know it.
		int finalValue = Mathf.RoundToInt((float)(skillValues[skillName] * 10));
		var tooltip = new System.Text.StringBuilder(SS.Get("skillTooltip", new object[]
				{
					finalValue,
					SS.Get(skillName)
				}));
		using (Dictionary<string, float>.Enumerator enumerator = StaffDesign.skillBoosts[skillName].GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<string, float> keyValuePair = enumerator.Current;
				int talentBoost = StaffDesign.GetBoostFromTalent(skillName, keyValuePair.Key, talentValues, talentBonuses, skillValues[skillName]);
				finalValue += talentBoost;
				tooltip.Append("\n" + SS.Get("talentBonus", new object[]
					{
						talentBoost.ToStringWithSign(),
						SS.Get(keyValuePair.Key)
					}).ColoriseText(talentBoost >= 0 ? AnimalStats.posColor : AnimalStats.negColor));
			}
		}
		if (staffObject != null)
		{
			// Each hosted object appends its own text via GetSkillString, then reports a change
			// via GetSkillChange. Both see finalValue before any hosted change, because the
			// strings are collected first and the sum is stored only after it finishes.
			tooltip.Append(string.Join(string.Empty, staffObject.hosting.GetObjectsHostedOnMe().Select(child => child.Get<string, int, string>(Events.GetSkillString, skillName, finalValue)).ToArray()));
			finalValue += staffObject.hosting.GetObjectsHostedOnMe().Sum(c => c.Get<string, int, int, int>(Events.GetSkillChange, skillName, finalValue, int.MinValue));
		}

		tooltip.Append("\n" + SS.Get("finalSkillValue", new object[] {
			finalValue
		}));
		// Notes are gathered after the final line so they see the value that includes hosted
		// changes.
		if (staffObject != null)
		{
			tooltip.Append(string.Join(string.Empty, staffObject.hosting.GetObjectsHostedOnMe().Select(child => child.Get<string, int, string>(Events.GetSkillNote, skillName, finalValue)).ToArray()));
		}
		return tooltip.ToString();
	}

	internal static string GetLevelUpTooltip(string skillName, int skillValue, Dictionary<string, int> talentValues, Dictionary<string, int> talentBonuses = null, ObjectData staffObject = null)
	{
		// A skill name of "nothing" returns null rather than a tooltip, so callers must handle
		// null.
		if (skillName == "nothing")
		{
			return null;
		}
		// Same build as GetSkillTooltip but for the next level: the raw value and every talent
		// boost use skillValue + 1, and the headline number is shown in the positive colour.
		int finalValue = Mathf.RoundToInt((float)((skillValue + 1) * 10));
		var tooltip = new System.Text.StringBuilder(SS.Get("skillTooltip", new object[] {
			ExtensionMethods.ColoriseText(finalValue.ToString(), AnimalStats.posColor),
			SS.Get(skillName)
		}));
		using (Dictionary<string, float>.Enumerator enumerator = StaffDesign.skillBoosts[skillName].GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<string, float> keyValuePair = enumerator.Current;
				int talentBoost = StaffDesign.GetBoostFromTalent(skillName, keyValuePair.Key, talentValues, talentBonuses, skillValue + 1);
				finalValue += talentBoost;
				tooltip.Append("\n" + SS.Get("talentBonus", new object[] {
					talentBoost.ToStringWithSign(),
					SS.Get(keyValuePair.Key)
				}).ColoriseText(talentBoost > 0 ? AnimalStats.posColor : AnimalStats.negColor));
			}
		}
		if (staffObject != null)
		{
			tooltip.Append(string.Join(string.Empty, staffObject.hosting.GetObjectsHostedOnMe().Select(child => child.Get<string, int, string>(Events.GetSkillString, skillName, finalValue)).ToArray()));
			finalValue += staffObject.hosting.GetObjectsHostedOnMe().Sum(c => c.Get<string, int, int, int>(Events.GetSkillChange, skillName, finalValue, int.MinValue));
		}

		tooltip.Append("\n" + SS.Get("finalSkillValue", new object[] {
			finalValue
		}));
		if (staffObject != null)
		{
			tooltip.Append(string.Join(string.Empty, staffObject.hosting.GetObjectsHostedOnMe().Select(child => child.Get<string, int, string>(Events.GetSkillNote, skillName, finalValue)).ToArray()));
		}
		return tooltip.ToString();
	}

	public void SetModInfo(ModInfo modInfo)
	{
	}
}
