/*
 * Holds a live culture's feed item and difficulty, derives its starting, minimum and maximum sizes
 * from the item box capacity, and builds the stickers shown at spec level from the starting size.
 */
using System.Collections.Generic;

public class LiveCultureSpec : AbstractObjectSpec 
{
	private ObjectSpec spec;

	public string feedItem;
	public int feedDifficulty = 30;

	public override void Load(ObjectSpec spec)
	{
		spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers,		GetStickers);

		// Kept so the size helpers can read the item box; Load must run before any of them.
		this.spec = spec;
	}

	public override void CreateData(ObjectData o)
	{
		if(o.liveCulture == null)
		{
			o.liveCulture = new LiveCultureData();
		}
	}

	private List<StickerData> GetStickers(Model m)
	{
		List<StickerData> stickers = new List<StickerData>();

		int paddingOrder = 1;
		foreach(string itemId in spec.itemBox.items)
		{
			ObjectSpec foodSpec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs[itemId];

			stickers.Add(new StickerData(GetStartingCultureSize(),
				SS.Get("itemBoxLiveCultureSticker", GetStartingCultureSize(), SS.Get(foodSpec.id)) +
					SS.Get("itemBoxLiveCultureSpecSticker"),

				model: foodSpec.id, order: paddingOrder));
			paddingOrder++;

			var foodSpecExtra = foodSpec.Get<Model, List<StickerData>>(EventsSpec.GetStickers, m);
			if(foodSpecExtra != null)
			{
				stickers.AddRange(foodSpecExtra);
			}
		}

		stickers.Add(new StickerData(GetStartingCultureSize(), SS.Get("liveCultureFeedSticker", SS.Get(feedItem)), feedItem, paddingOrder));

		return stickers;
	}

	public int GetStartingCultureSize()
	{
		// Integer division: a capacity of 10 gives a start of 5, a minimum of 2 and a maximum of
		// 10.
		return spec.itemBox.capacity / 2;
	}

	internal int GetMaxCapacity()
	{
		return spec.itemBox.capacity;
	}

	internal int GetMinCapacity()
	{
		return spec.itemBox.capacity / 4;
	}
}
