/*
 * Runtime state for equipment that changes its system's water chemistry. Each output (mechanical,
 * skimming, heating, light, acid and so on) is the spec value scaled by a broken factor that is 1
 * while working and moves once the equipment is overdue. Like BreakdownData it stores an absolute
 * breakdown tick. A throttled Update detects breakdown, registers a fixing task and asks
 * systemManager to refresh the host's system node. TaskFinished draws a new tick, refreshes the
 * node, may consume the fix item and completes the task. The static tick helpers here are also
 * used by BreakdownData and both spec classes.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChemistryData : ObjectDataChild{
	public int ticksToBreakdown;
	public int breakdownOnTick;
	ChemistrySpec spec;
	public override void RegisterCallbacks(){
		o.RegisterDo(this, Events.Create, Create);
		o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
		o.RegisterDo(this, Events.Load, Load);
		o.RegisterDo(this, Events.PostLoad, PostLoad);
		o.RegisterDo(this, Events.FixEquipment, FixEquipment);
		o.RegisterDo(this, Events.TaskFinished, TaskFinished);
		o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);

		o.RegisterGet(this, Events.GetStickers, GetStickers);
		o.RegisterGet(this, Events.AffectsSystemChemistry, AffectsSystemChemistry);
		o.RegisterGet(this, Events.GetSellFactor, GetSellFactor);

		spec = o.GetSpec().chemistry;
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

	bool CanConnectTo(ObjectData other){
		return spec.CanConnectTo(other);
	}

	void Load(){
		//This is for support for older saves when ticksToBreakdown could go below zero
		if (ticksToBreakdown != 0){
			// Converts the old countdown to an absolute tick: at tick 5000 a stored 300 becomes
			// breakdownOnTick 5300. A negative countdown yields a past tick, so the object loads
			// already broken.
			breakdownOnTick = o.model.tickNumber + ticksToBreakdown;
			ticksToBreakdown = 0;
		}
		// Backdating the last check by a random amount up to checkEveryXTicks spreads the first
		// Update checks of objects loaded together over different ticks.
		lastUpdatedSystemNodeOn = o.model.tickNumber - o.model.RandomRange(0, GraphicsOptions.checkEveryXTicks);
	}

	void PostLoad(){
		UpdateTask();
	}

	int lastUpdatedSystemNodeOn;
	void Update(){
		if (!o.inGameWorld || o.hosting.hostObject == null){
			return;
		}
		if (spec.reliability.IsBetween(0, 100) && o.model.tickNumber - lastUpdatedSystemNodeOn >= GraphicsOptions.checkEveryXTicks){
			lastUpdatedSystemNodeOn = o.model.tickNumber;
			if (BrokenDown()){
				// Passing true skips a second BrokenDown test. The system node is refreshed so the
				// host sees the reduced outputs.
				UpdateTask(true);
				o.model.systemManager.UpdateSystemNode(o.hosting.hostObject);
			}
		}
	}

	void UpdateTask(bool alreadyCheckedBroken = false){
		if (alreadyCheckedBroken || BrokenDown()){
			o.model.tasking.RegisterTask (new Tasking.Task (o, Events.FixEquipment, "fixing", Events.FixEquipment, spec.fixItem, spec.GetSkillNumber()));
		}
	}

	internal int GetMechanical(){
		return Mathf.RoundToInt(spec.mechanical * GetBrokenFactor());
	}

	internal int GetSkimming(){
		return Mathf.RoundToInt(spec.skimming * GetBrokenFactor());
	}

	internal int GetNitrateReacting(){
		return Mathf.RoundToInt(spec.nitrateReacting * GetBrokenFactor());
	}

	internal int GetUVSterilising(){
		return Mathf.RoundToInt(spec.uvSterilising * GetBrokenFactor());
	}

	void FixEquipment(ObjectData taskfinder){
		taskfinder.Do (Events.StartTask, FBXSpec.FixAnimation, 350, spec.difficulty, "fixing");
	}

	void TaskFinished(string taskId, ObjectData taskfinder){
		SetTicksToBreakdown();
		if(o.hosting.hostObject != null) {
			o.model.systemManager.UpdateSystemNode(o.hosting.hostObject);
		}
		if(!spec.fixItemSpec.item.nonConsumable) {
			ItemData.ConsumeItemOfTypeOnHost(taskfinder, taskfinder.taskfinder.currentTask.task.item, 1);
		}
		o.model.tasking.MarkTaskComplete(o, taskId);
	}

	void SetTicksToBreakdown(){
		breakdownOnTick = GetBreakdownOnTick(spec.reliability, o.model);
	}

	public static int GetBreakdownOnTick(int reliability, Model model){
		if (reliability.IsBetween(0, 100)){
			// The breakdown falls between half and the whole of the average from now. With
			// reliability 90 the factor is 10/10 = 1, so the average is GetMaxBreakTicks(). A roll
			// of 0.7 then puts breakdown at tickNumber + 0.7 × that.
			return model.tickNumber + Mathf.RoundToInt (AverageTicksToBreakdown(reliability, model) * model.RandomRange(0.5f, 1f));
		}
		return 0;
	}

	public static int AverageTicksToBreakdown(int reliability, Model model){
		float factor = GetReliabilityFactor(reliability);
		return Mathf.RoundToInt(model.gameParameters.GetMaxBreakTicks() * factor);
	}

	public static float GetReliabilityFactor(int reliability){
		// Higher reliability gives a larger factor and longer life: 0 gives 0.1, 50 gives 0.2 and
		// 90 gives 1.
		return 10f/(100f - reliability);
	}

	float GetBrokenFactor(){
		// Ticks overdue beyond the grace period GetTicksBeforeBreakAffects are scaled by
		// GetBrokenModifier / GetTicksToFullBreak. That value is clamped with GetMaxBreakModifier
		// as lower bound and 0 as upper, then added to 1. Example: grace 100, 600 ticks overdue,
		// modifier -0.5, full break 1000, max -0.5 gives 500 × -0.5 / 1000 = -0.25, so the factor
		// is 0.75.
		return 1f + (BrokenDown() ? Mathf.Clamp(o.model.gameParameters.GetBrokenModifier() * Mathf.Max(0, -ticksToBreakdownCalculated - o.model.gameParameters.GetTicksBeforeBreakAffects()) / o.model.gameParameters.GetTicksToFullBreak(),
										o.model.gameParameters.GetMaxBreakModifier(), 0) :
			0);
	}

	public bool BrokenDown(){
		return breakdownOnTick != 0 && ticksToBreakdownCalculated < 0;
	}

	public bool BrokenAndAffected(){
		// Same as BrokenDown but true only after the grace period, which is when GetBrokenFactor
		// starts to leave 1.
		return breakdownOnTick != 0 && ticksToBreakdownCalculated < -o.model.gameParameters.GetTicksBeforeBreakAffects();
	}

	internal int GetHeating(){
		// Heating and chilling are also scaled by the game-wide multipliers, which ChemistrySpec's
		// stickers apply as well.
		return Mathf.RoundToInt(spec.heating * GetBrokenFactor() * o.model.gameParameters.heatingMultiplier);
	}

	internal int GetChilling(){
		return Mathf.RoundToInt(spec.chilling * GetBrokenFactor() * o.model.gameParameters.chillingMultiplier);
	}

	internal int GetAcid(){
		return Mathf.RoundToInt(spec.GetAcid(o.model) * GetBrokenFactor());
	}

	void RemovedFromGameWorld(){
		o.model.tasking.RemoveAllTasksAssociatedWithObject(o);
	}

	List<StickerData> GetStickers (){
		List<StickerData> list = new List<StickerData>();
		FilterSticker(list, "mechanical", GetMechanical(), 7);
		FilterSticker(list, "skimming", GetSkimming(), 8);
		FilterSticker(list, "nitrateReacting", GetNitrateReacting(), 9);
		FilterSticker(list, "uvSterilising", GetUVSterilising(), 10);
		FilterSticker(list, "heating", GetHeating(), 11);
		FilterSticker(list, "chilling", GetChilling(), 12);
		if (GetLight() != 0){
			list.Add(new StickerData("light", GetLight(), SS.Get("provideLightSticker"), 13));
		}
		if (spec.reliability != 0){
			string days = SS.Get("justDays", ((AverageTicksToBreakdown(spec.reliability, o.model)/DateAndTimeData.TicksInDay).ToString("0")), SS.Get("days"));
			list.Add(StickerData.Model(days, SS.Get("reliabilitySticker", days, SS.Get(spec.fixItem)), spec.fixItem, 30, false));
		}
		
		StickerData skillSticker = spec.GetSkillSticker();
		if(skillSticker != null) {
			list.Add(skillSticker);
		}

		FilterSticker(list, "acid", GetAcid(), 14);

		return list;
	}

	bool AffectsSystemChemistry(){
		return true;
	}

	internal int GetLight(){
		return Mathf.RoundToInt(spec.light * GetBrokenFactor());
	}

	public void FilterSticker(List<StickerData> list, string type, int value, int order){
		if (value != 0){
			if (BrokenDown()){
				// While broken, the value is coloured with negColor and the tooltip appends the
				// broken factor as a percentage, e.g. factor 0.75 shows "75".
				list.Add(new StickerData(type, (value.ToString()).ColoriseText(AnimalStats.negColor), SS.Get(type + "Sticker") + "\n" + (SS.Get("brokenDown", Mathf.RoundToInt(GetBrokenFactor() * 100f).ToString(), SS.Get(spec.fixItem))).ColoriseText(AnimalStats.negColor), order));
			} else {
				list.Add(new StickerData(type, value, SS.Get(type + "Sticker"), order));
			}
		}
	}

	float GetSellFactor (){
		if (BrokenDown()){
			// Broken equipment sells at three quarters of its normal factor.
			return 0.75f;
		}
		return 1f;
	}
}
