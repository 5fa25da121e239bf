/*
 * Switching this tab on points the shared objectives window at its section. Switching it off
 * dismisses the window only if the window still shows this section at the end of the frame. Value
 * changes are ignored while the parent ObjectiveToggles is animating. SetParent must run before
 * the first value change, because ToggleValueChanged reads toggles.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A single tab that opens the objectives window for its scenario section.
/// </summary>
public class ObjectiveToggle : FlatImageToggleButton
{
    public ScenarioSection section;
    private ObjectiveToggles toggles;

    public override void CreateUI()
    {
        base.CreateUI();
        OnValueChanged(ToggleValueChanged)
            .Width(59)
            .FixedHeight(2 + UIKit.ScaleYDimension(73))
            .Anchor(UIAnchor.TopRight)
            .Pivot(UIAnchor.TopRight);
    }

    public override void Style()
    {
        base.Style();
    }

    public ObjectiveToggle SetParent(ObjectiveToggles toggles)
    {
        this.toggles = toggles;
        return this;
    }

    private void ToggleValueChanged(bool onOff)
    {
        // While a section-complete animation runs, the parent sets isOn itself and removes the
        // tab, so those changes must not open or close the window.
        if (toggles.animating)
            return;

        if (onOff)
        {
            SingletonPrefab<Backbone>.instance.gameUI.windowManager.objectivesWindow.SetSection(section);
            return;
        }

        // A tab turning off for a section the window doesn't show leaves the window alone.
        if (SingletonPrefab<Backbone>.instance.gameUI.windowManager.objectivesWindow.currentSection == section)
            SingletonPrefab<Backbone>.instance.StartCoroutine(DismissAtEndOfFrameIfStillActive());
    }

    // Another toggle may switch on during this frame, so wait before dismissing the window
    private IEnumerator DismissAtEndOfFrameIfStillActive()
    {
        yield return new WaitForEndOfFrame();

        var windowManager = SingletonPrefab<Backbone>.instance.gameUI.windowManager;
        if (windowManager.objectivesWindow.currentSection == section)
            windowManager.DismissSingleWindow(windowManager.objectivesWindow);
    }
}
