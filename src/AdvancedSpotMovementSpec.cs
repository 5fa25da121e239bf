using System;
using System.Collections.Generic;
using ZalsaRix.Fbx;
using UnityEngine;

public class AdvancedSpotMovementSpec : AbstractObjectSpec {
    public float speed;

    public Dictionary<string, int> behaviours;
    private int behaviourTotal = 0;

    // Behaviour Related
    public int iterations = 1;
    public float flickMoveTurnMagnitude = 0f;
    public float flickRX = 0;
    public int swimLength = 10;
    public float slowDownPeriod = 0;
    public float speedingUpPeriod = 0;
    public int pauseLength = 0;
    public float flickMoveDistance = 0;
    public int turnFrames = 0;

    public bool groundDwelling;
    public BottomDwellerSpec bottomDweller;

    //Swimming bounds
    public float minDimensionToSwim = 0;
    public float prefDimensionToSwim = 0;

    // Read during Load.
    [Newtonsoft.Json.JsonIgnore]
    public int fbxTurnAnimFrames;

    public float animationSpeedMultiplier = 0;

    public override void Load(ObjectSpec spec) {
        // Behaviours is a weight based percentage thing.
        if (behaviours != null) {
            // Keys are copied into a list first because the dictionary is written inside the loop.
            foreach (var s in new List<string>(behaviours.Keys)) {
                // Each value becomes the running total of the weights so far, so weights 30 and 70
                // become 30 and 100 and behaviourTotal ends at 100.
                behaviourTotal += behaviours[s];
                // This makes it cumulative.
                behaviours[s] = behaviourTotal;
            }
        }

        // Any exception while finding the model or its turnLeft animation leaves fbxTurnAnimFrames
        // at 60 instead of failing the load.
        try {
            FBXModel model;
            if (!SingletonPrefab<Backbone>.instance.meshStore.fbxModelById.TryGetValue(spec.fbx.name, out model)) {
                Debug.LogWarning("Could not find fbx file called " + spec.fbx.name + " for spec " + spec.id);
            } else {
                Geometry geo = model.geometries[0];
                string turnAnimation = spec.fbx.GetAnimation("turnLeft");
                fbxTurnAnimFrames = geo.GetAnimationLengthInFrames(turnAnimation);
            }
        } catch (Exception e) {
            if (spec.fbx != null) {
                Debug.LogException(new Exception("Could not find a turnLeft animation for " + spec.fbx.name + " defaulting to 60 frames.", e));
            }
            fbxTurnAnimFrames = 60;
        }

        // If not specified, set for as much turning during swim as fits in the RX value.
        if (turnFrames == 0) {
            // Runs after the try block so that a default of 60 animation frames still gives 120
            // turn frames.
            turnFrames = fbxTurnAnimFrames * 2;
        }

        // If not specified, set to allow for the turning angle and a bit more.
        if (flickRX == 0) {
            // A turn magnitude of 30 gives a flickRX of 15, and the value is capped at 20 however
            // large the magnitude is.
            flickRX = Mathf.Min(Mathf.RoundToInt(flickMoveTurnMagnitude / 2f), 20);
        }

        if (animationSpeedMultiplier == 0) {
            animationSpeedMultiplier = 1;
        }
    }

    public override void CreateData(ObjectData o) {
        if (o.contained.advancedSpotMovement == null) {
            o.contained.advancedSpotMovement = new AdvancedSpotMovementData();
        }
    }

    public string GetBehaviour(Model m) {
        // Draws from 0 up to behaviourTotal, and the first key whose cumulative value is above the
        // draw wins, so each key is picked in proportion to its weight.
        int r = m.RandomRange(0, behaviourTotal);
        foreach (var b in behaviours.Keys) {
            if (r < behaviours[b]) {
                return b;
            }
        }
        // Falls through only if the draw is not below any cumulative value, which returns null to
        // the caller.
        Debug.LogWarning("Warning: No behaviour selected. This shouldn't happen. " + string.Format("r={0}, behaviourTotal={1}", r, behaviourTotal));
        return null;
    }

    // Determines if bounds are big enough to swim.
    internal bool AreBoundsBigEnoughToSwim(Bounds b, ObjectData o) {
        if (minDimensionToSwim == 0f) {
            return true; //Unhelpfully setting it to 0 or unset are the same.
        }
        // The narrower horizontal side is compared against a minimum scaled by the animal's size,
        // so young animals can swim in smaller bounds.
        return Mathf.Min(b.size.x, b.size.z) >= minDimensionToSwim * o.animal.GetVolumeSizeFactor();
    }

    // Returns a factor from 0.1-1 that makes bounds designed to be squeezed slower when squeezed.
    internal float GetSmallSpaceSlowdown(Bounds b, ObjectData o) {
        if (prefDimensionToSwim == 0f) {
            return 1;
        }

        // Weights the narrow side at three quarters and the wide side at one quarter, so bounds of
        // 2 by 6 count as 3.
        float smallestDimension = Mathf.Min(b.size.x, b.size.z) * 0.75f + Mathf.Max(b.size.x, b.size.z) * 0.25f;
        float preferredHorizDimension = prefDimensionToSwim * o.animal.GetVolumeSizeFactor();

        float calc = smallestDimension / preferredHorizDimension;
        // A ratio of 3 to a preferred 6 gives 0.5, which is never allowed below 0.1 and never
        // above 1 once the space is large enough.
        calc = Mathf.Clamp(calc, 0.1f, 1);
        return calc;
    }
}

public class BottomDwellerSpec {
    public float distanceFromFloor;

    // Affects behaviour
    public float turnUpAngle;
    public float preferredHeight;

    internal float GetTurnUpAngle() {
        return (360f - turnUpAngle);
    }

    internal float GetPreferredHeight(Bounds adjustedBounds, float y, int randomComponent) {
        // This is fiddly. Gets the most complex random response I've ever used. Still a bit too random, but I think that's an impossible dream!
        y += (randomComponent ^ 5) * 45f;
        // Wraps y into 0 to 360 and turns it into a fraction of preferredHeight, moved down by
        // half so the result is measured from the bounds centre.
        return adjustedBounds.center.y + ((preferredHeight * Utility.Mod(y, 360f) / 360f) - 0.5f) * adjustedBounds.size.y;
    }
}
