/// <summary>
/// The world overlay's layer for the thoughts shown over guests' heads, between the info bubbles'
/// parent and the task bubbles: a screen-centred container for them.
/// </summary>
public class ThoughtManager : UIObject {
    public override void CreateUI() {
        Anchor(UIAnchor.Center).Pivot(UIAnchor.Center);
        gameObject.name = "Thoughts";
    }

    public override void Style() {
    }
}
