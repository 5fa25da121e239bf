using Newtonsoft.Json;

/// <summary>
/// Base of the per-feature state of an object (o.tank, o.animal...). Its public fields are saved
/// with the object; the owner is not, and is set again by Setup after a load.
/// </summary>
public abstract class ObjectDataChild
{
    [JsonIgnore]
    public ObjectData o;

    /// <summary>
    /// Binds the child to its owner and lets it register its handlers on the owner's events.
    /// </summary>
    public void Setup(ObjectData o)
    {
        this.o = o;
        RegisterCallbacks();
    }

    /// <summary>
    /// Registers the child's event handlers on o (o is already set), and caches what it needs from
    /// the spec. Runs after every load as well as on creation, so nothing saved is set here.
    /// </summary>
    public abstract void RegisterCallbacks();
}
