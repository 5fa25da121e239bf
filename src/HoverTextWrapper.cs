using System;
using TMPro;
using UnityEngine.EventSystems;

/// <summary>
/// A TextWrapper with a tooltip of its own: the text given by SetTooltip, or, once
/// TruncateWithHover, the whole text when it is too long for the widget and is cut short.
/// </summary>
public class HoverTextWrapper : TextWrapper {
    // The share of the font size that a character takes across, on average.
    const float CharacterWidth = 0.5f;

    public bool truncateWithHover;
    Func<string> getTooltip;
    Tooltip shownOn;

    // Cuts the text short where it overflows, showing it all in the tooltip.
    public virtual HoverTextWrapper TruncateWithHover() {
        truncateWithHover = true;
        text.overflowMode = TextOverflowModes.Truncate;
        return this;
    }

    // The tooltip's text, asked for each time the pointer comes over the widget.
    public virtual HoverTextWrapper SetTooltip(Func<string> getTooltip) {
        this.getTooltip = getTooltip;
        return this;
    }

    /// <summary>
    /// Whether the text is longer than the room for it: its width is estimated from its length
    /// (tags left out) and the font size, on one line.
    /// </summary>
    public bool IsTruncated() {
        var plain = System.Text.RegularExpressions.Regex.Replace(text.text ?? string.Empty, "<[^>]*>", string.Empty);
        float room = rectTransform.rect.width - text.margin.x - text.margin.z;
        return plain.Length * text.fontSize * CharacterWidth > room;
    }

    public override void OnPointerEnter(PointerEventData eventData) {
        base.OnPointerEnter(eventData);
        string tip = getTooltip != null ? getTooltip() : truncateWithHover && IsTruncated() ? text.text : null;
        if (string.IsNullOrEmpty(tip)) { return; }
        shownOn = global::Tooltip.Current;
        if (shownOn != null) { shownOn.SetTooltipNow(tip, this, false); }
    }

    public override void OnPointerExit(PointerEventData eventData) {
        base.OnPointerExit(eventData);
        HideOwnTooltip();
    }

    // A widget hidden under the pointer takes its tooltip with it.
    protected override void OnDisable() {
        HideOwnTooltip();
        base.OnDisable();
    }

    void HideOwnTooltip() {
        if (shownOn != null) {
            shownOn.HideTooltip(this);
            shownOn = null;
        }
    }
}
