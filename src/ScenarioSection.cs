/*
 * Drives one scenario section. Init binds its objectives and triggers to it. Start marks the
 * section as current, runs its start actions and stamps its start time. Update is called
 * repeatedly and checks one objective and one trigger every third call, once the objectives tab
 * exists and the world camera is not in mouse-look. Results and section completion reach the
 * objective UI through RenderThread.Do. PostAnimationSectionComplete runs the completion actions
 * and removes the section from the current list. Reward turns one reward into a single display
 * string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ScenarioSection
{
    public bool mainSection;
    public string sectionId;
    public string titleId;
    /// <summary>
    /// Set by Start from the day tick. finishedOnTick is set by PostAnimationSectionComplete.
    /// </summary>
    public int startedOnTick;
    public int finishedOnTick;
    public int startedOnSecond;
    public Reward reward;
    public List<string> inserts;
    public ScenarioAction[] doOnStart;
    public List<Objective> objectives;
    public List<Trigger> triggers;
    public ScenarioAction[] doOnComplete;
    public bool openLock;

    Model model;
    ScenarioData scenarioData;

    /// <summary>
    /// counter counts qualifying Update calls. With CheckPeriod 3, every third such call runs one
    /// check and then resets counter to 0.
    /// </summary>
    int counter;
    int CheckPeriod = 3;

    /// <summary>
    /// Round-robin cursor over objectives. completed tallies the objectives seen complete during
    /// the current pass.
    /// </summary>
    int objectiveCheckIndex;
    int completed;

    /// <summary>
    /// Round-robin cursor over triggers. It wraps by modulo and never resets on its own.
    /// </summary>
    int triggerCheckIndex;

    /// <summary>
    /// False until the objective tab has been requested. UIRecreated sets it back to false so the
    /// next Update requests the tab again.
    /// </summary>
    bool initialised;
    /// <summary>
    /// Set only through SetHasTab. Until then Update does nothing beyond requesting the tab.
    /// </summary>
    bool hasTab;

    /// <summary>
    /// Must run before Start or Update, since both read model and scenarioData. A null objectives
    /// or triggers list is skipped.
    /// </summary>
    public void Init(Model model, ScenarioData sd)
    {
        this.model = model;
        scenarioData = sd;
        if(objectives != null)
        {
            foreach (Objective o in objectives)
            {
                o.Load(this);
            }
        }

        if(triggers != null)
        {
            foreach (Trigger t in triggers)
            {
                t.Load(this);
            }
        }
    }

    internal void Update()
    {
        // Re-requests the tab after UIRecreated has cleared the flag, or on the first Update if
        // Start has not requested it.
        if(!initialised)
        {
            InitialiseObjectiveToggle();
        }

        // Checks pause while the world camera is in mouse-look or before the tab has been set.
        if(!SingletonPrefab<Backbone>.instance.worldCamera.mouseLook && hasTab)
        {
            counter++;
            if (counter >= CheckPeriod)
            {
                counter = 0;
                if (objectives != null && objectives.Count > 0)
                {
                    try
                    {
                        // Wraps the cursor in case the list shrank since the last check.
                        objectiveCheckIndex %= objectives.Count;
                        Objective objective = objectives[objectiveCheckIndex];
                        // Only one objective is tested per period. With 4 objectives, a full pass
                        // takes 4 × 3 = 12 qualifying Update calls.
                        if (objective.IsComplete(model))
                        {
                            completed++;
                            // The local objective is captured, so the deferred UI call refers to
                            // this objective and not to wherever the cursor points later.
                            RenderThread.Do(() => SingletonPrefab<Backbone>.instance.gameUI.objectiveToggles.SetObjectiveComplete(this, objective, true));
                        }
                        else
                        {
                            RenderThread.Do(() => SingletonPrefab<Backbone>.instance.gameUI.objectiveToggles.SetObjectiveComplete(this, objective, false));
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(new Exception("Error trying to do objective, ignoring this objective.", e));
                    }

                    // Advances even after an exception, so a throwing objective does not stall the
                    // cycle. That objective still counts as not complete.
                    objectiveCheckIndex++;

                    if (objectiveCheckIndex == objectives.Count)
                    {
                        // The section counts as complete only if every objective was seen complete
                        // within this same pass. Otherwise the tally and the cursor restart.
                        if (completed == objectives.Count)
                        {
                            RenderThread.Do(() => SingletonPrefab<Backbone>.instance.gameUI.objectiveToggles.SectionComplete(this));
                        }
                        else
                        {
                            completed = 0;
                            objectiveCheckIndex = 0;
                        }

                    }
                }

                if(triggers != null && triggers.Count > 0)
                {
                    try
                    {
                        triggerCheckIndex %= triggers.Count;
                        Trigger trigger = triggers[triggerCheckIndex];
                        // A fired trigger is marked inactive, so its actions run once unless
                        // ActivateTrigger re-enables it.
                        if (!trigger.inactive)
                        {
                            if (trigger.IsComplete(model))
                            {
                                // The actions run before the inactive flag is set. If Do throws,
                                // the trigger stays active and is tried again on a later pass.
                                scenarioData.Do(trigger.doOnTrigger, this);
                                trigger.inactive = true;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(new Exception("Error trying to do triggers, ignoring this trigger.", e));
                    }

                    triggerCheckIndex++;
                }
                // The text refresh is posted every period, whether or not either list exists.
                RenderThread.Do(() => SingletonPrefab<Backbone>.instance.gameUI.objectiveToggles.UpdateObjectiveText(this));
            }
        }
    }

    /// <summary>
    /// Sets the first trigger with a matching id to inactive = !value, then stops. Expects triggers
    /// to be non-null, and logs an error when no id matches.
    /// </summary>
    internal void ActivateTrigger(string triggerId, bool value)
    {
        foreach(Trigger t in triggers)
        {
            if(t.id == triggerId)
            {
                t.inactive = !value;
                return;
            }
        }
        Debug.LogError("Error: trigger with id {0} not found".Insert(triggerId));
    }

    /// <summary>
    /// Registers the section as current and runs doOnStart before the start tick and the rounded
    /// real-seconds value are recorded.
    /// </summary>
    internal void Start()
    {
        Debug.Log("Starting section: "+sectionId);
        scenarioData.currentSections.Add(sectionId);
        scenarioData.Do(doOnStart, this);
        InitialiseObjectiveToggle();
        startedOnTick = model.dateAndTimeData.dayTick.ToTicks();
        startedOnSecond = Mathf.RoundToInt(model.realSeconds);
    }

    private void InitialiseObjectiveToggle()
    {
        if (objectives != null)
        {
            // The tab is added half a second later, through a coroutine started on the backbone
            // from the render thread.
            RenderThread.Do(() => SingletonPrefab<Backbone>.instance.StartCoroutine(Utility.DoWithDelay(0.5f, () => SingletonPrefab<Backbone>.instance.gameUI.objectiveToggles.AddObjectiveTab(this))));
        }
        initialised = true;
    }

    public void PostAnimationSectionComplete()
    {
        scenarioData.Do(doOnComplete, this);
        scenarioData.currentSections.Remove(sectionId);
        // Clamped to at least 1, so a section finished at tick 0 still records a nonzero finish
        // tick.
        finishedOnTick = Mathf.Max(1, model.dateAndTimeData.dayTick.ToTicks());
    }

    /// <summary>
    /// Builds a new message whose id is the section id, with one button whose click action carries
    /// this section id in sideObjectiveStart. The inserts list is passed by reference, not copied.
    /// </summary>
    internal MessageData GenerateMessage()
    {
        return new MessageData
        {
            id = sectionId,
            inserts = inserts,
            buttons = new List<MessageButton>(new MessageButton[]
            {
                new MessageButton
                {
                    doOnClick = new [] { new ScenarioAction
                    {
                        sideObjectiveStart = sectionId
                    }}
                }
            }),
            isNew = true
        };
    }

    internal void SetHasTab()
    {
        hasTab = true;
    }

    /// <summary>
    /// Counts the complete objectives right now, independent of the round-robin tally. It uses the
    /// model passed in, not the stored field.
    /// </summary>
    internal int GetObjectivesComplete(Model model)
    {
        if(objectives == null)
        {
            return 0;
        }
        int returnInt = 0;
        foreach (Objective o in objectives)
        {
            if (o.IsComplete(model))
            {
                returnInt++;
            }
        }
        return returnInt;
    }

    /// <summary>
    /// Only clears the request flag. hasTab stays set, so checks continue once the tab is re-added.
    /// </summary>
    public void UIRecreated()
    {
        initialised = false;
    }
}

public class Reward
{
    public int money;
    public bool youWin;
    public string text;
    public string unlock;
    public int basePrestige;
    public int ecology;
    public int science;
    public int grantChange;

    /// <summary>
    /// Describes only the first set field, in fixed order: money, youWin, text, unlock,
    /// basePrestige, grantChange, ecology, science, and otherwise "nothing". For example, money 0
    /// and ecology 0 with science 5 gives "pointReward" with "5" and "science". Note that
    /// grantChange is checked before ecology.
    /// </summary>
    internal string GetString(string[] inserts)
    {
        if (money != 0)
        {
            return Utility.GetMoneyString(money);
        }
        else if (youWin)
        {
            return SS.Get("youWin");
        }
        else if (text != null)
        {
            // Inserts are used only for a text reward.
            if (inserts != null)
            {
                return SS.Get(text, inserts);
            }
            else
            {
                return SS.Get(text);
            }
        }
        else if (unlock != null)
        {
            // The unlocked spec is looked up in the store, and its modified id is localised to
            // name it.
            ObjectSpec spec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs[unlock];
            return SS.Get("rewardUnlocksThing", SS.Get(spec.GetModifiedId()));
        }
        else if (basePrestige != 0)
        {
            return SS.Get("basePrestige", basePrestige);
        }
        else if (grantChange != 0)
        {
            return SS.Get("grantIncrease", grantChange);
        }
        else if (ecology != 0)
        {
            return SS.Get("pointReward", ecology.ToString(), "ecology");
        }
        else if (science != 0)
        {
            return SS.Get("pointReward", science.ToString(), "science");
        }
        else
        {
            return SS.Get("nothing");
        }
    }
}
