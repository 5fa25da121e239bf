using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Text on a panel: a Panel (an image coloured by the style's backgroundColor, or showing a
/// sprite) with a TextWrapper over the whole of it, so that the text and the panel behind it can
/// be shown, faded and sized apart.
/// </summary>
public class TextWrapperPanel : Panel {
    public TextWrapper textWrapper;
    public bool preserveAspect;

    // The text component of the text child.
    public TextMeshProUGUI text { get { return textWrapper.text; } }
    public ContentSizeFitter contentSizeFitter { get { return GetOrAdd<ContentSizeFitter>(); } }

    public override void CreateUI() {
        base.CreateUI();
        Add(out textWrapper).Anchor(UIAnchor.Stretch).Finish();
    }

    public virtual TextWrapperPanel Text(string value) {
        textWrapper.Text(value);
        return this;
    }

    public virtual TextWrapperPanel Alignment(TextAlignmentOptions alignment) {
        textWrapper.Alignment(alignment);
        return this;
    }

    // The space between the text and the panel's edges.
    public override TextWrapperPanel Margin(float left, float right, float top, float bottom) {
        textWrapper.Margin(left, right, top, bottom);
        return this;
    }

    // Shows the named sprite, untinted, behind the text.
    public virtual TextWrapperPanel BackgroundImage(string spriteName) {
        image.sprite = ImageWrapper.GetSprite(spriteName);
        image.color = Color.white;
        return this;
    }

    // The sprite keeps its proportions within the panel.
    public virtual TextWrapperPanel PreserveAspectRatio() {
        preserveAspect = true;
        return this;
    }
}
