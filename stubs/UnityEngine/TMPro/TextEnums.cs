// Stand-in for the TextMesh Pro settings enums: how text is aligned and what happens when it overflows.
namespace TMPro {
    public enum TextAlignmentOptions {
        TopLeft, Top, TopJustified,
        Left, Center, Right,
        MidlineLeft, Midline, MidlineRight,
        BottomLeft, Bottom, BottomRight
    }

    public enum TextOverflowModes { Overflow, Truncate }
}
