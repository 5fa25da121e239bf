using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A plain button: an engine Button on a background image whose colour follows a colour block (the
/// style's buttonColorBlock unless given another) as the pointer goes over it and as it is enabled
/// or disabled. With SetBorderOnlyOnHover the background keeps its colour under the pointer and a
/// border in the highlight colour shows instead. A right click runs the OnRightClick callbacks
/// instead of the click ones. The base of the flat buttons.
/// </summary>
public class BasicButton : UIObject, IPointerClickHandler {
    public Image background;
    public Button button;
    protected ColorBlock colorBlock = ColorBlock.defaultColorBlock;
    bool borderOnlyOnHover;
    Color highlightColor = Color.white;
    ImageWrapper border;
    Action onRightClick;

    public override void CreateUI() {
        base.CreateUI();
        background = GetOrAdd<Image>();
        button = GetOrAddButton();
        button.targetGraphic = background;
    }

    public override void Style() {
        base.Style();
        highlightColor = style.toggleOnColor;
        SetColorBlock(style.buttonColorBlock);
    }

    // The background's colours by state.
    public virtual BasicButton SetColorBlock(ColorBlock block) {
        colorBlock = block;
        button.colors = block;
        UpdateState();
        return this;
    }

    // The background's colour while the button can't be used.
    public virtual BasicButton SetDisabled(Color color) {
        colorBlock.disabledColor = color;
        return SetColorBlock(colorBlock);
    }

    // The colour of the border that SetBorderOnlyOnHover shows.
    public virtual BasicButton SetHighlightColor(Color color) {
        highlightColor = color;
        if (border != null) { border.Color(color); }
        return this;
    }

    public virtual BasicButton SetBorderOnlyOnHover() {
        borderOnlyOnHover = true;
        if (border == null) {
            Add(out border).SetBorderOnly(true).Image("1pxborder").Color(highlightColor).Anchor(UIAnchor.Stretch).Finish();
        }
        UpdateState();
        return this;
    }

    public virtual BasicButton OnRightClick(Action callback) {
        onRightClick += callback;
        return this;
    }

    public override UIObject ClearCallbacks() {
        onRightClick = null;
        return base.ClearCallbacks();
    }

    public virtual void OnPointerClick(PointerEventData eventData) {
        if (eventData == null || eventData.button != PointerEventData.InputButton.Right) { return; }
        if (!button.IsActive() || !button.IsInteractable()) { return; }
        if (onRightClick != null) { onRightClick(); }
    }

    protected override void OnDisable() {
        // A button hidden under the pointer gets no exit.
        hovered = false;
        UpdateState();
        base.OnDisable();
    }

    // Shows the state: the background's colour, the hover border, and what subclasses add.
    protected override void UpdateState() {
        if (background == null || button == null) { return; }
        bool usable = button.interactable;
        background.color = StateColor(colorBlock, usable, hovered && !borderOnlyOnHover);
        if (border != null) { border.gameObject.SetActive(borderOnlyOnHover && hovered && usable); }
    }
}
