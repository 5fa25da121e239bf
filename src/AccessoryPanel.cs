/// <summary>
/// A staff row's picture of the accessory its staff member is given, or an empty box; clicking
/// it opens the staff member's window on the tab where accessories are given.
/// </summary>
public class AccessoryPanel : FlatModelButton {
    ObjectData staffObject;
    string accessory;

    public override void CreateUI() {
        base.CreateUI();
        OnClick(OpenStaffWindow);
        OnHoverOver(ShowTooltip);
        OnHoverOut(HideTooltip);
    }

    // Model thread.
    public void SetStaff(ObjectData o) {
        if (o == null || o.staff == null) {
            return;
        }
        string assigned = o.staff.assignedAccessory;
        RenderThread.Do(() => {
            staffObject = o;
            if (assigned == accessory && model != null) {
                return;
            }
            accessory = assigned;
            Text(string.Empty);
            if (assigned != null) {
                Model(assigned);
            }
            else {
                Clear();
            }
        });
    }

    void OpenStaffWindow() {
        if (staffObject == null) {
            return;
        }
        var window = Backbone.instance.gameUI.windowManager.OpenWindow(staffObject);
        if (window != null) {
            window.Do(Events.OpenOnAdvanced);
        }
    }

    void ShowTooltip() {
        string text = accessory != null ? SS.Get(accessory) : SS.Get("noAccessoryAssigned");
        Backbone.instance.gameUI.tooltip.SetTooltipNow(text, this, false);
    }

    void HideTooltip() {
        Backbone.instance.gameUI.tooltip.HideTooltip(this);
    }
}
