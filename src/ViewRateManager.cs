/*
 * Keeps one record per departing guest, listing the attractions they visited, the specs they saw
 * and why they left. Records are indexed by tick bucket and by attraction uid. When the tick
 * bucket changes, Update deletes the records filed under the newly entered bucket. GetViewRate
 * reports the share of current records that visited a given object, floored by a prestige minimum.
 */
using System.Collections.Generic;
using UnityEngine;

public class ViewRateManager : HashSet<ViewData> {

    private Model model;
    /// <summary>
    /// Bucket seen on the previous Update; a change triggers the purge.
    /// </summary>
    private int lastTickBucket;
    private AutoDictionary<int, HashSet<ViewData>> byTickBucket = new AutoDictionary<int, HashSet<ViewData>>();
    private AutoDictionary<int, HashSet<ViewData>> byTank = new AutoDictionary<int, HashSet<ViewData>>();
    /// <summary>
    /// Number of records in the set, kept in step by Cache and RemoveViewData.
    /// </summary>
    private int sum;

    /// <summary>
    /// Rebuilds both indexes and the count from the records already in the set.
    /// </summary>
    internal void Init(Model model) {
        this.model = model;
        foreach (ViewData vd in this) {
            Cache(vd);
        }
        lastTickBucket = model.dateAndTimeData.GetTickBucket();
    }

    private void Cache(ViewData vd) {
        sum++;
        byTickBucket[vd.tickBucket].Add(vd);
        foreach (int uid in vd.viewedUIDs) {
            byTank[uid].Add(vd);
        }
    }
    
    public void AddView(ObjectData guest) {
        string leaveReason = GuestData.nameByMoodlet[guest.guest.currentMoodlet];
        // A "None" or "fun" moodlet is stored as no leave reason.
        if (leaveReason == "None" || leaveReason == "fun") leaveReason = null;
        ViewData vd = new ViewData {
            tickBucket = model.dateAndTimeData.GetTickBucket(),
            viewedUIDs = guest.guest.attractionsVisitedUID,
            specIds = new HashSet<string>(guest.guest.seen.unique.Keys),
            leaveReason = leaveReason
        };
        AddViewData(vd);
    }

    private void AddViewData(ViewData vd) {
        Add(vd);
        Cache(vd);
    }

    public void Update() {
        int tickBucket = model.dateAndTimeData.GetTickBucket();
        // Clears the bucket just entered so that it only collects views made from now on.
        if(tickBucket != lastTickBucket) {
            RemoveDataAssociatedWithTickBucket(tickBucket);
            lastTickBucket = tickBucket;
        }
    }

    private void RemoveDataAssociatedWithTickBucket(int tickBucket) {
        // Iterates over a copy because RemoveViewData edits the same bucket set.
        foreach (ViewData vd in new List<ViewData>(byTickBucket[tickBucket])) {
            RemoveViewData(vd);
        }
    }

    private void RemoveViewData(ViewData vd) {
        Remove(vd);
        sum--;
        byTickBucket[vd.tickBucket].Remove(vd);
        foreach (int uid in vd.viewedUIDs) {
            byTank[uid].Remove(vd);
            // Empty per-attraction entries are removed so that byTank.ContainsKey means the
            // attraction has views.
            if (byTank[uid].Count == 0) {
                byTank.Remove(uid);
            }
        }
    }

    public int GetViewRate(ObjectData o) {
        int currentViewRate;
        if (!byTank.ContainsKey(o.uid) || sum == 0) {
            currentViewRate = 0;
        }
        else {
            // Percentage of all records that include this attraction, so 12 of 48 gives 25.
            currentViewRate = Mathf.RoundToInt(100f * byTank[o.uid].Count / sum);
        }
        int prestigeLevelMinViewRate = model.playerData.prestigeList.GetCurrentViewRate(o);
        return Mathf.Max(currentViewRate, prestigeLevelMinViewRate);
    }
}


public class ViewData {
    public int tickBucket;
    public HashSet<int> viewedUIDs;
    public HashSet<string> specIds;
    public string leaveReason;
}
