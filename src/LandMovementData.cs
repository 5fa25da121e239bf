/*
 * Drives an animal that lives in water but climbs out to rest on land. While in water it counts
 * down, then asks its object to move to a climb point and raise StartClimb there. From StartClimb
 * on, each DoMovement tick runs a state machine: fall to the climb start, climb up, walk to a
 * random basking spot, bask, walk to a climb point, climb down, float to the nearest water bounds,
 * then hand control back. counter, walkProgress, startAngle and targetAngle are reused across
 * phases, so each Start method must reset them before its phase's step runs.
 */
using UnityEngine;

public class LandMovementData : ObjectDataChild
{
	private LandMovementSpec spec;
	private ContainedData contained;

	/// <summary>
	/// Countdown in game-speed units, shared by the in-water wait before climbing out and the
	/// basking wait.
	/// </summary>
	private int counter;

	/// <summary>
	/// Climb point in use; every land phase reads it, so it must be set before StartFalling, and it
	/// stays set until release back into water.
	/// </summary>
	private ClimbPoint nextClimbPoint;

	private bool onLand;

	private enum State
	{
		Falling,
		Climbing,
		WalkingA,
		Basking,
		WalkingB,
		Descending,
		Floating
	}

	private State state;

	private float fallSpeed;
	/// <summary>
	/// Fraction from 0 to 1 of the current climb, descent or float path.
	/// </summary>
	private float walkProgress;

	private Vector3 baskingSpot;
	private Quaternion startAngle;
	private Quaternion targetAngle;

	private float startClimbAngle;
	private float targetClimbAngle;

	private Vector3 floatAway;
	/// <summary>
	/// Sentinel meaning no water bounds was found; its squared length of 3,000,000 also lets any
	/// nearer candidate replace it.
	/// </summary>
	private static Vector3 StartingValue = new Vector3(1000, 1000, 1000);

	public override void RegisterCallbacks()
	{
		o.RegisterDo(this, Events.PostAssignToGameScene2, PostAssignToGameScene2);
		o.RegisterDo(this, Events.BoundsNumberUpdated, PostAssignToGameScene2);
		o.RegisterDo(this, Events.DoMovement, DoMovement);
		o.RegisterDo<int>(this, Events.StartClimb, StartFalling);

		spec = o.GetSpec().contained.landMovement;
		contained = o.contained;
	}

	#region Data Methods 
	private Quaternion currentRotation
	{
		get { return contained.rotation[0]; }
	}

	private float animationTurnSpeed
	{
		get { return 1f; }
	}

	private float turnSpeed
	{
		get { return SingletonPrefab<Backbone>.instance.store.parameters.moveSpecTurnSpeed * GetWalkSpeed(); }
	}
	#endregion





	#region Wander, On Shore
	private void PostAssignToGameScene2()
	{
		nextClimbPoint = null;

		// A land-only bounds means the object is already ashore, so it skips the climb and basks
		// at once; otherwise it first waits a randomised period in water.
		if(o.hosting.hostObject.container.IsLandOnlyByNumber(contained.myBoundsNumber))
		{
			onLand = true;

			o.Do(Events.SetNormalMovementEnabled, false);
			StartBasking();
		}
		else
		{
			onLand = false;
			counter = GetClimbOutPeriod();

			o.Do(Events.SetNormalMovementEnabled, true);
		}
	}

	private void DoMovement()
	{
		if(onLand)
		{
			DoLand();
		}
		else
		{
			DoWater();
		}
	}
	#endregion





	#region Wander, In Water
	private void DoWater()
	{
		counter -= ModelThread.GetGameSpeed();

		if(counter <= 0)
		{
			// A stored point means an earlier move request has not yet ended in StartClimb, so the
			// same point is requested again rather than a new one.
			if(nextClimbPoint != null)
			{
				SwimToClimbPoint(nextClimbPoint);
			}
			else if(o.hosting.hostObject != null)
			{
				ClimbPoint climbPoint = o.hosting.hostObject.container.GetRandomClimbPointInContainerNumber(contained.myBoundsNumber);

				if(climbPoint != null)
				{
					SwimToClimbPoint(climbPoint);
				}
			}

			// The wait restarts at the full climbOutAfter after each attempt, so an outstanding
			// request is re-sent once per period.
			counter = spec.climbOutAfter;
		}
	}

	private void SwimToClimbPoint(ClimbPoint climbPoint)
	{
		nextClimbPoint = climbPoint;
		// StartClimb is raised on arrival and routed to StartFalling, which reads nextClimbPoint,
		// so the point is stored before the request.
		o.Do(Events.MoveAndDoAtLocation, (Vector3)climbPoint.position, Events.StartClimb);
	}
	#endregion





