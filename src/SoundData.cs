using UnityEngine;

/// <summary>
/// One request to play a sound: the sound's id, the volume setting that scales it ("interfaceVolume",
/// "atmosphereVolume"...), where it plays, whether it loops and how long to wait before playing.
/// </summary>
public class SoundData {
    public string id;
    // Object sounds are heard in the world; the sound manager switches UI sounds to interfaceVolume.
    public string type = "atmosphereVolume";
    // Zero for a sound with no place in the world.
    public Vector3 worldPos;
    public bool loop;
    public float delay;

    /// <summary>
    /// Takes the delay from the sound's data, so a sound defined with a delay waits before playing.
    /// </summary>
    public static SoundData Create(string id) {
        var data = new SoundData();
        data.id = id;
        Backbone backbone = Backbone.instance;
        if (id != null && backbone != null && backbone.store != null && backbone.store.soundById != null) {
            AudioClipData clipData;
            if (backbone.store.soundById.TryGetValue(id, out clipData)) {
                data.delay = clipData.delay;
            }
        }
        return data;
    }

    public SoundData Type(string type) {
        this.type = type;
        return this;
    }

    public SoundData Loop() {
        loop = true;
        return this;
    }
}
