using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// One simulated object: its identity, the per-feature children its spec gives it (o.tank,
/// o.animal...), and the event registry through which those children ask each other questions
/// (Get) and send each other orders (Do). The children are saved with it; the registry is not, so
/// after a load SetupChildren registers every child's callbacks again.
///
/// Lifecycle, as Model drives it:
/// - new object: new ObjectData(spec, model), add it to the model's indexes, SetupChildren(),
///   Create() (Create, Init, PostInit, PostInit2); then place it and AddToGameWorld(), or
///   AddToGameWorld(false) when GameScene.AnimateInPlaceable assigns its visual at the end.
/// - loaded object: after deserialising, AttachToModel(model) and SetupChildren() on every object,
///   then each step for all objects before the next: Init(), Load(), PostLoad(), PostInit(),
///   PostInit2().
/// - scene and UI: Model.AssignToScene sets model.assignedToScene, then runs AssignToGameScene(null),
///   PostAssignToGameScene(), PostAssignToGameScene2() on the objects inGameWorld;
///   Model.AssignToGameUI sets model.assignedToGameUI, then runs AssignToGameUI() on the objects
///   assignedToScene. Later objects get both through AddToGameWorld.
/// - objects of a map that a new scenario starts from: OnScenarioCreate().
/// - every tick, for the objects listed by AddUpdateObject: Update().
/// - removal: Remove(), then the model drops it from its indexes.
/// </summary>
public class ObjectData
{
    public int uid;
    public string specId;
    public string name;

    /// <summary>
    /// Saved, so a loaded object knows whether it stands in the world (it is shown again without
    /// the AddedToGameWorld event).
    /// </summary>
    public bool inGameWorld;

    /// <summary>
    /// Came enclosed in a message and has not been placed yet.
    /// </summary>
    public bool isFromMessage;

    /// <summary>
    /// Given by a quest: it can't be sold and doesn't die.
    /// </summary>
    public bool questItem;

    /// <summary>
    /// UID of the object that took this one's place (an animal that grew into another), 0 for
    /// none. Followed by TryGetRedirect.
    /// </summary>
    public int redirect;

    [JsonIgnore]
    public Model model;

    /// <summary>
    /// False once removed from the model; jobs queued for later check it.
    /// </summary>
    [JsonIgnore]
    public bool isAlive = true;

    /// <summary>
    /// Has visual objects in the game scene (between AssignToGameScene and UnassignFromGameScene).
    /// </summary>
    [JsonIgnore]
    public bool assignedToScene;

    /// <summary>
    /// Has its info bubbles and UI entries (between AssignToGameUI and UnassignFromGameUI).
    /// </summary>
    [JsonIgnore]
    public bool assignedToGameUI;

    /// <summary>
    /// Called on every model tick once the model lists the object with AddUpdateObject.
    /// </summary>
    [field: JsonIgnore]
    public event Action OnUpdate;

    /// <summary>
    /// Each check returns null when the object may be picked up, or the reason it may not.
    /// </summary>
    [field: JsonIgnore]
    public event Func<string> PickUpChecks;

    /// <summary>
    /// Each check returns null when the object may be deleted or sold, or the reason it may not.
    /// </summary>
    [field: JsonIgnore]
    public event Func<string> DeleteChecks;

    [JsonIgnore]
    private ObjectSpec spec;

