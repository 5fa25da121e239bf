using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A dropdown: a button showing the current choice's text which, clicked, opens a scrolled list
/// of the choices below it. Picking a choice makes it the current one, closes the list and calls
/// the OnSelected callback with it; SetCurrentDropdownData only shows a choice, without a call.
/// The button takes the dropdown button style's buttonColorBlock, the list's items the item style
/// and its scroll bar the scroll bar style, over the styles open when the dropdown was made.
/// </summary>
public class DropdownWrapper : UIObject {
    public const float ScrollBarWidth = 10f;

    public Image background;
    public Button button;
    public TextWrapper label;
    public ScrollViewWrapperPanel list;
    public List<DropdownData> options = new List<DropdownData>();
    public DropdownData current;
    public bool open;

    Spacer listContent;
    List<FlatTextButton> items = new List<FlatTextButton>();
    Action<DropdownData> onSelected;
    UIStyle baseStyle, buttonStyle, itemStyle, scrollbarStyle;
    // In native-screen units; maxListHeight 0 for no limit.
    float itemHeight = 30f, maxListHeight;
    bool topHidden;
    string mainMenuTooltipKey;

    public override void CreateUI() {
        base.CreateUI();
        baseStyle = style;
        background = GetOrAdd<Image>();
        button = GetOrAddButton();
        button.targetGraphic = background;
        button.onClick.AddListener(() => SetOpen(!open));
        Add(out label).Anchor(UIAnchor.Stretch).Finish();
        label.Alignment(TextAlignmentOptions.MidlineLeft).Margin(10f, 10f, 0f, 0f);
    }

    public override void Style() {
        base.Style();
        ShowButtonStyle();
    }

    #region Settings
    // The style whose buttonColorBlock the button takes.
    public virtual DropdownWrapper SetDropdownButtonStyle(UIStyle style) {
        buttonStyle = style;
        ShowButtonStyle();
        return this;
    }

    // The style the list's items are made in.
    public virtual DropdownWrapper SetItemStyle(UIStyle style) {
        itemStyle = style;
        return this;
    }

    // The style the list's scroll bar is made in.
    public virtual DropdownWrapper SetScrollbarStyle(UIStyle style) {
        scrollbarStyle = style;
        return this;
    }

    // The height of each item of the list, in native-screen units.
    public virtual DropdownWrapper SetItemHeight(int height) {
        itemHeight = height;
        PlaceItems();
        return this;
    }

    // The most the open list is high, in native-screen units; a longer list scrolls.
    public virtual DropdownWrapper SetHeight(float height) {
        maxListHeight = height;
        PlaceItems();
        return this;
    }

    // Only the list shows, with no button above it (for a menu opened somewhere by code).
    public virtual DropdownWrapper HideTopBit() {
        topHidden = true;
        background.enabled = false;
        button.enabled = false;
        label.gameObject.SetActive(false);
        return this;
    }

    // What picking a choice calls; it replaces the one before, as a shared menu is set up anew for
    // each use.
    public virtual DropdownWrapper SetOnSelected(Action<DropdownData> callback) {
        onSelected = callback;
        return this;
    }

    // The string table key of a tooltip shown on the main menu's tooltip over the button.
    public virtual DropdownWrapper SetTooltipMainMenu(string key) {
        mainMenuTooltipKey = key;
        return this;
    }
    #endregion

    #region Choices
    // The choices in the list, in order; a current choice given is shown on the button.
    public virtual DropdownWrapper SetOptions(List<DropdownData> options, DropdownData current = null) {
        this.options = options != null ? new List<DropdownData>(options) : new List<DropdownData>();
        EnsureList();
        while (items.Count < this.options.Count) { AddItem(); }
        for (int i = 0; i < items.Count; i++) {
            bool used = i < this.options.Count;
            items[i].gameObject.SetActive(used);
            if (used) { items[i].Text(this.options[i].text); }
        }
        PlaceItems();
        if (current != null) { SetCurrentDropdownData(current); }
        return this;
    }

