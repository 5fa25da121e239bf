/*
 * Keeps visual objects in ordered slots that are reused from one pass to the next. Within a pass,
 * each GetVO or PlaceVO call claims the next slot: it reuses the object there when the spec and
 * data object match, and otherwise recycles it and puts a new one in its place. Finish ends a pass
 * by recycling the slots the pass did not claim. The vos and voData lists always have the same
 * length, one entry per slot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//VisualObjectManager :|
public class VOManager {

	/// <summary>
	/// Number of slots claimed in the current pass, and so the index of the slot the next GetVO
	/// call uses; Finish and Clear reset it to zero.
	/// </summary>
	private int voCount; //numActive?
	private List<VisualObject> vos = new List<VisualObject>();
	/// <summary>
	/// The data object each slot was built for, or null for objects made from a spec alone; reuse
	/// compares it by reference.
	/// </summary>
	private List<ObjectData> voData = new List<ObjectData>();
	private bool desaturate;
	public VOManager(bool desaturate = false) {
		this.desaturate = desaturate;
	}

	/// <summary>
	/// Removes from the end so both lists stay aligned, e.g. five slots with three claimed removes
	/// index 4, then index 3.
	/// </summary>
	public void Finish() {
		while (vos.Count > voCount) {
			int i = vos.Count - 1;
			vos[i].Recycle();
			vos.RemoveAt(i);
			voData.RemoveAt(i);
		}
		// Without this reset the next pass would append after the old slots instead of reusing
		// them.
		voCount = 0;
	}

	public VisualObject GetVO(ObjectData o) {
		return GetVO(o.GetSpec(), o, null, 0);
	}

	public VisualObject GetVO(ObjectSpec spec) {
		return GetVO(spec, null, null, 0);
	}

	/// <summary>
	/// Reuses the slot at voCount when its spec and data object match, otherwise recycles it and creates a
	/// replacement in the same slot, so the list order follows the order of calls within a pass.
	/// </summary>
	private VisualObject GetVO(ObjectSpec spec, ObjectData o, Coord c, int angle) {
		VisualObject vo;
		if (vos.Count > voCount) {
			if (vos[voCount].Matches(spec) && voData[voCount] == o) {
				vo = vos[voCount];
				if (vo == null) {
					Debug.LogException(new Exception("VO is somehow null"));
				}
				// A reused object is moved back into place; a null coord puts it at the origin.
				vo.SetPositionAndAngles(c==null? Vector3.zero : c.ToVector(), new Vector3(0,angle,0), true);
			} else {
				vos[voCount].Recycle();

				vo = CreateVO(spec, o, c, angle);
				DesaturateIfApplicable(vo);

				vos[voCount] = vo;
				voData[voCount] = o;
			}
		} else {
			vo = CreateVO(spec, o, c, angle);
			DesaturateIfApplicable(vo);
			vos.Add(vo);
			voData.Add(o);
		}
		voCount++;
		return vo;
	}

	/// <summary>
	/// Applies only to newly created objects; reused ones were already changed when they were made.
	/// </summary>
	private void DesaturateIfApplicable(VisualObject vo) {
		if (desaturate) {
			vo.SwitchToDesaturatedMaterials();
			vo.boxCollider.enabled = false;
		}
	}

	public VisualObject PlaceVO(ObjectSpec spec, Coord coord, int angle=0) {
		return GetVO(spec, null, coord, angle);
	}

	public VisualObject PlaceVO(ObjectSpec spec, Vector3 v, int angle=0) {
		// The coord is non-null so CreateVOAt is used, and the real position v is then applied
		// over it.
		VisualObject vo = GetVO(spec, null, new Coord(0, 0), angle);
		vo.SetPosition(v, true);
		return vo;
	}

	private VisualObject CreateVO(ObjectSpec spec, ObjectData o, Coord coord, int angle) {
		VisualObject vo;
		if (coord == null) {
			vo = VisualObject.CreateVO(spec);
		} else {
			vo = VisualObject.CreateVOAt(spec, coord, angle);
		}

		//this is sometimes null
		if (o != null) 
			o.Do(Events.EditVisualObject, vo);
		return vo;
	}

	public void Clear() {
		foreach(VisualObject vo in vos) {
			vo.Recycle();
		}
		vos.Clear();
		voData.Clear();
		voCount = 0;
	}
}