    // The children, in the order of the behaviour fields of ObjectSpec, which is also the order in
    // which ObjectSpec.CreateData makes them and SetupChildren registers them. The field names are
    // the spec's behaviour names, so HasSpec(field name) says whether the spec still has the
    // behaviour.
    public MapData map;
    public HostingData hosting;
    public FloorData floor;
    public WallData wall;
    public ImmobileData immobile;
    public ContainedData contained;
    public ContainerData container;
    public PrefabData prefab;
    public FBXData fbx;
    public TaskfinderData taskfinder;
    public CreatorData creator;
    public DestroyerData destroyer;
    public ChemistryData chemistry;
    public TankData tank;
    public AnimalData animal;
    public AttractionData attraction;
    public GuestData guest;
    public MenuData menu;
    public EntranceData entrance;
    public DropawayData dropaway;
    public AquascapingData aquascaping;
    public StaffData staff;
    public ItemBoxData itemBox;
    public DoorData door;
    public UnlockableData unlockable;
    public BarData bar;
    public SoundSpecData sound;
    public ItemData item;
    public PointGeneratorData pointGenerator;
    public SeatData seat;
    public VendingMachineData vendingMachine;
    public MultisizeData multisize;
    public WalkInsideData walkInside;
    public PumpData pump;
    public PaintableData paintable;
    public PaintData paint;
    public PlatformData platform;
    public SectorMapInfluencerData sectorMapInfluencer;
    public FreeData free;
    public RubbishData rubbish;
    public BinData bin;
    public CornerMountedData cornerMounted;
    public UglyEquipmentData uglyEquipment;
    public NeedsCleaningData needsCleaning;
    public PodiumData podium;
    public AutofeederData autofeeder;
    public BreakdownData breakdown;
    public PlaceSandData placeSand;
    public AccessoryData accessory;
    public SalinityData salinity;
    public ConnectToData connectTo;
    public PosterData poster;
    public LiveCultureData liveCulture;

    public ObjectData()
    {
    }

    /// <summary>
    /// A new object of the given spec, with the next UID of the model. It has no children until
    /// SetupChildren.
    /// </summary>
    public ObjectData(ObjectSpec spec, Model model)
    {
        this.spec = spec;
        specId = spec.id;
        this.model = model;
        uid = model.GetNextUID();
    }

    #region Spec

    public ObjectSpec GetSpec()
    {
        if (spec == null)
        {
            spec = SingletonPrefab<Backbone>.instance.store.allObjectSpecs[specId];
        }
        return spec;
    }

    public bool HasSpec(string specName)
    {
        return GetSpec().HasSpec(specName);
    }

    public bool HasOneOfSpec(IEnumerable<string> specNames)
    {
        return GetSpec().HasOneOfSpec(specNames);
    }

    public bool HasTag(string tag)
    {
        return GetSpec().HasTag(tag);
    }

    public bool HasOneOfTags(IEnumerable<string> tags)
    {
        return GetSpec().HasOneOfTags(tags);
    }

    public string GetModifiedId()
    {
        return GetSpec().GetModifiedId();
    }

    /// <summary>
    /// The name of the kind of object: a child may answer (an animal's hybrid name), otherwise the
    /// spec's name.
    /// </summary>
    public string GetSpecDisplayName()
    {
        string displayName = Get<string>(Events.GetSpecDisplayName);
        if (displayName == null)
        {
            displayName = SS.Get(GetModifiedId());
        }
        return displayName;
    }

    /// <summary>
    /// True when the object has animal stats and check passes on them.
    /// </summary>
    public bool CheckStats(Func<AnimalStats, bool> check)
    {
        AnimalStats stats = Get<AnimalStats>(Events.GetAnimalStats);
        return stats != null && check(stats);
    }

    /// <summary>
    /// A value read from the object's animal stats, or the type's default when it has none.
    /// </summary>
    public T GetFromStats<T>(Func<AnimalStats, T> get)
    {
        AnimalStats stats = Get<AnimalStats>(Events.GetAnimalStats);
        if (stats == null)
        {
            return default(T);
        }
        return get(stats);
    }

    #endregion

    #region Names

    public void SetName(string newName)
    {
        name = newName;
    }

    /// <summary>
    /// The key of the name counter that numbered this object (see PlayerData.nameNumbers).
    /// </summary>
    public string GetNameId()
    {
        if (animal != null)
        {
            return animal.GetNameId();
        }
        ObjectSpec s = GetSpec();
        if (!s.perSpecNumbering && s.nameId != null)
        {
            return s.nameId;
        }
        return GetModifiedId();
    }

