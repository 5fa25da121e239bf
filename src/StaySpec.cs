/*
 * Holds stay settings and adds a StayData to the contained part when it lacks one.
 */
using UnityEngine;

public class StaySpec : AbstractObjectSpec {
	public float height;
	public bool appearOnLand;

	public override void Load (ObjectSpec spec) {
	}

	public override void CreateData (ObjectData o) {
		if (o.contained.stay == null)
			o.contained.stay = new StayData();
	}
}
