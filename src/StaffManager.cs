/*
 * Holds the hired staff as live objects plus their UIDs, and the UIDs are what gets saved. Init
 * resolves each saved UID through the model to rebuild the object set, so the objects must already
 * exist. AddStaff stamps the hire tick and queues the newcomer at the entrance, and RemoveStaff
 * drops both records. Staff designs are drawn from the store's list while avoiding ids already
 * used.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;

public class StaffManager {
    [JsonIgnore]
    public HashSet<ObjectData> staffObjects = new HashSet<ObjectData>();
    public List<int> staffUIDs = new List<int>(); //for save/load
    public HashSet<string> usedStaffSpecs = new HashSet<string>();
    Model model;

    public void Init(Model model) {
        this.model = model;
        foreach (int uid in staffUIDs) {
            staffObjects.Add(model.GetObjectByUID(uid));
        }
    }
    
    public List<ObjectData> GetStaffCopy() {
        // Returns a new list sorted by hire tick, so callers can change it without touching the
        // set.
        return staffObjects.OrderBy(o => o.staff.dayTickHired).ToList();
    }

    public void AddStaff(ObjectData o) {
        staffObjects.Add(o);
        o.staff.dayTickHired = model.dayTick.ToTicks();
        staffUIDs.Add(o.uid);
        var entrance = model.GetObjectByTag("entrance");
        if (entrance != null) {
            entrance.entrance.AddToEnterQueue(o);
        }
        else {
            UnityEngine.Debug.LogError("Error: No entrance for staff to enter via.");
        }
        RenderThread.Do(() => {
            if (SingletonPrefab<Backbone>.instance.gameUI != null) {
                SingletonPrefab<Backbone>.instance.gameUI.windowManager.staffWindow.manage.SetNumberOfStaffUpdated();
            }
        });
    }

    /// <summary>
    /// Starts at a random index and walks forward, wrapping, until it finds an unused id. For
    /// example, with four designs, start 2, and ids 2 and 3 used, it returns index 0. If every id
    /// is used, the walk stops back at the start and returns that repeat.
    /// </summary>
    internal StaffDesign GetRandomStaffDesign() {
        int staffnum = model.RandomRange(0, SingletonPrefab<Backbone>.instance.store.staffList.Count - 1);
        int j = staffnum;
        if (usedStaffSpecs.Count != 0) {
            while (usedStaffSpecs.Contains(SingletonPrefab<Backbone>.instance.store.staffList[j].id)) {
                j = (j + 1) % SingletonPrefab<Backbone>.instance.store.staffList.Count;
                if (j == staffnum) {
                    // This should never happen.
                    break;
                }
            }
        }
        var staffDesign = SingletonPrefab<Backbone>.instance.store.staffList[j];
        usedStaffSpecs.Add(staffDesign.id);
        return staffDesign;
    }

    internal StaffDesign GetStaffDesign(string staffId) {
        // Marks the id as used even when it is chosen explicitly, so later random picks avoid it.
        usedStaffSpecs.Add(staffId);
        return SingletonPrefab<Backbone>.instance.store.staffById[staffId];
    }

    public void RemoveStaff(ObjectData o) {
        staffUIDs.Remove(o.uid);
        staffObjects.Remove(o);
        RenderThread.Do(() => {
            if (SingletonPrefab<Backbone>.instance.gameUI != null) {
                SingletonPrefab<Backbone>.instance.gameUI.windowManager.staffWindow.manage.SetNumberOfStaffUpdated();
            }
        });
    }

    /// <summary>
    /// Counts the staff whose current zone is editable.
    /// </summary>
    internal int GetNumberStaffAssignedToZones() {
        int staffAssigned = 0;
        foreach (var staffObject in staffObjects) {
            if (staffObject.staff.GetZone().isEditable) {
                staffAssigned++;
            }
        }
        return staffAssigned;
    }
}
