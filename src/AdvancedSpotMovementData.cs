/*
 * Moves each member of a shoal of contained creatures inside the bounds of its container, one
 * state machine per member. The outer class handles the registered events, builds one shrunken
 * bounds box per container with GenerateAdjustedBounds, and on each DoMovement event steps every
 * member and then checks whether it has drifted into another container's bounds. Each Data
 * instance cycles Paused, Rotating or SpeedingUp, Moving, SlowingDown and back to Paused, or heads
 * for a target point or object and fires an event with its index on arrival. Members keep no
 * position of their own: they read and write o.contained.offset[i] and rotation[i], and report
 * host position plus offset plus wobble as the view position each tick. Init must run before
 * PostAssignToGameScene because it allocates the data array, and until the bounds list is built,
 * paused members wait.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

public class AdvancedSpotMovementData: ObjectDataChild{

    /// <summary>
    /// One entry per bounds yielded by CycleParentBounds, in that order, so the index matches
    /// o.contained.myBoundsNumber. It is cleared and refilled on the model thread after each
    /// SizeUpdated and is not serialized, so it is rebuilt rather than loaded.
    /// </summary>
    [JsonIgnore] public List<Bounds> allAdjustedBounds = new List<Bounds>();
    /// <summary>
    /// Taken off the height of free swimmers' bounds, and half of it is added back to the centre,
    /// so the floor rises by this amount.
    /// </summary>
    private const float SandHeight = 0.18f;
    private AdvancedSpotMovementSpec spec;
    private ContainedSpec containedSpec;
    private Data[] data;
    private GameObject adjustedBoundingBox;
    /// <summary>
    /// Frames in one full sine cycle of the position wobble; each member's per-axis counters start
    /// at a random point in this cycle so the shoal does not wobble in step.
    /// </summary>
    const int WobblePeriod = 600;
    const float WobbleAmplitude = 0.02f;
    /// <summary>
    /// Read by every Data through o.contained.advancedSpotMovement on each tick, so a change
    /// applies on the next frame.
    /// </summary>
    private float wobbleAmplitude = WobbleAmplitude;
    private ObjectData eaten;
    /// <summary>
    /// Gates only DoMovement and FeedAtLocation; targets set by other events are stored but make no
    /// progress while this is false, because DoMovement returns before stepping any member.
    /// </summary>
    private bool movementEnabled = true;

    /// <summary>
    /// The cached specs are read by the handlers below (shoalSize in Init, movement tuning in
    /// Data), so they must be set before any of those events fire.
    /// </summary>
    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.Init, Init);
        o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);
        o.RegisterDo(this, Events.PostUnassignToGameScene, PostUnassignToGameScene);
        o.RegisterDo(this, Events.DoMovement, DoMovement);
        o.RegisterDo(this, Events.SizeUpdated, SizeUpdated);
        o.RegisterDo<int>(this, Events.DoFeedAnimation, DoFeedAnimation);
        o.RegisterDo<ObjectData>(this, Events.EatObjectMovement, EatObjectMovement);
        o.RegisterDo<int>(this, Events.Eat, Eat);
        o.RegisterDo(this, Events.FeedAtLocation, FeedAtLocation);
        o.RegisterDo(this, Events.MoveToCenter, MoveToCenter);
        o.RegisterDo(this, Events.ResetMovement, ResetMovement);
        o.RegisterGet<Bounds, Vector3, Vector3>(this, Events.ContainedGetStarting, ContainedGetStarting);
        o.RegisterDo<Vector3, string>(this, Events.MoveAndDoAtLocation, MoveAndDoAtLocation);
        o.RegisterDo<bool>(this, Events.SetNormalMovementEnabled, SetNormalMovementEnabled);
        spec = o.GetSpec().contained.advancedSpotMovement;
        containedSpec = o.GetSpec().contained;
    }

    /// <summary>
    /// Bounds of the container this object currently sits in. When myBoundsNumber is past the end
    /// of the list, for example before GenerateAdjustedBounds has filled it, an empty Bounds (zero
    /// centre and size) comes back, and Data compares against new Bounds() to wait.
    /// </summary>
    private Bounds adjustedBounds
    {
        get
        {
            if(o.contained.myBoundsNumber >= allAdjustedBounds.Count)
            {
                return new Bounds();
            }
            else
            {
                return allAdjustedBounds[o.contained.myBoundsNumber];
            }
        }
    }

    /// <summary>
    /// Only allocates one Data per shoal slot; their fields stay unset until PostAssignToGameScene
    /// or ResetMovement calls Data.Init.
    /// </summary>
    void Init()
    {
        data = new Data[containedSpec.shoalSize];
        for (int i = 0; i < data.Length; i++)
        {
            data[i] = new Data();
        }
    }

    void PostUnassignToGameScene()
    {
    }

    /// <summary>
    /// Binds each member to its slot index. Data.Init puts it in Paused with no target and a fresh
    /// random wobble phase.
    /// </summary>
    void PostAssignToGameScene()
    {
        for (int i = 0; i < containedSpec.shoalSize; i++)
        {
            data[i].Init(o.contained.offset[i], o.contained.rotation[i], o.model, o, i, spec, this);
        }
    }

    /// <summary>
    /// Same re-initialisation as after assignment, so any pending target point or feed target is
    /// dropped.
    /// </summary>
    void ResetMovement()
    {
        for (int i = 0; i < containedSpec.shoalSize; i++)
        {
            data[i].Init(o.contained.offset[i], o.contained.rotation[i], o.model, o, i, spec, this);
        }
    }

    void SizeUpdated()
    {
        GenerateAdjustedBounds();
    }

    /// <summary>
    /// After each member moves, CheckForNewBounds may call MoveToBounds, which changes
    /// myBoundsNumber and so the adjustedBounds that later members in this same loop see.
    /// </summary>
    void DoMovement()
    {
        if(!movementEnabled)
        {
            return;
        }

        for (int i = 0; i < containedSpec.shoalSize; i++)
        {
            data[i].DoMovement();
            data[i].CheckForNewBounds();
        }
    }

    /// <summary>
    /// Only members with no pending arrival event get a new feed spot, so an eat or go-to order is
    /// not overwritten; each member gets its own random point, and Data.FeedAtLocation can still
    /// refuse it.
    /// </summary>
    void FeedAtLocation()
    {
        if(movementEnabled)
        {
            for (int i = 0; i < containedSpec.shoalSize; i++)
            {
                if (data[i].doAtTarget == null)
                {
                    data[i].FeedAtLocation(GetRandomPosition(), spec.iterations);
                }
            }
        }
    }

    /// <summary>
    /// Only slot 0 moves. The position is compared with o.contained.offset, so it is relative to
    /// the host, and on arrival eventId fires with index 0.
    /// </summary>
    void MoveAndDoAtLocation(Vector3 position, string eventId)
    {
        data[0].GoToLocation(position, eventId);
    }

    /// <summary>
    /// A null event makes each member pause for spec.pauseLength on arrival instead of firing
    /// anything.
    /// </summary>
    void MoveToCenter()
    {
        for (int i = 0; i < containedSpec.shoalSize; i++)
        {
            data[i].GoToLocation(adjustedBounds.center, null);
        }
    }

    internal Data GetData(int i)
    {
        return data[i];
    }

    /// <summary>
    /// Like MoveToCenter but to any host-relative point; each member fires eventName with its own
    /// index when it arrives.
    /// </summary>
    internal void SwimToPosition(Vector3 pos, string eventName)
    {
        for (int i = 0; i < containedSpec.shoalSize; i++)
        {
            data[i].GoToLocation(pos, eventName);
        }
    }

    /// <summary>
    /// Target of the DoFeedAnimation event that Data.FeedAtLocation sets as doAtTarget; the
    /// arriving member passes its own index, which switches it to StartFeed.
    /// </summary>
    private void DoFeedAnimation(int i)
    {
        data[i].StartFeed();
    }

    /// <summary>
    /// The new amplitude applies to every member until ResetWobbleAmplitude restores the default.
    /// </summary>
    internal void SetWobbleAmplitude(int v)
    {
        wobbleAmplitude = v;
    }

    internal void ResetWobbleAmplitude()
    {
        wobbleAmplitude = WobbleAmplitude;
    }

    /// <summary>
    /// Reads how far the model sticks out on the render thread, then rebuilds the list on the model
    /// thread, so allAdjustedBounds is only written there. Each parent bounds is shrunk so the
    /// model stays inside the container when its offset is at an edge; every axis is clamped to at
    /// least 0.1 so small containers still give a usable box.
    /// </summary>
    void GenerateAdjustedBounds()
    {
        RenderThread.Do(() =>
        {
            Vector3 maxStickOut = new Vector3();
            VisualObject vo = o.Get<VisualObject>(Events.GetVisualObject);
            if (vo == null)
            {
                Debug.LogException(new System.Exception("Error: vo is null in AdvancedSpotMovementData.GenerateAdjustedBounds"));
                // Without a visual object the error is logged and a stick-out of 1 per axis is
                // used, so the bounds are still built.
                maxStickOut = new Vector3(1f, 1f, 1f);
            }
            else
            {
                maxStickOut = vo.GetMaxStickOutXZY();
            }

            // Horizontal shrink is the diagonal of the x and z stick-out divided by 1.1: x 0.3 and
            // z 0.4 give 0.5 / 1.1 ≈ 0.455 off the width and depth, about 0.227 per side.
            float maxStickOutXZ = new Vector2(maxStickOut.x, maxStickOut.z).magnitude / 1.1f;
            float maxStickOutY = maxStickOut.y;

            ModelThread.Do(() =>
            {
                allAdjustedBounds.Clear();
                foreach (Bounds aB in o.contained.CycleParentBounds(false))
                {
                    Bounds b = aB;
                    // Ground dwellers: height grows by 1 and the centre drops 0.5, so the top
                    // stays put and the floor goes 1 lower; heights are snapped to sand anyway.
                    if (spec.groundDwelling)
                    {
                        b.size = new Vector3(Mathf.Max(0.1f, b.size.x - maxStickOutXZ), b.size.y + 1.0f, Mathf.Max(0.1f, b.size.z - maxStickOutXZ));
                        b.center = b.center - new Vector3(0f, 0.5f, 0f);
                    }
                    else if (spec.bottomDweller != null)
                    {
                        // Bottom dwellers, with d the scaled floor distance and s the vertical
                        // stick-out: the floor rises by d minus 0.05 and the top drops by s/2.
                        // With d 0.3, s 0.2 and height 2, size becomes 2 − 0.1 − 0.3 + 0.05 = 1.65
                        // and the centre moves up 0.15 − 0.05 − 0.025 = 0.075.
                        b.size = new Vector3(Mathf.Max(0.1f, b.size.x - maxStickOutXZ), Mathf.Max(0.1f, b.size.y - maxStickOutY / 2.0f - ScaleForSize(spec.bottomDweller.distanceFromFloor) + 0.05f), Mathf.Max(0.1f, b.size.z - maxStickOutXZ));
                        b.center = b.center + new Vector3(0, (ScaleForSize(spec.bottomDweller.distanceFromFloor) / 2.0f) - maxStickOutY / 4.0f - 0.025f, 0);
                    }
                    else
                    {
                        // Free swimmers: the floor rises by SandHeight plus half the stick-out and
                        // the top drops by half the stick-out. Height 2 with stick-out 0.4 gives 2
                        // − 0.4 − 0.18 = 1.42, the floor up 0.38 and the top down 0.2.
                        b.size = new Vector3(Mathf.Max(0.1f, b.size.x - maxStickOutXZ), Mathf.Max(0.1f, b.size.y - maxStickOutY - SandHeight), Mathf.Max(0.1f, b.size.z - maxStickOutXZ));
                        b.center = b.center + new Vector3(0f, .09f, 0f);
                    }
                    allAdjustedBounds.Add(b);
                }
            });
        });
    }

	/**
	when inside a visual object (ie when we turn off the VisualObject)
	 */
	internal void DisableFloating() {
    }

    /// <summary>
    /// Base swim speed per frame: size factor times spec.speed times the slowdown the spec gives
    /// for the current bounds.
    /// </summary>
    float GetSpeed()
    {
        return o.animal.GetVolumeSizeFactor() * spec.speed * spec.GetSmallSpaceSlowdown(adjustedBounds, o);
    }

    /// <summary>
    /// A fresh random point inside the current adjusted bounds, as used for each member's feed
    /// spot.
    /// </summary>
    Vector3 GetRandomPosition()
    {
        return ContainedGetStarting(adjustedBounds, o.hosting.hostObject.Get<Vector3>(Events.GetPosition));
    }

    /// <summary>
    /// Also serves the ContainedGetStarting query. Each axis is drawn from the middle half of the
    /// box: min.x 0 and max.x 4 give RandomRange(1, 3). Height is then replaced by the sand height
    /// for ground dwellers, or by the floor plus the scaled floor distance for bottom dwellers.
    /// </summary>
    Vector3 ContainedGetStarting(Bounds b, Vector3 p)
    {
        Vector3 startingRandomPosition = new Vector3
        (
            o.model.RandomRange(0.75f * b.min.x + 0.25f * b.max.x, 0.75f * b.max.x + 0.25f * b.min.x),
            o.model.RandomRange(0.75f * b.min.y + 0.25f * b.max.y, 0.75f * b.max.y + 0.25f * b.min.y),
            o.model.RandomRange(0.75f * b.min.z + 0.25f * b.max.z, 0.75f * b.max.z + 0.25f * b.min.z)
        );

        if (spec.groundDwelling)
        {
            startingRandomPosition.y = o.contained.GetHeightOfSand(startingRandomPosition);
        }
        else if (spec.bottomDweller != null)
        {
            startingRandomPosition.y = b.min.y + ScaleForSize(spec.bottomDweller.distanceFromFloor);
        }

        return startingRandomPosition;
    }

    /// <summary>
    /// Scales a spec length by the creature's volume size factor.
    /// </summary>
    float ScaleForSize(float length)
    {
        return o.animal.GetVolumeSizeFactor() * length;
    }

    /// <summary>
    /// Only slot 0 swims to the eaten object, and only when the bounds allow swimming and the model
    /// is on screen; otherwise EatComplete fires at once. On arrival Data fires Events.Eat with
    /// index 0, which reaches Eat below.
    /// </summary>
    void EatObjectMovement(ObjectData eaten)
	{
		if (spec.AreBoundsBigEnoughToSwim(adjustedBounds, o))
		{
		    Vector3 myPosition = o.Get<Vector3>(Events.GetPosition);
		    VisualObject vo = o.GetVisualObject();
		    if (vo != null && vo.IsOnScreen())
		    {
                    data[0].GoToObject(eaten, Events.Eat);
			} else {
                o.Do(Events.EatComplete);
			}
		} else {
			o.Do(Events.EatComplete);
		}
	}

	/// <summary>
	/// EatComplete fires first, then the member plays the feed blend and swims on freely.
	/// </summary>
	void Eat(int index) {
		o.Do(Events.EatComplete);
		data[index].DoEat();
	}

    private void SetNormalMovementEnabled(bool b)
    {
        movementEnabled = b;
    }

    /// <summary>
    /// Per-member state machine. Everything positional goes through o.contained.offset[i] and
    /// rotation[i], so a change made elsewhere is seen on the next tick.
    /// </summary>
    public class Data {
        private ObjectData o;
        private AdvancedSpotMovementSpec spec;
        private AdvancedSpotMovementData data;
        private int i;
        private State state = State.Paused;

        /// <summary>
        /// Host-relative target offset; the zero vector means no target (see hasTarget), so a
        /// target exactly at offset zero reads as none.
        /// </summary>
        private Vector3 targetPosition;
        private ObjectData targetObject;
        /// <summary>
        /// Event fired with the member index on arrival; null means pause on arrival. While set,
        /// the member may leave the bounds on a targeted move without being teleported.
        /// </summary>
        public string doAtTarget;
        private Vector3 lastPos;
        /// <summary>
        /// Feeding stops still to make; 3 gives three stops before slowing down.
        /// </summary>
        private int iterations;

        /// <summary>
        /// Frame count whose meaning follows the state: remaining pause while Paused, elapsed
        /// frames otherwise.
        /// </summary>
        private int counter;
        /// <summary>
        /// Length of a turn while Rotating and of an untargeted swim while Moving.
        /// </summary>
        private float period;

        private Quaternion startRotation;
        private Quaternion endRotation;

        private float currentSpeed;
        private float startSlowSpeed;
        private Quaternion currentRotation {get {return o.contained.rotation[i];}}

        private Vector3 positionWobble;
        private int wobbleCounterX;
        private int wobbleCounterY;
        private int wobbleCounterZ;
        /// <summary>
        /// Yaw sign for wall avoidance; it stays 0, giving no yaw turn, until a swim behaviour sets
        /// it to 1.
        /// </summary>
        private int leftRight;

        private Vector3 startRTranslate;
        private Vector3 endRTranslate;
        /// <summary>
        /// Bounds index CheckForNewBounds skips until the member is outside it; -1 means none.
        /// </summary>
        private int ignoreBounds;

        /// <summary>
        /// Puts the member in Paused with zero counter and no target point, and randomises each
        /// wobble axis phase separately.
        /// </summary>
        internal void Init(Vector3 savedPos, Quaternion rotation, Model m, ObjectData o, int i, AdvancedSpotMovementSpec spec, AdvancedSpotMovementData data) {
            this.o = o;
            this.i = i;
            this.spec = spec;
            this.data = data;

            targetPosition = new Vector3();

            wobbleCounterX = m.RandomRange(0, WobblePeriod);
            wobbleCounterY = m.RandomRange(0, WobblePeriod);
            wobbleCounterZ = m.RandomRange(0, WobblePeriod);

            state = State.Paused;
            counter = 0;
            period = 0;
        }

        private bool hasTarget { get { return targetPosition != default(Vector3); } }

        /// <summary>
        /// One simulation tick: wobble, state step, then the view position update.
        /// </summary>
        public void DoMovement() {
            UpdatePositionWobble();
            switch(state) {
                case State.Paused:
                    // The pause counts down by game speed, and any target cancels what is left of
                    // it.
                    counter -= ModelThread.GetGameSpeed();
                    if(hasTarget) {
                        counter = 0;
                    }
                    if(counter <= 0) {
                        // RotateToTarget returns true only when already facing the target;
                        // otherwise the member turns, DoTurn returns it to Paused, and the next
                        // tick checks again and starts speeding up.
                        if(hasTarget) {
                            if(RotateToTarget()) {
                                state = State.SpeedingUp;
                            }
                        } else {
                            // Waits while the bounds are still empty. A swim behaviour in bounds
                            // too small to swim falls through to another full pause, as does any
                            // behaviour other than swim or flickMove.
                            if(data.adjustedBounds != new Bounds()) {
                                string behavior = spec.GetBehaviour(o.model);
                                if(behavior == "swim" && spec.AreBoundsBigEnoughToSwim(data.adjustedBounds, o)) {
                                        state = State.SpeedingUp;
                                        leftRight = 1;
                                } else if(behavior == "flickMove") {
                                    FlickMove();
                                } else {
                                    counter = GetPauseLength(o);
                                }
                            }
                        }
                    }
                    break;
                case State.Rotating:
                    DoTurn();
                    break;
                // Speed and the static-to-move blend ramp linearly: with speedingUpPeriod 30,
                // counter 15 gives half speed and a half blend. Afterwards the swim lasts a random
                // 0.5 to 1.5 times swimLength.
                case State.SpeedingUp:
                    counter += ModelThread.GetGameSpeed();
                    if(counter < spec.speedingUpPeriod) {
                        currentSpeed = Mathf.Lerp(0, data.GetSpeed(), counter / spec.speedingUpPeriod);
                        o.Do(Events.SetAnimationByIndex, AnimationData.Create("static").ManualBlend("move", counter / spec.speedingUpPeriod, GetAnimationSpeed(o)).Speed(GetAnimationSpeed(o)), i);
                    } else {
                        currentSpeed = data.GetSpeed();                        
                        state = State.Moving;                        
                        o.Do(Events.SetAnimationByIndex, AnimationData.Create("move").UseBlendedTime().Speed(GetAnimationSpeed(o)), i);
                        counter = 0;
                        period = o.model.RandomRange(0.5f * spec.swimLength, 1.5f * spec.swimLength);
                    }
                    DoMove();                
                    break;
                case State.Moving:
                    // Only untargeted swims time out; a targeted move runs until DoMove detects
                    // arrival.
                    if (!hasTarget)
                    {
                        counter += ModelThread.GetGameSpeed();
                        if(counter >= period) {
                                StartSlowingDown();
                        }
                    }
    				DoMove();
					break;
                // Speed falls linearly from the speed held when slowing began; bottom dwellers
                // without a target also sink 1.2% of the gap per tick toward 0.05 above the floor.
                case State.SlowingDown:
                    counter += ModelThread.GetGameSpeed();                    
                    if(counter < spec.slowDownPeriod) {
                        currentSpeed = Mathf.Lerp(startSlowSpeed, 0, counter / spec.slowDownPeriod);      
                        o.Do(Events.SetAnimationByIndex, AnimationData.Create("move").ManualBlend("static", counter / spec.slowDownPeriod, GetAnimationSpeed(o)).Speed(GetAnimationSpeed(o)), i);
                        if (spec.bottomDweller != null && !hasTarget)
                        {
                            o.contained.offset[i].y = Mathf.Lerp(o.contained.offset[i].y, data.adjustedBounds.min.y + 0.05f, 0.012f);
                        }
                    } else {
                        currentSpeed = 0;
                        o.Do(Events.SetAnimationByIndex, AnimationData.Create("static").UseBlendedTime().Speed(GetAnimationSpeed(o)), i);
						// The next pause is a random 50–100% of the stress-scaled pause length.
						counter = GetRandomPause(o);
						state = State.Paused;
                    }
                    DoMove();
                    break;
                // Lasts one tick: starts the feed blend at half speed, then hands over to Feed.
                case State.StartFeed:
                    o.Do(Events.SetAnimationByIndex, AnimationData.Create("move").BlendInOut("feed", 1f, GetAnimationSpeed(o)).Speed(GetAnimationSpeed(o)), i);
                    currentSpeed = 0.5f * data.GetSpeed();
					state = State.Feed;
                    DoMove();
                    break;         
                // After 120 counted frames the next stop is within ±0.1 of the last spot (no
                // height jitter for ground dwellers) and goes through the usual rotate and
                // speed-up path; on the last stop the member slows down instead.
                case State.Feed:
                    counter += ModelThread.GetGameSpeed();
                    if(counter > 120) {
                        if(iterations > 1) {
                            iterations--;
                            FeedAtLocation(lastPos + new Vector3(o.model.RandomRange(-0.1f, 0.1f), data.spec.groundDwelling ? 0 : o.model.RandomRange(-0.1f, 0.1f), o.model.RandomRange(-0.1f, 0.1f)), iterations);
                        } else {
                            StartSlowingDown();
                        }
                    } else {
                        DoMove();
                    }
                    break;
            }
            // Wobble is added only to the reported position and never stored in the offset.
            o.Do(Events.ViewPositionUpdatedByIndex, o.hosting.hostObject.Get<Vector3>(Events.GetPosition) + o.contained.offset[i] + positionWobble, i);
        }

        /// <summary>
        /// pauseLength 100 with stress factor 2 gives a base of 50, so 25 to 50 frames.
        /// </summary>
        private int GetRandomPause(ObjectData o) {
            return (int)Mathf.Round(o.model.RandomRange(0.5f, 1f) * GetPauseLength(o));
        }



        /// <summary>
        /// A stress factor above 1 shortens pauses by dividing the spec pause length.
        /// </summary>
        private int GetPauseLength(ObjectData o) {
            return (int)Mathf.Round(spec.pauseLength / o.animal.GetStressSpeedFactor());
        }

        /// <summary>
        /// Animation playback speed follows stress, the small-space slowdown and the spec
        /// multiplier.
        /// </summary>
        private float GetAnimationSpeed(ObjectData o) {
            return o.animal.GetStressSpeedFactor() * spec.GetSmallSpaceSlowdown(data.adjustedBounds, data.o) * spec.animationSpeedMultiplier;
        }

        /// <summary>
        /// Ignored while chasing an object or when the bounds are too small to swim. Paused makes
        /// the next tick turn toward the spot, and lastPos is the centre for the next stop's
        /// jitter.
        /// </summary>
        public void FeedAtLocation(Vector3 pos, int iterations) {
            if(targetObject == null && spec.AreBoundsBigEnoughToSwim(data.adjustedBounds, data.o)) {
                targetPosition = pos;
                doAtTarget = Events.DoFeedAnimation;
                lastPos = pos;
                this.iterations = iterations;
                state = State.Paused;
            }
        }

        /// <summary>
        /// Overrides any object chase and clears the animal's eat target.
        /// </summary>
        internal void GoToLocation(Vector3 pos, string eventName)
        {
            targetPosition = pos;
            targetObject = null;
            o.animal.eatTarget = 0;
            doAtTarget = eventName;
            state = State.Paused;
        }

        /// <summary>
        /// The object's world position is turned into a host-relative offset with the current
        /// wobble removed, so the drawn position lands on it; DoMove refreshes it each tick.
        /// </summary>
        internal void GoToObject(ObjectData target, string eventName)
        {
            targetObject = target;
            targetPosition = targetObject.Get<Vector3>(Events.GetPosition) - o.hosting.hostObject.Get<Vector3>(Events.GetPosition) - positionWobble;
            doAtTarget = eventName;
            state = State.Paused;
        }

        /// <summary>
        /// Ground dwellers never update the wobble, so theirs stays zero. A counter at 150 gives
        /// sin(π/2) = 1, the full amplitude; bottom dwellers get 40% of it vertically.
        /// </summary>
        private void UpdatePositionWobble() {
            if(!spec.groundDwelling) {
                wobbleCounterX++;
                wobbleCounterY++;
                wobbleCounterZ++;
                positionWobble.x = Mathf.Sin(wobbleCounterX * 2f * Mathf.PI / WobblePeriod) * o.contained.advancedSpotMovement.wobbleAmplitude;
                positionWobble.y = (spec.bottomDweller != null ? 0.4f : 1f) * Mathf.Sin(wobbleCounterY * 2f * Mathf.PI / WobblePeriod) * o.contained.advancedSpotMovement.wobbleAmplitude;
                positionWobble.z = Mathf.Sin(wobbleCounterZ * 2f * Mathf.PI / WobblePeriod) * o.contained.advancedSpotMovement.wobbleAmplitude;
            }
        }

        /// <summary>
        /// Steps the member toward its target if it has one, otherwise swims along its facing and
        /// steers away from the bounds walls.
        /// </summary>
        private void DoMove() {
            if(hasTarget) {
                if(targetObject != null) {
                    // If the object died or is no longer in the same host, the chase is dropped
                    // and the member swims freely for a random period.
                    if(!targetObject.isAlive || targetObject.hosting.hostObject != o.hosting.hostObject) {
                        targetObject = null;
                        o.animal.eatTarget = 0;
                        doAtTarget = null;
                        targetPosition = new Vector3();
                        state = State.Moving;
                        period = o.model.RandomRange(0.5f * spec.swimLength, 1.5f * spec.swimLength);
                    } else {
                        targetPosition = targetObject.Get<Vector3>(Events.GetPosition) - o.hosting.hostObject.Get<Vector3>(Events.GetPosition) - positionWobble;
                    }
                }
                // Ground dwellers ignore the height gap; SetOffset snaps them to sand.
                Vector3 difference = targetPosition - o.contained.offset[i];
                if(spec.groundDwelling) {
                    difference.y = 0;
                }
                // Steps are 1.5 times the current speed, and arrival means being within about 1.41
                // steps: a step of 0.1 arrives inside 0.141. At zero speed the step is zero and
                // the member snaps straight to the target.
                Vector3 stepAway = difference.normalized * currentSpeed * 1.5f * ModelThread.GetGameSpeed();
                if(difference.sqrMagnitude > stepAway.sqrMagnitude * 2) {
                    AddOffset(stepAway);
                    if(targetObject != null) {
                        // Faces the chased object directly with roll forced to zero.
                        SetRotation(Quaternion.Euler(Quaternion.FromToRotation(Vector3.forward, difference).eulerAngles.SetZ(0)));
                    }
                    // Moves with no arrival event that leave the bounds are sent back to the
                    // centre.
                    if(!data.adjustedBounds.Contains(o.contained.offset[i]) && doAtTarget == null) {
                        TeleportToCenter();
                    }
                } else {
                    AddOffset(difference);
                    // The event handler runs before the target fields are cleared, so a state
                    // change it makes (such as DoEat) stays, but any target it set is cleared.
                    if(doAtTarget != null) {
                        o.Do<int>(doAtTarget, i);
                    } else {
                            SetPaused(spec.pauseLength);
                    }
                    doAtTarget = null;
                    targetPosition = new Vector3();
                    targetObject = null;
                    o.animal.eatTarget = 0;
                }
            } else {
                // Free swim along the current facing.
                Vector3 forwardVectorAndSpeed = currentRotation * Vector3.forward;

                AddOffset(forwardVectorAndSpeed * currentSpeed * ModelThread.GetGameSpeed());

                // Bottom dwellers pitch up when more than 0.1 below their preferred height and
                // down when more than 0.1 above, up to the spec's turn-up angle, and level out
                // otherwise, at 30 degrees per unit of speed per frame.
                if(spec.bottomDweller != null && state != State.SlowingDown) {
                    float preferredHeight = spec.bottomDweller.GetPreferredHeight(data.adjustedBounds, currentRotation.eulerAngles.y, o.uid);
                    if(o.contained.offset[i].y < preferredHeight - 0.1f && state != State.SlowingDown) {
                        if(Mathf.DeltaAngle(currentRotation.eulerAngles.x, spec.bottomDweller.GetTurnUpAngle()) < 0) {
                            SetRotation(Quaternion.Euler(currentRotation.eulerAngles + new Vector3(-30 * currentSpeed * ModelThread.GetGameSpeed(), 0, 0)));
                        }
                    } else if(o.contained.offset[i].y > preferredHeight+ 0.1f && state != State.SlowingDown) {
                        if(Mathf.DeltaAngle(currentRotation.eulerAngles.x, -spec.bottomDweller.GetTurnUpAngle()) > 0) {
                            SetRotation(Quaternion.Euler(currentRotation.eulerAngles + new Vector3(30 * currentSpeed * ModelThread.GetGameSpeed(), 0, 0)));
                        }
                    } else if(Mathf.DeltaAngle(currentRotation.eulerAngles.x, 0) > 0) {
                        SetRotation(Quaternion.Euler(currentRotation.eulerAngles + new Vector3(30 * currentSpeed * ModelThread.GetGameSpeed(), 0, 0)));
                    }
                }
                // The ray points backward and the result is negated to serve as the distance to
                // the wall. Within 1 unit the turn grows as 1/distance: distance 0.5, speed 0.01
                // and game speed 1 give a multiplier of 1, so 1 degree of yaw and 0.1 degree of
                // pitch per unit of GetXTurn.
                Ray rightRay = new Ray(o.contained.offset[i], forwardVectorAndSpeed * -1);
                float distance;
                if(data.adjustedBounds.IntersectRay(rightRay, out distance)) {
                    distance = -distance;
                    float angleX = GetXTurn(o.contained.offset[i], distance * forwardVectorAndSpeed, data.adjustedBounds);
                    if(distance < 1f) {
                        float multiplier = Mathf.Max(1f / distance, 0) * 50f * data.GetSpeed() * ModelThread.GetGameSpeed();
                        SetRotation(Quaternion.Euler(currentRotation.eulerAngles + new Vector3(angleX * multiplier * 0.1f, leftRight * multiplier, 0)));
                    }
                } else {
                    TeleportToCenter();
                }
                
                // Last check, so a free swimmer is never left outside its bounds.
                if(!data.adjustedBounds.Contains(o.contained.offset[i])) {
                    TeleportToCenter();
                }   
            } 
        }

        /// <summary>
        /// Stops the member with a zero pause, so the next tick picks a new behaviour, and drops
        /// any target point or object.
        /// </summary>
        private void TeleportToCenter() {
            SetOffset(data.adjustedBounds.center);
            currentSpeed = 0;
            SetPaused(0);
            targetPosition = new Vector3();
            targetObject = null;
            o.animal.eatTarget = 0;
        }

        /// <summary>
        /// Records the current speed as the start of the linear slowdown.
        /// </summary>
        private void StartSlowingDown() {
            state = State.SlowingDown; 
            counter = 0;
            startSlowSpeed = currentSpeed;
        }

        /// <summary>
        /// Returns -1 (pitch up) near the floor when heading down and +1 near the top when heading
        /// up, within 0.2 of the face; 0 otherwise.
        /// </summary>
        private float GetXTurn(Vector3 pos, Vector3 distAndDir, Bounds adjustedBounds) {
            if(pos.y < adjustedBounds.min.y + 0.2f && distAndDir.y < 0) {
                return -1;
            } else if(pos.y > adjustedBounds.max.y - 0.2f && distAndDir.y > 0) {
                return 1;
            } else {
                return 0;
            }
        }

        /// <summary>
        /// Distance covered while slowing linearly: half the speed times the frames, so speed 0.02
        /// and slowDownPeriod 29 give 0.3.
        /// </summary>
        private float GetSlowDownRadius() {
            return (currentSpeed) / 2 * (spec.slowDownPeriod + 1);
        }

        /// <summary>
        /// Eases rotation and offset together with a cubic in-out curve over period frames, then
        /// sets both exactly and pauses for a random time.
        /// </summary>
        private void DoTurn() {
            counter += ModelThread.GetGameSpeed();
            if(counter < period) {
                float amount = GoEaseCubic.EaseInOut(counter, 0f, 1f, period);
                SetRotation(Quaternion.Lerp(startRotation, endRotation, amount));
                SetOffset(Vector3.Lerp(startRTranslate, endRTranslate, amount));
            } else {
                SetRotation(endRotation);
                SetOffset(endRTranslate);
                counter = GetRandomPause(o);
                state = State.Paused;
                o.Do(Events.SetAnimationByIndex, AnimationData.Create("static").Speed(GetAnimationSpeed(o)), i);
            }
        }

        /// <summary>
        /// Aims with half the vertical gap for a shallower pitch: relPos (0, 2, 2) aims along (0,
        /// 1, 2), about 26.6 degrees instead of 45. The turn animation's weight grows with yaw: 45
        /// degrees gives 0.5 for swimmers and 0.75 for ground dwellers, and Lerp clamps so turns of
        /// 90 or more use 1.
        /// </summary>
        private bool RotateToTarget() {
            Vector3 relPos = targetPosition - o.contained.offset[i];
            startRotation = currentRotation;
            endRotation = Quaternion.LookRotation(relPos.WithY(relPos.y / 2));
            if(startRotation == endRotation) {
                return true;
            }
            startRTranslate = o.contained.offset[i];
            endRTranslate = o.contained.offset[i];
            float dAngle = Mathf.DeltaAngle(startRotation.eulerAngles.y, endRotation.eulerAngles.y);
            float amountInRotation = Mathf.Lerp(spec.groundDwelling ? 0.5f : 0f, 1f, Mathf.Abs(dAngle / 90));
            state = State.Rotating;
            counter = 0;
            period = spec.turnFrames;
            if(Mathf.Sign(dAngle) > 0) {
                o.Do(Events.SetAnimationByIndex, AnimationData.Create("static").BlendInOut("turnRight", amountInRotation, spec.fbxTurnAnimFrames * 2 / period).Speed(GetAnimationSpeed(o)), i);
            } else {
                o.Do(Events.SetAnimationByIndex, AnimationData.Create("static").BlendInOut("turnLeft", amountInRotation, spec.fbxTurnAnimFrames * 2 / period).Speed(GetAnimationSpeed(o)), i);
            }
            return false;
        }

        /// <summary>
        /// A random yaw of ±flickMoveTurnMagnitude times 0.66–1.33 plus a short hop, played as a
        /// turn. Only free swimmers get random pitch, and roll is always zeroed. If the hop would
        /// leave the bounds, it is redone toward a random point in the bounds as a fraction of the
        /// bounds size: x from 0 to 4, start 1 and point 3 give 0.5, times the blend weight and
        /// flickMoveDistance.
        /// </summary>
        private void FlickMove() {
            float turnAmount = o.model.RandomMinusOneOrOne() * spec.flickMoveTurnMagnitude * o.model.RandomRange(0.66f, 1.33f);
            float rX = 0;
            if(!spec.groundDwelling && spec.bottomDweller == null) {
                rX = o.model.RandomRange(-spec.flickRX, spec.flickRX);
            }
            float amountInRotation = Mathf.Lerp(spec.groundDwelling ? 0.5f : 0f, 1f, Mathf.Abs(turnAmount / (spec.groundDwelling ? 45 : 90)));
            startRotation = currentRotation;            
            endRotation = Quaternion.Euler(0, turnAmount, 0) * currentRotation;
            endRotation.eulerAngles = new Vector3(rX, endRotation.eulerAngles.y, 0);
            startRTranslate = o.contained.offset[i];
            Vector3 translate = new Vector3(o.model.RandomRange(-1f, 1f), spec.groundDwelling ? 0 : o.model.RandomRange(-0.5f, 0.5f), o.model.RandomRange(-1f, 1f)) * spec.flickMoveDistance;

            endRTranslate = o.contained.offset[i] + translate;
            if(!data.adjustedBounds.Contains(endRTranslate)) {
                translate = new Vector3((o.model.RandomRange(data.adjustedBounds.min.x, data.adjustedBounds.max.x) - startRTranslate.x) / data.adjustedBounds.size.x, 
                                        (o.model.RandomRange(data.adjustedBounds.min.y, data.adjustedBounds.max.y) - startRTranslate.y) / data.adjustedBounds.size.y, 
                                        (o.model.RandomRange(data.adjustedBounds.min.z, data.adjustedBounds.max.z) - startRTranslate.z) / data.adjustedBounds.size.z);
                endRTranslate = o.contained.offset[i] + translate * amountInRotation * spec.flickMoveDistance;
            }
            state = State.Rotating;
            counter = 0;
            period = spec.turnFrames;
            if(Mathf.Sign(Mathf.DeltaAngle(startRotation.eulerAngles.y, endRotation.eulerAngles.y)) > 0) {
                o.Do(Events.SetAnimationByIndex, AnimationData.Create("static").BlendInOut("turnRight", amountInRotation, spec.fbxTurnAnimFrames * 2 / period).Speed(GetAnimationSpeed(o)), i);
            } else {
                o.Do(Events.SetAnimationByIndex, AnimationData.Create("static").BlendInOut("turnLeft", amountInRotation, spec.fbxTurnAnimFrames * 2 / period).Speed(GetAnimationSpeed(o)), i);
            }
        }

        /// <summary>
        /// A random point in the bounds, with height 0 for ground dwellers.
        /// </summary>
        private void GenerateNewTargetPosition() {
            targetPosition = new Vector3(o.model.RandomRange(data.adjustedBounds.min.x, data.adjustedBounds.max.x),
                                        spec.groundDwelling ? 0f : o.model.RandomRange(data.adjustedBounds.min.y, data.adjustedBounds.max.y), 
                                        o.model.RandomRange(data.adjustedBounds.min.z, data.adjustedBounds.max.z));
        }

        private void AddOffset(Vector3 toAdd) {
            SetOffset(o.contained.offset[i] + toAdd);
        }

        /// <summary>
        /// Every move in Data except the bottom-dweller sink goes through here, so ground dwellers
        /// always sit on the sand.
        /// </summary>
        private void SetOffset(Vector3 newPos) {
            if(spec.groundDwelling) {
                newPos.y = o.contained.GetHeightOfSand(newPos);
            }
            o.contained.offset[i] = newPos;
        }

        private void SetRotation(Quaternion r) {
            o.contained.SetAndUpdateRotation(i, r);
        }

        public void SetPaused(int howLong) {
            state = State.Paused;
            counter = howLong;
        }

        public void StartFeed() {
            state = State.StartFeed;
        }

        /// <summary>
        /// DoMove clears the target after this returns, so the member swims freely until Moving's
        /// counter reaches 60 and then slows down.
        /// </summary>
        public void DoEat() {
            o.Do(Events.SetAnimationByIndex, AnimationData.Create("move").BlendInOut("feed", 1f, GetAnimationSpeed(o)).Speed(GetAnimationSpeed(o)), i);
            period = 60f;
            state = State.Moving;
        }

        /// <summary>
        /// Scans the other containers' bounds, skipping empty ones, the current one and
        /// ignoreBounds until the member leaves it. Entering another box rolls once against
        /// changeContainerChance out of 100: a win moves the member there and ignores the old box
        /// so it does not bounce straight back; a loss ignores the new box until the member exits
        /// it, so 25 gives roughly one move in four entries.
        /// </summary>
        public void CheckForNewBounds()
        {
            for(int j = 0; j < data.allAdjustedBounds.Count; j++)
            {
                Bounds b = data.allAdjustedBounds[j];
                if(b == new Bounds())
                {
                    continue;
                }
                if(j == ignoreBounds)
                {
                    if(!b.Contains(o.contained.offset[i]))
                    {
                        ignoreBounds = -1;
                    }
                    continue;
                }
                if(j == o.contained.myBoundsNumber)
                {
                    continue;
                }
                if(b.Contains(o.contained.offset[i]))
                {
                    if(o.model.RandomRange(0, 100) < Parameters.values.changeContainerChance)
                    {
                        ignoreBounds = o.contained.myBoundsNumber;
                        o.contained.MoveToBounds(j);
                        return;
                    }
                    ignoreBounds = j;
                    return;
                }
            }
        }

        /// <summary>
        /// Copies the member's internal state out for inspection without changing it.
        /// </summary>
        internal void SetDebugInfo(out int counter, out State state, out Vector3 target, out string doAtTarget, out Vector3 lastPos, out int iterations, out float period, out Quaternion currentRotation, out Quaternion startRotation, out Quaternion endRotation, out float currentSpeed, out float startSlowSpeed, out Vector3 positionWobble, out int wobbleCounterX, out int wobbleCounterY, out int wobbleCounterZ, out int leftRight, out Vector3 startRTranslate, out Vector3 endRTranslate)
        {
            counter = this.counter;
            state = this.state;
            target = this.targetPosition;
            doAtTarget = this.doAtTarget;
            lastPos = this.lastPos;
            iterations = this.iterations;
            period = this.period;
            currentRotation = this.currentRotation;
            startRotation = this.startRotation;
            endRotation = this.endRotation;
            currentSpeed = this.currentSpeed;
            startSlowSpeed = this.startSlowSpeed;
            positionWobble = this.positionWobble;
            wobbleCounterX = this.wobbleCounterX;
            wobbleCounterY = this.wobbleCounterY;
            wobbleCounterZ = this.wobbleCounterZ;
            leftRight = this.leftRight;
            startRTranslate = this.startRTranslate;
            endRTranslate = this.endRTranslate;
        }
    }

    /// <summary>
    /// States that Data.DoMovement switches on.
    /// </summary>
    public enum State {
        Paused,
        Rotating,
        SpeedingUp,
        Moving,
        SlowingDown,
        FlickMove,
        StartFeed,
        Feed,
        Eat
    };

}
