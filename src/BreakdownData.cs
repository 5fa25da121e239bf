/*
 * Tracks when a piece of equipment will break down, stored as an absolute model tick. Create and
 * PostLoad draw that tick, and AddedToGameWorld, PostLoad and a throttled Update register a fixing
 * task with the model's tasking system once the tick has passed. The FixEquipment event starts the
 * worker's fix animation. TaskFinished draws a new breakdown tick, completes the task, raises
 * JustFixed and may consume the fix item. Tick arithmetic is delegated to the static helpers in
 * ChemistryData.
 */
using System.Collections.Generic;

public class BreakdownData : ObjectDataChild{
	public int breakdownOnTick;
	BreakdownSpec spec;
	public override void RegisterCallbacks(){
		o.RegisterDo(this, Events.Create, Create);
		o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
		o.RegisterDo(this, Events.PostLoad, PostLoad);
		o.RegisterDo(this, Events.FixEquipment, FixEquipment);

		o.RegisterGet(this, Events.GetStickers, GetStickers);
		o.RegisterDo(this, Events.TaskFinished, TaskFinished);
		o.RegisterGet(this, Events.IsBrokenDown, IsBrokenDown);
		o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);

		spec = o.GetSpec().breakdown;
		// Update is hooked only when reliability passes IsBetween(0, 100). GetBreakdownOnTick
		// applies the same test, so other values leave breakdownOnTick at 0 and the object never
		// counts as broken.
		if (spec.reliability.IsBetween(0, 100)){
			o.OnUpdate += Update;
			o.model.AddUpdateObject(o);
		} 
	}

	int ticksToBreakdownCalculated{
		get{
			return breakdownOnTick - o.model.tickNumber;
		}
	}

	void Create(){
		SetTicksToBreakdown();
	}

	void AddedToGameWorld(){
		UpdateTask();
	}

	void PostLoad (){
		// Zero is the "never drawn" value, so a save without a tick gets a fresh one here.
		if (breakdownOnTick == 0){
			SetTicksToBreakdown();
		}
		UpdateTask();
	}

	int nextCheck;
	void Update(){
		if (o.inGameWorld && o.hosting.hostObject != null && nextCheck <= o.model.tickNumber){
			nextCheck = o.model.tickNumber + GraphicsOptions.checkEveryXTicksLong;
			UpdateTask();
		}
	}

	public bool IsBrokenDown(){
		// Broken only once the current tick is past the stored one: with breakdownOnTick 1000,
		// tick 1000 gives 0 (working) and tick 1001 gives -1 (broken).
		return breakdownOnTick != 0 && ticksToBreakdownCalculated < 0;
	}

	void UpdateTask(){
		if (IsBrokenDown()){
			o.model.tasking.RegisterTask (new Tasking.Task (o, Events.FixEquipment, "fixing", Events.FixEquipment, "15_toolbox", spec.GetSkillNumber()));
		}
	}

	void FixEquipment(ObjectData taskfinder){
		taskfinder.Do (Events.StartTask, FBXSpec.FixAnimation, 450, spec.difficulty, "fixing");
	}

	void TaskFinished(string taskId, ObjectData taskfinder){
		SetTicksToBreakdown();
		o.model.tasking.MarkTaskComplete(o, taskId);
		o.Do(Events.JustFixed);
		// A non-consumable fix item is kept; otherwise one item of the current task's item type is
		// removed from the worker's host.
		if(!spec.fixItemSpec.item.nonConsumable) {
			ItemData.ConsumeItemOfTypeOnHost(taskfinder, taskfinder.taskfinder.currentTask.task.item, 1);
		}
	}

	void SetTicksToBreakdown(){
		breakdownOnTick = ChemistryData.GetBreakdownOnTick(spec.reliability, o.model);
	}

	List<StickerData> GetStickers (){
		List<StickerData> list = new List<StickerData>();
		StickerData skillSticker = spec.GetSkillSticker();
		if(skillSticker != null) {
			list.Add(skillSticker);
		}
		if (spec.reliability != 0){
			string days = SS.Get("justDays", ((ChemistryData.AverageTicksToBreakdown(spec.reliability, o.model)/DateAndTimeData.TicksInDay).ToString("0")), SS.Get("days"));
			list.Add(StickerData.Model(days, SS.Get("reliabilitySticker", days, SS.Get(spec.fixItem)), spec.fixItem, 30, false));
		}
		return list;
	}

	void RemovedFromGameWorld(){
		o.model.tasking.RemoveAllTasksAssociatedWithObject(o);
	}
}
