/*
 * Advances a game clock by one tick per call to UpdateDateAndTime. When the tick count reaches a
 * full day, it runs the end-of-day sequence: HomeTime, PostHomeTime, PreDaySummary and
 * PreDaySummary2 on the model's objects with the matching delegates, then StartNewDay, then queues
 * a day announcement on the render thread. It also keeps a queue of forced pauses. The first one
 * pauses the model thread and remembers the earlier paused state, and clearing the last one
 * restores that state. Init must supply the model before any rollover or OpenDoors, since both
 * read model.objects.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using UnityEngine;

public class DateAndTimeData {
	/// <summary>
	/// A UI refresh fires whenever the tick number is a multiple of this. The derived sizes are
	/// TicksInDay = 14 * 480 = 6720, TicksInHalfDay = 3360 and TicksInHour = 840.
	/// </summary>
	[JsonIgnore] public static int TicksInGameMinute = 14;
    [JsonIgnore] public static int MinutesInClockIncrement = 10;
	[JsonIgnore] public static int GameMinutesInGameDay = 480;
	/// <summary>
	/// Pending forced pauses in arrival order. Index 0 is the active one shown by the UI and run by
	/// its callback.
	/// </summary>
	public List<ForcedPause> forcedPauses = new List<ForcedPause> ();
	public DayTick dayTick;
	[JsonIgnore] public static int DayStartTimeInMinutes = 540;
    /// <summary>
    /// Model-thread paused state captured when the queue went from empty to one entry.
    /// ClearForcedPause restores it when the queue empties again.
    /// </summary>
    public bool pausedBeforeForcePause;

	[JsonIgnore] public static int TicksInHalfDay {
		get {
			return TicksInDay / 2;
		}
	}

	[JsonIgnore] public static int TicksInDay {
		get {
			return TicksInGameMinute * GameMinutesInGameDay;
		}
	}

	[JsonIgnore] public static int TicksInHour {
		get {
			return TicksInGameMinute * 60;
		}
	}

	[JsonIgnore] public Action OnNewDay;
	[JsonIgnore] public Action OnHomeTime;
	[JsonIgnore] public Action OnPreDaySummary;
	[JsonIgnore] public Action OnOpenDoors;

	Model model;

	public void Init (Model model) {
		this.model = model;
	}

	/// <summary>
	/// Each end-of-day step is wrapped separately, so an exception from one object or delegate is
	/// logged and the remaining ones still run.
	/// </summary>
	public void UpdateDateAndTime () {
		dayTick.timeTickNumber++;
		
		if (dayTick.timeTickNumber % TicksInGameMinute == 0) {
			if (Backbone.instance.gameUI != null) {
				Backbone.instance.gameUI.gameBar.dateAndTimeControls.UpdateValuesModelThread ();
			}
		}

		// With the default constants this is tick 6720. StartNewDay resets the tick to 0, so this
		// block runs once per day.
		if (dayTick.timeTickNumber >= TicksInDay) {

			//home time?
			foreach (var objectData in new HashSet<ObjectData>(model.objects)) {
				try {
					objectData.Do (Events.HomeTime);
				} catch (Exception e) {
					Debug.LogException (new Exception ("Error during an object's HomeTime()", e));
				}
			}
			if (OnHomeTime != null) {
				try {
					OnHomeTime ();
				} catch (Exception e) {
					Debug.LogException (new Exception ("Error during an DateAndTimeData.HomeTime()", e));
				}
			}
			// PostHomeTime starts only after every object and OnHomeTime have finished HomeTime,
			// so handlers can rely on that phase being complete.
			foreach (var objectData in new HashSet<ObjectData>(model.objects)) {
				try {
					objectData.Do (Events.PostHomeTime);
				} catch (Exception e) {
					Debug.LogException (new Exception ("Error during an object's PostHomeTime()", e));
				}
			}

			//pre day summary processing
			foreach (var objectData in new HashSet<ObjectData>(model.objects)) {
				try {
					objectData.Do (Events.PreDaySummary);
				} catch (Exception e) {
					Debug.LogException (new Exception ("Error during PreDaySummary", e));
				}
			}

			// This second pass begins only after all objects have finished the first PreDaySummary
			// pass.
			foreach (var objectData in new HashSet<ObjectData>(model.objects)) {
				try {
					objectData.Do (Events.PreDaySummary2);
				} catch (Exception e) {
					Debug.LogException (new Exception ("Error during PreDaySummary2", e));
				}
			}

			if (OnPreDaySummary != null) {
				try {
					OnPreDaySummary ();
				} catch (Exception e) {
					Debug.LogException (new Exception ("Error during DateAndTimeData.PreDaySummary()", e));
				}
			}

			// Must come before the announcement, because the queued closure reads the incremented
			// dayNumber.
			StartNewDay ();

			// The count is taken here on the model thread, so the render thread gets a fixed
			// number. The screen shows dayNumber + 1, so a new dayNumber of 3 announces day 4.
			int nMessages = model.playerData.logManager.messages.Count (m => m.isNew);
			RenderThread.Do (
				() => Backbone.instance.gameUI.dayAnnouncer.SetDay (dayTick.dayNumber + 1, nMessages)
			);
		}
	}

	/// <summary>
	/// Only the entry that makes the queue non-empty pauses the game and saves the prior state. A
	/// nested pause therefore cannot overwrite the saved state with true.
	/// </summary>
	internal void AddForcedPausedState (ForcedPause forcedPause) {
		forcedPauses.Add (forcedPause);
		if (forcedPauses.Count == 1) {
			pausedBeforeForcePause = ModelThread.IsPaused ();
			DoForcedPause ();
		}
	}

	/// <summary>
	/// Removes the front entry, then either restores the saved state and clears the UI, or
	/// activates the next queued pause. On an empty queue it does nothing.
	/// </summary>
	public void ClearForcedPause () {
		if (forcedPauses.Count > 0) {
			forcedPauses.RemoveAt (0);
			if (forcedPauses.Count == 0) {
				ModelThread.SetPaused (pausedBeforeForcePause);
				Backbone.instance.gameUI.gameBar.dateAndTimeControls.ClearForcedPauseModelThread ();
			} else {
				DoForcedPause ();
			}
		}
	}

	/// <summary>
	/// The render-thread closure reads forcedPauses[0] when it runs, not when it is queued.
	/// </summary>
	void DoForcedPause () {
		ModelThread.SetPaused (true);
		RenderThread.Do (
			delegate {
				Backbone.instance.gameUI.gameBar.dateAndTimeControls.UpdateForcedPauseState (forcedPauses [0]);
				forcedPauses [0].GetCallback ().Invoke ();
			});
	}

	/// <summary>
	/// Splits the day into 120-tick buckets, which gives 6720 / 120 = 56 buckets. For example, tick
	/// 250 falls in bucket 2.
	/// </summary>
	internal int GetTickBucket () {
		return dayTick.timeTickNumber / (120);
	}

	internal static int GetTotalTickBuckets () {
		return TicksInDay / (120);
	}

	public bool IsForcedPaused () {
		return forcedPauses.Count > 0;
	}

	/// <summary>
	/// Unlike the end-of-day sequence, nothing here catches exceptions, so a throwing object stops
	/// the rest.
	/// </summary>
	public void OpenDoors () {
		if (OnOpenDoors != null) {
			OnOpenDoors ();
		}
		foreach (var obj in new HashSet<ObjectData>(model.objects)) {
			obj.Do (Events.OpenDoors);
		}
	}

	/// <summary>
	/// The delegate runs before the objects see NewDay, and new-day tasks are generated only after
	/// every object has handled it.
	/// </summary>
	internal void StartNewDay () {
		dayTick.timeTickNumber = 0;
		dayTick.dayNumber++;
		if (OnNewDay != null) {
			OnNewDay ();
		}
		foreach (var obj in new HashSet<ObjectData>(model.objects)) {
			obj.Do (Events.NewDay);
		}
		model.tasking.GenerateNewDayTasks ();
	}

	/// <summary>
	/// Checks every queued pause, including the active one. Entries carrying a message never match.
	/// </summary>
	internal bool IsResearchForcePausedAlready (PointType type) {
		foreach (var pause in forcedPauses) {
			if (pause.IsResearchType (type)) {
				return true;
			}
		}
		return false;
	}

	internal bool IsAlreadyRankUpForcePause () {
		foreach (var pause in forcedPauses) {
			if (pause.statementCode == "rankUpPrestige") {
				return true;
			}
		}
		return false;
	}
}
