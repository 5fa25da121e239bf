/*
 * Packs the meshes of many visual objects into one shared set of vertex and triangle buffers, with
 * one submesh per material, so that they can be drawn as a single mesh. Each object gets an Info
 * holding one GInfo per geometry, which records where that geometry's vertices and triangles sit
 * in the shared buffers. Freed ranges are not compacted; they go into BlankLists keyed by length
 * and are reused by later geometries of exactly that length. Per-frame updates write positions,
 * offset, rotation, scale and blend data into the buffers, either directly or through a worker
 * thread that calls back in under the same vertex-buffer lock. Buffer changes are only flagged
 * here and pushed to the mesh at frame end.
 */
using System.Text.RegularExpressions;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.Collections.LowLevel.Unsafe;
using ZalsaRix.Fbx;

public class VOCollection : CustomVertexBufferMesh
{
    /// <summary>
    /// Parking position for unused or hidden vertices; it also serves as the "never drawn" value of
    /// Info.lastOffset, which UpdateVO checks.
    /// </summary>
    private static Vector3 OutOfBounds = new Vector3(0f, 10000f, 0f);
    /// <summary>
    /// Filler for freshly reserved or freed vertex slots, so that reserved but unused vertices sit
    /// at OutOfBounds.
    /// </summary>
    private static CustomVertexData1 BlankVertex = new CustomVertexData1 { position = OutOfBounds };
    /// <summary>
    /// Sentinel returned by BlankList.GetBlankWithLength when no freed range of the requested
    /// length exists.
    /// </summary>
    private const int NoBlank = -1;
    /// <summary>
    /// Multiplier passed to the buffer getters as a size hint: a 100-vertex geometry asks for 400.
    /// </summary>
    private static int StartingCapacity = 4;
    /// <summary>
    /// Index of this collection's slot in each VisualObject.myInfos array; every per-object lookup
    /// depends on it being set before use.
    /// </summary>
    protected int voCollectionNumber;
    /// <summary>
    /// Number of objects whose Info slot this collection has filled; when RemoveInfoForVO takes it
    /// to zero, all buffers and materials are cleared.
    /// </summary>
    public int voCount = 0;
    /// <summary>
    /// Material of each submesh, indexed by submesh number and handed to the renderer as a whole
    /// array.
    /// </summary>
    internal List<Material> materials = new List<Material>();
    /// <summary>
    /// Reverse lookup from material to submesh, kept in step with materials by
    /// GetSubmeshForMaterial.
    /// </summary>
    private Dictionary<Material, int> subMeshByMaterial = new Dictionary<Material, int>();
    /// <summary>
    /// Count of live geometries per submesh; a submesh whose count has dropped to zero or below may
    /// be reused for another material.
    /// </summary>
    private AutoPrimitiveDictionary<int, int> geometryCountBySubMesh = new AutoPrimitiveDictionary<int, int>();
    /// <summary>
    /// Freed vertex ranges, shared by all four vertex buffers because they are always reserved and
    /// freed together.
    /// </summary>
    private BlankList vBlanks = new BlankList();
    /// <summary>
    /// Freed triangle ranges, kept apart per submesh because each submesh has its own triangle
    /// buffer.
    /// </summary>
    private AutoDictionary<int, BlankList> tBlankBySubmesh = new AutoDictionary<int, BlankList>();

    /// <summary>
    /// Per-object state for one collection: the source geometry container, the material set, the
    /// placed geometries, and the last transform that was written, which is used to skip redundant
    /// updates.
    /// </summary>
    public class Info
    {
        public VisualObject vo;
        public IGeometryContainer fbx;
        public ObjectSpec spec;
        public string materialSetId;
        public List<GInfo> g = new List<GInfo>();
        /// <summary>
        /// Starts at OutOfBounds, so UpdateVO treats the object as never drawn and writes it
        /// synchronously on its first update.
        /// </summary>
        public Vector3 lastOffset = VOCollection.OutOfBounds;
        public Quaternion lastRotation;
        public Vector3 lastScale;
        public bool normalsSet = false;

        /// <summary>
        /// Records a placed geometry; the caller has already reserved v vertex slots and t triangle
        /// slots for it.
        /// </summary>
        internal GInfo AddGeometry(GeometryGroup gGroup, int v, int submesh, int t)
        {

            GInfo gInfo = new GInfo(gGroup, v, t, submesh);
            g.Add(gInfo);
            return gInfo;
        }

        /// <summary>
        /// Only the first geometry decides the result, because the loop returns on its first pass.
        /// A single-frame animation (flag 1) reports true once and is marked 2, so later calls
        /// report false and the frame is drawn only once.
        /// </summary>
        internal bool IsAnimating()
        {
            foreach (GInfo g2 in g)
            {
                // Paused or in-menu state stops animation unless the animation ignores pause.
                bool animating = g2.ad != null && 
                    (!ModelThread.IsPausedOrInMenu() || g2.ad.ignorePause)
                    && g2.ad.isSingleFrameAnimation != 2;

                if (animating && g2.ad.isSingleFrameAnimation == 1)
                {
                    g2.ad.isSingleFrameAnimation = 2;
                }

                return animating;
            }
            return false;
        }

        /// <summary>
        /// Shares, rather than clones, each GInfoAnimationData by position, so both objects then
        /// advance the same animation state. Geometry counts must match or nothing is copied.
        /// </summary>
        internal void CopyAnimationDataFrom(Info info)
        {
            if (info.g.Count != g.Count)
            {
                Debug.LogError("Error: Cannot copy animation between VOCollection.Info. Different number of geometries.");
                return;
            }
            for (int i = 0; i < info.g.Count; i++)
            {
                g[i].ad = info.g[i].ad;
            }
        }
    }

    /// <summary>
    /// One geometry placed in the shared buffers: v is its first vertex index, t its first index in
    /// its submesh's triangle buffer, and submesh the material slot it draws with.
    /// </summary>
    public class GInfo
    {
        public int v, t, submesh;
        public GeometryGroup gGroup;
        public Geometry geometry 
        { 
            get 
            { 
                return gGroup.g; 
            } 
        }
        public Material tempDefaultMaterial;
        public GInfoAnimationData ad;

        public GInfo(GeometryGroup gGroup, int v, int t, int submesh)
        {
            this.v = v;
            this.t = t;
            this.submesh = submesh;
            this.gGroup = gGroup;
        }

