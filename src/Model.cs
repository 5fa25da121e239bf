using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The running game: the player's state, the parameters and the clock, every object and the map
/// they make up, the tick that advances it all, and saving and loading it as JSON.
///
/// A model comes from Load (a save, or a map that starts a new game), from
/// CreateSandBoxWithSettingsAndDifficulty, or from a plain JSON read. None of these touches the
/// objects beyond reading them: the game is set up on the model thread, the first time the model
/// is assigned to the scene or to the game UI (or ticked), so a model read only to list it (the
/// save list, the autosave check) costs nothing more. The model belongs to the model thread from
/// then on.
/// </summary>
public class Model {
    /// <summary>
    /// The settings of every save and data file the game writes. Files are read back with the
    /// default settings too, so nothing here may need a matching reader: nulls are left out (a
    /// missing field keeps its default), and a reference back to an owner is skipped rather than
    /// written twice.
    /// </summary>
    public static readonly JsonSerializerSettings SETTINGS = new JsonSerializerSettings {
        NullValueHandling = NullValueHandling.Ignore,
        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        Culture = System.Globalization.CultureInfo.InvariantCulture,
    };

    public const string SaveExtension = ".sav";
    public const string ThumbExtension = ".png";
    private const string SavesFolder = "Saves/";
    private const string MapsFolder = "Maps/";
    private const string CloudSavesFolder = "Saves/";
    private const string SandboxMapName = "sandbox";
    private const string CorruptExtension = ".corrupt";

    /// <summary>World units per height level: two levels make one platform step.</summary>
    public const float HeightPerLevel = 0.35f;

    /// <summary>Where a placed object's visual starts, relative to its coordinate.</summary>
    public class PlaceInfo {
        public float heightOffset;
    }

    #region Saved state
    public string saveName;
    public string mapName;
    public HashSet<string> dlcTags;
    public float realSeconds;
    public bool isPaused;
    public string defaultTheme = "theme_1";
    public ScenarioSetup scenarioSetup;
    public CameraData cameraData;

    public PlayerData playerData = new PlayerData();
    public GameParameters gameParameters = new GameParameters();
    public DateAndTimeData dateAndTimeData = new DateAndTimeData();
    public AvailableStaffManager staffManager = new AvailableStaffManager();
    public SystemManager systemManager = new SystemManager();

    /// <summary>Every object of the game, in the world or not (in the hand, hired later...).</summary>
    public List<ObjectData> objects = new List<ObjectData>();

    /// <summary>The next uid to hand out; 0 means "none" everywhere, so uids start at 1.</summary>
    public int nextUID = 1;

    /// <summary>The seed the game started from, and where its random sequence has got to.</summary>
    public int seed;
    public ulong randomState;
    #endregion

    #region Runtime state
    /// <summary>Ticks since the game was loaded; tick numbers restart on every load.</summary>
    [JsonIgnore] public int tickNumber;
    [JsonIgnore] public CostData costData;
    [JsonIgnore] public Tasking tasking;
    [JsonIgnore] public Interaction interaction;
    [JsonIgnore] public PathFinding pathfinding;

    /// <summary>The file the model was read from or last saved to.</summary>
    [JsonIgnore] public string fileName;
    [JsonIgnore] public string fullPath;
    [JsonIgnore] public DateTime timeStamp;

    /// <summary>How many objects of each (modified) spec id are in the world, selectable ones only.</summary>
    [JsonIgnore] public AutoPrimitiveDictionary<string, int> objectsInGameWorldCounts = new AutoPrimitiveDictionary<string, int>();
    [JsonIgnore] public Dictionary<Coord, ObjectData> floorObjectByCoord = new Dictionary<Coord, ObjectData>();
    [JsonIgnore] public bool assignedToScene;
    [JsonIgnore] public bool assignedToGameUI;
    [JsonIgnore] public Action OnAssignToGameUI;

    [JsonIgnore] public DayTick dayTick {
        get { return dateAndTimeData.dayTick; }
    }

    private enum Setup { Loaded, NewFromMap, NewSandbox }

    [JsonIgnore] private Setup setupKind = Setup.Loaded;
    [JsonIgnore] private bool initialised;
    [JsonIgnore] private bool initialising;

    private readonly Dictionary<int, ObjectData> objectByUID = new Dictionary<int, ObjectData>();
    private readonly OrderedSet<ObjectData> updateObjects = new OrderedSet<ObjectData>();
    private readonly List<ObjectData> updateBuffer = new List<ObjectData>();
    private readonly AutoDictionary<string, OrderedSet<ObjectData>> cachedObjectsBySpec = new AutoDictionary<string, OrderedSet<ObjectData>>();
    private readonly Dictionary<string, ObjectData> firstObjectByTag = new Dictionary<string, ObjectData>();
    private Dictionary<string, int> _unlockedAtRankByAquascaping;
    private bool? accessoriesPresent, postersPresent;
    #endregion

    #region Creating
    /// <summary>
    /// A save from the user's save folder, a map of the game (fromGameData) that starts a new game,
    /// or a map given by its full path (a custom map) that does the same.
    /// </summary>
    public static Model Load(string saveName, bool fromGameData = false) {
        bool isMap = fromGameData || IsFullPath(saveName);
        string path = isMap && IsFullPath(saveName) ? saveName : (fromGameData ? GetMapPath(saveName) : GetSaveName(saveName));
        Model m = ReadModel(path);
        if (isMap) {
            m.setupKind = Setup.NewFromMap;
            if (m.mapName == null) {
                m.mapName = Path.GetFileNameWithoutExtension(path);
            }
        }
        return m;
    }

