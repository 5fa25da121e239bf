using System.Collections;
using System;
using SimpleJSON;
using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Reflection;

public class ObjectSpec : ISpec
{
    // collator
    public String dlcTag = null;
    public String id = null;
    public List<String> tags = null;
    public String menuTag = null;
    public String menuButton = null;
    public int initPriority = 0; // used to override a previous spec with same id.

    // bills?
    public bool nameSelf = false;
    public string nameId;
    public bool perSpecNumbering = false;

    // cost
    public int overrideCost = -1;
    public int modifyCost = 0;

    // basics
    public MapSpec map = null;
    public HostingSpec hosting = null;

    // behaviour in level
    public FloorSpec floor = null;
    public WallSpec wall = null;
    public ImmobileSpec immobile = null;
    public ContainedSpec contained = null;
    public ContainerSpec container = null;

    // renderers
    public PrefabSpec prefab = null;
    public FBXSpec fbx = null;

    // responses
    public TaskfinderSpec taskfinder = null;
    public CreatorSpec creator = null;
    public DestroyerSpec destroyer = null;
    public ChemistrySpec chemistry = null;
    public TankSpec tank = null;

    // behaviour when owned
    public AnimalSpec animal = null;
    public AttractionSpec attraction = null;
    public GuestSpec guest = null;
    public MenuSpec menu = null;
    public EntranceSpec entrance = null;
    public DropawaySpec dropaway = null;
    public AquascapingSpec aquascaping = null;
    public StaffSpec staff = null;
    public ItemBoxSpec itemBox = null;
    public DoorSpec door = null;
    public UnlockableSpec unlockable = null;
    public BarSpec bar = null;
    public SoundSpec sound = null;
    public ItemSpec item = null;
    public PointGeneratorSpec pointGenerator = null;
    public SeatSpec seat = null;
    public VendingMachineSpec vendingMachine = null;
    public MultisizeSpec multisize = null;
    public WalkInsideSpec walkInside = null;
    public PumpSpec pump = null;
    public PaintableSpec paintable = null;
    public PaintSpec paint = null;
    public PlatformSpec platform = null;
    public SectorMapInfluencerSpec sectorMapInfluencer = null;
    public FreeSpec free = null;
    public RubbishSpec rubbish = null;
    public BinSpec bin = null;
    public CornerMountedSpec cornerMounted = null;
    public UglyEquipmentSpec uglyEquipment = null;
    public NeedsCleaningSpec needsCleaning = null;
    public PodiumSpec podium = null;
    public AutofeederSpec autofeeder = null;
    public BreakdownSpec breakdown = null;
    public PlaceSandSpec placeSand = null;
    public AccessorySpec accessory = null;
    public SalinitySpec salinity = null;
    public ConnectToSpec connectTo = null;
    public PosterSpec poster = null;
    public LiveCultureSpec liveCulture = null;

    List<AbstractObjectSpec> behaviourList;

    public string GetId()
    {
        return id;
    }

    HashSet<string> specs;
    public void Load()
    {
        // Load rebuilds specs and behaviourList from scratch, so calling it again on the same spec
        // does not duplicate entries.
        specs = new HashSet<string>();

        behaviourList = new List<AbstractObjectSpec>();

        // Reflection walks every public field, so any field whose value is an AbstractObjectSpec
        // becomes a behaviour; adding a new behaviour needs only a new public field. Null fields
        // are skipped.
        FieldInfo[] info = GetType().GetFields();
        foreach (FieldInfo f in info)
        {
            AbstractObjectSpec b = f.GetValue(this) as AbstractObjectSpec;
            if (b != null)
            {
                b.PreLoad(this);
            }
        }
        // PreLoad runs on every behaviour before any Load, so a behaviour's Load can rely on all
        // its siblings having finished PreLoad. This second pass re-reads the fields rather than
        // caching the first pass.
        foreach (FieldInfo f in info)
        {
            AbstractObjectSpec b = f.GetValue(this) as AbstractObjectSpec;
            if (b != null)
            {
                behaviourList.Add(b);
                b.Load(this);
                // The field name, not the type name, is recorded, so HasSpec and ContainsSpec take
                // names such as "tank" or "animal".
                specs.Add(f.Name);
            }
        }

        // PostLoad runs only after every behaviour has loaded, in the same field order as
        // behaviourList.
        foreach (AbstractObjectSpec b in behaviourList)
        {
            b.PostLoad(this);
        }

        // Menu placement set explicitly in the data wins; it is derived from the tags only when
        // absent and tags exist.
        if (menuTag == null && tags != null)
        {
            menuTag = Parameters.values.GetMenuTagForTags(tags);
        }

        if (menuButton == null && tags != null)
        {
            menuButton = Parameters.values.GetMenuButtonForTags(tags);
        }

    }

