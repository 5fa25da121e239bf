/*
 * Stacks bubble UI elements above game objects and orders them on screen by camera distance. Each
 * object with bubbles gets one pooled Spacer root that holds its bubbles as children. AssignBubble
 * and RemoveBubble set the shared startHeight and then restack the bubbles through
 * UpdateBubbleHeights. UpdateBubbleWorldPositions is called repeatedly: it moves the roots of free
 * objects and alternates between starting a background distance sort and applying a finished sort
 * as sibling order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BubblePositioner : UIObject {
	Dictionary<ObjectData, List<IBubble>> bubblesByObject = new Dictionary<ObjectData, List<IBubble>>();
	List<ObjectData> orderedObjectList = new List<ObjectData>();
	Dictionary<ObjectData, Spacer> rootByObject = new Dictionary<ObjectData, Spacer>();
	ObjectPoolContainer rootPool;
	/// <summary>
	/// Base height for the next UpdateBubbleHeights call. Every caller assigns it right before
	/// restacking, so it only describes the object being processed.
	/// </summary>
	float startHeight;
	float heightIncrement;
	Dictionary<ObjectData, Vector3> positionByObject = new Dictionary<ObjectData, Vector3>();
	/// <summary>
	/// Squared distances read by the background sort. They are cleared and written only while
	/// sortingJob is null, so the job sorts against values that do not change under it.
	/// </summary>
	Dictionary<ObjectData, float> lastDistanceFromCamera = new Dictionary<ObjectData, float>();
	int objectCycler;
	Job<List<ObjectData>> sortingJob;
	
	public override void CreateUI() {
		heightIncrement = Parameters.values.bubbleSpacing;

		Add(out rootPool).SetCreateMethod(CreateRoot).Finish();
	}

    public override void Style() {

    }
	
	public void AssignBubble(IBubble bubble) {
		var o = bubble.GetObjectData();
		float addHeight = o.Get<float>(Events.GetBubbleAddHeight);
		Vector3 startPosition = new Vector3();
		// Objects without a free component get a fixed root position taken here, flattened to y 0.
		// For all others startPosition stays zero, and their roots are moved in
		// UpdateBubbleWorldPositions.
		if (o.free == null) {
			startPosition = (o.Get<Vector3>(Events.GetPosition) + o.Get<Vector3>(Events.GetCenter)).SetY(0);
        }
        VisualObject vo = o.GetVisualObject();
        if (vo == null) {
			// With no visual object yet, the work is queued on the model thread and then the
			// render thread, where the visual object is fetched again. If it is still missing, a
			// height of 1.3 plus addHeight is used.
			ModelThread.Do(() => {
				RenderThread.Do(() => {
					vo = o.GetVisualObject();
					if (vo != null) {
						startHeight = vo.boxCollider.bounds.max.y - 0.5f + addHeight;
					} else {
						startHeight = 1.3f + addHeight;
					}
					var list = GetBubbleList(o);
					list.Add(bubble);
					bubble.GetUIObject().rectTransform.SetParent(GetOrCreateRoot(o, startPosition).rectTransform);
					bubble.GetUIObject().rectTransform.localPosition = Vector3.zero;
					UpdateBubbleHeights(list);
				});
			});
		} else {
			// The height sits half a unit below the top of the collider: a top at y 2.0 with
			// addHeight 0.2 gives startHeight 1.7.
			startHeight = o.GetVisualObject().boxCollider.bounds.max.y - 0.5f + addHeight;

			var list = GetBubbleList(o);
			list.Add(bubble);
			bubble.GetUIObject().rectTransform.SetParent(GetOrCreateRoot(o, startPosition).rectTransform);
			bubble.GetUIObject().rectTransform.localPosition = Vector3.zero;
			UpdateBubbleHeights(list);
		}
	}

	List<IBubble> GetBubbleList(ObjectData o) {
		List<IBubble> list;
		if (!bubblesByObject.TryGetValue(o, out list)) {
			list = new List<IBubble>();
			bubblesByObject[o] = list;
			orderedObjectList.Add(o);
		}
		return list;
	}

	void RemoveBubbleList(ObjectData o) {
		bubblesByObject.Remove(o);
		orderedObjectList.Remove(o);
	}

	public void RemoveBubble(IBubble bubble) {
		var o = bubble.GetObjectData();
		var list = GetBubbleList(o);
		list.Remove(bubble);
		if (list.Count == 0) {
			RemoveBubbleList(o);
			var root = GetRoot(o);
			if (root != null) {
				rootPool.ReturnToPool(root);
			}		
			rootByObject.Remove(o);
		} else {
			float addHeight = o.Get<float>(Events.GetBubbleAddHeight);
			VisualObject vo = o.GetVisualObject();
			startHeight = vo != null ? vo.boxCollider.bounds.max.y - 0.5f + addHeight : 1.3f + addHeight;
			UpdateBubbleHeights(list);
		}
	}
	
	public void UpdateBubbleWorldPositions() {
		Vector3 cameraPosition = SingletonPrefab<Backbone>.instance.worldCamera.cameraInstance.transform.position;
		positionByObject.Clear();
		if (sortingJob == null) {
			lastDistanceFromCamera.Clear();
		}


		foreach(ObjectData o in orderedObjectList) {
			if (!rootByObject.ContainsKey(o)) {
				Debug.LogWarning("Warning: root does not exist for {0}.".Insert(o.name));
			
			} else {
				var root = GetRoot(o);
				Vector3 pos;
				// Roots of free objects in the world follow the object's position plus center at y
				// 0. Any other root keeps the position it was given when it was created.
				if (o.inGameWorld && o.free != null) {	
					pos = (o.Get<Vector3>(Events.GetPosition) + o.Get<Vector3>(Events.GetCenter)).SetY(0);
					root.rectTransform.position = pos;
				} else {
				 	pos = root.rectTransform.position;
				}
				
				positionByObject[o] = pos;
			
				if (sortingJob == null) {
					lastDistanceFromCamera[o] = (pos-cameraPosition).sqrMagnitude;
				}
			}
		}

		if (orderedObjectList.Count > 0) {
			if (sortingJob == null) {
				var listToSort = new List<ObjectData>(orderedObjectList);
				sortingJob = Job<List<ObjectData>>.Create(() => {
					listToSort.Sort((x, y) => {
						return lastDistanceFromCamera[x].CompareTo(lastDistanceFromCamera[y]);
					});
					return listToSort;
				});
				sortingJob.DoOnThreadPool();
			} else {
				// Applying the result in ascending distance with SetSiblingIndex(1) pushes each
				// earlier root down. The farthest root ends at index 1 and the nearest last, drawn
				// on top, and index 0 is left alone.
				if (sortingJob.complete) {
					foreach(ObjectData o in sortingJob.result) {
						if (rootByObject.ContainsKey(o)) {
							GetRoot(o).rectTransform.SetSiblingIndex(1);
						}
					}
					sortingJob = null;
				}
			}
		}
	}


	void UpdateBubbleHeights(List<IBubble> list) {
		list.Sort((b1, b2) => b1.GetHeightPriority().CompareTo(b2.GetHeightPriority()));
		// Bubbles stack in ascending height priority, each gap being heightIncrement times the
		// bubble's x scale over WorldUI.ScaleFactor. With start 1.7, increment 0.5 and unit
		// scales, they sit at 2.2, 2.7, 3.2.
		float h = startHeight + heightIncrement * list[0].GetUIObject().rectTransform.localScale.x / WorldUI.ScaleFactor;
		foreach(IBubble b in list) {
			RectTransform trans = b.GetUIObject().rectTransform;
			trans.SetAsLastSibling();
			// A zero local position marks a bubble that was just attached, which snaps into place;
			// the rest tween there over 0.3 seconds.
			if (trans.localPosition == Vector3.zero) {
				trans.localPosition = new Vector3(0, h, 0);
			} else {
				Go.to(trans, 0.3f, new GoTweenConfig().localPosition(new Vector3(0, h, 0)).setEaseType(GoEaseType.QuadInOut));
			}
			h += heightIncrement * b.GetUIObject().rectTransform.localScale.x / WorldUI.ScaleFactor;
		}
	}

	Spacer GetOrCreateRoot(ObjectData o, Vector3 startingPosition = new Vector3()) {
		Spacer root;
		if (!rootByObject.TryGetValue(o, out root)) {
			root = rootPool.GetInstance<Spacer>();
			root.rectTransform.SetParent(rectTransform);
			root.rectTransform.position = startingPosition;

			rootByObject[o] = root;
		}
		return root;
	}

	Spacer GetRoot(ObjectData o) {
		Spacer root;
		if (!rootByObject.TryGetValue(o, out root)) {
			Debug.LogWarning("Warning: root does not exist for {0}.".Insert(o.name));
			return null;
		}
		return root;
	}

	Spacer CreateRoot() {
		Spacer root;
		Add(out root).Finish();
		return root;
	}
}