    /// <summary>
    /// A new sandbox game on the sandbox map, with the chosen setup and difficulty; the seed makes
    /// the game's random choices (the excluded animals, trades, merchants...) repeatable.
    /// </summary>
    public static Model CreateSandBoxWithSettingsAndDifficulty(ScenarioSetup setup, DifficultyPreset difficulty, int seed) {
        Model m = ReadModel(GetMapPath(SandboxMapName));
        m.setupKind = Setup.NewSandbox;
        m.SetSeed(seed);
        m.scenarioSetup = setup;
        m.gameParameters.SetDifficulty(difficulty);
        m.saveName = null;
        if (m.mapName == null) {
            m.mapName = SandboxMapName;
        }
        m.dlcTags = ModInfo.GetAllCurrentlyInstalledDLCTags();
        if (m.dlcTags != null && setup.includeFreshwater < 0) {
            m.dlcTags.Remove(ModInfo.DLCTagFreshwaterFrenzy);
            if (m.dlcTags.Count == 0) {
                m.dlcTags = null;
            }
        }
        m.playerData.resources.rankNumber = Mathf.Max(0, setup.startRank - 1);
        if (setup.unlimitedMoney == 1) {
            m.playerData.resources.money = ResourceData.UnlimitedMoney;
        }
        // Sandbox staff come from the randomised candidates, not from the map's staff order.
        m.staffManager.randomisedStaff = true;
        return m;
    }

    /// <summary>Reads a model from a file, sets nothing up.</summary>
    private static Model ReadModel(string path) {
        Model m = JsonConvert.DeserializeObject<Model>(File.ReadAllText(path), SETTINGS);
        if (m == null) {
            throw new Exception("Error: the save " + path + " holds no game.");
        }
        m.SetFile(path);
        return m;
    }

    private void SetFile(string path) {
        fullPath = path.Replace('\\', '/');
        fileName = Path.GetFileName(fullPath);
        try {
            timeStamp = File.GetLastWriteTime(fullPath);
        }
        catch (Exception) {
            timeStamp = DateTime.MinValue;
        }
    }

    /// <summary>
    /// Sets the game up if that has not been done: the parts, every object through its lifecycle
    /// events, and what a new game starts with.
    /// </summary>
    private void EnsureInitialised() {
        if (initialised || initialising) {
            return;
        }
        initialising = true;
        try {
            Initialise();
        }
        finally {
            initialising = false;
            initialised = true;
        }
    }

    private void Initialise() {
        if (randomState == 0) {
            SetSeed(seed != 0 ? seed : Environment.TickCount);
        }
        if (setupKind == Setup.NewFromMap) {
            // A map is played at the difficulty chosen in the menu.
            string difficulty = GlobalSave.instance.GetGenericSetting<string>("currentCampaignDifficulty", SandBox.normal.id);
            DifficultyPreset preset;
            if (difficulty != null && SandBox.DifficultyById.TryGetValue(difficulty, out preset)) {
                if (gameParameters == null) {
                    gameParameters = new GameParameters();
                }
                gameParameters.SetDifficulty(preset);
            }
        }
        SetUpParts();
        ScenarioData scenario = playerData.scenario;
        if (scenario.sections == null) {
            scenario.sections = new List<ScenarioSection>();
        }
        if (scenario.currentSections == null) {
            scenario.currentSections = new List<string>();
        }

        if (setupKind == Setup.NewSandbox) {
            playerData.unlockableManager.SetForSandbox(scenarioSetup);
            playerData.scenario.SetForSandbox(scenarioSetup, this);
        }

        // Objects first get their owner and their handlers, so any of them can be found by uid
        // while the others set up.
        foreach (ObjectData o in objects) {
            objectByUID[o.uid] = o;
            nextUID = Mathf.Max(nextUID, o.uid + 1);
        }
        foreach (ObjectData o in objects.ToArray()) {
            o.AttachToModel(this);
            TryObject(o, "SetupChildren", o.SetupChildren);
        }

        // The water systems link their nodes back to the objects, and total their pools.
        systemManager.Init(this);
        playerData.PreInit(this);
        playerData.Init(this);

        // Every object is initialised before any loads, and every one is loaded before any
        // post-loads, since loading links objects to each other.
        ForAllObjects("Init", o => o.Init());
        ForAllObjects("Load", o => o.Load());
        RecountObjectsInGameWorld();
        pathfinding.Update();
        ForAllObjects("PostLoad", o => o.PostLoad());
        ForAllObjects("PostInit", o => o.PostInit());
        ForAllObjects("PostInit2", o => o.PostInit2());

        staffManager.Init(this);

        if (setupKind != Setup.Loaded) {
            StartNewGame();
        }
        setupKind = Setup.Loaded;
        pathfinding.Update();
    }

