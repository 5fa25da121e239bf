/// <summary>
/// Menu data attached to an object; its callback registration does nothing.
/// </summary>
public class MenuData : ObjectDataChild
{
    
    public override void RegisterCallbacks()
    {
    }
}
