using System;
using System.Collections.Generic;
using UnityEngine;
using ZalsaRix.Fbx;

/// <summary>
/// What an object looks like in the game scene: a pooled game object (GameScene.GetInstance)
/// whose transform is the object's place, angle and size, with a box collider around its model
/// and an audio source made on demand. Its model is drawn one of two ways:
/// - in a shared collection (voCollection, when the spec names one): its geometry sits in the
///   collection's combined vertex buffers, and every change of place, angle, size or pose is
///   written there (VOCollection.UpdateVO);
/// - on its own: one MeshController child per geometry, moved by the transform and animated by
///   the MeshControllerManager; prefab objects keep their prefab's meshes this way too.
/// Render thread only, apart from AssignObjectData and IsOnScreen.
/// </summary>
public class VisualObject : MonoBehaviour
{
    /// <summary>
    /// VOCollection parks vertices here when they are freed or hidden and sets an Info's
    /// lastOffset to it until the geometry is drawn again.
    /// </summary>
    private static readonly Vector3 NotDrawn = new Vector3(0f, 10000f, 0f);
    /// <summary>
    /// How high the bottom of the collider of an object flagged adjustColliderForPaintingUnder is
    /// raised, so clicks at floor level reach the floor under it.
    /// </summary>
    private const float PaintingUnderClearance = 0.1f;
    private static Dictionary<ObjectSpec, Bounds> modelBoundsBySpec = new Dictionary<ObjectSpec, Bounds>();

    public ObjectSpec spec;
    /// <summary>
    /// This object's record in each collection holding it: slot 0 its collection, 1 and 2 that
    /// collection's two highlight collections.
    /// </summary>
    public VOCollection.Info[] myInfos = new VOCollection.Info[3];
    /// <summary>
    /// The shared collection it is drawn in, or null when it is drawn with its own meshes.
    /// </summary>
    public HighlightableVOCollection voCollection;
    /// <summary>
    /// Drawn with a UI material set (for the interface) rather than "Standard": always with its
    /// own meshes.
    /// </summary>
    public bool usingCanvasRenderer;
    private string materialSetId;
    public BoxCollider boxCollider;
    public bool dirtynessNotZero;
    /// <summary>
    /// A note for debugging, set by the visual debugger.
    /// </summary>
    public string debugString;

    private AudioSource _audioSource;
    private ObjectData objectData;

    private List<MeshController> meshControllers = new List<MeshController>();
    /// <summary>
    /// The controllers made from the model, in model order.
    /// </summary>
    private List<MeshController> modelMeshControllers = new List<MeshController>();
    private List<MeshController> duplicateMeshControllers = new List<MeshController>();
    private List<MeshController> extraMeshes = new List<MeshController>();
    private Dictionary<MeshController, bool> activeBeforeHide = new Dictionary<MeshController, bool>();

    private bool hidden;
    private bool hiddenByCamera;
    private bool colliderEnabledBeforeHide;
    private bool needsFrameUpdates;
    private volatile bool onScreen = true;
    private int highlight = -1;

    private bool alwaysVisible1stPerson;
    private bool canBeHidden;
    private bool canBeHidden1stPerson;

    private bool shadowsActive = true;
    private List<string> shadowlessMeshes = new List<string>();

    private AnimationData lastAnimation;
    private bool hasDynamicProperties;
    private float hueShift;
    private string mainTexture;
    private string patternTexture;
    private float desaturation;
    private bool desaturated;
    private float dirtyness;
    private Dictionary<MeshController, Material[]> dirtyMaterials = new Dictionary<MeshController, Material[]>();

    #region Creating and pooling

    /// <summary>
    /// A visual object of the spec (from its pool), edited by the spec's handlers.
    /// </summary>
    public static VisualObject CreateVO(ObjectSpec spec)
    {
        return CreateVOAt(spec, null, 0);
    }

    /// <summary>
    /// The same, placed at coord (when given) and turned by angle before the spec's handlers edit
    /// it, since some of them choose by place (a floor's checker pattern).
    /// </summary>
    public static VisualObject CreateVOAt(ObjectSpec spec, Coord coord, int angle = 0)
    {
        VisualObject vo = spec.Get<VisualObject>(EventsSpec.CreateVO);
        if (vo == null)
        {
            Debug.LogException(new Exception("Error: spec " + spec.id + " has no visual object."));
            return null;
        }
        if (coord != null)
        {
            vo.SetPositionAndAngles(coord.ToVector(), new Vector3(0f, angle, 0f), true);
        }
        else
        {
            vo.SetEulerAngles(new Vector3(0f, angle, 0f), true);
        }
        spec.Do(EventsSpec.EditVisualObject, vo);
        return vo;
    }

