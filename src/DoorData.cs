/*
 * Plays a door animation when an object crosses the edge at the door's coord and angle. The door
 * listens at that edge when added to the world, or when loaded while in it, and stops on removal
 * using the same coord and angle. The direction of the crossing picks forward or backward, played
 * once at speed 2.5, then reversed after a 1.6 pause.
 */
using SimpleJSON;
using UnityEngine;

public class DoorData : ObjectDataChild {
    public override void RegisterCallbacks() {
        o.RegisterDo(this, Events.Load, Load);
        o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
        o.RegisterDo(this, Events.RemovedFromGameWorld, RemovedFromGameWorld);
        o.RegisterDo<ObjectData, bool>(this, Events.ObjectCrossed, ObjectCrossed);
    }

    void Load() {
        if (o.inGameWorld) SetupListener();
    }

    void AddedToGameWorld() {
        SetupListener();
    }

    void SetupListener() {
        CoordAngle c = new CoordAngle(o.Get<Coord>(Events.GetPositionCoord), o.Get<int>(Events.GetAngle));
        o.model.interaction.RegisterListenerAtEdge(c, o);
    }

    void RemovedFromGameWorld() {
        CoordAngle c = new CoordAngle(o.Get<Coord>(Events.GetPositionCoord), o.Get<int>(Events.GetAngle)); // c.Inverse couldn't be used here because it's only added that way (and, if Changed, not it's reverse) in one direction.
        o.model.interaction.UnregisterListenerAtEdge(c, o);
    }

    void ObjectCrossed(ObjectData enteringObject, bool forward) {
        o.Do(Events.SetAnimation, AnimationData.Create(forward ? "forward" : "backward").Speed(2.5f).Cycles(1).ForwardAndReverse().PauseOnCycle(1.6f));
    }
}