    /// <summary>
    /// Numbered names come from the player's counters: per spec ("Tortoise 3") with
    /// perSpecNumbering, per nameId ("Tank 3") with a nameId; other objects take the spec's name.
    /// Animals that name themselves do it in their own Create.
    /// </summary>
    void AssignDefaultName()
    {
        ObjectSpec s = GetSpec();
        if (s.nameSelf)
        {
            name = SS.Get(GetModifiedId());
        }
        else if (s.perSpecNumbering)
        {
            name = model.playerData.GetPerSpecName(GetModifiedId());
        }
        else if (s.nameId != null)
        {
            name = model.playerData.GetNewName(s.nameId);
        }
        else
        {
            name = SS.Get(GetModifiedId());
        }
    }

    bool IsNumberedByName()
    {
        ObjectSpec s = GetSpec();
        return !s.nameSelf && (s.perSpecNumbering || s.nameId != null);
    }

    // Sort keys for lists of objects: by name; by spec then name; by tag, spec then name.
    [JsonIgnore]
    public double nameOrder
    {
        get { return (name ?? string.Empty).ToOrderDouble(); }
    }

    [JsonIgnore]
    public double nameSpecOrder
    {
        get { return (SS.Get(GetModifiedId()) + name).ToOrderDouble(); }
    }

    [JsonIgnore]
    public double nameSpecTagOrder
    {
        get
        {
            ObjectSpec s = GetSpec();
            string tag = s.menuTag ?? (s.tags != null && s.tags.Count > 0 ? s.tags[0] : string.Empty);
            return (tag + SS.Get(GetModifiedId()) + name).ToOrderDouble();
        }
    }

    /// <summary>
    /// Follows redirect links to the live object in the world that took this one's place.
    /// </summary>
    public bool TryGetRedirect(out ObjectData redirected)
    {
        ObjectData current = this;
        // Bounded, so a loop of redirects can't hang the model thread.
        for (int i = 0; i < 100 && current.redirect != 0; i++)
        {
            ObjectData next = model.GetObjectByUID(current.redirect);
            if (next == null || next == current)
            {
                break;
            }
            if (next.isAlive && next.inGameWorld)
            {
                redirected = next;
                return true;
            }
            current = next;
        }
        redirected = this;
        return false;
    }

    #endregion

    #region Lifecycle

    static FieldInfo[] childFields;

    /// <summary>
    /// The public fields that hold children, in declaration order.
    /// </summary>
    static FieldInfo[] GetChildFields()
    {
        if (childFields == null)
        {
            List<FieldInfo> fields = new List<FieldInfo>();
            foreach (FieldInfo f in typeof(ObjectData).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (typeof(ObjectDataChild).IsAssignableFrom(f.FieldType))
                {
                    fields.Add(f);
                }
            }
            fields.Sort((a, b) => a.MetadataToken.CompareTo(b.MetadataToken));
            childFields = fields.ToArray();
        }
        return childFields;
    }

    /// <summary>
    /// Gives a loaded object its model again.
    /// </summary>
    public void AttachToModel(Model model)
    {
        this.model = model;
        isAlive = true;
    }

    /// <summary>
    /// Creates the children that the spec has and the object lacks (all of them for a new object),
    /// drops saved children whose behaviour the spec no longer has, and registers every child's
    /// callbacks, in the spec's behaviour order. Runs once per new or loaded object, before any
    /// lifecycle event.
    /// </summary>
    public void SetupChildren()
    {
        ClearCallbacks();

        ObjectSpec s = GetSpec();
        FieldInfo[] fields = GetChildFields();
        foreach (FieldInfo f in fields)
        {
            if (f.GetValue(this) != null && !s.HasSpec(f.Name))
            {
                Debug.LogWarning("Object {0} ({1}) has saved {2} data, but its spec has no {2}: dropped.".Insert(uid, specId, f.Name));
                f.SetValue(this, null);
            }
        }

        s.CreateData(this);

        foreach (FieldInfo f in fields)
        {
            ObjectDataChild child = f.GetValue(this) as ObjectDataChild;
            if (child != null)
            {
                child.Setup(this);
            }
        }
    }

