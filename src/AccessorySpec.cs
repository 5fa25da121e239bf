/*
 * Gives an accessory object spec its list of effects and turns those effects into skill, capacity
 * and talent bonuses. Load registers a sticker getter on the owning ObjectSpec and keeps that
 * spec, so GetStickers can read its id. CreateData attaches an AccessoryData to the object data.
 * Each Get...Change method scans the effects in list order, returns the first match's bonus, and
 * returns 0 if nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AccessorySpec : AbstractObjectSpec {
    //Copy from ObjectSpec
    ObjectSpec spec;
    public List<Effect> effects;

    public override void Load(ObjectSpec spec) {
        spec.RegisterGet(this, EventsSpec.GetStickers, (Func<Model, List<StickerData>>)GetStickers);

        this.spec = spec;
    }

    public override void CreateData(ObjectData o) {
        // An existing AccessoryData is kept, so repeated calls don't replace its state.
        if (o.accessory == null) {
            o.accessory = new AccessoryData();
        }
    }

    List<StickerData> GetStickers(Model m) {
        // When accessories are absent this returns null rather than an empty list.
        if (m.IsAccessoriesPresent()) {
            List<StickerData> stickers = new List<StickerData>();

            stickers.Add(new StickerData("accessoryImprovement", null, SS.Get($"{spec.id}.effect"), 30));

            return stickers;
        }

        return null;
    }

    public int GetSkillChange(string skillId, int currrentSkill, int difficulty, bool ignoreDifficulty = false) {
        foreach (var effect in effects) {
            if (effect.increaseSkill != null && skillId == effect.increaseSkill.id) {
                // A bound of 0 means no limit on that side, and ignoreDifficulty skips both
                // bounds.
                if (ignoreDifficulty || effect.increaseSkill.aboveTaskDifficulty == 0 || difficulty >= effect.increaseSkill.aboveTaskDifficulty) {
                    if (ignoreDifficulty || effect.increaseSkill.belowTaskDifficulty == 0 || difficulty <= effect.increaseSkill.belowTaskDifficulty) {
                        // The percent is the size of the change itself, not a total multiplier: a
                        // valuePercent of 0.3 on a skill of 10 returns 3.
                        if (effect.increaseSkill.valuePercent != 0) {
                            return Mathf.RoundToInt(currrentSkill * effect.increaseSkill.valuePercent);
                        } else {
                            return effect.increaseSkill.value;
                        }
                    }
                }
            }
        }

        return 0;
    }

    public int GetCapacityChange(string item, int currentCapacity) {
        foreach (var effect in effects) {
            if (effect.increaseCapacity != null) {
                // Short-circuiting means the spec store is only consulted for a tag when the id
                // doesn't match.
                if(effect.increaseCapacity.id == item || SingletonPrefab<Backbone>.instance.store.allObjectSpecs[item].HasTag(effect.increaseCapacity.tag)) {
                    return Mathf.RoundToInt(currentCapacity * effect.increaseCapacity.valuePercent);
                }
            }
        }

        return 0;
    }

    public int GetTalentChange(string talentId) {
        foreach(var effect in effects) {
            if(effect.increaseTalent != null && effect.increaseTalent.id == talentId) {
                return effect.increaseTalent.value;
            }
        }

        return 0;
    }

    /// <summary>
    /// Each kind of increase is optional, and a null field means the effect doesn't give that kind.
    /// </summary>
    public class Effect {
        public IncreaseSkill increaseSkill;
        public IncreaseCapacity increaseCapacity;
        public IncreaseTalent increaseTalent;

        public class IncreaseSkill {
            public string id;
            public int value;
            public float valuePercent;
            public int aboveTaskDifficulty;
            public int belowTaskDifficulty;

        }
        public class IncreaseCapacity {
            public string id;
            public string tag;
            public float valuePercent;

        }
        public class IncreaseTalent {
            public string id;
            public int value;

        }

    }
}
