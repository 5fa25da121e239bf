/*
 * Places an object's meshes at the light positions reported by its host's tank and keeps its box
 * collider off. With no host, editing the visual clears duplicated meshes. With a host, the visual
 * is moved to the host's position and angle and one mesh copy is made per light position. Pickup
 * checks always get the same localized message, and GetDisableCollider always answers true.
 */
using UnityEngine;

public class CornerMountedData : ObjectDataChild {
    CornerMountedSpec spec;
    float[][] positions;

    public override void RegisterCallbacks() {
        o.PickUpChecks += PickUpCheck;
        o.RegisterDo<VisualObject>(this, Events.EditVisualObject, EditVisualObject);
        o.RegisterDo<VisualObject>(this, Events.PostEditVisualObject, PostEditVisualObject);
        o.RegisterGet(this, Events.GetDisableCollider, GetDisableCollider);
        spec = o.GetSpec().cornerMounted;
    }

    void EditVisualObject(VisualObject vo) {
        // Skipped for visuals that use a canvas renderer.
        if (!vo.usingCanvasRenderer) {
            SetLightPositions(vo);
            vo.boxCollider.enabled = false;
        }
    }

    void SetLightPositions(VisualObject vo) {
        if (o.hosting.hostObject == null) {
            vo.ClearDuplicates();
            return;
        }
        vo.SetPositionAndAngles(o.hosting.hostObject.Get<Vector3>(Events.GetPosition), new Vector3(0, o.hosting.hostObject.Get<int>(Events.GetAngle), 0), true);
        positions = o.hosting.hostObject.tank.GetPositionsOfLights();
        // The copy count equals the number of light positions returned.
        vo.DuplicateMeshes(spec.meshNames, positions, positions.Length, true);
    }

    void PostEditVisualObject(VisualObject vo) {
        // Runs after every edit, whether or not a canvas renderer is used.
        vo.boxCollider.enabled = false;
    }

    string PickUpCheck() {
        return SS.Get("cannotRemoveLightsOnceInstalled");
    }

    bool GetDisableCollider() {
        return true;
    }
}
