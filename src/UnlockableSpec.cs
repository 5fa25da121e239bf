/*
 * Holds an object's unlock rules: what unlocks it, its tags, level, rarity and start-of-rank flag.
 * The cost comes from game parameters by level and point type.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class UnlockableSpec : AbstractObjectSpec {

	public PointType type;
	public string unlockedBy;
	public HashSet<string> unlockedByMany;
	public HashSet<string> unlockTags;
	public int availableLevel;
	public bool autoUnlock;
	public int howRare;
	public bool unlockedAtStartOfRank;

	public override void CreateData(ObjectData o){
		if(o.unlockable == null){
			o.unlockable = new UnlockableData();
		}
	}

	internal int GetCost(Model m){
		return m.gameParameters.GetUnlockCost(this.availableLevel, this.type);
	}

	/// <summary>
	/// The tag set is created on first use; adding a duplicate tag has no effect.
	/// </summary>
	internal void AddUnlockTag(string v){
		if(this.unlockTags == null){
			this.unlockTags = new HashSet<string>();
		}
		this.unlockTags.Add(v);
	}
}