    HashSet<string> searchTags;

    /// <summary>
    /// The set is reused and cleared rather than replaced, so a caller holding the result of
    /// GetSearchTags sees it refilled. Load must have run first, since behaviourList is used here,
    /// and tags must not be null or the loop throws.
    /// </summary>
    public void UpdateSearchTags()
    {
        if (searchTags == null)
        {
            searchTags = new HashSet<string>();
        }
        else
        {
            searchTags.Clear();
        }

        // The id is passed through the GetSpecId event first, so a hook can change the name that
        // is searched on.
        AddSearchTag(SS.Get(GetModifiedId()));

        if (menuTag != null)
        {
            // Only tags that have an SS entry are added; unknown keys are dropped instead of being
            // added raw.
            if (SS.Exists(menuTag))
            {
                AddSearchTag(SS.Get(menuTag));
            }
        }
        foreach (String t in tags)
        {
            if (SS.Exists(t))
            {
                AddSearchTag(SS.Get(t));
            }
        }
        foreach (AbstractObjectSpec b in behaviourList)
        {
            b.UpdateSearchTags(this);
        }
    }

    public void AddSearchTag(string tag)
    {
        // Tags are stored lower-cased with the invariant culture, so searches should lower-case
        // their query the same way.
        searchTags.Add(tag.ToLowerInvariant());
    }

    public void CreateData(ObjectData o)
    {
        foreach (AbstractObjectSpec b in behaviourList)
        {
            if (b != null)
            {
                b.CreateData(o);
            }
        }
    }

    internal bool HasTag(string v)
    {
        // Null tags mean no tags, not a failure.
        if (tags == null) { return false; }
        foreach (String t in tags)
        {
            if (v == t)
            {
                return true;
            }
        }
        return false;
    }

    internal bool HasOneOfTags(IEnumerable<string> hasTags)
    {
        return Utility.ContainsOneOf(tags, hasTags);
    }

    internal bool HasSpec(string specName)
    {
        return specs.Contains(specName);
    }

    internal bool HasOneOfSpec(IEnumerable<string> hasSpecs)
    {
        return Utility.ContainsOneOf(specs, hasSpecs);
    }

    internal bool CheckStats(Func<AnimalStats, bool> check)
    {
        AnimalStats stats = Get<AnimalStats>(EventsSpec.GetAnimalStats);
        return stats != null && check(stats);
    }

    internal T GetFromStats<T>(Func<AnimalStats, T> get)
    {
        AnimalStats stats = Get<AnimalStats>(EventsSpec.GetAnimalStats);
        return stats == null ? default(T) : get(stats);
    }

    /// <summary>
    /// A deep copy made by a JSON round trip. Only what the serializer writes survives, so
    /// behaviourList, specs, searchTags, listeners and modInfo are not carried over, and the clone
    /// needs Load again before use.
    /// </summary>
    internal ObjectSpec CloneSpec()
    {
        string json = JsonConvert.SerializeObject(this, Formatting.None, Model.SETTINGS);
        return JsonConvert.DeserializeObject<ObjectSpec>(json);
    }

    internal bool ContainsSpec(string dataChildName)
    {
        return specs.Contains(dataChildName);
    }

