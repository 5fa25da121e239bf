/*
 * Describes how an object's FBX model is loaded, drawn and varied. Load registers getters on the
 * owning ObjectSpec, fills in defaults such as the scale vector and a visual-object collection
 * key, checks each mesh's materials and computes angleZeroBounds, and it has to run before those
 * getters because they read the spec it stores at the end. Geometry comes either from one model
 * looked up by name or, when tileFbx is set, from TileFBX, which lays models out over a map and,
 * once all specs have loaded, may merge them into one mesh per material. SelectMesh decides which
 * child meshes and textures of a visual object are active, either by handing off to the
 * visual-object collection or by matching name templates with regular expressions.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ZalsaRix;
using ZalsaRix.Fbx;
using UnityEngine;

[Serializable]
public class FBXSpec : AbstractObjectSpec, IGeometryContainer
{
    // Common
    public float guiScale = 1f;
    /// <summary>
    /// Field initializers act as defaults, and Newtonsoft.Json only overwrites them for keys
    /// present in the JSON, so an object without guiRotation keeps this value.
    /// </summary>
    public SerializableVector3 guiRotation = new SerializableVector3(30, 125, 325);
    /// <summary>
    /// Shared animation identifiers are static, so Newtonsoft.Json neither reads nor writes them.
    /// </summary>
    public static string FeedAnimation = "feedScatter";
    public static string FeedStickAnimation = "feedStick";
    public static string CollectItemAnimation = "collectItem";
    public static string FixAnimation = "fix";
    public static string SweepAnimation = "sweep";
    public static string CleanAnimation = "clean";
    public static string TalkAnimation = "talk";
    public static string RefillShelfAnimation = "refillShelf";

    // Json
    ObjectSpec spec;
    /// <summary>
    /// Key into the mesh store's fbxModelById. GetFbxModel falls back to the "grey_fish" model when
    /// this key is absent.
    /// </summary>
    public string name;
    /// <summary>
    /// Key of a shared visual-object collection. Load may give it a default, add the shadow level
    /// and "_normals" to it, or clear it to null, and a null value makes SelectMesh use its own
    /// regex path.
    /// </summary>
    public string voCollection;
    public bool doNotAssignVOCollection;
    public float manualRoughSize;
    public SerializableVector3 center; // Used for huge land animals like thresher shark.
    public SerializableVector3 modelOffset;
    public SelectMesh selectMesh;
    /// <summary>
    /// Older JSON form, read by Load only when scaleVector is zero.
    /// </summary>
    public float scale;
    public SerializableVector3 scaleVector;
    public SerializableVector3 guiOffset;
    public float animationMovementSpeed;
    public string defaultAnimation;
    public bool dontPlayDefaultAnimationAutomatically;
    /// <summary>
    /// Maps an animation id to a clip name and frame count. GetAnimation returns defaultAnimation
    /// for ids that are not listed.
    /// </summary>
    public Dictionary<string, NameFrames> animationsById;
    public bool alwaysReload;
    public float hueShift;
    public string patternTexture;
    /// <summary>
    /// When set, geometry comes from tiled models instead of from name, and GetFbxModel throws.
    /// </summary>
    public TileFBX tileFbx;
    /// <summary>
    /// GetVO compares this against the global shadow setting, and Load builds it into the
    /// collection key.
    /// </summary>
    public int shadowDetailLevel;
    public string[] disableShadowMeshes;
    public string[] scaleTheseMeshes;
    public ScaleTransform scaleTransform;
    public bool countFirstForDuplicates;
    public bool alwaysVisible1stPerson;
    public bool canBeHidden;
    public bool canBeHidden1stPerson;
    public bool adjustColliderForPaintingUnder;
    public bool dontAppearInGameWorld;
    public Vector3 adjustColliderByVector = Vector3.zero;

    /// <summary>
    /// Computed at load time rather than read from JSON. It is only generated when voCollection is
    /// still non-null at that point; otherwise it stays an empty bounds at the origin.
    /// </summary>
    [JsonIgnoreAttribute]
    public Bounds angleZeroBounds = new Bounds();

    /// <summary>
    /// Yields one group per geometry of the looked-up model, each carrying this spec's model offset
    /// and scale vector. The method is lazy, so the model is looked up only when the sequence is
    /// enumerated.
    /// </summary>
    public IEnumerable<GeometryGroup> GetGeometries()
    {
        foreach (Geometry g in GetFbxModel().geometries) yield return new GeometryGroup()
        {
            g = g,
            offset = GetModelOffset(),
            scale = GetScaleVector()
        };
    }

    public override void Load(ObjectSpec spec)
    {
        // Exposes this spec's values as getters in the owning ObjectSpec's event table, so other
        // components query them by event instead of holding this object.
        spec.RegisterGet<string>(this, EventsSpec.GetVOID, GetVOID);
        spec.RegisterGet<VisualObject>(this, EventsSpec.CreateVO, GetVO);
        spec.RegisterGet<Vector3>(this, EventsSpec.GetCenter, GetCenter);
        spec.RegisterGet<Vector3>(this, EventsSpec.GetModelOffset, GetModelOffset);
        spec.RegisterGet<Vector3>(this, EventsSpec.GetScaleVector, GetScaleVector);
        spec.RegisterGet<bool>(this, EventsSpec.AlwaysReloadModel, AlwaysReloadModel);
        spec.RegisterGet<float>(this, EventsSpec.GetGUIScale, GetGUIScale);
        spec.RegisterGet<Vector3>(this, EventsSpec.GetGUIRotation, GetGUIRotation);
        spec.RegisterGet<Vector3>(this, EventsSpec.GetGUIOffset, GetGUIOffset);
        spec.RegisterDo(this, EventsSpec.AfterAllLoad, AfterAllLoad);

        // selectMesh gets a back-reference so it can read voCollection and name while choosing
        // meshes.
        if (selectMesh != null)
        {
            selectMesh.Load();
            selectMesh.fbx = this;
        }
        if (tileFbx != null)
        {
            tileFbx.map = spec.map;
        }

        // Json backwards compatibility
        if (scaleVector.Vector3 == Vector3.zero)
        {
            // A zero scaleVector means the JSON gave none, so the uniform scale is used instead:
            // scale 2 gives (2, 2, 2), and with neither value the vector is (1, 1, 1).
            if (scale != 0f)
            {
                scaleVector = Vector3.one * scale;
            }
            else
            {
                scaleVector = Vector3.one;
            }
        }

        // A default collection is chosen only when none is given and it is not disabled. The spec
        // must also not be a platform, a platform extension, paint, something needing cleaning, or
        // have shadow-disabled meshes. Tanks, scenery and non-animal chemistry objects each share
        // a category key, and anything else gets its own id.
        if (!doNotAssignVOCollection && voCollection == null && spec.platform == null && spec.id != "platform_extension" && spec.paint == null && disableShadowMeshes == null && spec.needsCleaning == null)
        {
            if (spec.tank != null)
            {
                voCollection = "tanks";
            }
            else if (spec.aquascaping != null)
            {
                voCollection = "scenery";
            }
            else if (spec.chemistry != null && spec.animal == null)
            {
                voCollection = "equipment";
            }
            else
            {
                voCollection = spec.id;
            }
        }

        if (voCollection != null)
        {
            // The key is filled from the "{0}_{1}" template with the collection name and
            // shadowDetailLevel, so specs that differ only in shadow level get different keys.
            // angleZeroBounds is generated only for specs that have a collection key.
            voCollection = "{0}_{1}".Insert(voCollection, shadowDetailLevel);
            GenerateAngleZeroBounds();
            if (tileFbx == null)
            {
                // Check materials.
                foreach (Geometry g in GetFbxModel().geometries)
                {
                    // A single geometry needing normals is enough to put the whole spec under the
                    // "_normals" key.
                    if (g.GetNeedsNormals())
                    {
                        voCollection += "_normals";
                        break;
                    }
                }
            }
        }

        // Any mesh whose "Standard" material set is null, or holds more than one material, clears
        // voCollection and sends this spec down SelectMesh's non-collection path. A null set logs
        // an error and keeps scanning. Several materials log a warning, mark non-official mods as
        // unoptimised, and stop the scan.
        if (tileFbx == null)
        {
            foreach (Geometry geo in GetFbxModel().geometries)
            {
                if (geo.materialSetById != null && geo.materialSetById.TryGetValue("Standard", out Material[] mats))
                {
                    if (mats == null)
                    {
                        voCollection = null; // Error, so revert to fallback.
                        Debug.LogError("Error. Mod: {2}, Object: {0}, FbxModel: {1}, Mesh: {3}.\n0 materials assigned to a mesh. This geometry should have been removed during the load process.".Insert(spec, name, spec.GetModInfo() != null ? spec.GetModInfo().folderName : "Vanilla", geo.name));
                    }
                    else if (mats.Length > 1)
                    {
                        voCollection = null;
                        if (spec.GetModInfo() != null && !spec.GetModInfo().officialContent)
                        {
                            spec.GetModInfo().AddLoadWarning("Object: {0}, FbxModel: {1}, Mesh: {2}.\nMore than 1 material assigned per mesh. For better performance, divide your meshes so there is a maximum of one material per mesh.".Insert(spec, name, geo.name));
                            spec.GetModInfo().unoptimised = true;
                        }
                        Debug.LogWarning("Mod: {2}, Object: {0}, FbxModel: {1}, Mesh: {3}. More than 1 material assigned per mesh. For better performance, divide your meshes so there is a maximum of one material per mesh.".Insert(spec, name, spec.GetModInfo() != null ? spec.GetModInfo().folderName : "Vanilla", geo.name));
                        break;
                    }
                }
            }
        }

        // Immobile, non-animal objects that have any animation are forced to stay visible in first
        // person.
        if ((defaultAnimation != null || animationsById != null) && spec.immobile != null && spec.animal == null)
        {
            alwaysVisible1stPerson = true;
        }

        // Stored last, so GetVOID, GetVO and HasAnimationsOrMovesConstantly only work after Load.
        // GenerateAngleZeroBounds, called earlier, does not need this field.
        this.spec = spec;
    }

    /// <summary>
    /// Forwards to tileFbx once every spec has loaded. See TileFBX.AfterAllLoad for the merge.
    /// </summary>
    private void AfterAllLoad()
    {
        if (tileFbx != null)
        {
            tileFbx.AfterAllLoad(spec);
        }
    }

    public override void CreateData(ObjectData o)
    {
        if (o.fbx == null) o.fbx = new FBXData();
    }

    string GetVOID()
    {
        return spec.id;
    }

    /// <summary>
    /// Throws for tiled specs, which have no single model. A missing name logs a warning and
    /// returns the "grey_fish" model, and the indexer throws KeyNotFoundException if that model is
    /// missing too.
    /// </summary>
    internal FBXModel GetFbxModel()
    {
        if (tileFbx != null) throw new Exception("Error: fbxspec.GetFbxModel() should not be called for tileFbx");
        if (SingletonPrefab<Backbone>.instance.meshStore.fbxModelById.TryGetValue(name, out FBXModel m)) return m;
        Debug.LogWarning("Missing model " + name + ", using grey fish!");
        return SingletonPrefab<Backbone>.instance.meshStore.fbxModelById["grey_fish"];
    }

    public VisualObject GetVO()
    {
        VisualObject vo = SingletonPrefab<Backbone>.instance.gameScene.GetInstance(spec);
        // The order matters: shadows are switched on, then off for each listed mesh, then off
        // entirely if the global setting is too low.
        vo.SetShadowsActive(true);
        if (disableShadowMeshes != null) for (int i = 0; i < disableShadowMeshes.Length; i++) vo.DisableShadow(disableShadowMeshes[i]);
        // With a global level of 0 the test is 2 > shadowDetailLevel, so specs at level 0 or 1
        // lose all shadows. At global level 2 it becomes 0 > shadowDetailLevel, so every
        // non-negative level keeps them.
        if (-GlobalSave.instance.shadowDetailLevel + 2 > shadowDetailLevel)
        {
            vo.DisableAllShadows();
        }
        vo.SetCanBeHidden(alwaysVisible1stPerson, canBeHidden, canBeHidden1stPerson);
        return vo;
    }

    public Vector3 GetCenter()
    {
        return center.Vector3;
    }

    Vector3 GetModelOffset()
    {
        return modelOffset.Vector3;
    }

    Vector3 GetScaleVector()
    {
        return scaleVector.Vector3;
    }

    /// <summary>
    /// Returns defaultAnimation, which may itself be null, when there is no table or the id is not
    /// in it.
    /// </summary>
    internal string GetAnimation(string id)
    {
        if (animationsById != null && animationsById.TryGetValue(id, out NameFrames nf))
        {
            return nf.name;
        }
        return defaultAnimation;
    }

    bool AlwaysReloadModel()
    {
        return alwaysReload;
    }

    Vector3 GetGUIOffset()
    {
        return guiOffset.Vector3;
    }
    Vector3 GetGUIRotation()
    {
        return guiRotation.Vector3;
    }
    float GetGUIScale()
    {
        return guiScale;
    }

    /// <summary>
    /// Tiled specs supply geometry through tileFbx, and all other specs through their own model.
    /// </summary>
    internal IGeometryContainer GetGeometryContainer()
    {
        return tileFbx != null ? (IGeometryContainer)tileFbx : (IGeometryContainer)this;
    }

    #region angleZeroBounds

    // This goes through every vertex, so it may be expensive to run this for large multisize
    // models, since this is per fbx, not per tank.
    // Non optimised, but may be fine at load time.
    private void GenerateAngleZeroBounds()
    {
        // Every branch below computes Scale(rotation * v + offset, scale): rotate first, then
        // offset, then scale. The eight cases only skip an identity rotation, a zero offset or a
        // unit scale. For example, v = (1, 0, 0) with offset (0, 1, 0), scale (2, 2, 2) and no
        // rotation gives (2, 2, 0).
        angleZeroBounds = new Bounds();
        // The first vertex across all groups sets the center instead of being encapsulated, so the
        // bounds do not also stretch to the origin of the empty Bounds. If there are no vertices
        // at all, the bounds stay zero-sized at the origin.
        bool first = true;
        Quaternion rotation = Quaternion.identity;
        Vector3 offset = Vector3.zero;
        // The spec's own scale vector is applied to every group, tiled ones included.
        Vector3 scale = GetScaleVector();
        foreach (GeometryGroup gg in GetGeometryContainer().GetGeometries())
        {
            rotation = gg.rotation;
            offset = gg.offset;
            if (rotation != Quaternion.identity) // Rotated geometry.
            {
                if (scale != Utility.vector3One) // Scaled geometry.
                {
                    if (offset != default(Vector3)) // Offset geometry.
                    {
                        foreach (Vector3 v in gg.g.vertices)
                        {
                            if (first)
                            {
                                angleZeroBounds.center = Vector3.Scale((rotation * v) + offset, scale);
                                first = false;
                                continue;
                            }
                            angleZeroBounds.Encapsulate(Vector3.Scale((rotation * v) + offset, scale));
                        }
                    }
                    else // Not offset geometry.
                    {
                        foreach (Vector3 v in gg.g.vertices)
                        {
                            if (first)
                            {
                                angleZeroBounds.center = Vector3.Scale(rotation * v, scale);
                                first = false;
                                continue;
                            }
                            angleZeroBounds.Encapsulate(Vector3.Scale(rotation * v, scale));
                        }
                    }
                }
                else // Not scaled geometry.
                {
                    if (offset != default(Vector3)) // Offset geometry.
                    {
                        foreach (Vector3 v in gg.g.vertices)
                        {
                            if (first)
                            {
                                angleZeroBounds.center = (rotation * v) + offset;
                                first = false;
                                continue;
                            }
                            angleZeroBounds.Encapsulate((rotation * v) + offset);
                        }
                    }
                    else // Not offset geometry.
                    {
                        foreach (Vector3 v in gg.g.vertices)
                        {
                            if (first)
                            {
                                angleZeroBounds.center = rotation * v;
                                first = false;
                                continue;
                            }
                            angleZeroBounds.Encapsulate(rotation * v);
                        }
                    }
                }
            }
            else // Unrotated geometry.
            {
                if (scale != Utility.vector3One) // Scaled geometry.
                {
                    if (offset != default(Vector3)) // Offset geometry.
                    {
                        foreach (Vector3 v in gg.g.vertices)
                        {
                            if (first)
                            {
                                angleZeroBounds.center = Vector3.Scale(v + offset, scale);
                                first = false;
                                continue;
                            }
                            angleZeroBounds.Encapsulate(Vector3.Scale(v + offset, scale));
                        }
                    }
                    else // Not offset geometry.
                    {
                        foreach (Vector3 v in gg.g.vertices)
                        {
                            if (first)
                            {
                                angleZeroBounds.center = Vector3.Scale(v, scale);
                                first = false;
                                continue;
                            }
                            angleZeroBounds.Encapsulate(Vector3.Scale(v, scale));
                        }
                    }
                }
                else // Not scaled.
                {
                    if (offset != default(Vector3)) // Offset geometry.
                    {
                        foreach (Vector3 v in gg.g.vertices)
                        {
                            if (first)
                            {
                                angleZeroBounds.center = offset + v;
                                first = false;
                                continue;
                            }
                            angleZeroBounds.Encapsulate(offset + v);
                        }
                    }
                    else // Not offset geometry.
                    {
                        foreach (Vector3 v in gg.g.vertices)
                        {
                            if (first)
                            {
                                angleZeroBounds.center = v;
                                first = false;
                                continue;
                            }
                            angleZeroBounds.Encapsulate(v);
                        }
                    }
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// True when any animation is configured, or when the spec has contained or free data.
    /// </summary>
    internal bool HasAnimationsOrMovesConstantly()
    {
        return (animationsById != null || defaultAnimation != null || spec.contained != null || spec.free != null);
    }

    public class SelectionParameters
    {
        public Coord coord;

        public SelectionParameters(Coord c)
        {
            coord = c;
        }
    }

    /// <summary>
    /// A table keyed by character: each entry names a model and a y angle, and the map says which
    /// cells carry that character.
    /// </summary>
    public class TileFBX : Dictionary<char, TileFBX.Tile>, IGeometryContainer
    {
        public MapSpec map;
        /// <summary>
        /// Null until AfterAllLoad succeeds for the original multisize spec. While it is null,
        /// geometry and controller counts are computed tile by tile.
        /// </summary>
        List<GeometryGroup> combinedMesh;

        public void AfterAllLoad(ObjectSpec spec)
        {
            if (spec.multisize != null && spec.multisize.originalMultiSpec == spec) // Reduce draw calls for our original multisize object.
            {
                try
                {
                    FBXModel fbxModel;
                    // Geometries are grouped by the name of their first "Standard" material, so
                    // every copy sharing a material becomes one mesh, even across different tile
                    // models. Each copy is rotated about y by the tile angle in degrees and then
                    // moved to its map coordinate.
                    Dictionary<string, GeometryInfo> combinedGeometryInfo = new Dictionary<string, GeometryInfo>();
                    foreach (char c in Keys)
                    {
                        Tile td = this[c];
                        if (td.fbx != null)
                        {
                            try
                            {
                                fbxModel = SingletonPrefab<Backbone>.instance.meshStore.fbxModelById[td.fbx];
                            }
                            catch (KeyNotFoundException)
                            {
                                throw new Exception("fbx/tc3d not found for " + td.fbx);
                            }
                            foreach (Coord offset in map.CycleCoords(0, c))
                            {
                                foreach (Geometry g in fbxModel.geometries)
                                {
                                    string matKey = GetMatKey(g);
                                    Vector3 pos = offset.ToVector();
                                    if (!combinedGeometryInfo.ContainsKey(matKey))
                                    {
                                        combinedGeometryInfo[matKey] = new GeometryInfo(g, pos, Quaternion.Euler(0f, td.angle, 0f));
                                    }
                                    else
                                    {
                                        combinedGeometryInfo[matKey].AddGeometry(g, pos, Quaternion.Euler(0f, td.angle, 0f));
                                    }
                                }
                            }
                        }
                    }
                    combinedMesh = new List<GeometryGroup>();
                    foreach (GeometryInfo geoInfo in combinedGeometryInfo.Values)
                    {
                        combinedMesh.Add(new GeometryGroup()
                        {
                            g = geoInfo.CreateGeometry()
                        });
                    }
                }
                catch (Exception e)
                {
                    // Any failure discards the partial merge, including a missing model or a
                    // geometry without a "Standard" set. combinedMesh is left null, and callers
                    // fall back to per-tile geometry.
                    Debug.LogException(e);
                    combinedMesh = null;
                }
            }
        }
        string GetMatKey(Geometry g)
        {
            // Throws when the geometry has no "Standard" material set; AfterAllLoad catches that.
            return g.materialSetById["Standard"][0].name;
        }
        public IEnumerable<GeometryGroup> GetGeometries()
        {
            // Once merged groups exist, they replace the per-tile groups entirely.
            if (combinedMesh != null)
            {
                foreach (GeometryGroup gg in combinedMesh)
                {
                    yield return gg;
                }
                yield break;
            }
            foreach (char c in Keys)
            {
                Tile tileData = this[c];
                if (tileData.fbx != null)
                {
                    FBXModel fbxModel;
                    try
                    {
                        fbxModel = SingletonPrefab<Backbone>.instance.meshStore.fbxModelById[tileData.fbx];
                    }
                    catch (KeyNotFoundException)
                    {
                        throw new Exception("fbx/tc3d not found for " + tileData.fbx);
                    }
                    foreach (Coord offset in map.CycleCoords(0, c))
                    {
                        foreach (Geometry g in fbxModel.geometries)
                        {
                            yield return new GeometryGroup()
                            {
                                g = g,
                                offset = offset.ToVector(),
                                angle = tileData.angle
                            };
                        }
                    }
                }
            }
        }

        /// <summary>
        /// JsonWorld needs to know how many cloned meshControllers are needed in the original vo
        /// </summary>
        /// <returns></returns>
        internal int GetControllerCount()
        {
            // The count follows the same two cases as GetGeometries. It is one per merged mesh,
            // or, per tile character, the model's geometry count times map.Count for that
            // character. For example, a model with 3 meshes placed on 4 cells needs 12.
            if (combinedMesh != null)
            {
                return combinedMesh.Count;
            }
            FBXModel f;
            int total = 0;
            foreach (char c in Keys)
            {
                Tile tileData = this[c];
                if (tileData.fbx != null)
                {
                    try
                    {
                        f = SingletonPrefab<Backbone>.instance.meshStore.fbxModelById[tileData.fbx];
                    }
                    catch (KeyNotFoundException)
                    {
                        throw new Exception("Could not find tileFbx model named {0}".Insert(tileData.fbx));
                    }
                    total += f.geometries.Count * map.Count(c);
                }
            }
            return total;
        }

        /// <summary>
        /// fbx names a model in the mesh store, and a null fbx contributes no geometry. angle is a
        /// y rotation in degrees.
        /// </summary>
        public class Tile
        {
            public string fbx;
            public int angle;
            public int lightAngle;
        }

        /// <summary>
        /// Accumulates one merged mesh. Its name and material set come from the first geometry
        /// added.
        /// </summary>
        class GeometryInfo
        {
            public string name;
            public Dictionary<string, Material[]> materialSetById;

            public List<Vector3> vertices = new List<Vector3>();
            public List<int> triangles = new List<int>();
            public List<Vector2> uv = new List<Vector2>();
            public List<Vector3> normals = new List<Vector3>();

            public GeometryInfo(Geometry g, Vector3 offset, Quaternion rotation)
            {
                name = g.name;
                materialSetById = g.materialSetById.CloneDictionary();
                AddGeometry(g, offset, rotation);
            }

            public void AddGeometry(Geometry g, Vector3 offset, Quaternion rotation)
            {
                // Indices of each appended geometry are shifted past the vertices already stored.
                // For example, after a 4-vertex mesh, the next mesh's index 0 becomes 4.
                int verticesOffset = vertices.Count;

                foreach (Vector3 v in g.vertices)
                {
                    vertices.Add((rotation * v) + offset);
                }
                uv.AddRange(g.uv);
                if (normals != null)
                {
                    // Normals are rotated but not offset, because they are directions.
                    foreach (Vector3 n in g.normals)
                    {
                        normals.Add(rotation * n);
                    }
                }

                foreach (int tri in g.triangles)
                {
                    triangles.Add(tri + verticesOffset);
                }
            }

            /// <summary>
            /// Turns the accumulated lists into arrays for a single Geometry that keeps the first
            /// geometry's materials.
            /// </summary>
            internal Geometry CreateGeometry()
            {
                return new Geometry()
                {
                    name = name,
                    vertices = vertices.ToArray(),
                    uv = uv.ToArray(),
                    triangles = triangles.ToArray(),
                    normals = normals.ToArray(),
                    materialSetById = materialSetById
                };
            }
        }
    }

    /// <summary>
    /// meshes and the textureFilters values are format templates. Their {0}, {1} and further slots
    /// are filled with one regex alternative per entry of parameters, and the resulting pattern
    /// picks matching mesh controllers or texture names.
    /// </summary>
    public class SelectMesh
    {
        public enum ParameterSelection { CoordMPlusN, Random }
        public List<string[]> parameters;
        public string[] meshes;
        public Dictionary<string, string> textureFilters;
        public string[] textures;
        public Dictionary<string, int> meshChance;
        public Dictionary<string, string[]> inCompatibleMeshes;
        [JsonIgnoreAttribute]
        public FBXSpec fbx;

        public void Load()
        {
        }

        // Can pass the parameterNumbers, the per-mesh mesh numbers, and per-mesh texture numbers.
        internal void SelectMeshes(VisualObject vo, List<int> parameterNumbers, List<int> randomNumbers, List<int> randomTextureNumbers = null, ObjectData o = null)
        {
            while (randomNumbers.Count < meshes.Length) randomNumbers.Add(0); // When index is >Count, pad the list with 0s.

            // Collection-backed specs hand selection to their collection unless the object is
            // drawn with a canvas renderer. Everything below is the per-instance path.
            if (fbx.voCollection != null && !vo.usingCanvasRenderer)
            {
                vo.voCollection.SelectMeshes(vo, this, parameterNumbers, randomNumbers, randomTextureNumbers);
                return;
            }
            // Converts abstract numbers into parameters like "m0", "s3" or "all".
            string[] defaultSelections = new string[parameters.Count];
            for (int i = 0; i < parameters.Count; i++)
            {
                if (i >= parameterNumbers.Count) // If no parameter number for this index, then ignore parameter (assume all).
                {
                    defaultSelections[i] = "(?:all|" + parameters[i][0] + ")";
                }
                else
                {
                    // The number wraps into that parameter's options. For example, options ["m0",
                    // "m1"] with number 3 give "(?:all|m1)", so a mesh named with "all" matches
                    // any choice.
                    defaultSelections[i] = "(?:all|" + parameters[i][parameterNumbers[i].Mod(parameters[i].Length)] + ")";
                }
            }

            // Get all mesh controllers, and turn them off.
            // Also chuck them in a dictionary for quick recall.
            var meshControllers = new Dictionary<string, MeshController>();
            // Inactive controllers are included and destroyed ones skipped. A later controller
            // with the same name replaces an earlier one in the dictionary.
            foreach (MeshController mc in vo.GetComponentsInChildren<MeshController>(true))
            {
                if (mc.destroyed) continue;
                meshControllers[mc.name] = mc;
                mc.gameObject.SetActive(false);
            }
            var availableMeshControllers = new AutoDictionary<int, List<string>>();
            HashSet<string> usedMeshes = null;
            if (inCompatibleMeshes != null) usedMeshes = HashSetPool<string>.GetHashSet();
            // Select meshes that are enabled.
            for (int i = 0; i < meshes.Length; i++)
            {
                // meshChance acts as a percentage: with 30, the mesh is skipped whenever its
                // number is below 70.
                if (meshChance != null && meshChance.TryGetValue(meshes[i], out int mc))
                {
                    if (randomNumbers[i] < 100 - mc)
                        continue;
                }
                if (inCompatibleMeshes != null)
                {
                    // A mesh is skipped when a mesh listed as incompatible with it was already
                    // enabled earlier in this loop, so the order of meshes decides which one wins.
                    if (inCompatibleMeshes.TryGetValue(meshes[i], out string[] incompatibleMeshList))
                    {
                        if (usedMeshes.ContainsOneOf(incompatibleMeshList))
                            continue; // Abort.
                    }
                }
                // For example, "clownanemone_{0}_{1}" becomes
                // "clownanemone_(?:all|m1)_(?:all|s0)". Regex.Match looks for the pattern anywhere
                // in the name, not across the whole name.
                string meshString = string.Format(meshes[i], defaultSelections);
                // Find out which meshes are available (e.g. "clownanemone_m4_s1" etc).
                foreach (string name in meshControllers.Keys)
                {
                    if (Regex.Match(name, meshString).Success)
                    {
                        availableMeshControllers[i].Add(name);
                    }
                }
                // Then select the one at selections[i] (but not out of range).
                string selectedMesh = availableMeshControllers[i][randomNumbers[i] % availableMeshControllers[i].Count];
                var meshControl = meshControllers[selectedMesh];
                meshControl.gameObject.SetActive(true);
                if (inCompatibleMeshes != null) usedMeshes.Add(selectedMesh);
                if (textureFilters != null && randomTextureNumbers != null) // If there is a texture filter.
                {
                    string textureFilterString;
                    try
                    {
                        // A selected mesh with no filter entry is rethrown with the mesh and model
                        // names.
                        textureFilterString = textureFilters[selectedMesh];
                    }
                    catch (Exception e)
                    {
                        throw new Exception("Mesh name {0} is not in {1}.fbx.textureFilters".Insert(selectedMesh, fbx.name), e);
                    }
                    // Textures are filtered with the same parameter choices as meshes, then picked
                    // by this mesh's texture number modulo the match count. The object's own
                    // pattern for the mesh, when one is given, is passed along as well.
                    string textureFilterComplete = string.Format(textureFilterString, defaultSelections);
                    var availableTextures = new List<string>();
                    foreach (string texture in textures)
                    {
                        if (Regex.Match(texture, textureFilterComplete).Success)
                        {
                            availableTextures.Add(texture);
                        }
                    }
                    string patternOverride = null;
                    if (o != null)
                    {
                        patternOverride = o.Get<string, string>(Events.GetPatternForMesh, selectedMesh);
                    }
                    meshControl.SetDynamicProperties(0, availableTextures[randomTextureNumbers[i] % availableTextures.Count], patternOverride);
                }
            }
            if (inCompatibleMeshes != null) usedMeshes.ReturnToHashSetPool();
            // Called once after all the toggling, so the visual object sees the final set of
            // active meshes.
            vo.RefreshMeshControllers();
        }
    }

    /// <summary>
    /// Animation clip name together with its frame count.
    /// </summary>
    public class NameFrames
    {
        public string name;
        public int frames;
    }
    public class ScaleTransform
    {
        public Vector3 linearTransform;
        public Vector3 constantTransform;
        public Vector3 constantEuler;
    }
}
