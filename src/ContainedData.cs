/*
 * Keeps a shoal of one or more instances of an object inside one of its host's container bounds,
 * each with its own offset and rotation. After the object is assigned to a scene, it picks a
 * bounds number from the host's container, places every instance through a ContainedGetStarting
 * query, and pushes each position and rotation to the view by index. Instance 0 answers position,
 * rotation and angle queries when o.free is null. Each update raises DoMovement for the movement
 * children to handle, but only while the visual is on screen, unless the host has a free
 * component.
 */
using Newtonsoft.Json;
using UnityEngine;

public class ContainedData : ObjectDataChild {
    public AdvancedSpotMovementData advancedSpotMovement;
    public SnakeMovementData snakeMovement;
    public HeldData held;
    public EelMovementData eelMovement;
    public StayData stay;
    public LandMovementData landMovement;

    /// <summary>
    /// offset[i] is relative to the host's position, and i is the index sent with the view update
    /// events.
    /// </summary>
    [JsonIgnore]
    public Vector3[] offset;
    [JsonIgnore]
    public Quaternion[] rotation;
    ContainedSpec spec;
    [JsonIgnore]
    public int myBoundsNumber;
    bool onScreen;
    [JsonIgnore]
    Bounds myBounds { get { return o.hosting.hostObject == null? new Bounds(): o.hosting.hostObject.container.GetBoundsByNumber(myBoundsNumber); } }

    public override void RegisterCallbacks() {
        o.RegisterDo(this, Events.Init, Init);
        o.OnUpdate += Update;
        o.model.AddUpdateObject(o);
        o.RegisterDo(this, Events.PostAssignToGameScene, PostAssignToGameScene);
        o.RegisterGet(this, Events.GetNumberOfInstances, GetNumberOfInstances);
        o.RegisterGet(this, Events.GetPositionCoord, GetPositionCoord);
        // These getters are registered only when o.free is null, so otherwise another handler must
        // answer them.
        if (o.free == null) {
            o.RegisterGet(this, Events.GetPosition, GetPosition);
            o.RegisterGet(this, Events.GetRotation, GetRotation);
            o.RegisterGet(this, Events.GetAngle, GetAngle);
        }
        // landMovement is set up here as well; null children are skipped.
        ObjectDataChild[] dataObjects = new ObjectDataChild[] { held, advancedSpotMovement, eelMovement, snakeMovement, stay, landMovement};
        foreach(ObjectDataChild child in dataObjects) {
            if (child != null) child.Setup(o);
        }
        // Init and every later call read spec.shoalSize, so they depend on this assignment.
        spec = o.GetSpec().contained;
    }

    void Init() {
        // ContainedSpec.Load raises shoalSize to at least 1, so index 0, used by GetPosition,
        // GetRotation and GetAngle, always exists.
        offset = new Vector3[spec.shoalSize];
        rotation = new Quaternion[spec.shoalSize];
    }

    void PostAssignToGameScene() {
        if (o.hosting.hostObject != null) {
            // The choice honours whether the object is allowed on land or is land only;
            // GetRandomBoundsNumber falls back to box 0 if nothing fits.
            myBoundsNumber = o.hosting.hostObject.container.GetRandomBoundsNumber(o.Get<bool>(Events.IsAllowedOnLand), o.Get<bool>(Events.IsLandOnly));
            for (int i = 0; i < spec.shoalSize; i++) {
                offset[i] = o.Get<Bounds, Vector3, Vector3>(Events.ContainedGetStarting, myBounds, o.Get<Coord>(Events.GetPositionCoord).ToVector());
                rotation[i] = Quaternion.Euler(0, o.model.RandomRange(0, 360), 0);
                ManuallyUpdateViewPositionI(i);
            }
            // The collider is switched off on the render thread, and only if a visual object
            // exists by then.
            RenderThread.Do(() => {
                if (o.GetVisualObject() != null) {
                    o.GetVisualObject().boxCollider.enabled = false;
                }
            });
        }
    }

    public void ManuallyUpdateViewPosition() {
        for(int i = 0; i < spec.shoalSize; i++) {
            ManuallyUpdateViewPositionI(i);
        }
    }

    public void ManuallyUpdateViewPositionI(int i) {
        UpdateViewPosition(i);
        UpdateViewRotation(i);
    }

    void UpdateViewPosition(int i) {
        // The world position is the host position plus offset[i]. For example, a host at (10,0,5)
        // and an offset of (1,2,-1) give (11,2,4).
        o.Do(Events.ViewPositionUpdatedByIndex, o.hosting.hostObject.Get<Vector3>(Events.GetPosition) + offset[i], i);
    }

    void UpdateViewRotation(int i) {
        o.Do(Events.ViewRotationUpdatedByIndex, rotation[i], i);
    }

