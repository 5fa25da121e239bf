/*
 * At spec level, clears duplicated meshes when a visual is edited and scales cost by the host
 * tank's volume; also creates CornerMountedData for objects.
 */
using SimpleJSON;
using UnityEngine;

public class CornerMountedSpec : AbstractObjectSpec {
    public string[] meshNames;

    public override void Load(ObjectSpec spec) {
        spec.RegisterDo<VisualObject>(this, EventsSpec.EditVisualObject, EditVisualObject);
        spec.RegisterGet<ObjectData, float>(this, EventsSpec.GetCostMultiplierByHost, GetCostMultiplierByHost);
    }

    public override void CreateData(ObjectData o) {
        if (o.cornerMounted == null) o.cornerMounted = new CornerMountedData();
    }

    void EditVisualObject(VisualObject vo) {
        vo.ClearDuplicates();
    }

    float GetCostMultiplierByHost(ObjectData hostObject) {
        if (hostObject == null || hostObject.tank == null) return 1;
        // The multiplier is volume divided by 8, so a volume of 8 gives 1 and 24 gives 3.
        return hostObject.tank.GetVolume() / 8.0f;
    }
}
