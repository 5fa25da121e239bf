/*
 * Tracks which object hosts which. Each object stores its host by uid in host, which is saved, and
 * by live reference in hostObject. A host keeps an ordered set of attached children and a map of
 * the local tile offsets its immobile children cover. RegisterCallbacks wires event handlers, some
 * only when the HostingSpec flags enable them. Children join through AttachToHost, or on load by
 * resolving the saved uid, and leave through DetachFromHost. World add and remove, removal,
 * animation and update events are passed down the hosted tree, and traversals work on a snapshot
 * taken under RenderThreadHostedObjectsIterateLock.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using Newtonsoft.Json;

public class HostingData : ObjectDataChild
{
  /// <summary>
  /// Uid of the host, or 0 when not hosted; Load rebuilds hostObject from it.
  /// </summary>
  public int host;

  private HostingSpec spec;

  /// <summary>
  /// Maps unrotated host-local offsets to the immobile child covering each one; IsOccupied rotates
  /// its query into this frame before looking it up.
  /// </summary>
  private Dictionary<Coord, ObjectData> hostedObjectByOffset;

  /// <summary>
  /// Direct children in insertion order, created on first use and guarded by
  /// RenderThreadHostedObjectsIterateLock.
  /// </summary>
  private OrderedSet<ObjectData> objectsHostedOnMe;

  [JsonIgnore]
  public ObjectData hostObject;
  [JsonIgnore]
  public Func<ObjectSpec, ObjectData, Coord, string> OtherHostingChecks;

  /// <summary>
  /// Set when the object leaves the game world while it was already out of it, so
  /// AddChildrenToGameWorld skips it when its host returns.
  /// </summary>
  [JsonIgnore]
  public bool originallyNotInGameWorld;

  public override void RegisterCallbacks()
  {
    // spec is read first because the conditional registrations below depend on its flags.
    spec = o.GetSpec().hosting;

    o.RegisterDo(this, Events.Init, Init);
    o.RegisterDo(this, Events.Load, Load);
    o.RegisterDo<ObjectData> (this, Events.AttachToHost, AttachToHost);
    o.RegisterDo (this, Events.AddedToGameWorld, AddedToGameWorld);
    o.RegisterDo(this, Events.Remove, Remove);

    // Externally hosted objects, those with hostedAdjacent tags, answer connection and pump-range
    // queries.
    if (IsExternallyHosted())
    {
      o.RegisterGet<ObjectData, bool> (this, Events.CanConnectTo, CanConnectTo);
      o.RegisterGet<int> (this, Events.GetPumpRange, GetPumpRange);

      o.RegisterDo<ObjectData> (this, Events.ConnectTo, ConnectTo);
    }

    o.RegisterDo (this, Events.SystemUpdated, SystemUpdated);

    if (spec.passAnimationToChildren)
    {
      o.RegisterDo<AnimationData> (this, Events.AnimationHasBeenSet, AnimationHasBeenSet);
    }

    if (spec.childrenCanAffectAnimation)
    {
      o.RegisterGet<string, string> (this, Events.ConvertAnimation, ConvertAnimation);
    }

    if (spec.childrenCanAffectPatternTextures)
    {
      o.RegisterGet<string, string> (this, Events.GetPatternForMesh, GetPatternForMesh);
    }

    if (spec.hostedOnTop)
    {
      o.RegisterGet<int> (this, Events.GetAccessHeight, GetAccessHeight);
    }

    o.RegisterGet<string> (this, Events.GetLineType, GetLineType);
  }

  private void Init()
  {
    if (o.tank != null)
    {
      // Objects with a tank mark every 'b' tile of their own map as occupied by themselves, so
      // IsOccupied reports those offsets as taken.
      foreach (Coord c in o.map.CycleCoords('b'))
      {
        AssignImmobileChildAtCoord(o, c);
      }
    }

    o.DeleteChecks += DeleteCheck;
  }

  private string DeleteCheck()
  {
    // Canny sell quest items
    foreach (ObjectData child in GetObjectsHostedOnMe())
    {
      if (child.questItem)
      {
        return SS.Get("cannotSellQuestItem");
      }
    }

    return null;
  }

  private void Load()
  {
    // Each child re-registers with its host here, which is how the host's child set is rebuilt
    // after loading.
    if (host != 0)
    {
      hostObject = o.model.GetObjectByUID(host);
      if (hostObject != null)
      {
        hostObject.hosting.AssignChild(o);
      }
      else
      {
        // The dangling uid is cleared before removal so the object no longer refers to a missing
        // host.
        host = 0;
        Debug.LogWarning("Host does not exist. Deleting object to avoid bad behaviour");
        o.model.RemoveObject(o);
      }
    }
  }

  private void AddedToGameWorld()
  {
    // A newly added adjacent-hosted object with no host yet makes PipeConnectorTool the current
    // tool, handing it this object and the previous tool; the switch runs on the render thread.
    if (spec.hostedAdjacent != null && hostObject == null)
    {
      RenderThread.Do(() =>
      {
        PipeConnectorTool.instance.SetStartObjectAndTool(o, SingletonPrefab<Backbone>.instance.control.currentTool);
        SingletonPrefab<Backbone>.instance.control.currentTool = PipeConnectorTool.instance;
      });
    }
  }

  private void AttachToHost(ObjectData hostObject)
  {
    if (hostObject != null)
    {
      this.hostObject = hostObject;
      host = hostObject.uid;

      // Both link fields are set and the child is registered with the host before
      // AfterBeingAttached fires, so handlers see a complete link.
      hostObject.hosting.AssignChild(o);

      o.Do(Events.AfterBeingAttached);

      // Queued with ModelThread.DoLate: the host re-notifies its children unless this child
      // affects system chemistry, then raises ObjectAttachedToMe.
      ModelThread.DoLate(() =>
      {
        if (!o.Get<bool>(Events.AffectsSystemChemistry))
        {
          hostObject.hosting.HostUpdated();
        }

        hostObject.Do(Events.ObjectAttachedToMe, o);
      });
    }
    else
    {
      Debug.LogWarning("Warning: AssignToHost(ObjectData hostObject) called, but null passed in.");
    }
  }

  private void AssignChild(ObjectData child)
  {
    // Put the lock here, so if two different objects multi-AssignChild, at worst they just block on each other.
    lock (RenderThreadHostedObjectsIterateLock)
    {
      if (objectsHostedOnMe == null)
      {
        objectsHostedOnMe = new OrderedSet<ObjectData>();
      }

      objectsHostedOnMe.Add(child);
    }
  }

  private void SystemUpdated()
  {
    HostUpdated();
  }

  /// <summary>
  /// Sends HostUpdated to each direct child; runs on SystemUpdated and after children attach or
  /// detach.
  /// </summary>
  private void HostUpdated()
  {
    foreach (ObjectData objectHostedOnMe in GetObjectsHostedOnMe())
    {
      objectHostedOnMe.Do(Events.HostUpdated);
    }
  }

  public void AssignImmobileChildAtCoord(ObjectData child, Coord localCoord)
  {
    if (hostedObjectByOffset == null)
    {
      hostedObjectByOffset = new Dictionary<Coord, ObjectData>();
    }

    // Uses the indexer, so a second child at the same offset replaces the first instead of
    // throwing.
    hostedObjectByOffset[localCoord] = child;
  }


  public void UnassignImmobileChildAtCoord(ObjectData child, Coord localCoord)
  {
    if (hostedObjectByOffset == null)
    {
      hostedObjectByOffset = new Dictionary<Coord, ObjectData>();
    }

    hostedObjectByOffset.Remove(localCoord);
  }

  internal bool HasNonItemChildren()
  {
    foreach (ObjectData child in GetObjectsHostedOnMe())
    {
      if (child.item == null)
      {
        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// Does nothing when host is 0. BeforeBeingDetached fires while the link still exists, so
  /// handlers can still reach the host. The links are then cleared before AfterBeingDetached and
  /// ObjectDetachedFromMe fire, so those handlers see the object as unhosted.
  /// </summary>
  public void DetachFromHost()
  {
    if (host != 0)
    {
      o.Do(Events.BeforeBeingDetached);

      lock (hostObject.hosting.RenderThreadHostedObjectsIterateLock)
      {
        hostObject.hosting.objectsHostedOnMe.Remove(o);
      }

      ObjectData oldHost = hostObject;

      hostObject = null;
      host = 0;

      o.Do(Events.AfterBeingDetached, oldHost);
      oldHost.Do(Events.ObjectDetachedFromMe, o);

      if (!o.Get<bool>(Events.AffectsSystemChemistry))
      {
        oldHost.hosting.HostUpdated();
      }
    }
  }

  public bool IsExternallyHosted()
  {
    return spec.IsExternallyHosted();
  }

  /// <summary>
  /// Creates the set on first access, so callers get an empty list rather than null when there are
  /// no children.
  /// </summary>
  public LinkedList<ObjectData> GetObjectsHostedOnMe()
  {
    // This takes the same lock as AssignChild and returns a copy, so callers iterate a stable
    // snapshot.
    lock (RenderThreadHostedObjectsIterateLock)
    {
      if (objectsHostedOnMe == null)
      {
        objectsHostedOnMe = new OrderedSet<ObjectData>();
      }

      return new LinkedList<ObjectData>(objectsHostedOnMe.GetLinkedList());
    }
  }

  internal bool HostedObjectSatisfied(Func<ObjectData, bool> satisfies)
  {
    foreach (ObjectData child in GetObjectsHostedOnMe())
    {
      if (satisfies(child))
      {
        return true;
      }
    }

    return false;
  }

  public bool IsHostedOnTop()
  {
    return spec.hostedOnTop;
  }

  /// <summary>
  /// Minimum bar value among animal children, or -1 when there are none; for example, animals at 40
  /// and 25 give 25.
  /// </summary>
  internal int GetLowestHealth()
  {
    int health = -1; // -1 means not existing

    foreach (ObjectData child in GetObjectsHostedOnMe())
    {
      if (child.animal != null)
      {
        if (health == -1)
        {
          health = child.animal.GetBarValue();
        }
        else
        {
          health = Mathf.Min(health, child.animal.GetBarValue());
        }
      }
    }

    return health;
  }

  /// <summary>
  /// Same scan as GetLowestHealth but returns the child; the strict comparison keeps the first one
  /// in set order on ties.
  /// </summary>
  internal ObjectData GetLowestHealthObject()
  {
    int health = -1;
    ObjectData healthObject = null;

    foreach (ObjectData child in GetObjectsHostedOnMe())
    {
      if (child.animal != null)
      {
        int childHealth = child.animal.GetBarValue();

        if (healthObject == null || childHealth < health)
        {
          health = childHealth;
          healthObject = child;
        }
      }
    }

    return healthObject;
  }

  /// <summary>
  /// offset is relative to the host's position in world orientation and is rotated by the negative
  /// host angle into the stored frame. With checkWithinFootprint it is also true when the world
  /// tile at position plus offset holds no immobile object or a different one.
  /// </summary>
  public bool IsOccupied(Coord offset, bool checkWithinFootprint=false)
  {
    return hostedObjectByOffset != null && hostedObjectByOffset.ContainsKey(offset.Rotate(-o.Get<int>(Events.GetAngle))) ||
       (checkWithinFootprint && (o.model.GetImmobileObjectAtCoord(o.Get<Coord>(Events.GetPositionCoord) + offset) != o));
  }

  /// <summary>
  /// Same test with offset already local; the footprint check rotates it forward into world
  /// orientation.
  /// </summary>
  public bool IsOccupiedLocal(Coord offset, bool checkWithinFootprint=false)
  {
    return hostedObjectByOffset != null && hostedObjectByOffset.ContainsKey(offset) ||
       (checkWithinFootprint && (o.model.GetImmobileObjectAtCoord(o.Get<Coord>(Events.GetPositionCoord) + offset.Rotate(o.Get<int>(Events.GetAngle))) != o));
  }

  public bool CanBeHostedOn(ObjectData o, Coord c)
  {
    return spec.CanBeHostedOn(o, c);
  }

  public bool CanBeHostedOnFloor()
  {
    return spec.CanBeHostedOnFloor();
  }

  public void HandleAdditionToGameWorld()
  {
    AddChildrenToGameWorld();
  }

  /// <summary>
  /// Recursive: each child that was in the world before its host left is assigned to the scene,
  /// runs both post-assign steps, receives AddedToGameWorld, is flagged inGameWorld and then
  /// re-adds its own children. Selectable children raise the count for their modified id.
  /// </summary>
  private void AddChildrenToGameWorld()
  {
    foreach (ObjectData child in GetObjectsHostedOnMe())
    {
      if (!child.hosting.originallyNotInGameWorld)
      {
        child.AssignToGameScene(null);

        child.PostAssignToGameScene();
        child.PostAssignToGameScene2();

        child.Do(Events.AddedToGameWorld);
        child.inGameWorld = true;

        child.hosting.AddChildrenToGameWorld();

        if (!child.HasTag("unselectable"))
        {
          o.model.objectsInGameWorldCounts[child.GetModifiedId()]++;
        }
      }
    }
  }

  public void HandleRemovalFromGameWorld(bool detachFromHost)
  {
    if (host != 0 & detachFromHost)
    {
      DetachFromHost();
    }

    RemoveChildrenFromGameWorld();
  }

  /// <summary>
  /// Mirrors AddChildrenToGameWorld. originallyNotInGameWorld is taken from inGameWorld before
  /// inGameWorld is cleared; that order is what lets a later re-add skip children that were never
  /// in the world.
  /// </summary>
  private void RemoveChildrenFromGameWorld()
  {
    foreach (ObjectData child in GetObjectsHostedOnMe())
    {
      child.UnassignFromGameScene();
      child.Do(Events.RemovedFromGameWorld);
      child.hosting.originallyNotInGameWorld = !child.inGameWorld;
      child.inGameWorld = false;

      child.hosting.RemoveChildrenFromGameWorld();

      if (!child.HasTag("unselectable"))
      {
        o.model.objectsInGameWorldCounts[child.GetModifiedId()]--;
      }
    }
  }

  private void Remove()
  {
    // Copy the children first, since removing them changes the hosted list.
    HashSet<ObjectData> removeThese = new HashSet<ObjectData>(GetObjectsHostedOnMe());

    foreach (ObjectData child in removeThese)
    {
      o.model.RemoveObject(child);
    }
  }

  /// <summary>
  /// Only objects hosted on top that have a host forward the query, so a stack reports the access
  /// height reached at its bottom; all others return 0.
  /// </summary>
  private int GetAccessHeight()
  {
    if (!spec.hostedOnTop || o.hosting.hostObject == null)
    {
      return 0;
    }

    return hostObject.Get<int>(Events.GetAccessHeight);
  }

  internal ObjectData GetChild(Func<ObjectData, bool> satisfies)
  {
    foreach (ObjectData child in GetObjectsHostedOnMe())
    {
      if (satisfies(child))
      {
        return child;
      }
    }

    return null;
  }

  /// <summary>
  /// Each in-world child gets its own clone, so the children never share one AnimationData
  /// instance.
  /// </summary>
  private void AnimationHasBeenSet(AnimationData data)
  {
    foreach (ObjectData child in GetObjectsHostedOnMe())
    {
      if (child.inGameWorld)
      {
        child.Do(Events.SetAnimation, data.Clone());
      }
    }
  }

  /// <summary>
  /// Returns the first conversion from an in-world child that differs from the input; if no child
  /// changes it, the input id is returned.
  /// </summary>
  private string ConvertAnimation(string animationId)
  {
    string newAnimationId = null;

    foreach (ObjectData child in GetObjectsHostedOnMe())
    {
      if (child.inGameWorld)
      {
        // Keep trying to get defined newAnimationIds
        newAnimationId = child.Get<string, string>(Events.ConvertAnimation, animationId);

        if (newAnimationId != null && newAnimationId != animationId)
        {
          return newAnimationId;
        }
      }
    }

    return animationId;
  }

  private string GetPatternForMesh(string mesh)
  {
    string texture = null;

    // C# lock is reentrant, so GetObjectsHostedOnMe taking the same lock again on this thread does
    // not deadlock. The result is the first non-null pattern from a child, or null.
    lock (RenderThreadHostedObjectsIterateLock)
    {
      foreach (ObjectData child in GetObjectsHostedOnMe())
      {
        texture = child.Get<string, string>(Events.GetPatternForMesh, mesh);

        if (texture != null)
        {
          break;
        }
      }
    }

    return texture;
  }

  private bool CanConnectTo(ObjectData other)
  {
    return spec.CanConnectTo(other);
  }

  private int GetPumpRange()
  {
    return spec.GetPumpRange();
  }

  /// <summary>
  /// Attaching first means PlaceAtCoordWithAngle treats the current coord and angle, still global
  /// from when the object stood alone, as global values and converts them into the new host's local
  /// frame.
  /// </summary>
  private void ConnectTo(ObjectData newHost)
  {
    AttachToHost(newHost);

    o.Do<Coord, int>(Events.PlaceAtCoordWithAngle, o.immobile.coord, o.immobile.angle);
  }

  private string GetLineType()
  {
    return "PipeLine";
  }

  private object RenderThreadHostedObjectsCreateLock = new object();
  private object RenderThreadHostedObjectsIterateLock = new object();
}