    void Update() {
        if (!o.assignedToScene || o.hosting.hostObject == null) return;
        // If the host has no free component, movement is skipped while this object's visual is
        // missing or off screen. If the host is free, movement always runs.
        if (o.hosting.hostObject.free == null) {
            VisualObject vo = o.GetVisualObject();
            if (vo != null && vo.IsOnScreen()) {
                o.Do(Events.DoMovement);
            }
        } else {
            o.Do(Events.DoMovement);
        }
    }

    public Bounds GetBounds() {
        return myBounds;
    }

    /// <summary>
    /// Only instances whose offset lies outside the new bounds are re-placed and re-rotated.
    /// ResetMovement is raised once if any instance moved.
    /// </summary>
    public void MoveToBounds(int boundsNumber) {
        if (o.hosting.hostObject != null) {
            myBoundsNumber = boundsNumber;
            bool refresh = false;
            for(int i = 0; i < spec.shoalSize; i++) {
                if (!myBounds.Contains(offset[i])) {
                    offset[i] = o.Get<Bounds, Vector3, Vector3>(Events.ContainedGetStarting, myBounds, o.Get<Coord>(Events.GetPositionCoord).ToVector());
                    rotation[i] = Quaternion.Euler(0, o.model.RandomRange(0, 360), 0);
                    ManuallyUpdateViewPositionI(i);
                    refresh = true;
                }
            }
            if (refresh) o.Do(Events.ResetMovement);
        }
    }

    int GetNumberOfInstances() {
        return spec.shoalSize;
    }

    /// <summary>
    /// Returns null, after logging an exception, when there is no host; also logs when the host
    /// exists but its coord is null.
    /// </summary>
    Coord GetPositionCoord() {
        if (o.hosting.hostObject != null) {
            Coord coord = o.hosting.hostObject.Get<Coord>(Events.GetPositionCoord);
            if (coord == null) {
                Debug.LogException(new System.Exception("ContainedData.GetPositionCoord: host object was not null, but its coord was. I am a " + o.GetModifiedId() + ", host is a " + o.hosting.hostObject.GetModifiedId()));
            }
            return coord;
        } else {
            Debug.LogException(new System.Exception("ContainedData.GetPositionCoord called on Contained object but hostObject is null"));
        }
        return null;
    }

    /// <summary>
    /// A null coord makes ToVector throw; that case and any other exception are logged and give
    /// Vector3.zero.
    /// </summary>
    Vector3 GetPosition() {
        try {
            return GetPositionCoord().ToVector() + offset[0];
        } catch (System.Exception) {
            Debug.LogException(new System.Exception("ContainedData.GetPositionCoord returned null."));
            return Vector3.zero;
        }
    }

    Quaternion GetRotation() {
        return rotation[0];
    }

    int GetAngle() {
        // The yaw of instance 0 rounded to a whole degree, so 89.6 becomes 90.
        return Mathf.RoundToInt(rotation[0].eulerAngles.y);
    }

    internal float GetHeightOfSand(Vector3 offset) {
        // pos is the sand sample point in world space, scaled by the shared sandScale.
        Vector3 pos = (offset + o.hosting.hostObject.Get<Vector3>(Events.GetPosition)) * ContainedSpec.sandScale;
        // The two sines sum to between -2 and 2, so (sum+2)/4 lies in 0..1 before scaling by
        // sandMag. For example, with both sines at 0 the result is 0.5*sandMag + 0.1 + min.y -
        // 0.097.
        return ((Mathf.Sin(pos.x) + Mathf.Sin(pos.z) + 2) / 4 * ContainedSpec.sandMag + 0.1f) + GetBounds().min.y - 0.3f + 0.203f;
    }

    public System.Collections.Generic.IEnumerable<Bounds> CycleParentBounds(bool includeLandOnly) {
        // Returns null, not an empty sequence, when there is no host.
        if (o.hosting.hostObject == null) return null;
        return o.hosting.hostObject.container.CycleBounds(includeLandOnly);
    }

    /// <summary>
    /// Setting through these methods keeps the view in step with the stored value.
    /// </summary>
    internal void SetAndUpdateRotation(int i, Quaternion r) {
        rotation[i]  = r;
        UpdateViewRotation(i);
    }

    internal void SetAndUpdateOffset(int i, Vector3 p) {
        offset[i] = p;
        UpdateViewPosition(i);
    }

    internal void JumpJustInsideBoundsIfOutside() {
        try {
            Bounds b = myBounds;
            if (b != default(Bounds)) {
                // Setting size keeps the centre, so the box shrinks by 0.2 on each x and z side
                // and 4 at top and bottom, never below zero. For example, a size of (2,10,2)
                // becomes (1.6,2,1.6).
                b.size = new Vector3(Mathf.Max(0, b.size.x - 0.400f), Mathf.Max(0, b.size.y - 8f), Mathf.Max(0, b.size.z - 0.400f));
                offset[0] = b.ClosestPoint(offset[0]); // This assumes that there's only one contained thing.
            } else {
                Debug.LogWarning("Bounds was default");
            }
        } catch (System.Exception) {}
    }
}
