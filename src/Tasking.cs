/*
 * Keeps a registry of work tasks raised by game objects and matches them to taskfinders over many
 * frames, so pathfinding cost is spread out. Tasks are indexed both by tag and by owning object
 * uid plus task id. RegisterTask and Task.Remove keep those indexes, the task count and the
 * on-screen task bubbles in step. Each Task caches its access coords, item availability and
 * reachability; UpdateThings refreshes them on registration and during a one-task-per-frame pass
 * started by UpdateTaskAccessibility. GetTaskForTaskFinder collects candidates into a
 * TaskAssignJob, and Update ticks those jobs, zoned staff first, each doing at most one pathfind
 * per tick before sorting with standardSort and assigning the best task. New-day task generation
 * also runs one object per Update and pauses task searching while it lasts.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Tasking
{
    public const string Feeding = "feeding";
    public const string Fixing = "fixing";
    public const string Talking = "talking";
    public const string Cleaning = "cleaning";
    public const string GiftShop = "giftShop";

    /// <summary>
    /// A unit of work owned by an object. Equality and hashing use parent, taskId, tag, eventId and
    /// item; scale, skillNumber and the priority flag are not part of identity. Cached fields such
    /// as accessCoords and the item and access flags are only meaningful after UpdateThings has
    /// run.
    /// </summary>
    public class Task
    {
        public string prevented;

        /// <summary>
        /// Set as an object's uid owning the task when a task is completed, so this object does not recompete the same task
        /// immediately afterwards
        /// </summary>
        public string taskId { get; private set; }

        /// <summary>
        /// The task that is requested. This corresponds to the task that a taskfinder can receive.
        /// </summary>
        public string taskfinderTag { get; private set; }

        /// <summary>
        /// The object that owns the task
        /// </summary>
        public ObjectData parent { get; private set; }

        /// <summary>
        /// For immediate tasks for active objects - where an object is targeting this task - this is who is targeting it.
        /// Otherwise it's null.
        /// </summary>
        public ObjectData currentTaskfinder { get; private set; }

        /// <summary>
        /// Service event ID. We need to know in order to use the right event, for example, to check if a staff is allowed
        /// to use an item or perform cross zone tasks
        /// </summary>
        public string eventId { get; private set; }

        /// <summary>
        /// If the task requires an item, this is non-null. This item can be anywhere in the tank.
        /// </summary>
        public string item { get; private set; }

        /// <summary>
        /// Remove sets this to false. Jobs and the accessibility pass check it because they may
        /// still hold references to removed tasks.
        /// </summary>
        public bool isAlive { get; private set; } = true;

        /// <summary>
        /// The places where the task can be accessed from.
        /// </summary>
        public List<CoordAngle> accessCoords { get; private set; }

        public float scale { get; private set; }

        /// <summary>
        /// When an equal task is registered again, RegisterTask raises this to the higher of the
        /// two values.
        /// </summary>
        public int skillNumber { get; set; }

        public bool isPrioritised { get; set; }

        public Task(ObjectData parent, string taskId, string taskfinderTag, string eventId, string item = null, int skillNumber = 0, float scale = 1)
        {
            this.parent = parent;
            this.taskId = taskId;
            this.taskfinderTag = taskfinderTag;
            this.eventId = eventId;
            this.item = item;
            this.scale = scale;
            this.skillNumber = skillNumber;
        }

        public override string ToString()
        {
            return "Task tag: {0}, id:{1}, parent:{2}, eventId:{3}, item:{4}".Insert(taskfinderTag, taskId, parent.name, eventId, item);
        }

        public int GetObjectPriority()
        {
            // A prioritised task ranks above others of equal task priority in standardSort.
            return isPrioritised ? 1 : 0;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Task)) return false;

            var other = (Task)obj;

            return (parent == other.parent) && (taskId == other.taskId) && (taskfinderTag == other.taskfinderTag)
            && (eventId == other.eventId) && (item == other.item);
        }

        public override int GetHashCode()
        {
            // A multiply-and-add hash over the same fields Equals compares, using parent.uid for
            // the parent. A null item is folded in by multiplying by -57 instead of adding a hash.
            int hash = 17;
            hash = (hash * 23) + parent.uid;
            hash = (hash * 23) + taskId.GetHashCode();
            hash = (hash * 23) + taskfinderTag.GetHashCode();
            hash = (hash * 23) + eventId.GetHashCode();

            if (item == null) hash *= -57;
            else hash = (hash * 23) + item.GetHashCode();

            return hash;
        }

        internal void AssignTaskfinder(ObjectData o)
        {
            // The first assignment wins. A second one is only logged and leaves the existing
            // taskfinder in place.
            if (currentTaskfinder == null)
                currentTaskfinder = o;
            else
                Debug.LogWarning("Warning: Tried to assign task {0} to {1} but it was already assigned to {2}.".Insert(this, o.name, currentTaskfinder.name));
        }

        internal void Unassign(TaskfinderData.TaskPointer taskPointer)
        {
            // Detaches only while the taskfinder is still working on the pointer passed in, so a
            // stale pointer cannot clear a newer assignment.
            if (currentTaskfinder.taskfinder.currentTask == taskPointer)
            {
                currentTaskfinder.taskfinder.RemoveTask(this);
                currentTaskfinder = null;
            }
            else
                Debug.LogWarning("Warning: Tried to unassign task {0} but it was assigned to a different taskfinder {1}.".Insert(this, currentTaskfinder.name));
        }

        public bool NobodyAssigned()
        {
            return currentTaskfinder == null;
        }

        public string IsPrevented()
        {
            // Returns a localized reason, or null when nothing prevents the task. A missing item
            // takes precedence over an unreachable item, and both take precedence over general
            // inaccessibility. The flags read here are those cached by the last UpdateThings.
            if (item != null)
            {
                if (itemNotInAquarium)
                {
                    return SS.Get("itemUnavailable", SS.Get(taskfinderTag), SS.Get(item));
                }
                else if (itemCannotBeAccessed)
                {
                    return SS.Get("itemCannotBeAccessed", SS.Get(taskfinderTag), SS.Get(item));
                }
            }

            if (!accessible)
            {
                return SS.Get("taskIsInaccessible");
            }

            return null;
        }

        public string GetNameOfTaskfinder()
        {
            if (currentTaskfinder == null) return null;

            return currentTaskfinder.name;
        }

        internal void Remove()
        {
            // Order matters. The taskfinder is released first, then UnregisterTask drops the
            // indexes, returns accessCoords to the pool and removes the bubble, and only then is
            // the task marked dead.
            if (currentTaskfinder != null)
            {
                currentTaskfinder.taskfinder.RemoveTask(this);
                currentTaskfinder = null;
            }
            parent.model.tasking.UnregisterTask(this);
            isAlive = false;
        }

        internal float GetProgress()
        {
            if (currentTaskfinder == null) return 0f;

            return currentTaskfinder.Get<float>(Events.GetTaskProgress);
        }

        private void UpdateAccessibleCoords()
        {
            // The list comes from ListPool and is reused across refreshes; Recycle gives it back.
            if (accessCoords == null) accessCoords = ListPool<CoordAngle>.GetList();
            else accessCoords.Clear();

            // Tasks on objects that can stand on the floor, or that have no host, are reached
            // around the object itself; otherwise they are reached around its host. Height is
            // considered unless the object reports GetIgnoreHeight, which defaults to false.
            if (parent.hosting.CanBeHostedOnFloor() || parent.hosting.hostObject == null)
            {
                accessCoords.AddRange(parent.map.CycleAccessibleCoords('c', !parent.GetWithDefault(Events.GetIgnoreHeight, false)));
            }
            else
            {
                ObjectData host = parent.hosting.hostObject;
                accessCoords.AddRange(host.map.CycleAccessibleCoords('c', !host.GetWithDefault(Events.GetIgnoreHeight, false)));
            }
        }


        // Internal task property (used by Task and Taskfinder)
        /// <summary>
        /// Is the item not in the tank? Used to inform the mouse over and taskfinder
        /// </summary>
        bool itemNotInAquarium;

        /// <summary>
        /// Is the item in the tank, but not accessible from the task? Used to inform the mouse over and taskfinder
        /// </summary>
        bool itemCannotBeAccessed;

        private void CheckItemAvailable()
        {
            if (item != null)
            {
                itemNotInAquarium = true;
                itemCannotBeAccessed = true;

                var itemBoxesInTank = parent.model.CycleObjectsByHasSpec("itemBox");

                // Without access coords, only presence in the tank is checked, so
                // itemCannotBeAccessed stays true even when an item box is found.
                if (accessCoords == null || accessCoords.Count == 0)
                {
                    foreach (ObjectData itemBox in itemBoxesInTank)
                    {
                        if (itemBox.inGameWorld && ItemData.DoesHostHaveItem(itemBox, item))
                        {
                            itemNotInAquarium = false;
                            return;
                        }
                    }

                }
                else if (accessCoords != null)
                {
                    // For each access coord, any in-world box holding the item clears
                    // itemNotInAquarium. The first box reachable from that coord clears
                    // itemCannotBeAccessed and ends the whole check.
                    foreach (CoordAngle coordAngle in accessCoords)
                    {
                        foreach (ObjectData itemBox in itemBoxesInTank)
                        {
                            if (itemBox.inGameWorld && ItemData.DoesHostHaveItem(itemBox, item))
                            {
                                itemNotInAquarium = false;

                                if (itemBox.Get<Coord, bool>(Events.IsAccessibleFrom, coordAngle))
                                {
                                    itemCannotBeAccessed = false;
                                    break;
                                }
                            }
                        }

                        if (!itemCannotBeAccessed) return;
                    }
                }
            }
        }


        /// <summary>
        /// Is the task accessible by at least one member of staff in the tank?
        /// Used by the UI.
        /// </summary>
        bool accessible;

        private void CheckAtLeastOneStaffAccesses()
        {
            accessible = false;

            // Reachability is tested from one representative, the first in-world object that has a
            // taskfinder, not from every staff member.
            ObjectData randomTaskfinder = parent.model.CycleObjects().FirstOrDefault(o => o.taskfinder != null && o.inGameWorld);

            if (randomTaskfinder != null)
            {
                Coord coordOfTaskFinder = randomTaskfinder.Get<Coord>(Events.GetPositionCoord);

                if (accessCoords != null)
                {
                    foreach (CoordAngle coordAngle in accessCoords)
                    {
                        // Stops at the first access coord that has a path within the staff
                        // pathfind range.
                        var p = parent.model.pathfinding.GetPathBetween(coordOfTaskFinder, coordAngle, PathFinding.Parameters.None, Parameters.values.maxStaffPathfindRange);
                        if (p != null)
                        {
                            accessible = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                // With no taskfinder in the world, the task is reported accessible.
                accessible = true;
            }
        }

        public bool IsItemNotAccessibleFromTask()
        {
            return itemNotInAquarium || itemCannotBeAccessed;
        }

        /// <summary>
        /// Recalculate the things that do not change without the model changing 
        /// </summary>
        internal void UpdateThings()
        {
            // The order is required: the item check and the staff check both read the accessCoords
            // rebuilt by the first call.
            UpdateAccessibleCoords();
            CheckItemAvailable();
            CheckAtLeastOneStaffAccesses();
        }

        public void Recycle()
        {
            accessCoords.ReturnToListPool();
        }
    }

    /// <summary>
    /// Scores one task for one taskfinder. The constructor computes item and priority data up
    /// front. DoPathfind then fills hasAccess and distanceAway one access coord per call, and
    /// Finish applies the held-item distance adjustment.
    /// </summary>
    public class TaskComparer
    {
        public bool hasAccess;
        public float distanceAway;
        public Task task;
        public bool hasItem;
        public string lastTaskTag;
        public int taskPriority;
        public int objectPriority;
        public bool itemAccessibleForThisStaff;

        private Coord coordOfTaskFinder;

        private int pathfindCounter;

        public TaskComparer(Task t, ObjectData o)
        {
            task = t;
            distanceAway = float.MaxValue;
            hasAccess = false;
            // True when no item is needed, or when the item is in the tank, reachable from the
            // task, and this taskfinder is allowed to use it.
            itemAccessibleForThisStaff = t.item == null || !t.IsItemNotAccessibleFromTask() && o.Get<string, bool>(Events.IsAllowedToUseItem, t.item);
            hasItem = t.item == null || ItemData.DoesHostHaveItemForTask(o, t.item);

            // These early returns leave taskPriority at 0, which makes TaskAssignJob discard this
            // comparer.
            if (!itemAccessibleForThisStaff && !hasItem) return;

            if (!o.Get<int, bool>(Events.IsAllowedToDoSkillNumber, t.skillNumber))
            {
                taskPriority = 0;
                return;
            }

            lastTaskTag = o.taskfinder.lastTaskTag;
            // The priorities dictionary is indexed directly, so a tag missing from it throws, and
            // the catch in the calling DoTick then ends the job.
            taskPriority = o.Get<Dictionary<string, int>>(Events.GetTaskPriorities)[t.taskfinderTag];
            objectPriority = t.GetObjectPriority();

            coordOfTaskFinder = o.Get<Coord>(Events.GetPositionCoord);
        }

        /// <summary>
        /// Returns true the pathfind is completed, pathfind again next tick and returns false otherwise
        /// </summary>
        /// <param name="m"></param>
        public bool DoPathfind(Model m)
        {
            try
            {
                // No access coords means the task cannot be reached, and the comparer finishes
                // with hasAccess false.
                if (task.accessCoords == null || task.accessCoords.Count <= pathfindCounter) return true;

                CoordPath p = m.pathfinding.GetPathBetween(coordOfTaskFinder, task.accessCoords[pathfindCounter], PathFinding.Parameters.None, Parameters.values.maxStaffPathfindRange);
                if (p != null)
                {
                    hasAccess = true;
                    distanceAway = Mathf.Min(p.GetDistance(), distanceAway);
                }

                pathfindCounter++;

                if (pathfindCounter >= task.accessCoords.Count) return true;

                return false;
            }
            catch (System.Exception e)
            {
                // An exception ends this comparer's pathfinding, keeping whatever access and
                // distance were found so far.
                Debug.LogException(new System.Exception("Error in Tasking.DoTick.DoPathfind but we'll just skip this task and move on", e));
                return true;
            }
        }

        public int GetTaskPriority()
        {
            return taskPriority;
        }

        public int GetObjectPriority()
        {
            return objectPriority;
        }

        internal string GetRequiredItem()
        {
            return task.item;
        }

        internal string GetTaskTag()
        {
            return task.taskfinderTag;
        }

        public override string ToString()
        {
            return task.ToString() + ", has access = {0}, proximity = {1}, last task tag = {2}".Insert(hasAccess, distanceAway, lastTaskTag);
        }

        internal void Finish()
        {
            // Only reachable tasks are adjusted. Example with an add-on of 2 and a multiplier of
            // 0.5: distance 10 becomes (10 + 2) * 0.5 = 6.
            if (hasItem && distanceAway < float.MaxValue)
            {
                distanceAway = (distanceAway + Parameters.values.taskfinderHasItemTaskDistanceAddOn) * Parameters.values.taskfinderHasItemTaskDistanceMultiplier;
            }
        }
    }

    /// <summary>
    /// The ordering used to choose a task: reachable comparers first, then higher task priority,
    /// then higher object priority, then shorter distance. Each key decides only when all earlier
    /// keys tie.
    /// </summary>
    static System.Comparison<TaskComparer> standardSort = (TaskComparer a, TaskComparer b) =>
    {
        int rtn = a.hasAccess.CompareToTrueFirst(b.hasAccess);
        if (rtn != 0) return rtn;

        rtn = a.GetTaskPriority().CompareToHighestFirst(b.GetTaskPriority());
        if (rtn != 0) return rtn;

        rtn = a.GetObjectPriority().CompareToHighestFirst(b.GetObjectPriority());
        if (rtn != 0) return rtn;

        return a.distanceAway.CompareTo(b.distanceAway);
    };

    /// <summary>
    /// Spreads one taskfinder's search across ticks. comparerCounter counts comparers that have
    /// finished pathfinding, so at most the last added comparer is still in progress. taskCounter
    /// counts applicable tasks already turned into comparers.
    /// </summary>
    public class TaskAssignJob
    {
        public ObjectData taskfinderObject;
        private List<TaskComparer> taskComparers;
        private List<Task> applicableTasks;
        private int taskCounter;
        private int comparerCounter;

        private Task task;

        public TaskAssignJob(ObjectData taskfinder, List<Task> applicableTasks)
        {
            this.applicableTasks = applicableTasks;
            this.taskfinderObject = taskfinder;
            this.taskComparers = new List<TaskComparer>(applicableTasks.Count);

        }

        /// <summary>
        /// Do a single tick, do not tick again on this object if it returns true
        /// </summary>
        /// <param name="m">The model</param>
        /// <returns></returns>
        public bool DoTick(Model m)
        {
            // this is a queue system that does tasks in small increments over many ticks
            // because we are not looping over and doing pathfind immediately because that can be a huge bottleneck.

            // so we're going to do one pathfind per taskComparer that needs to be completed at a time over the course of many ticks. 
            // then when all these pathfind are done, we'll assign a task on the final call.

            try
            {
                // Phase one: continue the unfinished comparer's pathfinding, and call Finish and
                // advance only once it reports completion.
                if (taskComparers.Count > comparerCounter)
                {
                    TaskComparer oldTaskComparer = taskComparers[comparerCounter];

                    if (!oldTaskComparer.DoPathfind(m)) return false;

                    oldTaskComparer.Finish();

                    comparerCounter++;
                    return false;
                }

                // Phase three, once every task has been scored: sort and assign the best
                // candidate, then report the job finished.
                if (taskCounter >= applicableTasks.Count)
                {
                    // we've added all the task comparers, sort them and assign them

                    taskComparers.Sort(standardSort);

                    if (taskfinderObject.isAlive)
                    {
                        foreach (TaskComparer taskcmp in taskComparers)
                        {
                            // Tasks are rechecked here because they may have been removed, or
                            // taken by another taskfinder, during the ticks the search took.
                            if (taskcmp.task.isAlive && taskcmp.hasAccess && taskcmp.task.NobodyAssigned())
                            {
                                taskfinderObject.taskfinder.AssignTask(taskcmp.task);
                                break;
                            }
                        }
                    }

                    return true;
                }

                // Phase two: score the next task. Comparers with zero priority or no usable item
                // are dropped without pathfinding.
                task = applicableTasks[taskCounter];
                taskCounter++;

                TaskComparer tc = new TaskComparer(task, taskfinderObject);

                if (tc.taskPriority > 0 && (tc.itemAccessibleForThisStaff || tc.hasItem))
                {
                    taskComparers.Add(tc);

                    if (!tc.DoPathfind(m)) return false; // we'll continue to pathfind next tick

                    // instead of pausing here, we'll do the first pathfind immediately to save time
                    // if the pathfind is not complete, the do operation will carry on next tick

                    tc.Finish();
                    comparerCounter++;
                }

                return false;
            }
            catch (System.Exception e)
            {
                Debug.LogException(new System.Exception("Error in Tasking.DoTick, but we carry on past this particular assignment so other staff can carry on.", e));
                // Returning true lets Update remove this job and frees the taskfinder to search
                // again.
                return true;
            }
        }
    }

    /// <summary>
    /// The count of registered tasks, used only to size the candidate list in GetTaskForTaskFinder.
    /// </summary>
    private int totalTasks;

    /// <summary>
    /// Tasks grouped by taskfinder tag. GetTaskForTaskFinder searches these sets, and RegisterTask
    /// uses them to detect duplicates.
    /// </summary>
    public AutoDictionary<string, HashSet<Task>> tasksByTag = new AutoDictionary<string, HashSet<Task>>();
    /// <summary>
    /// The same tasks keyed by owning object uid and then taskId, used for lookups, removal by
    /// object and bubble assignment.
    /// </summary>
    public AutoDictionary<int, Dictionary<string, Task>> tasksByObjectUIDAndTaskId = new AutoDictionary<int, Dictionary<string, Task>>();
    /// <summary>
    /// Jobs for zoned staff. While any exist, Update does not tick the jobs in taskAssignJobs.
    /// </summary>
    public HashSet<TaskAssignJob> zonedTaskAssignJobs = new HashSet<TaskAssignJob>();
    public HashSet<TaskAssignJob> taskAssignJobs = new HashSet<TaskAssignJob>();
    /// <summary>
    /// Taskfinders that have a job in either set, so GetTaskForTaskFinder never queues a second job
    /// for the same object.
    /// </summary>
    public HashSet<ObjectData> alreadySearchingFor = new HashSet<ObjectData>();
    /// <summary>
    /// Registered tasks whose parent was not yet on the game UI; Update assigns their bubbles once
    /// it is.
    /// </summary>
    private HashSet<Task> checkAddedToScene = new HashSet<Task>();
    /// <summary>
    /// Objects still due to receive GenerateNewDayTask, processed one per Update starting at
    /// generateNewDayTasksIndex.
    /// </summary>
    private List<ObjectData> generateNewDayTasks = new List<ObjectData>();

    /// <summary>
    /// Is set to true each time it has to recalculate the accessible coords and re-check whether items can be accessed.   
    /// </summary>
    private bool updateTasksAgain;
    /// <summary>
    /// True while a one-task-per-frame accessibility pass over collectionToIterate is running;
    /// updateTaskCounter is the next index.
    /// </summary>
    private bool updateTasks;
    private int updateTaskCounter;
    private List<Task> collectionToIterate;
    public Model m;
    private int generateNewDayTasksIndex;

    public Tasking(Model m)
    {
        this.m = m;

        m.dateAndTimeData.OnOpenDoors += OnOpenDoors;
        m.dateAndTimeData.OnPreDaySummary += OnPreDaySummary;
    }

    public void Update()
    {
        if (m.assignedToGameUI)
        {
            // Iterates a copy because matching tasks are removed from the set inside the loop.
            // Dead tasks are dropped without a bubble.
            foreach (Task task in new HashSet<Task>(checkAddedToScene))
            {
                if (!task.isAlive)
                {
                    checkAddedToScene.Remove(task);
                    continue;
                }

                if (task.parent.assignedToGameUI)
                {
                    SingletonPrefab<Backbone>.instance.worldUI.taskBubbleManager.Assign(task);
                    checkAddedToScene.Remove(task);
                }
            }
        }
        else
        {
            // Outside the game UI nothing stays pending; AssignToGameScene can assign bubbles for
            // every registered task.
            checkAddedToScene.Clear();
        }

        if (generateNewDayTasks.Count > 0)
        {
            GenerateNewDayTaskCycle();
        }

        try
        {
            if (updateTasks)
            {
                // One task is refreshed per frame, and removed tasks in the snapshot are skipped.
                // When the snapshot is exhausted, a pending request starts a fresh pass over the
                // current tasks instead of ending the pass.
                if (updateTaskCounter < collectionToIterate.Count)
                {
                    if (collectionToIterate[updateTaskCounter].isAlive) UpdateTask(collectionToIterate[updateTaskCounter]);
                    updateTaskCounter++;
                }
                else if (updateTasksAgain)
                {
                    updateTasksAgain = false;
                    SetupTaskUpdate();
                }
                else updateTasks = false;
            }
        }
        catch (System.Exception e)
        {
            Debug.LogException(new System.Exception("Error with new task update code", e));
        }

        try
        {
            HashSet<TaskAssignJob> toRemove = null;

            // Every zoned job ticks each frame, and each does at most one pathfind.
            foreach (TaskAssignJob job in zonedTaskAssignJobs)
            {
                if (job.DoTick(m))
                {
                    if (toRemove == null) toRemove = new HashSet<TaskAssignJob>();
                    toRemove.Add(job);
                }
            }

            // only continue to do tasks with non-zoned staff if there are no tasks left for zoned staff
            if (zonedTaskAssignJobs.Count == 0)
            {
                // The zoned count is read before this frame's finished jobs are removed, so
                // unzoned jobs resume the frame after the last zoned job completes.
                foreach (TaskAssignJob job in taskAssignJobs)
                {
                    if (job.DoTick(m))
                    {
                        if (toRemove == null) toRemove = new HashSet<TaskAssignJob>();
                        toRemove.Add(job);
                    }
                }
            }

            if (toRemove != null)
            {
                foreach (TaskAssignJob job in toRemove)
                {
                    // Freeing the taskfinder here lets GetTaskForTaskFinder queue it again.
                    alreadySearchingFor.Remove(job.taskfinderObject);
                    zonedTaskAssignJobs.Remove(job);
                    taskAssignJobs.Remove(job);
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogException(new System.Exception("Error with new task assignment code", e));
        }
    }

    private void UpdateTask(Task task)
    {
        task.UpdateThings();
    }

    /// <summary>
    /// Takes a snapshot of every registered task, so tasks added or removed during the pass do not
    /// disturb the iteration. New tasks were already refreshed in RegisterTask.
    /// </summary>
    private void SetupTaskUpdate()
    {
        updateTasks = true;
        updateTaskCounter = 0;

        // we just iterate over every task that exists in the game 
        collectionToIterate = new List<Task>();

        // get all tasks in all sections
        foreach (var hash in tasksByTag.Values)
            foreach (var task in hash)
                collectionToIterate.Add(task);
    }

    private void OnPreDaySummary()
    {
    }

    private void OnOpenDoors()
    {
    }

    public void AssignToGameScene()
    {
        foreach (var byTaskId in tasksByObjectUIDAndTaskId.Values)
        {
            foreach (var task in byTaskId.Values)
            {
                SingletonPrefab<Backbone>.instance.worldUI.taskBubbleManager.Assign(task);
            }
        }
    }

    public void UnassignToGameScene()
    {
        foreach (var byTaskId in tasksByObjectUIDAndTaskId.Values)
        {
            foreach (var task in byTaskId.Values)
            {
                SingletonPrefab<Backbone>.instance.worldUI.taskBubbleManager.Unassign(task);
            }
        }
    }

    public void RegisterTask(Task task)
    {
        // Equal tasks, meaning the same parent, taskId, tag, eventId and item, are registered
        // once. A new task is refreshed immediately so its cached accessibility is valid before
        // any taskfinder sees it. Registering an equal task again only raises the stored skill
        // number: a stored 1 and an incoming 3 leave 3.
        if (!tasksByTag[task.taskfinderTag].Contains(task))
        {
            task.UpdateThings();

            tasksByTag[task.taskfinderTag].Add(task);
            tasksByObjectUIDAndTaskId[task.parent.uid][task.taskId] = task;
            totalTasks++;

            // If the owning object is not yet on the UI, the bubble waits in checkAddedToScene for
            // Update.
            if (m.assignedToGameUI)
            {
                if (task.parent.assignedToGameUI)
                    SingletonPrefab<Backbone>.instance.worldUI.taskBubbleManager.Assign(task);
                else
                    checkAddedToScene.Add(task);
            }
        }
        else
        {
            Task current = tasksByObjectUIDAndTaskId[task.parent.uid][task.taskId];
            current.skillNumber = Mathf.Max(task.skillNumber, current.skillNumber);
        }
    }

    internal void GenerateNewDayTasks()
    {
        generateNewDayTasksIndex = 0;

        // A leftover list from an unfinished earlier run is logged and discarded.
        if (generateNewDayTasks.Count > 0)
        {
            Debug.LogWarning("Warning: generateNewDayTasks list was not empty at start of new day.");
            generateNewDayTasks.Clear();
        }

        // A snapshot of objects registered for GenerateNewDayTask. Update then drives
        // GenerateNewDayTaskCycle one object per frame, and task searching is paused until the
        // list empties.
        generateNewDayTasks.AddRange(m.CycleObjects().Where(obj => obj.IsRegisteredForEvent(Events.GenerateNewDayTask)));
    }

    private void GenerateNewDayTaskCycle()
    {
        // Runs once after the last object. It clears the list, which ends the pause on task
        // searching, then sends AfterGeneratingNewDayTasks to each registered object from a pooled
        // copy.
        if (generateNewDayTasksIndex >= generateNewDayTasks.Count)
        {
            generateNewDayTasks.Clear();
            generateNewDayTasksIndex = 0;

            var copied = ListPool<ObjectData>.GetList();

            copied.AddRange(m.CycleObjects().Where(obj => obj.IsRegisteredForEvent(Events.AfterGeneratingNewDayTasks)));
            foreach (ObjectData addedDayTask in copied)
            {
                // Each object's failure is logged separately, so the rest still receive the event.
                try
                {
                    addedDayTask.Do(Events.AfterGeneratingNewDayTasks);
                }
                catch (System.Exception e)
                {
                    if (addedDayTask == null)
                    {
                        Debug.LogException(new System.Exception("Error doing AfterGeneratingNewDayTasks for object: null", e));
                    }
                    else
                    {
                        Debug.LogException(new System.Exception("Error doing AfterGeneratingNewDayTasks for object: {0}".Insert(addedDayTask.name), e));
                    }
                }
            }

            copied.ReturnToListPool();
        }
        else
        {
            ObjectData generatingDayTask = null;
            try
            {
                generatingDayTask = generateNewDayTasks[generateNewDayTasksIndex];
                generatingDayTask.Do(Events.GenerateNewDayTask);

            }
            catch (System.Exception e)
            {
                if (generatingDayTask == null)
                {
                    Debug.LogException(new System.Exception("Error doing GenerateNewDayTask for object: null", e));
                }
                else
                {
                    Debug.LogException(new System.Exception("Error doing GenerateNewDayTask for object: {0}".Insert(generatingDayTask.name), e));
                }
            }

            // The index advances even when the object threw, so one failing object cannot stall
            // the cycle.
            generateNewDayTasksIndex++;
        }
    }

    private bool IsGeneratingNewDayTasks()
    {
        return generateNewDayTasks.Count > 0;
    }

    /// <summary>
    /// Reached through Task.Remove, which can call this private method because Task is nested in
    /// Tasking.
    /// </summary>
    private void UnregisterTask(Task task)
    {
        // Returns the task's access coord list to the pool, so the task's accessCoords must not be
        // used afterwards.
        task.Recycle();
        tasksByTag[task.taskfinderTag].Remove(task);
        tasksByObjectUIDAndTaskId[task.parent.uid].Remove(task.taskId);

        totalTasks--;
        if (m.assignedToGameUI)
        {
            SingletonPrefab<Backbone>.instance.worldUI.taskBubbleManager.Unassign(task);
        }
    }

    public void RemoveAllTasksAssociatedWithObject(ObjectData o)
    {
        // Copies the values first because each Remove deletes its entry from this dictionary.
        foreach (Task t in new List<Task>(tasksByObjectUIDAndTaskId[o.uid].Values))
        {
            t.Remove();
        }
    }

    public void MarkTaskComplete(ObjectData parent, string taskId)
    {
        Task t = GetTask(parent, taskId);
        if (t != null) t.Remove();
    }

    public void GetTaskForTaskFinder(ObjectData o)
    {
        // The call does nothing while new-day tasks are being generated.
        if (IsGeneratingNewDayTasks()) return;

        // think about half of the tasks will satisfy the criteria, no point instantiating the list to exactly the right size, is it?
        List<Task> applicableTasks = new List<Task>(totalTasks / 2);

        foreach (string tag in o.taskfinder.GetTags())
        {
            // Only tags with priority 1 or more are searched. Within them, only tasks that nobody
            // holds qualify, and for staffed taskfinders only tasks inside the staff zone.
            if (o.Get<string, int>(Events.GetTaskPriority, tag) >= 1)
            {
                foreach (Tasking.Task task in tasksByTag[tag])
                {
                    // A taskfinder without staff has no zone, so it is not limited by one.
                    if (task.NobodyAssigned() && (o.staff == null || o.staff.GetZone().Contains(task.parent)))
                    {
                        applicableTasks.Add(task);
                    }
                }
            }
        }

        // A taskfinder that is already searching keeps its current job, and this new candidate
        // list is dropped. An empty list queues nothing.
        if (applicableTasks.Count > 0 && !alreadySearchingFor.Contains(o))
        {
            if (o.staff != null && o.staff.IsZoned())
            {
                zonedTaskAssignJobs.Add(new TaskAssignJob(o, applicableTasks));
            }
            else
            {
                taskAssignJobs.Add(new TaskAssignJob(o, applicableTasks));
            }

            alreadySearchingFor.Add(o);
        }
    }

    internal void UpdateTaskAccessibility()
    {
        // A request made during a running pass is deferred until that pass ends and then restarts
        // it, so requests are coalesced rather than stacked.
        if (updateTasks)
        {
            updateTasksAgain = true;
        }
        else SetupTaskUpdate();
    }

    public Task GetTask(ObjectData parent, string taskId)
    {
        Task t = null;
        // Returns null when the object has no task with that id.
        tasksByObjectUIDAndTaskId[parent.uid].TryGetValue(taskId, out t);
        return t;
    }
}
