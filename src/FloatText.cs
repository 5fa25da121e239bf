using UnityEngine;

/// <summary>
/// A text that floats up from a point in the world (money, points) and fades, pooled by the
/// FloatTextManager; it can play a sound where it is.
/// </summary>
public class FloatText : TextWrapper {
    AudioSource _audioSource;

    // The sound source at the text, made on first use.
    public AudioSource audioSource {
        get {
            if (_audioSource == null) {
                _audioSource = gameObject.AddComponent<AudioSource>();
            }
            return _audioSource;
        }
    }

    public override void CreateUI() {
        base.CreateUI();
        Width(300f).Height(60f);
    }
}
