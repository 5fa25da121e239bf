/*
 * Shows a scrollable list of staff rows, or a "no staff" message when the list is empty. Rows come
 * from a pool that builds them through CreateStaffRow. UpdateValues either rebuilds every row or
 * refreshes the rows it already has. A rebuild reads a copy of the staff list on the model thread
 * and then replaces the rows on the render thread. SetNumberOfStaffUpdated asks for a rebuild, and
 * the flag starts true so the first UpdateValues call always rebuilds.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ManageStaffTab : BackgroundImage
{
	public override void CreateUI()
	{
		base.CreateUI();
        this.id = "ManageStaffTab";
        Height(571f, false);

        OpenStyle(StyleSheet.DaySummaryTableBackground);
        // The scroll view is anchored to stretch over the whole tab.
        Add(out scrollView).AddScrollBar().Anchor(0f, 1f, 0f, 1f).Finish();
        CloseStyle();

        // The pool calls CreateStaffRow only when it has no free row to hand out.
        Add(out staffRowPool).SetCreateMethod(CreateStaffRow).Finish();

        Add(out noStaffText).Text(SS.Get("manageTabNoStaff")).Alignment(TextAlignmentOptions.Midline).Anchor(UIAnchor.UpperLeft).Finish();
        Add(out table).Vertical().DisableChildForceExpandHeight().Spacing(1).Anchor(UIAnchor.UpperCenter).Finish();
        table.contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
        // The table grows to its minimum content height, which gives the scroll view set below a
        // scrollable area that matches the rows.
        table.contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.MinSize;

        scrollView.SetScrollableArea(table.rectTransform);
    }

    /// <summary>
    /// The three styles are opened in nesting order and closed the same number of times, so the
    /// style stack is left as it was found.
    /// </summary>
    private StaffRow CreateStaffRow()
	{
        OpenStyle(StyleSheet.GameUI);
        OpenStyle(StyleSheet.Window);
        OpenStyle(StyleSheet.StaffRowBackground);
        
        // The row is created under the UI canvas and then moved into the table, keeping local
        // layout values because worldPositionStays is false.
        StaffRow row = UIKit.CreateUI<StaffRow>(UIKit.uiCanvasRectTransform, null);
        row.rectTransform.SetParent(table.rectTransform, false);
        row.Finish();
        CloseStyle();
        CloseStyle();
        CloseStyle();
        return row;
    }

    public override void Style()
	{
        // Wraps the base styling in the staff content background style.
        OpenStyle(StyleSheet.StaffContentBackground);
        base.Style();
        CloseStyle();
    }

	private void OpenObjectWindow(ObjectData obj)
	{
		Backbone.instance.gameUI.windowManager.OpenWindow(obj);
	}

    public void UpdateValues()
    {
        // The tab works while visible, or while a rebuild is pending even if hidden.
        if (this.gameObject.activeInHierarchy || this.numberOfStaffUpdated)
        {
            if (this.numberOfStaffUpdated)
            {
                // The flag is cleared before the asynchronous work starts, so a
                // SetNumberOfStaffUpdated call made meanwhile queues one more rebuild.
                this.numberOfStaffUpdated = false;

                ModelThread.Do(delegate
                {
                    List<ObjectData> staffObjects = ModelThread.model.playerData.staffManager.GetStaffCopy();
                    RenderThread.Do(delegate
                    {
                        // Every pooled row is returned and then one row is taken per staff object,
                        // so three staff members give exactly three active rows.
                        staffRowPool.ReturnAllToPool();
                        this.activeRows.Clear();

                        foreach (ObjectData o in staffObjects)
                        {
                            StaffRow newRow = staffRowPool.GetInstance<StaffRow>();
                            newRow.rectTransform.SetParent(table.rectTransform);
                            newRow.SetStaffObjectRenderThread(o);
                            this.activeRows.Add(newRow);
                        }

                        if (staffObjects.Count == 0)
                        {
                            noStaffText.gameObject.SetActive(true);
                        }
                        else
                        {
                            noStaffText.gameObject.SetActive(false);
                        }
                    });
                });
            }
            else
            {
                // Without a pending rebuild, the existing rows only refresh their own displayed
                // values.
                foreach (StaffRow button in this.activeRows)
                {
                    button.UpdateValuesRenderThread();
                }
            }
        }
    }

    public void SetNumberOfStaffUpdated()
    {
        this.numberOfStaffUpdated = true;
    }

    public void PostDismiss()
    {
        
    }


    private List<StaffRow> activeRows = new List<StaffRow>();
    /// <summary>
    /// Starts true so that the first UpdateValues call builds the list.
    /// </summary>
    private bool numberOfStaffUpdated = true;
    ObjectPoolContainer staffRowPool;
    Layout table;
	ScrollViewWrapper scrollView;
	TextWrapper noStaffText;

	List<ObjectData> lastStaffObjects;
}
