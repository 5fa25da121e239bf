/*
 * Parses one FBX mesh and holds it as Unity-ready vertex, uv, normal, triangle and per-triangle
 * material arrays. A control point is split into several output vertices when its corners disagree
 * on uv or normal. The constructor builds the arrays and fills indexConverter. AddDeformer then
 * hands that map to a Deformer, and CacheAnimations bakes every frame of every animation into
 * vertex arrays before dropping the deformer. Material slots are registered with AddMaterial,
 * filled per set id by AssignMaterial and completed by Finish. At runtime
 * GetVerticesForAnimationAndTime turns a time into a baked frame, falling back to the static
 * vertices when anything is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZalsaRix.Fbx
{
    public class Geometry
    {
        /// <summary>
        /// Each regex constant captures text from an ASCII FBX file, and the "a:" groups take the
        /// comma-separated number list that follows. Here the two groups are the ids on an "OO"
        /// connection line that follows a Geometry comment.
        /// </summary>
        public const string GEOMETRY_TO_MODEL = ";Geometry::.*\n.*C: \"OO\",(\\d*),(\\d*)";

        public const string VERTICES_REGEX = "Geometry: (\\d*)[\\s\\S]*?Vertices:.*{[^}]*a:([^}]*)";
        public const string INDICES_REGEX = "PolygonVertexIndex:.*{[^}]*a:([^}]*)";
        public const string NORMALS_REGEX = "LayerElementNormal.*{[\\s\\S]*?MappingInformationType: \"(.*)\"[\\s\\S]*?Normals:.*{[^}]*a:([^}]*)";
        public const string UV_REGEX = "[^t]UV:.*{[^}]*a:([^}]*)";
        /// <summary>
        /// Captures the UV index list and, when a LayerElementMaterial block follows, its mapping
        /// type and material list; the material part is optional, so those groups can be empty.
        /// </summary>
        public const string UV_INDEX_REGEX = "UVIndex:.*{[^}]*a:([^}]*)}\\s*}\\s*Layer(?:ElementMaterial:[\\s\\S]*?MappingInformationType: \"([^\"]*)\"[\\s\\S]*?Materials.*{[^}]*a:([^}]*)})?";

        /// <summary>
        /// Seconds per baked frame: a time is divided by it and truncated to pick a frame, and
        /// frame counts are multiplied by it to get durations.
        /// </summary>
        public const float FrameLength = 0.0333f;
        public const string Standard = "Standard";
        public const string UI = "UI";
        public const string UIMaskable = "UIMaskable";
        /// <summary>
        /// The three material-set keys that Finish gives an entry in materialSetById.
        /// </summary>
        private static string[] GeometrySetIds = new string[] { Standard, UI, UIMaskable };



        private Deformer deformer;

        public string name;
        public Vector3 translation;
        public Quaternion rotation = Quaternion.identity;
        public long id;
        public string cacheId;
        public string timeStamp;

        /// <summary>
        /// vertices, uv and normals are parallel: index k in each describes output vertex k, and
        /// triangles holds three such indices per triangle.
        /// </summary>
        public Vector3[] vertices;
        public Vector2[] uv;
        public Vector3[] normals;
        public int[] triangles;
        /// <summary>
        /// One material slot number per triangle, or null when the file gave none or any entry was
        /// -1.
        /// </summary>
        public int[] materialIndex;

        //Don't need to add normals if there are no vertices occupying the same position as it wont smooth between the two.
        private bool containsVerticesOccupyingSamePosition;

        public bool castsShadows = true;
        public bool receivesShadows = true;

        public bool atLeastOneMaterialIsTransparent = false;
        /// <summary>
        /// Keyed by set id; each array has one entry per geometry material slot, in the order of
        /// geometryMatNumberByModelMatNumber.
        /// </summary>
        public Dictionary<string, Material[]> materialSetById = new Dictionary<string, Material[]>();
        /// <summary>
        /// The position in this list is the geometry's slot, and the value is the model material
        /// number that AddMaterial registered for it.
        /// </summary>
        public List<int> geometryMatNumberByModelMatNumber = new List<int>();

        public Dictionary<string, int> animOrderByName;
        /// <summary>
        /// The outer list is indexed by the animOrderByName value and the inner list by frame; each
        /// array is parallel to vertices.
        /// </summary>
        private List<List<Vector3[]>> vertexAnimations;
        /// <summary>
        /// Maps an FBX control-point index to every output vertex built from it; filled by the
        /// constructor and consumed by AddDeformer.
        /// </summary>
        private AutoDictionary<int, List<int>> indexConverter = new AutoDictionary<int, List<int>>();

        /// <summary>
        /// The path joins GAME_DATA_PATH, "Models/cache/" and the cacheId, which the constructor
        /// forms from the passed cacheId plus the geometry id.
        /// </summary>
        public static string GetCachePath(string cacheId)
        {
            return Backbone.GAME_DATA_PATH + "Models/cache/" + cacheId;
        }

        public List<List<Vector3[]>> GetVertexAnimationsForCache()
        {
            return vertexAnimations;
        }

        public void SetVertexAnimationsForCache(List<List<Vector3[]>> animations)
        {
            vertexAnimations = animations;
        }

        /// <summary>
        /// Applies rotation and then translation to the vertices and to every cached frame, then
        /// resets both to neutral, so a second call changes nothing. When rotation is identity only
        /// the translation is added, and nothing happens if both are neutral.
        /// </summary>
        public void BakeRotationAndTranslationIntoVerts()
        {
            if (rotation != Utility.quaternionIdentidy)
            {
                for (int i = 0; i < vertices.Length; i++)
                {
                    vertices[i] = rotation * vertices[i] + translation;
                }

                if (vertexAnimations != null)
                {
                    foreach (List<Vector3[]> animationSet in vertexAnimations)
                    {
                        foreach (Vector3[] frame in animationSet)
                        {
                            for (int i = 0; i < frame.Length; i++)
                            {
                                frame[i] = rotation * frame[i] + translation;
                            }
                        }
                    }
                }
                rotation = Utility.quaternionIdentidy;
                translation = new Vector3();
            }
            else if (translation != new Vector3())
            {
                for (int i = 0; i < vertices.Length; i++)
                {
                    vertices[i] = vertices[i] + translation;
                }

                if (vertexAnimations != null)
                {
                    foreach (List<Vector3[]> animationSet in vertexAnimations)
                    {
                        foreach (Vector3[] frame in animationSet)
                        {
                            for (int i = 0; i < frame.Length; i++)
                            {
                                frame[i] = frame[i] + translation;
                            }
                        }
                    }
                }
                translation = new Vector3();
            }
        }

        internal void AssignModelData(ModelData modelData)
        {
            name = modelData.name;
            translation = modelData.translation;
            rotation = modelData.rotation;
        }

        /// <summary>
        /// Appends, so call order defines slot numbers: the first call becomes slot 0.
        /// </summary>
        internal void AddMaterial(int matNumber)
        {
            geometryMatNumberByModelMatNumber.Add(matNumber);
        }

        public Geometry()
        {

        }

        /// <summary>
        /// Flattens FBX per-corner data into Unity arrays, where one vertex has exactly one
        /// position, uv and normal. Each triangle corner reuses an output vertex already built from
        /// the same control point with equal uv (and, when needsNormals, a roughly equal normal),
        /// or else adds a new one.
        /// </summary>
        public Geometry(float[] vertexFloats, float[] uvFloats, int[] oldTriangles, int[] uvIndex, float[] normalFloats, string normalMappingMode, int[] matIndex, long id, bool flipZ, string cacheId, string timeStamp, bool needsNormals, string materialMappingInformationType)
        {
            this.id = id;
            this.cacheId = cacheId + id;
            this.timeStamp = timeStamp;

            // Integer division rounds down, so a length of 7 gives 6 and throws; only multiples of
            // 3 pass.
            if (vertexFloats.Length / 3 * 3 != vertexFloats.Length)
            {
                throw new Exception("Error: array of vertex coordinates not divisible by 3.");
            }
            Vector3[] oldVertices = new Vector3[vertexFloats.Length / 3];
            for (int i = 0; i < oldVertices.Length; i++)
            {
                // Positions are mirrored on z when flipZ is set and scaled by
                // FBXModel.ScaleFactor; the normals below are mirrored but not scaled.
                oldVertices[i] = new Vector3(vertexFloats[i * 3], vertexFloats[i * 3 + 1], vertexFloats[i * 3 + 2] * (flipZ ? -1 : 1)) * FBXModel.ScaleFactor;
            }

            if (uvFloats.Length / 2 * 2 != uvFloats.Length)
            {
                throw new Exception("Error: array of uv coordinates not divisible by 2.");
            }
            Vector2[] uvArray = new Vector2[uvFloats.Length / 2];
            for (int i = 0; i < uvArray.Length; i++)
            {
                uvArray[i] = new Vector2(uvFloats[i * 2], uvFloats[i * 2 + 1]);
            }

            if (normalFloats.Length / 3 * 3 != normalFloats.Length)
            {
                throw new Exception("Error: array of normal vectors not divisible by 3.");
            }
            // ByPolygonVertex stores one normal per corner, so its count must match the index
            // array; ByVertice stores one per control point, matching the vertex count.
            if (normalMappingMode == "ByPolygonVertex")
            {
                if (normalFloats.Length / 3 != oldTriangles.Length)
                {
                    throw new Exception("Error: length of Normals array (divided by 3) not equal to length of PolygonVertexIndex array.");
                }
            }
            else if (normalMappingMode == "ByVertice")
            {
                if (normalFloats.Length != vertexFloats.Length)
                {
                    throw new Exception("Error: length of Normals array not equal to length of Vertices array.");
                }
            }
            else
            {
                throw new Exception("Error: MappingInformationType for Normal array not recognised: \"" + normalMappingMode + "\"");
            }
            Vector3[] normalArray = new Vector3[normalFloats.Length / 3];
            for (int i = 0; i < normalArray.Length; i++)
            {
                normalArray[i] = new Vector3(normalFloats[i * 3], normalFloats[i * 3 + 1], normalFloats[i * 3 + 2] * (flipZ ? -1 : 1));
            }

            //The negative integer is an edge marker. In the FBX file, it represents the edge between the last vertex in the polygon and the first vertex of the polygon.
            for (int i = 0; i < oldTriangles.Length; i++)
            {
                if (oldTriangles[i] < 0)
                {
                    // Example: -5 becomes 4.
                    oldTriangles[i] = ~(oldTriangles[i]); //On a two's compliment processor -i = ~i + 1
                    // A marker is accepted only at positions 2, 5, 8 and so on. For a quad the
                    // marker sits at index 3, and (3 + 1) % 3 is 1, so it throws.
                    if ((i + 1) % 3 != 0)
                    {
                        throw new Exception("Error: mesh not triangulated. Model: " + cacheId + ", Geometry ID: " + id);
                    }
                }
            }

            if (matIndex != null)
            {
                // AllSame gives a single material for the whole mesh, which is copied to every
                // triangle; an array of any other length, or a -1 entry, leaves materialIndex
                // null.
                if (materialMappingInformationType == "AllSame")
                {
                    materialIndex = new int[oldTriangles.Length / 3];
                    if (matIndex.Length != 1 || matIndex[0] == -1)
                    {
                        materialIndex = null;
                    }
                    else
                    {
                        for (int i = 0; i < materialIndex.Length; i++)
                        {
                            materialIndex[i] = matIndex[0];
                        }
                    }
                }
                else
                {
                    // Otherwise one entry per triangle is expected, so 4 triangles (12 indices)
                    // need 4 entries.
                    if (matIndex.Length * 3 != oldTriangles.Length)
                    {
                        throw new Exception("Error: length of materials array (multiplied by 3) not equal to length of PolygonVertexIndex array.");
                    }
                    // Keeps the caller's array itself rather than a copy.
                    materialIndex = matIndex;
                    //Material index array should be nullified if any of the materials are undefined.
                    for (int i = 0; i < materialIndex.Length; i++)
                    {
                        if (materialIndex[i] == -1)
                        {
                            materialIndex = null;
                            break;
                        }
                    }
                }
            }

            //this is a really convoluted method but it needs to be done this way to cope with Unity as well as the FBX vertex data
            List<VertexData> vertexDataList = new List<VertexData>();
            List<int> indices = new List<int>();
            // Maps a control-point index to the positions in vertexDataList already created for
            // it; the loop searches these to reuse a vertex.
            Dictionary<int, List<int>> indexToPosInVertexDataList = new Dictionary<int, List<int>>();

            // uvIndex is read with the same i as oldTriangles below, so their lengths must agree.
            if (oldTriangles.Length != uvIndex.Length)
            {
                throw new Exception("Error: length of PolygonVertexIndex array not equal to length of UVIndex array.");
            }

            for (int i = 0; i < oldTriangles.Length; i++)
            {
                int vertexIndex = oldTriangles[i];
                Vector3 vert = oldVertices[vertexIndex];
                Vector3 norm;
                if (normalMappingMode == "ByPolygonVertex")
                {
                    norm = normalArray[i];
                }
                else
                {
                    norm = normalArray[vertexIndex];
                }
                Vector2 uv = uvArray[uvIndex[i]];

                // The first use of a control point always creates a vertex and starts its lists in
                // both maps.
                if (!indexToPosInVertexDataList.ContainsKey(vertexIndex))
                {
                    vertexDataList.Add(new VertexData(vert, uv, norm));
                    int newDataPos = vertexDataList.Count - 1;
                    indices.Add(newDataPos);
                    List<int> list = new List<int>();
                    list.Add(newDataPos);
                    indexToPosInVertexDataList[vertexIndex] = list;
                    indexConverter[vertexIndex].Add(newDataPos);
                    continue;
                }

                List<int> possibleIndices = indexToPosInVertexDataList[vertexIndex];
                bool foundMatch = false;
                // Takes the first candidate that matches; HasSameData may blend that candidate's
                // normal while testing it.
                foreach (int j in possibleIndices)
                {
                    if (vertexDataList[j].HasSameData(uv, norm, needsNormals))
                    {
                        indices.Add(j);
                        foundMatch = true;
                        break;
                    }
                }

                //if no match has been found so far, create a new vertex in the dataList
                if (!foundMatch)
                {
                    vertexDataList.Add(new VertexData(vert, uv, norm));
                    int newDataPos = vertexDataList.Count - 1;
                    indices.Add(newDataPos);
                    containsVerticesOccupyingSamePosition = true;
                    indexConverter[vertexIndex].Add(newDataPos);
                }
            }

            vertices = new Vector3[vertexDataList.Count];
            uv = new Vector2[vertexDataList.Count];
            normals = new Vector3[vertexDataList.Count];
            for (int i = 0; i < vertexDataList.Count; i++)
            {
                VertexData c = vertexDataList[i];
                vertices[i] = c.pos;
                uv[i] = c.uv;
                normals[i] = c.normal;
            }
            // Mirroring z reverses winding, so the first and third indices of each triangle swap:
            // [a, b, c] becomes [c, b, a].
            if (flipZ)
            {
                triangles = new int[indices.Count];
                //Since we are looping through in triangles, flip the zs.
                for (int i = 0; i < triangles.Length; i += 3)
                {
                    triangles[i] = indices[i + 2];
                    triangles[i + 1] = indices[i + 1];
                    triangles[i + 2] = indices[i];
                }
            }
            else
            {
                triangles = indices.ToArray();
            }

            // Normals affected vertex splitting only when needsNormals was true; otherwise they
            // are discarded here, and GetNeedsNormals then reports false.
            if (!needsNormals)
            {
                normals = null;
            }
        }

        internal bool GetNeedsNormals()
        {
            return normals != null;
        }

        /// <summary>
        /// A candidate output vertex built during construction; its normal can change when later
        /// corners merge into it.
        /// </summary>
        private class VertexData
        {
            public Vector3 pos;
            public Vector2 uv;
            public Vector3 normal;

            public VertexData(Vector3 pos, Vector2 uv, Vector3 normals)
            {
                this.pos = pos;
                this.uv = uv;
                this.normal = normals;
            }

            /// <summary>
            /// UVs must match exactly. With needsNormals, a roughly equal normal counts as a match,
            /// and the stored normal is replaced by the halfway slerp between the two directions,
            /// so each later merge pulls it halfway again.
            /// </summary>
            internal bool HasSameData(Vector2 uv, Vector3 normal, bool needsNormals)
            {
                if (this.uv != uv)
                    return false;
                if (!needsNormals)
                    return true;

                if (this.normal.NormalsRoughlyEqual(normal))
                {
                    this.normal = (Quaternion.Slerp(Quaternion.LookRotation(this.normal), Quaternion.LookRotation(normal), 0.5f) * Vector3.forward).normalized;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Remaps the uvs of every triangle using material slot m into td.rect, as u * width + x
        /// and v * height + y. Example: uv (0.5, 0.5) with rect x 0.25, y 0, width 0.5, height 0.5
        /// becomes (0.5, 0.25). Does nothing without materialIndex.
        /// </summary>
        public void UpdateUVs(int m, TextureData td)
        {
            if (materialIndex == null)
            {
                return;
            }
            //Each triangle will share a texture so it doesn't matter which one we assign the uv's for as long as we make it consistent
            HashSet<int> updatedVertices = new HashSet<int>();
            // Triangle i owns triangles[3i] to triangles[3i + 2], which is why materialIndex has
            // one entry per triangle.
            for (int i = 0; i < materialIndex.Length; i++)
            {
                if (materialIndex[i] == m)
                {
                    UpdateUVInPlace(triangles[i * 3], td.rect, updatedVertices);
                    UpdateUVInPlace(triangles[i * 3 + 1], td.rect, updatedVertices);
                    UpdateUVInPlace(triangles[i * 3 + 2], td.rect, updatedVertices);
                }
            }
        }

        /// <summary>
        /// The set stops a vertex shared by several triangles from being scaled more than once
        /// within one UpdateUVs call.
        /// </summary>
        private void UpdateUVInPlace(int i, Rect rect, HashSet<int> alreadyUpdated)
        {
            if (!alreadyUpdated.Contains(i))
            {
                uv[i] = new Vector2(uv[i].x * rect.width + rect.x, uv[i].y * rect.height + rect.y);
                alreadyUpdated.Add(i);
            }
        }

        /// <summary>
        /// The loop does not stop early, so if mNumber was added more than once the last slot wins;
        /// an unknown mNumber is ignored.
        /// </summary>
        internal void AssignMaterial(string id, Material material, int mNumber)
        {
            int index = -1;
            //We might want to store a dictionary of geo mat number -> model mat number if we have a lot of geometry...
            //We need to know if it has at least one transparency for sorting order on UI
            for (int i = 0; i < geometryMatNumberByModelMatNumber.Count; i++)
            {
                if (geometryMatNumberByModelMatNumber[i] == mNumber)
                {
                    index = i;
                }
            }
            if (index == -1)
            {
                return;
            }
            Material[] mats;
            // The array is sized to the slot count at first use for this id, so slots added after
            // that point have no room in it.
            if (!materialSetById.TryGetValue(id, out mats))
            {
                materialSetById[id] = new Material[geometryMatNumberByModelMatNumber.Count];
            }
            materialSetById[id][index] = material;

            // The flag depends only on the material name containing "Transparent".
            if (material.name.Contains("Transparent"))
            {
                atLeastOneMaterialIsTransparent = true;
            }
        }

        /// <summary>
        /// When no per-triangle material data exists, named surfaces get fixed materials from the
        /// resource manager; for sand, UI shares the very array used by Standard. Then every set id
        /// gets an entry (null when none), and a set made of a single transparent material turns
        /// shadows off.
        /// </summary>
        internal void Finish()
        {
            if (materialIndex == null)
            {
                if (name == FBXModel.WaterSurface)
                {
                    materialSetById[Standard] = new Material[] { SingletonPrefab<Backbone>.instance.resourceManager.materialByName["WaterTransparentWobble"] };
                    materialSetById[UI] = new Material[] { SingletonPrefab<Backbone>.instance.resourceManager.materialByName["WaterTransparentWobbleUI"] };
                    materialSetById[UIMaskable] = new Material[] { SingletonPrefab<Backbone>.instance.resourceManager.materialByName["WaterTransparentWobbleMaskable"] };
                    receivesShadows = false;
                    castsShadows = false;
                    atLeastOneMaterialIsTransparent = true;
                }
                else if (name == FBXModel.SandSurface)
                {
                    materialSetById[Standard] = new Material[] { SingletonPrefab<Backbone>.instance.resourceManager.materialByName["Sand"] };
                    materialSetById[UI] = materialSetById[Standard];
                    materialSetById[UIMaskable] = new Material[] { SingletonPrefab<Backbone>.instance.resourceManager.materialByName["SandMaskable"] };
                    receivesShadows = true;
                    castsShadows = false;
                }
                else if (name == FBXModel.SandEdge)
                {
                    materialSetById[Standard] = new Material[] { SingletonPrefab<Backbone>.instance.resourceManager.materialByName["SandEdge"] };
                    materialSetById[UI] = materialSetById[Standard];
                    materialSetById[UIMaskable] = new Material[] { SingletonPrefab<Backbone>.instance.resourceManager.materialByName["SandEdgeMaskable"] };
                    receivesShadows = false;
                    castsShadows = false;
                }
            }


            //Replacement...
            foreach (string key in GeometrySetIds)
            {
                if (!materialSetById.ContainsKey(key))
                {
                    materialSetById[key] = null;
                }

                //These geometries cannot have any materials because they have transparency
                else if (materialSetById[key].Length == 1 && materialSetById[key][0].name.Contains("Transparent"))
                {
                    receivesShadows = false;
                    castsShadows = false;
                }
            }
        }

        /// <summary>
        /// Passes the control-point-to-vertex map so the deformer can address output vertices, then
        /// drops the map. It has to follow the constructor and come before CacheAnimations, which
        /// needs the deformer.
        /// </summary>
        internal void AddDeformer(Deformer deformer)
        {
            if (this.deformer != null)
            {
                Debug.LogError("Error: Multiple deformers assigned to the same geometry: " + id);
            }

            this.deformer = deformer;
            deformer.UpdateVertexIndexes(indexConverter);
            this.indexConverter = null;
        }

        /// <summary>
        /// Bakes vertices for every frame of every animation so later lookups need no skinning.
        /// Without a deformer nothing happens; with a deformer but no animations, deformer and
        /// animOrderByName are cleared.
        /// </summary>
        internal void CacheAnimations(Dictionary<string, int> animOrderByName, Dictionary<string, int> animationLengths)
        {
            if (deformer == null)
            {
                return;
            }

            this.animOrderByName = animOrderByName;
            deformer.CacheBindPositionAndRotations();


            Dictionary<string, int> lengthByAnimation = deformer.GetAnimations();
            if (lengthByAnimation.Count == 0)
            {
                Debug.LogWarning("FBX model {0}, geometry {1} has a deformer but no animations. Setting deformer and animOrderByName to null.".Insert(cacheId, name));
                this.deformer = null;
                this.animOrderByName = null;
                return;
            }


            //*****Hack
            //Used to manually manipulate an animation
            if (animationLengths != null)
            {
                foreach (string key in animationLengths.Keys)
                {
                    Debug.Log("Manually trimming animation {0} to length: {1}".Insert(key, animationLengths[key]));
                    lengthByAnimation[key] = animationLengths[key];
                }
            }
            //****

            //We need to store it into an list so we can request it at a specific offset
            var orderedByOriginalFile = animOrderByName.Keys.OrderBy(s => animOrderByName[s]).ToList();
            vertexAnimations = new List<List<Vector3[]>>();

            // Animations are stored in original file order, one entry per stack, and
            // GetVerticesForAnimationAndTime indexes this list by animOrderByName, so the two orders
            // need to match. A stack that moves none of this geometry's joints gets no frames.
            for (int i = 0; i < orderedByOriginalFile.Count; i++)
            {
                string name = orderedByOriginalFile[i];
                List<Vector3[]> vertsByFrame = new List<Vector3[]>();
                int length;
                if (lengthByAnimation.TryGetValue(name, out length) && length > 0)
                {
                    for (int j = 0; j < length; j++)
                    {
                        vertsByFrame.Add(CalculateVerticesForAnimationAndFrame(name, j));
                    }
                }
                vertexAnimations.Add(vertsByFrame);
            }
            // GetJointPositionsForAnimationAndTime reads the deformer, so it works only between
            // AddDeformer and this point.
            this.deformer = null;
        }

        /// <summary>
        /// Copies each array element by element through SerializableVector3's conversion to
        /// Vector3, relying on AutoDictionary indexing to create the inner dictionary.
        /// </summary>
        private AutoDictionary<string, Dictionary<int, Vector3[]>> ConvertFromSerialized(AutoDictionary<string, Dictionary<int, SerializableVector3[]>> oldDict)
        {
            AutoDictionary<string, Dictionary<int, Vector3[]>> newDict = new AutoDictionary<string, Dictionary<int, Vector3[]>>();
            foreach (string key in oldDict.Keys)
            {
                foreach (int subKey in oldDict[key].Keys)
                {
                    SerializableVector3[] oldArray = oldDict[key][subKey];
                    Vector3[] newArray = new Vector3[oldArray.Length];
                    newDict[key][subKey] = newArray;
                    for (int i = 0; i < newArray.Length; i++)
                    {
                        newArray[i] = oldArray[i];    //SerializableVector3 cast into Vector3
                    }
                }
            }
            return newDict;
        }

        /// <summary>
        /// The deformer receives the static vertices with the geometry's current rotation, its
        /// inverse and its translation, and returns the array for that frame.
        /// </summary>
        private Vector3[] CalculateVerticesForAnimationAndFrame(string currentAnimation, int frame)
        {
            Quaternion inverse = Quaternion.Inverse(rotation);
            return deformer.TransformVerticesBasedOnAnimation(vertices, currentAnimation, frame, rotation, inverse, translation);
        }

        /// <summary>
        /// Returns the static vertices when there is no animation, the time is negative, the name
        /// is unknown or it has no frames. Example: with 10 frames, time 0.5 gives frame 15, which
        /// loops to 5, or clamps to 9 with dontLoop.
        /// </summary>
        internal Vector3[] GetVerticesForAnimationAndTime(string currentAnimation, float animationTime, bool dontLoop)
        {
            if (currentAnimation == null || vertexAnimations == null)
            {
                return vertices;
            }

            if (animationTime < 0)
            {
                Debug.LogException(new Exception("Animation time is negative: {0} on geometry {1}".Insert(currentAnimation, name)));
                return vertices;
            }

            int frame = (int)(animationTime / FrameLength);

            List<Vector3[]> vertsByFrame;
            try
            {
                // An unknown name throws KeyNotFoundException from animOrderByName, which is
                // caught below.
                vertsByFrame = vertexAnimations[animOrderByName[currentAnimation]];
            }
            catch (KeyNotFoundException)
            {
                Debug.LogException(new Exception("Could not find animation name: {0} on geometry {1}".Insert(currentAnimation, name)));
                return vertices;
            }

            if (vertsByFrame.Count == 0)
            {
                Debug.LogException(new Exception("vertsByFrame.Count is zero for: {0} on geometry {1}".Insert(currentAnimation, name)));
                return vertices;
            }

            return vertsByFrame[dontLoop ? Mathf.Min(frame, vertsByFrame.Count-1) : frame % vertsByFrame.Count];
        }

        /// <summary>
        /// Equality and hashing use only name, so two entries with the same name but different
        /// lengths count as equal in sets and dictionary keys.
        /// </summary>
        public class AnimationAndLength
        {
            public string name;
            public int length;

            public override bool Equals(object obj)
            {
                AnimationAndLength o = obj as AnimationAndLength;
                if (o == null)
                {
                    return false;
                }
                return name == o.name;
            }

            public override int GetHashCode()
            {
                return name.GetHashCode();
            }
        }

        /// <summary>
        /// Duration in seconds is frames × FrameLength ÷ speed; 30 frames at speed 2 give about
        /// 0.5.
        /// </summary>
        public float GetAnimationLength(string animation, float animationSpeed)
        {
            return GetAnimationLengthInFrames(animation) * FrameLength / animationSpeed;
        }

        /// <summary>
        /// Any failure, including a missing name, is logged and reported as 1 frame.
        /// </summary>
        public int GetAnimationLengthInFrames(string animation)
        {
            try
            {
                return vertexAnimations[animOrderByName[animation]].Count;
            }
            catch (Exception)
            {
                Debug.LogException(new Exception("Error: animation does not exist, {0} for geometry {1}".Insert(animation, name)));
                return 1;
            }
        }

        /// <summary>
        /// Reads animOrderByName, which CacheAnimations assigns.
        /// </summary>
        internal bool IsAnimationExists(string id)
        {
            return animOrderByName.ContainsKey(id);
        }

        internal IEnumerable<Vector3[]> GetJointPositionsForAnimationAndTime(string animationName, int frame)
        {
            return deformer.GetJointPositionsForAnimationAndTime(animationName, frame);
        }
    }
}
