/*
 * Tracks one staff member's skills, talents, task priorities, salary, zone, experience, item and
 * skill restrictions and assigned accessory, and answers the host object's events about them.
 * RegisterCallbacks wires every handler into the host's event system and puts the host on the
 * model's update list. Creation copies skills and priorities from a design. Load turns saved
 * relative timers back into absolute tick deadlines. Each update counts down the running task,
 * delays hiding the task item, and adds experience until a level-up message is due. Objects hosted
 * on this one adjust skill and talent values through summed event queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

public class StaffData : ObjectDataChild {
	public string staffId;
	/// <summary>
	/// Read with the indexer in GetEffectiveTalent and UpdateSkillCountAndLearnSpeed, so "memory"
	/// and any talent asked for, such as "fitness", must be present or the lookup throws
	/// KeyNotFoundException.
	/// </summary>
	public Dictionary<string, int> talents = new Dictionary<string, int>();
	public Dictionary<string, int> skills = new Dictionary<string, int>();
	/// <summary>
	/// Priority per taskfinder tag. A missing tag reads as 0 in GetTaskPriority, and ChangePriority
	/// to 0 drops a current task with that tag.
	/// </summary>
	public Dictionary<string, int> priorities = new Dictionary<string, int>();

	public int salary;
	[JsonIgnore]
	public int zoneOrder = 1;
	/// <summary>
	/// A value of 0 means unset; Init replaces it with the default zone's uid.
	/// </summary>
	public int currentZone;

	public int dayTickHired;
	/// <summary>
	/// A relative tick count on load; Load turns it into availableAgainOnTick and zeroes it.
	/// </summary>
	public int firePeriod;
	/// <summary>
	/// An absolute tick; while the staff member is outside the world, Update releases them once it
	/// is reached. 0 means no pending return.
	/// </summary>
	public int availableAgainOnTick;

	public StaffDesign.Model appearance;
	public string desc;
	public float experience; 
	public HashSet<string> disallowedItems;
	public HashSet<string> disallowedSkills;

	public string currentItem;
	public string assignedAccessory;

	/// <summary>
	/// A relative tick count; Load sets taskFinishesOn to the current tick plus this value.
	/// </summary>
	public int taskTimer;
	/// <summary>
	/// The total ticks of the current task, used as the denominator in GetTaskProgress.
	/// </summary>
	public int taskLength;
	/// <summary>
	/// The absolute tick on which the timed task ends; 0 means no timed task is running.
	/// </summary>
	public int taskFinishesOn;

	public string animationId;
	
	public float animationSpeed;

	/// <summary>
	/// For example, finishing on tick 150 at tick 140 gives 10; the value turns negative once the
	/// deadline has passed.
	/// </summary>
	private int ticksUntilTaskComplete { get { return taskFinishesOn - o.model.tickNumber; } }

	private StaffDesign staffDesign;
	/// <summary>
	/// The sum of all skill levels, which feeds the learn-speed formula.
	/// </summary>
	private int skillCount;
	private float learnSpeed;
	/// <summary>
	/// 0 means idle. From 1 upward it counts updates until the task item is hidden.
	/// </summary>
	private int hideCounter;

	[JsonIgnore]
	public StaffDesign.Model staffAppearance {
		get {
			if (appearance != null)
				return appearance;
			if (staffDesign != null)
				return staffDesign.model;
			Debug.LogWarning("Warning: staff {0} does not have an appearance! Inserting default appearance".Insert(o.name));
			return new StaffDesign.Model();
		}
	}

	[JsonIgnore]
	public string staffDesc {
		get {
			if (desc != null)
				return desc;
			if (staffId != null)
				return staffId + "Desc";
			Debug.LogWarning("Warning: staff {0} does not have a desc! Inserting default desc".Insert(o.name));
			return "staff0Desc";
		}
	}

	public override void RegisterCallbacks () {
		o.RegisterDo(this, Events.OnScenarioCreate, OnScenarioCreate);
		o.RegisterDo(this, Events.Init, Init);
		o.OnUpdate += Update;
		o.model.AddUpdateObject(o);
		o.RegisterDo(this, Events.Load, Load);
		o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);
		o.RegisterDo<VisualObject>(this, Events.EditVisualObject, EditVisualObject);
		o.RegisterDo(this, Events.ItemNotAvailable, ItemNotAvailable);
		o.RegisterDo(this, Events.HomeTime, HomeTime);

		o.RegisterGet(this, Events.GetTaskPriorities, GetTaskPriorities);
		o.RegisterGet<string, int>(this, Events.GetTaskPriority, GetTaskPriority);
		o.RegisterDo<string, int, int, string>(this, Events.StartTask, StartTask);
		o.RegisterDo<string, AutoPrimitiveDictionary<int, int>, string>(this, Events.StartTaskSeparateDifficulties, StartTaskSeparateDifficulties);
		o.RegisterGet(this, Events.GetTaskProgress, GetTaskProgress);
		o.RegisterGet<string, bool>(this, Events.IsAllowedToUseItem, IsAllowedToUseItem);
		o.RegisterGet(this, Events.IsAllowedToDoSkillNumber, (Func<int, bool>)IsAllowedToDoSkillNumber);
		o.RegisterGet(this, Events.GetAssignedAccessory, GetAssignedAccessory);
		o.RegisterGet<ObjectSpec, bool>(this, Events.WantsItem, WantsItem);
		o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
		o.RegisterDo(this, Events.TaskStatusChanged, TaskStatusChanged);
	}

	#region Callbacks
	/// <summary>
	/// Builds from a design only when a staffId was preset for the scenario.
	/// </summary>
	private void OnScenarioCreate () {
		if (staffId != null) {
			ManualCreate(staffId);
		}
	}

	private void Init () {
		if (currentZone == 0) {
			currentZone = o.model.playerData.zoneManager.GetDefaultZone().uid;
		}
	}

	private void Update () {
		// Outside the world, only the return-from-firing deadline is checked, and task and
		// experience handling are skipped.
		if (!o.inGameWorld) {
			
			if (availableAgainOnTick > 0 && o.model.tickNumber >= availableAgainOnTick) {
				o.model.staffManager.MakeStaffAvailableAgain(o);
				availableAgainOnTick = 0;
			}
			
			return;
		}

		// If the task vanished while timed, the movement pause and work animation are reset. Once
		// the deadline passes, the task's parent object gets TaskFinished with the task id and
		// this object, and the timer is cleared.
		if (taskFinishesOn > 0) {
			if (o.taskfinder.currentTask == null) {
				taskFinishesOn = 0;
				o.free.move.SetPause(0);
				animationId = null;
				animationSpeed = 0;
			} else if (ticksUntilTaskComplete <= 0) {
				var finderTag = o.taskfinder.currentTask.task.taskfinderTag;
				o.taskfinder.currentTask.task.parent.Do(Events.TaskFinished, o.taskfinder.currentTask.task.taskId, o);
				taskFinishesOn = 0;
				animationId = null;
				animationSpeed = 0;
			}
		}

		// HideShowItem starts the counter at 1, and each update adds one. With hideItemDelay 30,
		// the task item is removed from the world after 29 further updates unless a new task
		// resets the counter.
		if (hideCounter >= 1) {
			++hideCounter;
			if (hideCounter >= Parameters.values.hideItemDelay) {
                ObjectData item = ItemData.GetItemOfClassOnHost(o, "taskItem");
				if (item != null) {
					item.RemoveFromGameWorld();
				}
				hideCounter = 0;
			}
		}
			
		// Experience grows by learnSpeed scaled by game speed. While it stays at 1 or more and
		// some skill is below the cap, a level-up message is requested on every update;
		// LevelUpSkill spends 1 experience.
		if (!o.model.gameParameters.staffLevelUpIsOff) {
			experience += learnSpeed * ModelThread.GetGameSpeed();
			if (experience >= 1 && IsNotMaxedOutSkills())
				GenerateLevelUpMessageIfNotAlready();
		}
	}

	/// <summary>
	/// Returns true if any skill listed in StaffDesign.OrderOfSkills is missing or below level 10.
	/// </summary>
	private bool IsNotMaxedOutSkills () {
		foreach (string skillId in StaffDesign.OrderOfSkills.Keys) {
			if (!skills.TryGetValue(skillId, out var level) || (level < 10)) {
				return true;
			}
		}
		return false;
	}

	private void TaskStatusChanged () {
		HideShowItem();
	}

	/// <summary>
	/// Deferred to the start of the next tick. With no task and the item shown, the delayed hide
	/// starts. With a task and the item hidden, the item is shown at once. Otherwise any pending
	/// hide is cancelled.
	/// </summary>
	private void HideShowItem () {
		ModelThread.DoStartOfNextTick(() => {
            ObjectData item = ItemData.GetItemOfClassOnHost(o, "taskItem");
            if (item != null) {
                if (o.taskfinder.currentTask == null && item.inGameWorld) {
                    hideCounter = 1;
                } else if (o.taskfinder.currentTask != null && !item.inGameWorld) {
                    item.AddToGameWorld();
                    hideCounter = 0;
                } else if (hideCounter >= 1) {
                    hideCounter = 0;
                }
            }
        });
	}
	#endregion

	#region GUI
	/// <summary>
	/// Builds the manage-tab status text; any exception is logged and yields an empty string.
	/// </summary>
	internal string GetCurrentlyString () {
		try {
			var ptr = o.taskfinder.currentTask;
			if (ptr != null) {
				var task = ptr.task;
				var tag = task.taskfinderTag;
				string doing;
				var host = ExtensionMethods.ColoriseText(task.parent.name, "7FD4FFFF");
				var on = string.Empty;
				// Feeding at an autofeeder or live culture is reported under the giftShop tag.
				// Tank feeding lists a count of animals, or the single unfed type.
				if (tag == "feeding") {
					if (task.parent.autofeeder != null) {
						tag = "giftShop";
					}
                    else if (task.parent.liveCulture != null) {
                        tag = "giftShop";
                    }
                    else {
						var types = task.parent.tank.GetUnfedTypes(task.item);
						if (types.Count > 1)
							on = SS.Get("currentTask.XAnimals", types.Count);
						else {
							foreach (var type in types)
								on = SS.Get("currentTask.XOfAnimal", type.Value, SS.Get(type.Key));
						}
					}
				} else if (tag == "talking")
					on = task.parent.podium.talkType.GetDisplayString(false);

				var item = string.Empty;
				var itemData = ItemData.GetItemOnHostForTask(o, task.item);
				// "Walking" until the timer starts and "Doing" after it, provided the task needs
				// no item or the item is already on the host. Otherwise the staff member is
				// "Fetching" it.
				if (task.item == null || itemData != null) {
					if (taskFinishesOn == 0)
						doing = "Walking";
					else
						doing = "Doing";
					if (itemData != null) {
						item = ExtensionMethods.ColoriseText(SS.Get(itemData.specId), Backbone.instance.store.allObjectSpecs[task.item].item.color);
						// When the pack holds more than one item, the count is appended in the
						// item's colour.
						if (itemData.item.howMany > 1)
							item += ExtensionMethods.ColoriseText(SS.Get("itemCountInBrackets").Insert(itemData.item.howMany), Backbone.instance.store.allObjectSpecs[task.item].item.color);
					}
				} else {
					doing = "Fetching";
					item = ExtensionMethods.ColoriseText(SS.Get(task.item), Backbone.instance.store.allObjectSpecs[task.item].item.color);
				}

				// The text key joins the phase and the capitalised tag, so Doing plus feeding
				// gives "currentTask.Doing.Feeding"; the result fills the outer phase key.
				var doingWhat = SS.Get("currentTask." + doing + "." + tag.UppercaseFirst(), string.Empty, host, item, on);
				return SS.Get("currentTask." + doing, doingWhat, host, item, on);
			} else if (o.free.move.currentPathfind != null && o.free.move.currentPathfind.eventId == Events.CollectItem && assignedAccessory != null) {
				return SS.Get("currentTask.CollectingAccessory", ExtensionMethods.ColoriseText(SS.Get(assignedAccessory), Backbone.instance.store.allObjectSpecs[assignedAccessory].item.color));
			} else
				return SS.Get("currentTask.Idle");
		} catch (Exception e) {
			Debug.LogException(new Exception("Error: creating 'GetCurrentlyString' for staff manage tab.", e));
			return string.Empty;
		}
	}
		
	/// <summary>
	/// True only for an existing zone that is not the everywhere zone.
	/// </summary>
	internal bool IsZoned () {
		var zone = GetZone();
		return zone != null && !zone.IsEverywhere();
	}
	#endregion

	#region Staff Creation
	/// <summary>
	/// A null id picks a random design. Talents are merged over existing keys, while skills and
	/// priorities are cleared and refilled, each priority starting at 1. A warning is logged when
	/// the spec's taskfinder lacks a skill's tag.
	/// </summary>
	public void ManualCreate (string staffId) {
		if (staffId == null)
			staffDesign = o.model.playerData.staffManager.GetRandomStaffDesign();
		else
			staffDesign = o.model.playerData.staffManager.GetStaffDesign(staffId);
		this.staffId = staffDesign.id;
		foreach (var key in staffDesign.talents.Keys)
			talents[key] = staffDesign.talents[key];
		skills.Clear();
		priorities.Clear();
		foreach (var key in staffDesign.skills.Keys) {
			skills[key] = staffDesign.skills[key];
			priorities[key] = 1;
			if (!o.GetSpec().taskfinder.tags.Contains(key))
				Debug.LogWarning("Warning: {0}.taskfinder does not have taskfinder tag for {1}".Insert(o.specId, key));				
		}
		o.SetName(SS.Get(this.staffId + "Name"));

		ManualCreatePostProcess();
	}

	/// <summary>
	/// Resets experience and recomputes salary, learn speed, zone and top speed from the current
	/// skills and talents.
	/// </summary>
	public void ManualCreatePostProcess () {
		experience = 0;
		salary = o.model.costData.CalculateRealSalary(skills, talents);
		UpdateSkillCountAndLearnSpeed();
		currentZone = o.model.playerData.zoneManager.GetDefaultZone().uid;
		SetTopSpeed();
	}

	public Zone GetZone () {
		return o.model.playerData.zoneManager.GetZone(currentZone);
	}

	public void SetZoneToDefault () {
		currentZone = o.model.playerData.zoneManager.GetDefaultZone().uid;
	}
	#endregion

	#region Callbacks
	/// <summary>
	/// Turns saved relative timers into absolute deadlines. It recreates the carried item on the
	/// host with a full pack, then clears currentItem so it is not recreated twice.
	/// </summary>
	private void Load () {
		if (firePeriod != 0) {
			availableAgainOnTick = o.model.tickNumber + firePeriod;
			firePeriod = 0;
		}
		
		if (taskTimer != 0)
			taskFinishesOn = o.model.tickNumber + taskTimer;
		if (currentItem != null) {
			var spec = Backbone.instance.store.allObjectSpecs[currentItem];
			var newItem = o.model.CreatePlaceableOnHostDirect(o, spec);
			newItem.item.howMany = spec.item.howManyInPack;
            currentItem = null;
		}

		if (staffId != null) {
			staffDesign = Backbone.instance.store.staffById[staffId];
		}

		SetTopSpeed();
		UpdateSkillCountAndLearnSpeed();
	}

	private void SetTopSpeed () {
		// Top speed is the spec speed times a factor from effective fitness, which includes
		// bonuses from hosted objects.
		o.free.move.topSpeed = o.GetSpec().free.move.speed * StaffDesign.CalculateFitnessSpeed(GetEffectiveTalent("fitness"));
	}

	/// <summary>
	/// Replays the stored work animation when the object re-enters the scene, with its speed
	/// floored at minStaffWorkSpeed, then re-syncs the item's visibility.
	/// </summary>
	private void PostAssignToGameScene () {		
		if (animationId != null && animationSpeed > 0)
			o.Do(Events.SetAnimation, AnimationData.Create(animationId).Speed(Mathf.Max(Parameters.values.minStaffWorkSpeed, animationSpeed)));
		HideShowItem();
	}

	private void EditVisualObject (VisualObject vo) {
		var selector = o.GetSpec().fbx.selectMesh;
		// The texture list lines up with the mesh list; only the hair and glasses slots carry
		// textures.
		selector.SelectMeshes(vo, new List<int>() { staffAppearance.gender, staffAppearance.skin }, new List<int>() { staffAppearance.cap, staffAppearance.hair, staffAppearance.head, staffAppearance.upper, staffAppearance.lower, staffAppearance.glasses }, new List<int>() { 0, staffAppearance.hairTex, 0, 0, 0, staffAppearance.glassesTex }, o);
	}

	private void ItemNotAvailable () {
		o.taskfinder.TryUnassignTask();
	}

	private void HomeTime () {
		if (o.inGameWorld) {
			// Salary is charged at the staff member's position only while they are in the world.
			o.model.playerData.resources.ChangeMoneyAt(-salary, o.Get<Vector3>(Events.GetPosition), ResourceData.MoneyType.StaffSalaries);
			o.free.move.sectorVisitCounts.Clear();
		}
	}

	private void HeadToExit () {
		var entrance = o.model.GetObjectByTag("entrance");
		// Arrival raises StaffLeavingAquarium at a random leave point of the entrance-tagged
		// object.
		o.free.move.PathfindTo(new MoveData.Pathfind(entrance.entrance.GetRandomLeaveCoordAngle(), entrance, Events.StaffLeavingAquarium, 0, PathFinding.Parameters.None));
	}
	#endregion

	#region Events
	private Dictionary<string, int> GetTaskPriorities () {
		return priorities;
	}

	private int GetTaskPriority (string taskfinderTag) {
		if (priorities.ContainsKey(taskfinderTag))
			return priorities[taskfinderTag];
		return 0;
	}

	/// <summary>
	/// Time is basicTime divided by skill over difficulty. For example, base 100, difficulty 4 and
	/// skill 5 give speed 1.25 and 80 ticks. Difficulty -1 keeps speed 1.
	/// </summary>
	private void StartTask (string animationId, int basicTime, int difficulty, string taskfinderTag) {
		var taskSpeedMultiplier = CalculateTaskSpeed(difficulty, GetSkillLevel(taskfinderTag, difficulty));
		var time = Mathf.CeilToInt(basicTime / taskSpeedMultiplier);
		StartTaskInternal(animationId, time, taskSpeedMultiplier, taskfinderTag);
	}

	/// <summary>
	/// Each difficulty segment is scaled on its own and summed. With {2:60, 4:40} and skill 4, the
	/// segments take 30 and 40 ticks, giving time 70 and a tick-weighted speed of (2×30 + 1×40)/70
	/// ≈ 1.43. A non-positive total falls back to 1 tick at speed 1.
	/// </summary>
	private void StartTaskSeparateDifficulties (string animationId, AutoPrimitiveDictionary<int, int> timesByDifficulty, string taskfinderTag) {
		var time = 0;
		var rawTime = 0;
		var avgSpeed = 0f;
		foreach (var difficulty in timesByDifficulty.Keys) {
			var taskSpeedMultiplier = CalculateTaskSpeed(difficulty, GetSkillLevel(taskfinderTag, difficulty));
			var thisTimeSegment = Mathf.CeilToInt(timesByDifficulty[difficulty] / taskSpeedMultiplier);
			time += thisTimeSegment;
			rawTime += thisTimeSegment * difficulty;
			avgSpeed += taskSpeedMultiplier * thisTimeSegment;
		}
		if (time <= 0) {
			Debug.LogWarning("Task time is zero. Printing contents of timesByDifficulty");
			foreach (var difficulty in timesByDifficulty.Keys) {
				Debug.LogWarning("Dif {0} : {1}".Insert(difficulty, timesByDifficulty[difficulty]));
			}
			time = 1;
			avgSpeed = 1;
		} else
			avgSpeed /= time;
		StartTaskInternal(animationId, time, avgSpeed, taskfinderTag);
	}

	/// <summary>
	/// Stores the animation for PostAssignToGameScene, then pauses movement for time+1 ticks and
	/// sets the absolute deadline.
	/// </summary>
	private void StartTaskInternal (string animationId, int time, float speed, string taskfinderTag) {
		this.animationId = animationId;
		this.animationSpeed = speed;
		o.Do(Events.SetAnimation, AnimationData.Create(animationId).Speed(Mathf.Max(Parameters.values.minStaffWorkSpeed, speed)));
		taskFinishesOn = o.model.tickNumber + time;
		taskLength = time;
		o.free.move.SetPause(time + 1);
		if (time <= 0) {
			Debug.LogWarning("Warning task time is zero or less. Something must have gone wrong.");
		}
	}

	/// <summary>
	/// The natural skill from the design and effective talents, plus each hosted object's
	/// GetSkillChange result for this tag, natural skill and difficulty.
	/// </summary>
	public int GetSkillLevel (string taskfinderTag, int difficulty) {
        int naturalSkill = StaffDesign.GetSkillLevel(taskfinderTag, skills, GetEffectiveTalent);
		return naturalSkill + o.hosting.GetObjectsHostedOnMe().Sum(c => c.Get<string, int, int, int>(Events.GetSkillChange, taskfinderTag, naturalSkill, difficulty));
	}

	public static float CalculateTaskSpeed (int difficulty, int skillLevel) {
		if (difficulty == -1)
			return 1f;
		return skillLevel / (float)difficulty;
	}

	/// <summary>
	/// For example, length 80 with 20 ticks left gives 0.75. The value exceeds 1 after the deadline
	/// until Update clears the timer.
	/// </summary>
	private float GetTaskProgress () {
		if (taskFinishesOn == 0 || taskLength == 0)
			return 0;
		return 1 - ticksUntilTaskComplete / (float)taskLength;
	}

	internal void ChangePriority (string skillName, int cachedPriority) {
		priorities[skillName] = cachedPriority;
		if (cachedPriority == 0 && o.taskfinder.currentTask != null && o.taskfinder.currentTask.task.taskfinderTag == skillName)
			o.taskfinder.TryUnassignTask();
	}

	/// <summary>
	/// A new skill starts at 0 with priority 1 and becomes 1. Each level costs one experience and
	/// recomputes salary and learn speed.
	/// </summary>
	internal void LevelUpSkill (string skillId) {
		if (!skills.ContainsKey(skillId)) {
			skills[skillId] = 0;
			priorities[skillId] = 1;
		}
		skills[skillId]++;
		salary = o.model.costData.CalculateRealSalary(skills, talents);
		experience--;
		UpdateSkillCountAndLearnSpeed();
	}

	private void UpdateSkillCountAndLearnSpeed () {
		skillCount = 0;
		foreach (var skill in skills.Values)
			skillCount += skill;
		// Uses the raw memory talent, without hosted bonuses, together with the total skill count.
		learnSpeed = 0.0000143490f * StaffDesign.GetLearnSpeedFromMemory(talents["memory"]) * StaffDesign.GetSpeedFromSkillCount(skillCount);
	}

	internal void GenerateLevelUpMessageIfNotAlready () {
		o.model.playerData.logManager.StaffLevel(o);
	}

	/// <summary>
	/// A null set means nothing is disallowed.
	/// </summary>
	internal bool IsAllowedToUseItem (string itemName) {
		return (disallowedItems == null) || (!disallowedItems.Contains(itemName));
	}

	internal bool IsAllowedToDoSkillNumber (int number) {
		// Number 3 checks "skill_3".
		return (disallowedSkills == null) || (!disallowedSkills.Contains("skill_" + number));
	}

	internal bool IsAllowedToDoSkillNumber (string skillNumberString) {
		return (disallowedSkills == null) || (!disallowedSkills.Contains(skillNumberString));
	}

	/// <summary>
	/// A value of true disallows the item. The set stays null while empty. Disallowing the item of
	/// the current task unassigns that task and returns the task item; any exception there is
	/// ignored.
	/// </summary>
	public void SetItemAllowed (string itemName, bool value) {
		if (disallowedItems == null)
			if (value)
				disallowedItems = new HashSet<string>();
			else
				return;
		if (!value && disallowedItems.Contains(itemName)) {
			disallowedItems.Remove(itemName);
			if (disallowedItems.Count == 0)
				disallowedItems = null;
		} else if (value && !disallowedItems.Contains(itemName)) {
			disallowedItems.Add(itemName);
			try {
				if (o.taskfinder.currentTask != null && o.taskfinder.currentTask.task.item == itemName) {
					o.taskfinder.TryUnassignTask();
					ItemData.ReturnItemOfClass(o, "taskItem");
				}
			}catch(Exception _){
			}
		}
	}

	/// <summary>
	/// A value of true disallows the "skill_N" key, following the same null-when-empty rule. A
	/// current task with that skill number is unassigned.
	/// </summary>
	internal void SetSkillAllowed (string difficultyIcon, bool value) {
		if (disallowedSkills == null)
			if (value)
				disallowedSkills = new HashSet<string>();
			else
				return;
		if (!value && disallowedSkills.Contains(difficultyIcon)) {
			disallowedSkills.Remove(difficultyIcon);
			if (disallowedSkills.Count == 0)
				disallowedSkills = null;
		} else if (value && !disallowedSkills.Contains(difficultyIcon)) {
			disallowedSkills.Add(difficultyIcon);
			try {
				if (o.taskfinder.currentTask != null && "skill_" + o.taskfinder.currentTask.task.skillNumber == difficultyIcon)
					o.taskfinder.TryUnassignTask();
			}catch(Exception _){
			}
		}
	}

	internal bool IsAssignedAccessory (string accessoryName) {
		return accessoryName == assignedAccessory;
	}

	/// <summary>
	/// With value true, a different accessory already on the host is returned after its collection
	/// or use is cancelled. With value false, the assignment is cleared only if it names this
	/// accessory.
	/// </summary>
	internal void AssignAccessory (string newAccessory, bool value) {
        ObjectData currentAccessory = ItemData.GetItemOfClassOnHost(o, "accessory");
		if (value) {
			// Assign
			if (currentAccessory != null && newAccessory != currentAccessory.specId) {
				// Cancel removal of current accessory if it is being removed.
				CancelPathfindToOrUsingAccessory(currentAccessory);
				// Remove Old if does not match new
				currentAccessory.item.ReturnItem();
			}
			assignedAccessory = newAccessory;
		} else {
			if (assignedAccessory == newAccessory) {
				// Cancel removal of current accessory if it is being removed.
				CancelPathfindToOrUsingAccessory(currentAccessory);
				// Remove if matches
				if (currentAccessory != null)
					currentAccessory.item.ReturnItem();
				assignedAccessory = null;
			}
		}
	}

	/// <summary>
	/// With no task, a pending collect-item trip is dropped. With a task, it is unassigned only if
	/// its item is this accessory.
	/// </summary>
	private void CancelPathfindToOrUsingAccessory (ObjectData currentAccessory) {
		// If moving to grab accessories
		if (o.taskfinder.currentTask == null && o.free.move.currentPathfind != null && o.free.move.currentPathfind.eventId == Events.CollectItem) {
			o.free.move.currentPathfind = null;
		}
		// For staff already assigned a task interested in the accessory
		else if (o.taskfinder.currentTask != null && currentAccessory != null && ItemData.GetItemOnHostForTask(o, o.taskfinder.currentTask.task.item) == currentAccessory) {
			o.taskfinder.TryUnassignTask();
		}
	}

	public string GetAssignedAccessory () {
		// The assignment is reported only while the model says accessories are present.
		if (o.model.IsAccessoriesPresent())
			return assignedAccessory;
		else
			return null;
	}

	private bool WantsItem (ObjectSpec item) {
		return GetAssignedAccessory() == item.id;
	}

	private int GetEffectiveTalent (string talentId) {
		return talents[talentId] + GetTalentBonus(talentId);
	}

	public int GetTalentBonus (string talentId) {
		return o.hosting.GetObjectsHostedOnMe().Sum(c => c.Get<string, int>(Events.GetTalentChange, talentId));
	}

	/// <summary>
	/// Concatenates every hosted object's note for the talent with no separator.
	/// </summary>
	public string GetTalentBonusNotes (string talentId) {
		return string.Join(string.Empty, o.hosting.GetObjectsHostedOnMe().Select(child => child.Get<string, string>(Events.GetTalentString, talentId)).ToArray());
	}

	private void RemovedFromGameWorld () {
		// Clearing the animation stops PostAssignToGameScene from replaying it.
		animationId = null;
	}
	#endregion
}