	#region State Machine
	/// <summary>
	/// States are tested in reverse order of the cycle, but only one branch runs per tick; each
	/// step returns true when its phase ends, and the matching Start method then sets the next
	/// state.
	/// </summary>
	private void DoLand()
	{
		if(state == State.Floating)
		{
			if(Float())
			{
				ReleaseToNonLandContainer();
			}
		}
		else if(state == State.Descending)
		{
			if(Climb(reverse: true))
			{
				StartFloating();
			}
		}
		else if(state == State.WalkingB)
		{
			// Walks to the top of the climb, the point the descent then reverses from.
			if(Walk(nextClimbPoint.climbFromPosition + (Vector3)nextClimbPoint.climb))
			{
				StartDescending();
			}
		}
		else if(state == State.Basking)
		{
			if(Bask())
			{
				WalkToDescendingSpot();
			}
		}
		else if(state == State.WalkingA)
		{
			if(Walk(baskingSpot))
			{
				StartBasking();
			}
		}
		else if(state == State.Climbing)
		{
			if(Climb())
			{
				WalkToBaskingSpot();
			}
		}
		else if(state == State.Falling)
		{
			if(Fall())
			{
				StartClimbing();
			}
		}
	}
	#endregion

	#region Receive Climb Point and Start Falling
	private void StartFalling(int i)
	{
		// Hands movement over from normal movement and starts from the current height, turning
		// from the current heading toward the climb direction as the fall proceeds.
		o.Do(Events.SetNormalMovementEnabled, false);

		onLand = true;
		state = State.Falling;

		fallSpeed = 0f;

		startAngle = currentRotation;
		targetAngle = Quaternion.LookRotation((Vector3)nextClimbPoint.climb);
	}
	#endregion

	#region Floating Off Land
	private void StartFloating()
	{
		state = State.Floating;

		o.Do(Events.SetAnimation, AnimationData.Create("move"));
		walkProgress = 0f;

		startAngle = currentRotation;
		floatAway = GetSmallestDeltaToAdjustedBounds();

		// With no non-land bounds the sentinel comes back, and the animal climbs up again instead
		// of floating.
		if(floatAway == StartingValue)
		{
			UnityEngine.Debug.LogWarning("Could not find a water container in this location. Climbing up.");
			StartClimbing();
			return;
		}

		// A path with under 0.05 of horizontal travel in both x and z gives no useful heading, so
		// the yaw is kept and only the pitch levels.
		if(Mathf.Abs(floatAway.x) > 0.05f || Mathf.Abs(floatAway.z) > 0.05f)
		{
			targetAngle = Quaternion.LookRotation(floatAway.SetY(0));
		}
		else
		{
			targetAngle = Quaternion.Euler(currentRotation.eulerAngles.SetX(0));
		}
	}

	/// <summary>The shortest delta to any other border, so we know which direction to float.</summary>
	private Vector3 GetSmallestDeltaToAdjustedBounds()
	{
		Vector3 climbFrom = nextClimbPoint.climbFromPosition + GetFloatWalkYDif();
		Vector3 deltaToSmallestBound = StartingValue;

		int adjustedNumber = 0;
		// adjustedNumber follows the list index and is the number passed to IsLandOnlyByNumber.
		foreach(Bounds bounds in contained.advancedSpotMovement.allAdjustedBounds)
		{
			if(!o.hosting.hostObject.container.IsLandOnlyByNumber(adjustedNumber))
			{
				Bounds closerBounds = bounds;
				// Setting size keeps the centre, so each water bounds shrinks to 70% wide and 50%
				// high around its middle; a start point already inside gives a zero delta.
				closerBounds.size = new Vector3(0.7f * bounds.size.x, 0.5f * bounds.size.y, 0.7f * bounds.size.z);		// Our target point

				Vector3 closestPoint = closerBounds.ClosestPoint(climbFrom);
				closestPoint -= climbFrom;

				if(closestPoint.sqrMagnitude < deltaToSmallestBound.sqrMagnitude)
				{
					deltaToSmallestBound = closestPoint;
				}
			}

			adjustedNumber++;
		}

		return deltaToSmallestBound;
	}
	#endregion

