using System;
using UnityEngine;

/// <summary>
/// The game's slider: an engine Slider from 0 to 1 on a bar in the style's backgroundColor, filled
/// in the style's toggleOnColor up to the value. A label given with SetLabel shows the setting's name
/// and the value as a percentage.
/// </summary>
public class Slider : UIObject {
    public UnityEngine.UI.Slider slider;
    public UnityEngine.UI.Image background;
    ImageWrapper fill;
    TextWrapper label;
    string labelKey;
    Action<float> onValueChanged;

    public override void CreateUI() {
        base.CreateUI();
        background = GetOrAdd<UnityEngine.UI.Image>();
        slider = GetOrAdd<UnityEngine.UI.Slider>();
        slider.targetGraphic = background;
        slider.minValue = 0f;
        slider.maxValue = 1f;
        Add(out fill).Anchor(UIAnchor.Stretch).Finish();
        slider.onValueChanged.AddListener(ValueChanged);
        UpdateVisuals();
    }

    public override void Style() {
        base.Style();
        background.color = style.backgroundColor;
        fill.Color(style.toggleOnColor);
    }

    // The label that shows the name with the string table key and the value.
    public Slider SetLabel(TextWrapper label, string key) {
        this.label = label;
        labelKey = key;
        UpdateVisuals();
        return this;
    }

    // The callback runs as the player moves the slider, with the new value.
    public Slider SetValueChangedVisualOnly(Action<float> callback) {
        onValueChanged += callback;
        return this;
    }

    // Puts the slider at the value without running the callbacks, as when showing a saved setting.
    public Slider SetPositionExternal(float value) {
        slider.SetValueWithoutNotify(value);
        UpdateVisuals();
        return this;
    }

    void ValueChanged(float value) {
        UpdateVisuals();
        if (onValueChanged != null) { onValueChanged(value); }
    }

    void UpdateVisuals() {
        float value = slider.value;
        if (fill != null) {
            var rt = fill.rectTransform;
            rt.anchorMin = Vector2.zero;
            float range = slider.maxValue - slider.minValue;
            rt.anchorMax = new Vector2(range > 0f ? (value - slider.minValue) / range : 0f, 1f);
        }
        if (label != null && labelKey != null) {
            label.Text(SS.Get(labelKey) + ": " + Mathf.RoundToInt(value * 100f) + "%");
        }
    }
}
