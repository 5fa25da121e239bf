// Stand-in for UnityEngine.AudioClip and AudioType: a named sound asset that nothing plays.
namespace UnityEngine {
    public enum AudioType { OGGVORBIS = 14, WAV = 20 }

    public class AudioClip : Object {
        internal AudioClip() { }
        public float length { get; internal set; }
    }
}
