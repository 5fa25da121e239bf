/*
 * Static breakdown settings read from JSON: reliability, difficulty and fix item name. Load
 * resolves the fix item to its spec and registers a spec-level sticker getter for use without a
 * live object. CreateData attaches BreakdownData to objects that lack it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class BreakdownSpec : AbstractObjectSpec {
	public int reliability;
	public int difficulty;
	public string fixItem;

	[JsonIgnore]
	public ObjectSpec fixItemSpec;

	public override void Load(ObjectSpec spec){
		spec.RegisterGet<Model, System.Collections.Generic.List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);
		// With no fix item given, the toolbox is used. The store lookup then needs the name to
		// exist among all object specs.
		if(fixItem == null) {
			fixItem = "15_toolbox";
		}
		fixItemSpec = Backbone.instance.store.allObjectSpecs[fixItem];
	}

	public override void CreateData(ObjectData o){
		if (o.breakdown == null){
			o.breakdown = new BreakdownData();
		}
	}

	public override void UpdateSearchTags(ObjectSpec spec){
		spec.AddSearchTag(SS.Get("equipment").ToLowerInvariant());
	}

	List<StickerData> GetStickers (Model m){
		List<StickerData> list = new List<StickerData>();
		StickerData skillSticker = GetSkillSticker();
		if(skillSticker != null) {
			list.Add(skillSticker);
		}
		if (reliability != 0){
			// The day count is the average ticks to breakdown divided by
			// DateAndTimeData.TicksInDay, formatted with no decimals.
			string days = SS.Get("justDays", ((ChemistryData.AverageTicksToBreakdown(reliability, m)/DateAndTimeData.TicksInDay).ToString("0")), SS.Get("days"));
			list.Add(StickerData.Model(days, SS.Get("reliabilitySticker", days, SS.Get(fixItem)), fixItem, 30, false));
		}
		return list;
	}

	public StickerData GetSkillSticker() {
		int num = GetSkillNumber();
		// A difficulty of 30 or less maps to skill 0, so no skill sticker is shown.
		if(num <= 0)
			return null;
		string key = "skill_" + num;
		return new StickerData(key, null, SS.Get(key + "Sticker", SS.Get("fixingSkill")));
	}

	internal int GetSkillNumber() {
		return ChemistrySpec.GetSkillNumberFromDifficulty(difficulty);
	}
}
