/*
 * Stocks an object with hosted item objects and hands them out. Item counts are never stored here:
 * they live in each hosted child's howMany and are summed on demand, while capacity comes from the
 * GetCustomCapacity event with the spec's capacity as fallback. Stock is filled free of charge on
 * creation (after scene assignment) and on load, refilled with a money charge on PostHomeTime
 * unless dontRefill is set, and refilled by a worker's RefillShelf task when refillItem is set.
 * CollectItem moves part of one stack to a collecting object and may register that refill task.
 * RegisterCallbacks must run first because it sets spec, and Init must run before a positioned
 * refill because it allocates filledPositions.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Linq;

public class ItemBoxData : ObjectDataChild
{
	/// <summary>
	/// Only its presence is checked: Load treats a non-null value as a signal to refill free of
	/// charge, then clears it.
	/// </summary>
	public Dictionary<string, int> contents;
	private ItemBoxSpec spec;

	/// <summary>
	/// Scratch array with one entry per spec position, rebuilt from the hosted items on each
	/// positioned RefillItem call.
	/// </summary>
	private ObjectData[] filledPositions;
	/// <summary>
	/// Set by Create and cleared in PostAssignToGameScene, so the first stocking waits for scene
	/// assignment and UpdateTask registers nothing before that.
	/// </summary>
	private bool justCreated;

	public override void RegisterCallbacks() {
		o.RegisterDo(this, Events.Create, Create);
		o.RegisterDo(this, Events.Init, Init);
		o.RegisterDo(this, Events.Load, Load);
		o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
		o.RegisterDo(this, Events.PostLoad, PostLoad);
		o.RegisterDo<ObjectData>(this, Events.ObjectAttachedToMe, ObjectAttachedToMe);
		o.RegisterDo<ObjectData> (this, Events.CollectItem, CollectItem);

		o.RegisterDo(this, Events.PostHomeTime, PostHomeTime);
		o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);

		o.RegisterGet (this, Events.GetStickers, GetStickers);
		o.RegisterDo (this, Events.RemovedFromGameWorld, RemovedFromGameWorld);

		o.RegisterDo<ObjectData> (this, Events.RefillShelf, RefillShelf);
		o.RegisterDo<string, ObjectData>(this, Events.TaskFinished, TaskFinished);

		o.RegisterGet (this, Events.GetSellFactor, GetSellFactor);

		o.RegisterDo (this, Events.Remove, Remove);

		// Cached once here, so every other handler depends on RegisterCallbacks having run.
		spec = o.GetSpec ().itemBox;

		o.model.CacheObjectWithSpec (o, "itemBox");
	}

	void Create() {
		justCreated = true;
	}

	void Load() {
		if (contents != null) {
			Refill (true, false);
			contents = null;
		}
	}

	void PostAssignToGameScene() {
		if (justCreated) {
			Refill (true, false);
			justCreated = false;
			UpdateTask ();
		}
	}

	void Init() {
		if (spec.itemPositions != null) {
			filledPositions = new ObjectData[spec.itemPositions.Length];
		}
	}

	void AddedToGameWorld() {
		UpdateTask ();
	}

	void PostLoad() {
		UpdateTask ();
	}

	void PostHomeTime() {
		if (!o.inGameWorld)
			return;
		Refill (false, true);
	}

	/// <summary>
	/// Serves only the first hosted stack the collector wants. Example: howManyInPack 10 and
	/// collector children adding 5 and 0 give capacity 15, so a limited stack of 8 yields 8, while
	/// an unlimited box yields 15 and charges 15 times the fractional cost.
	/// </summary>
	void CollectItem(ObjectData collectingObject) {
		foreach (ObjectData item in this.o.hosting.GetObjectsHostedOnMe()) {
			if (item.item != null && collectingObject.GetAny<ObjectSpec> (Events.WantsItem, item.GetSpec ())) {
				int pickedUp;
				ObjectSpec itemSpec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs [item.specId];
				// Carrying capacity is one pack plus whatever each object hosted on the collector
				// adds for this item.
				int capacity = itemSpec.item.howManyInPack + collectingObject.hosting.GetObjectsHostedOnMe().Sum (c => c.Get<string, int, int> (Events.GetCapacityChange, itemSpec.id, itemSpec.item.howManyInPack));
				if (!spec.unlimited) {
					pickedUp = Mathf.Min (item.item.howMany, capacity);
				} else {
					pickedUp = capacity;
					this.o.model.playerData.resources.ChangeMoneyAt (Mathf.RoundToInt(-this.o.model.costData.GetFractionalCost(itemSpec) * pickedUp), this.o.Get<Vector3> (Events.GetPosition), itemSpec.item.resourceType);
				}
				if (ItemData.GetItemCountOnHost (this.o, itemSpec.id) == 0) {
					this.o.model.tasking.UpdateTaskAccessibility ();
				}
				item.item.ChangeOwner (collectingObject, pickedUp);
				UpdateTask ();
				collectingObject.Do<AnimationData> (Events.SetAnimation, AnimationData.Create (FBXSpec.CollectItemAnimation));
				collectingObject.free.move.SetPause (30);
				// The count is turned into a string before the lambda, so the render thread shows
				// the value from this moment.
				string pickedUpI = pickedUp.ToString ();
				RenderThread.Do (() => SingletonPrefab<Backbone>.instance.worldUI.floatTextManager.FloatModel (pickedUpI, itemSpec, this.o.Get<Vector3> (Events.GetPosition), 0f, 0.5f));
				return;
			}
		}
		// Reached only when no hosted stack matched the collector's wants.
		collectingObject.Do (Events.ItemNotAvailable);
	}

	/// <summary>
	/// Builds one sticker per listed item, numbered from 1 in list order, or returns null when
	/// stickers are hidden.
	/// </summary>
	List<StickerData> GetStickers() {
		if (spec.hideStickers)
			return null;
		
		List<StickerData> stickers = new List<StickerData> ();
		int order = 1;
		foreach (string itemId in spec.items) {
			ObjectSpec itemSpec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs [itemId];

			stickers.Add (GetSticker (itemSpec, order));
			order++;
		}
		return stickers;
	}

	/// <summary>
	/// Chooses one of three sticker texts: unlimited boxes show the unit cost, manual-refill boxes
	/// show current contents over capacity and the refill item, and other boxes show contents over
	/// capacity and the cost of a full box.
	/// </summary>
	StickerData GetSticker(ObjectSpec itemSpec, int order) {
		if (spec.unlimited) {
			return StickerData.Model (null, SS.Get ("itemBoxUnlimitedSticker", SS.Get (itemSpec.id),
				Utility.GetMoneyString (ModelThread.model.costData.GetCost (itemSpec), 1)), itemSpec.id, order);
		}
		if (spec.refillItem != null) {
			return StickerData.Model (ExtensionMethods.Insert("{0}/{1}", GetContents (itemSpec.id), GetCapacity()), SS.Get ("itemBoxManualRefillSticker", GetCapacity (),
				SS.Get (itemSpec.id), SS.Get (spec.refillItem)), itemSpec.id, order);
		}

		return StickerData.Model (ExtensionMethods.Insert("{0}/{1}", GetContents (itemSpec.id), GetCapacity()), SS.Get (itemSpec.item.nonConsumable?"itemBoxNonConsumableSticker":"itemBoxConsumableSticker", GetCapacity (),
			SS.Get (itemSpec.id),
			Utility.GetMoneyString (Mathf.RoundToInt(GetCapacity () * ModelThread.model.costData.GetFractionalCost(itemSpec)), 1)), itemSpec.id, order);
	}

	/// <summary>
	/// Registers a single RefillShelf task as soon as any listed item has no stack at all on the
	/// box. A low stock does not count. Boxes without a refillItem never get tasks.
	/// </summary>
	void UpdateTask() {
		if (spec.refillItem != null && !justCreated) {
			foreach (string itemId in spec.items) {
				if (!ItemData.DoesHostHaveItem (o, itemId)) {
					o.model.tasking.RegisterTask (new Tasking.Task (o, Events.RefillShelf, "giftShop", Events.RefillShelf, spec.refillItem, 0, 1f));
					return;
				}
			}
		}
	}

	void RefillShelf(ObjectData taskfinder) {
		// Starts the worker's refill animation for a duration of 180 at the spec's difficulty.
		taskfinder.Do<string, int, int, string> (Events.StartTask, FBXSpec.RefillShelfAnimation, 180, spec.refillDifficulty, "giftShop");
	}

	/// <summary>
	/// Ignores other task ids. It fills every listed item to capacity without charging money, uses
	/// up one unit of the task's item from the worker, then marks the task complete.
	/// </summary>
	void TaskFinished(string taskId, ObjectData taskfinder) {
		if (taskId != Events.RefillShelf) {
			return;
		}
		foreach (string itemId in spec.items) {
			RefillItem (itemId, false, false, int.MaxValue);
		}
		if (taskfinder.taskfinder.currentTask != null) {
			ItemData.ConsumeItemOfTypeOnHost (taskfinder, taskfinder.taskfinder.currentTask.task.item, 1);
		} else {
			Debug.LogWarning ("Warning: taskfinder has no task when finishing refill action.");
		}
		o.model.tasking.MarkTaskComplete (o, taskId);
	}

	/// <summary>
	/// Scales from 0.67 for an empty box toward 1.0 for a full one. Example: 25 of capacity 50
	/// gives 0.67 + 0.33 × 25 / 50 = 0.835. Only the first listed item is counted, and an empty
	/// item list falls back to 0.66 through the catch.
	/// </summary>
	float GetSellFactor() {
		try {
			return 0.67f + 0.33f * GetContents (spec.items [0]) / GetCapacity ();
		} catch (Exception) {
			return 0.66f;
		}
	}

	void RemovedFromGameWorld() {
		o.model.tasking.RemoveAllTasksAssociatedWithObject (o);
	}

	/// <summary>
	/// Keeps hosted children's scene presence in line with showItem, whichever state they arrive
	/// in.
	/// </summary>
	void ObjectAttachedToMe(ObjectData child) {
		if (!spec.showItem && child.inGameWorld) {
			child.UnassignFromGameScene ();
		} else if (spec.showItem && !child.inGameWorld) {
			child.AssignToGameScene (null);
		}
	}

	/// <summary>
	/// Puts up to numberToReturn units back without charging money, but only for items the box
	/// lists.
	/// </summary>
	internal void ReturnItem(string item, int numberToReturn) {
		if (!spec.items.Contains(item)) {
			Debug.LogWarning("Tried to return " + item + " to itemBox " + o.specId + " but it doesn't support that item.");
			return;
		}
		RefillItem (item, false, false, numberToReturn);
	}

	/// <summary>
	/// A dontRefill box is still stocked at creation. ItemBoxSpec.Load forces dontRefill for
	/// manual-refill boxes, so those are never restocked here after creation.
	/// </summary>
	void Refill(bool firstCreated, bool chargeMoney) {
		if (!spec.dontRefill || firstCreated) {
			foreach (string itemId in spec.items) {
                // A non-consumable item is skipped on routine refills; items listed after it are
                // still refilled.
                if (SingletonPrefab<Backbone>.instance.store.allObjectSpecs[itemId].item.nonConsumable && !firstCreated)
                {
                    continue;
                }
				RefillItem (itemId, firstCreated, chargeMoney);
			}
		}
	}

	/// <summary>
	/// Tops up the stacks of one item, adding no more than limit units in total, and charges money
	/// for the added units when chargeMoney is set. Without spec positions it uses a single child
	/// stack filled to capacity.
	/// </summary>
	public void RefillItem(string item, bool firstCreated, bool chargeMoney, int limit = int.MaxValue) {
		ObjectSpec itemSpec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs[item];

		// A single slot is used when there are no positions or the box holds more than one item
		// type. Otherwise every position is a slot. Example: one item type with 4 positions gives
		// 4 slots.
		int numSlots = spec.itemPositions == null || spec.items.Count > 1 ? 1 : spec.itemPositions.Length;

		int amountCharged = 0;
		int originalAmount = 0;

		if (spec.itemPositions == null) {
			ObjectData objectToFill = this.o.hosting.GetChild (o => o.specId == item);

			if (objectToFill != null) {
				originalAmount += objectToFill.item.howMany;
				int amountToRefill = Mathf.Min (GetCapacity () - objectToFill.item.howMany, limit);
				limit -= amountToRefill;
				objectToFill.item.howMany += amountToRefill;
				amountCharged += amountToRefill;
			} else {
				int amountToAdd = Mathf.Min (GetCapacity (), limit);
				limit -= amountToAdd;
				objectToFill = this.o.model.CreatePlaceableOnHostDirect (this.o, itemSpec, spec.showItem);
				objectToFill.item.howMany = amountToAdd;
				amountCharged += amountToAdd;
			}
		} else {
			// Indexes hosted stacks by slot. itemPosition is stored 1-based, hence the minus one.
			filledPositions.Clear ();
			foreach (ObjectData hostedObject in this.o.hosting.GetObjectsHostedOnMe()) {
				if (hostedObject.item != null)
					filledPositions [hostedObject.item.itemPosition - 1] = hostedObject;
			}

			bool done = false;

            // One slot holds the whole capacity. With several slots, each holds one pack.
            int maxCapacity = (numSlots == 1 ? GetCapacity() : itemSpec.item.howManyInPack);

			// First pass tops up existing stacks of this item. In single-slot mode it stops after
			// the first one it finds.
			for (int i = 0; i < spec.itemPositions.Length; i++) {
				if (filledPositions [i] != null && filledPositions [i].specId == item) {
					int amountToRefill = Mathf.Min (maxCapacity - filledPositions [i].item.howMany, limit);
					limit -= amountToRefill;
					originalAmount += filledPositions [i].item.howMany;
					filledPositions [i].item.howMany += amountToRefill;
					amountCharged += amountToRefill;
					if (numSlots == 1) {
						done = true;
						break;
					}
				}
				if (limit <= 0)
					break;
			}
			// Second pass places new stacks in empty slots. Example: 3 slots of 50, slot 0 holding
			// 30, limit 70: the first pass adds 20 (limit 50), then slot 1 gets a new stack of 50
			// and limit reaches 0.
			if (limit > 0 && !done) {
				for (int i = 0; i < spec.itemPositions.Length; i++) {
					if (filledPositions [i] == null) {
						int amountToAdd = Mathf.Min (maxCapacity, limit);
						limit -= amountToAdd;
						ObjectData newItem = this.o.model.CreatePlaceableOnHostDirect (this.o, itemSpec, spec.showItem);
						newItem.item.howMany = amountToAdd;
						newItem.item.SetPosition (i);
						amountCharged += amountToAdd;

						if (numSlots == 1) {
							done = true;
							break;
						}
					}
					if (limit <= 0)
						break;
				}
			}
		}

		// Task accessibility is recomputed only when an item goes from no counted stock to some
		// stock.
		if (originalAmount == 0 && amountCharged > 0) {
			this.o.model.tasking.UpdateTaskAccessibility();
		}

		if (chargeMoney) {
			this.o.model.playerData.resources.ChangeMoneyAt (Mathf.RoundToInt (-this.o.model.costData.GetFractionalCost (itemSpec) * amountCharged), this.o.Get<Vector3> (Events.GetPosition), itemSpec.item.resourceType);
		}
	}

	/// <summary>
	/// Sums howMany across all hosted stacks of the item, so split stacks count together.
	/// </summary>
	public int GetContents(string item) {
		int itemsInBox = 0;
		foreach (ObjectData foundItem in o.hosting.GetObjectsHostedOnMe()) {
			if (foundItem.item != null && foundItem.specId == item) {
				itemsInBox += foundItem.item.howMany;
			}
		}
		return itemsInBox;
	}

	/// <summary>
	/// Handlers of GetCustomCapacity can override the spec's capacity.
	/// </summary>
	internal int GetCapacity() {
        return o.GetWithDefault<int>(Events.GetCustomCapacity, spec.capacity);
	}

	/// <summary>
	/// Pairs with the CacheObjectWithSpec call in RegisterCallbacks.
	/// </summary>
	void Remove() {
		o.model.UncacheObjectWithSpec (o, "itemBox");
	}
}
