using System;
using UnityEngine;
using ZalsaRix.Fbx;

/// <summary>
/// One drawn mesh of a visual object that is not in a shared VOCollection: either one geometry of
/// an FBX model on its own child object (named after the geometry), or a prefab's MeshRenderer.
/// Animations use the same per-geometry state as the collections (VOCollection.GInfo); while one
/// plays, the controller is registered with the MeshControllerManager, which advances it every
/// frame.
/// </summary>
public class MeshController : MonoBehaviour
{
    public bool destroyed;
    /// <summary>
    /// The geometry and its placement; null for a prefab mesh.
    /// </summary>
    public GeometryGroup gGroup;

    private VOCollection.GInfo gInfo;
    private Mesh mesh;
    private MeshFilter meshFilter;
    private MeshRenderer meshRenderer;
    /// <summary>
    /// The materials as set up, one per submesh; dynamic and desaturated variants are made from
    /// these.
    /// </summary>
    private Material[] baseMaterials = new Material[0];
    /// <summary>
    /// The materials before a temporary switch (fade or desaturation); SwitchToDefaultMaterials
    /// puts them back.
    /// </summary>
    private Material[] tempDefaultMaterials;
    private Vector3[] blendedVertices;
    private bool registered;

    private Geometry geometry
    {
        get { return gGroup == null ? null : gGroup.g; }
    }

    /// <summary>
    /// Makes a child object of parent named after the geometry, with a controller drawing it.
    /// </summary>
    public static MeshController Create(Transform parent, GeometryGroup gGroup, string materialSetId)
    {
        GameObject go = new GameObject { name = gGroup.g.name };
        go.transform.SetParent(parent, false);
        MeshController mc = go.AddComponent<MeshController>();
        mc.SetupFBX(gGroup, materialSetId);
        return mc;
    }

    /// <summary>
    /// Takes over a prefab's own mesh and materials.
    /// </summary>
    public void SetupPrefab()
    {
        meshRenderer = GetComponent<MeshRenderer>();
        meshFilter = GetComponent<MeshFilter>();
        mesh = meshFilter == null ? null : meshFilter.sharedMesh;
        baseMaterials = meshRenderer == null ? new Material[0] : meshRenderer.sharedMaterials;
    }

    /// <summary>
    /// Builds the mesh of one geometry, one submesh per material of the geometry's material set,
    /// and places this object by the group's offset, rotation and scale.
    /// </summary>
    private void SetupFBX(GeometryGroup gGroup, string materialSetId)
    {
        this.gGroup = gGroup;
        gInfo = new VOCollection.GInfo(gGroup, 0, 0, 0);
        Geometry g = gGroup.g;

        transform.localPosition = Vector3.Scale(gGroup.offset, gGroup.scale);
        transform.localRotation = gGroup.rotation;
        transform.localScale = gGroup.scale;

        Material[] materials = null;
        if (g.materialSetById != null)
        {
            g.materialSetById.TryGetValue(materialSetId, out materials);
        }
        if (materials == null || materials.Length == 0)
        {
            Debug.LogError("Error: geometry {0} has no materials for set {1}.".Insert(g.name, materialSetId));
            materials = new Material[0];
        }
        baseMaterials = (Material[])materials.Clone();
        tempDefaultMaterials = null;

        mesh = new Mesh { name = g.name };
        mesh.vertices = g.vertices;
        if (g.normals != null)
        {
            mesh.normals = g.normals;
        }
        mesh.uv = g.uv;
        SetTriangles(g, Mathf.Max(1, baseMaterials.Length));

        if (meshFilter == null)
        {
            meshFilter = GetComponent<MeshFilter>();
            if (meshFilter == null)
            {
                meshFilter = gameObject.AddComponent<MeshFilter>();
            }
        }
        meshFilter.sharedMesh = mesh;
        if (meshRenderer == null)
        {
            meshRenderer = GetComponent<MeshRenderer>();
            if (meshRenderer == null)
            {
                meshRenderer = gameObject.AddComponent<MeshRenderer>();
            }
        }
        meshRenderer.sharedMaterials = baseMaterials;
        meshRenderer.shadowCastingMode = g.castsShadows ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
    }

    /// <summary>
    /// Triangles go to the submesh of their material; without per-triangle materials they all go
    /// to the first.
    /// </summary>
    private void SetTriangles(Geometry g, int subMeshCount)
    {
        mesh.subMeshCount = subMeshCount;
        if (g.materialIndex == null || subMeshCount == 1)
        {
            mesh.SetTriangles(g.triangles, 0);
            return;
        }
        int[] counts = new int[subMeshCount];
        for (int t = 0; t < g.materialIndex.Length; t++)
        {
            counts[Mathf.Clamp(g.materialIndex[t], 0, subMeshCount - 1)] += 3;
        }
        int[][] bySubMesh = new int[subMeshCount][];
        for (int s = 0; s < subMeshCount; s++)
        {
            bySubMesh[s] = new int[counts[s]];
            counts[s] = 0;
        }
        for (int t = 0; t < g.materialIndex.Length; t++)
        {
            int s = Mathf.Clamp(g.materialIndex[t], 0, subMeshCount - 1);
            bySubMesh[s][counts[s]++] = g.triangles[t * 3];
            bySubMesh[s][counts[s]++] = g.triangles[t * 3 + 1];
            bySubMesh[s][counts[s]++] = g.triangles[t * 3 + 2];
        }
        for (int s = 0; s < subMeshCount; s++)
        {
            mesh.SetTriangles(bySubMesh[s], s);
        }
    }