    internal string GetModifiedId()
    {
        // A hook may override the id. A null result, including when no hook is registered, falls
        // back to the plain id.
        string id = Get<ObjectSpec, String>(EventsSpec.GetSpecId, this);
        if (id == null)
        {
            id = this.id;
        }
        return id;
    }

    /// <summary>
    /// Event bus keyed by event name. Listeners are held weakly, but handlers are held strongly; a
    /// handler closing over its listener keeps that listener alive.
    /// </summary>
    private Dictionary<string, List<WeakListener>> _listeners = new Dictionary<string, List<WeakListener>>();

    /* An object that wraps a given listener and a handler, and keeps
	 * track of lifetime through the use of a WeakReference. This will
	 * allow us to keep track of resource allocation. */

    private class WeakListener
    {
        public readonly WeakReference Listener;
        public readonly object Handler;

        public WeakListener(object listener, object handler)
        {
            Listener = new WeakReference(listener);
            Handler = handler;
        }

        public bool IsAlive
        {
            get
            {
                // IsAlive alone can be true while Target has just been collected, so both are
                // checked.
                return Listener.IsAlive && Listener.Target != null;
            }
        }
    }

    // Removes every listener
    public void ClearAllListeners()
    {
        _listeners.Clear();
    }

    // Goes through every listener in every event category, and removes those
    // that are no longer alive, erasing keys that would otherwise hang around.
    public void FlushStaleListeners()
    {
        // The keys are copied first because removing an entry while enumerating the dictionary
        // would throw.
        foreach (string eventName in new List<string>(_listeners.Keys))
        {
            var key = _listeners[eventName];
            key.RemoveAll(l => !l.IsAlive);
            if (key.Count == 0)
            {
                _listeners.Remove(eventName);
            }
        }
    }

    List<WeakListener> GetLiveListeners(string eventName)
    {
        // Make sure we have at least one listener for the event.
        if (!_listeners.ContainsKey(eventName))
        {
            return null;
        }

        // Get a list of events of the correct type (removing any dead handlers)
        List<WeakListener> listeners = _listeners[eventName];

        // The loop walks backwards so RemoveAt does not shift entries not yet visited.
        for (int i = listeners.Count - 1; i >= 0; i--)
        {
            if (!listeners[i].IsAlive)
            {
                Debug.Log("Dead listener");
                listeners.RemoveAt(i);
            }
        }
        return listeners;
    }


    void AddListener(
        string eventName,
        object listener,
        object handler)
    {
        if (!_listeners.ContainsKey(eventName))
        {
            _listeners[eventName] = new List<WeakListener>();
        }

        // Duplicate registrations are not detected, so the same handler can be added and later
        // called twice.
        _listeners[eventName].Add(
            new WeakListener(listener, handler)
        );
    }

    // Unregisters the given Listener from the given event
    public void StopListening(object listener, string eventName)
    {
        if (_listeners.ContainsKey(eventName))
        {
            // Removes every registration this listener has for the event, and also prunes dead
            // ones. The empty list stays under its key.
            _listeners[eventName].RemoveAll(l => !l.IsAlive || l.Listener.Target == listener);
        }
    }

    // Register a handler to receive events of our specified type. The handler
    // is stored as a weak reference with the listener itself. This means that
    // if the Listener is destroyed, the handler will also be removed from our
    // bus (if it hasn't been already).

    // It is possible to register a handler for events that have not yet been
    // emitted, and this will also ensure that when the event actually does get
    // emitted, the correct handler receives notification that it has.

    public void RegisterDo(object listener, string eventName, Action handler)
    {
        AddListener(eventName, listener, handler);
    }

    public void RegisterDo<T>(object listener, string eventName, Action<T> handler)
    {
        AddListener(eventName, listener, handler);
    }

    public void RegisterGet<T>(object listener, string eventName, Func<T> handler)
    {
        AddListener(eventName, listener, handler);
    }

    public void RegisterGet<T, TResult>(object listener, string eventName, Func<T, TResult> handler)
    {
        AddListener(eventName, listener, handler);
    }

    public void RegisterGet<T, U, V, TResult>(object listener, string eventName, Func<T, U, V, TResult> handler)
    {
        AddListener(eventName, listener, handler);
    }

