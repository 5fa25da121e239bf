using UnityEngine;

/// <summary>
/// A place in the parent's rectangle: the anchors a widget is set to (a point, or a range on an
/// axis that it stretches along), and the matching pivot. Several names stand for the same place.
/// </summary>
public class UIAnchor {
    public readonly Vector2 min;
    public readonly Vector2 max;

    public UIAnchor(float minX, float maxX, float minY, float maxY) {
        min = new Vector2(minX, minY);
        max = new Vector2(maxX, maxY);
    }

    // The point of the rectangle that sits on the anchor: the middle on a stretched axis.
    public Vector2 point {
        get { return new Vector2((min.x + max.x) / 2f, (min.y + max.y) / 2f); }
    }

    public static readonly UIAnchor TopLeft = new UIAnchor(0f, 0f, 1f, 1f);
    public static readonly UIAnchor TopCenter = new UIAnchor(0.5f, 0.5f, 1f, 1f);
    public static readonly UIAnchor TopRight = new UIAnchor(1f, 1f, 1f, 1f);
    public static readonly UIAnchor CenterLeft = new UIAnchor(0f, 0f, 0.5f, 0.5f);
    public static readonly UIAnchor Center = new UIAnchor(0.5f, 0.5f, 0.5f, 0.5f);
    public static readonly UIAnchor CenterRight = new UIAnchor(1f, 1f, 0.5f, 0.5f);
    public static readonly UIAnchor BottomLeft = new UIAnchor(0f, 0f, 0f, 0f);
    public static readonly UIAnchor BottomCenter = new UIAnchor(0.5f, 0.5f, 0f, 0f);
    public static readonly UIAnchor BottomRight = new UIAnchor(1f, 1f, 0f, 0f);

    public static readonly UIAnchor Stretch = new UIAnchor(0f, 1f, 0f, 1f);
    public static readonly UIAnchor TopStretch = new UIAnchor(0f, 1f, 1f, 1f);
    public static readonly UIAnchor CenterStretch = new UIAnchor(0f, 1f, 0.5f, 0.5f);
    public static readonly UIAnchor BottomStretch = new UIAnchor(0f, 1f, 0f, 0f);
    public static readonly UIAnchor StretchLeft = new UIAnchor(0f, 0f, 0f, 1f);
    public static readonly UIAnchor StretchRight = new UIAnchor(1f, 1f, 0f, 1f);

    // Other names for the same places.
    public static readonly UIAnchor UpperLeft = TopLeft;
    public static readonly UIAnchor UpperCenter = TopCenter, TopCentre = TopCenter, CentreTop = TopCenter;
    public static readonly UIAnchor UpperRight = TopRight;
    public static readonly UIAnchor Left = CenterLeft, CentreLeft = CenterLeft, MiddleLeft = CenterLeft;
    public static readonly UIAnchor Centre = Center, Middle = Center;
    public static readonly UIAnchor Right = CenterRight;
    public static readonly UIAnchor LowerLeft = BottomLeft;
    public static readonly UIAnchor LowerCenter = BottomCenter, BottomCentre = BottomCenter, MiddleBottom = BottomCenter;
    public static readonly UIAnchor StretchAll = Stretch;
    public static readonly UIAnchor UpperStretch = TopStretch, HorStretchTop = TopStretch, HorizontalTopStretch = TopStretch;
    public static readonly UIAnchor CentreStretch = CenterStretch, MiddleStretch = CenterStretch, HorStretchMiddle = CenterStretch, StretchHorizontal = CenterStretch;

    // Stretched to the parent's height, anchored at its horizontal centre only.
    public static readonly UIAnchor YScaleToParentWidthXCenterAnchorOnly = new UIAnchor(0.5f, 0.5f, 0f, 1f);
}
