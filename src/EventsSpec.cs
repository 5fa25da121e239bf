/// <summary>
/// Holds string keys for spec-level queries, used the same way as Events. Several values are
/// identical to keys in Events: GetPoints, GetStickers, GetAnimalStats, GetPumpRange, CanConnectTo,
/// GetAccessHeight, PrestigeEnjoyChance, EditVisualObject and GetCenter. A key written through
/// either class is therefore the same string, and every user of it must agree on one payload type.
/// </summary>
public static class EventsSpec
{
    public static string GetSpecId = "GetSpecId";

    //FishBox Event
    public static string AfterAllLoad = "AfterAllLoad";

    //PrestigeData events
    public static string GetTraits = "GetTraits";

    public static string GetPoints = "GetPoints";

    public static string GetVOID = "GetVOID";

    public static string CreateVO = "CreateVO";

    public static string EditVisualObject = "EditVisualObject";

    public static string GetCenter = "GetCenter";

    public static string GetModelOffset = "GetModelOffset";

    public static string GetScaleVector = "GetScaleVector";

    public static string AlwaysReloadModel = "AlwaysReloadModel";

    public static string GetGUIScale = "GetGUIScale";

    public static string GetGUIRotation = "GetGUIRotation";

    public static string GetGUIOffset = "GetGUIOffset";

    public static string GetHueShift = "GetHueShift";

    public static string IsTileHider = "IsTileHider";

    public static string GetStickers = "GetStickers";

    public static string GetAnimalStats = "GetAnimalStats";

    /// <summary>
    /// The value differs from GetAnimalStats, so it is a separate key.
    /// </summary>
    public static string GetAnimalStatsFullyGrown = "GetAnimalStatsFullyGrown";

    public static string GetPumpRange = "GetPumpRange";

    public static string CanConnectTo = "CanConnectTo";

    public static string GetCostMultiplierByHost = "GetCostMultiplierByHost";

    public static string GetAccessHeight = "GetAccessHeight";

    public static string GetContext = "GetContext"; 

    public static string IsNeedsInfoButtonUpdateOnRankUp = "IsNeedsInfoButtonUpdateOnRankUp";

    public static string PrestigeEnjoyChance = "PrestigeEnjoyChance";

    public static string GetUniqueThoughtCode = "GetUniqueThoughtCode";

    public static string GetExtraVersionPrestigeValue = "GetExtraVersionPrestigeValue";

    public static string GetExtraVersionThoughtCode = "GetExtraVersionThoughtCode";

    public static string IsRotatable = "IsRotatable";

    public static string GetWrapAngle = "GetWrapAngle";
}
