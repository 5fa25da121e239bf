/// <summary>
/// Gives each guest object GuestData, keeping one that already exists.
/// </summary>
public class GuestSpec : AbstractObjectSpec {

    override public void CreateData(ObjectData o) {
        if (o.guest==null) { o.guest = new GuestData(); }
    }

}
