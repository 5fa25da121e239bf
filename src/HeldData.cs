/*
 * Places an object held by a host at the host's position, plus its stored offset turned by the
 * host's angle. It adds a walk-inside offset when the host is itself inside a walk-in object, and
 * can add a small bob. RegisterCallbacks must run first because it caches the spec.
 */
using UnityEngine;

public class HeldData : ObjectDataChild {

    private   HeldSpec spec;
    private   float    timer = 0;

    override public void RegisterCallbacks() {
        o.RegisterDo(this, Events.DoMovement, DoMovement);
        o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);

        o.RegisterGet<Bounds, Vector3, Vector3>(this, Events.ContainedGetStarting, ContainedGetStarting);

        spec = o.GetSpec().contained.held;
    }

    private Vector3 ContainedGetStarting(Bounds b, Vector3 p) {
        // Ignores both arguments and starts from the centre of the host container's bounds.
        return o.hosting.hostObject.GetSpec().container.bounds.center;
    }

    private void PostAssignToGameScene() {
        // Adds the spec offset instead of setting it, so each call moves the stored offset again.
        o.contained.offset[0] += spec.offset;
        Vector3 offset = (o.hosting.hostObject.hosting.hostObject != null && o.hosting.hostObject.hosting.hostObject.walkInside != null) ? (spec.walkInsideOffset) : Vector3.zero;
        o.Do(Events.ViewPositionUpdated, o.hosting.hostObject.Get<Vector3>(Events.GetPosition) + Quaternion.Euler(0, o.hosting.hostObject.Get<int>(Events.GetAngle), 0) * o.contained.offset[0] + offset);
        o.Do(Events.ViewAngleUpdated, o.hosting.hostObject.Get<int>(Events.GetAngle));
    }

    private void DoMovement() {
        if (o.hosting.hostObject != null && o.hosting.hostObject.immobile == null) {
            float mod = 0;
            // The timer advances 0.1 per unit of game speed and the sine swing is 0.01 up and
            // down, so at speed 1 one bob takes about 63 ticks.
            if (o.hosting.hostObject.container.GetAddBobToHeld() && spec.doBob) {
                timer += 0.1f * ModelThread.GetGameSpeed();
                mod = Mathf.Sin(timer) * 0.01f;
            }
            Vector3 offset = (o.hosting.hostObject.hosting.hostObject != null && o.hosting.hostObject.hosting.hostObject.walkInside != null) ? (spec.walkInsideOffset) : Vector3.zero;
            o.Do(Events.ViewPositionUpdated, o.hosting.hostObject.Get<Vector3>(Events.GetPosition) + Quaternion.Euler(0, o.hosting.hostObject.Get<int>(Events.GetAngle), 0) * o.contained.offset[0] + new Vector3(0, mod, 0) + offset);
            o.Do(Events.ViewAngleUpdated, o.hosting.hostObject.Get<int>(Events.GetAngle));
        }
    }

}
