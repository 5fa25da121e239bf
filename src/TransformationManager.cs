using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Grows and shrinks visual objects along their height over time, once a frame: new walls and
/// objects stretch up out of the floor, removed walls shrink down into it, and drop-away objects
/// shrink to part of their height and back. Each call is one transformation of a set of objects,
/// with a callback when it ends.
/// </summary>
public class TransformationManager : MonoBehaviour
{
    private class Transformation
    {
        public List<VisualObject> vos;
        public List<Vector3> baseScales;
        public float from, to;
        public float duration, time;
        public Action onComplete;
    }

    private List<Transformation> transformations = new List<Transformation>();

    /// <summary>
    /// From no height to full height.
    /// </summary>
    public void StretchIn(List<VisualObject> vos, float duration, Action onComplete)
    {
        Add(vos, duration, 0f, 1f, onComplete);
    }

    /// <summary>
    /// From full height to none.
    /// </summary>
    public void ShrinkOut(List<VisualObject> vos, float duration, Action onComplete)
    {
        Add(vos, duration, 1f, 0f, onComplete);
    }

    /// <summary>
    /// From one part of the full height to another, e.g. 1 to 0.2 and later 0.2 to 1.
    /// </summary>
    public void ShrinkFromTo(List<VisualObject> vos, float duration, float from, float to)
    {
        Add(vos, duration, from, to, null);
    }

    private void Add(List<VisualObject> vos, float duration, float from, float to, Action onComplete)
    {
        Transformation t = new Transformation
        {
            vos = new List<VisualObject>(vos),
            baseScales = new List<Vector3>(vos.Count),
            from = from,
            to = to,
            duration = duration,
            onComplete = onComplete
        };
        foreach (VisualObject vo in t.vos)
        {
            t.baseScales.Add(FullHeightScale(vo, from));
        }
        transformations.Add(t);
        Apply(t, 0f);
    }

    /// <summary>
    /// The scale at full height, from the current one: a height already at the starting part is
    /// scaled back up, and a flattened object stands at height 1.
    /// </summary>
    private static Vector3 FullHeightScale(VisualObject vo, float from)
    {
        Vector3 scale = vo == null ? Vector3.one : vo.scale;
        if (from > 0f && scale.y != 0f)
        {
            scale.y /= from;
        }
        else
        {
            scale.y = 1f;
        }
        return scale;
    }

    void Update()
    {
        if (transformations.Count == 0)
        {
            return;
        }
        // Callbacks can start new transformations, so the finished ones are taken out first.
        List<Transformation> finished = null;
        for (int i = transformations.Count - 1; i >= 0; i--)
        {
            Transformation t = transformations[i];
            t.time += Time.deltaTime;
            float progress = t.duration <= 0f ? 1f : Mathf.Clamp01(t.time / t.duration);
            Apply(t, progress);
            if (progress >= 1f)
            {
                transformations.RemoveAt(i);
                if (finished == null)
                {
                    finished = new List<Transformation>();
                }
                finished.Insert(0, t);
            }
        }
        if (finished != null)
        {
            foreach (Transformation t in finished)
            {
                if (t.onComplete != null)
                {
                    try
                    {
                        t.onComplete();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Eased in and out, so the height starts and ends slowly.
    /// </summary>
    private static void Apply(Transformation t, float progress)
    {
        float eased = progress * progress * (3f - 2f * progress);
        float height = Mathf.Lerp(t.from, t.to, eased);
        for (int i = 0; i < t.vos.Count; i++)
        {
            VisualObject vo = t.vos[i];
            // An object recycled meanwhile is left alone.
            if (vo == null || !vo.gameObject.activeSelf)
            {
                continue;
            }
            Vector3 scale = t.baseScales[i];
            scale.y *= height;
            vo.SetScale(scale, false, false);
        }
    }

    /// <summary>
    /// Stops every transformation where it is, without calling back.
    /// </summary>
    public void Clear()
    {
        transformations.Clear();
    }
}