    /// <summary>The parts that are not saved, or that need the model before the objects.</summary>
    private void SetUpParts() {
        if (playerData == null) playerData = new PlayerData();
        if (gameParameters == null) gameParameters = new GameParameters();
        if (dateAndTimeData == null) dateAndTimeData = new DateAndTimeData();
        if (staffManager == null) staffManager = new AvailableStaffManager();
        if (systemManager == null) systemManager = new SystemManager();
        if (gameParameters.difficulty == null) {
            gameParameters.SetDifficulty(SandBox.normal);
        }

        dateAndTimeData.Init(this);
        costData = new CostData();
        gameParameters.Init(this);
        costData.Init(Enumerable.Empty<ObjectSpec>());
        interaction = new Interaction();
        tasking = new Tasking(this);
        pathfinding = new PathFinding(this);
        staffManager.SetModel(this);
        playerData.unlockableManager.SetModel(this);
    }

    /// <summary>What a game started from a map does once: the player's parts and the map's objects
    /// start fresh.</summary>
    private void StartNewGame() {
        realSeconds = 0;
        playerData.resources.OnCreate(this);
        playerData.unlockableManager.OnCreate(this);
        playerData.prestigeList.OnCreate(this);
        ForAllObjects("OnScenarioCreate", o => o.OnScenarioCreate());
        if (setupKind == Setup.NewSandbox) {
            staffManager.SetRandomisedStaff();
        }
    }

    /// <summary>The step for every object of the model, each on its own: one that fails is
    /// logged and the others go on.</summary>
    private void ForAllObjects(string step, Action<ObjectData> action) {
        foreach (ObjectData o in objects.ToArray()) {
            if (IsInModel(o)) {
                TryObject(o, step, () => action(o));
            }
        }
    }

    #endregion

    #region Random
    private void SetSeed(int newSeed) {
        seed = newSeed;
        // Spread the seed over the state, so that near seeds give unrelated sequences.
        randomState = (ulong)(uint)newSeed * 0x9E3779B97F4A7C15UL ^ 0xD1B54A32D192ED03UL;
        if (randomState == 0) {
            randomState = 1;
        }
    }

    /// <summary>The next number of the model's sequence (SplitMix64).</summary>
    private ulong NextRandom() {
        randomState += 0x9E3779B97F4A7C15UL;
        ulong z = randomState;
        z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
        z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
        return z ^ (z >> 31);
    }

    /// <summary>From min up to but not including max; min when the range is empty.</summary>
    public int RandomRange(int min, int max) {
        if (max <= min) {
            return min;
        }
        ulong range = (ulong)((long)max - min);
        return (int)(min + (long)(NextRandom() % range));
    }

    /// <summary>From min to max, both included.</summary>
    public float RandomRange(float min, float max) {
        float t = (NextRandom() >> 40) / (float)((1 << 24) - 1);
        return min + (max - min) * t;
    }

    public int RandomMinusOneOrOne() {
        return CoinFlip() ? 1 : -1;
    }

    public bool CoinFlip() {
        return (NextRandom() >> 63) == 1;
    }
    #endregion

    #region The tick
    /// <summary>
    /// One tick of the game. The clock moves on by the game speed, one game tick at a time, so
    /// nothing that waits for a given tick of the day is skipped; the objects and the rest then
    /// do one update, scaling it by the game speed themselves.
    /// </summary>
    public void Update() {
        EnsureInitialised();
        int speed = ModelThread.GetGameSpeed();
        for (int i = 0; i < speed; i++) {
            tickNumber++;
            dateAndTimeData.UpdateDateAndTime();
            staffManager.Update();
        }

        UpdateObjects();

        playerData.Update();
        tasking.Update();
        pathfinding.Update();
    }

    /// <summary>
    /// While paused the clock stands still; the scenario still runs (objectives, messages) and
    /// objects may finish what must not wait (a dash back onto the floor).
    /// </summary>
    public void UpdateWhilePaused() {
        EnsureInitialised();
        foreach (ObjectData o in GetUpdateObjects()) {
            try {
                o.Do(Events.UpdateWhilePaused);
            }
            catch (Exception e) {
                Debug.LogException(new Exception("Error during an object's UpdateWhilePaused(): " + o.name, e));
            }
        }
        playerData.UpdateWhilePaused();
        pathfinding.Update();
    }

    private void UpdateObjects() {
        foreach (ObjectData o in GetUpdateObjects()) {
            if (!IsInModel(o)) {
                continue;
            }
            try {
                o.Update();
            }
            catch (Exception e) {
                Debug.LogException(new Exception("Error during an object's Update(): " + o.name, e));
            }
        }
    }

    /// <summary>The objects that update, as they are now: updating may add or remove some.</summary>
    private List<ObjectData> GetUpdateObjects() {
        updateBuffer.Clear();
        updateBuffer.AddRange(updateObjects.GetLinkedList());
        return updateBuffer;
    }

    /// <summary>The object's OnUpdate runs every tick from now until it is removed.</summary>
    public void AddUpdateObject(ObjectData o) {
        updateObjects.Add(o);
    }
    #endregion

    #region Objects
    public ObjectData GetObjectByUID(int uid) {
        ObjectData o;
        return objectByUID.TryGetValue(uid, out o) ? o : null;
    }

    public int GetNextUID() {
        return nextUID++;
    }

    private bool IsInModel(ObjectData o) {
        ObjectData registered;
        return o != null && objectByUID.TryGetValue(o.uid, out registered) && registered == o;
    }