    // Shows the choice on the button, as the current one, without calling the callback.
    public virtual DropdownWrapper SetCurrentDropdownData(DropdownData data) {
        current = data;
        label.Text(data != null ? data.text : string.Empty);
        return this;
    }

    // Opens or closes the list.
    public virtual DropdownWrapper SetOpen(bool open) {
        this.open = open;
        if (open) { EnsureList(); }
        if (list != null) { list.gameObject.SetActive(open); }
        if (open) { list.ScrollToTop(); }
        return this;
    }

    // The height of the open list, in screen pixels.
    public float GetHeightOfDropdown() {
        float height = options.Count * ScaleYDimension(itemHeight);
        if (maxListHeight > 0f) { height = Mathf.Min(height, ScaleYDimension(maxListHeight)); }
        return height;
    }

    void Select(int index) {
        if (index < 0 || index >= options.Count) { return; }
        var data = options[index];
        SetCurrentDropdownData(data);
        SetOpen(false);
        if (onSelected != null) { onSelected(data); }
    }
    #endregion

    #region Building
    // The list hangs below the button (below the widget's bottom edge), as wide as the widget.
    void EnsureList() {
        if (list != null) { return; }
        UIKit.OpenStyle(baseStyle);
        if (scrollbarStyle != null) { UIKit.OpenStyle(scrollbarStyle); }
        Add(out list).Anchor(UIAnchor.BottomStretch).Pivot(0.5f, 1f).Finish();
        list.AddScrollBar(ScrollBarWidth);
        list.Add(out listContent).Anchor(UIAnchor.TopStretch).Pivot(0.5f, 1f).Finish();
        list.SetScrollableArea(listContent.rectTransform);
        if (scrollbarStyle != null) { UIKit.CloseStyle(); }
        UIKit.CloseStyle();
        list.gameObject.SetActive(open);
    }

    void AddItem() {
        int index = items.Count;
        UIKit.OpenStyle(baseStyle);
        if (itemStyle != null) { UIKit.OpenStyle(itemStyle); }
        listContent.Add(out FlatTextButton item).OnClick(() => Select(index)).Finish();
        item.Margin(10f, 10f, 0f, 0f);
        item.textWrapper.Alignment(TextAlignmentOptions.MidlineLeft);
        if (itemStyle != null) { UIKit.CloseStyle(); }
        UIKit.CloseStyle();
        items.Add(item);
    }

    // Stacks the items down the list and sizes the list to them.
    void PlaceItems() {
        if (list == null) { return; }
        float h = ScaleYDimension(itemHeight);
        for (int i = 0; i < items.Count; i++) {
            var rt = items[i].rectTransform;
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(1f, 1f);
            rt.pivot = new Vector2(0.5f, 1f);
            rt.sizeDelta = new Vector2(0f, h);
            rt.anchoredPosition = new Vector2(0f, -i * h);
        }
        listContent.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, options.Count * h);
        list.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, GetHeightOfDropdown());
        list.rectTransform.anchoredPosition = Vector2.zero;
    }

    void ShowButtonStyle() {
        if (button == null) { return; }
        var block = (buttonStyle ?? style).buttonColorBlock;
        button.colors = block;
        if (!topHidden) { background.color = block.normalColor; }
    }
    #endregion

    public override void OnPointerEnter(PointerEventData eventData) {
        base.OnPointerEnter(eventData);
        var tooltip = MainMenuTooltip();
        if (tooltip != null && mainMenuTooltipKey != null) { tooltip.SetTooltipNow(SS.Get(mainMenuTooltipKey), this, true); }
    }

    public override void OnPointerExit(PointerEventData eventData) {
        base.OnPointerExit(eventData);
        var tooltip = MainMenuTooltip();
        if (tooltip != null && mainMenuTooltipKey != null) { tooltip.HideTooltip(this); }
    }

    static Tooltip MainMenuTooltip() {
        var backbone = Backbone.instance;
        return backbone != null && backbone.mainMenu != null ? backbone.mainMenu.mainMenuTooltip : null;
    }
}
