/// <summary>
/// Pivot presets: the point of a widget's rectangle that its position refers to.
/// </summary>
public static class PivotPresets {
    public static readonly UIAnchor LowerLeft = UIAnchor.BottomLeft;
    public static readonly UIAnchor MiddleRight = UIAnchor.CenterRight;
    // The middle of the top edge.
    public static readonly UIAnchor TopStretch = UIAnchor.TopCenter;
}
