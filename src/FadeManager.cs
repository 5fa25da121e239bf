using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fades visual objects in and out over time, once a frame: new tiles and walls fade in, walls
/// that go away fade out. A fade switches the objects to see-through copies of their materials
/// (made from the "Fade" material, one per base material, named after it with "-f"), moves the
/// copies' alpha, and at the end of a fade in gives the objects their own materials back; faded
/// out objects keep the faded materials until they are recycled. Each call is one FadeSet, with
/// a callback when it ends.
/// </summary>
public class FadeManager : MonoBehaviour
{
    /// <summary>
    /// A fade material and the alpha it has when fully shown.
    /// </summary>
    public class MaterialValue
    {
        public Material m;
        public float a;

        public MaterialValue(Material m, float a)
        {
            this.m = m;
            this.a = a;
        }
    }

    /// <summary>
    /// The objects of one fade, the fade materials they were switched to, and how far it has got.
    /// </summary>
    public class FadeSet
    {
        public List<VisualObject> vos;
        public HashSet<MaterialValue> fadeMats = new HashSet<MaterialValue>();
        public float from, to;
        public float duration, time;
        public Action onComplete;

        public bool fadingIn { get { return to > from; } }
    }

    private List<FadeSet> fadeSets = new List<FadeSet>();

    /// <summary>
    /// From invisible to fully shown.
    /// </summary>
    public FadeSet FadeIn(IEnumerable<VisualObject> vos, float duration, Action onComplete)
    {
        return Add(vos, duration, 0f, 1f, onComplete);
    }

    /// <summary>
    /// From fully shown to invisible.
    /// </summary>
    public FadeSet FadeOut(IEnumerable<VisualObject> vos, float duration, Action onComplete)
    {
        return Add(vos, duration, 1f, 0f, onComplete);
    }

    private FadeSet Add(IEnumerable<VisualObject> vos, float duration, float from, float to, Action onComplete)
    {
        FadeSet fs = new FadeSet
        {
            vos = new List<VisualObject>(vos),
            from = from,
            to = to,
            duration = duration,
            onComplete = onComplete
        };
        foreach (VisualObject vo in fs.vos)
        {
            SwitchToFadeMaterials(vo, fs.fadeMats);
        }
        fadeSets.Add(fs);
        Apply(fs, 0f);
        return fs;
    }

    /// <summary>
    /// An object in a shared collection switches there; one drawn with its own meshes switches
    /// each mesh.
    /// </summary>
    private static void SwitchToFadeMaterials(VisualObject vo, HashSet<MaterialValue> fadeMats)
    {
        if (vo == null)
        {
            return;
        }
        if (vo.voCollection != null)
        {
            if (vo.myInfos[0] != null)
            {
                vo.voCollection.SwitchToFadeMaterials(vo, fadeMats);
            }
            return;
        }
        foreach (MeshController mc in vo.GetComponentsInChildren<MeshController>(true))
        {
            if (mc.destroyed)
            {
                continue;
            }
            Material[] current = mc.GetMaterials();
            Material[] faded = new Material[current.Length];
            for (int i = 0; i < current.Length; i++)
            {
                faded[i] = GetFadeMaterial(current[i], fadeMats);
            }
            mc.SwitchToTemporaryMaterials(faded);
        }
    }

    /// <summary>
    /// The same naming as VOCollection's, so both kinds of objects share the copies of a set.
    /// </summary>
    private static Material GetFadeMaterial(Material baseMaterial, HashSet<MaterialValue> fadeMats)
    {
        if (baseMaterial == null)
        {
            return null;
        }
        foreach (MaterialValue fadeMat in fadeMats)
        {
            if (fadeMat.m.name == baseMaterial.name + "-f")
            {
                return fadeMat.m;
            }
        }
        Material fade;
        Material template = null;
        Backbone backbone = Backbone.instance;
        if (backbone != null && backbone.resourceManager != null && backbone.resourceManager.materialByName != null)
        {
            backbone.resourceManager.materialByName.TryGetValue("Fade", out template);
        }
        fade = new Material(template != null ? template : baseMaterial);
        fade.SetTexture("_MainTex", baseMaterial.GetTexture("_MainTex"));
        fade.name = baseMaterial.name + "-f";
        fade.renderQueue = (baseMaterial.name.Contains("Transparent") ? 0 : 2726) + baseMaterial.renderQueue;
        fadeMats.Add(new MaterialValue(fade, fade.color.a));
        return fade;
    }

    void Update()
    {
        if (fadeSets.Count == 0)
        {
            return;
        }
        // Callbacks can start new fades, so the finished ones are taken out first.
        List<FadeSet> finished = null;
        for (int i = fadeSets.Count - 1; i >= 0; i--)
        {
            FadeSet fs = fadeSets[i];
            fs.time += Time.deltaTime;
            float progress = fs.duration <= 0f ? 1f : Mathf.Clamp01(fs.time / fs.duration);
            Apply(fs, progress);
            if (progress >= 1f)
            {
                fadeSets.RemoveAt(i);
                if (finished == null)
                {
                    finished = new List<FadeSet>();
                }
                finished.Insert(0, fs);
            }
        }
        if (finished == null)
        {
            return;
        }
        foreach (FadeSet fs in finished)
        {
            if (fs.fadingIn)
            {
                foreach (VisualObject vo in fs.vos)
                {
                    if (vo != null && vo.gameObject.activeSelf)
                    {
                        vo.SwitchToDefaultMaterials(true);
                    }
                }
            }
            if (fs.onComplete != null)
            {
                try
                {
                    fs.onComplete();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    private static void Apply(FadeSet fs, float progress)
    {
        float level = Mathf.Lerp(fs.from, fs.to, progress);
        foreach (MaterialValue mv in fs.fadeMats)
        {
            Color c = mv.m.color;
            c.a = mv.a * level;
            mv.m.color = c;
        }
    }

    /// <summary>
    /// Stops every fade where it is, without calling back.
    /// </summary>
    public void Clear()
    {
        fadeSets.Clear();
    }
}
