/*
 * Turns one object spec into a family of size variants, from baseSize down to minSize. Each
 * variant is registered in the spec store under the original id with an "_m_n" suffix. Load clones
 * and trims the base spec for every smaller size, then renames the base itself. GetClosestSize
 * later maps a placement drag to the matching variant by rebuilding that suffixed id from
 * cachedSpec, the renamed base. originalMultiSpec holds the smallest variant, which keeps the menu
 * entry.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;

[System.Serializable]
public class MultisizeSpec : AbstractObjectSpec
{
    ObjectSpec cachedSpec;

    [JsonIgnoreAttribute]
    public ObjectSpec originalMultiSpec;

    // Numbers are minus-one the number you actually want.
    public Coord baseSize;

    public Coord minSize; 
    public int removeRow;
    public int[] removeRows;
    public int removeColumn;
    public int[] removeColumns;

    public string menuTag;

    /// <summary>
    /// By default, removeRows count down from removeRow and removeColumns count up from
    /// removeColumn, one per size step. For example, baseSize.n 4, minSize.n 2 and removeRow 3 give
    /// rows {3, 2}.
    /// </summary>
    public override void Load(ObjectSpec spec)
    {
        if (removeRows == null)
        {
            removeRows = new int[baseSize.n - minSize.n];
            for (int x = 0; x < removeRows.Length; x++)
            {
                removeRows[x] = removeRow - x;
            }
        }
        if (removeColumns == null)
        {
            removeColumns = new int[baseSize.m - minSize.m];
            for (int x = 0; x < removeColumns.Length; x++)
            {
                removeColumns[x] = removeColumn + x;
            }
        }
        spec.fbx.name = GetId(spec.id, baseSize.m, baseSize.n);
        // Sizes run from largest to smallest. The base size itself is not cloned; only its sound
        // distance is set.
        for (int m = baseSize.m; m >= minSize.m;    m--)
        {
            for (int n = baseSize.n; n >= minSize.n; n--)
            {
                if (m != baseSize.m || n != baseSize.n)
                {
                    ObjectSpec newSpec = spec.CloneSpec();
                    newSpec.id = GetId(spec.id, m, n);
                    // A variant of height n drops the first baseSize.n - n listed rows, highest
                    // index first. A variant of width m drops the first baseSize.m - m listed
                    // columns, lowest index first.
                    newSpec.map.RemoveRowsAt(removeRows.Select(x => x).Take(baseSize.n - n).OrderBy(x => -x).ToArray());
                    newSpec.map.RemoveColumnsAt(removeColumns.Select(x => x).Take(baseSize.m - m).OrderBy(x => x).ToArray());
                    // The model center moves back by half the number of removed rows and columns.
                    newSpec.fbx.center = new SerializableVector3(spec.fbx.center.x - ((float)(baseSize.m - m) / 2), 0, spec.fbx.center.z - ((float)(baseSize.n - n) / 2));
                    if (newSpec.container != null)
                    {
                        newSpec.container.SetMax(baseSize.m - m, baseSize.n - n);
                    }
                    // Icons of smaller variants are scaled up by the smaller of the two shrink
                    // ratios. A base of 4 by 4 cut to a 2 by 3 variant gives min(2, 1.33), about
                    // 1.33.
                    newSpec.fbx.guiScale = spec.fbx.guiScale * Mathf.Min((float)baseSize.m / m, (float)baseSize.n / n);
                    newSpec.fbx.name = newSpec.id;
                    newSpec.sound.minDistance = (m + n) / 2f;
                    newSpec.multisize = null;
                    // Only the smallest variant keeps the unlockable and menu tag and becomes
                    // originalMultiSpec. The others are stripped so menu entries are not repeated.
                    if (m == minSize.m && n == minSize.n)
                    {
                        if (menuTag != null && newSpec.menuTag == null)
                        {
                            newSpec.tags.Add(menuTag);
                        }
                        newSpec.unlockable = spec.unlockable; // The multisize spec is set as the unlockable, since this is the one that gets created by the game. But they currently also add the original spec as a menu button at the end of the file, which then becomes the orignalMultiSpec.
                        originalMultiSpec = newSpec;
                    }
                    else
                    {
                        newSpec.unlockable = null;  // We may want to remove this, but for now since it could otherwise be triplicated, I took it out.
                        newSpec.menuButton = null;
                        newSpec.menuTag = null;
                    }
                    if (newSpec.fbx.voCollection != null)
                    {
                        newSpec.fbx.voCollection = newSpec.fbx.voCollection.TrimEnd(2);
                    }
                    // multisize is null while the clone is post-processed and stored, and is set
                    // to this afterwards.
                    SingletonPrefab<Backbone>.instance.store.PostProcessSingle(newSpec); // Sorry, but this is needed to get mapstrings on the new specs. (Existing code from previous multisizing.)
                    SingletonPrefab<Backbone>.instance.store.allObjectSpecs[newSpec.id] = newSpec;
                    newSpec.multisize = this;
                    newSpec.RegisterGet<ObjectSpec, string>(this, EventsSpec.GetSpecId, GetSpecId);
                }
                else
                {
                    spec.sound.minDistance = (m + n) / 2f;
                }
            }
        }
        // The base spec is re-keyed under its size-suffixed id. While the loop runs, spec.id is
        // still unsuffixed, so each variant gets only one suffix.
        SingletonPrefab<Backbone>.instance.store.allObjectSpecs.Remove(spec.id);
        spec.id = GetId(spec.id, baseSize.m, baseSize.n);
        SingletonPrefab<Backbone>.instance.store.allObjectSpecs[spec.id] = spec;
        // With smaller variants present, the base hands its menu entries to the smallest one. When
        // base and minimum sizes match, the base is itself originalMultiSpec.
        if (baseSize.m > minSize.m || baseSize.n > minSize.n)
        {
            spec.unlockable = null;
            spec.menuButton = null;  // Instead, it can create these itself, and put them in the same spot.
            spec.menuTag = null;
        }
        else
        {
            if (menuTag != null && spec.menuTag == null)
            {
                spec.tags.Add(menuTag);
            }
            originalMultiSpec = spec;
        }
        cachedSpec = spec;
        spec.RegisterGet<ObjectSpec, string>(this, EventsSpec.GetSpecId, GetSpecId);
    }

    public override void CreateData(ObjectData o)
    {
        if (o.multisize == null)
        {
            o.multisize = new MultisizeData();
        }
    }

    public MultisizeSpec()
    {
    }

    /// <summary>
    /// Builds the rectangle spanned by the pressed coordinate and the drag coordinate for the given
    /// rotation, extended to reach at least minSize past the pressed coordinate. For 90 and 270 its
    /// sides are swapped to match the spec's own m and n, and the size is clamped between minSize
    /// and baseSize. The returned coordinate is the pressed one shifted by the clamped drag offset
    /// for that rotation. Any angle other than 0, 90 and 180 is handled as 270.
    /// </summary>
    internal Tuple<ObjectSpec, Coord> GetClosestSize(Coord downCoord, int angle, Coord dragTo)
    {
        Coord currentStart, currentEnd;
        if (angle == 0)
        {
            currentStart = Coord.Min(dragTo, downCoord);
            currentEnd = Coord.Max(dragTo + new Coord(1, 1), downCoord + minSize);
        }
        else if (angle == 90)
        {
            currentStart = Coord.Min(dragTo - new Coord(0, 1), new Coord(downCoord.m, downCoord.n - minSize.m));
            currentEnd = Coord.Max(dragTo + new Coord(1, 0), new Coord(downCoord.m + minSize.n, downCoord.n));
        }
        else if (angle == 180)
        {
            currentStart = Coord.Min(dragTo - new Coord(1, 1), downCoord - minSize);
            currentEnd = Coord.Max(dragTo, downCoord);
        }
        else
        {
            currentStart = Coord.Min(dragTo - new Coord(1, 0), new Coord(downCoord.m - minSize.n, downCoord.n));
            currentEnd = Coord.Max(dragTo + new Coord(0, 1), new Coord(downCoord.m, downCoord.n + minSize.m));
        }
        Coord currentDif = currentEnd - currentStart;
        if (angle == 90 || angle == 270)
        {
            currentDif = new Coord(currentDif.n, currentDif.m);
        }
        currentDif = Coord.Clamp(currentDif, minSize, baseSize);

        Coord newStart; // relative to the downstart
        if (angle == 0)
        {
            newStart = Coord.Clamp(dragTo - downCoord, minSize - baseSize, new Coord(0, 0));
        }
        else if (angle == 90)
        {
            newStart = new Coord(Mathf.Clamp(dragTo.m - downCoord.m, minSize.n - baseSize.n, 0), Mathf.Clamp(dragTo.n - downCoord.n, 0, baseSize.m - minSize.m));
        }
        else if (angle == 180)
        {
            newStart = Coord.Clamp(dragTo - downCoord, new Coord(0, 0), baseSize - minSize);
        }
        else
        {
            newStart = new Coord(Mathf.Clamp(dragTo.m - downCoord.m, 0, baseSize.n - minSize.n), Mathf.Clamp(dragTo.n - downCoord.n, minSize.m - baseSize.m, 0));
        }
        Coord newCoord = downCoord + newStart;

        try
        {
            // A missing variant id is rethrown as an exception naming it.
            return new Tuple<ObjectSpec, Coord>(SingletonPrefab<Backbone>.instance.store.allObjectSpecs[ReplaceId(cachedSpec.id, currentDif.m, currentDif.n)], newCoord);
        }
        catch (KeyNotFoundException)
        {
            throw new System.Exception("Could not find spec with name: {0}, when choosing size of multisize object.".Insert(ReplaceId(cachedSpec.id, currentDif.m, currentDif.n)));
        }
    }

    string GetId(string id, int i, int j)
    {
        return id + "_{0}_{1}".Insert(i, j);
    }

    /// <summary>
    /// Drops the last two underscore parts and appends the new pair; for example, "bench_4_2" with
    /// 1 and 1 gives "bench_1_1".
    /// </summary>
    string ReplaceId(string id, int i, int j)
    {
        string[] idSplit = id.Split('_');
        string newId = string.Empty;
        for (int n=0; n < idSplit.Length-2; n++)
        {
            newId += idSplit[n]+"_";
        }
        newId += "{0}_{1}".Insert(i,j);
        return newId;
    }

    /// <summary>
    /// Cuts the two size parts and their two underscores off the end; for example, "bench_4_2"
    /// loses 4 characters and becomes "bench".
    /// </summary>
    string GetSpecId(ObjectSpec spec)
    {
        string[] idSplit = spec.id.Split('_');
        return spec.id.TrimEnd(idSplit[idSplit.Length-1].Length+idSplit[idSplit.Length-2].Length+2);
    }

    /// <summary>
    /// M is the second-last underscore part of the id, and N is the last.
    /// </summary>
    internal static int GetMFromId(string id)
    {
        string[] idSplit = id.Split('_');
        return int.Parse(idSplit[idSplit.Length-2]);
    }

    internal static int GetNFromId(string id)
    {
        string[] idSplit = id.Split('_');
        return int.Parse(idSplit[idSplit.Length-1]);
    }

    internal ObjectSpec GetMaxSpec()
    {
        return SingletonPrefab<Backbone>.instance.store.allObjectSpecs[ReplaceId(cachedSpec.id,baseSize.m,baseSize.n)];
    }
}