    /// <summary>
    /// The key of the pool it goes back to.
    /// </summary>
    public string voId
    {
        get { return spec == null ? null : spec.id; }
    }

    public bool Matches(ObjectSpec spec)
    {
        return this.spec == spec;
    }

    /// <summary>
    /// Sets up a new pooled object with the spec's model, drawn with the given material set.
    /// </summary>
    public void AssignFBXModel(ObjectSpec spec, string materialSetId)
    {
        this.spec = spec;
        this.materialSetId = materialSetId;
        usingCanvasRenderer = materialSetId != Geometry.Standard;
        FBXSpec fbx = spec.fbx;
        if (fbx.voCollection != null && !usingCanvasRenderer)
        {
            VOCollectionManager manager = Backbone.instance.gameScene.voCollectionManager;
            voCollection = manager.GetVOCollection(fbx.voCollection, fbx.shadowDetailLevel);
            voCollection.InitVO(this, materialSetId);
        }
        else
        {
            foreach (GeometryGroup gGroup in fbx.GetGeometryContainer().GetGeometries())
            {
                modelMeshControllers.Add(MeshController.Create(transform, gGroup, materialSetId));
            }
            RefreshMeshControllers();
        }
        boxCollider = gameObject.AddComponent<BoxCollider>();
        gameObject.AddComponent<SubCollider>().visualObject = this;
        colliderEnabledBeforeHide = true;
    }

    /// <summary>
    /// Sets up a new pooled object made from a prefab, whose mesh renderers already have their
    /// controllers. The pool sets the spec afterwards.
    /// </summary>
    public void SetupPrefab()
    {
        materialSetId = Geometry.Standard;
        foreach (Collider collider in GetComponentsInChildren<Collider>(true))
        {
            if (collider.GetComponent<SubCollider>() == null)
            {
                collider.gameObject.AddComponent<SubCollider>().visualObject = this;
            }
        }
        boxCollider = GetComponent<BoxCollider>();
        if (boxCollider == null)
        {
            boxCollider = GetComponentInChildren<BoxCollider>(true);
        }
        if (boxCollider == null)
        {
            boxCollider = gameObject.AddComponent<BoxCollider>();
            gameObject.AddComponent<SubCollider>().visualObject = this;
        }
        colliderEnabledBeforeHide = true;
        RefreshMeshControllers();
    }

    /// <summary>
    /// Taken from the pool again: shown, clickable and drawn with the model's own geometry.
    /// </summary>
    public void PulledFromMonoPoolForReuse()
    {
        hidden = false;
        hiddenByCamera = false;
        needsFrameUpdates = false;
        onScreen = true;
        highlight = -1;
        desaturated = false;
        RestoreMeshControllersAfterHide();
        if (boxCollider != null)
        {
            boxCollider.enabled = true;
        }
        colliderEnabledBeforeHide = true;
        if (voCollection != null)
        {
            voCollection.InitVO(this, materialSetId);
        }
    }

    /// <summary>
    /// Back to its pool.
    /// </summary>
    public void Recycle()
    {
        RemoveFromVisualObjectManagerIfAppropriate();
        Backbone.instance.gameScene.RecycleMono(this);
    }

    public void AssignObjectData(ObjectData o)
    {
        objectData = o;
    }

    public ObjectData GetAssignedObjectData()
    {
        return objectData;
    }

    void OnDestroy()
    {
        if (voCollection != null && myInfos[0] != null)
        {
            voCollection.RemoveVO(this);
            voCollection.RemoveInfoForVO(this);
        }
        if (lastAnimation != null)
        {
            lastAnimation.ReturnToPool();
            lastAnimation = null;
        }
    }

    #endregion

    #region Place, angle and size

    public Vector3 position
    {
        get { return transform.position; }
    }

    public Quaternion rotation
    {
        get { return transform.rotation; }
    }

    public Vector3 scale
    {
        get { return transform.localScale; }
    }

    /// <summary>
    /// drawInstantly writes the new place at once on this thread; otherwise the collection may hand
    /// the work to a mesh worker thread, or leave it to this object's next frame update.
    /// </summary>
    public void SetPosition(Vector3 position, bool drawInstantly)
    {
        transform.position = position;
        Redraw(drawInstantly);
    }

