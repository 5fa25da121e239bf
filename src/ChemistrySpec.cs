/*
 * Static definition of chemistry equipment read from JSON: outputs, reliability, repair
 * difficulty, acid and fix item name. PreLoad may attach a salinity spec from the skimming and
 * acid values. Load registers spec-level getters for stickers, connection checks and context text,
 * adds a skill tag, resolves the fix item spec and clamps acid. ChemistryData reads these values
 * and scales them at runtime. The static skill, sticker and context helpers are shared with
 * BreakdownSpec and ChemistryData.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

public class ChemistrySpec : AbstractObjectSpec{
	public int mechanical;
	public int skimming;
	public int nitrateReacting;
	public int uvSterilising;
	public int heating;
	public int chilling;
	public int light;
	public int reliability;
	public int difficulty;
	public int acid;
	public string fixItem;

	[JsonIgnore]
	public ObjectSpec fixItemSpec;

	ObjectSpec spec;

	public override void PreLoad(ObjectSpec spec){
		AddSalinityIfReq(spec);
	}

	public override void Load(ObjectSpec spec){
		spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);
		spec.RegisterGet<ObjectData, bool>(this, EventsSpec.CanConnectTo, CanConnectTo);
		spec.RegisterGet(this, EventsSpec.GetContext, GetContext);

		int skillNumber = GetSkillNumber();
		if(skillNumber > 0) {
			spec.tags.Add("skill_" + skillNumber);
		}

		if(fixItem == null) {
			fixItem = "15_toolbox";
		}
		fixItemSpec = Backbone.instance.store.allObjectSpecs[fixItem];

		// Negative acid is raised to zero. This runs after PreLoad, so AddSalinityIfReq saw the
		// unclamped value.
		acid = Mathf.Max(0,acid);

		this.spec = spec;
	}

	public override void UpdateSearchTags(ObjectSpec spec){
		FilterSearchTag(spec, "basicFiltering", mechanical);
		FilterSearchTag(spec, "skimming", skimming);
		FilterSearchTag(spec, "nitrateReacting", nitrateReacting);
		FilterSearchTag(spec, "uvSterilising", uvSterilising);
		FilterSearchTag(spec, "heating", heating);
		FilterSearchTag(spec, "chilling", chilling);
		FilterSearchTag(spec, "light", light);
		// Shifting by 30 makes the tag appear only for difficulty above 30, the lowest tier of
		// GetSkillNumberFromDifficulty.
		FilterSearchTag(spec, "skillRequired", difficulty-30);
		if (reliability.IsBetween(0, 100)){
			spec.AddSearchTag(SS.Get("equipment").ToLowerInvariant());
		}
		// With a null model, GetAcid checks whether the DLC is installed rather than a specific
		// game.
		FilterSearchTag(spec, "searchacid", GetAcid(null));
	}

	public override void CreateData(ObjectData o){
		if (o.chemistry == null){
			o.chemistry = new ChemistryData();
		}
	}

	List<StickerData> GetStickers (Model m){
		List<StickerData> list = new List<StickerData>();
		FilterSticker(list, "mechanical", mechanical, 7);
		FilterSticker(list, "skimming", skimming, 8);
		FilterSticker(list, "nitrateReacting", nitrateReacting, 9);
		FilterSticker(list, "uvSterilising", uvSterilising, 10);
		// Without a model the raw values are shown; with one, the game multipliers are applied as
		// in ChemistryData.GetHeating and GetChilling.
		FilterSticker(list, "heating", m == null? heating : Mathf.RoundToInt(heating * m.gameParameters.heatingMultiplier), 11);
		FilterSticker(list, "chilling", m == null ? chilling : Mathf.RoundToInt(chilling * m.gameParameters.chillingMultiplier), 12);
		if (light != 0){
			list.Add(new StickerData("light", light, SS.Get("provideLightSticker"), 13));
		}
		if (reliability != 0){
			string days = SS.Get("justDays", ((ChemistryData.AverageTicksToBreakdown(reliability, m)/DateAndTimeData.TicksInDay).ToString("0")), SS.Get("days"));
			list.Add(StickerData.Model(days, SS.Get("reliabilitySticker", days, SS.Get(fixItem)), fixItem, 30, false));
		}
		StickerData skillSticker = GetSkillSticker();
		if(skillSticker != null) {
			list.Add(skillSticker);
		}

		FilterSticker(list, "acid", GetAcid(m), 14);
		return list;
	}

	public StickerData GetSkillSticker() {
		int num = GetSkillNumber();
		if(num <= 0)
			return null;
		string key = "skill_" + num;
		return new StickerData(key, null, SS.Get(key + "Sticker", SS.Get("fixingSkill")));
	}

	public static int GetSkillNumberFromDifficulty(int difficulty) {
		// Tiers: 91 and above gives 3, 61 to 90 gives 2, 31 to 60 gives 1, and 30 or below gives
		// 0. For example, 60 gives 1 and 61 gives 2.
		if(difficulty > 90)
			return 3;
		if(difficulty > 60)
			return 2;
		if(difficulty > 30)
			return 1;
		return 0;
	}

	public static void FilterSticker(List<StickerData> list, string type, int value, int order){
		if (value != 0){
			list.Add(new StickerData(type, value, SS.Get(type + "Sticker"), order));
		}
	}

	public static void FilterSearchTag(ObjectSpec spec, string type, int value){
		// Only positive values add a tag, whereas stickers appear for any nonzero value.
		if (value > 0){
			spec.AddSearchTag(SS.Get(type));
		}
	}

	public bool CanConnectTo(ObjectData o){
		// Equipment can link only to objects that carry tank or pump data.
		return o.tank != null || o.pump != null;
	}

	string GetContext (){
		return 	"" +
			ContextIcon("mechanical", mechanical) +
			ContextIcon("skimming", skimming) +
			ContextIcon("biological", nitrateReacting) +
			ContextIcon("uvSterilising", uvSterilising) +
			ContextIcon("heating", heating) +
			ContextIcon("chilling", chilling) +
			ContextIcon("light", light) +
			ContextIcon("acid", GetAcid(ModelThread.model));
	}

	public static string ContextIcon(string type, int value){
		if(value != 0) {
			// For example, ("heating", 5) yields "  - <sprite name="heating"> 5", an inline sprite
			// tag followed by the value.
			return "  - <sprite name=\"" + type + "\"> " + value;
		}
		return string.Empty;
	}

	internal int GetSkillNumber() {
		return GetSkillNumberFromDifficulty(difficulty);
	}

	public int GetAcid (Model m)
	{
		// Without a model, acid counts if the DLC is installed. With a model, that game must have
		// the DLC and pH enabled. Otherwise acid reads as 0.
		if (m == null)
		{
			if (ModInfo.IsDLCInstalled(ModInfo.DLCTagFreshwaterFrenzy))
			{
				return acid;
			}
		} else 
		if (m.IsDLCPresent(ModInfo.DLCTagFreshwaterFrenzy) && !m.gameParameters.phDisabled)
		{
			return acid;
		}
		return 0;
	}

	public int GetAlkaline(Model m)
	{
		return 0;
	}

	internal void AddSalinityIfReq(ObjectSpec spec){
		if(spec.salinity == null) {
			// This applies only when the JSON gave no salinity spec. Skimming marks the item
			// saltwater-capable and drops its acid; otherwise nonzero acid marks it
			// freshwater-capable.
			if(skimming != 0) {
				spec.salinity = new SalinitySpec {
					canGoInSaltwater = true
				};
				acid = 0;
			} else if(acid != 0){
				spec.salinity = new SalinitySpec {
					canGoInFreshwater = true
				};
			}
		}
	}
}
