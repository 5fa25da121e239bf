/*
 * Removes objects of spec id spec.destroys that enter any coord of its destroy zone. On entering
 * the world, or on loading while already in it, it gathers the zone's coords into a set and
 * listens at each one; on removal it stops listening at that same set. ObjectEntered checks the
 * entering object's coord against the set before comparing spec ids.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class DestroyerData : ObjectDataChild {
    DestroyerSpec spec;
    HashSet<Coord> destroyCoords;

    public override void RegisterCallbacks() {
        o.RegisterDo(this, Events.Load, Load);
        o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
        o.RegisterDo<ObjectData>(this, Events.ObjectEntered, ObjectEntered);
        o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
        spec = o.GetSpec().destroyer;
    }

    void Load() {
        if (o.inGameWorld) SetUpDestroyCoords();
    }

    void AddedToGameWorld() {
        SetUpDestroyCoords();
    }

    void SetUpDestroyCoords() {
        // The set drops repeated coords, so each coord is registered once.
        destroyCoords = new HashSet<Coord>();
        foreach (Coord coord in o.map.CycleWorldCoords(spec.destroyZone)) {
            destroyCoords.Add(coord);
        }
        foreach (Coord coord in destroyCoords) {
            o.model.interaction.RegisterListenerAtCoord(coord, o);
        }
    }

    void ObjectEntered(ObjectData enteringObject) {
        if (destroyCoords.Contains(enteringObject.Get<Coord>(Events.GetPositionCoord))){
            if (enteringObject.specId == spec.destroys) {
                enteringObject.model.RemoveObject(enteringObject);
            }
        }
    }

    void RemovedFromGameWorld() {
        // Reuses the set from setup, so exactly the registered coords are unregistered.
        foreach (Coord coord in destroyCoords) {
            o.model.interaction.UnregisterListenerAtCoord(coord, o);
        }
    }
}
