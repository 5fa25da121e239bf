/*
 * Lets an object with salinity rules push its water type onto the system it is attached to, and
 * serves its salinity stickers from the spec. Attaching to a tank or pump converts that host's
 * pool when the object fits only one water type, and a notice is shown on the render thread.
 */
using Newtonsoft.Json;
using UnityEngine;

public class SalinityData : ObjectDataChild {

  SalinitySpec spec;

  public override void RegisterCallbacks() {
    o.RegisterGet<System.Collections.Generic.List<StickerData>>(this, Events.GetStickers, GetStickers);
    o.RegisterDo(this, Events.AfterBeingAttached, AfterBeingAttached);
    spec = o.GetSpec().salinity;
  }

  System.Collections.Generic.List<StickerData> GetStickers() {
    return spec.GetStickers(o.model);
  }

  void AfterBeingAttached() {
    if (o.hosting.hostObject != null) {
      if (o.hosting.hostObject.tank != null || o.hosting.hostObject.pump != null) {
        // Null stands for saltwater here. At most one of the two calls can switch, since
        // exclusivity needs exactly one of the spec's flags set.
        IfExclusiveSwitchTo(SalinitySpec.Freshwater);
        IfExclusiveSwitchTo(null);
      }
    }
    else Debug.LogWarning("No host!");
  }

  void IfExclusiveSwitchTo(string waterType) {
    var pool = o.model.systemManager.GetPoolByNodeObject(o.hosting.hostObject);
    if (pool != null && spec.CanGoIn(waterType, true) && pool.waterType != waterType) {
      o.model.systemManager.SetWaterType(o.hosting.hostObject, waterType);
      RenderThread.Do(() =>
        Backbone.instance.gameUI.notificationBox.SetNotification(SS.Get("convertingTo" + (waterType ?? SalinitySpec.Saltwater)), null));
    }
  }

  public bool CanGoIn(string waterType, bool exclusive) {
    return spec.CanGoIn(waterType, exclusive);
  }

}