	#region Falling Off Climb Point
	private bool Fall(bool reverse = false)
	{
		// fallSpeed changes by fallAcceleration each tick, scaled by game speed, and the offset
		// moves by that speed scaled again.
		fallSpeed += Parameters.values.fallAcceleration * (reverse ? -1 : 1) * ModelThread.GetGameSpeed();
		AddOffset(new Vector3(0f, fallSpeed * ModelThread.GetGameSpeed(), 0f));
		// t is the fraction of height covered between the climb point and climbStartHeight: with
		// position.y 2 and climbStartHeight 0, a height of 1 gives t 0.5. Quaternion.Lerp clamps t
		// to 0..1.
		UpdateTurn(reverse ?
			(contained.offset[0].y - nextClimbPoint.climbStartHeight) / (nextClimbPoint.position.y - nextClimbPoint.climbStartHeight) :
			(contained.offset[0].y - nextClimbPoint.position.y) / (nextClimbPoint.climbStartHeight - nextClimbPoint.position.y));

		return reverse ?
			o.contained.offset[0].y >= nextClimbPoint.position.y :
			o.contained.offset[0].y <= nextClimbPoint.climbStartHeight;
	}

	private void UpdateTurn(float t)
	{
		contained.SetAndUpdateRotation(0, Quaternion.Lerp(startAngle, targetAngle, t));
	}
	#endregion

	#region Climbing Onto Land
	private void StartClimbing()
	{
		o.Do(Events.SetAnimation, AnimationData.Create("move.land"));

		state = State.Climbing;
		walkProgress = 0f;

		// Pitch starts along the climb vector and eases to level by the top.
		startClimbAngle = Quaternion.LookRotation((Vector3)nextClimbPoint.climb).eulerAngles.x;
		targetClimbAngle = 0f;
	}

	private void StartDescending()
	{
		state = State.Descending;
		walkProgress = 1f;

		targetClimbAngle = Quaternion.LookRotation((Vector3)nextClimbPoint.climb * -1f).eulerAngles.x;
		startClimbAngle = 0f;
	}

	private bool Climb(bool reverse = false)
	{
		float angleDifAbs, angleDif;
		// Heading turns toward the top, or the bottom when reversed, while pitch follows
		// GetClimbRotation; progress only advances once the heading is within
		// moveSpecStartWalkAngle.
		TurnToLookAt(reverse ? nextClimbPoint.climbFromPosition : nextClimbPoint.topOfClimb, out angleDif, out angleDifAbs, GetClimbRotation(reverse));

		if(angleDifAbs <= SingletonPrefab<Backbone>.instance.store.parameters.moveSpecStartWalkAngle)
		{
			// Dividing the per-tick distance by the climb length makes progress a fraction of the
			// path: a climb of length 4 at speed 0.5 advances 0.125 a tick, eight ticks in all.
			walkProgress = Mathf.Clamp01(walkProgress + (GetWalkSpeed() / ((Vector3)nextClimbPoint.climb).magnitude) * (reverse ? -1 : 1));
			SetOffset(GetClimbPosition());
		}

		return reverse ? walkProgress <= 0f : walkProgress >= 1f;
	}

	private Vector3 GetClimbPosition()
	{
		Vector3 climbStart = nextClimbPoint.climbFromPosition;
		Vector3 climbDif = Vector3.Lerp(Vector3.zero, (Vector3)nextClimbPoint.climb, walkProgress);

		return climbStart + climbDif;
	}

	private float GetClimbRotation(bool reverse = false)
	{
		// Raising progress to 2.5 keeps pitch near its start for most of the path: at 0.5 only
		// about 18% of the change applies. Reversed, progress runs from 1 to 0, so the descent
		// starts level and tilts toward the downward pitch near the bottom.
		return reverse ?
			Mathf.LerpAngle(targetClimbAngle, startClimbAngle, Mathf.Pow(walkProgress, 2.5f)) :
			Mathf.LerpAngle(startClimbAngle, targetClimbAngle, Mathf.Pow(walkProgress, 2.5f));
	}
	#endregion

	#region Walking To Final Locations
	private void WalkToBaskingSpot()
	{
		// Finds the land bounds under the top of the climb; a negative result means none, and the
		// animal climbs back down.
		int newBoundsNumber = o.hosting.hostObject.container.GetContainerContainingPosition(contained.offset[0], landOnly: true);

		if(newBoundsNumber >= 0)
		{
			Bounds myBounds = o.hosting.hostObject.container.GetBoundsByNumber(newBoundsNumber);

			// Picks a spot between 20% and 80% of the bounds' width and depth from its min corner,
			// so it never lies within the outer fifth on any side.
			baskingSpot = new Vector3(o.model.RandomRange(0.2f, 0.8f) * myBounds.size.x, 0, o.model.RandomRange(0.2f, 0.8f) * myBounds.size.z) + myBounds.min;

			state = State.WalkingA;
			contained.myBoundsNumber = newBoundsNumber;
			contained.SetAndUpdateRotation(0, Quaternion.Euler(currentRotation.eulerAngles.SetX(0)));
			SetOffset(contained.offset[0].SetY(contained.GetBounds().min.y));		// Lock height to the land spot
		}
		else
		{
			UnityEngine.Debug.LogWarning("Could not find a land container in this location. Climbing down.");

			StartDescending();
			// Set after StartDescending, which sets no animation itself.
			o.Do(Events.SetAnimation, AnimationData.Create("move.land"));
		}
	}

