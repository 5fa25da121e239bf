/// <summary>
/// A check box with a slider beside it; the slider is usable only while the box is checked.
/// </summary>
public class CheckboxSlider : UIObject {
    const float BoxSize = 26f, Gap = 10f;

    public CheckBox checkBox;
    public Slider slider;

    public override void CreateUI() {
        base.CreateUI();
        Add(out checkBox).SetOnValueChanged(SetSliderUsable).Anchor(UIAnchor.CenterLeft).Pivot(UIAnchor.CenterLeft).Width(BoxSize).Height(BoxSize).Finish();
        Add(out slider).Anchor(UIAnchor.CenterStretch).Offset(BoxSize + Gap, 0f, 0f, 0f).Height(BoxSize / 2f).Finish();
        SetSliderUsable(checkBox.IsChecked());
    }

    void SetSliderUsable(bool usable) {
        slider.interactable = usable;
    }
}
