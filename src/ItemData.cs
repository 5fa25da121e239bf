/*
 * Represents one stack of an item held by a host object such as a box or a guest, with its count,
 * its 1-based box slot, a use timer and the uid of the box it came from. ChangeOwner moves whole
 * or partial stacks between hosts, merging with an existing stack of the same spec. UseItem
 * advances consumption and may drop litter. Load and Consume remove a stack once its count reaches
 * zero. The static helpers scan a host's children for stacks by spec id, task alias or item class.
 */
using UnityEngine;

public class ItemData : ObjectDataChild
{
	/// <summary>
	/// 1-based index into the host box's itemPositions. Zero means the stack has no slot.
	/// </summary>
	public int itemPosition;
	public int useTimer;
	public int howMany;

	/// <summary>
	/// Uid of the box this stack was taken from, or 0 when it came from elsewhere. ReturnItem uses
	/// it.
	/// </summary>
	public int fromUID;

	private ItemSpec spec;

	public override void RegisterCallbacks() {
		o.RegisterDo(this, Events.Load, Load);
		o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);
		o.RegisterDo<VisualObject>(this, Events.PostEditVisualObject, PostEditVisualObject);

		o.RegisterGet<string, string>(this, Events.ConvertAnimation, ConvertAnimation);
		o.RegisterGet<string, string>(this, Events.GetPatternForMesh, GetPatternForMesh);

		o.RegisterDo (this, Events.AfterBeingAttached, AfterBeingAttached);
		o.RegisterDo<ObjectData> (this, Events.AfterBeingDetached, AfterBeingDetached);

		o.RegisterGet (this, Events.GetDisableCollider, GetDisableCollider);

