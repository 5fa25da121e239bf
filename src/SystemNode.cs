using Newtonsoft.Json;

/// <summary>
/// One tank or pump in the water systems: the totals of what its own contents bring (filtration,
/// heating, pH, light, the space its animals take) and the pool of connected nodes it belongs to,
/// if any. The system manager fills in the totals and the pool; a pool adds up its nodes' totals.
/// Saved by uid; mainObject and systemPool are set again after loading.
/// </summary>
public class SystemNode
{
    public int uid;

    [JsonIgnore]
    public ObjectData mainObject;
    [JsonIgnore]
    public SystemPool systemPool;

    /// <summary>
    /// The water the node holds, the space its animals take up of it (biosize) and the load they
    /// put on the water (bioload).
    /// </summary>
    public int volume;
    public int biosize;
    public int bioload;

    public int mechanical;
    public int skimming;
    public int nitrateReacting;
    public int uvSterilising;
    /// <summary>
    /// Positive heats, negative chills.
    /// </summary>
    public int heatChill;
    /// <summary>
    /// Positive is alkaline, negative acidic.
    /// </summary>
    public int ph;
    public int light;

    public SystemNode()
    {
    }

    public SystemNode(ObjectData mainObject)
    {
        this.mainObject = mainObject;
        this.uid = mainObject.uid;
    }
}
