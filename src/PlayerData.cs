using System.Collections.Generic;
using UnityEngine;

public class PlayerData
{
    public ScenarioData scenario = new ScenarioData();
    public ResourceData resources = new ResourceData();
    public UnlockableManager unlockableManager = new UnlockableManager();
    public LogManager logManager = new LogManager();
    public HandData handData = new HandData();
    public AutoPrimitiveDictionary<string, int> nameNumbers = new AutoPrimitiveDictionary<string, int>();
    public StaffManager staffManager = new StaffManager();
    public ZoneManager zoneManager = new ZoneManager();
    public PrestigeList prestigeList = new PrestigeList();
    public ViewRateManager viewRateManager = new ViewRateManager();
    public AutoPrimitiveDictionary<string, int> values = new AutoPrimitiveDictionary<string, int>();

    // Late-generated for now, so it doesn't break save game compatibility.
    public BreedingManager breedingManager;
    [Newtonsoft.Json.JsonIgnore]
    public BreedingManager autoBreedingManager
    {
        get
        {
            if (breedingManager == null)
            {
                breedingManager = new BreedingManager();
                breedingManager.parents = new List<Breeding.ParentData>();
            }
            return breedingManager;
        }
    }

    public void PreInit(Model model)
    {
        if (model.IsBreedingPresent())
        {
            autoBreedingManager.PreInit(model);
        }
    }

    public void Init(Model model)
    {
        staffManager.Init(model);
        resources.Init(model);
        scenario.Init(model);
        unlockableManager.Init(model);
        handData.Init(model);
        zoneManager.Init(model);
        logManager.Init(model);
        prestigeList.Init(model);
        viewRateManager.Init(model);
    }

    /// <summary>
    /// Only the scenario runs while paused; prestige, view rate and resources stay frozen.
    /// </summary>
    public void UpdateWhilePaused()
    {
        scenario.Update();
    }

    public void Update() 
    {
        scenario.Update();
        prestigeList.Update();
        viewRateManager.Update();
        resources.Update();
    }

    /// <summary>
    /// Gets a displayable name of a certain category, and increments the number so that next time we call this
    /// function, we'll get a new, different name.
    /// e.g. gorillaName17.
    /// </summary>
    /// <param name="subtype"></param>
    /// <returns></returns>
    internal string GetNewName(string subtype)
    {
        // Pre-increment, so the first name of a subtype uses 1. Guest numbers wrap: after the name
        // using 99, the counter goes back to 0 and the next guest is numbered 1 again.
        var number = ++nameNumbers[subtype];
        if (subtype == "guest")
        {
            if (number >= 99)
            {
                nameNumbers[subtype] = 0;
            }
        }

        // When a "<subtype>Name" format string exists, the number is passed in as an argument;
        // otherwise it is appended to the key and looked up as a separate string, e.g.
        // "gorillaName17".
        if (SS.Exists(subtype + "Name"))
        {
            return SS.Get(subtype + "Name", number);
        }
        else
        {
            return SS.Get(subtype + "Name" + number);
        }
    }

    /// <summary>
    /// Gets a displayable name of a certain category, and increments the number so that next time we call this
    /// function, we'll get a new, different name.
    /// e.g. Tortoise 17
    ///  or  two-toed sloth 2
    /// </summary>
    internal string GetPerSpecName(string spec, string displayName = null)
    {
        // Each spec keeps its own counter in nameNumbers, so tortoises and sloths are numbered
        // separately.
        var number = ++nameNumbers[spec];

        if (displayName == null)
        {
            displayName = SS.Get(spec);
        }

        if (SS.Exists("perSpecNameFormat"))
        {
            return SS.Get("perSpecNameFormat", displayName, number);
        }
        else
        {
            return displayName + " " + number;
        }
    }

    public int GetLastNameNumber(string subtype)
    {
        return nameNumbers[subtype];
    }

    /// <summary>
    /// Steps the counter back one so the next name reuses the number just taken; nothing stops it
    /// from going below zero.
    /// </summary>
    internal void DecrementNameCount(string nameId)
    {
        nameNumbers[nameId]--;
    }
}
