/*
 * A podium where a staff member gives scheduled talks that raise the podium's point values.
 * UpdateTask registers a GiveTalk task once the day counter reaches zero and the talk hour has
 * passed. GiveTalk attaches the staff member, and then each Update advances timer through walk-in,
 * turn and talk phases. CachePointGeneratorValues sets the stats from the talk type and the staff
 * member's skill, and Leave zeroes them, completes the task and schedules the next talk. Guests
 * gain prestige at most once per talk id, and talk choices come from tanks within range.
 */
using System;

using System.Collections.Generic;
using UnityEngine;

public class PodiumData : ObjectDataChild
{
    /// <summary>
    /// −1 means no talk is running; otherwise it counts game-speed ticks since GiveTalk.
    /// </summary>
    public int timer;
    public bool startedTalk;
    /// <summary>
    /// 0 means no staff member is assigned; person is looked up again from this value after
    /// loading.
    /// </summary>
    public int personUID;
    public Coord originalPosition;
    public int talkPeriod;
    public TalkData talkType;
    public int talkHour;
    /// <summary>
    /// Counts down through HomeTime; a talk can be scheduled only when it is 0.
    /// </summary>
    public int daysUntilNextTalk;
    public int daysBetweenTalks;
    PodiumSpec spec;
    Vector3 walkToPosition;
    ObjectData person;
    float speed;
    float turnSpeed;
    int walkPeriod;
    int turnPeriod;
    float skillMultiplier;
    AnimalStats stats;
    [NonSerialized]
    bool taskActive;

    /// <summary>
    /// AquariumInfo (prestige 4) is always offered and is the fallback talk; AquariumMaintenance
    /// (science 50) is offered when a tank is in range.
    /// </summary>
    private static TalkData AquariumInfo = new TalkData() { name = "aquariumInfo", pvs = new PointValueSet( 0, 0, 4 ) };
    private static TalkData AquariumMaintenance = new TalkData() { name = "aquariumMaintenance", pvs = new PointValueSet( 0, 50, 0 ) };


    public override void RegisterCallbacks() {
        o.RegisterDo( this, Events.Create, Create );
        o.RegisterDo( this, Events.Init, Init );
        o.RegisterDo( this, Events.Load, Load );
        o.RegisterDo( this, Events.PostLoad, PostLoad );
        o.OnUpdate += Update;
        // Adds the object to the model's update list so that Update runs.
        o.model.AddUpdateObject( o );

        o.RegisterGet<AnimalStats>( this, Events.GetAnimalStats, GetAnimalStats );

        o.RegisterDo<ObjectData>( this, Events.GiveTalk, GiveTalk );
        o.RegisterDo( this, Events.AddedToGameWorld, AddedToGameWorld );
        o.RegisterDo( this, Events.RemovedFromGameWorld, RemovedFromGameWorld );
        o.RegisterGet<float>( this, Events.GetBubbleAddHeight, GetBubbleAddHeight );
        o.RegisterDo<List<PrestigeData>,ObjectData>( this, Events.AddPrestigeData, AddPrestigeData );
        o.RegisterGet<int>( this, Events.GetViewPeriod, GetViewPeriod );
        o.RegisterGet<float>( this, Events.GetViewPercentage, GetViewPercentage );
        o.RegisterDo( this, Events.HomeTime, HomeTime );
        spec = o.GetSpec().podium;
    }

    void Create() {
        SetupStats();
        talkType = AquariumInfo;
    }

    void Init() {
        // Lets the point generator turn away guests who have already heard the current talk.
        if (o.pointGenerator != null)
            o.pointGenerator.OtherAttractedChecks += IsAttractedByMe;
    }

    void Update() {
        DoTalkUpdate();
        UpdateTask();
    }

    void Load() {
        // walkToPosition must be cached before CachePerson, because walkPeriod is derived from the
        // distance to it.
        CacheWalkToPosition();
        CachePerson();
        SetupStats();
        UpdateHeightMap();

        // A talk already under way when saved gets its skill-scaled point values back.
        if (startedTalk)
            CachePointGeneratorValues();
    }

