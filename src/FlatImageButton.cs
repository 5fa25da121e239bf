using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A flat button showing an icon: a BasicButton with an ImageWrapper in its middle, tinted by the
/// style's iconColorBlock as the pointer goes over the button and as it is enabled or disabled.
/// </summary>
public class FlatImageButton : BasicButton {
    public ImageWrapper icon;
    public ColorBlock iconColorBlock = ColorBlock.defaultColorBlock;
    // While set the icon shows in its own colours, untinted.
    public bool tempIgnoreColorBlock;

    public override void CreateUI() {
        base.CreateUI();
        Add(out icon).Anchor(UIAnchor.Center).Finish();
    }

    public override void Style() {
        iconColorBlock = style.iconColorBlock;
        base.Style();
    }

    // Shows the named sprite at scale times its own size.
    public virtual FlatImageButton Image(string spriteName, float scale = 1f) {
        icon.Image(spriteName, scale, false);
        UpdateState();
        return this;
    }

    protected override void UpdateState() {
        base.UpdateState();
        if (icon == null || button == null) { return; }
        icon.Color(tempIgnoreColorBlock ? Color.white : StateColor(iconColorBlock, button.interactable, hovered));
    }
}
