/// <summary>
/// Scenario trigger that is met only when all of its conditions hold. Conditions are checked in
/// array order, and the first failure ends the check. An empty conditions array counts as met.
/// </summary>
public class Trigger
{
    public string id;
    public Condition[] conditions;
    public ScenarioAction[] doOnTrigger;
    public bool inactive;

    public bool IsComplete(Model model)
    {
        for(int i = 0; i<conditions.Length; i++)
        {
            if(!conditions[i].IsComplete(model))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Binds each condition to the owning section, as ScenarioSection.Init does for every trigger.
    /// </summary>
    public void Load(ScenarioSection section)
    {
        for (int i = 0; i < conditions.Length; i++)
        {
            conditions[i].Load(section);
        }
    }

    /// <summary>
    /// Always logs a warning and returns false.
    /// </summary>
    internal bool IsSameConditions(Trigger t)
    {
        UnityEngine.Debug.LogWarning("Warning: Not allowed to use IsSameConditions() outside of the editor. Too slow.");
        return false;
    }
}

/// <summary>
/// Holds a single bool value.
/// </summary>
public class ResetOpenLock
{
    public bool value;
}
