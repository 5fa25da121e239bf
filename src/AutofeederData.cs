using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class AutofeederData : ObjectDataChild
{
	public bool nextRefillInstant;
	public string foodType;
	public int contents;

	AutofeederSpec spec;

	public override void RegisterCallbacks()
	{
		o.RegisterDo(this, Events.Create, Create);
		o.RegisterDo(this, Events.PostLoad, PostLoad);
		o.RegisterDo(this, Events.HostUpdated, HostUpdated);
		o.RegisterDo(this, Events.JustFixed, JustFixed);
		o.RegisterGet(this, Events.GetStickers, GetStickers);
		o.RegisterDo(this, Events.PostHomeTime, PostHomeTime);
		o.RegisterDo(this, Events.NewDay, NewDay);
		o.RegisterGet(this, Events.GetSellFactor, GetSellFactor);
		o.RegisterGet(this, Events.GetBubbleAddHeight, GetBubbleAddHeight);
		o.RegisterDo<VisualObject>(this, Events.EditVisualObject, EditVisualObject);

		spec = o.GetSpec().autofeeder;
	}

	void Create()
	{
		nextRefillInstant = true;
	}

	void HostUpdated()
	{
		TryFeed();
	}

	void JustFixed()
	{
		TryFeed();
	}

	void PostLoad()
	{
		// Compatibility
		if (!CanHaveItem(foodType))
		{
			foodType = null;
		}
	}

	void PostHomeTime()
	{
		Refill();
	}

	void NewDay()
	{
		TryFeed();
	}

	void TryFeed()
	{
		// Nothing is fed without food, contents, a host tank, or while broken down.
		if (foodType == null || contents == 0 || o.hosting.hostObject == null || o.Get<bool>(Events.IsBrokenDown))
		{
			return;
		}

		var fed = 0;
		var scavengers = new List<ObjectData>();

		// Will never stop trying to feed hungry fish unless:
		// A) The feeder runs out of food.
		// B) All hungry fish finish their food time and are done with this feeding session.
		// C) All hungry fish that can be fed are actually fed, but there are fish that desire more than the remaining food (in which case, feed the small fish and stop).
		var keepTrying = true;

		foreach (var child in o.hosting.hostObject.hosting.GetObjectsHostedOnMe())
		{
			if (child.animal != null)
			{
				if (foodType == "supplement")
				{
					if (child.animal.RequiresSupplement() && child.animal.daysUntilNextSupplement <= 0)
					{
						if (child.animal.GetSkillNumber() > 0)
						{
							// A skilled fish is never fed automatically; it blocks the task from
							// being marked complete.
							keepTrying = false;
						}
						else
						{
							// Running out mid-session stops feeding and leaves the task open.
							if (contents < 1)
							{
								contents = 0;
								keepTrying = false;
								break;
							}

							// Fed the animal here.
							child.animal.SetFedSupplement();

							// Gets the supplement.
							contents--;
						}
					}
				}
				else
				{
					if (!child.animal.fed)
					{
						// Scavengers are collected rather than fed now and take no food from
						// contents.
						if (child.Get<AnimalStats>(Events.GetAnimalStats).scavenger != null)
						{
							scavengers.Add(child);
						}
						else if (child.animal.GetFoodType() == foodType)
						{
							if (child.animal.GetSkillNumber() > 0)
							{
								keepTrying = false;
							}
							else
							{
								var fullPortion = child.animal.GetFoodAmount();
								// When the remaining food is short of a full portion, the fish
								// gets what is left and the session ends; e.g. 3 left for a
								// portion of 5 feeds 3.
								if (contents < fullPortion)
								{
									child.animal.SetFed(contents);
									contents = 0;
									keepTrying = false;
									break;
								}
								else
								{
									child.animal.SetFed(fullPortion);
									child.Do(Events.FeedAtLocation);
									contents -= fullPortion;
									fed++;
								}
							}
						}
					}
				}
			}
		}

		// Scavengers are fed a full portion for free, and only when at least one other fish was
		// fed.
		if (fed > 0) // Scavengers only get fed if at least someone else is fed
		{
			foreach (ObjectData scavenger in scavengers)
			{
				scavenger.animal.SetFed(scavenger.animal.GetFoodAmount());
			}
		}

		// The host's food task is only completed when no skilled fish or shortage stopped the
		// session.
		if (keepTrying)
		{
			o.model.tasking.MarkTaskComplete(o.hosting.hostObject, AnimalData.GetFoodTask(foodType));
		}
	}

	List<StickerData> GetStickers()
	{
		var list = new List<StickerData>();
		if (foodType != null)
		{
			var itemSpec = Backbone.instance.store.allObjectSpecs[foodType];
			list.Add(GetSticker(itemSpec));
		}
		list.Add(new StickerData("no_skilled_fish", null, SS.Get("noSkilledFeedingSticker"), 20));
		if (!CanHaveItem("supplement"))
		{
			list.Add(new StickerData("no_supplement", null, SS.Get("noSupplementFeedingSticker"), 21));
		}
		return list;
	}

	StickerData GetSticker(ObjectSpec itemSpec)
	{
		var capacity = GetCapacity(itemSpec);
		var isBrokenDown = o.Get<bool>(Events.IsBrokenDown);
		string descriptionOffset;
		if (isBrokenDown)
		{
			// Placeholders are filled with contents and capacity, e.g. "3/10"; shown in the
			// negative colour when broken down.
			descriptionOffset = ("{0}/{1}").Insert(contents, capacity).ColoriseText(AnimalStats.negColor);
		}
		else
		{
			descriptionOffset = ("{0}/{1}").Insert(contents, capacity);
		}
		return StickerData.Model(descriptionOffset, SS.Get("itemBoxConsumableSticker", capacity, SS.Get(itemSpec.id), Utility.GetMoneyString(Mathf.RoundToInt(capacity * ModelThread.model.costData.GetFractionalCost(itemSpec)))) + (isBrokenDown ? SS.Get("autofeederBrokenDown").ColoriseText(AnimalStats.negColor) : string.Empty), itemSpec.id, 1);
	}

	public void SetFoodType(string type)
	{
		if (foodType != type)
		{
			// Any tasks on this feeder are dropped before switching type, even if "nothing" then
			// leaves the type unchanged.
			o.model.tasking.RemoveAllTasksAssociatedWithObject(o);
			if (type == "nothing")
			{
				type = null;
			}

			if (foodType != type)
			{
				foodType = type;
				var cachedVO = o.GetVisualObject(); // Cache the VO on the model thread and update it on the UI thread when the job has come
				RenderThread.Do(() =>
				{
					UpdateVisuals(cachedVO);
				});
			}

			// The first type choice after creation is filled and fed at no delay; later changes
			// empty the feeder until the next refill.
			if (nextRefillInstant)
			{
				Refill();
				TryFeed();
				nextRefillInstant = false;
			}
			else
			{
				contents = 0;
			}
		}
	}

	void Refill()
	{
		// Fills up the autofeeder completely with the current food type and pays for the added amount.
		if (foodType != null)
		{
			var itemSpec = Backbone.instance.store.allObjectSpecs[foodType];
			// Only the missing amount is bought: capacity 10 with 4 left buys 6.
			var amountToRefill = GetCapacity(itemSpec) - contents;
			contents += amountToRefill;
			// Cost is charged as a negative money change at the feeder's position, rounded after
			// multiplying the unit cost.
			o.model.playerData.resources.ChangeMoneyAt(Mathf.RoundToInt(-o.model.costData.GetFractionalCost(itemSpec) * amountToRefill), o.Get<Vector3>(Events.GetPosition), itemSpec.item.resourceType);
		}
	}

	int GetCapacity(ObjectSpec itemSpec)
	{
		// Capacity is pack size scaled by the spec; e.g. a pack of 8 with multiplier 1.5 holds 12.
		return Mathf.RoundToInt(itemSpec.item.howManyInPack * spec.capacityMultiplier);
	}

	float GetSellFactor()
	{
		// Full value until first refilled, then 0.75, or 0.5 while broken down.
		return nextRefillInstant ? 1 : (o.Get<bool>(Events.IsBrokenDown) ? 0.5f : 0.75f);
	}

	float GetBubbleAddHeight()
	{
		return -0.6f;
	}

	void EditVisualObject(VisualObject vo)
	{
		UpdateVisuals(vo);
	}

	void UpdateVisuals(VisualObject vo)
	{
		if (vo != null)
		{
			vo.SetDynamicProperties(0, null, foodType == null ? null : ("88_auto_feeder_" + foodType), 0);
		}
	}

	internal bool CanHaveItem(string item)
	{
		return spec.CanHaveItem(item);
	}
}