    /// <summary>
    /// The events of a new object: Create sets the saved state, Init the state built from it, then
    /// PostInit and PostInit2. Unnamed objects get their name first, since Create handlers read the
    /// name counters.
    /// </summary>
    public void Create()
    {
        if (name == null)
        {
            AssignDefaultName();
        }
        Do(Events.Create);
        Init();
        PostInit();
        PostInit2();
    }

    public void Init()
    {
        Do(Events.Init);
    }

    /// <summary>
    /// Loaded objects resolve their saved references (UIDs) here, so every object of the model
    /// must be listed and Init before any Load.
    /// </summary>
    public void Load()
    {
        Do(Events.Load);
    }

    public void PostLoad()
    {
        Do(Events.PostLoad);
    }

    public void PostInit()
    {
        Do(Events.PostInit);
    }

    public void PostInit2()
    {
        Do(Events.PostInit2);
    }

    /// <summary>
    /// For objects of a map that a new scenario starts from: numbered objects take fresh numbers
    /// of the new game before their children react.
    /// </summary>
    public void OnScenarioCreate()
    {
        if (IsNumberedByName())
        {
            AssignDefaultName();
        }
        Do(Events.OnScenarioCreate);
    }

    /// <summary>
    /// Runs the object's per-tick updates.
    /// </summary>
    public void Update()
    {
        Action onUpdate = OnUpdate;
        if (onUpdate != null && isAlive)
        {
            onUpdate();
        }
    }

    /// <summary>
    /// Puts the object into the world: with assignToScene it gets its visual objects (vo, or new
    /// ones when vo is null) and the post-assign events first; without, the caller shows it later
    /// (the placing animation assigns it at its end). Then it is in the world and AddedToGameWorld
    /// runs (a handler may remove it again), its hosted children join it, and they are counted.
    /// </summary>
    public void AddToGameWorld(bool assignToScene = true, VisualObject vo = null)
    {
        bool wasInGameWorld = inGameWorld;
        if (assignToScene)
        {
            AssignToGameScene(vo);
            PostAssignToGameScene();
            PostAssignToGameScene2();
        }

        inGameWorld = true;
        Do(Events.AddedToGameWorld);

        if (hosting != null)
        {
            hosting.HandleAdditionToGameWorld();
        }

        if (!wasInGameWorld && !HasTag("unselectable"))
        {
            model.objectsInGameWorldCounts[GetModifiedId()]++;
        }
    }

    /// <summary>
    /// Takes the object and its hosted children out of the world (hidden, picked up, fired...),
    /// detaching it from its host when asked. It stays in the model.
    /// </summary>
    public void RemoveFromGameWorld(bool detachFromHost = false)
    {
        bool wasInGameWorld = inGameWorld;

        UnassignFromGameScene();

        Do(Events.RemovedFromGameWorld);
        inGameWorld = false;

        if (hosting != null)
        {
            hosting.HandleRemovalFromGameWorld(detachFromHost);
        }

        if (wasInGameWorld && !HasTag("unselectable"))
        {
            model.objectsInGameWorldCounts[GetModifiedId()]--;
        }
    }

    /// <summary>
    /// The object's part of Model.RemoveObject: out of the world and off a living host, dead, then
    /// the Remove event (a host's handler removes its hosted children from the model; they see
    /// their host dead and don't detach from it one by one).
    /// </summary>
    public void Remove()
    {
        if (!isAlive)
        {
            return;
        }

        if (inGameWorld)
        {
            RemoveFromGameWorld(true);
        }
        else if (hosting != null && hosting.hostObject != null && hosting.hostObject.isAlive)
        {
            hosting.DetachFromHost();
        }

        isAlive = false;
        Do(Events.Remove);
    }

