// Stand-in for UnityEngine.SystemInfo: reports this machine's processor count.
namespace UnityEngine {
    public static class SystemInfo {
        public static int processorCount { get { return System.Environment.ProcessorCount; } }
    }
}