    void PostLoad() {
        UpdateTask();
    }

    void SetupStats() {
        stats = new AnimalStats();
        stats.ecology = new AnimalStats.EcologyValue();
        stats.science = new AnimalStats.ScienceValue();
        // The stats load from the spec and then ecology, science and prestige are zeroed, so they
        // stay 0 until a talk sets them.
        stats.Load( o.GetSpec(), 0 );
        stats.ecology.value = 0;
        stats.science.value = 0;
        stats.prestige.value = 0;
        stats.UpdateBasicPoints();
        o.pointGenerator.UpdatePointValue();
    }

    void AddedToGameWorld() {
        UpdateTask();
        CacheWalkToPosition();
        UpdateHeightMap();

        // The stored talk may refer to a tank or animal that is no longer in range, so it falls
        // back to AquariumInfo.
        if (!GetAvailableTalks().Contains( talkType ))
            talkType = AquariumInfo;

        timer = -1;
        daysUntilNextTalk = 0;
    }

    void CacheWalkToPosition() {
        // Example: spec center (1,0,0) at angle 90 rotates to (0,0,−1), which is then offset by
        // the podium position.
        walkToPosition = Quaternion.Euler( 0, o.Get<int>( Events.GetAngle ), 0 ) * o.Get<Vector3>( Events.GetCenter ) + o.Get<Vector3>( Events.GetPosition );
    }

    void UpdateTask() {
        if (IsTimeForTalk()) {
            // This runs on every Update, so RegisterTask is called on each tick while
            // IsTimeForTalk holds.
            o.model.tasking.RegisterTask( new Tasking.Task( o, Events.GiveTalk, "talking", Events.GiveTalk, "50_mic_headset" ) );
        }
    }
    
    void UpdateHeightMap() {
        o.model.SetHeight( o.Get<Coord>( Events.GetPositionCoord ), 1 );
    }

    void GiveTalk(ObjectData taskfinder) {
        if (!GetAvailableTalks().Contains( talkType ))
            talkType = AquariumInfo;

        // 20 × 60 = 1200 ticks of talk after the walk-in and turn.
        talkPeriod = 20*60;
        timer = 0;
        startedTalk = false;
        personUID = taskfinder.uid;
        originalPosition = taskfinder.Get<Coord>( Events.GetPositionCoord );
        // Runs after originalPosition is set, because walkPeriod is measured from it.
        CachePerson();
        taskfinder.Do<ObjectData>( Events.AttachToHost, o );
        taskfinder.free.move.LiftOutOfWalkSpaceTemporarily();
    }

    void HomeTime() {
        // Counts down once per call and stops at 0.
        daysUntilNextTalk = Mathf.Max( daysUntilNextTalk - 1, 0 );
    }

    bool IsTimeForTalk() {
        // Example: talkHour 14 is due once the day's tick reaches 14 × TicksInHour, provided
        // daysUntilNextTalk is 0.
        return daysUntilNextTalk == 0 && !(o.model.dateAndTimeData.dayTick.timeTickNumber < talkHour * DateAndTimeData.TicksInHour);
    }

    AnimalStats GetAnimalStats() {
        return stats;
    }

