/*
 * Heading button with a plus/minus box that reports collapse changes to a callback and carries a
 * list of object specs for its section. The box itself takes no input; clicks on the heading
 * toggle it. Its value change then calls DoAfterChange with true when the section is now expanded.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;

public class CollapsibleHeading : FlatTextButton {

    CheckBoxPlusMinus checkbox;
    Action<CollapsibleHeading,bool> DoAfterChange;

    public int index;
    public OnceGridLayout associatedGrid;
    public string category;

    ColorBlock iconColorBlock;


    public override void CreateUI(){
        base.CreateUI();
        OpenStyle(StyleSheet.CollapsibleHeading);
        Add(out checkbox)
            .SetOnValueChanged(OnValueChanged)
            .Anchor(UIAnchor.MiddleLeft)
            .Pivot(UIAnchor.MiddleLeft)
            .Width(25)
            .Height(25)
            .Finish()
        ;
        CloseStyle();

        textWrapper.Margin(35,0,0,0);
        // The box is made non-interactive and invisible to raycasts so clicks land on the heading,
        // which toggles it in ToggleCheckBox.
        checkbox.Interactable(false);
        checkbox.icon.image.raycastTarget = false;
        checkbox.background.raycastTarget = false;
        OnClick(ToggleCheckBox);
        OnHoverOver(HoverOverCheckBox);
        OnHoverOut(HoverOutCheckBox);
    }

    public override void Style(){
        OpenStyle(StyleSheet.CollapsibleHeading);
        base.Style();
        iconColorBlock = style.iconColorBlock;
        CloseStyle();
    }

    public CollapsibleHeading SetDoAfterChange(Action<CollapsibleHeading,bool> doAfterChange){
        DoAfterChange = doAfterChange;
        return this;
    }

    /// <summary>
    /// Plus means collapsed, so the callback gets !isPlus, which is true when expanded.
    /// SetDoAfterChange must be called before any toggle, since there is no null check.
    /// </summary>
    void OnValueChanged(bool isPlus){
        DoAfterChange(this,!isPlus);
    }

    internal bool IsNotCollapsed(){
        return !checkbox.IsPlus();
    }

    internal void SetCollapsed(bool value, bool ignoreCallback)
    {

        checkbox.SetPlus(value,ignoreCallback);

    }

    List<ObjectSpec> associatedSpecs = new List<ObjectSpec>();

    internal void SetAssociatedSpecs(List<ObjectSpec> unlockedList)
    {
        // Copies the given items, so later changes to unlockedList don't reach this heading.
        associatedSpecs.Clear();
        associatedSpecs.AddRange(unlockedList);
    }

    /// <summary>
    /// Returns the heading's own list, not a copy.
    /// </summary>
    public ICollection<ObjectSpec> GetAssociatedSpecs() {
        return associatedSpecs;
    }

    void HoverOutCheckBox(){
        if(interactable){
            checkbox.icon.Color(iconColorBlock.normalColor);
        }
    }

    void HoverOverCheckBox(){
        if(interactable){
            checkbox.icon.Color(iconColorBlock.highlightedColor);
        }
    }

    void ToggleCheckBox(){
        checkbox.Toggle();
    }
}
