/*
 * Holds the contained settings read from spec data, namely shoal size and optional movement
 * sub-specs, and creates the matching ContainedData and sub-data for each object. The sand shading
 * values are static, so one read serves every spec.
 */
using Newtonsoft.Json;
using UnityEngine;

public class ContainedSpec : AbstractObjectSpec {
    public static float sandScale;
    public static float sandMag;

    public AdvancedSpotMovementSpec advancedSpotMovement;
    public EelMovementSpec eelMovement;
    public SnakeMovementSpec snakeMovement;
    public HeldSpec held;
    public StaySpec stay;
    public LandMovementSpec landMovement;

    public int shoalSize;

    public override void Load(ObjectSpec spec) {
        // A missing or zero shoalSize becomes 1, so ContainedData's arrays always have a slot.
        if (shoalSize == 0) shoalSize = 1;
        // This list has five sub-specs, while the list in CreateData also has landMovement.
        AbstractObjectSpec[] objects = new AbstractObjectSpec[] { held, advancedSpotMovement, eelMovement, snakeMovement, stay };
        foreach (AbstractObjectSpec spec1 in objects) {
            if (spec1 != null) spec1.Load(spec);
        }
        // The values are read from the Sand material on the first Load while sandScale is still
        // zero.
        if (sandScale == 0) {
            sandScale = Backbone.instance.resourceManager.materialByName["Sand"].GetFloat("_Scale");
            sandMag = Backbone.instance.resourceManager.materialByName["Sand"].GetFloat("_Magnitude");
        }
    }

    public override void CreateData(ObjectData o) {
        // Existing contained data is kept; each present sub-spec then adds its own data.
        if (o.contained == null) o.contained = new ContainedData();
        AbstractObjectSpec[] objects = new AbstractObjectSpec[] { held, advancedSpotMovement, eelMovement, snakeMovement, stay, landMovement };
        foreach (AbstractObjectSpec spec in objects) {
            if (spec != null) spec.CreateData(o);
        }
    }
}
