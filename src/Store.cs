using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// The loaded game data: parameters, object specs, staff designs, sounds, side objectives, strings
/// and maps. The base game and every mod go through the same readers, each reading the folders of
/// one base path (Backbone.GAME_DATA_PATH or a mod folder):
///   Data/**/*.data     DataFile JSON (a mod's info.data is skipped there: it is a ModInfo)
///   Strings/xx.data    a StringFile for language xx, or Strings/xx/**/*.data for several files
///   Maps/**/*.sav      maps (a save, with its ".scenario" beside it); *.png and *.jpg are map images
/// Folder names are matched ignoring case, files are read in ordinal path order.
/// </summary>
public class Store {

    public class StringFileLanguageCode {
        public StringFile stringFile;
        public string languageCode;
    }

    public Parameters parameters;
    public Dictionary<string, ObjectSpec> allObjectSpecs = new Dictionary<string, ObjectSpec>();
    public List<StaffDesign> staffList = new List<StaffDesign>();
    public Dictionary<string, StaffDesign> staffById = new Dictionary<string, StaffDesign>();
    public Dictionary<string, AudioClipData> soundById = new Dictionary<string, AudioClipData>();
    public Dictionary<string, SideObjective> sideObjectiveById = new Dictionary<string, SideObjective>();
    public List<string> campaignMaps = new List<string>();
    public List<string> customMaps = new List<string>();
    // Image name (file name without extension) to its full path.
    public Dictionary<string, string> mapImages = new Dictionary<string, string>();

    // The "parameters" JSON of each file read, so that a later file overrides only the values it
    // names instead of replacing all parameters.
    readonly ConditionalWeakTable<DataFile, JToken> parametersJson = new ConditionalWeakTable<DataFile, JToken>();

    readonly object tagLock = new object();
    Dictionary<string, List<ObjectSpec>> specsByTag;
    bool specsLoaded;
    bool languageSet;

    static readonly JsonSerializer ParametersMerger = JsonSerializer.Create(new JsonSerializerSettings {
        ObjectCreationHandling = ObjectCreationHandling.Replace
    });

    #region Load
    /// <summary>
    /// Reads and stores the base game's data, strings and maps, and sets the language. Specs are
    /// only loaded (ObjectSpec.Load) in PostProcessData, after the mods are stored.
    /// </summary>
    public void LoadVanillaData() {
        Action<Exception> log = e => Debug.LogException(e);
        StoreDataFiles(ReadDataFromPath(Backbone.GAME_DATA_PATH, log), null);
        StoreStrings(ReadStringsFromPath(Backbone.GAME_DATA_PATH, log));
        SetLanguage(false, false);
        StoreMaps(ReadMapsFromPath(Backbone.GAME_DATA_PATH, log), true, false);
        StoreMapImages(ReadMapImagesFromPath(Backbone.GAME_DATA_PATH, log));
        if (parameters == null) {
            throw new Exception("Error: no parameters found in " + Backbone.GAME_DATA_PATH + "Data/");
        }
    }

    /// <summary>
    /// Loads every stored spec (behaviours' PreLoad, Load and PostLoad), then sends AfterAllLoad to
    /// every spec, loads staff designs and side objectives, and builds the search tags. A spec that
    /// fails to load is logged and dropped.
    /// </summary>
    public IEnumerator PostProcessData() {
        SetLanguage(false, true);
        // A snapshot: multisize specs add their sized clones and re-key themselves while loading.
        var specs = new List<ObjectSpec>(allObjectSpecs.Values);
        for (int i = 0; i < specs.Count; i++) {
            ObjectSpec spec = specs[i];
            try {
                spec.Load();
            }
            catch (Exception e) {
                Debug.LogException(new Exception("Error loading object " + spec.id + (spec.GetModInfo() != null ? " from mod " + spec.GetModInfo().folderName : string.Empty), e));
                RemoveSpec(spec);
            }
            if (i % 50 == 49) {
                yield return null;
            }
        }
        foreach (ObjectSpec spec in new List<ObjectSpec>(allObjectSpecs.Values)) {
            spec.Do(EventsSpec.AfterAllLoad);
        }
        foreach (StaffDesign design in staffList) {
            design.Load();
        }
        foreach (SideObjective objective in sideObjectiveById.Values) {
            objective.Load();
        }
        lock (tagLock) {
            specsByTag = null;
        }
        specsLoaded = true;
        UpdateSearchTags();
        yield return null;
    }

