using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A vertically scrolled view: an engine ScrollRect over a masked viewport that fills the widget.
/// The content to scroll is made anywhere and handed over with SetScrollableArea, which moves it
/// into the viewport; AddScrollBar puts a scroll bar down the right edge, coloured by the style
/// open when it is added (backgroundColor for the track, buttonColorBlock for the handle).
/// </summary>
public class ScrollViewWrapper : UIObject {
    public ScrollRect scrollRect;
    public Scrollbar scrollbar;
    public UIObject viewport;
    // The width of the scroll bar, in screen pixels (0 without one).
    float scrollBarWidth;
    Vector4 padding;

    public override void CreateUI() {
        base.CreateUI();
        scrollRect = GetOrAdd<ScrollRect>();
        scrollRect.horizontal = false;
        scrollRect.vertical = true;
        Add(out Spacer view).Anchor(UIAnchor.Stretch).Finish();
        viewport = view;
        viewport.AddComponent<RectMask2D>();
    }

    /// <summary>
    /// Adds a scroll bar of the given width (native-screen units) down the right edge; the
    /// viewport ends where the bar starts.
    /// </summary>
    public virtual ScrollViewWrapper AddScrollBar(float width = 18f) {
        if (scrollbar != null) { return this; }
        var s = style;
        Add(out Panel track).Anchor(UIAnchor.StretchRight).Pivot(1f, 0.5f).Width(width).Finish();
        track.image.color = s.backgroundColor;
        scrollbar = track.AddComponent<Scrollbar>();
        track.Add(out Panel handle).Anchor(UIAnchor.Stretch).Finish();
        handle.image.color = s.buttonColorBlock.normalColor;
        scrollbar.colors = s.buttonColorBlock;
        scrollbar.targetGraphic = handle.image;
        scrollbar.value = 1f;
        scrollbar.onValueChanged.AddListener(v => scrollRect.verticalNormalizedPosition = v);
        scrollRect.verticalScrollbar = scrollbar;
        scrollBarWidth = track.ScaleXDimension(width);
        PlaceViewport();
        return this;
    }

    /// <summary>
    /// Makes the given rectangle the content that scrolls: it is moved into the viewport, keeping
    /// its anchors and size.
    /// </summary>
    public virtual ScrollViewWrapper SetScrollableArea(RectTransform area) {
        area.SetParent(viewport.rectTransform, false);
        scrollRect.content = area;
        return this;
    }

    // How far one step of the mouse wheel scrolls, in screen pixels.
    public virtual ScrollViewWrapper SetScrollSpeed(float speed) {
        scrollRect.scrollSensitivity = speed;
        return this;
    }

    public virtual ScrollViewWrapper SetMovementType(ScrollRect.MovementType movementType) {
        scrollRect.movementType = movementType;
        return this;
    }

    public virtual ScrollViewWrapper ScrollToTop() {
        scrollRect.verticalNormalizedPosition = 1f;
        if (scrollbar != null) { scrollbar.value = 1f; }
        return this;
    }

    // The space kept between the widget's edges and the viewport (and scroll bar).
    public override ScrollViewWrapper Padding(float left, float right, float top, float bottom) {
        padding = new Vector4(ScaleXDimension(left), ScaleXDimension(right), ScaleYDimension(top), ScaleYDimension(bottom));
        PlaceViewport();
        if (scrollbar != null) {
            var bar = (RectTransform)scrollbar.transform;
            bar.offsetMin = new Vector2(bar.offsetMin.x, padding.w);
            bar.offsetMax = new Vector2(bar.offsetMax.x, -padding.z);
            bar.anchoredPosition = new Vector2(-padding.y, bar.anchoredPosition.y);
        }
        return this;
    }

    void PlaceViewport() {
        var rt = viewport.rectTransform;
        rt.offsetMin = new Vector2(padding.x, padding.w);
        rt.offsetMax = new Vector2(-padding.y - scrollBarWidth, -padding.z);
    }
}
