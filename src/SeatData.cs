/*
 * Seats guests on a multi-seat object to restore one moodlet. A guest is drawn only if that
 * moodlet needs help and a free seat can be reserved; on viewing it attaches here and its timer
 * starts at 0. Update advances timers by game speed: the guest blends into the seat over
 * SitDuration ticks, has the moodlet reset once, blends out over the last SitDuration before
 * sitTime, then stands up. Per-seat arrays share one index and spec.seats.Length.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class SeatData : ObjectDataChild
{
	/// <summary>
	/// A timer of -1 with no UID is a free seat; with a UID at or below -1 it counts down while the
	/// reserving guest has not arrived; from 0 up it counts seated ticks.
	/// </summary>
	public int[] timers;
	public bool[] resetMoodlet;
	/// <summary>
	/// 0 marks an unreserved seat.
	/// </summary>
	public int[] objectsUIDs;
	public Coord[] originalPositions;

	SeatSpec spec;
	Coord[] rotatedSeats;

	/// <summary>
	/// Allocated in Init and refilled from objectsUIDs in Load.
	/// </summary>
	ObjectData[] objects;

	const float SitDuration = 30;

	public override void RegisterCallbacks()
	{
		o.RegisterDo(this, Events.Create, Create);
		o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
		o.RegisterDo(this, Events.PostAssignToGameScene2, PostAssignToGameScene2);
		o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
		o.RegisterDo(this, Events.Init, Init);
		o.RegisterDo(this, Events.Load, Load);
		o.OnUpdate += Update;
		o.model.AddUpdateObject(o);
		o.RegisterGet<ObjectData, bool>(this, Events.IsAttractedByMe, IsAttractedByMe);
		o.RegisterDo<ObjectData>(this, Events.AttractionViewedBy, AttractionViewedBy);
		o.RegisterGet<ObjectData, ICollection<CoordAngle>>(this, Events.GetAttractionCoordAngles, GetAttractionCoordAngles);
		o.RegisterGet(this, Events.GetAddToFaceAngle, GetAddToFaceAngle);
		spec = o.GetSpec().seat;
	}

	void Create()
	{
		timers = new int[spec.seats.Length];
		for (int i = 0; i < timers.Length; i++)
		{
			timers[i] = -1;
		}
		resetMoodlet = new bool[spec.seats.Length];
		objectsUIDs = new int[spec.seats.Length];
		originalPositions = new Coord[spec.seats.Length];
	}

	void AddedToGameWorld()
	{
		CacheSeatPositions();
	}

	void Init()
	{
		objects = new ObjectData[spec.seats.Length];
	}

	/// <summary>
	/// Init must have allocated objects first; any seat whose guest UID no longer resolves is reset
	/// to free.
	/// </summary>
	void Load()
	{
		if (resetMoodlet == null)
		{
			resetMoodlet = new bool[spec.seats.Length];
		}

		if (o.inGameWorld)
		{
			CacheSeatPositions();
		}

		for (int i = 0; i < objectsUIDs.Length; i++)
		{
			objects[i] = o.model.GetObjectByUID(objectsUIDs[i]);
			if (objects[i] == null) // Reset the seat.
			{
				objectsUIDs[i] = 0;
				timers[i] = -1;
				resetMoodlet[i] = false;
			}
		}
	}

	/// <summary>
	/// Restores poses after scene assignment using the same phases as Update, without advancing
	/// timers or resetting moodlets.
	/// </summary>
	void PostAssignToGameScene2()
	{
		for (int i = 0; i < objectsUIDs.Length; i++)
		{
			if (objectsUIDs[i] != 0 && timers[i] > -1) // Must be sitting
			{
				// A timer of 15 with SitDuration 30 gives blend 0.5.
				if (timers[i] > 0 && timers[i] < SitDuration)
				{
					DoSit(i, timers[i] / SitDuration);
				}
				else if (timers[i] >= spec.sitTime)
				{
					GetUp(i);
				}
				else if (timers[i] > spec.sitTime - SitDuration)
				{
					// Blend-out: with sitTime 300, timer 285 gives |(-15 % 30) / 30| = 0.5,
					// falling toward 0 as the timer nears 300.
					DoSit(i, Mathf.Abs(((timers[i] - spec.sitTime) % SitDuration) / SitDuration));
				}
				else if (timers[i] >= SitDuration)
				{
					DoSit(i, 1);
				}
			}
		}
	}

	void CacheSeatPositions()
	{
		rotatedSeats = new Coord[spec.seats.Length];
		for (int i = 0; i < timers.Length; i++)
		{
			rotatedSeats[i] = spec.seats[i].Rotate(o.Get<int>(Events.GetAngle));
		}
	}

	void Update()
	{
		for (int i = 0; i < objectsUIDs.Length; i++)
		{
			if (objectsUIDs[i] != 0 && timers[i] > -1) // Must be sitting
			{
				timers[i] += ModelThread.GetGameSpeed();
				if (timers[i] > 0 && timers[i] < SitDuration)
				{
					DoSit(i, timers[i] / SitDuration);
				}
				else if (timers[i] >= spec.sitTime)
				{
					GetUp(i);
				}
				else if (timers[i] > spec.sitTime - SitDuration)
				{
					DoSit(i, Mathf.Abs(((timers[i] - spec.sitTime) % SitDuration) / SitDuration));
				}
				else if (timers[i] >= SitDuration)
				{
					// resetMoodlet makes the moodlet reset and the prestige thought happen only
					// once per sit.
					if (objects[i] != null && !resetMoodlet[i])
					{
						objects[i].guest.ResetMoodlet(spec.moodlet, spec.moodResetMultiplier);
						if (spec.prestige > 0)
						{
							objects[i].guest.AddThought(spec.prestige, SS.Get("unique", SS.Get(o.specId)));
						}
						DoSit(i, 1);
						resetMoodlet[i] = true;
					}
				}
			}
			else if (objectsUIDs[i] != 0 && timers[i] <= -1) // Occupied by an unreachable guest
			{
				timers[i] -= ModelThread.GetGameSpeed();
				// A guest that has not arrived holds the seat until the countdown reaches -1200,
				// then the seat is freed.
				if (timers[i] <= -5 * 240)
				{
					objectsUIDs[i] = 0;
					objects[i] = null;
					timers[i] = -1;
					resetMoodlet[i] = false;
				}
			}
		}
	}

	void DoSit(int i, float blend)
	{
		if (objects[i] != null)
		{
			// Eased lerp from the guest's coord before sitting (blend 0) to the seat's world
			// position (blend 1).
			var pos = Vector3.Lerp(originalPositions[i].ToVector(), o.Get<Vector3>(Events.GetPosition) + rotatedSeats[i].ToVector(), GoEaseQuadratic.EaseInOut(blend));
			objects[i].free.SetPosition(pos);
			objects[i].Do<AnimationData>(Events.SetAnimation, AnimationData.Create("static").ManualBlend(spec.sitAnimation, GoEaseQuadratic.EaseInOut(blend), 1));
		}
	}

	bool IsAttractedByMe(ObjectData sitter)
	{
		// ReserveSeatPosition runs as part of this check, so a true answer already holds a seat
		// under the sitter's UID.
		return sitter.HasSpec("guest") && sitter.guest.IsMoodletIssue(spec.moodlet) && ReserveSeatPosition(sitter) >= 0;
	}

	ICollection<CoordAngle> GetAttractionCoordAngles(ObjectData sitter)
	{
		var seat = GetSeatPosition(sitter);
		var coords = new List<CoordAngle>();
		if (seat >= 0)
		{
			var gridPos = rotatedSeats[seat] + o.Get<Coord>(Events.GetPositionCoord);

			// Keeps accessible 'v' coords exactly one step from the seat, shuffled with the
			// model's random source so approach spots vary.
			foreach (CoordAngle ca in o.map.CycleAccessibleCoords('v', true))
			{
				if ((ca.coord - gridPos).magnitude == 1)
				{
					coords.Add(ca);
				}
			}

			coords.Shuffle(o.model.RandomRange);
			return coords;
		}
		else
		{
			// Logs instead of throwing and returns an empty list.
			Debug.LogException(new System.Exception("Error: No seat reserved for this sitter"));
		}

		return coords;
	}

	void AttractionViewedBy(ObjectData sitter)
	{
		var seat = GetSeatPosition(sitter);
		if (seat >= 0)
		{
			sitter.Do<ObjectData>(Events.AttachToHost, o);
			sitter.free.move.LiftOutOfWalkSpaceTemporarily();
			// Saved so blending and GetUp can return the guest here; timer 0 starts the sit-in.
			originalPositions[seat] = sitter.Get<Coord>(Events.GetPositionCoord);
			timers[seat] = 0;
		}
	}

	int ReserveSeatPosition(ObjectData o)
	{
		for (int i = 0; i < objectsUIDs.Length; i++)
		{
			if (objectsUIDs[i] == 0)
			{
				objectsUIDs[i] = o.uid;
				objects[i] = o.model.GetObjectByUID(o.uid);
				return i;
			}
		}
		return -1;
	}

	int GetSeatPosition(ObjectData o)
	{
		for (int i = 0; i < objectsUIDs.Length; i++)
		{
			if (objectsUIDs[i] == o.uid)
			{
				return i;
			}
		}
		return -1;
	}

	void GetUp(int i)
	{
		// The guest is looked up before the seat is cleared; the seat is freed even if the guest
		// no longer exists.
		var parent = o.model.GetObjectByUID(objectsUIDs[i]);
		objectsUIDs[i] = 0;
		objects[i] = null;
		timers[i] = -1;
		resetMoodlet[i] = false;
		if (parent != null)
		{
			parent.hosting.DetachFromHost();
			parent.free.SetPosition(originalPositions[i].ToVector());
		}
	}

	void RemovedFromGameWorld()
	{
		for (int i = 0; i < timers.Length; i++)
		{
			// Seated guests are stood up; reserved but unseated ones are only released.
			if (objectsUIDs[i] != 0 && timers[i] > -1) // Must be sitting
			{
				GetUp(i);
			}
			objectsUIDs[i] = 0;
			objects[i] = null;
			timers[i] = -1;
			resetMoodlet[i] = false;
		}
	}

	int GetAddToFaceAngle()
	{
		return 180;
	}
}
