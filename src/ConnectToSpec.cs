/*
 * Static connector settings read from JSON: target tag, label, tooltip key, icon, range and link
 * limit. CreateData attaches ConnectToData, which reads the tag and limit when checking links.
 * GetStickers builds range and limit stickers, which ConnectToData also returns for placed
 * objects.
 */
using System.Collections.Generic;

public class ConnectToSpec : AbstractObjectSpec{
	public string connectToTag;
	public string connectToTooltip;
	public string connectLabel;
	public string icon;
	public int range;
	public int limit;

	public override void Load(ObjectSpec spec){
		spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);
	}

	public override void CreateData(ObjectData o){
		if (o.connectTo == null){
			o.connectTo = new ConnectToData();
		}
	}

	public List<StickerData> GetStickers(Model arg1){
		List<StickerData> list = new List<StickerData>();
		list.Add(new StickerData("range", range, SS.Get("rangeSticker", range), 10));
		// The icon name becomes the sticker type, and connectToTooltip is a string key formatted
		// with the limit.
		list.Add(new StickerData(icon, limit, SS.Get(connectToTooltip, limit), 11));
		return list;
	}
}
