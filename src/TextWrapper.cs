using TMPro;
using UnityEngine;

/// <summary>
/// A widget showing text, on a TextMeshProUGUI that takes the style's font size, colour and text
/// settings.
/// </summary>
public class TextWrapper : UIObject {
    public TextMeshProUGUI text;
    // The style's text settings, kept for the text: upper case, shrinking to fit, wrapping.
    public bool allCaps, bestFit, wordWrap = true;
    // Extra space between lines, in hundredths of the font size.
    public float lineSpacing;

    public override void CreateUI() {
        base.CreateUI();
        text = GetOrAdd<TextMeshProUGUI>();
    }

    public override void Style() {
        base.Style();
        var s = style;
        text.fontSize = s.fontSize;
        text.color = s.fontColor;
        allCaps = s.allCaps;
        bestFit = s.bestFit;
        wordWrap = s.wordWrap;
    }

    public virtual TextWrapper Text(string value) {
        text.text = value;
        return this;
    }

    // Keeps the text at its style's size whatever the screen's size.
    public TextWrapper DontScale() {
        scaleType = UIKit.ScaleType.None;
        return this;
    }

    public virtual TextWrapper Alignment(TextAlignmentOptions alignment) {
        text.alignment = alignment;
        return this;
    }

    public virtual TextWrapper OverflowMode(TextOverflowModes mode) {
        text.overflowMode = mode;
        return this;
    }

    public virtual TextWrapper LineSpacing(float spacing) {
        lineSpacing = spacing;
        return this;
    }

    public virtual TextWrapper Color(Color color) {
        text.color = color;
        return this;
    }

    // The space between the text and the widget's edges, in native-screen units.
    public override TextWrapper Margin(float left, float right, float top, float bottom) {
        text.margin = new Vector4(ScaleXDimension(left), ScaleYDimension(top), ScaleXDimension(right), ScaleYDimension(bottom));
        return this;
    }
}
