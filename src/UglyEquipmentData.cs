/*
 * Makes equipment that guests dislike once the player reaches a configured rank. An attracted
 * guest views it for 60 units and is told which equipment it saw.
 */
using UnityEngine;

public class UglyEquipmentData : ObjectDataChild {

	public override void RegisterCallbacks(){
		o.RegisterGet(this, Events.IsAttractedByMe, (ObjectData guestObject) =>IsAttractedByMe(guestObject));
		o.RegisterDo<ObjectData>(this, Events.AttractionViewedBy, (ObjectData viewingObject) => AttractionViewedBy(viewingObject));
	}

	private bool IsAttractedByMe(ObjectData guestObject){
		// With rankNumber 2, the check passes once the dislike rank is 3 or below.
		if(guestObject.HasSpec("guest") && o.model.playerData.resources.rankNumber + 1 >= o.model.gameParameters.GetGuestsDislikeEquipmentRank()){
			if(o.model.RandomRange (0, 100) < o.model.gameParameters.GetGuestIgnoreEquipmentChance()){
				// A guest that ignores the equipment has it recorded among visited attractions.
				guestObject.guest.attractionsVisitedUID.Add(this.o.uid);
				return false;
			}else{
				return true;
			}
		}
		return false;
	}

	private void AttractionViewedBy(ObjectData viewingObject){
		viewingObject.guest.SetViewing(60);
		viewingObject.guest.ViewedEquipment(o);
	}
}
