/*
 * Moves single VisualObjects into one of two child highlight collections, each on its own Outline
 * layer, so they render apart from the rest. A highlighted object is hidden here and drawn by its
 * child with the same Info, kept in vo.myInfos at index n+1. The overrides route updates to the
 * child holding an object and mirror material and property changes to it. Shadow casting is set on
 * this collection and its children together.
 */
using System;
using UnityEngine;

public class HighlightableVOCollection : VOCollection
{
    /// <summary>
    /// Slots 0 and 1 are created lazily by GetHighlightCollection; every loop below covers both.
    /// </summary>
    private VOCollection[] highlightCollections = new VOCollection[2];
    private bool currentlyCastingShadows;
    public int shadowDetailLevel;

    /// <summary>
    /// n must be 0 or 1, since 1 - n picks the other slot, so an object sits in at most one child.
    /// Returns early if the object has no Info here or is already in slot n.
    /// </summary>
    public void HighlightVO(VisualObject vo, int n)
    {
        VOCollection.Info info = vo.myInfos[voCollectionNumber];
        if (info == null || GetHighlightCollection(n).ContainsVisualObject(vo))
        {
            return;
        }
        RemoveFromHighlightCollection(1 - n, vo);
        HideVO(vo);
        GetHighlightCollection(n).AddVOWithInfo(vo, info, materials);
    }

    public void UnhighlightVO(VisualObject vo)
    {
        VOCollection.Info info = vo.myInfos[voCollectionNumber];
        if (info != null)
        {
            for (int i = 0; i < 2; i++)
            {
                // Copies animation state back first, so the base Info picks up progress made while
                // highlighted.
                CopyAnimationFromHighlightCollection(i, vo, info);
                RemoveFromHighlightCollection(i, vo);
            }
            // Forces an immediate redraw with zero elapsed time to show the object here again.
            base.UpdateVO(vo, 0.0f, true, true);
        }
    }

    private void RemoveFromHighlightCollection(int n, VisualObject vo)
    {
        if (highlightCollections[n] != null)
        {
            highlightCollections[n].RemoveVO(vo);
            highlightCollections[n].RemoveInfoForVO(vo);
        }
    }

    private void CopyAnimationFromHighlightCollection(int n, VisualObject vo, VOCollection.Info toInfo)
    {
        if ((highlightCollections[n] != null) && highlightCollections[n].ContainsVisualObject(vo))
        {
            VOCollection.Info fromInfo = vo.myInfos[n + 1];
            toInfo.CopyAnimationDataFrom(fromInfo);
        }
    }

    private VOCollection GetHighlightCollection(int n)
    {
        if (highlightCollections[n] == null)
        {
            var h = new GameObject { name = "highlight_" + n + "_" + name };
            highlightCollections[n] = h.AddComponent<VOCollection>();
            highlightCollections[n].SetRendererCastShadows(currentlyCastingShadows);
            highlightCollections[n].SetVOCollectionNumber(n + 1);
            h.transform.SetParent(transform);
            // The layer is "Outline0" or "Outline1". The child copies the current shadow setting
            // and is parented under this collection.
            h.SetLayerRecursively(LayerMask.NameToLayer("Outline" + n));
        }
        return highlightCollections[n];
    }

    public void SetShadowDetailLevel(int value)
    {
        shadowDetailLevel = value;
        ShadowSettingUpdated();
    }

    public void ShadowSettingUpdated()
    {
        // Casts only when shadowDetailLevel is at least 2 minus the global level. With global 2
        // every level from 0 casts; with global 0 only levels 2 and up do.
        if (2 - GlobalSave.instance.shadowDetailLevel > shadowDetailLevel)
        {
            SetAllRendererCastShadows(false);
        }
        else
        {
            SetAllRendererCastShadows(true);
        }
    }

    public override void UpdateVO(VisualObject vo, float timeFactor, bool forceDraw, bool drawInstantly)
    {
        for (int i = 0; i < 2; i++)
        {
            if (highlightCollections[i] != null && highlightCollections[i].ContainsVisualObject(vo))
            {
                highlightCollections[i].UpdateVO(vo, timeFactor, forceDraw, drawInstantly);
                // Returns early so the base collection does not also draw an object hidden there.
                return;
            }
        }
        base.UpdateVO(vo, timeFactor, forceDraw, drawInstantly);
    }

    internal override void RemoveVO(VisualObject vo)
    {
        for (int i = 0; i < 2; i++)
        {
            RemoveFromHighlightCollection(i, vo);
        }
        base.RemoveVO(vo);
    }

    public override void SwitchToDefaultMaterials(VisualObject vo)
    {
        for (int i = 0; i < 2; i++)
        {
            if (highlightCollections[i] != null && highlightCollections[i].ContainsVisualObject(vo))
            {
                highlightCollections[i].SwitchToDefaultMaterials(vo);
            }
        }
        base.SwitchToDefaultMaterials(vo);
    }

    public override void SetDynamicPropertiesIfGeometryNameSatisfies(VisualObject vo, Func<string, bool> satisfies, float hueShift, string mainTexture, string patternTexture, float desaturated)
    {
        base.SetDynamicPropertiesIfGeometryNameSatisfies(vo, satisfies, hueShift, mainTexture, patternTexture, desaturated);
        for (int i = 0; i < 2; i++)
        {
            if (highlightCollections[i] != null && highlightCollections[i].ContainsVisualObject(vo))
            {
                highlightCollections[i].SetDynamicPropertiesIfGeometryNameSatisfies(vo, satisfies, hueShift, mainTexture, patternTexture, desaturated);
            }
        }
    }

    public override void SetDesaturated(VisualObject vo, bool desaturated)
    {
        base.SetDesaturated(vo, desaturated);
        for (int i = 0; i < 2; i++)
        {
            if (highlightCollections[i] != null && highlightCollections[i].ContainsVisualObject(vo))
            {
                highlightCollections[i].SetDesaturated(vo, desaturated);
            }
        }
    }

    public void SetAllRendererCastShadows(bool value)
    {
        SetRendererCastShadows(value);
        for (int i = 0; i < 2; i++)
        {
            if (highlightCollections[i] != null)
            {
                highlightCollections[i].SetRendererCastShadows(value);
            }
        }
        // Remembered so children created later start with the same setting.
        currentlyCastingShadows = value;
    }

    public override void ClearEverything()
    {
        base.ClearEverything();
        for (int i = 0; i < 2; i++)
        {
            if (highlightCollections[i] != null)
            {
                highlightCollections[i].ClearEverything();
            }
        }
    }
}
