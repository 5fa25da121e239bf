/*
 * Moves a game object across a grid of integer coordinates, either wandering between path-network
 * sectors or following a Pathfind toward a destination. Update runs every model tick. Once the
 * current step is done (targetVector is zero), it either takes the next coordinate from the active
 * Pathfind or picks a new wandering target, and Move then turns the object toward the step and
 * advances it. Each object holds at most one reserved target coordinate with the pathfinding
 * system, taken and released through ReserveCoord and ManualUnreserveCoord. Arrival, turning and
 * position changes are reported as events on the owning object.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Collections;
using System.Linq;
using Newtonsoft.Json;

public class MoveData : ObjectDataChild
{
    /// <summary>
    /// Per-sector visit tallies keyed by sector uid. Wandering prefers the adjacent sector with the
    /// lowest tally, and arrivals, visits and skipped candidates all raise it.
    /// </summary>
    public AutoPrimitiveDictionary<string, int> sectorVisitCounts;
    public Pathfind currentPathfind;
    public int pauseCount;
    /// <summary>
    /// Multiplier on topSpeed; Create sets it to 1 and UpdateSpeed replaces it.
    /// </summary>
    public float speedFactor;
    MoveSpec spec;
    [JsonIgnoreAttribute]
    public Vector3 targetVector;
    Coord currentCoord;
    [JsonIgnoreAttribute]
    public Coord currentlyReservedCoord;
    [JsonIgnoreAttribute]
    public float topSpeed;
    /// <summary>
    /// Set once the plain walk animation has been sent, so it is not resent every tick. It is
    /// cleared whenever an animation is set or the speed changes.
    /// </summary>
    bool walkAnimationStarted;

    float angleDif; // The shortest angular distance from the current angle to the target angle. Positive or negative, [-180, 180].
    float angleDifAbs; // The absolute value of the shortest angular distance from the current angle to the target angle. [0, 180].
    /// <summary>
    /// True while DoTurn still has more than one turn step left to reach its target angle.
    /// </summary>
    bool turning;

    bool walking;

    /// <summary>
    /// A pending walk to one destination coordinate, or to the best of several access coordinates,
    /// optionally followed by a wait and an event on a destination object. Only the fields needed
    /// to rebuild it are serialized; path, model and destinationObject are recomputed by Init.
    /// </summary>
    public class Pathfind
    {
        public ICollection<CoordAngle> accessCoords;
        public Coord destinationCoord;

        public string eventId;
        public int destinationUID;
        public bool arrived;
        public bool complete;
        public int timer;
        public int angleToFace;
        public int addToFaceAngle;
        public PathFinding.Parameters parameters;
        [JsonIgnoreAttribute]
        public ObjectData destinationObject;
        [JsonIgnoreAttribute]
        public CoordPath path;
        [JsonIgnoreAttribute]
        Model model;

        public Pathfind() { }

        public Pathfind(CoordAngle destinationCoord, PathFinding.Parameters parameters)
        {
            this.destinationCoord = destinationCoord.coord;
            this.angleToFace = destinationCoord.angle + 90 + addToFaceAngle;
            this.parameters = parameters;
        }

        public Pathfind(CoordAngle destinationCoord, ObjectData destinationObject, string eventId, int timer, PathFinding.Parameters parameters, int addToFaceAngle = 0)
        {
            this.destinationCoord = destinationCoord.coord;
            this.destinationObject = destinationObject;
            this.destinationUID = destinationObject.uid;
            this.angleToFace = destinationCoord.angle + 90 + addToFaceAngle;
            this.timer = timer;
            this.eventId = eventId;
            this.parameters = parameters;
            this.addToFaceAngle = addToFaceAngle;
        }

        public Pathfind(ICollection<CoordAngle> accessCoords, ObjectData destinationObject, string eventId, int timer, PathFinding.Parameters parameters, int addToFaceAngle = 0)
        {
            this.accessCoords = accessCoords;
            this.destinationObject = destinationObject;
            this.destinationUID = destinationObject.uid;
            this.timer = timer;
            this.eventId = eventId;
            this.parameters = parameters;
            this.addToFaceAngle = addToFaceAngle;
        }

        /// <summary>
        /// Must run before GetNextTargetCoord or CheckArrived, since it builds path. It leaves
        /// destinationCoord null when no route is found, and callers test that to cancel.
        /// </summary>
        public void Init(Model m, Coord currentCoord)
        {
            model = m;
            // After a load only destinationUID survives serialization, so the object is looked up
            // again.
            if (destinationObject == null && destinationUID != 0)
            {
                destinationObject = m.GetObjectByUID(destinationUID);
            }
            int maxLength;
            // With FirstWithinRange and an object whose attraction range is positive, the search
            // length is that range plus the extra walking allowance. Otherwise the staff pathfind
            // range is used.
            if (parameters.IsFlag(PathFinding.Parameters.FirstWithinRange) && destinationObject != null)
            {
                int attractionRange = destinationObject.Get<int>(Events.GetAttractionRange);
                if (attractionRange > 0)
                {
                    maxLength = attractionRange + Parameters.values.howFarExtraWillGuestWalkToAttraction;
                }
                else
                {
                    maxLength = Parameters.values.maxStaffPathfindRange;
                }
            }
            else
            {
                maxLength = Parameters.values.maxStaffPathfindRange;
            }
            // A fixed destination is tried first. If no path exists it is cleared, so the access
            // coordinates below are tried instead.
            if (destinationCoord != null)
            {
                path = m.pathfinding.GetPathBetween(currentCoord, this.destinationCoord, parameters, maxLength);
                if (path == null)
                {
                    destinationCoord = null;
                }
            }
            if (destinationCoord == null && accessCoords != null)
            {
                foreach (CoordAngle coordAngle in accessCoords)
                {
                    // With RespectReservedCoords, access coordinates already taken are skipped.
                    if ((!parameters.IsFlag(PathFinding.Parameters.RespectReservedCoords)) || !(m.pathfinding.IsTargetCoordTaken(coordAngle.coord)))
                    {
                        CoordPath tempPath = m.pathfinding.GetPathBetween(currentCoord, coordAngle.coord, parameters, maxLength);
                        if (tempPath != null)
                        {
                            // FirstWithinRange takes the first reachable access coordinate in
                            // collection order. Otherwise every one is tried and the shortest path
                            // by GetDistance wins.
                            if (parameters.IsFlag(PathFinding.Parameters.FirstWithinRange))
                            {
                                path = tempPath;
                                angleToFace = coordAngle.angle + 90 + addToFaceAngle;
                                destinationCoord = coordAngle.coord;
                                return;
                            }
                            else
                            if (path == null || path.GetDistance() > tempPath.GetDistance())
                            {
                                path = tempPath;
                                destinationCoord = coordAngle.coord;
                                angleToFace = coordAngle.angle + 90 + addToFaceAngle;
                            }
                        }
                    }
                }
            }
        }

        public Coord GetNextTargetCoord()
        {
            return path.Dequeue();
        }

        /// <summary>
        /// Returns true once the path is used up. After arrival the object first turns to
        /// angleToFace. Only when no turn remains does the timer count down by game speed; at zero
        /// or below, the event fires on the destination object and the owner's pathfind is cleared.
        /// Example: timer 60 at game speed 2 fires on the 30th such tick.
        /// </summary>
        internal bool CheckArrived(ObjectData o)
        {
            if (arrived)
            {
                if (!o.free.move.DoTurnAndAnimate(angleToFace))
                {
                    timer -= ModelThread.GetGameSpeed();
                    if (timer <= 0)
                    {
                        if (destinationObject != null && eventId != null)
                        {
                            destinationObject.Do(eventId, o);
                        }
                        o.free.move.currentPathfind = null;
                    }
                }
                return true;
            }
            if (path.Count == 0)
            {
                arrived = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks that each remaining path coordinate is walkable from the one before it, starting
        /// at the current step's coordinate. It fails at once if the destination object has left
        /// the world.
        /// </summary>
        internal bool IsWalkable(Coord currentTarget)
        {
            if (destinationObject != null && !destinationObject.inGameWorld)
            {
                return false;
            }
            foreach (Coord c in this.path)
            {
                if (!model.pathfinding.IsWalkableBetweenCoords(currentTarget, c))
                {
                    return false;
                }
                currentTarget = c;
            }
            return true;
        }

        internal bool IsInterruptable()
        {
            return this.parameters.IsFlag(PathFinding.Parameters.Interruptable);
        }
    }

#region StateAccess
    public SerializableVector3 sTargetVector // Exists for setting state (post-instantiation).
    {
        get
        {
            return targetVector;
        }
        set
        {
            targetVector = value;
        }
    }
#endregion

    // how much far we move exactly
    float moveSpeedPerUpdate
    {
        get
        {
            // Distance per model tick. For example, topSpeed 0.05, speedFactor 1 and game speed 3
            // move 0.15 units per Update.
            return topSpeed * speedFactor * ModelThread.GetGameSpeed();
        }
    }

    float moveSpeed
    {
        get
        {
            return topSpeed * speedFactor;            
        }
    }

    // To make the feet of the avatar move a bit less funky.
    float animationSpeed
    {
        get
        {
            return topSpeed * speedFactor;
        }
    }

    float turnSpeed;
    float animationTurnSpeed // To make the turn look a bit more fluid.
    {
        get
        {
            // turnSpeed already includes game speed through moveSpeedPerUpdate, so dividing by it
            // gives an animation turn rate that does not change with game speed.
            return turnSpeed * .75f / ModelThread.GetGameSpeed();
        }
    }

    Vector3 move;

    Vector3 position
    {
        get
        {
            return o.free.position;
        }
        set
        {
            o.free.position = value;
        }
    }

    float positionY
    {
        set
        {
            o.free.position.y = value;
        }
    }

    float angle
    {
        get
        {
            return o.free.angle;
        }
        set
        {
            o.free.angle = value;
        }
    }
    
    /// <summary>
    /// spec must be cached here because Create and Load read its speed.
    /// </summary>
    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.Load, Load);
        o.RegisterDo(this, Events.PostInit, PostInit);
        o.RegisterDo(this, Events.Create, Create);
        o.OnUpdate += Update;
        o.model.AddUpdateObject(o);
        o.RegisterDo(this, Events.SectorMapUpdated, SectorMapUpdated);
        o.RegisterDo<Coord,int>(this, Events.PlaceAtCoordWithAngle, PlaceAtCoordWithAngle);
        o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
        o.RegisterDo<float>(this, Events.UpdateSpeed, UpdateSpeed);
        o.RegisterDo<AnimationData>(this, Events.AnimationHasBeenSet, AnimationHasBeenSet);
        spec = o.GetSpec().free.move;
    }

    private void Create()
    {
        this.speedFactor = 1f;
        this.topSpeed = spec.speed;
    }

    /// <summary>
    /// Does nothing while the object is hosted by another. Otherwise it drops any step, reserves
    /// the current spot and starts fresh visit tallies: 1 for the sector of c, and 10 for every
    /// sector at the entrance's walkable coordinates, so wandering avoids the entrance.
    /// </summary>
    public void PlaceAtCoordWithAngle(Coord c, int angle)
    {
        if (o.hosting.hostObject != null)
        {
            return;
        }
        targetVector = Vector3.zero;
        ReserveExplorerTargetCoords();
        sectorVisitCounts = new AutoPrimitiveDictionary<string, int>();
        Sector s = o.model.pathfinding.GetSectorForCoord(c);
        if (s != null)
        {
            sectorVisitCounts[s.uid] = 1;
        }
        foreach (Coord entranceEdgeCoord in o.model.GetObjectByTag("entrance").entrance.CycleAllWalkableCoords())
        {
            Sector entranceSector = o.model.pathfinding.GetSectorForCoord(entranceEdgeCoord);
            if (entranceSector != null)
            {
                sectorVisitCounts[entranceSector.uid] = 10;
            }
            else {
                Debug.LogError("Error: Null sector returned from GetSectorForCoord. Sector map null? " + (o.model.pathfinding.sectorMap == null));
            }
        }
    }

    /// <summary>
    /// The path is not serialized, so a saved pathfind is rebuilt from the current position. If no
    /// route exists now, the pathfind is dropped.
    /// </summary>
    void PostInit()
    {
        if (currentPathfind != null)
        {
            currentPathfind.Init(o.model, new Coord(position));
            if (currentPathfind.destinationCoord == null)
            {
                Debug.LogWarning("No route to target destination on load, cancelling pathfind");
                currentPathfind = null;
                return;
            }
            ReserveCoord(currentPathfind.destinationCoord);
        }
    }

    void Load()
    {
        this.topSpeed = spec.speed;
        if (o.inGameWorld)
           ReserveExplorerTargetCoords();
    }

    /// <summary>
    /// The early returns are ordered. Outside the world nothing happens. While hosted, the pause is
    /// cleared. While dashing or paused, no movement happens, and the pause counts down by game
    /// speed.
    /// </summary>
    void Update()
    {
        if (!o.inGameWorld)
        {
            return;
        }
        if (this.o.hosting.hostObject != null)
        {
            pauseCount = 0;
            return;
        }
        if (o.free.IsDashing())
        {
            return;
        }
        if (pauseCount > 0)
        {
            pauseCount -= ModelThread.GetGameSpeed();
            return;
        }
        if(this.currentPathfind != null)
        {
            // A step has ended. Interruptable pathfinds announce FinishedMove at every coordinate
            // along the way. The next coordinate is taken without reserving it, since the
            // destination is already reserved.
            if (targetVector == Vector3.zero)
            {
                if (currentPathfind.IsInterruptable())
                {
                    o.Do(Events.FinishedMove);
                }
                if (currentPathfind.CheckArrived(o))
                {
                    o.Do<Vector3>( Events.ViewPositionUpdated, position);
                    return;
                }
                Coord targetCoord = currentPathfind.GetNextTargetCoord();
                SetTargetCoord(targetCoord, false);
                Move();
            }
            else
            {
                Move();
            }
        }
        else if(targetVector == Vector3.zero)
        {
            o.Do(Events.FinishedMove);
            // The null checks are repeated after each emitted event, so if currentPathfind has
            // been set by then, no wandering target is chosen.
            if (currentPathfind == null)
            {
                if (this.currentCoord != null)
                {
                    o.model.interaction.EmitToAllListenersAtCoord(currentCoord, Events.ObjectEntered, o);
                }
                if (currentPathfind == null)
                {
                    ChooseNewExplorerTarget();
                }
            }
        }
        else
        {
            Move();
        }
    }

    /// <summary>
    /// When coming from wandering, the wandering reservation is released and the current sector's
    /// tally is raised. The new pathfind is built from the current position. On failure it is
    /// cleared, the end of the current step is reserved again, and false is returned, leaving that
    /// step running. On success the destination is reserved and targetVector is zeroed, so the next
    /// Update starts on the path.
    /// </summary>
    public bool PathfindTo(Pathfind pathfindTo)
    {
        if (currentPathfind == null)
        {
            ManualUnreserveCoord();
            if (currentCoord != null)
            {
                Sector s = o.model.pathfinding.GetSectorForCoord(currentCoord);
                if (s != null)
                {
                    sectorVisitCounts[s.uid]++;
                }
            }
        }
        currentPathfind = pathfindTo;
        currentPathfind.Init(o.model, new Coord(position));
        if (currentPathfind.destinationCoord == null)
        {
            currentPathfind = null;
            ReserveCoord(new Coord(position + targetVector));
            return false;
        }
        ReserveCoord(currentPathfind.destinationCoord);
        targetVector = Vector3.zero;
        return true;
    }

    /// <summary>
    /// Picks the adjacent sector with the lowest score (tally minus adjacency value), then a random
    /// free coordinate in it. Example: A with tally 3 and value 1 scores 2, and B with tally 5 and
    /// value 4 scores 1, so B is chosen. Since 1 is above zero, the start sector's tally also gains
    /// 2.
    /// </summary>
    void ChooseNewExplorerTarget(bool ignoreZones = false)
    {
        Coord posCoord = new Coord(position);
        Sector startSector = o.model.pathfinding.GetSectorForCoord(posCoord);

        // Off the sector network there is no target, so only the dash check runs.
        if (startSector == null)
        {
            o.free.DoDashCheck();
            return; // Cannot do anything if we're off the path network.
        }
        Sector target;
        // See if zone is respectable
        Zone zone = null;
        // Staff keep to their zone unless ignoreZones is set, which the retry below uses.
        if (o.staff != null && !ignoreZones)
        {
            zone = o.staff.GetZone();
        }
        if (startSector.adjacents.Count == 0)
        {
            target = startSector;
        }
        else
        {
            List<Sector> leastVisitedSectors = new List<Sector>();
            int leastVisitedCount = 0; // To stop Visual Studio complaining.
            foreach (Sector sector in startSector.adjacents.Keys)
            {
                // Staff-only connections are open only to staff, and non-explorable sectors are
                // never candidates.
                if ((o.staff != null || startSector.connectionBySector[sector] != Sector.ConnectionType.StaffOnly) && (!sector.nonExplorable))
                {
                    // A sector without a free coordinate is not a candidate, but its tally still
                    // rises.
                    if (sector.GetUnreservedRandomCoord(o.model, zone) == null)
                    {
                        sectorVisitCounts[sector.uid]++;
                    }
                    else
                    {
                        int newValue = sectorVisitCounts[sector.uid] - startSector.adjacents[sector];
                        // The Count check lets the first candidate set the minimum whatever its
                        // score. Equal scores are collected, and one is picked at random.
                        if (newValue < leastVisitedCount || leastVisitedSectors.Count == 0)
                        {
                            leastVisitedSectors.Clear();
                            leastVisitedSectors.Add(sector);
                            leastVisitedCount = newValue;
                        }
                        else
                        if (newValue == leastVisitedCount)
                        {
                            leastVisitedSectors.Add(sector);
                        }
                        sectorVisitCounts[sector.uid] ++;
                    }
                }
            }
            if (leastVisitedSectors.Count == 0)
            {
                target = startSector;
            }
            else
            {
                if (leastVisitedCount > 0)
                {
                    sectorVisitCounts[startSector.uid] += 2; // Encourages the peep to go somewhere else.
                }
                target = leastVisitedSectors[o.model.RandomRange(0, leastVisitedSectors.Count)];
            }
        }
        Coord unreservedCoord = target.GetUnreservedRandomCoord(o.model, zone);
        // With no free coordinate, a limited zone sends the object to some walkable coordinate in
        // the zone. If it is already there it pauses, and if no route exists it retries with zones
        // ignored. In every other case it pauses.
        if (unreservedCoord == null)
        {
            if (zone != null && !zone.IsEverywhere())
            {
                Coord walkableCoordInZone = zone.GetWalkableCoord(o.model);
                if (walkableCoordInZone != null)
                {
                    if (walkableCoordInZone == currentCoord)
                    {
                        StartPause();
                    }
                    else
                    {
                        if (!PathfindTo(new Pathfind(new CoordAngle(walkableCoordInZone, 0), PathFinding.Parameters.Interruptable)))
                        {
                            ChooseNewExplorerTarget(true);
                        }
                    }
                    return;
                }
            }
            StartPause();
        }
        else
        {
            SetTargetCoord(unreservedCoord, true);
        }
    }

    void Move()
    {
        // Atan2(x, z) in degrees gives the heading, with 0 along +z and 90 along +x.
        DoTurn(Mathf.Rad2Deg * Mathf.Atan2(targetVector.x, targetVector.z)); // This may let the sub-already-turned angle dif variables to be stale, but they are set again in DoTurn anyway.
        // Walking starts only when the heading is within the start-walk angle, and speed falls
        // linearly with the remaining angle. With a start-walk angle of 40 and 10 degrees left,
        // speed is three quarters. A zero start-walk angle skips the division.
        if (angleDifAbs <= SingletonPrefab<Backbone>.instance.store.parameters.moveSpecStartWalkAngle)
        {
            move = targetVector.normalized * moveSpeedPerUpdate * (SingletonPrefab<Backbone>.instance.store.parameters.moveSpecStartWalkAngle == 0f ? 1f : 1f - angleDifAbs / SingletonPrefab<Backbone>.instance.store.parameters.moveSpecStartWalkAngle);

            // When the rest of the step is shorter than this tick's move, the object lands exactly
            // on the target, ends the step and raises the sector tally.
            if (targetVector.magnitude < move.magnitude)
            {
                move = targetVector;
                targetVector = Vector3.zero;
                Sector s = o.model.pathfinding.GetSectorForCoord(currentCoord);
                if (s != null)
                {
                    sectorVisitCounts[s.uid]++;
                }
                walking = false;
            }
            else
            {
                targetVector -= move;
                walking = true;
            }

            position += move;
            // Height is reset to the terrain after each move.
            positionY = o.model.GetHeight(position);
            o.Do<Vector3>(Events.ViewPositionUpdated, position);
        }
        else
        {
            walking = false;
        }

        if (walking)
        {
            if (!turning)
            {
                if (!walkAnimationStarted)
                {
                    this.o.Do<AnimationData>(Events.SetAnimation, AnimationData.Create("move").Speed(animationSpeed).IsMovement());
                    walkAnimationStarted = true;
                }
            }
            else
            {
                // While turning, the walk animation is resent every tick, with its turn blend
                // weighted by how much of the start-walk angle is left.
                this.o.Do<AnimationData>(Events.SetAnimation, AnimationData.Create("move").ManualBlend(Mathf.Sign(this.angleDif) > 0f ? "turnRight" : "turnLeft", Mathf.Clamp01(angleDifAbs / SingletonPrefab<Backbone>.instance.store.parameters.moveSpecStartWalkAngle), animationTurnSpeed).Speed(animationSpeed).IsMovement()); // The Speed part lets us decouple the actual plane movement speed (which is in absolute game speed) to the animation speed (which is ideally framerate independant).
            }
        }
        else
        {
            DoTurnAnimationIfAppropriate();
        }

        // The coordinate is the position rounded on x and z. On each change, ObjectEntered goes to
        // the new coordinate and, when there was a previous one, ObjectCrossed goes to the edge
        // between them.
        int iPositionX = Mathf.RoundToInt(position.x);
        int iPositionZ = Mathf.RoundToInt(position.z);
        if (this.currentCoord == null || this.currentCoord.m != iPositionX || this.currentCoord.n != iPositionZ)
        {
            Coord prevCoord = this.currentCoord;
            this.currentCoord = new Coord(iPositionX, iPositionZ);
            o.model.interaction.EmitToAllListenersAtCoord(this.currentCoord, Events.ObjectEntered, o);
            if (prevCoord != null)
            {
                o.model.interaction.EmitToAllListenersAtEdge(prevCoord, this.currentCoord, Events.ObjectCrossed, o);
            }
        }
    }

    void DoTurnAnimationIfAppropriate() // For when we're turning, but not walking.
    {
        if (turning)
        {
            this.o.Do<AnimationData>(Events.SetAnimation, AnimationData.Create("move").ManualBlend(Mathf.Sign(this.angleDif) > 0f ? "turnRight" : "turnLeft", 1f, animationTurnSpeed).Speed(animationSpeed).IsMovement());
        }
    }

    /// <summary>
    /// Returns true while a turn is still under way; CheckArrived waits on this.
    /// </summary>
    bool DoTurnAndAnimate(float targetAngle)
    {
        DoTurn(targetAngle);
        DoTurnAnimationIfAppropriate();
        return turning;
    }

    /// <summary>
    /// Turns by at most turnSpeed per call, and turnSpeed scales with the move speed per tick.
    /// Example: angle 10, target 100 and turnSpeed 20 give 30, and turning stays true. Once the
    /// difference is under 20, the angle snaps to the target. angle itself is not wrapped;
    /// DeltaAngle handles any range.
    /// </summary>
    void DoTurn(float targetAngle)
    {
        this.angleDif = Mathf.DeltaAngle(angle, targetAngle);
        this.angleDifAbs = Mathf.Abs(this.angleDif);
        turnSpeed = SingletonPrefab<Backbone>.instance.store.parameters.moveSpecTurnSpeed * moveSpeedPerUpdate;
        if (angleDifAbs < turnSpeed)
        {
            angle = targetAngle;
        angleDif = 0f;
        angleDifAbs = 0f;

            turning = false;
            this.o.Do(Events.ViewAngleUpdated, Mathf.RoundToInt(angle));
        }
        else
        {
            if (!turning)
            {
                this.turning = true;
            }
            angle += Mathf.Sign(angleDif) * turnSpeed;
            this.o.Do(Events.ViewAngleUpdated, Mathf.RoundToInt(angle));
        }
    }

    /// <summary>
    /// Only wandering reserves its step end here, because a pathfind holds its destination instead.
    /// currentCoord is reset to the present position either way.
    /// </summary>
    void ReserveExplorerTargetCoords()
    {
        if (currentPathfind == null)
        {
            ReserveCoord(new Coord(position + targetVector));
        }
        currentCoord = new Coord(position);
    }

    /// <summary>
    /// Keeps one reservation per object by releasing the previous one first.
    /// </summary>
    void ReserveCoord(Coord coord)
    {
        ManualUnreserveCoord();
        o.model.pathfinding.ReserveTargetCoord(coord,o);
        currentlyReservedCoord = coord;
    }

    void ManualUnreserveCoord()
    {
        if (this.currentlyReservedCoord != null)
        {
            o.model.pathfinding.UnreserveTargetCoord(currentlyReservedCoord, o);
            currentlyReservedCoord = null;
        }
    }

    public void SetTargetCoord(Coord targetCoord, bool reserveCoord)
    {
        // The position is flattened to y 0, so terrain height does not enter the step vector.
        this.targetVector = targetCoord.ToVector() - position.WithY(0f);
        if (reserveCoord)
        {
            ReserveCoord(new Coord(position + targetVector));
        }
    }

    void SectorMapUpdated()
    {
        if (o.inGameWorld && o.hosting.hostObject == null)
        {
            CheckTargetIsWalkable();
        }
    }

    /// <summary>
    /// After a sector map change, a pathfind is cancelled if the current step or any later path
    /// step is no longer walkable. A wandering step is only dropped, and Update then chooses again.
    /// </summary>
    void CheckTargetIsWalkable()
    {
        if (currentPathfind != null)
        {
            // currentCoord can be null after LiftOutOfWalkSpaceTemporarily.
            if (currentCoord == null)
            {
                currentCoord = new Coord(position);
            }
            Coord targetCoord = new Coord(position + targetVector);
            if (!o.model.pathfinding.IsWalkableBetweenCoords(new Coord(position),targetCoord) || !currentPathfind.IsWalkable(targetCoord))
            {
                ManualUnreserveCoord();
                currentPathfind = null;
                targetVector = Vector3.zero;
            }
        }
        else
        {
            if (!o.model.pathfinding.IsWalkableBetweenCoords(new Coord(position),new Coord(position + targetVector)))
            {
                ManualUnreserveCoord();
                targetVector = Vector3.zero;
            }
        }
    }

    void StartPause()
    {
        this.o.Do<AnimationData>(Events.SetAnimation, AnimationData.Create("static"));
        // 60 ticks, counted down by game speed in Update.
        this.SetPause(60);
    }

    public void SetPause(int ticks) {
        this.pauseCount = ticks;
    }

    public float GetAdjustedSpeed()
    {
        return moveSpeed;
    }

    /// <summary>
    /// Clearing currentCoord makes the next Move emit ObjectEntered wherever the object is, with no
    /// crossing from the old coordinate.
    /// </summary>
    internal void LiftOutOfWalkSpaceTemporarily()
    {
        this.ManualUnreserveCoord();
        currentCoord = null;
    }

    private void RemovedFromGameWorld()
    {
        this.ManualUnreserveCoord();
        this.currentPathfind = null;
    }

    private void AnimationHasBeenSet(AnimationData ad)
    {
        this.walkAnimationStarted = false;
    }

    /// <summary>
    /// Resetting the flag makes the next straight walk resend the animation at the new speed.
    /// </summary>
    private void UpdateSpeed(float newSpeed)
    {
        this.speedFactor = newSpeed;
        this.walkAnimationStarted = false;
    }
}
