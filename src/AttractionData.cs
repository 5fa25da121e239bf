/*
 * Registers an attraction as an interaction listener on each grid coord of its aura, and calls
 * guests that enter those coords when they are attractable and accepted. The aura is built on
 * entering the world or after load, rebuilt a random delay after floor grid changes, and torn down
 * on removal. Unregistering walks attractionCoords, so that set must match the registered
 * listeners.
 */
using System.Collections.Generic;

public class AttractionData : ObjectDataChild
{
	AttractionSpec spec;
	HashSet<Coord> attractionCoords;
	/// <summary>
	/// Tick at which to rebuild the aura; 0 means no rebuild is pending.
	/// </summary>
	int gridUpdated;
	/// <summary>
	/// Skips the first grid update after load, because the aura was just built.
	/// </summary>
	bool skipFirstUpdate;

	public override void RegisterCallbacks()
	{
		o.OnUpdate += Update;
		o.model.AddUpdateObject(o);
		o.RegisterDo(this, Events.PostLoad, PostLoad);
		o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
		o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
		o.RegisterDo<ObjectData>(this, Events.ObjectEntered, ObjectEntered);
		o.RegisterDo(this, Events.FloorGridUpdated, FloorGridUpdated);
		o.RegisterGet(this, Events.GetAttractionRange, GetAttractionRange);
		spec = o.GetSpec().attraction;
	}

	void PostLoad()
	{
		if (o.inGameWorld)
		{
			SetUpAttractionAura();
			skipFirstUpdate = true;
		}
	}

	void AddedToGameWorld()
	{
		SetUpAttractionAura();
	}

	void Update()
	{
		if (!o.inGameWorld)
		{
			return;
		}
		if (gridUpdated >= 1 && o.model.tickNumber >= gridUpdated)
		{
			SetUpAttractionAura();
			gridUpdated = 0;
		}
	}

	void SetUpAttractionAura()
	{
		// Old listeners are dropped first so a rebuild leaves no stale coords registered.
		UnregisterListenersIfAny();
		var center = o.Get<Coord>(Events.GetPositionCoord);
		attractionCoords = new HashSet<Coord>(spec.GetAttractionCoordsInternal(center, o.Get<int>(Events.GetAngle), o.model, o));

		// Listen for attractable guests
		foreach (Coord offset in attractionCoords)
		{
			o.model.interaction.RegisterListenerAtCoord(offset, o);
		}
	}

	void FloorGridUpdated()
	{
		if (skipFirstUpdate)
		{
			skipFirstUpdate = false;
			return;
		}
		if (gridUpdated == 0)
		{
			// A pending rebuild is not rescheduled, so a burst of grid updates causes one rebuild,
			// delayed by RandomRange(1, 60) ticks.
			gridUpdated = o.model.RandomRange(1, 60) + o.model.tickNumber;
		}
	}

	void ObjectEntered(ObjectData enteringObject)
	{
		var gridPos = enteringObject.Get<Coord>(Events.GetPositionCoord);
		if (attractionCoords.Contains(gridPos))
		{
			// The guest must report itself attractable (false if unanswered) and this object must
			// accept it.
			if (!enteringObject.GetWithDefault<bool>(Events.IsAttractable, false) || !o.Get<ObjectData, bool>(Events.IsAttractedByMe, enteringObject))
			{
				return;
			}
			enteringObject.Do<ObjectData>(Events.CalledToAttraction, o);
		}
	}

	void RemovedFromGameWorld()
	{
		UnregisterListenersIfAny();
	}

	void UnregisterListenersIfAny()
	{
		if (attractionCoords != null)
		{
			foreach (Coord offset in attractionCoords)
			{
				o.model.interaction.UnregisterListenerAtCoord(offset, o);
			}
			attractionCoords = null;
		}
	}

	int GetAttractionRange()
	{
		return spec.range;
	}
}
