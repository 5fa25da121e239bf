/// <summary>
/// A section of an object window that shows one feature of the window's object.
/// </summary>
public interface IWindowComponent {
    UIObject Finish();
    // Shows the object's values; called on the model thread.
    void UpdateValues(ObjectData cachedObject);
    // Called once the window was closed.
    void PostDismiss();
}
