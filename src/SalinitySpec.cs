/*
 * Describes which water types an object tolerates, as two JSON flags, and answers compatibility
 * questions for SalinityData and pumps. Saltwater is passed to CanGoIn as null, while the
 * Saltwater constant serves for sticker ids and as the fallback in text keys.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using System.Collections.Generic;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn)]
public class SalinitySpec : AbstractObjectSpec {

  public const string Saltwater = "saltwater";
  public const string Freshwater = "freshwater";

  [JsonProperty, DefaultValue(false)]
  [Tooltip("", "Can the object be used in salinity-specific tanks.")]
  public bool canGoInFreshwater;
  [JsonProperty, DefaultValue(false)]
  [Tooltip("", "Can the object be used in salinity-specific tanks.")]
  public bool canGoInSaltwater;

  public override void Load(ObjectSpec spec) {
    spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);
  }

  public override void CreateData(ObjectData o) {
    if (o.salinity == null) o.salinity = new SalinityData();
  }

  public override void UpdateSearchTags(ObjectSpec spec) {
    if (!ModInfo.IsFreshwaterDLCInstalled()) return;
    if (canGoInFreshwater) spec.AddSearchTag(SS.Get("searchfreshwater"));
    if (canGoInSaltwater) spec.AddSearchTag(SS.Get("searchsaltwater"));
  }

  public List<StickerData> GetStickers(Model model) {
    // Stickers appear only for freshwater-only or freshwater-and-saltwater objects, and only when
    // the model has freshwater. Saltwater-only objects, or objects with neither flag, yield an
    // empty list.
    if (!model.IsFreshwaterPresent() || (canGoInSaltwater && !canGoInFreshwater))
      return new List<StickerData>();

    var list = new List<StickerData>();
    if (canGoInFreshwater) list.Add(new StickerData(Freshwater, null, SS.Get("freshwaterSticker"), 99, false));
    if (canGoInSaltwater) list.Add(new StickerData(Saltwater, null, SS.Get("saltwaterSticker"), 100, false));

    return list;
  }

  public bool CanGoIn(string waterType, bool exclusive) {
    switch (waterType) {
      // Exclusive asks whether this is the only type allowed. For example, with both flags true
      // the result is true when not exclusive and false when exclusive.
      case Freshwater: if (canGoInFreshwater) return exclusive ? !canGoInSaltwater : true; else return false;
      case null: if (canGoInSaltwater) return exclusive ? !canGoInFreshwater : true; else return false;
      default:
        // Any other string logs an error and counts as compatible.
        Debug.LogError("Warning: waterType did not match any water type!");
        return true;
    }
  }

}