    public void SetPositionAndAngles(Vector3 position, Vector3 eulerAngles, bool drawInstantly)
    {
        transform.position = position;
        transform.eulerAngles = eulerAngles;
        Redraw(drawInstantly);
    }

    public void SetEulerAngles(Vector3 eulerAngles, bool drawInstantly)
    {
        transform.eulerAngles = eulerAngles;
        Redraw(drawInstantly);
    }

    public void SetRotation(Quaternion rotation)
    {
        transform.rotation = rotation;
        Redraw(false);
    }

    /// <summary>
    /// silent only stores the scale, for an object about to leave its collection.
    /// </summary>
    public void SetScale(Vector3 scale, bool drawInstantly, bool silent)
    {
        transform.localScale = scale;
        if (!silent)
        {
            Redraw(drawInstantly);
        }
    }

    /// <summary>
    /// A grown size: the whole object, or only the named meshes, which then take the size in place
    /// of the model's scale and are placed by scaleTransform.
    /// </summary>
    public void SetSize(float size, string[] scaleTheseMeshes, FBXSpec.ScaleTransform scaleTransform)
    {
        if (scaleTheseMeshes == null)
        {
            SetScale(new Vector3(size, size, size), false, false);
            return;
        }
        if (voCollection != null)
        {
            if (myInfos[0] != null)
            {
                voCollection.SetSpecialScaling(this, size, scaleTheseMeshes, scaleTransform);
                ForceRedraw();
            }
            return;
        }
        foreach (MeshController mc in meshControllers)
        {
            if (mc.gGroup == null || Array.IndexOf(scaleTheseMeshes, mc.name) < 0)
            {
                continue;
            }
            mc.gGroup.scale = new Vector3(size, size, size);
            if (scaleTransform != null)
            {
                // The constant part is divided by size because the offset is scaled by it.
                mc.gGroup.offset = (scaleTransform.constantTransform / size) + scaleTransform.linearTransform;
                mc.gGroup.rotation = Quaternion.Euler(scaleTransform.constantEuler);
            }
            PlaceMeshController(mc, mc.gGroup.offset, mc.gGroup.rotation);
        }
    }

    /// <summary>
    /// Places a controller's child object as the collections place the same geometry: the offset
    /// scaled by the group's scale, then rotated and scaled by the group.
    /// </summary>
    private static void PlaceMeshController(MeshController mc, Vector3 offset, Quaternion rotation)
    {
        mc.transform.localPosition = Vector3.Scale(offset, mc.gGroup.scale);
        mc.transform.localRotation = rotation;
        mc.transform.localScale = mc.gGroup.scale;
    }

    /// <summary>
    /// Writes a change of place, angle or size to the collection. Objects updated every frame
    /// leave it to that update unless it must be drawn at once.
    /// </summary>
    private void Redraw(bool drawInstantly)
    {
        if (voCollection == null || myInfos[0] == null || hidden || hiddenByCamera)
        {
            return;
        }
        if (needsFrameUpdates && !drawInstantly)
        {
            return;
        }
        voCollection.UpdateVO(this, 0f, false, drawInstantly);
    }

    /// <summary>
    /// Draws the whole object again, at once, e.g. after its geometry changed.
    /// </summary>
    private void ForceRedraw()
    {
        if (voCollection == null || myInfos[0] == null || hidden || hiddenByCamera)
        {
            return;
        }
        voCollection.UpdateVO(this, 0f, true, true);
    }

    #endregion

    #region Frame updates and visibility

    public bool IsHasAnimationOrMovesConstantly()
    {
        return spec != null && spec.fbx != null && spec.fbx.HasAnimationsOrMovesConstantly();
    }

    /// <summary>
    /// Objects that animate or move all the time, or that the camera may hide, are updated every
    /// frame; the others only when changed.
    /// </summary>
    public void AddToVisualObjectManagerIfAppropriate()
    {
        if (IsHasAnimationOrMovesConstantly() || canBeHidden || canBeHidden1stPerson)
        {
            needsFrameUpdates = true;
            UpdateCameraVisibility();
        }
    }

    public void RemoveFromVisualObjectManagerIfAppropriate()
    {
        needsFrameUpdates = false;
        if (hiddenByCamera)
        {
            hiddenByCamera = false;
            if (!hidden)
            {
                SetDrawn(true);
            }
        }
    }

    /// <summary>
    /// Whether the camera saw it at its last frame update; read by the model thread.
    /// </summary>
    public bool IsOnScreen()
    {
        return onScreen;
    }