    /// <summary>
    /// Null when the object may be picked up, or the first reason it may not.
    /// </summary>
    public string CanBePickedUp()
    {
        return FirstReason(PickUpChecks);
    }

    /// <summary>
    /// Null when the object may be deleted or sold, or the first reason it may not.
    /// </summary>
    public string CanBeDeleted()
    {
        return FirstReason(DeleteChecks);
    }

    static string FirstReason(Func<string> checks)
    {
        if (checks == null)
        {
            return null;
        }
        // Each check is asked on its own: invoking the multicast delegate would keep only the last
        // answer.
        foreach (Func<string> check in checks.GetInvocationList())
        {
            string reason = check();
            if (reason != null)
            {
                return reason;
            }
        }
        return null;
    }

    #endregion

    #region Scene and UI

    /// <summary>
    /// Gives the object its visual objects: vo when given (one made by the placing animation),
    /// otherwise new ones that the renderer children create; then its UI entries, while the model
    /// has its game UI. Does nothing while the model has no scene (Model.AssignToScene assigns
    /// every object in the world later) or when the object already has them.
    /// </summary>
    public void AssignToGameScene(VisualObject vo)
    {
        if (assignedToScene || (model != null && !model.assignedToScene))
        {
            return;
        }
        assignedToScene = true;

        if (vo != null)
        {
            Do(Events.AssignVisualObject, vo);
        }
        else
        {
            Do(Events.AssignToGameScene);
        }

        // Tasks of an object wait for this before they show their bubbles.
        if (model != null && model.assignedToGameUI && !assignedToGameUI)
        {
            AssignToGameUI();
        }
    }

    public void PostAssignToGameScene()
    {
        if (assignedToScene)
        {
            Do(Events.PostAssignToGameScene);
        }
    }

    public void PostAssignToGameScene2()
    {
        if (assignedToScene)
        {
            Do(Events.PostAssignToGameScene2);
        }
    }

    /// <summary>
    /// Gives back the visual objects (the renderer children recycle them on the render thread).
    /// </summary>
    public void UnassignFromGameScene()
    {
        if (!assignedToScene)
        {
            return;
        }
        if (assignedToGameUI)
        {
            UnassignFromGameUI();
        }
        Do(Events.PreUnassignToGameScene);
        Do(Events.UnassignToGameScene);
        assignedToScene = false;
        Do(Events.PostUnassignToGameScene);
    }

    /// <summary>
    /// Gives the object its UI entries (info bubbles...). AssignToGameScene does it while the
    /// model has its game UI; Model.AssignToGameUI does it for the objects already in the scene.
    /// </summary>
    public void AssignToGameUI()
    {
        assignedToGameUI = true;
        Backbone backbone = SingletonPrefab<Backbone>.instance;
        if (backbone != null)
        {
            backbone.AssignToGameUI(this);
        }
    }

    public void UnassignFromGameUI()
    {
        assignedToGameUI = false;
        Backbone backbone = SingletonPrefab<Backbone>.instance;
        if (backbone != null)
        {
            backbone.UnassignFromGameUI(this);
        }
    }

    /// <summary>
    /// The first visual object, or null while it has none (they are made on the render thread).
    /// </summary>
    public VisualObject GetVisualObject()
    {
        return Get<VisualObject>(Events.GetVisualObject);
    }

    /// <summary>
    /// Render thread: lets the children edit every visual object again after the state they show
    /// changed (an animal's hue or pattern).
    /// </summary>
    public void RefreshEditVisualObject()
    {
        int instances = GetWithDefault<int>(Events.GetNumberOfInstances, 1);
        for (int i = 0; i < Math.Max(instances, 1); i++)
        {
            VisualObject vo = i == 0 ? GetVisualObject() : Get<int, VisualObject>(Events.GetVisualObjectByIndex, i);
            if (vo != null)
            {
                Do(Events.EditVisualObject, vo);
            }
        }
    }

