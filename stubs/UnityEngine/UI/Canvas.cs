// Stand-in for UnityEngine.Canvas: the root that UI is drawn under; nothing is drawn here.
namespace UnityEngine {
    public sealed class Canvas : Behaviour { }
}
