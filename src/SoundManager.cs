/*
 * Plays interface sounds, looping atmosphere sounds and background music through AudioSources, and
 * loads sound files from disk. LoadAudioFiles walks the Sounds folder under the game data path,
 * loads each .ogg and .wav file as a clip on coroutines and stores it by name. PlaySoundAtSource
 * maps a sound id to its AudioClipData, picks a file by cycle mode and plays that clip scaled by
 * the main and per-type volume settings. Music cycles through seven fixed tracks, advanced from
 * Update.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;
using System.Collections;
using UnityEngine.Networking;

public class SoundManager {

    const float MusicBalanceMultiplier = 0.3f;

    /// <summary>
    /// Music is scaled by 0.3 under the settings: with mainVolume 1 and musicVolume 0.5 the source
    /// plays at 0.15.
    /// </summary>
    float musicVolume {
        get {
            return MusicBalanceMultiplier *
                GlobalSave.instance.GetGenericSetting<float>("mainVolume") *
                GlobalSave.instance.GetGenericSetting<float>("musicVolume");
        }
    }

    public Dictionary<string, AudioClipData> soundById {
        get {
            return Backbone.instance.store.soundById;
        }
    }

    #region store vars
    /// <summary>
    /// Keyed by the clip names set in LoadFileOnCoroutine; AudioClipData file entries must use the
    /// same names to be found.
    /// </summary>
    public Dictionary<string, AudioClip> clipByFilename = new Dictionary<string, AudioClip>();
    #endregion

    #region util vars
    AudioSource uiSource;
    AudioSource musicSource;

    AudioClip[] musicClips;
    private bool inGameMusicPlaying;
    private int currentMusicNumber;

	public bool isReloading;

	/// <summary>
	/// Looping atmosphere sources and the clip volume each started with, so their volume can be
	/// rescaled when settings change.
	/// </summary>
	HashSet<AudioSource> atmosphereSources = new HashSet<AudioSource>();
    Dictionary<AudioSource, float> clipVolumeByAtmosphereSource = new Dictionary<AudioSource, float>();
    #endregion

    #region public access
    public void SetUIAudioSource(AudioSource audioSource) {
        this.uiSource = audioSource;
    }

    public void SetMusicSource (AudioSource audioSource) {
        this.musicSource = audioSource;
    }

    /// <summary>
    /// The seven track names must exist in the resource manager's music dictionary or the lookup
    /// throws KeyNotFoundException, so ResourceManager.Init must run first.
    /// </summary>
    public void Init() {
        musicClips = new AudioClip[7];
        musicClips[0] = Backbone.instance.resourceManager.musicByName["183_full_foreign-fun_0141"];
        musicClips[1] = Backbone.instance.resourceManager.musicByName["183_full_seize-the-moment_0234"];
        musicClips[2] = Backbone.instance.resourceManager.musicByName["183_full_a-delightful-day_0163"];
        musicClips[3] = Backbone.instance.resourceManager.musicByName["183_full_hopeful-journey_0163"];
        musicClips[4] = Backbone.instance.resourceManager.musicByName["183_full_emancipation_0144"];
        musicClips[5] = Backbone.instance.resourceManager.musicByName["183_full_a-new-way_0126"];
        musicClips[6] = Backbone.instance.resourceManager.musicByName["183_full_escapade_0130"];
    }

    /// <summary>
    /// Ids of UI sounds played since the last Update, so one UI sound requested several times
    /// between updates plays once.
    /// </summary>
    HashSet<string> playedThisRenderFrame = new HashSet<string>();

    public void Update() {
        // A finished track is followed by the next one only while in-game music is on.
        if (!musicSource.isPlaying && inGameMusicPlaying) {
            PlayNextMusic ();
        }
        playedThisRenderFrame.Clear();
    }
    /// <summary>
    /// Clips are overwritten by name on reload; a clip whose file is gone from disk stays in
    /// clipByFilename.
    /// </summary>
    public void ReloadSoundData() {
        Debug.Log("Reloading sound data");
        Backbone.instance.store.ReloadSoundData();

        UpdateAllAudioSourceParameters();
        Backbone.instance.StartCoroutine(LoadAudioFiles());
    }

    void UpdateAllAudioSourceParameters() {
        foreach (var source in atmosphereSources) {
            source.spatialBlend = Backbone.instance.store.parameters.worldSoundSpatialBlend;
            source.dopplerLevel = Backbone.instance.store.parameters.worldSoundDopplerLevel;
            source.spread = Backbone.instance.store.parameters.spread;
        }
    }

    public IEnumerator LoadAudioFiles() {
		ThreadProfiler.StartProfile("LoadAudioFiles");
		Debug.Log("Start loading sounds");
        isReloading = true;
        yield return LoadAudioFilesFromBasePath(Backbone.GAME_DATA_PATH);
        isReloading = false;
		ThreadProfiler.StopProfile("LoadAudioFiles");
    }


    IEnumerator LoadAudioFilesFromBasePath(string basePath) {
        var audioClips = new List<AudioClip>(336);
        yield return ReadAudioFilesFromBasePath(basePath, audioClips, e => {
            Debug.LogException(e);
        });
        StoreAudioClips(audioClips);
    }

    public void StoreAudioClips(List<AudioClip> audioClips) {
        foreach (var clip in audioClips) {
            clipByFilename[clip.name] = clip;
        }
    }

    public IEnumerator ReadAudioFilesFromBasePath(string basePath, List<AudioClip> audioClips, Action<Exception> onException) {
        var files = new List<string>();
        var directoriesToSearch = new List<string>();
        var soundDirectory = basePath + "Sounds/";
        if (!Directory.Exists(soundDirectory)) {
            yield break;
        }
        directoriesToSearch.Add(soundDirectory);

        // The list grows while it is walked by index, so each subfolder found is searched in turn:
        // a breadth-first walk of the whole Sounds tree.
        for (int i = 0; i < directoriesToSearch.Count; i++) {
            directoriesToSearch.AddRange(Directory.GetDirectories(directoriesToSearch[i]));
            files.AddRange(Directory.GetFiles(directoriesToSearch[i], "*.ogg", SearchOption.TopDirectoryOnly) as string[]);
            files.AddRange(Directory.GetFiles(directoriesToSearch[i], "*.wav", SearchOption.TopDirectoryOnly) as string[]);
        }
        var loadSounds = new CoroutineJobSet<AudioClip>();
        foreach (var file in files) {
            loadSounds.Add(CoroutineJob<AudioClip>.Create(LoadFileOnCoroutine, onException, file));
        }

        loadSounds.yieldEveryX = 100;
        yield return loadSounds.DoJobsOnSeparateCoroutines();
        yield return loadSounds.WaitUntilFinished();
        audioClips.AddRange(loadSounds.GetResults());
    }

    IEnumerator LoadFileOnCoroutine(Action<AudioClip> OnFinish, Action<Exception> OnException, object input) {
        var file = (string)input;
        // The clip is renamed to the text TrimBeforeFinalSlash returns for the path, which becomes
        // its clipByFilename key.
        var name = file.TrimBeforeFinalSlash();
        // The loader is chosen by whether the path contains '.ogg' or '.wav' anywhere, not only at
        // its end.
        if (file.Contains(".ogg")) {
            using (UnityWebRequest webRequest =
                UnityWebRequestMultimedia.GetAudioClip("file:///" + file, AudioType.OGGVORBIS)) {
                yield return webRequest.SendWebRequest();

                if (webRequest.isNetworkError) {
                    OnException(new Exception("Error loading sound file: {0}.".Insert(file)));
                } else {
                    var clip = DownloadHandlerAudioClip.GetContent(webRequest);
                    clip.name = name;
                    OnFinish(clip);
                    Backbone.instance.loadingScreen.AddLoadingTextThreadSafe(SS.Get("loading") + ": " + name);
                }
            }
        } else if (file.Contains(".wav")) {
            using (UnityWebRequest webRequest =
                UnityWebRequestMultimedia.GetAudioClip("file:///" + file, AudioType.WAV)) {
                yield return webRequest.SendWebRequest();

                if (webRequest.isNetworkError) {
                    OnException(new Exception("Error loading sound file: {0}.".Insert(file)));
                } else {
                    var clip = DownloadHandlerAudioClip.GetContent(webRequest);
                    clip.name = name;
                    OnFinish(clip);
                    Backbone.instance.loadingScreen.AddLoadingTextThreadSafe(SS.Get("loading") + ": " + name);
                }
            }
        } else {
            OnException(new Exception("File type is incompatible : {0}".Insert(file)));
        }
    }

    public void PlaySound(SoundData data) {
        // A zero world position marks an interface sound, which is typed interfaceVolume and sent
        // to the UI source; other positions are ignored here.
        if (data.worldPos == default(Vector3) && !playedThisRenderFrame.Contains(data.id)) {
            data.Type("interfaceVolume");
            PlaySoundAtSource(data, uiSource);
            playedThisRenderFrame.Add(data.id);
        }
    }

    public void PlaySoundAtSource(SoundData data, AudioSource audioSource) {
        if (data.type == "interfaceVolume") {
            Backbone.instance.diagnosticUI.SetDebugText4("Last UI sound played: " + data.id);
        } else {
            Backbone.instance.diagnosticUI.SetDebugText3("Last sound played: " + data.id);
        }

        // An unknown id is logged as an error and nothing plays.
        if (soundById.TryGetValue(data.id, out AudioClipData clipData)) {
            string chosenFileName;
            switch (clipData.cycleMode) {
                case CycleMode.single:
                    chosenFileName = clipData.file;
                    break;
                // Draws from 0 to Length-2 and steps past a repeat: with 3 files and lastRandom 1,
                // a draw of 0 stays 0 and a draw of 1 becomes 2, so index 1 is not picked twice in
                // a row. The modulo keeps a one-file list at index 0.
                case CycleMode.randomNoRepeat:
                    var random = UnityEngine.Random.Range(0, clipData.files.Length-1);
                    if (random == clipData.lastRandom) {
                        random++;
                    }
                    clipData.lastRandom = random;
                    chosenFileName = clipData.files[random % clipData.files.Length];
                    break;
                // Any other mode steps through the files in order and wraps: with 3 files and
                // lastRandom 0 the indices go 1, 2, 0.
                default:
                    clipData.lastRandom = (clipData.lastRandom + 1) % clipData.files.Length;
                    chosenFileName = clipData.files[clipData.lastRandom];
                    break;
            }
            if (clipByFilename.TryGetValue(chosenFileName, out AudioClip clip)) {
                // Looping sources get their volume set directly and start at a random point in the
                // clip, so sources playing the same loop are not in step.
                if (data.loop) {
                    audioSource.loop = true;
                    audioSource.clip = clip;
                    audioSource.volume = clipData.volume * GlobalSave.instance.GetGenericSetting<float>("mainVolume") * GlobalSave.instance.GetGenericSetting<float>(data.type);
                    audioSource.Play();
                    audioSource.time = UnityEngine.Random.Range(0f,1f)*clip.length;
                    if (data.type == "atmosphereVolume") {
                        atmosphereSources.Add(audioSource);
                        clipVolumeByAtmosphereSource[audioSource] = clipData.volume;
                    }
                } else if (data.delay == 0) {
                    // PlayOneShot multiplies its scale by the source's own volume, so dividing by
                    // it cancels that out: source volume 0.5, clip volume 0.8 and settings of 1
                    // give a scale of 1.6 and a heard level of 0.8.
                    audioSource.PlayOneShot(clip, (clipData.volume/audioSource.volume)*GlobalSave.instance.GetGenericSetting<float>("mainVolume") * GlobalSave.instance.GetGenericSetting<float>( data.type));
                    return;
                } else {
                    Backbone.instance.StartCoroutine(Utility.DoWithDelay(data.delay, () => {
                        audioSource.PlayOneShot(clip, (clipData.volume/audioSource.volume)*GlobalSave.instance.GetGenericSetting<float>("mainVolume") * GlobalSave.instance.GetGenericSetting<float>( data.type));
                    }));
                    return;
                }
            } else if (clipData.file != string.Empty) {
                // A missing clip is warned about unless the entry's file field is empty.
                Debug.LogWarning("Error: sound id: {0}, could find sound file with name {1}".Insert(data.id, clipData.file));
            }
        } else {
            Debug.LogError("Error: could not find sound with id {0}".Insert(data.id));
        }
    }

    /// <summary>
    /// Each tracked source gets the new volume times the clip volume stored when it started: clip
    /// volume 0.8 and new volume 0.5 give 0.4.
    /// </summary>
    internal void UpdateAllAtmosphereSounds(float oldVolume,float newVolume) {
        foreach (var source in atmosphereSources) {
            source.volume = newVolume*clipVolumeByAtmosphereSource[source];
        }
    }

    internal void UpdateMusicVolume() {
        musicSource.volume = musicVolume;
    }

    internal void ClearAtmosphereSources() {
        atmosphereSources.Clear();
    }

    public void RemoveAtmosphereSource(AudioSource source) {
        atmosphereSources.Remove(source);
        clipVolumeByAtmosphereSource.Remove(source);
    }

    internal void PlayTitleMusic() {
        musicSource.clip = Backbone.instance.resourceManager.musicByName["183_loop1_hopeful-journey_0009"];
        musicSource.loop = true;
        musicSource.Play();
        musicSource.volume = musicVolume;
    }

    public void FadeMusic() {
        // The track keeps playing silently and in-game music stays on, so Update still advances to
        // the next track when this one ends.
        Go.to(musicSource, 0.2f, new GoTweenConfig().floatProp("volume", 0f));
    }

    internal void PlayGameMusic() {
        this.inGameMusicPlaying = true;
        // Starts at a random track; PlayNextMusic then continues in list order and wraps after the
        // last one.
        this.currentMusicNumber = UnityEngine.Random.Range(0, musicClips.Length);
        musicSource.clip = musicClips[currentMusicNumber];
        musicSource.loop = false;
        musicSource.Play();
        musicSource.volume = musicVolume;
    }

    void PlayNextMusic() {
        // Volume is not reset here, so the next track keeps the source's current volume.
        this.currentMusicNumber = (this.currentMusicNumber + 1) % this.musicClips.Length;
        musicSource.clip = musicClips[currentMusicNumber];
        musicSource.loop = false;
        musicSource.Play();
    }

    /// <summary>
    /// Fades out, switches to track v once the fade completes, then fades back up to the current
    /// music volume; v must be a valid index into the seven tracks.
    /// </summary>
    internal void PlayGameMusic(int v) {
        Go.to(musicSource, 0.2f,
            new GoTweenConfig().floatProp("volume", 0f)).setOnCompleteHandler(t => {
                musicSource.Stop ();
                musicSource.clip = musicClips[v];
                musicSource.loop = false;
                musicSource.Play ();
                Go.to (musicSource, 0.2f, new GoTweenConfig ().floatProp ("volume", musicVolume));
            });
    }

	public void ClearStore ()
	{
		// Each loaded clip is destroyed before the map is emptied.
		foreach (var clip in clipByFilename.Values) {
			GameObject.Destroy (clip);
		}
		clipByFilename.Clear ();
	}
	#endregion
}
