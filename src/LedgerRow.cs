/*
 * Renders one ledger line with parts placed at fixed offsets from the left edge: a portrait, a
 * truncated title, an optional tank link, and either a grid of content buttons or a row of
 * stickers. SetData applies a Data snapshot and returns early when it equals the previous one.
 * When a tank link is shown, the contents grid and stickers move right to make room. The portrait
 * and the content buttons share one set of click, right-click and hover handlers. These branch on
 * the current tool, do model changes on the model thread and then return to the render thread for
 * tooltip and highlight updates.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Object = UnityEngine.Object;

using TMPro;

public class LedgerRow : BackgroundImage
{
    const float TitleWidth = 121;
    const float TankTitleWidth = 90;
    /// <summary>
    /// The portrait spans 0 to 40 and the title starts at 40 with width 121, so the next column
    /// begins at 40 + 121 = 161. The tank link also starts here.
    /// </summary>
    const float ContentsXPosition = 161;
    const float ContentsShiftedXPosition = 251;
    /// <summary>
    /// The shifted positions add TankTitleWidth: 161 + 90 = 251 and 181 + 90 = 271.
    /// </summary>
    const float StickersXPosition = 181;
    const float StickersShiftedXPosition = 271;

    ObjectButton portrait;
    HoverTextWrapper title;
    LinkTextWrapper tankTitle;
    StickerRow stickers;
    ObjectGrid contentsButtonGrid;
    BackgroundImage divider;

    /// <summary>
    /// The last Data applied by SetData, used to skip updates that would change nothing.
    /// </summary>
    Data oldData;

    public override void CreateUI()
    {
        base.CreateUI();
        Anchor(UIAnchor.CentreLeft).Pivot(UIAnchor.Centre);

        // LedgerRow stays open over the portrait, title and tank link and is closed at the second
        // CloseStyle after the link. BestFit applies only to the tank link.
        OpenStyle(StyleSheet.LedgerRow);
        OpenStyle(StyleSheet.Portrait);
        Add(out portrait, null)
            .RemoveText()
            .OnClick(ClickOnContents)
            .OnRightClick(PickUp)
            .OnHoverOver(HoverOverContents)
            .OnHoverOut(HoverOutContents)
            .SetMaskable()
            .Anchor(UIAnchor.CentreLeft)
            .Width(40)
            .Finish();
        CloseStyle();
        Add(out title, null)
            .TruncateWithHover()
            .Margin(6, 6, 0, 0)
            .Alignment(TextAlignmentOptions.MidlineLeft)
            .Anchor(UIAnchor.CentreLeft)
            .Width(TitleWidth)
            .X(40)
            .Finish();
        OpenStyle(StyleSheet.BestFit);
        Add(out tankTitle, null)
            .LinkCallback(OpenTank)
            .Margin(6, 6, 0, 0)
            .Alignment(TextAlignmentOptions.MidlineLeft)
            .Anchor(UIAnchor.CentreLeft)
            .Width(TankTitleWidth)
            .X(ContentsXPosition)
            .Finish();
        CloseStyle();
        CloseStyle();
        Add(out stickers, null)
            .SetMaskable()
            .Anchor(UIAnchor.CentreLeft)
            .X(StickersXPosition)
            .Finish();
        // Cells are 40x40, with the column count fixed at LedgerTable.NumberOfItemsPerRow. Clicks
        // and hovers go to the same handlers as the portrait.
        Add(out contentsButtonGrid, null)
            .Maskable()
            .SetNoText()
            .OnClick(ClickOnContents)
            .OnRightClick(PickUp)
            .OnHoverOver(HoverOverContents)
            .OnHoverOut(HoverOutContents)
            .CellSize(40, 40)
            .Contraint(GridLayoutGroup.Constraint.FixedColumnCount, LedgerTable.NumberOfItemsPerRow)
            .X(ContentsXPosition)
            .Finish();
        // The grid's own background object is destroyed, so only its buttons draw over the row
        // background.
        Object.Destroy(contentsButtonGrid.background);
        OpenStyle(StyleSheet.LedgerDivider);
        Add(out divider, null)
            .Anchor(UIAnchor.BottomLeft)
            .Pivot(UIAnchor.CentreLeft)
            .FixedHeight(1)
            .Finish();
        CloseStyle();
    }

    public override void Style()
    {
        OpenStyle(StyleSheet.LedgerRow);
        base.Style();
        CloseStyle();
    }

    /// <summary>
    /// Deactivates the row when its position falls outside the UI camera's view, with zero margin.
    /// An inactive GameObject gets no Unity updates of its own, so reactivation depends on this
    /// method being called from outside.
    /// </summary>
    public void ManualUpdate()
    {
        if (Backbone.instance.uiCamera.IsOnScreen(rectTransform.position, 0f))
        {
            gameObject.SetActive(true);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    internal void SetData(Data data)
    {
        // The divider is cleared before the equality check, so it is hidden even when the data is
        // unchanged. A row that needs it must call ShowDivider(true) after SetData.
        ShowDivider(false);
        // data itself must be non-null, since its fields are read directly below.
        if (oldData != null && oldData.Equals(data)) { return; }

        if (data.mainPortrait != null)
        {
            portrait.SetData(data.mainPortrait);
            portrait.gameObject.SetActive(true);
        }
        else
        {
            portrait.gameObject.SetActive(false);
        }

        if (data.name != null)
        {
            title.Text(data.name);
            title.gameObject.SetActive(true);
        }
        else
        {
            title.gameObject.SetActive(false);
        }

        if (data.tankName != null)
        {
            // The link id is the tank UID. OpenTank parses it back into an int when the link is
            // clicked.
            tankTitle.Text(
                "<link=\"{1}\"><color=#28B7FFFF>{0}</color></link>".Insert(data.tankName, data.tankUID));
            tankTitle.gameObject.SetActive(true);
            contentsButtonGrid.X(StickersShiftedXPosition);
            stickers.X(StickersShiftedXPosition);
        }
        else
        {
            tankTitle.gameObject.SetActive(false);
            contentsButtonGrid.X(ContentsXPosition);
            stickers.X(StickersXPosition);
        }

        // Contents take precedence: when contents are present, stickers are returned to the pool
        // even if data.stickers is set. Stickers show only when contents is null.
        if (data.contents != null)
        {
            contentsButtonGrid.SetObjectsAndNames(data.contents);
            stickers.ReturnToPool();
        }
        else
        {
            contentsButtonGrid.ReturnContentsButtonsToPool();
            if (data.stickers != null)
            {
                stickers.SetStickers(data.stickers);
            }
            else
            {
                stickers.ReturnToPool();
            }
        }

        oldData = data;
    }


    /// <summary>
    /// Any parse failure, such as non-numeric link text, is caught and logged instead of thrown. A
    /// UID that matches no object does nothing.
    /// </summary>
    void OpenTank(string linkInfo)
    {
        try
        {
            var tankID = int.Parse(linkInfo);
            var data = ModelThread.model.GetObjectByUID(tankID);
            if (data != null)
            {
                Backbone.instance.gameUI.windowManager.OpenWindow(data);
            }
        }
        catch (Exception)
        {
            Debug.LogException(new Exception("Could not parse string " + linkInfo + " into a UID!"));
        }
    }

    /// <summary>
    /// With the delete tool, only live objects are affected: the tooltip is hidden at once and the
    /// delete runs on the model thread. With the move tool, the tooltip and highlight are removed
    /// only after a pickup succeeds. Any other tool opens the object's window.
    /// </summary>
    void ClickOnContents(ObjectData obj)
    {
        if (Backbone.instance.control.currentTool == DeleteTool.instance)
        {
            if (obj.isAlive)
            {
                Backbone.instance.gameUI.tooltip.HideTooltip(obj);
                ModelThread.Do(() => { DeleteTool.instance.Delete(obj); });
            }
        }
        else if (Backbone.instance.control.currentTool == MoveTool.instance
            || Backbone.instance.control.currentTool == CarryTool.instance && CarryTool.instance.returnTool == MoveTool.instance)
        {
            // This branch is reached for MoveTool, or for CarryTool whose returnTool is MoveTool.
            // Because && binds tighter than ||, CarryTool alone does not qualify.
            ModelThread.Do(() =>
            {
                // Pickup here passes MoveTool, while the right-click path in PickUp passes NoTool.
                if (ModelThread.model.playerData.handData.AttemptPickUp(obj, MoveTool.instance))
                {
                    RenderThread.Do(() =>
                    {
                        Backbone.instance.gameUI.tooltip.HideTooltip(obj);
                        Backbone.instance.gameUI.highlightManager.RemoveHighlight(obj);
                    });
                }
            });
        }
        else
        {
            
            Backbone.instance.gameUI.windowManager.OpenWindow(obj);
        }
    }

    internal void ShowDivider(bool b)
    {
        divider.gameObject.SetActive(b);
    }

    /// <summary>
    /// Right-click handler. Objects that have a tank are ignored, which matches the hover hint that
    /// tells the player to left-click those instead.
    /// </summary>
    void PickUp(ObjectData obj)
    {
        if (obj.tank != null) {return;}
        ModelThread.Do(() =>
        {
            if (ModelThread.model.playerData.handData.AttemptPickUp(obj, NoTool.instance))
            {
                RenderThread.Do(() =>
                {
                    Backbone.instance.gameUI.tooltip.HideTooltip(obj);
                    Backbone.instance.gameUI.highlightManager.RemoveHighlight(obj);
                });
            }
        });
    }

    void HoverOverContents(ObjectData obj)
    {
        // The highlight is added for every tool. It is removed by HoverOutContents or by a
        // successful pickup.
        Backbone.instance.gameUI.highlightManager.AddHighlight(obj, 0);

        if (Backbone.instance.control.currentTool == DeleteTool.instance)
        {
            // The object is registered with the tooltip first, so the sell-value text computed
            // later on the model thread can be attached through SetTooltipLater.
            Backbone.instance.gameUI.tooltip.SetPreReference(obj);
            ModelThread.Do(() =>
            {
                int refund = ModelThread.model.costData.GetSellValue(obj);
                RenderThread.Do(obj.name, () =>
                {
                    Backbone.instance.gameUI.tooltip.SetTooltipLater("{0}\n{1}".Insert(obj.name, SS.Get("sellForX", Utility.GetMoneyString(refund, 1f))), obj);
                });
            });
        }
        else if (Backbone.instance.control.currentTool == MoveTool.instance
            || Backbone.instance.control.currentTool == CarryTool.instance && CarryTool.instance.returnTool == MoveTool.instance)
        {
            Backbone.instance.gameUI.tooltip.SetTooltipNow("{0}\n{1}".Insert(obj.name, SS.Get("clickToPickUp")), obj, false);
        }
        else
        {
            // Objects with a tank hint at left-click, because PickUp ignores them. All others hint
            // at right-click pickup.
            if (obj.tank != null)
            {
                Backbone.instance.gameUI.tooltip.SetTooltipNow("{0}\n{1}".Insert(obj.name, SS.Get("leftClickForMoreInfo")), obj, false);
            }
            else
            {
                Backbone.instance.gameUI.tooltip.SetTooltipNow("{0}\n{1}".Insert(obj.name, SS.Get("rightClickToPickUp")), obj, false);
            }
        }
    }

    void HoverOutContents(ObjectData obj)
    {
        Backbone.instance.gameUI.tooltip.HideTooltip(obj);
        Backbone.instance.gameUI.highlightManager.RemoveHighlight(obj);
    }

    public class Data : IEquatable<Data>
    {
        public ObjectButton.Data mainPortrait;
        public string name;

        public string tankName;
        public int tankUID;

        public List<ObjectButton.Data> contents;
        public List<StickerData> stickers;

        /// <summary>
        /// Compares all six fields. Names use string equality, and both lists are compared element
        /// by element through SequenceEqualWithNullCheck.
        /// </summary>
        public bool Equals(Data other)
        {
            if (other == null)
                return false;

            return
                name == other.name &&
                object.Equals(mainPortrait, other.mainPortrait) &&
                object.Equals(tankName, other.tankName) &&
                object.Equals(tankUID, other.tankUID) &&
                contents.SequenceEqualWithNullCheck(other.contents) &&
                stickers.SequenceEqualWithNullCheck(other.stickers);
        }

        /// <summary>
        /// Starts at 17 and applies result * 23 + part for the name, the portrait object's uid, the
        /// tank name, a nonzero tank UID and each contents and sticker element. With only a name of
        /// hash h, the result is 17 * 23 + h = 391 + h.
        /// </summary>
        public override int GetHashCode()
        {
            int result = 17;
            result = result * 23 + name.GetHashCode();

            if (mainPortrait != null)
                result = result * 23 + mainPortrait.o.uid;

            if (tankName != null)
                result = result * 23 + tankName.GetHashCode();

            if (tankUID != 0)
                result = result * 23 + tankUID;

            if (contents != null)
            {
                foreach (var p in contents)
                    result = result * 23 + p.GetHashCode();
            }

            if (stickers != null)
            {
                foreach (var p in stickers)
                    result = result * 23 + p.GetHashCode();
            }

            return result;
        }

        /// <summary>
        /// Sends object.Equals to the typed Equals. A non-Data argument becomes null there and
        /// compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as Data);
        }
    }
}