    /// <summary>Every object, in the order they were added; safe to change the model meanwhile.</summary>
    public IEnumerable<ObjectData> CycleObjects() {
        foreach (ObjectData o in objects.ToArray()) {
            if (IsInModel(o)) {
                yield return o;
            }
        }
    }

    /// <summary>A new list of the objects whose spec has this section (tank, staff...).</summary>
    public List<ObjectData> GetObjectsByHasSpec(string spec) {
        List<ObjectData> list = new List<ObjectData>();
        foreach (ObjectData o in objects) {
            if (o.HasSpec(spec)) {
                list.Add(o);
            }
        }
        return list;
    }

    /// <summary>As GetObjectsByHasSpec, from the cache when the objects of this section cache
    /// themselves (CacheObjectWithSpec).</summary>
    public IEnumerable<ObjectData> CycleObjectsByHasSpec(string spec) {
        OrderedSet<ObjectData> cached;
        if (cachedObjectsBySpec.TryGetValue(spec, out cached)) {
            foreach (ObjectData o in cached.GetLinkedList().ToArray()) {
                if (IsInModel(o)) {
                    yield return o;
                }
            }
        }
        else {
            foreach (ObjectData o in GetObjectsByHasSpec(spec)) {
                yield return o;
            }
        }
    }

    public void CacheObjectWithSpec(ObjectData o, string spec) {
        cachedObjectsBySpec[spec].Add(o);
    }

    public void UncacheObjectWithSpec(ObjectData o, string spec) {
        OrderedSet<ObjectData> cached;
        if (cachedObjectsBySpec.TryGetValue(spec, out cached)) {
            cached.Remove(o);
        }
    }

    /// <summary>The first object with the tag (the entrance...), or null.</summary>
    public ObjectData GetObjectByTag(string tag) {
        ObjectData o;
        if (firstObjectByTag.TryGetValue(tag, out o) && IsInModel(o)) {
            return o;
        }
        foreach (ObjectData candidate in objects) {
            if (candidate.HasTag(tag)) {
                firstObjectByTag[tag] = candidate;
                return candidate;
            }
        }
        firstObjectByTag.Remove(tag);
        return null;
    }

    public List<ObjectData> GetObjectsByTag(string tag) {
        List<ObjectData> list = new List<ObjectData>();
        foreach (ObjectData o in objects) {
            if (o.HasTag(tag)) {
                list.Add(o);
            }
        }
        return list;
    }

    public ObjectData GetObjectBySpecId(string specId) {
        foreach (ObjectData o in objects) {
            if (o.specId == specId) {
                return o;
            }
        }
        return null;
    }

    public List<ObjectData> GetObjectsBySpecId(string specId) {
        List<ObjectData> list = new List<ObjectData>();
        foreach (ObjectData o in objects) {
            if (o.specId == specId) {
                list.Add(o);
            }
        }
        return list;
    }

    private static ObjectSpec GetSpecById(string specId) {
        ObjectSpec spec;
        if (!SingletonPrefab<Backbone>.instance.store.allObjectSpecs.TryGetValue(specId, out spec)) {
            throw new Exception("Error: no object spec with the id " + specId);
        }
        return spec;
    }

    /// <summary>A new object of the spec, created and initialised, but not placed in the world.</summary>
    public ObjectData CreateObjectDataOnly(string specId) {
        return CreateObjectDataOnly(GetSpecById(specId));
    }

    public ObjectData CreateObjectDataOnly(ObjectSpec spec) {
        ObjectData o = new ObjectData(spec, this);
        AddObject(o);
        o.SetupChildren();
        o.Create();
        return o;
    }

    private void AddObject(ObjectData o) {
        objectByUID[o.uid] = o;
        objects.Add(o);
    }

    /// <summary>A new free object (a guest, rubbish...) placed in the world at the coord.</summary>
    public ObjectData CreateFree(string specId, Coord coord, int angle) {
        ObjectData o = CreateObjectDataOnly(specId);
        PlaceObjectAtCoordWithAngle(o, coord, angle);
        return o;
    }

    /// <summary>
    /// A new object put straight on the host (an item on a staff member, a newborn in its tank),
    /// with none of the checks of placing by hand. It joins the world with the host unless
    /// addToGameWorld is false (an item kept out of sight in its box).
    /// </summary>
    public ObjectData CreatePlaceableOnHostDirect(ObjectData host, ObjectSpec spec, bool addToGameWorld = true) {
        ObjectData o = CreateObjectDataOnly(spec);
        o.Do(Events.AttachToHost, host);
        if (addToGameWorld && host != null && host.inGameWorld) {
            o.AddToGameWorld(true, null);
        }
        return o;
    }

    /// <summary>Puts the object at the coord and angle, and into the world if it is not there.</summary>
    public void PlaceObjectAtCoordWithAngle(ObjectData o, Coord coord, int angle) {
        o.Do(Events.PlaceAtCoordWithAngle, coord, angle);
        if (!o.inGameWorld) {
            o.AddToGameWorld(true, null);
        }
    }

    /// <summary>Takes the object, and whatever it hosts, out of the game for good.</summary>
    public void RemoveObject(ObjectData o) {
        if (!IsInModel(o)) {
            return;
        }
        o.Remove();
        tasking.RemoveAllTasksAssociatedWithObject(o);

        objectByUID.Remove(o.uid);
        objects.Remove(o);
        updateObjects.Remove(o);
        foreach (OrderedSet<ObjectData> cached in cachedObjectsBySpec.Values) {
            cached.Remove(o);
        }
    }

