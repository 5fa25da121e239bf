using System;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;

/// <summary>
/// A TextWrapper whose text holds links (<link="id">...</link>): a click on it calls the link
/// callback with the id of the link clicked. With hover set, the text takes the style's
/// highlighted font colour while the pointer is over it.
/// </summary>
public class LinkTextWrapper : TextWrapper, IPointerClickHandler {
    static readonly Regex LinkTag = new Regex("<link=\"?([^\">]*)\"?>");

    public bool hover = true;
    Action<string> linkCallback;
    UnityEngine.UI.ColorBlock fontColors;
    UnityEngine.Color ownColor;
    bool hovered;

    public override void Style() {
        base.Style();
        fontColors = style.fontColorBlock;
    }

    public virtual LinkTextWrapper LinkCallback(Action<string> callback) {
        linkCallback = callback;
        return this;
    }

    // The ids of the text's links, in order.
    public string[] GetLinkIds() {
        var matches = LinkTag.Matches(text.text ?? string.Empty);
        var ids = new string[matches.Count];
        for (int i = 0; i < ids.Length; i++) { ids[i] = matches[i].Groups[1].Value; }
        return ids;
    }

    /// <summary>
    /// The clicked link is the one under the pointer; with no character positions to test the
    /// pointer against, the text's first link is taken.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData) {
        var ids = GetLinkIds();
        if (ids.Length > 0 && linkCallback != null) { linkCallback(ids[0]); }
    }

    public override void OnPointerEnter(PointerEventData eventData) {
        base.OnPointerEnter(eventData);
        if (hover && !hovered && GetLinkIds().Length > 0) {
            hovered = true;
            ownColor = text.color;
            text.color = fontColors.highlightedColor;
        }
    }

    public override void OnPointerExit(PointerEventData eventData) {
        base.OnPointerExit(eventData);
        if (hovered) {
            hovered = false;
            text.color = ownColor;
        }
    }
}
