/*
 * Describes a container's main box, optional extra boxes and climb points, as read from spec data.
 * Load copies min and max into unrotated Bounds for the main box and every extra box. SetMax
 * resizes by a number of steps in x and z, either by adding per-step multisize offsets or by
 * subtracting the step counts from the edges, and passes the same steps to every climb point and
 * extra box. The Bounds fields come only from ProcessSpec during Load, so they reflect min and max
 * as they stood at that call.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class ContainerSpec : AbstractObjectSpec {
    public bool useContainersForColliders;
    public SerializableVector3 min;
    public SerializableVector3 max;
    public SerializableVector3[] minMultisize;
    public SerializableVector3[] maxMultisize;
    public ClimbPoint[] climbPoints;

    public bool dontScaleZ;
    public bool dontScaleX;
    public bool moveOriginZ;
    public bool moveOriginX;
    public bool addBobToHeld;

    public ExtraContainer[] extra;

    [JsonIgnore]
    public Bounds bounds;

    public class ExtraContainer {
        public SerializableVector3 min;
        public SerializableVector3 max;
        public bool dontScaleZ;
        public bool dontScaleX;
        public bool moveOriginZ;
        public bool moveOriginX;
        public SerializableVector3[] minMultisize;
        public SerializableVector3[] maxMultisize;
        public bool landOnly;

        [JsonIgnore]
        public Bounds unrotatedBounds;

        internal void SetMax(int changeX, int changeZ) {
            if (maxMultisize != null) {
                for (int i = 0; i < changeX; i++) {
                    max = max + new Vector3(maxMultisize[i].x, 0, 0);
                }
                for (int i = 0; i < changeZ; i++) {
                    max = max + new Vector3(0, 0, maxMultisize[i].z);
                }
            } else {
                // Without multisize, each step pulls max in by one unit unless the axis is flagged
                // not to scale. For example, max (3,1,3) with changeX 1 and changeZ 2 becomes
                // (2,1,1).
                max = new Vector3(
                    dontScaleX ? max.x : max.x - changeX,
                    max.y,
                    dontScaleZ ? max.z : max.z - changeZ);
            }
            if (minMultisize != null) {
                for (int i = 0; i < changeX; i++) {
                    min = min + new Vector3(minMultisize[i].x, 0, 0);
                }
                for (int i = 0; i < changeZ; i++) {
                    min = min + new Vector3(0, 0, minMultisize[i].z);
                }
            } else {
                // min moves only on axes flagged moveOrigin. For example, min (0,0,0) with
                // moveOriginX and changeX 1 becomes (-1,0,0).
                min = new Vector3(
                    moveOriginX ? min.x - changeX : min.x,
                    min.y,
                    moveOriginZ ? min.z - changeZ : min.z);
            }
        }

        public void ProcessSpec() {
            unrotatedBounds = new Bounds();
            unrotatedBounds.min = min;
            unrotatedBounds.max = max;
        }

        internal Bounds GetRotatedBounds(Quaternion q) {
            Bounds rotatedBounds = new Bounds();
            Vector3 minV = q * min;
            Vector3 maxV = q * max;
            // Sorting per axis keeps min no greater than max after rotation flips signs.
            rotatedBounds.min = Utility.MinVector3(minV, maxV);
            rotatedBounds.max = Utility.MaxVector3(minV, maxV);
            return rotatedBounds;
        }
    }

    public override void Load(ObjectSpec spec) {
        ProcessSpec();
    }

    public override void CreateData(ObjectData o) {
        if (o.container == null) o.container = new ContainerData();
    }

    void ProcessSpec() {
        bounds = new Bounds();
        bounds.min = min;
        bounds.max = max;
        if (extra != null) {
            for (int i = 0; i < extra.Length; i++) {
                extra[i].unrotatedBounds = new Bounds();
                extra[i].unrotatedBounds.min = extra[i].min;
                extra[i].unrotatedBounds.max = extra[i].max;
            }
        }
    }

    internal void SetMax(int changeX, int changeZ) {
        // Step i adds entry i, so changeX 2 with x entries 0.5 and 0.25 widens max.x by 0.75; the
        // array needs as many entries as steps.
        if (maxMultisize != null) {
            for (int i = 0; i < changeX; i++) {
                max = max + new Vector3(maxMultisize[i].x, 0, 0);
            }
            for (int i = 0; i < changeZ; i++) {
                max = max + new Vector3(0, 0, maxMultisize[i].z);
            }
        } else {
            max = new Vector3(
                dontScaleX ? max.x : max.x - changeX,
                max.y,
                dontScaleZ ? max.z : max.z - changeZ);
        }
        if (minMultisize != null) {
            for (int i = 0; i < changeX; i++) {
                min = min + new Vector3(minMultisize[i].x, 0, 0);
            }
            for (int i = 0; i < changeZ; i++) {
                min = min + new Vector3(0, 0, minMultisize[i].z);
            }
        } else {
            min = new Vector3(
                moveOriginX ? min.x - changeX : min.x,
                min.y,
                moveOriginZ ? min.z - changeZ : min.z);
        }
        // Climb points and extra boxes get the same step counts as the main box.
        if (climbPoints != null) {
            foreach (ClimbPoint c in climbPoints) c.SetMax(changeX, changeZ);
        }
        if (extra != null) {
            foreach (ExtraContainer e in extra) e.SetMax(changeX, changeZ);
        }
    }

    internal IEnumerable<Bounds> CycleBounds() {
        // The main box comes first, then the extra boxes in order, matching ContainerData's
        // indices.
        yield return bounds;
        if (extra != null) foreach(ExtraContainer e in extra) yield return e.unrotatedBounds;
    }
}