    public Material[] GetMaterials()
    {
        return meshRenderer == null ? new Material[0] : meshRenderer.sharedMaterials;
    }

    /// <summary>
    /// Shows other materials until SwitchToDefaultMaterials; the materials in use before the first
    /// switch are the ones restored.
    /// </summary>
    public void SwitchToTemporaryMaterials(Material[] materials)
    {
        if (meshRenderer == null)
        {
            return;
        }
        if (tempDefaultMaterials == null)
        {
            tempDefaultMaterials = meshRenderer.sharedMaterials;
        }
        meshRenderer.sharedMaterials = materials;
    }

    public void SwitchToDefaultMaterials()
    {
        if (meshRenderer != null && tempDefaultMaterials != null)
        {
            meshRenderer.sharedMaterials = tempDefaultMaterials;
        }
        tempDefaultMaterials = null;
    }

    /// <summary>
    /// Texture names come without ".png". No hue shift, textures or desaturation gives back the
    /// set-up materials. Materials without a main texture are kept as they are.
    /// </summary>
    public void SetDynamicProperties(float hueShift, string mainTexture, string patternTexture, float desaturated = 0f)
    {
        if (meshRenderer == null)
        {
            return;
        }
        tempDefaultMaterials = null;
        string mainTex = mainTexture == null ? null : mainTexture + ".png";
        string patternTex = patternTexture == null ? null : patternTexture + ".png";
        Material[] materials = new Material[baseMaterials.Length];
        for (int i = 0; i < baseMaterials.Length; i++)
        {
            materials[i] = GetDynamicMaterial(baseMaterials[i], hueShift, mainTex, patternTex, desaturated);
        }
        meshRenderer.sharedMaterials = materials;
    }

    /// <summary>
    /// Swaps each material for its desaturated (or no longer desaturated) variant, keeping its
    /// other dynamic properties.
    /// </summary>
    public void SetDesaturated(bool desaturated)
    {
        if (meshRenderer == null)
        {
            return;
        }
        Material[] current = meshRenderer.sharedMaterials;
        Material[] materials = new Material[current.Length];
        for (int i = 0; i < current.Length; i++)
        {
            DynamicMaterialProps props = Backbone.instance.meshStore.GetDynamicPropsOfMaterial(current[i]);
            materials[i] = GetDynamicMaterial(props.material, props.hueShift, props.mainTex, props.patternTex, desaturated ? 1f : 0f);
        }
        SwitchToTemporaryMaterials(materials);
    }

    private static Material GetDynamicMaterial(Material material, float hueShift, string mainTex, string patternTex, float desaturated)
    {
        if (material == null || material.mainTexture == null)
        {
            return material;
        }
        try
        {
            return Backbone.instance.meshStore.GetDynamicMaterial(material, hueShift, mainTex, patternTex, desaturated);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return material;
        }
    }

    public void SetShadowsActive(bool value)
    {
        if (meshRenderer != null)
        {
            meshRenderer.shadowCastingMode = value && (geometry == null || geometry.castsShadows) ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
        }
    }

    /// <summary>
    /// Starts, changes or stops an animation, with the same rules as an object in a VOCollection.
    /// A playing animation registers this controller for per-frame updates.
    /// </summary>
    public void DoAnimation(AnimationData animationData)
    {
        if (gInfo == null)
        {
            return;
        }
        gInfo.DoAnimation(animationData);
        if (gInfo.ad != null)
        {
            // The pose is drawn at once, so a first-frame request shows its static pose too.
            UpdateVertices();
            if (!registered && IsAnimating())
            {
                registered = true;
                Backbone.instance.meshControllerManager.AddMeshController(this);
            }
        }
    }

    private bool IsAnimating()
    {
        return gInfo != null && gInfo.ad != null && (gInfo.ad.currentAnimation != null || gInfo.ad.blendAnimation != null);
    }

    /// <summary>
    /// Advances the animation and draws its pose. Returns false once nothing plays any more, so
    /// the manager can drop this controller.
    /// </summary>
    internal bool UpdateAnimation(float deltaTime)
    {
        if (destroyed || gInfo == null || gInfo.ad == null)
        {
            registered = false;
            return false;
        }
        if (!gameObject.activeInHierarchy)
        {
            return true;
        }
        gInfo.ad.UpdateAnimation(deltaTime);
        UpdateVertices();
        if (!IsAnimating())
        {
            registered = false;
            return false;
        }
        return true;
    }

    internal void Unregistered()
    {
        registered = false;
    }

    private void UpdateVertices()
    {
        if (mesh == null)
        {
            return;
        }
        if (gInfo.IsNeedsBlending())
        {
            // The blend result is a shared scratch array that can be longer than the geometry.
            Vector3[] blended = gInfo.GetBlendedVertices();
            int length = geometry.vertices.Length;
            if (blendedVertices == null || blendedVertices.Length != length)
            {
                blendedVertices = new Vector3[length];
            }
            Array.Copy(blended, blendedVertices, Mathf.Min(length, blended.Length));
            mesh.vertices = blendedVertices;
        }
        else
        {
            mesh.vertices = gInfo.GetAppropriateVertices();
        }
    }

    private void OnDestroy()
    {
        destroyed = true;
    }
}
