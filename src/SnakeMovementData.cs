/*
 * Moves a contained animal back and forth between its spot and the farthest corner of its host's
 * bounds, advancing one step per DoMovement call. GeneratePath queues two sections, one out and
 * one back. Each section passes through the states rotate to face, pause, start animation, move,
 * and stop animation. The animal then turns 180 degrees and the next section begins. Height moves
 * toward the section's target once distanceToWater has run out, and tilt follows a sine curve. The
 * shared counter and period time pauses and animations in game-speed steps.
 */
using System.Collections.Generic;
using UnityEngine;

public class SnakeMovementData : ObjectDataChild
{
    SnakeMovementSpec spec;
    ContainedData contained;

    public override void RegisterCallbacks()
    {
        o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);
        o.RegisterDo(this, Events.DoMovement, DoMovement);

        // Supplies a starting position inside given bounds. IsLandOnly always reports true.
        o.RegisterGet<Bounds, Vector3, Vector3>(this, Events.ContainedGetStarting, ContainedGetStarting);
        o.RegisterGet<bool>(this, Events.IsLandOnly, IsLandOnly);

        spec = o.GetSpec().contained.snakeMovement;
        contained = o.contained;
    }

    /// <summary>
    /// counter drops by the game speed on every DoMovement call in every state. period holds the
    /// length counter was last set from, and GetT uses it.
    /// </summary>
    int counter;
    State state;
    int period;

    /// <summary>
    /// Set when GeneratePath finds no corner away from the current position. DoMovement then
    /// returns at once.
    /// </summary>
    bool disableMovement;

    bool onLand;

    /// <summary>
    /// A struct copy of the dequeued section. Decrement changes only this copy.
    /// </summary>
    PathSection currentSection;

    public enum State
    {
        Rotating,
        Paused,
        Start,
        Moving,
        Stop
    }

    Quaternion currentRotation => contained.rotation[0];

    Queue<PathSection> path = new Queue<PathSection>();

    /// <summary>
    /// totalDistance is the horizontal distance left to travel. Height changes begin once
    /// distanceToWater reaches 0 or less. tilt is an X rotation in degrees, and heightSpeed is the
    /// height step at game speed 1.
    /// </summary>
    struct PathSection
    {
        public float totalDistance;
        public float angleToFace;
        public float distanceToWater;

        public float targetHeight;
        public float startHeight;

        public float tilt;
        public float heightSpeed;

        public int pauseLength;

        internal void Decrement(float move)
        {
            totalDistance -= move;
            distanceToWater -= move;
        }
    }

    /// <summary>
    /// The animal faces the first section's heading at once, so its Rotating state ends on the
    /// first call.
    /// </summary>
    private void PostAssignToGameScene()
    {
        disableMovement = false;

        GeneratePath();

        if(!disableMovement)
        {
            contained.SetAndUpdateRotation(0, Quaternion.Euler(0, path.Peek().angleToFace, 0));
            DoNextPathSection();
        }
        else
        {
            o.Do(Events.SetAnimation, AnimationData.Create("static"));
        }
    }

    /// <summary>
    /// When the queue is empty, a fresh out-and-back pair is generated from the current position.
    /// </summary>
    private void DoNextPathSection()
    {
        if(path.Count > 0)
        {
            currentSection = path.Dequeue();
            GotoRotate();
        }
        else
        {
            GeneratePath();
            currentSection = path.Dequeue();
            GotoRotate();
        }
    }

    private void DoMovement()
    {
        if(disableMovement)
        {
            return;
        }

        // For example, at game speed 2 a 60-step pause ends after 30 calls.
        counter-=ModelThread.GetGameSpeed();
        switch (state)
        {
            case State.Rotating:
                float euler = currentRotation.eulerAngles.y;
                // DeltaAngle gives the signed shortest difference, so the animal turns the short
                // way. Facing 350 with a target of 10 gives +20.
                float delta = Mathf.DeltaAngle(euler, currentSection.angleToFace);
                if(Mathf.Abs(delta) != 0)
                {
                    // Snaps when the remaining angle is smaller than one step, to avoid
                    // overshooting and oscillating, and pauses at once, as the angle read back
                    // from the rotation may differ from the target by a rounding error.
                    if(Mathf.Abs(delta) < GetTurnSpeed())
                    {
                        contained.SetAndUpdateRotation(0, Quaternion.Euler(0, currentSection.angleToFace, 0));
                        GotoPaused();
                    }
                    else
                    {
                        // Each call turns by GetTurnSpeed, which is 0.05 degrees times the game
                        // speed.
                        contained.SetAndUpdateRotation(0, Quaternion.Euler(0, euler + Mathf.Sign(delta) * GetTurnSpeed(), 0));
                    }
                }
                else
                {
                    GotoPaused();
                }
                break;
            case State.Paused:
                // The pause length comes from the section: underwaterLength after the outward turn
                // and baskLength before the return.
                if (counter <= 0)
                {
                    GotoStart();
                }
                break;
            case State.Start:
                
                Move();
                // Start moves forward while staticToMove plays. It ends when the animation time
                // runs out or no distance is left.
                if (counter <= 0 || currentSection.totalDistance <= 0)
                {
                    GotoMoving();
                }
                else
                {
                    // Scrubs the animation by elapsed fraction. With startAnimationFrames 120 and
                    // t = 0.5, the time is 60 × timeStepSeconds.
                    o.Do(Events.SetAnimation,
                        AnimationData.Create("staticToMove")
                            .Time(GetT() * spec.startAnimationFrames * ModelThread.timeStepSeconds)
                            .DontLoop()
                    );
                }
                break;
            case State.Moving:
                Move();
                if (currentSection.totalDistance <= 0)
                {
                    GotoStop();
                }
                break;
            case State.Stop:
                if (counter <= 0)
                {
                    // After the stop animation, the animal turns 180 degrees and takes the next
                    // section.
                    Flip();
                    DoNextPathSection();
                }
                else
                {
                    o.Do(Events.SetAnimation,
                        AnimationData.Create("move")
                        .ManualBlend("moveToStatic", Mathf.Clamp01(3 * GetT()), 1)
                        .Time(GetT() * spec.endAnimationFrames * ModelThread.timeStepSeconds)
                        .DontLoop()
                    );
                    // Height keeps moving toward the target during Stop, without forward motion.
                    Vector3 toMove = ChangeHeight();
                    if(toMove != Vector3.zero)
                    {
                        AddOffset(toMove);
                    }
                }
                break;
        }
    }

    private float GetT()
    {
        // Fraction of the period elapsed. Period 120 with counter 30 gives 0.75. counter can drop
        // below 0, so t can exceed 1.
        return (float)(period - counter) / period;
    }

    private void Move()
    {
        Vector3 direction = currentRotation * Vector3.forward;
        // Distance per call is spec speed × volume size factor × game speed.
        float distance = GetSpeed() * ModelThread.GetGameSpeed();
        Vector3 toMove = direction * distance;
        toMove += ChangeHeight();
        AddOffset(toMove);
        // Reduces both the remaining distance and distanceToWater by the same amount.
        currentSection.Decrement(distance);
    }

    private Vector3 ChangeHeight()
    {
        var offset = contained.offset;
        float delta = currentSection.targetHeight - offset[0].y;
        if (currentSection.distanceToWater <= 0)
        {
            if (delta != 0)
            {
                float heightChange = GetHeightSpeed() * Mathf.Sign(delta);
                // Snaps to the target when one step would overshoot it. UpdateTurn(0) then levels
                // the tilt, since the sine curve gives 0 at t = 0.
                if (Mathf.Abs(heightChange) > Mathf.Abs(delta))
                {
                    offset[0].y = currentSection.targetHeight;
                    UpdateTurn(0);
                    return Vector3.zero;
                }
                else
                {
                    // Progress from start height to target height. From 0 toward -1 at height
                    // -0.5, delta is -0.5 and t = 1 - (-0.5 / -1) = 0.5.
                    float t = 1 - delta / (currentSection.targetHeight - currentSection.startHeight);
                    UpdateTurn(t);
                    return new Vector3(0, heightChange, 0);
                }
            }
        }

        return Vector3.zero;
    }

    private float GetSpeed()
    {
        return spec.speed * o.animal.GetVolumeSizeFactor();
    }

    private float GetTurnSpeed()
    {
        return 0.05f * ModelThread.GetGameSpeed();
    }

    private float GetHeightSpeed()
    {
        return currentSection.heightSpeed*ModelThread.GetGameSpeed();
    }

    private void GotoRotate()
    {
        state = State.Rotating;
        o.Do(Events.SetAnimation, AnimationData.Create("static"));
    }

    private void GotoStart()
    {
        state = State.Start;
        o.Do(Events.SetAnimation, AnimationData.Create("staticToMove"));
        // counter and period are both set, so GetT starts at 0.
        counter = spec.startAnimationFrames;
        period = spec.startAnimationFrames;
    }

    private void GotoMoving()
    {
        state = State.Moving;
        o.Do(Events.SetAnimation, AnimationData.Create("move").ManualBlend("moveToStatic", 0, 1));
    }

    private void GotoStop()
    {
        state = State.Stop;
        counter = spec.endAnimationFrames;
        period = spec.endAnimationFrames;
    }

    /// <summary>
    /// Only counter is set here. period keeps its last value, because GetT is not used while
    /// paused.
    /// </summary>
    private void GotoPaused()
    {
        state = State.Paused;
        counter = currentSection.pauseLength;
    }

    private void Flip()
    {
        contained.SetAndUpdateRotation(0, Quaternion.Euler(0, 180, 0) * currentRotation);
    }

    private void UpdateTurn(float t)
    {
        // Maps t so that 0 gives 0, 0.5 gives 1 and 1 gives 0. Tilt therefore peaks halfway
        // through the height change and is flat at both ends.
        t = Mathf.Sin((t + 0.75f) * 2 * Mathf.PI) / 2 + 0.5f;
        Vector3 currentAngles = currentRotation.eulerAngles;
        // Blends between no X tilt and the section's tilt, keeping the current Y and Z angles.
        contained.SetAndUpdateRotation(0,
            Quaternion.Lerp(
                Quaternion.Euler(currentAngles.SetX(0)),
                Quaternion.Euler(currentAngles.SetX(currentSection.tilt)),
                t)
        );
    }

    private void AddOffset(Vector3 toAdd)
    {
        contained.SetAndUpdateOffset(0, o.contained.offset[0] + toAdd);
    }

    #region ContainedGet
    /// <summary>
    /// Along the longer horizontal axis, the position is (0.25 + 0.5 × RandomRange(0, 2)) × size
    /// from min. The other axis and y are drawn from the middle half of the bounds, that is from
    /// 25% to 75% of each span.
    /// </summary>
    private Vector3 ContainedGetStarting(Bounds b, Vector3 p)
    {
        if(b.size.x > b.size.z)
        {
            return new Vector3((0.25f + o.model.RandomRange(0, 2) * 0.5f) * b.size.x + b.min.x,
               o.model.RandomRange(0.75f * b.min.y + 0.25f * b.max.y, 0.75f * b.max.y + 0.25f * b.min.y),
               o.model.RandomRange(0.75f * b.min.z + 0.25f * b.max.z, 0.75f * b.max.z + 0.25f * b.min.z));
        }
        else
        {
            return new Vector3(o.model.RandomRange(0.75f * b.min.x + 0.25f * b.max.x, 0.75f * b.max.x + 0.25f * b.min.x),
               o.model.RandomRange(0.75f * b.min.y + 0.25f * b.max.y, 0.75f * b.max.y + 0.25f * b.min.y),
               (0.25f + o.model.RandomRange(0, 2) * 0.5f) * b.size.z + b.min.z);
        }
    }
    #endregion



    private void GeneratePath()
    {
        path.Clear();
        Vector3 currentTruePosition = contained.offset[0];
        contained.GetBounds();

        Vector3 target = currentTruePosition;
        Bounds targetBounds = new Bounds();
        float boundsDelta = 0;
        float sqrMag;
        Vector3 delta;

        // Picks the corner farthest from the animal among all bounds of its host, including
        // land-only ones.
        foreach (Bounds b in o.hosting.hostObject.container.CycleBounds(includeLandOnly: true))
        {
            foreach (Vector3 corner in CycleCornerPositions(b))
            {
                delta = corner - currentTruePosition;
                sqrMag = delta.sqrMagnitude;
                // Strictly greater keeps the first corner on ties. boundsDelta starts at 0, so a
                // corner exactly at the animal never wins.
                if (boundsDelta < sqrMag)
                {
                    boundsDelta = sqrMag;
                    // The target is moved coiledWidth back toward the animal on x and z and raised
                    // by 0.05. From (0,0,0) with corner (10,0,10) and coiledWidth 1, the target is
                    // (9,0.05,9).
                    target = corner + new Vector3(GetEdgeBuffer() * -Mathf.Sign(delta.x), 0.05f, GetEdgeBuffer() * -Mathf.Sign(delta.z));
                    targetBounds = b;
                }
            }
        }

        if(target == currentTruePosition)
        {
            disableMovement = true;
        }
        else
        {
            // Yaw of the direction from the animal to the target.
            float angleToFace = Quaternion.LookRotation(target - (currentTruePosition)).eulerAngles.y;
            float horizontalDistance = (target.SetY(0) - currentTruePosition.SetY(0)).magnitude;
            // The bounds are stretched to a height of 1,000,000 about their centre, so the
            // flattened ray at y = 0 falls within their vertical range.
            targetBounds.size = targetBounds.size.SetY(1000000);
            // The ray starts at the flattened target and points farther away from the animal.
            Ray r = new Ray(target.SetY(0), (currentTruePosition - target).SetY(0)*-1);

            if(!targetBounds.IntersectRay(r,out float waterDistance))
            {
                waterDistance = -1;
            }
            // The distance is negated, so a miss becomes 1. With horizontal distance 10 and a
            // negated distance of 3, the outward distanceToWater is 7 and the return one is 10 - 7
            // - 0.75 = 2.25.
            waterDistance *= -1;
            var waterDistanceTraveled = horizontalDistance - waterDistance;
            // The outward section climbs or sinks to the target height with tilt 15 and then
            // pauses for underwaterLength.
            path.Enqueue(new PathSection
            {
                totalDistance = horizontalDistance,
                angleToFace = angleToFace,
                distanceToWater = waterDistanceTraveled,
                targetHeight = target.y,
                tilt = 15,
                heightSpeed = 0.005f,
                startHeight = currentTruePosition.y,
                pauseLength = spec.underwaterLength
            });

            // The return section heads the opposite way (mod 360) back to the start height with
            // tilt -25 and then pauses for baskLength.
            path.Enqueue(new PathSection
            {
                totalDistance = horizontalDistance,
                angleToFace = Utility.Mod(angleToFace + 180, 360),
                distanceToWater = horizontalDistance - waterDistanceTraveled - 0.75f,
                targetHeight = currentTruePosition.y,
                startHeight = target.y,
                tilt = -25,
                heightSpeed = 0.005f,
                pauseLength = spec.baskLength
            });
        }
    }

    #region Generic Overrides

    private bool IsLandOnly()
    {
        return true;
    }

    #endregion

    #region Boundsy things

    /// <summary>
    /// Yields the four bottom corners of the bounds, each at min.y: (min x, min z), (min x, max z),
    /// (max x, max z) and (max x, min z).
    /// </summary>
    private IEnumerable<Vector3> CycleCornerPositions(Bounds b)
    {
        yield return b.min;
        yield return b.min.SetZ(b.max.z);
        yield return b.max.SetY(b.min.y);
        yield return b.min.SetX(b.max.x);
    }

    private float GetEdgeBuffer()
    {
        return spec.coiledWidth;
    }
    #endregion
}
