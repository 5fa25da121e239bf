using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A row of tab buttons, each showing one content rectangle: choosing a tab (a click, or
/// SelectTab) shows its content and hides the others', and draws its button in the style's
/// toggleOnColor. Tabs are numbered in the order they are added.
/// </summary>
public class Tabs : Layout {
    public int selectedTab = -1;
    List<FlatTextButton> buttons = new List<FlatTextButton>();
    List<RectTransform> contents = new List<RectTransform>();
    List<ColorBlock> colors = new List<ColorBlock>();
    List<Color> selectedColors = new List<Color>();

    // Adds a tab with the given label for the given content, styled by the current style.
    public virtual Tabs AddTextTab(string text, RectTransform content) {
        int index = buttons.Count;
        Add(out FlatTextButton button).Text(text).FlexibleWidth().OnClick(() => SelectTab(index)).Finish();
        buttons.Add(button);
        contents.Add(content);
        colors.Add(button.button.colors);
        selectedColors.Add(style.toggleOnColor);
        ShowSelection();
        return this;
    }

    public virtual Tabs SelectTab(int index) {
        if (index < 0 || index >= buttons.Count) {
            Debug.LogError("Tabs.SelectTab: no tab " + index + " among " + buttons.Count + ".");
            return this;
        }
        selectedTab = index;
        for (int i = 0; i < contents.Count; i++) {
            if (contents[i] != null) { contents[i].gameObject.SetActive(i == index); }
        }
        ShowSelection();
        return this;
    }

    void ShowSelection() {
        for (int i = 0; i < buttons.Count; i++) {
            var block = colors[i];
            if (i == selectedTab) {
                block.normalColor = selectedColors[i];
                block.highlightedColor = selectedColors[i];
                block.selectedColor = selectedColors[i];
            }
            buttons[i].button.colors = block;
            buttons[i].background.color = block.normalColor;
        }
    }
}
