using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The randomised half of the hiring list: candidates made up from random looks, talents and
/// skills, with now and then one of the designed staff from the shuffled design queue.
/// </summary>
public partial class AvailableStaffManager {
    // One candidate in this many, when no skill is forced, is the next designed staff member.
    const int DesignedStaffEvery = 3;
    // Mesh choices are numbers from 0 to 99: the mesh selector takes them modulo the choices and
    // compares them with its percentage chances.
    const int AppearanceRange = 100;

    /// <summary>
    /// Adds one candidate to the hiring list. A forced skill is always among the candidate's skills.
    /// </summary>
    void AddRandomisedStaff(string forcedSkill) {
        ObjectData objectData = model.CreateObjectDataOnly("aquarist");
        if (forcedSkill == null && IsDesignedStaffTurn()) {
            objectData.staff.ManualCreate(designedStaffOrder.Dequeue());
        }
        else {
            CreateRandomStaff(objectData, forcedSkill);
        }
        availableStaffUIDs.Add(objectData.uid);
        availableStaff.Add(objectData);
    }

    bool IsDesignedStaffTurn() {
        designedStaffCounter++;
        if (designedStaffCounter < DesignedStaffEvery || designedStaffOrder == null || designedStaffOrder.Count == 0) {
            return false;
        }
        designedStaffCounter = 0;
        return true;
    }

    /// <summary>
    /// A candidate of no design (staffId stays null, so a leaving one isn't queued as a design):
    /// its own look, talents, skills, a name from the shuffled name list and a description that
    /// fits it.
    /// </summary>
    void CreateRandomStaff(ObjectData objectData, string forcedSkill) {
        StaffData staff = objectData.staff;
        staff.staffId = null;
        staff.appearance = RandomAppearance();

        int minTalent = Parameters.values.staffMinTalents;
        int maxTalent = Parameters.values.staffMaxTalents;
        if (maxTalent < minTalent) {
            int swap = minTalent;
            minTalent = maxTalent;
            maxTalent = swap;
        }
        staff.talents.Clear();
        foreach (string talent in StaffDesign.TalentsInOrder) {
            staff.talents[talent] = Mathf.Clamp(model.RandomRange(minTalent, maxTalent + 1), 0, (int)StaffDesign.TalentCap);
        }

        staff.skills.Clear();
        staff.priorities.Clear();
        foreach (var skill in RandomSkills(forcedSkill)) {
            staff.skills[skill.Key] = skill.Value;
            staff.priorities[skill.Key] = 1;
        }

        RefillNameListIfEmpty();
        if (randomisedStaffNameNumbers.Count > 0) {
            objectData.SetName(SS.Get("guestName" + randomisedStaffNameNumbers.Dequeue()));
        }

        StaffDescriptionFitter fitter = Parameters.values.staffDescriptionFitter;
        if (fitter != null) {
            staff.desc = fitter.GetDescriptionCode(staff, model.RandomRange);
        }
        staff.ManualCreatePostProcess();
    }

    StaffDesign.Model RandomAppearance() {
        return new StaffDesign.Model {
            gender = model.RandomRange(0, 2),
            skin = model.RandomRange(0, AppearanceRange),
            cap = model.RandomRange(0, AppearanceRange),
            hair = model.RandomRange(0, AppearanceRange),
            hairTex = model.RandomRange(0, AppearanceRange),
            head = model.RandomRange(0, AppearanceRange),
            upper = model.RandomRange(0, AppearanceRange),
            lower = model.RandomRange(0, AppearanceRange),
            glasses = model.RandomRange(0, AppearanceRange),
            glassesTex = model.RandomRange(0, AppearanceRange)
        };
    }

    /// <summary>
    /// One skill point plus up to staffMaxStartingSkillAddon more; staffSkillPower above 1 makes
    /// the extra points rarer. The first point goes to the forced skill, if any, and every other
    /// point to a skill drawn by randomSkillWeights, no skill past StaffDesign.MaxSkill.
    /// </summary>
    Dictionary<string, int> RandomSkills(string forcedSkill) {
        var skills = new Dictionary<string, int>();
        int addon = Mathf.Max(0, Parameters.values.staffMaxStartingSkillAddon);
        float power = Parameters.values.staffSkillPower > 0 ? Parameters.values.staffSkillPower : 1f;
        int extra = Mathf.Min(addon, Mathf.FloorToInt(Mathf.Pow(model.RandomRange(0f, 1f), power) * (addon + 1)));
        int points = Mathf.Min(1 + extra, StaffDesign.MaxSkillsTotal);

        if (forcedSkill != null) {
            if (StaffDesign.OrderOfSkills.ContainsKey(forcedSkill)) {
                skills[forcedSkill] = 1;
                points--;
            }
            else {
                Debug.LogWarning("Warning: forced staff skill {0} is not a known skill.".Insert(forcedSkill));
            }
        }
        for (; points > 0; points--) {
            string skill = RandomWeightedSkill(skills);
            if (skill == null) {
                break;
            }
            int level;
            skills.TryGetValue(skill, out level);
            skills[skill] = level + 1;
        }
        return skills;
    }

    /// <summary>
    /// Draws a skill by its weight (equal weights when none are given), leaving out skills already
    /// at the maximum; null when none is left.
    /// </summary>
    string RandomWeightedSkill(Dictionary<string, int> current) {
        Dictionary<string, int> weights = Parameters.values.randomSkillWeights;
        var candidates = new List<string>();
        var candidateWeights = new List<int>();
        int total = 0;
        foreach (string skill in StaffDesign.SkillsInOrder) {
            int weight = 1;
            if (weights != null && weights.Count > 0) {
                weights.TryGetValue(skill, out weight);
            }
            int level;
            current.TryGetValue(skill, out level);
            if (weight <= 0 || level >= StaffDesign.MaxSkill) {
                continue;
            }
            candidates.Add(skill);
            candidateWeights.Add(weight);
            total += weight;
        }
        if (total == 0) {
            return null;
        }
        int roll = model.RandomRange(0, total);
        for (int i = 0; i < candidates.Count; i++) {
            roll -= candidateWeights[i];
            if (roll < 0) {
                return candidates[i];
            }
        }
        return candidates[candidates.Count - 1];
    }
}
