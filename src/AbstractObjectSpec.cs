/// <summary>
/// Base of one behaviour section of an ObjectSpec (tank, animal, hosting...). ObjectSpec.Load runs
/// PreLoad on every section, then Load on every section, then PostLoad; CreateData puts the
/// matching ObjectDataChild on a new or loaded object.
/// </summary>
public abstract class AbstractObjectSpec
{
    public virtual void PreLoad(ObjectSpec spec)
    {
    }

    public virtual void Load(ObjectSpec spec)
    {
    }

    public virtual void PostLoad(ObjectSpec spec)
    {
    }

    /// <summary>
    /// Adds the section's own search tags through spec.AddSearchTag.
    /// </summary>
    public virtual void UpdateSearchTags(ObjectSpec spec)
    {
    }

    /// <summary>
    /// Creates the section's data child on o when it is missing, and keeps one that already exists
    /// (a loaded object brings its saved children).
    /// </summary>
    public abstract void CreateData(ObjectData o);
}