    // Emits an event to all listeners. Each listener's registered handler
    // will be called immediately.

    // Emitting an event prior to registering a handler does not guarantee
    // that handler will receive the event.

    public void Do(string eventName)
    {
        List<WeakListener> listeners = GetLiveListeners(eventName);
        if (listeners != null)
        {
            // Dispatch is in registration order. A handler that registers or stops listening for
            // this same event while it runs changes the list mid-iteration and throws.
            foreach (WeakListener wl in listeners)
            {
                // ... try to cast it to the correct type...
                Action handler = wl.Handler as Action;
                if (handler != null)
                {
                    // if we succeeded, execute the handler
                    handler();
                    continue;
                }

                // otherwise, raise an error
                Debug.LogWarning(
                    "Handler for event '" + eventName + "' was of unexpected type. " +
                    "Listener is '" + wl.Listener.Target + "'"
                );
            }
        }
    }

    // Emits an event to all listeners. Each listener's registered handler
    // will be called immediately.

    // Emitting an event prior to registering a handler does not guarantee
    // that handler will receive the event.

    public void Do<T>(string eventName, T param)
    {
        List<WeakListener> listeners = GetLiveListeners(eventName);
        if (listeners != null)
        {
            foreach (WeakListener wl in listeners)
            {
                // ... try to cast it to the correct type...
                Action<T> handler = wl.Handler as Action<T>;
                if (handler != null)
                {
                    // if we succeeded, execute the handler
                    handler(param);
                    continue;
                }

                // otherwise, raise an error
                Debug.LogWarning(
                    "Handler for event '" + eventName + "' was of unexpected type. " +
                    "Listener is '" + wl.Listener.Target + "'"
                );
            }
        }
    }

    public TResult Get<TResult>(string eventName)
    {
        List<WeakListener> listeners = GetLiveListeners(eventName);
        if (listeners != null)
        {
            foreach (WeakListener wl in listeners)
            {
                // ... try to cast it to the correct type...
                Func<TResult> handler = wl.Handler as Func<TResult>;
                // Only the first handler of a matching type answers; later ones are not called. A
                // handler of the wrong type is logged and skipped, not fatal.
                if (handler != null)
                {
                    // if we succeeded, execute the handler
                    return handler();
                }

                // otherwise, raise an error
                Debug.LogWarning(
                    "Handler for event '" + eventName + "' was of unexpected type. " +
                    "Listener is '" + wl.Listener.Target + "'"
                );
            }
        }
        // With no matching handler the result is default(TResult), e.g. null for strings; use
        // GetWithDefault when that value is meaningful.
        return default(TResult);
    }

    public List<T> GetMany<T>(string eventName)
    {
        List<WeakListener> listeners = GetLiveListeners(eventName);

        // Results from every matching handler are concatenated; with no listeners an empty list is
        // returned, never null.
        var items = new List<T>();

        if (listeners != null)
        {
            foreach (WeakListener wl in listeners)
            {
                // ... try to cast it to the correct type...
                Func<List<T>> handler = wl.Handler as Func<List<T>>;
                if (handler != null)
                {
                    // if we succeeded, execute the handler
                    items.AddRange(handler());
                    continue;
                }
                // otherwise, raise an error
                Debug.LogWarning(
                    "Handler for event '" + eventName + "' was of unexpected type. " +
                    "Listener is '" + wl.Listener.Target + "'"
                );
            }
        }
        return items;
    }

    public List<T> GetMany<U, T>(string eventName, U param1)
    {
        List<WeakListener> listeners = GetLiveListeners(eventName);

        var items = new List<T>();

        if (listeners != null)
        {
            foreach (WeakListener wl in listeners)
            {
                // ... try to cast it to the correct type...
                Func<U, List<T>> handler = wl.Handler as Func<U, List<T>>;
                if (handler != null)
                {
                    // if we succeeded, execute the handler
                    var result = handler(param1);
                    // A null result from a handler is treated as contributing nothing.
                    if (result != null)
                    {
                        items.AddRange(result);
                    }
                    continue;
                }
                // otherwise, raise an error
                Debug.LogWarning(
                    "Handler for event '" + eventName + "' was of unexpected type. " +
                    "Listener is '" + wl.Listener.Target + "'"
                );
            }
        }
        return items;
    }