    public void SetCanBeHidden(bool alwaysVisible1stPerson, bool canBeHidden, bool canBeHidden1stPerson)
    {
        this.alwaysVisible1stPerson = alwaysVisible1stPerson;
        this.canBeHidden = canBeHidden;
        this.canBeHidden1stPerson = canBeHidden1stPerson;
    }

    void Update()
    {
        if (spec == null)
        {
            return;
        }
        if (needsFrameUpdates)
        {
            UpdateCameraVisibility();
        }
        if (voCollection == null || hidden || hiddenByCamera)
        {
            return;
        }
        VOCollection.Info info = myInfos[0];
        if (info == null || info.g.Count == 0)
        {
            return;
        }
        if (needsFrameUpdates)
        {
            voCollection.UpdateVO(this, 1f, false, false);
        }
        else if (highlight < 0 && info.lastOffset == NotDrawn)
        {
            // Geometry added since the last draw (chosen meshes, duplicates) is drawn here.
            voCollection.UpdateVO(this, 0f, true, true);
        }
    }

    /// <summary>
    /// Seen from above, small objects are hidden when zoomed out and any hideable object out of
    /// view; in first person, hideable objects out of view unless always visible there.
    /// </summary>
    private void UpdateCameraVisibility()
    {
        Backbone backbone = Backbone.instance;
        CameraControl camera = backbone == null ? null : backbone.worldCamera;
        if (camera == null || camera.cameraInstance == null)
        {
            return;
        }
        onScreen = camera.IsInView(position);
        bool hide;
        if (camera.mouseLook)
        {
            hide = canBeHidden1stPerson && !alwaysVisible1stPerson && !onScreen;
        }
        else
        {
            hide = canBeHidden && (!onScreen || camera.IsZoomedOutLOD(GetRoughSize()));
        }
        if (hide != hiddenByCamera)
        {
            hiddenByCamera = hide;
            if (!hidden)
            {
                SetDrawn(!hide);
            }
        }
    }

    private float GetRoughSize()
    {
        Vector3 s = scale;
        float largestScale = Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
        if (spec.fbx != null && spec.fbx.manualRoughSize != 0f)
        {
            return spec.fbx.manualRoughSize * largestScale;
        }
        return GetModelBounds().size.magnitude * largestScale;
    }

    /// <summary>
    /// Out of sight and not clickable until shown.
    /// </summary>
    public void Hide()
    {
        if (hidden)
        {
            return;
        }
        hidden = true;
        if (boxCollider != null)
        {
            colliderEnabledBeforeHide = boxCollider.enabled;
            boxCollider.enabled = false;
        }
        if (!hiddenByCamera)
        {
            SetDrawn(false);
        }
    }

    public void Show()
    {
        if (!hidden)
        {
            return;
        }
        hidden = false;
        if (boxCollider != null)
        {
            boxCollider.enabled = colliderEnabledBeforeHide;
        }
        if (!hiddenByCamera)
        {
            SetDrawn(true);
        }
    }

    public void ShowModelThread()
    {
        RenderThread.Do(() => Show());
    }

    /// <summary>
    /// In a collection the vertices are parked out of sight (or drawn again); own meshes are
    /// switched off, each switched back to what it was.
    /// </summary>
    private void SetDrawn(bool drawn)
    {
        if (voCollection != null)
        {
            if (myInfos[0] == null)
            {
                return;
            }
            if (drawn)
            {
                voCollection.UpdateVO(this, 0f, true, true);
            }
            else
            {
                voCollection.HideVO(this);
            }
            return;
        }
        if (drawn)
        {
            RestoreMeshControllersAfterHide();
        }
        else
        {
            foreach (MeshController mc in meshControllers)
            {
                if (!activeBeforeHide.ContainsKey(mc))
                {
                    activeBeforeHide[mc] = mc.gameObject.activeSelf;
                }
                mc.gameObject.SetActive(false);
            }
        }
    }

    private void RestoreMeshControllersAfterHide()
    {
        foreach (KeyValuePair<MeshController, bool> kv in activeBeforeHide)
        {
            if (kv.Key != null && !kv.Key.destroyed)
            {
                kv.Key.gameObject.SetActive(kv.Value);
            }
        }
        activeBeforeHide.Clear();
    }

    #endregion

    #region Animation