		spec = o.GetSpec().item;
	}

	void Load() {
		// Empty stacks are not kept across a load.
		if (howMany == 0) {
			o.model.RemoveObject (o);
		}
	}

	void PostAssignToGameScene() {
		if (o.hosting.hostObject != null) {
			if (spec.hideWhenHostedByTag != null && o.hosting.hostObject.HasOneOfTags(spec.hideWhenHostedByTag)) {
				o.RemoveFromGameWorld (false);
			} else if (o.hosting.hostObject.itemBox != null) {
				o.Do<AnimationData> (Events.SetAnimation, AnimationData.Create ("home"));
			}
		}

		// The slot offset is rotated by the host's current angle, and that angle is added to the
		// slot's yaw, so items follow a turned box.
		if (itemPosition != 0 
			&& o.hosting.hostObject != null && o.hosting.hostObject.itemBox != null 
			&& o.hosting.hostObject.GetSpec().itemBox.itemPositions != null) {
			
			float[] offset = o.hosting.hostObject.GetSpec().itemBox.itemPositions [itemPosition - 1];
			o.contained.offset[0] = Quaternion.Euler(0, o.hosting.hostObject.Get<int>(Events.GetAngle), 0) * new Vector3 (offset [0], offset [1], offset [2]);
			o.contained.rotation[0] = Quaternion.Euler (offset [4], offset [3] + o.hosting.hostObject.Get<int>(Events.GetAngle), offset[5]);
			o.contained.ManuallyUpdateViewPosition ();
		}
	}

	void PostEditVisualObject(VisualObject vo) {
		vo.boxCollider.enabled = false;
	}

	internal bool IsDroppedOnFloor() {
		return spec.droppedOnFloor;
	}

	internal ObjectSpec GetRubbishSpec() {
		return SingletonPrefab<Backbone>.instance.store.allObjectSpecs[spec.rubbishSpec];
	}

	/// <summary>
	/// Takes a 0-based slot, stores it 1-based, and reapplies placement at once.
	/// </summary>
	internal void SetPosition(int p) {
		itemPosition = p + 1;
		PostAssignToGameScene ();
	}

	/// <summary>
	/// Moving into a box hands the whole stack to the box's RefillItem and deletes this object,
	/// whatever transferAmount says. Example with other owners: 8 held and transferAmount 15 moves
	/// or merges all 8, while transferAmount 5 gives the new owner 5 and leaves 3 here.
	/// </summary>
	internal void ChangeOwner(ObjectData newOwner, int transferAmount) {
		if (newOwner.itemBox != null) {
			newOwner.itemBox.RefillItem (o.GetSpec ().id, false, false, howMany);
			o.model.RemoveObject (this.o);
			return;
		}
		ObjectData itemOnNewPerson = GetItemOnHost (newOwner, this.o.GetSpec().id);

		fromUID = 0;

		if (transferAmount >= howMany) {
			if (itemOnNewPerson == null) {
                // Recording the box uid lets a guest's stack later be sent back through
                // ReturnItem.
                if (o.hosting.hostObject.itemBox != null) {
					fromUID = o.hosting.hostObject.uid;
					o.model.tasking.UpdateTaskAccessibility ();
				}
				o.hosting.DetachFromHost();
				o.Do<ObjectData>(Events.AttachToHost, newOwner);
				itemPosition = 0; // don't need to reset this, but this ensures it's reset if newOwner is not a guest
				if (!o.inGameWorld) {
					o.AddToGameWorld (true, null);
				} else {
					o.PostAssignToGameScene ();
				}
			} else {
				// A stack already on the new owner absorbs this one, so no duplicate stacks of one
				// spec are created there.
				itemOnNewPerson.item.howMany += howMany;
                if (o.hosting.hostObject.itemBox != null)
                {
					itemOnNewPerson.item.fromUID = o.hosting.hostObject.uid;
					o.model.tasking.UpdateTaskAccessibility ();
				}
				o.model.RemoveObject (o);
			}
		} else {
			if (itemOnNewPerson == null) {
				ObjectData newItem = o.model.CreatePlaceableOnHostDirect (newOwner, this.o.GetSpec (), true);
				newItem.item.howMany = transferAmount;
                if (o.hosting.hostObject.itemBox != null)
                {
					newItem.item.fromUID = o.hosting.hostObject.uid;
				}
			} else {
				itemOnNewPerson.item.howMany += transferAmount;
                if (o.hosting.hostObject.itemBox != null)
                {
					itemOnNewPerson.item.fromUID = o.hosting.hostObject.uid;
				}
			}
			howMany -= transferAmount;
		}
	}

	/// <summary>
	/// Returns the amount actually taken. Example: 3 held and 5 requested consumes 3 and removes
	/// the object.
	/// </summary>
	private int Consume(int consumeHowMany) {
		int amountToConsume = Mathf.Min (howMany, consumeHowMany);
		howMany -= amountToConsume;
		if (howMany <= 0) {
			o.model.RemoveObject (this.o);
		}
		return amountToConsume;
	}

	private bool IsOfClass(string itemClass) {
		return spec.itemClass != null && spec.itemClass == itemClass;
	}

	/// <summary>
	/// Meant to be called repeatedly while a guest holds the item. The moodlet boost is applied
	/// once, and the timer advances by the game speed on each call. At consumptionTime the item is
	/// removed, or for litter items is held a further dropTime and then removed once the host is
	/// not following a path, after a chance of dropping rubbish nearby.
	/// </summary>
	internal void UseItem() {
		if (spec.boostMoodlet != GuestData.Moodlet.None && o.hosting.hostObject.guest != null) {
			GuestData guest = o.hosting.hostObject.guest;
			if (useTimer == 0) { // hasn't actually been used yet, just put in the mouth
				GuestData.Moodlet moodlet = spec.boostMoodlet;
				guest.moodlets [moodlet] += spec.boostValue;

				// A boost that brings the moodlet back to zero or above clears it as the guest's
				// current moodlet.
				if (guest.moodlets [moodlet] >= 0) {
					if (guest.currentMoodlet == moodlet) {
						guest.currentMoodlet = GuestData.Moodlet.None;
					}
				}
			}
			useTimer += ModelThread.GetGameSpeed ();
			if (useTimer >= spec.consumptionTime) {
				// While the guest's mood delay is active, the timer is wound back so that the
				// finish is retried on later calls.
				if (guest.moodDelay > 0) {
					useTimer -= ModelThread.GetGameSpeed ();
					return;
				}
				if (!spec.droppedOnFloor) {
					o.model.RemoveObject (o);
					return;
				} else {
					if (useTimer >= spec.dropTime + spec.consumptionTime) {
						if (o.hosting.hostObject.free == null || o.hosting.hostObject.free.move == null || o.hosting.hostObject.free.move.currentPathfind == null) {
							if (o.model.RandomRange (0f, 1f) < o.model.gameParameters.GetGuestDropLitterChance () && o.hosting.hostObject.inGameWorld) {
								Vector3 pos = this.o.hosting.hostObject.Get<Vector3> (Events.GetPosition);
								ObjectData rubbish = o.model.CreateFree (GetRubbishSpec ().id, new Coord (pos), 0);
								// Rubbish lands up to half a unit from the guest on each
								// horizontal axis and gets a random yaw.
								rubbish.free.SetPosition (pos + new Vector3 (o.model.RandomRange (-0.5f, 0.5f), 0, o.model.RandomRange (-0.5f, 0.5f)));
								rubbish.Do<Quaternion> (Events.ViewRotationUpdated, Quaternion.Euler (0, o.model.RandomRange(0, 360), 0));
								guest.litterEncountered.Add (rubbish.uid);
								if (o.model.RandomRange (0f, 1f) < o.model.gameParameters.GetGuestLitterThoughtChance ()) {
									guest.AddThought (-1, SS.Get ("cantFindBin"));
								}
							}
							// Removal happens whether or not rubbish was dropped.
							o.model.RemoveObject (o);
						}
					}
				}
			}
		}
	}

	internal bool IsReadyToBin() {
		return spec.droppedOnFloor && useTimer >= spec.consumptionTime;
	}
		
	public string ConvertAnimation(string animationId) {
		return spec.ConvertAnimation (animationId);
	}

	public string GetPatternForMesh(string meshName) {
		return spec.GetPatternForMesh (meshName);
	}

	/// <summary>
	/// Refreshes the host's visuals when this item carries pattern textures and the host lets its
	/// children affect them. The detach handler does the same for the previous host.
	/// </summary>
	void AfterBeingAttached() {
		if (spec.setPatternTextureOfMesh != null && o.hosting.hostObject != null && o.hosting.hostObject.GetSpec().hosting.childrenCanAffectPatternTextures) {
			RenderThread.Do (() => o.hosting.hostObject.Do<VisualObject> (Events.EditVisualObject, o.hosting.hostObject.GetVisualObject ()));
		}
	}

	void AfterBeingDetached(ObjectData oldHostObject) {
		if (spec.setPatternTextureOfMesh != null && oldHostObject != null && oldHostObject.GetSpec().hosting.childrenCanAffectPatternTextures) {
			RenderThread.Do (() => oldHostObject.Do<VisualObject> (Events.EditVisualObject, oldHostObject.GetVisualObject ()));
		}
	}

	/// <summary>
	/// Matches the item's own spec id or the task item it stands in for.
	/// </summary>
	public bool CountsAsItem(string item) {
		return o.specId == item || spec.countsAsTaskItem == item;
	}

	/// <summary>
	/// Sends the whole stack back to its source box, or deletes it if no object with that uid
	/// exists.
	/// </summary>
	public void ReturnItem() {
		ObjectData itemBox = o.model.GetObjectByUID (fromUID);
		if (itemBox != null) {
			ChangeOwner (itemBox, int.MaxValue);
		} else {
			o.model.RemoveObject (o);
		}
	}

	/// <summary>
	/// Items always report their collider as disabled, consistent with PostEditVisualObject.
	/// </summary>
	bool GetDisableCollider() {
		return true;
	}

	#region extension methods
	/// <summary>
	/// Consumes from stacks in hosting order until the request is met. Example: stacks of 2 and 5
	/// with a request of 4 remove the first stack and leave 3.
	/// </summary>
	public static void ConsumeItemOfTypeOnHost(ObjectData hostObject, string item, int consumeHowMany) {
		foreach (ObjectData hostedObject in hostObject.hosting.GetObjectsHostedOnMe()) {
			if (hostedObject.item != null && hostedObject.specId == item) {
				consumeHowMany -= hostedObject.item.Consume (consumeHowMany);
				if (consumeHowMany <= 0)
					return;
			}
		}
	}

	public static int GetItemCountOnHost(ObjectData hostObject, string item) {
		int itemsHeld = 0;
		foreach (ObjectData hostedObject in hostObject.hosting.GetObjectsHostedOnMe()) {
			if (hostedObject.item != null && hostedObject.specId == item) {
				itemsHeld += hostedObject.item.howMany;
			}
		}
		return itemsHeld;
	}

	internal static bool DoesHostHaveItem(ObjectData hostObject, string item) {
		foreach (ObjectData hostedObject in hostObject.hosting.GetObjectsHostedOnMe()) {
			if (hostedObject.item != null && hostedObject.specId == item) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Uses the task alias through CountsAsItem, unlike GetItemOnHost, which matches the spec id
	/// only.
	/// </summary>
	internal static ObjectData GetItemOnHostForTask(ObjectData taskfinder, string item) {
		foreach (ObjectData hostedObject in taskfinder.hosting.GetObjectsHostedOnMe()) {
			if (hostedObject.item != null && hostedObject.item.CountsAsItem (item)) {
				return hostedObject;
			}
		}
		return null;
	}

	internal static bool DoesHostHaveItemForTask(ObjectData taskfinder, string item) {
		foreach (ObjectData hostedObject in taskfinder.hosting.GetObjectsHostedOnMe()) {
			if (hostedObject.item != null && hostedObject.item.CountsAsItem (item)) {
				return true;
			}
		}
		return false;
	}

	internal static bool DoesHostHaveItemOfClass(ObjectData hostObject, string itemClass) {
		foreach (ObjectData hostedObject in hostObject.hosting.GetObjectsHostedOnMe()) {
			if (hostedObject.item != null && hostedObject.item.IsOfClass(itemClass)) {
				return true;
			}
		}
		return false;
	}

	internal static ObjectData GetItemOnHost(ObjectData hostObject, string item) {
		foreach (ObjectData hostedObject in hostObject.hosting.GetObjectsHostedOnMe()) {
			if (hostedObject.item != null && hostedObject.specId == item) {
				return hostedObject;
			}
		}
		return null;
	}

	internal static ObjectData GetItemOfClassOnHost(ObjectData hostObject, string itemClass) {
		foreach (ObjectData hostedObject in hostObject.hosting.GetObjectsHostedOnMe()) {
			if (hostedObject.item != null && hostedObject.item.IsOfClass(itemClass)) {
				return hostedObject;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns only the first matching stack.
	/// </summary>
	internal static void ReturnItemOfClass(ObjectData hostObject, string itemClass) {
		foreach (ObjectData hostedObject in hostObject.hosting.GetObjectsHostedOnMe()) {
			if (hostedObject.item != null && hostedObject.item.IsOfClass(itemClass)) {
				hostedObject.item.ReturnItem ();
				return;
			}
		}
	}
	#endregion
}