    /// <summary>
    /// Debug aid: when show is true, names the visual object after the given state, so that it can
    /// be read off the scene hierarchy.
    /// </summary>
    public void VisualObjectDebugString(string text, bool show)
    {
        if (!show)
        {
            return;
        }
        string label = specId + " " + uid + ": " + text;
        RenderThread.Do(() =>
        {
            VisualObject vo = GetVisualObject();
            if (vo != null)
            {
                vo.gameObject.name = label;
            }
        });
    }

    #endregion

    #region Events

    /// <summary>
    /// One registered handler and the object that registered it (for UnregisterEvent).
    /// </summary>
    sealed class Registration
    {
        public readonly object listener;
        public readonly Delegate handler;

        public Registration(object listener, Delegate handler)
        {
            this.listener = listener;
            this.handler = handler;
        }
    }

    static readonly Registration[] NoRegistrations = new Registration[0];

    // Each event's handlers are an array that is replaced, never changed, when handlers are added
    // or removed: a dispatch walks the array it started with, so handlers may register or
    // unregister while an event runs, and the render thread may ask while the model thread
    // registers.
    [JsonIgnore]
    readonly Dictionary<string, Registration[]> registrations = new Dictionary<string, Registration[]>();

    [JsonIgnore]
    readonly object registrationsLock = new object();

    Registration[] GetRegistrations(string eventName)
    {
        lock (registrationsLock)
        {
            Registration[] found;
            if (registrations.TryGetValue(eventName, out found))
            {
                return found;
            }
            return NoRegistrations;
        }
    }

    void AddRegistration(string eventName, object listener, Delegate handler)
    {
        if (handler == null)
        {
            return;
        }
        lock (registrationsLock)
        {
            Registration[] old;
            if (!registrations.TryGetValue(eventName, out old))
            {
                old = NoRegistrations;
            }
            Registration[] updated = new Registration[old.Length + 1];
            Array.Copy(old, updated, old.Length);
            updated[old.Length] = new Registration(listener, handler);
            registrations[eventName] = updated;
        }
    }

    /// <summary>
    /// Removes every handler that listener registered for the event.
    /// </summary>
    public void UnregisterEvent(object listener, string eventName)
    {
        lock (registrationsLock)
        {
            Registration[] old;
            if (!registrations.TryGetValue(eventName, out old))
            {
                return;
            }
            List<Registration> kept = new List<Registration>(old.Length);
            foreach (Registration r in old)
            {
                if (r.listener != listener)
                {
                    kept.Add(r);
                }
            }
            if (kept.Count == 0)
            {
                registrations.Remove(eventName);
            }
            else
            {
                registrations[eventName] = kept.ToArray();
            }
        }
    }

    public bool IsRegisteredForEvent(string eventName)
    {
        return GetRegistrations(eventName).Length > 0;
    }

    /// <summary>
    /// Forgets every handler and per-tick update, before the children register again.
    /// </summary>
    void ClearCallbacks()
    {
        lock (registrationsLock)
        {
            registrations.Clear();
        }
        OnUpdate = null;
        PickUpChecks = null;
        DeleteChecks = null;
    }

    ObjectData HostedTaskOwner(string eventName, ObjectData staff)
    {
        if (staff == null || staff.taskfinder == null || staff.taskfinder.currentTask == null)
        {
            return null;
        }
        Tasking.Task task = staff.taskfinder.currentTask.task;
        if (task == null || task.eventId != eventName || task.parent.hosting == null || task.parent.hosting.hostObject != this)
        {
            return null;
        }
        return task.parent;
    }

    void WarnUnexpectedHandler(string eventName, Registration r)
    {
        Debug.LogWarning("Handler for event '" + eventName + "' on object " + specId + " " + uid +
            " was of unexpected type " + r.handler.GetType() + ". Listener is '" + r.listener + "'");
    }

