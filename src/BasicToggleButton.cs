using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A plain toggle button: an engine Toggle on a background image whose colour follows a colour block
/// (the style's buttonColorBlock unless given another) as the pointer goes over it and as it is
/// enabled or disabled, under a graphic in the highlight colour (the style's toggleOnColor unless
/// given another) that shows while it is on. OnValueChanged callbacks run on every change of the
/// value, SetOnClick ones only on a change made by the player's click. With SetBorderOnlyOnHover the
/// background keeps its colour under the pointer and a border shows instead. The base of the flat
/// toggle buttons.
/// </summary>
public class BasicToggleButton : UIObject, IPointerClickHandler {
    public Image background;
    public Toggle toggle;
    // Shows while the toggle is on, over the background and under the content.
    protected ImageWrapper toggleOnGraphic;
    protected ColorBlock colorBlock = ColorBlock.defaultColorBlock;
    protected Color highlightColor = Color.white;
    bool showToggleOnGraphic = true;
    bool borderOnlyOnHover;
    ImageWrapper border;
    Action<bool> onClick;
    // Set by a click that the Toggle is about to act on; the change it makes is the player's.
    bool clickPending;

    public override void CreateUI() {
        base.CreateUI();
        background = GetOrAdd<Image>();
        toggle = GetOrAdd<Toggle>();
        toggle.targetGraphic = background;
        Add(out toggleOnGraphic).Anchor(UIAnchor.Stretch).Finish();
        toggle.onValueChanged.AddListener(ValueChanged);
    }

    public override void Style() {
        base.Style();
        highlightColor = style.toggleOnColor;
        SetColorBlock(style.buttonColorBlock);
    }

    public bool isOn {
        get { return toggle.isOn; }
        set {
            toggle.isOn = value;
            UpdateState();
        }
    }

    // Runs on every change of the value, with the new value.
    public virtual BasicToggleButton OnValueChanged(UnityAction<bool> callback) {
        if (callback != null) { toggle.onValueChanged.AddListener(callback); }
        return this;
    }

    // Runs when the toggle is turned on.
    public virtual BasicToggleButton OnToggleSelected(Action callback) {
        if (callback != null) { toggle.onValueChanged.AddListener(on => { if (on) { callback(); } }); }
        return this;
    }

    // Runs when the player's click changed the value, with the new value.
    public virtual BasicToggleButton SetOnClick(Action<bool> callback) {
        onClick += callback;
        return this;
    }

    // Of the toggles in a group at most one is on.
    public virtual BasicToggleButton SetToggleGroup(ToggleGroup group) {
        toggle.group = group;
        return this;
    }

    public virtual BasicToggleButton SetOnPointerEnter(Action callback) {
        OnHoverOver(callback);
        return this;
    }

    public virtual BasicToggleButton SetOnPointerExit(Action callback) {
        OnHoverOut(callback);
        return this;
    }

    public virtual BasicToggleButton SetInteractable(bool value) {
        interactable = value;
        return this;
    }

    // The background's colours by state.
    public virtual BasicToggleButton SetColorBlock(ColorBlock block) {
        colorBlock = block;
        toggle.colors = block;
        UpdateState();
        return this;
    }

    // The colour of the graphic shown while the toggle is on, and of the hover border.
    public virtual BasicToggleButton SetHighlightColor(Color color) {
        highlightColor = color;
        UpdateState();
        return this;
    }

    public virtual BasicToggleButton SetBorderOnlyOnHover() {
        borderOnlyOnHover = true;
        if (border == null) {
            Add(out border).SetBorderOnly(true).Image("1pxborder").Anchor(UIAnchor.Stretch).Finish();
        }
        UpdateState();
        return this;
    }

    // Whether the graphic shows while the toggle is on.
    public virtual BasicToggleButton ShowToggleOnGraphic(bool show) {
        showToggleOnGraphic = show;
        UpdateState();
        return this;
    }

    // Comes before the Toggle's own handler, which is added after the widget; a click that the
    // Toggle will refuse (the one that is on in a group that must keep one on) is no change.
    public virtual void OnPointerClick(PointerEventData eventData) {
        clickPending = false;
        if (eventData != null && eventData.button != PointerEventData.InputButton.Left) { return; }
        if (!toggle.IsActive() || !toggle.IsInteractable()) { return; }
        PlayClickSound();
        var group = toggle.group;
        bool refused = toggle.isOn && group != null && group.IsActive() && !group.allowSwitchOff;
        clickPending = !refused;
    }

    void ValueChanged(bool on) {
        UpdateState();
        if (clickPending) {
            clickPending = false;
            if (onClick != null) { onClick(on); }
        }
    }

    protected override void OnDisable() {
        hovered = false;
        UpdateState();
        base.OnDisable();
    }

    // Shows the state: the background's colour, the on graphic, the hover border, and what
    // subclasses add.
    protected override void UpdateState() {
        if (background == null || toggle == null) { return; }
        bool usable = toggle.interactable;
        background.color = StateColor(colorBlock, usable, hovered && !borderOnlyOnHover);
        if (toggleOnGraphic != null) {
            toggleOnGraphic.Color(highlightColor);
            toggleOnGraphic.gameObject.SetActive(toggle.isOn && showToggleOnGraphic);
        }
        if (border != null) {
            border.Color(highlightColor);
            border.gameObject.SetActive(borderOnlyOnHover && hovered && usable);
        }
    }
}
