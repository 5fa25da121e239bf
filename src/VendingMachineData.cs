/*
 * Runs a vending machine that sells its single item to one guest at a time. An attracted guest
 * starts a timer if stock exists and no sale is running. Update advances the timer by game speed,
 * and BuyItem completes the sale after buyTime, paying the player-set price and counting sales.
 * The price is stored in playerData.values under the spec id, so machines of the same spec share
 * it. It is seeded on creation, and its margin over cost decides whether guests refuse.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Newtonsoft.Json;

public class VendingMachineData : ObjectDataChild {

	public int buyerUID;
	/// <summary>
	/// -1 marks that no sale is in progress.
	/// </summary>
	public int timer = -1;

	public int todaySales;
	public int yesterdaySales;

	private VendingMachineSpec spec;

	private int costOfItem;

	private class LowerFirstSorter : IComparer<int> {
		public int Compare(int a, int b){
			return a.CompareTo(b);
		}
	}

	public override void RegisterCallbacks(){
		o.RegisterDo(this, Events.Init, ()=>Init());
		o.RegisterDo(this, Events.Create, ()=>Create());
		o.RegisterGet(this, Events.IsAttractedByMe, (ObjectData viewingObject) => IsAttractedByMe(viewingObject));
		o.RegisterDo<ObjectData>(this, Events.AttractionViewedBy, (ObjectData viewingObject) => AttractionViewedBy(viewingObject));
		o.RegisterDo(this, Events.NewDay, () => this.NewDay());

		o.OnUpdate += this.Update;
		o.model.AddUpdateObject (o);

		o.RegisterDo (this, Events.RemovedFromGameWorld, () => this.RemovedFromGameWorld ());

		this.spec = o.GetSpec().vendingMachine;
	}

	private void Init(){
		this.costOfItem = o.model.costData.GetCost(spec.itemSpec, null);
	}

	private void Create(){
		if(!o.model.playerData.values.ContainsKey(o.specId)){
			// Seeds the price at 2.5 times cost, rounded down, only if none is stored; for example
			// a cost of 5 gives 12.
			o.model.playerData.values[o.specId] = Mathf.FloorToInt((float)2.5 * o.model.costData.GetCost(spec.itemSpec, null));
		}
	}

	private void Update(){
		if(this.timer != -1){
			this.timer += ModelThread.GetGameSpeed();
			if(this.timer >= spec.buyTime){
				BuyItem();
			}
		}
	}

	private bool IsAttractedByMe(ObjectData viewingObject){
		return viewingObject.guest != null &&
			ItemData.DoesHostHaveItem(o, spec.itemSpec.id) &&
			viewingObject.GetAny<ObjectSpec>(Events.WantsItem, spec.itemSpec) &&
			(spec.itemSpec.item.giftShopValue == 0 || o.model.RandomRange(0, 100) < spec.itemSpec.item.giftShopValue);
	}

	private void AttractionViewedBy(ObjectData viewingObject){
		// A guest who comes while another is being served is turned away rather than restarting
		// the sale, which would leave both waiting.
		if(!ItemData.DoesHostHaveItem(o, this.spec.itemSpec.id) || this.timer != -1){
			return;
		}
		float margin = CalculateMargin();
		// Margin is price over cost minus 1. For example, price 12 and cost 4 give 2, so the guest
		// buys; price 16 gives 3, so the guest refuses.
		if(margin >= 3f){
			viewingObject.guest.NotPayingThatMuchFor(this.spec.itemSpec.id);
			return;
		}else{
			viewingObject.guest.ExpensiveOrCheap(margin, SS.Get(this.spec.itemSpec.id));	
		}

		// The guest is held viewing for the whole buyTime, which matches the timer reaching
		// BuyItem.
		this.timer = 0;
		this.buyerUID = viewingObject.uid;
		viewingObject.guest.SetViewing(this.spec.buyTime);
	}

	private float CalculateMargin(){
		return (float) o.model.playerData.values[o.specId] / o.model.costData.GetCost(spec.itemSpec, null) - 1;
	}

	private void BuyItem(){
		// The buyer collects the item through CollectItem before the stored price is paid.
		o.Do (Events.CollectItem, o.model.GetObjectByUID (this.buyerUID));
		o.model.playerData.resources.ChangeMoneyAt(o.model.playerData.values[o.specId], o.Get<Vector3>(Events.GetPosition), this.spec.moneyType);
		o.Do(Events.PlaySound, "create");
		this.timer = -1;
		this.buyerUID = 0;

		todaySales++;
		// Lifetime and daily counters are shared by every machine selling this item.
		o.model.playerData.values["sold_"+this.spec.itemSpec.id]++;
		o.model.playerData.values["sold_daily_"+this.spec.itemSpec.id]++;
	}

	private void NewDay(){
		yesterdaySales = todaySales;
		todaySales = 0;
		// Only the daily counter resets; the lifetime counter keeps growing.
		o.model.playerData.values["sold_daily_"+this.spec.itemSpec.id] = 0;
	}

	internal string GetCostString(){
		return SS.Get("costOfItem", new object[]{this.costOfItem});
	}
	internal string GetProfitString(){
		return SS.Get("profitPerItem", new object[]{((int)o.model.playerData.values[o.specId] - this.costOfItem)});
	}
	internal string GetProfitPerDayString(){
		// Uses the better of yesterday and today. For example, a profit of 3 with 4 and 7 sales
		// shows 21.
		return SS.Get("profitPerDay", new object[]{(o.model.playerData.values[o.specId]-costOfItem)*(Mathf.Max(yesterdaySales, todaySales))});

	}

	private void RemovedFromGameWorld(){
		// Removing the machine mid-sale ends the buyer's viewing so the buyer is released.
		if(this.buyerUID != 0 && this.timer != -1){
			this.timer = -1;
			ObjectData buyer = o.model.GetObjectByUID (this.buyerUID);
			buyer.guest.SetViewing (0);
		}
	}
}