    void DoTalkUpdate() {
        if (personUID != 0 && person != null && timer != -1) {
            // A staff member whose task was cleared elsewhere ends the talk early.
            if (person.taskfinder.currentTask == null) {
                Leave();
                return;
            }

            // Example: with walkPeriod 40, turnPeriod 10 and talkPeriod 1200, the staff member
            // walks until tick 39, turns until tick 49, starts talking at 50 and leaves at 1250.
            timer+=ModelThread.GetGameSpeed();
            if (timer > 0 && timer < walkPeriod) {
                WalkIn( (float)timer / (float)walkPeriod );
                return;
            }

            if (timer > 0 && timer < walkPeriod + turnPeriod) {
                person.free.SetPosition( walkToPosition.SetY( 0.15f ) );
                Turn((float)(timer - walkPeriod) / (float)turnPeriod);
                return;
            }



            // The leave check comes before the start check, so a timer past the end never starts a
            // talk.
            if (timer >= talkPeriod + walkPeriod + turnPeriod) {
                Leave();
                return;
            }
            if (timer >= walkPeriod + turnPeriod && !startedTalk) {
                person.free.SetAngle( Utility.Mod( Mathf.RoundToInt( (float)( o.Get<int>( Events.GetAngle ) + spec.talkAngle)), 360 ) );
                // The staff member is given a talk animation task lasting talkPeriod, and the
                // points are set once through startedTalk.
                person.Do<string,int,int,string>( Events.StartTask, FBXSpec.TalkAnimation, talkPeriod, -1, "talking" );
                CachePointGeneratorValues();
                startedTalk = true;
            }

        }
    }

    void Turn( float v ) {
        person.Do<AnimationData>( Events.SetAnimation, AnimationData.Create("move").ManualBlend( "turnRight", 1, turnSpeed*0.75f ).Speed(speed).IsMovement() );
        // The staff member turns from the talk angle minus 180 at v = 0 to the talk angle at v =
        // 1; for example, podium 0 and talkAngle 0 give −90 before the modulo at v = 0.5.
        person.free.SetAngle( Utility.Mod( Mathf.RoundToInt( o.Get<int>( Events.GetAngle ) + spec.talkAngle - 180 + 180 * v), 360 ) );
        
    }

    void CachePointGeneratorValues() {
        if (person == null) {
            Debug.LogWarning( "Warning: No talking staff inside podium but asked to CachePointGeneratorValues()." );
            return;
        }
        // The multiplier is skill raised to the talk power, times the talk multiplier; for
        // example, skill 2 with power 1 and multiplier 1 gives 2, so AquariumInfo's 4 prestige
        // becomes 8.
        skillMultiplier = Mathf.Pow( person.staff.GetSkillLevel( "talking", 1 ), o.model.gameParameters.GetTalkPower() ) * o.model.gameParameters.GetTalkMultiplier();
        stats.ecology.value = Mathf.RoundToInt( skillMultiplier  * talkType.pvs[PointType.Ecology] );
        stats.science.value = Mathf.RoundToInt( skillMultiplier * talkType.pvs[PointType.Science] );
        stats.prestige.value = Mathf.RoundToInt( skillMultiplier * talkType.pvs[PointType.Prestige] );
        stats.UpdateBasicPoints();
        o.pointGenerator.UpdatePointValue();
    }

    void AddPrestigeData( List<PrestigeData> list, ObjectData guest ) {
        if (person == null)
            return;

        SeenHistory history = guest.guest.seen;
        // Example: prestige 8 at view percentage 0.6 gives 4.8, which rounds to 4, or to 5 when
        // the random roll falls below 0.8.
        float min = ((float)stats.prestige.value) * GetViewPercentage();
        int roundedMin = (int)min + (o.model.RandomRange( 0f, 1f ) < min % 1 ? 1 : 0);
        int uniqueVal;
        string uniqueId = talkType.id;

        string insert = talkType.insert != null ? SS.Get( talkType.name + ".thought", SS.Get(talkType.insert) ) : SS.Get( talkType.name + ".thought");

        // Each guest is rewarded at most once per talk id; a roll of 0 leaves the guest unmarked,
        // so a later talk can still reward them.
        if (!history.unique.TryGetValue( uniqueId, out uniqueVal ) && roundedMin > 0) {
            list.Add( new PrestigeData( roundedMin, SS.Get( skillMultiplier > 1.5f ? "greatTalk" : "okTalk", insert, person.name, o.name ), o, guest ) );
            history.unique[uniqueId] = 1;
        }

    }