    private void RecountObjectsInGameWorld() {
        objectsInGameWorldCounts.Clear();
        foreach (ObjectData o in objects) {
            if (o.inGameWorld && !o.HasTag("unselectable")) {
                objectsInGameWorldCounts[o.GetModifiedId()]++;
            }
        }
    }
    #endregion

    #region Scene and game UI
    /// <summary>
    /// Model thread: shows the game. Every object in the world gets its visual, then the
    /// post-assign steps run once all have one; the camera goes where the game left it.
    /// </summary>
    public void AssignToScene() {
        EnsureInitialised();
        assignedToScene = true;
        List<ObjectData> inWorld = objects.Where(o => o.inGameWorld).ToList();
        foreach (ObjectData o in inWorld) {
            TryObject(o, "AssignToGameScene", () => o.AssignToGameScene(null));
        }
        foreach (ObjectData o in inWorld) {
            TryObject(o, "PostAssignToGameScene", o.PostAssignToGameScene);
        }
        foreach (ObjectData o in inWorld) {
            TryObject(o, "PostAssignToGameScene2", o.PostAssignToGameScene2);
        }
        CameraData camera = cameraData;
        RenderThread.Do(() => {
            Backbone backbone = SingletonPrefab<Backbone>.instance;
            if (backbone != null) {
                backbone.worldCamera.SetCameraData(camera);
            }
        });
    }

    /// <summary>
    /// Model thread: hands every object in the world to the game UI (info bubbles, lists) and
    /// lets the parts that show themselves there know.
    /// </summary>
    public void AssignToGameUI() {
        EnsureInitialised();
        foreach (ObjectData o in objects.ToArray()) {
            if (o.inGameWorld && !o.assignedToGameUI) {
                TryObject(o, "AssignToGameUI", o.AssignToGameUI);
            }
        }
        assignedToGameUI = true;
        tasking.AssignToGameScene();
        if (OnAssignToGameUI != null) {
            OnAssignToGameUI();
        }
        Backbone backbone = SingletonPrefab<Backbone>.instance;
        if (backbone != null && backbone.gameUI != null) {
            backbone.gameUI.gameBar.dateAndTimeControls.UpdateValuesModelThread();
        }
    }

    private static void TryObject(ObjectData o, string step, Action action) {
        try {
            action();
        }
        catch (Exception e) {
            Debug.LogException(new Exception("Error during " + step + " of " + o.name, e));
        }
    }

    /// <summary>The camera turned to another quarter: objects that drop away to show the
    /// floor behind them follow.</summary>
    internal void CameraUpdated(bool[] quarters) {
        foreach (ObjectData o in CycleObjects()) {
            if (o.inGameWorld && o.IsRegisteredForEvent(Events.CameraUpdated)) {
                o.Do(Events.CameraUpdated, quarters);
            }
        }
    }
    #endregion

    #region The map
    // What stands where, by object. PathFinding keeps the walkable grid built from the same calls,
    // and its Update (once a tick, from here) rebuilds the sectors and tells the objects.
    private readonly Dictionary<Coord, ObjectData> immobileByCoord = new Dictionary<Coord, ObjectData>();
    private readonly Dictionary<CoordAngle, ObjectData> objectByEdge = new Dictionary<CoordAngle, ObjectData>();

    public bool IsFloor(Coord c) {
        return c != null && floorObjectByCoord.ContainsKey(c);
    }

    /// <summary>The floor tile at c belongs to this floor object.</summary>
    public void SetCoordToFloor(Coord c, ObjectData floorObject) {
        floorObjectByCoord[c] = floorObject;
        pathfinding.SetCoordToFloor(c);
    }

    /// <summary>
    /// An immobile object takes (or with null frees) the tile: walkable says whether anyone can
    /// walk it, staffOnly that only staff can. An object that occupies the edge only (a door)
    /// leaves the tile to others; its edges are taken through SetEdgeOccupied.
    /// </summary>
    public void SetFloorOccupied(Coord c, ObjectData o, bool walkable, bool staffOnly, bool occupiesEdgeOnly, int angle) {
        if (!occupiesEdgeOnly) {
            if (o == null) {
                immobileByCoord.Remove(c);
            }
            else {
                immobileByCoord[c] = o;
            }
        }
        pathfinding.SetFloorOccupied(c, walkable, staffOnly, occupiesEdgeOnly);
    }

    /// <summary>An object blocks the edge: flag 4 for an edge at angle 0, 2 for one at 90.</summary>
    public void SetEdgeOccupied(CoordAngle ca, ObjectData o, ushort flag) {
        objectByEdge[ca] = o;
        pathfinding.SetEdgeOccupied(ca, flag);
    }

    public void SetEdgeUnoccupied(CoordAngle ca, ObjectData o, ushort flag) {
        ObjectData current;
        if (objectByEdge.TryGetValue(ca, out current) && (o == null || current == o)) {
            objectByEdge.Remove(ca);
        }
        pathfinding.SetEdgeUnoccupied(ca, flag);
    }

    /// <summary>The immobile object that takes the floor tile, or null.</summary>
    public ObjectData GetImmobileObjectAtCoord(Coord c) {
        ObjectData o;
        return c != null && immobileByCoord.TryGetValue(c, out o) ? o : null;
    }