        /// <summary>
        /// Applies an animation request to this geometry. Animation data is created lazily, only
        /// when a named animation is requested. A change of animation name resets time, speed,
        /// cycle count and pauses; a repeat of the same name only updates speed, looping and blend
        /// settings. Exceptions are logged, not thrown.
        /// </summary>
        internal void DoAnimation(AnimationData animationData)
        {
            try
            {
                if (this.ad == null)
                {
                    if (animationData == null || animationData.fbxAnimationId == null) {
                        return;
                    }
                    this.ad = new GInfoAnimationData();
                }
                
                // A null request, or a geometry with no animations, stops playback but keeps the
                // data object.
                if (animationData == null || geometry.animOrderByName == null)
                {
                    this.ad.currentAnimation = null;
                    return;
                }

                // While a counted cycle run is active, new requests are ignored until
                // DecrementCycles brings the count back to zero.
                if (this.ad.animationCycles != 0) {
                    return;
                }

                if (animationData.firstFrame)
                {
                    ad.currentAnimation = animationData.fbxAnimationId;
                    ad.blendAnimation = animationData.blendFbxId;
                    ad.blend = (float) animationData.blend;
                    ad.animationTime = 0f;
                    ad.currentAnimation = null;
                    ad.blendAnimation = null;
                    ad.blend = 0f;

                    // Flag 1 lets IsAnimating report true once, so this state is drawn exactly
                    // once.
                    ad.isSingleFrameAnimation = 1;
                }
                else
                {
                    // A zero time means "keep the current time", so a request cannot jump back to
                    // exactly zero this way.
                    if (animationData.t != 0) {
                        this.ad.animationTime = animationData.t;
                    }
                    this.ad.dontLoop = animationData.dontLoop;
                    if (this.ad.currentAnimation != animationData.fbxAnimationId)
                    {
                        this.ad.currentAnimation = animationData.fbxAnimationId;
                        this.ad.ignorePause = animationData.ignorePause;
                        if (animationData.useBlendedTime) {
                            ad.animationTime = ad.blendAnimationTime;
                        } else {
                            ad.animationTime = 0f;
                        }
                        var animationLengthInFrames = this.geometry.GetAnimationLengthInFrames(animationData.fbxAnimationId);
                        // A one-frame animation is marked 1, so it is drawn once and then treated
                        // as static by IsAnimating.
                        ad.isSingleFrameAnimation = animationLengthInFrames == 1 ? 1 : 0;
                        if (animationData.period > 0) {
                            // Speed in frames per second from the requested period: 30 frames over
                            // a period of 2 gives 15.
                            this.ad.animationSpeed = (float) animationLengthInFrames / animationData.period;
                        } else {
                            this.ad.animationSpeed = (float) animationData.speed;
                        }
                        this.ad.animationCycles = animationData.cycles;
                        if (this.ad.animationCycles > 0)
                        {
                            if (animationData.randomPauseOnCycleB != 0f) {
                                // A nonzero upper bound selects a random pause after each cycle;
                                // otherwise the fixed pause is used. The same pattern applies to
                                // the pause at the start.
                                this.ad.pauseOnCycle = UnityEngine.Random.Range(animationData.randomPauseOnCycleA, animationData.randomPauseOnCycleB);
                            } else {
                                this.ad.pauseOnCycle = animationData.pause;
                            }
                            // Length is only needed for counted cycles, where UpdateAnimation
                            // compares the time against it.
                            this.ad.animationLength = this.geometry.GetAnimationLength(this.ad.currentAnimation, 1f);
                        }
                        if (animationData.randomPauseAtBegB != 0f) {
                            ad.pausingTimer = UnityEngine.Random.Range(animationData.randomPauseAtBegA, animationData.randomPauseAtBegB);
                        } else {
                            ad.pausingTimer = animationData.pauseAtBeg;
                        }
                        ad.forwardAndReverse = animationData.forwardAndReverse;
                        if (ad.forwardAndReverse) {
                            // The forward speed is kept so that DecrementCycles can restore it
                            // after a reversed pass.
                            ad.originalAnimationSpeed = ad.animationSpeed;
                        }
                    } else if (animationData.period == 0) {
                        this.ad.animationSpeed = (float) animationData.speed;
                    }

                    this.ad.blendAnimationSpeed = animationData.blendAnimationSpeed;

                    // Switching the blend target restarts its clock; repeating the same target
                    // keeps it running.
                    if (this.ad.blendAnimation != animationData.blendFbxId)
                    {
                        this.ad.blendAnimation = animationData.blendFbxId;
                        this.ad.blendAnimationTime = 0f;
                    }

                    // A nonzero magnitude makes the blend weight time-driven: UpdateAnimation
                    // recomputes it over blendPeriod, the blend animation's length. Otherwise the
                    // requested blend is fixed.
                    if (animationData.blendMagnitude != 0)
                    {
                        this.ad.blendMagnitude = animationData.blendMagnitude;
                        this.ad.blendPeriod = this.geometry.GetAnimationLength(this.ad.blendAnimation, 1f);
                    }
                    else
                    {
                        this.ad.blend = (float) animationData.blend;
                        this.ad.blendMagnitude = 0f;
                        this.ad.blendPeriod = 0f;
                    }
                    this.ad.returnTo = animationData.returnTo;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Both clips are sent to the shader only when a current and a blend animation exist and
        /// the weight lies strictly between 0 and 1. At a weight of exactly 0 or 1 one clip
        /// suffices, and a detail level of exactly 0.5 also disables this path.
        /// </summary>
        public bool IsNeedsBlending()
        {
            return GraphicsOptions.generalDetailLevelFloat != 0.5f && ad != null && this.ad.currentAnimation != null && this.ad.blendAnimation != null && this.ad.blend != 0f && this.ad.blend != 1f;
        }

        /// <summary>
        /// Picks the single vertex set to upload when no shader blending is done: the static
        /// vertices without animation data, otherwise the blend clip whenever one is set with a
        /// nonzero weight, and the current clip in all other cases.
        /// </summary>
        public Vector3[] GetAppropriateVertices()
        {
            if (ad == null) {
                return geometry.vertices;
            }
            if (ad.blendAnimation == null || ad.blend == 0f) {
                return this.geometry.GetVerticesForAnimationAndTime(ad.currentAnimation, ad.animationTime, ad.dontLoop);
            } else {
                return this.geometry.GetVerticesForAnimationAndTime(ad.blendAnimation, ad.blendAnimationTime, ad.dontLoop);
            }
        }

        /// <summary>
        /// Callers must check for animation data first; unlike GetAppropriateVertices, there is no
        /// null guard.
        /// </summary>
        internal Vector3[] GetMainVertices()
        {
            return this.geometry.GetVerticesForAnimationAndTime(ad.currentAnimation, ad.animationTime, ad.dontLoop);
        }

        public Vector3[] GetBlendVertices()
        {
            return this.geometry.GetVerticesForAnimationAndTime(ad.blendAnimation, ad.blendAnimationTime, ad.dontLoop);
        }

        /// <summary>
        /// One array shared by all instances and reused on every call; it only grows, so callers
        /// must use their own vertex count and not its Length, and must not keep the result across
        /// calls.
        /// </summary>
        private static Vector3[] reusableBlendArray = new Vector3[1000];
        /// <summary>
        /// Blends on the CPU: with blend 0.25, each vertex is 0.75 of the main clip plus 0.25 of
        /// the blend clip, over the shorter of the two arrays.
        /// </summary>
        public Vector3[] GetBlendedVertices()
        {
            var verts = this.geometry.GetVerticesForAnimationAndTime(ad.currentAnimation, ad.animationTime, ad.dontLoop);
            var verts2 = this.geometry.GetVerticesForAnimationAndTime(ad.blendAnimation, ad.blendAnimationTime, ad.dontLoop);
            var length = Mathf.Min(verts2.Length, verts.Length);
            if (reusableBlendArray.Length < length) {
                reusableBlendArray = new Vector3[length];
            }
            float mainLerp = 1 - ad.blend;
            for (var v = 0; v < length; v++) {
                reusableBlendArray[v] = verts[v] * mainLerp + verts2[v] * ad.blend;
            }
            return reusableBlendArray;
        }
    }
    
    /// <summary>
    /// Mutable playback state for one geometry's animation, advanced once per update by
    /// UpdateAnimation and read when the vertex set is chosen.
    /// </summary>
    public class GInfoAnimationData
    {
        public string currentAnimation;
        public int animationCycles = 0;
        public string blendAnimation;
        public float blend;
        public float animationTime;
        public bool dontLoop;
        public bool ignorePause;
        public float originalAnimationSpeed;
        public float animationSpeed;
        public float blendAnimationTime;
        public float pauseOnCycle;
        public float animationLength;
        public float pausingTimer;
        public bool forwardAndReverse;
        public string returnTo;
        public float blendAnimationSpeed;

        public float blendMagnitude;
        public float blendPeriod;
        /// <summary>
        /// 0 means a normal animation, 1 a single-frame animation not yet drawn, and 2 one already
        /// drawn (see Info.IsAnimating).
        /// </summary>
        public int isSingleFrameAnimation = 0;

        /// <summary>
        /// Advances the clocks by the scaled frame time. Ignoring pause also ignores game speed, so
        /// such animations run at speed 1. A pending pause uses up the whole step without advancing
        /// time.
        /// </summary>
        public void UpdateAnimation(float deltaTime)
        {
            if (this.currentAnimation != null)
            {
                if (!ModelThread.IsPausedOrInMenu() || ignorePause)
                {
                    if (this.pausingTimer > 0)
                    {
                        // The pause timer runs at game speed times the absolute speed, so reversed
                        // playback counts down just as fast.
                        this.pausingTimer -= deltaTime * (this.ignorePause ? 1 : ModelThread.GetGameSpeed() * Mathf.Abs(this.animationSpeed));
                        return;
                    }
                    this.animationTime += deltaTime * (this.ignorePause ? 1 : ModelThread.GetActualGameSpeed() * this.animationSpeed);
                    this.blendAnimationTime += deltaTime * ModelThread.GetActualGameSpeed() * this.blendAnimationSpeed;
                    // A blend with a finite period is dropped once its clock passes the period.
                    if (this.blendAnimationTime > this.blendPeriod && this.blendPeriod != 0) {
                        this.blendAnimation = null;
                    }
                    // At the end of a counted cycle, forward-and-reverse playback turns around
                    // just below the end; otherwise one cycle is consumed. Example: 2 cycles
                    // forward-and-reverse give forward, back, forward, back, then returnTo.
                    if (this.animationCycles > 0 && this.animationTime > this.animationLength)
                    {
                        this.pausingTimer = this.pauseOnCycle;
                        if (this.forwardAndReverse) {
                            this.animationTime = this.animationLength - (float) 0.00001;
                            this.animationSpeed = -this.originalAnimationSpeed;
                        } else {
                            DecrementCycles();
                        }
                    }
                    // A reversed pass has finished once time falls below zero.
                    if (this.animationTime < 0f && this.forwardAndReverse) {
                        DecrementCycles();
                    }
                    if (this.blendMagnitude != 0f)
                    {
                        // The weight rises and falls over the blend period, scaled by
                        // blendMagnitude.
                        this.blend = this.blendMagnitude * Utility.BlendInOutQuarter(this.blendAnimationTime, this.blendPeriod);
                    }
                }
            }
        }

        /// <summary>
        /// When the last cycle ends, playback switches to returnTo, which may be null and so stops
        /// the animation. Otherwise time restarts at zero and a reversed direction is turned
        /// forward again.
        /// </summary>
        private void DecrementCycles()
        {
            this.animationCycles--;
            if (this.animationCycles == 0)
            {
                this.currentAnimation = returnTo;
                returnTo = null;
            }
            else
            {
                animationTime = 0f;
                if (this.forwardAndReverse) {
                    this.animationSpeed = this.originalAnimationSpeed;
                }
            }
        }
        
    }

    /// <summary>
    /// Free ranges grouped by exact length, each length holding a stack of start indices; a request
    /// only matches ranges of the same length, never longer ones.
    /// </summary>
    public class BlankList : AutoDictionary<int, Stack<int>>
    {
        internal void AddBlank(int start, int length)
        {
            this[length].Push(start);
        }

        internal void ClearData()
        {
            Clear();
        }

        /// <summary>
        /// Reuses the most recently freed start of this length, or returns NoBlank. Example: after
        /// freeing 12 slots at 40, a request for 12 returns 40 and a request for 13 returns
        /// NoBlank.
        /// </summary>
        internal int GetBlankWithLength(int length)
        {
            Stack<int> s;
            if (TryGetValue(length, out s) && s.Count > 0)
            {
                return s.Pop();
            }
            return NoBlank;
        }
    }

    private void Start()
    {
        // 32-bit indices allow the shared buffer to address more than 65535 vertices.
        Set32BitIndexBuffer();
    }

    public void SetVOCollectionNumber(int v)
    {
        voCollectionNumber = v;
    }

    public virtual void SetRendererCastShadows(bool value)
    {
        GetMeshRenderer().shadowCastingMode = value ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
    }

    /// <summary>
    /// Creates the object's Info only on the first call, so repeated calls keep the original
    /// material set and count the object once; its geometries are placed again on every call.
    /// </summary>
    public void InitVO(VisualObject vo, string materialSetId)
    {
        if (vo.myInfos[voCollectionNumber] == null)
        {
            Info info = new Info() { fbx = vo.spec.fbx.GetGeometryContainer(), materialSetId = materialSetId, vo = vo, spec = vo.spec};
            vo.myInfos[voCollectionNumber] = info;
            voCount++;
        }
        AddVO(vo);
    }

    /// <summary>
    /// Places one geometry: finds or creates a submesh for its material, reserves vertex and
    /// triangle ranges of matching length, then writes the triangle indices and UVs. Positions are
    /// written later by UpdateVerts.
    /// </summary>
    private void AddMesh(GeometryGroup gGroup, Info info, Material materialOverride = null)
    {
        Geometry primitive = gGroup.g;

        int vLen = primitive.vertices.Length;
        int tLen = primitive.triangles.Length;
        int uvLen = primitive.uv.Length;

        if (materialOverride == null) {
            // Without an override, the first material of the object's material set is used.
            materialOverride = primitive.materialSetById[info.materialSetId][0];
        }

        int submesh = GetSubmeshForMaterial(materialOverride);

        DirectAccessList<CustomVertexData1> vertexBuffer1 = GetVertexBuffer1(primitive.vertices.Length * StartingCapacity);
        DirectAccessList<CustomVertexData2> vertexBuffer2 = GetVertexBuffer2(primitive.vertices.Length * StartingCapacity);
        DirectAccessList<CustomVertexData3> vertexBuffer3 = GetVertexBuffer3(primitive.vertices.Length * StartingCapacity);
        DirectAccessList<CustomVertexData4> vertexBuffer4 = GetVertexBuffer4(primitive.vertices.Length * StartingCapacity);
        List<int> triangleBuffer = GetTriangleBuffer(tLen * StartingCapacity, submesh);

        int vStart;
        // Vertex reservation can grow the buffers, so it takes the same lock the worker thread
        // holds while copying into them.
        lock (vBufLock)
        {
            vStart = FindSpaceForVertexBuffers(vertexBuffer1, vertexBuffer2, vertexBuffer3, vertexBuffer4, vLen);
        }
        int tStart = FindSpace(triangleBuffer, 0, tBlankBySubmesh[submesh], tLen);

        GInfo gInfo = info.AddGeometry(gGroup, vStart, submesh, tStart);
        UpdateTriangles(gInfo);
        UpdateUVs(gInfo);
    }

    /// <summary>
    /// Frees one geometry's ranges and forgets it; the ranges become blanks that later geometries
    /// of the same length can reuse.
    /// </summary>
    private void RemoveMesh(Info info, int index)
    {
        GInfo gInfo = info.g[index];

        BlankVertexBuffers(gInfo.v, gInfo.geometry.vertices.Length, true);
        BlankTs(gInfo, true);

        info.g.RemoveAt(index);
        SetUpdateMeshAtFrameEnd();
    }

    /// <summary>
    /// Reuses a freed range of the exact length, or appends length copies of toInsert at the end.
    /// Example: with 300 entries and no blank of 12, it returns 300 and the buffer grows to 312.
    /// </summary>
    private int FindSpace<T>(List<T> buf, T toInsert, BlankList blanks, int length)
    {
        int start = blanks.GetBlankWithLength(length);
        if (start == NoBlank)
        {
            start = buf.Count;
            buf.AddMany(toInsert, length);
        }
        return start;
    }

    /// <summary>
    /// Same as FindSpace, but all four vertex buffers grow together so that one start index stays
    /// valid in each of them.
    /// </summary>
    private int FindSpaceForVertexBuffers(DirectAccessList<CustomVertexData1> buf1, DirectAccessList<CustomVertexData2> buf2, DirectAccessList<CustomVertexData3> buf3, DirectAccessList<CustomVertexData4> buf4, int length)
    {
        int start = vBlanks.GetBlankWithLength(length);
        if (start == NoBlank)
        {
            start = buf1.Count;
            buf1.AddMany(BlankVertex, length);
            buf2.AddMany(default(CustomVertexData2), length);
            buf3.AddMany(default(CustomVertexData3), length);
            buf4.AddMany(default(CustomVertexData4), length);
        }
        return start;
    }

    /// <summary>
    /// Returns the submesh already bound to the material, or a new one. An emptied submesh is
    /// reused before a new one is appended: its old material loses the mapping, and its triangle
    /// buffer and blank list are cleared. The renderer's material array is reset whenever a new
    /// mapping is made.
    /// </summary>
    private int GetSubmeshForMaterial(Material m)
    {
        int subMeshIndex;
        if (subMeshByMaterial.TryGetValue(m, out subMeshIndex))
        {
            return subMeshIndex;
        }
        subMeshIndex = materials.Count;
        // Stops at the first submesh with no live geometries, so unused submesh slots are recycled
        // and the material array does not keep growing.
        foreach (int sm in geometryCountBySubMesh.Keys)
        {
            if (geometryCountBySubMesh[sm] <= 0)
            {
                subMeshIndex = sm;
                subMeshByMaterial.Remove(materials[subMeshIndex]);
                tBlankBySubmesh[subMeshIndex].Clear();
                GetTriangleBuffer(0, subMeshIndex).Clear();
                break;
            }
        }
        if (subMeshIndex == materials.Count)
        {
            materials.Add(m);
        }
        else
        {
            materials[subMeshIndex] = m;
        }
        subMeshByMaterial[m] = subMeshIndex;
        SetMaterials(materials.ToArray());
        return subMeshIndex;
    }

    /// <summary>
    /// Objects with mesh selection are placed by SelectMeshes instead, so nothing is added here for
    /// them.
    /// </summary>
    public void AddVO(VisualObject vo)
    {
        Info info = vo.myInfos[voCollectionNumber];

        if (info.spec.fbx.selectMesh != null)
        {
            return;
        }
        
        foreach (GeometryGroup gGroup in info.fbx.GetGeometries())
        {
            AddMesh(gGroup, info);
        }

        SetUpdateMeshAtFrameEnd();
    }

    /// <summary>
    /// Frees all of the object's ranges but keeps its Info slot and voCount. Resetting lastOffset
    /// and normalsSet makes the next update redraw synchronously and rewrite normals.
    /// </summary>
    internal virtual void RemoveVO(VisualObject vo)
    {
        Info info = vo.myInfos[voCollectionNumber];
        if (info == null)
        {
            return;
        }

        foreach (GInfo g in info.g)
        {
            BlankVertexBuffers(g.v, g.geometry.vertices.Length, true);
            BlankTs(g, true);
        }

        info.g.Clear();
        info.lastOffset = OutOfBounds;
        info.normalsSet = false;

        SetUpdateMeshAtFrameEnd();
    }

    /// <summary>
    /// Hides without freeing: positions move to OutOfBounds and the ranges stay reserved. Only the
    /// position buffer is marked for upload.
    /// </summary>
    public void HideVO(VisualObject vo)
    {
        Info info = vo.myInfos[voCollectionNumber];

        CustomVertexData1[] vertexArray = GetVertexBuffer1(0).GetUnderlyingArray();
        foreach (GInfo g in info.g)
        {
            int end = g.v + g.geometry.vertices.Length;
            for (int v = g.v; v < end; v++)
            {
                vertexArray[v].position = OutOfBounds;
            }
        }

        // Marks the object as never drawn, so the next UpdateVO writes it again synchronously.
        info.lastOffset = OutOfBounds;

        SetUpdateVerts1AtFrameEnd();
    }

    /// <summary>
    /// Frees a geometry's triangle range (writing zeros when actuallyBlank) and lowers the
    /// submesh's live count, which GetSubmeshForMaterial uses to reuse empty submeshes.
    /// </summary>
    private void BlankTs(GInfo gInfo, bool actuallyBlank)
    {
        BlankAt(GetTriangleBuffer(0, gInfo.submesh), 0, tBlankBySubmesh[gInfo.submesh], gInfo.t, gInfo.geometry.triangles.Length, actuallyBlank);
        geometryCountBySubMesh[gInfo.submesh]--;
    }

    /// <summary>
    /// The range is always registered as free; it is overwritten only when actuallyBlank is set.
    /// </summary>
    private void BlankAt<T>(List<T> buf, T value, BlankList blankList, int start, int length, bool actuallyBlank)
    {
        if (actuallyBlank)
        {
            for (int i = start; i < start + length; i++)
            {
                buf[i] = value;
            }
        }
        blankList.AddBlank(start, length);
    }

    /// <summary>
    /// Restores the range to blank vertices in all four buffers so that freed slots render out of
    /// view, then registers the range for reuse.
    /// </summary>
    private void BlankVertexBuffers(int start, int length, bool actuallyBlank)
    {
        DirectAccessList<CustomVertexData1> vertexBuffer1 = GetVertexBuffer1(0);
        DirectAccessList<CustomVertexData2> vertexBuffer2 = GetVertexBuffer2(0);
        DirectAccessList<CustomVertexData3> vertexBuffer3 = GetVertexBuffer3(0);
        DirectAccessList<CustomVertexData4> vertexBuffer4 = GetVertexBuffer4(0);
        if (actuallyBlank)
        {
            for (int i = start; i < start + length; i++)
            {
                vertexBuffer1[i] = BlankVertex;
                vertexBuffer2[i] = default(CustomVertexData2);
                vertexBuffer3[i] = default(CustomVertexData3);
                vertexBuffer4[i] = default(CustomVertexData4);
            }
        }
        vBlanks.AddBlank(start, length);
    }

    /// <summary>
    /// Rewrites an object's vertices when forced, when its transform changed, or while it animates,
    /// and then refreshes normals and the last transform. Worker threads are used only for objects
    /// already drawn and not asked to draw instantly.
    /// </summary>
    public virtual void UpdateVO(VisualObject vo, float timeFactor, bool forceDraw, bool drawInstantly)
    {
        Info info = vo.myInfos[voCollectionNumber];

        if (info.g.Count == 0) {
            return;
        }

        if (!forceDraw && info.lastOffset == vo.position &&
            info.lastScale == vo.scale && info.lastRotation == vo.rotation &&
            !info.IsAnimating())
        {
            return;
        }

        bool useThread = MeshWorkerThreadManager.IsMeshWorkerThreadsBeingUsed();
        // always remake right after creation
        if (useThread && !drawInstantly && info.lastOffset != OutOfBounds)
        {
            MeshWorkerThreadManager.AddToUpdateQueue(this, info, vo.position, vo.scale, vo.rotation, timeFactor);
        } 
        else 
        {
            foreach (GInfo g in info.g)
            {
                if (g.ad != null) {
                    g.ad.UpdateAnimation(Time.deltaTime * timeFactor);
                }
                UpdateVerts(g, vo.position, vo.rotation, vo.scale);
            }
        }
        // Normals and the stored transform are updated even when the worker thread has not yet
        // written the vertices.
        UpdateNormalsIfNeeded(vo, info, vo.rotation);

        info.lastOffset = vo.position;
        info.lastScale = vo.scale;
        info.lastRotation = vo.rotation;

    }

    /// <summary>
    /// Animated or constantly moving objects get normals once, rotated only by the group rotation;
    /// static objects rewrite them whenever their rotation changes. The mesh is flagged only if
    /// some geometry had normals.
    /// </summary>
    private void UpdateNormalsIfNeeded(VisualObject vo, Info info, Quaternion rotation)
    {
        bool updatedNormals = false;
        if (vo.IsHasAnimationOrMovesConstantly()) {
            if (!info.normalsSet) {
                foreach (GInfo g in info.g) {
                    updatedNormals = UpdateNormals(g, Utility.quaternionIdentidy) || updatedNormals;
                }
                info.normalsSet = true;
            }
        } else {
            if (!info.normalsSet || info.lastRotation != rotation) {
                foreach (GInfo g in info.g) {
                    updatedNormals = UpdateNormals(g, rotation) || updatedNormals;
                }
                info.normalsSet = true;
            }
        }
        if (updatedNormals) {
            SetUpdateMeshAtFrameEnd();
        }
    }

    /// <summary>
    /// Called by the worker thread with precomputed data for one geometry. It runs under the
    /// vertex-buffer lock and copies positions, per-vertex offset, rotation and blend, blend
    /// vertices and scale into the shared buffers. Each copy treats a CustomVertexData1 as one
    /// Vector3 wide and a CustomVertexData3 as 32 bytes.
    /// </summary>
    public unsafe void UpdateVertsFromWorkerThread(GInfo gInfo, Vector3[] verts, CustomVertexData3[] offsetRotationBlend, CustomVertexData4[] blendV, Vector3 scale, int length)
    {
        lock (vBufLock)
        {
            var vertexBuffer1Array = GetVertexBuffer1(verts.Length * StartingCapacity).GetUnderlyingArray();
            var vertexBuffer2Array = GetVertexBuffer2(verts.Length * StartingCapacity).GetUnderlyingArray();
            var vertexBuffer3Array = GetVertexBuffer3(verts.Length * StartingCapacity).GetUnderlyingArray();
            var v = gInfo.v;
            fixed (Vector3* ptr = &verts[0])
            {
                fixed (void* ptr2 = &vertexBuffer1Array[v])
                {
                    UnsafeUtility.MemCpy(ptr2, ptr, length * sizeof(Vector3));
                }
            }
            SetUpdateVerts1AtFrameEnd();
            // Only the first vertex is compared, because all of a geometry's vertices always
            // receive the same value; the whole range is copied only when that value differs.
            if (vertexBuffer3Array[v].texcoord1 != offsetRotationBlend[0].texcoord1 || vertexBuffer3Array[v].texcoord2 != offsetRotationBlend[0].texcoord2 || vertexBuffer3Array[v].texcoord5 != offsetRotationBlend[0].texcoord5)
            {
                fixed (void* ptr4 = &offsetRotationBlend[0])
                {
                    fixed (void* ptr3 = &vertexBuffer3Array[v])
                    {
                        UnsafeUtility.MemCpy(ptr3, ptr4, length * 32);
                    }
                }
                SetUpdateVerts3AtFrameEnd();
            }
            if (blendV != null)
            {
                var vertexBuffer4Array = GetVertexBuffer4(0).GetUnderlyingArray();
                fixed (void* frompointer = &blendV[0])
                {
                    fixed (void* topointer = &vertexBuffer4Array[v])
                    {
                        UnsafeUtility.MemCpy(topointer, frompointer, length * sizeof(Vector3));
                    }
                }
                SetUpdateVerts4AtFrameEnd();
            }
            // Scale is compared the same way, by the first vertex of the range, and then written
            // to every vertex.
            if (vertexBuffer2Array[v].texcoord3 != scale)
            {
                for (int i = 0; i < length; i++)
                {
                    vertexBuffer2Array[v + i].texcoord3 = scale;
                }
                SetUpdateVerts2AtFrameEnd();
            }
            
        }
    }

    /// <summary>
    /// Places a new object with the same geometry groups and submesh materials as another Info,
    /// shares its animation state, and draws it at once at its current transform. Objects that
    /// already have an Info here are ignored.
    /// </summary>
    internal void AddVOWithInfo(VisualObject vo, Info i, List<Material> materials)
    {
        if (vo.myInfos[voCollectionNumber] != null)
        {
            return;
        }

        Info info = new Info() { vo = vo, spec = i.spec, materialSetId = i.materialSetId, fbx = i.fbx };
        vo.myInfos[voCollectionNumber] = info;
        voCount++;

        foreach (GInfo gInfo in i.g)
        {
            // Materials are taken from the caller's list by the source geometry's submesh number,
            // so that list must use this collection's submesh indexing.
            AddMesh(gInfo.gGroup, info, materials[gInfo.submesh]);
        }

        info.CopyAnimationDataFrom(i);

        info.lastOffset = vo.position;
        info.lastRotation = vo.rotation;
        info.lastScale = vo.scale;

        foreach (GInfo g in info.g)
        {
            UpdateVerts(g, info.lastOffset, info.lastRotation, info.lastScale);
        }
        UpdateNormalsIfNeeded(vo, info, info.lastRotation);

        SetUpdateMeshAtFrameEnd();
    }

    /// <summary>
    /// Drops the object's slot and count. It does not free buffer ranges, so RemoveVO is expected
    /// to run first; once no objects remain, everything is cleared.
    /// </summary>
    internal void RemoveInfoForVO(VisualObject vo)
    {
        if (vo.myInfos[voCollectionNumber] == null)
        {
            return;
        }

        vo.myInfos[voCollectionNumber] = null;

        voCount--;

        if (voCount <= 0)
        {
            ClearMaterialsBlanksAndBuffers();
            voCount = 0;
        }
    }

    /// <summary>
    /// Resets materials, submesh mappings, counts and every blank list, then clears the buffers.
    /// </summary>
    private void ClearMaterialsBlanksAndBuffers()
    {
        materials.Clear();
        SetMaterials(new Material[0]);
        subMeshByMaterial.Clear();
        geometryCountBySubMesh.Clear();

        vBlanks.ClearData();
        foreach (BlankList blanks in tBlankBySubmesh.Values)
        {
            blanks.ClearData();
        }
        tBlankBySubmesh.Clear();
        ClearBuffers();
    }

    public virtual void ClearEverything()
    {
        voCount = 0;
        ClearMaterialsBlanksAndBuffers();
        WipeBuffers();
    }

    /// <summary>
    /// Writes one geometry's current state: scale into buffer 2, offset, combined rotation and
    /// blend weight into buffer 3, vertex positions into buffer 1, and the blend clip into buffer 4
    /// when blending. Each write is flagged for upload at frame end.
    /// </summary>
    private unsafe void UpdateVerts(GInfo gInfo, Vector3 offset, Quaternion objectAngle, Vector3 scale)
    {
        var vertexBuffer1Array = GetVertexBuffer1(0).GetUnderlyingArray();
        var vertexBuffer2Array = GetVertexBuffer2(0).GetUnderlyingArray();
        var vertexBuffer3Array = GetVertexBuffer3(0).GetUnderlyingArray();

        int v = gInfo.v;
        Vector4 combinedQuat;
        // Folds the group's own scale, rotation and offset into the object transform before any
        // comparison or write.
        PerMeshCalculation(gInfo, ref offset, objectAngle, ref scale, out combinedQuat);

        int vLen = gInfo.geometry.vertices.Length;
        Vector3[] verts;
        Vector3[] blendVerts = null;
        float blendMagnitude = 0f;
        // When blending, both clips are uploaded together with the weight, so the mix is done in
        // the shader and not by GetBlendedVertices.
        if (gInfo.IsNeedsBlending()) {
            verts = gInfo.GetMainVertices();
            blendVerts = gInfo.GetBlendVertices();
            blendMagnitude = gInfo.ad.blend;
        } else {
            verts = gInfo.GetAppropriateVertices();
        }

        lock (vBufLock)
        {
            if (vertexBuffer2Array[v].texcoord3 != scale)
            {
                for (int i = 0; i < vLen; i++)
                {
                    vertexBuffer2Array[v + i].texcoord3 = scale;
                }
                SetUpdateVerts2AtFrameEnd();
            }

            if (vertexBuffer3Array[v].texcoord1 != offset || vertexBuffer3Array[v].texcoord2 != combinedQuat || vertexBuffer3Array[v].texcoord5 != blendMagnitude)
            {
                CustomVertexData3 value = new CustomVertexData3();
                value.texcoord1 = offset;
                value.texcoord2 = combinedQuat;
                value.texcoord5 = blendMagnitude;
                fixed (void* ptr = &vertexBuffer3Array[v])
                {
                    // Replicates one 32-byte value vLen times, so every vertex of the geometry
                    // carries the same offset, rotation and blend weight.
                    UnsafeUtility.MemCpyReplicate(ptr, &value, 32, vLen);
                }
                SetUpdateVerts3AtFrameEnd();
            }

            fixed (Vector3* frompointer = &verts[0])
            {
                fixed (CustomVertexData1* topointer = &vertexBuffer1Array[v])
                {
                    // Copies only raw positions; offset, rotation and scale are applied from the
                    // other buffers.
                    UnsafeUtility.MemCpy(topointer, frompointer, vLen * sizeof(Vector3));
                }
            }
            SetUpdateVerts1AtFrameEnd();
            
            if (blendVerts != null)
            {
                var vertexBuffer4Array = GetVertexBuffer4(0).GetUnderlyingArray();
                fixed (Vector3* frompointer = &blendVerts[0])
                {
                    fixed (CustomVertexData4* topointer = &vertexBuffer4Array[v])
                    {
                        UnsafeUtility.MemCpy(topointer, frompointer, vLen * sizeof(Vector3));
                    }
                }
                SetUpdateVerts4AtFrameEnd();
            }
        }
    }

    /// <summary>
    /// Combines object and group transforms. Scale is multiplied first, the rotation becomes object
    /// times group, and the group offset is scaled by the combined scale and rotated by the object
    /// rotation only. Example: object at (5,0,5) with identity rotation and scale 2, group offset
    /// (0,1,0), gives offset (5,2,5). Identity and unit checks skip needless math.
    /// </summary>
    public static void PerMeshCalculation(GInfo gInfo, ref Vector3 offset, Quaternion objectAngle, ref Vector3 scale, out Vector4 combinedQuat)
    {
        if (gInfo.gGroup.scale.x != 1f || gInfo.gGroup.scale.y != 1f || gInfo.gGroup.scale.z != 1f)
        {
            scale.Scale(gInfo.gGroup.scale);
        }
        if (gInfo.gGroup.rotation.x != 0 || gInfo.gGroup.rotation.y != 0 || gInfo.gGroup.rotation.z != 0 || gInfo.gGroup.rotation.w != 1)
        {
            Quaternion q = objectAngle * gInfo.gGroup.rotation;
            combinedQuat = new Vector4(q.x, q.y, q.z, q.w);
        }
        else
        {
            combinedQuat = new Vector4(objectAngle.x, objectAngle.y, objectAngle.z, objectAngle.w);
        }
        // we need to do this after we set "scale" because the offsets are dependent on scale.
        if (gInfo.gGroup.offset.x != 0 || gInfo.gGroup.offset.y != 0 || gInfo.gGroup.offset.z != 0)
        {
            if (scale.x != 1f || scale.y != 1f || scale.z != 1f)
            {
                if (objectAngle.x != 0 || objectAngle.y != 0 || objectAngle.z != 0 || objectAngle.w != 1) {
                    offset = offset + objectAngle * Vector3.Scale(gInfo.gGroup.offset, scale);
                } else {
                    offset = offset + Vector3.Scale(gInfo.gGroup.offset, scale);
                }
            }
            else
            {
                if (objectAngle.x != 0 || objectAngle.y != 0 || objectAngle.z != 0 || objectAngle.w != 1) {
                    offset = offset + objectAngle * gInfo.gGroup.offset;
                } else {
                    offset = offset + gInfo.gGroup.offset;
                }
            }
        }
    }

    /// <summary>
    /// Copies the geometry's indices into its triangle range, shifted by its first vertex: index 3
    /// of a geometry at vertex 120 becomes 123. It also counts the geometry as live in its submesh.
    /// </summary>
    private void UpdateTriangles(GInfo gInfo)
    {
        int[] triangles = gInfo.geometry.triangles;
        List<int> triangleBuffer = GetTriangleBuffer(triangles.Length * StartingCapacity, gInfo.submesh);

        for (int i = 0; i < triangles.Length; i++)
        {
            triangleBuffer[gInfo.t + i] = triangles[i] + gInfo.v;
        }
        geometryCountBySubMesh[gInfo.submesh]++;
    }

    /// <summary>
    /// UVs are written once at placement, since they do not change with transform or animation.
    /// </summary>
    private void UpdateUVs(GInfo gInfo)
    {
        Vector2[] uvs = gInfo.geometry.uv;
        var vertexBuffer2Array = GetVertexBuffer2(uvs.Length * StartingCapacity).GetUnderlyingArray();

        for (int i = 0; i < uvs.Length; i++)
        {
            vertexBuffer2Array[gInfo.v + i].texcoord0 = uvs[i];
        }
    }

    /// <summary>
    /// Writes normals rotated by the given angle times the group rotation, copying them unchanged
    /// when the result is identity. Returns false for geometries without normals, so no mesh update
    /// is requested for them.
    /// </summary>
    private bool UpdateNormals(GInfo gInfo, Quaternion objectAngle)
    {
        if (gInfo.geometry.normals == null)
        {
            return false;
        }

        Vector3[] normals = gInfo.geometry.normals;
        var vertexBuffer2Array = GetVertexBuffer2(normals.Length * StartingCapacity).GetUnderlyingArray();

        Quaternion combined = objectAngle * gInfo.gGroup.rotation;
        if (combined != Quaternion.identity) {
            for (int i = 0; i < normals.Length; i++)
            {
                vertexBuffer2Array[gInfo.v + i].normal = combined * normals[i];
            }
        } else {
            for (int i = 0; i < normals.Length; i++)
            {
                vertexBuffer2Array[gInfo.v + i].normal = normals[i];
            }
        }
        return true;
    }

    /// <summary>
    /// Replaces an object's geometries with a selection from its container. Each name pattern in
    /// selectMesh.meshes becomes a regex after parameter substitution, and one matching geometry is
    /// picked by the supplied random number. Chances and incompatibilities can skip a pattern, and
    /// texture filters can pick a texture for the chosen mesh.
    /// </summary>
    internal void SelectMeshes(VisualObject vo, FBXSpec.SelectMesh selectMesh, List<int> parameterNumbers, List<int> randomNumbers
            ,List<int> randomTextureNumbers)
    {
        Info info = vo.myInfos[voCollectionNumber];
        RemoveVO(vo);

        string[] parameters = new string[selectMesh.parameters.Count];

        for (int p = 0; p < selectMesh.parameters.Count; p++)
        {
            if (p >= parameterNumbers.Count)
            {
                // Each parameter becomes an alternation with "all", for example "(?:all|red)". A
                // missing parameter number falls back to the first option, and larger numbers wrap
                // around with Utility.Mod.
                parameters[p] = @"(?:all|" + selectMesh.parameters[p][0] + @")";
            }
            else
            {
                parameters[p] = @"(?:all|" + selectMesh.parameters[p][Utility.Mod(parameterNumbers[p], selectMesh.parameters[p].Length)] + @")";
            }
        }
        List<GeometryGroup> candidates = new List<GeometryGroup>();

        HashSet<string> incompatible = null;
        if (selectMesh.inCompatibleMeshes != null) {
            incompatible = HashSetPool<string>.GetHashSet();
        }

        for (int sm = 0; sm < selectMesh.meshes.Length; sm++)
        {
            int chance;
            if (selectMesh.meshChance != null && selectMesh.meshChance.TryGetValue(selectMesh.meshes[sm], out chance))
            {
                // A chance of 30 keeps the mesh only for random numbers of 70 or more, assuming
                // they range from 0 to 99.
                if (randomNumbers[sm] < 100 - chance)
                {
                    continue;
                }
            }

            string[] incompatialleList;
            if (selectMesh.inCompatibleMeshes != null && selectMesh.inCompatibleMeshes.TryGetValue(selectMesh.meshes[sm], out incompatialleList))
            {
                // A mesh is skipped if any mesh picked earlier in this call is in its
                // incompatibility list, so the order of meshes matters.
                if (Utility.ContainsOneOf(incompatible, incompatialleList))
                {
                    continue;
                }
            }

            string nameGroup = selectMesh.meshes[sm];
            // Parameters are inserted into the pattern's format slots: "body_{0}" with parameter 0
            // "(?:all|red)" gives "body_(?:all|red)".
            string regex = String.Format(nameGroup, parameters);
            
            foreach (GeometryGroup gGroup in info.fbx.GetGeometries())
            {
                if (Regex.Match(gGroup.g.name, regex).Success)
                {
                    candidates.Add(gGroup);
                }
            }

            // The random number picks one candidate, wrapping by the candidate count.
            GeometryGroup selected = candidates[randomNumbers[sm] % candidates.Count];
            AddMesh(selected, info);

            if (selectMesh.inCompatibleMeshes != null)
            {
                incompatible.Add(selected.g.name);
            }
            
            // The candidate list is reused for the next pattern.
            candidates.Clear();

            if (selectMesh.textureFilters != null && randomTextureNumbers != null)
            {
                string meshName = selected.g.name;
                string textureNameGroup;
                try {
                    textureNameGroup = selectMesh.textureFilters[meshName];
                } catch (Exception e){
                    throw new Exception("Mesh name {0} is not in {1}'s fbx.textureFilters".Insert(meshName, vo.name), e);
                }
                string textureRegex = String.Format(textureNameGroup, parameters);
                List<string> textureCandidates = new List<string>();

                foreach (string texture in selectMesh.textures)
                {
                    if (Regex.Match(texture, textureRegex).Success)
                    {
                        textureCandidates.Add(texture);
                    }
                }

                // The chosen texture applies only to the geometry whose name equals the selected
                // mesh.
                SetDynamicPropertiesIfGeometryNameSatisfies(vo, n => n == meshName, 0, 
                    textureCandidates[randomTextureNumbers[sm] % textureCandidates.Count], 
                    null, 0);
            }
        }

        if (selectMesh.inCompatibleMeshes != null)
        {
            incompatible.ReturnToHashSetPool();
        }
        
        SetUpdateMeshAtFrameEnd();
    }

    /// <summary>
    /// Adjusts how many copies of the matching geometries an object has, where matching means named
    /// in meshNames, or all geometries when meshNames is null. The current copy count is derived
    /// from the number of placed geometries. Added copies take their offset and angle from
    /// positions by copy index; surplus copies are removed from the end of the geometry list.
    /// </summary>
    internal void DuplicateMeshes(VisualObject vo, string[] meshNames, float[][] positions, int upTo, bool countFirst)
    {
        if (!countFirst) {
            upTo--;
        }
        Info info = vo.myInfos[voCollectionNumber];
        List<GeometryGroup> candidates = ListPool<GeometryGroup>.GetList();
        candidates.AddRange(info.fbx.GetGeometries());

        List<int> matching = ListPool<int>.GetList();
        List<int> nonMatching = ListPool<int>.GetList();

        int index = 0;
        foreach (GeometryGroup gGroup in candidates)
        {
            if (meshNames == null || meshNames.Contains(gGroup.g.name)) {
                matching.Add(index);
            } else {
                nonMatching.Add(index);
            }
            index++;
        }

        // Example: 2 matching and 1 other geometry with 5 placed gives (5 - 1) / 2 = 2 copies.
        int upto = (info.g.Count - nonMatching.Count) / matching.Count;
        if (!countFirst) {
            upto --;
        } else {
            // When the first copy counts, the existing matching geometries are moved to the first
            // entry of positions, where the fourth value is a rounded angle.
            foreach (var i in matching) {
                foreach (GInfo gInfo in info.g)
                {
                    if (gInfo.geometry == candidates[i].g)
                    {
                        gInfo.gGroup.offset = new Vector3(positions[0][0], positions[0][1], positions[0][2]);
                        gInfo.gGroup.angle = Mathf.RoundToInt(positions[0][3]);
                        break;
                    }
                }
            }
        }
        
        if (upto < upTo)
        {
            for (int i = upto; i < upTo; i++)
            {
                foreach (int m in matching)
                {
                    // Each new copy gets its own GeometryGroup built from the source, so its
                    // offset and angle are set without changing the original.
                    GeometryGroup gGroup = new GeometryGroup(candidates[m]);
                    gGroup.offset = new Vector3(positions[i][0], positions[i][1], positions[i][2]);
                    gGroup.angle = Mathf.RoundToInt(positions[i][3]);
                    AddMesh(gGroup, info);
                }
            }
        }
        else if (upto > upTo)
        {
            for (int i = upto; i > upTo; i--)
            {
                foreach (int m in matching)
                {
                    // Removal always takes the last placed geometry, which relies on copies having
                    // been appended after the originals.
                    RemoveMesh(info, info.g.Count - 1);
                }
            }
        }

        ListPool<GeometryGroup>.ReturnToListPool(candidates);
        ListPool<int>.ReturnToListPool(matching);
        ListPool<int>.ReturnToListPool(nonMatching);

        SetUpdateMeshAtFrameEnd();
    }

    /// <summary>
    /// Sets a uniform group scale on geometries with the given names. With a transform, offset is
    /// constantTransform / size + linearTransform, for example size 2, constant (0,4,0) and linear
    /// (0,1,0) give (0,3,0), and the rotation becomes the constant Euler angle. Buffers are only
    /// rewritten on the next vertex update.
    /// </summary>
    internal void SetSpecialScaling(VisualObject vo, float size, string[] scaleTheseMeshes, FBXSpec.ScaleTransform scaleTransform)
    {
        Info info = vo.myInfos[voCollectionNumber];
        Quaternion specialAngle = Utility.quaternionIdentidy;
        if (scaleTransform != null) {
            specialAngle = Quaternion.Euler(scaleTransform.constantEuler);
        }
        foreach (string meshName in scaleTheseMeshes)
        {
            foreach (GInfo gInfo in info.g)
            {
                if (gInfo.geometry.name == meshName)
                {
                    gInfo.gGroup.scale = new Vector3(size, size, size);
                    if (scaleTransform != null) {
                        gInfo.gGroup.offset = (scaleTransform.constantTransform / size) + scaleTransform.linearTransform;
                        gInfo.gGroup.rotation = specialAngle;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Moves the chosen geometries to a dynamic variant of their current material with the given
    /// hue, textures (".png" is appended) and desaturation. The old material is kept so that
    /// SwitchToDefaultMaterials can restore it; a null predicate selects every geometry.
    /// </summary>
    public virtual void SetDynamicPropertiesIfGeometryNameSatisfies(VisualObject vo, Func<string, bool> satisfies, float hueShift, string mainTexture, string patternTexture, float desaturated)
    {
        foreach (GInfo gInfo in vo.myInfos[voCollectionNumber].g)
        {
            if (satisfies == null || satisfies(gInfo.geometry.name))
            {
                Material oldMaterial = materials[gInfo.submesh];
                gInfo.tempDefaultMaterial = oldMaterial;
                int newMatIndex = GetSubmeshForMaterial(Backbone.instance.meshStore.GetDynamicMaterial(oldMaterial, hueShift,
                        mainTexture == null ? null : mainTexture + ".png",
                        patternTexture == null ? null : patternTexture + ".png", desaturated));
                SwitchToSubmesh(gInfo, newMatIndex);
            }
        }
    }

    /// <summary>
    /// Keeps each geometry's dynamic settings and changes only its desaturation, as 1 or 0. The
    /// current material is saved as the one to restore.
    /// </summary>
    public virtual void SetDesaturated(VisualObject vo, bool desaturated)
    {
        foreach (GInfo gInfo in vo.myInfos[voCollectionNumber].g)
        {
            Material oldMaterial = materials[gInfo.submesh];
            DynamicMaterialProps props = Backbone.instance.meshStore.GetDynamicPropsOfMaterial(oldMaterial);
            gInfo.tempDefaultMaterial = oldMaterial;
            int newMatIndex = GetSubmeshForMaterial(Backbone.instance.meshStore.GetDynamicMaterial(props.material, props.hueShift, 
                props.mainTex, props.patternTex, desaturated ? 1f : 0f));
            SwitchToSubmesh(gInfo, newMatIndex);
        }
    }

    /// <summary>
    /// Moves every geometry to a fade copy of its material, created on demand and shared through
    /// fadeMats, and remembers the previous material.
    /// </summary>
    internal void SwitchToFadeMaterials(VisualObject vo, HashSet<FadeManager.MaterialValue> fadeMats)
    {
        foreach (GInfo gInfo in vo.myInfos[voCollectionNumber].g)
        {
            Material oldMaterial = materials[gInfo.submesh];
            gInfo.tempDefaultMaterial = oldMaterial;
            int newMatIndex = GetFadeMaterial(oldMaterial, fadeMats);
            SwitchToSubmesh(gInfo, newMatIndex);
        }
    }

    /// <summary>
    /// Moves geometries back to the material saved by the last switch. Only one level is kept, so
    /// after two switches in a row this restores the intermediate material, not the first.
    /// </summary>
    public virtual void SwitchToDefaultMaterials (VisualObject vo)
    {
        foreach (GInfo gInfo in vo.myInfos[voCollectionNumber].g)
        {
            if (gInfo.tempDefaultMaterial != null)
            {
                int newMatIndex = GetSubmeshForMaterial(gInfo.tempDefaultMaterial);
                SwitchToSubmesh(gInfo, newMatIndex);
                gInfo.tempDefaultMaterial = null;
            }
            
        }
    }

    

    /// <summary>
    /// Finds the fade copy by the base name plus "-f", or creates one from the "Fade" material with
    /// the base texture and registers it with its current alpha. The render queue adds 2726 unless
    /// the base name contains "Transparent": a base queue of 2000 gives 4726.
    /// </summary>
    private int GetFadeMaterial(Material baseMaterial, HashSet<FadeManager.MaterialValue> fadeMats)
    {
        Material actualMaterial = null;
        foreach (FadeManager.MaterialValue fadeMat in fadeMats)
        {
            if (fadeMat.m.name == baseMaterial.name + "-f")
            {
                actualMaterial = fadeMat.m;
                break;
            }
        }

        if (actualMaterial == null)
        {
            actualMaterial = new Material(Backbone.instance.resourceManager.materialByName["Fade"]);
            actualMaterial.SetTexture("_MainTex", baseMaterial.GetTexture("_MainTex"));
            actualMaterial.name = baseMaterial.name + "-f";
            actualMaterial.renderQueue = (baseMaterial.name.Contains("Transparent")? 
                0 : 2726) + baseMaterial.renderQueue;
            fadeMats.Add(new FadeManager.MaterialValue(actualMaterial, actualMaterial.color.a));
        }

        return GetSubmeshForMaterial(actualMaterial);
    }

    /// <summary>
    /// Moves only the geometry's triangles: they are blanked and freed in the old submesh, then a
    /// range of the same length is found in the new one and rewritten. Vertex data stays where it
    /// is.
    /// </summary>
    private void SwitchToSubmesh(GInfo gInfo, int newSubmesh)
    {
        if (gInfo.submesh == newSubmesh)
        {
            return;
        }

        BlankTs(gInfo, true);

        gInfo.submesh = newSubmesh;
        gInfo.t = FindSpace(GetTriangleBuffer(0, gInfo.submesh), 0, tBlankBySubmesh[gInfo.submesh], 
            gInfo.geometry.triangles.Length);
        UpdateTriangles(gInfo);

        SetUpdateMeshAtFrameEnd();
    }

    /// <summary>
    /// Forwards the same request to every geometry of the object; each one decides on its own
    /// whether it animates.
    /// </summary>
    internal void DoAnimation(VisualObject vo, AnimationData animationData)
    {
        foreach (GInfo gInfo in vo.myInfos[voCollectionNumber].g)
        {
            gInfo.DoAnimation(animationData);
        }
    }

    /// <summary>
    /// An object counts as contained while its slot is filled, even after RemoveVO has freed its
    /// geometries.
    /// </summary>
    internal bool ContainsVisualObject(VisualObject vo)
    {
        return vo.myInfos[voCollectionNumber] != null;
    }
}
