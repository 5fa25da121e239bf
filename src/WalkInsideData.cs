/*
 * Lets one guest walk into the object, stay inside, and walk back out, which fixes a moodlet.
 * AttractionViewedBy records the guest's position and angle, attaches the guest to this host and
 * starts the timer. Update moves the guest in a straight line to the rotated walk-to coordinate,
 * applies the moodlet reset and any prestige once inside, then turns the guest and walks it back.
 * Leave then detaches the guest and restores its position. The cached coordinate and person are
 * rebuilt on Load.
 */
using UnityEngine;

public class WalkInsideData : ObjectDataChild {

	public int personUID;
	/// <summary>
	/// -1 means no visit is running.
	/// </summary>
	public int timer = -1;
	public int price;

	public Coord originalPosition;
	public int originalAngle;

	public bool beingCleaned;

	public bool resetMoodlet;
	public bool spun180;

	private WalkInsideSpec spec;

	private ObjectData person;
	private Coord rotatedWalkToCoord;
	private float speed;
	private float walkPeriod;

	public override void RegisterCallbacks(){
		o.RegisterDo(this, Events.AddedToGameWorld, ()=>AddedToGameWorld());
		o.RegisterDo(this, Events.RemovedFromGameWorld, ()=>RemovedFromGameWorld());
		o.RegisterDo(this, Events.Load, ()=>Load());
		o.OnUpdate += Update;
		o.model.AddUpdateObject(o);
		o.RegisterGet(this, Events.IsAttractedByMe, (ObjectData viewingObject) => IsAttractedByMe(viewingObject));
		o.RegisterDo<ObjectData>(this, Events.AttractionViewedBy, (ObjectData viewingObject) => AttractionViewedBy(viewingObject));
		o.RegisterDo<bool>(this, Events.BeingCleaned, (bool v) => BeingCleaned(v));

		this.spec = o.GetSpec ().walkInside;
	}

	private void AddedToGameWorld(){
		CacheWalkToCoord ();
	}

	private void Load(){
		if (o.inGameWorld) {
			CacheWalkToCoord ();
		}
		if (this.personUID != 0) {
			CachePerson ();
		}
	}

	private void CacheWalkToCoord(){
		// The walk-to offset is rotated by the object's angle and added to its position.
		this.rotatedWalkToCoord = o.Get<Coord> (Events.GetPositionCoord) + this.spec.walkToCoord.Rotate (o.Get<int> (Events.GetAngle));
	}

	private void CachePerson(){
		person = o.model.GetObjectByUID (this.personUID);
		if (person != null) {
			this.speed = person.GetSpec ().free.move.speed;
			// walkPeriod is distance over speed, rounded; for example, distance 2 at speed 0.5
			// gives 4. If the person is gone, the UID is cleared so Update stops.
			this.walkPeriod = Mathf.RoundToInt((this.rotatedWalkToCoord.ToVector() - this.originalPosition.ToVector()).magnitude / this.speed);
		} else {
			this.personUID = 0;
		}
	}

	private void Update(){
		if(this.personUID != 0 && this.timer != -1){
			 this.timer += ModelThread.GetGameSpeed();
			 // Phases run as follows: walk in, stay until insideTime + walkPeriod, walk out, then
			 // leave. With insideTime 10 and walkPeriod 4, the guest walks in during 1–3, stays
			 // during 4–13, walks out during 14–17, and leaves at 18 or later.
			 if(this.timer > 0 && this.timer < this.walkPeriod){
			 	WalkIn(this.timer / this.walkPeriod);
			 }else if(this.timer >= this.spec.insideTime + 2 * this.walkPeriod){
			 	Leave();
			 }else if(this.timer >= this.spec.insideTime + this.walkPeriod){
			 	// Turning and the door animation happen once per visit.
			 	if(!this.spun180){
			 		this.person.free.SetAngle (Utility.Mod (this.originalAngle + 180, 360));

			 		o.Do(Events.SetAnimation, AnimationData.Create("open").Speed(2.5f).Cycles(1).ForwardAndReverse().PauseOnCycle(1.6f));
			 		o.Do(Events.PlaySound, "finish");
			 		this.spun180 = true;
			 	}
			 	// The fraction falls from 1 to 0. For example, timer 14 gives |14 - 10 - 8| / 4 =
			 	// 1, and timer 16 gives 0.5, moving the guest back toward the original spot.
			 	WalkIn(Mathf.Abs((this.timer - this.spec.insideTime - 2 * this.walkPeriod) / this.walkPeriod));
			 }else if(this.timer >= this.walkPeriod && !this.resetMoodlet){
			 	this.person.guest.ResetMoodlet(this.spec.fixesMoodlet, 1f);
			 	if(spec.prestige > 0){
					person.guest.AddThought(spec.prestige, SS.Get("unique", new System.Object[]{SS.Get(o.specId)}));
				}
			 	this.person.Do(Events.SetAnimation, AnimationData.Create("static"));
			 	this.resetMoodlet = true;
			 }
		}
	}

	private void WalkIn(float t){
        this.person.Do(Events.SetAnimation, AnimationData.Create("move").Speed(this.speed).IsMovement());
        Vector3 pos = Vector3.Lerp(this.originalPosition.ToVector(), this.rotatedWalkToCoord.ToVector(), t);
        this.person.free.SetPosition (pos);
	}

	private bool IsAttractedByMe(ObjectData viewingObject){
		// A guest is attracted only when the object is free and not being cleaned, it fixes a
		// moodlet the guest has an issue with, and the guest holds no guest-use item.
		return !this.beingCleaned && this.personUID == 0 &&viewingObject.HasSpec("guest") && this.spec.fixesMoodlet != GuestData.Moodlet.None && viewingObject.guest.IsMoodletIssue(this.spec.fixesMoodlet) && !ItemData.DoesHostHaveItemOfClass(viewingObject, "guestUseItem");
	}

	private void AttractionViewedBy(ObjectData viewingObject){
		// A second guest is ignored while one is inside.
		if(this.personUID != 0) return;

		this.timer = 0;
		this.resetMoodlet = false;
		this.spun180 = false;
		o.Do(Events.SetAnimation, AnimationData.Create("open").Speed(2.5f).Cycles(1).ForwardAndReverse().PauseOnCycle(1.6f));

		originalPosition = viewingObject.Get<Coord>(Events.GetPositionCoord);
		originalAngle = viewingObject.Get<int>(Events.GetAngle);
		personUID = viewingObject.uid;
		CachePerson ();

		viewingObject.Do(Events.AttachToHost, o);
		// Lifting the guest out of walk space keeps the tween from conflicting with normal
		// movement.
		viewingObject.free.move.LiftOutOfWalkSpaceTemporarily ();
	}

	private void Leave(){
		timer = -1;
		resetMoodlet = false;
		spun180 = false;
		person.hosting.DetachFromHost();
		person.free.SetPosition(originalPosition.ToVector());
		person = null;
		personUID = 0;
		originalPosition = null;
		originalAngle = 0;
	}

	private void RemovedFromGameWorld(){
		// A running visit ends through Leave; otherwise only the stored guest references are
		// dropped.
		if(this.personUID != 0 && this.timer != -1){
			Leave();
		}else if(this.personUID != 0){
			person = null;
			personUID = 0;
			originalPosition = null;
			originalAngle = 0;
		}
	}

	private void BeingCleaned(bool v){
		this.beingCleaned = v;
	}
}