    // Registration. A handler is reached only by the Do or Get of the same delegate type.

    public void RegisterDo(object listener, string eventName, Action handler)
    {
        AddRegistration(eventName, listener, handler);
    }

    public void RegisterDo<T>(object listener, string eventName, Action<T> handler)
    {
        AddRegistration(eventName, listener, handler);
    }

    public void RegisterDo<T, U>(object listener, string eventName, Action<T, U> handler)
    {
        AddRegistration(eventName, listener, handler);
    }

    public void RegisterDo<T, U, V>(object listener, string eventName, Action<T, U, V> handler)
    {
        AddRegistration(eventName, listener, handler);
    }

    public void RegisterDo<T, U, V, W>(object listener, string eventName, Action<T, U, V, W> handler)
    {
        AddRegistration(eventName, listener, handler);
    }

    // A method group with parameters passed without type arguments (o.RegisterDo(this,
    // Events.ConnectTo, ConnectTo)) can't infer them; it comes here with its own delegate type
    // (Action<ObjectData>, Func<Coord, float>...), which is what the Do or Get of the same types
    // matches. The typed overloads stay the better match for everything else.

    public void RegisterDo(object listener, string eventName, Delegate handler)
    {
        AddRegistration(eventName, listener, handler);
    }

    public void RegisterGet(object listener, string eventName, Delegate handler)
    {
        AddRegistration(eventName, listener, handler);
    }

    public void RegisterGet<TResult>(object listener, string eventName, Func<TResult> handler)
    {
        AddRegistration(eventName, listener, handler);
    }

    public void RegisterGet<T, TResult>(object listener, string eventName, Func<T, TResult> handler)
    {
        AddRegistration(eventName, listener, handler);
    }

    public void RegisterGet<T, U, TResult>(object listener, string eventName, Func<T, U, TResult> handler)
    {
        AddRegistration(eventName, listener, handler);
    }

    public void RegisterGet<T, U, V, TResult>(object listener, string eventName, Func<T, U, V, TResult> handler)
    {
        AddRegistration(eventName, listener, handler);
    }

    // Orders: every matching handler runs, in registration order.

    public void Do(string eventName)
    {
        foreach (Registration r in GetRegistrations(eventName))
        {
            Action handler = r.handler as Action;
            if (handler != null)
            {
                handler();
                continue;
            }
            WarnUnexpectedHandler(eventName, r);
        }
    }

    public void Do<T>(string eventName, T param)
    {
        // A staff member sent to the host of the object whose task it is (TaskfinderData.GotoTask)
        // arrives at the host; the task's event goes on to that object.
        ObjectData taskOwner = HostedTaskOwner(eventName, param as ObjectData);
        if (taskOwner != null)
        {
            taskOwner.Do(eventName, param);
            return;
        }
        foreach (Registration r in GetRegistrations(eventName))
        {
            Action<T> handler = r.handler as Action<T>;
            if (handler != null)
            {
                handler(param);
                continue;
            }
            WarnUnexpectedHandler(eventName, r);
        }
    }

    public void Do<T, U>(string eventName, T param1, U param2)
    {
        foreach (Registration r in GetRegistrations(eventName))
        {
            Action<T, U> handler = r.handler as Action<T, U>;
            if (handler != null)
            {
                handler(param1, param2);
                continue;
            }
            WarnUnexpectedHandler(eventName, r);
        }
    }

    public void Do<T, U, V>(string eventName, T param1, U param2, V param3)
    {
        foreach (Registration r in GetRegistrations(eventName))
        {
            Action<T, U, V> handler = r.handler as Action<T, U, V>;
            if (handler != null)
            {
                handler(param1, param2, param3);
                continue;
            }
            WarnUnexpectedHandler(eventName, r);
        }
    }

