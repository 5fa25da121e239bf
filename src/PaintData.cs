/// <summary>
/// Per-object paint state; it registers no callbacks and holds no fields.
/// </summary>
public class PaintData : ObjectDataChild
{
    public override void RegisterCallbacks() {
        
    }

}
