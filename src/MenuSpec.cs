/// <summary>
/// Spec holding a menu string; gives objects a MenuData when missing.
/// </summary>
public class MenuSpec : AbstractObjectSpec
{
    public string menu;
    
    public override void CreateData(ObjectData o)
    {
        if(o.menu == null)
            o.menu = new MenuData();
    }
}
