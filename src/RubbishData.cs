/*
 * Makes a piece of litter into a sweepable job. Once it is in the world, it registers a cleaning
 * task and listens at its map coords. It tells any guest stepping onto those coords about the
 * litter, and it deletes itself when the sweep task finishes. Removal from the world withdraws its
 * tasks and listeners.
 */
using System.Collections.Generic;
using UnityEngine;

public class RubbishData : ObjectDataChild {

  RubbishSpec spec;
  HashSet<Coord> negativeCoords;

  public override void RegisterCallbacks() {
    o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
    o.RegisterDo(this, Events.PostLoad, PostLoad);
    o.RegisterDo<ObjectData>(this, Events.Sweep, Sweep);
    o.RegisterDo<string,ObjectData>(this, Events.TaskFinished, TaskFinished);
    o.RegisterDo<ObjectData>(this, Events.ObjectEntered, ObjectEntered);
    o.RegisterGet<bool>(this, Events.GetIgnoreHeight, GetIgnoreHeight);
    o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
    spec = o.GetSpec().rubbish;
  }

  void AddedToGameWorld() {
    UpdateTask();
    SetUpNegativeAura();
  }

  void PostLoad() {
    // After a load, only objects already in the world get their task and listeners here;
    // AddedToGameWorld covers objects placed later.
    if (o.inGameWorld) {
      UpdateTask();
      SetUpNegativeAura();
    }
  }

  void SetUpNegativeAura() {
    // The set comes from a pool and is handed back in UnregisterNegCoords, which relies on this
    // having run first to fill it.
    negativeCoords = o.map.GetWorldCoords('r');
    foreach (var coord in negativeCoords) {
      o.model.interaction.RegisterListenerAtCoord(coord, o);
    }
  }

  void ObjectEntered(ObjectData enteringObject) {
    if (enteringObject.guest != null) {
      enteringObject.guest.EncounteredLitter(o); // tell guest individual that they are on negative coord
    }
  }

  void UpdateTask() {
    o.model.tasking.RegisterTask(new Tasking.Task(o, Events.Sweep, "cleaning", Events.Sweep, "26_broom", 0, 0.5f));
  }

  void Sweep(ObjectData taskfinder) {
    taskfinder.Do<string,int,int,string>(Events.StartTask, FBXSpec.SweepAnimation, 150, spec.cleaningDifficulty, "cleaning");
  }

  void TaskFinished(string taskId, ObjectData taskfinder) {
    // Removing the object leads to RemovedFromGameWorld, which clears the remaining tasks and
    // coord listeners.
    o.model.RemoveObject(o);
  }

  void RemovedFromGameWorld() {
    o.model.tasking.RemoveAllTasksAssociatedWithObject(o);
    UnregisterNegCoords();
  }

  bool GetIgnoreHeight() {
    return true;
  }

  void UnregisterNegCoords() {
    foreach (var coord in negativeCoords) {
      o.model.interaction.UnregisterListenerAtCoord(coord, o);
    }
    negativeCoords.ReturnToHashSetPool();
    negativeCoords = null;
  }
}
