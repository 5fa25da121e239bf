/*
 * Finds mod and DLC folders, reads each folder's info.data into a ModInfo, and keeps them in a
 * shared static list that the other static queries read. LoadMods clears that list, gives a load
 * order to any entry without one and saves it, sorts by load order, then runs TryLoad as a nested
 * coroutine for each enabled entry in turn. TryLoad reads data, strings, models, textures, audio
 * and maps from the folder and passes them to the game's stores only if no reader reported an
 * exception; otherwise it disables the mod. Settings changes are written back to info.data, except
 * for DLC and for files that failed to parse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.IO;
using UnityEngine;
using System.Text;
using System.Linq;
using UnityEngine.Networking;

public class ModInfo
{
    public static string DLCTagFreshwaterFrenzy = "freshwater frenzy";
    public static string DLCTagAlkaline = "alkaline dlc";

    /// <summary>
    /// Filled by LoadModInfoFromPath during LoadMods; DLC entries and user mods share this list and
    /// are told apart by officialContent.
    /// </summary>
    public static List<ModInfo> StaticModList = new List<ModInfo>();

    [JsonIgnore]
    public string folderName;
    
    public string desc;

    public string[] tags;

    public string author;
    public string version;

    public bool disabled;
    public ulong workshopId;
    public long lastUpdated;

    /// <summary>
    /// Zero means no order has been assigned yet; LoadMods replaces it with the next free number.
    /// </summary>
    public int loadOrder;
    public bool newUpdate;
    public bool newMod;

    [JsonIgnore]
    public bool ownedByThisUser;

    // Used by the game to determine if the mod is just a heavily featured mod or if it's decleared DLC
    [JsonIgnore]
    public bool officialContent;

    [JsonIgnore]
    private string pathToFile;

    [JsonIgnore]
    private List<Exception> exceptionsOnLoad;

    [JsonIgnore]
    private List<string> warningsOnLoad;

    [JsonIgnore]
    private List<string> fileList;

    [JsonIgnore]
    public string changeNote;

    [JsonIgnore]
    public bool thumbMissing;

    [JsonIgnore]
    public List<string> maps;

    /// <summary>
    /// Set when info.data could not be parsed, so that SaveToDisc does not replace the unreadable
    /// file with a default object.
    /// </summary>
    [JsonIgnore]
    private bool doNotOverwrite;

    [JsonIgnore]
    public bool unoptimised;

    public ModInfo()
    {
    }

    internal string GetPath()
    {
        if (officialContent)
        {
            return GetPathToDLCFolder() + "/" + folderName + "/";
        }
        else
        {
            return GetPathToModsFolder() + "/" + folderName + "/";
        }
    }

    internal string GetThumbName()
    {
        return GetPath() + "thumb.png";
    }

    /// <summary>
    /// Every reader reports into the same exceptionsOnLoad list, and nothing is handed to the
    /// stores until all readers have finished, so a mod is either stored in full or not at all.
    /// fileList records the name of each item found, for GetFileList.
    /// </summary>
    private IEnumerator TryLoad()
    {
        exceptionsOnLoad = new List<Exception>();
        fileList = new List<string>();

        List<DataFile> data = SingletonPrefab<Backbone>.instance.store.ReadDataFromPath(GetPath(), (Exception e) => exceptionsOnLoad.Add(e));
        foreach (DataFile df in data)
            fileList.Add(df.fileName);

        List<Store.StringFileLanguageCode> strings = SingletonPrefab<Backbone>.instance.store.ReadStringsFromPath(GetPath(), (Exception e) => exceptionsOnLoad.Add(e));
        foreach (Store.StringFileLanguageCode sf in strings)
            fileList.Add(sf.stringFile.fileName);

        List<ZalsaRix.Fbx.FBXModel> models = new List<ZalsaRix.Fbx.FBXModel>();
        // Model, texture and audio reading are coroutines, so yielding them here waits until they
        // finish before the next reader runs.
        yield return SingletonPrefab<Backbone>.instance.fbxImporter.ReadFBXFilesIn(GetPath(), models, this, (Exception e) => exceptionsOnLoad.Add(e));
        foreach (ZalsaRix.Fbx.FBXModel fm in models)
            fileList.Add(fm.id + ".tc3d");

        List<Texture2D> textures = new List<Texture2D>();
        // meshStore
        yield return SingletonPrefab<Backbone>.instance.meshStore.ReadAllTexturesIn(GetPath(), textures, (Exception e) => exceptionsOnLoad.Add(e));
        foreach (Texture2D t in textures)
            fileList.Add(t.name );

        List<AudioClip> audio = new List<AudioClip>();
        // soundManager
        yield return SingletonPrefab<Backbone>.instance.soundManager.ReadAudioFilesFromBasePath(GetPath(), audio, (Exception e) => exceptionsOnLoad.Add(e));
        foreach (AudioClip ac in audio)
            fileList.Add(ac.name);

        List<string> maps = SingletonPrefab<Backbone>.instance.store.ReadMapsFromPath(GetPath(), (Exception e) => exceptionsOnLoad.Add(e));
        foreach (string map in maps)
            fileList.Add(map.TrimBeforeFinalSlash());

        var mapsWithImages = SingletonPrefab<Backbone>.instance.store.ReadMapImagesFromPath(GetPath(), (Exception e) => exceptionsOnLoad.Add(e));
        foreach (var kvp in mapsWithImages)
            fileList.Add(kvp.Value.TrimBeforeFinalSlash());

        // A missing thumbnail only sets a flag and is not counted as a load error.
        if (!File.Exists(GetThumbName()))
            thumbMissing = true;
        else
            fileList.Add("thumb.png");

        if (exceptionsOnLoad.Count == 0)
        {
            SingletonPrefab<Backbone>.instance.store.StoreDataFiles(data, this);
            SingletonPrefab<Backbone>.instance.store.StoreStrings(strings);
            // DLC maps are kept on this instance instead of being stored; only user mod maps go to
            // the shared store.
            if (officialContent)
                this.maps = maps;
            else
                SingletonPrefab<Backbone>.instance.store.StoreMaps(maps, false, true);

            SingletonPrefab<Backbone>.instance.store.StoreMapImages(mapsWithImages);
            SingletonPrefab<Backbone>.instance.fbxImporter.StoreModels(models);
            SingletonPrefab<Backbone>.instance.meshStore.StoreTextures(textures);
            SingletonPrefab<Backbone>.instance.soundManager.StoreAudioClips(audio);
            CheckIfModExistsInWorkshop();
        }
        else
        {
            Debug.LogWarning("Mod {0} loaded with errors. Mod disabled.{1}".Insert(folderName, string.Join(string.Empty, exceptionsOnLoad.Select(e => "\n" +  e.ToString()).ToArray())));
            // SetEnabled also saves the disabled state to info.data, unless the mod is DLC or its
            // file could not be parsed.
            SetEnabled(false);
        }

    }

    internal void SetLoadOrder(int loadOrder)
    {
        this.loadOrder = loadOrder;
        SaveToDisc();
    }

    /// <summary>
    /// Picks a status message: a disabled mod shows either the plain disabled text or its load
    /// exceptions; an enabled local or self-owned mod shows any creator warnings followed by the
    /// success text; other workshop mods show only the unoptimised warning, when that flag is set.
    /// </summary>
    internal string GetValidationString()
    {
        if (disabled)
        {
            if (exceptionsOnLoad == null || exceptionsOnLoad.Count == 0)
            {
                return SS.Get("modIsDisabled");
            }
            else
            {
                string exceptions = string.Empty;
                foreach (Exception ex in exceptionsOnLoad)
                    exceptions += '\n' + ex.Message.NewLineBulletPoint();
                return SS.Get("exceptionList", exceptions);
            }
        }
        else
        {
            if (workshopId == 0 || ownedByThisUser)
            {
                string errors = string.Empty;
                string warnings = string.Empty;
                if (warningsOnLoad != null && warningsOnLoad.Count > 0)
                {
                    foreach (string s in warningsOnLoad)
                        warnings += s.NewLineBulletPoint();
                    warnings = '\n' + SS.Get("modCreatorWarningsList", warnings) + "\n\n";
                }
                return errors + warnings + SS.Get("modLoadedSuccessfully");
            }
            else
            {
                if (unoptimised)
                    return SS.Get("unoptimisedModWarning");
                return string.Empty;
            }
        }
    }

    internal string GetFileList()
    {
        if (fileList == null)
            return string.Empty;
        string lines = string.Empty;
        foreach (string s in fileList)
            lines += '\n' + s.ToString();
        return SS.Get("fileList", lines);
    }

    public void SetEnabled(bool value)
    {
        disabled = !value;
        SaveToDisc();
    }

    private void SaveToDisc()
    {
        // DLC info files are never rewritten, and unparseable files are left as they are.
        if (doNotOverwrite || officialContent)
            return;

        try
        {
            // Fields marked JsonIgnore, such as the folder name, path and load results, are left
            // out of the saved JSON.
            File.WriteAllText(pathToFile, JsonConvert.SerializeObject(this, Formatting.Indented, Model.SETTINGS));
        }
        catch (Exception e)
        {
            Debug.LogException(new Exception("Error writing modinfo.data to disc", e));
        }
    }

    private void DeleteFromDisc()
    {
        try
        {
            Directory.Delete(GetPath(), true);
        }
        catch(Exception)
        {
            Debug.Log("[" + folderName + "|" + workshopId + "] Could not delete mod, ignoring for now..");
        }
    }

    public override string ToString()
    {
        return folderName;
    }
    
    /// <summary>
    /// Lists enabled DLC by display name, one per line with a leading newline, or returns an empty
    /// string when there are none.
    /// </summary>
    internal static string GetDLCInstalledInfo()
    {
        StringBuilder sb = null;
        foreach (ModInfo m in StaticModList)
        {
            if (m.officialContent && !m.disabled)
            {
                if (sb == null)
                    sb = new StringBuilder();
                sb.Append('\n');
                sb.Append(m.GetDisplayName());
            }
        }
        if (sb != null)
            return sb.ToString();
        return string.Empty;
    }
    

    private string GetDisplayName()
    {
        return folderName;
    }

    internal string IsRecentlyUpdated()
    {
        return string.Empty;
    }

    internal void SetNotNewlyUpdated()
    {
        
    }

    internal void AddLoadWarning(string warning)
    {
        if (warningsOnLoad == null)
            warningsOnLoad = new List<string>();
        warningsOnLoad.Add(warning);
    }

    /// <summary>
    /// Holds the highest load order seen so far, so newly found mods are numbered after every
    /// existing one.
    /// </summary>
    static private int StaticNextLoadOrder = 0;

    /// <summary>
    /// Creates the mods folder on first use, so the caller always gets an existing directory.
    /// </summary>
    public static string GetPathToModsFolder()
    {
        string path = Backbone.USER_DATA_PATH + "Mods";
        if (!Directory.Exists(path))
            Directory.CreateDirectory(path);
        return path;
    }

    /// <summary>
    /// Returns null rather than creating the folder when the game has no DLC directory; LoadMods
    /// checks for this before listing DLC.
    /// </summary>
    public static string GetPathToDLCFolder()
    {
        string path = Backbone.GAME_DATA_PATH + "DLC";
        if (!Directory.Exists(path))
            return null;
        return path;
    }

    internal static string GetModPath(string folderName)
    {
        return GetPathToModsFolder() + "/" + folderName + "/";
    }

    internal static string GetDLCPath(string folderName)
    {
        return GetPathToDLCFolder() + "/" + folderName + "/";
    }

    public static IEnumerator LoadMods()
    {
        if (SingletonPrefab<Backbone>.instance.loadingScreen != null)
            SingletonPrefab<Backbone>.instance.loadingScreen.AddLoadingTextThreadSafe(SS.Get("loading") + ":" + SS.Get("modsAndOtherData"));

        StaticModList.Clear();

        DirectoryInfo[] di;
        string dlcDirPath = GetPathToDLCFolder();
        if (dlcDirPath != null)
        {
            di = new DirectoryInfo(dlcDirPath).GetDirectories();
            Debug.Log("DLC: " + di.PrintArray());
            foreach (DirectoryInfo d in di)
                LoadModInfoFromPath(d, true);
        }

        di = new DirectoryInfo(GetPathToModsFolder()).GetDirectories();
        Debug.Log("Installed mods: " + di.PrintArray());
        foreach (DirectoryInfo d in di)
            LoadModInfoFromPath(d, false);

        // For example, if discovery finds orders 3, 0 and 5, StaticNextLoadOrder is 5, so the
        // unassigned mod gets 6 and is saved so it keeps that place later.
        foreach (ModInfo m in StaticModList)
        {
            if (m.loadOrder == 0) // not applied previously
            {
                m.loadOrder = ++StaticNextLoadOrder;
                m.SaveToDisc();
            }
        }

        // Sorting happens after numbering so that newly numbered mods load last.
        StaticModList.Sort((x, y) => x.loadOrder.CompareTo(y.loadOrder));

        // now load in order:
        for (int i = 0; i < StaticModList.Count; i++)
        {
            ModInfo m = StaticModList[i];
            // Each mod's TryLoad is yielded in turn, so mods load one after another in load order.
            if (!m.disabled)
                yield return m.TryLoad();
        }
    }

    public static string GetDLCErrorMessageIfAny()
    {
        string ret = null;
        foreach (ModInfo m in StaticModList)
        {
            if (m.officialContent)
            {
                // A DLC whose exception list is still null never went through TryLoad or
                // TryLoadAt's error path, and it is reported as failed along with DLC that
                // recorded errors.
                if (m.exceptionsOnLoad == null || m.exceptionsOnLoad.Count > 0)
                {
                    if (ret == null)
                        ret = string.Empty;
                    ret += SS.Get(m.folderName) + ", ";
                }
            }
        }

        if (ret != null)
            ret = ret.TrimEnd(2);

        return ret;
    }

    public static void LoadModInfoFromPath(DirectoryInfo di, bool isDLC)
    {
        // Load returns null when the folder has no info.data, and such folders are skipped
        // entirely.
        ModInfo m = Load(di.FullName);
        if (m == null)
            return;

        m.folderName = di.Name;
        m.officialContent = isDLC;
        // DLC is always enabled, overriding both the stored value and the disabled flag set when
        // parsing failed.
        if (isDLC)
            m.disabled = false;
        StaticModList.Add(m);

        // Tracks the largest stored order so LoadMods can number unassigned mods after it.
        if (m.loadOrder != 0)
            StaticNextLoadOrder = Mathf.Max(m.loadOrder, StaticNextLoadOrder);
    }

    /// <summary>
    /// Checks data/info.data first and falls back to info.data in the folder root.
    /// </summary>
    public static ModInfo Load(string pathToFolder)
    {
        string pathToFile = pathToFolder + "/data/info.data";
        if (File.Exists(pathToFile))
            return TryLoadAt(pathToFile);

        pathToFile = pathToFolder + "/info.data";
        if (File.Exists(pathToFile))
            return TryLoadAt(pathToFile);
        
        Debug.Log("Could not find a modinfo.data file in the mod folder: " + pathToFolder + "/data/info.data or " + pathToFolder + "/info.data. Add one if you want the game to recognise this as a mod!");
        return null;
    }

    private static ModInfo TryLoadAt(string pathToFile)
    {
        try
        {
            ModInfo ret = JsonConvert.DeserializeObject<ModInfo>(File.ReadAllText(pathToFile));
            ret.pathToFile = pathToFile;
            return ret;
        }
        catch (Exception e)
        {
            // On a parse failure a default ModInfo is returned instead of null, so the mod still
            // appears in the list carrying the error text, disabled and protected from being
            // overwritten.
            ModInfo ret = new ModInfo();
            ret.exceptionsOnLoad = new List<Exception>();

            ret.exceptionsOnLoad.Add(new Exception("Error reading modInfo.data: " + e.Message));
            ret.pathToFile = pathToFile;
            if (!ret.officialContent)
                ret.disabled = true;
            ret.doNotOverwrite = true;
            return ret;
        }
    }

    internal static ModInfo GetDLCMod(string dlcTag)
    {
        foreach (ModInfo m in StaticModList)
        {
            if (m.officialContent && m.folderName.ToLowerInvariant() == dlcTag)
                return m;
        }
        return null;
    }

    /// <summary>
    /// A null tag set counts as satisfied. Tags are matched against lower-cased DLC folder names,
    /// so they must be lower case; for example {"alkaline dlc"} is satisfied by an enabled DLC
    /// folder named "Alkaline DLC". The caller's set is copied, so it is not changed.
    /// </summary>
    internal static bool AreDLCInstalled(HashSet<string> dlcTags)
    {
        if (dlcTags == null)
            return true;

        HashSet<string> remainingDLCTags = new HashSet<string>(dlcTags);
        foreach (ModInfo m in StaticModList)
        {
            if (m.officialContent && !m.disabled)
                remainingDLCTags.Remove(m.folderName.ToLowerInvariant());
        }

        return remainingDLCTags.Count == 0;
    }

    internal static bool IsDLCInstalled(string dlcTag)
    {
        foreach (ModInfo m in StaticModList)
        {
            if (m.officialContent && dlcTag == m.folderName.ToLowerInvariant() && !m.disabled)
                return true;
        }
        return false;
    }

    internal static bool IsFreshwaterDLCInstalled()
    {
        return IsDLCInstalled(DLCTagFreshwaterFrenzy);
    }

    internal static bool IsLandDLCInstalled()
    {
        return IsDLCInstalled(DLCTagFreshwaterFrenzy);
    }

    internal static bool IsBreederDLCInstalled()
    {
        return IsDLCInstalled(DLCTagFreshwaterFrenzy);
    }

    /// <summary>
    /// Includes disabled DLC, and returns null instead of an empty set when no DLC is present.
    /// </summary>
    internal static HashSet<string> GetAllCurrentlyInstalledDLCTags()
    {
        HashSet<string> returnList = new HashSet<string>();
        foreach (ModInfo m in StaticModList)
        {
            if (m.officialContent)
                returnList.Add(m.folderName.ToLowerInvariant());
        }

        if (returnList.Count == 0)
            return null;
        return returnList;
    }

    internal static bool IsAnyModsEnabled()
    {
        foreach (ModInfo m in StaticModList)
        {
            if (!m.officialContent && !m.disabled)
                return true;
        }
        return false;
    }

    internal static bool IsAnyModsInstalled()
    {
        return StaticModList.FirstOrDefault(mi => !mi.officialContent) != null;
    }

    /// <summary>
    /// Also disables DLC entries in memory, though their info files are not rewritten.
    /// </summary>
    internal static void DisableAllMods()
    {
        foreach (ModInfo m in StaticModList)
            m.SetEnabled(false);
    }

    private void CheckIfModExistsInWorkshop()
    {
    }
}
