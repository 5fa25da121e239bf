/*
 * Caches imported models as one binary file per model, with the ".tc3d" extension, and loads them
 * back. CacheModel writes an 8-byte timestamp, a geometry count, one length-prefixed block per
 * geometry, a material count and one length-prefixed block per material. LoadModelAtPath reads the
 * same sequence in the same order, so any change on one side must be mirrored on the other and in
 * the matching CalculateLength. LoadCachedModelFiles is a coroutine that runs the reads as
 * thread-pool jobs, first for caches that pair with an FBX file and then for caches without one,
 * and it trims the caller's lists so only FBX files still needing import remain. Each block is
 * built or parsed in a byte array with the FBXCacheExtensionMethods helpers, which read or write
 * at a position passed by ref and advance it by the field's size.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono;
using UnityEngine;

namespace ZalsaRix.Fbx
{
    /// <summary>
    /// Keeps no mutable fields: every method works only on its parameters and locals, and each load
    /// job opens its own FileStream.
    /// </summary>
    public class FBXCache
    {
        /// <summary>
        /// Size of a string slot in characters. AddStringFixed cuts longer names to this many, and
        /// every string field takes StringLength * Backbone.CHAR_LENGTH bytes whatever its real
        /// length.
        /// </summary>
        public const int StringLength = 64;
        /// <summary>
        /// Cache file suffix. Its length is trimmed off cache file names to get the model id that
        /// pairs a cache with its FBX file.
        /// </summary>
        public const string extension = ".tc3d";

        /// <summary>
        /// Contract: modelList holds cache paths and fbxList holds FBX paths, and both lists are
        /// changed in place. On finishing, loadedModels has gained every model read, fbxList keeps
        /// only FBX files not served by a fresh cache, and overwriteMapping has an entry for each
        /// stale cache. onException can be called from pool threads.
        /// </summary>
        internal IEnumerator LoadCachedModelFiles(List<string> modelList, List<string> fbxList, List<FBXModel> loadedModels, Dictionary<string, string> overwriteMapping, Action<Exception> onException, ModInfo modInfo)
        {
            // Yields once before doing any work, so when driven as a Unity coroutine the reading
            // starts no earlier than the next frame.
            yield return null;

            // Maps model id to cache path. If two cache paths give the same id, the later one in
            // modelList wins.
            Dictionary<string, string> modelNameToPath = new Dictionary<string, string>();

            foreach (var modelPath in modelList)
            {
                var id = modelPath.TrimBeforeFinalSlash().TrimEnd(extension.Length);
                modelNameToPath[id] = modelPath;
            }

            //If we find a corresponding FBX file for this model cache, attempt to load it
            {
                JobSet<FBXModelLoadData> jobs = new JobSet<FBXModelLoadData>();
                // Loops over a copy of fbxList. The list itself is changed only after all jobs
                // have finished.
                foreach(string fbxPath in new List<string>(fbxList))
                {
                    //Copy some variables before invoking the lambda as seg fault corruption could occur
                    string id = fbxPath.TrimBeforeFinalSlash().TrimEnd(4);
                    // Only FBX paths whose id matches a cache get a job. Every other FBX path
                    // stays in fbxList untouched.
                    if (modelNameToPath.ContainsKey(id))
                    {
                        // The job body runs on a pool thread. It only reads modelNameToPath, and
                        // its one shared write, to overwriteMapping, happens under a lock.
                        jobs.Add(Job<FBXModelLoadData>.Create(()=>
                        {
                            string modelPath = modelNameToPath[id];
                            // File times count 100-nanosecond ticks, so the 50000000 tolerance
                            // used below is five seconds' worth of ticks.
                            long lastWrittenToFBX = new FileInfo(fbxPath).LastWriteTime.ToFileTime();
                            long lastWrittenToTC3D = new FileInfo(modelPath).LastWriteTime.ToFileTime();
                            using (FileStream fs = File.OpenRead(modelPath))
                            {
                                byte[] timeBuffer = new byte[INT64Length];
                                try
                                {
                                    // Consumes the first 8 bytes, the stamp written by
                                    // WriteTimeStamp. This leaves the stream at the geometry
                                    // count, which is where LoadModelAtPath expects it when given
                                    // a real timestamp.
                                    FillByteArrayFromStream(fs, timeBuffer);

                                    long timeStamp = DataConverter.LittleEndian.GetInt64(timeBuffer, 0);
                                    // The cache is used when its stored stamp equals the FBX
                                    // file's last write time, or when IsWithinXOf finds the cache
                                    // file's own write time within 50000000 ticks of the FBX's.
                                    if (timeStamp == lastWrittenToFBX || lastWrittenToTC3D.IsWithinXOf(50000000,lastWrittenToFBX))
                                    {
                                        // Passes the stamp already read, so LoadModelAtPath does
                                        // not try to read it a second time.
                                        FBXModel model = LoadModelAtPath(fs, modelPath, id, timeStamp, modInfo);

                                        SingletonPrefab<Backbone>.instance.loadingScreen.AddLoadingTextThreadSafe(SS.Get("loading") + ": " + id);
                                        Debug.Log(id + ".tc3d read. Ignoring " + id + ".fbx");

                                        // Both paths are returned so the coroutine thread can
                                        // strike them from the caller's lists.
                                        return new FBXModelLoadData() {model = model, result = FBXModelLoadData.Result.success, fbxPath=fbxPath, modelPath=modelPath };
                                    }
                                    else
                                    {
                                        Debug.Log(id + ".tc3d is old. Need to reprocess " + id + ".fbx");
                                        // Several jobs can reach this point at once, and
                                        // Dictionary does not support concurrent writes, hence the
                                        // lock.
                                        lock (overwriteMapping)
                                        {
                                            // Records this id against the cache path shortened by
                                            // the length of the id, the extension and one
                                            // separator character. No model is loaded, so the FBX
                                            // stays in fbxList to be processed again.
                                            overwriteMapping[id] = modelPath.TrimEnd(id.Length + extension.Length + 1);
                                        }
                                        return new FBXModelLoadData() { result = FBXModelLoadData.Result.tc3dold, modelPath = modelPath };
                                    }
                                }
                                catch (Exception e)
                                {
                                    //The cache file has been released due to another thread reading it
                                    //no point cacheing that again so just ignore it.
                                    //in theory we should not have another attempt as we are careful about preserving file times when copying.
                                    onException(new Exception("Error reading: " + id + extension, e));
                                    // Returns modelPath so the unreadable cache is dropped from
                                    // modelList and not retried in the second phase. The FBX stays
                                    // in fbxList.
                                    return new FBXModelLoadData() { result = FBXModelLoadData.Result.error ,modelPath=modelPath};
                                }
                            }
                        }));
                    }
                }
                // Starts every job on the thread pool; the coroutine then yields until all of them
                // have produced a result.
                jobs.DoJobsOnThreadPool();
                yield return jobs.WaitUntilFinished();

                // Runs on the coroutine's thread, so the caller's lists are changed only here and
                // never from inside the jobs.
                foreach(FBXModelLoadData data in jobs.GetResults())
                {
                    if(data.result == FBXModelLoadData.Result.success)
                    {
                        loadedModels.Add(data.model);
                        fbxList.Remove(data.fbxPath);
                        modelList.Remove(data.modelPath);
                    }
                    else if(data.result == FBXModelLoadData.Result.error || data.result == FBXModelLoadData.Result.tc3dold )
                    {
                        // A stale or unreadable cache is removed so the second phase, which loads
                        // every remaining cache path, skips it.
                        modelList.Remove(data.modelPath);
                    }
                }
            }
            //Load any that were not matched with an fbx
            {
                // After phase one, modelList holds only the caches whose id matched no FBX path.
                JobSet<FBXModelLoadData> jobs = new JobSet<FBXModelLoadData>();
                foreach (string modelPath in modelList)
                {
                    // Same id derivation as at the top, computed outside the lambda so each job
                    // captures its own value.
                    string id = modelPath.TrimBeforeFinalSlash().TrimEnd(extension.Length);
                    jobs.Add(Job<FBXModelLoadData>.Create(() =>
                    {
                        try
                        {
                            using (FileStream fs = File.OpenRead(modelPath))
                            {
                                // Passes -1 so LoadModelAtPath reads and discards the stored stamp
                                // itself. The loaded model's timestamp is then -1.
                                FBXModel model = LoadModelAtPath(fs, modelPath, id, -1, modInfo);
                                SingletonPrefab<Backbone>.instance.loadingScreen.AddLoadingTextThreadSafe(SS.Get("loading") + ": " + id);
                                return new FBXModelLoadData() { model = model, result = FBXModelLoadData.Result.success};
                            }
                        }
                        catch (Exception e)
                        {
                            //The cache file has been released due to another thread reading it
                            //no point cacheing that again so just ignore it.
                            //in theory we should not have another attempt as we are careful about preserving file times when copying.
                            onException(new Exception("Error reading: " + id + extension, e));
                            // A failure here just leaves the model out. No path is returned, since
                            // nothing else needs clearing.
                            return new FBXModelLoadData() { result = FBXModelLoadData.Result.error };
                        }
                    }));
                }
                jobs.DoJobsOnThreadPool();
                yield return jobs.WaitUntilFinished();

                // Only successes are used here; modelList is not changed in this phase.
                foreach (FBXModelLoadData data in jobs.GetResults())
                {
                    if (data.result == FBXModelLoadData.Result.success)
                    {
                        loadedModels.Add(data.model);
                    }
                }
            }
        }

        /// <summary>
        /// Reads one model from fs. The stream must be at the file start when modelTimestamp is -1,
        /// or just past the stamp for any other value. A geometry with no material mapping is read
        /// but dropped, unless its name is exactly FBXModel.WaterSurface, SandEdge or SandSurface.
        /// Materials follow all geometries, in the order they were written.
        /// </summary>
        private FBXModel LoadModelAtPath(FileStream fs, string modelPath, string id, long modelTimestamp, ModInfo modInfo)
        {
            if (modelTimestamp == -1)
            {
                //Just the 8 bytes for the timestamp, throw it away;
                byte[] temp = new byte[INT64Length];
                FillByteArrayFromStream(fs, temp);
            }

            FBXModel model = new FBXModel(id, modelTimestamp);
             
            int gLength;
            // The count goes through the two-byte, high-byte-first short format. A value stored
            // from a count above 32767 reads back negative, and the loop then runs zero times.
            gLength = GetShort(fs);
            for (int i = 0; i < gLength; i++)
            {
                // Each geometry block is consumed in full before the material check, so a dropped
                // geometry still leaves the stream at the next block.
                Geometry g = ReadGeometry(fs);
                if(g.geometryMatNumberByModelMatNumber == null || g.geometryMatNumberByModelMatNumber.Count == 0)
                {
                    if(g.name == FBXModel.WaterSurface ||
                        g.name == FBXModel.SandEdge || 
                        g.name==FBXModel.SandSurface )
                    {
                        //Counts as having materials assigned;
                    }
                    else if (g.name.Contains(FBXModel.WaterSurface))
                    {
                        // A name that only contains a special name gets a warning suggesting the
                        // exact name, and the geometry is skipped. The mod name shows as "Vanilla"
                        // when modInfo is null.
                        Debug.LogWarning("Mod: {1}, FbxModel: {0}, Mesh: {2}. To auto-assign water material, rename mesh to '{3}'.".Insert(id, modInfo != null ? modInfo.folderName : "Vanilla", g.name, FBXModel.WaterSurface));
                        // Load warnings go to modInfo only for mods that are not official content.
                        // Everything else gets only the log line.
                        if(modInfo != null && modInfo.officialContent == false )
                        {
                            modInfo.AddLoadWarning("FbxModel: {0}, Mesh: {1}.\nTo auto-assign water material, rename mesh to '{2}'.".Insert(id, g.name, FBXModel.WaterSurface));
                        }
                        continue;
                    }
                    else if (g.name.Contains(FBXModel.SandEdge))
                    {
                        Debug.LogWarning("Mod: {1}, FbxModel: {0}, Mesh: {2}. To auto-assign sand edge material, rename mesh to '{3}'.".Insert(id, modInfo != null ? modInfo.folderName : "Vanilla", g.name, FBXModel.SandEdge));
                        if (modInfo != null && modInfo.officialContent == false)
                        {
                            modInfo.AddLoadWarning("FbxModel: {0}, Mesh: {1}.\nTo auto-assign sand edge material, rename mesh to '{2}'.".Insert(id, g.name, FBXModel.SandEdge));
                        }
                        continue;
                    }
                    else if (g.name.Contains(FBXModel.SandSurface))
                    {
                        Debug.LogWarning("Mod: {1}, FbxModel: {0}, Mesh: {2}. To auto-assign sand surface material, rename mesh to '{3}'.".Insert(id, modInfo != null ? modInfo.folderName : "Vanilla", g.name, FBXModel.SandSurface));
                        if (modInfo != null && modInfo.officialContent == false)
                        {
                            modInfo.AddLoadWarning("FbxModel: {0}, Mesh: {1}.\nTo auto-assign sand surface material, rename mesh to '{2}'.".Insert(id, g.name, FBXModel.SandSurface));
                        }
                        continue;
                    }
                    else
                    {
                        // Any other geometry without materials is skipped with a warning.
                        Debug.LogWarning("Mod: {1}, FbxModel: {0}, Mesh: {2}. 0 materials assigned to mesh, ignoring.".Insert(id, modInfo != null ? modInfo.folderName : "Vanilla", g.name));
                        if (modInfo != null && modInfo.officialContent == false)
                        {
                            modInfo.AddLoadWarning("FbxModel: {0}, Mesh: {1}.\n0 materials assigned to a mesh, ignoring.".Insert(id, g.name));
                        }
                        continue;
                    }
                }
                model.geometries.Add(g);
            }

            int mLength;
            mLength = GetShort(fs);
            for (int i = 0; i < mLength; i++)
            {
                model.materialList.Add(ReadMaterial(fs));
            }

            return model;
        }

        /// <summary>
        /// Parses one length-prefixed geometry block. Fields are taken from the in-memory copy in
        /// exactly WriteGeometry's order, so reading past the block throws instead of spilling into
        /// the next one.
        /// </summary>
        private Geometry ReadGeometry(FileStream fs)
        {
            byte[] bytes = ReadLengthPrefixedBlock(fs);
            int pos = 0;
            Geometry g = new Geometry();
            g.name = bytes.GetStringFixed(ref pos);
            // Counts are stored as signed shorts, so a value above 32767 would read back as
            // negative. WriteGeometry rejects more than 32767 vertices. The triangle count is read
            // back unsigned, up to 65535. Material and animation counts are cast without any check.
            int numVertices = bytes.GetShort(ref pos);
            // Example: 40000 triangles are stored as the short -25536; GetShort returns -25536,
            // and the ushort cast restores 40000.
            int numTriangles = (ushort)bytes.GetShort(ref pos);

            bool hasNormals = bytes.GetBool(ref pos);
            bool hasMatIndex = bytes.GetBool(ref pos);
            int vertexAnimationCount = bytes.GetShort(ref pos);
            g.translation = bytes.GetVector3(ref pos);
            // The rotation is stored as Euler angles and rebuilt with Quaternion.Euler. The round
            // trip keeps the rotation, not necessarily the same Euler triple.
            g.rotation = Quaternion.Euler(bytes.GetVector3(ref pos));
            int mapSize = bytes.GetShort(ref pos);
            for (int i = 0; i < mapSize; i++)
            {
                g.geometryMatNumberByModelMatNumber.Add(bytes.GetShort(ref pos));
            }

            
            // The vertex, UV and optional normal arrays each have numVertices entries. UVs are
            // always present.
            g.vertices = bytes.GetVector3sNew(numVertices,ref pos);
            g.uv = bytes.GetVector2s(numVertices, ref pos);
            if(hasNormals)
            {
                g.normals = bytes.GetVector3sNew(numVertices, ref pos);
            }

            // Three indices per triangle. The optional material index has one entry per triangle.
            g.triangles = bytes.GetInts(numTriangles*3,ref pos);
            if(hasMatIndex)
            {
                g.materialIndex = bytes.GetInts(numTriangles, ref pos);
            }

            if(vertexAnimationCount > 0)
            {
                // Rebuilds the name-to-position map from the write order. A repeated name keeps
                // the last index.
                Dictionary<string, int> animOrderByName = new Dictionary<string, int>();
                List<List<Vector3[]>> vertexAnimations = new List<List<Vector3[]>>();
                for (int i = 0; i < vertexAnimationCount; i++)
                {
                    string name = bytes.GetStringFixed(ref pos);
                    animOrderByName[name] = i;
                    // Each frame is a full array of numVertices positions.
                    short frameCount = bytes.GetShort(ref pos);
                    List<Vector3[]> animation = new List<Vector3[]>();
                    for (int j = 0; j < frameCount; j++)
                    {
                        animation.Add(bytes.GetVector3sNew(numVertices, ref pos));
                    }
                    vertexAnimations.Add(animation);
                }
                g.animOrderByName = animOrderByName;
                g.SetVertexAnimationsForCache(vertexAnimations);
            }

            // Called last, once every vertex and animation array is in place.
            g.BakeRotationAndTranslationIntoVerts();
            return g;
        }

        /// <summary>
        /// Parses one length-prefixed material block in WriteMaterial's order: the unshaded flag,
        /// color, emissive color and alpha flag, then a texture count and, for each texture, its
        /// type key, path and alpha flag.
        /// </summary>
        private MaterialData ReadMaterial(FileStream fs)
        {
            byte[] bytes = ReadLengthPrefixedBlock(fs);
            int pos = 0;
            MaterialData m = new MaterialData();
            m.unshaded = bytes.GetBool(ref pos);
            m.color = bytes.GetColor(ref pos);
            m.emissive = bytes.GetColor(ref pos);
            m.diffuseHasAlpha = bytes.GetBool(ref pos);
            int textureMapSize = bytes.GetShort(ref pos);
            m.textureKey = new MaterialData.TextureKey();
            for (int i = 0; i < textureMapSize; i++)
            {
                string type = bytes.GetStringFixed(ref pos);
                string path = bytes.GetStringFixed(ref pos);
                bool hasAlpha = bytes.GetBool(ref pos);
                Texture t = new Texture();
                t.path = path;
                t.hasAlpha = hasAlpha;
                // A repeated type key overwrites the earlier texture.
                m.textureKey.textureByType[type] = t;
            }

            return m;
        }

        /// <summary>
        /// Writes the model to cachePath/id.tc3d, creating the folder if needed. Any exception,
        /// including the vertex and triangle limits thrown by WriteGeometry, is logged and
        /// swallowed, so the caller carries on.
        /// </summary>
        internal void CacheModel(FBXModel model, string cachePath)
        {
            if (!Directory.Exists(cachePath))
            {
                Directory.CreateDirectory(cachePath);
            }

            // The file name is the model id plus the extension, which the loader turns back into
            // the id.
            string path = cachePath + "/" + model.id + extension;
            Debug.Log("Caching model: " + model.id + ", at: " + path);

            try
            {
                using (FileStream fs = File.OpenWrite(path))
                {
                    // This stamp is what LoadCachedModelFiles compares with the FBX file's last
                    // write time.
                    WriteTimeStamp(fs, model.timeStamp);
                    WriteShort(fs, (short)model.geometries.Count);
                    foreach (Geometry g in model.geometries)
                    {
                        WriteGeometry(fs, g);
                    }

                    WriteShort(fs, (short)model.materialList.Count);
                    foreach (MaterialData m in model.materialList)
                    {
                        WriteMaterial(fs, m);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(new Exception("Error caching fbx model {0} to disc, carry on but we'll have to read from scratch again next time.".Insert(model.id),e));
            }
        }

        /// <summary>
        /// Writes the 8 bytes in DataConverter's little-endian order, matching the GetInt64 read in
        /// LoadCachedModelFiles.
        /// </summary>
        private void WriteTimeStamp(FileStream fs, long timeStamp)
        {
            byte[] bytes = DataConverter.LittleEndian.GetBytes(timeStamp);
            if (bytes.Length != INT64Length)
            {
                throw new Exception("Error: timestamp did not convert to exactly 8 bytes");
            }
            WriteAllBytesToStream(fs, bytes);
        }

        /// <summary>
        /// Builds the whole block in one array, sized by CalculateLength(g) plus a 4-byte prefix,
        /// and writes it in a single call. Every Add below must agree with CalculateLength and
        /// ReadGeometry: writing past the computed size throws IndexOutOfRangeException, and a
        /// change of order breaks reading.
        /// </summary>
        private void WriteGeometry(FileStream fs, Geometry g)
        {
            //'Bit' convoluted why not just calcualte as we go BUT
            //We only need to write once (no saving space for example & little speed)
            //
            //New implementation: Do it is a byte array in memory, that we write in one go.
            //                    This means incrementing a variable is thread safe (so we can do it on all objects)
            int totalLength = CalculateLength(g);
            byte[] bytes = new byte[totalLength + INT32Length];
            int pos = 0;
            // The prefix holds only the payload size, without its own four bytes.
            // ReadLengthPrefixedBlock reads exactly this many bytes after it.
            bytes.AddInt(totalLength,ref pos); //Four bytes for total length for verification. //4
                                               //Vars (ignoring totalLength - so minus four);
            bytes.AddStringFixed(g.name, ref pos);                                                        //128
            // Vertices are capped at short.MaxValue because the count is read back signed.
            if (g.vertices.Length > 32767)
            {
                throw new Exception($"Error: Does not support more than {System.Int16.MaxValue} vertices!");
            }
            bytes.AddShort((short)g.vertices.Length, ref pos);                        //2
            // Triangles may go up to 65535, because the cast below keeps the low 16 bits and
            // ReadGeometry reads them back as ushort.
            if (g.triangles.Length / 3 > ushort.MaxValue)
            {
                throw new Exception($"Error: Does not support more than {ushort.MaxValue} triangles!");
            }
            bytes.AddShort((short)(g.triangles.Length / 3), ref pos);               //2
            // CalculateLength makes the same GetNeedsNormals call, so the normal array is both
            // budgeted and written under one condition.
            bool hasNormals = g.GetNeedsNormals();
            bool hasMatIndex = g.materialIndex != null;

            bytes.AddBool(hasNormals, ref pos);                                             //1
            bytes.AddBool(hasMatIndex, ref pos);                                            //1
            // The count stays zero when animOrderByName is null, whatever
            // GetVertexAnimationsForCache would return, which matches CalculateLength's condition.
            int vertexAnimationCount = 0;
            if(g.animOrderByName != null)
            {
                vertexAnimationCount = g.GetVertexAnimationsForCache().Count;
            }
            bytes.AddShort((short)vertexAnimationCount, ref pos);                  //2
            bytes.AddVector3(g.translation, ref pos);                                       //12
            bytes.AddVector3(g.rotation.eulerAngles, ref pos);                              //12
            bytes.AddShort((short)g.geometryMatNumberByModelMatNumber.Count, ref pos);      //2 + N * 2

            foreach(int matIndex in g.geometryMatNumberByModelMatNumber)
            {
                bytes.AddShort((short)matIndex,ref pos);
            }

            bytes.AddVector3sNew(g.vertices, ref pos);
            bytes.AddVector2s(g.uv, ref pos);
            if(hasNormals)
            {
                bytes.AddVector3sNew(g.normals, ref pos);
            }
            bytes.AddInts(g.triangles, ref pos);
            if(hasMatIndex)
            {
                bytes.AddInts(g.materialIndex, ref pos);
            }

            if (g.animOrderByName != null)
            {
                // Sorting names by their stored index lines them up with vertexAnimationsByIndex,
                // so name i is written with animation i. Example: {"walk":1, "idle":0} gives
                // ["idle", "walk"].
                List<string> orderedByName =
                    g.animOrderByName.Keys.OrderBy(a=>g.animOrderByName[a]).ToList();
                List<List<Vector3[]>> vertexAnimationsByIndex = g.GetVertexAnimationsForCache();

                for (int i = 0; i < vertexAnimationCount; i++)
                {
                    List<Vector3[]> vertexAnimation = vertexAnimationsByIndex[i];
                    bytes.AddStringFixed(orderedByName[i],ref pos);
                    // Each frame must hold as many vectors as g.vertices, since the reader takes
                    // numVertices per frame and CalculateLength budgets that many.
                    bytes.AddShort((short)vertexAnimation.Count,ref pos);
                    foreach(Vector3[] frame in vertexAnimation)
                    {
                        bytes.AddVector3sNew(frame, ref pos);
                    }
                }
            }

            WriteAllBytesToStream(fs, bytes);
        }

        /// <summary>
        /// Uses the same block scheme as WriteGeometry: a 4-byte payload length from
        /// CalculateLength(m), then the fields in ReadMaterial's order, written in one call.
        /// </summary>
        private void WriteMaterial(FileStream fs, MaterialData m)
        {
            int totalLength = CalculateLength(m);
            byte[] bytes = new byte[totalLength + INT32Length];
            int pos = 0;
            bytes.AddInt(totalLength, ref pos); //Four bytes for total length for verification.
                                                //Vars (ignoring totalLength - so minus four);
            bytes.AddBool(m.unshaded, ref pos); //1
            bytes.AddColor(m.color, ref pos);   //16
            bytes.AddColor(m.emissive, ref pos); //16
            bytes.AddBool(m.diffuseHasAlpha, ref pos); //1
            bytes.AddShort((short)m.textureKey.textureByType.Count, ref pos);

            // Textures are written in the dictionary's enumeration order. The reader puts them
            // back by key, so that order does not matter.
            foreach (KeyValuePair<string, Texture> pair in m.textureKey.textureByType)
            {
                bytes.AddStringFixed(pair.Key, ref pos);

                Texture t = pair.Value;
                bytes.AddStringFixed(t.path, ref pos);
                bytes.AddBool(t.hasAlpha, ref pos);
            }
            
            WriteAllBytesToStream(fs, bytes);
        }

        /// <summary>
        /// Payload size of a geometry block, excluding the 4-byte prefix; it adds each field
        /// WriteGeometry writes, under the same conditions. Example: with slot size S =
        /// StringLength * Backbone.CHAR_LENGTH, and 3 vertices, 1 triangle, one material mapping
        /// and no normals, material indices or animations, the size is S + 34 fixed + 2 + 36 + 24 +
        /// 12 = S + 108.
        /// </summary>
        private int CalculateLength(Geometry g)
        {
            //TYPE        //Size //Num
            int len = 0;
            len += StringLength * Backbone.CHAR_LENGTH; //128 ea
            len += SHORTLength; //2
            len += SHORTLength; //2
            len += BOOLLength; //1
            len += BOOLLength; //1
            len += SHORTLength; //2
            len += VECTOR3Length; //12
            len += VECTOR3Length; //12
            len += SHORTLength; //2 + (each +2)
            len += g.geometryMatNumberByModelMatNumber.Count * SHORTLength;
            int numVert = g.vertices.Length;
            int numTri = g.triangles.Length / 3;
            len += VECTOR3Length * numVert; //12 + size *
            len += VECTOR2Length * numVert; //8  + size *
            if(g.GetNeedsNormals())
            {
                len += VECTOR3Length * numVert; // Normals 12 + size *
            }
            len += INT32Length * numTri * 3; //4 + size *
            if(g.materialIndex != null)
            {
                len += INT32Length * numTri;
            }
            if(g.animOrderByName != null )
            {
                List<List<Vector3[]>> vertexAnimations = g.GetVertexAnimationsForCache();
                foreach (List<Vector3[]> animation in vertexAnimations)
                {
                    len += (StringLength * Backbone.CHAR_LENGTH);
                    len += SHORTLength;
                    // Per animation: a name slot, a frame count, and a full vertex array per
                    // frame.
                    len += (VECTOR3Length * numVert * animation.Count);
                }
            }
            return len;
        }

        /// <summary>
        /// Payload size of a material block: 1 + 16 + 16 + 1 + 2 = 36 fixed bytes, plus two string
        /// slots and a flag per texture. Example: two textures give 36 + 2 * (2S + 1), where S is
        /// the slot size.
        /// </summary>
        private int CalculateLength(MaterialData m)
        {
            int len = 0;
            len += BOOLLength;
            len += COLORLength;
            len += COLORLength;
            len += BOOLLength;
            len += SHORTLength;

            int numTex = m.textureKey.textureByType.Count;
            
            len += (StringLength * Backbone.CHAR_LENGTH * 2 + BOOLLength) * numTex;


            return len;
        }

        #region Helpers
        /// <summary>
        /// Byte sizes of the stored fields. A VECTOR3 is three 4-byte floats, a VECTOR2 two and a
        /// COLOR four.
        /// </summary>
        internal const int BOOLLength = 1;
        internal const int SHORTLength = 2;
        internal const int INT32Length = 4;
        internal const int INT64Length = 8;
        internal const int SINGLELength = 4;
        internal const int VECTOR3Length = 12;
        internal const int VECTOR2Length = 8;
        internal const int COLORLength = 16;
        
        /// <summary>
        /// Reads two bytes from the stream and decodes them with the byte-array GetShort, the
        /// inverse of WriteShort.
        /// </summary>
        static short GetShort(Stream stream)
        {
            byte[] bytes = new byte[SHORTLength];
            FillByteArrayFromStream(stream, bytes);
            int pos = 0;
            return bytes.GetShort(ref pos);
        }

        /// <summary>
        /// Reads 4 bytes and decodes them little-endian with the byte-array GetInt. Used for block
        /// length prefixes.
        /// </summary>
        static int GetInt(Stream stream)
        {
            byte[] bytes = new byte[INT32Length];
            FillByteArrayFromStream(stream, bytes);
            int pos = 0;
            return bytes.GetInt(ref pos);
        }

        /// <summary>
        /// Reads a 4-byte length, then that many bytes. The length is checked against the bytes
        /// left in the stream first, so a corrupt prefix throws InvalidDataException instead of
        /// allocating a huge array. Example: a 100-byte file at position 10 with a stored length of
        /// 200 throws.
        /// </summary>
        private static byte[] ReadLengthPrefixedBlock(Stream stream)
        {
            int length = GetInt(stream);
            if (length < 0 || length > stream.Length - stream.Position)
            {
                throw new InvalidDataException("Block length {0} does not fit in the remaining cache data".Insert(length));
            }
            byte[] bytes = new byte[length];
            FillByteArrayFromStream(stream, bytes);
            return bytes;
        }

        // Note: not thread safe - because we're leaning on Stream that can't be used
        // by more than one thread anyway.
        private static void FillByteArrayFromStream(Stream stream, byte[] data)
        {
            // Stream.Read may return fewer bytes than asked, so this loops until the array is
            // full. A return of 0 means the stream ended early and throws EndOfStreamException
            // with the count still missing.
            int offset = 0;
            int remaining = data.Length;
            while (remaining > 0)
            {
                int read = stream.Read(data, offset, remaining);
                if (read <= 0)
                    throw new EndOfStreamException("End of stream reached with {0} bytes left to read".Insert(remaining));
                remaining -= read;
                offset += read;
            }
        }

        private static void WriteAllBytesToStream(Stream stream, byte[] data)
        {
            stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Encodes s with AddShort, high byte first, and writes both bytes.
        /// </summary>
        private static void WriteShort(Stream stream, short s)
        {
            byte[] bytesOut = new byte[SHORTLength] ;
            int pos = 0;
            bytesOut.AddShort(s, ref pos);
            if (bytesOut.Length != SHORTLength)
            {
                throw new Exception("Error: short did not convert to exactly 2 bytes");
            }
            WriteAllBytesToStream(stream, bytesOut);
        }
        #endregion
    }

    /// <summary>
    /// Put and get helpers over a byte array. Each Add writes at index p and each Get reads at p,
    /// and both advance p by the field's size so calls can be chained. The caller must size the
    /// array; none of these grow it.
    /// </summary>
    public static class FBXCacheExtensionMethods
    {
        //Add to a byte array
        public static void AddShort(this byte[] byteArray, short s, ref int p)
        {
            // Shorts are stored high byte first, unlike ints and floats below, which are low byte
            // first; only GetShort reads this order. Example: 0x1234 is stored as 12 34.
            byte bTop = (byte)(s >> 8);
            byte bLow = (byte)(s & 0xFF);
            byteArray[p] = bTop;
            byteArray[p + 1] = bLow;
            p += FBXCache.SHORTLength;
        }
        //Get from a byte array
        public static short GetShort(this byte[] byteArray, ref int p)
        {
            // Example: -2 is stored as FF FE; (0xFF << 8) + 0xFE = 65534, and the cast to short
            // wraps it back to -2.
            short output = (short)((byteArray[p] << 8) + (byteArray[p + 1]));
            p += FBXCache.SHORTLength;
            return output;
        }

        //Add to a byte array
        public static void AddInt(this byte[] byteArray, int i, ref int p)
        {
            // Little-endian order: 0x01020304 is stored as 04 03 02 01.
            byte b1 = (byte)(i >> 0);
            byte b2 = (byte)(i >> 8);
            byte b3 = (byte)(i >> 16);
            byte b4 = (byte)(i >> 24);
            byteArray[p] = b1;
            byteArray[p + 1] = b2;
            byteArray[p + 2] = b3;
            byteArray[p + 3] = b4;
            p += FBXCache.INT32Length;
        }
        //Get from a byte array
        public static int GetInt(this byte[] byteArray, ref int p)
        {
            // When the top byte is 0x80 or more, the shift by 24 sets the sign bit, so negative
            // values come back intact.
            int output = ((byteArray[p] + (byteArray[p + 1]<<8) + (byteArray[p + 2]<<16) + (byteArray[p + 3]<<24)));
            p += FBXCache.INT32Length;
            return output;
        }

        //Add to a byte array
        public static void AddLong(this byte[] byteArray, long l, ref int p)
        {
            // Uses DataConverter's little-endian order, the same order as the timestamp.
            DataConverter.LittleEndian.PutBytes(byteArray, p,l);
            p += FBXCache.INT64Length;
        }
        //Get from a byte array
        public static long GetLong(this byte[] byteArray, ref int p)
        {
            long o = DataConverter.LittleEndian.GetInt64(byteArray, p);
            p += FBXCache.INT64Length;
            return o;
        }

        //Add to a byte array
        public static void AddBool(this byte[] byteArray, bool b, ref int p)
        {
            byteArray[p] = b ? (byte)1 : (byte)0;
            p += FBXCache.BOOLLength;

        }
        //Get from a byte array
        public static bool GetBool(this byte[] byteArray, ref int p)
        {
            // Any non-zero byte reads as true.
            bool b = byteArray[p] != 0;
            p += FBXCache.BOOLLength;
            return b;
        }

        /// <summary>
        /// Each vector is three little-endian floats, x then y then z, 12 bytes, packed with no
        /// separators. An empty array writes nothing.
        /// </summary>
        public static void AddVector3sNew(this byte[] byteArray, Vector3[] vArray, ref int p)
        {
            DataConverter c = DataConverter.LittleEndian;
            for (int i = 0; i < vArray.Length; i++)
            {
                c.PutBytes(byteArray, p, vArray[i][0]);
                c.PutBytes(byteArray, p + FBXCache.SINGLELength, vArray[i][1]);
                c.PutBytes(byteArray, p + FBXCache.SINGLELength * 2, vArray[i][2]);
                p += FBXCache.VECTOR3Length;
            }
        }

        /// <summary>
        /// Reverses AddVector3sNew. The array length is not stored, so howMany must come from a
        /// count read earlier, such as the block's vertex count.
        /// </summary>
        public static Vector3[] GetVector3sNew(this byte[] byteArray, int howMany, ref int p)
        {
            Vector3[] returnMe = new Vector3[howMany];
            DataConverter c = DataConverter.LittleEndian;
            for (int i = 0; i < returnMe.Length; i++)
            {
                returnMe[i] = new Vector3(c.GetFloat(byteArray, p),
                                          c.GetFloat(byteArray, p + FBXCache.SINGLELength),
                                          c.GetFloat(byteArray, p + FBXCache.SINGLELength * 2));

                p += FBXCache.VECTOR3Length;
            }

            return returnMe;
        }

        /// <summary>
        /// Two little-endian floats per vector, 8 bytes each, with no separators.
        /// </summary>
        public static void AddVector2s(this byte[] byteArray, Vector2[] vArray, ref int p)
        {
            DataConverter c = DataConverter.LittleEndian;
            for (int i = 0; i < vArray.Length; i++)
            {
                c.PutBytes(byteArray, p, vArray[i][0]);
                c.PutBytes(byteArray, p + FBXCache.SINGLELength, vArray[i][1]);
                p += FBXCache.VECTOR2Length;
            }
        }

        public static Vector2[] GetVector2s(this byte[] byteArray, int howMany, ref int p)
        {
            Vector2[] returnMe = new Vector2[howMany];
            DataConverter c = DataConverter.LittleEndian;
            for (int i = 0; i < returnMe.Length; i++)
            {
                returnMe[i] = new Vector2(c.GetFloat(byteArray, p),
                                          c.GetFloat(byteArray, p + FBXCache.SINGLELength));
                p += FBXCache.VECTOR2Length;
            }

            return returnMe;
        }

        /// <summary>
        /// Each int is 4 bytes little-endian via DataConverter, the same order as AddInt.
        /// </summary>
        public static void AddInts(this byte[] byteArray, int[] iArray, ref int p)
        {
            DataConverter c = DataConverter.LittleEndian; ;
            for (int i = 0; i < iArray.Length; i++)
            {
                c.PutBytes(byteArray, p, iArray[i]);
                p += FBXCache.INT32Length;
            }
        }
        public static int[] GetInts(this byte[] byteArray, int howMany, ref int p)
        {

            int[] returnMe = new int[howMany];
            DataConverter c = DataConverter.LittleEndian; ;
            for (int i = 0; i < returnMe.Length; i++)
            {
                returnMe[i] = c.GetInt32(byteArray, p);
                p += FBXCache.INT32Length;
            }

            return returnMe;
        }

        /// <summary>
        /// Writes one vector as three little-endian floats; GetVector3 reads it back the same way.
        /// </summary>
        public static void AddVector3(this byte[] byteArray, Vector3 vArray, ref int p)
        {
            DataConverter c = DataConverter.LittleEndian;
            c.PutBytes(byteArray, p, vArray[0]);
            c.PutBytes(byteArray, p + FBXCache.SINGLELength, vArray[1]);
            c.PutBytes(byteArray, p + FBXCache.SINGLELength * 2, vArray[2]);
            p += FBXCache.VECTOR3Length;
        }
        public static Vector3 GetVector3(this byte[] byteArray, ref int p)
        {
            DataConverter c = DataConverter.LittleEndian;

            Vector3 v = new Vector3(c.GetFloat(byteArray, p),
                                    c.GetFloat(byteArray, p + FBXCache.SINGLELength),
                                    c.GetFloat(byteArray, p + FBXCache.SINGLELength * 2));
            p += FBXCache.VECTOR3Length;
            return v;
        }

        /// <summary>
        /// Stores r, g, b and a, in that order, as four little-endian floats.
        /// </summary>
        public static void AddColor(this byte[] byteArray, Color c, ref int p)
        {
            DataConverter d = DataConverter.LittleEndian;
            d.PutBytes(byteArray, p, c.r);
            d.PutBytes(byteArray, p + FBXCache.SINGLELength, c.g);
            d.PutBytes(byteArray, p + FBXCache.SINGLELength * 2, c.b);
            d.PutBytes(byteArray, p + FBXCache.SINGLELength * 3, c.a);
            p += FBXCache.COLORLength;
        }
        public static Color GetColor(this byte[] byteArray, ref int p)
        {
            DataConverter c = DataConverter.LittleEndian;

            Color col = new Color(c.GetFloat(byteArray, p),
                                    c.GetFloat(byteArray, p + FBXCache.SINGLELength),
                                    c.GetFloat(byteArray, p + FBXCache.SINGLELength * 2),
                                    c.GetFloat(byteArray, p + FBXCache.SINGLELength * 3));
            p += FBXCache.COLORLength;
            return col;
        }

        /// <summary>
        /// Writes up to StringLength characters as UTF-16 little-endian into a slot of
        /// Backbone.CHAR_LENGTH * StringLength bytes, and always advances by the full slot. Bytes
        /// after the text are left as they were; in the freshly allocated block arrays they are
        /// zero, which GetStringFixed trims.
        /// </summary>
        public static void AddStringFixed(this byte[] byteArray, string s, ref int p)
        {
            if (s.Length > FBXCache.StringLength)
            {
                s = s.Substring(0, FBXCache.StringLength);
                Debug.Log("Shortening name from to {0}".Insert(s));
            }

            var bytes = System.Text.Encoding.Unicode.GetBytes(s);
            for (int i = 0; i < bytes.Length; i++)
            {
                byteArray[p + i] = bytes[i];
            }

            p += Backbone.CHAR_LENGTH * FBXCache.StringLength;
        }

        /// <summary>
        /// Reads the whole slot, decodes it as UTF-16 and drops trailing '\0' characters, so a name
        /// that really ended in nulls comes back shorter.
        /// </summary>
        public static string GetStringFixed(this byte[] byteArray, ref int p)
        {
            int stringInByteLength = Backbone.CHAR_LENGTH * FBXCache.StringLength;
            byte[] sBytes = new byte[stringInByteLength];
            for (var i = 0; i < sBytes.Length; i++)
            {
                sBytes[i] = byteArray[p + i];
            }

            string s = System.Text.Encoding.Unicode.GetString(sBytes).TrimEnd('\0');
            p += stringInByteLength;
            return s;
        }
    }
}
