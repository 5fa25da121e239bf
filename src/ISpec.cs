/// <summary>
/// What every loadable data entry (object specs, audio clips, staff designs, objectives) has in
/// common: an id it is stored under, and the mod it came from.
/// </summary>
public interface ISpec
{
    string GetId();

    void SetModInfo(ModInfo modInfo);
}
