/*
 * A toggle button for one accessory item, showing that item's 3D model in place of the icon image.
 * Setup must run before clicks or hovers do anything, since both check for data. A click sends the
 * assign or unassign request to the model thread, then redraws the tooltip. The tooltip text
 * depends on whether the item is assigned.
 */
using System;

public class AccessoryToggle : FlatModelToggleButton
{
    private ImageWrapper image;

    private AccessoryGrid.Data data;

    private ObjectData staffObject;

    private bool flipped;

    public override void CreateUI()
    {
        base.CreateUI();
        this.Add<ImageWrapper>(out image, null).Anchor(UIAnchor.Centre, false).Offset(4, 4, 4, 4).Finish();
        this.SetOnClick(new Action<bool>(this.OnClick));
        this.SetOnPointerEnter(new Action(this.ShowTooltip));
        this.SetOnPointerExit(new Action(this.HideTooltip));
    }

    internal void Setup(AccessoryGrid.Data d, ObjectData staffObject)
    {
        if(d.itemSpec != null)
        {
            this.Model(d.itemSpec);
            // When an item spec exists the model stands in for the icon, so the centred image is
            // hidden.
            image.gameObject.SetActive(false);
        }
        isOn = d.assigned;
        data = d;
        this.staffObject = staffObject;
    }

    public override void Style()
    {
        OpenStyle(StyleSheet.AccessoryToggle);
        base.Style();
        CloseStyle();
    }

    private void OnClick(bool v)
    {
        if (this.staffObject != null && data != null)
        {
            if (data.itemSpec != null)
            {
                ModelThread.Do(() =>
                {
                    staffObject.staff.AssignAccessory(data.itemSpec.id, v);
                });
            }
            // The click does not change data.assigned in this class, so flipped briefly inverts it
            // and the tooltip shows the state the click requests.
            flipped = true;
            this.ShowTooltip();
            flipped = false;
        }
    }

    private void ShowTooltip()
    {
        if (data != null && data.itemSpec != null)
        {
            SingletonPrefab<Backbone>.instance.gameUI.tooltip.SetTooltipNow(
                SS.Get("currently" + GetAllowedInsert() + "Tooltip",
                    SS.Get(data.itemSpec.id).ColoriseText(data.itemSpec.item.color),
                    SS.Get(data.itemSpec.id + ".effect").ColoriseText(data.itemSpec.item.color)),
                this, false);
        }
    }

    private string GetAllowedInsert()
    {
        // Example: with data.assigned false and flipped true, the two differ, so the key becomes
        // "currentlyAssignedTooltip".
        return (data.assigned != flipped) ? "Assigned" : "NotAssigned";
    }

    private void HideTooltip()
    {
        SingletonPrefab<Backbone>.instance.gameUI.tooltip.HideTooltip(this);
    }
}