    void WalkIn( float t ) {
        person.Do<AnimationData>( Events.SetAnimation, AnimationData.Create("move").Speed(speed).IsMovement() );
        // Moves in a straight line from the staff member's starting coord to the walk-to point,
        // with the height fixed at 0.15.
        Vector3 newPos = Vector3.Lerp( originalPosition.ToVector(), walkToPosition, t ).SetY( 0.15f );
        person.free.SetPosition( newPos );
    }

    void Leave() {
        timer = -1;
        startedTalk = false;
        person.hosting.DetachFromHost();
        person.free.SetPosition( o.Get<Vector3>( Events.GetPosition ).SetY( 0.15f ) );
        person = null;
        personUID = 0;
        originalPosition = null;
        stats.ecology.value = 0;
        stats.science.value = 0;
        stats.prestige.value = 0;
        stats.UpdateBasicPoints();
        o.pointGenerator.UpdatePointValue();
        o.model.tasking.MarkTaskComplete( o, Events.GiveTalk );
        // The next talk waits daysBetweenTalks days, plus one more unless the day's tick is still
        // below talkPeriod.
        daysUntilNextTalk = daysBetweenTalks + (o.model.dateAndTimeData.dayTick.timeTickNumber < talkPeriod ? 0 : 1);
    }

    void CachePerson() {
        if (personUID != 0) {
            person = o.model.GetObjectByUID( personUID );
            if (person != null) {
                speed = person.free.move.GetAdjustedSpeed();
                turnSpeed = Backbone.instance.store.parameters.moveSpecTurnSpeed * speed;
                // Example: a distance of 4 at speed 0.1 gives walkPeriod 40 and turnPeriod 10.
                walkPeriod = Mathf.RoundToInt((walkToPosition - originalPosition.ToVector()).magnitude / speed);
                turnPeriod = Mathf.RoundToInt( 1f / speed );
            } else {
                // A UID that resolves to no object is cleared, so DoTalkUpdate stays idle.
                personUID = 0;
                Debug.LogWarning( "Warning: person UID was not a person" );
            }
        }
    }

    float GetBubbleAddHeight() {
        return 1.82f;
    }

    void RemovedFromGameWorld() {
        // Removal cancels the podium's tasks, zeroes its points and height, and sets a staff
        // member still attached down at the podium's position.
        o.model.tasking.RemoveAllTasksAssociatedWithObject( o );
        stats.ecology.value = 0;
        stats.science.value = 0;
        stats.prestige.value = 0;
        stats.UpdateBasicPoints();
        o.pointGenerator.UpdatePointValue();
        o.model.SetHeight( o.Get<Coord>( Events.GetPositionCoord ), 0 );

        timer = -1;
        startedTalk = false;

        if (person != null) {
            person.hosting.DetachFromHost();
            person.free.SetPosition( o.Get<Vector3>( Events.GetPosition ).SetY( 0.15f ) );
            person = null;
            personUID = 0;
            originalPosition = null;
        }
    }

    int GetViewPeriod() {
        // The number of ticks left in the whole talk; for example, timer 1000 in the 1250-tick
        // case leaves 250, and an idle podium gives 0.
        return timer > -1 ? talkPeriod + walkPeriod + turnPeriod - timer : 0;
    }

    float GetViewPercentage() {
        // Full value until half the talk has passed; any zero period also returns 1, which keeps a
        // zero talkPeriod out of the divisor.
        if (walkPeriod == 0 || turnPeriod == 0 || talkPeriod == 0 || timer <= walkPeriod + turnPeriod + talkPeriod / 2)
            return 1;

        // The value then falls linearly to 0 at the end; for example, 900 ticks into a 1200-tick
        // talk gives 2 − 1.5 = 0.5.
        return Mathf.Clamp01( 2f - 2f * (timer - walkPeriod - turnPeriod) / talkPeriod );
    }

