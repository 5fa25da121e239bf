using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Settings that outlive a game: options, key bindings, statistics for achievements, campaign
/// progress and level records. Kept as JSON in Saves/settings.json under the user data folder,
/// loaded on first use and written by Update once something has changed.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class GlobalSave {
    private const string FileName = "settings.json";
    private const string Folder = "Saves/";
    // Statistics written often (a guest entering) are gathered for this long before a write.
    private const float SecondsBetweenSaves = 1f;

    private static readonly object instanceLock = new object();
    private static GlobalSave _instance;

    private static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings {
        Formatting = Formatting.Indented,
        Converters = new List<JsonConverter> { new StringEnumConverter() }
    };
    private static readonly JsonSerializer serializer = JsonSerializer.Create(jsonSettings);

    /// <summary>
    /// The settings of the current user data folder; asking again after the folder has changed
    /// loads that folder's settings.
    /// </summary>
    public static GlobalSave instance {
        get {
            lock (instanceLock) {
                if (_instance == null || _instance.userDataPath != Backbone.USER_DATA_PATH) {
                    if (_instance != null) {
                        _instance.Update(true);
                    }
                    _instance = Load(Backbone.USER_DATA_PATH);
                }
                return _instance;
            }
        }
    }

    [JsonProperty]
    private Dictionary<string, JToken> settings = new Dictionary<string, JToken>();
    // A binding saved as null is unbound; a key that is absent takes its default.
    [JsonProperty]
    private Dictionary<string, KeyCombination> keys = new Dictionary<string, KeyCombination>();
    [JsonProperty]
    private Dictionary<string, KeyCombination> secondaryKeys = new Dictionary<string, KeyCombination>();
    [JsonProperty]
    public Dictionary<string, int> values = new Dictionary<string, int>();
    [JsonProperty]
    public Dictionary<string, int> campaignProgress = new Dictionary<string, int>();
    [JsonProperty]
    private Dictionary<string, LevelStats> levelStats = new Dictionary<string, LevelStats>();

    /// <summary>
    /// True when the settings file exists but can't be read; the file is then never written over.
    /// </summary>
    public bool loadFailed;

    private readonly object sync = new object();
    private string userDataPath;
    private bool existedOnLoad;
    private bool dirty;
    private float lastSaveTime = float.MinValue;

    private string filePath { get { return userDataPath == null ? null : userDataPath + Folder + FileName; } }

    #region Load and save
    private static GlobalSave Load(string userDataPath) {
        var gs = new GlobalSave();
        gs.userDataPath = userDataPath;
        string path = gs.filePath;
        if (path != null && File.Exists(path)) {
            gs.existedOnLoad = true;
            try {
                string text = File.ReadAllText(path);
                if (string.IsNullOrWhiteSpace(text)) {
                    throw new Exception("The file is empty.");
                }
                JsonConvert.PopulateObject(text, gs, jsonSettings);
            }
            catch (Exception e) {
                gs.loadFailed = true;
                Debug.LogException(new Exception("Error: could not read the settings file " + path, e));
            }
        }
        gs.EnsureDefaults();
        return gs;
    }

    private void EnsureDefaults() {
        if (settings == null) settings = new Dictionary<string, JToken>();
        if (keys == null) keys = new Dictionary<string, KeyCombination>();
        if (secondaryKeys == null) secondaryKeys = new Dictionary<string, KeyCombination>();
        if (values == null) values = new Dictionary<string, int>();
        if (campaignProgress == null) campaignProgress = new Dictionary<string, int>();
        if (levelStats == null) levelStats = new Dictionary<string, LevelStats>();
        // Volumes are read without a default by the sound manager and with 0 by the options page,
        // so both see these once stored.
        foreach (var kvp in defaultSettings) {
            if (!settings.ContainsKey(kvp.Key) || settings[kvp.Key] == null || settings[kvp.Key].Type == JTokenType.Null) {
                settings[kvp.Key] = JToken.FromObject(kvp.Value, serializer);
            }
        }
        // The storefront pushes these statistics in order and stops at the first missing one.
        foreach (string stat in statistics) {
            if (!values.ContainsKey(stat)) {
                values[stat] = 0;
            }
        }
    }

    private static readonly Dictionary<string, object> defaultSettings = new Dictionary<string, object> {
        { "mainVolume", 1f },
        { "musicVolume", 0.5f },
        { "interfaceVolume", 1f },
        { "atmosphereVolume", 1f }
    };

    private static readonly string[] statistics = { "fully_grown", "animals_purchased", "guests", "trades" };

    /// <summary>
    /// Called every frame: writes the file when something has changed, at most once a second.
    /// </summary>
    public void Update() {
        Update(false);
    }

    private void Update(bool now) {
        bool due;
        lock (sync) {
            due = dirty && (now || Time.realtimeSinceStartup - lastSaveTime >= SecondsBetweenSaves);
        }
        if (due) {
            Save();
        }
    }

    public void ForceSave() {
        Save();
    }

    private void Save() {
        string path = filePath;
        string json;
        lock (sync) {
            dirty = false;
            lastSaveTime = Time.realtimeSinceStartup;
            if (path == null || loadFailed) {
                return;
            }
            json = JsonConvert.SerializeObject(this, jsonSettings);
        }
        try {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Written beside and then moved over, so a crash mid-write leaves the old file whole.
            string temp = path + ".tmp";
            File.WriteAllText(temp, json);
            File.Move(temp, path, true);
        }
        catch (Exception e) {
            Debug.LogException(new Exception("Error: could not write the settings file " + path, e));
            return;
        }
        StorefrontManager storefront = GetStorefront();
        if (storefront != null) {
            storefront.WriteAllText(FileName, json);
        }
    }

    /// <summary>
    /// Takes the storefront's cloud copy of the settings when it is newer than the local file.
    /// Without a backend, or without a cloud copy, there is nothing to upgrade from and the local
    /// settings stay as they are.
    /// </summary>
    public void UpgradeWithCloudSave() {
        StorefrontManager storefront = GetStorefront();
        if (storefront == null) {
            return;
        }
        long cloudTimestamp;
        string cloudText = storefront.ReadAllText(FileName, out cloudTimestamp);
        if (string.IsNullOrWhiteSpace(cloudText)) {
            return;
        }
        string path = filePath;
        long localTimestamp = 0;
        if (path != null && File.Exists(path)) {
            localTimestamp = new DateTimeOffset(File.GetLastWriteTimeUtc(path)).ToUnixTimeSeconds();
        }
        if (cloudTimestamp <= localTimestamp) {
            return;
        }
        var cloud = new GlobalSave();
        try {
            JsonConvert.PopulateObject(cloudText, cloud, jsonSettings);
        }
        catch (Exception e) {
            Debug.LogException(new Exception("Error: could not read the cloud copy of the settings.", e));
            return;
        }
        cloud.EnsureDefaults();
        lock (sync) {
            settings = cloud.settings;
            keys = cloud.keys;
            secondaryKeys = cloud.secondaryKeys;
            values = cloud.values;
            campaignProgress = cloud.campaignProgress;
            levelStats = cloud.levelStats;
            dirty = true;
        }
        Debug.Log("Settings taken from the cloud copy.");
        RefreshControl();
    }

    private static StorefrontManager GetStorefront() {
        Backbone backbone = Backbone.instance;
        return backbone != null ? backbone.storefront : null;
    }
    #endregion

    #region Generic settings
    /// <summary>
    /// The stored value, or defaultValue when nothing is stored or it can't be read as T.
    /// </summary>
    public T GetGenericSetting<T>(string id, T defaultValue) {
        lock (sync) {
            JToken token;
            if (!settings.TryGetValue(id, out token) || token == null || token.Type == JTokenType.Null) {
                return defaultValue;
            }
            try {
                return token.ToObject<T>(serializer);
            }
            catch (Exception e) {
                Debug.LogException(new Exception("Error: setting {0} can't be read as {1}.".Insert(id, typeof(T).Name), e));
                return defaultValue;
            }
        }
    }

    public T GetGenericSetting<T>(string id) {
        return GetGenericSetting<T>(id, default(T));
    }

    /// <summary>
    /// Stores a copy of the value (reference types are copied through JSON, so later changes to
    /// the object aren't stored until it is set again). Null removes the setting.
    /// </summary>
    public void SetGenericSetting<T>(string id, T value) {
        JToken token = value == null ? null : JToken.FromObject(value, serializer);
        lock (sync) {
            if (token == null) {
                if (settings.Remove(id)) {
                    dirty = true;
                }
                return;
            }
            JToken old;
            if (settings.TryGetValue(id, out old) && JToken.DeepEquals(old, token)) {
                return;
            }
            settings[id] = token;
            dirty = true;
        }
    }

    /// <summary>
    /// The chosen language, else the storefront's, else English.
    /// </summary>
    public string language {
        get {
            string saved = GetGenericSetting<string>("language", null);
            if (saved != null) {
                return saved;
            }
            StorefrontManager storefront = GetStorefront();
            string storefrontLanguage = storefront != null ? storefront.GetStorefrontLanguage() : null;
            return storefrontLanguage ?? "en";
        }
    }

    public CursorLockMode GetCursorMode() {
        return GetGenericSetting("cursorMode", "cursorModeConfined") == "cursorModeUnconfined" ? CursorLockMode.None : CursorLockMode.Confined;
    }

    public bool GetLimitModelThread() {
        return GetGenericSetting("simulationSpeed", "unlimited") == "limited";
    }

    // Options stored as numbers by the graphics and interface pages; 0 when never chosen.
    public int shadowDetailLevel { get { return GetGenericSetting("shadowDetailLevel", 0); } }
    public int generalDetailLevel { get { return GetGenericSetting("generalDetailLevel", 0); } }
    public int multiThreadedRendering { get { return GetGenericSetting("multiThreadedRendering", 0); } }
    public int alwaysShowCountSetting { get { return GetGenericSetting("alwaysShowCountSetting", 0); } }
    public int growthMessageSetting { get { return GetGenericSetting("growthMessageSetting", 0); } }
    public int cannotGrowMessageSetting { get { return GetGenericSetting("cannotGrowMessageSetting", 0); } }
    public int autopsyMessageSetting { get { return GetGenericSetting("autopsyMessageSetting", 0); } }
    public int eggFryAutopsyMessageSetting { get { return GetGenericSetting("eggFryAutopsyMessageSetting", 0); } }
    public int destructionMessageSetting { get { return GetGenericSetting("destructionMessageSetting", 0); } }
    public int spawnMessageSetting { get { return GetGenericSetting("spawnMessageSetting", 0); } }
    public int eggHatchMessageSetting { get { return GetGenericSetting("eggHatchMessageSetting", 0); } }
    public int fryGrowMessageSetting { get { return GetGenericSetting("fryGrowMessageSetting", 0); } }
    public int pregnancyMessageSetting { get { return GetGenericSetting("pregnancyMessageSetting", 0); } }
    #endregion

    #region Versions
    /// <summary>
    /// Compares the version last run (written by Backbone once the main menu is reached) with
    /// major.minor.patch. Settings from before versions were recorded count as older; brand-new
    /// settings have nothing older to come from.
    /// </summary>
    public bool IsLastVersionOlderOrEqualTo(int major, int minor, int patch) {
        string last = GetGenericSetting<string>("lastVersionRun", null);
        if (last == null) {
            return existedOnLoad;
        }
        int[] v = ParseVersion(last);
        if (v == null) {
            return true;
        }
        int[] other = { major, minor, patch };
        for (int i = 0; i < 3; i++) {
            if (v[i] != other[i]) {
                return v[i] < other[i];
            }
        }
        return true;
    }

    /// <summary>
    /// The first three numbers in the text, e.g. "v1.2.10b" gives 1, 2, 10; missing ones are 0.
    /// </summary>
    private static int[] ParseVersion(string version) {
        MatchCollection numbers = Regex.Matches(version, @"\d+");
        if (numbers.Count == 0) {
            return null;
        }
        int[] v = new int[3];
        for (int i = 0; i < 3 && i < numbers.Count; i++) {
            int.TryParse(numbers[i].Value, out v[i]);
        }
        return v;
    }
    #endregion

    #region Statistics and progress
    /// <summary>
    /// Adds one to a statistic and lets the storefront check the achievement that it unlocks.
    /// </summary>
    public void AddValue(string key) {
        int value;
        lock (sync) {
            values.TryGetValue(key, out value);
            value++;
            values[key] = value;
            dirty = true;
        }
        StorefrontManager storefront = GetStorefront();
        if (storefront != null) {
            storefront.CheckStat(key, value);
        }
    }

    /// <summary>
    /// Keeps the highest level number completed in each campaign.
    /// </summary>
    public void UpdateCampaignProgress(string campaign, int levelNumber) {
        if (campaign == null) {
            return;
        }
        lock (sync) {
            int old;
            if (campaignProgress.TryGetValue(campaign, out old) && old >= levelNumber) {
                return;
            }
            campaignProgress[campaign] = levelNumber;
            dirty = true;
        }
        StorefrontManager storefront = GetStorefront();
        if (storefront != null) {
            storefront.CheckLevelAchievements();
        }
    }

    /// <summary>
    /// Records a completed level: the hardest difficulty it was beaten on, and the fewest days at
    /// that difficulty.
    /// </summary>
    public void SaveLevelStats(string mapName, string difficulty, int days) {
        if (mapName == null) {
            return;
        }
        lock (sync) {
            LevelStats stats;
            if (levelStats.TryGetValue(mapName, out stats)) {
                stats.HighestDifficulty(difficulty, days);
            }
            else {
                levelStats[mapName] = new LevelStats { highestDifficulty = difficulty, days = days };
            }
            dirty = true;
        }
    }
    #endregion

    #region Key bindings
    /// <summary>
    /// A copy of the binding; null when unbound.
    /// </summary>
    public KeyCombination GetKeyCombination(Control.Key key, bool secondary = false) {
        lock (sync) {
            KeyCombination kc;
            if ((secondary ? secondaryKeys : keys).TryGetValue(key.ToString(), out kc)) {
                return Copy(kc);
            }
            return Copy(GetDefault(key, secondary, language == "fr"));
        }
    }

    /// <summary>
    /// Stores the binding (null unbinds) and passes it on to the running input handler.
    /// </summary>
    public void SaveKeyCombination(Control.Key key, KeyCombination keyCombination, bool secondary = false) {
        lock (sync) {
            (secondary ? secondaryKeys : keys)[key.ToString()] = Copy(keyCombination);
            dirty = true;
        }
        RefreshControl();
    }

    public void ResetKeyBindingsToDefault() {
        lock (sync) {
            keys.Clear();
            secondaryKeys.Clear();
            dirty = true;
        }
        RefreshControl();
    }

    /// <summary>
    /// After a change of language: bindings still at the other keyboard's default move to the
    /// default of the one that goes with the language (French: AZERTY), the player's own stay.
    /// </summary>
    public void SetupFrenchDefaults() {
        bool french = language == "fr";
        lock (sync) {
            foreach (Control.Key key in frenchDefaults.Keys) {
                for (int slot = 0; slot < 2; slot++) {
                    bool secondary = slot == 1;
                    var bindings = secondary ? secondaryKeys : keys;
                    KeyCombination kc;
                    if (bindings.TryGetValue(key.ToString(), out kc) && kc != null && SameAs(kc, GetDefault(key, secondary, !french))) {
                        bindings.Remove(key.ToString());
                        dirty = true;
                    }
                }
            }
        }
        RefreshControl();
    }

    private static void RefreshControl() {
        Backbone backbone = Backbone.instance;
        if (backbone != null && backbone.control != null) {
            backbone.control.LoadControlSettings();
        }
    }

    private static KeyCombination GetDefault(Control.Key key, bool secondary, bool french) {
        KeyCombination[] pair;
        if (french && frenchDefaults.TryGetValue(key, out pair)) {
            return pair[secondary ? 1 : 0];
        }
        if (defaultKeys.TryGetValue(key, out pair)) {
            return pair[secondary ? 1 : 0];
        }
        return null;
    }

    private static KeyCombination Copy(KeyCombination kc) {
        return kc == null ? null : new KeyCombination(kc.key, kc.mod);
    }

    private static bool SameAs(KeyCombination a, KeyCombination b) {
        return a != null && b != null && a.key == b.key && a.mod == b.mod;
    }

    private static KeyCombination[] Bind(KeyCode primary, KeyCode secondary = KeyCode.None, string primaryMod = null) {
        return new[] {
            primary == KeyCode.None ? null : new KeyCombination(primary, primaryMod),
            secondary == KeyCode.None ? null : new KeyCombination(secondary)
        };
    }

    // Primary and secondary binding of each key; keys not listed start unbound.
    private static readonly Dictionary<Control.Key, KeyCombination[]> defaultKeys = new Dictionary<Control.Key, KeyCombination[]> {
        { Control.Key.UP, Bind(KeyCode.W, KeyCode.UpArrow) },
        { Control.Key.DOWN, Bind(KeyCode.S, KeyCode.DownArrow) },
        { Control.Key.LEFT, Bind(KeyCode.A, KeyCode.LeftArrow) },
        { Control.Key.RIGHT, Bind(KeyCode.D, KeyCode.RightArrow) },
        { Control.Key.ROTATE_CAMERA_ANTICLOCKWISE, Bind(KeyCode.Q) },
        { Control.Key.ROTATE_CAMERA_CLOCKWISE, Bind(KeyCode.E) },
        { Control.Key.ZOOM_IN, Bind(KeyCode.PageUp, KeyCode.KeypadPlus) },
        { Control.Key.ZOOM_OUT, Bind(KeyCode.PageDown, KeyCode.KeypadMinus) },
        { Control.Key.ORBIT_MODIFIER, Bind(KeyCode.LeftAlt) },
        { Control.Key.ZOOM_MODIFIER, Bind(KeyCode.LeftControl) },
        { Control.Key.CENTER_CAMERA, Bind(KeyCode.H, KeyCode.Home) },
        { Control.Key.ROTATE_CLOCKWISE, Bind(KeyCode.R) },
        { Control.Key.ROTATE_ANTICLOCKWISE, Bind(KeyCode.R, KeyCode.None, Control.SHIFT) },
        { Control.Key.DELETE, Bind(KeyCode.Delete, KeyCode.X) },
        { Control.Key.MOVE, Bind(KeyCode.M) },
        { Control.Key.EXPAND, Bind(KeyCode.G) },
        { Control.Key.FILL_IN, Bind(KeyCode.F) },
        { Control.Key.WALLS, Bind(KeyCode.B) },
        { Control.Key.PLATFORMS, Bind(KeyCode.P) },
        { Control.Key.STAIRS, Bind(KeyCode.T) },
        { Control.Key.PAUSE, Bind(KeyCode.Space) },
        { Control.Key.TOGGLE_SPEED, Bind(KeyCode.Tab) },
        { Control.Key.PRINT_SCREEN, Bind(KeyCode.F12) },
        { Control.Key.PRINT_SCREEN_NO_UI, Bind(KeyCode.F11) },
        { Control.Key.BUILD_MENU_SEARCH, Bind(KeyCode.F, KeyCode.None, Control.CONTROL) },
        { Control.Key.CLOSE_ALL_WINDOWS, Bind(KeyCode.Backspace) },
        // Only acted on with cheats on.
        { Control.Key.MONEY, Bind(KeyCode.F5) },
        { Control.Key.ECOLOGY, Bind(KeyCode.F6) },
        { Control.Key.SCIENCE, Bind(KeyCode.F7) },
        { Control.Key.TEST_SOMETHING, Bind(KeyCode.F8) },
        { Control.Key.RETURN_TO_MENU, Bind(KeyCode.F9) },
        { Control.Key.TOGGLE_UI, Bind(KeyCode.F10) }
    };

    // AZERTY puts Z and Q where QWERTY has W and A.
    private static readonly Dictionary<Control.Key, KeyCombination[]> frenchDefaults = new Dictionary<Control.Key, KeyCombination[]> {
        { Control.Key.UP, Bind(KeyCode.Z, KeyCode.UpArrow) },
        { Control.Key.LEFT, Bind(KeyCode.Q, KeyCode.LeftArrow) },
        { Control.Key.ROTATE_CAMERA_ANTICLOCKWISE, Bind(KeyCode.A) }
    };
    #endregion
}