    public TResult Get<T, TResult>(string eventName, T param1)
    {
        List<WeakListener> listeners = GetLiveListeners(eventName);
        if (listeners != null)
        {
            foreach (WeakListener wl in listeners)
            {
                // ... try to cast it to the correct type...
                Func<T, TResult> handler = wl.Handler as Func<T, TResult>;
                if (handler != null)
                {
                    // if we succeeded, execute the handler
                    return handler(param1);
                }

                // otherwise, raise an error
                Debug.LogWarning(
                    "Handler for event '" + eventName + "' was of unexpected type. " +
                    "Listener is '" + wl.Listener.Target + "'"
                );
            }
        }
        return default(TResult);
    }

    public TResult Get<T, U, V, TResult>(string eventName, T param1, U param2, V param3)
    {
        List<WeakListener> listeners = GetLiveListeners(eventName);
        if (listeners != null)
        {
            foreach (WeakListener wl in listeners)
            {
                // ... try to cast it to the correct type...
                Func<T, U, V, TResult> handler = wl.Handler as Func<T, U, V, TResult>;
                if (handler != null)
                {
                    // if we succeeded, execute the handler
                    return handler(param1, param2, param3);
                }

                // otherwise, raise an error
                Debug.LogWarning(
                    "Handler for event '" + eventName + "' was of unexpected type. " +
                    "Listener is '" + wl.Listener.Target + "'"
                );
            }
        }
        return default(TResult);
    }

    public TResult GetWithDefault<T, TResult>(string eventName, T param1, TResult defaultValue)
    {
        List<WeakListener> listeners = GetLiveListeners(eventName);
        if (listeners != null)
        {
            foreach (WeakListener wl in listeners)
            {
                // ... try to cast it to the correct type...
                Func<T, TResult> handler = wl.Handler as Func<T, TResult>;
                if (handler != null)
                {
                    // if we succeeded, execute the handler
                    return handler(param1);
                }

                // otherwise, raise an error
                Debug.LogWarning(
                    "Handler for event '" + eventName + "' was of unexpected type. " +
                    "Listener is '" + wl.Listener.Target + "'"
                );
            }
        }
        // Returned only when no handler of the right type exists; a handler's own result, even a
        // default one, is returned as is.
        return defaultValue;
    }

    public TResult GetWithDefault<TResult>(string eventName, TResult defaultValue)
    {
        List<WeakListener> listeners = GetLiveListeners(eventName);
        if (listeners != null)
        {
            foreach (WeakListener wl in listeners)
            {
                // ... try to cast it to the correct type...
                Func<TResult> handler = wl.Handler as Func<TResult>;
                if (handler != null)
                {
                    // if we succeeded, execute the handler
                    return handler();
                }

                // otherwise, raise an error
                Debug.LogWarning(
                    "Handler for event '" + eventName + "' was of unexpected type. " +
                    "Listener is '" + wl.Listener.Target + "'"
                );
            }
        }
        return defaultValue;
    }

    internal string GetTagsString()
    {
        string ret = string.Empty;
        foreach (String t in tags)
        {
            ret += t + ", ";
        }
        // Trims the trailing ", ", e.g. {"a","b"} gives "a, b". Empty tags make Substring throw,
        // as does null tags in the loop.
        return ret.Substring(0, ret.Length - 2);
    }
    public string GetMenuTag()
    {
        return menuTag;
    }

    internal IEnumerable<string> GetSearchTags()
    {
        return searchTags;
    }

    public override string ToString()
    {
        return id;
    }

    public void SetModInfo(ModInfo modInfo)
    {
        this.modInfo = modInfo;
    }

    private ModInfo modInfo = null;

    public ModInfo GetModInfo()
    {
        return modInfo;
    }
}
