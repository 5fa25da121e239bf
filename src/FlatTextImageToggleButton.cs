using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A flat toggle button with an icon at its left and a label beside it; the label's colour follows
/// the style's fontColorBlock as the icon's follows iconColorBlock.
/// </summary>
public class FlatTextImageToggleButton : FlatImageToggleButton {
    public TextWrapper textWrapper;
    ColorBlock fontColors = ColorBlock.defaultColorBlock;

    public override void CreateUI() {
        base.CreateUI();
        textWrapper = FlatImageTextButton.AddTextBesideIcon(this, icon);
    }

    public override void Style() {
        fontColors = style.fontColorBlock;
        base.Style();
    }

    public virtual FlatTextImageToggleButton Text(string text) {
        textWrapper.Text(text);
        return this;
    }

    public override FlatTextImageToggleButton Image(string spriteName, float scale = 1f) {
        base.Image(spriteName, scale);
        return this;
    }

    public override FlatTextImageToggleButton SetToggleGroup(ToggleGroup group) {
        base.SetToggleGroup(group);
        return this;
    }

    protected override void UpdateState() {
        base.UpdateState();
        if (textWrapper == null || toggle == null) { return; }
        textWrapper.Color(StateColor(fontColors, toggle.interactable, hovered));
    }
}
