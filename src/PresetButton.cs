/// <summary>
/// A sandbox preset's toggle: turning it on makes the sandbox screen take the preset.
/// </summary>
public class PresetButton : FlatTextToggleButton {
    SandBox sandBox;
    ScenarioSetup preset;

    public override void CreateUI() {
        base.CreateUI();
        OnToggleSelected(Select);
    }

    // The preset it stands for; a pooled button is given another.
    public PresetButton SetPreset(SandBox sandBox, ScenarioSetup preset) {
        this.sandBox = sandBox;
        this.preset = preset;
        return this;
    }

    void Select() {
        if (sandBox != null && preset != null) { sandBox.SetPreset(preset); }
    }
}
