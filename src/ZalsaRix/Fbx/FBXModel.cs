/*
 * Turns the text of an ASCII FBX file into meshes, materials, textures, joints and animation data
 * for the game. LoadObjects parses the Objects section with regular expressions into private
 * dictionaries keyed by FBX object id. LoadConnections then reads the Connections section and
 * links those objects into one graph. Finish completes every geometry, puts opaque geometry ahead
 * of transparent geometry and drops every lookup table except the geometry list. The calls must
 * run in that order: connections look up ids that LoadObjects created, and anything that reads the
 * dictionaries or materialList must run before Finish.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace ZalsaRix.Fbx {
    /// <summary>
    /// Holds every object parsed from one FBX file. Only `geometries` outlives Finish; the other
    /// collections exist only while the file is being loaded and linked.
    /// </summary>
    public class FBXModel {
        /// <summary>
        /// Identifies the model in log output, in warnings and in exception messages. It is also
        /// passed to each Geometry.
        /// </summary>
        public string id;
        /// <summary>
        /// Passed on to each Geometry as a string when the geometry is built.
        /// </summary>
        public long timeStamp;
        /// <summary>
        /// Forwards to FBXImporter.Log. When a model name is given, it is passed along with the
        /// message.
        /// </summary>
        public static void Log(string s, string modelName=null) {
            FBXImporter.Log(s, modelName) ;
        }

        // Owned models
        private Dictionary<long, ModelData> modelDataById = new Dictionary<long, ModelData>();
        private Dictionary<long, JointData> jointDataById = new Dictionary<long, JointData>();
        /// <summary>
        /// Geometries in the order they were parsed. Finish reorders this list so that opaque
        /// geometry comes first, and it is the only collection kept after CleanUp.
        /// </summary>
        public List<Geometry> geometries = new List<Geometry>();
        private Dictionary<long, Geometry> geometryById = new Dictionary<long, Geometry>();
        /// <summary>
        /// Mesh names with special handling. A mesh whose name is exactly one of these stays in the
        /// list even when it has no materials. A name that only contains one of them triggers a
        /// rename hint instead.
        /// </summary>
        public static string WaterSurface = "water_surface";
        public static string SandSurface = "sand_surface";
        public static string SandEdge = "sand_edge";

        /// <summary>
        /// A material is stored both here by id and in materialList. Its position in materialList
        /// becomes the material number given to models in ConnectMaterialsToModels.
        /// </summary>
        private Dictionary<long, MaterialData> materialDataById = new Dictionary<long, MaterialData>();
        /// <summary>
        /// The order follows the Material entries in the file. If an id appears twice, the
        /// dictionary keeps only the later entry, but this list keeps both.
        /// </summary>
        public List<MaterialData> materialList = new List<MaterialData>();
        private Dictionary<long, LayeredTexture> layeredTextureById = new Dictionary<long, LayeredTexture>();
        private Dictionary<long, Texture> textureById = new Dictionary<long, Texture>();

        /// <summary>
        /// These animation and skinning tables hold the parts of the chain built in
        /// ConnectAnimations: curve to curve node, curve node to layer and to joint, layer to
        /// stack, and joint to sub deformer to deformer to geometry.
        /// </summary>
        private Dictionary<long, AnimationStack> animationStackById = new Dictionary<long, AnimationStack>();
        private Dictionary<long, AnimationLayer> animationLayerById = new Dictionary<long, AnimationLayer>();
        private Dictionary<long, AnimationCurveNode> animationCurveNodeById = new Dictionary<long, AnimationCurveNode>();
        private Dictionary<long, AnimationCurve> animationCurveById = new Dictionary<long, AnimationCurve>();
        private Dictionary<long, Deformer> deformerById = new Dictionary<long, Deformer>();
        private Dictionary<long, SubDeformer> subDeformerById = new Dictionary<long, SubDeformer>();

        public const float ScaleFactor = 0.01f;

        // Constructors
        public FBXModel(string id, long timeStamp) {
            this.id = id;
            this.timeStamp = timeStamp;
        }        

        // Reading and parsing of data.
        public void LoadObjects(string objectArrayString, string folderPath, bool flipZ) {
            // All objects are parsed and stored before any of them are linked. The Read* calls do
            // not depend on each other, but LoadConnections needs every table filled, so this must
            // run first.
            ReadModelData(objectArrayString, flipZ);
            ReadTextures(objectArrayString, folderPath);
            ReadLayeredTextures(objectArrayString);
            ReadMaterials(objectArrayString);
            ReadMeshData(objectArrayString, flipZ);
            ReadJointData(objectArrayString, flipZ);
            ReadAnimationData(objectArrayString);
        }

        /// <summary>
        /// Each Connect* method indexes the dictionaries directly. A connection that names an id
        /// LoadObjects never stored throws KeyNotFoundException; in ConnectAnimations that
        /// exception is wrapped with the model id.
        /// </summary>
        public void LoadConnections(string connectionsString, bool flipZ) {
            ConnectGeometryToModel(connectionsString);
            ConnectTextureToMaterial(connectionsString);
            ConnectMaterialsToModels(connectionsString);
            ConnectAnimations(connectionsString, flipZ);
        }

        // Public member functions
        public void UpdateTextureAndUvs(MaterialData md, TextureData td) {
            // Every model gets the chance to update coordinates for the given material and texture
            // pair. This relies on modelDataById, so it must be called before Finish.
            foreach (ModelData md2 in modelDataById.Values) {
                md2.UpdateTextureCoordsAndUvs(md, td);
            }
        }

        /// <summary>
        /// Each geometry completes itself first, then the list is reordered. CleanUp comes last, so
        /// after this call only `geometries` is usable and any method that reads the dictionaries
        /// or materialList will find them null.
        /// </summary>
        public void Finish() {
            foreach (Geometry g in geometries) {
                g.Finish();
            }
            ReorderGeometriesOpaqueFirst();
            CleanUp();
        }

        /// <summary>
        /// Builds a map from animation stack name to the stack's position in the file, then hands
        /// it with the given lengths to each model. This must run before Finish, because CleanUp
        /// nulls both tables it reads.
        /// </summary>
        public void CacheAnimations(Dictionary<string, int> animationLengths) {
            // We need to reorder by order
            Dictionary<string, int> animaionOrderAnimationStackByName = new Dictionary<string, int>();
            foreach (AnimationStack animationStack in animationStackById.Values) {
                // If two stacks share a name, the one stored later in the dictionary replaces the
                // earlier one's order.
                animaionOrderAnimationStackByName[animationStack.name] = animationStack.orderInFile;
            }
            foreach (ModelData modelData in modelDataById.Values) {
                modelData.CacheAnimations(animaionOrderAnimationStackByName, animationLengths);
            }
        }

        // Not public
        internal void BakeRotationAndTranslationIntoVerts() {
            // Each geometry applies the step itself; no state in this class changes.
            foreach (Geometry geometry in geometries) {
                geometry.BakeRotationAndTranslationIntoVerts();
            }
        }

        /// <summary>
        /// Geometries with no material mapping are removed and a warning is logged for each one.
        /// The loop walks a copy of the list because it calls geometries.Remove while iterating.
        /// </summary>
        internal void IgnoreGeometryWithoutMaterials(ModInfo modInfo) {
            List<Geometry> oldGeometries = new List<Geometry>(geometries);
            foreach (Geometry g in oldGeometries) {
                // A null mapping and an empty mapping both count as "no materials".
                if (g.geometryMatNumberByModelMatNumber == null || g.geometryMatNumberByModelMatNumber.Count == 0) {
                    // Geometries named exactly like a special surface are kept without materials.
                    // Every other unmapped geometry is removed below.
                    if (g.name != WaterSurface && g.name != SandEdge && g.name != SandSurface) {
                        geometries.Remove(g);
                        // The checks run in the order water, sand edge, sand surface. A name
                        // containing several keywords gets only the first matching hint. For
                        // example, "water_surface_sand_edge" gets the water hint.
                        if (g.name.Contains(WaterSurface)) {
                            Debug.LogWarning("Mod: {1}, FbxModel: {0}, Mesh: {2}. To auto-assign water material, rename mesh to '{3}'.".Insert(id, modInfo == null ? "Vanilla" : modInfo.folderName, g.name, WaterSurface));
                            // Mod load warnings are recorded only for mods that are not official
                            // content. Vanilla models (null modInfo) and official mods get only
                            // the console warning.
                            if (modInfo != null && !modInfo.officialContent) {
                                modInfo.AddLoadWarning("FbxModel: {0}, Mesh: {1}.\nTo auto-assign water material, rename mesh to '{2}'.".Insert(id, g.name, WaterSurface));
                            }
                        }
                        else if (g.name.Contains(SandEdge)) {
                            Debug.LogWarning("Mod: {1}, FbxModel: {0}, Mesh: {2}. To auto-assign sand edge material, rename mesh to '{3}'.".Insert(id, modInfo == null ? "Vanilla" : modInfo.folderName, g.name, SandEdge));
                            if (modInfo != null && !modInfo.officialContent) {
                                modInfo.AddLoadWarning("FbxModel: {0}, Mesh: {1}.\nTo auto-assign sand edge material, rename mesh to '{2}'.".Insert(id, g.name, SandEdge));
                            }
                        }
                        else if (g.name.Contains(SandSurface)) {
                            Debug.LogWarning("Mod: {1}, FbxModel: {0}, Mesh: {2}. To auto-assign sand surface material, rename mesh to '{3}'.".Insert(id, modInfo == null ? "Vanilla" : modInfo.folderName, g.name, SandSurface));
                            if (modInfo != null && !modInfo.officialContent) {
                                modInfo.AddLoadWarning("FbxModel: {0}, Mesh: {1}.\nTo auto-assign sand surface material, rename mesh to '{2}'.".Insert(id, g.name, SandSurface));
                            }
                        }
                        else {
                            // The name contains none of the keywords, so the geometry is simply
                            // reported as having no materials.
                            Debug.LogWarning("Mod: {1}, FbxModel: {0}, Mesh: {2}. 0 materials assigned to mesh, ignoring.".Insert(id, modInfo == null ? "Vanilla" : modInfo.folderName, g.name));
                            if (modInfo != null && !modInfo.officialContent) {
                                modInfo.AddLoadWarning("FbxModel: {0}, Mesh: {1}.\n0 materials assigned to a mesh, ignoring.".Insert(id, g.name));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A stable partition of the list. Opaque geometries keep their relative order and come
        /// first, then transparent ones in their original order. For example, [A transparent, B
        /// opaque, C transparent] becomes [B, A, C].
        /// </summary>
        internal void ReorderGeometriesOpaqueFirst() {
            List<Geometry> newGeometries = new List<Geometry>();
            foreach (Geometry g in geometries) {
                if (!g.atLeastOneMaterialIsTransparent) {
                    newGeometries.Add(g);
                }
            }
            foreach (Geometry g in geometries) {
                if (g.atLeastOneMaterialIsTransparent) {
                    newGeometries.Add(g);
                }
            }
            // Replaces the list reference instead of editing it in place. Any caller holding the
            // old list keeps the old order.
            geometries = newGeometries;
        }

        /// <summary>
        /// Passes the Unity material and its number to every geometry along with the set id.
        /// </summary>
        internal void AssignFinalMaterial(string setId, Material material, MaterialData materialData, int mNumber) {
            foreach (Geometry g in geometries) {
                g.AssignMaterial(setId, material, mNumber);
            }
        }

        /// <summary>
        /// Builds a text dump of all geometry arrays and all materials. The geometry and material
        /// counts are printed as passed in, not counted here. It reads materialList, so it must be
        /// called before Finish.
        /// </summary>
        internal string ToOutput(int nGeometries, int nMaterials) {
            string output = id + "\n";
            output += "nGeometries: " + nGeometries + "\n";
            output += "nMaterials: " + nMaterials + "\n";

            foreach (Geometry g in geometries) {
                output += "name = " + g.name + "\n";
                output += "vertices.Length = " + g.vertices.Length + "\n";
                // The "R" format writes floats in round-trip form, so the dump keeps full
                // precision.
                output += "vertices = " + g.vertices.PrintArray(v => v.ToString("R")) + "\n";
                output += "uv.Length = " + g.uv.Length + "\n";
                output += "uv = " + g.uv.PrintArray(v => v.ToString("R")) + "\n";
                // Normals and material indices may be null on a geometry, so their sections are
                // written only when present.
                if (g.normals != null) {
                    output += string.Concat("normals.Length = ", g.normals.Length, "\n");
                    output += "normals = " + g.normals.PrintArray(v => v.ToString("R")) + "\n";
                }
                output += "triangles.Length = " + g.triangles.Length + "\n";
                output += "triangles = " + g.triangles.PrintArray() + "\n";
                if (g.materialIndex != null) {
                    output += string.Concat("materialIndex.Length = ", g.materialIndex.Length, "\n");
                    output += "materialIndex = " + g.materialIndex.PrintArray() + "\n";
                }
                // Animation data is not dumped; only whether the geometry has any is written.
                if (g.animOrderByName != null) {
                    output += "Animations would follow\n";
                }
                else {
                    output += "No animations\n";
                }
            }

            int mNumber = 0;
            // Materials are numbered by their position in materialList. This matches the number
            // ConnectMaterialsToModels passes to models.
            foreach (MaterialData md in materialList) {
                output += "\nmaterial number " + mNumber + "\n";
                output += "unshaded = " + md.unshaded + "\n";
                output += "color = " + md.color + "\n";
                output += "emissive = " + md.emissive + "\n";
                output += "diffuseHasAlpha = " + md.diffuseHasAlpha + "\n";
                output += "unshaded = " + md.unshaded + "\n";
                foreach (KeyValuePair<string, Texture> kvp in md.textureKey.textureByType) {
                    output += kvp.Key + " : " + kvp.Value.path + ", hasAlpha = " + kvp.Value.hasAlpha + "\n";
                }
                mNumber++;
            }

            return output;
        }

        /// <summary>
        /// Drops every lookup table and the material list so they can be collected once loading
        /// ends. Only `geometries` survives, so any later call that touches these fields fails.
        /// </summary>
        private void CleanUp() {
            modelDataById = null;
            jointDataById = null;
            geometryById = null;
            materialDataById = null;
            materialList = null;
            layeredTextureById = null;
            textureById = null;

            animationStackById = null;
            animationLayerById = null;
            animationCurveNodeById = null;
            animationCurveById = null;
            deformerById = null;
            subDeformerById = null;
        }

        // Distinct parts of an FBX file
        private void ReadModelData(string objectArrayString, bool flipZ) {
            // Each match is a Model block of type "Mesh": group 1 is the id, group 2 the name, and
            // groups 3 and 4 the rest of the Lcl Translation and Lcl Rotation lines. Both property
            // groups are optional. When a property is missing, ConvertToVector3 receives an empty
            // string and returns Vector3.zero.
            MatchCollection collection = Regex.Matches(objectArrayString, @"}
	Model: (\d*), ""Model::(.*)"", ""Mesh"" (?:[^}]*?""Lcl Translation"", ""Lcl Translation"", """", ""A\+?"",(.*))?(?:[^}]*""Lcl Rotation"", ""Lcl Rotation"", """", ""A\+?"",(.*))?");
            for (int j = 0; j < collection.Count; j++) {
                Log("Adding model " + long.Parse(collection[j].Groups[1].Value));
                // A repeated id overwrites the earlier ModelData.
                modelDataById[long.Parse(collection[j].Groups[1].Value)] = new ModelData(collection[j].Groups[2].Value, ConvertToVector3(collection[j].Groups[3].Value), ConvertToVector3(collection[j].Groups[4].Value), flipZ);
            }
        }

        /// <summary>
        /// Group 1 is the texture id, group 2 the RelativeFilename, and group 3 the
        /// Texture_Alpha_Source value. A texture block without a Texture_Alpha_Source line after
        /// its file name is not matched.
        /// </summary>
        private void ReadTextures(string objectArrayString, string folderPath) {
            MatchCollection collection = Regex.Matches(objectArrayString, @"}
	Texture: (\d*), ""[^""]*"", """" {
[\s\S]*?RelativeFilename: ""([^""]*)""[\s\S]*?Texture_Alpha_Source: ""([^""]*)""");
            if (collection.Count == 0) {
                Log("No textures in this model.", id);
                return;
            }
            for (int i = 0; i < collection.Count; i++) {
                // Only the exact value "Alpha_Black" marks the texture as having alpha.
                bool hasAlpha = (collection[i].Groups[3].Value == "Alpha_Black");
                // The directory part of the stored path is discarded, so the file is looked up
                // directly in folderPath. For example, "maps\\wood.png" becomes folderPath +
                // "wood.png". folderPath is concatenated without a separator, so it must end with
                // one.
                string[] relativeFilename = collection[i].Groups[2].Value.Split('/', '\\');
                string justFilename = relativeFilename[relativeFilename.Length - 1];
                string path = folderPath + justFilename;
                Log("Adding texture " + long.Parse(collection[i].Groups[1].Value) + ", " + path + ", alpha? = " + hasAlpha, id);
                CreateNewTexture(long.Parse(collection[i].Groups[1].Value), path, hasAlpha);
            }
        }

        /// <summary>
        /// A repeated id replaces the earlier Texture.
        /// </summary>
        private void CreateNewTexture(long id, string path, bool hasAlpha) {
            textureById[id] = new Texture(path, hasAlpha);
        }

        private void ReadLayeredTextures(string objectArrayString) {
            // Only the id is read. Each layered texture starts empty and is filled with textures
            // in ConnectTextureToMaterial.
            MatchCollection collection = Regex.Matches(objectArrayString, @"LayeredTexture: (\d*)[\s\S]*?}");

            if (collection.Count == 0) {
                Log("No layered textures in this model.");
                return;
            }
            for (int i = 0; i < collection.Count; i++) {
                Log("Adding layered texture " + long.Parse(collection[i].Groups[1].Value));
                layeredTextureById[long.Parse(collection[i].Groups[1].Value)] = new LayeredTexture();
            }
        }

        private void ReadMaterials(string objectArrayString) {
            // Group 1 is the id, group 2 the name, and groups 3 and 4 the rest of the Emissive and
            // Diffuse property lines. Emissive must come before Diffuse in the block for a match,
            // and each line must hold exactly three numbers, or ConvertToColor throws.
            MatchCollection collection = Regex.Matches(objectArrayString, @"Material: (\d*), ""Material::([^""]*)"", ""[\s\S]*?""Emissive"", ""Vector3D"", ""Vector"", """",(.*)[\s\S]*?""Diffuse"", ""Vector3D"", ""Vector"", """",(.*)");
            if (collection.Count == 0) {
                // Unlike the texture readers, this one does not return early. The loop below
                // simply runs zero times.
                Log("No materials in this model.");
            }
            for (int i = 0; i < collection.Count; i++) {
                Log("Adding material " + long.Parse(collection[i].Groups[1].Value) + ", name = " + collection[i].Groups[2].Value + ", emissive: " + collection[i].Groups[3].Value + ", diffuse: " + collection[i].Groups[4].Value);
                MaterialData md = new MaterialData(collection[i].Groups[2].Value, ConvertToColor(collection[i].Groups[3].Value), ConvertToColor(collection[i].Groups[4].Value));
                materialDataById[long.Parse(collection[i].Groups[1].Value)] = md;
                materialList.Add(md);
            }
        }


        /// <summary>
        /// The five arrays are found by separate searches over the whole Objects text and paired by
        /// match index. The k-th vertex array is combined with the k-th index, normal, UV and
        /// UV-index array. This only holds if every geometry carries each array once and in the
        /// same order, which is why differing counts throw below.
        /// </summary>
        private void ReadMeshData(string objectArrayString, bool flipZ) {
            MatchCollection vertexMatches = Regex.Matches(objectArrayString, @"Geometry: (\d*)[\s\S]*?Vertices:.*{[^}]*a:([^}]*)");
            MatchCollection indicesMatches = Regex.Matches(objectArrayString, @"PolygonVertexIndex:.*{[^}]*a:([^}]*)");
            MatchCollection normalMatches = Regex.Matches(objectArrayString, @"LayerElementNormal.*{[\s\S]*?MappingInformationType: ""(.*)""[\s\S]*?Normals:.*{[^}]*a:([^}]*)");
            // The leading [^t] character stops the search from matching a "UV:" that directly
            // follows a "t".
            MatchCollection uvMatches = Regex.Matches(objectArrayString, @"[^t]UV:.*{[^}]*a:([^}]*)");
            // Group 1 is the UVIndex array. The optional part reads the LayerElementMaterial that
            // follows it: group 2 is its mapping type and group 3 its Materials array. When that
            // part is absent, the groups are empty and ConvertToInts returns null.
            MatchCollection uvIndexMatches = Regex.Matches(objectArrayString, @"UVIndex:.*{[^}]*a:([^}]*)}\s*}\s*Layer(?:ElementMaterial:[\s\S]*?MappingInformationType: ""([^""]*)""[\s\S]*?Materials.*{[^}]*a:([^}]*)})?");

            Log("vertexArrays.Count = " + vertexMatches.Count);
            // Each missing array type aborts the whole load with an exception rather than skipping
            // one geometry.
            if (vertexMatches.Count == 0) {
                throw new Exception("Error: could not find vertex array");
            }
            Log("trianglesArrays.Count = " + indicesMatches.Count);
            if (indicesMatches.Count == 0) {
                throw new Exception("Error: could not find indices array");
            }
            Log("normalsArrays.Count = " + normalMatches.Count);
            if (normalMatches.Count == 0) {
                throw new Exception("Error: could not find Normals array");
            }
            Log("uvArrays.Count = " + uvMatches.Count);
            if (uvMatches.Count == 0) {
                throw new Exception("Error: could not find UV array");
            }
            Log("uvIndexAndMaterialsArrays.Count = " + uvIndexMatches.Count);
            if (uvIndexMatches.Count == 0) {
                throw new Exception("Error: could not find UV index array");
            }

            if (vertexMatches.Count != indicesMatches.Count ||
                vertexMatches.Count != normalMatches.Count ||
                vertexMatches.Count != uvMatches.Count ||
                vertexMatches.Count != uvIndexMatches.Count) {
                throw new Exception("Error in {0}: different number of arrays (vertices, indices, uvs, uv indices or materials) found in FBX file".Insert(id));
            }

            for (int k = 0; k < vertexMatches.Count; k++) {
                Log("Adding geometry " + long.Parse(vertexMatches[k].Groups[1].Value));
                Geometry geometry = new Geometry(
                    ConvertToFloats(vertexMatches[k].Groups[2].Value),
                    ConvertToFloats(uvMatches[k].Groups[1].Value),
                    ConvertToInts(indicesMatches[k].Groups[1].Value),
                    ConvertToInts(uvIndexMatches[k].Groups[1].Value),
                    ConvertToFloats(normalMatches[k].Groups[2].Value),
                    normalMatches[k].Groups[1].Value,
                    ConvertToInts(uvIndexMatches[k].Groups[3].Value),
                    long.Parse(vertexMatches[k].Groups[1].Value), flipZ,
                    id, timeStamp.ToString(),
                    !objectArrayString.Contains("unshaded_") || objectArrayString.Contains("guest") || objectArrayString.Contains("OVERRIDE:INCLUDE_NORMALS"),
                    uvIndexMatches[k].Groups[2].Value);
                // The same Geometry object goes into both collections, so later connections made
                // by id affect the instance in `geometries`.
                geometryById[long.Parse(vertexMatches[k].Groups[1].Value)] = geometry;
                geometries.Add(geometry);
            }
        }

        private void ReadJointData(string objectArrayString, bool flipZ) {
            // Same layout as ReadModelData, but it matches Model blocks of type LimbNode or Null,
            // which become joints. The character before "Model:" must not be 'g'. Missing
            // translation or rotation again become Vector3.zero.
            MatchCollection collection = Regex.Matches(objectArrayString, @"[^g]Model: (\d*), ""Model::(.*)"", ""(?:LimbNode|Null)""(?:[^}]*?""Lcl Translation"", ""Lcl Translation"", """", ""A\+?"",(.*))?(?:[^}]*""Lcl Rotation"", ""Lcl Rotation"", """", ""A\+?"",(.*))?");
            for (int j = 0; j < collection.Count; j++) {
                Log("Adding joint " + long.Parse(collection[j].Groups[1].Value));
                jointDataById[long.Parse(collection[j].Groups[1].Value)] = new JointData(collection[j].Groups[2].Value, ConvertToVector3(collection[j].Groups[3].Value), ConvertToVector3(collection[j].Groups[4].Value));
            }
        }

        /// <summary>
        /// Each object type is parsed by its own search and stored by id. They are linked only
        /// later, in ConnectAnimations.
        /// </summary>
        private void ReadAnimationData(string objectArrayString) {
            MatchCollection animationStackCollection = Regex.Matches(objectArrayString, @"AnimationStack: (\d*), ""AnimStack::(.*?)""[\s\S]*?}");
            for (int j = 0; j < animationStackCollection.Count; j++) {
                Log("Adding animation stack " + long.Parse(animationStackCollection[j].Groups[1].Value));
                // The second argument is the stack's position among the AnimationStack matches.
                // CacheAnimations later uses it as the animation order.
                animationStackById[long.Parse(animationStackCollection[j].Groups[1].Value)] = new AnimationStack(animationStackCollection[j].Groups[2].Value, j);
            }
            MatchCollection animationLayerCollection = Regex.Matches(objectArrayString, @"AnimationLayer: (\d*)[\s\S]*?}");
            for (int j = 0; j < animationLayerCollection.Count; j++) {
                Log("Adding animation layer " + long.Parse(animationLayerCollection[j].Groups[1].Value));
                animationLayerById[long.Parse(animationLayerCollection[j].Groups[1].Value)] = new AnimationLayer();
            }
            MatchCollection animationCurveNodeCollection = Regex.Matches(objectArrayString, @"AnimationCurveNode: (\d*)[\s\S]*?}");
            for (int j = 0; j < animationCurveNodeCollection.Count; j++) {
                Log("Adding animation curve node " + long.Parse(animationCurveNodeCollection[j].Groups[1].Value));
                animationCurveNodeById[long.Parse(animationCurveNodeCollection[j].Groups[1].Value)] = new AnimationCurveNode();
            }
            // This pattern needs a tab before "AnimationCurve:", so "AnimationCurveNode:" entries
            // are not matched. Group 2 is the KeyTime array, read as longs, and group 3 is the
            // KeyValueFloat array.
            MatchCollection animationCurveCollection = Regex.Matches(objectArrayString, @"	AnimationCurve: (\d*), ""[^""]*"", """" {
[\s\S]*?KeyTime:[^{]*{[^a]*a:([^}]*)[\s\S]*?KeyValueFloat:[^{]*{[^a]*a:([^}]*)");
            for (int j = 0; j < animationCurveCollection.Count; j++) {
                Log("Adding animation curve " + long.Parse(animationCurveCollection[j].Groups[1].Value));
                animationCurveById[long.Parse(animationCurveCollection[j].Groups[1].Value)] = new AnimationCurve(ConvertToLongs(animationCurveCollection[j].Groups[2].Value), ConvertToFloats(animationCurveCollection[j].Groups[3].Value));
            }
            // This pattern also matches SubDeformer blocks, because their header starts with
            // "Deformer:" and the text after "Deformer::" is unrestricted. Those ids are therefore
            // also stored here as plain deformers.
            MatchCollection deformerCollection = Regex.Matches(objectArrayString, @"Deformer: (\d*), ""Deformer::[\s\S]*?}");
            for (int j = 0; j < deformerCollection.Count; j++) {
                Log("Adding deformer " + long.Parse(deformerCollection[j].Groups[1].Value));
                deformerById[long.Parse(deformerCollection[j].Groups[1].Value)] = new Deformer();
            }
            // Indexes and Weights are optional, and a sub deformer without them gets null arrays.
            // Groups 4 and 5 are the Transform and TransformLink matrices, which every match must
            // have.
            MatchCollection subDeformerCollection = Regex.Matches(objectArrayString, @"	Deformer: (\d*), ""SubDeformer::[\s\S]*?(?:Indexes:[^{]*{[^a]*a:([^}]*)[\s\S]*?Weights:[^{]*{[^a]*a:([^}]*)[\s\S]*?)?Transform:.*{[^a]*a:([^}]*)[\s\S]*?TransformLink:.*{[^a]*a:([^}]*)");
            for (int j = 0; j < subDeformerCollection.Count; j++) {
                Log("Adding subdeformer " + long.Parse(subDeformerCollection[j].Groups[1].Value));
                subDeformerById[long.Parse(subDeformerCollection[j].Groups[1].Value)] = new SubDeformer(
                    ConvertToInts(subDeformerCollection[j].Groups[2].Value),
                    ConvertToFloats(subDeformerCollection[j].Groups[3].Value),
                    ConvertToFloats(subDeformerCollection[j].Groups[4].Value),
                    ConvertToFloats(subDeformerCollection[j].Groups[5].Value));
            }
        }

        // Connect objects together
        private void ConnectGeometryToModel(string connectionsString) {
            // Matches a connection comment line naming a Geometry, followed by its "OO" line.
            // Group 1 is the child (geometry) id and group 2 the parent (model) id.
            MatchCollection collection = Regex.Matches(connectionsString, @";Geometry::.*
.*C: ""OO"",(\d*),(\d*)");
            if (collection.Count == 0) {
                Log("No model to mesh connections in this model.");
                return;
            }
            for (int j = 0; j < collection.Count; j++) {
                Log("Assigning geometry " + long.Parse(collection[j].Groups[1].Value) + " to model " + long.Parse(collection[j].Groups[2].Value));
                // If either id is not stored, the dictionary lookup throws KeyNotFoundException,
                // which ends the load.
                modelDataById[long.Parse(collection[j].Groups[2].Value)].AssignGeometry(geometryById[long.Parse(collection[j].Groups[1].Value)]);
            }
        }

        /// <summary>
        /// Links textures in three passes. Textures go into layered textures, then layered textures
        /// onto named material properties, then plain textures directly onto material properties.
        /// Empty passes are only logged, so later passes still run.
        /// </summary>
        private void ConnectTextureToMaterial(string connectionsString) {
            MatchCollection collection = Regex.Matches(connectionsString, @";Texture::.*
.*C: ""OO"",(\d*),(\d*)");
            if (collection.Count == 0) {
                Log("No texture to layered texture connections in this model.", id);
            }
            for (int i = 0; i < collection.Count; i++) {
                // Group 1 is the texture id and group 2 the layered texture id. Any "OO" texture
                // connection whose parent is not a layered texture throws here.
                layeredTextureById[long.Parse(collection[i].Groups[2].Value)].SetTexture(textureById[long.Parse(collection[i].Groups[1].Value)]);
            }

            MatchCollection collection2 = Regex.Matches(connectionsString, @";LayeredTexture::.*
.*C: ""OP"",(\d*),(\d*), ""(.*)""");
            if (collection2.Count == 0) {
                Log("No layered texture to material connections in this model.", id);
            }
            for (int i = 0; i < collection2.Count; i++) {
                materialDataById[long.Parse(collection2[i].Groups[2].Value)].SetLayeredTexture(layeredTextureById[long.Parse(collection2[i].Groups[1].Value)], collection2[i].Groups[3].Value);
                Log("Assigning layeredTexture to material", id);
            }

            MatchCollection collection3 = Regex.Matches(connectionsString, @";Texture::.*
.*C: ""OP"",(\d*),(\d*), ""(.*)""");
            if (collection3.Count == 0) {
                Log("No texture to material connections in this model.", id);
            }

            for (int i = 0; i < collection3.Count; i++) {
                materialDataById[long.Parse(collection3[i].Groups[2].Value)].SetTexture(textureById[long.Parse(collection3[i].Groups[1].Value)], collection3[i].Groups[3].Value);
                Log("Assigning texture {0} to material {1}".Insert(long.Parse(collection3[i].Groups[1].Value), long.Parse(collection3[i].Groups[2].Value)), id);
            }
        }

        /// <summary>
        /// Adds each connected material to its model along with the material's position in
        /// materialList. That position is the number ToOutput prints.
        /// </summary>
        private void ConnectMaterialsToModels(string connectionsString) {
            MatchCollection collection = Regex.Matches(connectionsString, @";Material::.*
.*C: ""OO"",(\d*),(\d*)");
            if (collection.Count == 0) {
                Log("No material connections in this model.");
                return;
            }
            for (int j = 0; j < collection.Count; j++) {
                MaterialData md = materialDataById[long.Parse(collection[j].Groups[1].Value)];
                modelDataById[long.Parse(collection[j].Groups[2].Value)].AddMaterial(md, materialList.IndexOf(md));
            }
        }

        /// <summary>
        /// Links the animation and skinning graph in a fixed order. Each stage returns early when
        /// it finds no matches, which also skips every later stage; for example, a file with no
        /// animation curves gets no deformer or joint hierarchy links either. Any failure is
        /// rethrown with the model id and the original exception as its inner exception.
        /// </summary>
        public void ConnectAnimations(string connectionsString, bool flipZ) {
            try {
                MatchCollection animationCurveNodeToAnimationCurveCollection = Regex.Matches(connectionsString, @";AnimCurve::.*
.*C: ""OP"",(\d*),(\d*), ""(.*)""");
                if (animationCurveNodeToAnimationCurveCollection.Count == 0) {
                    Log("No animation curve connections in this model.");
                    return;
                }
                for (int j = 0; j < animationCurveNodeToAnimationCurveCollection.Count; j++) {
                    Log("Connecting animation curve " + long.Parse(animationCurveNodeToAnimationCurveCollection[j].Groups[1].Value) + " to animation curve node " + long.Parse(animationCurveNodeToAnimationCurveCollection[j].Groups[2].Value) + ".");
                    // Group 3 is the property name on the connection. ConvertToAxis turns it into
                    // the axis the curve drives.
                    animationCurveNodeById[long.Parse(animationCurveNodeToAnimationCurveCollection[j].Groups[2].Value)].AddAnimationCurve(animationCurveById[long.Parse(animationCurveNodeToAnimationCurveCollection[j].Groups[1].Value)], AnimationCurveNode.ConvertToAxis(animationCurveNodeToAnimationCurveCollection[j].Groups[3].Value));
                }

                // Both names must appear on the comment line, so curve nodes connected to anything
                // other than a layer are not matched here.
                MatchCollection animationCurveNodeToAnimationLayerCollection = Regex.Matches(connectionsString, @";AnimCurveNode::.*AnimLayer::.*\n.*C: ""OO"",(\d*),(\d*)");
                if (animationCurveNodeToAnimationLayerCollection.Count == 0) {
                    Log("No animation curve to animation layer connections in this model.");
                    return;
                }
                for (int j = 0; j < animationCurveNodeToAnimationLayerCollection.Count; j++) {
                    Log("Connecting animation curve node " + long.Parse(animationCurveNodeToAnimationLayerCollection[j].Groups[1].Value) + " to animation layer " + long.Parse(animationCurveNodeToAnimationLayerCollection[j].Groups[2].Value) + ".");
                    animationCurveNodeById[long.Parse(animationCurveNodeToAnimationLayerCollection[j].Groups[1].Value)].AssignAnimationLayer(animationLayerById[long.Parse(animationCurveNodeToAnimationLayerCollection[j].Groups[2].Value)]);
                }

                MatchCollection animationLayerToAnimationStackCollection = Regex.Matches(connectionsString, @";AnimLayer::.*AnimStack::.*\n.*C: ""OO"",(\d*),(\d*)");
                if (animationLayerToAnimationStackCollection.Count == 0) {
                    Log("No animation layer to animation stack connections in this model.");
                    return;
                }
                for (int j = 0; j < animationLayerToAnimationStackCollection.Count; j++) {
                    Log("Connecting animation layer " + long.Parse(animationLayerToAnimationStackCollection[j].Groups[1].Value) + " to animation stack " + long.Parse(animationLayerToAnimationStackCollection[j].Groups[2].Value) + ".");
                    animationLayerById[long.Parse(animationLayerToAnimationStackCollection[j].Groups[1].Value)].AssignAnimationStack(animationStackById[long.Parse(animationLayerToAnimationStackCollection[j].Groups[2].Value)]);
                }

                // Matches every "OP" connection from a curve node. The target in group 2 is
                // expected to be a joint, and group 3 names the animated property.
                MatchCollection animationCurveNodeToJointCollection = Regex.Matches(connectionsString, @";AnimCurveNode::.*\n.*C: ""OP"",(\d*),(\d*), ""(.*)""");
                if (animationCurveNodeToJointCollection.Count == 0) {
                    Log("No animation curve node connection in this model.");
                    return;
                }
                for (int j = 0; j < animationCurveNodeToJointCollection.Count; j++) {
                    Log("Connecting animation curve node " + long.Parse(animationCurveNodeToJointCollection[j].Groups[1].Value) + " to joint " + long.Parse(animationCurveNodeToJointCollection[j].Groups[2].Value) + ".");
                    long jointId = long.Parse(animationCurveNodeToJointCollection[j].Groups[2].Value);
                    JointData jointData;
                    // A target that is a mesh model instead of a joint is logged and skipped. Any
                    // other unknown target stops the load.
                    try {
                        jointData = jointDataById[jointId];
                    }
                    catch (KeyNotFoundException) {
                        if (modelDataById.ContainsKey(jointId)) {
                            Debug.LogWarning("Error: Animation curve node is trying to attach to \"Model Mesh\" with id: {0}. Ignoring.".Insert(jointId));
                            continue;
                        }
                        else {
                            throw new Exception("Error: Could not attach animation curve node to joint data because no joint data exists with id: {0}".Insert(jointId));
                        }
                    }
                    AnimationCurveNode.Type type = AnimationCurveNode.ConvertToType(animationCurveNodeToJointCollection[j].Groups[3].Value);
                    // Curve nodes whose property maps to Ignore are dropped without being
                    // attached.
                    if (type != AnimationCurveNode.Type.Ignore) {
                        AnimationCurveNode animationCurveNode = animationCurveNodeById[long.Parse(animationCurveNodeToJointCollection[j].Groups[1].Value)];
                        jointData.AddAnimationCurveNode(animationCurveNode, type, flipZ);
                    }
                }

                // Group 1 is the joint (a Model) id and group 2 the sub deformer id. Unlike the
                // joint-to-joint pass, an unknown joint id throws here.
                MatchCollection jointToSubDeformerCollection = Regex.Matches(connectionsString, @";Model::.*SubDeformer::.*\n.*C: ""OO"",(\d*),(\d*)");
                if (jointToSubDeformerCollection.Count == 0) {
                    Log("No joint to sub deformer connections in this model.");
                    return;
                }
                for (int j = 0; j < jointToSubDeformerCollection.Count; j++) {
                    Log("Connecting joint " + long.Parse(jointToSubDeformerCollection[j].Groups[1].Value) + " to sub deformer " + long.Parse(jointToSubDeformerCollection[j].Groups[2].Value) + ".");
                    subDeformerById[long.Parse(jointToSubDeformerCollection[j].Groups[2].Value)].AssignJoint(jointDataById[long.Parse(jointToSubDeformerCollection[j].Groups[1].Value)], flipZ);
                }

                MatchCollection subDeformerToDeformerCollection = Regex.Matches(connectionsString, @";SubDeformer::.*Deformer::.*\n.*C: ""OO"",(\d*),(\d*)");
                if (subDeformerToDeformerCollection.Count == 0) {
                    Log("No sub deformer to deformer connections in this model.");
                    return;
                }
                for (int j = 0; j < subDeformerToDeformerCollection.Count; j++) {
                    Log("Connecting sub deformer " + long.Parse(subDeformerToDeformerCollection[j].Groups[1].Value) + " to deformer " + long.Parse(subDeformerToDeformerCollection[j].Groups[2].Value) + ".");
                    deformerById[long.Parse(subDeformerToDeformerCollection[j].Groups[2].Value)].AddSubDeformer(subDeformerById[long.Parse(subDeformerToDeformerCollection[j].Groups[1].Value)]);
                }

                MatchCollection deformerToGeometryCollection = Regex.Matches(connectionsString, @";Deformer::.*Geometry::.*\n.*C: ""OO"",(\d*),(\d*)");
                if (deformerToGeometryCollection.Count == 0) {
                    Log("No deformer to geometry connections in this model.");
                    return;
                }
                for (int j = 0; j < deformerToGeometryCollection.Count; j++) {
                    Log("Connecting deformer " + long.Parse(deformerToGeometryCollection[j].Groups[1].Value) + " to geometry " + long.Parse(deformerToGeometryCollection[j].Groups[2].Value) + ".");
                    geometryById[long.Parse(deformerToGeometryCollection[j].Groups[2].Value)].AddDeformer(deformerById[long.Parse(deformerToGeometryCollection[j].Groups[1].Value)]);
                }

                // Both ends are Model entries. Only pairs where parent (group 2) and child (group
                // 1) are both joints are linked; connections involving mesh models are skipped
                // silently.
                MatchCollection jointToJointCollection = Regex.Matches(connectionsString, @";Model::.*Model::.*\n.*C: ""OO"",(\d*),(\d*)");
                if (jointToJointCollection.Count == 0) {
                    Log("No sub deformer to deformer connections in this model.");
                    return;
                }
                for (int j = 0; j < jointToJointCollection.Count; j++) {
                    if (jointDataById.TryGetValue(long.Parse(jointToJointCollection[j].Groups[2].Value), out JointData parentData) && jointDataById.TryGetValue(long.Parse(jointToJointCollection[j].Groups[1].Value), out JointData childData)) {
                        Log("Connecting joint " + long.Parse(jointToJointCollection[j].Groups[1].Value) + " to joint " + long.Parse(jointToJointCollection[j].Groups[2].Value) + ".");
                        parentData.AssignJoint(childData);
                    }
                }
            }
            catch (Exception e) {
                throw new Exception("Error loading {0}".Insert(id), e);
            }
        }

        // Helper functions
        private float[] ConvertToFloats(string value) {
            // Splits a comma-separated list and parses each item. For example, "1.5,-2,0" gives
            // [1.5, -2, 0]. A null or empty input gives null, not an empty array, which lets
            // optional arrays such as sub deformer weights stay null.
            if (value == null || value == String.Empty) {
                return null;
            }
            return Array.ConvertAll(value.Split(','), new Converter<string, float>(ParseFloat));
        }

        // This code relies on Invariant Culture having a '.' decimal separator.
        private float ParseFloat(string input) {
            // Surrounding whitespace, such as line breaks inside a captured array, is accepted by
            // the default number style.
            return float.Parse(input, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads "r,g,b" into a Color with alpha 1. For example, "0.8,0.8,0.8" gives (0.8, 0.8,
        /// 0.8, 1). An empty capture gives white, and any count other than three throws.
        /// </summary>
        private Color ConvertToColor(string value) {
            if (value == null || value == string.Empty) {
                return Color.white;
            }
            float[] floats = Array.ConvertAll(value.Split(','), new Converter<string, float>(ParseFloat));
            if (floats.Length != 3) {
                throw new Exception("Tried to convert to a Color but wrong number of floats in string.");
            }
            return new Color(floats[0], floats[1], floats[2]);
        }

        /// <summary>
        /// Reads "x,y,z". An empty capture, such as a missing Lcl Translation, gives Vector3.zero,
        /// and any count other than three throws.
        /// </summary>
        private Vector3 ConvertToVector3(string value) {
            if (value == null || value == string.Empty) {
                return Vector3.zero;
            }
            float[] floats = Array.ConvertAll(value.Split(','), new Converter<string, float>(ParseFloat));
            if (floats.Length != 3) {
                throw new Exception("Tried to convert to a Vector3 but wrong number of floats in string.");
            }
            return new Vector3(floats[0], floats[1], floats[2]);
        }

        /// <summary>
        /// Used for polygon indices, UV indices, material indices and sub deformer indexes. A null
        /// or empty input gives null.
        /// </summary>
        private int[] ConvertToInts(string value) {
            if (value == null || value == String.Empty) {
                return null;
            }
            return Array.ConvertAll(value.Split(','), new Converter<string, int>(ParseInt));
        }

        /// <summary>
        /// Throws FormatException for text that is not an integer and OverflowException for values
        /// outside the int range.
        /// </summary>
        private int ParseInt(string input) {
            return int.Parse(input, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Used for animation KeyTime values, which may not fit in an int.
        /// </summary>
        private long[] ConvertToLongs(string value) {
            if (value == null || value == String.Empty) {
                return null;
            }
            return Array.ConvertAll(value.Split(','), new Converter<string, long>(ParseLong));
        }

        /// <summary>
        /// Parsed with the invariant culture like the other number parsers, so the result does not
        /// depend on the machine's locale.
        /// </summary>
        private long ParseLong(string input) {
            return long.Parse(input, CultureInfo.InvariantCulture);
        }
    }
}