    /// <summary>
    /// Plays the request on every geometry (null stops them). The request is kept, for meshes added
    /// later, until the next one replaces it and goes back to the pool.
    /// </summary>
    public void DoAnimation(AnimationData animationData)
    {
        if (voCollection != null)
        {
            VOCollection.Info info = myInfos[0];
            if (info != null)
            {
                voCollection.DoAnimation(this, animationData);
                // A highlighted object is drawn from a highlight collection; its geometries share
                // the animation state of the main ones when they had one.
                for (int slot = 1; slot < myInfos.Length; slot++)
                {
                    VOCollection.Info other = myInfos[slot];
                    if (other == null)
                    {
                        continue;
                    }
                    for (int i = 0; i < other.g.Count; i++)
                    {
                        VOCollection.GInfoAnimationData main = i < info.g.Count ? info.g[i].ad : null;
                        if (other.g[i].ad == null && main != null)
                        {
                            other.g[i].ad = main;
                        }
                        else if (other.g[i].ad != main)
                        {
                            other.g[i].DoAnimation(animationData);
                        }
                    }
                }
                if (animationData != null)
                {
                    needsFrameUpdates = true;
                }
                ForceRedraw();
            }
        }
        else
        {
            foreach (MeshController mc in meshControllers)
            {
                mc.DoAnimation(animationData);
            }
        }
        if (lastAnimation != null && lastAnimation != animationData)
        {
            lastAnimation.ReturnToPool();
        }
        lastAnimation = animationData;
    }

    #endregion

    #region Meshes

    /// <summary>
    /// The first of its own meshes (a platform's body), or null in a collection.
    /// </summary>
    public MeshController GetMesh()
    {
        return modelMeshControllers.Count > 0 ? modelMeshControllers[0] : (meshControllers.Count > 0 ? meshControllers[0] : null);
    }

    /// <summary>
    /// A mesh taken from another object and parented to this one (a platform's extensions); it
    /// goes when the object is pooled.
    /// </summary>
    public void AddExtraMesh(MeshController mc)
    {
        extraMeshes.Add(mc);
    }

    public void ClearExtraMeshes()
    {
        foreach (MeshController mc in extraMeshes)
        {
            DestroyMeshController(mc);
        }
        extraMeshes.Clear();
        ClearDuplicates();
        RefreshMeshControllers();
    }

    private void DestroyMeshController(MeshController mc)
    {
        if (mc == null)
        {
            return;
        }
        activeBeforeHide.Remove(mc);
        dirtyMaterials.Remove(mc);
        // Taken out of the hierarchy at once, as the engine destroys it only at frame end; the
        // MeshControllerManager drops it once destroyed.
        mc.transform.SetParent(null);
        UnityEngine.Object.Destroy(mc.gameObject);
    }

    /// <summary>
    /// Takes in the mesh controllers now under this object (after meshes were added, removed,
    /// switched on or off); the new ones get this object's shadows, highlight, colours, dirt and
    /// animation.
    /// </summary>
    public void RefreshMeshControllers()
    {
        HashSet<MeshController> known = new HashSet<MeshController>(meshControllers);
        meshControllers.Clear();
        foreach (MeshController mc in GetComponentsInChildren<MeshController>(true))
        {
            if (!mc.destroyed)
            {
                meshControllers.Add(mc);
            }
        }
        foreach (MeshController mc in meshControllers)
        {
            if (!known.Contains(mc))
            {
                ApplyStateTo(mc);
            }
        }
    }

    private void ApplyStateTo(MeshController mc)
    {
        mc.SetShadowsActive(shadowsActive && !shadowlessMeshes.Contains(mc.name));
        if (highlight >= 0)
        {
            mc.gameObject.SetLayerRecursively(LayerMask.NameToLayer("Outline" + highlight));
        }
        if (hasDynamicProperties)
        {
            mc.SetDynamicProperties(hueShift, mainTexture, patternTexture, desaturation);
        }
        if (desaturated)
        {
            mc.SetDesaturated(true);
        }
        if (dirtynessNotZero)
        {
            SetDirtynessOf(mc, dirtyness);
        }
        if (lastAnimation != null && mc.gGroup != null)
        {
            mc.DoAnimation(lastAnimation);
        }
    }

