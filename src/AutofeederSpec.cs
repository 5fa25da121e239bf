/*
 * Holds autofeeder settings and item filters, and attaches AutofeederData. CanHaveItem checks the
 * exclude set first, then the include-only set; a null set imposes no limit, so with both null
 * every item is allowed.
 */
using System.Collections.Generic;

public class AutofeederSpec : AbstractObjectSpec
{
	public float capacityMultiplier;
	public HashSet<string> excludeItems;
	public HashSet<string> includeOnlyItems;

	public override void Load(ObjectSpec spec)
	{
		spec.RegisterGet(this, EventsSpec.GetStickers, (Model m) => GetStickers(m));
	}

	public override void CreateData(ObjectData o)
	{
		if (o.autofeeder == null)
		{
			o.autofeeder = new AutofeederData();
		}
	}

	internal bool CanHaveItem(string item)
	{
		if (excludeItems != null && excludeItems.Contains(item))
		{
			return false;
		}

		// Outside a non-null include set, an item is rejected even if it is not excluded.
		if (includeOnlyItems != null && !includeOnlyItems.Contains(item))
		{
			return false;
		}

		return true;
	}

	List<StickerData> GetStickers(Model m)
	{
		var list = new List<StickerData>();
		list.Add(new StickerData("no_skilled_fish", null, SS.Get("noSkilledFeedingSticker"), 20));
		// Warns when the filters reject supplements.
		if (!CanHaveItem("supplement"))
		{
			list.Add(new StickerData("no_supplement", null, SS.Get("noSupplementFeedingSticker"), 21));
		}
		return list;
	}
}
