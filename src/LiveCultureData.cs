/*
 * Tracks a live culture's daily feeding: cultureSize is the food it wants per day and fedAmount
 * what staff have given so far. A feed task is registered while fedAmount is short, on entering
 * the world, after load and on each new day. Feed checks the staff member holds the item and
 * starts the work; TaskFinished consumes the items and marks the task complete once the target is
 * met. HomeTime shrinks or grows the culture by one within the spec's limits, refills the box
 * after a fed day, and resets fedAmount.
 */
using System.Collections.Generic;
using UnityEngine;

public class LiveCultureData : ObjectDataChild
{
	public int fedAmount;
	public int cultureSize;

	private LiveCultureSpec spec;
	private bool justCreated;

	public override void RegisterCallbacks()
	{
		o.RegisterDo(this, Events.Create, 								Create);
		o.RegisterDo(this, Events.AddedToGameWorld, 					AddedToGameWorld);
		o.RegisterDo(this, Events.PostLoad, 							PostLoad);

		o.RegisterDo<ObjectData>(this, Events.Feed, 					Feed);
		o.RegisterDo<string, ObjectData>(this, Events.TaskFinished, 	TaskFinished);
		o.RegisterDo(this, Events.HomeTime, 							HomeTime);
		o.RegisterDo(this, Events.GenerateNewDayTask, 					GenerateNewDayTask);

		o.RegisterGet(this, Events.GetStickers, 						GetStickers);
		o.RegisterGet(this, Events.GetCustomCapacity, 					GetCustomCapacity);

		spec = o.GetSpec().liveCulture;
	}

	#region Update Task
	private void Create()
	{
		cultureSize = spec.GetStartingCultureSize();
	}

	private void AddedToGameWorld()
	{
		UpdateTask();
	}

	private void PostLoad()
	{
		// A zero size counts as unset: the culture takes the full box capacity, and the first
		// item's stock on the host is set to match or refilled if absent.
		if(cultureSize == 0)
		{
			cultureSize = o.GetSpec().itemBox.capacity;

			ObjectData myFood = ItemData.GetItemOnHost(o, o.GetSpec().itemBox.items[0]);
			if(myFood != null)
			{
				myFood.item.howMany = cultureSize;
			}
			else
			{
				o.itemBox.RefillItem(o.GetSpec().itemBox.items[0], true, false, int.MaxValue);
			}
		}

		UpdateTask();
	}

	private void UpdateTask()
	{
		if(fedAmount < cultureSize)
		{
			// The task carries no amount; Feed and TaskFinished derive it from what the
			// staff member holds.
			o.model.tasking.RegisterTask(new Tasking.Task(o, Events.Feed, "feeding", Events.Feed, spec.feedItem));
		}
	}
	#endregion

	#region Actual Tasking
	private void Feed(ObjectData taskfinder)
	{
		// The item comes from the staff member's current task.
		string itemId = taskfinder.taskfinder.currentTask.task.item;
		int itemAvailable = ItemData.GetItemCountOnHost(taskfinder, itemId);

		if(itemAvailable <= 0)
		{
			UnityEngine.Debug.LogWarning("Warning: not holding any of task item. {0} holding {1} {2}. Trying to unassign.".Insert(taskfinder.name, itemId, itemAvailable));
			taskfinder.taskfinder.TryUnassignTask();
			return;
		}

		// The portion is what is held, capped by what is still owed: holding 5 with size 8 and 6
		// fed gives 2. Nothing is consumed until TaskFinished.
		int amountToEat = Mathf.Min(itemAvailable, cultureSize - fedAmount);
		taskfinder.Do(Events.StartTask, FBXSpec.FeedAnimation, amountToEat * 18, spec.feedDifficulty, "feeding");
	}

	private void TaskFinished(string taskId, ObjectData taskfinder)
	{
		if(taskId != Events.Feed)
		{
			return;
		}

		string itemId = taskfinder.taskfinder.currentTask.task.item;
		int itemAvailable = ItemData.GetItemCountOnHost(taskfinder, itemId);

		// Recounted at finish, so the amount consumed follows what is held now, and fedAmount
		// never passes cultureSize here.
		int amountToEat = Mathf.Min(itemAvailable, cultureSize - fedAmount);
		ItemData.ConsumeItemOfTypeOnHost(taskfinder, itemId, amountToEat);

		fedAmount += amountToEat;

		if(fedAmount >= cultureSize)
		{
			o.model.tasking.MarkTaskComplete(o, taskId);
		}
	}
	#endregion

	private void HomeTime()
	{
		if(fedAmount < cultureSize)
		{
			// Unfed days shrink the culture toward the spec minimum: with capacity 20, size 6
			// drops to 5 and then stays at 5.
			cultureSize = Mathf.Max(cultureSize - 1, spec.GetMinCapacity());
		}
		else
		{
			cultureSize = Mathf.Min(cultureSize + 1, spec.GetMaxCapacity());

			// After a fed day, RefillItem runs for every box item with the new size.
			foreach(string itemId in o.GetSpec().itemBox.items)
			{
				o.itemBox.RefillItem(itemId, false, false, cultureSize);
			}
		}
		
		fedAmount = 0;
	}

	private void GenerateNewDayTask()
	{
		UpdateTask();
	}

	private List<StickerData> GetStickers()
	{
		List<StickerData> stickers = new List<StickerData>();

		int paddingOrder = 1;
		foreach(string itemId in o.GetSpec().itemBox.items)
		{
			ObjectSpec foodSpec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs[itemId];

			// Fill is size over maximum: 15 of 20 gives 0.75, shown in the positive colour; below
			// 0.4 uses the negative colour.
			float fill = (float)cultureSize / spec.GetMaxCapacity();
			stickers.Add(StickerData.Model(number: "{0}/{1}".Insert(ItemData.GetItemCountOnHost(o, foodSpec.id), cultureSize),
				tooltip: SS.Get("itemBoxLiveCultureSticker", cultureSize, SS.Get(foodSpec.id)) +
					SS.Get("itemBoxLiveCultureObjectSticker", 
						ExtensionMethods.ToPercent(fill).ColoriseText(fill > 0.6f ? AnimalStats.posColor : (fill < 0.4f ? AnimalStats.negColor : Color.white))) +
					SS.Get("itemBoxLiveCultureSpecSticker"),

				model: foodSpec.id, order: paddingOrder));
			paddingOrder++;

			var foodSpecExtra = foodSpec.Get<List<StickerData>>(Events.GetStickers);
			if(foodSpecExtra != null)
			{
				stickers.AddRange(foodSpecExtra);
			}
		}

		// Feeding progress for today, white while short and positive once fully fed.
		stickers.Add(StickerData.Model(number: "{0}/{1}".Insert(fedAmount, cultureSize).ColoriseText(fedAmount < cultureSize ? Color.white : AnimalStats.posColor),
			tooltip: SS.Get("liveCultureFeedSticker", SS.Get(spec.feedItem)),
			model: spec.feedItem, order: paddingOrder));

		return stickers;
	}

	private int GetCustomCapacity()
	{
		return cultureSize;
	}
}
