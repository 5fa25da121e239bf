/*
 * Holds the configuration for an item box: the item ids it stocks, its capacity, the refill mode
 * and optional display positions. Load registers a sticker getter that works from the spec alone,
 * so it shows configured capacity rather than live contents, and it turns on dontRefill for boxes
 * that have a refillItem. PostLoad drops any listed id whose spec has no item part, and CreateData
 * attaches an ItemBoxData to each object.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class ItemBoxSpec : AbstractObjectSpec
{
	public List<string> items;

	public bool showItem;

	public string refillItem;
	public bool unlimited;

	/// <summary>
	/// Default capacity when no GetCustomCapacity handler answers.
	/// </summary>
	public int capacity = 1;

	public int refillDifficulty = 20;

	/// <summary>
	/// Each entry is read as x, y, z offset followed by yaw, pitch and roll, so it needs at least
	/// six values. ItemData.itemPosition selects an entry 1-based.
	/// </summary>
	public float[][] itemPositions;
	public bool dontRefill;
	public bool hideStickers;


	public override void Load(ObjectSpec spec) {
		spec.RegisterGet<Model, List<StickerData>> (this, EventsSpec.GetStickers, GetStickers);

		// Manual-refill boxes get dontRefill forced on, leaving refilling to the task.
		if (!dontRefill && refillItem != null) {
			dontRefill = true;
		}
	}

	public override void CreateData(ObjectData o) {
		if (o.itemBox == null) {
			o.itemBox = new ItemBoxData ();
		}
	}

	public override void PostLoad(ObjectSpec spec) {
		for (int i = 0; i < items.Count; i++) {
			if (SingletonPrefab<Backbone>.instance.store.allObjectSpecs [items [i]].item == null) {
				Debug.LogError ("Error: item box " + spec.id + " contains an object that has no item spec.");
				// The index is stepped back after removal so that the element shifted into place
				// is checked too.
				items.RemoveAt (i);
				--i;
			}
		}
	}

	/// <summary>
	/// Sums itemValue over the listed items, with no weighting by capacity.
	/// </summary>
	internal float GetItemValue() {
		float val = 0f;
		foreach (string item in items) {
			val += SingletonPrefab<Backbone>.instance.store.allObjectSpecs [item].item.itemValue;
		}
		return val;
	}

	public bool ContainsItem(string item) {
		return items.Contains (item);
	}

	/// <summary>
	/// Adds each item's own stickers right after that item's box sticker.
	/// </summary>
	List<StickerData> GetStickers(Model m) {
		if (hideStickers)
			return null;
		
		List<StickerData> stickers = new List<StickerData> ();
		int order = 1;
		foreach (string itemId in items) {
			ObjectSpec itemSpec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs [itemId];

			stickers.Add (GetSticker (itemSpec, order));
			order++;

			List<StickerData> subStickers = itemSpec.Get<Model, List<StickerData>> (EventsSpec.GetStickers, m);
			if (subStickers != null)
				stickers.AddRange (subStickers);
		}
		return stickers;
	}

	StickerData GetSticker(ObjectSpec itemSpec, int order) {
		if (unlimited) {
			return new StickerData (capacity, SS.Get ("itemBoxUnlimitedSticker", SS.Get (itemSpec.id),
				Utility.GetMoneyString (Mathf.RoundToInt(ModelThread.model.costData.GetFractionalCost (itemSpec)), 1)), itemSpec.id, order);
		}
		if (refillItem != null) {
			return new StickerData (capacity, SS.Get ("itemBoxManualRefillSticker", capacity,
				SS.Get (itemSpec.id), SS.Get (refillItem)), itemSpec.id, order);
		}
			
		return new StickerData (capacity, SS.Get (itemSpec.item.nonConsumable?"itemBoxNonConsumableSticker":"itemBoxConsumableSticker", capacity,
			SS.Get (itemSpec.id),
			Utility.GetMoneyString (Mathf.RoundToInt(capacity * ModelThread.model.costData.GetFractionalCost(itemSpec)), 1)), itemSpec.id, order);
	}

	/// <summary>
	/// True only when every listed item is non-consumable, which includes an empty list.
	/// </summary>
	internal bool IsNonConsumable() {
		foreach (string itemId in items) {
			if (!SingletonPrefab<Backbone>.instance.store.allObjectSpecs[itemId].item.nonConsumable)
				return false;
		}
		return true;
	}
}
