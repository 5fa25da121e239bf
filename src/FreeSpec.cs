/// <summary>
/// Data setup for freely moving objects: it hands loading and data creation to the optional move
/// spec and answers that these objects are rotatable and wrap at 360 degrees.
/// </summary>
public class FreeSpec : AbstractObjectSpec {

    public MoveSpec move;

    override public void Load(ObjectSpec spec) {

        if (move != null) { move.Load(spec); }

        spec.RegisterGet(this,EventsSpec.IsRotatable,IsRotatable);
        spec.RegisterGet(this,EventsSpec.GetWrapAngle,GetWrapAngle);
    }

    override public void CreateData(ObjectData o) {
        if (o.free==null) { o.free = new FreeData(); }
        if (move != null) { move.CreateData(o); }
    }

    private bool IsRotatable() { return true; }
    private int GetWrapAngle() { return 360; }

}
