/*
 * Builds the list of boxes that contained objects live in, plus the climb points found in each
 * box. Boxes are rebuilt on Load and AddedToGameWorld. When o.immobile is null only the spec's
 * main box is used unrotated; otherwise the main box, every extra box and every climb point are
 * rotated by the object's angle. Index 0 is the main box and index n>0 is spec.extra[n-1], which
 * is how land-only status is found. ContainedData keeps these indices as its bounds numbers.
 */
using System.Collections.Generic;
using UnityEngine;

public class ContainerData : ObjectDataChild {
    private List<Bounds> allBounds = new List<Bounds>();
    private ContainerSpec spec;
    /// <summary>
    /// Maps a box index to the rotated climb points whose position or top lies in that box. One
    /// point can be listed under several boxes.
    /// </summary>
    AutoDictionary<int, List<ClimbPoint>> climbPointByContainer;
    bool currentAddBobToHeld;

    public override void RegisterCallbacks() {
        o.RegisterDo(this, Events.Init, Init);
        o.RegisterDo(this, Events.AddedToGameWorld, AddedToGameWorld);
        o.RegisterDo(this, Events.Load, Load);
        o.RegisterDo<AnimationData>(this, Events.AnimationHasBeenSet, AnimationHasBeenSet);
    }

    void Init() {
        spec = o.GetSpec().container;
    }

    void AddedToGameWorld() {
        CalculateBounds();
    }

    void Load() {
        CalculateBounds();
    }

    void CalculateBounds() {
        // Cleared first so that a repeated Load or AddedToGameWorld does not stack duplicate
        // boxes.
        this.allBounds.Clear();
        Bounds allBounds = new Bounds();
        if (o.immobile == null) {
            allBounds.min = spec.min;
            allBounds.max = spec.max;
            this.allBounds.Add(allBounds);
        } else {
            int degrees = o.Get<int>(Events.GetAngle);
            Quaternion q = Quaternion.Euler(0, degrees, 0);
            // Only two corners are rotated, then sorted per axis. For example, at 90 degrees the
            // corners (0,0,0) and (2,1,4) give (0,0,0) and (4,1,-2), so the box becomes min
            // (0,0,-2) and max (4,1,0).
            Vector3 minV = q * spec.min;
            Vector3 maxV = q * spec.max;
            allBounds.min = Utility.MinVector3(minV, maxV);
            allBounds.max = Utility.MaxVector3(minV, maxV);
            this.allBounds.Add(allBounds);
            if (spec.extra != null) {
                for (int i = 0; i < spec.extra.Length; i++) {
                    ContainerSpec.ExtraContainer e = spec.extra[i];
                    this.allBounds.Add(e.GetRotatedBounds(q));
                }
            }
            if (spec.climbPoints != null) {
                climbPointByContainer = new AutoDictionary<int, List<ClimbPoint>>();
                int boundsNumber = 0;
                // boundsNumber counts boxes in allBounds order and restarts for each climb point.
                // CycleBounds(true) yields every box, so the count matches allBounds indices.
                foreach(ClimbPoint c in spec.climbPoints) {
                    ClimbPoint rotatedClimbPoint = c.GetRotatedClimbPoint(degrees);
                    foreach (Bounds b in CycleBounds(true)) {
                        // The second test uses the same point as topOfClimb.
                        if (b.Contains(rotatedClimbPoint.position) || b.Contains(rotatedClimbPoint.climbFromPosition + rotatedClimbPoint.climb)) {
                            climbPointByContainer[boundsNumber].Add(rotatedClimbPoint);
                        }
                        boundsNumber++;
                    }
                    boundsNumber = 0;
                }
            }
        }
    }

    internal bool GetAddBobToHeld() {
        // True only when the spec allows it and the last animation set was move, turnLeft or
        // turnRight.
        return spec.addBobToHeld && currentAddBobToHeld;
    }

    public int GetRandomBoundsNumber(bool includeLandOnly, bool onlyLandOnly) {
        int boundsNumber = o.model.RandomRange(0, allBounds.Count);
        int attempts = 0;
        // && binds tighter than ||, so a box is rejected if it is land only and land-only boxes
        // are excluded, or if only land-only boxes are wanted and it is not one. Starting at a
        // random box, the search steps forward with wrap-around. For example, with 3 boxes where
        // only box 2 is land only and onlyLandOnly is set, a start at 0 goes 0, 1, 2 and returns
        // 2.
        while (!includeLandOnly && IsLandOnlyByNumber(boundsNumber) || (onlyLandOnly && !IsLandOnlyByNumber(boundsNumber))) {
            boundsNumber = (boundsNumber + 1) % allBounds.Count;
            attempts++;
            // After every box has been tried, box 0 is returned with a warning.
            if (attempts == allBounds.Count) {
                Debug.LogWarning("Warning: " + o + " - could not find a container that satisfies includeLandOnly: " + includeLandOnly + " and onlyLandOnly: " + onlyLandOnly + ". Return container zero.");
                return 0;
            }
        }
        return boundsNumber;
    }

    internal IEnumerable<Bounds> CycleBounds(bool includeLandOnly) {
        int boundsNumber = 0;
        foreach (Bounds b in allBounds) {
            // The counter advances even for skipped boxes, so land-only lookups keep using
            // allBounds indices.
            if (includeLandOnly || !IsLandOnlyByNumber(boundsNumber)) yield return b;
            boundsNumber++;
        }
    }

    internal Bounds GetBoundsByNumber(int boundsNumber) {
        return allBounds[boundsNumber];
    }

    public bool IsLandOnlyByNumber(int boundsNumber) {
        // Box 0 is never land only; box n maps to spec.extra[n-1].
        if (boundsNumber == 0) return false;
        return spec.extra[boundsNumber - 1].landOnly;
    }

    public float GetFloorHeight() {
        return allBounds[0].min.y;
    }

    public float GetTopHeight() {
        return allBounds[0].max.y;
    }

    void AnimationHasBeenSet(AnimationData animationData) {
        // These are the animations when the base moves and therefore the item 'lifts' things on the base whenever they happen.
        if (animationData != null && (animationData.id == "move" || animationData.id == "turnLeft" || animationData.id == "turnRight")) {
            currentAddBobToHeld = true;
        } else {
            currentAddBobToHeld = false;
        }
    }

    internal ClimbPoint GetRandomClimbPointInContainerNumber(int myBoundsNumber) {
        List<ClimbPoint> climbPointsInBox;
        // Returns null when no climb points were built (o.immobile was null or the spec had none)
        // or the box has none.
        if (climbPointByContainer != null && climbPointByContainer.TryGetValue(myBoundsNumber, out climbPointsInBox) && climbPointsInBox.Count > 0) {
            return climbPointsInBox[o.model.RandomRange(0, climbPointsInBox.Count)];
        }
        return null;
    }

    internal int GetContainerContainingPosition(Vector3 p, bool landOnly) {
        int bounds = 0;
        foreach(Bounds b in CycleBounds(true)) {
            // With landOnly set, only land-only boxes can match. Returns the first matching index,
            // or -1.
            if ((!landOnly || IsLandOnlyByNumber(bounds)) && b.Contains(p)) return bounds;
            bounds++;
        }
        return -1;
    }
}
