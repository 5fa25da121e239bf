/*
 * Draws guests carrying an item ready to bin; when one views the bin, it is held for binTime and
 * one such item is removed.
 */
using UnityEngine;

public class BinData : ObjectDataChild
{
	BinSpec spec;

	public override void RegisterCallbacks()
	{
		o.RegisterGet<ObjectData, bool>(this, Events.IsAttractedByMe, IsAttractedByMe);
		o.RegisterDo<ObjectData>(this, Events.AttractionViewedBy, AttractionViewedBy);
		spec = o.GetSpec().bin;
	}

	bool IsAttractedByMe(ObjectData viewingObject)
	{
		return viewingObject.hosting.GetChild((ObjectData o) => o.item != null && o.item.IsReadyToBin()) != null;
	}

	void AttractionViewedBy(ObjectData viewingObject)
	{
		viewingObject.guest.SetViewing(spec.binTime);
		// If no item is found, the guest still spends binTime viewing.
		var itemToBin = viewingObject.hosting.GetChild((ObjectData o) => o.item != null && o.item.IsReadyToBin());
		if (itemToBin != null)
		{
			this.o.model.RemoveObject(itemToBin);
		}
	}
}
