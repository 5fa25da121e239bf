/*
 * Keeps a stack of reusable UI objects under an inactive container, creating new ones with a
 * supplied factory only when the stack is empty. Objects handed out are tracked, so
 * ReturnAllToPool can take back everything at once. SetCreateMethod must be called before the
 * first GetInstance on an empty pool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ObjectPoolContainer : UIObject {
	private HashSet<UIObject> objectsInUse = new HashSet<UIObject>();
	private Stack<UIObject> stack;
	private Func<UIObject> create;
	private bool hideDontMove;

	/// <summary>
	/// The container is inactive, so objects parented under it are hidden along with it.
	/// </summary>
	public override void CreateUI() {
		stack = new Stack<UIObject>();
		this.gameObject.SetActive(false);
		name = "ObjectPoolContainer";
	}

	internal ObjectPoolContainer SetHideDontMove() {
		this.hideDontMove = true;
		return this;
	}

	public override void Style() {
	}

	public ObjectPoolContainer SetCreateMethod(Func<UIObject> create) {
		this.create = create;
		return this;
	}

	/// <summary>
	/// A reused object is reactivated but keeps the parent it had in the pool, so callers reparent
	/// it; the cast to T assumes the factory makes that type.
	/// </summary>
	public T GetInstance<T>() where T : UIObject {
		T o;
		if (stack.Count > 0) {
			o = (T)stack.Pop();
			o.gameObject.SetActive(true);
		}
		else {
			o = (T)create();
		}
		objectsInUse.Add(o);
		return o;
	}

	/// <summary>
	/// With hideDontMove set, the object is only hidden and stays where it was in the hierarchy.
	/// </summary>
	public void ReturnToPool(UIObject o) {
		o.gameObject.SetActive(false);
		if (!hideDontMove) {
			o.rectTransform.SetParent(this.rectTransform, false);
		}
		objectsInUse.Remove(o);
		stack.Push(o);
	}
	public void ReturnAllToPool() {
		foreach (var o in objectsInUse) {
			o.gameObject.SetActive(false);
			// As in ReturnToPool, with hideDontMove set, objects are only hidden and keep their parent.
			if (!hideDontMove) {
				o.rectTransform.SetParent(this.rectTransform, false);
			}
			stack.Push(o);
		}
		objectsInUse.Clear();
	}

	public HashSet<UIObject> GetObjectsInUse() {
		return objectsInUse;
	}
}
