/// <summary>
/// A spec entry that carries only an id, which GetId returns.
/// </summary>
public class SideObjective : ISpec
{
    public string id;

    public string GetId()
    {
        return id;
    }

    internal void Load()
    {
    }

    public void SetModInfo(ModInfo modInfo)
    {
    }
}
