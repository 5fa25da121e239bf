/*
 * Holds three object parts. PrefabSpec answers visual and GUI-placement queries from its fields
 * and the owning spec. PumpData ties a pump into the system manager's pools, tracks its tanks by
 * UID and checks water-type compatibility. PumpSpec holds the JSON range and tank limit. In
 * PumpData, ConnectTo joins pools, RemovedFromGameWorld tears them down and stashes the UIDs, and
 * AddedToGameWorld either restores them after a return to the previous position or starts the pipe
 * connector tool. Water type is three-valued here: Freshwater, null for saltwater, and
 * string.Empty for no constraint.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
using System.Linq;
using UnityEngine;

public class PrefabSpec : AbstractObjectSpec {
  private ObjectSpec spec;

  public string name;
  public SerializableVector3 center = default(SerializableVector3);

  [DefaultValue(1f)]
  public float guiScale = 1f;
  [DefaultValue(typeof(Vector3), "30,125,325")]
  public Vector3 guiRotation = new Vector3(30, 125, 325);
  public Vector3 guiOffset = default(Vector3);

  public override void Load(ObjectSpec spec) {
    spec.RegisterGet<string>(this, EventsSpec.GetVOID, GetVOID);
    spec.RegisterGet<VisualObject>(this, EventsSpec.CreateVO, GetVO);

    spec.RegisterGet<Vector3>(this, EventsSpec.GetCenter, GetCenter);
    spec.RegisterGet<float>(this, EventsSpec.GetGUIScale, GetGUIScale);
    spec.RegisterGet<Vector3>(this, EventsSpec.GetGUIRotation, GetGUIRotation);
    spec.RegisterGet<Vector3>(this, EventsSpec.GetGUIOffset, GetGUIOffset);
    // Kept so GetVOID and GetVO can read the owning spec's id and look up its visual instance.
    this.spec = spec;
  }

  public override void CreateData(ObjectData o) {
    if (o.prefab == null) o.prefab = new PrefabData();
  }

  string GetVOID() {
    return spec.id;
  }

  VisualObject GetVO() {
    return Backbone.instance.gameScene.GetInstance(spec);
  }

  public Vector3 GetCenter() {
    return center;
  }

  Vector3 GetGUIOffset() {
    return guiOffset;
  }

  Vector3 GetGUIRotation() {
    return guiRotation;
  }

  float GetGUIScale() {
    return guiScale;
  }

}

public class PumpData : ObjectDataChild {

  PumpSpec spec;

  /// <summary>
  /// Holds the UIDs cleared in RemovedFromGameWorld until the next AddedToGameWorld uses or drops
  /// them; it is not serialized.
  /// </summary>
  [NonSerialized]
  List<int> tempConnectedToUID;

  [NonSerialized]
  private bool returned;

  /// <summary>
  /// UIDs of connected tanks, in connection order; the first entry is what GetConnectedTo reports.
  /// </summary>
  public List<int> connectedToUID = new List<int>();

  public override void RegisterCallbacks() {
    o.RegisterDo(this, Events.Create, Create);
    o.RegisterDo(this, Events.Init, Init);
    o.RegisterDo(this, Events.Load, Load);
    o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
    o.RegisterDo<ObjectData>(this, Events.ConnectTo, ConnectTo);
    o.RegisterGet<ObjectData,bool>(this, Events.CanConnectTo, CanConnectTo);
    o.RegisterGet<int>(this, Events.GetPumpRange, GetPumpRange);
    o.RegisterGet<int>(this, Events.GetConnectedTo, GetConnectedTo);
    o.RegisterDo<ObjectData>(this, Events.ObjectAttachedToMe, ObjectAttachedToMe);
    o.RegisterDo<ObjectData>(this, Events.ObjectDetachedFromMe, ObjectDetachedFromMe);
    o.RegisterDo(this, Events.ReturnedToPreviousPosition, ReturnedToPreviousPosition);
    o.RegisterGet<List<StickerData>>(this, Events.GetStickers, GetStickers);

    o.RegisterGet<string>(this, Events.GetLineType, GetLineType);

    o.RegisterGet<List<ObjectData>>(this, Events.GetConnectedObjects, GetConnectedObjects);
    o.RegisterGet<int>(this, Events.GetConnectLimit, GetConnectLimit);
    o.RegisterGet<string>(this, Events.GetConnectLabel, GetConnectLabel);
    o.RegisterDo<ObjectData>(this, Events.DisconnectObjectFromConnector, DisconnectTankFromPump);

    o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
    o.RegisterDo(this, Events.Remove, Remove);
    spec = o.GetSpec().pump;
  }

  void Create() {
    o.model.systemManager.CreateSystemNode(o);
  }

  void Init() {
    // The salinity hosting check is installed only when the model has freshwater present.
    if (o.model.IsFreshwaterPresent()) o.hosting.OtherHostingChecks += CheckSalinity;
  }

  void Load() {
    // Drops UIDs whose object no longer exists, or every UID if the pump is not in the world.
    // After RemoveAt the index steps back so the shifted entry is checked: with [5,7] and 5
    // missing, 7 moves to index 0 and is examined next.
    for (int i = 0; i < connectedToUID.Count; i++) {
      if (o.model.GetObjectByUID(connectedToUID[i]) == null || !o.inGameWorld) {
        connectedToUID.RemoveAt(i);
        i--;
      }
    }
  }

  void ReturnedToPreviousPosition() {
    returned = true;
  }

  void AddedToGameWorld() {
    // A return to the previous position reconnects the tanks saved on removal. Any other placement
    // hands control to the pipe connector tool on the render thread, with this pump as its start,
    // passing the current tool first.
    if (returned && tempConnectedToUID != null) {
      foreach (int uid in tempConnectedToUID) {
        ConnectToUID(uid);
      }
    }
    else RenderThread.Do(() => {
      PipeConnectorTool.instance.SetStartObjectAndTool(o, Backbone.instance.control.currentTool);
      Backbone.instance.control.currentTool = PipeConnectorTool.instance;
    });
    // Both are reset so a later placement doesn't replay stale connections.
    returned = false;
    tempConnectedToUID = null;
  }

  bool CanConnectTo(ObjectData other) {
    // Only tanks qualify, below tankLimit and not already connected.
    if (other.tank != null && connectedToUID.Count < spec.tankLimit && !connectedToUID.Contains(other.uid)) {

      var myPool = o.model.systemManager.GetPoolByNodeObject(o);
      var otherPool = o.model.systemManager.GetPoolByNodeObject(other);

      if (myPool == null) { // if the pump is not connected to any pool
        var pumpWaterType = GetPumpWaterType(); // get the water type required by the objects on the pump (e.g. skimmer in freshwater, UV in either, etc)
        // Empty means nothing hosted on the pump requires a type. A null pump type equal to a null
        // pool type also matches, since null is saltwater.
        if (pumpWaterType == string.Empty || pumpWaterType == otherPool.waterType) return true; // if the pump doesn't care or the pumpWaterType is okay with the tank, go ahead.
        if (!otherPool.ContainsAnyIncompatibleWithWaterType(pumpWaterType)) { // if the pool isn't all incompatible, go ahead. it'll get reverted to the pump water type.
          return true;
        }
      }
      else { // if the pump is alrady connected to the pool
        if (myPool.waterType == otherPool.waterType) return true; // if the pool types are the same
        else if (!myPool.ContainsAnyIncompatibleWithWaterType(otherPool.waterType) || !otherPool.ContainsAnyIncompatibleWithWaterType(myPool.waterType)) { // if the pools can reduce incompatibility, because not all of their creatures are incompatible
          return true;
        }
      }
    }
    return false;
  }

  int GetPumpRange() {
    return spec.range;
  }

  int GetConnectedTo() {
    // Returns 0 when no tank is connected.
    if (connectedToUID.Count == 0) return 0;
    return connectedToUID[0];
  }

  void ConnectToUID(int uid) {
    ObjectData tank = o.model.GetObjectByUID(uid);
    if (tank != null) ConnectTo(tank);
  }

  void ConnectTo(ObjectData connectedTo) {
    // The first tank brings the pump into that tank's pool, and later tanks join the pump's pool
    // instead, so the count must be read before the UID is added.
    if (connectedToUID.Count == 0) o.model.systemManager.AddPumpToTankPool(o, connectedTo);
    else o.model.systemManager.AddExtraTankToPumpPool(o, connectedTo);
    connectedToUID.Add(connectedTo.uid);
  }

  void RemovedFromGameWorld() {
    o.model.systemManager.RemoveLines(o);
    // The UIDs are copied before clearing for two reasons: a return to the previous position can
    // reconnect them, and each former tank can be rechecked after the pump leaves the pool.
    tempConnectedToUID = new List<int>(connectedToUID);
    connectedToUID.Clear();
    o.model.systemManager.DisconnectPumpFromPool(o);
    foreach (int uid in tempConnectedToUID) {
      o.model.systemManager.CheckLimbStillPartOfPool(o.model.GetObjectByUID(uid));
    }
  }

  void Remove() {
    o.model.systemManager.RemoveSystemNode(o);
  }

  internal void DisconnectTankFromPump(ObjectData tank) {
    if (tank == null) return;

    // Disconnecting a tank that isn't listed throws; a null tank is ignored.
    if (!connectedToUID.Contains(tank.uid)) throw new Exception("Error: Trying to disconnect tank from pump, but it is not connected");
    connectedToUID.Remove(tank.uid);

    // The pump's own limb is rechecked after the tank is dropped.
    o.model.systemManager.CheckLimbStillPartOfPool(o);
  }

  List<StickerData> GetStickers() {
    SystemNode node = o.model.systemManager.GetNode(o);
    SystemPool pool = node.systemPool;

    var list = new List<StickerData>();

    // Range and tank limit always come first; volume and water quality are added only when more
    // than one tank is connected.
    list.Add(new StickerData("range", spec.range, SS.Get("rangeSticker", spec.range), 10));
    list.Add(new StickerData("tankLimit", spec.tankLimit, SS.Get("tankLimitSticker", spec.tankLimit), 11));

    if (connectedToUID.Count > 1) {
      ChemistrySpec.FilterSticker(list, "volume", pool.volume, 3);
      list.Add(new StickerData("water", pool.currentWaterQuality.ToString("0") + "%", TankData.GetWaterQualityTooltip(pool), 5, false));
    }

    // Chemistry figures come from the whole pool when there is one, and otherwise from this node
    // alone. Only the node branch shows acidity, for a negative ph.
    if (pool != null) {
      ChemistrySpec.FilterSticker(list, "mechanical", pool.mechanical, 7);
      ChemistrySpec.FilterSticker(list, "skimming", pool.skimming, 8);
      ChemistrySpec.FilterSticker(list, "nitrateReacting", pool.nitrateReacting, 9);
      ChemistrySpec.FilterSticker(list, "uvSterilising", pool.uvSterilising, 10);

      // The sign of heatChill picks the sticker: 4 gives heating 4, -4 gives chilling 4, and 0
      // falls to chilling 0.
      if (pool.heatChill > 0) ChemistrySpec.FilterSticker(list, "heating", pool.heatChill, 11);
      else ChemistrySpec.FilterSticker(list, "chilling", -pool.heatChill, 12);
    } else {
      ChemistrySpec.FilterSticker(list, "mechanical", node.mechanical, 7);
      ChemistrySpec.FilterSticker(list, "skimming", node.skimming, 8);
      ChemistrySpec.FilterSticker(list, "nitrateReacting", node.nitrateReacting, 9);
      ChemistrySpec.FilterSticker(list, "uvSterilising", node.uvSterilising, 10);

      if (node.heatChill > 0) ChemistrySpec.FilterSticker(list, "heating", node.heatChill, 11);
      else ChemistrySpec.FilterSticker(list, "chilling", -node.heatChill, 12);

      if (node.ph < 0) ChemistrySpec.FilterSticker(list, "acid", -node.ph, 13);
    }

    return list;
  }

  void ObjectAttachedToMe(ObjectData child) {
    // Only children that affect system chemistry trigger a node update.
    if (child.Get<bool>(Events.AffectsSystemChemistry)) {
      o.model.systemManager.UpdateSystemNode(o);
    }
  }
  void ObjectDetachedFromMe(ObjectData child) {
    if (child.Get<bool>(Events.AffectsSystemChemistry)) {
      o.model.systemManager.UpdateSystemNode(o);
    }
  }

  internal List<ObjectData> GetConnectedObjects() {
    // The list comes from ListPool, and a UID with no object adds a null entry.
    List<ObjectData> objs = ListPool<ObjectData>.GetList();
    foreach (int uid in connectedToUID) {
      objs.Add(o.model.GetObjectByUID(uid));
    }
    return objs;
  }

  internal int GetConnectLimit() {
    return spec.tankLimit;
  }

  internal string GetConnectLabel() {
    return "addTank";
  }

  internal bool IsConnectedTo(ObjectData o) {
    return connectedToUID.Contains(o.uid);
  }

  string GetLineType() {
    return "PipeLine";
  }

  /// Return error message if invalid
  string CheckSalinity(ObjectSpec childSpec, ObjectData existingObject, Coord offset) {
    // Null means the child may be hosted. Otherwise the result is a localized message keyed by
    // water type, with null mapped to saltwater.
    if (childSpec.salinity == null) return null;
    var pool = o.model.systemManager.GetNode(o).systemPool;
    if (pool != null) { // if pump is connected to pool
      string pumpWaterType = pool.waterType;
      // Against a pool the check is non-exclusive. An incompatible child is still allowed unless
      // something in the pool exclusively needs the pool's type.
      if (childSpec.salinity.CanGoIn(pumpWaterType, false)) return null;
      else if (pool.ContainsAnyWhichExclusivelyNeedWaterType(pumpWaterType))
        return SS.Get("tankSalinityCheck" + (pumpWaterType ?? SalinitySpec.Saltwater));
    } else { // if pump is not connected to pool, check pump neighbours!!!
      // Without a pool, the hosted neighbours set the type, and no constraint allows anything.
      string pumpWaterType = GetPumpWaterType();
      if (pumpWaterType == string.Empty) return null;
      else if (childSpec.salinity.CanGoIn(pumpWaterType, false)) return null;
      else return SS.Get("tankSalinityCheck" + (pumpWaterType ?? SalinitySpec.Saltwater));
    }
    return null;
  }

  public string GetPumpWaterType() {
    // The first hosted object with a salinity part that fits only one type decides: null if
    // saltwater-only, Freshwater if freshwater-only. Objects fitting both or neither are skipped,
    // and string.Empty means none constrained the pump.
    foreach (ObjectData neighbour in o.hosting.GetObjectsHostedOnMe()) {
      if (neighbour.salinity != null) {
        if (neighbour.salinity.CanGoIn(null, true)) return null;
        if (neighbour.salinity.CanGoIn(SalinitySpec.Freshwater, true)) return SalinitySpec.Freshwater;
      }
    }
    return string.Empty;
  }

}

[JsonObject(MemberSerialization.OptIn)]
public class PumpSpec : AbstractObjectSpec {

  [JsonProperty]
  public int range;
  [JsonProperty]
  public int tankLimit;

  public override void Load(ObjectSpec spec) {
    // These spec-level answers need no placed object. CanConnectTo here only checks for a tank,
    // without the limit and pool checks in PumpData.
    spec.RegisterGet<Model, List<StickerData>>(this, EventsSpec.GetStickers, GetStickers);
    spec.RegisterGet<int>(this, EventsSpec.GetPumpRange, GetPumpRange);
    spec.RegisterGet<ObjectData,bool>(this, EventsSpec.CanConnectTo, CanConnectTo);
  }

  public override void CreateData(ObjectData o) {
    if (o.pump == null) o.pump = new PumpData();
  }

  List<StickerData> GetStickers(Model m) {
    var list = new List<StickerData>();
    list.Add(new StickerData("range", range, SS.Get("rangeSticker", range), 10));
    list.Add(new StickerData("tankLimit", tankLimit, SS.Get("tankLimitSticker", tankLimit), 11));
    return list;
  }
  int GetPumpRange() {
    return range;
  }

  bool CanConnectTo(ObjectData o) {
    return o.tank != null;
  }
}
