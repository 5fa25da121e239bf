/// <summary>
/// A bubble shown above an object in the world, stacked with the object's other bubbles.
/// </summary>
public interface IBubble {
    ObjectData GetObjectData();
    UIObject GetUIObject();
    // An object's bubbles stack from the lowest priority up.
    int GetHeightPriority();
}
