using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A flat button with a label: an engine Button on an image tinted by the style's
/// buttonColorBlock, with a TextWrapper child for the label, whose colour follows the style's
/// fontColorBlock as the pointer goes over the button and as it is enabled or disabled.
/// </summary>
public class FlatTextButton : UIObject {
    public Image background;
    public Button button;
    public TextWrapper textWrapper;
    ColorBlock fontColors = ColorBlock.defaultColorBlock;

    public override void CreateUI() {
        base.CreateUI();
        background = GetOrAdd<Image>();
        button = GetOrAddButton();
        button.targetGraphic = background;
        Add(out textWrapper).Anchor(UIAnchor.Stretch).Finish();
        textWrapper.Alignment(TMPro.TextAlignmentOptions.Midline);
    }

    public override void Style() {
        base.Style();
        var s = style;
        button.colors = s.buttonColorBlock;
        background.color = s.buttonColorBlock.normalColor;
        fontColors = s.fontColorBlock;
        UpdateState();
    }

    public virtual FlatTextButton Text(string text) {
        textWrapper.Text(text);
        return this;
    }

    // The label's margin.
    public override UIObject Margin(float left, float right, float top, float bottom) {
        textWrapper.Margin(left, right, top, bottom);
        return this;
    }

    // Shows the state on the label's colour.
    protected override void UpdateState() {
        if (textWrapper == null) { return; }
        textWrapper.text.color = StateColor(fontColors, button.interactable, hovered);
    }
}
