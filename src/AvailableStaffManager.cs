/*
 * Keeps the pool of staff candidates the player can hire. The pool is saved as UIDs, and Init
 * rebuilds it into objects and picks one of two modes. In legacy mode, queued staff design ids are
 * released one at a time once prestige or the day tick passes thresholds derived from the aquarist
 * count. Sandbox campaigns top that queue up with every unused id. In randomised mode,
 * SetRandomisedStaff seeds candidates and Update adds and trims them daily. SetModel or Init must
 * run first, since the generators read the model.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

public partial class AvailableStaffManager {
	/// <summary>
	/// Saved counterpart of availableStaff; both lists are kept in the same order, which
	/// RemovedOldestStaff relies on when it drops index 0 from both.
	/// </summary>
	public List<int> availableStaffUIDs = new List<int>();
	[JsonIgnore]
	public List<ObjectData> availableStaff = new List<ObjectData>();
    public bool doneFirstTimeSetup = false;
    public int generateStaff = 0;
    public string[] generateSpecificStaff;

    /// <summary>
    /// Entries have the form "staff" followed by a number; TopUpStaffForSandbox parses that suffix.
    /// </summary>
    public Queue<string> staffOrder = null;
    public int startingStaff = 0;

    public bool randomisedStaff = false;
    public Queue<int> randomisedStaffNameNumbers = null;
    public int randomStaffSetNumber = 0;
    public int designedStaffCounter = 0;
    public Queue<string> designedStaffOrder = null;
    /// <summary>
    /// Skills given in order to the first candidates made by SetRandomisedStaff; only the first
    /// nine candidates get one.
    /// </summary>
    static List<string> ForcedSkills = new List<string>{
        "feeding", "fixing", "cleaning",
        "feeding", "giftShop", "fixing",
        "feeding", "cleaning", "talking"
    };
    /// <summary>
    /// Both thresholds stay 0 until UpdateNextStaffAtPrestigeAndTick sets them, so before that any
    /// queued entry passes the first check.
    /// </summary>
    int nextStaffAtPrestige = 0;
    int nextStaffAtTickNumber = 0;
    Model model;

    public void SetModel(Model model) {
        this.model = model;
    }

    public void Init(Model model) {
        this.model = model;
		// availableStaff is not serialised, so it is rebuilt from the saved UIDs; the Contains
		// check stops a repeated Init from adding an object twice.
		foreach (int uid in availableStaffUIDs) {
			ObjectData objectData = model.GetObjectByUID(uid);
			if (!availableStaff.Contains(objectData)) {
				availableStaff.Add(objectData);
			}
		}
        if (randomisedStaff) {
            GenerateDesignedStaffOrder();
        }
        else {
            // doneFirstTimeSetup is saved, so the initial candidates are generated once per game
            // rather than on every load.
            if (!doneFirstTimeSetup) {
                this.GenerateStaff(generateStaff, generateSpecificStaff);
                doneFirstTimeSetup = true;
            }
            SetupForLegacySandbox();
        }
	}

    public void Update() {
        if (randomisedStaff) {
            RandomisedStaffUpdate();
        }
        else {
            LegacySandboxUpdate();
        }
    }

    /// <summary>
    /// Creates the named designs first, then n aquarists with no design id, appending each to both
    /// lists.
    /// </summary>
    private void GenerateStaff(int n, string[] generateSpecificStaff) {
        if (generateSpecificStaff != null) {
            GenerateSpecificStaffs(generateSpecificStaff);
        }

        for (int a = 0; a < n; a++) {
            ObjectData objectData = model.CreateObjectDataOnly("aquarist");
            objectData.staff.ManualCreate(null);
            availableStaffUIDs.Add(objectData.uid);
            availableStaff.Add(objectData);
        }
    }

	public List<ObjectData> GetAvailableStaff() {
		return availableStaff;
	}

	public void HireStaff(ObjectData o) {
		SetStaffUnavailable(o);
		model.playerData.staffManager.AddStaff(o);
    }

	private void SetStaffUnavailable(ObjectData o) {
		availableStaff.Remove(o);
		availableStaffUIDs.Remove(o.uid);
	}

    internal void GenerateSpecificStaff(string newStaff) {
        ObjectData objectData = model.CreateObjectDataOnly("aquarist");
        objectData.staff.ManualCreate(newStaff);
        availableStaffUIDs.Add(objectData.uid);
        availableStaff.Add(objectData);
    }

    internal void GenerateSpecificStaffs(string[] newStaff) {
        for (int i = 0; i < newStaff.Length; i++) {
            GenerateSpecificStaff(newStaff[i]);
        }
        if (SingletonPrefab<Backbone>.instance.gameUI != null) { // not running in mod recorder
            SingletonPrefab<Backbone>.instance.gameUI.windowManager.staffWindow.hire.RefreshFromModel();
        }
    }

    /// <summary>
    /// Appends, so a returned candidate counts as the newest and is the last to be dropped by
    /// RemovedOldestStaff.
    /// </summary>
    internal void MakeStaffAvailableAgain(ObjectData o) {
        availableStaffUIDs.Add(o.uid);
        availableStaff.Add(o);
    }

    void SetupForLegacySandbox() {
        if (staffOrder != null && staffOrder.Count > 0) {
            UpdateNextStaffAtPrestigeAndTick();
        }
        if (model.playerData.scenario.campaign == "sandbox") {
            TopUpStaffForSandbox();
        }
    }

    /// <summary>
    /// Queues, in random order, every id from 0 to MaxStaff-1 that no staff object and no queued
    /// entry uses; nothing is added once existing plus queued reaches MaxStaff. A staff id with no
    /// number after "staff" makes int.Parse throw before anything is enqueued, so the queue is left
    /// as it was and the error is logged.
    /// </summary>
    internal void TopUpStaffForSandbox() {
        try {
            List<ObjectData> staff = model.GetObjectsByHasSpec("staff");
            if (staff.Count + (staffOrder == null ? 0 : staffOrder.Count) >= StaffDesign.MaxStaff) {
                return;
            }
            List<int> unusedIds = new List<int>();
            for (int i = 0; i < StaffDesign.MaxStaff; i++) {
                unusedIds.Add(i);
            }
            foreach (var s in staff) {
                unusedIds.Remove(int.Parse(s.staff.staffId.Substring("staff".Length)));
            }
            if (staffOrder != null) {
                foreach (var s in staffOrder) {
                    unusedIds.Remove(int.Parse(s.Substring("staff".Length)));
                }
            }
            if (staffOrder == null) {
                staffOrder = new Queue<string>();
            }
            while (unusedIds.Count > 0) {
                int idIndex = model.RandomRange(0, unusedIds.Count);
                staffOrder.Enqueue("staff" + unusedIds[idIndex]);
                unusedIds.RemoveAt(idIndex);
            }
        } catch (System.Exception e) {
            Debug.LogException(new System.Exception("Error: trying to top up staff order for sandbox since adding more staff.", e));
        }
    }

    void AddStaffFromStaffOrder() {
        if (staffOrder != null && staffOrder.Count > 0) {
            GenerateSpecificStaff(staffOrder.Dequeue());
            if (staffOrder != null && staffOrder.Count > 0) {
                UpdateNextStaffAtPrestigeAndTick();
            }
            if (SingletonPrefab<Backbone>.instance.gameUI != null) { // not running in mod recorder
                SingletonPrefab<Backbone>.instance.gameUI.windowManager.staffWindow.hire.RefreshFromModel();
            }
        }
    }

    void LegacySandboxUpdate() {
        if (staffOrder != null && staffOrder.Count > 0) {
            if (model.playerData.resources.GetCurrentPrestigeRating() >= nextStaffAtPrestige ||
                model.dateAndTimeData.dayTick.ToTicks() >= nextStaffAtTickNumber) {
                AddStaffFromStaffOrder();
            }
        }
    }

    void UpdateNextStaffAtPrestigeAndTick() {
        int numAquarists = model.GetObjectsBySpecId("aquarist").Count;
        // When every staff member is present from the start, the queue is emptied; this also keeps
        // the formula below from dividing by zero.
        if (startingStaff == StaffDesign.MaxStaff) {
            staffOrder.Clear();
            return;
        }
        // Progress from startingStaff to MaxStaff, scaled by MaxStaff, drives both thresholds
        // quadratically: with startingStaff 2, MaxStaff 10 and 4 aquarists, (4-2)/(10-2)*10 = 2.5,
        // giving prestige round(3.5²*3) = 37 and tick round(3.5²*800) = 9800.
        float percentage = (numAquarists - startingStaff) / ((float)StaffDesign.MaxStaff - startingStaff) * StaffDesign.MaxStaff;
        nextStaffAtPrestige = Mathf.RoundToInt(Mathf.Pow(1 + percentage, 2) * 3);
        nextStaffAtTickNumber = Mathf.RoundToInt(Mathf.Pow(1 + percentage, 2) * 800);
    }

    internal void SetRandomisedStaff() {
        randomisedStaff = true;
        RefillNameListIfEmpty();
        GenerateDesignedStaffOrder();
        randomStaffSetNumber = model.RandomRange(0, 1000) * 100;
        // The count is the larger of minAvailableStaff and (rank+1)*staffGenerationFrequency*2;
        // rank 1 with frequency 3 gives 12, so the first nine get forced skills and the last three
        // get none.
        for (int i = Mathf.Max(Parameters.values.minAvailableStaff, (model.playerData.resources.rankNumber + 1) * Parameters.values.staffGenerationFrequency * 2), i2 = 0; i2 < i; i2++) {
            if (i2 < ForcedSkills.Count) {
                AddRandomisedStaff(ForcedSkills[i2]);
            } else {
                AddRandomisedStaff(null);
            }
        }
    }

    void RandomisedStaffUpdate() {
        // Acts only when the time tick number is 100: it tops up to four candidates and then adds
        // one more, leaving at least five.
        if (model.dateAndTimeData.dayTick.timeTickNumber == 100) {
            while (availableStaffUIDs.Count < 4) {
                AddRandomisedStaff(null);
            }
            AddRandomisedStaff(null);
            // From day 5, a pool above roughMaxAvailableStaff loses its oldest candidate on each
            // of three draws that return 1, so zero to three go.
            if (model.dateAndTimeData.dayTick.dayNumber >= 5 && availableStaffUIDs.Count > Parameters.values.roughMaxAvailableStaff) {
                for (int i = 0; i < 3; i++) {
                    if (model.RandomRange(0, 2) == 1) {
                        RemovedOldestStaff();
                    }
                }
            }

            if (SingletonPrefab<Backbone>.instance.gameUI != null) { // not running in mod recorder
                SingletonPrefab<Backbone>.instance.gameUI.windowManager.staffWindow.hire.RefreshFromModel();
            }
        }
    }

    /// <summary>
    /// Index 0 is the oldest because candidates are appended; its design id goes back into
    /// designedStaffOrder so the design can be offered again.
    /// </summary>
    void RemovedOldestStaff() {
        ObjectData staff = availableStaff[0];
        if (staff.staff.staffId != null) {
            designedStaffOrder.Enqueue(staff.staff.staffId);
        }
		model.RemoveObject(availableStaff[0]);
		availableStaffUIDs.RemoveAt(0);
		availableStaff.RemoveAt(0);
    }


    void RefillNameListIfEmpty() {
        if (randomisedStaffNameNumbers == null || randomisedStaffNameNumbers.Count == 0) {
            randomStaffSetNumber += 100;
            List<int> indexes = new List<int>();
            int i = 0;
            // Collects consecutive indexes from 0 for which SS.Exists holds, stopping at the first
            // gap; this runs only when the queue is missing or exhausted.
            while (SS.Exists("guestName" + i)) {
                indexes.Add(i);
                i++;
            }
            Utility.KnuthShuffle(indexes, model.RandomRange);
            randomisedStaffNameNumbers = new Queue<int>(indexes);
        }
    }

    void GenerateDesignedStaffOrder() {
        // Built only when absent, so a saved order is kept across loads.
        if (designedStaffOrder == null) {
            List<string> ids = new List<string>();
            foreach (var design in SingletonPrefab<Backbone>.instance.store.staffList) {
                ids.Add(design.id);
            }
            Utility.KnuthShuffle(ids, model.RandomRange);
            designedStaffOrder = new Queue<string>(ids);
        }
    }
}
