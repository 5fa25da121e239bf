/*
 * Defines a tank object type and supplies its derived figures to the object system. Load registers
 * getters for stickers, tile hiding, access height and context text, and fills in depth from
 * parameter tables when none is set. PostLoad computes the volume from the map's 'w' tiles. The
 * sticker getter compares this size's volume with the largest multisize variant, which it looks up
 * once and then caches.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class TankSpec : AbstractObjectSpec {
	public float volumePerTile;
	public bool sunken;
	public int accessHeight;
	public bool isKreisel;
	public bool isRounded;
	
	public int subtractVolumeXM;
	public int subtractVolumeXN;

	public bool isNoSceneryOK;

	public int landCapacity;

	public int depth;
	public int waterHeightAdjustment;
	public int bonusPrestigeWhileFeeding;

	/// <summary>
	/// Volume is computed in PostLoad rather than read from JSON.
	/// </summary>
	[JsonIgnore]
	public int volume;

	private int maxVolume;
	private bool checkedMaxVolume;

	private ObjectSpec spec;

	public override void Load (ObjectSpec spec) {
		spec.RegisterGet (this, EventsSpec.GetStickers, (Model m) => GetStickers(m));
		spec.RegisterGet (this, EventsSpec.IsTileHider, () => IsTileHider());
		spec.RegisterGet(this, EventsSpec.GetAccessHeight, () => GetAccessHeight());
		spec.RegisterGet(this, EventsSpec.GetContext, () => GetContext());

		this.spec = spec;

		// Depth comes from the first table entry whose volume is at least volumePerTile. For
		// example, with volumes 1, 2, 4 and volumePerTile 1.5, the second entry's depth is used.
		// If no entry qualifies, depth stays 0.
		if (depth == 0) {
			for(int t=0;t<Parameters.values.tankDepthList.Length;t++){
				if(volumePerTile <= Parameters.values.tankVolumeList[t]){
					depth = Parameters.values.tankDepthList[t];
					return;
				}
			}
		}
	}

	public override void UpdateSearchTags(ObjectSpec spec){
		if(isKreisel){
			spec.AddSearchTag(SS.Get("kreiselTank"));
		}
		if(isRounded){
			spec.AddSearchTag(SS.Get("roundedTank"));
		}
		// The land search tag is added only when the land DLC is installed.
		if(ModInfo.IsLandDLCInstalled() && this.landCapacity > 0){
			spec.AddSearchTag(SS.Get("searchLand"));
		}
	}

	public override void PostLoad(ObjectSpec spec){
		// For example, 6 'w' tiles at 1.5 per tile rounds up to 9. With subtractVolumeXM 1 and M
		// 2, the result is 9 - 2 = 7, before any N term is subtracted.
		this.volume = Mathf.CeilToInt(spec.map.Count('w') * volumePerTile) - subtractVolumeXM * MultisizeSpec.GetMFromId(spec.id) - subtractVolumeXN * MultisizeSpec.GetNFromId(spec.id);
	}

	public override void CreateData(ObjectData o){
		if(o.tank == null){
			o.tank = new TankData();
		}
	}

	List<StickerData> GetStickers(Model m){
		// The max volume is looked up once. For a spec without multisize it stays 0, which selects
		// the single-value sticker below.
		if (!this.checkedMaxVolume) {
			if (this.spec.multisize != null) {
				ObjectSpec maxSpec = this.spec.multisize.GetMaxSpec ();
				this.maxVolume = maxSpec.tank.volume;
			}
			this.checkedMaxVolume = true;
		}
		List<StickerData> stickers = new List<StickerData> ();
		// A range sticker such as "4-12" is shown only for a smaller size of a multisize tank.
		if (this.maxVolume != 0 && this.maxVolume != this.volume) {
			stickers.Add (new StickerData ("volume", "" + this.volume + "-" + this.maxVolume, SS.Get ("volumeSticker"), 10));
		} else {
			stickers.Add (new StickerData ("volume", this.volume, SS.Get ("volumeSticker"), 10));
		}

		int landCapacity = GetLandCapacity(m);
		if(landCapacity > 0){
			stickers.Add(new StickerData("land", landCapacity, SS.Get("landCapacitySticker"), 11));
		}

		stickers.Add(new StickerData("midwater", this.depth, SS.Get("deepTankSticker", new object[]{this.depth}), 12));
		if (this.isKreisel) {
			stickers.Add (new StickerData ("needsKreisel", null, SS.Get ("kreiselTankSticker"), 13));
		}
		if (this.isRounded) {
			stickers.Add (new StickerData ("needsRounded", null, SS.Get ("roundedTankSticker"), 14));
		}
		return stickers;
	}

	bool IsTileHider(){
		return this.sunken;
	}

	public int GetAccessHeight(){
		return this.accessHeight;
	}

	string GetContext(){
		return "  - <sprite name=\"volume\"> " + this.volume;
	}

	/// <summary>
	/// Land capacity counts only when the model has land present, so stickers omit it otherwise.
	/// </summary>
	public int GetLandCapacity(Model m){
		if (m.IsLandPresent()) {
			return this.landCapacity;
		} else {
			return 0;
		}
	}
}
