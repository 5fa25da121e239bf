/// <summary>
/// An empty widget that only takes up room, or holds other widgets.
/// </summary>
public class Spacer : UIObject {
}
