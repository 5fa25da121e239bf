using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A flat toggle button with a label. The label's colour follows the style's fontColorBlock as the
/// pointer goes over the button, and takes the toggle-on font colour while it is on.
/// </summary>
public class FlatTextToggleButton : BasicToggleButton {
    public TextWrapper textWrapper;
    protected ColorBlock fontColors = ColorBlock.defaultColorBlock;
    protected Color toggleOnFontColor = Color.white;

    public override void CreateUI() {
        base.CreateUI();
        Add(out textWrapper).Anchor(UIAnchor.Stretch).Finish();
        textWrapper.Alignment(TMPro.TextAlignmentOptions.Midline);
    }

    public override void Style() {
        fontColors = style.fontColorBlock;
        toggleOnFontColor = fontColors.normalColor;
        base.Style();
    }

    public virtual FlatTextToggleButton Text(string text) {
        textWrapper.Text(text);
        return this;
    }

    // The label's margin.
    public override FlatTextToggleButton Margin(float left, float right, float top, float bottom) {
        textWrapper.Margin(left, right, top, bottom);
        return this;
    }

    // The label's colours by state; the label of a disabled toggle keeps its normal colour.
    public virtual FlatTextToggleButton SetFontColorBlock(ColorBlock block) {
        fontColors = block;
        UpdateState();
        return this;
    }

    // The label's colour while the toggle is on.
    public virtual FlatTextToggleButton SetToggleOnFontColor(Color color) {
        toggleOnFontColor = color;
        UpdateState();
        return this;
    }

    protected override void UpdateState() {
        base.UpdateState();
        if (textWrapper == null || toggle == null) { return; }
        Color c;
        if (toggle.isOn) {
            c = toggleOnFontColor;
        } else if (hovered && toggle.interactable) {
            c = fontColors.highlightedColor;
        } else {
            c = fontColors.normalColor;
        }
        textWrapper.Color(c);
    }
}
