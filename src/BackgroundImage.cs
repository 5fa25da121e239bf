/// <summary>
/// A Panel used as a background, bar or line behind other widgets.
/// </summary>
public class BackgroundImage : Panel {
}
