// Stand-in for UnityEngine.Mesh: geometry for the renderer, which draws nothing here.
namespace UnityEngine {
    public sealed class Mesh : Object {
    }
}
