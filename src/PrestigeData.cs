using Newtonsoft.Json;

/// <summary>
/// One guest thought worth some prestige (negative for complaints). The prestige list keeps the
/// thoughts of the last day, indexed by the tick bucket they were had in, the guest and the point
/// generator they are about; the prestige rating moves towards their sum.
/// </summary>
public class PrestigeData {
    public int value;
    public string thought;
    public int guestUID;
    /// <summary>
    /// 0 when the thought is about no object, e.g. a tidy aquarium.
    /// </summary>
    public int pointGeneratorUID;
    public int tickBucket;

    [JsonConstructor]
    PrestigeData() { }

    public PrestigeData(int value, string thought, ObjectData pointGenerator, ObjectData guest) {
        this.value = value;
        this.thought = thought;
        guestUID = guest.uid;
        pointGeneratorUID = pointGenerator != null ? pointGenerator.uid : 0;
        tickBucket = guest.model.dateAndTimeData.GetTickBucket();
    }

    /// <summary>
    /// The signed value with the prestige icon, then the thought, e.g. "+2(icon): Lovely fish!".
    /// </summary>
    public override string ToString() {
        return "{0}: {1}".Insert(Utility.GetPrestigeString(value), thought);
    }
}
