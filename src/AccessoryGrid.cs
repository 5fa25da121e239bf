using System.Collections.Generic;

/// <summary>
/// The staff window's grid of accessories: a toggle for each accessory the game has, on for the
/// one the staff member is given. A staff member holds one accessory at most; a click gives or
/// takes it (AccessoryToggle asks the staff member's data).
/// </summary>
public class AccessoryGrid : GridLayoutWrapper {
    /// <summary>
    /// One accessory of the grid and whether the staff member is given it.
    /// </summary>
    public class Data : System.IEquatable<Data> {
        public ObjectSpec itemSpec;
        public bool assigned;

        public Data(ObjectSpec itemSpec, bool assigned) {
            this.itemSpec = itemSpec;
            this.assigned = assigned;
        }

        public bool Equals(Data other) {
            return other != null && itemSpec == other.itemSpec && assigned == other.assigned;
        }

        public override bool Equals(object obj) {
            return Equals(obj as Data);
        }

        public override int GetHashCode() {
            return (itemSpec != null ? itemSpec.id.GetHashCode() : 0) * 2 + (assigned ? 1 : 0);
        }
    }

    readonly List<AccessoryToggle> toggles = new List<AccessoryToggle>();
    List<Data> lastData;
    ObjectData lastStaff;

    public override void CreateUI() {
        base.CreateUI();
        id = "AccessoryGrid" + GetInstanceID();
    }

    // Model thread: the accessories the game has (for its add-ons, and unlocked where they must be).
    public void SetupForStaff(ObjectData staffObject) {
        if (staffObject == null || staffObject.staff == null) {
            return;
        }
        Model model = staffObject.model;
        var data = new List<Data>();
        foreach (ObjectSpec spec in Backbone.instance.store.allObjectSpecs.Values) {
            if (spec.accessory == null || (spec.dlcTag != null && !model.IsDLCPresent(spec.dlcTag))) {
                continue;
            }
            if (spec.unlockable != null && !model.playerData.unlockableManager.IsUnlocked(spec)) {
                continue;
            }
            data.Add(new Data(spec, staffObject.staff.IsAssignedAccessory(spec.id)));
        }
        data.Sort((a, b) => string.CompareOrdinal(a.itemSpec.id, b.itemSpec.id));
        RenderThread.Do(id, () => Show(data, staffObject));
    }

    void Show(List<Data> data, ObjectData staffObject) {
        if (staffObject == lastStaff && lastData != null && lastData.ContentEquals(data)) {
            return;
        }
        lastStaff = staffObject;
        lastData = data;
        for (int i = 0; i < data.Count; i++) {
            if (toggles.Count <= i) {
                AccessoryToggle toggle;
                Add(out toggle).Finish();
                toggles.Add(toggle);
            }
            toggles[i].gameObject.SetActive(true);
            toggles[i].Setup(data[i], staffObject);
        }
        for (int i = data.Count; i < toggles.Count; i++) {
            toggles[i].gameObject.SetActive(false);
        }
    }
}
