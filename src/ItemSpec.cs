/*
 * Defines one item kind: pack size, cost category, consumption and litter behaviour, moodlet boost
 * and display tweaks. PreLoad adjusts the model settings, CreateData attaches an ItemData, and the
 * two lookups map animation and mesh names through optional dictionaries.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemSpec : AbstractObjectSpec
{
	public int delay;

	/// <summary>
	/// Units per pack: a slot's fill in multi-slot boxes and the base carrying capacity in
	/// ItemBoxData.CollectItem.
	/// </summary>
	public int howManyInPack = 50;

	public bool nonConsumable;

	public ResourceData.MoneyType resourceType = ResourceData.MoneyType.AnimalFood;
	public float itemValue;

	public string color;

	public GuestData.Moodlet boostMoodlet = GuestData.Moodlet.None;
	public int boostValue;

	/// <summary>
	/// Both times are measured in useTimer units, which grow by the game speed on each UseItem
	/// call.
	/// </summary>
	public int consumptionTime;
	public int dropTime;
	public bool droppedOnFloor;
	public string rubbishSpec;

	public int giftShopValue;
	public bool dontScaleCost;

	public string itemClass;
	public string countsAsTaskItem;

	public int animalDifficulty;

	public Dictionary<string, string> convertAnimation; // changes animations

	public Dictionary<string, string> setPatternTextureOfMesh;

	public HashSet<string> hideWhenHostedByTag;

	public override void PreLoad(ObjectSpec spec) {
		spec.fbx.manualRoughSize = 1.5f;
		spec.fbx.canBeHidden1stPerson = true;
	}

	public override void Load(ObjectSpec spec) {
	}

	public override void CreateData(ObjectData o) {
		if (o.item == null) {
			o.item = new ItemData ();
		}
	}

	/// <summary>
	/// Any item without a moodlet boost counts as a gift shop item.
	/// </summary>
	internal bool IsGiftShopItem() {
		return boostMoodlet == GuestData.Moodlet.None;
	}

	/// <summary>
	/// Falls back to the given id when no mapping exists.
	/// </summary>
	internal string ConvertAnimation(string animationId) {
		string res;
		if (convertAnimation != null && convertAnimation.TryGetValue (animationId, out res)) {
			return res;
		}
		return animationId;
	}

	/// <summary>
	/// Returns null when the mesh has no pattern, unlike ConvertAnimation.
	/// </summary>
	internal string GetPatternForMesh(string mesh) {
		string res;
		if (setPatternTextureOfMesh != null && setPatternTextureOfMesh.TryGetValue (mesh, out res)) {
			return res;
		}
		return null;
	}
}
