using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A check box with a label to its left, in a title bar: a click on it (the label too) flips the
/// check and calls back with the new value.
/// </summary>
public class TextCheck : UIObject {
    public Toggle toggle;
    TextWrapper label;
    Image box;
    ImageWrapper check;
    Action<bool> onValueChanged;

    const float BoxSize = 24f;

    public override void CreateUI() {
        toggle = GetOrAdd<Toggle>();
        // The label fills the widget but for the box at its right.
        Add(out label).Alignment(TextAlignmentOptions.MidlineRight).Anchor(UIAnchor.Stretch).Finish();
        label.Offset(0f, BoxSize + 8f, 0f, 0f);
        var boxPanel = Add<Panel>();
        boxPanel.Anchor(UIAnchor.CenterRight).Pivot(UIAnchor.CenterRight);
        boxPanel.Width(BoxSize).Height(BoxSize);
        box = boxPanel.image;
        boxPanel.Add(out check).Image("tick").Anchor(UIAnchor.Stretch).Finish();
        check.Offset(3f, 3f, 3f, 3f);
        toggle.targetGraphic = box;
        toggle.onValueChanged.AddListener(ValueChanged);
        check.gameObject.SetActive(toggle.isOn);
    }

    public override void Style() {
        var s = style;
        box.color = s.backgroundColor;
        check.Color(s.toggleOnColor);
    }

    public TextCheck Text(string text) {
        label.Text(text);
        return this;
    }

    public TextCheck OnValueChanged(Action<bool> callback) {
        onValueChanged += callback;
        return this;
    }

    public bool isOn {
        get { return toggle.isOn; }
        set { toggle.isOn = value; }
    }

    void ValueChanged(bool value) {
        check.gameObject.SetActive(value);
        if (onValueChanged != null) {
            onValueChanged(value);
        }
    }
}
