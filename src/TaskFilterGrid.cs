/*
 * Gives the player a toggle for each task difficulty and each available task item, deciding what
 * one staff member may do. SetupForStaff runs on the model thread and builds a list of entries,
 * one for each skill number and one for each task item that passes the DLC and unlock checks. It
 * passes that list to Show on the render thread. Show maps each toggle to its entry, reusing item
 * toggles from a pool. A click updates the entry and queues the permission change back on the
 * model thread, and the tooltips read the same mapping.
 */
using System.Collections.Generic;

/// <summary>
/// The staff window's task filter: a toggle for each task difficulty (skill_1 to skill_3) and for
/// each task item the game has (food and the like). A toggle is on while the staff member may do
/// such tasks; the player's click allows or disallows them (StaffData.SetSkillAllowed and
/// SetItemAllowed, which take "disallow").
/// </summary>
public class TaskFilterGrid : GridLayoutWrapper {
    public const int MaxSkillNumber = 3;
    const string TaskItemClass = "taskItem";

    // One toggle of the grid: a difficulty (skill) or an item (itemSpec), and whether it's allowed.
    class Entry : System.IEquatable<Entry> {
        public string skill;
        public ObjectSpec itemSpec;
        public bool allowed;

        public bool Equals(Entry other) {
            // Allowed is part of equality, so the list comparison in Show sees a changed
            // permission as a difference and redraws.
            return other != null && skill == other.skill && itemSpec == other.itemSpec && allowed == other.allowed;
        }

        public override bool Equals(object obj) {
            return Equals(obj as Entry);
        }

        public override int GetHashCode() {
            // Difficulty entries hash by skill and item entries by item id, doubled so that
            // allowed sets the lowest bit: the same id allowed and disallowed gives h*2+1 and h*2.
            return (skill ?? itemSpec.id).GetHashCode() * 2 + (allowed ? 1 : 0);
        }
    }

    readonly List<FlatImageToggleButton> skillToggles = new List<FlatImageToggleButton>();
    readonly List<FlatModelToggleButton> itemToggles = new List<FlatModelToggleButton>();
    // What each toggle stands for, by toggle.
    readonly Dictionary<BasicToggleButton, Entry> entryByToggle = new Dictionary<BasicToggleButton, Entry>();
    List<Entry> lastEntries;
    ObjectData staffObject;

    public override void CreateUI() {
        base.CreateUI();
        // Unique per instance; it is the key this grid passes to RenderThread.Do.
        id = "TaskFilterGrid" + GetInstanceID();
        for (int n = 1; n <= MaxSkillNumber; n++) {
            FlatImageToggleButton toggle;
            // The difficulty toggles are made once here, in order skill_1 to skill_3, so Show can
            // find one by its number.
            Add(out toggle).Image("skill_" + n, 0.5f).Finish();
            toggle.SetOnClick(on => Clicked(toggle, on));
            toggle.SetOnPointerEnter(() => ShowTooltip(toggle));
            toggle.SetOnPointerExit(() => HideTooltip(toggle));
            skillToggles.Add(toggle);
        }
    }

    // Model thread.
    public void SetupForStaff(ObjectData staff) {
        // Without a staff component the grid keeps whatever it showed before.
        if (staff == null || staff.staff == null) {
            return;
        }
        var entries = new List<Entry>();
        for (int n = 1; n <= MaxSkillNumber; n++) {
            entries.Add(new Entry { skill = "skill_" + n, allowed = staff.staff.IsAllowedToDoSkillNumber(n) });
        }
        Model model = staff.model;
        var items = new List<ObjectSpec>();
        foreach (ObjectSpec spec in Backbone.instance.store.allObjectSpecs.Values) {
            if (spec.item == null || spec.item.itemClass != TaskItemClass) {
                continue;
            }
            if (spec.dlcTag != null && !model.IsDLCPresent(spec.dlcTag)) {
                continue;
            }
            if (spec.unlockable != null && !model.playerData.unlockableManager.IsUnlocked(spec)) {
                continue;
            }
            items.Add(spec);
        }
        // Ordinal sorting by id keeps the order the same from call to call, so an unchanged staff
        // member produces an equal list and Show can skip the redraw.
        items.Sort((a, b) => string.CompareOrdinal(a.id, b.id));
        foreach (ObjectSpec spec in items) {
            entries.Add(new Entry { itemSpec = spec, allowed = staff.staff.IsAllowedToUseItem(spec.id) });
        }
        RenderThread.Do(id, () => Show(entries, staff));
    }

    void Show(List<Entry> entries, ObjectData staff) {
        if (staff == staffObject && lastEntries != null && lastEntries.ContentEquals(entries)) {
            return;
        }
        staffObject = staff;
        lastEntries = entries;
        entryByToggle.Clear();
        int item = 0;
        foreach (Entry e in entries) {
            BasicToggleButton toggle;
            if (e.skill != null) {
                // Turns the name back into a list index, e.g. "skill_2" gives 2 - 1 = 1.
                toggle = skillToggles[int.Parse(e.skill.Substring("skill_".Length)) - 1];
            }
            else {
                // Item toggles are only created when there are more items than ever before;
                // otherwise the next pooled one is reused.
                if (itemToggles.Count <= item) {
                    FlatModelToggleButton t;
                    Add(out t).Finish();
                    t.SetOnClick(on => Clicked(t, on));
                    t.SetOnPointerEnter(() => ShowTooltip(t));
                    t.SetOnPointerExit(() => HideTooltip(t));
                    itemToggles.Add(t);
                }
                var itemToggle = itemToggles[item++];
                itemToggle.gameObject.SetActive(true);
                itemToggle.Model(e.itemSpec);
                toggle = itemToggle;
            }
            entryByToggle[toggle] = e;
            toggle.isOn = e.allowed;
        }
        // Pooled toggles beyond this staff member's item count stay hidden rather than destroyed.
        for (int i = item; i < itemToggles.Count; i++) {
            itemToggles[i].gameObject.SetActive(false);
        }
    }

    void Clicked(BasicToggleButton toggle, bool allowed) {
        Entry e;
        // The staff member is read once here, so the queued model-thread work changes the staff
        // member who was clicked, even if Show switches to another one first.
        ObjectData staff = staffObject;
        if (staff == null || !entryByToggle.TryGetValue(toggle, out e)) {
            return;
        }
        // The entry is changed at once so the tooltip shown below already reflects the click.
        e.allowed = allowed;
        ModelThread.Do(() => {
            if (staff.staff == null) {
                return;
            }
            if (e.skill != null) {
                staff.staff.SetSkillAllowed(e.skill, !allowed);
            }
            else {
                staff.staff.SetItemAllowed(e.itemSpec.id, !allowed);
            }
        });
        ShowTooltip(toggle);
    }

    void ShowTooltip(BasicToggleButton toggle) {
        Entry e;
        if (!entryByToggle.TryGetValue(toggle, out e)) {
            return;
        }
        string name = e.skill != null ? SS.Get(e.skill + "_Insert") : SS.Get(e.itemSpec.id);
        string key = e.allowed ? "taskFilterAllowedTooltip" : "taskFilterDisallowedTooltip";
        Backbone.instance.gameUI.tooltip.SetTooltipNow(SS.Get(key, name), toggle, false);
    }

    void HideTooltip(BasicToggleButton toggle) {
        Backbone.instance.gameUI.tooltip.HideTooltip(toggle);
    }
}
