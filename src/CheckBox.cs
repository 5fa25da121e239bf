using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A check box: an engine Toggle on a background in the style's backgroundColor, with a tick icon
/// (tinted by the style's iconColorBlock) that shows while it is checked. The SetOnValueChanged
/// callbacks run when a click changes it, and when SetChecked does unless told to ignore them.
/// </summary>
public class CheckBox : UIObject {
    // The gap between the box's edge and the icon, as a part of the box's size.
    const float IconInset = 0.15f;

    public Image background;
    public ImageWrapper icon;
    public UnityEngine.UI.Toggle toggle;
    protected ColorBlock iconColors = ColorBlock.defaultColorBlock;
    protected bool hovered;
    Action<bool> onValueChanged;

    public override void CreateUI() {
        base.CreateUI();
        background = GetOrAdd<Image>();
        toggle = GetOrAdd<UnityEngine.UI.Toggle>();
        toggle.targetGraphic = background;
        Add(out icon).Anchor(IconInset, 1f - IconInset, IconInset, 1f - IconInset).Finish();
        icon.BackgroundImage("tick");
        toggle.onValueChanged.AddListener(ValueChanged);
        UpdateIcon();
    }

    public override void Style() {
        base.Style();
        background.color = style.backgroundColor;
        iconColors = style.iconColorBlock;
        UpdateIcon();
    }

    public CheckBox SetOnValueChanged(Action<bool> callback) {
        onValueChanged += callback;
        return this;
    }

    public bool IsChecked() {
        return toggle.isOn;
    }

    // Checks or unchecks the box; with ignoreCallback the SetOnValueChanged callbacks don't run.
    public void SetChecked(bool value, bool ignoreCallback) {
        if (ignoreCallback) {
            toggle.SetIsOnWithoutNotify(value);
        } else {
            toggle.isOn = value;
        }
        UpdateIcon();
    }

    void ValueChanged(bool value) {
        UpdateIcon();
        if (onValueChanged != null) { onValueChanged(value); }
    }

    public override void OnPointerEnter(PointerEventData eventData) {
        hovered = true;
        UpdateIcon();
        base.OnPointerEnter(eventData);
    }

    public override void OnPointerExit(PointerEventData eventData) {
        hovered = false;
        UpdateIcon();
        base.OnPointerExit(eventData);
    }

    // Shows the state on the icon: the tick shows while checked.
    protected virtual void UpdateIcon() {
        if (icon == null || toggle == null) { return; }
        icon.gameObject.SetActive(toggle.isOn);
        icon.Color(hovered && toggle.interactable ? iconColors.highlightedColor : iconColors.normalColor);
    }
}
