using System;

/// <summary>
/// Hooks an object's skill, capacity and talent queries up to its AccessorySpec. Every handler
/// returns zero or an empty string while the accessories feature is absent from the model.
/// </summary>
public class AccessoryData : ObjectDataChild {
    AccessorySpec spec;

    public override void RegisterCallbacks() {
        //These are all of the event handlers for our effects structure
        o.RegisterGet(this, Events.GetSkillChange, (Func<string, int, int, int>)GetSkillChange);
        o.RegisterGet(this, Events.GetCapacityChange, (Func<string, int, int>)GetCapacityChange);

        o.RegisterGet(this, Events.GetTalentChange, (Func<string, int>)GetTalentChange);


        o.RegisterGet(this, Events.GetSkillString, (Func<string, int, string>)GetSkillString);
        o.RegisterGet(this, Events.GetSkillNote, (Func<string, int, string>)GetSkillNote);
        o.RegisterGet(this, Events.GetTalentString, (Func<string, string>)GetTalentString);

        //Copy the spec
        spec = o.GetSpec().accessory;
    }

    int GetSkillChange(string skillId, int currentSkill, int difficulty) {
        //If db's not installed, doesn't do anything
        if (!o.model.IsAccessoriesPresent()) {
            return 0;
        }

        return spec.GetSkillChange(skillId, currentSkill, difficulty);
    }
    int GetCapacityChange(string item, int currentCapacity) {
        //If db's not installed, doesn't do anything
        if (!o.model.IsAccessoriesPresent()) {
            return 0;
        }

        return spec.GetCapacityChange(item, currentCapacity);
    }
    int GetTalentChange(string talentId) {
        //If db's not installed, doesn't do anything
        if (!o.model.IsAccessoriesPresent()) {
            return 0;
        }

        return spec.GetTalentChange(talentId);
    }

    string GetSkillString(string skillId, int currentSkill) {
        //If db's not installed, doesn't do anything
        if (!o.model.IsAccessoriesPresent()) {
            return string.Empty;
        }

        // int.MinValue passes a zero aboveTaskDifficulty but fails any positive minimum. So the
        // tooltip shows only bonuses that don't need a minimum difficulty.
        int change = spec.GetSkillChange(skillId, currentSkill, int.MinValue);
        if (change != 0) {
            return "\n" + SS.Get("talentBonus", change.ToStringWithSign(), SS.Get(o.specId)).ColoriseText(change > 0 ? AnimalStats.posColor : AnimalStats.negColor);
        } else {
            return string.Empty;
        }
    }

    string GetSkillNote(string skillId, int currentSkill) {
        //If db's not installed, doesn't do anything
        if (!o.model.IsAccessoriesPresent()) {
            return string.Empty;
        }
        //Ignore task difficulty so any improvement is visible
        int change = spec.GetSkillChange(skillId, currentSkill, 0, true);
        // A note only shows for a positive change and only when the localised key exists, so
        // missing text never shows up as a raw key.
        if (change > 0 && SS.Exists($"{o.specId}.skillNote")) {
            return "\n\n" + SS.Get($"{o.specId}.skillNote");
        }

        return string.Empty;
    }
    string GetTalentString(string talentId) {
        if (!o.model.IsAccessoriesPresent()) {
            return string.Empty;
        }

        int change = spec.GetTalentChange(talentId);
        if (change != 0) {
            return "\n" + SS.Get("talentBonus", change.ToStringWithSign(), SS.Get(o.specId)).ColoriseText(change > 0 ? AnimalStats.posColor : AnimalStats.negColor);
        } else {
            return string.Empty;
        }
    }
}