    public ObjectData GetImmobileObjectAtEdge(CoordAngle ca) {
        ObjectData o;
        return ca != null && objectByEdge.TryGetValue(ca, out o) ? o : null;
    }

    /// <summary>The walking height at c in levels: 0 is the floor, two levels a platform step,
    /// odd levels the slopes between.</summary>
    public void SetHeight(Coord c, int level) {
        pathfinding.SetHeight(c, level);
    }

    public int GetHeightLevel(Coord c) {
        return c == null ? 0 : pathfinding.GetHeightLevel(c);
    }

    /// <summary>The walking height at c in world units.</summary>
    public float GetHeight(Coord c) {
        return GetHeightLevel(c) * HeightPerLevel;
    }

    public float GetHeight(Vector3 position) {
        return GetHeight(new Coord(position));
    }

    /// <summary>
    /// Render side (GameScene.AnimateInTiles) has shown carved tiles and walls: the tiles and walls
    /// become objects with those visuals, and the walls carved away go.
    /// </summary>
    internal void CreateNewTilesAndWallsAssignVisuals(List<Coord> newTiles, List<Coord> newWalls, List<Coord> removeWalls, List<VisualObject> newTilesVO, List<VisualObject> newWallsVO) {
        foreach (Coord c in removeWalls) {
            ObjectData wall = GetImmobileObjectAtCoord(c);
            if (wall != null && wall.wall != null) {
                RemoveObject(wall);
            }
        }
        ObjectSpec tileSpec = GetSpecById("tile");
        for (int i = 0; i < newTiles.Count; i++) {
            PlaceWithVisual(tileSpec, newTiles[i], i < newTilesVO.Count ? newTilesVO[i] : null);
        }
        ObjectSpec wallSpec = GetSpecById("wall");
        for (int i = 0; i < newWalls.Count; i++) {
            PlaceWithVisual(wallSpec, newWalls[i], i < newWallsVO.Count ? newWallsVO[i] : null);
        }
    }

    /// <summary>
    /// Render side (GameScene.AnimateInWalls) has shown new walls: each wall object takes its
    /// visual, and a wall with no object yet becomes one.
    /// </summary>
    internal void AssignVisualObjectsToWalls(HashSet<CoordVisualObject> addWalls) {
        ObjectSpec wallSpec = null;
        foreach (CoordVisualObject c in addWalls) {
            ObjectData wall = GetImmobileObjectAtCoord(c.c);
            if (wall != null && wall.wall != null) {
                if (wall.GetVisualObject() == null) {
                    ObjectData w = wall;
                    VisualObject vo = c.vo;
                    TryObject(w, "AssignToGameScene", () => {
                        w.AssignToGameScene(vo);
                        w.PostAssignToGameScene();
                        w.PostAssignToGameScene2();
                    });
                }
                else {
                    VisualObject unused = c.vo;
                    RenderThread.Do(() => unused.Recycle());
                }
            }
            else {
                if (wallSpec == null) {
                    wallSpec = GetSpecById("wall");
                }
                PlaceWithVisual(wallSpec, c.c, c.vo);
            }
        }
    }

    private void PlaceWithVisual(ObjectSpec spec, Coord c, VisualObject vo) {
        ObjectData o = CreateObjectDataOnly(spec);
        o.Do(Events.PlaceAtCoordWithAngle, c, 0);
        o.AddToGameWorld(true, vo);
    }
    #endregion

    #region Content present in this game
    public bool IsDLCPresent(string dlcTag) {
        return dlcTags != null && dlcTag != null && dlcTags.Contains(dlcTag);
    }

    public bool IsFreshwaterPresent() {
        return IsDLCPresent(ModInfo.DLCTagFreshwaterFrenzy);
    }

    public bool IsLandPresent() {
        return IsDLCPresent(ModInfo.DLCTagFreshwaterFrenzy);
    }

    public bool IsBreedingPresent() {
        return IsDLCPresent(ModInfo.DLCTagFreshwaterFrenzy) && !gameParameters.breedingDisabled;
    }

    public bool IsPhPresent() {
        return (IsDLCPresent(ModInfo.DLCTagFreshwaterFrenzy) || IsDLCPresent(ModInfo.DLCTagAlkaline)) && !gameParameters.phDisabled;
    }

    /// <summary>Accessories are present when this game can use a spec that is one.</summary>
    public bool IsAccessoriesPresent() {
        if (accessoriesPresent == null) {
            accessoriesPresent = IsAnySpecUsable(s => s.accessory != null);
        }
        return accessoriesPresent.Value;
    }

    public bool IsPostersPresent() {
        if (postersPresent == null) {
            postersPresent = IsAnySpecUsable(s => s.poster != null);
        }
        return postersPresent.Value;
    }

    private bool IsAnySpecUsable(Func<ObjectSpec, bool> isKind) {
        Backbone backbone = SingletonPrefab<Backbone>.instance;
        if (backbone == null || backbone.store == null || backbone.store.allObjectSpecs == null) {
            return false;
        }
        foreach (ObjectSpec spec in backbone.store.allObjectSpecs.Values) {
            if (isKind(spec) && (spec.dlcTag == null || IsDLCPresent(spec.dlcTag))) {
                return true;
            }
        }
        return false;
    }

