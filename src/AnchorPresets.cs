/// <summary>
/// The anchor presets under the names of the engine editor's anchor menu.
/// </summary>
public static class AnchorPresets {
    /// <summary>
    /// Each field is a readonly alias set once when the class loads, and two of the names hold the
    /// same anchor.
    /// </summary>
    public static readonly UIAnchor TopLeft = UIAnchor.TopLeft;
    public static readonly UIAnchor TopRight = UIAnchor.TopRight;
    public static readonly UIAnchor MiddleCenter = UIAnchor.Center;
    public static readonly UIAnchor BottomLeft = UIAnchor.BottomLeft;
    public static readonly UIAnchor BottomCenter = UIAnchor.BottomCenter;
    public static readonly UIAnchor HorStretchTop = UIAnchor.TopStretch;
    public static readonly UIAnchor HorStretchMiddle = UIAnchor.CenterStretch;
    public static readonly UIAnchor VertStretchLeft = UIAnchor.StretchLeft;
    /// <summary>
    /// The only field built from four numbers rather than taken from one of UIAnchor's named
    /// presets.
    /// </summary>
    public static readonly UIAnchor VertStretchCenter = new UIAnchor(0.5f, 0.5f, 0f, 1f);
    public static readonly UIAnchor VertStretchRight = UIAnchor.StretchRight;
    /// <summary>
    /// Holds the same value as HorStretchTop, so either name gives the same anchor.
    /// </summary>
    public static readonly UIAnchor TopStretch = UIAnchor.TopStretch;
    public static readonly UIAnchor BottomStretch = UIAnchor.BottomStretch;
    public static readonly UIAnchor StretchAll = UIAnchor.Stretch;
}
