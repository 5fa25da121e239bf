/*
 * Pop-up list of text buttons placed at the mouse pointer, with buttons drawn from a pool and
 * reused between openings. Items are built as Data objects, usually chained with And. Any left
 * release or right or middle press dismisses the menu, which returns its buttons to the pool and
 * hides it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UE = UnityEngine;
using System.Collections.Generic;
using System;

public class ContextMenu : UIObject {
	static UE.Vector2 OffsetVector = new UE.Vector2(5,-5);
	private static ContextMenu _devContextMenu;

	/// <summary>
	/// Dev mode is always off and devContextMenu is always null.
	/// </summary>
	public static bool isDevModeEnabled { get { return false; } }

	public static ContextMenu devContextMenu { get { return null; } }

	ObjectPoolContainer menuButtonPool;
	Layout buttonContainer;

    public class Data {
        public string label;
        public Action callback;

        public Data(string label, Action callback){
            this.label = label;
            this.callback = callback;
        }

        /// <summary>
        /// Starts a list from two items. Further And calls use the list extension below, so
        /// NewItem("A", a).And("B", b).And("C", c) yields A, B, C in order.
        /// </summary>
        public List<Data> And(string label, Action callback){
            List<Data> returnList = new List<ContextMenu.Data>();
            returnList.Add(this);
            returnList.Add(new ContextMenu.Data(label, callback));
            return returnList;
        }
    }

    public override void CreateUI(){
        Anchor(UIAnchor.TopLeft);
        Add(out menuButtonPool).SetCreateMethod(CreateMenuButton).Finish();
        OpenStyle(StyleSheet.ContextMenu);
        Add(out buttonContainer).Vertical().Spacing(1).Pivot(UIAnchor.TopLeft).Finish();
        CloseStyle();
    }

    public override void Style() {

    }

    FlatTextButton CreateMenuButton(){
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.ContextMenu);
        FlatTextButton newButton;
        buttonContainer.Add(out newButton).Width(200).Height(50).Finish();
        CloseStyle();
        CloseStyle();
        return newButton;
    }

    void Update(){
        if(Input.GetMouseButtonUp(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2)){
            Dismiss();
        }
    }

    public void OpenMenu(Data menuItem){
        List<Data> data = new List<Data>();
        data.Add(menuItem);
        OpenMenu(data);
    }

    public void OpenMenu(List<Data> menuItems){
        gameObject.SetActive(true);
        // Buttons from a previous opening go back first, so only the new items show.
        menuButtonPool.ReturnAllToPool();
        foreach(Data menuItem in menuItems){
            FlatTextButton menuButton = menuButtonPool.GetInstance<FlatTextButton>();
            menuButton.Margin(5);
            menuButton.Text(menuItem.label);
            // Clearing drops the handler this pooled button held for its last item before the new
            // one is added.
            menuButton.ClearCallbacks();
            menuButton.OnClick(menuItem.callback);
			menuButton.GetRectTransform().SetParent(buttonContainer.rectTransform,false);
        }
        UE.Vector2 pos = Input.mousePosition;
        // The menu's top-left corner sits 5 units right of the pointer and 5 below it.
        pos+=OffsetVector;
        rectTransform.anchoredPosition = pos;
    }

    public override void Dismiss(){
        menuButtonPool.ReturnAllToPool();
        gameObject.SetActive(false);
    }

    public static Data NewItem(string label, Action callback){
        return new Data(label, callback);
    }
}


public static class ContextMenuExtensions
{
	public static List<ContextMenu.Data> And(this List<ContextMenu.Data> list, string label, Action callback){
        list.Add(new ContextMenu.Data(label, callback));
        return list;
	}
}