    /// <summary>
    /// Loads a spec made while the others load (a multisize clone), so that its map and behaviours
    /// are ready before it is stored.
    /// </summary>
    public void PostProcessSingle(ObjectSpec spec) {
        spec.Load();
    }

    public void ClearStore() {
        parameters = null;
        allObjectSpecs.Clear();
        staffList.Clear();
        staffById.Clear();
        soundById = new Dictionary<string, AudioClipData>();
        sideObjectiveById.Clear();
        campaignMaps.Clear();
        customMaps.Clear();
        mapImages.Clear();
        lock (tagLock) {
            specsByTag = null;
        }
        specsLoaded = false;
        if (languageSet) {
            SS.Clear();
            languageSet = false;
        }
    }

    /// <summary>
    /// Re-reads the sounds and the parameters of the base game and the enabled mods, for tuning
    /// sounds while the game runs. Parameters are updated in place.
    /// </summary>
    public void ReloadSoundData() {
        Action<Exception> log = e => Debug.LogException(e);
        var files = ReadDataFromPath(Backbone.GAME_DATA_PATH, log);
        foreach (ModInfo mod in ModInfo.StaticModList) {
            if (!mod.disabled) {
                files.AddRange(ReadDataFromPath(mod.GetPath(), log));
            }
        }
        var sounds = new Dictionary<string, AudioClipData>();
        foreach (DataFile df in files) {
            if (df.sounds != null) {
                foreach (AudioClipData sound in df.sounds) {
                    if (sound != null && sound.id != null) {
                        sounds[sound.id] = sound;
                    }
                }
            }
            if (df.parameters != null && parameters != null) {
                MergeParameters(df);
            }
        }
        // Swapped whole, since the sound manager reads it from the main thread meanwhile.
        soundById = sounds;
    }
    #endregion

    #region Read
    /// <summary>
    /// Each file that can't be read or parsed is passed to onException and left out.
    /// </summary>
    public List<DataFile> ReadDataFromPath(string basePath, Action<Exception> onException) {
        var ret = new List<DataFile>();
        foreach (string file in GetFiles(basePath, "Data", onException, "*.data")) {
            if (Path.GetFileName(file).Equals("info.data", StringComparison.OrdinalIgnoreCase)) {
                continue;
            }
            try {
                JObject json = JObject.Parse(File.ReadAllText(file));
                DataFile df = json.ToObject<DataFile>();
                df.fileName = Path.GetFileName(file);
                JToken p = json["parameters"];
                if (p != null && p.Type == JTokenType.Object) {
                    parametersJson.AddOrUpdate(df, p);
                }
                ret.Add(df);
            }
            catch (Exception e) {
                onException(new Exception("Error reading data file " + file + ": " + e.Message, e));
            }
        }
        return ret;
    }