	private void WalkToDescendingSpot()
	{
		// With no host nothing changes: the state stays Basking with an expired counter, so Bask
		// succeeds next tick and this retries.
		if(o.hosting.hostObject != null)		// Check we're not in a reload situation
		{
			ClimbPoint newPoint = o.hosting.hostObject.container.GetRandomClimbPointInContainerNumber(contained.myBoundsNumber);

			// May be null if the container has no climb point; keep basking and try again later.
			if(newPoint == null)
			{
				StartBasking();
				return;
			}

			nextClimbPoint = newPoint;
			state = State.WalkingB;
			o.Do(Events.SetAnimation, AnimationData.Create("move.land"));
		}
	}

	private bool Walk(Vector3 target)
	{
		float angleDifAbs, angleDif;
		TurnToLookAt(target, out angleDif, out angleDifAbs, 0f);		// Turn land switch back to 0

		if(angleDifAbs <= SingletonPrefab<Backbone>.instance.store.parameters.moveSpecStartWalkAngle)
		{
			// Animation
			if(angleDifAbs > 5f)
			{
				// Blend weight grows with heading error relative to the start walk angle; errors
				// of 5 degrees or less play the plain walk.
				o.Do(Events.SetAnimation, AnimationData.Create("move.land").ManualBlend(Mathf.Sign(angleDif) > 0f ? "turnRight.land" : "turnLeft.land", Mathf.Clamp01(angleDifAbs / SingletonPrefab<Backbone>.instance.store.parameters.moveSpecStartWalkAngle), animationTurnSpeed));
			}
			else
			{
				o.Do(Events.SetAnimation, AnimationData.Create("move.land"));
			}

			// Speed
			Vector3 delta = target - contained.offset[0];
			// Speed falls off linearly with heading error: with a start angle of 30 and an error
			// of 15 it walks at half speed; a zero start angle skips the division and uses full
			// speed.
			Vector3 moveThisFrame = delta.normalized * GetWalkSpeed() * (SingletonPrefab<Backbone>.instance.store.parameters.moveSpecStartWalkAngle == 0f ? 1f : 1f - angleDifAbs / SingletonPrefab<Backbone>.instance.store.parameters.moveSpecStartWalkAngle);

			// Snaps onto the target when the remaining distance is shorter than this tick's step,
			// so the walk never overshoots.
			if(delta.sqrMagnitude < moveThisFrame.sqrMagnitude)			// Final move
			{
				SetOffset(target);
				return true;
			}
			else
			{
				AddOffset(moveThisFrame);
				return false;
			}
		}
		else
		{
			// Too far off heading: turn in place at full turn blend without moving.
			o.Do(Events.SetAnimation, AnimationData.Create("move.land").ManualBlend(Mathf.Sign(angleDif) > 0f ? "turnRight.land" : "turnLeft.land", 1f, animationTurnSpeed));
			return false;
		}
	}
	#endregion

	#region Helper Methods
	private void TurnToLookAt(Vector3 target, out float angleDif, out float angleDifAbs, float setXTo)
	{
		// A target at the current position gives LookRotation no direction, so no error is
		// reported and the rotation is left alone.
		if(target == contained.offset[0])
		{
			angleDif = 0f;
			angleDifAbs = 0f;
			return;
		}

		Quaternion rotateTo = Quaternion.LookRotation(target - contained.offset[0]);
		// DeltaAngle gives the signed yaw error in -180..180, whose sign picks the turn side; the
		// values returned are from before this tick's turn.
		angleDif = Mathf.DeltaAngle(currentRotation.eulerAngles.y, rotateTo.eulerAngles.y);
		angleDifAbs = Mathf.Abs(angleDif);

		// Large errors turn by at most GetTurnSpeed degrees per tick, snapping when less remains;
		// small errors snap straight to the target yaw. Pitch is set to setXTo either way.
		if(angleDifAbs > Parameters.values.minimumAngleForTurnAnimation)
		{
			float delta = GetTurnSpeed();

			if(angleDifAbs < delta)
			{
				contained.SetAndUpdateRotation(0, Quaternion.Euler(setXTo, rotateTo.eulerAngles.y, 0f));
			}
			else
			{
				contained.SetAndUpdateRotation(0, Quaternion.Euler(setXTo, currentRotation.eulerAngles.y + delta * Mathf.Sign(angleDif), 0f));
			}
		}
		else
		{
			contained.SetAndUpdateRotation(0, Quaternion.Euler(rotateTo.eulerAngles.SetX(setXTo)));
		}
	}

