/*
 * Holds one guest's state: appearance indices rolled at creation, wish lists and visit sets, and
 * five moodlet counters that drain on each update and can send the guest to the exit.
 * RegisterCallbacks wires every handler to the owning object, so it must run before any events
 * arrive. Update drains moodlets only while the guest has no path or is heading out, and only when
 * it is not hosted on another object. Attraction visits turn prestige into points and reset fun,
 * and thoughts go to the player's shared prestige list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public class GuestData : ObjectDataChild {

    /// <summary>
    /// Uids of limit-one-visit attractions already viewed, plus equipment the guest has seen;
    /// CalledToAttraction refuses repeat visits from this set.
    /// </summary>
    public HashSet<int>   attractionsVisitedUID         = new HashSet<int>();
    /// <summary>
    /// Litter uids already met, so each piece of litter can prompt at most one thought.
    /// </summary>
    public HashSet<int>   litterEncountered             = new HashSet<int>();
    /// <summary>
    /// Spec ids the guest refused on price; WantsItem rejects these for good.
    /// </summary>
    public HashSet<string> wontBuy                      = new HashSet<string>();

    public int            gender                        = 0;     // use values 0 and 1
    public int            skin                          = 0;     // use values 0-2
    public int            hair                          = 0;
    public int            head                          = 0;
    public int            upper                         = 0;
    public int            lower                         = 0;
    public int            glasses                       = 0;
    public int            hat                           = 0;
    public int            hairTex                       = 0;
    public int            upperTex                      = 0;
    public int            lowerTex                      = 0;
    public int            glassesTex                    = 0;
    public int            hatTex                        = 0;

    public int            tidyCounter                   = 0;
    public bool           goingToExit                   = false;

    /// <summary>
    /// Countdown per moodlet; a value at or below zero makes that moodlet the current one, and
    /// falling to its entry in MoodletIssueThreshold sends the guest out.
    /// </summary>
    public Dictionary<Moodlet, int> moodlets            = new Dictionary<Moodlet, int>(new MoodletComparer());
    public Moodlet        currentMoodlet                = Moodlet.None;
    /// <summary>
    /// While positive, Update skips moodlet draining and counts this down by game speed instead;
    /// SetViewing sets it.
    /// </summary>
    public int            moodDelay                     = 0;

    /// <summary>
    /// Stays null until Create runs, and ViewedPointGenerator adds prestige to it.
    /// </summary>
    public SeenHistory    seen;



    /// <summary>
    /// Values are distinct powers of two, so they can be combined with | as flags.
    /// </summary>
    public enum Moodlet {
        None = 1,
        fun = 2,
        energy = 4,
        thirst = 8,
        hunger = 16,
        bladder = 32
    };

    /// <summary>
    /// Compares and hashes moodlets by their underlying integer value.
    /// </summary>
    public struct MoodletComparer : IEqualityComparer<Moodlet>
    {
        public bool Equals(Moodlet x, Moodlet y)
        {
            return x == y;
        }

        public int GetHashCode(Moodlet obj)
        {
            return (int)obj;
        }
    }

    public static Dictionary<Moodlet, string> nameByMoodlet = new Dictionary<Moodlet, string>(new MoodletComparer()) {
        {Moodlet.None, "None"},
        {Moodlet.fun, "fun"},
        {Moodlet.energy, "energy"},
        {Moodlet.thirst, "thirst"},
        {Moodlet.hunger, "hunger"},
        {Moodlet.bladder, "bladder"}
    };

    public static Dictionary<string, Moodlet> moodletByName = new Dictionary<string, Moodlet>() {
        {"None", Moodlet.None},
        {"fun", Moodlet.fun},
        {"energy", Moodlet.energy},
        {"thirst", Moodlet.thirst},
        {"hunger", Moodlet.hunger},
        {"bladder", Moodlet.bladder}
    };

    /// <summary>
    /// A moodlet's value may drop this far below zero before the guest leaves; fun leaves at 0, the
    /// others at -1500.
    /// </summary>
    public static Dictionary<Moodlet, int> MoodletIssueThreshold = new Dictionary<Moodlet, int>(new MoodletComparer()) {
        { Moodlet.fun, 0 },
        { Moodlet.energy, -1500 },
        { Moodlet.thirst, -1500 },
        { Moodlet.bladder, -1500 },
        { Moodlet.hunger, -1500}
    };

    public static Dictionary<Moodlet, int> MoodletResetValue = new Dictionary<Moodlet, int>(new MoodletComparer()) {
        {Moodlet.fun, 3000 },
        {Moodlet.energy, 4000 },
        {Moodlet.thirst, 6000 },
        {Moodlet.bladder, 8000 },
        {Moodlet.hunger, 10000}
    };

    /// <summary>
    /// Update drains moodlets in this order, so an earlier one that reaches zero becomes current
    /// before a later one in the same pass.
    /// </summary>
    static Moodlet[] MoodletList = { Moodlet.fun, Moodlet.energy, Moodlet.thirst, Moodlet.bladder, Moodlet.hunger };

    /// <summary>
    /// Countdown between exit pathfinding attempts after one fails.
    /// </summary>
    private int pathfindThrottle = 0;

    public static int LowerFunThreshold = -1000;
    private static int MaxThoughts = 5;

    public override void RegisterCallbacks() {
        o.RegisterDo(this, Events.Init, Init);
        o.RegisterDo(this, Events.Create, Create);

        o.OnUpdate += Update;
        o.model.AddUpdateObject(o);

        o.RegisterDo<ObjectData>(this, Events.CalledToAttraction, CalledToAttraction);
        o.RegisterDo<ObjectData, PointValueSet>(this, Events.ViewedPointGenerator, ViewedPointGenerator);
        o.RegisterDo<VisualObject>(this, Events.EditVisualObject, EditVisualObject);

        o.RegisterDo(this, Events.PreDaySummary, PreDaySummary);

        o.RegisterGet<bool>(this, Events.IsAttractable, IsAttractable);
        o.RegisterDo<ObjectData>(this, Events.ObjectAttachedToMe, ObjectAttachedToMe);

        o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
        o.RegisterDo(this, Events.Remove, Remove);

        o.RegisterDo(this, Events.OnScenarioCreate, OnScenarioCreate);

        o.RegisterGet<ObjectSpec, bool>(this, Events.WantsItem, WantsItem);
    }

    private void Init() { }

    private void OnScenarioCreate() {
        // Same gender rule as Create: parity of the last-name number from the spec's first tag.
        gender = o.model.playerData.GetLastNameNumber(o.GetSpec().tags[0])%2;
    }

    private void Create()
    {
        seen = new SeenHistory();
        gender = o.model.playerData.GetLastNameNumber(o.GetSpec().tags[0]) % 2;
        // The skin range matches the 0-2 values noted on the field; other appearance indices are
        // drawn from 0-100 and resolved by the mesh selector.
        skin = o.model.RandomRange(0, 3);
        hair = o.model.RandomRange(0, 100);
        head = o.model.RandomRange(0, 100);
        upper = o.model.RandomRange(0, 100);
        lower = o.model.RandomRange(0, 100);
        glasses = o.model.RandomRange(0, 100);
        hat = o.model.RandomRange(0, 100);

        hairTex = o.model.RandomRange(0, 100);
        upperTex = o.model.RandomRange(0, 100);
        lowerTex = o.model.RandomRange(0, 100);
        glassesTex = o.model.RandomRange(0, 100);
        hatTex = o.model.RandomRange(0, 100);

        // Fun starts at the configured reset, while the other moodlets start at random values, so
        // guests run low at different times.
        moodlets[Moodlet.fun] = o.model.gameParameters.GetFunReset();
        moodlets[Moodlet.energy] = o.model.RandomRange(4000, 10000);
        moodlets[Moodlet.thirst] = o.model.RandomRange(5000, 16000);
        moodlets[Moodlet.bladder] = o.model.RandomRange(5000, 16000);
        moodlets[Moodlet.hunger] = o.model.RandomRange(5000, 16000);
    }

    private void EditVisualObject(VisualObject vo) {
        FBXSpec.SelectMesh scObj = o.GetSpec().fbx.selectMesh;
        // Texture indices line up with the mesh list in order (hair, head, upper, lower, glasses,
        // hat); the head has no texture field, so its slot is 0.
        scObj.SelectMeshes(vo, new List<int> { gender, skin}, new List<int> { hair, head, upper, lower, glasses, hat }, new List<int> { hairTex, 0, upperTex, lowerTex, glassesTex, hatTex}, o);
    }

    private void Update() {
        if (!o.inGameWorld) { return; }

        // Moodlets drain only while idle or heading out, and not while hosted on another object.
        if ((o.free.move.currentPathfind == null) || goingToExit) {
            if (o.hosting.hostObject==null) {
                if (moodDelay > 0) {
                    moodDelay -= ModelThread.GetGameSpeed();
                } else {
                    foreach (Moodlet moodletType in MoodletList) {
                        // A moodlet joins the game only once the player's rank plus one reaches
                        // the rank it appears at.
                        if (o.model.playerData.resources.rankNumber+1 >= o.model.gameParameters.GetAppearsAtRank(moodletType)) {
                            // Once one moodlet is current, only it keeps draining; the others
                            // freeze until it is cleared.
                            if ((currentMoodlet == moodletType) || (currentMoodlet == Moodlet.None)) {
                                int mood = moodlets[moodletType];
                                mood -= ModelThread.GetGameSpeed();
                                moodlets[moodletType] = mood;
                                // Example: fun at 20 with speed 30 drops to -10, becomes current,
                                // and is already at or below its threshold of 0, so the guest
                                // heads out that same update. Energy instead becomes current at
                                // zero and drains 1500 more before the exit.
                                if (mood <= 0) {
                                    if (currentMoodlet != moodletType) {
                                        currentMoodlet = moodletType;
                                    }
                                    if ((mood <= MoodletIssueThreshold[moodletType]) && !goingToExit) {
                                        HeadToExit(moodletType);
                                    }
                                } else {
                                    // A current moodlet whose value is positive again, such as
                                    // after a reset elsewhere, is released so the others resume
                                    // draining.
                                    if (currentMoodlet == moodletType) {
                                        currentMoodlet = Moodlet.None;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        UseItem();
        // Accumulates game time; EncounteredLitter pushes it back, and on reaching the configured
        // count the guest gains a +1 tidy thought and it restarts.
        tidyCounter += ModelThread.GetGameSpeed();

        if(tidyCounter >= o.model.gameParameters.GetGuestTidyThoughtCount()) {
            AddThought(1, SS.Get("tidyAquarium"));
            tidyCounter = 0;
        }
    }

    internal bool IsMoodletIssue(Moodlet m) {
        return (currentMoodlet == m);
    }

    internal bool IsNoOtherMoodletIssue(Moodlet m)
    {
        return currentMoodlet.ContainsFlag(m | Moodlet.None) || (this.moodlets[currentMoodlet] > MoodletIssueThreshold[currentMoodlet]);
    }

    /// <summary>
    /// Stores the reset value scaled and rounded, for example thirst 6000 at 0.5 gives 3000. It
    /// clears the current moodlet whichever one is reset.
    /// </summary>
    internal void ResetMoodlet(Moodlet moodlet, float multiplier = 1.0f)
    {
        moodlets[moodlet] = Mathf.RoundToInt(MoodletResetValue[moodlet] * multiplier);
        currentMoodlet = Moodlet.None;
    }

    public void HeadToExit(Moodlet m, bool forced=false) {
        // A forced call ignores the throttle. Otherwise attempts happen only when the throttle is
        // at zero, and each call while it is positive counts it down by one.
        if (pathfindThrottle == 0 | forced) {
            ObjectData entrance = o.model.GetObjectByTag("entrance");
            if (o.free.move.PathfindTo(new MoveData.Pathfind(
                    entrance.entrance.GetRandomLeaveCoordAngle(), 
                    entrance, 
                    Events.ObjectLeavingAquarium,
                    timer: 0,
                    parameters: PathFinding.Parameters.AvoidStaffAreas
                    )
            )) {
                // A forced exit leaves goingToExit false, so Update and IsAttractable treat the
                // guest as on an ordinary walk.
                goingToExit = !forced;
            } else if (forced && o.free.move.PathfindTo(new MoveData.Pathfind(
                    entrance.entrance.GetRandomLeaveCoordAngle(),
                    entrance,
                    Events.ObjectLeavingAquarium,
                    timer: 0,
                    parameters: PathFinding.Parameters.None
                    )
            )) {
                goingToExit = false;
            } else {
                // Both attempts failed, so the next 152 unforced calls only count down.
                this.pathfindThrottle = 152;
            }
        } else {
            pathfindThrottle -= 1;
        }
    }

    private bool IsAttractable()
    {
        // Same gate as Update's draining: a guest walking to the exit can still be lured, and
        // CalledToAttraction then clears goingToExit.
        return ((o.free.move.currentPathfind == null) || goingToExit);
    }

    private void CalledToAttraction(ObjectData attractionObject) {
        if (attractionObject.GetSpec().attraction.limit1Visit && attractionsVisitedUID.Contains(attractionObject.uid)) {
            return;
        }

        // Manually reserved attractions pick their own coordinates for this guest, and that path
        // does not avoid staff areas; other attractions use randomised view coords and do avoid
        // them.
        if (attractionObject.GetSpec().attraction.manualReservation) {
            o.free.move.PathfindTo(new MoveData.Pathfind(
                attractionObject.Get<ObjectData, ICollection<CoordAngle>>(Events.GetAttractionCoordAngles, o),
                attractionObject,
                Events.AttractionViewedBy,
                0,
                PathFinding.Parameters.ApproachViewSquare | PathFinding.Parameters.StopAt1StepOrLessToTarget,
                attractionObject.Get<int>(Events.GetAddToFaceAngle)
            ));
        } else {
            o.free.move.PathfindTo(new MoveData.Pathfind(
                attractionObject.map.GetRandomisedViewCoords(),
                attractionObject,
                Events.AttractionViewedBy,
                0,
                PathFinding.Parameters.ApproachViewSquare | PathFinding.Parameters.StopAt1StepOrLessToTarget | PathFinding.Parameters.AvoidStaffAreas,
                attractionObject.Get<int>(Events.GetAddToFaceAngle)
            ));
        }
        goingToExit = false;
    }

    public void SetViewing(int numberOfTicks) {
        o.Do(Events.SetAnimation, AnimationData.Create("static"));
        o.free.move.SetPause(numberOfTicks);
        // The pause and the mood freeze last the same number of ticks, so moodlets do not drain
        // while the guest is viewing.
        moodDelay = numberOfTicks;
    }

    private void ViewedPointGenerator(ObjectData attractionObject, PointValueSet points) {
        if (attractionObject.GetSpec().attraction.limit1Visit) {
            attractionsVisitedUID.Add(attractionObject.uid);
        }

        if (!o.model.gameParameters.noPrestigeGeneration) {
            List<PrestigeData> pData = PrestigeCalculator.GetPrestigeData(attractionObject, this.o);

            int positivePrestige = 0;
            int negativePrestige = 0;

            // Values at or below zero add their size to negativePrestige. For example 3, -2 and 0
            // give positive 3 and negative 2, so seen.prestigeTotal rises by 1 and NegPrestige is
            // set to 2.
            foreach (var pd in pData) {
                if (pd.value <= 0) {
                    negativePrestige -= pd.value;
                } else {
                    positivePrestige += pd.value;
                }

                o.model.playerData.prestigeList.AddThought(pd, createPointBubble: false);
            }

            seen.prestigeTotal += positivePrestige - negativePrestige;
            points[PointType.Prestige] = positivePrestige;
            if (negativePrestige > 0) { points[PointType.NegPrestige] = negativePrestige; }
        }

        // Viewing always refills fun and releases fun as the current moodlet if it was.
        moodlets[Moodlet.fun] = o.model.gameParameters.GetFunReset();
        if ((moodlets[Moodlet.fun] > 0) && (this.currentMoodlet == Moodlet.fun)) { currentMoodlet = Moodlet.None; }
    }

    private void PreDaySummary() {}

    private void UseItem() {
        if (o.hosting.hostObject==null) {
            // Hosted objects are copied into a pooled set before any item is used; the set goes
            // back to the pool at the end, so it must not be kept.
            HashSet<ObjectData> objectsToCheck = HashSetPool<ObjectData>.GetHashSet();

            foreach (ObjectData objectHostedOnJ in o.hosting.GetObjectsHostedOnMe()) {
                objectsToCheck.Add(objectHostedOnJ);
            }

            foreach (var obj in objectsToCheck) {
                if (obj.item != null) {
                    obj.item.UseItem();
                }
            }

            objectsToCheck.ReturnToHashSetPool();
        }
    }

    private void RemovedFromGameWorld() {
        goingToExit = false;
    }

    private void Remove() {
        o.model.playerData.viewRateManager.AddView(o);
    }

    internal string GetMoodletDebugString()
    {
        string result = string.Empty;
        foreach (var moodlet in this.moodlets.Keys)
        {
            result += moodlet.ToString() + " = " + this.moodlets[moodlet].ToString() + "\n";
        }
        result += "Current moodlet: {0}\n".Insert(this.currentMoodlet);
        result += "Going to exit: {0}".Insert(this.goingToExit);
        return result;
    }

    public void AddThought(int prestigeValue, string thought) {
        if (!o.model.gameParameters.noPrestigeGeneration) {
            o.model.playerData.prestigeList.AddThought(new PrestigeData(prestigeValue, thought, null, o), createPointBubble: true);
        }
    }

    internal string GetRecentThoughts() {
        StringBuilder result = new StringBuilder();
        int currentTickBucket = o.model.dateAndTimeData.GetTickBucket();
        // Sorts by age in tick buckets, wrapping past the end of the day. For example, with 100
        // buckets, the current bucket 5 and a thought at 98, the age is 5+100-98=7. At most
        // MaxThoughts are returned, newest first.
        var thoughts = o.model.playerData.prestigeList.GetThoughtsAssociatedWithGuest(o)
            .OrderBy(pd => (currentTickBucket >= pd.tickBucket ? currentTickBucket - pd.tickBucket : currentTickBucket + DateAndTimeData.GetTotalTickBuckets() - pd.tickBucket))
            .Take(MaxThoughts);
        foreach (var thought in thoughts) {
            result.Append(thought.ToString()+"\n");
        }
        return result.ToString();
    }

    internal void EncounteredLitter(ObjectData rubbishObject) {
        // HashSet.Add is false for a uid already seen, so the chance roll happens only on first
        // contact.
        if (this.litterEncountered.Add(rubbishObject.uid) &&
            (this.o.model.RandomRange(0f, 1f) < o.model.gameParameters.GetGuestLitterThoughtChance())) {
            this.AddThought(-1, SS.Get("messyAquarium"));
        }
        // Each encounter delays the tidy thought by 4000, but never below zero.
        tidyCounter = Mathf.Max(0, tidyCounter - 4000);
    }

    internal void ExpensiveOrCheap(float margin, string item) {
        // Below a margin of 1.5, a cheap thought is more likely the lower the margin; for a
        // uniform draw, margin 0.5 gives about a two-in-three chance. From 1.5 up, an expensive
        // thought grows likelier until margin 3 makes it certain.
        if (margin < 1.5) {
            if (o.model.RandomRange(0f, 1.5f) > margin) {
                this.AddThought(1, SS.Get("cheapItem", item));
            }
        } else {
            if (o.model.RandomRange(1.5f, 3f) < margin) {
                this.AddThought(-1, SS.Get("expensiveItem", item));
            }
        }
    }

    internal void NotPayingThatMuchFor(string specId) {
        this.AddThought(-1, SS.Get("notPayingThatMuch", SS.Get(specId)));
        // Recorded so WantsItem never offers this spec to the guest again.
        wontBuy.Add(specId);
    }

    internal void ViewedEquipment(ObjectData equipmentObject) {
        // Counts as visited, so limit-one-visit equipment is not called to again.
        attractionsVisitedUID.Add(equipmentObject.uid);
        if (this.o.model.RandomRange(0, 100) < o.model.gameParameters.GetDontLikeSeeingEquipmentChance()) {
            this.AddThought(-1, SS.Get("dontLikeSeeingEquipment", equipmentObject.name, equipmentObject.uid));
        }
    }

    private bool WantsItem (ObjectSpec itemSpec) {
        if (ItemData.DoesHostHaveItemOfClass(o, itemSpec.item.itemClass) || ItemData.DoesHostHaveItem(o, itemSpec.id) || wontBuy.Contains(itemSpec.id)) {
            return false;
        }

        // Moodlet-boosting items are wanted only while that moodlet is the current one, whatever
        // their gift shop value.
        if (itemSpec.item.boostMoodlet != Moodlet.None) {
            return this.IsMoodletIssue(itemSpec.item.boostMoodlet);
        }

        if (itemSpec.item.giftShopValue > 0) {
            return true;
        }

        return false;
    }

    private void ObjectAttachedToMe(ObjectData child) {
        // Takes out of the game world every other hosted object that has item data and is in the
        // game world, leaving the new child in place.
        foreach (var obj in this.o.hosting.GetObjectsHostedOnMe()) {
            if (obj != child && obj.item != null && obj.inGameWorld) {
                obj.RemoveFromGameWorld();
            }
        }
    }
}