    /// <summary>
    /// The language code is the name of the folder directly under Strings/, or for a file
    /// directly in Strings/ its name without extension.
    /// </summary>
    public List<StringFileLanguageCode> ReadStringsFromPath(string basePath, Action<Exception> onException) {
        var ret = new List<StringFileLanguageCode>();
        foreach (string folder in GetFolders(basePath, "Strings", onException)) {
            foreach (string file in GetFilesIn(folder, onException, "*.data")) {
                try {
                    string relative = file.Substring(folder.Length).TrimStart('/');
                    int slash = relative.IndexOf('/');
                    string code = slash >= 0 ? relative.Substring(0, slash) : Path.GetFileNameWithoutExtension(file);
                    StringFile sf = JsonConvert.DeserializeObject<StringFile>(File.ReadAllText(file));
                    if (sf == null) {
                        throw new Exception("The file is empty.");
                    }
                    sf.fileName = Path.GetFileName(file);
                    ret.Add(new StringFileLanguageCode { stringFile = sf, languageCode = code });
                }
                catch (Exception e) {
                    onException(new Exception("Error reading strings file " + file + ": " + e.Message, e));
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Full paths of the maps' save files.
    /// </summary>
    public List<string> ReadMapsFromPath(string basePath, Action<Exception> onException) {
        return GetFiles(basePath, "Maps", onException, "*.sav");
    }

    /// <summary>
    /// Image name (file name without extension) to full path.
    /// </summary>
    public Dictionary<string, string> ReadMapImagesFromPath(string basePath, Action<Exception> onException) {
        var ret = new Dictionary<string, string>();
        foreach (string file in GetFiles(basePath, "Maps", onException, "*.png", "*.jpg")) {
            ret[Path.GetFileNameWithoutExtension(file)] = file;
        }
        return ret;
    }
    #endregion

    #region Store
    /// <summary>
    /// Later files win: a spec replaces a stored one with the same id unless the stored one has a
    /// higher initPriority; staff, sounds and side objectives replace by id; parameters are taken
    /// whole from the first file that has them and overridden value by value by later ones.
    /// </summary>
    public void StoreDataFiles(List<DataFile> data, ModInfo modInfo) {
        foreach (DataFile df in data) {
            if (df.parameters != null) {
                if (parameters == null) {
                    parameters = df.parameters;
                }
                else {
                    MergeParameters(df);
                }
            }
            if (df.objects != null) {
                foreach (ObjectSpec spec in df.objects) {
                    StoreSpec(spec, modInfo, df.fileName);
                }
            }
            if (df.staff != null) {
                foreach (StaffDesign design in df.staff) {
                    if (!IsValid(design, df.fileName)) continue;
                    design.SetModInfo(modInfo);
                    int index = staffList.FindIndex(s => s.id == design.id);
                    if (index >= 0) {
                        staffList[index] = design;
                    }
                    else {
                        staffList.Add(design);
                    }
                    staffById[design.id] = design;
                }
            }
            if (df.sounds != null) {
                foreach (AudioClipData sound in df.sounds) {
                    if (!IsValid(sound, df.fileName)) continue;
                    sound.SetModInfo(modInfo);
                    soundById[sound.id] = sound;
                }
            }
            if (df.sideObjectives != null) {
                foreach (SideObjective objective in df.sideObjectives) {
                    if (!IsValid(objective, df.fileName)) continue;
                    objective.SetModInfo(modInfo);
                    sideObjectiveById[objective.id] = objective;
                }
            }
        }
        lock (tagLock) {
            specsByTag = null;
        }
    }

    public void StoreStrings(List<StringFileLanguageCode> strings) {
        foreach (StringFileLanguageCode s in strings) {
            SS.AddStrings(s.stringFile, s.languageCode);
        }
    }

    /// <summary>
    /// The base game's maps are the campaign's, a mod's are custom maps.
    /// </summary>
    public void StoreMaps(List<string> maps, bool campaign, bool custom) {
        foreach (string map in maps) {
            if (campaign && !campaignMaps.Contains(map)) {
                campaignMaps.Add(map);
            }
            if (custom && !customMaps.Contains(map)) {
                customMaps.Add(map);
            }
        }
    }

    public void StoreMapImages(Dictionary<string, string> images) {
        foreach (var kvp in images) {
            mapImages[kvp.Key] = kvp.Value;
        }
    }
    #endregion

    #region Lookups
    /// <summary>
    /// The specs whose tags hold the tag, in store order. The list is shared: don't change it.
    /// </summary>
    public List<ObjectSpec> GetSpecsWithTag(string tag) {
        lock (tagLock) {
            if (specsByTag == null) {
                specsByTag = new Dictionary<string, List<ObjectSpec>>();
                foreach (ObjectSpec spec in allObjectSpecs.Values) {
                    if (spec.tags == null) continue;
                    foreach (string t in spec.tags) {
                        if (!specsByTag.TryGetValue(t, out List<ObjectSpec> list)) {
                            specsByTag[t] = list = new List<ObjectSpec>();
                        }
                        if (!list.Contains(spec)) list.Add(spec);
                    }
                }
            }
            if (specsByTag.TryGetValue(tag, out List<ObjectSpec> specs)) {
                return specs;
            }
            return new List<ObjectSpec>();
        }
    }

    /// <summary>
    /// Rebuilds every loaded spec's search tags in the current language. Does nothing before the
    /// specs are loaded.
    /// </summary>
    public void UpdateSearchTags() {
        if (!specsLoaded) return;
        foreach (ObjectSpec spec in allObjectSpecs.Values) {
            // ObjectSpec.UpdateSearchTags walks the tags, so a spec without tags has none to search.
            if (spec.tags != null) {
                spec.UpdateSearchTags();
            }
        }
    }
    #endregion

    #region Helpers
    void StoreSpec(ObjectSpec spec, ModInfo modInfo, string fileName) {
        if (!IsValid(spec, fileName)) return;
        spec.SetModInfo(modInfo);
        if (allObjectSpecs.TryGetValue(spec.id, out ObjectSpec old) && old.initPriority > spec.initPriority) {
            return;
        }
        allObjectSpecs[spec.id] = spec;
    }

    void RemoveSpec(ObjectSpec spec) {
        string key = null;
        foreach (var kvp in allObjectSpecs) {
            if (kvp.Value == spec) {
                key = kvp.Key;
                break;
            }
        }
        if (key != null) {
            allObjectSpecs.Remove(key);
        }
    }

    static bool IsValid(ISpec spec, string fileName) {
        if (spec == null || spec.GetId() == null) {
            Debug.LogWarning("Warning: an entry without an id in " + fileName + " was skipped.");
            return false;
        }
        return true;
    }

    void MergeParameters(DataFile df) {
        if (parametersJson.TryGetValue(df, out JToken json)) {
            using (JsonReader reader = json.CreateReader()) {
                ParametersMerger.Populate(reader, parameters);
            }
        }
        else {
            parameters = df.parameters;
        }
    }

    /// <summary>
    /// The chosen language if any file has it, else English, else the first one found, which is then
    /// kept as the choice once the mods' strings are in.
    /// </summary>
    void SetLanguage(bool updateSearchTags, bool modsLoaded) {
        List<string> available = SS.GetAvailableLanguages();
        string language = GlobalSave.instance.language;
        if (!available.Contains(language)) {
            language = available.Contains("en") || available.Count == 0 ? "en" : available[0];
            if (modsLoaded) {
                GlobalSave.instance.SetGenericSetting("language", language);
            }
        }
        SS.SetLanguage(language, updateSearchTags);
        languageSet = true;
    }

    static List<string> GetFolders(string basePath, string name, Action<Exception> onException) {
        var ret = new List<string>();
        try {
            if (basePath != null && Directory.Exists(basePath)) {
                foreach (string dir in Directory.GetDirectories(basePath)) {
                    if (Path.GetFileName(dir).Equals(name, StringComparison.OrdinalIgnoreCase)) {
                        ret.Add(dir.Replace('\\', '/'));
                    }
                }
            }
        }
        catch (Exception e) {
            onException(e);
        }
        ret.Sort(StringComparer.Ordinal);
        return ret;
    }

    static List<string> GetFilesIn(string folder, Action<Exception> onException, params string[] patterns) {
        var ret = new List<string>();
        try {
            foreach (string pattern in patterns) {
                foreach (string file in Directory.GetFiles(folder, pattern, SearchOption.AllDirectories)) {
                    ret.Add(file.Replace('\\', '/'));
                }
            }
        }
        catch (Exception e) {
            onException(e);
        }
        ret.Sort(StringComparer.Ordinal);
        return ret;
    }

    static List<string> GetFiles(string basePath, string folderName, Action<Exception> onException, params string[] patterns) {
        var ret = new List<string>();
        foreach (string folder in GetFolders(basePath, folderName, onException)) {
            ret.AddRange(GetFilesIn(folder, onException, patterns));
        }
        return ret;
    }
    #endregion
}
