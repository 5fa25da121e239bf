using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A bar filled to a fraction: a background image coloured by the style's backgroundColor with a
/// fill image over it, coloured by the style's toggleOnColor, that grows from the left (or from
/// the bottom, once Vertical).
/// </summary>
public class ProgressBar : UIObject {
    public Image background;
    public Image fill;
    public bool vertical;
    public float progress;
    // The gap between the bar's edges and its fill, in screen pixels.
    float padding;

    public override void CreateUI() {
        base.CreateUI();
        background = GetOrAdd<Image>();
        Add(out Panel fillPanel).Finish();
        fill = fillPanel.image;
        SetProgress(0f);
    }

    public override void Style() {
        base.Style();
        background.color = style.backgroundColor;
        fill.color = style.toggleOnColor;
    }

    // Fills from the bottom up instead.
    public virtual ProgressBar Vertical() {
        vertical = true;
        SetProgress(progress);
        return this;
    }

    // The fill's colour.
    public virtual ProgressBar Color(Color color) {
        fill.color = color;
        return this;
    }

    // The gap between the bar's edges and its fill, in native-screen units.
    public virtual ProgressBar Padding(float padding) {
        this.padding = ScaleYDimension(padding);
        SetProgress(progress);
        return this;
    }

    // Fills the bar to p, kept within 0..1.
    public virtual ProgressBar SetProgress(float p) {
        progress = Mathf.Clamp01(p);
        var rt = fill.rectTransform;
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = vertical ? new Vector2(1f, progress) : new Vector2(progress, 1f);
        fill.enabled = progress > 0f;
        rt.offsetMin = new Vector2(padding, padding);
        rt.offsetMax = new Vector2(-padding, -padding);
        return this;
    }
}
