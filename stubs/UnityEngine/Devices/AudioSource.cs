// Stand-in for UnityEngine.AudioSource: holds its clip, volume, loop and play state; there is no
// sound device, so nothing is heard.
namespace UnityEngine {
    public class AudioSource : Behaviour {
        float _volume = 1f;

        public AudioClip clip { get; set; }
        public float volume { get { return _volume; } set { _volume = Mathf.Clamp01(value); } }
        public bool loop { get; set; }
        public float time { get; set; }
        public bool isPlaying { get; private set; }
        public float spatialBlend { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float spread { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;

        public void Play() {
            isPlaying = clip != null;
            time = 0f;
        }
        public void Pause() { isPlaying = false; }
        public void Stop() {
            isPlaying = false;
            time = 0f;
        }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }
}
