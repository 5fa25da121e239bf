using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// A flat toggle button showing an icon in its middle, tinted by the style's iconColorBlock as the
/// pointer goes over it and as it is enabled or disabled. AddPlus puts a small plus in its top
/// right corner, for buttons that open a choice of more.
/// </summary>
public class FlatImageToggleButton : BasicToggleButton {
    public ImageWrapper icon;
    protected ColorBlock iconColorBlock = ColorBlock.defaultColorBlock;
    ImageWrapper plus;

    public override void CreateUI() {
        base.CreateUI();
        Add(out icon).Anchor(UIAnchor.Center).Finish();
    }

    public override void Style() {
        iconColorBlock = style.iconColorBlock;
        base.Style();
    }

    // Shows the named sprite at scale times its own size.
    public virtual FlatImageToggleButton Image(string spriteName, float scale = 1f) {
        icon.Image(spriteName, scale, false);
        UpdateState();
        return this;
    }

    public virtual FlatImageToggleButton AddPlus() {
        if (plus == null) {
            Add(out plus).Image("plus", 0.5f, false).Anchor(UIAnchor.TopRight).Pivot(UIAnchor.TopRight).X(-8f).Y(-8f).Finish();
        }
        UpdateState();
        return this;
    }

    public override FlatImageToggleButton SetToggleGroup(ToggleGroup group) {
        base.SetToggleGroup(group);
        return this;
    }

    public override FlatImageToggleButton OnValueChanged(UnityAction<bool> callback) {
        base.OnValueChanged(callback);
        return this;
    }

    protected override void UpdateState() {
        base.UpdateState();
        if (icon == null || toggle == null) { return; }
        Color c = StateColor(iconColorBlock, toggle.interactable, hovered);
        icon.Color(c);
        if (plus != null) { plus.Color(c); }
    }
}
