using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Maintains objective toggles. There is a current layout structure that we assume to be static, but may not be in future
/// builds. For instance if this class must expand in the future to maintain more than two toggles, we would need to add
/// a way to "turn off" toggles and base placement on whether it was active instead of
/// just being in a layout.
///
/// Instead of this class dedicating a mode (tab ON) to each toggle, there's one manager to clear the other's modes.
/// </summary>
public class ObjectiveToggles : Layout
{
    ObjectPoolContainer objectiveTogglePool;
    Dictionary<ScenarioSection, ObjectiveToggle> toggleBySection = new Dictionary<ScenarioSection, ObjectiveToggle>();

    ToggleGroup toggleGroup;

    public bool animating;

    #region UI and Style Setting
    public override void CreateUI()
    {
        base.CreateUI();
        Add(out objectiveTogglePool).SetCreateMethod(CreateObjectiveToggle).Finish();
        Vertical()
            .Anchor(UIAnchor.TopRight)
            .Pivot(UIAnchor.TopRight)
            .X(-30).Y(-132);

        AddComponent(out toggleGroup);
        // Switch-off is allowed so clicking the open tab again can close the window with no tab
        // selected.
        toggleGroup.allowSwitchOff = true;
    }

    public override void Style()
    {
        base.Style();
    }

    private ObjectiveToggle CreateObjectiveToggle()
    {
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.ObjectiveToggle);
        Add(out ObjectiveToggle toggle).SetParent(this).Finish();
        CloseStyle();
        CloseStyle();
        return toggle;
    }
    #endregion

    /// <summary>
    /// Adds the objective tab to the UI.
    /// </summary>
    /// <param name="section">Scenario section the tab opens.</param>
    public void AddObjectiveTab(ScenarioSection section)
    {
        Debug.Log("AddObjectiveTab: " + section.sectionId);

        var instance = objectiveTogglePool.GetInstance<ObjectiveToggle>();

        if (section.mainSection)
            instance.Image("main_objective", 0.5f);
        else
            instance.Image("side_objective", 0.5f);

        // Pooled instances are reparented every time, because a returned toggle may not sit under
        // this layout.
        instance.rectTransform.SetParent(rectTransform);
        instance.SetToggleGroup(toggleGroup);
        instance.section = section;

        // Indexer assignment replaces any earlier tab for the same section instead of throwing on
        // a duplicate key.
        toggleBySection[section] = instance; // Keep track

        UITransitions.FadeIn(instance.gameObject, 0.5f);

        // Runs before isOn is set, so the main section's tab is already in first place when the
        // window opens.
        SetMainObjectiveFirst();

        // Turning the toggle on opens the window through ToggleValueChanged and, through the
        // group, switches off any other tab.
        instance.isOn = true;	// Open the pane, because we assume the user wants to see the newly added objective

        ModelThread.Do(() =>
        {
            section.SetHasTab();
        });
    }

    private void RemoveObjectiveTab(ScenarioSection section)
    {
        Debug.Log("RemoveObjectiveTab: " + section.sectionId);
        // Throws if the section has no tab; the only caller checks ContainsKey first.
        ObjectiveToggle instance = toggleBySection[section];
        // Turned off before returning to the pool so a reused instance does not come back already
        // on.
        instance.isOn = false;
        toggleBySection.Remove(section);
        objectiveTogglePool.ReturnToPool(instance);
    }

    void SetMainObjectiveFirst()
    {
        // Only the first main section found is moved; later side tabs keep the order they were
        // added in.
        foreach(var pair in toggleBySection)
        {
            if (pair.Key.mainSection)
            {
                pair.Value.rectTransform.SetAsFirstSibling();
                return;
            }
        }
    }

    #region Events / Subscribed Messages
    public void SectionComplete(ScenarioSection section)
    {
        // A completion arriving during another section's animation is dropped, not queued; a
        // section without a tab is ignored.
        if (!animating && toggleBySection.ContainsKey(section))
        {
            Debug.Log("Section complete: " + section.sectionId);
            var toggle = toggleBySection[section];

            toggle.isOn = true; // Make sure it's made the current window
            animating = true; // Cannot start any animations while animating.
            // The 0.5s delay lets the final objective's check and flash show before the tab and
            // window fade out.
            SingletonPrefab<Backbone>.instance.StartCoroutine(Utility.DoWithDelay(0.5f, () =>
            {
                UITransitions.FadeOut(toggle.gameObject, 0.2f, () =>
                {
                    // The tab is removed and animating is cleared only when the 0.2s fade ends, so
                    // input stays blocked for the whole animation.
                    RemoveObjectiveTab(section);
                    animating = false;
                }, 0.65f, true); // Go halfway to white for this fadeout effect.
                SingletonPrefab<Backbone>.instance.gameUI.windowManager.objectivesWindow.AnimateOut();
            }));
        }
    }

    internal void UpdateObjectiveText(ScenarioSection updatedSection)
    {
        // If the updated section is currently open and this is active, propagate it to the window
        if (SingletonPrefab<Backbone>.instance.gameUI.windowManager.objectivesWindow.currentSection == updatedSection)
        {
            // The window may still point at this section after its tab turned off, so a tab that
            // is on is also required before updating.
            foreach (var toggle in toggleBySection.Values)
            {
                if (toggle.isOn && toggle.section == updatedSection)
                {
                    SingletonPrefab<Backbone>.instance.gameUI.windowManager.objectivesWindow.UpdateObjectiveText();
                    return;
                }
            }
        }
    }

    internal void SetObjectiveComplete(ScenarioSection section, Objective o, bool v)
    {
        // If the updated section is currently open and this is active, propagate it to the window
        if (SingletonPrefab<Backbone>.instance.gameUI.windowManager.objectivesWindow.currentSection == section)
        {
            foreach (var toggle in toggleBySection.Values)
            {
                if (toggle.isOn && toggle.section == section)
                {
                    SingletonPrefab<Backbone>.instance.gameUI.windowManager.objectivesWindow.SetObjectiveComplete(o, v);
                }
            }
        }
    }
    #endregion
}
