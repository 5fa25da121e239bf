/*
 * Configures a vending machine. On Load it links the machine to the item listed in its itemBox
 * spec and takes the moodlet that item boosts.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class VendingMachineSpec : AbstractObjectSpec {
	public int buyTime;
	public int foodValue;
	public int capacity;
	/// <summary>
	/// Sales go to food and drink money unless the spec sets another type.
	/// </summary>
	public ResourceData.MoneyType moneyType = ResourceData.MoneyType.FoodAndDrinkSales;

	[JsonIgnore]
	public GuestData.Moodlet fixesMoodlet = GuestData.Moodlet.None;
	[JsonIgnore]
	public ObjectSpec itemSpec;

	public override void Load(ObjectSpec spec){
		if(!spec.HasSpec("itemBox")){
			Debug.LogWarning("Warning: Vending machine has no itemBox spec");
		}
		// Only the first listed item is sold; any extras just produce a warning.
		if(spec.itemBox.items.Count > 1){
			Debug.LogWarning("Warning: Vending machine should not have more than 1 item in. Ignoring all but first.");
		}
		this.itemSpec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs[spec.itemBox.items[0]];

		this.fixesMoodlet = this.itemSpec.item.boostMoodlet;
	}

	public override void CreateData(ObjectData o){
		if(o.vendingMachine == null){
			o.vendingMachine = new VendingMachineData();
		}
	}
}