	private float GetTurnSpeed()
	{
		// Half a degree per tick at game speed 1.
		return 0.5f * ModelThread.GetGameSpeed();
	}
	#endregion

	#region Basking On Final Location
	private void StartBasking()
	{
		state = State.Basking;

		// Randomised between half and all of baskingPeriod.
		counter = GetBaskingPeriod();
		o.Do(Events.SetAnimation, AnimationData.Create("static.land"));
	}

	private bool Bask()
	{
		counter -= ModelThread.GetGameSpeed();

		return counter <= 0;
	}
	#endregion

	private bool Float()
	{
		// Rotation moves from startAngle to targetAngle in step with float progress.
		UpdateTurn(walkProgress);			// Don't use angleDifAbs here, just keep rotating

		// Progress is the fraction of floatAway covered; a zero floatAway divides a positive speed
		// by zero, giving infinity, which clamps to 1 and ends floating at once.
		walkProgress = Mathf.Clamp01(walkProgress + GetWalkSpeed() / floatAway.magnitude);
		SetOffset(GetFloatPosition());

		return walkProgress >= 1f;
	}

	private Vector3 GetFloatPosition()
	{
		// The float path starts offset from the climb bottom by the size-scaled yDifWalkFloat, the
		// same start used when floatAway was measured.
		Vector3 climbStart = nextClimbPoint.climbFromPosition + GetFloatWalkYDif();
		Vector3 climbDif = Vector3.Lerp(Vector3.zero, floatAway, walkProgress);

		return climbStart + climbDif;
	}

	#region Climb Back Into Water?
	// Find a valid bounds container in the right Y level we won't trigger the Climb until the water bounds was calculated
	private void ReleaseToNonLandContainer()
	{
		// With no host nothing changes: the state stays Floating at full progress, so Float
		// finishes again next tick and this retries.
		if(o.hosting.hostObject != null)		// Check we're not in a reload situation
		{
			int newBoundsNumber = GetAdjustedBoundNumberForCurrentPosition();

			if(newBoundsNumber == -1)
			{
				UnityEngine.Debug.LogWarning("Could not find a water container in this location. Jump to random.");
				newBoundsNumber = o.hosting.hostObject.container.GetRandomBoundsNumber(true, false);
			}

			// Moves the object into the chosen bounds, restores normal movement and restarts the
			// in-water wait at the full climbOutAfter.
			o.contained.MoveToBounds(newBoundsNumber);
			o.Do(Events.SetNormalMovementEnabled, true);

			nextClimbPoint = null;
			onLand = false;
			counter = spec.climbOutAfter;
		}
	}

	private int GetAdjustedBoundNumberForCurrentPosition()
	{
		int adjustedBoundNumber = 0;
		foreach(Bounds bounds in contained.advancedSpotMovement.allAdjustedBounds)
		{
			// Returns the index of the first non-land bounds in list order that contains the
			// current position, or -1.
			if(!o.hosting.hostObject.container.IsLandOnlyByNumber(adjustedBoundNumber) && bounds.Contains(contained.offset[0]))
			{
				return adjustedBoundNumber;
			}

			adjustedBoundNumber++;
		}

		return -1;
	}
	#endregion

	private void AddOffset(Vector3 toAdd)
	{
		SetOffset(o.contained.offset[0] + toAdd);
	}

	private void SetOffset(Vector3 v)
	{
		contained.SetAndUpdateOffset(0, v);
	}


	#region Helper Methods
	private float GetWalkSpeed()
	{
		// Distance per tick, scaled by animal size and game speed, so every step using it speeds
		// up with the game.
		return spec.walkSpeed * o.animal.GetVolumeSizeFactor() * ModelThread.GetGameSpeed();
	}

	private int GetClimbOutPeriod()
	{
		// Random wait from half to all of climbOutAfter: 600 gives 300 to 600.
		return Mathf.RoundToInt(spec.climbOutAfter * o.model.RandomRange(0.5f, 1f));
	}

	private int GetBaskingPeriod()
	{
		return Mathf.RoundToInt(spec.baskingPeriod * o.model.RandomRange(0.5f, 1f));
	}

	private Vector3 GetFloatWalkYDif()
	{
		return new Vector3(0f, spec.yDifWalkFloat * o.animal.GetVolumeSizeFactor(), 0f);
	}
	#endregion
}