    public void Do<T, U, V, W>(string eventName, T param1, U param2, V param3, W param4)
    {
        foreach (Registration r in GetRegistrations(eventName))
        {
            Action<T, U, V, W> handler = r.handler as Action<T, U, V, W>;
            if (handler != null)
            {
                handler(param1, param2, param3, param4);
                continue;
            }
            WarnUnexpectedHandler(eventName, r);
        }
    }

    // Questions: the first matching handler answers; with none, the type's default (or the given
    // default) comes back.

    public TResult Get<TResult>(string eventName)
    {
        return GetWithDefault<TResult>(eventName, default(TResult));
    }

    public TResult Get<T, TResult>(string eventName, T param1)
    {
        return GetWithDefault<T, TResult>(eventName, param1, default(TResult));
    }

    public TResult Get<T, U, TResult>(string eventName, T param1, U param2)
    {
        foreach (Registration r in GetRegistrations(eventName))
        {
            Func<T, U, TResult> handler = r.handler as Func<T, U, TResult>;
            if (handler != null)
            {
                return handler(param1, param2);
            }
            WarnUnexpectedHandler(eventName, r);
        }
        return default(TResult);
    }

    public TResult Get<T, U, V, TResult>(string eventName, T param1, U param2, V param3)
    {
        foreach (Registration r in GetRegistrations(eventName))
        {
            Func<T, U, V, TResult> handler = r.handler as Func<T, U, V, TResult>;
            if (handler != null)
            {
                return handler(param1, param2, param3);
            }
            WarnUnexpectedHandler(eventName, r);
        }
        return default(TResult);
    }

    public TResult GetWithDefault<TResult>(string eventName, TResult defaultValue)
    {
        foreach (Registration r in GetRegistrations(eventName))
        {
            Func<TResult> handler = r.handler as Func<TResult>;
            if (handler != null)
            {
                return handler();
            }
            WarnUnexpectedHandler(eventName, r);
        }
        return defaultValue;
    }

    public TResult GetWithDefault<T, TResult>(string eventName, T param1, TResult defaultValue)
    {
        foreach (Registration r in GetRegistrations(eventName))
        {
            Func<T, TResult> handler = r.handler as Func<T, TResult>;
            if (handler != null)
            {
                return handler(param1);
            }
            WarnUnexpectedHandler(eventName, r);
        }
        return defaultValue;
    }

    /// <summary>
    /// True when any handler answers true (asked in registration order until one does).
    /// </summary>
    public bool GetAny<T>(string eventName, T param1)
    {
        foreach (Registration r in GetRegistrations(eventName))
        {
            Func<T, bool> handler = r.handler as Func<T, bool>;
            if (handler != null)
            {
                if (handler(param1))
                {
                    return true;
                }
                continue;
            }
            WarnUnexpectedHandler(eventName, r);
        }
        return false;
    }

    /// <summary>
    /// The answers of every handler, concatenated; never null.
    /// </summary>
    public List<T> GetMany<T>(string eventName)
    {
        List<T> items = new List<T>();
        foreach (Registration r in GetRegistrations(eventName))
        {
            Func<List<T>> handler = r.handler as Func<List<T>>;
            if (handler != null)
            {
                List<T> result = handler();
                if (result != null)
                {
                    items.AddRange(result);
                }
                continue;
            }
            WarnUnexpectedHandler(eventName, r);
        }
        return items;
    }

    public List<T> GetMany<U, T>(string eventName, U param1)
    {
        List<T> items = new List<T>();
        foreach (Registration r in GetRegistrations(eventName))
        {
            Func<U, List<T>> handler = r.handler as Func<U, List<T>>;
            if (handler != null)
            {
                List<T> result = handler(param1);
                if (result != null)
                {
                    items.AddRange(result);
                }
                continue;
            }
            WarnUnexpectedHandler(eventName, r);
        }
        return items;
    }

    #endregion

    public override string ToString()
    {
        return (name ?? specId) + " (" + uid + ")";
    }
}
