using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A labelled level out of a maximum, such as a staff member's skill or talent: the label on the
/// left and a row of Max segments on the right, the first Value of them filled in the style's
/// toggleOnColor (the last `bonus` of those in a paler shade) and the rest in its backgroundColor.
/// </summary>
public class SkillBar : UIObject {
    public const float DefaultHeight = 24f;
    // Where the segments start across the bar, as a fraction of its width.
    protected const float BarStart = 0.5f;

    public TextWrapper label;
    public Spacer bar;
    public int value, bonus, max;
    protected List<Image> segments = new List<Image>();
    Color fillColor, bonusColor, emptyColor;

    public override void CreateUI() {
        base.CreateUI();
        Height(DefaultHeight, false);
        FlexibleWidth();
        Add(out label).Anchor(0f, BarStart, 0f, 1f).Finish();
        label.Alignment(TextAlignmentOptions.MidlineLeft);
        Add(out bar).Anchor(BarStart, 1f, 0.25f, 0.75f).Finish();
    }

    public override void Style() {
        base.Style();
        fillColor = style.toggleOnColor;
        bonusColor = fillColor.AddHSV(0f, -0.4f, 0.1f);
        emptyColor = style.backgroundColor;
        ShowValue();
    }

    // The number of segments.
    public virtual SkillBar Max(int max) {
        this.max = Mathf.Max(0, max);
        while (segments.Count < this.max) {
            bar.Add(out Panel segment).Finish();
            segments.Add(segment.image);
        }
        for (int i = 0; i < segments.Count; i++) {
            var rt = segments[i].rectTransform;
            bool used = i < this.max;
            segments[i].gameObject.SetActive(used);
            if (!used) { continue; }
            // Equal segments with a small gap between neighbours.
            float w = 1f / this.max, gap = w * 0.1f;
            rt.anchorMin = new Vector2(i * w + gap / 2f, 0f);
            rt.anchorMax = new Vector2((i + 1) * w - gap / 2f, 1f);
            rt.sizeDelta = Vector2.zero;
            rt.anchoredPosition = Vector2.zero;
        }
        ShowValue();
        return this;
    }

    // The level, of which the last `bonus` come from bonuses.
    public virtual SkillBar Value(int value, int bonus = 0) {
        this.value = value;
        this.bonus = bonus;
        ShowValue();
        return this;
    }

    public virtual SkillBar Label(string text) {
        label.Text(text);
        return this;
    }

    // Shows or hides the segments; without them the label takes the whole width.
    protected void SetBarVisible(bool visible) {
        bar.gameObject.SetActive(visible);
        label.rectTransform.anchorMax = new Vector2(visible ? BarStart : 1f, 1f);
    }

    void ShowValue() {
        int plain = value - Mathf.Max(0, bonus);
        for (int i = 0; i < segments.Count; i++) {
            segments[i].color = i < plain ? fillColor : i < value ? bonusColor : emptyColor;
        }
    }
}