    public bool AreDLCInstalledForLoad() {
        return AreDLCInstalledForLoad(dlcTags);
    }

    public static bool AreDLCInstalledForLoad(HashSet<string> dlcTags) {
        return ModInfo.AreDLCInstalled(dlcTags);
    }

    /// <summary>
    /// For each kind of aquascaping (plant, cave, rock...): the level at which a decoration of
    /// that kind becomes available in this game, -1 when only a merchant or trade brings one, and
    /// 0 when none ever comes.
    /// </summary>
    [JsonIgnore] public Dictionary<string, int> unlockedAtRankByAquascaping {
        get {
            if (_unlockedAtRankByAquascaping == null) {
                _unlockedAtRankByAquascaping = CalculateUnlockedAtRankByAquascaping();
            }
            return _unlockedAtRankByAquascaping;
        }
    }

    private Dictionary<string, int> CalculateUnlockedAtRankByAquascaping() {
        Dictionary<string, int> byType = new Dictionary<string, int>();
        HashSet<string> allTypes = new HashSet<string>();
        UnlockableManager unlockables = playerData.unlockableManager;
        foreach (ObjectSpec spec in SingletonPrefab<Backbone>.instance.store.allObjectSpecs.Values) {
            if (spec.aquascaping == null || spec.aquascaping.stats == null) {
                continue;
            }
            foreach (string type in GetAquascapingTypes(spec.aquascaping.stats)) {
                allTypes.Add(type);
                if (spec.unlockable == null || !unlockables.IsNotExcluded(spec)) {
                    continue;
                }
                int level = unlockables.IsUnlocked(spec) ? 1 : spec.unlockable.availableLevel;
                if (level <= 0) {
                    continue;
                }
                int current;
                if (!byType.TryGetValue(type, out current) || level < current) {
                    byType[type] = level;
                }
            }
        }
        foreach (string type in allTypes) {
            if (!byType.ContainsKey(type)) {
                byType[type] = playerData.scenario.IsAquascapingAvailableLater(type) ? -1 : 0;
            }
        }
        return byType;
    }

