/*
 * Hosts the five options sub-panels in one vertical panel offset 373 units from the left, and
 * creates each of them hidden. OnTabChanged shows or hides a sub-panel as its tab toggle changes.
 * The static OnSelectOnOffSetting is the shared handler that on/off dropdowns in other panels call
 * to save their number.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionsTab : LayoutPanel {
    public ToggleGroup optionsToggleGroup;

    public GeneralOptions generalOptions;
    public GraphicsOptions graphicsOptions;
    public KeyAssignmentOptions keyAssignment;
    public SoundOptions soundOptions;
    public InterfaceOptions interfaceOptions;

    
    public override void CreateUI() {
        base.CreateUI();
        Vertical();
        Offset(373, 0, 0, 0).Anchor(UIAnchor.StretchAll);
        optionsToggleGroup = gameObject.AddComponent<ToggleGroup>();
        this.Add(out generalOptions).Finish();
        this.Add(out graphicsOptions).Finish();
        this.Add(out keyAssignment).Finish();
        this.Add(out soundOptions).Finish();
        this.Add(out interfaceOptions).Finish();
        // All sub-panels start hidden, and one becomes visible only when OnTabChanged receives
        // true for it.
        generalOptions.gameObject.SetActive(false);
        graphicsOptions.gameObject.SetActive(false);
        keyAssignment.gameObject.SetActive(false);
        soundOptions.gameObject.SetActive(false);
        interfaceOptions.gameObject.SetActive(false);
    }

    public override void Style() {
        base.Style();
    }

    public void OnTabChanged(UIObject subTab, bool value) {
        subTab.gameObject.SetActive(value);
    }

    /// <summary>
    /// Saves the option's number under id first, so any callback sees the new value.
    /// </summary>
    public static void OnSelectOnOffSetting(string id, DropdownData data, System.Action optionalCallBack = null) {
        GlobalSave.instance.SetGenericSetting(id, data.number);
        if (optionalCallBack != null) {
            optionalCallBack();
        }
    }
}
