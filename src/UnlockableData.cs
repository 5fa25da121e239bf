/// <summary>
/// Data part for unlockable objects; it registers no callbacks.
/// </summary>
public class UnlockableData : ObjectDataChild {

	public override void RegisterCallbacks(){
	}
}
