using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A BackgroundImage showing a sprite tinted by the style's iconColorBlock, lighter while the
/// pointer is over it, with a tooltip on the main menu's tooltip.
/// </summary>
public class HoverBackgroundImage : BackgroundImage {
    ColorBlock colors = ColorBlock.defaultColorBlock;
    string tooltipKey;
    bool hovered;

    public override void Style() {
        base.Style();
        colors = style.iconColorBlock;
    }

    // Shows the named sprite, tinted by the icon colours.
    public override HoverBackgroundImage Image(string spriteName) {
        base.Image(spriteName);
        ShowColor();
        return this;
    }

    // The string table key of the tooltip shown on the main menu's tooltip.
    public virtual HoverBackgroundImage TooltipMainMenu(string key) {
        tooltipKey = key;
        return this;
    }

    public override void OnPointerEnter(PointerEventData eventData) {
        base.OnPointerEnter(eventData);
        hovered = true;
        ShowColor();
        var tooltip = MainMenuTooltip();
        if (tooltip != null && tooltipKey != null) { tooltip.SetTooltipNow(SS.Get(tooltipKey), this, true); }
    }

    public override void OnPointerExit(PointerEventData eventData) {
        base.OnPointerExit(eventData);
        EndHover();
    }

    // An image hidden under the pointer takes its tooltip with it.
    protected override void OnDisable() {
        if (hovered) { EndHover(); }
        base.OnDisable();
    }

    void EndHover() {
        hovered = false;
        ShowColor();
        var tooltip = MainMenuTooltip();
        if (tooltip != null) { tooltip.HideTooltip(this); }
    }

    static Tooltip MainMenuTooltip() {
        var backbone = Backbone.instance;
        return backbone != null && backbone.mainMenu != null ? backbone.mainMenu.mainMenuTooltip : null;
    }

    void ShowColor() {
        image.color = hovered ? colors.highlightedColor : colors.normalColor;
    }
}
