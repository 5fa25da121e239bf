/// <summary>
/// Builds stairs: the platform tool with the store's stairs spec (turned with the rotate keys to
/// face the way up).
/// </summary>
public class StairsTool : PlatformTool {
    public static readonly new StairsTool instance = new StairsTool();

    private StairsTool() : base(true) {
    }
}
