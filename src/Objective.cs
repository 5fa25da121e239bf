/*
 * An objective is met when every one of its conditions reports complete against the model, and it
 * counts as met when it has no conditions. If sticks is set, the first success is stored in
 * complete, so later checks return true without asking the conditions again. Conditions also
 * supply inserts, which are gathered in condition order.
 */
using System.Collections.Generic;
using SimpleJSON;

public class Objective : ISpec
{
    public string id;
    public Condition[] conditions;
    public bool sticks;
    public bool complete = false;

    public string GetId()
    {
        return id;
    }

    public void Load(ScenarioSection section)
    {
        if (conditions != null)
        {
            for (int i = 0; i < conditions.Length; i++)
            {
                conditions[i].Load(section);
            }
        }
    }

    public bool IsComplete(Model model)
    {
        // A latched objective stays complete even if its conditions would now fail.
        if (complete) { return true; }
        if (conditions != null)
        {
            for (int i = 0; i < conditions.Length; i++)
            {
                // Stops at the first unmet condition, so the conditions after it are not
                // evaluated.
                if (!conditions[i].IsComplete(model))
                {
                    return false;
                }
            }
        }
        if (sticks)
        {
            complete = true;
        }
        return true;
    }

    public override string ToString()
    {
        return id;
    }

    internal bool HasInserts(out bool changed)
    {
        changed = false;
        bool hasInserts = false;
        if (conditions != null)
        {
            for (int i = 0; i < conditions.Length; i++)
            {
                // Visits every condition so that any of them can set changed.
                if (conditions[i].HasInserts(ref changed))
                {
                    hasInserts = true;
                }
            }
        }
        return hasInserts;
    }

    internal string[] GetInserts(Model model)
    {
        List<string> inserts = new List<string>();
        for (int i = 0; i < conditions.Length; i++)
        {
            // Each condition appends to the shared list.
            conditions[i].AddInserts(inserts, model);
        }
        return inserts.ToArray();
    }

    public void SetModInfo(ModInfo modInfo)
    {
    }
}
