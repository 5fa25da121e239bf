using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A flat button with an icon at its left and a label beside it; the label's colour follows the
/// style's fontColorBlock as the icon's follows iconColorBlock.
/// </summary>
public class FlatImageTextButton : FlatImageButton {
    // The room kept at the left for the icon, in native-screen units.
    const float IconRoom = 90f;

    public TextWrapper textWrapper;
    ColorBlock fontColors = ColorBlock.defaultColorBlock;

    public override void CreateUI() {
        base.CreateUI();
        textWrapper = AddTextBesideIcon(this, icon);
    }

    // Moves the button's icon to its left and adds the label beside it; FlatTextImageToggleButton
    // lays out the same.
    internal static TextWrapper AddTextBesideIcon(UIObject button, ImageWrapper icon) {
        icon.Anchor(UIAnchor.CenterLeft).X(IconRoom / 2f);
        button.Add(out TextWrapper textWrapper).Anchor(UIAnchor.Stretch).Finish();
        textWrapper.Alignment(TMPro.TextAlignmentOptions.MidlineLeft).Margin(IconRoom, 10f, 0f, 0f);
        return textWrapper;
    }

    public override void Style() {
        fontColors = style.fontColorBlock;
        base.Style();
    }

    public override FlatImageTextButton Image(string spriteName, float scale = 1f) {
        base.Image(spriteName, scale);
        return this;
    }

    public virtual FlatImageTextButton Text(string text) {
        textWrapper.Text(text);
        return this;
    }

    protected override void UpdateState() {
        base.UpdateState();
        if (textWrapper == null || button == null) { return; }
        textWrapper.Color(StateColor(fontColors, button.interactable, hovered));
    }
}
