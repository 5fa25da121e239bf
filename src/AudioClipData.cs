/*
 * Data for one sound id: a single file or a list of files, how playback cycles through them,
 * volume, delay, and the index picked last.
 */
using UnityEngine;

public class AudioClipData : ISpec {
    public string id;
    public string file;
    public string[] files;
    public CycleMode cycleMode;
    public float volume;
    public float delay;

    public int lastRandom;

    public string GetId() {
        return id;
    }

    public void SetModInfo(ModInfo modInfo) {
        //No modification needed
    }
}