    internal List<TalkData> GetAvailableTalks() {
        List<TalkData> talks = new List<TalkData>();

        talks.Add( AquariumInfo );
        ObjectData objAtCoord;
        HashSet<ObjectSpec> seenSpecs = new HashSet<ObjectSpec>();
        bool aquariumMaintenanceAdded = false;

        // Searches only the map's 'x' coords within spec.range of the podium; both pooled sets are
        // returned after use.
        HashSet<Coord> freeCoords = o.map.GetCoords( 'x' );
        HashSet<Coord> coords = Coord.GetCoordsWithinRange( freeCoords, o.Get<Coord>( Events.GetPositionCoord ), spec.range );
        freeCoords.ReturnToHashSetPool();

        foreach (Coord coord in coords) {
            objAtCoord = o.model.GetImmobileObjectAtCoord( coord );
            if (objAtCoord != null && objAtCoord.tank != null) {
                // AquariumMaintenance is added once, however many tanks are found.
                if (!aquariumMaintenanceAdded) {
                    talks.Add( AquariumMaintenance );
                    aquariumMaintenanceAdded = true;
                }

                foreach (ObjectData animal in objAtCoord.hosting.GetObjectsHostedOnMe()) {
                    // One animal talk is added per distinct animal spec across all tanks, taking
                    // the first animal of each spec that is found.
                    if (animal.animal != null && !seenSpecs.Contains( animal.GetSpec() ) && IsAnimalWorthyOfTalk(animal)) {
                        talks.Add( new TalkData() { name = "animalTalk", insert = animal.GetModifiedId(), pvs = ConvertAnimalToTalkPoints( animal ) } );
                        seenSpecs.Add( animal.GetSpec() );
                    }
                }

            }


        }

        coords.ReturnToHashSetPool();
        return talks;
    }

    bool IsAnimalWorthyOfTalk( ObjectData animal ) {
        // Every animal qualifies, because this always returns true.
        return true;
    }

    PointValueSet ConvertAnimalToTalkPoints( ObjectData animal ) {
        AnimalStats stats = animal.GetSpec().Get<AnimalStats>( EventsSpec.GetAnimalStatsFullyGrown );
        int ecology = 0;
        int science = 0;
        int prestige = 0;

        // The first matching branch wins and each one scales the fully grown prestige value; for
        // example, prestige 10 gives 12 prestige for prestigeTalk, or 450 ecology, or 450 science.
        if (stats.prestigeTalk != null)
            prestige = Mathf.RoundToInt( stats.prestige.value * 1.2f );
        else if (stats.ecology != null)
            ecology = stats.prestige.value * 45;
        else if (stats.science != null)
            science = stats.prestige.value * 45;

        return new PointValueSet( ecology, science, prestige );
    }

    internal List<DropdownData> GetAvailableTimes() {
        return spec.GetAvailableTimes();
    }

    internal List<DropdownData> GetBetweenDays() {
        return spec.GetBetweenDays();
    }

    internal void SetTalkHour( int number ) {
        talkHour = number;
        // Moving the hour later than the current time drops every task linked to this podium,
        // including a pending GiveTalk.
        if (!IsTimeForTalk()) {
            o.model.tasking.RemoveAllTasksAssociatedWithObject( o );
            return;
        }
        UpdateTask();
    }

    bool IsAttractedByMe(ObjectData o) {
        // The parameter o hides the field o, so in this method o is the guest, including in o.name
        // on the thought.
        if (o == null || o.guest == null || talkType == null )
            return false;
        bool thinksNew = !o.guest.seen.unique.ContainsKey(talkType.id);

        // A guest who has already heard this talk while it is being given gets the "already heard"
        // thought once, tracked by the AlreadyThought key.
        if (!thinksNew && person != null) {
            string alreadyThoughtId = talkType.id + "AlreadyThought";
            if (!o.guest.seen.unique.ContainsKey( alreadyThoughtId )) {
                string insert = talkType.insert != null ? SS.Get( talkType.name + ".thought", SS.Get( talkType.insert ) ) : SS.Get(talkType.name + ".thought");
                o.guest.AddThought(0, SS.Get("alreadyHeardTalk", insert, person.name, o.name));
                o.guest.seen.unique[alreadyThoughtId] = 1;
            }
        }
        return thinksNew;
    }
}
