/// <summary>
/// A section of the hover panel that shows what a change would do: the object under the pointer,
/// the object or spec in the hand.
/// </summary>
public interface IChangeHoverComponent {
    UIObject Finish();
    // Called on the model thread.
    void UpdateValues(ObjectData hoverObject, ObjectData objectInHand, ObjectSpec specInHand);
}