    /// <summary>
    /// Adds or removes copies of the named meshes (all meshes when null) so that upTo sets of them
    /// show, each copy placed by a row of positions: x, y, z and angle. With countFirst the model's
    /// own meshes are the first set and move to the first row.
    /// </summary>
    public void DuplicateMeshes(string[] meshNames, float[][] positions, int upTo, bool countFirst)
    {
        if (voCollection != null)
        {
            if (myInfos[0] != null)
            {
                voCollection.DuplicateMeshes(this, meshNames, positions, upTo, countFirst);
                ForceRedraw();
            }
            return;
        }
        if (!countFirst)
        {
            upTo--;
        }
        List<MeshController> matching = new List<MeshController>();
        foreach (MeshController mc in modelMeshControllers)
        {
            if (meshNames == null || Array.IndexOf(meshNames, mc.name) >= 0)
            {
                matching.Add(mc);
            }
        }
        if (matching.Count == 0)
        {
            return;
        }
        // Sets present, counted as the collections count them: the model's own set and the copies.
        int present = 1 + duplicateMeshControllers.Count / matching.Count;
        if (!countFirst)
        {
            present--;
        }
        else
        {
            foreach (MeshController mc in matching)
            {
                Vector3 first = new Vector3(positions[0][0], positions[0][1], positions[0][2]);
                PlaceMeshController(mc, first, Quaternion.Euler(0f, Mathf.RoundToInt(positions[0][3]), 0f));
            }
        }
        if (present < upTo)
        {
            for (int i = present; i < upTo; i++)
            {
                foreach (MeshController original in matching)
                {
                    GeometryGroup gGroup = new GeometryGroup(original.gGroup);
                    gGroup.offset = new Vector3(positions[i][0], positions[i][1], positions[i][2]);
                    gGroup.angle = Mathf.RoundToInt(positions[i][3]);
                    MeshController copy = MeshController.Create(transform, gGroup, materialSetId);
                    duplicateMeshControllers.Add(copy);
                    meshControllers.Add(copy);
                    ApplyStateTo(copy);
                    if (hidden || hiddenByCamera)
                    {
                        activeBeforeHide[copy] = true;
                        copy.gameObject.SetActive(false);
                    }
                }
            }
        }
        else if (present > upTo)
        {
            // The latest copies go first.
            for (int i = present; i > upTo; i--)
            {
                for (int m = 0; m < matching.Count && duplicateMeshControllers.Count > 0; m++)
                {
                    MeshController copy = duplicateMeshControllers[duplicateMeshControllers.Count - 1];
                    duplicateMeshControllers.RemoveAt(duplicateMeshControllers.Count - 1);
                    meshControllers.Remove(copy);
                    DestroyMeshController(copy);
                }
            }
        }
    }

    /// <summary>
    /// Back to the model's own meshes, in their own places.
    /// </summary>
    public void ClearDuplicates()
    {
        if (voCollection != null)
        {
            if (myInfos[0] != null)
            {
                voCollection.RemoveVO(this);
                voCollection.AddVO(this);
                ForceRedraw();
            }
            return;
        }
        foreach (MeshController copy in duplicateMeshControllers)
        {
            meshControllers.Remove(copy);
            DestroyMeshController(copy);
        }
        duplicateMeshControllers.Clear();
        foreach (MeshController mc in modelMeshControllers)
        {
            if (mc != null && mc.gGroup != null)
            {
                PlaceMeshController(mc, mc.gGroup.offset, mc.gGroup.rotation);
            }
        }
    }

    #endregion

    #region Materials

    /// <summary>
    /// Hue shift, main texture and pattern texture (names without ".png") and desaturation for
    /// every mesh; all defaults give back the model's own materials.
    /// </summary>
    public void SetDynamicProperties(float hueShift, string mainTexture, string patternTexture, float desaturated)
    {
        this.hueShift = hueShift;
        this.mainTexture = mainTexture;
        this.patternTexture = patternTexture;
        this.desaturation = desaturated;
        hasDynamicProperties = hueShift != 0f || mainTexture != null || patternTexture != null || desaturated != 0f;
        if (voCollection != null)
        {
            if (myInfos[0] != null)
            {
                try
                {
                    voCollection.SetDynamicPropertiesIfGeometryNameSatisfies(this, null, hueShift, mainTexture,
                        patternTexture, desaturated);
                }
                catch (Exception e)
                {
                    Debug.LogException(new Exception("Error: could not set the colours of " + name, e));
                }
            }
            return;
        }
        foreach (MeshController mc in meshControllers)
        {
            mc.SetDynamicProperties(hueShift, mainTexture, patternTexture, desaturated);
            ReapplyDirt(mc);
        }
    }

