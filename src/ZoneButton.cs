using UnityEngine;

/// <summary>
/// Shows the zone a staff member works in, in the zone's colour; clicking it opens the zone
/// panel with that staff member chosen, to move them to another zone or draw zones.
/// </summary>
public class ZoneButton : FlatTextButton {
    ObjectData staffObject;

    public override void CreateUI() {
        base.CreateUI();
        SoundId("zone_button");
        OnClick(OpenZones);
        Tooltip("zoneButtonTooltip");
    }

    // Model thread: reads the staff member's zone and shows it.
    public void SetStaffObject(ObjectData o) {
        if (o == null || o.staff == null) {
            return;
        }
        Zone zone = o.staff.GetZone();
        string zoneName = zone == null ? null : zone.name;
        if (zone != null && zone.IsEverywhere()) {
            zoneName = SS.Get("everywhereZone");
        }
        else if (zoneName == null) {
            zoneName = string.Empty;
        }
        Color color = zone != null && !zone.IsEverywhere() ? zone.GetColor() : new Color(0f, 0f, 0f, 0f);
        RenderThread.Do(() => {
            staffObject = o;
            Text(zoneName);
            if (color.a > 0f) {
                textWrapper.Color(color);
            }
        });
    }

    void OpenZones() {
        if (staffObject != null && Backbone.instance.gameUI != null) {
            Backbone.instance.gameUI.OpenZoneUI(staffObject);
        }
    }
}
