/*
 * Lets a poster connect to tanks, at most one poster per tank. A model-wide map from tank uid to
 * poster uid enforces the limit. The poster builds its own AnimalStats from the number of distinct
 * animal specs hosted in its connected tanks and from the bonus tags found on their stats. It then
 * has its PointGeneratorData recompute, which reads those stats through GetAnimalStats. Guests
 * viewing it may gain prestige, limited per guest by a seen counter. Stats are rebuilt on load and
 * connect, and rebuilt later on disconnect or removal. Every handler except AddPrestigeData does
 * nothing when the model reports no posters present.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class PosterData : ObjectDataChild
{
	PosterSpec spec;
	AnimalStats stats;
	static HashSet<ObjectSpec> alreadyFound = new HashSet<ObjectSpec>();
	/// <summary>
	/// Static scratch list shared by all posters. GetUniqueSpecCountAndPopulateTags fills it, and
	/// each caller must clear it after reading, as SetupStats and GetStickers do.
	/// </summary>
	static List<string> MatchedTags = new List<string>();

	/// <summary>
	/// Model-wide link from tank uid to poster uid, shared by every poster.
	/// </summary>
	AutoPrimitiveDictionary<int, int> posterByTank => o.model.interaction.link["poster"];

	/// <summary>
	/// A tank is accepted only when no poster is recorded for it yet. Init adds this to the
	/// connector's checks.
	/// </summary>
	bool CanConnectToTank(ObjectData tank)
	{
		// Just needs to not already have a poster.
		return !posterByTank.ContainsKey(tank.uid);
	}
	
	/// <summary>
	/// An existing entry is overwritten after the warning, so the last poster set wins.
	/// </summary>
	void SetTankPoster(ObjectData tank, ObjectData poster)
	{
		if(posterByTank.ContainsKey(tank.uid))
			Debug.LogWarning($"Warning: tank {tank.name} already has a poster {poster.name}");
		posterByTank[tank.uid] = poster.uid;
	}

	void RemoveTankPoster(ObjectData tank)
	{
		posterByTank.Remove(tank.uid);
	}

	public override void RegisterCallbacks()
	{
		o.RegisterDo(this, Events.Init, Init);
		o.RegisterDo(this, Events.PostLoad, PostLoad);
		o.RegisterDo<ObjectData>(this, Events.ConnectTo, ConnectTo);
		o.RegisterDo<List<PrestigeData>, ObjectData>(this, Events.AddPrestigeData, AddPrestigeData);
		o.RegisterGet(this, Events.GetStickers, GetStickers);
		o.RegisterGet(this, Events.GetAnimalStats, GetAnimalStats);
		o.RegisterDo<ObjectData>(this, Events.DisconnectObjectFromConnector, DisconnectObjectFromConnector);
		o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
		spec = o.GetSpec().poster;
	}

	void Init()
	{
		if(!o.model.IsPostersPresent())
			return;
		o.connectTo.OtherCanConnectChecks += CanConnectToTank;
	}

	/// <summary>
	/// Rebuilds the stats after loading and records each connected tank in the link map. The pooled
	/// list is returned and must not be used afterwards.
	/// </summary>
	void PostLoad()
	{
		if(!o.model.IsPostersPresent())
			return;
		SetupStats();
		var tanks = o.Get<List<ObjectData>>(Events.GetConnectedObjects);
		foreach(var tank in tanks)
		{
			SetTankPoster(tank, o);
		}
		tanks.ReturnToListPool();
	}
	
	void ConnectTo(ObjectData connectToObj)
	{
		if(!o.model.IsPostersPresent())
			return;
		SetupStats();
		SetTankPoster(connectToObj, o);
	}

	/// <summary>
	/// The stats object is created once and then reused; later calls only recompute its values. For
	/// example, with 3 distinct animals, 2 matched tags, ecologyPerUniqueChild 2 and
	/// ecologyPerBonusTag 1, ecology is 3*2 + 2*1 = 8. The order matters: the values are set, then
	/// UpdateBasicPoints runs, then the point generator recomputes.
	/// </summary>
	void SetupStats()
	{
		if(stats == null)
		{
			stats = new AnimalStats();
			stats.ecology = new AnimalStats.EcologyValue();
			stats.science = new AnimalStats.ScienceValue();
			stats.prestige = new AnimalStats.PrestigeValue();
			stats.Load(o.GetSpec(), 0);
		}
		// Get variable values
		var uniqueChildCount = GetUniqueSpecCountAndPopulateTags(); // Only counts different spec types.

		stats.ecology.value = uniqueChildCount * spec.ecologyPerUniqueChild + MatchedTags.Count * spec.ecologyPerBonusTag;
		stats.science.value = uniqueChildCount * spec.sciencePerUniqueChild + MatchedTags.Count * spec.sciencePerBonusTag;
		stats.prestige.value = uniqueChildCount * spec.prestigePerUniqueChild + MatchedTags.Count * spec.prestigePerBonusTag;
		stats.UpdateBasicPoints();
		o.pointGenerator.UpdatePointValue();
		
		MatchedTags.Clear();
	}

	/// <summary>
	/// Distinct specs are counted across all hosted objects in the connected tanks. A spec seen
	/// twice is skipped, and only specs with an animal component raise the count, though non-animal
	/// specs can still add tags. Tags are deduplicated by their localized name.
	/// </summary>
	int GetUniqueSpecCountAndPopulateTags()
	{
		var contents = o.Get<List<ObjectData>>(Events.GetConnectedObjects);
		int count = 0;
		var found = new HashSet<ObjectSpec>();
		foreach(var animal in contents)
		{
			var hostings = animal.hosting;
			if(hostings != null)
			{
				foreach(var hosted in hostings.GetObjectsHostedOnMe())
				{
					// If already counted that type of animal, don't count again
					if(!found.Contains(hosted.GetSpec()))
					{
						found.Add(hosted.GetSpec());
						if(hosted.animal != null)
						{
							count++;
						}
						if(spec.bonusTagFields != null)
						{
							var stats = hosted.Get<AnimalStats>(Events.GetAnimalStats);
							if(stats != null)
							{
								for (var i = 0; i < spec.bonusTagFields.Count; i++)
								{
									// The pattern match fails on null, so only care requirements
									// that are actually set on the hosted object's stats produce a
									// tag.
									if(spec.bonusTagFields[i].GetValue(stats) is AnimalStats.CareRequirement req)
									{
										var name = SS.Get(req.customNameCode == null ? spec.bonusTags[i] : req.customNameCode);
										if(!MatchedTags.Contains(name))
											MatchedTags.Add(name);
									}
								}
							}
						}
					}
				}
			}
		}
		contents.ReturnToListPool();
		return count;
	}

	/// <summary>
	/// Reads stats, so SetupStats must have run first. With enjoyLimit 2 and complainLimit 4, a
	/// guest's first two enjoyed views give prestige with counters 1 and 2. The third only raises
	/// the counter to 3. The fourth reaches 4 and adds a zero-prestige ".limit" complaint.
	/// </summary>
	void AddPrestigeData(List<PrestigeData> list, ObjectData guest)
	{
		var seen = guest.guest.seen;
		var prestigeValue = stats.prestige.value;
		// Nothing happens when the poster has no prestige or the enjoyChance roll fails, and the
		// seen counter is left unchanged.
		if(prestigeValue > 0 && o.model.RandomRange(0f, 1f) < spec.enjoyChance)
		{
			int prestigeToGain = o.model.RandomRange(1, prestigeValue);
			int num;
			if(!seen.unique.TryGetValue(spec.seenId, out num) || num < spec.enjoyLimit)
			{
				list.Add(new PrestigeData(prestigeToGain, SS.Get(spec.thoughtString, SS.Get(o.GetModifiedId())), o, guest));
				if(num == 0)
					seen.unique[spec.seenId] = 1;
				else
					seen.unique[spec.seenId] = num + 1;
			}
			else
			{
				num++;
				seen.unique[spec.seenId] = num;
				if(num >= spec.complainLimit)
					list.Add(new PrestigeData(0, SS.Get(spec.thoughtString + ".limit", SS.Get(o.GetModifiedId())), o, guest));
			}
		}
	}

	/// <summary>
	/// Recomputes the totals from the current tank contents rather than from the cached stats. A
	/// text entry is built only for each nonzero type. MatchedTags is used in the explanations and
	/// cleared before returning.
	/// </summary>
	List<StickerData> GetStickers()
	{
		if(!o.model.IsPostersPresent())
			return null;
		var instanceStickers = new List<StickerData>();

		var stat = GetUniqueSpecCountAndPopulateTags();

		int ecoValueToUse = stat * spec.ecologyPerUniqueChild + MatchedTags.Count * spec.ecologyPerBonusTag;
		int sciValueToUse = stat * spec.sciencePerUniqueChild + MatchedTags.Count * spec.sciencePerBonusTag;
		int preValueToUse = stat * spec.prestigePerUniqueChild + MatchedTags.Count * spec.prestigePerBonusTag;

		StringBuilder ecologyPointString = null;
		StringBuilder sciencePointString = null;
		StringBuilder prestigePointString = null;
		
		if(ecoValueToUse != 0)
		{
			ecologyPointString = new StringBuilder();
			ecologyPointString.Append(SS.Get(spec.pointIntroString, SS.Get("ecology"), "ecology"));
			ecologyPointString.Append("\n\n");
		}

		if(sciValueToUse != 0)
		{
			sciencePointString = new StringBuilder();
			sciencePointString.Append(SS.Get(spec.pointIntroString, SS.Get("science"), "science"));
			sciencePointString.Append("\n\n");
		}
		
		if(preValueToUse != 0)
		{
			prestigePointString = new StringBuilder();
			prestigePointString.Append(SS.Get(spec.pointIntroString, SS.Get("prestige"), "prestige"));
			prestigePointString.Append("\n\n");
		}

		string variablesText = string.Empty;
		if(MatchedTags.Count > 0)
		{
			// Matched tag names are joined and coloured with the bonus tag colour for use in every
			// explanation line.
			variablesText = string.Join(", ", MatchedTags.ToArray()).ColoriseText(PosterSpec.BonusTagColor);
		}
		
		if(ecologyPointString != null)
			ecologyPointString.AppendLine(SS.Get(spec.pointExplanationString, 
				SS.Get("ecology"), "ecology", 
				ecoValueToUse, stat, spec.ecologyPerUniqueChild, MatchedTags.Count, spec.ecologyPerBonusTag, 
				variablesText));

		if(sciencePointString != null)
			sciencePointString.AppendLine(SS.Get(spec.pointExplanationString,
				SS.Get("science"), "science",
				sciValueToUse, stat, spec.sciencePerUniqueChild, MatchedTags.Count, spec.sciencePerBonusTag,
				variablesText));
		
		if(prestigePointString != null)
			prestigePointString.AppendLine(SS.Get(spec.pointExplanationString,
				SS.Get("prestige"), "prestige",
				preValueToUse, stat, spec.prestigePerUniqueChild, MatchedTags.Count, spec.prestigePerBonusTag,
				variablesText));
		
		MatchedTags.Clear();
		if(ecologyPointString != null)
			instanceStickers.Add(new StickerData("ecology", ecoValueToUse, ecologyPointString.ToString(), 0));
		if(sciencePointString != null)
			instanceStickers.Add(new StickerData("science", sciValueToUse, sciencePointString.ToString(), 1));
		if(prestigePointString != null)
			instanceStickers.Add(new StickerData("prestige", preValueToUse, prestigePointString.ToString(), 2));
		return instanceStickers;
	}

	AnimalStats GetAnimalStats()
	{
		return stats;
	}

	void RemovedFromGameWorld()
	{
		if(!o.model.IsPostersPresent())
			return;
		var tanks = o.Get<List<ObjectData>>(Events.GetConnectedObjects);
		foreach(var tank in tanks)
		{
			RemoveTankPoster(tank);
		}
		tanks.ReturnToListPool();
		// The stat rebuild is queued with ModelThread.DoLate. The isAlive check skips it if the
		// poster is no longer alive when it runs.
		ModelThread.DoLate(delegate { if(o.isAlive) { SetupStats(); } });
	}
	
	void DisconnectObjectFromConnector(ObjectData obj)
	{
		if(!o.model.IsPostersPresent())
			return;
		RemoveTankPoster(obj);
		ModelThread.DoLate(delegate { if(o.isAlive) { SetupStats(); } });
	}
}

/// <summary>
/// Designer-set values for posters: the per-unique-animal and per-bonus-tag point rates, the
/// enjoyment and complaint limits and chance, and the localization keys.
/// </summary>
public class PosterSpec : AbstractObjectSpec
{
	public int enjoyLimit;
	public float enjoyChance;
	public int complainLimit;
	public string pointIntroString;
	public string pointExplanationString;
	public string seenId;
	public string thoughtString;
	public int prestigePerUniqueChild;
	public int ecologyPerUniqueChild;
	public int sciencePerUniqueChild;
	public List<string> bonusTags;
	public int prestigePerBonusTag;
	public int ecologyPerBonusTag;
	public int sciencePerBonusTag;
	ObjectSpec spec;
	[Newtonsoft.Json.JsonIgnore]
	public List<System.Reflection.FieldInfo> bonusTagFields;
	[Newtonsoft.Json.JsonIgnore]
	public static Color BonusTagColor = Utility.ColorFromHex(0x84FCFFFF);

	/// <summary>
	/// Each name in bonusTags is resolved to an AnimalStats field by reflection. Names that match
	/// no field are skipped, and bonusTagFields stays null if none match.
	/// </summary>
	public override void Load(ObjectSpec spec)
	{
		spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);
		if(bonusTags != null)
		{
			foreach(var variable in bonusTags)
			{
				var f = typeof(AnimalStats).GetField(variable);
				if(f != null)
				{
					if(bonusTagFields == null)
						bonusTagFields = new List<System.Reflection.FieldInfo>();
					bonusTagFields.Add(f);
				}
			}
		}
		this.spec = spec;
	}

	public override void CreateData(ObjectData o)
	{
		if(o.poster == null)
			o.poster = new PosterData();
	}

	/// <summary>
	/// Spec-level stickers with blank values for each type this poster can produce, followed by the
	/// one-poster-per-tank notice.
	/// </summary>
	List<StickerData> GetStickers(Model m)
	{
		if(!m.IsPostersPresent())
			return null;
		var stickers = new List<StickerData>();
		if(ecologyPerUniqueChild > 0 || ecologyPerBonusTag > 0)
			stickers.Add(new StickerData("ecology", " ", SS.Get(pointIntroString, SS.Get("ecology"), "ecology"), 0));
		if(sciencePerUniqueChild > 0 || sciencePerBonusTag > 0)
			stickers.Add(new StickerData("science", " ", SS.Get(pointIntroString, SS.Get("science"), "science"), 1));
		if(prestigePerUniqueChild > 0 || prestigePerBonusTag > 0)
			stickers.Add(new StickerData("prestige", " ", SS.Get(pointIntroString, SS.Get("prestige"), "prestige"), 2));
		
		stickers.Add(StickerData.Model("1", SS.Get("posterLimit1PerTank"), spec.id, 99));
		return stickers;
	}
}
