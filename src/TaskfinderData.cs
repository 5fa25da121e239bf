/*
 * Drives an object that takes tasks. When idle after a move, or after day tasks are generated, it
 * first fetches its assigned accessory if it lacks one, then asks tasking for a task. Once a task
 * is assigned, it fetches the task's item from the nearest reachable item box, otherwise it walks
 * to the task's parent, or to the parent's host. A TaskPointer keeps the object UID and task id so
 * the assignment survives saving, and it is resolved again in PostInit2. A failed pathfind
 * unassigns the task, and RemoveTask clears the task state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

public class TaskfinderData : ObjectDataChild {

	public TaskPointer currentTask;
	public int state;
	public int taskTimer;
	public string lastTaskTag;

	private TaskfinderSpec spec;

	public override void RegisterCallbacks(){
		o.RegisterDo(this, Events.Init, () => this.Init());

		o.RegisterDo(this, Events.PostInit2, new Action(this.PostInit2));

		o.RegisterDo (this, Events.AfterGeneratingNewDayTasks, () => AfterGeneratingNewDayTasks ());
		o.RegisterDo (this, Events.FinishedMove, () => FinishedMove ());
		o.RegisterDo (this, Events.RemovedFromGameWorld, () => RemovedFromGameWorld ());
		o.RegisterGet (this, Events.WantsItem, (ObjectSpec item) => WantsItem (item));
	}

	/// <summary>
	/// Only the UID and task id are serialised; the task reference is rebuilt by Init after
	/// loading.
	/// </summary>
	public class TaskPointer{

		public int objectUID;
		public string taskId;

		[JsonIgnore]
		public Tasking.Task task;

		public TaskPointer(){

		}

		/// <summary>
		/// Building a pointer also registers this taskfinder on the task.
		/// </summary>
		public TaskPointer(Tasking.Task task, ObjectData o){
			this.objectUID = task.parent.uid;
			this.taskId = task.taskId;
			this.task = task;
			this.task.AssignTaskfinder(o);
		}

		/// <summary>
		/// Returns false if the object or its task id no longer exists in tasking; otherwise it
		/// reattaches the task.
		/// </summary>
		public bool Init(ObjectData o){
			Dictionary<string, Tasking.Task> tasksByTaskId;
			if (!o.model.tasking.tasksByObjectUIDAndTaskId.TryGetValue (this.objectUID, out tasksByTaskId)) {
				Debug.LogWarning ("TaskPointer.Init(). No task with object with UID = " + this.objectUID);
				return false;
			}
			if (!tasksByTaskId.TryGetValue (this.taskId, out this.task)) {
				Debug.LogWarning ("TaskPointer.Init(). No task with taskId " + this.taskId + " on object = " + this.objectUID);
				return false;
			}

			this.task.AssignTaskfinder (o);
			return true;
		}

		internal void Unassign(){
			this.task.Unassign (this);
		}
	}

	void Init(){
		this.spec = o.GetSpec().taskfinder;
	}

	private void PostInit2(){
		// A pointer that cannot be resolved is dropped along with any pathfind, and the status
		// change is announced.
		if(this.currentTask != null && !this.currentTask.Init(o)){
			this.currentTask = null;
			o.free.move.currentPathfind = null;
			o.Do(Events.TaskStatusChanged);
		}
	}

	void AfterGeneratingNewDayTasks(){
		// Only an idle object in the game world asks for work here.
		if(o.inGameWorld && currentTask == null){
			FinishedMove ();
		}
	}

	void FinishedMove(){
		if(this.currentTask==null){
			// A false result means it is walking to fetch its accessory, so the task request waits
			// for the next FinishedMove.
			if(IsAssignedAccessoryEquippedGetIfNot()) {
				o.Do(Events.UpdateSpeed, 0.4f);			
				o.model.tasking.GetTaskForTaskFinder(o);
			}
		}else{
			GetItemIfReq();
		}
	}

	/// <summary>
	/// Returns true when no accessory is assigned, the accessory is already held, or no reachable
	/// dispenser could be pathed to, so work goes ahead without it.
	/// </summary>
	bool IsAssignedAccessoryEquippedGetIfNot(){
		string assignedAccessory = o.Get<string>(Events.GetAssignedAccessory);
		if(assignedAccessory == null || ItemData.DoesHostHaveItem(o, assignedAccessory)){
			return true;
		}

		List<ObjectData> items = new List<ObjectData>();
		foreach(ObjectData accessory in o.model.GetObjectsByTag("accessoryDispenser")){
			if(ItemData.DoesHostHaveItem(accessory, assignedAccessory) && accessory.inGameWorld){
				items.Add(accessory);
			}
		}
		if(TryGetItem(items)){
			return false;
		}else{
			return true;
		}
	}

	internal void AssignTask(Tasking.Task task){
		// A second assignment while a task is held is ignored.
		if(this.currentTask == null){
			this.currentTask = new TaskPointer(task, o);
			lastTaskTag = task.taskfinderTag;
			o.Do(Events.TaskStatusChanged);
			this.GetItemIfReq();
		}
	}

	void GetItemIfReq(){
		// If the item is needed and not held, it paths to the nearest item box and returns;
		// GotoTask then happens on a later FinishedMove. If no box can be reached, the task is
		// unassigned.
		if(this.currentTask.task.item != null && !ItemData.DoesHostHaveItemForTask(o, this.currentTask.task.item)){
			List<ObjectData> items = new List<ObjectData>();
			foreach(ObjectData itemBox in o.model.CycleObjectsByHasSpec("itemBox")){
				if(ItemData.DoesHostHaveItem(itemBox, this.currentTask.task.item) && itemBox.inGameWorld){
					items.Add(itemBox);
				}
			}
			if(TryGetItem(items)){
				ItemData.ReturnItemOfClass(o, "taskItem");
				return;
			}else{
				this.TryUnassignTask();
				return;
			}
		}else{
			// A task without an item makes the object return any task item it still carries.
			if(this.currentTask.task.item == null){
				ItemData.ReturnItemOfClass(o, "taskItem");
			}
		}
		GotoTask();
	}

	/// <summary>
	/// Chooses the shortest path over every access coordinate of every box, limited to
	/// maxStaffPathfindRange. Returns true only if movement actually starts; an empty list returns
	/// false.
	/// </summary>
	bool TryGetItem(List<ObjectData> itemBoxes){
		if(itemBoxes.Count > 0){
			Coord pos = o.Get<Coord>(Events.GetPositionCoord);
			float dist = 0f;
			ObjectData bestItemBox = null;
			CoordAngle bestCoord = null;
			foreach(ObjectData itemBox in itemBoxes){
				foreach(CoordAngle coordAngle in itemBox.map.CycleAccessCoords()){
					CoordPath p = o.model.pathfinding.GetPathBetween(pos, (Coord) coordAngle, PathFinding.Parameters.None, Parameters.values.maxStaffPathfindRange);
					if(p != null){
						float d = p.GetDistance();
		                // The first path found sets the baseline, since dist starts at 0.
		                if (bestItemBox == null || d < dist)
		                {
		                    dist = d;
		                    bestItemBox = itemBox;
		                    bestCoord = coordAngle;
		               	}
					}
				}
			}
			if(bestItemBox != null && bestCoord != (CoordAngle) null){
				// Arriving raises CollectItem on the chosen box.
				if(o.free.move.PathfindTo(new MoveData.Pathfind(bestCoord, bestItemBox, Events.CollectItem, 0, PathFinding.Parameters.None, 0))){
					o.Do(Events.UpdateSpeed, 1f);
					return true;
				}else{
					return false;
				}
			}else{
				return false;
			}
		}else{
			return false;
		}
	}

	public void TryUnassignTask(){
		if(currentTask != null){
			currentTask.Unassign ();
		}
	}

	void GotoTask(){
		ObjectData parent;
		// A parent held by a host that cannot sit on the floor is reached through the host's
		// access coordinates.
		if(!currentTask.task.parent.hosting.CanBeHostedOnFloor() && currentTask.task.parent.hosting.hostObject != null){
			parent = currentTask.task.parent.hosting.hostObject;
		}else{
			parent = currentTask.task.parent;
		}
		ICollection<CoordAngle> coords = parent.map.GetAccessCoords();
		if(o.free.move.PathfindTo(new MoveData.Pathfind(coords, parent, currentTask.task.eventId, 0, PathFinding.Parameters.None, 0))){
			o.Do(Events.UpdateSpeed, 1f);
		}else{
			TryUnassignTask();
		}
	}


	internal string[] GetTags(){
		return this.spec.tags;
	}

	internal void RemoveTask(Tasking.Task task){
		// Only the current task is cleared; any other task just logs a warning.
		if(this.currentTask.task == task){
			this.currentTask = null;
			o.free.move.currentPathfind = null;
			o.Do(Events.TaskStatusChanged);
		}else{
			Debug.LogWarning("Warning: Trying to remove task from taskfinder, but it's not the current task.");
		}
	}

	void RemovedFromGameWorld(){
		this.TryUnassignTask();
	}

	bool WantsItem(ObjectSpec item){
		// Matches the current task's item id against the offered spec id.
		if(currentTask != null && currentTask.task.item == item.id){
			return true;
		}else{
			return false;
		}
	}
}
