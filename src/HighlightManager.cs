/*
 * Tracks which visual objects are highlighted, turns their highlight on and off, and notifies
 * per-object callbacks registered in doOnHighlight. The VisualObject overloads also record the
 * object's window from the window manager. The ObjectData overloads resolve the visual object
 * first and do nothing when it is missing.
 */
using System.Collections.Generic;
using UnityEngine;

public class HighlightManager {

	HashSet<VisualObject> currentlyHighlighted = new HashSet<VisualObject>();
	Dictionary<VisualObject, ObjectWindow> windowByVisualObject = new Dictionary<VisualObject, ObjectWindow>();
	
	/// <summary>
	/// Callbacks keyed by object. UpdateUIStuff invokes them with true on highlight and false on
	/// removal, and skips any object with no entry.
	/// </summary>
	public Dictionary<ObjectData, System.Action<ObjectData, bool>> doOnHighlight = new Dictionary<ObjectData, System.Action<ObjectData, bool>>();
	
	public void AddHighlight(VisualObject vo, int n = 0) {
		currentlyHighlighted.Add(vo);
		AddHighlightInternal(vo, n);
		ObjectData o = vo.GetAssignedObjectData();
		if (o != null) {
			UpdateUIStuff(o, true);
			HighlightWindowIfExists(o, vo);
		}
	}
	
	public void RemoveHighlight(VisualObject vo) {
		currentlyHighlighted.Remove(vo);
		RemoveHighlightInternal(vo);
		ObjectData o = vo.GetAssignedObjectData();
		if (o != null) {
			UpdateUIStuff(o, false);
        }
		ObjectWindow w;
		if (windowByVisualObject.TryGetValue(vo, out w)) {
			RemoveHighlightInternal(w);
			windowByVisualObject.Remove(vo);
		}
	}

	public void AddHighlight(ObjectData o, int n = 0) {
		var vo = o.GetVisualObject();
		if (vo != null) {
			currentlyHighlighted.Add(vo);
			UpdateUIStuff(o, true);
			AddHighlightInternal(vo, n);
		}
	}

	public void RemoveHighlight(ObjectData o) {
		var vo = o.GetVisualObject();
		if (vo != null) {
			currentlyHighlighted.Remove(vo);
			UpdateUIStuff(o, false);
			RemoveHighlightInternal(vo);
		}
	}

	private void HighlightWindowIfExists(ObjectData o, VisualObject vo) {
		var w = SingletonPrefab<Backbone>.instance.gameUI.windowManager.GetObjectWindowAssociatedWithObject(o);
		if (w != null) {
			windowByVisualObject[vo] = w;
			AddHighlightInternal(w);
		}
	}
	
	void AddHighlightInternal(VisualObject vo, int n) {
		vo.Highlight(n);
	}

	void RemoveHighlightInternal(VisualObject vo) {
		if (vo != null) {
			vo.Unhighlight();
		} else {
			// A null visual object is logged as an exception rather than thrown, so the removal
			// continues.
			Debug.LogException(new System.Exception("Error: vo is null in RemoveHighlightInternal()"));
		}
	}

	void AddHighlightInternal(ObjectWindow w) {
	}

	void RemoveHighlightInternal(ObjectWindow w) {
	}
	
	void UpdateUIStuff(ObjectData o, bool isHighlighted) {
		System.Action<ObjectData, bool> a;
		if (doOnHighlight.TryGetValue(o, out a)) {
			a(o, isHighlighted);
		}
	}

	internal void RemoveAllHighlights() {
		// Iterates a copy because RemoveHighlight removes from currentlyHighlighted during the
		// loop, which would break enumeration of the set itself.
		foreach(VisualObject x in new HashSet<VisualObject>(currentlyHighlighted)) {
			RemoveHighlight(x);
		}	
	}
}
