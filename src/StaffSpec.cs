/*
 * Makes each object spec apply a fixed mesh selection for visuals and gives each object a
 * StaffData when it has none; unlike StaffData, this visual ignores any staff appearance.
 */
using System.Collections.Generic;
using UnityEngine;

public class StaffSpec : AbstractObjectSpec {
	private ObjectSpec spec;

	public override void Load (ObjectSpec spec) {
		spec.RegisterDo<VisualObject>(this, EventsSpec.EditVisualObject, EditVisualObject);
		this.spec = spec;
	}

	public override void CreateData (ObjectData o) {
		if (o.staff == null)
			o.staff = new StaffData();
	}

	private void EditVisualObject (VisualObject vo) {
		var selector = spec.fbx.selectMesh;
		selector.SelectMeshes(vo, new List<int>() { 1, 1 }, new List<int>() { 0, 0, 0, 0, 0 }, new List<int>() { 0, 0, 0, 0, 0 }, null);
	}
}
