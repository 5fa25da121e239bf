/*
 * Answers per-object aquascaping queries through the spec's shared AnimalStats and size, and
 * places the interaction point and angle relative to the host. RegisterCallbacks caches the spec,
 * so it must run before any query.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;

public class AquascapingData : ObjectDataChild
{
	AquascapingSpec spec;

	public override void RegisterCallbacks()
	{
		o.RegisterGet(this, Events.GetAnimalStats, GetAnimalStats);
		o.RegisterGet(this, Events.GetStickers, GetStickers);
		o.RegisterGet(this, Events.IsAllRequirementsMet, IsAllRequirementsMet);
		o.RegisterGet(this, Events.PrestigeEnjoyChance, PrestigeEnjoyChance);

		spec = o.GetSpec().aquascaping;
	}

	public List<StickerData> GetStickers()
	{
		return spec.stats.GetStickers(o, o.GetSpec());
	}

	AnimalStats GetAnimalStats()
	{
		return spec.stats;
	}

	internal bool IsAllRequirementsMet()
	{
		return GetAnimalStats().IsAllRequirementsMet(o);
	}

	internal Vector3 GetInteractionPosition()
	{
		// Rotates the spec offset by the object's angle, then adds the object's position minus the
		// host's position, giving a point relative to the host.
		return ((Vector3)spec.interactionPosition).Rotate(o.Get<int>(Events.GetAngle)) + o.Get<Vector3>(Events.GetPosition) - o.hosting.hostObject.Get<Vector3>(Events.GetPosition);
	}

	internal int GetInteractionAngle()
	{
		return o.Get<int>(Events.GetAngle) + spec.interactionAngle;
	}

    public int PrestigeEnjoyChance()
    {
        var stats = GetAnimalStats();
        // The second argument counts objects on the same host that share this object's modified
        // id; with no host the count is 1.
        return PrestigeCalculator.GetPrestigeChance(GetEquivalentSize(), o.hosting.hostObject == null ? 1 : o.hosting.hostObject.hosting.GetObjectsHostedOnMe().Count(child => child.GetModifiedId() == o.GetModifiedId()));
    }

    internal int GetEquivalentSize()
    {
		return spec.GetEquivalentSize();
    }
}
