/*
 * Chooses and remembers a start position for a contained object inside given bounds. Integer x and
 * z are rolled once and reused until the object leaves the world. Height comes from the sand under
 * that point or from a fixed offset above the bounds' floor.
 */
using UnityEngine;

public class StayData : ObjectDataChild {
	private StaySpec spec;
	private ContainedData contained;

	/// <summary>
	/// The stored start x and z. 0 means not chosen yet, so a roll that rounds to 0 is rolled again
	/// on the next call.
	/// </summary>
	public int m;
	public int n;

	public override void RegisterCallbacks () {
		o.RegisterGet<Bounds, Vector3, Vector3>(this, Events.ContainedGetStarting, ContainedGetStarting);
		o.RegisterGet(this, Events.IsAllowedOnLand, IsAllowedOnLand);
		o.RegisterGet(this, Events.IsLandOnly, IsLandOnly);
		o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
		spec = o.GetSpec().contained.stay;
		contained = o.contained;
	}

	private Vector3 ContainedGetStarting (Bounds b, Vector3 p) {
		var appearOnLand = spec.appearOnLand;
		if (m == 0)
			m = Mathf.RoundToInt(o.model.RandomRange(0f, 1f) * b.size.x + b.min.x);
		if (n == 0)
			n = Mathf.RoundToInt(o.model.RandomRange(0f, 1f) * b.size.z + b.min.z);
		// A spec height of 0 selects sand height.
		var Y = spec.height == 0 ? GetSandHeight() : spec.height + b.min.y;
		return new Vector3(m, Y, n);
	}

	private float GetSandHeight () {
		return contained.GetHeightOfSand(new Vector3(m, 0, n));
	}

	private bool IsLandOnly () {
		return spec.appearOnLand;
	}

	private bool IsAllowedOnLand () {
		return spec.appearOnLand;
	}

	private void RemovedFromGameWorld () {
		m = 0;
		n = 0;
	}
}