    /// <summary>
    /// The same for the meshes whose name satisfies the test only (a wall's paint, a tank's sand).
    /// </summary>
    public void SetDynamicPropertiesIfGeometryNameSatisfies(Func<string, bool> satisfies, float hueShift, string mainTexture,
        string patternTexture = null, float desaturated = 0f)
    {
        if (voCollection != null)
        {
            if (myInfos[0] != null)
            {
                try
                {
                    voCollection.SetDynamicPropertiesIfGeometryNameSatisfies(this, satisfies, hueShift, mainTexture,
                        patternTexture, desaturated);
                }
                catch (Exception e)
                {
                    Debug.LogException(new Exception("Error: could not set the colours of " + name, e));
                }
            }
            return;
        }
        foreach (MeshController mc in meshControllers)
        {
            if (satisfies == null || satisfies(mc.name))
            {
                mc.SetDynamicProperties(hueShift, mainTexture, patternTexture, desaturated);
                ReapplyDirt(mc);
            }
        }
    }

    /// <summary>
    /// Greyed out, as a preview that is not part of the world.
    /// </summary>
    public void SwitchToDesaturatedMaterials()
    {
        desaturated = true;
        if (voCollection != null)
        {
            if (myInfos[0] != null)
            {
                voCollection.SetDesaturated(this, true);
            }
            return;
        }
        foreach (MeshController mc in meshControllers)
        {
            mc.SetDesaturated(true);
        }
    }

    /// <summary>
    /// Undoes a temporary switch of materials (fade, desaturation). keepDesaturated greys a
    /// desaturated object out again afterwards; otherwise it is no longer desaturated.
    /// </summary>
    public void SwitchToDefaultMaterials(bool keepDesaturated)
    {
        if (voCollection != null)
        {
            if (myInfos[0] != null)
            {
                voCollection.SwitchToDefaultMaterials(this);
            }
        }
        else
        {
            foreach (MeshController mc in meshControllers)
            {
                mc.SwitchToDefaultMaterials();
            }
            dirtyMaterials.Clear();
        }
        if (desaturated && keepDesaturated)
        {
            desaturated = false;
            SwitchToDesaturatedMaterials();
        }
        else
        {
            desaturated = false;
            if (dirtynessNotZero)
            {
                SetDirtyness(dirtyness);
            }
        }
    }

    /// <summary>
    /// How dirty it looks, 0 to 1: each of its own meshes gets copies of its materials with the
    /// "_Dirtyness" value, dropped again at 0. Objects that get dirty are never in a collection.
    /// </summary>
    public void SetDirtyness(float dirtyness)
    {
        this.dirtyness = dirtyness;
        dirtynessNotZero = dirtyness != 0f;
        if (voCollection != null)
        {
            return;
        }
        if (!dirtynessNotZero)
        {
            foreach (MeshController mc in dirtyMaterials.Keys)
            {
                if (mc != null && !mc.destroyed)
                {
                    mc.SwitchToDefaultMaterials();
                }
            }
            dirtyMaterials.Clear();
            return;
        }
        foreach (MeshController mc in meshControllers)
        {
            SetDirtynessOf(mc, dirtyness);
        }
    }

    /// <summary>
    /// After a mesh's materials were replaced, its dirt goes on the new ones.
    /// </summary>
    private void ReapplyDirt(MeshController mc)
    {
        dirtyMaterials.Remove(mc);
        if (dirtynessNotZero)
        {
            SetDirtynessOf(mc, dirtyness);
        }
    }

    private void SetDirtynessOf(MeshController mc, float dirtyness)
    {
        Material[] copies;
        if (!dirtyMaterials.TryGetValue(mc, out copies))
        {
            Material[] current = mc.GetMaterials();
            copies = new Material[current.Length];
            for (int i = 0; i < current.Length; i++)
            {
                copies[i] = current[i] == null ? null : new Material(current[i]);
            }
            mc.SwitchToTemporaryMaterials(copies);
            dirtyMaterials[mc] = copies;
        }
        foreach (Material m in copies)
        {
            if (m != null)
            {
                m.SetFloat("_Dirtyness", dirtyness);
            }
        }
    }

    /// <summary>
    /// Outlined in highlight style n (0 or 1): a collection moves it to its highlight collection
    /// n, own meshes go to the outline layer n.
    /// </summary>
    public void Highlight(int n)
    {
        highlight = n;
        if (voCollection != null)
        {
            if (myInfos[0] != null)
            {
                voCollection.HighlightVO(this, n);
            }
            return;
        }
        gameObject.SetLayerRecursively(LayerMask.NameToLayer("Outline" + n));
    }

    public void Unhighlight()
    {
        highlight = -1;
        if (voCollection != null)
        {
            if (myInfos[0] != null)
            {
                voCollection.UnhighlightVO(this);
                if (hidden || hiddenByCamera)
                {
                    voCollection.HideVO(this);
                }
            }
            return;
        }
        gameObject.SetLayerRecursively(LayerMask.NameToLayer("Default"));
    }

