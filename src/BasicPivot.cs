/// <summary>
/// Pivot points under plain names.
/// </summary>
public static class BasicPivot {
    public static readonly UIAnchor TopLeft = UIAnchor.TopLeft;
    public static readonly UIAnchor Centre = UIAnchor.Center;
}
