// Stand-in for UnityEngine.TextAnchor: where text or a layout's children sit within their rectangle.
namespace UnityEngine {
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}
