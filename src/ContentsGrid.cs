using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The object window's section listing what a container (a tank) holds: a button for each
/// selectable object hosted on it, which opens that object's window; pointing at one highlights
/// it in the world. Hidden for objects that hold nothing or aren't containers.
/// </summary>
public class ContentsGrid : Layout, IWindowComponent {
    ObjectGrid grid;
    ObjectData cachedObject;

    public override void CreateUI() {
        base.CreateUI();
        id = GetInstanceID().ToString();
        Vertical();
        Add(out grid)
            .OnClick(ClickOnContents)
            .OnHoverOver(HoverOverContents)
            .OnHoverOut(HoverOutContents)
            .ColumnsAndWidth(4, 295f)
            .Finish();
    }

    public override void Style() {
        base.Style();
    }

    // Model thread.
    public void UpdateValues(ObjectData cachedObject) {
        var contents = new List<ObjectButton.Data>();
        if (cachedObject != null && cachedObject.container != null && cachedObject.hosting != null) {
            foreach (ObjectData hosted in cachedObject.hosting.GetObjectsHostedOnMe()) {
                if (hosted != null && hosted.inGameWorld && !hosted.HasTag("unselectable")) {
                    contents.Add(new ObjectButton.Data(hosted));
                }
            }
        }
        if (contents.Count > 0) {
            this.cachedObject = cachedObject;
            RenderThread.Do(id, () => {
                gameObject.SetActive(true);
                grid.SetObjectsAndNames(contents);
            });
        }
        else {
            RenderThread.Do(id, () => {
                gameObject.SetActive(false);
            });
        }
    }

    void ClickOnContents(ObjectData obj) {
        if (obj != null) {
            Backbone.instance.gameUI.windowManager.OpenWindow(obj);
        }
    }

    void HoverOverContents(ObjectData obj) {
        if (obj != null) {
            Backbone.instance.gameUI.highlightManager.AddHighlight(obj, 0);
        }
    }

    void HoverOutContents(ObjectData obj) {
        if (obj != null) {
            Backbone.instance.gameUI.highlightManager.RemoveHighlight(obj);
        }
    }

    public void PostDismiss() {
        cachedObject = null;
    }
}
