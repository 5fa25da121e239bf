/*
 * Runs a tank object `o`: it handles feeding, hosting limits, water-system queries, info stickers
 * and guest prestige. RegisterCallbacks connects the handlers to `o`'s events, and Init adds the
 * placement checks, each returning null to allow a child or a localized message to refuse it.
 * Feeding runs in three steps: tasks are registered for hosted group-fed animals, Feed works out
 * work time per difficulty when a task finder starts, and TaskFinished marks animals fed, uses up
 * the items and completes the task if every animal was covered. Most water-state answers come from
 * the system node or pool that systemManager keeps for `o`, so that node must exist.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

/// <summary>
/// Component attached to a tank object. It holds the tank spec and the feeding flag, and the rest
/// of its state comes from the hosted children and the system pool.
/// </summary>
public class TankData : ObjectDataChild
{
    const double WaterToxicityFactor = 200.0;

    /// <summary>
    /// Texture name applied to the sand geometry by SetSandTexture, and by EditVisualObject when
    /// the water is not freshwater.
    /// </summary>
    public string sandTexture;

    /// <summary>
    /// Set true by Feed and false by TaskFinished, and only for specs with a positive
    /// bonusPrestigeWhileFeeding. AddPrestigeData reads it so that guests get the feeding bonus
    /// only while a feed is in progress.
    /// </summary>
    public bool currentlyFeeding;


    [JsonIgnore]
    public const double ParticulateBreakdown = 0.0001;

    /// <summary>
    /// Tank section of the object's spec. It is assigned in both RegisterCallbacks and Create.
    /// </summary>
    TankSpec spec;

    /// <summary>
    /// Connects every handler and getter to `o`'s event table. GetStickers, GetVolume and the other
    /// getters answer through these registrations.
    /// </summary>
    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.Create, Create);
        o.RegisterDo(this, Events.Init, Init);
        o.RegisterDo(this, Events.PostLoad, PostLoad);
        o.RegisterDo(this, Events.GenerateNewDayTask, GenerateNewDayTask);
        o.RegisterDo<ObjectData>(this, Events.ObjectAttachedToMe, ObjectAttachedToMe);
        o.RegisterDo<ObjectData>(this, Events.ObjectDetachedFromMe, ObjectDetachedFromMe);
        o.RegisterDo<ObjectData>(this, Events.Feed, Feed);
        o.RegisterDo<string, ObjectData>(this, Events.TaskFinished, TaskFinished);
        o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
        o.RegisterDo(this, Events.PostAssignToGameScene2, PostAssignToGameScene2);
        o.RegisterDo<VisualObject>(this, Events.EditVisualObject, EditVisualObject);
        o.RegisterDo(this, Events.PostUnassignToGameScene, PostUnassignToGameScene);
        o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
        o.RegisterGet<List<StickerData>>(this, Events.GetStickers, GetStickers);
        o.RegisterDo(this, Events.Remove, Remove);
        o.RegisterGet(this, Events.GetVolume, GetVolume);
        o.RegisterGet(this, Events.GetAccessHeight, GetAccessHeight);
        o.RegisterGet(this, Events.GetWaterHeightAdjustment, GetWaterHeightAdjustment);
        o.RegisterDo<List<PrestigeData>, ObjectData>(this, Events.AddPrestigeData, AddPrestigeData);
        // Loading the spec here lets spec-based getters and checks work even on paths where Create
        // is not raised.
        spec = o.GetSpec().tank;
    }

    /// <summary>
    /// Runs when the object is created. It makes the system node that GetNode and
    /// GetPoolByNodeObject later look up for volume, light, heat, pH and water quality.
    /// </summary>
    void Create()
    {
        spec = o.GetSpec().tank;
        o.model.systemManager.CreateSystemNode(o);
    }

    /// <summary>
    /// Adds placement checks to the hosting delegate. The land check is added only when land is
    /// present, and the salinity and floating-cover checks only when freshwater is present, so
    /// their absence at Init time leaves those rules unenforced.
    /// </summary>
    void Init()
    {
        o.hosting.OtherHostingChecks += CheckFull;
        o.hosting.OtherHostingChecks += CheckDeepTankOnly;
        o.hosting.OtherHostingChecks += CheckOneCornerMounted;
        if (o.model.IsLandPresent())
        {
            o.hosting.OtherHostingChecks += CheckLandFull;
        }
        if (o.model.IsFreshwaterPresent())
        {
            o.hosting.OtherHostingChecks += CheckSalinity;
            o.hosting.OtherHostingChecks += CheckFloatingCover;
        }
    }

    /// <summary>
    /// After loading, feeding tasks are rebuilt from each hosted animal's fed and supplement state.
    /// </summary>
    void PostLoad()
    {
        AddAllFeedingTasks();
    }

    /// <summary>
    /// Each new day, animals are re-checked so that feeding and supplement tasks are registered
    /// again.
    /// </summary>
    void GenerateNewDayTask()
    {
        AddAllFeedingTasks();
    }

    /// <summary>
    /// AddAllFeedingTasks itself does nothing unless `o` is in the game world, so this handler
    /// covers tanks placed after loading.
    /// </summary>
    void AddedToGameWorld()
    {
        AddAllFeedingTasks();
    }

    /// <summary>
    /// A newly hosted child may need a feeding task. If it affects chemistry, the node is updated
    /// so pool values include it.
    /// </summary>
    void ObjectAttachedToMe(ObjectData child)
    {
        TryAddingFeedingTaskForChild(child);
        if (child.Get<bool>(Events.AffectsSystemChemistry))
        {
            o.model.systemManager.UpdateSystemNode(o);
        }
    }

    /// <summary>
    /// The removal helpers only drop a task when no remaining group-fed animal still needs it, so
    /// detaching one fish keeps a task that other fish share.
    /// </summary>
    void ObjectDetachedFromMe(ObjectData child)
    {
        if (child.animal != null && child.animal.IsGroupFed())
        {
            TryRemoveFeedingTask(child.animal.GetFoodTask());
            TryRemoveSupplementTask();
        }
        if (child.Get<bool>(Events.AffectsSystemChemistry))
        {
            o.model.systemManager.UpdateSystemNode(o);
        }
    }

    /// <summary>
    /// Runs when a task finder begins feeding. It works out how long the work takes without
    /// changing any animal. Times are grouped by difficulty: 18 per food unit, or 180 per
    /// supplemented animal. Example: 5 flakes with unfed A (amount 3, difficulty 2) then B (amount
    /// 4, difficulty 3) gives difficulty 2 a time of 54 and difficulty 3 a time of 36, then the
    /// loop stops.
    /// </summary>
    void Feed(ObjectData taskfinder)
    {
        // A feed event without a current task has no item to read, so it is logged and ignored.
        if (taskfinder.taskfinder.currentTask == null)
        {
            Debug.LogWarning("Warning: Taskfinder is feeding, but apparently has no task. This is not normal.");
            return;
        }
        string item = taskfinder.taskfinder.currentTask.task.item;
        int itemTotal = ItemData.GetItemCountOnHost(taskfinder, item);
        // If the finder holds none of the task item, the task is unassigned instead of starting a
        // zero-length feed.
        if (itemTotal <= 0)
        {
            Debug.LogWarning("Warning: not holding any of task item. {0} holding {1} {2}. Trying to unassign.".Insert(taskfinder.name, item, itemTotal));
            taskfinder.taskfinder.TryUnassignTask();
            return;
        }
        // Maps difficulty to total work time. The += on an absent key relies on this dictionary
        // type.
        AutoPrimitiveDictionary<int, int> timesByDifficulty = new AutoPrimitiveDictionary<int, int>();
        foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
        {
            if (child.animal != null)
            {
                // The item "supplement" marks a supplement task. Any other item is compared with
                // each animal's food type.
                if (item == "supplement")
                {
                    if (child.animal.RequiresSupplement() && child.animal.daysUntilNextSupplement <= 0)
                    {
                        // Each due animal uses one supplement, and the loop ends once supplements
                        // run out.
                        if (itemTotal < 1)
                        {
                            break;
                        }
                        // Supplement difficulty is scaled by 1.5 and rounded. Example: difficulty
                        // 2 is stored under key 3 with 180 added.
                        timesByDifficulty[Mathf.RoundToInt(child.animal.GetDifficulty() * 1.5f)] += 180;
                        itemTotal--;
                    }
                }
                else
                {
                    if (!child.animal.fed && child.animal.GetFoodType() == item)
                    {
                        int foodAmount = child.animal.GetFoodAmount();
                        // When the remaining items cannot go past this animal's amount, all of
                        // them are timed here and no later animal is considered.
                        if (itemTotal <= foodAmount)
                        {
                            timesByDifficulty[child.animal.GetDifficulty()] += itemTotal * 18;
                            break;
                        }
                        else
                        {
                            timesByDifficulty[child.animal.GetDifficulty()] += foodAmount * 18;
                            itemTotal -= foodAmount;
                        }
                    }
                }
            }
        }
        // Nothing hosted wants this item, for example because every animal was fed since the task
        // was made, so the finder is released.
        if (timesByDifficulty.Count == 0)
        {
            Debug.LogWarning("Warning: timesByDifficulty is empty. {0} holding {1} {2}. Trying to unassign.".Insert(taskfinder.name, item, itemTotal));
            taskfinder.taskfinder.TryUnassignTask();
            return;
        }
        if (spec.bonusPrestigeWhileFeeding > 0)
        {
            currentlyFeeding = true;
        }
        // Passes the per-difficulty times and the feed animation to the finder, which carries out
        // the timed work.
        taskfinder.Do(Events.StartTaskSeparateDifficulties, FBXSpec.FeedAnimation, timesByDifficulty, "feeding");
    }

    /// <summary>
    /// Completes a feed: it applies the items the finder holds to the hosted animals in order,
    /// consumes what was used, and marks the task complete only if nothing ran short. Example: 5
    /// pellets with unfed A (amount 3) and B (amount 4) feeds A fully and B with 2, consumes 5, and
    /// leaves the task open.
    /// </summary>
    void TaskFinished(string taskId, ObjectData taskfinder)
    {
        string item = taskfinder.taskfinder.currentTask.task.item;
        int itemTotal = ItemData.GetItemCountOnHost(taskfinder, item);
        int totalFedByThisCall = 0;
        int timesFed = 0;
        // Scavengers are collected instead of fed directly. They eat only if at least one regular
        // animal was fully fed in this call.
        List<ObjectData> scavengers = new List<ObjectData>();
        bool taskFinished = true;
        foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
        {
            if (child.animal != null)
            {
                if (item == "supplement")
                {
                    if (child.animal.RequiresSupplement() && child.animal.daysUntilNextSupplement <= 0)
                    {
                        // With no supplement left for a due animal, the loop stops and the task
                        // stays open for another pass.
                        if (itemTotal < 1)
                        {
                            itemTotal = 0;
                            taskFinished = false;
                            break;
                        }
                        child.animal.SetFedSupplement();
                        itemTotal -= 1;
                        totalFedByThisCall += 1;
                    }
                }
                else
                {
                    if (!child.animal.fed)
                    {
                        // A scavenger is deferred whatever its food type. It is not compared with
                        // the task item.
                        if (child.Get<AnimalStats>(Events.GetAnimalStats).scavenger != null)
                        {
                            scavengers.Add(child);
                        }
                        else if (child.animal.GetFoodType() == item)
                        {
                            int foodAmount = child.animal.GetFoodAmount();
                            // A short supply partly feeds this animal with whatever is left and
                            // ends the loop. Equal supply goes to the full-feed branch instead.
                            if (itemTotal < foodAmount)
                            {
                                child.animal.SetFed(itemTotal);
                                totalFedByThisCall += itemTotal;
                                itemTotal = 0;
                                taskFinished = false;
                                break;
                            }
                            else
                            {
                                child.animal.SetFed(foodAmount);
                                // Only fully fed animals raise FeedAtLocation and count towards
                                // timesFed.
                                child.Do(Events.FeedAtLocation);
                                itemTotal -= foodAmount;
                                timesFed += 1;
                                totalFedByThisCall += foodAmount;
                            }
                        }
                    }
                }
            }
        }
        if (timesFed > 0)
        {
            foreach (ObjectData scav in scavengers)
            {
                // Scavengers are fed their full amount without adding to totalFedByThisCall, so
                // they use up none of the carried items.
                scav.animal.SetFed(scav.animal.GetFoodAmount());
            }
        }
        // Removes exactly the amount given to regular animals or as supplements.
        ItemData.ConsumeItemOfTypeOnHost(taskfinder, item, totalFedByThisCall);
        if (spec.bonusPrestigeWhileFeeding > 0)
        {
            currentlyFeeding = false;
        }
        // An unfinished task stays registered so that another finder can bring more food.
        if (taskFinished)
        {
            o.model.tasking.MarkTaskComplete(o, taskId);
        }
    }

    /// <summary>
    /// Tank capacity from the spec. It is used for growth limits and the size sticker.
    /// </summary>
    public int GetVolume()
    {
        return spec.volume;
    }

    /// <summary>
    /// Does nothing when `o` is not in the game world, so stored or unplaced tanks get no feeding
    /// tasks.
    /// </summary>
    void AddAllFeedingTasks()
    {
        if (o.inGameWorld)
        {
            foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
            {
                TryAddingFeedingTaskForChild(child);
            }
        }
    }

    /// <summary>
    /// Checks whether children can grow by v units. Zero growth always passes, even in a tank
    /// already over capacity. Example: children total 40 with volume 50 gives true for v=10 and
    /// false for v=11.
    /// </summary>
    internal bool HasSpaceForAdditionalGrowth(int v)
    {
        if (v == 0)
        {
            return true;
        }
        return GetSizeOfAllChildren() + v <= GetVolume();
    }

    /// <summary>
    /// The land version of HasSpaceForAdditionalGrowth, checked against spec.GetLandCapacity. Zero
    /// growth always passes.
    /// </summary>
    internal bool HasLandForAdditionalGrowth(int v)
    {
        if (v == 0)
        {
            return true;
        }
        return GetLandUsageOfAllChildren() + v <= spec.GetLandCapacity(o.model);
    }

    /// <summary>
    /// Sums sizeForCapacity over hosted animals, and non-animals add nothing. CheckFull uses the
    /// system node's biosize instead of this sum.
    /// </summary>
    int GetSizeOfAllChildren()
    {
        int total = 0;
        foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
        {
            if (child.animal != null)
            {
                total += child.animal.sizeForCapacity;
            }
        }
        return total;
    }

    /// <summary>
    /// Children whose stats lack occupiesLand count as 0.
    /// </summary>
    int GetLandUsageOfAllChildren()
    {
        return o.hosting.GetObjectsHostedOnMe().Sum(child => child.GetFromStats<int>(stats => stats.occupiesLand != null ? stats.occupiesLand.value : 0));
    }

    /// <summary>
    /// Both registrations are independent, so one animal can add a food task and a supplement task.
    /// The food task id comes from GetFoodTask, and its item is the food type that Feed and
    /// TaskFinished later match.
    /// </summary>
    void TryAddingFeedingTaskForChild(ObjectData child)
    {
        if (child.animal != null && child.animal.IsGroupFed() && !child.animal.fed && child.animal.GetAnimalStats().eats != null)
        {
            o.model.tasking.RegisterTask(new Tasking.Task(o, child.animal.GetFoodTask(), "feeding", Events.Feed, child.animal.GetFoodType(), child.animal.GetSkillNumber(), 1.0f));
        }
        if (child.animal != null && child.animal.IsGroupFed() && child.animal.RequiresSupplement() && child.animal.daysUntilNextSupplement <= 0)
        {
            // Every supplement task uses the id "supplement", which TryRemoveSupplementTask looks
            // up.
            o.model.tasking.RegisterTask(new Tasking.Task(o, "supplement", "feeding", Events.Feed, "supplement", child.animal.GetSkillNumber(), 1.0f));
        }
    }

    /// <summary>
    /// Keeps the supplement task while any hosted group-fed animal is still due for a supplement.
    /// Otherwise it removes it.
    /// </summary>
    public void TryRemoveSupplementTask()
    {
        // Find.
        foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
        {
            if (child.animal != null && child.animal.IsGroupFed() && child.animal.RequiresSupplement() && child.animal.daysUntilNextSupplement <= 0)
            {
                return;
            }
        }

        // Remove.
        Tasking.Task task = o.model.tasking.GetTask(o, "supplement");
        if (task != null)
        {
            Debug.Log("Removed task: " + task);
            task.Remove();
        }
    }

    /// <summary>
    /// The argument is used as a food-task id. It is compared with GetFoodTask and passed to
    /// GetTask, so callers pass GetFoodTask() and not a food type.
    /// </summary>
    public void TryRemoveFeedingTask(string foodType)
    {
        // Find.
        foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
        {
            if (child.animal != null && child.animal.IsGroupFed() && child.animal.GetFoodTask() == foodType && !child.animal.fed)
            {
                return;
            }
        }

        // Remove.
        Tasking.Task task = o.model.tasking.GetTask(o, foodType);
        if (task != null)
        {
            Debug.Log("Removed task: " + task);
            task.Remove();
        }
    }

    /// <summary>
    /// Returns true as soon as any unhosted "guest" object can path, avoiding staff areas and
    /// within the staff pathfind range, to a 'c' access coord of a hosted child with both immobile
    /// and chemistry components. The loops are guests × children × coords, each running a pathfind.
    /// </summary>
    internal bool GuestCanAccess()
    {
        foreach (ObjectData staff in o.model.GetObjectsByHasSpec("guest"))
        {
            if (staff.hosting.hostObject == null)
            {
                foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
                {
                    if (child.immobile != null && child.chemistry != null)
                    {
                        foreach (CoordAngle ca in child.map.CycleAccessibleCoords('c', true))
                        {
                            if (o.model.pathfinding.GetPathBetween(staff.Get<Coord>(Events.GetPositionCoord), ca.coord, PathFinding.Parameters.AvoidStaffAreas, Parameters.values.maxStaffPathfindRange) != null)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Hosting check for capacity. An existing object uses its current size and a new placement
    /// uses the spec's starting size, while non-animals always pass. Example: node volume 100,
    /// biosize 90 and size 15 give 100 &lt; 105, so the tank is full.
    /// </summary>
    string CheckFull(ObjectSpec childSpec, ObjectData existingObject, Coord offset)
    {
        SystemNode node = o.model.systemManager.GetNode(o);
        int sizeToUse;
        if (existingObject != null)
        {
            if (existingObject.animal == null)
            {
                return null;
            }
            sizeToUse = existingObject.animal.sizeForCapacity;
        }
        else
        {
            if (childSpec.animal == null)
            {
                return null;
            }
            sizeToUse = childSpec.animal.startingSizeForCapacity;
        }
        if (node.volume < sizeToUse + node.biosize)
        {
            return SS.Get("tankIsFull");
        }
        return null;
    }

    /// <summary>
    /// Hosting check for water type. A child without salinity rules passes, as does one that can go
    /// in this pool's water. Otherwise it is refused only if the pool already holds something that
    /// needs this water type exclusively.
    /// </summary>
    string CheckSalinity(ObjectSpec childSpec, ObjectData existingObject, Coord offset)
    {
        if (childSpec.salinity == null)
        {
            return null;
        }
        SystemPool pool = o.model.systemManager.GetPoolByNodeObject(o);
        string ourWater = pool.waterType;
        if (childSpec.salinity.CanGoIn(ourWater, false))
        {
            return null;
        }
        else
        {
            if (pool.ContainsAnyWhichExclusivelyNeedWaterType(ourWater))
            {
                // A null water type picks the saltwater message key.
                return SS.Get("tankSalinityCheck" + (ourWater == null ? "saltwater" : ourWater));
            }
        }
        return null;
    }

    /// <summary>
    /// Floating-cover animals are refused at offsets listed under the '.' tile for the tank's
    /// current angle.
    /// </summary>
    string CheckFloatingCover(ObjectSpec childSpec, ObjectData existingObject, Coord offset)
    {
        AnimalStats stats = childSpec.Get<AnimalStats>(EventsSpec.GetAnimalStats);
        if (stats != null && stats.isFloatingCover != null && o.GetSpec().map.mapCoords[o.Get<int>(Events.GetAngle)]['.'].Contains(offset))
        {
            return SS.Get("invalidLocation");
        }
        return null;
    }

    /// <summary>
    /// Refuses animals flagged deepTankOnly when spec.depth does not qualify.
    /// </summary>
    string CheckDeepTankOnly(ObjectSpec childSpec, ObjectData existingObject, Coord offset)
    {
        AnimalStats stats = childSpec.Get<AnimalStats>(EventsSpec.GetAnimalStats);
        if (stats != null && stats.deepTankOnly != null && !stats.deepTankOnly.IsQualifyingDepth(spec.depth))
        {
            return SS.Get("deepTankOnly");
        }
        return null;
    }

    /// <summary>
    /// At most one corner-mounted child is allowed. Any hosted corner-mounted child blocks another.
    /// </summary>
    string CheckOneCornerMounted(ObjectSpec childSpec, ObjectData existingObject, Coord offset)
    {
        if (childSpec.cornerMounted != null && o.hosting.GetObjectsHostedOnMe().FirstOrDefault(child => child.cornerMounted != null) != null)
        {
            return SS.Get("alreadyHasCornerMountedEquipment");
        }
        return null;
    }

    /// <summary>
    /// Clears tasks and system links. The system node is kept until Remove deletes it.
    /// </summary>
    void RemovedFromGameWorld()
    {
        o.model.tasking.RemoveAllTasksAssociatedWithObject(o);
        o.model.systemManager.RemoveLines(o);
        o.model.systemManager.SystemNodeDisconnectedFromEverything(o);
    }

    void Remove()
    {
        o.model.systemManager.RemoveSystemNode(o);
    }

    /// <summary>
    /// For sunken tanks, hides the floor visuals at the tank's world coords for the 'x' and 's'
    /// tiles. Each queued render action captures its own coord, because foreach makes a new
    /// variable on every pass.
    /// </summary>
    void PostAssignToGameScene2()
    {
        if (spec.sunken)
        {
            foreach (Coord coord in o.map.CycleWorldCoords('x', 's'))
            {
                RenderThread.Do(() => o.model.floorObjectByCoord[coord].GetVisualObject().Hide());
            }
        }
    }

    internal bool IsPlatformAdjacent()
    {
        return o.map.IsAccessCoord();
    }

    /// <summary>
    /// Breadth-first search from the tank's access coords. It steps to non-diagonal neighbours
    /// whose heights IsHeightsAdjacent allows, and returns true on reaching height level 0. Both
    /// pooled collections are returned on every exit.
    /// </summary>
    internal bool IsAccessibleToFloor()
    {
        HashSet<Coord> locations = HashSetPool<Coord>.GetHashSet();
        Queue<Coord> toSearch = QueuePool<Coord>.GetQueue();
        foreach (CoordAngle ca in o.map.CycleAccessCoords())
        {
            locations.Add(ca.coord);
            toSearch.Enqueue(ca.coord);
        }
        while (toSearch.Count > 0)
        {
            var node = toSearch.Dequeue();
            int heightLine = o.model.GetHeightLevel(node);
            if (heightLine == 0)
            {
                locations.ReturnToHashSetPool();
                toSearch.ReturnToQueuePool();
                return true;
            }
            foreach (Coord adj in node.NonDiagonalAdjacents())
            {
                if (!locations.Contains(adj) && SectorMap.IsHeightsAdjacent(heightLine, o.model.GetHeightLevel(adj)))
                {
                    locations.Add(adj);
                    toSearch.Enqueue(adj);
                }
            }
        }
        locations.ReturnToHashSetPool();
        toSearch.ReturnToQueuePool();
        return false;
    }

    /// <summary>
    /// Reverses PostAssignToGameScene2 by showing the same floor visuals again, called directly
    /// instead of through RenderThread.Do.
    /// </summary>
    void PostUnassignToGameScene()
    {
        if (spec.sunken)
        {
            foreach (Coord coord in o.map.CycleWorldCoords('x', 's'))
            {
                o.model.floorObjectByCoord[coord].GetVisualObject().ShowModelThread();
            }
        }
    }

    int GetAccessHeight()
    {
        return spec.GetAccessHeight();
    }

    int GetWaterHeightAdjustment()
    {
        return spec.waterHeightAdjustment;
    }

    public int GetLighting()
    {
        return o.model.systemManager.GetNode(o).light;
    }

    /// <summary>
    /// A positive heatChill means heating and a negative one means chilling. The tank counts as
    /// heated when heating is at least the pool volume.
    /// </summary>
    public bool IsSufficientlyHeated()
    {
        SystemPool pool = o.model.systemManager.GetPoolByNodeObject(o);
        return pool.heatChill >= pool.volume;
    }

    public float GetHeatingPercentage()
    {
        SystemPool pool = o.model.systemManager.GetPoolByNodeObject(o);
        // The ratio can go above 1, and it is negative when the pool is being chilled. Example:
        // heatChill 30 over volume 40 gives 0.75. A zero volume gives infinity or NaN here,
        // because this is float division.
        return (float)pool.heatChill / pool.volume;
    }

    public bool IsSufficientlyChilled()
    {
        SystemPool pool = o.model.systemManager.GetPoolByNodeObject(o);
        // The chilling mirror of IsSufficientlyHeated: -heatChill must reach the pool volume.
        return -pool.heatChill >= pool.volume;
    }

    public float GetChillingPercentage()
    {
        SystemPool pool = o.model.systemManager.GetPoolByNodeObject(o);
        return (float)(-pool.heatChill) / pool.volume;
    }

    /// <summary>
    /// Water quality is rounded before comparing. Example: 79.4 becomes 79, which fails an animal
    /// that needs 80. With no hosted animals it returns true.
    /// </summary>
    internal bool IsSufficientlyFiltered()
    {
        SystemPool pool = o.model.systemManager.GetPoolByNodeObject(o);
        foreach (ObjectData stateHolder in o.hosting.GetObjectsHostedOnMe())
        {
            if (stateHolder.animal != null)
            {
                if (Mathf.RoundToInt(pool.currentWaterQuality) < stateHolder.animal.GetRequiredWaterQuality())
                {
                    return false;
                }
            }
        }
        return true;
    }

    internal bool IsSufficientlyLit()
    {
        // With no light requirements, HighestLightingReq is 0, so any lighting of 0 or more
        // passes.
        return GetLighting() >= HighestLightingReq();
    }

    /// <summary>
    /// Returns the largest water-quality requirement among hosted animals, or 0 when there are
    /// none.
    /// </summary>
    internal int HighestWQReq()
    {
        int highestRequirement = 0;
        foreach (ObjectData animalData in o.hosting.GetObjectsHostedOnMe())
        {
            if (animalData.animal != null)
            {
                highestRequirement = Mathf.Max(animalData.animal.GetRequiredWaterQuality(), highestRequirement);
            }
        }
        return highestRequirement;
    }

    /// <summary>
    /// Animals without light stats are skipped, so the result is 0 when no animal has a light
    /// requirement.
    /// </summary>
    internal int HighestLightingReq()
    {
        int highestRequirement = 0;
        foreach (ObjectData animalData in o.hosting.GetObjectsHostedOnMe())
        {
            if (animalData.animal != null)
            {
                AnimalStats stats = animalData.animal.GetAnimalStats();
                if (stats.light != null)
                {
                    highestRequirement = Mathf.Max(stats.light.value, highestRequirement);
                }
            }
        }
        return highestRequirement;
    }

    /// <summary>
    /// A negative phPower means acidic. The tank is sufficiently acidic once its magnitude reaches
    /// the pool volume.
    /// </summary>
    public bool IsSufficientlyAcidic()
    {
        SystemPool pool = o.model.systemManager.GetPoolByNodeObject(o);
        return -pool.phPower >= pool.volume;
    }

    /// <summary>
    /// A positive phPower at least equal to the pool volume counts as alkaline.
    /// </summary>
    public bool IsSufficientlyAlkaline()
    {
        SystemPool pool = o.model.systemManager.GetPoolByNodeObject(o);
        return pool.phPower >= pool.volume;
    }

    /// <summary>
    /// For each tile type whose FBX has a nonzero lightAngle, lists every spec-map coord of that
    /// type at angle 0 as [m, 0, n, lightAngle]. These are spec-local positions, not world
    /// positions.
    /// </summary>
    internal float[][] GetPositionsOfLights()
    {
        List<float[]> positions = new List<float[]>();
        foreach (char tileType in o.GetSpec().fbx.tileFbx.Keys)
        {
            FBXSpec.TileFBX.Tile tile = o.GetSpec().fbx.tileFbx[tileType];
            if (tile.lightAngle != 0)
            {
                foreach (Coord coord in o.GetSpec().map.CycleCoords(0, tileType, null))
                {
                    positions.Add(new float[] { coord.m, 0f, coord.n, tile.lightAngle });
                }
            }
        }
        return positions.ToArray();
    }

    /// <summary>
    /// Builds the tank's info stickers with fixed sort orders. Values that meet their requirement
    /// are coloured green and ones that fall short red, with an extra red note added to the text.
    /// </summary>
    List<StickerData> GetStickers()
    {
        SystemNode node = o.model.systemManager.GetNode(o);
        SystemPool pool = node.systemPool;
        var list = new List<StickerData>();
        list.Add(new StickerData("size", "{0}/{1}".Insert(node.biosize, GetVolume()), SS.Get("volumeSticker"), 4, false));
        list.Add(new StickerData("midwater", spec.depth, SS.Get("deepTankSticker", spec.depth), 5));
        int highestReq = HighestWQReq();
        // With no water-quality requirement only the percentage is shown. Otherwise it shows
        // "quality/required%", coloured by whether quality reaches the requirement.
        list.Add(new StickerData("water", (highestReq == 0 ? pool.currentWaterQuality + "%" : "{0}/{1}%".Insert(pool.currentWaterQuality, highestReq).ColoriseText(pool.currentWaterQuality >= highestReq ? "9DE8B0FF" : "FF614CFF")), SS.Get("waterQualitySticker", AnimalStats.WaterQuality.WaterQualityColor.ColoriseText(highestReq + "%")) + (IsSufficientlyFiltered() ? string.Empty : "\n" + SS.Get("waterQualityStickerNotMet").ColoriseText("FF614CFF")), 6, false));
        ChemistrySpec.FilterSticker(list, "mechanical", pool.mechanical, 7);
        ChemistrySpec.FilterSticker(list, "skimming", pool.skimming, 8);
        ChemistrySpec.FilterSticker(list, "nitrateReacting", pool.nitrateReacting, 9);
        ChemistrySpec.FilterSticker(list, "uvSterilising", pool.uvSterilising, 10);
        // Heating is shown when the pool is heated or any child is tropical, so a tropical fish in
        // an unheated tank shows a red 0/volume.
        if (pool.heatChill > 0 || AtLeastOneTropical())
        {
            var colon = pool.heatChill >= pool.volume;
            list.Add(new StickerData("heating", GetHeatingXofY().SetColor(colon ? "9DE8B0FF" : "FF614CFF"), SS.Get("heatingSticker") + (colon ? string.Empty : "\n" + SS.Get("tropicalStickerNotMet").ColoriseText("FF614CFF")), 11, false));
        }
        if (pool.heatChill < 0 || AtLeastOneColdwater())
        {
            var colon = -pool.heatChill >= pool.volume;
            list.Add(new StickerData("chilling", GetChillingXofY().SetColor(colon ? "9DE8B0FF" : "FF614CFF"), SS.Get("chillingSticker") + (colon ? string.Empty : "\n" + SS.Get("coldwaterStickerNotMet").ColoriseText("FF614CFF")), 11, false));
        }
        ChemistrySpec.FilterSticker(list, "light", node.light, 13);
        // Aquascaping stickers take consecutive orders from 15, one for each data set whose DLC is
        // present.
        int sortOrder = 15;
        foreach (var set in InfoBubbleComponents.Type.aquascapingDataSets)
        {
            if (o.model.IsDLCPresent(set.dlc))
            {
                AquascapingSticker(list, set.type, set.GetReq, set.GetHowMany, sortOrder++);
            }
        }
        string waterType = o.model.systemManager.GetWaterType(o);
        if (waterType != null && o.model.IsFreshwaterPresent())
        {
            list.Add(new StickerData(waterType, null, SS.Get(waterType + "TankSticker"), 14, false));
            // pH stickers appear only for freshwater pools with pH present. Zero gives neutral,
            // negative gives neutral-with-progress or acidic once volume is reached, and positive
            // adds none.
            if (waterType != null && o.model.IsPhPresent() && waterType == "freshwater")
            {
                if (pool.phPower == 0)
                {
                    list.Add(new StickerData("neutral", null, SS.Get("neutralSticker"), 12, false));
                }
                else if (pool.phPower < 0)
                {
                    if (-pool.phPower < pool.volume)
                    {
                        list.Add(new StickerData("neutral", GetAcidXofY(), SS.Get("neutralSticker") + "\n\n" + SS.Get("acidicExplanation"), 12, false));
                    }
                    else
                    {
                        list.Add(new StickerData("acidic", GetAcidXofY().SetColor("9DE8B0FF"), SS.Get("acidicSticker") + "\n\n" + SS.Get("acidicExplanation"), 12, false));
                    }
                }
            }
        }
        int landCap = spec.GetLandCapacity(o.model);
        // The land sticker appears only for tanks with land capacity.
        if (landCap > 0)
        {
            int totalUsage = GetLandUsageOfAllChildren();
            list.Add(new StickerData("land", "{0}/{1}".Insert(totalUsage, landCap), SS.Get("landBubbleTooltip", landCap, totalUsage), 20, false));
        }
        return list;
    }

    /// <summary>
    /// Formats heating as "x/volume" with chilling clamped to 0. Example: heatChill -20 with volume
    /// 50 gives "0/50".
    /// </summary>
    internal string GetHeatingXofY()
    {
        SystemPool pool = o.model.systemManager.GetNode(o).systemPool;
        return "{0}/{1}".Insert(Mathf.Max(pool.heatChill, 0), pool.volume);
    }

    /// <summary>
    /// The chilling mirror of GetHeatingXofY. Example: heatChill -20 with volume 50 gives "20/50".
    /// </summary>
    internal string GetChillingXofY()
    {
        SystemPool pool = o.model.systemManager.GetNode(o).systemPool;
        return "{0}/{1}".Insert(Mathf.Max(-pool.heatChill, 0), pool.volume);
    }

    /// <summary>
    /// Shows acidity as -phPower over volume, with alkaline pools clamped to 0.
    /// </summary>
    internal string GetAcidXofY()
    {
        SystemPool pool = o.model.systemManager.GetNode(o).systemPool;
        return "{0}/{1}".Insert(Mathf.Max(-pool.phPower, 0), pool.volume);
    }

    /// <summary>
    /// Returns true on the first hosted child whose stats mark it coldwater.
    /// </summary>
    private bool AtLeastOneColdwater()
    {
        foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
        {
            AnimalStats stats = child.Get<AnimalStats>(Events.GetAnimalStats);
            if (stats != null && stats.isColdwater != null)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns true on the first hosted child whose stats mark it tropical.
    /// </summary>
    private bool AtLeastOneTropical()
    {
        foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
        {
            AnimalStats stats = child.Get<AnimalStats>(Events.GetAnimalStats);
            if (stats != null && stats.isTropical != null)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Passes when the supply counted by GetHowMany covers the demand counted by GetReq. If neither
    /// counts anything, 0 &gt;= 0 passes.
    /// </summary>
    internal bool IsAquascapingSatisfied(System.Func<AnimalStats, ObjectData, int> GetReq, System.Func<AnimalStats, ObjectData, int> GetHowMany)
    {
        int req, howMany;
        CountReqHowMany(GetReq, GetHowMany, out req, out howMany);
        return howMany >= req;
    }

    /// <summary>
    /// The tank itself adds supply but no demand, and each child adds both. Example: a tank rock of
    /// 2, a fish that likes rocks at 3 and a rock child of 2 give req 3 and howMany 4.
    /// </summary>
    public void CountReqHowMany(System.Func<AnimalStats, ObjectData, int> GetReq, System.Func<AnimalStats, ObjectData, int> GetHowMany, out int req, out int howMany)
    {
        req = 0;
        howMany = 0;
        howMany += GetHowMany(o.Get<AnimalStats>(Events.GetAnimalStats), o);
        foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
        {
            req += GetReq(child.Get<AnimalStats>(Events.GetAnimalStats), child);
            howMany += GetHowMany(child.Get<AnimalStats>(Events.GetAnimalStats), child);
        }
    }

    /// <summary>
    /// Demand from a plant-liking animal comes from likesPlants.CalculateReq, and 0 for anything
    /// else. The other Count functions follow the same null-to-0 pattern.
    /// </summary>
    public static int CountLikesPlant(AnimalStats stats, ObjectData obj)
    {
        if (stats != null && stats.likesPlants != null)
        {
            return stats.likesPlants.CalculateReq(obj);
        }
        return 0;
    }

    public static int CountHowManyPlant(AnimalStats stats, ObjectData obj)
    {
        if (stats != null && stats.isPlant != null)
        {
            return stats.isPlant.value;
        }
        return 0;
    }

    public static int CountLikesRock(AnimalStats stats, ObjectData obj)
    {
        if (stats != null && stats.likesRocks != null)
        {
            return stats.likesRocks.CalculateReq(obj);
        }
        return 0;
    }

    public static int CountHowManyRock(AnimalStats stats, ObjectData obj)
    {
        if (stats != null && stats.isRock != null)
        {
            return stats.isRock.value;
        }
        return 0;
    }

    public static int CountLikesCave(AnimalStats stats, ObjectData obj)
    {
        if (stats != null && stats.likesCave != null)
        {
            return stats.likesCave.CalculateReq(obj);
        }
        return 0;
    }

    public static int CountHowManyCave(AnimalStats stats, ObjectData obj)
    {
        if (stats != null && stats.isCave != null)
        {
            return stats.isCave.value;
        }
        return 0;
    }

    /// <summary>
    /// Checks soft coral, then stony coral, then anemone, and returns the first value found. An
    /// object with more than one of these counts once.
    /// </summary>
    public static int CountHowManyCoral(AnimalStats stats, ObjectData obj)
    {
        if (stats != null && stats.isSoftCoral != null)
        {
            return stats.isSoftCoral.value;
        }
        if (stats != null && stats.isStonyCoral != null)
        {
            return stats.isStonyCoral.value;
        }
        if (stats != null && stats.isAnemone != null)
        {
            return stats.isAnemone.value;
        }
        return 0;
    }

    /// <summary>
    /// Adds a "howMany/req" sticker, skipped when both are zero, with a red note while demand
    /// exceeds supply.
    /// </summary>
    void AquascapingSticker(List<StickerData> list, string type, System.Func<AnimalStats, ObjectData, int> GetReq, System.Func<AnimalStats, ObjectData, int> GetHowMany, int order)
    {
        int req, howMany;
        CountReqHowMany(GetReq, GetHowMany, out req, out howMany);
        if (req != 0 || howMany != 0)
        {
            list.Add(new StickerData(type, "{0}/{1}".Insert(howMany, req).SetColor(howMany >= req ? "9DE8B0FF" : "FF614CFF"), SS.Get("aquascapingTankSticker", req, type) + (req > howMany ? "\n" + SS.Get("aquascapingNotMet", type).ColoriseText("FF614CFF") : string.Empty), order, false));
        }
    }

    /// <summary>
    /// The pool argument is not read, so every pool gets the same text.
    /// </summary>
    public static string GetWaterQualityTooltip(SystemPool pool)
    {
        return SS.Get("waterQualityExplanation");
    }

    internal bool IsKreisel()
    {
        return spec.isKreisel;
    }

    internal bool IsRounded()
    {
        return spec.isRounded;
    }

    internal bool IsNoSceneryOK()
    {
        return spec.isNoSceneryOK;
    }

    /// <summary>
    /// Counts, per specId, the group-fed animals still waiting for this item. For food this matches
    /// eats.item, while Feed and TaskFinished compare GetFoodType(). For "supplement" it counts
    /// animals that are due.
    /// </summary>
    internal AutoPrimitiveDictionary<string, int> GetUnfedTypes(string item)
    {
        AutoPrimitiveDictionary<string, int> unfedTypes = new AutoPrimitiveDictionary<string, int>();
        foreach (ObjectData child in o.hosting.GetObjectsHostedOnMe())
        {
            if (item == "supplement")
            {
                if (child.animal != null && child.animal.IsGroupFed() && child.animal.RequiresSupplement() && child.animal.daysUntilNextSupplement <= 0)
                {
                    unfedTypes[child.specId]++;
                }
            }
            else
            {
                if (child.animal != null && child.animal.IsGroupFed() && !child.animal.fed && child.animal.GetAnimalStats().eats != null && child.animal.GetAnimalStats().eats.item == item)
                {
                    unfedTypes[child.specId]++;
                }
            }
        }
        return unfedTypes;
    }

    /// <summary>
    /// Stores the texture and applies it to the sand geometry on the render thread whatever the
    /// water type. The lambda reads the field when it runs.
    /// </summary>
    internal void SetSandTexture(string setSandTexture)
    {
        sandTexture = setSandTexture;
        RenderThread.Do(() => o.GetVisualObject().SetDynamicPropertiesIfGeometryNameSatisfies(s => s == "sand_edge" || s == "sand_surface", 0, sandTexture, null, 0f));
    }

    /// <summary>
    /// Freshwater tanks get the freshwater sand texture. Any other water uses the stored
    /// sandTexture.
    /// </summary>
    void EditVisualObject(VisualObject vo)
    {
        // The water type is read from the system at every call, so the result follows the pool's
        // current type and not any stored value.
        if (o.model.systemManager.GetWaterType(o) == "freshwater")
        {
            vo.SetDynamicPropertiesIfGeometryNameSatisfies(s => s == "sand_edge" || s == "sand_surface", 0, "freshwaterSand", null, 0f);
        }
        else
        {
            vo.SetDynamicPropertiesIfGeometryNameSatisfies(s => s == "sand_edge" || s == "sand_surface", 0, sandTexture, null, 0f);
        }
    }

    /// <summary>
    /// Hosting check for land. Children without occupiesLand pass straight away. Otherwise the tank
    /// refuses when the child's land plus hosted usage is over capacity. Example: capacity 10 with
    /// 8 used refuses a child of 3.
    /// </summary>
    string CheckLandFull(ObjectSpec childSpec, ObjectData existingObject, Coord offset)
    {
        AnimalStats stats;
        if (existingObject != null)
        {
            stats = existingObject.Get<AnimalStats>(Events.GetAnimalStats);
        }
        else
        {
            stats = childSpec.Get<AnimalStats>(EventsSpec.GetAnimalStats);
        }
        int sizeToConsider = stats == null || stats.occupiesLand == null ? 0 : stats.occupiesLand.value;
        if (sizeToConsider == 0)
        {
            return null;
        }
        int total = o.hosting.GetObjectsHostedOnMe().Sum(child =>
        {
            AnimalStats childStats = child.Get<AnimalStats>(Events.GetAnimalStats);
            if (childStats != null && childStats.occupiesLand != null)
            {
                return childStats.occupiesLand.value;
            }
            return 0;
        });

        if (spec.GetLandCapacity(o.model) < sizeToConsider + total)
        {
            return SS.Get("tankLandIsFull");
        }

        return null;
    }

    /// <summary>
    /// A guest gets the feeding bonus once for each modified id. The id is recorded in seen.unique,
    /// so watching a later feed adds nothing.
    /// </summary>
    void AddPrestigeData(List<PrestigeData> list, ObjectData guest)
    {
        SeenHistory seen = guest.guest.seen;
        if (spec.bonusPrestigeWhileFeeding != 0 && currentlyFeeding && !seen.unique.ContainsKey(o.GetModifiedId()))
        {
            list.Add(new PrestigeData(spec.bonusPrestigeWhileFeeding, SS.Get("watchedFeedingThought", SS.Get(o.GetModifiedId())), o, guest));
            seen.unique[o.GetModifiedId()] = 1;
        }
    }

}
