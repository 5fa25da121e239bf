using UnityEngine;

/// <summary>
/// A column that places each object once, as it is added, below the ones before it, and grows to
/// hold them, rather than being laid out again every frame (for long lists, whose rows are added a
/// few at a time). Sizes are in screen pixels. ResetLayout starts again from the top; the objects
/// already added stay where they are until they are added again.
/// </summary>
public class OnceLayout : UIObject {
    // How far the objects added so far reach from the start edge, in screen pixels.
    protected float length;

    // The axis objects are stacked along: 1 (downwards) here, 0 (rightwards) for a row.
    protected virtual int axis { get { return 1; } }

    public virtual OnceLayout ResetLayout() {
        length = 0f;
        SetLength();
        return this;
    }

    public virtual OnceLayout AddSpace(float space) {
        length += space;
        SetLength();
        return this;
    }

    // Gives back room taken by an object that has gone, from the end.
    public virtual OnceLayout ReduceHeight(float size) {
        length = Mathf.Max(0f, length - size);
        SetLength();
        return this;
    }

    /// <summary>
    /// Places the object in the next slot, of the given size (its own when below 0). setParent
    /// first puts it under the layout. With moveTransform it is moved into the slot and made the
    /// slot's size; without, it keeps its size and is centred in the slot. Across the layout it
    /// keeps its own place, or fills the layout's breadth when it has no breadth of its own.
    /// </summary>
    public virtual OnceLayout AddUIObject(UIObject uiObject, float size = -1f, bool moveTransform = true, bool setParent = true) {
        var rt = uiObject.rectTransform;
        if (setParent) { rt.SetParent(rectTransform, false); }
        int a = axis, cross = 1 - a;
        var rect = rt.rect;
        float ownSize = a == 1 ? rect.height : rect.width;
        float breadth = a == 1 ? rect.width : rect.height;
        if (size < 0f) { size = ownSize; }

        // Anchored to the start edge: the top of a column, the left of a row.
        float start = a == 1 ? 1f : 0f;
        var min = rt.anchorMin; var max = rt.anchorMax; var pivot = rt.pivot;
        min = With(min, a, start); max = With(max, a, start);
        if (breadth <= 0f) { min = With(min, cross, 0f); max = With(max, cross, 1f); }
        if (moveTransform) { pivot = With(pivot, a, start); }
        rt.anchorMin = min; rt.anchorMax = max; rt.pivot = pivot;
        if (breadth <= 0f) {
            rt.sizeDelta = With(rt.sizeDelta, cross, 0f);
            rt.anchoredPosition = With(rt.anchoredPosition, cross, 0f);
        }
        float objectSize = moveTransform ? size : ownSize;
        rt.SetSizeWithCurrentAnchors(a == 1 ? RectTransform.Axis.Vertical : RectTransform.Axis.Horizontal, objectSize);

        // The distance from the start edge to the object's pivot.
        float fromStart;
        if (moveTransform) {
            fromStart = length;
        }
        else {
            float pivotFromStart = a == 1 ? 1f - pivot[a] : pivot[a];
            fromStart = length + (size - objectSize) / 2f + pivotFromStart * objectSize;
        }
        rt.anchoredPosition = With(rt.anchoredPosition, a, a == 1 ? -fromStart : fromStart);

        length += size;
        SetLength();
        return this;
    }

    static Vector2 With(Vector2 v, int axis, float value) {
        return axis == 0 ? new Vector2(value, v.y) : new Vector2(v.x, value);
    }

    void SetLength() {
        rectTransform.SetSizeWithCurrentAnchors(axis == 1 ? RectTransform.Axis.Vertical : RectTransform.Axis.Horizontal, length);
    }
}
