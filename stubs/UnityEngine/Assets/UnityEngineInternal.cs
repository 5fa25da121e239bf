// Stand-in for the UnityEngineInternal namespace, which src imports but uses nothing from.
namespace UnityEngineInternal {
    public static class NamespaceMarker { }
}