    /// <summary>The kinds of aquascaping the stats make an object count as.</summary>
    private static IEnumerable<string> GetAquascapingTypes(AnimalStats stats) {
        foreach (FieldInfo field in typeof(AnimalStats).GetFields()) {
            if (!typeof(AnimalStats.IsAquascaping).IsAssignableFrom(field.FieldType)) {
                continue;
            }
            object value = field.GetValue(stats);
            if (value == null) {
                continue;
            }
            PropertyInfo typeProperty = field.FieldType.GetProperty("type", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            string type = typeProperty == null ? null : typeProperty.GetValue(value) as string;
            if (type != null) {
                yield return type;
            }
        }
    }
    #endregion

    #region Saving
    /// <summary>
    /// Render thread: saves the game under the name, with the thumbnail. The game is written on
    /// the model thread, between ticks; the callback runs back on the render thread, saved or not.
    /// </summary>
    public void SaveFromRenderThread(string name, Texture2D thumb, Action callback) {
        byte[] thumbBytes = null;
        try {
            if (thumb != null) {
                thumbBytes = thumb.EncodeToPNG();
            }
        }
        catch (Exception e) {
            Debug.LogException(new Exception("Error: could not make the thumbnail of the save " + name, e));
        }
        CameraData camera = null;
        Backbone backbone = SingletonPrefab<Backbone>.instance;
        if (backbone != null && backbone.worldCamera != null) {
            camera = backbone.worldCamera.GetCameraDataForSave();
        }
        ModelThread.Do(() => {
            string json = null;
            try {
                saveName = name;
                if (camera != null) {
                    cameraData = camera;
                }
                json = JsonConvert.SerializeObject(this, Formatting.None, SETTINGS);
                WriteSave(name, json, thumbBytes);
            }
            catch (Exception e) {
                json = null;
                Debug.LogException(new Exception("Error: could not save the game " + name, e));
            }
            RenderThread.Do(() => {
                if (json != null) {
                    StorefrontManager storefront = SingletonPrefab<Backbone>.instance.storefront;
                    if (storefront != null) {
                        storefront.WriteAllText(GetCloudSavesPathDotSav(name), json);
                        if (thumbBytes != null) {
                            storefront.WriteAllBytes(GetCloudSavesPathDotPng(name), thumbBytes);
                        }
                    }
                }
                if (callback != null) {
                    callback();
                }
            });
        });
    }

    /// <summary>
    /// Writes the save so that a crash midway never leaves it broken: a save goes to a temporary
    /// file first. The autosave keeps the last one aside until the new one is in place, which
    /// CheckForCorruptAutosave recovers from.
    /// </summary>
    private void WriteSave(string name, string json, byte[] thumbBytes) {
        string path = GetSaveName(name);
        if (name == SaveLoadTab.Autosave) {
            string dir = GetSavePath();
            string newPath = dir + SaveLoadTab.AutosaveNewDotSav;
            string oldPath = dir + SaveLoadTab.AutosaveOldDotSav;
            File.WriteAllText(newPath, json);
            if (File.Exists(oldPath)) {
                File.Delete(oldPath);
            }
            if (File.Exists(path)) {
                File.Move(path, oldPath);
            }
            File.Move(newPath, path);
            File.Delete(oldPath);
        }
        else {
            string tempPath = path + ".tmp";
            File.WriteAllText(tempPath, json);
            File.Move(tempPath, path, true);
        }
        if (thumbBytes != null) {
            File.WriteAllBytes(GetThumbName(name), thumbBytes);
        }
        SetFile(path);
    }

    /// <summary>
    /// At start: if the autosave was left broken (the game stopped while writing it), the copy
    /// kept aside takes its place, and a broken one that nothing replaces is set aside, so the
    /// menu never offers to resume a game that cannot load.
    /// </summary>
    public static void CheckForCorruptAutosave() {
        try {
            string dir = GetSavePath();
            string path = dir + SaveLoadTab.AutosaveDotSav;
            string newPath = dir + SaveLoadTab.AutosaveNewDotSav;
            string oldPath = dir + SaveLoadTab.AutosaveOldDotSav;
            if (!IsReadableSave(path)) {
                if (File.Exists(path)) {
                    Debug.LogWarning("Warning: the autosave is corrupt; setting it aside.");
                    string corruptPath = path + CorruptExtension;
                    if (File.Exists(corruptPath)) {
                        File.Delete(corruptPath);
                    }
                    File.Move(path, corruptPath);
                }
                foreach (string candidate in new[] { newPath, oldPath }) {
                    if (IsReadableSave(candidate)) {
                        Debug.LogWarning("Warning: recovering the autosave from " + candidate);
                        File.Move(candidate, path);
                        break;
                    }
                }
            }
            foreach (string leftover in new[] { newPath, oldPath }) {
                if (File.Exists(leftover)) {
                    File.Delete(leftover);
                }
            }
        }
        catch (Exception e) {
            Debug.LogException(new Exception("Error while checking the autosave.", e));
        }
    }

    /// <summary>Whether the file holds complete JSON, read through without building anything.</summary>
    private static bool IsReadableSave(string path) {
        if (!File.Exists(path)) {
            return false;
        }
        try {
            using (StreamReader file = File.OpenText(path))
            using (JsonTextReader reader = new JsonTextReader(file)) {
                bool any = false;
                while (reader.Read()) {
                    any = true;
                }
                return any;
            }
        }
        catch (Exception) {
            return false;
        }
    }
    #endregion

    #region Paths and the save list
    /// <summary>The folder of the saves (made if missing), ending with '/'.</summary>
    public static string GetSavePath() {
        string path = Backbone.USER_DATA_PATH + SavesFolder;
        if (!Directory.Exists(path)) {
            Directory.CreateDirectory(path);
        }
        return path;
    }

    private static string GetMapsPath() {
        return Backbone.GAME_DATA_PATH + MapsFolder;
    }

    private static string GetMapPath(string mapName) {
        return GetMapsPath() + mapName + SaveExtension;
    }

    public static string GetSaveName(string saveName) {
        return GetSavePath() + ToFileName(saveName) + SaveExtension;
    }

    public static string GetThumbName(string saveName, bool fromGameData = false) {
        if (IsFullPath(saveName)) {
            return Path.ChangeExtension(saveName, ThumbExtension);
        }
        return (fromGameData ? GetMapsPath() : GetSavePath()) + ToFileName(saveName) + ThumbExtension;
    }

    public static string GetCloudSavesPathDotSav(string saveName) {
        return CloudSavesFolder + ToFileName(saveName) + SaveExtension;
    }

    public static string GetCloudSavesPathDotPng(string saveName) {
        return CloudSavesFolder + ToFileName(saveName) + ThumbExtension;
    }

    /// <summary>The name as a file name: characters no file name can hold become '_'.</summary>
    private static string ToFileName(string name) {
        if (name == null) {
            return string.Empty;
        }
        char[] chars = name.ToCharArray();
        char[] invalid = Path.GetInvalidFileNameChars();
        for (int i = 0; i < chars.Length; i++) {
            if (Array.IndexOf(invalid, chars[i]) >= 0 || chars[i] == '\\' || chars[i] == '/' || chars[i] == ':') {
                chars[i] = '_';
            }
        }
        return new string(chars);
    }

    private static bool IsFullPath(string name) {
        return name != null && name.EndsWith(SaveExtension) && Path.IsPathRooted(name);
    }

    /// <summary>
    /// One job per save (or map) the predicate accepts, each reading its game on a worker thread
    /// and set up no further; saves come newest first, maps by name.
    /// </summary>
    public static JobSet<Model> GetSavesJobSet(Predicate<string> predicate, bool fromGameData) {
        JobSet<Model> jobs = new JobSet<Model>();
        string dir = fromGameData ? GetMapsPath() : GetSavePath();
        if (!Directory.Exists(dir)) {
            return jobs;
        }
        IEnumerable<FileInfo> files = new DirectoryInfo(dir).GetFiles("*" + SaveExtension)
            .Where(f => predicate == null || predicate(f.FullName.Replace('\\', '/')));
        files = fromGameData ? files.OrderBy(f => f.Name, StringComparer.Ordinal) : files.OrderByDescending(f => f.LastWriteTimeUtc);
        foreach (FileInfo file in files) {
            string path = file.FullName.Replace('\\', '/');
            jobs.Add(Job<Model>.Create(() => ReadModel(path)));
        }
        return jobs;
    }
    #endregion
}
