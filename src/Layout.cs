using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A widget that lays out its children in a row (Horizontal) or a column (Vertical) through an
/// engine layout group, and whose size can follow its content through a ContentSizeFitter.
/// </summary>
public class Layout : UIObject {
    public ContentSizeFitter contentSizeFitter { get { return GetOrAdd<ContentSizeFitter>(); } }
    public HorizontalOrVerticalLayoutGroup layoutGroup;
    // Whether the group sets its children's widths (the engine's childControlWidth).
    public bool controlChildWidth = true;

    public override void CreateUI() {
        base.CreateUI();
        GetOrAdd<ContentSizeFitter>();
    }

    public virtual Layout Vertical() { return SetGroup<VerticalLayoutGroup>(); }
    public virtual Layout Horizontal() { return SetGroup<HorizontalLayoutGroup>(); }

    // An object holds one layout group: a new direction replaces the old group, keeping its settings.
    Layout SetGroup<T>() where T : HorizontalOrVerticalLayoutGroup {
        if (layoutGroup is T) { return this; }
        var old = layoutGroup;
        layoutGroup = gameObject.AddComponent<T>();
        if (old != null) {
            layoutGroup.padding = old.padding;
            layoutGroup.childAlignment = old.childAlignment;
            layoutGroup.spacing = old.spacing;
            layoutGroup.childForceExpandWidth = old.childForceExpandWidth;
            layoutGroup.childForceExpandHeight = old.childForceExpandHeight;
            Destroy(old);
        }
        return this;
    }

    // The group, made vertical if no direction was chosen yet.
    HorizontalOrVerticalLayoutGroup group {
        get {
            if (layoutGroup == null) { Vertical(); }
            return layoutGroup;
        }
    }

    // Children keep their own widths (heights) rather than sharing out the spare room.
    public virtual Layout DisableChildForceExpandWidth() {
        group.childForceExpandWidth = false;
        return this;
    }

    public virtual Layout DisableChildForceExpandHeight() {
        group.childForceExpandHeight = false;
        return this;
    }

    // Children keep the widths they are given.
    public virtual Layout DisableControlChildWidth() {
        controlChildWidth = false;
        return this;
    }

    public virtual Layout ChildAlignment(TextAnchor alignment) {
        group.childAlignment = alignment;
        return this;
    }

    // The gap between children, in screen pixels.
    public virtual Layout Spacing(float spacing) {
        group.spacing = spacing;
        return this;
    }

    // The gap between children, in native-screen units.
    public virtual Layout ScaledSpacing(float spacing) {
        return Spacing(layoutGroup is HorizontalLayoutGroup ? ScaleXDimension(spacing) : ScaleYDimension(spacing));
    }

    // Layout's own setters can follow these in a chain.
    public override Layout Anchor(UIAnchor anchor, bool middleOfRect = true) {
        base.Anchor(anchor, middleOfRect);
        return this;
    }

    public override Layout Pivot(UIAnchor pivot) {
        base.Pivot(pivot);
        return this;
    }

    public override Layout ScaleBy(UIKit.ScaleType type) {
        base.ScaleBy(type);
        return this;
    }

    public override Layout Y(float y) {
        base.Y(y);
        return this;
    }

    public override Layout Padding(float left, float right, float top, float bottom) {
        group.padding = ScaledOffset(left, right, top, bottom);
        return this;
    }

    // The widget keeps the size it is given rather than following its content.
    public virtual Layout DisableContentSizeFitter() {
        contentSizeFitter.enabled = false;
        return this;
    }
}