    #endregion

    #region Shadows

    public void SetShadowsActive(bool value)
    {
        shadowsActive = value;
        shadowlessMeshes.Clear();
        foreach (MeshController mc in meshControllers)
        {
            mc.SetShadowsActive(value);
        }
    }

    /// <summary>
    /// The named mesh casts no shadow. A collection casts its shadows as a whole.
    /// </summary>
    public void DisableShadow(string meshName)
    {
        if (!shadowlessMeshes.Contains(meshName))
        {
            shadowlessMeshes.Add(meshName);
        }
        foreach (MeshController mc in meshControllers)
        {
            if (mc.name == meshName)
            {
                mc.SetShadowsActive(false);
            }
        }
    }

    public void DisableAllShadows()
    {
        SetShadowsActive(false);
    }

    #endregion

    #region Bounds and collider

    /// <summary>
    /// The box around the model in the object's own space (model scale and offset included,
    /// object scale and angle not), the same for every object of a spec.
    /// </summary>
    private Bounds GetModelBounds()
    {
        if (spec == null || spec.fbx == null)
        {
            return new Bounds(Vector3.zero, Vector3.one);
        }
        Bounds bounds;
        if (modelBoundsBySpec.TryGetValue(spec, out bounds))
        {
            return bounds;
        }
        bounds = spec.fbx.angleZeroBounds;
        if (bounds.size == Vector3.zero)
        {
            bool first = true;
            try
            {
                foreach (GeometryGroup gg in spec.fbx.GetGeometryContainer().GetGeometries())
                {
                    foreach (Vector3 v in gg.g.vertices)
                    {
                        Vector3 p = Vector3.Scale((gg.rotation * v) + gg.offset, gg.scale);
                        if (first)
                        {
                            bounds = new Bounds(p, Vector3.zero);
                            first = false;
                        }
                        else
                        {
                            bounds.Encapsulate(p);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            if (first)
            {
                bounds = new Bounds(Vector3.zero, Vector3.one);
            }
        }
        modelBoundsBySpec[spec] = bounds;
        return bounds;
    }

    /// <summary>
    /// Fits the box collider to the model, with the spec's adjustments: grown by
    /// adjustColliderByVector, and its bottom lifted off the floor for objects painted under.
    /// </summary>
    public void UpdateColliderBounds()
    {
        if (boxCollider == null || spec == null || spec.fbx == null)
        {
            return;
        }
        Bounds bounds = GetModelBounds();
        Vector3 min = bounds.min;
        Vector3 max = bounds.max;
        Vector3 grow = spec.fbx.adjustColliderByVector * 0.5f;
        min -= grow;
        max += grow;
        if (spec.fbx.adjustColliderForPaintingUnder && min.y < PaintingUnderClearance && max.y > PaintingUnderClearance)
        {
            min.y = PaintingUnderClearance;
        }
        boxCollider.center = (min + max) * 0.5f;
        boxCollider.size = max - min;
    }

    /// <summary>
    /// How far the model reaches from its origin along each axis, at its current scale.
    /// </summary>
    public Vector3 GetMaxStickOutXZY()
    {
        Bounds bounds = GetModelBounds();
        Vector3 s = scale;
        return new Vector3(
            Mathf.Max(Mathf.Abs(bounds.min.x), Mathf.Abs(bounds.max.x)) * Mathf.Abs(s.x),
            Mathf.Max(Mathf.Abs(bounds.min.y), Mathf.Abs(bounds.max.y)) * Mathf.Abs(s.y),
            Mathf.Max(Mathf.Abs(bounds.min.z), Mathf.Abs(bounds.max.z)) * Mathf.Abs(s.z));
    }

    #endregion

    #region Sound

    /// <summary>
    /// Made on first use, so objects that never play a sound have none.
    /// </summary>
    public AudioSource audioSource
    {
        get
        {
            if (_audioSource == null)
            {
                _audioSource = gameObject.AddComponent<AudioSource>();
            }
            return _audioSource;
        }
    }

    public bool HasAudioSource()
    {
        return _audioSource != null;
    }

    /// <summary>
    /// Plays at the object, from its own audio source.
    /// </summary>
    public void PlaySound(SoundData data)
    {
        Backbone backbone = Backbone.instance;
        if (backbone == null || backbone.soundManager == null)
        {
            return;
        }
        data.worldPos = position;
        backbone.soundManager.PlaySoundAtSource(data, audioSource);
    }

    #endregion
}
